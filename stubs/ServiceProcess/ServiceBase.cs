// Stand-in for System.ServiceProcess.ServiceBase (the Windows Service Control Manager is not here):
// Run takes the service name and start arguments that ServiceController.Start hands over, runs
// OnStart, reports Running and polls for the stop request; then runs OnStop and ends the process
// with the service's ExitCode (a non-zero one is logged as the Service Control Manager does).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        private bool mStopped;

        public string ServiceName { get; set; }

        public int ExitCode { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public void Stop()
        {
            if (!mStopped)
            {
                mStopped = true;
                OnStop();
            }
        }

        /// <summary>
        /// An empty services array ends here at once with the state Stopped 0; the framework's Run
        /// throws an ArgumentException for it.
        /// </summary>
        public static void Run(ServiceBase[] services)
        {
            string name = Environment.GetEnvironmentVariable(Scm.NameVariable);
            if (string.IsNullOrEmpty(name))
            {
                Console.Error.WriteLine("Cannot start service from the command line or a debugger. A Windows Service must first be installed and then started.");
                return;
            }
            string startArgs = Environment.GetEnvironmentVariable(Scm.ArgsVariable);
            foreach (ServiceBase service in services)
            {
                try
                {
                    service.OnStart(string.IsNullOrEmpty(startArgs) ? new string[0] : startArgs.Split('\n'));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Service cannot be started. " + e);
                    service.ExitCode = service.ExitCode == 0 ? 1064 : service.ExitCode; // ERROR_EXCEPTION_IN_SERVICE
                    service.mStopped = true;
                }
            }
            string stopFile = Scm.RunFile(name, ".stop");
            if (Array.Exists(services, s => !s.mStopped))
            {
                Scm.WriteState(name, "Running");
                while (Array.Exists(services, s => !s.mStopped) && !File.Exists(stopFile))
                {
                    Thread.Sleep(200);
                }
                Scm.WriteState(name, "StopPending");
            }
            int exitCode = 0;
            foreach (ServiceBase service in services)
            {
                service.Stop();
                exitCode = exitCode == 0 ? service.ExitCode : exitCode;
            }
            if (exitCode != 0)
            {
                LogTermination(name, exitCode);
            }
            Scm.WriteState(name, "Stopped " + exitCode);
            File.Delete(stopFile);
            Environment.ExitCode = exitCode;
        }

        private static void LogTermination(string name, int exitCode)
        {
            const string source = "Service Control Manager";
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "System");
            }
            EventLog.WriteEntry(source, string.Format("The {0} service terminated with the following service-specific error: {1}", name, exitCode), EventLogEntryType.Error, 7024);
        }
    }
}
