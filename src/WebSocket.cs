/*
 * Runs a TCP listener on port 53124 on all interfaces and passes each accepted socket to an
 * HTTPSocketHandler on its own thread. Start binds the listener and launches the polling loop in
 * listener on a new thread. Stop clears the shared listening flag, stops the listener and kills
 * whatever process holds the port. Stop uses the listener that Start creates, so Start must run
 * first.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Threading;
using System.Net.Sockets;
using System.Net;


namespace CamsFpHandler
{
    class WebSocket
    {

        private TcpListener connection;
        private string hostIP;
        protected string getLocalIP()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            // Takes whichever address the name lookup lists first, so it may be IPv4 or IPv6.
            IPAddress localIP = host.AddressList[0];
            return localIP.ToString(); 
        }
        private int hostPort = 53124;
        private bool listening;

        public WebSocket()
        {
            hostIP = getLocalIP();
		}

		/*
         *On Start - TCP Listen is called
         * 
         */
        public void Start()
        {
            Logger.fileLog("Enter into TcpListener start");
            
            connection = new TcpListener(IPAddress.Any, hostPort);
            
            try
            {
                connection.Start();
                Logger.fileLog("Enter into TcpListener is started");
            }
            catch (Exception e)
            {
                // A failed first bind is treated as the port being held by another process, which
                // is killed before binding again. If the second Start also throws, the exception
                // leaves Start and no listener thread is launched.
                ProcManager.KillByPort(hostPort);
				Logger.error(e);
				Logger.success("Existing port listener is killed");
                connection = new TcpListener(IPAddress.Any, hostPort);
                connection.Start();


            }
            listening = true;
            new Thread(new ThreadStart(this.listener)).Start();
        }
        /*
         * On Stop - TCP listener is stopped
         * 
         */
        public void Stop()
        {
             Logger.info("Listen stop triggered");
             // Cleared before connection.Stop() so the polling loop ends; a call on the stopped listener
             // that has already passed the loop check ends it too.
             listening = false;
            connection.Stop();
            try
            {
                ProcManager.KillByPort(hostPort);
            }
            catch (Exception e)
            {
                Logger.error("Stop: Exception during kill: " + e.Message);
            }
        }
        /*
         * Connection listener - Client request is accepted and handler is
         * triggered
         */
        public void listener()
        {
            Logger.fileLog("Enter into Listener");
            try
            {
                while (listening)
                {
                    // Polling Pending with a 100 ms sleep, instead of blocking in AcceptSocket,
                    // lets the loop see a cleared listening flag within about 100 ms.
                    if (!connection.Pending())
                    {

                        Thread.Sleep(100);
                    }
                    else
                    {
                        Logger.info("Listen: Waiting for request");
                        Socket firstSocket = connection.AcceptSocket();
                        if (firstSocket.Connected)
                        {
                        
                            // Each client gets its own thread, so a slow request does not hold up
                            // later accepts.
                            Thread handle = new Thread(() => this.handlRequest(firstSocket));
                            handle.Start();
                        
                        }
                    }
                

                }
            }
            catch (Exception e) when (!listening)
            {
                // Stop() overtook the loop check, and Pending() or AcceptSocket() ran on the stopped listener
                Logger.info("Listen: listener stopped " + e.Message);
            }
            
        }
        /// <summary>
        /// Runs on a per-connection thread and closes the socket once handle returns.
        /// </summary>
        private void handlRequest(Socket context)
        {
            Logger.fileLog("Enter into handle request");
            HTTPSocketHandler handler = new HTTPSocketHandler(context);
            handler.handle();
            context.Close();
            Logger.info("Listen: conection closed");
        }
    }
}
