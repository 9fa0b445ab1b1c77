/*
 * Entry point for a Windows service that also installs itself. Run by the service control manager
 * it hosts Service1; run from a console it installs the service if needed and starts it, or
 * uninstalls it with -uninstall. Installation goes through ManagedInstallerClass with this
 * assembly's own path, and ServiceController finds the service by GlobalProperties.ServiceName to
 * read its status and start it.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;


namespace CamsFpHandler
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};
            // Only the service control manager runs the service; a start from a console goes on to install or uninstall
            if (!Environment.UserInteractive)
            {
                ServiceBase.Run(ServicesToRun);
            }





            // Any argument other than the two below does nothing, while no argument at all
            // installs and starts the service.
            if (Environment.UserInteractive)
            {
                 
                if (args.Length > 0)
                {
                    switch (args[0])
                    {
                        /*install program*/
                        case "-install":
                            installService();
                            break;
                        case "-uninstall": 
                            {
                                Logger.fileLog("Enter into uninstall service");
                                
                                // /u makes InstallHelper uninstall the installers in this assembly
                                // instead of installing them.
                                string[] unInstallParam = { "/u", Assembly.GetExecutingAssembly().Location };
                                ManagedInstallerClass.InstallHelper(unInstallParam);
                            }
                            break;
                        default:
                            break;
                    }
                   
                }
                else
                {
                    installService();
                }
            }



        }

        /// <summary>
        /// To install service
        /// </summary>
        public static void installService()
        {
            // An existing service is only started when needed; otherwise the assembly is
            // installed, and after a 100 ms pause the same status check starts it.
            Logger.fileLog("Enter into install service");
            bool isServiceInstalled = checkServiceInstalled();
            Logger.fileLog("Service is installed : " + isServiceInstalled);
            if (isServiceInstalled)
            {
                checkServiceStatusAndExecute();
            }
            else
            {
                Logger.fileLog("Service is not installed installing service");

                String[] commands = { Assembly.GetExecutingAssembly().Location };

                ManagedInstallerClass.InstallHelper(commands);
                Thread.Sleep(100); 
                checkServiceStatusAndExecute();
            }
        }

        //To check whether service is already installed
        public static bool checkServiceInstalled()
        {
            // Compares the exact service name against every service on the machine.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController ctrl in services)
            {
                if (ctrl.ServiceName == GlobalProperties.ServiceName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// To check whether service is running or not and takes neccessary action
        /// </summary>
        public  static string checkServiceStatusAndExecute()
        {
            // Stopped, paused and stop-pending all lead to startService, running and start-pending
            // are left alone, and the returned text names what was done.
            Logger.fileLog("Checking service status...........");
            ServiceController service = new ServiceController(GlobalProperties.ServiceName);

                switch (service.Status)
                {
                    case ServiceControllerStatus.Running:
                        Logger.fileLog("Service is already running");
                        return "Running";
                        

                    case ServiceControllerStatus.Stopped:
                        Logger.fileLog("Service status is stopped");
                        return startService();
                       

                    case ServiceControllerStatus.Paused:
                        Logger.fileLog("Service status is paused");
                        return startService();
                       

                    case ServiceControllerStatus.StopPending:
                        Logger.fileLog("Service status is stopPending");
                        return startService();
                       

                    case ServiceControllerStatus.StartPending:
                        Logger.fileLog("Service status is startPending");
                        return "Starting";
                        

                    default:
                        return "Status Changing";
                        
                }

        }
        /// <summary>
        /// to start service
        /// </summary>
        /// <returns></returns>
        public static string startService()
        {
            Logger.fileLog("Starting service");
            // WaitForStatus has no timeout, so this blocks until the service reports Running.
            ServiceController service = new ServiceController(GlobalProperties.ServiceName);
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running);
            Logger.fileLog("Service started");
            return "Started";
        }
    }
}
