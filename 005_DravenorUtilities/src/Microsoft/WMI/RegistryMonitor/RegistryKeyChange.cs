/*
 * Turns registry key change notifications into typed .NET events, and wraps the WMI
 * RegistryKeyChangeEvent class in a strongly typed component. RegistryKeyChange builds a WQL query
 * for one hive and one or more key paths and stores it on the inherited Query. It then subscribes
 * to the inherited EventArrived event, wraps each arrival in a RegistryKeyChangeEvent and raises
 * RegistryKeyChanged with a RegistryKeyChangedEventArgs. RegistryKeyChangeEvent reads and writes
 * the class's properties through a late-bound WMI object in one of two modes: bound, a
 * ManagementObject whose changes can be written back with Put, or embedded, a plain
 * ManagementBaseObject such as an event payload, which is never written back. Static members
 * enumerate instances under Root\Default or a shared StaticScope, and nested types supply system
 * properties, a wrapping collection and a property-grid type converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.WMI.RegistryMonitor
{
    /// <summary>
    /// Watches specific registry keys. Every constructor overload funnels into the (string,
    /// List&lt;string&gt;) one, which is the only place that sets the query and hooks the event.
    /// </summary>
    public class RegistryKeyChange : RegistryChangeBase
    {
        /// <summary>
        /// Raised for each event the base delivers through EventArrived, with the raw payload
        /// wrapped as an embedded RegistryKeyChangeEvent.
        /// </summary>
        public event EventHandler<RegistryKeyChangedEventArgs> RegistryKeyChanged;

        /// <summary>
        /// Single-key form: the path is wrapped in a one-element list, so passing SOFTWARE\Example
        /// builds the same query as a list holding only that path.
        /// </summary>
        public RegistryKeyChange(string Hive, string KeyPath) : this(Hive, new List<string>(new[] { KeyPath })) { }

        /// <summary>
        /// Takes the hive name from the RegistryKey; for example Registry.LocalMachine gives
        /// HKEY_LOCAL_MACHINE, which is the text the query's Hive comparison receives. A null key
        /// throws when Name is read, before any other constructor runs.
        /// </summary>
        public RegistryKeyChange(RegistryKey Hive, string KeyPath) : this(Hive.Name, KeyPath) { }

        /// <summary>
        /// The base constructor runs first with the same hive and paths. Only after it returns is
        /// the query string replaced and HandleEvent attached.
        /// </summary>
        public RegistryKeyChange(string Hive, List<string> KeyPathCollection) : base(Hive, KeyPathCollection)
        {
            Query.QueryString = BuildQuery(Hive, KeyPathCollection);
            EventArrived += HandleEvent;
        }

        public RegistryKeyChange(RegistryKey Hive, List<string> KeyPathCollection) : this(Hive.Name, KeyPathCollection) { }

        /// <summary>
        /// Property name that is put into the {0} of the format string BuildOrString returns, so
        /// the OR condition refers to the event's KeyPath property.
        /// </summary>
        private static readonly string KeyPropertyName = "KeyPath";

        private string BuildQuery(string hive, List<string> keys)
        {
            string ORCondition = string.Format(BuildOrString(keys), KeyPropertyName);
            // Example: hive HKEY_LOCAL_MACHINE gives select * from RegistryKeyChangeEvent where
            // Hive = "HKEY_LOCAL_MACHINE" and ( ... ), where the parenthesised part is whatever
            // BuildOrString produced, with KeyPath filled in.
            return string.Format(@"select * from RegistryKeyChangeEvent where Hive = ""{0}"" and ( {1} )", EscapeWqlString(hive), ORCondition);
        }

        /// <summary>
        /// Puts a backslash before each double quote and each single quote, so that a"b becomes
        /// a\"b inside the double-quoted WQL literal. Null passes through unchanged, and
        /// string.Format then inserts empty text for it.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\"", "\\\"").Replace("'", "\\'");
        }

        /// <summary>
        /// Runs for each arrival. e.NewEvent has the static type ManagementBaseObject, so the
        /// embedded-mode constructor is chosen and the wrapper never writes back to WMI.
        /// </summary>
        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            RegistryKeyChangeEvent change = new RegistryKeyChangeEvent(e.NewEvent);
            OnRegistryKeyChanged(change);
        }

        /// <summary>
        /// With no subscribers the wrapped change is dropped. Derived classes can override this to
        /// filter or reshape a change before it is raised.
        /// </summary>
        protected virtual void OnRegistryKeyChanged(RegistryKeyChangeEvent RegValueChange)
        {
            if (RegistryKeyChanged != null)
                RegistryKeyChanged(this, new RegistryKeyChangedEventArgs(RegValueChange));
        }
    }

    /// <summary>
    /// Typed wrapper over one WMI RegistryKeyChangeEvent object. baseObject is what every property
    /// reads and writes, while wmiObject is set only in bound mode and is the target of Put, Path,
    /// Scope and Delete. isEmbedded selects between the two modes, and isBound (exposed as
    /// AutoCommit) decides whether setters write through at once.
    /// </summary>
    public class RegistryKeyChangeEvent : System.ComponentModel.Component
    {
        private bool isBound;
        private ManagementObject wmiObject;
        private ManagementSystemProperties systemProperties;
        private ManagementBaseObject baseObject;

        // Private variables for embedded properties
        private ManagementBaseObject embeddedObj;
        private bool isEmbedded;

        /// <summary>
        /// This constructor and the path-based ones all go through InitializeObject and produce a
        /// bound object. With a null path the object starts unattached to any instance.
        /// </summary>
        public RegistryKeyChangeEvent()
        {
            InitializeObject(null, null, null);
        }

        public RegistryKeyChangeEvent(ManagementPath path, ObjectGetOptions getOptions)
        {
            InitializeObject(null, path, getOptions);
        }

        public RegistryKeyChangeEvent(ManagementScope mgmtScope, ManagementPath path)
        {
            InitializeObject(mgmtScope, path, null);
        }

        public RegistryKeyChangeEvent(ManagementPath path)
        {
            InitializeObject(null, path, null);
        }

        public RegistryKeyChangeEvent(ManagementScope mgmtScope, ManagementPath path, ObjectGetOptions getOptions)
        {
            InitializeObject(mgmtScope, path, getOptions);
        }

        /// <summary>
        /// Bound mode from an existing ManagementObject, as supplied by CreateInstance and the
        /// collection. The class check runs before any field is assigned, so ManagementClassName
        /// falls back to RegistryKeyChangeEvent, and the object's __CLASS or __DERIVATION must name
        /// that class.
        /// </summary>
        public RegistryKeyChangeEvent(ManagementObject theObject)
        {
            // Initialize private members
            isBound = true;
            isEmbedded = false;

            // Check class path before binding
            if (CheckIfProperClass(theObject))
            {
                // Set private properties
                wmiObject = theObject;
                systemProperties = new ManagementSystemProperties(wmiObject);
                baseObject = wmiObject;
            }
            else
                throw new ArgumentException("Class path does not match expected value.");
        }

        /// <summary>
        /// Embedded mode, used for event payloads by HandleEvent. wmiObject stays null, so setters
        /// change only the in-memory copy, Path and Scope read as null, and CommitObject does
        /// nothing. A mismatched class throws ArgumentException.
        /// </summary>
        public RegistryKeyChangeEvent(ManagementBaseObject theObject)
        {
            // Initialize private members
            isBound = true;

            // Check class path before binding
            if (CheckIfProperClass(theObject))
            {
                // Set private properties
                embeddedObj = theObject;
                systemProperties = new ManagementSystemProperties(theObject);
                baseObject = embeddedObj;
                isEmbedded = true;
            }
            else
                throw new ArgumentException("Class path does not match expected value.");
        }

        /// <summary>
        /// Namespace CreateInstance uses when StaticScope is unset; the GetInstances overloads
        /// write the same namespace as a literal.
        /// </summary>
        private static string CreatedWmiNamespace = "Root\\Default";

        /// <summary>
        /// Static, so one value is shared by every instance. When it is set, CreateInstance and
        /// every GetInstances call given no scope use it instead of a new Root\Default scope.
        /// </summary>
        private static ManagementScope statMgmtScope = null;

        // Property accessor for hidden property
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoCommit
        {
            // True by default from every constructor. Setting it false makes property setters
            // change only the local copy until CommitObject is called. It has no effect in
            // embedded mode, where nothing is written back.
            get { return isBound; }
            set { isBound = value; }
        }

        /// <summary>
        /// Each setter in this class writes baseObject first and then calls Put only for a bound,
        /// non-embedded object, so on such an object every single assignment is a separate WMI
        /// write.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Hive
        {
            get { return (string)(baseObject["Hive"]); }
            set
            {
                baseObject["Hive"] = value;
                if ((!isEmbedded) && (isBound))
                    wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
            }
        }

        // Property accessor for hidden property
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsTIME_CREATEDNull
        {
            // Lets callers tell a missing TIME_CREATED from a real zero, since the TIME_CREATED
            // getter returns 0 for both.
            get
            {
                if (baseObject["TIME_CREATED"] == null)
                    return true;
                else
                    return false;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string KeyPath
        {
            get { return (string)(baseObject["KeyPath"]); }
            set
            {
                baseObject["KeyPath"] = value;
                if ((!isEmbedded) && (isBound))
                    wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
            }
        }

        // Property accessor for hidden property
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ManagementBaseObject LateBoundObject
        {
            get { return baseObject; }
        }

        /// <summary>
        /// Reports the object's __CLASS when there is an object with a class path and a non-empty
        /// __CLASS, and RegistryKeyChangeEvent otherwise. During construction baseObject is still
        /// null, so class checks compare against that fallback.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ManagementClassName
        {
            get
            {
                string strRet = CreatedClassName;
                if (baseObject != null)
                {
                    if (baseObject.ClassPath != null)
                    {
                        strRet = (string)(baseObject["__CLASS"]);
                        if ((strRet == null) || (strRet == string.Empty))
                            strRet = CreatedClassName;
                    }
                }
                return strRet;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string OriginatingNamespace
        {
            // Fixed literal that does not follow the scope actually in use, such as a StaticScope
            // set to another namespace.
            get { return "Root\\Default"; }
        }

        [Browsable(true)]
        public ManagementPath Path
        {
            // Embedded objects have no path, so null is returned for them.
            get
            {
                ManagementPath ret;
                if (!isEmbedded)
                    ret = wmiObject.Path;
                else
                    ret = null;
                return ret;
            }
            // Ignored entirely for embedded objects. For bound ones, a path whose ClassName
            // matches ManagementClassName (ignoring case) is accepted at once. Otherwise a
            // ManagementObject is built from the path and its __CLASS and __DERIVATION are
            // checked, and a mismatch throws ArgumentException.
            set
            {
                if (!isEmbedded)
                    // Check if it is the proper class. Don't check the namespace.
                    if (this.CheckIfProperClass(null, value, null) != true)
                        throw new ArgumentException("Class path does not match expected value.");
                    else
                        wmiObject.Path = value;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte[] SECURITY_DESCRIPTOR
        {
            get { return (byte[])(baseObject["SECURITY_DESCRIPTOR"]); }
            set
            {
                baseObject["SECURITY_DESCRIPTOR"] = value;
                if ((!isEmbedded) && (isBound))
                    wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ManagementScope Scope
        {
            get
            {
                ManagementScope ret;
                if (!isEmbedded)
                    ret = wmiObject.Scope;
                else
                    ret = null;
                return ret;
            }
            // For embedded objects the assignment is skipped without any error.
            set
            {
                if (!isEmbedded)
                    wmiObject.Scope = value;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static ManagementScope StaticScope
        {
            get { return statMgmtScope; }
            set { statMgmtScope = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ManagementSystemProperties SystemProperties
        {
            // Built once at construction over the same object that baseObject holds, so its reads
            // see the same data as the typed properties.
            get { return systemProperties; }
        }

        /// <summary>
        /// Uses WMIValueTypeConverter, which is constructed with ulong. When TIME_CREATED is null,
        /// ShouldSerializeTIME_CREATED is false, so in a property grid the converter shows empty
        /// text instead of the 0 this getter returns.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), TypeConverter(typeof(WMIValueTypeConverter))]
        public ulong TIME_CREATED
        {
            get
            {
                if (baseObject["TIME_CREATED"] == null)
                    return Convert.ToUInt64(0);
                else
                    return (ulong)(baseObject["TIME_CREATED"]);
            }
            set
            {
                baseObject["TIME_CREATED"] = value;
                if ((!isEmbedded) && (isBound))
                    wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
            }
        }

        // Helper methods for checking if property path is of proper class
        bool CheckIfProperClass(ManagementScope mgmtScope, ManagementPath path, ObjectGetOptions OptionsParam)
        {
            // If the path is same as this class, just return true.
            if ((path != null) &&
                (string.Compare(path.ClassName, this.ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0))
                return true;
            else
                return CheckIfProperClass(new ManagementObject(mgmtScope, path, OptionsParam));
        }

        /// <summary>
        /// Accepts the object when its __CLASS equals ManagementClassName, ignoring case under the
        /// invariant culture, or when any entry of its __DERIVATION ancestor list does; an object
        /// of a class derived from RegistryKeyChangeEvent passes in the loop. Anything else returns
        /// false, which every caller turns into ArgumentException.
        /// </summary>
        bool CheckIfProperClass(ManagementBaseObject theObj)
        {
            if ((theObj != null) && (string.Compare((string)(theObj["__CLASS"]), this.ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0))
                return true;
            else
            {
                Array parentArray = (Array)(theObj["__DERIVATION"]);
                if (parentArray != null)
                {
                    for (int i = 0; i < parentArray.Length; i++)
                    {
                        if (string.Compare((string)(parentArray.GetValue(i)), this.ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            return true;
                    }
                }
            }
            return false;
        }

        private static string CreatedClassName = "RegistryKeyChangeEvent";

        // Helper method to handle initialization of the ManagementObject part
        private void InitializeObject(ManagementScope mgmtScope, ManagementPath path, ObjectGetOptions getOptions)
        {
            // Initialize private members
            isBound = true;
            // A null path skips the class check and yields an unattached ManagementObject. A
            // non-null path is checked first, so a wrong class throws before wmiObject is created.
            isEmbedded = false;

            // If path is not null, check if the path is of proper class
            if ((path != null) && (!CheckIfProperClass(mgmtScope, path, getOptions)))
                throw new ArgumentException("Class path does not match expected value.");

            // Create the ManagementObject with a specific scope/path/options
            wmiObject = new ManagementObject(mgmtScope, path, getOptions);

            // systemProperties and baseObject both refer to the new ManagementObject, keeping
            // system and typed property reads on the same data.
            systemProperties = new ManagementSystemProperties(wmiObject);

            baseObject = wmiObject;
        }

        // Helper method on reset of property value
        private void ResetHive()
        {
            // The Reset methods follow the component model's Reset<Property> naming pattern. Each
            // one sets the value to null and writes it through under the same bound, non-embedded
            // rule as the setters.
            baseObject["Hive"] = null;
            if ((!isEmbedded) && (isBound))
                wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
        }

        // Helper method on reset of property value
        private void ResetKeyPath()
        {
            baseObject["KeyPath"] = null;
            if ((!isEmbedded) && (isBound))
                wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
        }

        // Helper method on reset of property value
        private void ResetSECURITY_DESCRIPTOR()
        {
            baseObject["SECURITY_DESCRIPTOR"] = null;
            if ((!isEmbedded) && (isBound))
                wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
        }

        // Helper method on reset of property value
        private void ResetTIME_CREATED()
        {
            baseObject["TIME_CREATED"] = null;
            if ((!isEmbedded) && (isBound))
                wmiObject.Put(); // Update CIM repository (save persistent properties to CIM repository).
        }

        // Helper method that returns if we should serialize the property by calling ShouldSerializeValue method
        private bool ShouldSerializeTIME_CREATED()
        {
            // True only when TIME_CREATED holds a value. This is what lets a null timestamp show
            // as empty through WMIValueTypeConverter.
            if (IsTIME_CREATEDNull == false)
                return true;
            return false;
        }

        // Method to save any changes made in local memory to the the CIM repository. Newly instantiated
        // instances will be saved to the CIM repository.
        [Browsable(true)]
        public void CommitObject()
        {
            // After setting AutoCommit to false, call this to write all pending changes in one
            // Put. Embedded objects are never written.
            if (!isEmbedded) wmiObject.Put();
        }

        // Method to save any changes made in local memory to the the CIM repository. Newly instantiated
        // instances will be saved to the CIM repository.
        [Browsable(true)]
        public void CommitObject(PutOptions putOptions)
        {
            // Same as above, but passes PutOptions through, for example to choose create-only or
            // update-only semantics.
            if (!isEmbedded) wmiObject.Put(putOptions);
        }

        // Static method to return the WMI object
        [Browsable(true)]
        public static RegistryKeyChangeEvent CreateInstance()
        {
            // Uses StaticScope when it is set, or else a new scope on Root\Default. It then
            // creates a new, unsaved instance from the class definition and wraps it in bound
            // mode, so with AutoCommit true each setter call saves it.
            ManagementScope mgmtScope = null;
            if (StaticScope == null)
            {
                mgmtScope = new ManagementScope();
                mgmtScope.Path.NamespacePath = CreatedWmiNamespace;
            }
            else
                mgmtScope = StaticScope;
            ManagementPath mgmtPath = new ManagementPath(CreatedClassName);
            ManagementClass tmpMgmtClass = new ManagementClass(mgmtScope, mgmtPath, null);
            return new RegistryKeyChangeEvent(tmpMgmtClass.CreateInstance());
        }

        // Delete the WMI object
        [Browsable(true)]
        public void Delete()
        {
            wmiObject.Delete();
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances()
        {
            // The overloads without a scope pass null, and a null scope later resolves to
            // StaticScope or to a new Root\Default scope.
            return GetInstances(null, null, null);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(string condition)
        {
            return GetInstances(null, condition, null);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(string[] selectedProperties)
        {
            return GetInstances(null, null, selectedProperties);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(string condition, string[] selectedProperties)
        {
            return GetInstances(null, condition, selectedProperties);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(ManagementScope mgmtScope, System.Management.EnumerationOptions enumOptions)
        {
            // Enumerates through the class object rather than through a query. A caller-supplied
            // enumOptions is used as given, while a null one is replaced by options with
            // EnsureLocatable set, so the returned objects carry paths.
            if (mgmtScope == null)
            {
                if (StaticScope == null)
                {
                    mgmtScope = new ManagementScope();
                    mgmtScope.Path.NamespacePath = "Root\\Default";
                }
                else
                    mgmtScope = StaticScope;
            }
            ManagementPath pathObj = new ManagementPath();
            pathObj.ClassName = "RegistryKeyChangeEvent";
            pathObj.NamespacePath = "Root\\Default";
            ManagementClass clsObject = new ManagementClass(mgmtScope, pathObj, null);
            if (enumOptions == null)
            {
                enumOptions = new System.Management.EnumerationOptions();
                enumOptions.EnsureLocatable = true;
            }
            return new RegistryKeyChangeEventCollection(clsObject.GetInstances(enumOptions));
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(ManagementScope mgmtScope, string condition)
        {
            return GetInstances(mgmtScope, condition, null);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(ManagementScope mgmtScope, string[] selectedProperties)
        {
            return GetInstances(mgmtScope, null, selectedProperties);
        }

        // Enumerator method for static instances of the WMI class.
        public static RegistryKeyChangeEventCollection GetInstances(ManagementScope mgmtScope, string condition, string[] selectedProperties)
        {
            // The scope resolves as in the overload above. condition becomes the WHERE clause and
            // selectedProperties the select list of a SelectQuery on RegistryKeyChangeEvent; for
            // example Hive = 'HKEY_USERS' limits results to that hive, and a null list selects
            // every property.
            if (mgmtScope == null)
            {
                if (StaticScope == null)
                {
                    mgmtScope = new ManagementScope();
                    mgmtScope.Path.NamespacePath = "Root\\Default";
                }
                else
                    mgmtScope = StaticScope;
            }
            ManagementObjectSearcher ObjectSearcher = new ManagementObjectSearcher(mgmtScope, new SelectQuery("RegistryKeyChangeEvent", condition, selectedProperties));
            System.Management.EnumerationOptions enumOptions = new System.Management.EnumerationOptions();
            // Searcher options are always replaced here with EnsureLocatable set, whatever the
            // caller passed, so the results can be wrapped as bound objects with usable paths.
            enumOptions.EnsureLocatable = true;
            ObjectSearcher.Options = enumOptions;
            return new RegistryKeyChangeEventCollection(ObjectSearcher.Get());
        }

        /// <summary>
        /// Read-only view of the WMI system properties, the names starting with a double
        /// underscore, of the object it was given. Each getter reads the value through the indexer
        /// on every access.
        /// </summary>
        [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class ManagementSystemProperties
        {
            private ManagementBaseObject PrivateLateBoundObject;

            public ManagementSystemProperties(ManagementBaseObject ManagedObject)
            {
                PrivateLateBoundObject = ManagedObject;
            }

            [Browsable(true)]
            public string CLASS
            {
                get { return (string)(PrivateLateBoundObject["__CLASS"]); }
            }

            [Browsable(true)]
            public string[] DERIVATION
            {
                get { return (string[])(PrivateLateBoundObject["__DERIVATION"]); }
            }

            [Browsable(true)]
            public string DYNASTY
            {
                get { return (string)(PrivateLateBoundObject["__DYNASTY"]); }
            }

            [Browsable(true)]
            public int GENUS
            {
                get { return (int)(PrivateLateBoundObject["__GENUS"]); }
            }

            [Browsable(true)]
            public string NAMESPACE
            {
                get { return (string)(PrivateLateBoundObject["__NAMESPACE"]); }
            }

            [Browsable(true)]
            public string PATH
            {
                get { return (string)(PrivateLateBoundObject["__PATH"]); }
            }

            [Browsable(true)]
            public int PROPERTY_COUNT
            {
                get { return (int)(PrivateLateBoundObject["__PROPERTY_COUNT"]); }
            }

            [Browsable(true)]
            public string RELPATH
            {
                get { return (string)(PrivateLateBoundObject["__RELPATH"]); }
            }

            [Browsable(true)]
            public string SERVER
            {
                get { return (string)(PrivateLateBoundObject["__SERVER"]); }
            }

            [Browsable(true)]
            public string SUPERCLASS
            {
                get { return (string)(PrivateLateBoundObject["__SUPERCLASS"]); }
            }
        }

        /// <summary>
        /// Adapts a ManagementObjectCollection so that enumeration and CopyTo yield
        /// RegistryKeyChangeEvent wrappers instead of raw ManagementObjects. Each wrapper is built
        /// through the bound ManagementObject constructor and is class-checked there.
        /// </summary>
        public class RegistryKeyChangeEventCollection : System.Collections.ICollection
        {
            ManagementObjectCollection privColObj;

            public RegistryKeyChangeEventCollection(ManagementObjectCollection objCollection)
            {
                privColObj = objCollection;
            }

            public virtual int Count
            {
                get { return privColObj.Count; }
            }

            public virtual bool IsSynchronized
            {
                get { return privColObj.IsSynchronized; }
            }

            public virtual object SyncRoot
            {
                // The wrapper itself is the lock object, not the inner collection's SyncRoot.
                get { return this; }
            }

            public virtual void CopyTo(Array array, int index)
            {
                // The array is filled with raw objects first, then every copied slot is rewrapped.
                // This loop runs only over the slots from index onward that were copied.
                privColObj.CopyTo(array, index);
                int nCtr;
                // Example: with index 2 and 3 items, slots 2, 3 and 4 are rewrapped.
                int nEnd = index + privColObj.Count;
                for (nCtr = index; nCtr < nEnd; nCtr++)
                    array.SetValue(new RegistryKeyChangeEvent((ManagementObject)array.GetValue(nCtr)), nCtr);
            }

            public virtual System.Collections.IEnumerator GetEnumerator()
            {
                return new RegistryKeyChangeEventEnumerator(privColObj.GetEnumerator());
            }
            public class RegistryKeyChangeEventEnumerator : System.Collections.IEnumerator
            {
                private ManagementObjectCollection.ManagementObjectEnumerator privObjEnum;

                public RegistryKeyChangeEventEnumerator(ManagementObjectCollection.ManagementObjectEnumerator objEnum)
                {
                    privObjEnum = objEnum;
                }

                public virtual object Current
                {
                    // A fresh wrapper is built on every read of Current, so two reads return
                    // distinct objects over the same ManagementObject.
                    get { return new RegistryKeyChangeEvent((ManagementObject)privObjEnum.Current); }
                }

                public virtual bool MoveNext()
                {
                    return privObjEnum.MoveNext();
                }

                public virtual void Reset()
                {
                    privObjEnum.Reset();
                }
            }
        }

        /// <summary>
        /// Forwards every call to the default converter for the type it is constructed with, which
        /// is the property's type supplied when the TypeConverter attribute is resolved. Only
        /// ConvertTo is changed, so that unset values show as empty text.
        /// </summary>
        public class WMIValueTypeConverter : TypeConverter
        {
            private TypeConverter TypeConverterValue;
            private Type ObjType;

            public WMIValueTypeConverter(Type inBaseType)
            {
                TypeConverterValue = System.ComponentModel.TypeDescriptor.GetConverter(inBaseType);
                ObjType = inBaseType;
            }

            public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type srcType)
            {
                return TypeConverterValue.CanConvertFrom(context, srcType);
            }

            public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
            {
                return TypeConverterValue.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                return TypeConverterValue.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Three cases: enums, bool, and all other types. An enum value already of the
                // target type is returned unchanged, and a null one that should not be serialized
                // becomes the literal NULL_ENUM_VALUE. For bool, whose base type is ValueType, a
                // null non-serialized value becomes empty text. For any other type, such as
                // TIME_CREATED's ulong, a non-serialized value becomes empty text whatever its
                // value.
                if (ObjType.BaseType == typeof(System.Enum))
                {
                    if (value.GetType() == destinationType)
                        return value;
                    else if ((value == null) && (context != null) && (context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
                        return "NULL_ENUM_VALUE";
                    else
                        return TypeConverterValue.ConvertTo(context, culture, value, destinationType);
                }
                else if (ObjType == typeof(bool) && ObjType.BaseType == typeof(ValueType))
                    if ((value == null) && (context != null) && (context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
                        return string.Empty;
                    else
                        return TypeConverterValue.ConvertTo(context, culture, value, destinationType);
                else
                    if ((context != null) && (context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
                    return string.Empty;
                else
                    return TypeConverterValue.ConvertTo(context, culture, value, destinationType);
            }

            public override object CreateInstance(System.ComponentModel.ITypeDescriptorContext context, System.Collections.IDictionary dictionary)
            {
                return TypeConverterValue.CreateInstance(context, dictionary);
            }

            public override bool GetCreateInstanceSupported(System.ComponentModel.ITypeDescriptorContext context)
            {
                return TypeConverterValue.GetCreateInstanceSupported(context);
            }

            public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.ComponentModel.ITypeDescriptorContext context, object value, Attribute[] attributeVar)
            {
                return TypeConverterValue.GetProperties(context, value, attributeVar);
            }

            public override bool GetPropertiesSupported(System.ComponentModel.ITypeDescriptorContext context)
            {
                return TypeConverterValue.GetPropertiesSupported(context);
            }

            public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
            {
                return TypeConverterValue.GetStandardValues(context);
            }

            public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
            {
                return TypeConverterValue.GetStandardValuesExclusive(context);
            }

            public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
            {
                return TypeConverterValue.GetStandardValuesSupported(context);
            }
        }
    }

    public class RegistryKeyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the embedded wrapper that RegistryKeyChange built from the event payload.
        /// </summary>
        private RegistryKeyChangeEvent _RegistryKeyChangeEvent;
        public RegistryKeyChangedEventArgs(RegistryKeyChangeEvent Data)
        {
            _RegistryKeyChangeEvent = Data;
        }
        public RegistryKeyChangeEvent RegistryKeyChangeData
        {
            get { return _RegistryKeyChangeEvent; }
        }
    }
}
