// Stand-in for the fingerprint scanner's SDK (a device that is not on this machine): only the members that
// CamsFpHandler calls. The scanner's serial number is the setting CAMS_SCANNER_SERIAL (empty: no scanner
// attached); the finger on the glass is the file named by the setting CAMS_SCANNER_FINGER.
using System;
using System.IO;
using System.Security.Cryptography;

namespace CamsFpScanner
{
    public static class CamsErrorCode
    {
        public const int CAMS_FP_INVALID_DATA = -1;
    }

    public class CamsFpTemplate
    {
        public String fpTemplate = "";
        public String fpImage = "";
        public int errorCode;
    }

    public class CamsScanner
    {
        /// <summary>
        /// Serial number of the attached scanner, empty when none is attached
        /// </summary>
        public String getSerialNumber()
        {
            return Environment.GetEnvironmentVariable("CAMS_SCANNER_SERIAL") ?? "";
        }

        /// <summary>
        /// Reads the finger on the glass: its image, and the SHA-256 of the image as its template
        /// </summary>
        public CamsFpTemplate captureNewFingerprint()
        {
            CamsFpTemplate template = new CamsFpTemplate();
            String fingerFile = Environment.GetEnvironmentVariable("CAMS_SCANNER_FINGER");
            if (String.IsNullOrEmpty(fingerFile) || !File.Exists(fingerFile))
            {
                template.errorCode = CamsErrorCode.CAMS_FP_INVALID_DATA;
                return template;
            }
            byte[] image = File.ReadAllBytes(fingerFile);
            using (SHA256 sha = SHA256.Create())
            {
                template.fpTemplate = Convert.ToBase64String(sha.ComputeHash(image));
            }
            template.fpImage = Convert.ToBase64String(image);
            return template;
        }

        /// <summary>
        /// Match score of two templates: 100 when they are of one finger, 0 when not
        /// </summary>
        public int compareFingerprints(CamsFpTemplate template1, CamsFpTemplate template2)
        {
            if (String.IsNullOrEmpty(template1.fpTemplate) || String.IsNullOrEmpty(template2.fpTemplate))
            {
                return CamsErrorCode.CAMS_FP_INVALID_DATA;
            }
            return template1.fpTemplate.Equals(template2.fpTemplate) ? 100 : 0;
        }

        /// <summary>
        /// Merges three captures of one finger into the template that at least two of them share
        /// </summary>
        public CamsFpTemplate mergeFingerprints(CamsFpTemplate template1, CamsFpTemplate template2, CamsFpTemplate template3)
        {
            CamsFpTemplate merged = new CamsFpTemplate();
            if (compareFingerprints(template1, template2) == 100 || compareFingerprints(template1, template3) == 100)
            {
                merged.fpTemplate = template1.fpTemplate;
            }
            else if (compareFingerprints(template2, template3) == 100)
            {
                merged.fpTemplate = template2.fpTemplate;
            }
            else
            {
                merged.errorCode = CamsErrorCode.CAMS_FP_INVALID_DATA;
            }
            return merged;
        }

        /// <summary>
        /// Cancels a pending capture; the stand-in never leaves one pending
        /// </summary>
        public void cancelRequest()
        {
        }
    }
}
