/*
 * Carries a transaction id, an auth token, a time and three fingerprint template strings, all as
 * settable string properties.
 */
using System;

namespace CamsFpHandler
{
    class ScannerServerResponseReceiverModel
    {
        public String transaction_id { get; set; }
        public String auth_token { get; set; }
        public String current_time { get; set; }
        public String fp_template1 { get; set; }
        public String fp_template2 { get; set; }
        public String fp_template3 { get; set; }
    }
}
