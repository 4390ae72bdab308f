using System;
using Weltador.Fnd;
using Weltador.Fnd.AccessProvider;

namespace Weltador.Cloud.Scripting.Execution
{
    public class ExecuteActivity : ExecuteBase
    {
        protected ServerActivity mServerActivity;

        /// <summary>
        /// Constructs an executor.
        /// </summary>
        /// <param name="serverActivity">Activity to execute.</param>
        public ExecuteActivity(ServerActivity serverActivity) : base(false, serverActivity)
        {
            mServerActivity = serverActivity;
        }

        /// <summary>
        /// Copies the query part of the Operation into the connection Application Context. Parameters comes in form Operation?param1=value1&param2=value2&....
        /// </summary>
        /// <param name="conn">Connection to store context into.</param>
        private void AddContextParameters(FndConnection conn)
        {
            int paramsStart = mServerActivity.Operation.IndexOf("?");
            // A '?' at index 0 is ignored, so no context is added when the operation has no name
            // before the query.
            if (paramsStart > 0)
            {
                String[] parameters = mServerActivity.Operation.Substring(paramsStart + 1).Split('&');

                foreach (String parameter in parameters)
                {
                    // Only the text up to the next '=' becomes the value: 'a=b=c' stores a as b,
                    // and 'a' alone stores an empty value. Empty names are skipped.
                    String[] pair = parameter.Split('=');
                    if (pair[0].Length > 0)
                        conn.ApplicationContext.Add(pair[0], pair.Length > 1 ? pair[1] : "");
                }
            }
        }

        /// <summary>
        /// Removes any query part from the Operation, parameters comes in form Operation?param1=value1&param2=value2&....
        /// </summary>
        /// <param name="operationWithParameters">Operation with parameters.</param>
        /// <returns>Operation without parameters.</returns>
        private String RemoveParameters(String operationWithParameters)
        {
            int paramsStart = mServerActivity.Operation.IndexOf("?");
            if (paramsStart != -1)
                return operationWithParameters.Substring(0, paramsStart);
            else
                return operationWithParameters;
        }

        /// <summary>
        /// Actually performs the server activity.
        /// </summary>
        /// <param name="ec">Context.</param>
        protected override void Execute(ExecutionContext ec)
        {
            FndConnection conn = ec.GetPooledConnection();
            try
            {
                AddContextParameters(conn);
                conn.Invoke(mServerActivity.Interface, RemoveParameters(mServerActivity.Operation), mServerActivity.RequestBody, mServerActivity.ResponseBody);
            }
            finally
            {
                // The context is cleared before the connection returns to the pool, so this
                // activity's parameters do not reach the next user of that connection.
                conn.ApplicationContext.Clear();
                ec.ReleasePooledConnection(conn);
            }
        }
    }
}
