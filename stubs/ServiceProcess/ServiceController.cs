// Stand-in for System.ServiceProcess.ServiceController (the Windows Service Control Manager is not
// here, and Mono's GetServices() throws on Linux): lists the services of the registry, starts a
// service's ImagePath command under mono with the start arguments in SCM_START_ARGS, asks it to stop
// through a stop-request file that ServiceBase.Run polls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public class ServiceController : Component
    {
        private string mServiceName;

        public ServiceController(string name)
        {
            mServiceName = name;
        }

        public string ServiceName
        {
            get { return mServiceName; }
        }

        public string DisplayName
        {
            // A service missing from the registry gives its own name here; the framework's
            // DisplayName throws an InvalidOperationException for it.
            get
            {
                using (RegistryKey key = Scm.OpenService(mServiceName))
                {
                    return key == null ? mServiceName : (string)key.GetValue("DisplayName", mServiceName);
                }
            }
        }

        public ServiceControllerStatus Status
        {
            // Read anew on each access in this stub; the framework's ServiceController caches the
            // status until Refresh is called.
            get { return Scm.Status(mServiceName); }
        }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(Scm.ServicesKey))
            {
                foreach (string keyName in root == null ? new string[0] : root.GetSubKeyNames())
                {
                    using (RegistryKey key = root.OpenSubKey(keyName))
                    {
                        if (key.GetValue("ImagePath") != null)
                        {
                            services.Add(new ServiceController((string)key.GetValue("ServiceName", keyName)));
                        }
                    }
                }
            }
            return services.ToArray();
        }

        public void Start()
        {
            Start(new string[0]);
        }

        public void Start(string[] args)
        {
            string imagePath;
            using (RegistryKey key = Scm.OpenService(mServiceName))
            {
                imagePath = key == null ? null : (string)key.GetValue("ImagePath");
            }
            if (imagePath == null)
            {
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", mServiceName));
            }
            if (Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException(string.Format("An instance of the service {0} is already running.", mServiceName));
            }
            File.Delete(Scm.RunFile(mServiceName, ".state"));
            File.Delete(Scm.RunFile(mServiceName, ".stop"));

            // The ImagePath is a quoted command line: sh splits it; the output goes to <name>.log.
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c 'eval \"exec mono --debug $SCM_IMAGE_PATH\" </dev/null >>\"$SCM_LOG\" 2>&1'");
            info.UseShellExecute = false;
            info.EnvironmentVariables["SCM_IMAGE_PATH"] = Environment.ExpandEnvironmentVariables(imagePath);
            info.EnvironmentVariables["SCM_LOG"] = Scm.RunFile(mServiceName, ".log");
            info.EnvironmentVariables[Scm.NameVariable] = mServiceName;
            info.EnvironmentVariables[Scm.ArgsVariable] = string.Join("\n", args);
            using (Process process = Process.Start(info))
            {
                File.WriteAllText(Scm.RunFile(mServiceName, ".pid"), process.Id.ToString());
            }
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException(string.Format("Cannot stop {0} service on computer '.'. The service has not been started.", mServiceName));
            }
            File.WriteAllText(Scm.RunFile(mServiceName, ".stop"), "");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow - start > timeout)
                {
                    throw new System.TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(200);
            }
        }
    }
}
