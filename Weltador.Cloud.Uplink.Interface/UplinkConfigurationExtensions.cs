/*
 * Helpers around an uplink's settings: a TCP reachability check for the Application Server, and
 * the push-register user and password decoded from their stored Base64 form.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Weltador.Cloud.Uplink
{
    public static class UplinkConfigurationExtensions
    {
        private const int PING_TIMEOUT = 5000;

        /// <summary>
        /// Opens a TCP connection to the host and port of an Application Server URL.
        /// </summary>
        /// <param name="address">Application Server URL.</param>
        /// <param name="error">Why it is not reachable.</param>
        /// <returns>True when the connection was opened within a few seconds.</returns>
        public static bool PingApplicationServer(string address, out string error)
        {
            error = null;
            try
            {
                // new Uri throws on a null or malformed address, and the catch reports that as
                // false; without an explicit port the scheme's default is used, for example 80 for
                // http.
                Uri uri = new Uri(address);
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(uri.Host, uri.Port, null, null);
                    // Waits 5000 ms at most, reported in the message as 5 seconds; disposing the
                    // client abandons the pending connect.
                    if (!result.AsyncWaitHandle.WaitOne(PING_TIMEOUT))
                    {
                        error = string.Format("Application Server {0}:{1} did not answer within {2} seconds.", uri.Host, uri.Port, PING_TIMEOUT / 1000);
                        return false;
                    }
                    // EndConnect throws when the connection was refused, which the catch reports.
                    client.EndConnect(result);
                    return true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        public static string WeltadorUser(this IUplinkConfiguration config)
        {
            return Decode(config.EncodedWeltadorUserForPushRegister);
        }

        public static string WeltadorPassword(this IUplinkConfiguration config)
        {
            return Decode(config.EncodedWeltadorPasswordForPushRegister);
        }

        private static string Decode(string encoded)
        {
            // Null or empty gives null; otherwise the Base64 is decoded to bytes read as UTF-8,
            // and invalid Base64 throws FormatException to the caller.
            return string.IsNullOrEmpty(encoded) ? null : Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }
    }
}
