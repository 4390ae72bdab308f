/*
 * Starts the uplink service host from the console and keeps it running until the user presses
 * Enter. Command-line switches are collected first; the help switch exits early, and the other
 * switches add console or file trace listeners and choose where the configuration comes from. The
 * configuration comes from an XML file given with -configFile, or from app settings if none is
 * given. The server built from it is stored in the static UplinkWrapper.Server before its service
 * host is created and opened. After that, the application server and the cloud uplink are each
 * initialised only when their settings are present, and the host is closed on exit unless it is
 * already closed.
 */
using Weltador.Cloud.Uplink.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Weltador.Cloud.Uplink.ConsoleApplication
{
   class Program
   {
      /// <summary>
      /// Called only when a help switch is present; it resets the colour to gray so later output is
      /// not left in cyan.
      /// </summary>
      private static void DisplayUsage()
      {
         Console.ForegroundColor = ConsoleColor.Cyan;
         Console.Out.WriteLine("WELTADOR Uplink Parameters");
         Console.Out.WriteLine("-logToConsole");
         Console.Out.WriteLine(" Logs debug output to the console.");
         Console.Out.WriteLine("-logToFile");
         Console.Out.WriteLine(" Logs debug output to the file: UplinkServer.log.");
         Console.Out.WriteLine("-configFile \"WELTADORCloudUplinkService - xxx.xml\"");
         Console.Out.WriteLine(" Uses the parameters from the xxx service.");
         Console.ForegroundColor = ConsoleColor.Gray;
      }

      static void Main(string[] args)
      {
         // Holds each distinct argument once, and repeated switches collapse to one key. The
         // default comparer is case-sensitive, so "-LogToConsole" does not match here, while
         // -configFile below is matched ignoring case.
         var arguments = new Dictionary<string, bool>();
         foreach (var parameter in args)
         {
            if (!arguments.ContainsKey(parameter))
            {
               arguments[parameter] = true;
            }
         }

         // The help check runs before any listener is added or any file is touched.
         if (arguments.ContainsKey("/?") || arguments.ContainsKey("-?"))
         {
            DisplayUsage();
            return;
         }

         Console.ForegroundColor = ConsoleColor.Cyan;
         Console.Out.WriteLine("Starting WELTADOR Uplink...");
         Console.ForegroundColor = ConsoleColor.Gray;

         Console.Out.WriteLine("Reading parameters...");
         Console.ForegroundColor = ConsoleColor.Cyan;
         
         if (arguments.ContainsKey("-logToConsole"))
         {
            // In .NET Framework, Debug.Listeners and Trace.Listeners are the same collection, so
            // Trace output also reaches the console through this listener.
            var textListener = new TextWriterTraceListener(Console.Out);
            Debug.Listeners.Add(textListener);
         }

         string cfgFile = null;
         // An index loop is used because the file path is the argument after the switch. For args
         // {"-configFile","a.xml"}, i=0 matches, Length 2 > 1, so cfgFile becomes "a.xml". If the
         // switch is repeated, the last one wins.
         for (int i = 0; i < args.Length; ++i)
         {
            var arg = args[i];
            if (String.Equals(arg, "-configFile", StringComparison.InvariantCultureIgnoreCase))
            {
               // Make sure there are enough arguments.
               if (args.Length <= (i + 1))
               {
                  Console.ForegroundColor = ConsoleColor.Red;
                  Console.WriteLine("-configFile argument set, but no file specified.");
                  Console.ForegroundColor = ConsoleColor.Gray;
                  return;
               }

               cfgFile = args[i + 1];
               // A missing file ends the program before any log file is created.
               if (!File.Exists(cfgFile))
               {
                  Console.ForegroundColor = ConsoleColor.Red;
                  Console.WriteLine(string.Format("Config file: {0}, doesn't exist", cfgFile));
                  Console.ForegroundColor = ConsoleColor.Gray;
                  return;
               }
            }
         }

         
         if (arguments.ContainsKey("-logToFile"))
         {
            // For "svc.xml" the log is "svc.log" next to it; otherwise "UplinkServer.log" in the
            // working directory. File.CreateText overwrites an existing log.
            string logFile = !string.IsNullOrEmpty(cfgFile) ?
                                 Path.ChangeExtension(cfgFile, ".log") :
                                 "UplinkServer.log";
            var fileListener = new TextWriterTraceListener(File.CreateText(logFile));
            Trace.Listeners.Add(fileListener);
            // AutoFlush makes each write reach the file at once, not only at the Flush on exit.
            Trace.AutoFlush = true;
         }
        
         IUplinkConfiguration config = null; 
         if(!string.IsNullOrEmpty(cfgFile))
            config = UplinkConfiguration.Create(cfgFile);
         else
            config = AppSettingsUplinkConfiguration.CreateUplinkConfiguration();

         // A failed assert reports through the listeners, but nothing here returns from Main, so
         // startup continues with the missing value.
         Trace.Assert(!String.IsNullOrEmpty(config.AppServerURL), "The Application Server URL has not been added to the configuration file.");
         Trace.Assert(!String.IsNullOrEmpty(config.UplinkURL), "The Uplink URL has not been added to the configuration file.");
         Trace.Assert(!String.IsNullOrEmpty(config.SystemID), "The System ID has not been added to the configuration file.");
         Trace.Assert(!String.IsNullOrEmpty(config.SystemName), "The System Name has not been added to the configuration file.");
         Trace.Assert(!String.IsNullOrEmpty(config.WELTADORCloudDownlinkURL), "The WELTADORCloud Downlink URL has not been added to the configuration file.");
         Trace.Assert(!String.IsNullOrEmpty(config.KeyContainerName), "The customer key container name has not been set in the configuration file.");

         var server = Server.Create(config);
            // The static is set before CreateServiceHost and Open, so it is in place before the
            // host starts.
            UplinkWrapper.Server = server;
         var host = server.CreateServiceHost(true);
         foreach (var endpoint in host.Description.Endpoints)
         {
            Console.WriteLine("Endpoint - address:  {0}", endpoint.Address);
            Console.WriteLine("         - binding name:\t\t{0}", endpoint.Binding.Name);
            Console.WriteLine("         - contract name:\t\t{0}", endpoint.Contract.Name);
            Console.WriteLine();
         }

         host.Open();         

         if (!String.IsNullOrEmpty(server.AppServerURL))
         {
            Console.ForegroundColor = ConsoleColor.Gray;
            server.PingApplicationServer();
            server.InitializeApplicationServer();
         }

         if (!String.IsNullOrEmpty(server.WELTADORCloudDownlinkURL) &&
             !String.IsNullOrEmpty(server.SystemID) &&
             !String.IsNullOrEmpty(server.UplinkURL))
         {
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine("Connecting to WELTADOR Cloud");
            // If the uplink fails, the host is closed at once, but the program still waits for
            // Enter.
            if (!server.InitializeUplink())
            {
               Console.ForegroundColor = ConsoleColor.Red;
               Trace.WriteLine("Failed to connect to WELTADOR Cloud.");
               Console.ForegroundColor = ConsoleColor.Gray;
               host.Close();
            }
            else
            {
               Console.ForegroundColor = ConsoleColor.Green;
               Console.WriteLine("Connection to WELTADOR Cloud established.");
               Console.ForegroundColor = ConsoleColor.Cyan;
               Console.WriteLine("Uplink Started.");
            }
         }

         Console.ForegroundColor = ConsoleColor.Gray;
         Console.WriteLine("[Press Enter to Exit]");
         // Blocks until the user enters input.
         Console.Read();

         Trace.Flush();
         // Skips a second Close when the host was already closed after a failed uplink.
         if (host.State != System.ServiceModel.CommunicationState.Closed)
         {
            host.Close();
         }
      }
   }
}
