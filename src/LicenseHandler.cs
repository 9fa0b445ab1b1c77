/*
 * Obtains, stores and checks a license for this machine and its attached scanner. loadLicensefile
 * checks the file beside the assembly and calls CheckLicense, which downloads a license when
 * needed, and processLicenseFile then decrypts it into the static licenseModel. checkAPIActive
 * later tests that model against the clock. State is shared through the static fields, the scanner
 * held in HTTPSocketHandler.scanner, and the file on disk, which can hold several fixed-length
 * license chunks appended one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.ComponentModel;

namespace CamsFpHandler
{
    class LicenseHandler
    {
        /// <summary>
        /// A single file named CamsStore beside the executing assembly holds every downloaded
        /// license.
        /// </summary>
        private static String licenseFilePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\CamsStore";
        /// <summary>
        /// Starts true and is cleared when the file is missing or empty, when a download fails, or
        /// when no chunk decrypts. CheckLicense reads it to decide whether to download.
        /// </summary>
        private static bool fileDownloaded = true;
        /// <summary>
        /// Set by processLicenseFile once a chunk deserializes, and cleared when processing fails
        /// outright. It is shared by every instance.
        /// </summary>
        public static LicenseInfoModel licenseModel = null;
        private static int ONE_MINUTE = 60;
        /// <summary>
        /// Exact length in characters of one license chunk in the file; chunks of any other length
        /// are skipped.
        /// </summary>
        private static int SINGLE_LICENSE_LENGTH = 4149;
        public static bool isScannerConnected = true;
        /// <summary>
        /// Set only by loadLicensefile from the file as it was read there, so a license appended
        /// later in the same CheckLicense call does not change it.
        /// </summary>
        private int fileDataLength = 0;

       

        
        public void getComputerProperties(LicenseProperties licenseProp)
        {
            try
            {
                Logger.info("enter into get computer properties");
                // Computer facts are gathered in this order. Any exception is logged and rethrown,
                // so downloadLicense stops before it sends anything.
                licenseProp.CurrentTime = CamsUtils.getSytemCurrentTimeStamp();
                licenseProp.TimeZone = CamsUtils.getSystemCurrentTimeZoneOffset();
                licenseProp.HDDSerilNumber1 = CamsUtils.getHDDSerialNumber();
                licenseProp.CPUId1 = CamsUtils.getCPUId();
                String macaddress = CamsUtils.getSytemMacAddress();
                //Update mac address when it is not empty.
                if (!String.IsNullOrEmpty(macaddress))
                {
                    licenseProp.MacAddress = macaddress;
                }
                else {
                    throw new Exception();
                }
            
            }catch(Exception e){
                Logger.error("Exception in computer properties" + e.Message + " " + e.StackTrace);
                throw e;
            }

        }

        public void getScannerProperties(LicenseProperties licenseProp)
        {
            Logger.info("enter into get scanner properties");
            try{
                // The scanner is created on first use and stored in the shared
                // HTTPSocketHandler.scanner, so later calls reuse it.
                if (HTTPSocketHandler.scanner == null)
                {
                    HTTPSocketHandler.scanner = new CamsFpScanner.CamsScanner();
                }
                String serialNumber = HTTPSocketHandler.scanner.getSerialNumber();
                Logger.info("SerialNumber:" + serialNumber);
                // An empty serial counts as a disconnected scanner: isScannerConnected is cleared
                // and the exception path rethrows.
                if (!String.IsNullOrEmpty(serialNumber))
                {
                    isScannerConnected = true;
                    licenseProp.SerialNumber = serialNumber;
                }
                else
                {
                    isScannerConnected = false;
                    throw new Exception();
                }
            
            }catch(Exception e){
                Logger.error("Exception in scanner properties" + e.Message + " " + e.StackTrace);
                throw e;
            }
        }

        public void loadLicensefile()
        {
            Logger.info("Enter into load license file");
            bool fileexists = false;
            fileexists = System.IO.File.Exists(licenseFilePath);
            Logger.info("File Exists: " + fileexists);
            
            // A missing or empty file clears fileDownloaded. A non-empty file keeps the previous
            // value, which starts as true.
            if (fileexists)
            {
                String licensedata = System.IO.File.ReadAllText(licenseFilePath);
                fileDataLength = licensedata.Length;
                if (String.IsNullOrEmpty(licensedata))
                {
                    Logger.info("file is empty");
                    fileDownloaded = false;
                }
            }
               
            else
                fileDownloaded = false;
             
            CheckLicense();

        }


        public void CheckLicense()
        {

            Logger.info("enter into check license");
            // With no usable file, a new license is written with OpenOrCreate, which writes from
            // the start of any existing file without truncating it.
            if (!fileDownloaded)
            {
                Logger.info("enter into file not downloaded...dowloading license..");
                downloadLicense(FileMode.OpenOrCreate);
            }

            // The first successful load processes the file once. Later calls, and calls where the
            // download failed, go to the serial check instead.
            if (fileDownloaded && licenseModel == null) {
                Logger.info("Processing license.......");
                processLicenseFile();


            } else {
                    //check serialnumber matched or not.
                    bool isSerialnumberMatched = checkSerialNumberMatched();
                    Logger.info("isSerialnumberMatched :" + isSerialnumberMatched);
                    if(!isSerialnumberMatched)
                    {
                        //serial number not matched, so a new license may be needed.
                        Logger.info("enter into serialnumber not matched..fileDataLenth" + fileDataLength);
                        // When the file read earlier held 4149 characters or fewer, a license for
                        // the current scanner is appended as a further chunk. A longer file is
                        // only processed again.
                        if (fileDataLength <= SINGLE_LICENSE_LENGTH)
                        {
                            Logger.info("enter into filedata length less than single license length......downloading license");
                            downloadLicense(FileMode.Append);
                        }
                        // Processing builds the key from the current scanner serial, so only a
                        // chunk encrypted for that scanner can decrypt.
                        processLicenseFile();
                    }
            }



        }

        public void downloadLicense(FileMode writeMode)
        {
            Logger.info("Enter into download license");

            try
            {

                // Either property collector may throw. The catch below turns any failure, network
                // errors included, into fileDownloaded false.
                LicenseProperties licenseProp = new LicenseProperties();
                getComputerProperties(licenseProp);
                getScannerProperties(licenseProp);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://license.example/internal/1.0/license_info");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    // The JSON keys are the LicenseProperties property names, so HDDSerilNumber1
                    // and CPUId1 are sent exactly as written.
                    String jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(licenseProp).ToString();
                    Logger.info("jsonObj " + jsonObj);
                    streamWriter.Write(jsonObj);
                }

                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // Only status 200 with a non-empty body writes the file; every other outcome
                // clears fileDownloaded.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        Logger.info("result :" + result);
                        if (String.IsNullOrEmpty(result))
                        {
                            fileDownloaded = false;
                            return;
                        }

                        // writeMode decides whether the body is written over the start of the file
                        // or appended as another chunk.
                        writeFile(result, writeMode);
                        fileDownloaded = true;
                    }
                }
                else fileDownloaded = false;
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
                Logger.failure("Exception in download license");
                fileDownloaded = false;
            }
            
        }

        public void processLicenseFile()
        {
            try
            {
                Logger.info("Enter into processLicensefile");
                // Properties are read again here because the decryption key depends on the current
                // MAC address and scanner serial.
                LicenseProperties licenseProp = new LicenseProperties();
                getComputerProperties(licenseProp);
                getScannerProperties(licenseProp);

                bool fileexists = false;
                fileexists = System.IO.File.Exists(licenseFilePath);
                if (!fileexists)
                {
                    fileDownloaded = false;
                    return;
                }
                String licensedata = System.IO.File.ReadAllText(licenseFilePath);
                
                if (String.IsNullOrEmpty(licensedata))
                {
                    Logger.info("file is empty");
                    fileDownloaded = false;
                    return;
                }

                // For example, an 8298-character file gives two 4149-character chunks, which are
                // tried in order. The loop stops at the first chunk that decrypts and passes the
                // clock check.
                List<String> splitLicenses = SplitByLength(licensedata, SINGLE_LICENSE_LENGTH);
                foreach (String singleLicense in splitLicenses)
                {

                    Logger.info("single license data" + singleLicense);
                    if (singleLicense.Length == SINGLE_LICENSE_LENGTH)
                    {
                        try
                        {
                            String macKey = generateMacKey(licenseProp.MacAddress, licenseProp.SerialNumber); // Generate Unique key from Mac Address and scanner serial number

                            Logger.info("mackey generated");
                            String originalData = getOriginalData(singleLicense);
                            Logger.info("originalData: " + originalData);
                            // Each chunk is handled in this order: strip the length header,
                            // decrypt it with AES using the interleaved key, deserialize the JSON,
                            // decrypt the inner fields with AuthToken, then reject a clock that
                            // has been set back.
                            String jsonString = decryptFileDataWithMackey(originalData, macKey);
                            Logger.info("jsonString decrypted");
                            licenseModel = Newtonsoft.Json.JsonConvert.DeserializeObject<LicenseInfoModel>(jsonString);
                            Logger.info("authtoken read");
                            decryptDataWithAuthtoken(licenseModel);
                            checkCurrentTimeChangedWithLastKnownTime();
                            fileDownloaded = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            // licenseModel is assigned before the field decryption and the clock
                            // check, so a failure in those steps leaves it set and leaves
                            // fileDownloaded unchanged.
                            if (licenseModel == null)
                                fileDownloaded = false;
                            Logger.info("Exception in single license decrypt");
                            Logger.error(e.Message + " " + e.StackTrace);
                        }
                    }

                }

                // Logs every property of the model, with AuthToken and SecurityKey masked.
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(licenseModel))
                {
                    string name = descriptor.Name;
                    object value = descriptor.GetValue(licenseModel);
                    if (name == "AuthToken" || name == "SecurityKey")
                        value = "***";
                    Logger.info(name + value);
                }
            }
            catch (Exception e)
            {
                // Any failure outside a single chunk, such as gathering properties, resets both
                // licenseModel and fileDownloaded.
                Logger.error(e + " Exception in processLicense " + e.Message + " " + e.StackTrace);
                licenseModel = null;
                fileDownloaded = false;
            }
        }

        //Write to file
        public void writeFile(String message, FileMode mode)
        {
            // FileShare.ReadWrite lets other handles open the file for reading and writing while
            // this stream is open.
            using (FileStream stream = new FileStream(licenseFilePath, mode, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(message);
                }
            }
        }

        public String generateMacKey(String macAddress, String serialNumber)
        {
            Logger.info("enter into genrate mac key - macAddress:" + macAddress + " serialNumber:" + serialNumber);
            //restrict both string length 16
            if (macAddress.Length > 15)
            {
                //some machine could have long list of mac address, so removing that extra characters  
                macAddress = macAddress.Substring(0, 16);
            }

            // Each input keeps at most its first 16 characters. A string of exactly 16 characters
            // passes through Substring unchanged.
            if (serialNumber.Length > 15)
            {
                serialNumber = serialNumber.Substring(0, 16);
            }

            String serialmackey = "";
            //alternatly add mac address and serial number
            int length = macAddress.Length;

            if (length < serialNumber.Length)
                length = serialNumber.Length;

            // Characters alternate, with a space standing in for the shorter string: MAC "AB" and
            // serial "XYZ" give "AXBY Z". Two 16-character inputs give 32 characters, which
            // exactly fill AESSecurity's 32-byte key when they are ASCII.
            for (int i = 0; i < length; i++)
            {
                if (macAddress.Length > i)
                    serialmackey += macAddress[i]; else serialmackey += " ";
                if (serialNumber.Length > i)
                    serialmackey += serialNumber[i]; else serialmackey += " ";
            }
            return serialmackey;
        }
        //Decrypt the file data with mackey
        public String decryptFileDataWithMackey(String fileData, String macKey)
        {
            return AESSecurity.decrypt(fileData, macKey);
        }
        public String getOriginalData(String encryptedData)
        {
            //first 4 characters represent original data length
            String originalDataSize = encryptedData.Substring(0, 4);
            // The header is decoded with Base26: "AABB" gives 27, so characters 5 through 31 are
            // returned. Index 4 is skipped and anything after the payload is ignored. A size that
            // runs past the end of the chunk makes Substring throw.
            int size = Base26.getDecimalSize(originalDataSize);
            
            //from 6th character to original data size 
            String actualData = encryptedData.Substring(5, size);
            return actualData;
        }

        public void decryptDataWithAuthtoken(LicenseInfoModel licenseModel)
        {
            // AuthToken stays as received and serves as the key. Every other field, Version
            // included, is replaced in place by its plaintext, so this must run only once for each
            // deserialized model.
            String authToken = licenseModel.AuthToken;
            licenseModel.SecurityKey = AESSecurity.decrypt(licenseModel.SecurityKey, authToken);
            licenseModel.ExpiryDate = AESSecurity.decrypt(licenseModel.ExpiryDate, authToken);
            licenseModel.LastKnownTime = AESSecurity.decrypt(licenseModel.LastKnownTime, authToken);
            licenseModel.Serial_number = AESSecurity.decrypt(licenseModel.Serial_number, authToken);
            licenseModel.ServiceTagId = AESSecurity.decrypt(licenseModel.ServiceTagId, authToken);
            licenseModel.CallBackUrl = AESSecurity.decrypt(licenseModel.CallBackUrl, authToken);

            licenseModel.Version = AESSecurity.decrypt(licenseModel.Version,authToken);
        }

        public LicenseInfoModel checkAPIActive()
        {
            try
            {
                Logger.info("Enter into check API is active");
                // LastKnownTime is a date string converted through getUTCTimeStamp, while
                // ExpiryDate must already hold integer Unix seconds.
                long lastknownTime = CamsUtils.getUTCTimeStamp(licenseModel.LastKnownTime);
                long currentTime = Convert.ToInt32(CamsUtils.getSytemCurrentTimeStamp());
                long expiryTime = Convert.ToInt32(licenseModel.ExpiryDate);
                Logger.info("lastknownTime " + lastknownTime);
                Logger.info("currentTime " + currentTime);
                Logger.info("expirytime " + expiryTime);
                // Accepts when the clock is no more than a minute behind LastKnownTime and is
                // before expiry. With last known 1000 and expiry 5000, current 950 passes (1010 ≥
                // 1000) and 930 fails (990 < 1000).
                if (((currentTime + ONE_MINUTE) >= lastknownTime) && (currentTime < expiryTime))
                {
                    Logger.info("valid request");
                    return licenseModel;
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }

            // Null means rejected, including when licenseModel is null or a field cannot be
            // parsed.
            return null;
        }

        public void checkCurrentTimeChangedWithLastKnownTime()
        {
            Logger.info("Checking lastknown time with current time");
            try
            {
              long lastKnowntime = CamsUtils.getUTCTimeStamp(licenseModel.LastKnownTime);
              long currentTime = Convert.ToInt32(CamsUtils.getSytemCurrentTimeStamp());
              Logger.info("Current time :" + currentTime);
              Logger.info("Last Known Time :" + licenseModel.LastKnownTime);
              // Throws when the clock reads more than a minute earlier than LastKnownTime, and
              // processLicenseFile then rejects that chunk.
              if (lastKnowntime > (currentTime + ONE_MINUTE))
              {
                    Logger.info("Time changed");
                    throw new Exception();
              }
              
            }catch(Exception e){
                Logger.error(e.Message + " " + e.StackTrace);
                throw e;
            }
        }

        public List<String> SplitByLength(string s, int length)
        {
            List<string> list = new List<string>();
            // For example, a string of length 10 split by 4 gives pieces of 4, 4 and 2. The short
            // tail is kept, and processLicenseFile skips it.
            for (int i = 0; i < s.Length; i += length)
            {
                if (i + length <= s.Length)
                {
                    list.Add(s.Substring(i, length)); 
                }
                else
                {
                    list.Add(s.Substring(i));
                }
            }
            return list;
        }



        public static bool checkSerialNumberMatched()
        {
            bool isSerialMatched = false;
            try{
                // Returns false when no model is loaded, when the scanner serial is empty, or when
                // anything throws. The comparison is ordinal and case-sensitive.
                if (licenseModel != null)
                { 
                //Get Scanner serial number
                   String scannserialnumber = getScannerSerialNumber();
                   Logger.info("Before Memory serialNumber : " + licenseModel.Serial_number);
                   if(!String.IsNullOrEmpty(scannserialnumber))
                   isSerialMatched = scannserialnumber.Equals(licenseModel.Serial_number);
                }
            
            }catch(Exception e){
                Logger.error(e.Message + " " + e.StackTrace);
            }
            return isSerialMatched;
        }

        public static String getScannerSerialNumber()
        {
            Logger.info("enter into get scanner serial number");
            String serialnumber = "";
            try
            {
                // Unlike getScannerProperties, a failure here returns an empty string instead of
                // throwing and leaves isScannerConnected unchanged.
                if (HTTPSocketHandler.scanner == null)
                {
                    HTTPSocketHandler.scanner = new CamsFpScanner.CamsScanner();
                }
               serialnumber = HTTPSocketHandler.scanner.getSerialNumber();
                Logger.info("getSerialNumber:" + serialnumber);
            }
            catch (Exception e)
            {
                Logger.error("Exception in getscanner serialnumber" + e.Message + " " + e.StackTrace);
            }
           
            return serialnumber;
        }

    }


}
