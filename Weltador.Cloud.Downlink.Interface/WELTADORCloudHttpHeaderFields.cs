using System;
using System.Linq;
using Weltador.Cloud.ObjectModel.Exceptions;

namespace Weltador.Cloud.Downlink.Interface
{
    /// <summary>
    /// These header names and value prefixes are the wire format shared with the cloud, so a value
    /// changed on one side only leaves the other unable to recognise the header. Each prefix ends
    /// with its colon, so the payload starts directly after it.
    /// </summary>
    public static class WELTADORCloudHttpHeaderFields
    {
        /// <summary>
        /// Authorization Header
        /// </summary>
        public const String AuthorizationHeader = "X-WELTADORCloud-Authorization";

        /// <summary>
        /// As part of the Authorization Header, for Authentication, prefix
        /// i.e. authenticate:BASE64encode(EncryptedSecretKeyString)
        /// </summary>
        public const String Authenticate = "authenticate:";

        /// <summary>
        /// As part of the Authorization Header, for Session, prefix
        /// i.e. session:BASE64encode(sessionToken)
        /// </summary>
        public const String Session = "session:";

        /// <summary>
        /// As part of the Authorization Header, for AuthenticatorToken, prefix
        /// i.e. authenticator-token:systemId^BASE64encode(authenticatorToken)
        /// </summary>
        public const String AuthenticatorToken = "authenticator-token:";

        /// <summary>
        /// Application Info Header, containing Identity Applicaiton ID, 
        /// application version and application token.
        /// </summary>
        public const String AppInfoHeader = "X-WELTADORCloud-App";

        /// <summary>
        /// Client Application Vendor Header, containing the WELTADOR Cloud vendor identifier from SVM_VENDOR table
        /// </summary>
        public const String ClientAppVendorHeader = "X-WELTADORCloud-Vendor";

        /// <summary>
        /// Locale Header
        /// </summary>
        public const String LocaleHeader = "X-WELTADORCloud-Locale";

        /// <summary>
        /// Cloud system Authrorization Error Value Header
        /// </summary>
        public const String CloudAuthorizationErrorHeader = "X-WELTADORCloud-AuthorizationError";

        /// <summary>
        /// Cloud Application Error Value Header
        /// </summary>
        public const String AppErrorHeader = "X-WELTADORCloud-AppError";

        /// <summary>
        /// WELTADOR Cloud Resource Error Value Header
        /// </summary>
        public const String CloudResourceErrorHeader = "X-WELTADORCloud-ResourceError";

        /// <summary>
        /// WELTADOR Cloud Resource Message Id Value Header
        /// </summary>
        public const String CloudResourceMessageIdHeader = "X-WELTADORCloud-MessageId";
        
        /// <summary>
        /// Cloud System Internal Error Value Header
        /// </summary>
        public const String CloudErrorHeader = "X-WELTADORCloud-CloudError";

        /// <summary>
        /// App Protocol Version - this identifies the Downlink Header as defined as of v 1.0
        /// CODE CHANGES REQUIRED if this value changes and is to be used over previous WELTADOR Cloud builds
        /// </summary>
        public const String AppProtocolHeader = "X-WELTADORCloud-AppProtocol";

        /// <summary>
        /// String Array containing the Header token Splitter as defined within the Cloud Protocol Specification
        /// </summary>
        public static string[] TokenSplitter
        {
            // A new array is built on every read, so a caller that changes an element cannot
            // affect later reads.
            get
            {
                var returnArray = new string[1];
                // Base64 output never contains "^", so the token part cannot be split early.
                // Splitting "S1^QUJD" yields "S1" and "QUJD".
                returnArray[0] = @"^";
                return returnArray;
            }
        }
    }

}
