namespace Weltador.Cloud.ObjectModel
{
    using System;

    /// <summary>
    /// The view a resource is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewAttribute : Attribute
    {
        public ViewAttribute(string viewName)
        {
            ViewName = viewName;
        }

        public string ViewName { get; set; }
    }

    /// <summary>
    /// Marks a resource that is served by a PL/SQL block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PlsqlBlockAttribute : Attribute
    {
    }

    /// <summary>
    /// The entity (package and handler) behind a resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityAttribute : Attribute
    {
        /// <summary>
        /// Only one per class, since AllowMultiple is not set. State events take package and
        /// handler from here unless they name their own.
        /// </summary>
        public EntityAttribute(string packageName, string handlerName)
        {
            PackageName = packageName;
            HandlerName = handlerName;
        }

        public string PackageName { get; set; }
        public string HandlerName { get; set; }
    }

    /// <summary>
    /// A state event of the resource's entity; package and handler default to the EntityAttribute's.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class StateEventAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one resource declare several state events, one attribute per method.
        /// </summary>
        public StateEventAttribute(string stateEventMethod)
        {
            StateEventMethod = stateEventMethod;
        }

        public string StateEventMethod { get; set; }
        public string PackageName { get; set; }
        public string HandlerName { get; set; }
    }
}
