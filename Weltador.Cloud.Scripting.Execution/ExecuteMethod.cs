/*
 * Calls a stored procedure or function by building an anonymous PL/SQL block around the method
 * name. It binds the return value and each parameter, runs the block, then copies the values back
 * into their storages. The connection comes from the context's pool and is returned in the finally
 * block.
 */
using System;
using System.Collections.Generic;
using Weltador.Fnd;
using Weltador.Fnd.AccessProvider;
using Weltador.Fnd.AccessProvider.PLSQL;

namespace Weltador.Cloud.Scripting.Execution
{
    public class ExecuteMethod : ExecuteBase
    {
        protected ServerMethod mServerMethod;
        /// <summary>
        /// Bound only when the method is a function.
        /// </summary>
        protected ExecuteStorage mExecuteReturnValue;
        protected List<ExecuteStorage> mExecuteArguments;

        public ExecuteMethod(ServerMethod method) : base(false, method)
        {
            mServerMethod = method;
            
            mExecuteReturnValue = new ExecuteStorage(mServerMethod.ReturnValue);

            mExecuteArguments = new List<ExecuteStorage>();
            foreach (ServerStorage argument in mServerMethod.Parameters)
                mExecuteArguments.Add(new ExecuteStorage(argument));
        }

        protected override void Execute(ExecutionContext ec)
        {
            FndPLSQLCommand command = new FndPLSQLCommand();
            command.Connection = ec.GetPooledConnection();

            try
            {
                String returnValueName = "returnValue";
                String command_text;
                String parameterDelimiter = ", ";

                if (mServerMethod.IsFunction)
                {
                    // Example: a function with two parameters yields BEGIN :returnValue :=
                    // Name(:b0, :b1); END; and a procedure with no parameters yields BEGIN Name();
                    // END;.
                    command_text = "BEGIN :returnValue := " + mServerMethod.MethodName + "(";
                    mExecuteReturnValue.AddAsBindVariable(ec, returnValueName, command);
                }
                else
                    command_text = "BEGIN " + mServerMethod.MethodName + "(";

                for (int i = 0; i < mServerMethod.Parameters.Count; i++)
                {
                    // The last parameter gets no trailing comma and space.
                    if (i == mServerMethod.Parameters.Count - 1)
                        parameterDelimiter = "";

                    command_text += (":b" + i + parameterDelimiter);
                    String argumentName = "b" + i;
                    mExecuteArguments[i].AddAsBindVariable(ec, argumentName, command);
                }

                command_text += "); END;";
                command.CommandText = command_text;

                //Execute!
                command.ExecuteNonQuery();

                int argumentCounter = 0;
                // The return value is matched by name and left out of the positional count, so the
                // remaining bind variables map to the arguments in the order they were added.
                foreach (FndBindVariable bv in command.BindVariables)
                {
                    if (bv.Name == returnValueName)
                        mExecuteReturnValue.UpdateStorageWith(command.BindVariables[returnValueName]);
                    else
                    {
                        mExecuteArguments[argumentCounter].UpdateStorageWith(bv);
                        argumentCounter++;
                    }
                }
            }
            finally
            {
                ec.ReleasePooledConnection(command.Connection);
            }
        }

        private object ExtractBindVarible(FndBindVariable bv)
        {
            return TypeConverter.Convert(bv);
        }
    }

}
