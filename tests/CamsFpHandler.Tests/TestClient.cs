using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CamsFpHandler.Tests
{
    /// <summary>
    /// A client of the service on 127.0.0.1:53124, and the service's start and stop as mono-service calls them
    /// </summary>
    static class TestClient
    {
        public static void callService(Service1 service, String method, params object[] args)
        {
            typeof(Service1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        public static void start(Service1 service)
        {
            callService(service, "OnStart", new object[] { new string[0] });
        }

        /// <summary>
        /// Sends one request, with the multipart field txnid when given (in a segment of its own after the headers), and
        /// returns the body of its 200 answer
        /// </summary>
        public static String send(String method, String path, String txnid = null)
        {
            String headers = "";
            String body = "";
            if (txnid != null)
            {
                body = "--b\r\nContent-Disposition: form-data; name=\"txnid\"\r\n\r\n" + txnid + "\r\n--b--\r\n";
                headers = "Content-Type: multipart/form-data; boundary=b\r\nContent-Length: " + body.Length + "\r\n";
            }
            using (TcpClient client = new TcpClient("127.0.0.1", 53124))
            {
                client.ReceiveTimeout = 20000;
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes(method + " " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n" + headers + "\r\n");
                stream.Write(request, 0, request.Length);
                if (body.Length > 0)
                {
                    Thread.Sleep(100);
                    request = Encoding.ASCII.GetBytes(body);
                    stream.Write(request, 0, request.Length);
                }
                String response = new StreamReader(stream).ReadToEnd();
                Assert.StartsWith("HTTP/1.1 200 OK\r\n", response);
                return response.Substring(response.IndexOf("\r\n\r\n") + 4);
            }
        }

        /// <summary>
        /// The answer's data decrypted with the security key
        /// </summary>
        public static JObject decrypt(String body, String serviceTagId, String securityKey)
        {
            JObject main = JObject.Parse(body);
            Assert.Equal(serviceTagId, (String)main["service_tag_id"]);
            return JObject.Parse(AESSecurity.decrypt((String)main["data"], securityKey));
        }
    }
}
