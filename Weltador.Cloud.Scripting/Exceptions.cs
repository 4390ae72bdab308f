/*
 * Exceptions that carry an error raised in an earlier server transaction, holding the message,
 * where the error was raised (kept in Exception.Source) and the UTC time it happened.
 */
using System;

namespace Weltador.Cloud.Scripting
{
    public class PropagatedException : Exception
    {
        private DateTime mUTCTimestamp;

        public DateTime UTCTimeStamp
        {
            get
            {
                return mUTCTimestamp;
            }
        }

        public PropagatedException(DateTime utcTimestamp, string source, string message) : base (message)
        {
            mUTCTimestamp = utcTimestamp;
            // Source is set here after construction because the base constructor receives only the
            // message.
            base.Source = source;
        }
    }	

    public class PropagatedSystemException : PropagatedException
    {
        public PropagatedSystemException(DateTime timestamp, string source, string message)
            : base(timestamp, source, message) { }
    }
}
