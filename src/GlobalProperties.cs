/*
 * Static strings holding the service's name, display name, description and version. The
 * description ends with the spaces of its second literal.
 */
namespace CamsFpHandler
{
    public class GlobalProperties
    {
        
          public static string ServiceName="cams_scanner_handler";
          public static string ServiceDisplayName = "CAMS Fingerprint Scanner Handler";
          public static string ServiceDescirption = "CAMS handler takes care of reading the fingerprints and binding with security elements and serves to clients as encrypted template. " +
             "             ";
          public static string version="1.0";
    }
}
