/*
 * Entry point that either runs the service under the service control manager or, when started from
 * a console, installs, uninstalls or debugs it. The command-line arguments are joined and matched
 * against a few switches. InstallHelper runs the installers in this assembly, ProjectInstaller
 * among them, and IsServiceInstalled decides whether an install or an uninstall is needed.
 * RunInteractive lets Service1 run in a console by invoking ServiceBase's protected start and stop
 * methods.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace da_DataProcessService
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Same hook and Init call that the Service1 constructor makes, done here before any
            // switch is handled.
            DG.Utils.AsMgr asm = new DG.Utils.AsMgr();
            asm.Hook(AppDomain.CurrentDomain);
            asm.Init("");

            // False when the service control manager starts the process, which takes the
            // ServiceBase.Run path below.
            if (Environment.UserInteractive)
            {
                // Arguments are joined with no separator, so {"/i"} matches "/i", while {"/i",
                // "x"} becomes "/ix" and falls to the default case.
                string parameter = string.Concat(args);
                string svcPath = Assembly.GetExecutingAssembly().Location;

                // Any install error is written to the console and sets a non-zero exit code.
                try
                {
                    switch (parameter)
                    {
                        case "--install":
                        case "/i":
                            // An install is attempted only when the service is not already
                            // registered.
                            if (!IsServiceInstalled())
                            {
                                System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                    new string[] { Assembly.GetExecutingAssembly().Location });
                            }
                            break;
                        case "--uninstall":
                        case "/u":
                            if(IsServiceInstalled())
                            {
                                System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                    new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                            }
                            break;
                        case "--debug":
                        case "/d":
                            RunInteractive(new ServiceBase[] { new Service1() });
                            break;
                        // With no recognised switch, as when the program is started with no
                        // arguments, the call toggles: an installed service is uninstalled, and
                        // otherwise the service is installed.
                        default:
                            if (IsServiceInstalled())
                            {
                                System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                    new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                            }
                            else
                            {
                                System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                                    new string[] { Assembly.GetExecutingAssembly().Location });
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.ToString());
                    Environment.ExitCode = 1;
                }
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new Service1() });
            }
        }//Main

        /// <summary>
        /// Reading Status throws InvalidOperationException when no service by that name exists,
        /// which is the not-installed case. Any other error is written to the event log under the
        /// source ServiceManager and also reported as not installed.
        /// </summary>
        private static bool IsServiceInstalled()
        {
            bool bRet = false;
            using (var controller = new ServiceController("da_DataProcessService"))
            {
                try
                {
                    var status = controller.Status;
                    bRet = true;
                }
                catch (System.InvalidOperationException)
                {
                    bRet = false;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.EventLog.WriteEntry(
                        "ServiceManager", ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    bRet = false;
                }
            }

            return bRet;
        }

        private static void RunInteractive(ServiceBase[] servicesToRun)
        {
            Console.WriteLine("Running in interactive mode.\n");

            // OnStart and OnStop are protected, so they are reached through reflection; each
            // service is passed an empty argument array.
            MethodInfo onStartMethod =
                typeof(ServiceBase).GetMethod(
                    "OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write(
                    "Starting {0}... ", service.ServiceName);
                onStartMethod.Invoke(service, new object[] { new string[] { } });
                Console.Write("started");
            }

            Console.WriteLine(
                "\n\nPress any key to stop the services and end the process...");
            // Blocks until a key is pressed while the services stay started.
            Console.ReadKey();
            Console.WriteLine();

            MethodInfo onStopMethod =
                typeof(ServiceBase).GetMethod(
                    "OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Stopping {0}... ", service.ServiceName);
                onStopMethod.Invoke(service, null);
                Console.WriteLine("stopped");
            }

            Console.WriteLine("\nAll services stopped.");

            // Keep the console alive for a second to allow the user to see the message.
            Thread.Sleep(1000);
        }//RunInteractive
    }
}
