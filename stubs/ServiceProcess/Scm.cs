// Stand-in for the Windows Service Control Manager's database (not available here): services are the
// registry keys SYSTEM\CurrentControlSet\Services\<name> under Registry.LocalMachine as on Windows
// (Mono keeps them in files: $MONO_REGISTRY_PATH, else /etc/mono/registry). The run state of a
// service lives in files of a run folder: <name>.pid (the process started), <name>.state (written
// by ServiceBase.Run: Running, StopPending, Stopped <exit code>) and <name>.stop (a stop request).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

[assembly: InternalsVisibleTo("sc")]

namespace System.ServiceProcess
{
    internal static class Scm
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        internal const string NameVariable = "SCM_SERVICE_NAME";
        internal const string ArgsVariable = "SCM_START_ARGS";

        internal static RegistryKey OpenService(string serviceName, bool writable = false)
        {
            return Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + serviceName, writable);
        }

        /// <summary>
        /// Windows refuses to create a service that already exists; here CreateSubKey opens the
        /// existing key and overwrites its values.
        /// </summary>
        internal static void Create(string serviceName, string displayName, string description, string imagePath, ServiceStartMode startType)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServicesKey + "\\" + serviceName))
            {
                key.SetValue("ServiceName", serviceName); // Mono's registry keeps key names in lower case only
                key.SetValue("ImagePath", imagePath, RegistryValueKind.ExpandString);
                key.SetValue("DisplayName", string.IsNullOrEmpty(displayName) ? serviceName : displayName);
                key.SetValue("Description", description ?? "");
                key.SetValue("Start", (int)startType, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Windows only marks a running service for deletion; here the key goes at once.
        /// </summary>
        internal static void Delete(string serviceName)
        {
            Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + "\\" + serviceName);
        }

        internal static string RunFile(string serviceName, string extension)
        {
            string registryPath = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            string dir = Path.Combine(string.IsNullOrEmpty(registryPath) ? Path.GetTempPath() : registryPath, "scm-run");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, serviceName.ToLowerInvariant() + extension);
        }

        internal static string ReadRunFile(string serviceName, string extension)
        {
            string file = RunFile(serviceName, extension);
            try
            {
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        internal static void WriteState(string serviceName, string state)
        {
            string file = RunFile(serviceName, ".state");
            File.WriteAllText(file + ".new", state);
            File.Copy(file + ".new", file, true);
            File.Delete(file + ".new");
        }

        internal static ServiceControllerStatus Status(string serviceName)
        {
            int pid;
            if (!int.TryParse(ReadRunFile(serviceName, ".pid"), out pid) || !IsAlive(pid))
            {
                return ServiceControllerStatus.Stopped;
            }
            string state = ReadRunFile(serviceName, ".state");
            if (state == null)
            {
                return ServiceControllerStatus.StartPending;
            }
            if (state.StartsWith("Stop"))
            {
                return state.StartsWith("Stopped") ? ServiceControllerStatus.Stopped : ServiceControllerStatus.StopPending;
            }
            return File.Exists(RunFile(serviceName, ".stop")) ? ServiceControllerStatus.StopPending : ServiceControllerStatus.Running;
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
