namespace Weltador.Cloud.Downlink.Interface
{
    
    /// <summary>
    /// Enumeration of http methods
    /// </summary>
    public static class HttpMethod
    {
        /// <summary>
        /// Http method used when getting data.
        /// </summary>
        public const string GET = "GET";

        /// <summary>
        /// Http method used when creating.
        /// </summary>
        public const string POST = "POST";

        /// <summary>
        /// Http method used when updating.
        /// </summary>
        public const string PUT = "PUT";

        /// <summary>
        /// Http method used when deleting.
        /// </summary>
        public const string DELETE = "DELETE";
    }
}
