namespace Weltador.Cloud.ObjectModel.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused for every later lookup.
        /// </summary>
        private static ResourceManager mResourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (mResourceManager == null)
                {
                    // The base name must match the manifest name of the embedded Resources.resx,
                    // or lookups throw MissingManifestResourceException.
                    mResourceManager = new ResourceManager("Weltador.Cloud.ObjectModel.Properties.Resources", typeof(Resources).Assembly);
                }
                return mResourceManager;
            }
        }

        /// <summary>
        /// While this is null, lookups use the current thread's UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// PL/SQL script granting an app's views ({0}) and methods ({1}) to a presentation object.
        /// </summary>
        internal static string PresentationObject
        {
            get
            {
                // Returns null if the key is absent from the resolved resource set.
                return ResourceManager.GetString("PresentationObject", Culture);
            }
        }

        /// <summary>
        /// PL/SQL script creating the role {0} for application version {1}, described by {2}, granted the objects {3}.
        /// </summary>
        internal static string RoleScript
        {
            get
            {
                return ResourceManager.GetString("RoleScript", Culture);
            }
        }
    }
}
