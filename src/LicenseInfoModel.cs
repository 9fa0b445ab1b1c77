/*
 * Holds one decoded license. Json.NET fills it from a decrypted chunk by matching JSON keys to the
 * public property names, such as AuthToken and Serial_number. After deserialization every field
 * except AuthToken holds Base64 ciphertext until LicenseHandler.decryptDataWithAuthtoken replaces
 * it with plaintext.
 */
using System;


namespace CamsFpHandler
{
    class LicenseInfoModel
    {
        //json object
        private String auth_token;
        private String security_key;
        private String expiry_date;
        private String callBackUrl;
        private String last_known_time;
        private String serial_number;
        private String service_tag_id;
        private String version;

        public String Version
        {
            get { return version; }
            set { version = value; }
        }

        public String AuthToken { 
            get{ return auth_token; }
            set {auth_token = value;}
        }

        public String SecurityKey
        {
            get { return security_key; }
            set { security_key = value; }
        }

        /// <summary>
        /// ExpiryDate must decrypt to integer Unix seconds and LastKnownTime to a date string that
        /// can be parsed, because checkAPIActive reads them that way.
        /// </summary>
        public String ExpiryDate
        {
            get { return expiry_date; }
            set { expiry_date = value; }
        }

        public String CallBackUrl
        {
            get { return callBackUrl; }
            set { callBackUrl = value; }
        }

        public String LastKnownTime
        {
            get { return last_known_time; }
            set { last_known_time = value; }
        }

        public String Serial_number
        {
            get { return serial_number; }
            set { serial_number = value; }
        }

        public String ServiceTagId
        {
            get { return service_tag_id; }
            set { service_tag_id = value; }
        }
    }
}
