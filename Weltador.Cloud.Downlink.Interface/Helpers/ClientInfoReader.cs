/*
 * Rebuilds a ClientInfo from the X-WELTADORCloud headers of the WCF web request being handled,
 * read through WebOperationContext.Current. Locale, vendor and protocol come from their own
 * headers, while the app header is split into positional fields. A missing or empty header leaves
 * the matching ClientInfo property unset.
 */
using System;
using System.Web;
using System.ServiceModel.Web;
using Weltador.Cloud.ObjectModel;


namespace Weltador.Cloud.Downlink.Interface
{
    public static class ClientInfoReader
    {
       public static ClientInfo GetClientInfoFromCurrentRequest()
       {
           string[] xifssplit = new string[] { "^" };
           // Current is null outside a WCF web operation, so a call made there throws
           // NullReferenceException at the first header read.
           WebOperationContext context = WebOperationContext.Current;

           ClientInfo ci = new ClientInfo();
           string headerValue = context.IncomingRequest.Headers["X-WELTADORCloud-Locale"];
           if (!string.IsNullOrEmpty(headerValue))
           {
               headerValue = headerValue.Replace("X-WELTADORCloud-App:", "");
               headerValue = headerValue.Trim();
               ci.Locale = headerValue;
           }
           string headerClientAppVendor = context.IncomingRequest.Headers["X-WELTADORCloud-Vendor"];
           if (headerClientAppVendor != null && headerClientAppVendor.Length > 0)
           {
               ci.ClientAppVendor = headerClientAppVendor;
           }
           string headerClientAppProtocol = context.IncomingRequest.Headers["X-WELTADORCloud-AppProtocol"];

           if (!string.IsNullOrEmpty(headerClientAppProtocol))
           {
               ci.ProtocolVersion = headerClientAppProtocol;
           }

           string headerAppInfo = context.IncomingRequest.Headers["X-WELTADORCloud-App"];
           if (string.IsNullOrEmpty(headerAppInfo))
           {
               return ci;
           }

           headerAppInfo = headerAppInfo.Replace("X-WELTADORCloud-App:", "");
           headerAppInfo = headerAppInfo.Trim();

           // StringSplitOptions.None keeps empty segments, so each field stays at its position;
           // "A^^Win" gives AppName A, no ApplicationId, and OS Win.
           string[] result = headerAppInfo.Split(xifssplit, StringSplitOptions.None);

           if (result.Length > 0 && !string.IsNullOrEmpty(result[0]))
           {
               ci.AppName = result[0];
           }
           if (result.Length > 1 && !string.IsNullOrEmpty(result[1]))
           {
               ci.ApplicationId = result[1];
           }
           if (result.Length > 2 && !string.IsNullOrEmpty(result[2]))
           {
               ci.OS = result[2];
           }
           if (result.Length > 3 && !string.IsNullOrEmpty(result[3]))
           {
               ci.OSversion = result[3];
           }
           if (result.Length > 4 && !string.IsNullOrEmpty(result[4]))
           {
               string OS_XIFS_Appversion = result[4];
               // Only the text before the first space is kept, so "2.3 beta" becomes "2.3". A
               // value that starts with a space is kept whole, because i is then 0.
               var i = OS_XIFS_Appversion.IndexOf(' ');
               ci.AppVersion = OS_XIFS_Appversion.Substring(0, i > 0 ? i : OS_XIFS_Appversion.Length);
           }



           return ci;
       }
    }
}
