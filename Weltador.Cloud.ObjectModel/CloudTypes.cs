namespace Weltador.Cloud.ObjectModel
{
    using System;
    using System.IO;
    using Weltador.Cloud.Scripting;

    /// <summary>
    /// The customer's uplink as the Cloud sees it; the Cloud hosting the resources hands it in.
    /// </summary>
    public abstract class CustomerServer
    {
        /// <summary>
        /// Abstract, so the Cloud supplies the implementation and code here depends only on these
        /// members.
        /// </summary>
        public abstract ApplicationVersion ApplicationVersion { get; }
        public abstract ComponentPatchSet BasePatchSet { get; }
        public abstract ServerCommandCollection ExecuteServerCommands(ServerCommandCollection commands);
        public abstract Stream GetFtsFile(string fileName, string ticket);
        public abstract void PutFtsFile(string fileName, Stream data, string ticket);
        /// <summary>
        /// Each availability check is per user and per object name, for the view, method and
        /// activity kinds that grant scripts handle.
        /// </summary>
        public abstract bool IsViewAvailable(string username, string viewName);
        public abstract bool IsMethodAvailable(string username, string methodName);
        public abstract bool IsActivityAvailable(string username, string activityName);
        public abstract ApplicationComponent GetComponentInfo(string id);
    }

    /// <summary>
    /// Tracks the Cloud transactions of a system; handed in by the Cloud.
    /// </summary>
    public abstract class TransactionTrackerBase
    {
        public abstract string SystemId { get; }
        public abstract void SetCloudTransactionCompleted(string txName);
        /// <summary>
        /// The overloads add an application transaction ID, a time limit, or both; the plain one
        /// sets neither.
        /// </summary>
        public abstract void SetCloudTransactionCompleted(string txName, TimeSpan timeLimit);
        public abstract void SetCloudTransactionCompleted(string txName, string applicationTransactionId);
        public abstract void SetCloudTransactionCompleted(string txName, string applicationTransactionId, TimeSpan timeLimit);
    }

    /// <summary>
    /// An app's configuration, handed in by the Cloud (never serialized with a resource).
    /// </summary>
    public abstract class AppConfigurationBase
    {
    }

    /// <summary>
    /// A component of the customer's application (CustomerServer.GetComponentInfo).
    /// </summary>
    public class ApplicationComponent
    {
    }

    /// <summary>
    /// The content of a push notification.
    /// </summary>
    public class PushContent
    {
    }

    /// <summary>
    /// The status (error) the Cloud reports with a resource.
    /// </summary>
    public class CloudStatusResource : Resource
    {
    }
}
