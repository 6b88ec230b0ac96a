/*
 * Bridges reflected managed classes to WMI objects for the provider. GetClassItem resolves a WMI
 * class name to a type marked with ManagementEntityAttribute and caches it. GetObjectsForClass
 * then builds objects from a singleton or a [ManagementEnumerator] method and copies their probe
 * and key properties into spawned IWbemClassObject instances, while ExecuteClassMethod invokes a
 * static method with arguments from a case-insensitive bag. Values pass through a per-type
 * TypeInfo table, filled once by the singleton's constructor, which turns types such as unsigned
 * and 64-bit integers, DateTime and TimeSpan into COM-friendly forms; both caches share one lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Management.Instrumentation;
using System.Reflection;
using System.Globalization;
using System.Linq;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    class ObjectAccessHelper
    {

        #region Singleton implementation
        /// <summary>
        /// Guards lazy creation of the single instance; every read of Instance takes this lock, not
        /// only the first.
        /// </summary>
        static readonly object _staticSync = new object();
        static ObjectAccessHelper _instance = null;
        /// <summary>
        /// Returns the one shared helper and creates it on first access. Its constructor fills the
        /// TypeInfo table that the SimpleSignedType conversions look up through this property.
        /// </summary>
        public static ObjectAccessHelper Instance
        {
            get
            {
                ObjectAccessHelper result = null;
                lock (_staticSync)
                {
                    if (_instance == null)
                        _instance = new ObjectAccessHelper();
                    result = _instance;
                }
                return result;
            }
        }

        /// <summary>
        /// Registers one TypeInfo per CLR type, keyed by ObjectType, with flags saying whether the
        /// type is signed or unsigned; the Ex variants also name the type sent to COM. For example,
        /// sbyte and UInt16 are widened to Int32, char goes to short, UInt32 is reinterpreted as
        /// Int32, and Int64 and UInt64 are sent as decimal strings, while double, float, bool and
        /// string are left as they are.
        /// </summary>
        ObjectAccessHelper()
        {
            AddTypeInfo(new SimpleSignedType<byte, sbyte>(false, true));
            AddTypeInfo(new SimpleSignedTypeEx<sbyte, byte, Int32>(true, false));

            AddTypeInfo(new SimpleSignedType<Int16, UInt16>(true, false));
            AddTypeInfo(new SimpleSignedTypeEx<UInt16, Int16, Int32>(false, true));
            AddTypeInfo(new TypeInfoChar());

            AddTypeInfo(new SimpleSignedType<Int32, UInt32>(true, false));
            AddTypeInfo(new TypeInfoUInt32());

            AddTypeInfo(new SimpleSignedTypeEx<Int64, UInt64, String>(true, false));
            AddTypeInfo(new SimpleSignedTypeEx<UInt64, Int64, String>(false, true));

            AddTypeInfo(new SimpleType<Double>(true, false));
            AddTypeInfo(new SimpleType<float>(true, false));

            AddTypeInfo(new SimpleType<bool>(false, false));
            AddTypeInfo(new SimpleType<String>(false, false));

            AddTypeInfo(new TypeInfoDateTime());
            AddTypeInfo(new TypeInfoTimeSpan());
        }


        #endregion

        #region Public interface
        public const string NAMESPACE = "Obrotro.Dmc.Vda.Wmi.Classes";

        /// <summary>
        /// Returns one spawned WMI instance per managed object of the class. A singleton class
        /// yields a single object made by its parameterless constructor; otherwise each item of the
        /// enumerator that GetEnumerator picks becomes an instance, and the session overload is
        /// used when sessionID is not null. A null classInfo gives an empty list, and an unknown
        /// class throws WmiProviderException with 0x80041010. When inheritedTypes is given, the
        /// names of subclasses in the same assembly that also carry ManagementEntityAttribute are
        /// appended to it for the caller.
        /// </summary>
        public List<IWbemClassObject> GetObjectsForClass(string className, WMIClassCacheEntry classInfo, string sessionID, List<string> inheritedTypes)
        {
            List<IWbemClassObject> result = new List<IWbemClassObject>();
            if (classInfo != null)
            {
                ClassCacheItem item = GetClassItem(className);
                if (item == null)
                    throw new WmiProviderException(unchecked((int)0x80041010));

                IWbemClassObject wmiClassObject = null;
                if (item.Singleton == true)
                {
                    Object singleton = CreateObject(item.ClassType);
                    classInfo.WbemClass.SpawnInstance(0, out wmiClassObject);
                    SetWMIObjectProperties(wmiClassObject, singleton);
                    result.Add(wmiClassObject);
                }
                else
                {
                    // A null enumerator, meaning no matching [ManagementEnumerator] method or a
                    // result that is not IEnumerable, gives an empty list rather than an error.
                    IEnumerable instances = GetEnumerator(item.ClassType, sessionID);
                    if (instances != null)
                    {
                        foreach (object data in instances)
                        {
                            classInfo.WbemClass.SpawnInstance(0, out wmiClassObject);
                            SetWMIObjectProperties(wmiClassObject, data);
                            result.Add(wmiClassObject);
                        }
                    }
                }
                if (inheritedTypes != null)
                {
                    // Scans only the class's own assembly. IsSubclassOf also matches indirect
                    // descendants, and IsManagedType keeps subclasses without the attribute out of
                    // the list.
                    IEnumerable<Type> childTypes = item.ClassType.Assembly.GetTypes().Where<Type>(t => { return t.IsSubclassOf(item.ClassType); });
                    if (childTypes != null && childTypes.Count() > 0)
                    {
                        foreach (Type t in childTypes)
                        {
                            if (IsManagedType(t))
                            {
                                inheritedTypes.Add(t.Name);
                            }
                        }
                    }
                }
            }
            return result;
        }




        /// <summary>
        /// Invokes a static method of the resolved class; GetMethod matches the name exactly and
        /// the target is null, so the method must be static. Each parameter flagged neither In nor
        /// Out is read from inputparams by name, case-insensitively, and adjusted by WmiMarshal
        /// toward the parameter type; a missing value throws 0x80041005, and parameters flagged In
        /// or Out start as null. An unknown class throws 0x80041010, an unknown method throws
        /// 0x80041055, and a null classInfo returns null.
        /// </summary>
        public object ExecuteClassMethod(string className, string methodName, WMIClassCacheEntry classInfo,
                                                    CaselessParameterDictionary inputparams,  ref ParameterDictionary outparams)
        {
            Object result = null;
            if (classInfo != null)
            {
                ClassCacheItem item = GetClassItem(className);
                if (item == null)
                    throw new WmiProviderException(unchecked((int)0x80041010));

                MethodInfo meth = item.ClassType.GetMethod(methodName);
                if (meth != null)
                {
                    ParameterInfo[] paramsInfo = meth.GetParameters();
                    Object[] paramValues = new object[paramsInfo.Length];
                    for (int i = 0; i < paramsInfo.Length; i++)
                    {
                        if (false == paramsInfo[i].IsIn
                            && false == paramsInfo[i].IsOut)
                        {
                            //For input parameters we should have the values in the input bag.

                            Object data = inputparams[paramsInfo[i].Name];
                            if (data == null)
                            {
                                ComHelper.ThrowError(unchecked((int)0x80041005));
                            }
                            else
                            {
                                WmiMarshal.PrepareManagedObjectForProvider(ref data, paramsInfo[i].ParameterType);


                                paramValues[i] = data;
                            }
                        }
                    }
                    // Reflection writes out and by-ref results back into paramValues, which the
                    // loop below copies out.
                    result = meth.Invoke(null, paramValues);

                    for (int i = 0; i < paramValues.Length; i++)
                    {
                        ParameterInfo p = paramsInfo[i];
                        // Keys go in under the declared parameter name as written, because
                        // outparams is a plain ParameterDictionary and does not upper-case them.
                        if (p.IsOut)
                        {
                            outparams[p.Name] = paramValues[i];
                        }
                        else if (p.ParameterType.IsByRef)
                        {
                            outparams[p.Name] = paramValues[i];
                        }
                    }
                }
                else
                {
                    ComHelper.ThrowIfFailed(unchecked((int)0x80041055));
                }
            }
            return result;
        }


         /// <summary>
         /// True when GetCustomAttributes, called with inherit set to true, returns a
         /// ManagementEntityAttribute; used to filter the subclasses reported as inherited types.
         /// </summary>
         private static bool IsManagedType(Type type)
        {
            bool result = false;
            if (type != null)
            {
                object[] attributes = type.GetCustomAttributes(true);
                if (attributes != null && attributes.Length > 0)
                {
                    foreach (object attr in attributes)
                    {
                        if (attr is ManagementEntityAttribute)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        #endregion
        
        #region Private implementation
        /// <summary>
        /// One lock serves both the class cache and the TypeInfo table.
        /// </summary>
        internal Object _cacheLock = new Object();
        readonly Dictionary<String, ClassCacheItem> _classCache = new Dictionary<String, ClassCacheItem>();
        readonly Dictionary<Type, TypeInfo> _fieldTypeCache = new Dictionary<Type, TypeInfo>();

        /// <summary>
        /// Resolves a WMI class name to its managed type. The cache is probed with the upper-cased
        /// name; on a miss, Type.GetType looks up the Classes namespace plus className, ignoring
        /// case and returning null instead of throwing, and since the name is not
        /// assembly-qualified it searches only this assembly and mscorlib. The type is accepted
        /// only if it has ManagementEntityAttribute, whose Singleton flag is copied; otherwise null
        /// is returned and nothing is cached.
        /// </summary>
        private ClassCacheItem GetClassItem(string className)
        {
            const string _NAMESPACE = "Obrotro.Dmc.Vda.Wmi.Classes";
            string key = className.ToUpperInvariant();
            ClassCacheItem item = GetClassCacheItem(key);
            if (item == null)
            {
                Type t = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", _NAMESPACE, className), false, true);
                if (t != null)
                {
                    object[] attributes = t.GetCustomAttributes(true);
                    if (attributes != null && attributes.Length > 0)
                    {
                        foreach (object attr in attributes)
                        {
                            ManagementEntityAttribute managedEntityAttribute = attr as ManagementEntityAttribute;
                            if (managedEntityAttribute != null)
                            {
                                item = new ClassCacheItem { ClassName = className, ClassType = t, Singleton = managedEntityAttribute.Singleton };
                                break;
                            }
                        }
                    }
                }
                if (item != null)
                    AddClassCacheItem(item);
            }
            return item;
        }



        ClassCacheItem GetClassCacheItem(String className)
        {
            ClassCacheItem item = null;
            lock (_cacheLock)
            {
                _classCache.TryGetValue(className, out item);
            }
            return item;
        }

        /// <summary>
        /// When two threads resolve the same name at once, the first item stored under that name is
        /// kept.
        /// </summary>
        void AddClassCacheItem(ClassCacheItem cacheItem)
        {
            lock (_cacheLock)
            {
                if (!_classCache.ContainsKey(cacheItem.ClassName))
                {
                    _classCache[cacheItem.ClassName] = cacheItem;
                }
            }
        }

        /// <summary>
        /// Requires a public parameterless constructor; Activator.CreateInstance throws otherwise.
        /// </summary>
        static Object CreateObject(Type type)
        {
            return Activator.CreateInstance(type);
        }


        /// <summary>
        /// Copies into the WMI object each public property of the source that has
        /// ManagementProbeAttribute or, failing that, ManagementKeyAttribute. The WMI property name
        /// is the CLR property name, each value goes through PrepareObject first, and a failed Put
        /// throws WmiProviderException with its HRESULT; a null object or source does nothing.
        /// </summary>
        void SetWMIObjectProperties(IWbemClassObject wmiObject, Object source)
        {
            if (wmiObject == null || source == null)
                return;

            PropertyInfo[] props = source.GetType().GetProperties();
            if (props != null && props.Length > 0)
            {
                foreach (PropertyInfo p in props)
                {
                    object[] attributes = p.GetCustomAttributes(typeof(ManagementProbeAttribute), false);
                    if (attributes == null || attributes.Length == 0)
                        attributes = p.GetCustomAttributes(typeof(ManagementKeyAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        // according to the dosc no need to do anything to generate the property name.
                        // infra derives it from the name of the member being exposed.
                        // If Name component of any attribute is specified then that is used.  


                        Object data = p.GetValue(source, null);
                        data = PrepareObject(data);
                        ComHelper.ThrowIfFailed(wmiObject.Put(p.Name, 0, ref data, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Picks the data source for a non-singleton class from its public static methods marked
        /// [ManagementEnumerator]. With a session ID, the first such method taking one parameter is
        /// invoked with it, and once found it is used even if its result is null. If there is no
        /// such method, or no session ID was given, the first marked method with no parameters is
        /// used. The result is cast with as, so a value that is not IEnumerable gives null.
        /// </summary>
        static IEnumerable GetEnumerator(Type type, string sessionID)
        {
            IEnumerable enumerator = null;

            MethodInfo[] methodList = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
            if (methodList != null && methodList.Length > 0)
            {
                bool bEnumerationFound = false;

                if (sessionID != null)
                {
                    // look for static method marked with [ManagementEnumerator] attribute
                    // in case if SessionID was found as a part of the query
                    foreach (MethodInfo method in methodList)
                    {
                        object[] attributeList = method.GetCustomAttributes(typeof(ManagementEnumeratorAttribute), true);

                        if (attributeList != null && attributeList.Length > 0 &&
                            method.GetParameters().Length == 1)
                        {
                            enumerator = method.Invoke(null, new object[] { sessionID }) as IEnumerable;
                            bEnumerationFound = true;
                            break;
                        }
                    }
                }

                if (bEnumerationFound == false)
                {
                    // look for static method marked with [ManagementEnumerator]
                    foreach (MethodInfo method in methodList)
                    {
                        object[] attributeList = method.GetCustomAttributes(typeof(ManagementEnumeratorAttribute), true);

                        if (attributeList != null && attributeList.Length > 0 &&
                            method.GetParameters().Length == 0)
                        {
                            enumerator = method.Invoke(null, null) as IEnumerable;
                            break;
                        }
                    }
                }
            }

            return enumerator;
        }


        /// <summary>
        /// Converts one property value for Put. Null becomes DBNull.Value, which COM interop
        /// marshals as VT_NULL; arrays go element by element through PrepareArray, and scalars
        /// through ChangeCOMType.
        /// </summary>
        Object PrepareObject(object value)
        {
            if (value == null)
                return System.DBNull.Value;
            if (false == value.GetType().IsArray)
                return ChangeCOMType(value);
            else
                return PrepareArray(value);
        }

        /// <summary>
        /// Builds a COM-friendly copy when the element type's TypeInfo supplies an array through
        /// CreateArrayForCOM; for example, a UInt64[] of {5, 7} becomes a string[] of {"5", "7"}.
        /// Element types with no TypeInfo, or whose TypeInfo returns null there, such as int or
        /// double, leave the original array unchanged.
        /// </summary>
        Object PrepareArray(object value)
        {
            if (value == null)
                return System.DBNull.Value;

            Array arrValue = (Array)value;
            Type elemType = value.GetType().GetElementType();
            TypeInfo typeInfo = GetTypeInfo(elemType);
            if (typeInfo != null)
            {
                Array result = typeInfo.CreateArrayForCOM(arrValue.Length);
                if (result != null)
                {
                    for (int i = 0; i < arrValue.Length; i++)
                    {
                        result.SetValue(ChangeCOMType(arrValue.GetValue(i)), i);
                    }
                    value = result;
                }
            }
            return value;
        }

        #region TypeInfo stuff

        /// <summary>
        /// Matches only the exact type; base or derived types find nothing and give null.
        /// </summary>
        public TypeInfo GetTypeInfo(Type type)
        {
            TypeInfo result = null;
            lock (_cacheLock)
            {
                _fieldTypeCache.TryGetValue(type, out result);
            }
            return result;
        }

        void AddTypeInfo(TypeInfo typeInfo)
        {
            if (typeInfo != null)
            {
                lock (_cacheLock)
                {
                    _fieldTypeCache[typeInfo.ObjectType] = typeInfo;
                }
            }
        }

        #region Type specific conversions
        /// <summary>
        /// Applies the COM conversion for the value's runtime type. Values of unregistered types,
        /// and of registered types without an override, come back unchanged.
        /// </summary>
        internal Object ChangeCOMType(Object data)
        {
            if (data == null)
                return null;
            TypeInfo typeInfo = GetTypeInfo(data.GetType());
            if (typeInfo == null)
                return data;

            return typeInfo.ChangeCOMType(data);
        }

        internal Array CreateArrayForCOM(Type type, Int32 size)
        {
            TypeInfo typeInfo = GetTypeInfo(type);
            if (typeInfo != null)
                return typeInfo.CreateArrayForCOM(size);

            return null;
        }

        /// <summary>
        /// Uses the TypeInfo of data's own runtime type; data of an unregistered type is returned
        /// unconverted, even when type differs.
        /// </summary>
        internal Object ChangeType(Object data, Type type)
        {
            if (data == null)
                return null;
            TypeInfo typeInfo = GetTypeInfo(data.GetType());
            if (typeInfo == null)
                return data;

            return typeInfo.ChangeType(data, type);
        }

        #endregion

        #endregion

        #endregion
    }

    /// <summary>
    /// Result of resolving a WMI class name: the managed type, and whether its
    /// ManagementEntityAttribute marks it as a singleton.
    /// </summary>
    class ClassCacheItem
    {
        public string ClassName { get; set; }
        public Type ClassType { get; set; }
        public bool Singleton { get; set; }

    }


    /// <summary>
    /// Per-type conversion rules. Signed and Unsigned mark integral types for sign handling, and a
    /// type with both flags false, such as string or DateTime, never has its bits reinterpreted.
    /// The virtual defaults leave values unchanged for COM, convert with Convert.ChangeType in the
    /// invariant culture, and build no COM array.
    /// </summary>
    class TypeInfo
    {
        #region Constructor
        public TypeInfo(Type type, Boolean signed, Boolean unsigned)
        {
            _objectType = type;
            _signed = signed;
            _unsigned = unsigned;
        }
        #endregion

        #region Methods to be overriden
        public virtual Object ChangeSign(Object data)
        {
            //by default do nothing.
            return data;
        }
        public virtual Object ChangeCOMType(Object data)
        {
            //by default do nothing.
            return data;
        }

        public virtual Object ChangeType(Object value, Type destinationType)
        {
            //By default use .net runtime conversion.
            return Convert.ChangeType(value, destinationType, CultureInfo.InvariantCulture);

        }

        /// <summary>
        /// Null means arrays of this element type are handed to COM as they are; see PrepareArray.
        /// </summary>
        public virtual Array CreateArrayForCOM(Int32 size)
        {
            return null;
        }




        #endregion
        #region Public interface
        public Boolean Signed
        {
            get { return _signed; }
        }

        public Boolean Unsigned
        {
            get { return _unsigned; }
        }

        public Type ObjectType
        {
            get { return _objectType; }
        }
        #endregion

        #region Private implementation
        private Boolean _signed;
        private Boolean _unsigned;
        private Type _objectType;
        #endregion
    }

    #region TypeInfo derived classes
    class SimpleType<T> : TypeInfo
    {
        public SimpleType(Boolean signed, Boolean unsigned)
            : base(typeof(T), signed, unsigned) { }
    }

    /// <summary>
    /// Integral type T0 paired with T1, the counterpart of opposite sign that ChangeSign
    /// reinterprets into.
    /// </summary>
    class SimpleSignedType<T0, T1> : TypeInfo
    {
        public SimpleSignedType(Boolean signed, Boolean unsigned)
            : base(typeof(T0), signed, unsigned) { }

        public override Object ChangeSign(Object data)
        {
            // Converts to T0 and then reinterprets its bits as T1, so -1 as Int32 becomes
            // 4294967295 as UInt32.
            return ReinterpretAs(Convert.ChangeType(data, typeof(T0), CultureInfo.InvariantCulture), typeof(T1));
        }

        /// <summary>
        /// Treats the value as a 64-bit pattern, sign-extending signed inputs, and truncates it to
        /// the width of the target type. For example, sbyte -1 becomes 0xFFFFFFFFFFFFFFFF and then
        /// byte 255, and UInt16 65535 becomes Int16 -1. Target types with no case here fall back to
        /// Convert.ChangeType.
        /// </summary>
        private static Object ReinterpretAs(Object value, Type type)
        {
            ulong bits = (value is SByte || value is Int16 || value is Int32 || value is Int64)
                ? unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture))
                : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: return unchecked((byte)bits);
                case TypeCode.SByte: return unchecked((sbyte)bits);
                case TypeCode.Int16: return unchecked((short)bits);
                case TypeCode.UInt16: return unchecked((ushort)bits);
                case TypeCode.Char: return unchecked((char)bits);
                case TypeCode.Int32: return unchecked((int)bits);
                case TypeCode.UInt32: return unchecked((uint)bits);
                case TypeCode.Int64: return unchecked((long)bits);
                case TypeCode.UInt64: return bits;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Calls ChangeSign only when both this type and the destination are marked signed or
        /// unsigned and their Signed flags differ; after that the value is converted normally.
        /// Example: Int32 -1 to UInt32 takes that path, because Int32 is signed and TypeInfoUInt32
        /// is not, so -1 becomes 4294967295 before Convert.ChangeType. Int16 to Int32 share a sign
        /// and are converted directly.
        /// </summary>
        public override Object ChangeType(Object data, Type type)
        {
            TypeInfo typeInfo = ObjectAccessHelper.Instance.GetTypeInfo(type);
            if ((Signed == true || Unsigned == true) &&
                (typeInfo.Signed == true || typeInfo.Unsigned == true) &&
                (typeInfo.Signed != Signed))
            {
                data = ChangeSign(data);
            }
            return Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Adds a COM representation T2: scalars are converted to T2, and arrays are created with T2
    /// elements.
    /// </summary>
    class SimpleSignedTypeEx<T0, T1, T2> : SimpleSignedType<T0, T1>
    {
        public SimpleSignedTypeEx(Boolean signed, Boolean unsigned)
            : base(signed, unsigned) { }

        public override Object ChangeCOMType(Object data)
        {
            // The cast unboxes, so data must be boxed exactly as T0.
            return Convert.ChangeType((T0)data, typeof(T2),CultureInfo.InvariantCulture);
        }
        public override Array CreateArrayForCOM(Int32 size)
        {
            return Array.CreateInstance(typeof(T2), size);
        }
    }

    /// <summary>
    /// char goes to COM as a 16-bit short holding its code unit.
    /// </summary>
    class TypeInfoChar : SimpleSignedTypeEx<char, short, short>
    {
        public TypeInfoChar() : base(false, true) { }

        public override object ChangeCOMType(object data)
        {
            return (short)((char)(data));
        }
    }

    class TypeInfoUInt32 : SimpleSignedTypeEx<UInt32, Int32, Int32>
    {
        public TypeInfoUInt32() : base(false, true) { }
        /// <summary>
        /// Reinterprets the bits instead of converting, so in an unchecked context 4294967295 is
        /// sent as -1, where Convert.ChangeType would throw an OverflowException.
        /// </summary>
        public override object ChangeCOMType(object data)
        {
            return (int)((uint)(data));
        }
    }

    class TypeInfoDateTime : SimpleSignedTypeEx<DateTime, String, String>
    {
        public TypeInfoDateTime() : base(false, false) { }

        public override object ChangeCOMType(object data)
        {
            return ChangeType(data, typeof(string));
        }

        /// <summary>
        /// The destination type is ignored; the result is always a DMTF datetime string.
        /// </summary>
        public override object ChangeType(object data, Type type)
        {
            return System.Management.ManagementDateTimeConverter.ToDmtfDateTime((DateTime)(data));
        }
    }

    class TypeInfoTimeSpan : SimpleSignedTypeEx<TimeSpan, String, String>
    {
        public TypeInfoTimeSpan() : base(false, false) { }

        public override object ChangeCOMType(object data)
        {
            return ChangeType(data, typeof(string));
        }

        /// <summary>
        /// The destination type is ignored; the result is always a DMTF interval string.
        /// </summary>
        public override object ChangeType(object data, Type type)
        {
            return System.Management.ManagementDateTimeConverter.ToDmtfTimeInterval((TimeSpan)(data));
        }
    }
    #endregion





   

    /// <summary>
    /// Bag of named values backed by DictionaryBase. Every insert, remove, set and validate hook
    /// rejects a non-string key with ArgumentException, and the only indexer writes values under
    /// the key exactly as given.
    /// </summary>
    class ParameterDictionary : DictionaryBase
    {
        #region Construction
        public ParameterDictionary()
        {

        }

        #endregion
        #region DictionaryBase-derived virtual function implementation
        protected override void OnInsert(System.Object key, System.Object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new System.ArgumentException("Service received " + "an invalid type key");
            }
        }

        protected override void OnRemove(System.Object key, System.Object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new System.ArgumentException("Service received " + "an invalid type key");
            }
        }

        protected override void OnSet(System.Object key, System.Object oldValue, System.Object newValue)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new System.ArgumentException("Service received " + "an invalid type key");
            }
        }

        protected override void OnValidate(System.Object key, System.Object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new System.ArgumentException("Service received " + "an invalid type key");
            }
        }
        #endregion

        #region Fucntion to make this look like disctionary

        internal object this[String key]
        {
            set { Dictionary[key] = value; }
        }
        #endregion
    }

    /// <summary>
    /// Bag used for input parameters. Keys are upper-cased with the invariant culture on Add and on
    /// lookup, so "Name" and "NAME" reach the same entry; adding the same key twice in any casing
    /// throws, and reading a missing key returns null.
    /// </summary>
    class CaselessParameterDictionary : ParameterDictionary
    {
        public void Add(String key, Object value)
        {
            String newKey = key.ToUpperInvariant();
            Dictionary.Add(newKey, value);
        }

        /// <summary>
        /// Hides the set-only base indexer with a get-only one, so values are added through Add
        /// when this type is used.
        /// </summary>
        public Object this[String key]
        {
            get
            {
                String newKey = key.ToUpperInvariant();
                return Dictionary[newKey];
            }
        }
    }
}
