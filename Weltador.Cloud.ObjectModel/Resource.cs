/*
 * Base class for objects that map a database view and a server package onto public properties, and
 * move their values to and from JSON, result sets and attribute strings. Each subclass's
 * attributes are read once by reflection into a MetaData entry, and every instance of that type
 * shares it; the select, conversion and serialization methods all walk those cached lists. The
 * context set through SetContext (server, user, transaction tracker, locale) is needed before any
 * server call, and it is passed down to child resource lists. Reads build a ServerSelect with
 * child selects, run it through ExecuteServerCommands and turn the rows back into instances, while
 * New, Modify and Remove send attribute strings to package methods. JSON input is read with
 * Json.NET, and members the class lacks end up in DynamicFields through a shared error handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Weltador.Cloud.Scripting;
using Weltador.Fnd.Extensibility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ErrorEventArgs = Newtonsoft.Json.Serialization.ErrorEventArgs;

namespace Weltador.Cloud.ObjectModel
{
    /// <summary>
    /// Subclasses need a public parameterless constructor, because result rows, child selects and
    /// child lists are created with Activator.CreateInstance on the concrete type.
    /// </summary>
    abstract public class Resource
    {
        /// <summary>
        /// Reflection results for one concrete resource type; every object of that type shares one
        /// instance through metaDataCache, so its lists must not be changed per object.
        /// </summary>
        public class MetaData
        {
            /// <summary>
            /// Properties with a FieldAttribute that are not lists of resources, in the order
            /// reflection returns them; ToResourceList indexes its column positions by this order.
            /// </summary>
            public List<Pair<PropertyInfo, FieldAttribute>> reflectedFieldCache;
            public List<Pair<PropertyInfo, ParameterAttribute>> reflectedParameterCache;
            /// <summary>
            /// Names of all FieldAttribute properties not marked IgnoreInResult, child lists
            /// included.
            /// </summary>
            public List<string> serializableProperties;
            public ViewAttribute viewAttribute;
            public PlsqlBlockAttribute plsqlBlockAttribute;
            public EntityAttribute entityAttribute;
            /// <summary>
            /// Keyed by StateEventMethod; a duplicate name on one type makes Dictionary.Add throw
            /// while the cache is built.
            /// </summary>
            public Dictionary<string, StateEventAttribute> stateEvents;
            /// <summary>
            /// Lists of resource types, each marked with ChildResourceFieldAttribute and with
            /// IsListField set to true.
            /// </summary>
            public List<Pair<PropertyInfo, FieldAttribute>> childResourceCache;
        }

        /// <summary>
        /// One entry per concrete type, so a subclass and its base class keep separate field lists.
        /// </summary>
        private static Dictionary<Type, MetaData> metaDataCache = new Dictionary<Type, MetaData>();
        /// <summary>
        /// Static and thread-local, so all resources on one thread share the last raw JSON text
        /// read there, and JsonErrorHandler reads it back.
        /// </summary>
        private static ThreadLocal<string> mRawJsonText = new ThreadLocal<string>();

        private const string OBJID = "OBJID";
        private const string OBJVERSION = "OBJVERSION";
        private const string ATTR = "ATTR";
        private const string INFO = "INFO";

        /// <summary>
        /// Set by Fill with a dictionary; CreateServerSelect then filters on every property named
        /// in it, even when its value is null.
        /// </summary>
        private Dictionary<string, Object> mParameters = null;
        internal MetaData metaData;
        private ClientInfo mClientInfo;
        private App mApp;
        private string mUsername;
        private CustomerServer mCustomerServer;
        private string mClientLocale;
        /// <summary>
        /// Parsed form of RawJsonText. JsonErrorHandler builds it lazily, and InnerFill clears it
        /// so that a new text is parsed again.
        /// </summary>
        private JObject mJsonObject;

        private TransactionTrackerBase mTransactionTracker;

        [JsonIgnore]
        public string RawJsonText 
        { 
            get
            {
                return mRawJsonText.Value;
            }
            set
            {
                mRawJsonText.Value = value;
            }
        }

        [JsonIgnore]
        public string Username
        {
            get
            {
                return mUsername;
            }
        }

        [JsonIgnore]
        protected String SystemName
        {
            get
            {
                // SystemId of the tracker; null while no tracker has been set through SetContext.
                if (mTransactionTracker == null)
                    return null; 
                else
                    return mTransactionTracker.SystemId;
            }
        }

        /// <summary>
        /// Holds JSON members that have no matching property, added by JsonErrorHandler; Serialize
        /// writes them after the declared fields.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Object> DynamicFields
        {
            get; set;
        }

        [JsonIgnore]
        protected string ClientLocale
        {
            get
            {
                return mClientLocale;
            }
        }

        [JsonIgnore]
        protected ApplicationVersion ApplicationVersion
        {
            get
            {
                // Without a server context this falls back to APPS75, and BasePatchLevel below
                // falls back to Unknown.
                return mCustomerServer == null ? ApplicationVersion.APPS75 : mCustomerServer.ApplicationVersion;
            }
        }

        [JsonIgnore]
        protected ComponentPatchSet BasePatchLevel
        {
            get
            {
                return mCustomerServer == null ? ComponentPatchSet.Unknown : mCustomerServer.BasePatchSet;
            }
        }

        [JsonIgnore]
        public ClientInfo ClientInfo
        {
            set
            {
                mClientInfo = value;
            }
            get
            {
                return mClientInfo;
            }
        }

        [JsonIgnore]
        public App App
        {
            set
            {
                mApp = value;
            }
            get
            {
                return mApp;
            }
        }

        /// <summary>
        /// Builds or reuses the MetaData of the concrete type; a new instance has no server, user
        /// or tracker until SetContext is called.
        /// </summary>
        public Resource()
        {
            DynamicFields = new Dictionary<string, Object>();
            bool cacheLockTaken = false;
            bool metaDataLockTaken = false;
            // One thread fills a type's metadata; the others wait for it, and read the cache only under the lock.
            lock (metaDataCache)
            {
                // The first check skips the inner work once the type is cached. The repeated
                // checks below keep one MetaData per type, and entering the same lock again is
                // allowed for the thread that already holds it.
                if (!metaDataCache.TryGetValue(GetType(), out metaData))
                {
                    try
                    {
                        Monitor.Enter(metaDataCache, ref cacheLockTaken);
                        if (!metaDataCache.TryGetValue(GetType(), out metaData))
                        {
                            metaData = new MetaData();
                            metaDataCache.Add(GetType(), metaData);
                        }
                    }
                    finally
                    {
                        if (cacheLockTaken)
                        {
                            Monitor.Exit(metaDataCache);
                        }
                    }
                    // The field lists are built only once, while reflectedFieldCache is still
                    // null, and under a lock on the shared MetaData.
                    if (metaData.reflectedFieldCache == null)
                    {
                        try
                        {
                            Monitor.Enter(metaData, ref metaDataLockTaken);
                            if (metaData.reflectedFieldCache == null)
                            {
                                // All four lists are created before CreateFieldCache runs, because
                                // it appends to them.
                                metaData.reflectedFieldCache = new List<Pair<PropertyInfo, FieldAttribute>>();
                                metaData.reflectedParameterCache = new List<Pair<PropertyInfo, ParameterAttribute>>();
                                metaData.childResourceCache = new List<Pair<PropertyInfo, FieldAttribute>>();
                                metaData.serializableProperties = new List<string>();
                          
                                CreateFieldCache(metaData);
                            }
                        }
                        finally
                        {
                            if (metaDataLockTaken)
                            {
                                Monitor.Exit(metaData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function is preferred to be used whenever we need to create a new resource for same page
        /// Copies values of mCustomerServer,mUsername,mTransactionTracker,mClientLocale from contextFromResource
        /// </summary>
        /// <param name="contextFromResource">resource which server, username, ClientLocale and mTransactionTracker needs to be set to suitable variables of the new resource(child)</param>
        public Resource(Resource contextFromResource)
            : this()
        {
            // Copies server, user, tracker and locale into this object and its child lists.
            // ClientInfo is not taken from the source, since the public SetContext passes on this
            // object's own value.
            SetContext(contextFromResource.mCustomerServer, contextFromResource.mUsername, contextFromResource.mTransactionTracker, contextFromResource.mClientLocale);
            // App is set after SetContext, so child lists already present keep the App value that
            // SetContext gave them.
            this.App = contextFromResource.App;
        }

        /// <summary>
        /// Fills the given MetaData from the concrete type: the first View, Entity and PlsqlBlock
        /// attribute (inherited ones included), the state events, and the Field and Parameter
        /// properties.
        /// </summary>
        private void CreateFieldCache(MetaData metaData)
        {
            if (metaData.viewAttribute == null)
            {
                ViewAttribute[] viewAttribute = (ViewAttribute[]) GetType().GetCustomAttributes(typeof(ViewAttribute), true);
                if (viewAttribute.Length > 0)
                {
                    metaData.viewAttribute = viewAttribute[0];
                }
            }
            if (metaData.entityAttribute == null)
            {
                EntityAttribute[] entityAttribute = (EntityAttribute[]) GetType().GetCustomAttributes(typeof(EntityAttribute), true);
                if (entityAttribute.Length > 0)
                {
                    metaData.entityAttribute = entityAttribute[0];
                }
            }

            if (metaData.plsqlBlockAttribute == null)
            {
                PlsqlBlockAttribute[] plsqlBlockAttribute = (PlsqlBlockAttribute[]) GetType().GetCustomAttributes(typeof(PlsqlBlockAttribute), true);
                if (plsqlBlockAttribute.Length > 0)
                {
                    metaData.plsqlBlockAttribute = plsqlBlockAttribute[0];
                }
            }

            // A state event without its own handler or package name takes them from the entity
            // attribute, when the type has one.
            if (metaData.stateEvents == null)
            {
                Dictionary<string, StateEventAttribute> stateEvents = new Dictionary<string, StateEventAttribute>();
                StateEventAttribute[] attributes = (StateEventAttribute[]) GetType().GetCustomAttributes(typeof(StateEventAttribute), true);
                foreach (var stateEvent in attributes)
                {
                    if (metaData.entityAttribute != null)
                    {
                        if (string.IsNullOrEmpty(stateEvent.HandlerName))
                        {
                            stateEvent.HandlerName = metaData.entityAttribute.HandlerName;
                        }
                        if (string.IsNullOrEmpty(stateEvent.PackageName))
                        {
                            stateEvent.PackageName = metaData.entityAttribute.PackageName;
                        }
                    }
                    stateEvents.Add(stateEvent.StateEventMethod, stateEvent);
                }
                metaData.stateEvents = stateEvents;
            }


            // Only public instance properties are examined, and only the first FieldAttribute on
            // each one counts.
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in properties)
            {
                FieldAttribute[] fields = (FieldAttribute[])property.GetCustomAttributes(typeof(FieldAttribute), true);
                if (fields.Length > 0)
                {
                    if (!fields[0].IgnoreInResult)
                    {
                        metaData.serializableProperties.Add(property.Name);
                    }
                    // A List<T> whose T derives from Resource goes to childResourceCache and must
                    // use ChildResourceFieldAttribute; any other field attribute on it throws
                    // ArgumentException out of the constructor.
                    if (IsResourceList(property))
                    {
                        if (fields[0].GetType() != typeof(ChildResourceFieldAttribute))
                        {
                            throw new ArgumentException("Child resources can only be marked with ChildResourceFieldAttribute's");
                        }
                        fields[0].IsListField = true;
                        metaData.childResourceCache.Add(new Pair<PropertyInfo, FieldAttribute>(property, fields[0]));
                    }
                    else
                    {
                        metaData.reflectedFieldCache.Add(new Pair<PropertyInfo, FieldAttribute>(property, fields[0]));
                    }
                }
            }

            // A second pass picks up ParameterAttribute properties; one property may carry both
            // kinds of attribute and then appears in both caches.
            properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in properties)
            {
                ParameterAttribute[] parameters = (ParameterAttribute[]) property.GetCustomAttributes(typeof(ParameterAttribute), true);
                if (parameters.Length > 0)
                {
                    metaData.reflectedParameterCache.Add(new Pair<PropertyInfo, ParameterAttribute>(property, parameters[0]));
                }
            }
        }

        /// <summary>
        /// Builds the select for this resource's view from the cached fields. A field becomes a
        /// bind condition in three cases: it is a parent key and bindToParent is true, its property
        /// name is in mParameters, or its value is not null. Example: field A (column COL_A, parent
        /// key to P_A) and field B (column COL_B, value 5), with bindToParent true, give "select
        /// COL_A, COL_B from VIEW where COL_A = :P_A AND COL_B = :COL_B".
        /// </summary>
        private ServerSelect CreateServerSelect(int pageSize, int page, bool bindToParent)
        {
            ServerSelect serverSelect = new ServerSelect("ResourceSelect");
            string viewName = metaData.viewAttribute.ViewName;
            string columns = "select ";
            string wheres = "where ";
            foreach (var rfc in metaData.reflectedFieldCache)
            {
                if (!rfc.Second.IgnoreInServerCalls && !(rfc.Second is ChildResourceFieldAttribute))
                {
                    columns += rfc.Second.ColumnName + ", ";
                    // With bindToParent false, a parent key is treated like any other field and is
                    // filtered only when it has a value or is named in mParameters.
                    if (rfc.Second.ParentKey && bindToParent != false)
                    {
                        wheres += rfc.Second.ColumnName + " = :" + rfc.Second.ParentColumnName + " AND ";
                        serverSelect.ParentLinks.Add(rfc.Second.ParentColumnName);
                    }
                    else if (mParameters != null && mParameters.ContainsKey(rfc.First.Name))
                    {
                        wheres += rfc.Second.ColumnName + " = :" + rfc.Second.ColumnName + " AND ";                        
                        serverSelect.SetBindVariable(rfc.Second.ColumnName, rfc.First.GetValue(this, null));
                    }
                    else if (rfc.First.GetValue(this, null) != null)
                    {
                        wheres += rfc.Second.ColumnName + " = :" + rfc.Second.ColumnName + " AND ";
                        serverSelect.SetBindVariable(rfc.Second.ColumnName, rfc.First.GetValue(this, null));
                    }
                }                
            }
            // Drops the final " AND " (five characters). With no condition the where clause is
            // left out entirely, and the statement ends after the view name and a space.
            if (wheres.EndsWith(" AND "))
            {
                wheres = wheres.Substring(0, wheres.Length - 5);
            }
            else
            {
                wheres = "";
            }
            // Removes the trailing ", " left by the column loop.
            columns = columns.Substring(0, columns.Length - 2);
            columns += " from " + viewName + " " + wheres;
            serverSelect.Statement = columns;
            serverSelect.PageSize = pageSize;
            serverSelect.Page = page;
            return serverSelect;
        }

        /// <summary>
        /// True for properties with a FieldAttribute that is not marked IgnoreInResult.
        /// </summary>
        private bool isSerializable(string propertyName)
        {
            return metaData.serializableProperties.Contains(propertyName);
        }

        /// <summary>
        /// Returns T only for a property typed exactly as List&lt;T&gt;; other collection types
        /// give null.
        /// </summary>
        private Type GetListGenericType(PropertyInfo pi)
        {
            Type t = pi.PropertyType;
            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(List<>)))
            {
                Type listGenericType = t.GetGenericArguments()[0];
                return listGenericType;
            }
            return null;
        }

        private bool IsResourceList(PropertyInfo pi)
        {
            Type listGenericType = GetListGenericType(pi);
            if (listGenericType == null)
                return false;

            return IsResource(listGenericType);
        }

        /// <summary>
        /// Walks the base-type chain, so Resource itself and any subclass count; interfaces reach a
        /// null base type and give false.
        /// </summary>
        private bool IsResource(Type toCheck)
        {
            Type t = typeof(Resource);
            while (toCheck != typeof(object) && toCheck != null)
            {
                if (t == toCheck)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
 
        /// <summary>
        /// Turns each row into a new instance of the concrete type. Column positions are looked up
        /// once per field, and a missing column (index -1) leaves that property at its default.
        /// Null and empty-string cell values are skipped the same way.
        /// </summary>
        protected ResourceList ToResourceList(ServerResultSet resultSet)
        {
            ResourceList resourceList = new ResourceList();

            List<int> fieldIndexCache = new List<int>();
            foreach (var rfc in metaData.reflectedFieldCache)
            {
                fieldIndexCache.Add(resultSet.GetColumnIndex(rfc.Second.ColumnName));
            }

            for (int i = 0; i < resultSet.RowCount; i++)
            {
                Resource item = (Resource)Activator.CreateInstance(GetType());
                for (int j = 0; j < metaData.reflectedFieldCache.Count; j++)
                {
                    if (fieldIndexCache[j] > -1)
                    {
                        Pair<PropertyInfo, FieldAttribute> fieldMap = metaData.reflectedFieldCache[j];
                        object value = resultSet[i, fieldIndexCache[j]];
                        if (value != null && !string.IsNullOrEmpty(value.ToString()))
                        {
                            // Byte arrays are assigned as they are. Other values go through a
                            // string form first and are then converted to the property type.
                            if (value is byte[])
                            {
                                fieldMap.First.SetValue(item, value, null);
                            }
                            else
                            {
                                object sValue = (value is string) ? value : TypeConverter.Convert(value, false);
                                object convertedValue = TypeConverter.Convert(sValue, fieldMap.First.PropertyType);
                                fieldMap.First.SetValue(item, convertedValue, null);
                            }
                        }
                    }
                }
                // Each child list is read from a nested result set in the same row, found under
                // the element type's name, which matches the name Get gives the child select. The
                // item's list property must already hold a list, since the rows are added to it.
                foreach (var rfc in metaData.childResourceCache)
                {
                    Type t = GetListGenericType(rfc.First);
                    var listName = t.Name;
                    ServerResultSet srs = (ServerResultSet) resultSet[i, listName];
                    if (srs != null)
                    {
                        Resource r = (Resource) Activator.CreateInstance(t);
                        // The child instance only serves to reach its type's cached fields; the
                        // instances it creates from the nested rows become the list entries.
                        ResourceList rl = r.ToResourceList(srs);
                        var pi = rfc.First;
                        IList listOfResourceObject = (IList) pi.GetValue(item, null);
                        foreach (Resource resource in rl)
                        {
                            listOfResourceObject.Add(resource);
                        }
                    }
                }
                resourceList.Add(item);
            }
            return resourceList;
        }

        /// <summary>
        /// Builds the name-to-value map used for output. Values that stand for "no value" become
        /// null: NaN doubles, Int32.MinValue and DateTime.MinValue. Byte arrays become Base64 text.
        /// A DateTime of unspecified kind is relabelled UTC with the same ticks, so 10:00
        /// unspecified is written as 10:00 UTC and not shifted.
        /// </summary>
        internal Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serializationMap = new Dictionary<string, object>();

            foreach (var rfc in metaData.reflectedFieldCache)
            {
                if (!rfc.Second.IgnoreInResult)
                {
                    object v = rfc.First.GetValue(this, null);
                    if (v is byte[])
                    {
                        v = ScriptUtils.Base64FromByteArray((byte[]) v);
                    }
                    if (v is Double)
                    {
                        Double d = (Double) v;
                        if (double.IsNaN(d))
                        {
                            v = null;
                        }
                    }
                    if (v is Int32)
                    {
                        Int32 d = (Int32) v;
                        if (d == Int32.MinValue)
                        {
                            v = null;
                        }
                    }
                    if (v is DateTime)
                    {
                        DateTime inDate = (DateTime) v;
                        if (inDate == DateTime.MinValue)
                        {
                            v = null;
                        }
                        else if (inDate.Kind == DateTimeKind.Unspecified)
                        {
                            v = new DateTime(inDate.Ticks, DateTimeKind.Utc);
                        }
                    }

                    serializationMap.Add(rfc.First.Name, v);
                }
            }

            // Child lists are copied into a ResourceList; a null list is left out of the map
            // instead of being written as null.
            foreach (var rfc in metaData.childResourceCache)
            {
                if (!rfc.Second.IgnoreInResult && rfc.Second.IsListField)
                {
                    object v = rfc.First.GetValue(this, null);
                    if (v != null)
                    {
                        IEnumerable list = (IEnumerable) v;
                        ResourceList resourceList = new ResourceList();
                        foreach (Resource r in list)
                        {
                            resourceList.Add(r);
                        }
                        serializationMap.Add(rfc.First.Name, resourceList);
                    }
                }
            }

            // Dynamic fields get the same Base64, sentinel and date handling as declared fields.
            foreach (var item in DynamicFields)
            {
                var v = item.Value;
                if (v is byte[])
                {
                    v = ScriptUtils.Base64FromByteArray((byte[]) v);
                }
                if (v is Double)
                {
                    Double d = (Double) v;
                    if (Double.IsNaN(d))
                    {
                        v = null;
                    }
                }
                if (v is Int32)
                {
                    Int32 d = (Int32) v;
                    if (d == Int32.MinValue)
                    {
                        v = null;
                    }
                }
                if (v is DateTime)
                {
                    DateTime inDate = (DateTime) v;
                    if (inDate == DateTime.MinValue)
                    {
                        v = null;
                    }
                    else if (inDate.Kind == DateTimeKind.Unspecified)
                    {
                        v = new DateTime(inDate.Ticks, DateTimeKind.Utc);
                    }
                }
                // The indexer lets a dynamic field overwrite a declared field of the same name
                // instead of throwing as Add would.
                serializationMap[item.Key] = v;
            }

            return serializationMap;
        }

        /// <summary>
        /// Returns only the non-null list properties; SetContext walks these to pass the context
        /// down.
        /// </summary>
        protected List<IEnumerable> GetChildResources()
        {
            List<IEnumerable> childResourceList = new List<IEnumerable>();
            foreach (var rfc in metaData.childResourceCache)
            {
                if (rfc.Second.IsListField)
                {
                    object v = rfc.First.GetValue(this, null);
                    if (v != null)
                    {
                        IEnumerable list = (IEnumerable) v;
                        childResourceList.Add(list);
                    }
                }
            }
            return childResourceList;
        }

        /// <summary>
        /// Builds the attribute string from fields not marked IgnoreInAttr, under a lock on this
        /// object. Null values are left out. With includeKeys false, Key and ParentKey fields are
        /// left out too; DoModify uses that form and DoNew uses the full one.
        /// </summary>
        protected string ToAttributeString(bool includeKeys)
        {
            AttributeString attrString = new AttributeString();

            lock (this)
            {
                foreach (var rfc in metaData.reflectedFieldCache)
                {
                    if (rfc.Second.IgnoreInAttr == false)
                    {
                        if (!includeKeys && (rfc.Second.Key || rfc.Second.ParentKey))
                        {
                            continue;
                        }

                        object value = rfc.First.GetValue(this, null);
                        if (value != null)
                        {
                            attrString.AddAttribute(rfc.Second.ColumnName, value);
                        }
                    }
                }
            }
            return attrString.ToString();
        }

        protected string ToAttributeString()
        {
            return ToAttributeString(true);
        }

        protected ResourceList ToResourceList(ServerSelect serverSelect)
        {
            return ToResourceList(serverSelect.ResultSet);
        }

        /// <summary>
        /// The four overloads forward to the tracker and do nothing when no tracker has been set.
        /// </summary>
        protected void SetCloudTransactionCompleted(string txName)
        {
			if (mTransactionTracker != null)
            {
                mTransactionTracker.SetCloudTransactionCompleted(txName);
            }
        }

        protected void SetCloudTransactionCompleted(string txName, TimeSpan timeLimit)
        {
			if (mTransactionTracker != null)
            {
                mTransactionTracker.SetCloudTransactionCompleted(txName, timeLimit);
            }
        }

        protected void SetCloudTransactionCompleted(string txName, string applicationTransactionId)
        {
			if (mTransactionTracker != null)
            {
                mTransactionTracker.SetCloudTransactionCompleted(txName, applicationTransactionId);
            }
        }

        protected void SetCloudTransactionCompleted(string txName, string applicationTransactionId, TimeSpan timeLimit)
        {
			if (mTransactionTracker != null)
            {
                mTransactionTracker.SetCloudTransactionCompleted(txName, applicationTransactionId, timeLimit);
            }
        }

        /// <summary>
        /// The three availability checks ask the server on behalf of this resource's user, so they
        /// need a server set through SetContext.
        /// </summary>
        protected bool IsViewAvailable(string viewName)
        {
            return mCustomerServer.IsViewAvailable(Username, viewName);
        }

        protected bool IsMethodAvailable(string methodName)
        {
            return mCustomerServer.IsMethodAvailable(Username, methodName);
        }

        protected bool IsActivityAvailable(string activityName)
        {
            return mCustomerServer.IsActivityAvailable(Username, activityName);
        }

        protected ApplicationComponent GetComponentInfo(string ID)
        {
            return mCustomerServer.GetComponentInfo(ID);
        }

        /// <summary>
        /// Sets only fields whose property name is a key in the collection and converts the text to
        /// the property type; all other fields keep their values.
        /// </summary>
        public void Fill(System.Collections.Specialized.NameValueCollection parameters)
        {
            foreach (var rfc in metaData.reflectedFieldCache)
            {
                string value = parameters.Get(rfc.First.Name);
                if (value != null)
                {
                    rfc.First.SetValue(this, TypeConverter.Convert(value, rfc.First.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Parses under the invariant culture, so numbers and dates in the JSON don't depend on the
        /// thread's culture. The previous culture is restored even when parsing throws, and a null
        /// stream leaves the object unchanged.
        /// </summary>
        public void Fill(Stream stream)
        {
            if (stream != null)
            {
                System.Globalization.CultureInfo cultureBackup = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                try
                {
                    InnerFill(stream);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = cultureBackup;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream, and empty text changes nothing. The text is kept in RawJsonText
        /// and the cached JObject is cleared before populating, because JsonErrorHandler reparses
        /// that text to recover members the class has no property for. Called directly, it runs
        /// under the thread's current culture.
        /// </summary>
        public void InnerFill(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            string result = sr.ReadToEnd();
            if (!string.IsNullOrEmpty(result))
            {
                RawJsonText = result;
                mJsonObject = null;
                JsonConvert.PopulateObject(result, this, GetSerializerSettings());
            }
        }

        /// <summary>
        /// Keeps the dictionary in mParameters, which later makes CreateServerSelect filter on
        /// every name in it, then converts and sets the matching fields, all under a lock on this
        /// object.
        /// </summary>
        public void Fill(Dictionary<string, System.Object> parameters)
        {

            lock (this)
            {
                mParameters = parameters;
                foreach (var rfc in metaData.reflectedFieldCache)
                {
                    if (mParameters.ContainsKey(rfc.First.Name))
                    {
                        rfc.First.SetValue(this, TypeConverter.Convert(mParameters[rfc.First.Name], rfc.First.PropertyType), null);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the current ClientInfo and App along, so they are kept here and copied to every
        /// child resource.
        /// </summary>
        public void SetContext(CustomerServer server, string username, TransactionTrackerBase transactionTracker, string clientLocale)
        {
            lock (this)
            {
                SetContext(server, username, transactionTracker, clientLocale, ClientInfo, App);
            }
        }

        /// <summary>
        /// Sets the context fields and then recurses into each child list, so a whole tree of
        /// resources shares one server, user, tracker, locale, ClientInfo and App.
        /// </summary>
        private void SetContext(CustomerServer server, string username, TransactionTrackerBase transactionTracker, string clientLocale, ClientInfo clientInfo, App app)
        {
            mCustomerServer = server;
            mUsername = username;
            mTransactionTracker = transactionTracker;
            mClientLocale = clientLocale;
            ClientInfo = clientInfo;
            App = app;
            foreach (IEnumerable<Resource> childList in GetChildResources())
            {
                foreach (Resource childResource in childList)
                {
                    childResource.SetContext(server, username, transactionTracker, clientLocale, clientInfo, app);
                }
            }
        }

        /// <summary>
        /// Runs for every Json.NET error during population, including unknown members, which
        /// MissingMemberHandling.Error turns into errors. For a Resource it looks up the value by
        /// the error's path in the raw text and stores date, float, integer, string or null tokens
        /// in DynamicFields under the member name. Every error is marked handled so population goes
        /// on; tokens of other kinds, and errors on non-resource objects, are dropped.
        /// </summary>
        private static void JsonErrorHandler(object sender, ErrorEventArgs eventArgs)
        {
            Resource objInError = eventArgs.CurrentObject as Resource;
            if (objInError != null)
            {
                if (objInError.mJsonObject == null)
                {
                    // The path is counted from the root of the document, so even a child resource
                    // parses the whole raw text of its thread.
                    objInError.mJsonObject = JObject.Parse(objInError.RawJsonText);
                }

                JToken resultValue = objInError.mJsonObject.SelectToken(eventArgs.ErrorContext.Path);

                if (resultValue.Type == JTokenType.Date)
                {
                    objInError.DynamicFields.Add(eventArgs.ErrorContext.Member.ToString(), TypeConverter.Convert(resultValue.Value<DateTime>(), typeof (DateTime)));
                }
                else if (resultValue.Type == JTokenType.Float)
                {
                    objInError.DynamicFields.Add(eventArgs.ErrorContext.Member.ToString(), TypeConverter.Convert(resultValue.Value<double>(), typeof(double)));
                }
                else if (resultValue.Type == JTokenType.Integer)
                {
                    objInError.DynamicFields.Add(eventArgs.ErrorContext.Member.ToString(), TypeConverter.Convert(resultValue.Value<int>(), typeof(int)));
                }
                else if (resultValue.Type == JTokenType.String)
                {
                    objInError.DynamicFields.Add(eventArgs.ErrorContext.Member.ToString(), TypeConverter.Convert(resultValue.Value<string>(), typeof(string)));
                }
                else if (resultValue.Type == JTokenType.Null)
                {
                    objInError.DynamicFields.Add(eventArgs.ErrorContext.Member.ToString(), null);
                }
            }
            eventArgs.ErrorContext.Handled = true;
        }

        /// <summary>
        /// Creates new settings on each call, with a fresh converter and resolver; the error
        /// handler is attached so that unknown members reach DynamicFields.
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>() { new WeltadorJsonConverter() },
                ContractResolver = new ResourceContractResolver(),
                MissingMemberHandling = MissingMemberHandling.Error
            };
            settings.MissingMemberHandling = MissingMemberHandling.Error;
            settings.Error += JsonErrorHandler;

            return settings;
        }

        /// <summary>
        /// Serializes with JavaScriptSerializer and ResourceConverter. MaxJsonLength is taken from
        /// appSettings only when it parses as an integer; otherwise the serializer's default stays.
        /// </summary>
        public override string ToString()
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            string sValue = ConfigurationManager.AppSettings["MaxJsonLength"];
            Int32 value;
            if (Int32.TryParse(sValue, out value))
            {
                jss.MaxJsonLength = value;
            }
            jss.RegisterConverters(new JavaScriptConverter[]{new ResourceConverter()});
            return jss.Serialize(this);
        }

        public ServerCommandCollection CreateServerCommandCollection(string name)
        {
            return new ServerCommandCollection(name);
        }

        /// <summary>
        /// Runs the commands as this resource's user. The lock makes calls on one resource run one
        /// at a time, and the result check runs after the lock is released.
        /// </summary>
        public ServerCommandCollection ExecuteServerCommands(ServerCommandCollection commands)
        {
            ServerCommandCollection result;
            lock (this)
            {
                commands.RunAs = mUsername;
                result = mCustomerServer.ExecuteServerCommands(commands);
            }
            result.CheckAndThrow();
            return result;
        }

        /// <summary>
        /// Wraps one call in a collection named after it, so a call named Orders runs in
        /// OrdersTransaction, and returns the first call of the answer.
        /// </summary>
        public ServerBase ExecuteServerCall(ServerBase call)
        {
            ServerCommandCollection commands = new ServerCommandCollection(call.Name + "Transaction");
            commands.ServerCalls.Add(call);
            ServerCommandCollection answer;
            lock (this)
            {
                commands.RunAs = mUsername;
                answer = mCustomerServer.ExecuteServerCommands(commands);
            }
            answer.CheckAndThrow();
            return answer.ServerCalls[0];
        }

        /// <summary>
        /// File transfers go straight to the server with the given ticket; no user name is passed.
        /// </summary>
        protected Stream GetFtsFile(string fileName, string ticket)
        {
            return mCustomerServer.GetFtsFile(fileName, ticket);
        }

        protected void PutFtsFile(string fileName, Stream data, string ticket)
        {
            mCustomerServer.PutFtsFile(fileName, data, ticket);
        }

        /// <summary>
        /// Returns the Key and ParentKey fields, in cache order.
        /// </summary>
        protected IEnumerable<Pair<PropertyInfo, FieldAttribute>> GetPrimaryKeys()
        {
            List<Pair<PropertyInfo, FieldAttribute>> attributes = new List<Pair<PropertyInfo, FieldAttribute>>();
            {
                foreach (var rfc in metaData.reflectedFieldCache)
                {
                    if (rfc.Second.Key || rfc.Second.ParentKey)
                    {
                        attributes.Add(rfc);
                    }
                }
            }
            return attributes;
        }

        /// <summary>
        /// With includePrimaryKeys false, Key and ParentKey fields are left out.
        /// </summary>
        protected IEnumerable<Pair<PropertyInfo, FieldAttribute>> GetAttributes(bool includePrimaryKeys)
        {
            List<Pair<PropertyInfo, FieldAttribute>> attributes = new List<Pair<PropertyInfo, FieldAttribute>>();
            foreach (var rfc in metaData.reflectedFieldCache)
            {
                if (includePrimaryKeys || !(rfc.Second.Key || rfc.Second.ParentKey))
                {
                    attributes.Add(rfc);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Returns a copy, so a caller that changes the list can't alter the cache shared by all
        /// instances of the type.
        /// </summary>
        protected IEnumerable<Pair<PropertyInfo, ParameterAttribute>> GetParameters()
        {
            List<Pair<PropertyInfo, ParameterAttribute>> parameters = new List<Pair<PropertyInfo, ParameterAttribute>>();
            foreach (var rfc in metaData.reflectedParameterCache)
            {
                parameters.Add(rfc);
            }
            return parameters;
        }

        /// <summary>
        /// Reads one page of this resource's view, filtered by its set values, together with all
        /// child lists. Each child select is built from a blank child instance bound to its parent
        /// keys, is capped at 10000 rows, and is named after the element type so ToResourceList can
        /// find its rows. Returns null when the answer holds no ServerSelect named ResourceSelect.
        /// </summary>
        virtual public ResourceList Get(int pageSize, int page)
        {
            ResourceList resourceList = new ResourceList();

            ServerCommandCollection commandCollection = CreateServerCommandCollection("ResourceSelectTransaction");
            ServerSelect serverSelect = CreateServerSelect(pageSize, page, false);

            foreach (var rfc in metaData.childResourceCache)
            {
                Type t = GetListGenericType(rfc.First);
                Resource r = (Resource) Activator.CreateInstance(t);
                // Filling with an empty dictionary makes mParameters non-null but empty, so the
                // child's select is filtered only by parent keys and non-null default values.
                r.Fill(new Dictionary<string, object>());
                ServerSelect childServerSelect = r.CreateServerSelect(10000, 0, true);
                childServerSelect.Name = t.Name;
                serverSelect.ChildSelects.Add(childServerSelect);
            }
            commandCollection.AddServerCall(serverSelect);

            ServerCommandCollection result = ExecuteServerCommands(commandCollection);

            ServerSelect resultSelect = result["ResourceSelect"] as ServerSelect;
            if (resultSelect == null)
            {
                return null;
            }

            resourceList = ToResourceList(resultSelect);
            return resourceList;
        }

        /// <summary>
        /// Creates a row through the package's New__ method in one batch of three calls. They must
        /// run in this order, since each refers to an earlier one by name. prepareNew runs in
        /// PREPARE mode and returns the default attributes in ATTR; concatSelect joins those with
        /// this object's attributes in SQL; doNew runs in DO mode with ATTR taken from row 0,
        /// column 0 of that select.
        /// </summary>
        protected void DoNew(string packageName, out string info, out string objId, out string objVersion, ref string attributeString)
        {
            ServerCommandCollection transaction = CreateServerCommandCollection("PutNew");
            info = "";
            objId = "";
            objVersion = "";
            ServerMethod prepareServerMethod = new ServerMethod("prepareNew");
            string newMethodName = packageName + ".New__";
            prepareServerMethod.SetMethodCall(newMethodName, new object[]{info, objId, objVersion, new StorageNamedLiteral(ATTR, ""), "PREPARE"} );

            // Without a given string, the attributes come from all fields, keys included.
            string attrIn = attributeString != null ? attributeString : ToAttributeString();
            ServerSelect attributeConcatSql = new ServerSelect("concatSelect");
            attributeConcatSql.Statement = "select concat(:preparedAttribute, :myAttribute) as concat_attr from dual";
            attributeConcatSql.PageSize = 10;
            attributeConcatSql.Page = 0;
            attributeConcatSql.AddBindVariable(new StorageParameterReference("preparedAttribute", prepareServerMethod.Name, ATTR));
            attributeConcatSql.AddBindVariable(new StorageNamedLiteral("myAttribute", attrIn));

            ServerMethod doNewServerMethod = new ServerMethod("doNew");
            doNewServerMethod.SetMethodCall(newMethodName, new object[]{new StorageNamedLiteral(INFO, info), new StorageNamedLiteral(OBJID, objId), new StorageNamedLiteral(OBJVERSION, objVersion), new StorageResultSetReference(ATTR, attributeConcatSql.Name, 0, 0), "DO"} );
            transaction.AddServerCall(prepareServerMethod);
            transaction.AddServerCall(attributeConcatSql);
            transaction.AddServerCall(doNewServerMethod);

            ServerCommandCollection answer = ExecuteServerCommands(transaction);

            // Parameters 0 to 3 of the answered doNew call carry INFO, OBJID, OBJVERSION and ATTR,
            // in the order they were passed.
            doNewServerMethod = answer[doNewServerMethod.Name] as ServerMethod;
            doNewServerMethod.GetParameter(0, out info);
            doNewServerMethod.GetParameter(1, out objId);
            doNewServerMethod.GetParameter(2, out objVersion);
            doNewServerMethod.GetParameter(3, out attributeString);
        }

        /// <summary>
        /// Updates the row identified by objId and objVersion through the package's Modify__ method
        /// in DO mode. A null attribute string is built without key fields. Afterwards info,
        /// objVersion and attributeString hold the returned values; objId is not read back.
        /// </summary>
        protected void DoModify(string packageName, out string info, string objId, ref string objVersion, ref string attributeString)
        {
            ServerCommandCollection answer;
            ServerCommandCollection transaction = CreateServerCommandCollection("putModify");

            string modifyMethodName = packageName + ".Modify__";
            info = "";
            if(attributeString == null)
            {
                attributeString = ToAttributeString(false);
            }

            ServerMethod doModifyServerMethod = new ServerMethod("doModify");
            doModifyServerMethod.SetMethodCall(modifyMethodName, new object[]{new StorageNamedLiteral(INFO, info), new StorageNamedLiteral(OBJID, objId), new StorageNamedLiteral(OBJVERSION, objVersion), new StorageNamedLiteral(ATTR, attributeString), "DO"} );
            transaction.AddServerCall(doModifyServerMethod);

            answer = ExecuteServerCommands(transaction);
            doModifyServerMethod = answer[doModifyServerMethod.Name] as ServerMethod;
            doModifyServerMethod.GetParameter(0, out info);
            doModifyServerMethod.GetParameter(2, out objVersion);
            doModifyServerMethod.GetParameter(3, out attributeString);
        }
        /// <summary>
        /// Deletes the row through Remove__ in DO mode and returns the INFO text from the answer.
        /// Both objId and objVersion must be non-empty, or ArgumentException is thrown before any
        /// server call.
        /// </summary>
        protected String DoRemove(string packageName, string objId, string objVersion)
        {
            if (string.IsNullOrEmpty(objId) || string.IsNullOrEmpty(objVersion))
            {
                throw new ArgumentException("Both ObjId and ObjVersion need to be set to call DELETE on a resource.");
            }
            ServerCommandCollection answer;
            ServerCommandCollection transaction = CreateServerCommandCollection("deleteTransaction");

            string deleteMethodName = packageName + ".Remove__";
            string info = "";

            ServerMethod doRemoveServerMethod = new ServerMethod("doRemove");
            doRemoveServerMethod.SetMethodCall(deleteMethodName, new object[] { new StorageNamedLiteral(INFO, info), new StorageNamedLiteral(OBJID, objId), new StorageNamedLiteral(OBJVERSION, objVersion), "DO" });
            transaction.AddServerCall(doRemoveServerMethod);

            answer = ExecuteServerCommands(transaction);
            doRemoveServerMethod = answer[doRemoveServerMethod.Name] as ServerMethod;
            doRemoveServerMethod.GetParameter(0, out info);
            return info;
        }

        [Obsolete("CreateServerTransaction is deprecated, please use CreateServerCommandCollection instead.")]
        public ServerTransaction CreateServerTransaction(string name)
        {
            return new ServerTransaction(name);
        }

        /// <summary>
        /// Runs the transaction through ExecuteServerCommands and copies the answered calls into a
        /// new ServerTransaction with the same name.
        /// </summary>
        [Obsolete("ExecuteTransaction is deprecated, please use ExecuteServerCommands instead.")]
        public ServerTransaction ExecuteTransaction(ServerTransaction trans)
        {
            ServerTransaction result = new ServerTransaction(trans.Name);
            ServerCommandCollection scc = ExecuteServerCommands(trans);
            result.ServerCalls.AddRange(scc.ServerCalls);
            return result;
        }

        /// <summary>
        /// Leaves out every property whose type is AppConfigurationBase or derives from it, so such
        /// values are neither read from nor written to JSON.
        /// </summary>
        class ResourceContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);

                IList<JsonProperty> newProps = new List<JsonProperty>();
                foreach (JsonProperty jsonProperty in props)
                {
                    if (!typeof (AppConfigurationBase).IsAssignableFrom(jsonProperty.PropertyType))
                    {
                        newProps.Add(jsonProperty);                        
                    }
                }
                return newProps;
            }
        }

        /// <summary>
        /// Handles only byte[], Int32, Double and DateTime properties, matched by exact type, so
        /// their nullable forms are not included.
        /// </summary>
        class WeltadorJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return supportedTypes.Contains(objectType);
            }

            /// <summary>
            /// Returns the reader value when its type already matches; otherwise the value goes
            /// through a string. Json.NET reads JSON integers as Int64, so an integer for an Int32
            /// or Double property takes that path: 5 becomes the text 5 and then the target type. A
            /// null value is handed to TypeConverter together with the target type.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.Value == null)
                {
                    return TypeConverter.Convert(reader.Value, objectType);
                }
                if (objectType.Equals(reader.Value.GetType()))
                {
                    return reader.Value;
                }
                else
                {
                    string sValue;
                    if (reader.Value is string)
                    {
                        sValue = (string)reader.Value;
                    }
                    else
                    {
                        sValue = TypeConverter.Convert(reader.Value, true);
                    }
                    return TypeConverter.Convert(sValue, objectType);
                }
            }

            /// <summary>
            /// Writing casts the value to byte[] and writes its Base64 text.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(ScriptUtils.Base64FromByteArray((byte[])value));
            }

            /// <summary>
            /// CanConvert checks against this list using exact type equality.
            /// </summary>
            List<Type> supportedTypes = new List<Type> {
                                                                                                   typeof (byte[]),
                                                                                                   typeof (Int32) ,
                                                                                                   typeof (Double) ,
                                                                                                   typeof (DateTime) 
                                                                                               };
        }
    }
}
