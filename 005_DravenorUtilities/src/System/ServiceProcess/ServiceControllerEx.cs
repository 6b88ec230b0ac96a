using System;
using System.Management;
using System.ServiceProcess;
using Dravenor.Utilities.Utils;

namespace System.ServiceProcess
{
    /// <summary>
    /// Contains a description of the service (not available in the base class)
    /// and also full control over config settings (also not available in the base class)
    /// by using WMI (via Win32_Service)
    /// </summary>
    public class ServiceControllerEx : ServiceController
    {
        private ManagementScope _externalScope;

        /// <summary>
        /// With no service name given, it targets the local machine. ServiceName stays null, so
        /// StartupType reads Unknown and setting it does nothing.
        /// </summary>
        public ServiceControllerEx()
        {
            MachineName = Environment.MachineName;
        }

        public ServiceControllerEx(string name) : base(name)
        {
        }

        public ServiceControllerEx(string name, string machineName) : base(name, machineName)
        {
        }

        public ServiceControllerEx(string name, string machineName, ManagementScope externalScope) : base(name, machineName)
        {
            _externalScope = externalScope;
        }

        /// <summary>
        /// Gets a free form description of the service (or null if none set)
        /// </summary>
        public string Description
        {
            get
            {
                // A new WMI object is built on every read, so the value reflects the service's
                // current configuration.
                ManagementObject wmiService = GetServiceObject();
                return wmiService["Description"] == null ? null : wmiService["Description"].ToString();
            }
        }

        /// <summary>
        /// Holds info from the Win32_Service WMI class
        /// </summary>
        /// <returns>ManagementObject which can be queried or set</returns>
        private ManagementObject GetServiceObject()
        {
            // The scope is built once and then reused. A scope passed to the constructor takes
            // precedence over the machine name.
            if (_externalScope == null)
            {
                _externalScope = new ManagementScope(string.Format("\\\\{0}\\root\\CIMV2", MachineName));
            }
            var objPath = new ManagementPath("Win32_Service.Name='" + ServiceName + "'");
            return new ManagementObject(_externalScope, objPath, new ObjectGetOptions());
        }

        /// <summary>
        /// Obtains or sets the way the service is started
        /// </summary>
        public StartupStatus StartupType
        {
            get
            {
                if (ServiceName == null)
                {
                    return StartupStatus.Unknown;
                }
                else
                {
                    // WMI reports automatic start as "Auto", which does not match the enum name,
                    // so it is mapped by hand. Other values, such as "Manual" and "Disabled", are
                    // parsed by name.
                    string status = GetServiceObject()["StartMode"].ToString();
                    if (status.ToLower() == "Auto".ToLower())
                    {
                        return StartupStatus.Automatic;
                    }
                    else
                    {
                        return EnumHelper.Parse<StartupStatus>(status);
                    }
                }
            }
            set
            {
                // Only Automatic, Manual and Disabled can be written. Unknown throws before
                // anything reaches WMI.
                if (value.ToString() != "Automatic" && value.ToString() != "Manual" && value.ToString() != "Disabled")
                {
                    throw new Exception("Not Supported");
                }
                // A controller with no service name ignores the assignment.
                if (ServiceName == null)
                {
                    return;
                }
                else
                {
                    ManagementObject wmiService = GetServiceObject();
                    // The enum name is passed directly as the ChangeStartMode argument, so these
                    // names must stay in step with the strings WMI accepts.
                    wmiService.InvokeMethod("ChangeStartMode", new object[] { value.ToString() });
                }
            }
        }

        public string UserName
        {
            set
            {
                var wmiService = GetServiceObject();
                // Parameters of Change that are left null keep their current values, so only the
                // account is changed here.
                var svcparms = wmiService.GetMethodParameters("Change");
                svcparms["StartName"] = value;
                wmiService.InvokeMethod("Change", svcparms, null);
            }
        }

        public string Password
        {
            set
            {
                var wmiService = GetServiceObject();
                var svcparms = wmiService.GetMethodParameters("Change");
                // Only the password is set. The logon account is left as it is.
                svcparms["StartPassword"] = value;
                wmiService.InvokeMethod("Change", svcparms, null);
            }
        }

        /// <summary>
        /// Possible startup options
        /// </summary>
        public enum StartupStatus
        {
            Automatic = 0,
            Manual = 1,
            Disabled = 2,
            Unknown = 3
        }
    }
}
