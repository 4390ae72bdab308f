/*
 * Thrown after an error is recorded to stop all further execution.
 */
using System;

namespace Weltador.Cloud.Scripting.Execution
{
    public class ExecutionAbortException : Exception
    {
        public ExecutionAbortException() { }
    }

}
