/*
 * Static helpers that gather facts about the host for licensing. They give the current time as
 * Unix seconds and as formatted text, the time zone name and offset, a network physical address,
 * fixed-disk serials and the first processor ID through WMI, and they convert a date string to
 * Unix seconds. LicenseHandler sends several of these to the license service and compares license
 * times against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CamsFpHandler
{
    class CamsUtils
    {
             
        /// <summary>
        /// Returns false when the file is absent and also when File.Exists throws, in which case
        /// the exception is logged first.
        /// </summary>
        public static bool checkFileExists(String fullPath)
        {
            bool status = false;
            try
            {

               status = System.IO.File.Exists(fullPath);
      
            }
            catch (Exception e)
            {
                Logger.error(e);
            }
            return status;
        }

    

        public static String getSytemCurrentTime()
        {
            return Convert.ToString(DateTime.Now);
        }

        public static string getSytemCurrentTimeByFormat(string format)
        {
            string currentDate = DateTime.Now.ToString(format);

            // Only the last colon is removed, so with format "HH:mm" the text "12:30" becomes
            // "1230". A result with no colon makes LastIndexOf return -1, and Remove then throws.
            string finalTimeString = currentDate.Remove(currentDate.LastIndexOf(":"), 1);

           return finalTimeString; 
        }

        public static string getSytemCurrentTimeStamp()
        {
            // Gives seconds since the Unix epoch; integer division drops the fraction of the
            // current second.
            long ticks = new DateTime(1970, 1, 1).Ticks;
            long unixTimestamp = (DateTime.UtcNow.Ticks - ticks) / TimeSpan.TicksPerSecond;
            return unixTimestamp.ToString();
        }

        public static String getSystemCurrentTimeZoneName()
        {
             return Convert.ToString(TimeZone.CurrentTimeZone.StandardName);
        }

        public static String getSystemCurrentTimeZoneOffset()
        {
             // The offset is turned into text, parsed back and given in seconds. For example,
             // +05:30 gives 19800 and -05:00 gives -18000.
             String offset = Convert.ToString(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
             return  Convert.ToString(TimeSpan.Parse(offset).TotalSeconds);
        }

        public static String getSytemMacAddress()
        {
            // Returned when no interface reports a non-empty address or when listing the
            // interfaces throws.
            String address = "KV7UM2W5IR0K";
             
            try
            {
               
                foreach (System.Net.NetworkInformation.NetworkInterface nif in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Both branches take the first interface of any type whose physical address
                    // text is non-empty, so the result depends only on the order in which
                    // interfaces are listed.
                    if (
                        nif.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                        nif.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                        )
                    {
                        if (nif.GetPhysicalAddress().ToString() != "")
                        {
                            address = nif.GetPhysicalAddress().ToString();
                            break;
                        }
                        
                    }
                    else
                    {
                        if ( nif.GetPhysicalAddress().ToString() != "")
                        {
                            address = nif.GetPhysicalAddress().ToString();
                            break;
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                Logger.error(e.Message + " " + e.StackTrace);
            }

            return address;
        }

        public static String getHDDSerialNumber()
        {
            System.Management.ManagementClass mangnmt = new System.Management.ManagementClass("Win32_DiskDrive");
            System.Management.ManagementObjectCollection mcol = mangnmt.GetInstances();
            string result = string.Empty;
            foreach (System.Management.ManagementObject strt in mcol)
            {
                
                // Serials of every drive whose MediaType contains FIXED, in any case, are joined
                // with no separator. If no drive matches, the result is an empty string.
                if (Convert.ToString(strt["MediaType"]).ToUpper().Contains("FIXED"))
                {
                    result += Convert.ToString(strt["SerialNumber"]);
                }
                
            }
            return result;
        }

        public static String getCPUId()
        {
            string cpuInfo = string.Empty;

            System.Management.ManagementClass mangnmt = new System.Management.ManagementClass("win32_processor");
            System.Management.ManagementObjectCollection mcol = mangnmt.GetInstances();
            foreach (System.Management.ManagementObject strt in mcol)
            {
                // cpuInfo is empty on the first pass and the loop breaks there, so only the first
                // processor instance is read.
                if (cpuInfo == "")
                {
                    //Get only the first CPU's ID
                    cpuInfo = strt.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return cpuInfo;
        }

        public static long getUTCTimeStamp(String clientTime)
        {
           DateTime serverTime;
           // Parsing uses the current culture. A string with no offset is treated as local time by
           // ToUniversalTime before the Unix seconds are counted.
           DateTime origLocal = DateTime.Parse(clientTime);
           serverTime = origLocal.ToUniversalTime();

           long ticks = new DateTime(1970, 1, 1).Ticks;
           long unixTimestamp = (serverTime.Ticks - ticks) / TimeSpan.TicksPerSecond;
           return unixTimestamp;
        }

    }
}
