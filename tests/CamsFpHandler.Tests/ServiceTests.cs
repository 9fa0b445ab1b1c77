/*
 * Checks the service's start and stop around its port 53124: without a licence a capture is still
 * answered, starting the listener ends another process bound to the port, and stopping releases
 * the port.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CamsFpHandler.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void startAnswersCaptureWithoutLicence()
        {
            Service1 service = new Service1();
            TestClient.start(service);
            try
            {
                // With no licence the answer is the bare code, not encrypted JSON.
                Assert.Equal("-202", TestClient.send("GET", "/cams/fp-scanner/capture"));
            }
            finally
            {
                TestClient.callService(service, "OnStop");
            }
        }

        [Fact]
        public void startEndsTheProcessHoldingThePort()
        {
            // SO_REUSEADDR lets the holder bind even while an earlier connection lingers on the
            // port; it prints once it listens.
            ProcessStartInfo startInfo = new ProcessStartInfo("python3", "-c \"import socket,time; s=socket.socket(); "
                + "s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1); s.bind(('0.0.0.0', 53124)); s.listen(); "
                + "print('listening', flush=True); time.sleep(60)\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            Process holder = Process.Start(startInfo);
            try
            {
                // Reading this line waits until the holder has bound the port, before the listener
                // starts.
                Assert.Equal("listening", holder.StandardOutput.ReadLine());
                WebSocket socket = new WebSocket();
                socket.Start();
                try
                {
                    // The listener must end the holder within five seconds, the span for which
                    // ProcManager.KillByPort rechecks a port.
                    Assert.True(holder.WaitForExit(5000));
                    Assert.Equal("-202", TestClient.send("POST", "/cams/fp-scanner/capture"));
                }
                finally
                {
                    socket.Stop();
                }
            }
            finally
            {
                // Kills the holder only if it is still running, so it cannot keep the port for
                // later tests.
                if (!holder.HasExited)
                {
                    holder.Kill();
                }
            }
        }

        [Fact]
        public void stopFreesThePort()
        {
            Service1 service = new Service1();
            TestClient.start(service);
            TestClient.callService(service, "OnStop");
            // A refused connection shows nothing listens any more, and binding the port right
            // after shows it is free to take.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 53124));
            TcpListener listener = new TcpListener(IPAddress.Any, 53124);
            listener.Start();
            listener.Stop();
        }
    }
}
