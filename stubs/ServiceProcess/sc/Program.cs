// Stand-in for Windows' sc.exe (the Service Control Manager's command line is not here), on the
// ServiceProcess stand-in: create, delete, start (waits while it starts), stop (waits), query.
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace ServiceControl
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static int Run(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            if (command == "create" && args.Length >= 3)
            {
                // The image path is positional here, where Windows' sc takes it as a binPath=
                // option.
                Scm.Create(args[1], args.Length > 3 ? args[3] : null, null, args[2], ServiceStartMode.Manual);
            }
            else if (command == "delete" && args.Length == 2)
            {
                Scm.Delete(args[1]);
            }
            else if (command == "start" && args.Length >= 2)
            {
                new ServiceController(args[1]).Start(args.Skip(2).ToArray());
                Wait(args[1]);
            }
            else if (command == "stop" && args.Length == 2)
            {
                new ServiceController(args[1]).Stop();
                Wait(args[1]);
            }
            else if (command == "query")
            {
                foreach (ServiceController sc in ServiceController.GetServices().Where(s => args.Length < 2 || s.ServiceName == args[1]))
                {
                    Print(sc.ServiceName);
                }
            }
            else
            {
                Console.Error.WriteLine("usage: sc create <name> <image path> [<display name>] | delete <name> | start <name> [<arg>...] | stop <name> | query [<name>]");
                return 1;
            }
            return 0;
        }

        static void Wait(string name)
        {
            // Polls at most 150 times every 200 ms (30 seconds) while the state ends in Pending;
            // Windows' sc returns at once.
            for (int i = 0; i < 150 && Scm.Status(name).ToString().EndsWith("Pending"); i++)
            {
                Thread.Sleep(200);
            }
            Print(name);
        }

        static void Print(string name)
        {
            ServiceControllerStatus status = Scm.Status(name);
            string state = Scm.ReadRunFile(name, ".state");
            Console.WriteLine("{0}: {1}{2}", name, status, status == ServiceControllerStatus.Stopped && state != null && state.StartsWith("Stopped ") ? " (exit code " + state.Substring(8) + ")" : "");
        }
    }
}
