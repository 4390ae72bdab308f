using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Weltador.Cloud.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using Weltador.Cloud.Utils;
using System.Net;
using System.IO;
using System.Reflection;
using Weltador.Cloud.ObjectModel.Exceptions;
using System.Web;
using System.Globalization;

namespace Weltador.Cloud.Downlink.Interface
{
    /// <summary>
    /// Exception class when CloudConnection exception occur
    /// </summary>
    public class CloudConnectionException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public CloudConnectionException(string message) : base(message) { }
    }

    /// <summary>
    /// This class encapsulates Cloud communication with WELTADOR cloud. This class is intented to make the communication 
    /// to the cloud as similar as posible as the normal ORCA communication features making it very similar to the 
    /// ORCA standard.
    /// 
    /// Typical use of this feature
    /// 
    /// - Create a CloudObject object needed for context
    /// - Instatiate the CloudConnection
    /// - Execute Connect before usage of the object
    ///    Enter probable exception code for this
    /// - Execute Get, GetOne, Put, PutOne etc.
    ///    Enter probable exception code for this
    /// </summary>
    public class CloudConnection
    {
        #region Static

        /// <summary>
        /// Resource paths appended to the base URL. For ordinary requests the path is the full type
        /// name of T, so these follow the same naming.
        /// </summary>
        private const string CUSTOMER_RESOURCE = "Weltador.Cloud.BaseResources.CustomerResource";
        private const string SYSTEM_CERTIFICATE = "Weltador.Cloud.BaseResources.SystemCertificate";
        private const string AUTHENTICATION_DUMMY = "Weltador.Cloud.BaseResources.AuthenticationDummy";
        private const string UPLINK_AUTHENTICATOR_TOKEN = "Weltador.Cloud.BaseResources.UplinkAuthenticatorToken";
        private const string AUTHENTICATOR_TOKEN_DUMMY = "Weltador.Cloud.BaseResources.AuthenticatorTokenDummy";

        /// <summary>
        /// Both end with '/', because CallRequest appends the resource path without a separator.
        /// </summary>
        private const string RESOURCE_BASE_PATH = "/Downlink.svc/resource/";
        private const string BINARY_RESOURCE_BASE_PATH = "/Downlink.svc/binaryresource/";

        private const string BASE_CLOUD_HOST_URL = "https://cloud.example:8080";

        /// <summary>
        /// Connect compares the user with ITAS_USER to pick the certificate-and-token login instead
        /// of the password login.
        /// </summary>
        private const string ITAS_USER = "ITAS";
        private const string UPLINK_USER = "ITAS";

        /// <summary>
        /// User, password and ApplicationId of the authenticator-token constructor. ExecuteRequest
        /// and BinaryGet skip their connection check for this ApplicationId.
        /// </summary>
        private const string UPLINK = "UPLINK";
        #endregion

        #region Constructors

        private string systemID;
        private string user;
        private string password;
        private string authenticationToken;
        private string sessionID;
        private ClientInfo clientInfo;
        private bool devScaffoldConnection;
        private string authenticatorToken;

        /// <summary>
        /// Sets that this connection shall automatically re-Connect for the user when stumling upon a expired session.
        /// The default is true.
        /// </summary>
        private bool AutomaticReAuthorize
        {
            get { return automaticReAuthenticate; }
            set { automaticReAuthenticate = value; }
        }
        /// <summary>
        /// Is the Uplink connected to WELTADOR Cloud
        /// </summary>
        public bool Connected
        {
            get
            {
                // A session from password login or an authenticator token both count. The
                // dev-scaffold constructor sets neither, so it reports false.
                return !string.IsNullOrEmpty(sessionID) || !string.IsNullOrEmpty(authenticatorToken);
            }
        }
        /// <summary>
        /// The session ID of the Uplink Session
        /// </summary>
        public string SessionID { get { return sessionID; } }
        
        /// <summary>
        /// A value indicating that this Connection is currently connected to a development scaffold
        /// and the used is "logged in" through this. Updates issued are pushed towards the
        /// cloud development scaffold for immediate user interface updates.
        /// </summary>
        private bool DevScaffoldConnection
        {
            get
            {
                return this.devScaffoldConnection;
            }
        }

        private string baseUrl = "";
        private string binaryBaseUrl = "";

        /// <summary>
        /// When true, an AccessTokenExpired error makes ExecuteRequest and BinaryGet call Connect()
        /// and send the same request again.
        /// </summary>
        private bool automaticReAuthenticate = true;

        /// <summary>
        /// A Constructor version for communicating towards the Development Scaffold.
        /// 
        /// This is in all regards, an simple interface that does not login nor authenticate your client against the WELTADOR Cloud.
        /// This is required to be handled by the caller.
        /// </summary>
        /// <param name="clientInfo">Locale and Client Info headers</param>
        /// <param name="devScaffoldURL">The web address for the Development Scaffold</param>
        public CloudConnection(ClientInfo clientInfo, string devScaffoldURL = "http://localhost:48080")
        {
            this.clientInfo = clientInfo;
            // No credentials are kept, so Connect() returns at once and requests carry no
            // authorization header.
            baseUrl = devScaffoldURL + RESOURCE_BASE_PATH;
            binaryBaseUrl = devScaffoldURL + BINARY_RESOURCE_BASE_PATH;
            devScaffoldConnection = true;
        }

        /// <summary>
        /// Constructor for CloudConnection
        /// </summary>
        /// <param name="clientInfo">Locale and Client Info headers</param>
        /// <param name="systemID">The System ID of the customer requesting the connection</param>
        /// <param name="user">The username of the user requesting the connection</param>
        /// <param name="password">The password of the user requesting the connection</param>
        public CloudConnection(ClientInfo clientInfo, string systemID, string user, string password)
        {
            this.systemID = systemID;
            this.user = user;
            this.password = password;
            // Default host. The hostURL overload runs this first and then overwrites both URLs.
            this.baseUrl = BASE_CLOUD_HOST_URL + RESOURCE_BASE_PATH;
            this.binaryBaseUrl = BASE_CLOUD_HOST_URL + BINARY_RESOURCE_BASE_PATH; 
            this.clientInfo = clientInfo;
        }

        /// <summary>
        /// Constructor for CloudConnection, specifying another host name than the default one
        /// </summary>
        /// <param name="clientInfo">Locale and Client Info headers</param>
        /// <param name="systemID">The System ID of the customer requesting the connection</param>
        /// <param name="user">The username of the user requesting the connection</param>
        /// <param name="password">The password of the user requesting the connection</param>
        /// <param name="hostURL">The URL of the host name to be used</param>
        public CloudConnection(ClientInfo clientInfo, string systemID, string user, string password, string hostURL) : this(clientInfo, systemID, user, password)
        {
            this.baseUrl = hostURL + RESOURCE_BASE_PATH;
            this.binaryBaseUrl = hostURL + BINARY_RESOURCE_BASE_PATH;
        }

        /// <summary>
        /// Constructor for CloudConnection, connecting with an Authenticator Token
        /// </summary>
        /// <param name="systemID">The System ID of the customer requesting the connection</param>
        /// <param name="hostURL">The URL of the host name to be used</param>
        /// <param name="authenticatorToken">The Authenticator Token to use when connecting</param>
        public CloudConnection(string systemID, string hostURL, string authenticatorToken) : this(new ClientInfo() { ApplicationId = UPLINK }, systemID, UPLINK, UPLINK, hostURL)
        {
            // The token is usable without Connect(): Connected is true, and when there is no
            // session ID requests send it as 'systemID^token'.
            this.authenticatorToken = authenticatorToken;
        }

        #endregion

        #region Connect

        /// <summary>
        /// Connect the CloudConnection in the manner set out by the systemId, user and password fields. 
        /// </summary>
        public void Connect()
        {
            if (this.devScaffoldConnection)
            {   // Don't connect to a "dev-scaffold"
                return;
            }
            // The old session is dropped first, so a failure below leaves no session. An earlier
            // authenticator token stays until it is replaced.
            sessionID = null;
            X509Certificate2 certificate = null;
            // ITAS logs in without a password. The cloud hands out the uplink authenticator token
            // encrypted for the ITAS key, and it is decrypted here with that key container.
            if (ITAS_USER.Equals(user))
            {
                // Do not need to keep ITAS certificate since it will be picked up from the registry.
                X509Certificate2 itasCertificate = EncryptionUtils.GetITASCertificate();
                if (itasCertificate == null)
                {
                    throw new System.InvalidOperationException(Properties.Resources.ERROR_ITAS_CERTIFICATE);
                }
                else
                {
                    // Needs a CSP-backed private key; for any other key the 'as' cast yields null
                    // and this line throws.
                    string itasContainer = (itasCertificate.PrivateKey as System.Security.Cryptography.ICspAsymmetricAlgorithm).CspKeyContainerInfo.KeyContainerName;
                    if (String.IsNullOrEmpty(itasContainer)) itasContainer = itasCertificate.Thumbprint; // Mono hands out a copy of the store's key, without its container: the machine container named by the thumbprint (stubs/make-cloud-keys.sh)
                    if (String.IsNullOrEmpty(itasContainer))
                    {
                        throw new System.InvalidOperationException(Properties.Resources.ERROR_ITAS_CERTIFICATE);
                    }
                    else
                    {
                        UplinkAuthenticatorToken encryptedToken = GetUplinkAuthenticatorToken();
                        if (encryptedToken == null || encryptedToken.AuthenticationToken == null)
                        {
                            throw new System.InvalidOperationException(Properties.Resources.ERROR_NO_AUTHENTICATOR_TOKEN);
                        }
                        // The decrypted bytes are kept as Base64 and sent later as
                        // 'systemID^token'.
                        this.authenticatorToken = Convert.ToBase64String(EncryptionUtils.Asymetric.Decrypt(itasContainer, encryptedToken.AuthenticationToken));
                        // The result is not used. The call makes one request with the new token,
                        // so a rejected token surfaces here as that request's exception.
                        GetAuthenticatorTokenDummy();
                    }
                }
            }
            else
            {
                // The authentication token is built once and reused on later Connect calls, such
                // as after an expired session; only the session is fetched again.
                if (string.IsNullOrEmpty(this.authenticationToken))
                {
                    certificate = GetSystemCertificate(systemID);
                    this.authenticationToken = CreateAuthenticationToken(certificate, systemID, user, password);
                }
                // Null when the response status is not 200.
                sessionID = QueryAuthenticationAndGetSession(authenticationToken);
            }
        }


        /// <summary>
        /// Connect to the cloud and get the system certificate needed to create the
        /// autentication token.
        /// </summary>
        /// <param name="systemID">Valid login system id</param>
        /// <returns> The certificate from cloud on success, null if not authorized</returns>
        private X509Certificate2 GetSystemCertificate(string systemID)
        {
                CallRequest callSystemCertificate = new CallRequest(baseUrl, SYSTEM_CERTIFICATE);
                callSystemCertificate.Method = "POST";
                // Exactly one certificate is expected; any other count returns null.
                callSystemCertificate.Parameters.Add("pageSize", "1");
                callSystemCertificate.Parameters.Add("page", "0");

                SystemCertificate resource = new SystemCertificate();
                resource.SystemID = systemID;
                List<SystemCertificate> returnValues = callSystemCertificate.ExecuteCloudRequest<SystemCertificate>(resource);
                if (returnValues != null && returnValues.Count == 1)
                {
                    resource = returnValues[0];
                    return new X509Certificate2(returnValues[0].Certificate);
                }
                else
                {
                    return null;
                }
        }

        /// <summary>
        /// Creates a token to be used in both authentication and further validation
        /// </summary>
        /// <param name="certificate">Certificate whose public key encrypts the password</param>
        /// <param name="systemID">System Id to encode in token</param>
        /// <param name="username">Username to encode in token</param>
        /// <param name="password">-Password to encode in token</param>
        private string CreateAuthenticationToken(X509Certificate2 certificate, string systemID, string username, string password)
        {
            // create a token to be used in both authentication and further validation
            // these tokens are in the following format: systemId^userId^encryptedPassword

            string token = password;
            byte[] tokenBytes = System.Text.Encoding.UTF8.GetBytes(token);
            // The cast requires an RSA key served through the CSP; any other key type throws
            // InvalidCastException.
            System.Security.Cryptography.RSACryptoServiceProvider oPbKey = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PublicKey.Key;
            // True selects OAEP padding, which caps the input size. With a 2048-bit key and SHA-1
            // OAEP that is 256 - 42 = 214 bytes of UTF-8 password; longer input fails to encrypt.
            byte[] bytesEnc = oPbKey.Encrypt(tokenBytes, true);
            token = Convert.ToBase64String(bytesEnc);
            // For example systemID 'S1' and user 'u' give 'S1^u^<Base64>'. Base64 never contains
            // '^', so only systemID and user can introduce one.
            token = systemID + "^" + username + "^" + token;
            return token;
        }

        /// <summary>
        /// Query the cloud using the generated authentication token to get the session id used for sunsequent communication.
        /// </summary>
        /// <param name="authenticationToken">The authentication token generated by CreateAuthenticationToken</param>
        private string QueryAuthenticationAndGetSession(string authenticationToken)
        {
            // Needs to call cloud scaffold again to get the session token.
            CallRequest cr = new CallRequest(baseUrl, AUTHENTICATION_DUMMY);
            cr.Method = "POST";
            cr.Parameters.Add("pageSize", "10");
            cr.Parameters.Add("page", "0");
            cr.SetAuthorization(AuthenticationType.Authentication, authenticationToken);
            cr.ClientInfo = clientInfo;

            // Sends an empty POST body. Error status codes arrive as the transformed exception, so
            // the check below only sees other non-exception codes.
            HttpWebResponse response = cr.ExecuteRequest(null);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }
            // The session ID comes back in a response header, not in the body.
            string authToken = response.Headers[WELTADORCloudHttpHeaderFields.AuthorizationHeader];
            response.Close();
            if (string.IsNullOrEmpty(authToken))
            {
                throw new CloudAuthorizationException(CloudAuthorizationException.ErrorType.Other, "Didn't receive a Session ID from the cloud");
            }
            return authToken;
        }

        /// <summary>
        /// Get the encrypted UplinkAutehnticatorToken for the given customer 
        /// </summary>
        private UplinkAuthenticatorToken GetUplinkAuthenticatorToken()
        {
            // Sent with no authorization or client headers; the only key is CustomerShortName,
            // taken from systemID.
            CallRequest callRequest = new CallRequest(baseUrl, UPLINK_AUTHENTICATOR_TOKEN);
            callRequest.Method = "POST";
            UplinkAuthenticatorToken resource = new UplinkAuthenticatorToken();
            resource.CustomerShortName = systemID;
            List<UplinkAuthenticatorToken> returnValues = callRequest.ExecuteCloudRequest<UplinkAuthenticatorToken>(resource);
            if (returnValues != null && returnValues.Count == 1)
            {
                return returnValues[0];
            }
            else
            {
                return null;
            }
        }

        private AuthenticatorTokenDummy GetAuthenticatorTokenDummy()
        {
            CallRequest callRequest = new CallRequest(baseUrl, AUTHENTICATOR_TOKEN_DUMMY);
            callRequest.Method = "POST";
            // Same 'systemID^token' form that ExecuteRequest uses for the authenticator token.
            callRequest.SetAuthorization(AuthenticationType.AuthenticatorToken, String.Format("{0}^{1}", systemID, authenticatorToken));
            List<AuthenticatorTokenDummy> returnValues = callRequest.ExecuteCloudRequest<AuthenticatorTokenDummy>(new AuthenticatorTokenDummy());
            if (returnValues != null && returnValues.Count == 1)
            {
                return returnValues[0];
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Get generic type for a list property
        /// </summary>
        /// <param name="pi">PropertyInfo</param>
        /// <returns>if the property is a list of an type the type is returned</returns>
        private Type GetListGenericType(PropertyInfo pi)
        {
            Type type = pi.PropertyType;
            // Only List<T> itself counts; arrays, IList<T> and subclasses of List<T> give null.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type itemType = type.GetGenericArguments()[0];
                return itemType;
            }
            return null;
        }

        /// <summary>
        /// Returns if the property has a resource list 
        /// </summary>
        /// <param name="pi">PropertyInfo</param>
        /// <returns>True if the property is a list of resources</returns>
        private bool IsResourceList(PropertyInfo pi)
        {
            Type type = GetListGenericType(pi);
            if (type == null)
            {
                return false;
            }
            return IsResource(type);
        }

        /// <summary>
        /// Returns if the resource type given is a Cloud Resource
        /// </summary>
        /// <param name="toCheck">Resource type</param>
        /// <returns>Wether it is a cloud resource</returns>
        private bool IsResource(Type toCheck)
        {
            Type baseType = typeof(Weltador.Cloud.ObjectModel.Resource);
            // Walks the base-type chain, and Resource itself counts. Interfaces have a null
            // BaseType, which also ends the loop.
            while (toCheck != typeof(object) && toCheck != null)
            {
                if (toCheck == baseType)
                {
                    return true;
                }
                else
                {
                    toCheck = toCheck.BaseType;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a given value to a string value used for URL Paramater.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="debugOutput">Is the output intended for debugging</param>
        /// <returns>Value as a string</returns>
        private static string ConvertToUrlParameterValue(object value, bool debugOutput)
        {
            // An empty string marks an unset value: default(DateTime) and Int32.MinValue both map
            // to "". Doubles use the invariant culture, so 3.5 gives "3.5" on every machine.
            if (value != null)
            {
                Type valueType = value.GetType();
                if (valueType == typeof(DateTime))
                {
                    DateTime dateTime = (DateTime)value;
                    if (dateTime == default(DateTime))
                    {
                        return "";
                    }
                    return dateTime.ToString(CultureInfo.InvariantCulture);
                }
                else if (valueType == typeof(double))
                {
                    return ((double)value).ToString(CultureInfo.InvariantCulture);
                }
                else if (valueType == typeof(Int32))
                {
                    Int32 val = (Int32)value;
                    if (val == Int32.MinValue)
                    {
                        return "";
                    }
                    else
                    {
                        return val.ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (valueType == typeof(byte[]))
                {
                    return Convert.ToBase64String(value as byte[]);
                }
                else if (valueType == typeof(string))
                {
                    if (!debugOutput)
                    {
                        // UrlEncode turns "a b" into "a+b"; debug output keeps "a b".
                        return HttpUtility.UrlEncode(value as string);
                    }
                    else
                    {
                        return value as string;
                    }
                }
                else
                {
                    // Other types, such as bool or enums, go through ToString().
                    return value.ToString();
                }
            }
            // Null only for null input; BinaryGet skips null values before calling this.
            return null;
        }

        private List<T> ExecuteRequest<T>(string resourcePath, T resource, string method, int pageSize=0, int page=0) where T : Resource
        {
            // The check is skipped for the dev scaffold and for UPLINK or ITAS clients. When not
            // connected, clientInfo must be non-null because its ApplicationId is read.
            if (!this.Connected && !this.devScaffoldConnection && !UPLINK.Equals(clientInfo.ApplicationId) && !ITAS_USER.Equals(clientInfo.ApplicationId))
            {
                throw new CloudConnectionException("CloudConnection not connected.");
            }

            try
            {
                CallRequest callRequest = new CallRequest(this.baseUrl, resourcePath);
                // Put and Delete send the defaults, pageSize=0 and page=0.
                callRequest.Parameters.Add("pageSize", pageSize.ToString());
                callRequest.Parameters.Add("page", page.ToString());
                callRequest.Method = method;
                callRequest.ClientInfo = this.clientInfo;
                // A session ID wins over an authenticator token. With neither, no authorization
                // header is sent.
                if (!string.IsNullOrEmpty(this.sessionID))
                {
                    callRequest.SetAuthorization(AuthenticationType.Session, this.sessionID);
                }
                else if (!string.IsNullOrEmpty(this.authenticatorToken))
                {
                    callRequest.SetAuthorization(AuthenticationType.AuthenticatorToken, string.Format("{0}^{1}", this.systemID, this.authenticatorToken));
                }
                return callRequest.ExecuteCloudRequest<T>(resource);
            }
            catch (CloudAuthorizationException e)
            {
                // After Connect() this method calls itself again with the same arguments, once
                // more for each attempt that ends in AccessTokenExpired.
                if (e.ErrorID == CloudAuthorizationException.ErrorType.AccessTokenExpired && automaticReAuthenticate)
                {
                    this.Connect();
                    return ExecuteRequest<T>(resourcePath, resource, method, pageSize, page);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Public Methods

        public List<T> Get<T>(T resource, int pageSize = 0, int page = 0) where T : Resource
        {
            // The path is the full type name of T, for example
            // 'Weltador.Cloud.BaseResources.SystemCertificate'. Get uses POST because the resource
            // travels in the body.
            return ExecuteRequest<T>(typeof(T).FullName, resource, "POST", pageSize, page);
        }

        /// <summary>
        /// Sends GET to binaryBaseUrl with the resource's fields in the query instead of a body.
        /// The caller owns the returned stream.
        /// </summary>
        public Stream BinaryGet<T>(T resource) where T : Resource
        {
            var resourceType = typeof(T).FullName;
            if (!this.Connected && !this.devScaffoldConnection && !UPLINK.Equals(clientInfo.ApplicationId) && !ITAS_USER.Equals(clientInfo.ApplicationId))
            {
                throw new CloudConnectionException("CloudConnection not connected.");
            }

            try
            {
                CallRequest callRequest = new CallRequest(this.binaryBaseUrl, resourceType);
                callRequest.Method = "GET";
                callRequest.ClientInfo = this.clientInfo;
                if (!string.IsNullOrEmpty(this.sessionID))
                {
                    callRequest.SetAuthorization(AuthenticationType.Session, this.sessionID);
                }
                else if (!string.IsNullOrEmpty(this.authenticatorToken))
                {
                    callRequest.SetAuthorization(AuthenticationType.AuthenticatorToken, string.Format("{0}^{1}", systemID, authenticatorToken));
                }
                // Public instance properties that carry FieldAttribute become query parameters
                // under their property names. Resource lists and null values are left out.
                var resourceProperties = resource.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo pi in resourceProperties)
                {
                    // Inherited FieldAttribute also counts.
                    FieldAttribute[] attributes = (FieldAttribute[])pi.GetCustomAttributes(typeof(FieldAttribute), true);
                    if (attributes.Length > 0 && !IsResourceList(pi))
                    {
                        object value = pi.GetValue(resource, null);
                        if (value != null)
                        {
                            callRequest.Parameters.Add(pi.Name, ConvertToUrlParameterValue(value, false));
                        }
                    }
                }
                return callRequest.ExecuteCloudBinaryRequest<T>(resource);
            }
            catch (CloudAuthorizationException e)
            {
                if (e.ErrorID == CloudAuthorizationException.ErrorType.AccessTokenExpired && automaticReAuthenticate)
                {
                    this.Connect();
                    // Same re-connect and resend as in ExecuteRequest.
                    return BinaryGet<T>(resource);
                }
                else
                {
                    throw;
                }
            }
        }

        public T GetOne<T>(T resource) where T : Resource
        {
            // Asks for one item (pageSize 1, page 0). Returns null when the list is null or empty.
            List<T> returnValue = ExecuteRequest<T>(typeof(T).FullName, resource, "POST", 1, 0);
            if (returnValue != null && returnValue.Count > 0)
            {
                return returnValue[0];
            }
            return default(T);
        }

        public List<T> Put<T>(T resource) where T : Resource
        {
            return ExecuteRequest<T>(typeof(T).FullName, resource, "PUT");
        }

        public T PutOne<T>(T resource) where T : Resource
        {
            // Returns the first item the server sends back, or null when there is none.
            List<T> returnValue = ExecuteRequest<T>(typeof(T).FullName, resource, "PUT");
            if (returnValue != null && returnValue.Count > 0)
            {
                return returnValue[0];
            }
            return default(T);
        }

        public List<T> Delete<T>(T resource) where T : Resource
        {
            return ExecuteRequest<T>(typeof(T).FullName, resource, "DELETE");
        }

        public T DeleteOne<T>(T resource) where T : Resource
        {
            List<T> returnValue = ExecuteRequest<T>(typeof(T).FullName, resource, "DELETE");
            if (returnValue != null && returnValue.Count > 0)
            {
                return returnValue[0];
            }
            return default(T);
        }

        #endregion

        #endregion
    }
}
