/*
 * Holds the shared enums and interfaces of the object model. SecurityObjectType chooses which
 * grant-script section picks up an attribute, and the member names of ApplicationVersion appear in
 * generated role scripts.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System;
    using Weltador.Fnd.Data;

    public enum DataType
    {
        None = 0,
        Text,
        LongText,
        UppercaseText,
        LowercaseText,
        Number,
        Decimal,
        Currency,
        Percentage,
        Integer,
        Date,
        Timestamp,
        Time,
        Binary,
        Objid,
        Objversion,
        Enumeration,
        EnumerationLookup,
        Boolean
    }

    public enum Direction
    {
        In = 0,
        Out,
        InOut
    }

    /// <summary>
    /// The values are distinct powers of two, so they can be combined bitwise, for example
    /// InsertAllowed | UpdateAllowed = 12. Because the enum lacks a Flags attribute, ToString on
    /// such a combination prints the number.
    /// </summary>
    public enum ClientFlags
    {
        Hidden = 1,
        Password = 2,
        InsertAllowed = 4,
        UpdateAllowed = 8,
        ReadOnly = 16
    }

    public enum SecurityObjectType
    {
        Activity,
        Method,
        View
    }

    public enum ComponentPatchSet
    {
        Unknown = 0,
        None,
        CPS1,
        CPS2,
        CPS3,
        CPS4,
        CPS5,
        CPS6,
        CPS7,
        CPS8
    }

    /// <summary>
    /// Enum.ToString yields these member names, for example "FND155Database", and that name is
    /// written into role scripts.
    /// </summary>
    public enum ApplicationVersion
    {
        APPS75 = 0,
        APPS8,
        APPS9,
        ClientFNDBAS,
        FND155Database,
        Foundation1_5_x
    }

    public interface INamedConfiguration
    {
        string Name { get; set; }
    }

    public interface IEnablableConfiguration
    {
        bool Enabled { get; set; }
    }

    public interface IPushRegistry
    {
        string RegistrationId { get; }
        DateTime? ExpirationTime { get; }
    }

    public interface IPushClient
    {
        IPushRegistry RegisterPnsHandle(string registrationId, string pnsHandle, string os, string tag);
        INotificationResult SendNotification(PushContent content, string os, string tag);
    }

    /// <summary>
    /// Success and failure counts are plain longs, and no rule relating them to each other is
    /// enforced here.
    /// </summary>
    public interface INotificationResult
    {
        long Failure { get; }
        long Success { get; }
    }

    public enum ParamValueType 
    { 
        BOOLEAN, 
        TEXT, 
        NUMBER, 
        DATE,
        CUSTOM 
    }
}
