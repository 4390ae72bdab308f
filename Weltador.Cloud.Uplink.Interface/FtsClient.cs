using System;

namespace Weltador.Cloud.Uplink
{
    /// <summary>
    /// Client side of the file transfer service (FTS) of the Application Server.
    /// </summary>
    public static class FtsClient
    {
        private const string FTS_PATH = "fts/";

        /// <summary>
        /// The FTS address of an Application Server: same scheme, host and port, path fts/.
        /// </summary>
        public static Uri FtsFromAppServerUri(Uri appServerUri)
        {
            // Path, query and user info of the given URI are dropped. A server on port 8080 under
            // path app/ gives the same scheme, host and port 8080 with path fts/.
            return new UriBuilder(appServerUri.Scheme, appServerUri.Host, appServerUri.Port, FTS_PATH).Uri;
        }
    }
}
