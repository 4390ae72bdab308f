namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Executes a collection of server commands through one child executor per command.
    /// </summary>
    public class ServerCommandsExecutor : ExecuteBase
    {
        protected ServerCommandCollection mServerCommands;

        /// <summary>
        /// Constructs an executor for a collection of server commands.
        /// </summary>
        /// <param name="commands">Server commands to execute.</param>
        public ServerCommandsExecutor(ServerCommandCollection commands) : base(true, commands)
        {
            mServerCommands = commands;
            // One executor per call, in the same order as ServerCalls. Unsupported calls add a
            // null entry.
            foreach (ServerBase call in mServerCommands.ServerCalls)
                mExecutors.Add(ExecutorFactory.CreateFromServerCall(call));
        }
    }
}
