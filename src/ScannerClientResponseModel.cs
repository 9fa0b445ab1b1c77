/*
 * String fields describing a response's transaction, time, auth token, error and operation, copied
 * from a ScannerResponseModel.
 */
using System;

namespace CamsFpHandler
{
    class ScannerClientResponseModel
    {

        public String transaction_id { get; set; }
        public String current_time { get; set; }
        public String auth_token { get; set; }
        public String error_code { get; set; }
        public String error_message { get; set; }
        public String operation { get; set; }

        /// <summary>
        /// Copies six references and leaves out the template, image, score and service tag id of
        /// the source. A null responseModel throws.
        /// </summary>
        public void setScannerResponseModel(ScannerResponseModel responseModel) {
            this.transaction_id = responseModel.transaction_id;
            this.current_time = responseModel.current_time;
            this.auth_token = responseModel.auth_token;
            this.error_code = responseModel.error_code;
            this.error_message = responseModel.error_message;
            this.operation = responseModel.operation;
        }


    }
}
