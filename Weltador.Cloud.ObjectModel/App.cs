namespace Weltador.Cloud.ObjectModel
{
    using System.Collections.Generic;

    /// <summary>
    /// The app a resource serves, with the security objects it needs granted.
    /// </summary>
    public class App
    {
        /// <summary>
        /// The list starts empty so callers can add without null checks. GrantScriptGenerator
        /// iterates it, so it must not be set to null before scripts are generated.
        /// </summary>
        public App()
        {
            SecurityObjectAttributes = new List<SecurityObjectAttribute>();
        }

        public string Name { get; set; }
        public string Version { get; set; }
        public List<SecurityObjectAttribute> SecurityObjectAttributes { get; set; }
    }

    /// <summary>
    /// A view, method or activity an app needs, for the application versions it is needed in.
    /// </summary>
    public class SecurityObjectAttribute
    {
        public SecurityObjectAttribute()
        {
            ApplicationVersions = new List<ApplicationVersion>();
        }

        public string Name { get; set; }
        public SecurityObjectType ObjectType { get; set; }
        public bool Mandatory { get; set; }
        public string GrantInfo { get; set; }
        /// <summary>
        /// Role grants check this list with Contains, so an attribute whose list lacks the version
        /// gets no grant for that version.
        /// </summary>
        public List<ApplicationVersion> ApplicationVersions { get; set; }
    }
}
