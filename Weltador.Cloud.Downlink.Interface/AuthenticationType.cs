/*
 * Selects which prefix SetAuthorization puts before the authorization header value.
 */
namespace Weltador.Cloud.Downlink.Interface
{
    public enum AuthenticationType
    {
        Authentication,
        Session, 
        AuthenticatorToken
    }
}
