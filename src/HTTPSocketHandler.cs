/*
 * Serves one HTTP request per accepted socket for a local fingerprint scanner. handle reads the
 * raw request, parses the request line, headers and multipart form fields, checks license, version
 * and scanner serial number, then runs capture, merge or compare through a CamsScanner. Merge and
 * compare first post an AES-encrypted request to the license callback URL to fetch stored
 * templates, and a result with error code "0" is posted there too and must come back with a
 * matching auth token and a transaction id. The static infoModel and scanner fields are shared by
 * all instances, and infoModel must be set by checkAPIActive before encrypting, decrypting or
 * comparing.
 */
using CamsFpScanner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace CamsFpHandler
{
    /// <summary>
    /// Per-request state lives in instance fields filled during handle, so one instance serves one
    /// socket; only infoModel and scanner are static and outlive the request.
    /// </summary>
    internal class HTTPSocketHandler
    {
        /// <summary>
        /// Operation names written into response models; MERGE_REQUEST and COMPARE_REQUEST ask the
        /// server for stored templates, the others label local results.
        /// </summary>
        const String CAPTURE = "capture";
        const String MERGE = "merge";
        const String COMPARE = "compare";
        const String MERGE_REQUEST = "merge_request";
        const String COMPARE_REQUEST = "compare_request";
        const String VERIFY = "verify";

        //error code
        const String INVALID_SUBSCRIPTION = "-202";
        /// <summary>
        /// Handler-level error codes travel as strings next to the negative scanner codes that
        /// responseConstructor copies through; handle treats only "0" as success.
        /// </summary>
        const String INTERNAL_ERROR = "-203";
        const String DESTINATION_SERVER_NOT_REACHABLE = "-204";
        const String VERSION_MISMATCH = "-205";
        const String INVALID_RESPONSE = "-206";
        const String CAMS_FP_SCANNER_INIT_FAILED = "-103";
        /// <summary>
        /// Accepted client socket; handle closes it in its finally, so any reply has to be sent
        /// before handle returns.
        /// </summary>
        private Socket http;
        /// <summary>
        /// Filled by readURL: httpURL is the path without its query string and picks the operation
        /// in handleRequest, and httpVersion is echoed in the status line built by
        /// getResponseBuffer.
        /// </summary>
        String httpURL = "";
        String httpMethod = "";
        String httpVersion = "";
        String httpQueryString = "";

        /// <summary>
        /// License data shared by every handler, set only when checkAPIActive gets a non-null
        /// result; it supplies the auth token, security key, callback URL, service tag, version,
        /// serial number and last known time.
        /// </summary>
        private static LicenseInfoModel infoModel;

        /// <summary>
        /// Query-string and multipart fields share one dictionary, with form field keys lower-cased
        /// and query keys kept as sent; Add throws on a duplicate key.
        /// </summary>
        Dictionary<String, String> httpParameters = new Dictionary<String, String>();
        Dictionary<String, String> httpHeaders = new Dictionary<String, String>();

        /// <summary>
        /// Set by handleRequest just before each scanner call so responseConstructor can stamp it
        /// on the result.
        /// </summary>
        String operationType = "";

        /// <summary>
        /// Shared by all requests; handleRequest cancels whatever is running on it, replaces it,
        /// and sets it back to null when it is done.
        /// </summary>
        public static CamsScanner scanner;

        public HTTPSocketHandler(Socket _http){
            http = _http;
        }

        /// <summary>
        /// Leaves http null, so only methods that never touch the socket can be used on an instance
        /// built this way.
        /// </summary>
        public HTTPSocketHandler()
        {
        
        }
        /// <summary>
        /// Runs the exchange in a fixed order: parse, license checks, scanner operation, report to
        /// server, reply to client. An exception before the reply is logged and the socket closes
        /// with nothing sent.
        /// </summary>
        public void handle(){
            try{
                // Request lines with their line breaks removed; index 0 is the request line.
                var httpRawData = readHttpRawData();
                readURL(httpRawData[0]);
                int i = 1;
                // Headers end at the first blank line; a request without one makes the index run
                // past the end, and the catch below ends the request.
                while (httpRawData[i].Trim().Length > 0)
                {
                    readHeaders(httpRawData[i]);
                    i++;
                }
                // ++i steps over the blank line so form parsing starts at the body.
                readPostParameter(httpRawData, ++i);
                ScannerResponseModel responseModel = null;
                string encodedResponseData = "";

                  // The license is reloaded on every request; when it is still null the client
                  // gets a bare error code rather than encrypted JSON.
                  LicenseHandler licenseHandler = new LicenseHandler();
                  licenseHandler.loadLicensefile();
                  
                  if (LicenseHandler.licenseModel == null)
                  {
                      if(LicenseHandler.isScannerConnected)
                      {
                          Logger.info("enter into licenseModel is null");
                          sendToClient(INVALID_SUBSCRIPTION);
                      }
                      else
                      {
                          Logger.info("Scanner is not Connected");
                          sendToClient(CAMS_FP_SCANNER_INIT_FAILED);
                      }
                      return;                
                  }
                 
                  

                // Order matters: checkAPIActive stores infoModel, which the version and serial
                // checks read. getScannerSerialNumber also leaves a CamsScanner in the static
                // field, which handleRequest then finds, cancels and replaces.
                if (!checkAPIActive())
                {
                    Logger.info("Enter into invalid subscription");
                    responseModel = new ScannerResponseModel();
                    responseModel.error_code = INVALID_SUBSCRIPTION;
                    responseModel.error_message = "Invalid Subscription";
                }
                else if (!checkVerionMatched())
                {
                    Logger.info("Enter into version mismatch");
                    responseModel = new ScannerResponseModel();
                    responseModel.error_code = VERSION_MISMATCH;
                    responseModel.error_message = "Version Mismatch";
                }
                else if (!checkSerialNumberMatched())
                {
                    Logger.info("Enter into serialnumber mismatch");
                    responseModel = new ScannerResponseModel();
                    responseModel.error_code = INVALID_SUBSCRIPTION;
                    responseModel.error_message = "Invalid Subscription";
                }
                else
                {
                    responseModel = handleRequest();
                }   

                // handleRequest returns null for an unknown path and for merge or compare with an
                // empty txnid; both become Internal Error here.
                if (responseModel == null)
                {
                    Logger.fileLog("response is null");
                    responseModel = new ScannerResponseModel();
                    responseModel.error_code = INTERNAL_ERROR;
                    responseModel.error_message = "Internal Error";
                }

               
                // Only a successful result is reported to the server; unless the reply decrypts,
                // parses, carries this device's auth token and has a transaction id, the client
                // gets INVALID_RESPONSE instead of the result.
                if (responseModel.error_code.Equals("0"))
                {
                    ScannerServerResponseSenderModel responseServerModel = new ScannerServerResponseSenderModel();
                    responseServerModel.setScannerResponseModel(responseModel);
                    encodedResponseData = encryptDataWithSecurityKey(responseServerModel);
                    Logger.info("Encrypted Data with security key:" + encodedResponseData);
                    String respData = sendToServer(encodedResponseData);
                    // sendToServer signals a network failure with this code string rather than an
                    // exception.
                    if (respData.Equals(DESTINATION_SERVER_NOT_REACHABLE))
                    {
                        responseModel.error_code = DESTINATION_SERVER_NOT_REACHABLE;
                        responseModel.error_message = "failure";
                    }
                    else if (String.IsNullOrEmpty(respData))
                    {
                        responseModel.error_code = INVALID_RESPONSE;
                        responseModel.error_message = "failure";
                    }
                    else
                    {
                        // A failed decrypt yields an empty string, which cannot be parsed, so
                        // receiveServerResponseForWrite returns null and the check below rejects
                        // it.
                        String decryptedData = decryptDataWithSecurityKey(respData);
                        ScannerServerResponseReceiverModel serverResponseModel = receiveServerResponseForWrite(decryptedData);


                        if (serverResponseModel == null || !checkAuthTokenMatched(serverResponseModel.auth_token) || (String.IsNullOrEmpty(serverResponseModel.transaction_id)))
                        {
                            responseModel.error_code = INVALID_RESPONSE;
                            responseModel.error_message = "failure";
                        }
                        else
                        {
                            // The server's clock only ever moves the stored last known time
                            // forward; the transaction id is passed on to the client.
                            checkAndUpdateLastKnownTime(serverResponseModel.current_time);
                            responseModel.transaction_id = serverResponseModel.transaction_id;
                        }

                    }

                }
                // Each path that gets here replies once; if infoModel is still null the reply is
                // the bare INVALID_SUBSCRIPTION code instead of wrapped cipher text.
                ScannerClientResponseModel responseClientModel = new ScannerClientResponseModel();
                responseClientModel.setScannerResponseModel(responseModel);
                encodedResponseData = encryptDataWithSecurityKey(responseClientModel);
                sendToClient(encodedResponseData);



            }catch (Exception e){
                Logger.fileLog("Exception in handle fn: "+e.Message + e.StackTrace);
            }finally{
                http.Close();
            }
        }

        /// <summary>
        /// Completion handler in the shape of the SocketAsyncEventArgs Completed event; it only
        /// logs whether the asynchronous send succeeded.
        /// </summary>
        void SendCallback(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                Logger.fileLog("completed...");                
            }
            else
            {
                Logger.fileLog(string.Format("Socket Error: {0} ", e.SocketError));
            }
        }


        /// <summary>
        /// Reads multipart fields: a part header naming a field is followed by a blank line and
        /// then the value, so the value is taken two lines below. The lines Content-Disposition:
        /// form-data; name="txnid", an empty line and abc123 store txnid=abc123; only the first
        /// line of a value is kept.
        /// </summary>
        void readPostParameter(String[] httpRawData, int i)
        {
            try
            {
                Logger.fileLog("Enter into readPostParameter");
                
                for (; i < httpRawData.Length; i++)
                {

                    if (httpRawData[i].ToLower().Contains("content-disposition:"))
                    {
                        //content-disposition: form-data; name="txnid"
                        int _start = httpRawData[i].IndexOf('"');
                        // The field name is the text between the first and the last double quote
                        // on the line.
                        int _end = httpRawData[i].LastIndexOf('"');
                        String key = httpRawData[i].Substring(_start + 1, _end - _start - 1);

                        key = key.Trim().ToLower();
                        if (key.Length > 0)
                        {
                            i += 2; // ignoring blank element
                            String value = httpRawData[i];
                            // A key already present, from the query string or an earlier part,
                            // makes Add throw; the catch then stops parsing and later fields stay
                            // unread.
                            httpParameters.Add(key, value);
                            Logger.info("key " + key + " value " + value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.fileLog("Exception in readPostParameter " + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Picks the operation by exact path match, runs it on a fresh CamsScanner and returns its
        /// result model, or null when no branch produced one. Any exception becomes a
        /// CAMS_FP_INVALID_DATA result.
        /// </summary>
        ScannerResponseModel handleRequest()
        {
            Logger.fileLog("Enter into handleRequest");
            ScannerResponseModel scanResponseModel = null;
            try
            {
                // A request still using the shared scanner is cancelled before this one replaces
                // it.
                if (scanner != null)
                {
                    Logger.info("Request alredy exists..cancelling request..");
                    scanner.cancelRequest();
                    Logger.info("Request cancelled");
                }

                scanner = new CamsScanner();


                // Capture needs no server call; the template, and the image when sendimage=1, go
                // straight into the result.
                if (httpURL.CompareTo("/cams/fp-scanner/capture") == 0)
                {
                    Logger.info("Capturing FingerPrint......");
                    operationType = CAPTURE;
                    scanResponseModel = responseConstructor(scanner.captureNewFingerprint());
                }
                if (httpURL.CompareTo("/cams/fp-scanner/merge") == 0)
                {
                    Logger.info("Merging FingerPrint......");

                    CamsFpTemplate template1 = new CamsFpTemplate();
                    CamsFpTemplate template2 = new CamsFpTemplate();
                    CamsFpTemplate template3 = new CamsFpTemplate();
                    // The indexer throws when txnid was never sent, which the catch turns into
                    // CAMS_FP_INVALID_DATA; an empty txnid skips the branch and leaves the result
                    // null.
                    var referenceId = httpParameters["txnid"];
                    Logger.info("Compare referenceid " + referenceId);
                    if (!String.IsNullOrEmpty(referenceId))
                    {
                        // Asks the server for the three templates stored under this transaction
                        // id, using the same encryption as results.
                        ScannerServerResponseSenderModel responseModel = new ScannerServerResponseSenderModel();
                        responseModel.operation = MERGE_REQUEST;
                        responseModel.transaction_id = referenceId;
                        String requestData = encryptDataWithSecurityKey(responseModel);
                        string respData = sendToServer(requestData);
                        scanResponseModel = new ScannerResponseModel();
                        if (respData.Equals(DESTINATION_SERVER_NOT_REACHABLE))
                        {
                            scanResponseModel.error_code = DESTINATION_SERVER_NOT_REACHABLE;
                            scanResponseModel.error_message = "failure";
                        }
                        else if (String.IsNullOrEmpty(respData))
                        {
                            scanResponseModel.error_code = INVALID_RESPONSE;
                            scanResponseModel.error_message = "failure";
                        }
                        else
                        {
                            string decryptedString = decryptDataWithSecurityKey(respData);
                            // receiveServerResponseForRead returns null for data it cannot parse,
                            // and the next line then throws into the catch, giving
                            // CAMS_FP_INVALID_DATA.
                            ScannerServerResponseReceiverModel serverResponseModel = receiveServerResponseForRead(decryptedString);
                            checkAndUpdateLastKnownTime(serverResponseModel.current_time);
                            template1.fpTemplate = serverResponseModel.fp_template1;
                            template2.fpTemplate = serverResponseModel.fp_template2;
                            template3.fpTemplate = serverResponseModel.fp_template3;
                            Logger.info("tmpl1 " + template1.fpTemplate);
                            Logger.info("tmpl2 " + template2.fpTemplate);
                            Logger.info("tmpl3 " + template3.fpTemplate);

                            operationType = MERGE;
                            // The merged CamsFpTemplate goes through the template overload of
                            // responseConstructor, so its errorCode decides success.
                            scanResponseModel = responseConstructor(scanner.mergeFingerprints(template1, template2, template3));
                        }
                    }
                }

                // Compare mirrors merge but fetches two templates and gets an int back, which the
                // int overload of responseConstructor reads as a score or, when negative, an error
                // code.
                if (httpURL.CompareTo("/cams/fp-scanner/compare") == 0)
                {
                    Logger.fileLog("Comparing fingerprint........");
                    CamsFpTemplate template1 = new CamsFpTemplate();
                    CamsFpTemplate template2 = new CamsFpTemplate();
                    var referenceId = httpParameters["txnid"];
                    Logger.info("Compare referenceid " + referenceId);


                    if (!String.IsNullOrEmpty(referenceId))
                    {
                        ScannerServerResponseSenderModel responseModel = new ScannerServerResponseSenderModel();
                        responseModel.operation = COMPARE_REQUEST;
                        responseModel.transaction_id = referenceId;
                        String requestData = encryptDataWithSecurityKey(responseModel);
                        string respData = sendToServer(requestData);
                        scanResponseModel = new ScannerResponseModel();
                        if (respData.Equals(DESTINATION_SERVER_NOT_REACHABLE))
                        {
                            scanResponseModel.error_code = DESTINATION_SERVER_NOT_REACHABLE;
                            scanResponseModel.error_message = "failure";
                        }
                        else if (String.IsNullOrEmpty(respData))
                        {
                            scanResponseModel.error_code = INVALID_RESPONSE;
                            scanResponseModel.error_message = "failure";
                        }
                        else
                        {
                            string decryptedString = decryptDataWithSecurityKey(respData);
                            ScannerServerResponseReceiverModel serverResponseModel = receiveServerResponseForRead(decryptedString);
                            checkAndUpdateLastKnownTime(serverResponseModel.current_time);
                            template1.fpTemplate = serverResponseModel.fp_template1;
                            template2.fpTemplate = serverResponseModel.fp_template2;

                            Logger.info("tmpl1 " + template1.fpTemplate);
                            Logger.info("tmpl2 " + template2.fpTemplate);

                            operationType = COMPARE;
                            scanResponseModel = responseConstructor(scanner.compareFingerprints(template1, template2));                            
                        }
                    }
                }
            }catch(Exception e){

                Logger.fileLog("Exception while handling request: " + e.Message + e.StackTrace);
                scanResponseModel = responseConstructor(CamsErrorCode.CAMS_FP_INVALID_DATA);
            }
            // Cleared whether or not the operation succeeded, since the catch does not return
            // early.
            scanner = null;

            return scanResponseModel;
        }


        /// <summary>
        /// Reads the whole request into one buffer and splits it into lines without their breaks.
        /// The 2 MB buffer caps the request; bytes beyond it are never read.
        /// </summary>
        private String[] readHttpRawData(){
            
            Logger.fileLog("Enter into readHttpRawData");
            var buffer = new Byte[1<<21]; // 2 MB
            var recSize = http.Receive(buffer);
            // The headers and the body may come in several segments: receives until the blank line and the
            // Content-Length bytes after it are in, or the client has sent all it will
            int received = recSize;
            int requestSize = -1; // known once the blank line is in
            // received drops to 0 when the client shuts down its sending side, which also ends the
            // loop.
            while (received > 0 && recSize < buffer.Length)
            {
                if (requestSize < 0)
                {
                    String head = System.Text.Encoding.ASCII.GetString(buffer, 0, recSize);
                    int headEnd = head.IndexOf("\r\n\r\n");
                    if (headEnd >= 0)
                    {
                        var contentLength = Regex.Match(head.Substring(0, headEnd), @"content-length:\s*(\d+)", RegexOptions.IgnoreCase);
                        // A blank line found at index 180 with Content-Length: 60 gives 180 + 4 +
                        // 60 = 244 bytes in all; without that header the body counts as empty.
                        requestSize = headEnd + 4 + (contentLength.Success ? int.Parse(contentLength.Groups[1].Value) : 0);
                    }
                }
                if (requestSize >= 0 && recSize >= requestSize)
                {
                    break;
                }
                // Each receive appends after the bytes already held and asks for no more than the
                // room left in the buffer.
                received = http.Receive(buffer, recSize, buffer.Length - recSize, SocketFlags.None);
                recSize += received;
            }
            // Only the received bytes are copied so the decode below sees no trailing zeros.
            var actualBuffer = new Byte[recSize];

            for (int i = 0; i < recSize; i++)
                actualBuffer[i] = buffer[i];

            // Decoded with gb2312, the same encoding getResponseBuffer uses for the reply.
            String httpRawContent = System.Text.Encoding.GetEncoding("gb2312").GetString(actualBuffer);
            Logger.info("httprawcontent" + httpRawContent);
            // Splitting on carriage returns leaves each later piece starting with a line feed,
            // which the loop strips by keeping what follows it: "GET / HTTP/1.1\r\nHost:
            // a\r\n\r\nbody" becomes "GET / HTTP/1.1", "Host: a", "", "body".
            var dataList = httpRawContent.Split('\r');

            for (int i = 0; i < dataList.Length; i++)
            {
                if (dataList[i].Contains("\n"))
                {
                    dataList[i] = dataList[i].Split('\n')[1];
                }
               
            }


            for (int i = 0; i < dataList.Length; i++)
            {
                Logger.info("datalist "+dataList[i]);
            }
            
            return dataList;
        }

        /// <summary>
        /// Stores one header line under its lower-cased name; a line without a colon is ignored.
        /// The value is only the text between the first and second colon, trimmed, so Host:
        /// localhost:8080 is stored as host=localhost, and a repeated name makes Add throw.
        /// </summary>
        private void readHeaders(String content){
            Logger.fileLog("Enter into readHeaders");
            var split = content.Split(':');

            if (split.Length == 1)
                return;

            String key = split[0].ToLower();
            String value = split[1];

            if (key.Contains("content-type:")) {
                value = split[1].Split(';')[0];
            }

            httpHeaders.Add(key, value.Trim());

        }

        /// <summary>
        /// Parses a request line such as POST /cams/fp-scanner/capture?sendimage=1 HTTP/1.1 into
        /// method, path, version and query parameters. Fewer than three space-separated parts make
        /// split[2] throw, ending the request in handle's catch.
        /// </summary>
        private void readURL(String content){
            Logger.fileLog("Enter into readUrl Content "+content);
            var split = content.Split(' ');
            httpMethod = split[0];
            httpVersion = split[2];
            var urlSplit = split[1].Split('?');
            httpURL = urlSplit[0];

            if (urlSplit.Length > 1)
            {
                httpQueryString = urlSplit[1]; 
            }

            Logger.fileLog("URL: " + httpURL);
            
            if (httpQueryString.Length > 0)
            {
                var paramList = httpQueryString.Split('&');
                foreach(String param in paramList){
                    int index = param.IndexOf('=');
                    var key = index < 0 ? param : param.Substring(0, index);
                    var value = index < 0 ? "" : param.Substring(index+1);
                    // Values are stored as sent, without URL decoding; a parameter without = gets
                    // an empty value, and a repeated key makes Add throw.
                    httpParameters.Add(key, value);
                    Logger.fileLog("Param "+key + value);
                }
            }
        }

        /// <summary>
        /// Maps a compare score: 87 gives score "87" with error_code "0", while -7 gives error_code
        /// "-7" with message failure.
        /// </summary>
        public ScannerResponseModel responseConstructor(int matchScore)
        {
            ScannerResponseModel response = new ScannerResponseModel();
            Logger.info("matchscore "+matchScore.ToString());
            response.operation = operationType;
           
            if (matchScore >= 0)
            {
                response.score = matchScore.ToString();
                response.error_code = "0";
            }
            else
            {
                response.error_code = Convert.ToString(matchScore);
                response.error_message = "failure";
            }

            return response;
        }


        /// <summary>
        /// Any errorCode whose text holds a minus sign counts as failure. Template and, when asked
        /// for, image are copied with their lengths as eight uppercase hex digits, so a length of
        /// 498 becomes 000001F2.
        /// </summary>
        public ScannerResponseModel responseConstructor(CamsFpTemplate template)
        {
            Logger.fileLog("Enter into ResponseConstructor");
            ScannerResponseModel response = new ScannerResponseModel();
            response.error_code = template.errorCode.ToString();
            response.operation = operationType;
            if (response.error_code.Contains("-"))
            {
                response.error_message = "failure";
            }
            else
            {
                response.error_message = "success";
            }

            // Form keys are lower-cased but query keys are not, so from the query only the exact
            // name sendimage with value 1 turns the image on.
            var sendImage = httpParameters.ContainsKey("sendimage") && httpParameters["sendimage"].CompareTo("1") == 0;

            response.fp_template = template.fpTemplate;
            response.fp_template_size = string.Format("{0,8:X8}", template.fpTemplate.Length);
            if (sendImage)
            {
                response.fp_image = template.fpImage;
                response.fp_image_size = string.Format("{0,8:X8}", template.fpImage.Length);
            }

            return response;
        }

        /// <summary>
        /// Builds a complete response around content, echoing the client's HTTP version; every
        /// reply, error or not, goes out as 200. Content-Length counts characters, which matches
        /// the encoded bytes only while each character is one byte in gb2312, and the wildcard
        /// origin header lets pages from any origin read the reply.
        /// </summary>
        public byte[] getResponseBuffer(string content)
        {
            Logger.fileLog("Enter into getResponseBuffer");
            const string HTTP_OK = " 200 OK";
            String res = httpVersion + HTTP_OK + "\r\n";

            #region "Response Headers"
            res += "Server: CAMS-FP-Engine\r\n";
            res += "Content-Type: application/text\r\n";
            res += "Accept-Ranges: bytes\r\n";
            res += "Access-Control-Allow-Origin : *\r\n";
            #endregion

            res += "Content-Length: " + content.Length + "\r\n\r\n";
            res += content;
            return System.Text.Encoding.GetEncoding("gb2312").GetBytes(res);
        }


        /// <summary>
        /// Returns a new array with a1's bytes followed by a2's, so lengths 3 and 2 give 5; neither
        /// input is changed.
        /// </summary>
        byte[] Combine(byte[] a1, byte[] a2)
        {
            byte[] r = new byte[a1.Length + a2.Length];
            System.Array.Copy(a1, 0, r, 0, a1.Length);
            System.Array.Copy(a2, 0, r, a1.Length, a2.Length);
            return r;
        }


        /// <summary>
        /// Stamps the model with the license auth token and the current time, serializes it to JSON
        /// and AES-encrypts it with the license security key. Any failure, a null infoModel
        /// included, is logged and yields an empty string.
        /// </summary>
        private string encryptDataWithSecurityKey(ScannerServerResponseSenderModel responseModel)
        {
            Logger.info("enter into encrptdata with security key");
            string encryptedData = string.Empty;
            try
            {
                responseModel.auth_token = infoModel.AuthToken;
                responseModel.current_time = CamsUtils.getSytemCurrentTimeByFormat("yyyy-MM-dd'T'HH:mm:ssK");
                //convert model to JSON String
                string jsonString = JsonConvert.SerializeObject(responseModel);
                Logger.info("jsonResponse prepared");
                //AES encrypt the data
                string encrptedResponse = AESSecurity.encrypt(jsonString, infoModel.SecurityKey);
                Logger.info("encrptedResponse: " + encrptedResponse);
                encryptedData = encrptedResponse;
            }
            catch (Exception e)
            {
                Logger.error(e);
            }


            return encryptedData;
        }

        /// <summary>
        /// Encrypts like the server overload, then wraps the cipher text in plain JSON beside
        /// service_tag_id. A null infoModel gives the bare INVALID_SUBSCRIPTION code, and an
        /// exception gives an empty string.
        /// </summary>
        private string encryptDataWithSecurityKey(ScannerClientResponseModel responseModel)
        {
            Logger.info("enter into encrptdata with security key");
            string encryptedData = string.Empty;
            try
            {
                if (infoModel != null)
                {
                    responseModel.auth_token = infoModel.AuthToken;
                    responseModel.current_time = CamsUtils.getSytemCurrentTimeByFormat("yyyy-MM-dd'T'HH:mm:ssK");
                    //convert model to JSON String
                    string jsonString = JsonConvert.SerializeObject(responseModel);
                    Logger.info("jsonResponse prepared");
                    //AES encrypt the data
                    string encrptedResponse = AESSecurity.encrypt(jsonString, infoModel.SecurityKey);
                    Logger.info("encrptedResponse: " + encrptedResponse);
                    ScannerClientResponseMainModel responseMainModel = new ScannerClientResponseMainModel();
                    responseMainModel.service_tag_id = infoModel.ServiceTagId;
                    responseMainModel.data = encrptedResponse;
                    encryptedData = JsonConvert.SerializeObject(responseMainModel);
                }
                else
                {
                        encryptedData = INVALID_SUBSCRIPTION;
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }

            return encryptedData;
        }
        
        /// <summary>
        /// Sending data to cams web
        /// </summary>
        /// <param name="responseString"></param>
        private string sendToServer(string responseString)
        {
            // Posts the body to the license callback URL with service_tag_id in the query and
            // returns the response text on status 200. No URL, another status or a WebException
            // all return DESTINATION_SERVER_NOT_REACHABLE; other exceptions reach the caller.
            string responseData = "";
            
                try
                {
                    // Create a request using a URL that can receive a post.   
                    string sendUrl = infoModel.CallBackUrl;
                    Logger.info("sendUrl:" + sendUrl);
                    if (!String.IsNullOrEmpty(sendUrl))
                    {
                        WebRequest request = WebRequest.Create(sendUrl + "?service_tag_id="+infoModel.ServiceTagId);
                        // Set the Method property of the request to POST.
                        request.Method = "POST";
                        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            Logger.info("responseString " + responseString);
                            streamWriter.Write(responseString);
                        }
                        // Get the response.
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        Logger.info("reponse" + response);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                responseData = streamReader.ReadToEnd();

                                Logger.info("result :" + responseData);
                            }
                        }
                        else
                        {
                            responseData = DESTINATION_SERVER_NOT_REACHABLE;
                        }
                    }
                    else
                    {
                        responseData = DESTINATION_SERVER_NOT_REACHABLE;
                    }

                }
                catch (WebException ex)
                {
                    // The error response is closed before its status is read; a WebException with
                    // no response, as on a failed connection, gives the same code.
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        response.Close();
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            responseData = DESTINATION_SERVER_NOT_REACHABLE;
                        }
                        else
                        {
                            responseData = DESTINATION_SERVER_NOT_REACHABLE;
                        }
                    }
                    else
                    {
                        responseData = DESTINATION_SERVER_NOT_REACHABLE;
                    }

                }
        
            return responseData;
        }


        /// <summary>
        /// Sending the data to client
        /// </summary>
        /// <param name="responseString"></param>
        private void sendToClient(string responseString)
        {
                // Sends synchronously on the client socket; a send failure is only logged, so the
                // caller goes on as if it had gone out.
                try
                {
                    // Create a buffer containing the encoded message to be sent. 
                    var responseBuffer = getResponseBuffer(responseString);
                    
                    // Sent before handle() closes the socket in its finally.
                    http.Send(responseBuffer);


                }
                catch (Exception e)
                {
                    Logger.error(e.Message +" "+ e.StackTrace);
                }
        }

        /// <summary>
        /// Check whether given API is active or not
        /// </summary>
        /// <returns></returns>
        public bool checkAPIActive()
        {
            // A non-null license result replaces the shared infoModel and returns true; a null
            // result leaves any earlier infoModel in place and returns false.
            LicenseHandler licenseHandler = new LicenseHandler();
            LicenseInfoModel infoResponse = licenseHandler.checkAPIActive();
            if (infoResponse != null)
            {
                infoModel = infoResponse;
                return true;
            }

            return false;
        }


        /// <summary>
        /// decrypt the encrypted data using security key
        /// </summary>
        /// <param name="strToDecrypt"></param>
        public string decryptDataWithSecurityKey(string strToDecrypt)
        {
            // Any exception, a null infoModel included, is logged and gives an empty string.
            string decryptedData = "";
            try
            {
                decryptedData = AESSecurity.decrypt(strToDecrypt, infoModel.SecurityKey);
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }
            return decryptedData;
        }

        public ScannerServerResponseReceiverModel receiveServerResponseForWrite(string jsonString)
        {
            // Missing fields stay null, and text that is not a JSON object makes the method return
            // null.
            ScannerServerResponseReceiverModel receiverModel = new ScannerServerResponseReceiverModel();
            try
            {
                var jObject = JObject.Parse(jsonString);
                receiverModel.auth_token = (string)jObject["auth_token"];
                receiverModel.current_time = (string)jObject["current_time"];
                receiverModel.transaction_id = (string)jObject["transaction_id"];
            }
            catch (Exception e)
            {
                Logger.error(e.Message+" "+e.StackTrace);
                return null;
            }
            return receiverModel;
        }

        public ScannerServerResponseReceiverModel receiveServerResponseForRead(string jsonString)
        {
            // Same as receiveServerResponseForWrite but reads the three fingerprint templates in
            // place of transaction_id.
            ScannerServerResponseReceiverModel receiverModel = new ScannerServerResponseReceiverModel();
            try
            {
                var jObject = JObject.Parse(jsonString);
                receiverModel.auth_token = (string)jObject["auth_token"];
                receiverModel.current_time = (string)jObject["current_time"];
                receiverModel.fp_template1 = (string)jObject["fp_template1"];
                receiverModel.fp_template2 = (string)jObject["fp_template2"];
                receiverModel.fp_template3 = (string)jObject["fp_template3"];
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
                return null;
            }
            return receiverModel;
        }

        /// <summary>
        /// Check and update the last known time when server gives the timestamp
        /// </summary>
        /// <param name="timeStamp"></param>
        public void checkAndUpdateLastKnownTime(string timeStamp)
        {
            // If the stored and received times convert to 1000 and 1200 the stored text is
            // replaced; a reply converting to 900 leaves it. An empty timestamp or a conversion
            // error changes nothing.
            Logger.info("Checking and updatate lastknowntime");
            try
            {
                if (!String.IsNullOrEmpty(timeStamp))
                {
                    Logger.info("lastknownTime  " + infoModel.LastKnownTime);
                    Logger.info("responseTime " + timeStamp);
                    long lastknownTimeStamp = CamsUtils.getUTCTimeStamp(infoModel.LastKnownTime);
                    long responseTimeStamp = CamsUtils.getUTCTimeStamp(timeStamp);
                    Logger.info("lastknownTime in timeStamp " + lastknownTimeStamp);
                    Logger.info("responseTime in timestamp" + responseTimeStamp);
                    if (lastknownTimeStamp <= responseTimeStamp)
                    {
                        Logger.info("LastknownTime updated");
                        infoModel.LastKnownTime = timeStamp;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Check wheter the fingerprint dll version from server is matched with current dll version
        /// </summary>
        /// <returns></returns>
        public bool checkVerionMatched()
        {
            // Exact, case-sensitive match of GlobalProperties.version against the licensed
            // version; a null infoModel gives false through the catch.
            bool versionMatch = false;
            try
            {
                versionMatch = GlobalProperties.version.Equals(infoModel.Version);
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }
            return versionMatch;
        }


        /// <summary>
        /// checking authtoken
        /// </summary>
        /// <param name="authToken"></param>
        /// <returns></returns>
        public Boolean checkAuthTokenMatched(String authToken)
        {
            // A null or empty token never matches; any other must equal the license auth token
            // exactly.
            Boolean isTokenMatched = false;
            try
            {
                if (!String.IsNullOrEmpty(authToken))
                {
                    isTokenMatched = authToken.Equals(infoModel.AuthToken);
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }
            return isTokenMatched;
        }

        /// <summary>
        /// checking the serialnumber
        /// </summary>
        /// <returns></returns>
        public static Boolean checkSerialNumberMatched()
        {
            // Without infoModel the result is false; an empty serial from the scanner also counts
            // as a mismatch.
            Boolean isSerialNumberMatch = false;
            try
            {
                if (infoModel != null)
                {
                    //get serial number from scanner
                    string serialNumber = getScannerSerialNumber();
                    Logger.info("Memory serialNumber : " + infoModel.Serial_number);
                    if (!String.IsNullOrEmpty(serialNumber))
                    {
                        isSerialNumberMatch = serialNumber.Equals(infoModel.Serial_number);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }
            return isSerialNumberMatch;
        }

        /// <summary>
        /// get scanner sr number
        /// </summary>
        /// <returns></returns>
        public static string getScannerSerialNumber()
        {
            // Creates the shared scanner only when none exists and leaves it in the static field;
            // an exception yields an empty string, which checkSerialNumberMatched treats as a
            // mismatch.
            Logger.info("enter into get scanner serial number");
            string serialNumber = "";
            try
            {
                if (scanner == null)
                {
                    scanner = new CamsFpScanner.CamsScanner();
                }
                serialNumber = scanner.getSerialNumber();
                Logger.info("getSerialNumber:" + serialNumber);
            }
            catch (Exception e)
            {
                Logger.error("Exception in getscanner serialnumber"+e.Message+" "+e.StackTrace);
            }
            return serialNumber;
        }
    }
}
