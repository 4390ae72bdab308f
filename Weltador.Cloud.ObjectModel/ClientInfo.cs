namespace Weltador.Cloud.ObjectModel
{
    /// <summary>
    /// The calling client application, as its X-WELTADORCloud-* headers describe it.
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// Plain values with no checks; any property never set stays null.
        /// </summary>
        public string AppName { get; set; }
        public string ApplicationId { get; set; }
        public string OS { get; set; }
        public string OSversion { get; set; }
        public string AppVersion { get; set; }
        public string Locale { get; set; }
        public string ProtocolVersion { get; set; }
        public string ClientAppVendor { get; set; }
    }
}
