namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Creates server command executors from server commands.
    /// </summary>
    public class ExecutorFactory
    {
        /// <summary>
        /// Returns an executor constructed from a server command. 
        /// </summary>
        /// <param name="call">Server command.</param>
        /// <returns>Executor.</returns>
        public static ExecuteBase CreateFromServerCall(ServerBase call)
        {
            // Checks run in order, so a type deriving from an earlier entry matches that earlier
            // entry first. Unsupported call types return null, which callers must handle.
            if (call is ServerCommandCollection)
                return new ServerCommandsExecutor(call as ServerCommandCollection);
            else if (call is ServerSelect)
                return new ExecuteSelect(call as ServerSelect);
            else if (call is ServerMethod)
                return new ExecuteMethod(call as ServerMethod);
            else if (call is ServerAuthentication)
                return new ExecuteAuthentication(call as ServerAuthentication);
            else if (call is ServerActivity)
                return new ExecuteActivity(call as ServerActivity);
            else if (call is ServerBlock)
                return new ExecuteBlock(call as ServerBlock);
            else //Not supported
                return null;
        }
    }
}
