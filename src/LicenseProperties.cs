/*
 * Machine and scanner facts that LicenseHandler fills in and Json.NET serializes as the body of
 * the license request. The keys are the public property names, so HDDSerilNumber1 and CPUId1
 * appear exactly as written. CurrentTime holds Unix seconds and TimeZone holds the UTC offset in
 * seconds, both as strings.
 */
using System;

namespace CamsFpHandler
{
    class LicenseProperties
    {
        private String serialNumber;
        private String macAddress;
        private String currentTime;
        private String timeZone;
        private String HDDSerilNumber;
        private String CPUId;

        public String MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        public String CurrentTime
        {
            get { return currentTime; }
            set { currentTime = value; }
        }

        public String TimeZone {
            get { return timeZone; }
            set { timeZone = value; }
        }

        public String HDDSerilNumber1
        {
            get { return HDDSerilNumber; }
            set { HDDSerilNumber = value; }
        }

        public String CPUId1
        {
            get { return CPUId; }
            set { CPUId = value; }
        }

        public String SerialNumber {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
    }
}
