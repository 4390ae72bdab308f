namespace Weltador.Cloud.Uplink.ServiceManager.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Weltador.Cloud.Uplink.ServiceManager.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Title { get { return ResourceManager.GetString("Title", resourceCulture); } }

        internal static string AppServerOk { get { return ResourceManager.GetString("AppServerOk", resourceCulture); } }

        internal static string NoAppServer { get { return ResourceManager.GetString("NoAppServer", resourceCulture); } }

        internal static string WriteConfigErrorFormat { get { return ResourceManager.GetString("WriteConfigErrorFormat", resourceCulture); } }

        internal static string RestartService { get { return ResourceManager.GetString("RestartService", resourceCulture); } }
    }
}
