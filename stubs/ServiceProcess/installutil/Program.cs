// Stand-in for the framework's InstallUtil.exe (Mono's creates no working context): runs the
// [RunInstaller(true)] installers of an assembly in a TransactedInstaller whose context holds the
// /name=value options and /assemblypath; keeps the saved state in <assembly>.InstallState for /u.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace InstallUtil
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Only the last argument that names an existing file is installed; the framework's
            // InstallUtil handles every assembly named on its command line.
            string path = args.Where(File.Exists).Select(Path.GetFullPath).LastOrDefault();
            if (path == null)
            {
                Console.Error.WriteLine("usage: installutil [/u] [/name=value ...] <assembly>");
                return 1;
            }
            string[] options = args.Where(a => !File.Exists(a)).ToArray();
            TransactedInstaller installer = new TransactedInstaller();
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run != null && run.RunInstaller && typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    Console.WriteLine("Installer: " + type.FullName);
                    installer.Installers.Add((Installer)Activator.CreateInstance(type));
                }
            }
            installer.Context = new InstallContext(null, options.Concat(new[] { "/assemblypath=" + path }).ToArray());
            string stateFile = Path.ChangeExtension(path, ".InstallState");
            BinaryFormatter formatter = new BinaryFormatter();
            if (options.Contains("/u") || options.Contains("/uninstall"))
            {
                Hashtable state = null;
                if (File.Exists(stateFile))
                {
                    using (FileStream stream = File.OpenRead(stateFile))
                    {
                        state = (Hashtable)formatter.Deserialize(stream);
                    }
                }
                installer.Uninstall(state);
                File.Delete(stateFile);
                Console.WriteLine("The uninstall has completed.");
            }
            else
            {
                Hashtable state = new Hashtable();
                installer.Install(state);
                using (FileStream stream = File.Create(stateFile))
                {
                    formatter.Serialize(stream, state);
                }
                Console.WriteLine("The install has completed.");
            }
            return 0;
        }
    }
}
