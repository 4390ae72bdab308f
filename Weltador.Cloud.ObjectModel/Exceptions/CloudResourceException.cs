/*
 * Carries a resource error with the ErrorType chosen at construction, Other, Application or
 * System; the shorter constructor passes a null inner exception, and the type is fixed once set.
 */
namespace Weltador.Cloud.ObjectModel.Exceptions
{
    using System;

    /// <summary>
    /// An error raised by a resource (500 with X-WELTADORCloud-ResourceError).
    /// </summary>
    public class CloudResourceException : Exception
    {
        public enum ErrorType
        {
            Other,
            Application,
            System
        }

        private readonly ErrorType mErrorID;

        public CloudResourceException(ErrorType errorID, string message) : this(errorID, message, null) { }

        public CloudResourceException(ErrorType errorID, string message, Exception innerException) : base(message, innerException)
        {
            // This is the only assignment of the read-only field, so ErrorID stays as constructed.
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
