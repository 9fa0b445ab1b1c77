/*
 * Full scanner response held as strings: the fingerprint template, the image, their sizes and the
 * score, together with transaction, error and operation fields. The two other response models copy
 * subsets of it.
 */
using System;

namespace CamsFpHandler
{
    class ScannerResponseModel
    {

        public ScannerResponseModel() { }

        public String current_time { get; set; }
        public String auth_token { get; set; }
        public String fp_template { get; set; }
        public String fp_template_size { get; set; }
        public String fp_image { get; set; }
        public String fp_image_size { get; set; }
        public String score { get; set; }

        public String transaction_id { get; set; }
        public String service_tag_id { get; set; }
        public String error_code { get; set; }
        public String error_message { get; set; }
        public String operation { get; set; }
    }
}
