/*
 * Wraps an internal error with a message and an optional inner exception; unlike the sibling
 * exceptions it stores no error type.
 */
namespace Weltador.Cloud.ObjectModel.Exceptions
{
    using System;

    /// <summary>
    /// An internal error of the Cloud (500 with X-WELTADORCloud-Error).
    /// </summary>
    public class CloudInternalServerException : Exception
    {
        public enum ErrorType
        {
            InternalServerError
        }

        public CloudInternalServerException(string message) : base(message) { }

        public CloudInternalServerException(string message, Exception innerException) : base(message, innerException) { }

        public ErrorType ErrorID
        {
            get
            {
                // Always this single enum value, whichever constructor was used.
                return ErrorType.InternalServerError;
            }
        }
    }
}
