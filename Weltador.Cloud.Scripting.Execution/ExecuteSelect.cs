using System;
using System.Collections.Generic;

using Weltador.Fnd;
using Weltador.Fnd.Data;
using Weltador.Fnd.AccessProvider;
using Weltador.Fnd.AccessProvider.PLSQL;

namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Executes a select statement.
    /// </summary>
    public class ExecuteSelect : ExecuteBase
    {
        protected ServerSelect mServerSelect;
        protected List<ExecuteStorage> mBindVariables;

        /// <summary>
        /// Constructs a server select call.
        /// </summary>
        /// <param name="call">Server select call.</param>
        public ExecuteSelect(ServerSelect call) : base(false, call)
        {
            mServerSelect = call;

            mBindVariables = new List<ExecuteStorage>();
            foreach (ServerStorage ss in mServerSelect.BindVariables)
                mBindVariables.Add(new ExecuteStorage(ss));
        }

        /// <summary>
        /// Executes this select that queries child selects as input.
        /// </summary>
        /// <param name="ec">Execution context.</param>
        protected override void Execute(ExecutionContext ec)
        {
            // One pooled connection serves this select and every nested child select, and it is
            // released only after the whole tree finishes.
            FndConnection conn = ec.GetPooledConnection();
            try
            {
                this.Execute(ec, conn);
            }
            finally
            {
                ec.ReleasePooledConnection(conn);
            }
        }

        /// <summary>
        /// Executes this Server Select statement.
        /// </summary>
        /// <param name="ec">The ExceutionContext for the Server Select call execution.</param>
        /// <param name="conn">The connection to WELTADOR Server. This is used to execute the statement on</param>
        private void Execute(ExecutionContext ec, FndConnection conn) 
        {
            FndPLSQLSelectCommand command = new FndPLSQLSelectCommand(conn);
            command.CommandText = mServerSelect.Statement;
            // Page 2 with a page size of 25 skips 50 rows and returns at most 25.
            command.SkipRows = mServerSelect.Page * mServerSelect.PageSize;
            command.MaxRows = mServerSelect.PageSize;

            // Add all parameters
            foreach (ExecuteStorage parameter in mBindVariables)
            {
                string name = null;

                // Only named literals and parameter references supply a name. Any other storage
                // ends in the exception below.
                if (parameter.ServerStorage.Storage is StorageNamedLiteral)
                {
                    StorageNamedLiteral nameLiteral = (StorageNamedLiteral)parameter.ServerStorage.Storage;
                    name = nameLiteral.Name;
                }
                else if (parameter.ServerStorage.Storage is StorageParameterReference)
                {
                    StorageParameterReference refLiteral = (StorageParameterReference)parameter.ServerStorage.Storage;
                    name = refLiteral.Name;
                }

                if (name == null)
                    throw new ScriptExecutionException(String.Format("Unable to find bind variable name in ServerSelect {0}", mServerSelect.Name));
                
                parameter.AddAsBindVariable(ec, name, command, default(FndBindVariableDirection)); 
            }

            //Execute the select
            FndDataTable dataTable = command.ExecuteReader();

            ServerResultSet resultSet = ServerResultSet.CreateFrom(dataTable); // Get the result
            mServerSelect.ResultSet = resultSet;
            
            // Each child select adds one column, which holds that child's result set for every
            // parent row.
            if (mServerSelect.ChildSelects.Count > 0)
            {
                //Insert a result placeholder for each child select
                foreach (ServerSelect child in mServerSelect.ChildSelects)
                    resultSet.AddColumn(child.Name);
                
                //Execute child selects in the context of each row
                for (int row = 0; row < resultSet.RowCount; ++row)
                    foreach (ServerSelect child in mServerSelect.ChildSelects)
                    {
                        // The same child object is reused for every row. Its bind variables are
                        // overwritten here, and its result set is stored before the next row
                        // replaces it.
                        ServerSelect preparedChild = PrepareChildSelect(row, child);
                        ServerSelect childResult = ExecuteChildSelect(ec, preparedChild, conn);
                        resultSet[row, childResult.Name] = childResult.ResultSet;
                    }
            }
        }

        /// <summary>
        /// Prepares a child select by looking up the parent values defined by ParentLink and adding them to the child's BindVariables.
        /// </summary>
        /// <param name="row">Parent row.</param>
        /// <param name="childSelect">Child Select.</param>
        /// <returns>The prepared child select.</returns>
        private ServerSelect PrepareChildSelect(int row, ServerSelect childSelect)
        {
            //First clear the bind variables from the prior execution
            childSelect.BindVariables.Clear();

            // Each parent-link name is both the parent column that is read and the bind variable
            // name used in the child statement.
            foreach (string dataName in childSelect.ParentLinks)
            {
                object data = mServerSelect.ResultSet[row, dataName];
                StorageNamedLiteral l = new StorageNamedLiteral(dataName, data);
                childSelect.BindVariables.Add(new ServerStorage(l));
            }

            return childSelect;
        }

        private ServerSelect ExecuteChildSelect(ExecutionContext ec, ServerSelect childSelect, FndConnection conn)
        {
            // A new executor is built per row because the constructor snapshots the bind variables
            // that were just prepared.
            ExecuteSelect executorSelect = new ExecuteSelect(childSelect);
            executorSelect.Execute(ec, conn);
            return executorSelect.mServerSelect;
        }
    }

    /// <summary>
    /// Raised when a select bind variable has no usable name.
    /// </summary>
    public class ScriptExecutionException : Exception
    {
        public ScriptExecutionException(string message) : base(message)
        {

        }
    }

}
