/*
 * A class-only attribute that stores the package name exactly as given, null included. It is
 * marked Obsolete, so every use is flagged as deprecated.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System;


    [AttributeUsage(AttributeTargets.Class)]
    [Obsolete("This attribute no longer has any effect on runtime behavior")]
    public class PackageAttribute : Attribute
    {
        /// <summary>
        /// Protected and readonly, so subclasses can read it, but it can only be set by this
        /// constructor.
        /// </summary>
        protected readonly string mPackageName;

        public string PackageName{
            get
            {
                return mPackageName;
            }
        }

        public PackageAttribute(string packageName){
            mPackageName = packageName;
        }

    }
}
