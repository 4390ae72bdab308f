/*
 * A class-level attribute that may be applied several times and keeps only the simple Name of each
 * given type. Two types with the same name in different namespaces therefore produce the same
 * string.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ObjectConnectionEnabledAttribute : Attribute
    {
        private string mObjectConnectionEntity;

        public ObjectConnectionEnabledAttribute(Type objectConnectionEntity){
            // A null Type argument causes a NullReferenceException here.
            mObjectConnectionEntity = objectConnectionEntity.Name;
        }

        public string ObjectConnectionEntity
        {
            get
            {
                return mObjectConnectionEntity;
            }
        }
    }
}
