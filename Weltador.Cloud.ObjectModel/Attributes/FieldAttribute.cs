namespace Weltador.Cloud.ObjectModel
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Marks a resource property as a field (a column of the resource's view); the column is the property's name unless given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAttribute : Attribute
    {
        private readonly string mColumnName;

        /// <summary>
        /// On a property, [CallerMemberName] makes the compiler pass the property's name, so
        /// [Field] on Description maps to column "Description". An explicit name overrides it.
        /// </summary>
        public FieldAttribute([CallerMemberName] string columnName = null)
        {
            mColumnName = columnName;
        }

        public string ColumnName
        {
            get
            {
                return mColumnName;
            }
        }

        public bool Key { get; set; }
        public bool ParentKey { get; set; }
        public string ParentColumnName { get; set; }
        public bool IgnoreInAttr { get; set; }
        public bool IgnoreInServerCalls { get; set; }
        public bool IgnoreInResult { get; set; }
        public bool IsListField { get; set; }
    }

    /// <summary>
    /// Marks a List of resources as child resources, read with one child select linked to the parent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ChildResourceFieldAttribute : FieldAttribute
    {
        /// <summary>
        /// Passes the caller member name on, so child fields default to the property name like
        /// other fields.
        /// </summary>
        public ChildResourceFieldAttribute([CallerMemberName] string columnName = null) : base(columnName) { }
    }

    /// <summary>
    /// Marks a resource property as a parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
    }
}
