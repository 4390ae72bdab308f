/*
 * Builds the text of database grant scripts from an App's security object attributes by filling
 * resource templates with String.Format. GenerateRoleScript sorts entries by name and lays them
 * out in six sections: mandatory and then optional views, methods and activities. Each section
 * keeps only entries that match the object type, the mandatory flag and the requested application
 * version. GeneratePresObjectScript fills the presentation-object template with the non-mandatory
 * views and methods, in collection order and without a version filter. All helpers append into a
 * StringBuilder owned by the caller, and nothing is kept between calls.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System;
    using System.Linq;
    using System.Text;

    internal static class GrantScriptGenerator
    {
#region Private members

        /// <summary>
        /// Writes one Grant_View call, referencing the script's role_ variable, for each view whose
        /// Mandatory flag equals the argument and whose ApplicationVersions include the given
        /// version. Entries are sorted by name with the default string comparer, and a non-empty
        /// GrantInfo is emitted first as a "-- Grant Info" comment line.
        /// </summary>
        private static void AddViews(StringBuilder sb, App app, bool mandatory, ApplicationVersion applicationVersion)
        {
            foreach (var soa in app.SecurityObjectAttributes.OrderBy(soa => soa.Name))
            {
                if (soa.ObjectType == SecurityObjectType.View && soa.Mandatory == mandatory && soa.ApplicationVersions.Contains(applicationVersion))
                {
                    if (!String.IsNullOrEmpty(soa.GrantInfo))
                    {
                        sb.Append("   -- Grant Info: " + soa.GrantInfo);
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(String.Format("   Security_SYS.Grant_View('{0}', role_);", soa.Name));
                    sb.Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Unlike AddViews, this keeps the collection's own order and ignores application versions.
        /// Every view with the matching flag becomes a New_Pres_Object_Sec call on the template's
        /// pres_object_ variable.
        /// </summary>
        private static void AddPOViews(StringBuilder sb, App app, bool mandatory)
        {
            foreach (var soa in app.SecurityObjectAttributes)
            {
                if (soa.ObjectType == SecurityObjectType.View && soa.Mandatory == mandatory)
                {
                    if (!String.IsNullOrEmpty(soa.GrantInfo))
                    {
                        sb.Append("   -- Grant Info: " + soa.GrantInfo);
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(String.Format("   Security_SYS.New_Pres_Object_Sec(pres_object_, '{0}', 'VIEW', '4', 'Manual');", soa.Name));
                    sb.Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Same as AddPOViews, but for Method objects, which are written with the 'METHOD' and '2'
        /// arguments.
        /// </summary>
        private static void AddPOVMethods(StringBuilder sb, App app, bool mandatory)
        {
            foreach (var soa in app.SecurityObjectAttributes)
            {
                if (soa.ObjectType == SecurityObjectType.Method && soa.Mandatory == mandatory)
                {
                    if (!String.IsNullOrEmpty(soa.GrantInfo))
                    {
                        sb.Append("   -- Grant Info: " + soa.GrantInfo);
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(String.Format("   Security_SYS.New_Pres_Object_Sec(pres_object_, '{0}', 'METHOD', '2', 'Manual');", soa.Name));
                    sb.Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Same filtering and name ordering as AddViews, but for Method objects, which are written
        /// as Grant_Method calls.
        /// </summary>
        private static void AddMethods(StringBuilder sb, App app, bool mandatory, ApplicationVersion applicationVersion)
        {
            foreach (var soa in app.SecurityObjectAttributes.OrderBy(soa => soa.Name))
            {
                if (soa.ObjectType == SecurityObjectType.Method && soa.Mandatory == mandatory && soa.ApplicationVersions.Contains(applicationVersion))
                {
                    if (!String.IsNullOrEmpty(soa.GrantInfo))
                    {
                        sb.Append("   -- Grant Info: " + soa.GrantInfo);
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(String.Format("   Security_SYS.Grant_Method('{0}', role_);", soa.Name));
                    sb.Append(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Same filtering and name ordering as AddViews, but for Activity objects, which are
        /// written as Grant_Activity calls.
        /// </summary>
        private static void AddActivities(StringBuilder sb, App app, bool mandatory, ApplicationVersion applicationVersion)
        {
            foreach (var soa in app.SecurityObjectAttributes.OrderBy(soa => soa.Name))
            {
                if (soa.ObjectType == SecurityObjectType.Activity && soa.Mandatory == mandatory && soa.ApplicationVersions.Contains(applicationVersion))
                {
                    if (!String.IsNullOrEmpty(soa.GrantInfo))
                    {
                        sb.Append("   -- Grant Info: " + soa.GrantInfo);
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(String.Format("   Security_SYS.Grant_Activity('{0}', role_);", soa.Name));
                    sb.Append(Environment.NewLine);
                }
            }
        }

#endregion

#region Public members

        /// <summary>
        /// The template receives the view lines as {0} and the method lines as {1}. Only
        /// non-mandatory attributes are included. String.Format throws a FormatException if the
        /// template uses a higher index, and any literal braces in it must be doubled.
        /// </summary>
        public static string GeneratePresObjectScript(App app)
        {
            var template = Weltador.Cloud.ObjectModel.Properties.Resources.PresentationObject;
            var views = new StringBuilder();
            AddPOViews(views, app, false);
            var viewString = views.ToString();

            var methods = new StringBuilder();
            AddPOVMethods(methods, app, false);
            var methodString = methods.ToString();

            return String.Format(template, viewString, methodString);
        }

        public static string GenerateRoleScript(App app, ApplicationVersion applicationVersion)
        {
            var template = Weltador.Cloud.ObjectModel.Properties.Resources.RoleScript;
            // Only spaces are replaced before the text is upper-cased, so an app named "Work
            // Order" gives TOUCHAPP_WORK_ORDER.
            var roleName = String.Format("TOUCHAPP_{0}", app.Name.Replace(' ', '_')).ToUpper();
            // The format string has only two placeholders, so the text takes app.Name and
            // app.Version.
            var info = String.Format("Role grant for the TouchApp: {0}. Generated from Cloud Resource Version: {1}.", app.Name, app.Version, applicationVersion.ToString());

            var objects = new StringBuilder();

            // Each header and its trailing blank line are written even when its section has no
            // entries, so the layout of the script stays fixed.
            objects.Append("   --- Mandatory Views ---");
            objects.Append(Environment.NewLine);
            AddViews(objects, app, true, applicationVersion);
            objects.Append(Environment.NewLine);

            objects.Append("   --- Optional Views ---");
            objects.Append(Environment.NewLine);
            AddViews(objects, app, false, applicationVersion);
            objects.Append(Environment.NewLine);

            objects.Append("   --- Mandatory Methods ---");
            objects.Append(Environment.NewLine);
            AddMethods(objects, app, true, applicationVersion);
            objects.Append(Environment.NewLine);

            objects.Append("   --- Optional Methods ---");
            objects.Append(Environment.NewLine);
            AddMethods(objects, app, false, applicationVersion);
            objects.Append(Environment.NewLine);

            objects.Append("   --- Mandatory Activities ---");
            objects.Append(Environment.NewLine);
            AddActivities(objects, app, true, applicationVersion);
            objects.Append(Environment.NewLine);

            objects.Append("   --- Optional Activities ---");
            objects.Append(Environment.NewLine);
            AddActivities(objects, app, false, applicationVersion);
            objects.Append(Environment.NewLine);

            // The template receives the role name as {0}, the enum member name as {1} (for example
            // "APPS9"), the info text as {2} and the grouped grant lines as {3}.
            return String.Format(template, roleName, applicationVersion.ToString(), info, objects.ToString());
        }

#endregion
    }
}
