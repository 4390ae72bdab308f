/*
 * Carries an authorization failure together with the ErrorType it was raised with; the
 * two-argument constructor chains to the three-argument one with no inner exception, and ErrorID
 * returns the stored type unchanged.
 */
namespace Weltador.Cloud.ObjectModel.Exceptions
{
    using System;

    /// <summary>
    /// An authorization error of the Cloud (401 with X-WELTADORCloud-AuthorizationError).
    /// </summary>
    public class CloudAuthorizationException : Exception
    {
        public enum ErrorType
        {
            Other,
            AccessTokenExpired,
            AccessDeniedSecurityApplicationRequestCancelled
        }

        private readonly ErrorType mErrorID;

        public CloudAuthorizationException(ErrorType errorID, string message) : this(errorID, message, null) { }

        public CloudAuthorizationException(ErrorType errorID, string message, Exception innerException) : base(message, innerException)
        {
            // The field is assigned only here, so the error type cannot change after construction.
            mErrorID = errorID;
        }

        public ErrorType ErrorID
        {
            get
            {
                return mErrorID;
            }
        }
    }
}
