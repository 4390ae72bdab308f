/*
 * Lets JavaScriptSerializer turn a Resource into the dictionary from Resource.Serialize and back;
 * deserializing creates an instance of the requested type and fills it with the parsed entries.
 */
namespace Weltador.Cloud.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Writes a resource as its fields (Resource.Serialize) for the JavaScriptSerializer.
    /// </summary>
    public class ResourceConverter : JavaScriptConverter
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new Type[] { typeof(Resource) };
            }
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            return ((Resource)obj).Serialize();
        }

        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            // The requested type needs a public parameterless constructor, or
            // Activator.CreateInstance throws.
            Resource resource = (Resource)Activator.CreateInstance(type);
            // Fill gets a new Dictionary with the same entries, not the serializer's own instance.
            resource.Fill(new Dictionary<string, object>(dictionary));
            return resource;
        }
    }
}
