using System;
using System.Linq;
using Weltador.Cloud.ObjectModel;

namespace Weltador.Cloud.Downlink.Interface
{
    /// <summary>
    /// Resource for CustomerResource
    /// </summary>
    internal class CustomerResource : Resource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CustomerResource() { }

        /// <summary>
        /// Customer Short Name
        /// Data type: String
        /// </summary>
        [Field()]
        public string ShortName { get; set; }

        /// <summary>
        /// Binary Data Value.
        /// Data type: byte[] 
        /// 
        /// </summary>
        [Field()]
        public byte[] Certificate { get; set; }

        /// <summary>
        /// This is returned from the Authentication Check on the cloud
        /// </summary>
        [Field(IgnoreInAttr = true, IgnoreInServerCalls = true)]
        public CloudStatusResource CloudError { get; set; }

        /// <summary>
        /// Determines if an exception shall be thrown when it's not possible to reauthenticate against WELTADOR Cloud.
        /// This is known to happen when WELTADOR Cloud has been shut down.
        /// </summary>
        [Field()]
        public bool ThrowAuthorizationException { get; set; }
    }

    /// <summary>
    /// Resource for SystemCertificate, for uplink authentication
    /// </summary>
    internal class SystemCertificate : Resource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SystemCertificate() { }

        /// <summary>
        /// System ID
        /// Data type: String
        /// </summary>
        [Field()]
        public string SystemID { get; set; }

        /// <summary>
        /// Binary Data Value.
        /// Data type: byte[] 
        /// 
        /// </summary>
        [Field()]
        public byte[] Certificate { get; set; }
    }

    /// <summary>
    /// Resource for AuthenticationDummy, for uplink authentication
    /// </summary>
    internal class AuthenticationDummy : Resource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AuthenticationDummy() { }

        /// <summary>
        /// Data type: String
        /// </summary>
        [Field("STATUS")]
        public string Status { get; set; }
    }

    /// <summary>
    /// Resource for UplinkAuthenticatorToken
    /// </summary>
    internal class UplinkAuthenticatorToken : Resource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UplinkAuthenticatorToken() { }

        /// <summary>
        /// Customer ShortName
        /// Data type: String
        /// </summary>
        [Field()]
        public string CustomerShortName { get; set; }

        /// <summary>
        /// AuthenticationToken
        /// Data type: byte[] 
        /// </summary>
        [Field()]
        public byte[] AuthenticationToken { get; set; }
    }

    /// <summary>
    /// Resource for AuthenticatorTokenDummy
    /// </summary>
    internal class AuthenticatorTokenDummy : Resource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AuthenticatorTokenDummy() { }

        /// <summary>
        /// Data type: String
        /// </summary>
        [Field()]
        public string Dummy { get; set; }
    }
}
