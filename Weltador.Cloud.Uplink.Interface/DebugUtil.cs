using System.Diagnostics;

namespace Weltador.Cloud.Uplink.Interface
{
    public static class DebugUtil
    {
        /// <summary>
        /// Sends Trace (and Debug) output into an event log.
        /// </summary>
        public static void LogToEventLog(EventLog eventLog)
        {
            // Added to the listeners already registered. AutoFlush writes each entry at once.
            Trace.Listeners.Add(new EventLogTraceListener(eventLog));
            Trace.AutoFlush = true;
        }
    }
}
