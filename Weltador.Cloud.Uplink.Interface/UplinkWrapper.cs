/*
 * Answers each posted script: parses it, runs its commands against the Application Server with
 * this uplink's key container and application version, and returns the same command collection as
 * UTF-8 text with results and uplink version filled in. One instance serves each call and calls
 * may overlap, so the only shared state is static.
 */
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;

using Weltador.Cloud.Scripting;
using Weltador.Cloud.Scripting.Execution;

namespace Weltador.Cloud.Uplink.Interface
{
    /// <summary>
    /// The service behind the script endpoint: parses a posted script, runs it against the
    /// Application Server and answers the script with the results filled in.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UplinkWrapper : IUplinkService
    {
        private static readonly string mUplinkVersion = typeof(UplinkWrapper).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Must be assigned before the host receives a call; every request reads its settings from
        /// it.
        /// </summary>
        public static Server Server { get; set; }

        public Stream ExecuteScript(Stream script)
        {
            ServerCommandCollection commands = new Parser().ParseScript(script, mUplinkVersion);
            Trace.WriteLine(string.Format("Executing script '{0}' as '{1}'.", commands.Name, commands.RunAs));

            ExecutionContext ec = new ExecutionContext(commands.RunAs, commands.ClientLocale, Server.KeyContainerName,
                                                       Server.AppServerURL, commands, Server.ApplicationVersion);
            try
            {
                // An ExecutionAbortException is caught below and the script still returns with the
                // results filled in so far; other exceptions propagate to WCF.
                ExecutorFactory.CreateFromServerCall(commands).TryExecute(ec);
            }
            catch (ExecutionAbortException)
            {
                Trace.WriteLine(string.Format("Execution of script '{0}' aborted.", commands.Name));
            }

            // Current is null outside a WCF web request, and then no content type is set.
            if (WebOperationContext.Current != null)
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain; charset=utf-8";
            commands.CustomerUplinkVersion = mUplinkVersion;
            return new MemoryStream(Encoding.UTF8.GetBytes(commands.ToScript(false)));
        }
    }
}
