using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CamsFpHandler
{
    class ProcManager
    {
        /// <summary>
        /// To kill every other process that holds the given port, and wait until none holds it
        /// </summary>
        /// <param name="port"></param>
        public static void KillByPort(int port)
        {
            int ownPID = Process.GetCurrentProcess().Id;
            // A killed process lets go of the port only once it has exited, so the port is checked again
            // for at most five seconds.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                List<PRC> holders = getNetStatPorts().FindAll(prc => prc.Port == port && prc.PID > 0 && prc.PID != ownPID);
                if (holders.Count == 0)
                {
                    return;
                }
                foreach (PRC prc in holders)
                {
                    try
                    {
                        Logger.info("Killing " + prc.Protocol + " port " + prc.Port + " holder PID " + prc.PID);
                        Process.GetProcessById(prc.PID).Kill();
                    }
                    catch (Exception e)
                    {
                        Logger.error("KillByPort: " + e.Message);
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// To list the TCP and UDP connections of the machine with netstat
        /// </summary>
        /// <returns></returns>
        public static List<PRC> getNetStatPorts()
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo startInfo = new ProcessStartInfo("netstat", windows ? "-a -n -o" : "-a -n -p");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;

            List<PRC> ports = new List<PRC>();
            using (Process netstat = Process.Start(startInfo))
            {
                String line;
                while ((line = netstat.StandardOutput.ReadLine()) != null)
                {
                    String[] columns = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (columns.Length < 4 || !(columns[0].ToLower().StartsWith("tcp") || columns[0].ToLower().StartsWith("udp")))
                    {
                        continue;
                    }
                    // Windows: Proto, Local Address, ...; elsewhere: Proto, Recv-Q, Send-Q, Local Address, ...
                    String localAddress = columns[windows ? 1 : 3];
                    String pid = columns[columns.Length - 1].Split('/')[0];
                    PRC prc = new PRC();
                    prc.Protocol = columns[0];
                    int value;
                    prc.Port = int.TryParse(localAddress.Substring(localAddress.LastIndexOf(':') + 1), out value) ? value : 0;
                    prc.PID = int.TryParse(pid, out value) ? value : 0;
                    ports.Add(prc);
                }
                netstat.WaitForExit();
            }
            return ports;
        }
    }
}
