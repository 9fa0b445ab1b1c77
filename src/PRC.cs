/*
 * Holds a process id, a port number and a protocol name.
 */
using System;

namespace CamsFpHandler
{
    public class PRC
    {
        public int PID { set;  get; }
        public int Port { set; get; }
        public String Protocol { set; get; }
    }
}
