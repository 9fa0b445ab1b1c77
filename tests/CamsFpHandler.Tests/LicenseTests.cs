/*
 * Runs the service against a local CAMS web server and a scanner whose finger is a temporary file,
 * then checks what capture, merge and compare answer and what they post. xUnit builds a fresh
 * instance for each test, so every test gets its own fixture. The constructor writes two finger
 * files, points the scanner at finger A, starts the web server, sets the licence and only then
 * starts the service, and Dispose undoes these steps. Answers are decrypted with the security key,
 * and the web server's transactions list shows what the service sent it. A second class checks the
 * licence file helpers without a running service.
 */
using System;
using System.IO;
using CamsFpScanner;
using CamsWeb;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CamsFpHandler.Tests
{
    /// <summary>
    /// The jobs behind the licence: each test sets LicenseHandler.licenseModel itself, before the service starts,
    /// so that the licence thread's serial number check finds it matched and leaves it
    /// </summary>
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// These licence values must agree with what the web server and the scanner report; the
        /// serial equals the CAMS_SCANNER_SERIAL set in the constructor.
        /// </summary>
        const String SERIAL = "SCANNER-0001";
        const String SERVICE_TAG_ID = "TAG-7";
        const String AUTH_TOKEN = "auth-token-7";
        const String SECURITY_KEY = "security-key-7";
        /// <summary>
        /// Port 53125 keeps the web server apart from the service's own port 53124.
        /// </summary>
        const String CALLBACK_URL = "http://127.0.0.1:53125/cams/callback/";

        /// <summary>
        /// A file's bytes become the capture's image, and their SHA-256 becomes its template. Two
        /// different texts therefore give two fingers that never match.
        /// </summary>
        private String fingerA = Path.GetTempFileName();
        private String fingerB = Path.GetTempFileName();
        private CamsWebServer camsWeb = new CamsWebServer(CALLBACK_URL, SERVICE_TAG_ID, AUTH_TOKEN, SECURITY_KEY);
        private Service1 service = new Service1();

        public LicenseTests()
        {
            File.WriteAllText(fingerA, "ridges of finger A");
            File.WriteAllText(fingerB, "ridges of finger B");
            useFinger(fingerA);
            Environment.SetEnvironmentVariable("CAMS_SCANNER_SERIAL", SERIAL);
            camsWeb.start();
            LicenseHandler.licenseModel = newLicense();
            TestClient.start(service);
        }

        public void Dispose()
        {
            TestClient.callService(service, "OnStop");
            camsWeb.stop();
            // Clearing the licence and the serial keeps them out of tests that run after this one.
            LicenseHandler.licenseModel = null;
            Environment.SetEnvironmentVariable("CAMS_SCANNER_SERIAL", null);
            File.Delete(fingerA);
            File.Delete(fingerB);
        }

        private static LicenseInfoModel newLicense()
        {
            LicenseInfoModel license = new LicenseInfoModel();
            // Expiry is a Unix time in seconds, stored as a string, one hour from now; the refusal
            // test sets it 60 seconds in the past instead.
            license.ExpiryDate = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600).ToString();
            // Same format as the web server's current_time.
            license.LastKnownTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ssK");
            license.Version = GlobalProperties.version;
            license.Serial_number = SERIAL;
            license.CallBackUrl = CALLBACK_URL;
            license.ServiceTagId = SERVICE_TAG_ID;
            license.AuthToken = AUTH_TOKEN;
            license.SecurityKey = SECURITY_KEY;
            return license;
        }

        private static void useFinger(String fingerFile)
        {
            Environment.SetEnvironmentVariable("CAMS_SCANNER_FINGER", fingerFile);
        }

        /// <summary>
        /// With txnid, the service is told which earlier transaction a merge or compare refers to.
        /// </summary>
        private static JObject request(String path, String txnid = null)
        {
            return TestClient.decrypt(TestClient.send("POST", path, txnid), SERVICE_TAG_ID, SECURITY_KEY);
        }

        /// <summary>
        /// Checks a successful answer and returns the transaction id that the CAMS web server gave
        /// </summary>
        private static String checkSucceeded(JObject answer, String operation)
        {
            Assert.Equal("0", (String)answer["error_code"]);
            Assert.Equal(operation, (String)answer["operation"]);
            Assert.Equal(AUTH_TOKEN, (String)answer["auth_token"]);
            return (String)answer["transaction_id"];
        }

        /// <summary>
        /// What the CAMS web server keeps under a transaction id
        /// </summary>
        private JObject kept(String transactionId)
        {
            // Transaction id N is at index N - 1, so id 4 reads transactions[3].
            return camsWeb.transactions[int.Parse(transactionId) - 1];
        }

        private String templateOf(String fingerFile)
        {
            useFinger(fingerFile);
            // Captures directly through the scanner to get a finger's expected template; it leaves
            // the scanner pointed at that file.
            return new CamsScanner().captureNewFingerprint().fpTemplate;
        }

        /// <summary>
        /// Captures fingers A, B and A, and merges them; returns the merge's transaction id
        /// </summary>
        private String enrol()
        {
            // The web server answers a merge request with transaction 1 and the two after it:
            // templates A, B and A. Only the first and third match, so the merged template must be
            // A.
            useFinger(fingerA);
            String first = checkSucceeded(request("/cams/fp-scanner/capture"), "capture");
            useFinger(fingerB);
            checkSucceeded(request("/cams/fp-scanner/capture"), "capture");
            useFinger(fingerA);
            checkSucceeded(request("/cams/fp-scanner/capture"), "capture");
            return checkSucceeded(request("/cams/fp-scanner/merge", first), "merge");
        }

        /// <summary>
        /// The answer's error code: the body itself when the handler has no licence to encrypt it with
        /// </summary>
        private static String errorCodeOf(String body)
        {
            // An encrypted answer is JSON carrying service_tag_id and data, so a leading brace
            // tells it apart from a bare error code such as -202.
            return body.StartsWith("{") ? (String)TestClient.decrypt(body, SERVICE_TAG_ID, SECURITY_KEY)["error_code"] : body;
        }

        [Fact]
        public void captureSendsTheTemplateToTheCamsWebServer()
        {
            // sendimage=1 makes the kept transaction carry the image too, checked as the Base64 of
            // finger A's bytes.
            JObject answer = TestClient.decrypt(TestClient.send("GET", "/cams/fp-scanner/capture?sendimage=1"), SERVICE_TAG_ID, SECURITY_KEY);
            String transactionId = checkSucceeded(answer, "capture");
            Assert.Equal(templateOf(fingerA), (String)kept(transactionId)["fp_template"]);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(fingerA)), (String)kept(transactionId)["fp_image"]);
        }

        [Fact]
        public void mergeStoresTheTemplateTwoCapturesShare()
        {
            String transactionId = enrol();
            // The three captures take ids 1 to 3 on this fresh web server, so the merge is 4.
            Assert.Equal("4", transactionId);
            Assert.Equal(templateOf(fingerA), (String)kept(transactionId)["fp_template"]);
        }

        [Fact]
        public void compareScoresTheCaptureAgainstTheMergedTemplate()
        {
            // Finger A scores 100 against the enrolled A template and finger B scores 0. The
            // second round enrols again, so its ids start at 6.
            foreach (String[] fingerAndScore in new[] { new[] { fingerA, "100" }, new[] { fingerB, "0" } })
            {
                String enrolled = enrol();
                useFinger(fingerAndScore[0]);
                checkSucceeded(request("/cams/fp-scanner/capture"), "capture");
                // The compare refers to the merge's id. The web server returns that template and
                // the next one, which is the capture just made: 4 and 5 in the first round.
                String transactionId = checkSucceeded(request("/cams/fp-scanner/compare", enrolled), "compare");
                Assert.Equal(fingerAndScore[1], (String)kept(transactionId)["score"]);
            }
        }

        [Fact]
        public void licenceRefusals()
        {
            // Each case swaps in a licence that differs in one field while the service runs. The
            // expected codes are -202 for a past expiry, -205 for another version, -202 for a
            // scanner serial unlike the licence's, and -204 once the web server is down.
            LicenseInfoModel expired = newLicense();
            expired.ExpiryDate = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60).ToString();
            LicenseHandler.licenseModel = expired;
            Assert.Equal("-202", errorCodeOf(TestClient.send("GET", "/cams/fp-scanner/capture")));

            LicenseInfoModel otherVersion = newLicense();
            otherVersion.Version = GlobalProperties.version + ".1";
            LicenseHandler.licenseModel = otherVersion;
            Assert.Equal("-205", errorCodeOf(TestClient.send("GET", "/cams/fp-scanner/capture")));

            LicenseHandler.licenseModel = newLicense();
            Environment.SetEnvironmentVariable("CAMS_SCANNER_SERIAL", "SCANNER-0002");
            Assert.Equal("-202", errorCodeOf(TestClient.send("GET", "/cams/fp-scanner/capture")));
            // The serial is restored so the last case fails only because the web server is
            // stopped.
            Environment.SetEnvironmentVariable("CAMS_SCANNER_SERIAL", SERIAL);

            LicenseHandler.licenseModel = newLicense();
            camsWeb.stop();
            Assert.Equal("-204", errorCodeOf(TestClient.send("GET", "/cams/fp-scanner/capture")));
            // Every request in this test was refused, so the web server kept nothing.
            Assert.Empty(camsWeb.transactions);
        }
    }

    /// <summary>
    /// The rules the licence file is read by; they need no running service
    /// </summary>
    public class LicenseFileTests
    {
        [Fact]
        public void licenceFileRules()
        {
            // Four letters with A as 0: AGDP is 0·26³ + 6·26² + 3·26 + 15 = 4056 + 78 + 15 = 4149.
            Assert.Equal("AAAA", Base26.getBase26Size(0));
            Assert.Equal("AGDP", Base26.getBase26Size(4149));
            Assert.Equal(4149, Base26.getDecimalSize("AGDP"));

            LicenseHandler licenseHandler = new LicenseHandler();
            // The expected key interleaves the two strings and pads the shorter with spaces; a
            // longer pair gives 32 characters.
            Assert.Equal("A1B2C3 4 5", licenseHandler.generateMacKey("ABC", "12345"));
            Assert.Equal(32, licenseHandler.generateMacKey("0123456789ABCDEF01", "SERIAL-NUMBER-0001").Length);
            // AAAF is 5 by the rule above, and exactly five characters, hello, are expected after
            // the prefix and dash.
            Assert.Equal("hello", licenseHandler.getOriginalData("AAAF-hello-padding"));
            // The last piece keeps the remainder, so seven characters in threes give pieces of 3,
            // 3 and 1.
            Assert.Equal(new[] { "abc", "def", "g" }, licenseHandler.SplitByLength("abcdefg", 3));
        }
    }
}
