using System;

namespace Weltador.Cloud.Uplink
{
    /// <summary>
    /// Options of the requests to the file transfer service (FTS) of the Application Server.
    /// </summary>
    [Flags]
    public enum FtsOption
    {
        /// <summary>
        /// Each value is a distinct bit, so options combine with | and are stored as an int in
        /// FtsOptions.
        /// </summary>
        None = 0,
        SendChunked = 1,
        UseDefaultCredentials = 2,
        KeepAlive = 4,
        Expect100Continue = 8,
        PreAuthenticate = 16,
        UnsafeAuthenticatedConnectionSharing = 32,
        SendHead = 64
    }

    public static class FtsOptionExtensions
    {
        public static bool IsSet(this FtsOption options, FtsOption option)
        {
            // True only when every bit of option is set. IsSet(None) is always true, because x & 0
            // equals 0.
            return (options & option) == option;
        }
    }
}
