/*
 * Outgoing scanner result holding the template, image, their sizes, score and operation, filled
 * from a ScannerResponseModel.
 */
using System;

namespace CamsFpHandler
{
    class ScannerServerResponseSenderModel
    {

        public ScannerServerResponseSenderModel() { }


        public String current_time { get; set; }
        public String auth_token { get; set; }
        public String fp_template { get; set; }
        public String fp_template_size { get; set; }
        public String fp_image { get; set; }
        public String fp_image_size { get; set; }
        public String score { get; set; }

        public String operation { get; set; }
        public String transaction_id { get; set; }

        /// <summary>
        /// Copies eight fields but not transaction_id, which stays null unless a caller sets it.
        /// The source's service_tag_id and error fields are dropped.
        /// </summary>
        public void setScannerResponseModel(ScannerResponseModel responseModel)
        {
            this.current_time = responseModel.current_time;
            this.auth_token = responseModel.auth_token;
            this.fp_template = responseModel.fp_template;
            this.fp_template_size = responseModel.fp_template_size;
            this.fp_image = responseModel.fp_image;
            this.fp_image_size = responseModel.fp_image_size;
            this.score = responseModel.score;
            this.operation = responseModel.operation;
        }
    }
}
