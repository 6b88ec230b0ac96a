/*
 * Wraps one WMI Win32_Process object from the root\cimv2 namespace in typed, designer-visible
 * properties, and offers static queries, instance creation and calls to the WMI class's methods. A
 * wrapper is either bound, holding a ManagementObject that can be committed, deleted and have
 * methods invoked, or embedded, holding a plain ManagementBaseObject whose scope, path and method
 * calls fall back to null or 0. Every property getter reads by name from m_theBaseObj and maps a
 * missing value to 0, DateTime.MinValue or NULL_ENUM_VALUE, while a matching IsXNull property and
 * private ShouldSerializeX method let callers and WMIValueTypeConverter tell a missing value from
 * a real one. Static queries resolve a scope from the argument, then StaticScope, then a new
 * root\cimv2 scope, and return a ProcessCollection whose enumerator wraps each result as it is
 * read. DeserializeDateTime and SerializeDateTime convert between 25-character DMTF datetime
 * strings and DateTime, shifting by the local UTC offset.
 */
namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
	using System;
	using System.ComponentModel;
	using System.Management;
	using System.Collections;
	using System.Globalization;
	using System.Reflection;

	// Represents a Win32 process.
	public class Win32_Process : Component
	{
		/// <summary>
		/// Exposed through AutoCommit; every constructor and the parameterless InitObject set it to
		/// true.
		/// </summary>
		private bool m_fAutoCommit;
		/// <summary>
		/// View over the system (double-underscore) properties of the same object that m_theBaseObj
		/// points at, created in each constructor path right after that object is chosen.
		/// </summary>
		private ManagementSystemProperties mg_properties;
		/// <summary>
		/// Set only by the ManagementBaseObject constructor; in that mode m_theObj stays null.
		/// </summary>
		private ManagementBaseObject m_embeddedObject;
		/// <summary>
		/// The bound object used for Scope, Path, Put, Delete and method invocation; every member
		/// that touches it except Delete first checks m_isEmbedded, because it is null for embedded
		/// wrappers.
		/// </summary>
		private ManagementObject m_theObj;
		/// <summary>
		/// The object every property getter and ManagementClassName read from; it refers to
		/// m_theObj in bound mode and to m_embeddedObject in embedded mode, so readers need not
		/// know which mode is active.
		/// </summary>
		private ManagementBaseObject m_theBaseObj;
		/// <summary>
		/// True only after the ManagementBaseObject constructor succeeds; it switches Scope and
		/// Path to null, makes the setters and CommitObject do nothing, and makes the method
		/// wrappers return 0 without calling WMI.
		/// </summary>
		private bool m_isEmbedded;

		//Constructor taking no keys.
		public Win32_Process()
		{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			// With a null path InitObject skips the class check and creates a ManagementObject
			// with no path, so this wrapper starts unbound until Path is assigned.
			InitObject(null, null,  null);
		}

		//Constructor taking key WMI Object properties.
		public Win32_Process(string keyHandle)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			// The handle is placed into a relative key path, e.g. "1234" becomes
			// Win32_Process.Handle="1234"; InitObject then checks that the path names this class
			// before building the object.
			InitObject(null,
					new ManagementPath(MgmtClassNameToMgmtPath(keyHandle)),
					null);
		}

		//Constructor taking ManagementScope.
		public Win32_Process(ManagementScope mgmtScope,
		string keyHandle)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			// Same as the single-handle constructor, but the object is built against the given
			// scope instead of the default one.
			InitObject(mgmtScope,
					new ManagementPath(MgmtClassNameToMgmtPath(keyHandle)),
					null);
		}

		//Constructor taking ManagementObject Path and ObjectGetOptions.
		public Win32_Process(ManagementPath path,
		ObjectGetOptions getOptions)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			// The path is checked against the class name in InitObject; a mismatch throws
			// ArgumentException before any field is assigned.
			InitObject(null, path, getOptions);
		}

		//Constructor taking ManagementScope and ManagementObject Path.
		public Win32_Process(ManagementScope mgmtScope,
		ManagementPath path)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			InitObject(mgmtScope, path, null);
		}

		//Constructor taking ManagementObject Path.
		public Win32_Process(ManagementPath path)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			InitObject(null, path, null);
		}

		//Constructor taking ManagementScope, ManagementObject Path and ObjectGetOptions.
		public Win32_Process(ManagementScope mgmtScope,
		ManagementPath path,
		ObjectGetOptions getOptions)
				{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			InitObject(mgmtScope, path, getOptions);
		}

		//Constructor taking ManagementObject.
		public Win32_Process(System.Management.ManagementObject theObject)
		{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			// Accepts the exact class or any class whose __DERIVATION list contains it, so an
			// instance of a derived class is also wrapped.
			if (CheckIfProperClass(theObject) == true)
			{
				m_theObj = theObject;
				// The system-properties view and m_theBaseObj share the caller's object, so later
				// changes to that object show through both.
				mg_properties = new ManagementSystemProperties(m_theObj);
				m_theBaseObj = m_theObj;
			}
			else
			{
				// Thrown before m_theObj is set, so no half-built wrapper escapes the constructor.
				throw new ArgumentException("Class name does not match.");
			}
		}

		//Constructor taking ManagementBaseObject.
		public Win32_Process(ManagementBaseObject theObject)
		{
			//Default is allow to commit.
			m_fAutoCommit = true;

			m_isEmbedded = false;

			if(CheckIfProperClass(theObject) == true)
			{
				// Only embedded mode stores the object in m_embeddedObject; m_theObj is left null,
				// which is why Scope, Path and method calls check m_isEmbedded.
				m_embeddedObject = theObject;
				mg_properties = new ManagementSystemProperties(theObject);
				m_theBaseObj = m_embeddedObject;
				// Set last, after the class check, so a failed check leaves the flag false when
				// the exception is thrown.
				m_isEmbedded = true;
			}
			else
			{
				throw new ArgumentException("Class name does not match.");
			}
		}

		/// <summary>
		/// Read by CreateInstance when it has to build its own scope; other members repeat the same
		/// namespace literal instead.
		/// </summary>
		static string m_OriginatingNamespace = "root\\cimv2";
		static string m_ClassName = "Win32_Process";
		/// <summary>
		/// Shared by every instance and static call; GetInstances and CreateInstance fall back to
		/// it when no scope is passed, and Create uses it as given.
		/// </summary>
		static ManagementScope statMgmtScope = null;
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string OriginatingNamespace
		{
			get
			{
				return "root\\cimv2";
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ManagementClassName
		{
			get
			{
				string strRet = m_ClassName;
				// Before InitObject finishes, m_theBaseObj is null, so class checks made during
				// construction compare against the fixed name; afterwards they compare against the
				// wrapped object's actual class.
				if((m_theBaseObj != null) && (m_theBaseObj.ClassPath != null))
				{
					 // For an instance of a derived class this returns the derived name, e.g. a
					 // subclass instance yields its own __CLASS rather than Win32_Process; an
					 // empty or null value falls back to the fixed name.
					 strRet = (string)m_theBaseObj["__CLASS"];
					 if(((strRet == null) || (strRet == String.Empty)))
					 {
						strRet = m_ClassName;
					}
				}
				return strRet;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ManagementSystemProperties SystemProperties
		{
			get
			{
				return mg_properties;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ManagementBaseObject LateBoundObject
		{
			get
			{
				return m_theBaseObj;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public System.Management.ManagementScope Scope
		{
			get
			{
				// Embedded wrappers have no bound object, so this returns null instead of reading
				// m_theObj.
				if (m_isEmbedded == false)
					return m_theObj.Scope;
				else
					return null;
			}
			set
			{
				// Assignments to an embedded wrapper are silently ignored.
				if (m_isEmbedded == false)
					m_theObj.Scope = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoCommit
		{
			get
			{
				return m_fAutoCommit;
			}
			set
			{
				m_fAutoCommit = value;
			}
		}
		[Browsable(true)]
		public ManagementPath Path
		{
			get
			{
				if (m_isEmbedded == false)
					return m_theObj.Path;
				else
					return null;
			}
			set
			{
				if (m_isEmbedded == false)
				{
					// Passes only the path, so if its class name differs from the current class,
					// CheckIfProperClass builds a ManagementObject at that path and reads its
					// __CLASS and __DERIVATION to decide.
					if (CheckIfProperClass(null, value, null) != true)
					{
						throw new ArgumentException("Class name does not match.");
					}
					// Only reached after the class check, so the bound object never points at a
					// path of an unrelated class through this setter.
					m_theObj.Path = value;
				}
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static ManagementScope StaticScope
		{
			get
			{
				return statMgmtScope;
			}
			set
			{
				// Changing this affects every later static query and CreateInstance call in the
				// process, for all callers.
				statMgmtScope = value;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The Caption property is a short textual description (one-line string) of the object.")]
		public string Caption
		{
			get
			{
				// String properties cast the raw value directly, so a null WMI value comes back as
				// null rather than an empty string.
				return (string)m_theBaseObj["Caption"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The CommandLine property specifies the command line used to start a particular process, if applicable.")]
		public string CommandLine
		{
			get
			{
				return (string)m_theBaseObj["CommandLine"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("CreationClassName indicates the name of the class or the subclass used in the creation of an instance. When used with the other key properties of this class, this property allows all instances of this class and its subclasses to be uniquely identified.")]
		public string CreationClassName
		{
			get
			{
				return (string)m_theBaseObj["CreationClassName"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsCreationDateNull
		{
			get
			{
				// Each IsXNull property tests the raw WMI value, which is the only way to tell a
				// missing value from a genuine 0 or DateTime.MinValue returned by the typed
				// getter.
				if (m_theBaseObj["CreationDate"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Time that the process began executing."), TypeConverter(typeof(WMIValueTypeConverter))]
		public System.DateTime CreationDate
		{
			get
			{
				// The stored value is a DMTF datetime string parsed by DeserializeDateTime; a null
				// value returns DateTime.MinValue, and a malformed string throws
				// ArgumentOutOfRangeException from that parser.
				if (m_theBaseObj["CreationDate"] != null)
					return DeserializeDateTime((string)m_theBaseObj["CreationDate"]);
				else
					return System.DateTime.MinValue;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("CSCreationClassName contains the scoping computer system's creation class name.")]
		public string CSCreationClassName
		{
			get
			{
				return (string)m_theBaseObj["CSCreationClassName"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The scoping computer system's name.")]
		public string CSName
		{
			get
			{
				return (string)m_theBaseObj["CSName"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The Description property provides a textual description of the object. ")]
		public string Description
		{
			get
			{
				return (string)m_theBaseObj["Description"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ExecutablePath property indicates the path to the executable file of the process.\nExample: C:\\WINDOWS\\EXPLORER.EXE")]
		public string ExecutablePath
		{
			get
			{
				return (string)m_theBaseObj["ExecutablePath"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsExecutionStateNull
		{
			get
			{
				if (m_theBaseObj["ExecutionState"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Indicates the current operating condition of the process. Values include ready (2), running (3), and blocked (4), among others."), TypeConverter(typeof(WMIValueTypeConverter))]
		public Win32_Process.ExecutionStateValues ExecutionState
		{
			get
			{
				// A null value maps to 10, NULL_ENUM_VALUE, because 0 is already Unknown0;
				// Convert.ToInt32 accepts whichever integral boxed type WMI returns before the
				// cast to the enum.
				if (m_theBaseObj["ExecutionState"] == null)
					return (Win32_Process.ExecutionStateValues)System.Convert.ToInt32(10);
				else
					return (Win32_Process.ExecutionStateValues)System.Convert.ToInt32(m_theBaseObj["ExecutionState"]);
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A string used to identify the process. A process ID is a kind of process handle.")]
		public string Handle
		{
			get
			{
				return (string)m_theBaseObj["Handle"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsHandleCountNull
		{
			get
			{
				if (m_theBaseObj["HandleCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The HandleCount property specifies the total number of handles currently open by this process. This number is the sum of the handles currently open by each thread in this process. A handle is used to examine or modify the system resources. Each handle has an entry in an internally maintained table. These entries contain the addresses of the resources and the means to identify the resource type."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint HandleCount
		{
			get
			{
				// Unlike ExecutionState, the numeric getters unbox with a direct cast, which in C#
				// succeeds only when the boxed value is exactly a uint.
				if (m_theBaseObj["HandleCount"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["HandleCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsInstallDateNull
		{
			get
			{
				if (m_theBaseObj["InstallDate"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The InstallDate property is datetime value indicating when the object was installed. A lack of a value does not indicate that the object is not installed."), TypeConverter(typeof(WMIValueTypeConverter))]
		public System.DateTime InstallDate
		{
			get
			{
				// Same parsing and null rule as CreationDate; IsInstallDateNull tells a missing
				// value from DateTime.MinValue.
				if (m_theBaseObj["InstallDate"] != null)
					return DeserializeDateTime((string)m_theBaseObj["InstallDate"]);
				else
					return System.DateTime.MinValue;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsKernelModeTimeNull
		{
			get
			{
				if (m_theBaseObj["KernelModeTime"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Time in kernel mode, in 100 nanoseconds. If this information is not available, a value of 0 should be used."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong KernelModeTime
		{
			get
			{
				// The 64-bit counters unbox as ulong under the same exact-type rule; 0 is returned
				// both for a missing value and a reported zero, so check IsKernelModeTimeNull to
				// tell them apart.
				if (m_theBaseObj["KernelModeTime"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["KernelModeTime"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsMaximumWorkingSetSizeNull
		{
			get
			{
				if (m_theBaseObj["MaximumWorkingSetSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The MaximumWorkingSetSize property indicates the maximum working set size of the process. The working set of a process is the set of memory pages currently visible to the process in physical RAM. These pages are resident and available for an application to use without triggering a page fault.\r\nExample: 1413120."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint MaximumWorkingSetSize
		{
			get
			{
				// Working-set limits unbox as uint while WorkingSetSize unboxes as ulong, so each
				// getter's cast must keep matching the type WMI reports for that property.
				if (m_theBaseObj["MaximumWorkingSetSize"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["MaximumWorkingSetSize"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsMinimumWorkingSetSizeNull
		{
			get
			{
				if (m_theBaseObj["MinimumWorkingSetSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The MinimumWorkingSetSize property indicates the minimum working set size of the process. The working set of a process is the set of memory pages currently visible to the process in physical RAM. These pages are resident and available for an application to use without triggering a page fault.\r\nExample: 20480."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint MinimumWorkingSetSize
		{
			get
			{
				if (m_theBaseObj["MinimumWorkingSetSize"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["MinimumWorkingSetSize"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The Name property defines the label by which the object is known. When subclassed, the Name property can be overridden to be a Key property.")]
		public string Name
		{
			get
			{
				return (string)m_theBaseObj["Name"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The scoping operating system's creation class name.")]
		public string OSCreationClassName
		{
			get
			{
				return (string)m_theBaseObj["OSCreationClassName"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The scoping operating system's name.")]
		public string OSName
		{
			get
			{
				return (string)m_theBaseObj["OSName"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsOtherOperationCountNull
		{
			get
			{
				if (m_theBaseObj["OtherOperationCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The OtherOperationCount property specifies the number of I/O operations performed, other than read and write operations."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong OtherOperationCount
		{
			get
			{
				if (m_theBaseObj["OtherOperationCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["OtherOperationCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsOtherTransferCountNull
		{
			get
			{
				if (m_theBaseObj["OtherTransferCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The OtherTransferCount property specifies the amount of data transferred during operations other than read and write operations."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong OtherTransferCount
		{
			get
			{
				if (m_theBaseObj["OtherTransferCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["OtherTransferCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPageFaultsNull
		{
			get
			{
				if (m_theBaseObj["PageFaults"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PageFaults property indicates the number of page faults generated by the process.\nExample: 10"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint PageFaults
		{
			get
			{
				if (m_theBaseObj["PageFaults"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["PageFaults"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPageFileUsageNull
		{
			get
			{
				if (m_theBaseObj["PageFileUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PageFileUsage property indicates the amountof page file space currently being used by the process.\nExample: 102435"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint PageFileUsage
		{
			get
			{
				if (m_theBaseObj["PageFileUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["PageFileUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsParentProcessIdNull
		{
			get
			{
				if (m_theBaseObj["ParentProcessId"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ParentProcessId property specifies the unique identifier of the process that created this process. Process identifier numbers are reused, so they only identify a process for the lifetime of that process. It is possible that the process identified by ParentProcessId has terminated, so ParentProcessId may not refer to an running process. It is also possible that ParentProcessId incorrectly refers to a process which re-used that process identifier. The CreationDate property can be used to determine whether the specified parent was created after this process was created."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint ParentProcessId
		{
			get
			{
				// Returns 0 when the value is missing; IsParentProcessIdNull is the only way to
				// know whether a 0 came from WMI.
				if (m_theBaseObj["ParentProcessId"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["ParentProcessId"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPeakPageFileUsageNull
		{
			get
			{
				if (m_theBaseObj["PeakPageFileUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PeakPageFileUsage property indicates the maximum amount of page file space  used during the life of the process.\nExample: 102367"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint PeakPageFileUsage
		{
			get
			{
				if (m_theBaseObj["PeakPageFileUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["PeakPageFileUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPeakVirtualSizeNull
		{
			get
			{
				if (m_theBaseObj["PeakVirtualSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PeakVirtualSize property specifies the maximum virtual address space the process has used at any one time. Use of virtual address space does not necessarily imply corresponding use of either disk or main memory pages. However, virtual space is finite, and by using too much, the process might limit its ability to load libraries."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong PeakVirtualSize
		{
			get
			{
				if (m_theBaseObj["PeakVirtualSize"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["PeakVirtualSize"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPeakWorkingSetSizeNull
		{
			get
			{
				if (m_theBaseObj["PeakWorkingSetSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PeakWorkingSetSize property indicates the peak working set size of the process.\nExample: 1413120"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint PeakWorkingSetSize
		{
			get
			{
				if (m_theBaseObj["PeakWorkingSetSize"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["PeakWorkingSetSize"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPriorityNull
		{
			get
			{
				if (m_theBaseObj["Priority"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The Priority property indicates the scheduling priority of the process within the operating system. The higher the value, the higher priority the process receives. Priority values can range from 0 (lowest priority) to 31 (highest priority).\nExample: 7."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint Priority
		{
			get
			{
				// Returned as stored, with no range check; a missing value also reads as 0.
				if (m_theBaseObj["Priority"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["Priority"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsPrivatePageCountNull
		{
			get
			{
				if (m_theBaseObj["PrivatePageCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The PrivatePageCount property specifies the current number of pages allocated that are accessible only to this process "), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong PrivatePageCount
		{
			get
			{
				if (m_theBaseObj["PrivatePageCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["PrivatePageCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsProcessIdNull
		{
			get
			{
				if (m_theBaseObj["ProcessId"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ProcessId property contains the global process identifier that can be used to identify a process. The value is valid from the creation of the process until the process is terminated."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint ProcessId
		{
			get
			{
				// Unboxed as uint like the other identifiers; ProcessCollection wrappers read it
				// from objects returned by the queries below.
				if (m_theBaseObj["ProcessId"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["ProcessId"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsQuotaNonPagedPoolUsageNull
		{
			get
			{
				if (m_theBaseObj["QuotaNonPagedPoolUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The QuotaNonPagedPoolUsage property indicates the quota amount of non-paged pool usage for the process.\nExample: 15"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint QuotaNonPagedPoolUsage
		{
			get
			{
				if (m_theBaseObj["QuotaNonPagedPoolUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["QuotaNonPagedPoolUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsQuotaPagedPoolUsageNull
		{
			get
			{
				if (m_theBaseObj["QuotaPagedPoolUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The QuotaPagedPoolUsage property indicates the quota amount of paged pool usage for the process.\nExample: 22"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint QuotaPagedPoolUsage
		{
			get
			{
				if (m_theBaseObj["QuotaPagedPoolUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["QuotaPagedPoolUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsQuotaPeakNonPagedPoolUsageNull
		{
			get
			{
				if (m_theBaseObj["QuotaPeakNonPagedPoolUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The QuotaPeakNonPagedPoolUsage property indicates the peak quota amount of non-paged pool usage for the process.\nExample: 31"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint QuotaPeakNonPagedPoolUsage
		{
			get
			{
				if (m_theBaseObj["QuotaPeakNonPagedPoolUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["QuotaPeakNonPagedPoolUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsQuotaPeakPagedPoolUsageNull
		{
			get
			{
				if (m_theBaseObj["QuotaPeakPagedPoolUsage"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The QuotaPeakPagedPoolUsage property indicates the peak quota amount of paged pool usage for the process.\n Example: 31"), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint QuotaPeakPagedPoolUsage
		{
			get
			{
				if (m_theBaseObj["QuotaPeakPagedPoolUsage"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["QuotaPeakPagedPoolUsage"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsReadOperationCountNull
		{
			get
			{
				if (m_theBaseObj["ReadOperationCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ReadOperationCount property specifies the number of read operations performed."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong ReadOperationCount
		{
			get
			{
				if (m_theBaseObj["ReadOperationCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["ReadOperationCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsReadTransferCountNull
		{
			get
			{
				if (m_theBaseObj["ReadTransferCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ReadTransferCount property specifies the amount of data read."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong ReadTransferCount
		{
			get
			{
				if (m_theBaseObj["ReadTransferCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["ReadTransferCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsSessionIdNull
		{
			get
			{
				if (m_theBaseObj["SessionId"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The SessionId property specifies the unique identifier that is generated by the operating system when the session is created. A session spans a period of time from log in to log out on a particular system."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint SessionId
		{
			get
			{
				if (m_theBaseObj["SessionId"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["SessionId"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The Status property is a string indicating the current status of the object. Various operational and non-operational statuses can be defined. Operational statuses are \"OK\", \"Degraded\" and \"Pred Fail\". \"Pred Fail\" indicates that an element may be functioning properly but predicting a failure in the near future. An example is a SMART-enabled hard drive. Non-operational statuses can also be specified. These are \"Error\", \"Starting\", \"Stopping\" and \"Service\". The latter, \"Service\", could apply during mirror-resilvering of a disk, reload of a user permissions list, or other administrative work. Not all such work is on-line, yet the managed element is neither \"OK\" nor in one of the other states.")]
		public string Status
		{
			get
			{
				return (string)m_theBaseObj["Status"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsTerminationDateNull
		{
			get
			{
				if (m_theBaseObj["TerminationDate"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Time that the process was stopped or terminated."), TypeConverter(typeof(WMIValueTypeConverter))]
		public System.DateTime TerminationDate
		{
			get
			{
				// Parsed with the same DMTF rules as CreationDate; a missing value yields
				// DateTime.MinValue.
				if (m_theBaseObj["TerminationDate"] != null)
					return DeserializeDateTime((string)m_theBaseObj["TerminationDate"]);
				else
					return System.DateTime.MinValue;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsThreadCountNull
		{
			get
			{
				if (m_theBaseObj["ThreadCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The ThreadCount property specifies the number of active threads in this process. An instruction is the basic unit of execution in a processor, and a thread is the object that executes instructions. Every running process has at least one thread. This property is for computers running Windows NT only."), TypeConverter(typeof(WMIValueTypeConverter))]
		public uint ThreadCount
		{
			get
			{
				// Same null-to-0 rule as the other counters; IsThreadCountNull separates a missing
				// value from zero.
				if (m_theBaseObj["ThreadCount"] == null)
					return System.Convert.ToUInt32(0);
				else
					return (uint)m_theBaseObj["ThreadCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsUserModeTimeNull
		{
			get
			{
				if (m_theBaseObj["UserModeTime"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Time in user mode, in 100 nanoseconds. If this information is not available, a value of 0 should be used."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong UserModeTime
		{
			get
			{
				if (m_theBaseObj["UserModeTime"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["UserModeTime"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsVirtualSizeNull
		{
			get
			{
				if (m_theBaseObj["VirtualSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The VirtualSize property specifies the current size in bytes of the virtual address space the process is using. Use of virtual address space does not necessarily imply corresponding use of either disk or main memory pages. Virtual space is finite, and by using too much, the process can limit its ability to load libraries."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong VirtualSize
		{
			get
			{
				if (m_theBaseObj["VirtualSize"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["VirtualSize"];
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The WindowsVersion property indicates the version of Windows in which the process is running.\nExample: 4.0")]
		public string WindowsVersion
		{
			get
			{
				return (string)m_theBaseObj["WindowsVersion"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsWorkingSetSizeNull
		{
			get
			{
				if (m_theBaseObj["WorkingSetSize"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The amount of memory in bytes that a process needs to execute efficiently, for an operating system that uses page-based memory management. If an insufficient amount of memory is available (< working set size), thrashing will occur. If this information is not known, NULL or 0 should be entered.  If this data is provided, it could be monitored to understand a process' changing memory requirements as execution proceeds."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong WorkingSetSize
		{
			get
			{
				// Unboxed as ulong, unlike the uint working-set limits above.
				if (m_theBaseObj["WorkingSetSize"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["WorkingSetSize"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsWriteOperationCountNull
		{
			get
			{
				if (m_theBaseObj["WriteOperationCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The WriteOperationCount property specifies the number of write operations performed."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong WriteOperationCount
		{
			get
			{
				if (m_theBaseObj["WriteOperationCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["WriteOperationCount"];
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsWriteTransferCountNull
		{
			get
			{
				if (m_theBaseObj["WriteTransferCount"] == null)
					return true;
				else
					return false;
			}
		}
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The WriteTransferCount property specifies the amount of data written."), TypeConverter(typeof(WMIValueTypeConverter))]
		public ulong WriteTransferCount
		{
			get
			{
				if (m_theBaseObj["WriteTransferCount"] == null)
					return System.Convert.ToUInt64(0);
				else
					return (ulong)m_theBaseObj["WriteTransferCount"];
			}
		}

		/// <summary>
		/// Case-insensitive invariant match on the path's class name accepts without touching WMI,
		/// e.g. the key path built from a handle has class name Win32_Process and returns true at
		/// once.
		/// </summary>
		bool CheckIfProperClass(System.Management.ManagementScope mgmtScope, ManagementPath path, ObjectGetOptions OptionsParam)
		{
			if (
				(path != null) &&
				(String.Compare(path.ClassName, ManagementClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				)
			{
				return true;
			}
			else
			{
				// For a null path or a path naming another class, the decision moves to the object
				// overload, which reads the object at that path.
				return CheckIfProperClass(new System.Management.ManagementObject(
					mgmtScope, path, OptionsParam));
			}
		}
		bool CheckIfProperClass(ManagementBaseObject theObj)
		{
			// Accepts when the object's own __CLASS matches the current class name, compared
			// case-insensitively with the invariant culture.
			if((theObj != null) && (String.Compare((string)theObj["__CLASS"], ManagementClassName, true, 
					System.Globalization.CultureInfo.InvariantCulture) == 0))
			{
				return true;
			}
			else
			{
				// __DERIVATION lists the object's ancestor classes; a match on any entry accepts
				// the object, so derived classes pass.
				System.Array parentClasses = (System.Array)(theObj["__DERIVATION"]);
				if(parentClasses != null)
				{
					int count = 0;
					for(count = 0; count < parentClasses.Length; count++)
					{
						if(String.Compare((string)parentClasses.GetValue(count), ManagementClassName, true, 
							System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							return true;
						}
					}
				}
			}
			// Reached when neither the class nor any ancestor matches, or when the object has no
			// derivation list.
			return false;
		}

		/// <summary>
		/// Expects the 25-character DMTF layout: year at 0-3, month 4-5, day 6-7, hour 8-9, minute
		/// 10-11, second 12-13, a separator at 14, microseconds at 15-20, then a sign and three
		/// offset-minute digits at 21-24; asterisks mark unspecified fields.
		/// </summary>
		static DateTime DeserializeDateTime(string WmiDate)
		{	
			string tempString; 	
			long tickCount = 0;
			// Unspecified fields keep the matching component of DateTime.MinValue, so a string
			// with an all-asterisk year still builds a DateTime with year 1.
			int yearPart = DateTime.MinValue.Year, 
				monthPart = DateTime.MinValue.Month, 
				dayPart = DateTime.MinValue.Day,
				hourPart = DateTime.MinValue.Hour,
				minutePart = DateTime.MinValue.Minute,
				secondPart = DateTime.MinValue.Second;

			DateTime retDate;
			tempString = String.Empty;
			retDate = DateTime.MinValue;

			// Null, empty and any other length than 25 all throw ArgumentOutOfRangeException, so
			// parsing below can index fixed positions without bounds checks.
			if (WmiDate == null)
				throw new ArgumentOutOfRangeException();

			if (WmiDate.Length == 0)
				throw new ArgumentOutOfRangeException();

			if (WmiDate.Length != 25)
				throw new ArgumentOutOfRangeException();

			// Parse failures inside this block, such as a FormatException from letters in a
			// numeric field, are rethrown as ArgumentOutOfRangeException carrying the original
			// message.
			try
			{
				tempString = WmiDate.Substring(0, 4);
				if (tempString != "****")
					yearPart = Int32.Parse(tempString);

				tempString = WmiDate.Substring(4, 2);
				if (tempString != "**")
					monthPart = Int32.Parse(tempString);

				tempString = WmiDate.Substring(6, 2);
				if (tempString != "**")
					dayPart = Int32.Parse(tempString);

				tempString = WmiDate.Substring(8, 2);
				if (tempString != "**")
					hourPart = Int32.Parse(tempString);

				tempString = WmiDate.Substring(10, 2);
				if (tempString != "**")
					minutePart = Int32.Parse(tempString);

				tempString = WmiDate.Substring(12, 2);
				if (tempString != "**")
					secondPart = Int32.Parse(tempString);

				// Microseconds become ticks by multiplying by 10, e.g. "123456" gives 1,234,560
				// ticks, or 0.123456 seconds; position 14 is the separator and is skipped.
				tempString = WmiDate.Substring(15, 6);
				if (tempString != "******")
					tickCount = Int64.Parse(tempString) * ((long)10);

				// Int32.Parse accepts a leading minus, so a field such as "-1" in the month slot
				// parses and is rejected here instead.
				if(
					(yearPart < 0) ||
					(monthPart < 0) ||
					(dayPart < 0) ||
					(hourPart < 0) ||
					(minutePart < 0) ||
					(minutePart < 0) ||
					(secondPart < 0) ||
					(tickCount < 0)
				  )
				{
					throw new ArgumentOutOfRangeException();				
				}
			}
			catch(Exception e)
			{
				// Also wraps the ArgumentOutOfRangeException thrown just above, so callers see a
				// single exception type for every parsing failure.
				throw new ArgumentOutOfRangeException(null, e.Message);
			}

			// Out-of-range but non-negative fields, such as month 13 or day 32, are rejected here
			// by the DateTime constructor, outside the try block, and surface as its own
			// ArgumentOutOfRangeException.
			retDate = new DateTime(yearPart,
							  monthPart,
							  dayPart,
							  hourPart,
							  minutePart,
							  secondPart,
							  0);

			// The fraction is added after construction because the constructor only takes whole
			// milliseconds.
			retDate = retDate.AddTicks(tickCount);

			// The local offset is taken for the parsed instant, so daylight-saving rules apply for
			// that date rather than for the current time.
			System.TimeSpan tickOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(retDate);
			int UTCOffset = 0;
			int OffsetToBeAdjusted = 0;
			// Offset in whole minutes; e.g. a local offset of two hours is 72,000,000,000 ticks
			// divided by 600,000,000, giving 120.
			long OffsetMins = tickOffset.Ticks / TimeSpan.TicksPerMinute;

			//Convert the +/- sign
			tempString = WmiDate.Substring(22, 3);
			if (tempString != "******")
			{
				// Reads the sign with the three digits so Int32.Parse yields a signed minute
				// count, e.g. "-300" gives -300 and "+060" gives 60.
				tempString = WmiDate.Substring(21, 4);

				try
				{
					UTCOffset = Int32.Parse(tempString);
				}
				catch(Exception e)
				{
					throw new ArgumentOutOfRangeException(null, e.Message);
				}
				// Shifts from the string's offset to the local one, e.g. a string offset of +060
				// with a local offset of 120 adds 60 minutes, so the result is expressed in local
				// time.
				OffsetToBeAdjusted = (int)(OffsetMins - UTCOffset);
				retDate = retDate.AddMinutes((double)OffsetToBeAdjusted); 
			}
			return retDate;
		}

		/// <summary>
		/// Builds the 25-character layout that DeserializeDateTime reads: 4 year digits, five
		/// 2-digit fields, a dot, 6 microsecond digits, then a sign and 3 offset digits.
		/// </summary>
		static string SerializeDateTime(DateTime dt)
		{
			string tempString = String.Empty;
			string UTCString;
			// The offset comes from the local zone for dt, so dt is treated as local time when
			// writing the suffix.
			System.TimeSpan tickOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(dt);
			long OffsetMins = tickOffset.Ticks / TimeSpan.TicksPerMinute;
			string strSign;

			// An offset over 999 minutes cannot fit three digits, so the value is converted to UTC
			// and written with a +000 suffix instead.
			if (Math.Abs(OffsetMins) > 999)
			{
				dt = dt.ToUniversalTime();
				UTCString = "+000";
			}
			else
			{
				if(tickOffset.Ticks >= 0)
				{
					// A non-negative offset is written with a plus sign and padded to three
					// digits, e.g. 60 becomes "+060" and 0 becomes "+000".
					strSign = "+";
					long temp1 = tickOffset.Ticks/TimeSpan.TicksPerMinute;
					UTCString = strSign + temp1.ToString().PadLeft(3,'0');
				}
				else
				{
					// For a negative offset the minus is stripped from the text before padding and
					// put back in front, e.g. -300 gives "-300" and -30 gives "-030".
					long temp = OffsetMins;
					String strTemp = temp.ToString();
					UTCString = "-" + strTemp.Substring(1, strTemp.Length-1).PadLeft(3,'0');
				}
			}

			// Each component is zero-padded to a fixed width so every field lands at the position
			// DeserializeDateTime expects.
			tempString =  dt.Year.ToString().PadLeft(4,'0');
			tempString += dt.Month.ToString().PadLeft(2,'0');
			tempString += dt.Day.ToString().PadLeft(2,'0');
			tempString += dt.Hour.ToString().PadLeft(2,'0');
			tempString += dt.Minute.ToString().PadLeft(2,'0');
			tempString += dt.Second.ToString().PadLeft(2,'0');
			tempString += ".";

			//Ticks to string conversion should be 6 characters.
			System.DateTime dtTemp = new System.DateTime(dt.Year, 
														 dt.Month, 
														 dt.Day,
														 dt.Hour,
														 dt.Minute,
														 dt.Second,
														 0);

			// The sub-second remainder in ticks is scaled to microseconds, e.g. 1,234,567 ticks
			// times 1000 divided by 10,000 gives 123456, dropping the last tick.
			long microsec = ((dt.Ticks - dtTemp.Ticks)*((long)1000))/TimeSpan.TicksPerMillisecond;

			string strMicrosec = microsec.ToString();

			// Keeps at most six characters so the total length stays 25; shorter values are
			// left-padded with zeros on the next line.
			if(strMicrosec.Length > 6)
				strMicrosec = strMicrosec.Substring(0, 6);

			tempString += strMicrosec.PadLeft(6, '0');
			tempString += UTCString;

			return(tempString);
		}
		/// <summary>
		/// System.ComponentModel finds ShouldSerialize methods by name through reflection, so they
		/// work while private; each returns true only when the matching WMI value is present.
		/// </summary>
		private bool ShouldSerializeCreationDate()
		{
			if(IsCreationDateNull == false)
				return true;
			return false;
		}
		/// <summary>
		/// This is the check WMIValueTypeConverter relies on, through ShouldSerializeValue, to show
		/// NULL_ENUM_VALUE for a missing execution state.
		/// </summary>
		private bool ShouldSerializeExecutionState()
		{
			if(IsExecutionStateNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeHandleCount()
		{
			if(IsHandleCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeInstallDate()
		{
			if(IsInstallDateNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeKernelModeTime()
		{
			if(IsKernelModeTimeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeMaximumWorkingSetSize()
		{
			if(IsMaximumWorkingSetSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeMinimumWorkingSetSize()
		{
			if(IsMinimumWorkingSetSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeOtherOperationCount()
		{
			if(IsOtherOperationCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeOtherTransferCount()
		{
			if(IsOtherTransferCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePageFaults()
		{
			if(IsPageFaultsNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePageFileUsage()
		{
			if(IsPageFileUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeParentProcessId()
		{
			if(IsParentProcessIdNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePeakPageFileUsage()
		{
			if(IsPeakPageFileUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePeakVirtualSize()
		{
			if(IsPeakVirtualSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePeakWorkingSetSize()
		{
			if(IsPeakWorkingSetSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePriority()
		{
			if(IsPriorityNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializePrivatePageCount()
		{
			if(IsPrivatePageCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeProcessId()
		{
			if(IsProcessIdNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeQuotaNonPagedPoolUsage()
		{
			if(IsQuotaNonPagedPoolUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeQuotaPagedPoolUsage()
		{
			if(IsQuotaPagedPoolUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeQuotaPeakNonPagedPoolUsage()
		{
			if(IsQuotaPeakNonPagedPoolUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeQuotaPeakPagedPoolUsage()
		{
			if(IsQuotaPeakPagedPoolUsageNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeReadOperationCount()
		{
			if(IsReadOperationCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeReadTransferCount()
		{
			if(IsReadTransferCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeSessionId()
		{
			if(IsSessionIdNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeTerminationDate()
		{
			if(IsTerminationDateNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeThreadCount()
		{
			if(IsThreadCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeUserModeTime()
		{
			if(IsUserModeTimeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeVirtualSize()
		{
			if(IsVirtualSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeWorkingSetSize()
		{
			if(IsWorkingSetSizeNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeWriteOperationCount()
		{
			if(IsWriteOperationCountNull == false)
				return true;
			return false;
		}
		private bool ShouldSerializeWriteTransferCount()
		{
			if(IsWriteTransferCountNull == false)
				return true;
			return false;
		}

		//Commits the object to WMI
		[Browsable(true)]
		public void CommitObject()
		{
			// Put writes the bound object back to WMI; for an embedded wrapper the call does
			// nothing and reports nothing.
			if (m_isEmbedded == false)
				m_theObj.Put();
		}
		[Browsable(true)]
		public void CommitObject(System.Management.PutOptions putOptions)
		{
			// Same as CommitObject, with caller-supplied PutOptions passed to Put.
			if (m_isEmbedded == false)
				m_theObj.Put(putOptions);
		}

		private void InitObject()
		{
			// Resets the mode flags so the three-argument overload always starts from a bound,
			// auto-commit state.
			m_fAutoCommit = true;
			m_isEmbedded = false;
		}

		static string MgmtClassNameToMgmtPath(string keyHandle)
		{
			// The handle is concatenated between quotes as given, producing a relative path keyed
			// on Handle.
			return "Win32_Process.Handle=\"" + keyHandle + "\"";
		}

		private void InitObject(System.Management.ManagementScope mgmtScope,
			ManagementPath path,
			ObjectGetOptions OptionParam)
				{
			// Must run first so ManagementClassName, used inside the class check, reads the fixed
			// class name while m_theBaseObj is still unset.
			InitObject();

			// A null path skips validation entirely, which is what lets the parameterless
			// constructor build an unbound object.
			if (path != null)
			{
				if (CheckIfProperClass(mgmtScope, path, OptionParam) != true)
				{
					throw (new ArgumentException("Class name does not match."));
				}
			}

			// The object is created only after validation, and m_theBaseObj and the
			// system-properties view are pointed at it so every getter reads the same instance.
			m_theObj = new System.Management.ManagementObject(mgmtScope, path, OptionParam);
			mg_properties = new ManagementSystemProperties(m_theObj);
			m_theBaseObj = m_theObj;
		}

		//This class returns the collection of all instances of the class.
		public static ProcessCollection GetInstances()
		{
			// All overloads without EnumerationOptions end in the three-argument version, which
			// runs a SelectQuery; only the EnumerationOptions overload enumerates through the
			// class object instead.
			return GetInstances((ManagementScope)null, (string)null, (string[])null);
		}
		//This class returns the collection of all instances of the class. (Query)
		public static ProcessCollection GetInstances( string condition)
		{
			return GetInstances((ManagementScope)null, condition, (string[])null);
		}
		//This class returns the collection of all instances of the class. (selectList)
		public static ProcessCollection GetInstances( string[] selectedProperties)
		{
			return GetInstances((ManagementScope)null, (string)null, selectedProperties);
		}
		//This class returns the collection of all instances of the class. (Query and selectList)
		public static ProcessCollection GetInstances( string condition, 
                                                       string[] selectedProperties)
        {
            return GetInstances(( ManagementScope)null, condition, selectedProperties);
		}
		//This class returns the collection of all instances of the class. (EnumerationOptions)
		public static ProcessCollection GetInstances( ManagementScope mgmtScope,
                                                       EnumerationOptions enumOptions)
        {
            // Scope precedence: the argument if given, else StaticScope, else a new scope on
            // root\cimv2.
            if (mgmtScope == null)
			{
				if (statMgmtScope == null) {
					mgmtScope = new ManagementScope();
					mgmtScope.Path.NamespacePath = "root\\cimv2";
				} else
				{
					mgmtScope = statMgmtScope;
				}
		    }
            // The class path always names root\cimv2 and the fixed class name, whatever scope was
            // chosen.
            ManagementPath pathObj = new ManagementPath();
            pathObj.ClassName = m_ClassName;
            pathObj.NamespacePath = "root\\cimv2";
                System.Management.ManagementClass clsObject = new System.Management.ManagementClass(mgmtScope, pathObj, null);
            // Caller-supplied options are used unchanged; only when none are given is
            // EnsureLocatable set, so returned objects carry paths that later method calls and Put
            // can use.
            if (enumOptions == null)
            {
                enumOptions = new EnumerationOptions();
                enumOptions.EnsureLocatable = true;
            }
                // The collection is wrapped without copying; each item becomes a Win32_Process
                // only as it is enumerated or copied.
                return new ProcessCollection(clsObject.GetInstances(enumOptions));
        }

		//This class returns the collection of all instances of the class. (Query and EnumerationOptions)
		public static ProcessCollection GetInstances(ManagementScope mgmtScope,
                                                            string condition)
        {
            return GetInstances(mgmtScope, condition, (string[])null);
		}
		//This class returns the collection of all instances of the class. (Selectlist and EnumerationOptions)
		public static ProcessCollection GetInstances(ManagementScope mgmtScope,
                                                            string[] selectedProperties)
        {
            return GetInstances(mgmtScope, (string)null, selectedProperties);
		}
		//This class returns the collection of all instances of the class. (Query, Selectlist and EnumerationOptions)
		public static ProcessCollection GetInstances(ManagementScope mgmtScope,
                                                       string condition, 
                                                       string[] selectedProperties)
        {
            // Same scope precedence as the EnumerationOptions overload.
            if (mgmtScope == null)
			{
				if (statMgmtScope == null){
					mgmtScope = new ManagementScope();
					mgmtScope.Path.NamespacePath = "root\\cimv2";
				} else
				{
					mgmtScope = statMgmtScope;
				}
		    }
                // The condition becomes the query's WHERE text and selectedProperties its column
                // list; with both null every instance is returned with every property.
                System.Management.ManagementObjectSearcher ObjectSearcher = new System.Management.ManagementObjectSearcher(mgmtScope,
                                                    new SelectQuery(m_ClassName, condition, selectedProperties));
            // This overload always uses fresh options with EnsureLocatable set; a caller needing
            // other options must use the EnumerationOptions overload.
            EnumerationOptions enumOptions = new EnumerationOptions();
            enumOptions.EnsureLocatable = true;
            ObjectSearcher.Options = enumOptions;
                return new ProcessCollection(ObjectSearcher.Get());
		}

		[Browsable(true)]
        public static Win32_Process CreateInstance()
        {
            ManagementScope mgmtScope = null;
			// Unlike GetInstances, this fallback builds the scope from m_OriginatingNamespace,
			// which holds the same namespace text.
			if (statMgmtScope == null) {
           		mgmtScope = new ManagementScope();
		        mgmtScope.Path.NamespacePath = m_OriginatingNamespace;
			} else
			{
				mgmtScope = statMgmtScope;
			}
			ManagementPath mgmtPath = new ManagementPath(m_ClassName);
                System.Management.ManagementClass tmpMgmtClass = new System.Management.ManagementClass(mgmtScope, mgmtPath, null);
                // The new instance comes back as a ManagementObject, so the bound-mode constructor
                // wraps it and it can later be committed with CommitObject.
                return new Win32_Process(tmpMgmtClass.CreateInstance());
		    }

		//Deletes the managed object
		[Browsable(true)]
		public void Delete()
		{
			// Deletes the WMI object at the bound path.
			m_theObj.Delete();
		}

		/**************************************************
		* Implementing AttachDebugger method
		 *************************************************/
        public uint AttachDebugger()
        {
            // An embedded wrapper returns 0 without calling WMI, so 0 alone does not show that the
            // method ran.
            if(m_isEmbedded == false)
            {
                // The method takes no input parameters; its ReturnValue output is converted to
                // uint for the caller.
                return System.Convert.ToUInt32(m_theObj.InvokeMethod("AttachDebugger", null, null).Properties["ReturnValue"].Value);
            }
			else 
				return System.Convert.ToUInt32(0);
        }

/**************************************************
* Implementing Create method
 *************************************************/
public static uint Create(
			string CommandLine, 
			string CurrentDirectory, 
			System.Management.ManagementBaseObject ProcessStartupInformation, 
			out uint ProcessId)
{
				System.Management.ManagementBaseObject mboutParams = null;
				System.Management.ManagementPath mpath = new System.Management.ManagementPath(m_ClassName);
				// Uses StaticScope as it stands, without the new-scope fallback that GetInstances
				// and CreateInstance apply.
				System.Management.ManagementClass classObj = new System.Management.ManagementClass(statMgmtScope, mpath, null);
				// The scope's EnablePrivileges setting is saved, forced on for the call, and put
				// back after the output is read.
				bool privileged = classObj.Scope.Options.EnablePrivileges;
				classObj.Scope.Options.EnablePrivileges = true;
				mboutParams = classObj.GetMethodParameters("Create");
				mboutParams["CommandLine"] = CommandLine;
				mboutParams["CurrentDirectory"] = CurrentDirectory;
				mboutParams["ProcessStartupInformation"] = ProcessStartupInformation;
				System.Management.ManagementBaseObject outParams = 
			    	classObj.InvokeMethod("Create", mboutParams, null);

					// The new process id is read from the method's output parameters before the
					// privilege setting is restored.
					ProcessId = System.Convert.ToUInt32(outParams.Properties["ProcessId"].Value);

				// Restoring the saved value keeps the change from leaking into later calls on the
				// same scope.
				classObj.Scope.Options.EnablePrivileges = privileged;
				return System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
	}

/**************************************************
* Implementing GetOwner method
 *************************************************/
public uint GetOwner(out string Domain, out string User)
{
				if(m_isEmbedded == false)
				{
					// Same save, enable and restore sequence as Create, applied to the bound
					// object's scope.
					bool status = m_theObj.Scope.Options.EnablePrivileges;
					m_theObj.Scope.Options.EnablePrivileges = true;
					System.Management.ManagementBaseObject outParams = null;

						outParams = m_theObj.InvokeMethod("GetOwner", null, null);
						// Convert.ToString turns a null output value into an empty string.
						Domain = System.Convert.ToString(outParams.Properties["Domain"].Value);
						User = System.Convert.ToString(outParams.Properties["User"].Value);

					m_theObj.Scope.Options.EnablePrivileges = status;
					return System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
				}
				else
				{
					// Out parameters must be assigned on every path, so embedded wrappers return
					// null owner strings and 0.
					Domain = null;
					User = null;
				return System.Convert.ToUInt32(0);
				}
}

/**************************************************
* Implementing GetOwnerSid method
 *************************************************/
public uint GetOwnerSid(out string Sid)
{
				if(m_isEmbedded == false)
				{
					// Same privilege handling as GetOwner; the SID comes back as a string from the
					// output parameters.
					bool status = m_theObj.Scope.Options.EnablePrivileges;
					m_theObj.Scope.Options.EnablePrivileges = true;
					System.Management.ManagementBaseObject outParams = null;

						outParams = m_theObj.InvokeMethod("GetOwnerSid", null, null);
						Sid = System.Convert.ToString(outParams.Properties["Sid"].Value);

					m_theObj.Scope.Options.EnablePrivileges = status;
					return System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
				}
				else
				{
					Sid = null;
				return System.Convert.ToUInt32(0);
				}
}

/**************************************************
* Implementing SetPriority method
 *************************************************/
public uint SetPriority(int Priority)
{
				if(m_isEmbedded == false)
				{
					System.Management.ManagementBaseObject mboutParams = null;
					bool status = m_theObj.Scope.Options.EnablePrivileges;
					m_theObj.Scope.Options.EnablePrivileges = true;

						// The input parameter object comes from the WMI method definition, and the
						// int priority is stored in it unchanged.
						mboutParams = m_theObj.GetMethodParameters("SetPriority");
						mboutParams["Priority"] = Priority;
					System.Management.ManagementBaseObject outParams = 
						m_theObj.InvokeMethod("SetPriority", mboutParams, null);

					m_theObj.Scope.Options.EnablePrivileges = status;
					return System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
				}
				else
				{
				return System.Convert.ToUInt32(0);
				}
}
/**************************************************
* Implementing Terminate method
 *************************************************/
public uint Terminate(uint Reason)
{
				if(m_isEmbedded == false)
				{
					System.Management.ManagementBaseObject mboutParams = null;
					bool status = m_theObj.Scope.Options.EnablePrivileges;
					m_theObj.Scope.Options.EnablePrivileges = true;

						// Same pattern as SetPriority; the reason code is passed through as given
						// and the method's ReturnValue is returned.
						mboutParams = m_theObj.GetMethodParameters("Terminate");
						mboutParams["Reason"] = Reason;
					System.Management.ManagementBaseObject outParams = 
						m_theObj.InvokeMethod("Terminate", mboutParams, null);

					m_theObj.Scope.Options.EnablePrivileges = status;
					return System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
				}
				else
				{
				return System.Convert.ToUInt32(0);
				}
}

		//Helper class to correctly display the embedded properties of the object
		[TypeConverter(typeof(ExpandableObjectConverter))]
        public class ManagementSystemProperties
		{
			/// <summary>
			/// Holds the same object as the wrapper's m_theBaseObj and reads WMI system properties
			/// from it; each getter casts directly, so the boxed value must be of exactly that
			/// type.
			/// </summary>
			private ManagementBaseObject mngObj;
			public ManagementSystemProperties(ManagementBaseObject ManagedObject)
			{
				mngObj = ManagedObject;
			}
			[Browsable(true)]
			public int GENUS
			{
				get
				{
					// A direct unbox, so __GENUS must arrive as a boxed int.
					return (int)mngObj["__GENUS"];
				}
			}
			[Browsable(true)]
			public string CLASS
			{
				get
				{
					return (string)mngObj["__CLASS"];
				}
			}
			[Browsable(true)]
			public string SUPERCLASS
			{
				get
				{
					return (string)mngObj["__SUPERCLASS"];
				}
			}
			[Browsable(true)]
			public string DYNASTY
			{
				get
				{
					return (string)mngObj["__DYNASTY"];
				}
			}
			[Browsable(true)]
			public string RELPATH
			{
				get
				{
					return (string)mngObj["__RELPATH"];
				}
			}
			[Browsable(true)]
			public int PROPERTY_COUNT
			{
				get
				{
					return (int)mngObj["__PROPERTY_COUNT"];
				}
			}
			[Browsable(true)]
			public string[] DERIVATION
			{
				get
				{
					// The same array that CheckIfProperClass scans to accept derived classes.
					return (string[])mngObj["__DERIVATION"];
				}
			}
			[Browsable(true)]
			public string SERVER
			{
				get
				{
					return (string)mngObj["__SERVER"];
				}
			}
			[Browsable(true)]
			public string NAMESPACE
			{
				get
				{
					return (string)mngObj["__NAMESPACE"];
				}
			}
			[Browsable(true)]
			public string PATH
			{
				get
				{
					return (string)mngObj["__PATH"];
				}
			}
		}

		//Collection class. This is a strongly typed collection of ManagementObjects
        public class ProcessCollection : ICollection
		{
			/// <summary>
			/// The query result held without copying; Count, IsSynchronized and enumeration all
			/// delegate to it.
			/// </summary>
			private System.Management.ManagementObjectCollection colObj;
            public ProcessCollection(System.Management.ManagementObjectCollection objCollection)
			{
				colObj = objCollection;
			}
			public virtual int Count
			{
				get
				{
					return colObj.Count;
				}
			}
			public virtual bool IsSynchronized
			{
				get
				{
					return colObj.IsSynchronized;
				}
			}
			public virtual object SyncRoot
			{
				get
				{
					// Returns the wrapper itself as the lock object rather than the inner
					// collection's SyncRoot.
					return this;
				}
			}
			public virtual void CopyTo(System.Array array, int index)
			{
				// The copy first fills the array with raw objects and then wraps them. The loop
				// starts at index and stops after Count items, so only the copied slots are
				// wrapped.
				colObj.CopyTo(array, index);
				int end = index + colObj.Count;
				for ( int i=index; i < end; i++ )
				{
					// Each slot is replaced with a Win32_Process, so the target array's element
					// type must accept it, such as object[]; otherwise Array.SetValue throws
					// InvalidCastException.
					array.SetValue(new Win32_Process((System.Management.ManagementObject)array.GetValue(i)), i);
				}	
			}
			public virtual IEnumerator GetEnumerator()
			{
				// The raw enumerator is wrapped so callers iterating with foreach receive
				// Win32_Process objects.
				return new ProcessEnumerator(colObj.GetEnumerator());
			}

			//Helper class for the collection. This class will be returned in the GetEnumerator method of the Collection.
			public class ProcessEnumerator : IEnumerator
			{
				private System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumObj;
                public ProcessEnumerator(System.Management.ManagementObjectCollection.ManagementObjectEnumerator objEnum)
				{
					enumObj = objEnum;
				}
				public virtual object Current
				{
					get
					{
						// A new wrapper is built on every read of Current, so two reads at the
						// same position return different Win32_Process objects over the same
						// ManagementObject.
						return new Win32_Process((System.Management.ManagementObject)enumObj.Current);
					}
				}
				/// <summary>
				/// Movement and reset pass straight to the inner enumerator; no state is kept here.
				/// </summary>
				public virtual bool MoveNext()
				{
					return enumObj.MoveNext();
				}
				public virtual void Reset()
				{
					enumObj.Reset();
				}
			}
		}

		//Helper class for setting the ExecutionState property.
			public enum ExecutionStateValues
			{
				/// <summary>
				/// Values 0 to 9 match the numeric codes WMI reports and are what the
				/// ExecutionState getter casts to.
				/// </summary>
				Unknown0 = 0,
				Other0 = 1,
				Ready = 2,
				Running = 3,
				Blocked = 4,
				Suspended_Blocked = 5,
				Suspended_Ready = 6,
				Terminated = 7,
				Stopped = 8,
				Growing = 9,
				/// <summary>
				/// Not a WMI code; the ExecutionState getter returns it for a missing value, and
				/// WMIValueTypeConverter shows its name for a missing value.
				/// </summary>
				NULL_ENUM_VALUE = 10,
			}

		//Helper class for Numeric datatype properties in WMI which require special treatment during Put and Get.
		//e.g. UI16, UI32, UI64 and Boolean

		public class WMIValueTypeConverter : TypeConverter
		{
			/// <summary>
			/// Converter for the property's own type, to which every operation except ConvertTo is
			/// forwarded.
			/// </summary>
			private TypeConverter baseConverter;
			private Type baseType;

			/// <summary>
			/// ComponentModel passes the property's type when building the converter named in a
			/// TypeConverter attribute, e.g. uint for HandleCount or the enum type for
			/// ExecutionState.
			/// </summary>
			public WMIValueTypeConverter(Type inBaseType)
			{
				baseConverter = TypeDescriptor.GetConverter(inBaseType);
				baseType = inBaseType;
			}

			/// <summary>
			/// This and the members down to GetStandardValuesSupported forward to the base
			/// converter unchanged, so only display through ConvertTo differs from the default.
			/// </summary>
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
			{
				return baseConverter.CanConvertFrom(context, srcType);
			}

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				return baseConverter.CanConvertTo(context, destinationType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				return baseConverter.ConvertFrom(context, culture, value);
			}

			public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary dictionary)
			{
				return baseConverter.CreateInstance(context, dictionary);
			}

			public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
			{
				return baseConverter.GetCreateInstanceSupported(context);
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributeVar)
			{
				return baseConverter.GetProperties(context, value, attributeVar);
			}

			public override bool GetPropertiesSupported(ITypeDescriptorContext context)
			{
				return baseConverter.GetPropertiesSupported(context);
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return baseConverter.GetStandardValues(context);
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return baseConverter.GetStandardValuesExclusive(context);
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return baseConverter.GetStandardValuesSupported(context);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// Enum-typed properties such as ExecutionState take this branch.
				if(baseType.BaseType == typeof(System.Enum))
				{
					// A value already of the target type is returned untouched.
					if((value != null) && (value.GetType() == destinationType))
						return value;

					// ShouldSerializeValue calls the private ShouldSerializeX method, so a missing
					// value is shown by the name NULL_ENUM_VALUE.
					if ((value == null) && (context != null) && 
							(context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
					{
						return "NULL_ENUM_VALUE";
					}

					return baseConverter.ConvertTo(context, culture, value, destinationType);
				}

				// Boolean properties take this branch and show an empty string when their value is
				// missing.
				if((baseType == typeof(bool)) && (baseType.BaseType == typeof(System.ValueType)))
				{
					if ((value == null) && (context != null) && 
							(context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
					{
						return "";
					}
					return baseConverter.ConvertTo(context, culture, value, destinationType);
				}

				// Every other type, such as uint, ulong and DateTime, shows an empty string when
				// the WMI value is missing, instead of the 0 or DateTime.MinValue that the getter
				// returns.
				if ((context != null) && 
							(context.PropertyDescriptor.ShouldSerializeValue(context.Instance) == false))
					return "";

				return baseConverter.ConvertTo(context, culture, value, destinationType);
			}

		}
	}
}
