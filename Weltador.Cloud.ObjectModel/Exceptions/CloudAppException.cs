namespace Weltador.Cloud.ObjectModel.Exceptions
{
    using System;

    /// <summary>
    /// An error of a Cloud application (the Cloud answers it with 404 and X-WELTADORCloud-AppError).
    /// </summary>
    public class CloudAppException : Exception
    {
        /// <summary>
        /// Member names are sent in the header via ToString() and parsed back by name, so renaming
        /// one turns it into Other on the receiving side.
        /// </summary>
        public enum ErrorType
        {
            Other
        }

        private readonly ErrorType mErrorID;

        public CloudAppException(ErrorType errorID, string message) : this(errorID, message, null) { }

        public CloudAppException(ErrorType errorID, string message, Exception innerException) : base(message, innerException)
        {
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
