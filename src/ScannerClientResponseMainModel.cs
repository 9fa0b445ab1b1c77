/*
 * Pairs a service tag id with a data string, both settable properties.
 */
using System;

namespace CamsFpHandler
{
    class ScannerClientResponseMainModel
    {
         public String service_tag_id { get; set; }
         public String data { get; set; }
    }
}
