/*
 * Runs a server block's source as one PL/SQL command on a pooled connection. Each parameter is
 * bound under its named-literal name and line breaks in the source are replaced by spaces. After
 * execution the bind variables are copied back into the parameter storages.
 */
using System;
using System.Collections.Generic;
using Weltador.Fnd.AccessProvider;
using Weltador.Fnd.AccessProvider.PLSQL;

namespace Weltador.Cloud.Scripting.Execution
{
    class ExecuteBlock : ExecuteBase
    {
        protected ServerBlock mServerBlock;
        /// <summary>
        /// One executor per block parameter, in the same order as Parameters; the shared index ties
        /// each one to its bind variable.
        /// </summary>
        protected List<ExecuteStorage> mExecuteArguments;

        public ExecuteBlock(ServerBlock block) : base(false, block)
        {
            mServerBlock = block;

            mExecuteArguments = new List<ExecuteStorage>();
            foreach (ServerStorage argument in mServerBlock.Parameters)
                mExecuteArguments.Add(new ExecuteStorage(argument));
        }

        protected override void Execute(ExecutionContext ec)
        {
            FndPLSQLCommand command = new FndPLSQLCommand();
            command.Connection = ec.GetPooledConnection();
            try
            {
                String command_text = this.mServerBlock.BlockSource;
                int i;

                for (i = 0; i < this.mServerBlock.Parameters.Count; i++)
                {
                    StorageNamedLiteral storageLiteral = mServerBlock.Parameters[i].Storage as StorageNamedLiteral;
                    mExecuteArguments[i].AddAsBindVariable(ec, storageLiteral.Name, command);
                }

                command.CommandText = command_text.Replace(System.Environment.NewLine, " ");

                command.ExecuteNonQuery();

                i=0;

                // Bind variables are matched to arguments by position, relying on the command
                // listing them in the order they were added.
                foreach (FndBindVariable bindVariable in command.BindVariables)
                    this.mExecuteArguments[i++].UpdateStorageWith(bindVariable);
            }
            finally
            {
                // Released in finally so the pool slot is freed even when binding or execution
                // throws.
                ec.ReleasePooledConnection(command.Connection);
            }
        }
    }
}
