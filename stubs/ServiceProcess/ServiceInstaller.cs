// Stand-in for System.ServiceProcess.ServiceInstaller, ServiceProcessInstaller and their enums (the
// Windows Service Control Manager is not here): Install writes the service's registry key
// (ImagePath = the quoted /assemblypath of the install context), Uninstall removes it.
using System;
using System.Collections;
using System.Configuration.Install;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7
    }

    public enum ServiceStartMode
    {
        Boot = 0, System = 1, Automatic = 2, Manual = 3, Disabled = 4
    }

    public enum ServiceAccount
    {
        LocalService = 0, NetworkService = 1, LocalSystem = 2, User = 3
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Scm.Create(ServiceName, DisplayName, Description, "\"" + Context.Parameters["assemblypath"] + "\"", StartType);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Scm.Delete(ServiceName);
        }
    }
}
