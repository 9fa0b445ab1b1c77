// Small working replacement of the CAMS web server's callback endpoint (the real server can't be had here).
// It takes what CamsFpHandler posts to the licence's CallBackUrl, keeps the templates and scores sent under new
// transaction ids, and answers merge and compare requests with the templates it keeps. It knows the service tag
// id, auth token and security key that it issued with the licence.
// Start: mono CamsWeb.exe http://127.0.0.1:8090/cams/callback/ SERVICE_TAG_ID AUTH_TOKEN SECURITY_KEY
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CamsWeb
{
    public class CamsWebServer
    {
        private HttpListener listener = new HttpListener();
        private String serviceTagId;
        private String authToken;
        private String securityKey;

        /// <summary>
        /// What each capture, merge and compare sent; transaction id N is at index N - 1
        /// </summary>
        public List<JObject> transactions = new List<JObject>();

        public CamsWebServer(String prefix, String serviceTagId, String authToken, String securityKey)
        {
            listener.Prefixes.Add(prefix);
            this.serviceTagId = serviceTagId;
            this.authToken = authToken;
            this.securityKey = securityKey;
        }

        static void Main(string[] args)
        {
            new CamsWebServer(args[0], args[1], args[2], args[3]).start();
            Console.WriteLine("CAMS web server replacement listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void start()
        {
            listener.Start();
            Thread listenThread = new Thread(listen);
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        public void stop()
        {
            listener.Close();
        }

        private void listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                handle(context);
            }
        }

        /// <summary>
        /// Answers 200 with the encrypted answer, or 404 for another service tag, 403 for another auth token and
        /// 400 for a body it can't read
        /// </summary>
        private void handle(HttpListenerContext context)
        {
            int status = 200;
            String answer = "";
            try
            {
                if (context.Request.HttpMethod != "POST" || context.Request.QueryString["service_tag_id"] != serviceTagId)
                {
                    status = 404;
                }
                else
                {
                    JObject request = JObject.Parse(transform(new StreamReader(context.Request.InputStream).ReadToEnd(), false));
                    if ((String)request["auth_token"] != authToken)
                    {
                        status = 403;
                    }
                    else
                    {
                        answer = transform(getAnswer(request).ToString(), true);
                    }
                }
            }
            catch (Exception)
            {
                status = 400;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private JObject getAnswer(JObject request)
        {
            JObject answer = new JObject();
            answer["auth_token"] = authToken;
            answer["current_time"] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ssK");
            String operation = (String)request["operation"];
            lock (transactions)
            {
                if (operation == "capture" || operation == "merge" || operation == "compare")
                {
                    transactions.Add(request);
                    answer["transaction_id"] = transactions.Count.ToString();
                }
                else if (operation == "merge_request" || operation == "compare_request")
                {
                    // The transaction asked for and the two after it: the captures of one enrolment, or the
                    // enrolled template and the capture to compare with it.
                    int reference = int.Parse((String)request["transaction_id"]);
                    for (int i = 0; i < 3; i++)
                    {
                        int index = reference - 1 + i;
                        answer["fp_template" + (i + 1)] = index >= 0 && index < transactions.Count ? (String)transactions[index]["fp_template"] : null;
                    }
                }
                else
                {
                    throw new ArgumentException("Unknown operation " + operation);
                }
            }
            return answer;
        }

        /// <summary>
        /// AES of the text with the security key as the handler does it: ECB, PKCS7, the key's UTF-8 bytes in 32
        /// bytes, Base64 outside
        /// </summary>
        private String transform(String text, bool encrypting)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] key = new byte[32];
                Encoding.UTF8.GetBytes(securityKey).CopyTo(key, 0);
                aes.Key = key;
                if (encrypting)
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                }
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
