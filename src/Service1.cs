/*
 * Windows service whose start and stop drive a WebSocket instance created with the service; at
 * start it also loads the license file on a background thread.
 */
using System.ServiceProcess;
using System.Threading;

namespace CamsFpHandler
{
    public partial class Service1 : ServiceBase
    {

        private WebSocket socket;


        public Service1()
        {
            InitializeComponent();
            socket = new WebSocket();
        }

        /// <summary>
        /// To start service
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            
                // The license loads on its own thread so OnStart returns at once; each request
                // also reloads the license itself, so requests before this finishes still get one.
                socket.Start();
                Logger.info("Ready to load license file");
                LicenseHandler licenseHandler = new LicenseHandler();
                Thread licenseThread = new Thread(licenseHandler.loadLicensefile
                    );
                licenseThread.Start();
                Logger.success("Service Started");
        }

        /// <summary>
        /// To stop service
        /// </summary>
        protected override void OnStop()
        {

                socket.Stop();
                Logger.success("Service stopped");
        }

        /// <summary>
        /// To get name of service
        /// </summary>
        public string logName { get; set; }
    }
}
