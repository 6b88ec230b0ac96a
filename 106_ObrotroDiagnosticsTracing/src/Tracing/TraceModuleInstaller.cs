/*
 * Registers trace modules in the machine registry on install and removes them on uninstall. Both
 * passes take the [TraceModule] attributes of the concrete installer (GetType()) and write each
 * module name as a value whose data is its Guid from TraceModule.GuidFor.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// Registers the modules named by the subclass's [TraceModule] attributes (name = Guid under
    /// HKLM\SOFTWARE\Obrotro\Tracing\Modules), where capture tools find them.
    /// </summary>
    public class TraceModuleInstaller : Installer
    {
        internal const string ModulesKey = @"SOFTWARE\Obrotro\Tracing\Modules";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // CreateSubKey opens the key or creates it when absent.
            using (var key = Registry.LocalMachine.CreateSubKey(ModulesKey))
            {
                foreach (var module in GetModules(GetType()))
                {
                    // A name given twice is simply overwritten; "D" writes the hyphenated 32-digit
                    // form.
                    key.SetValue(module.ModuleName, TraceModule.GuidFor(module.ModuleName, module.ModuleGuid).ToString("D"));
                }
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            using (var key = Registry.LocalMachine.OpenSubKey(ModulesKey, true))
            {
                // No key means nothing was registered, so there is nothing to delete.
                if (key == null) return;
                foreach (var module in GetModules(GetType()))
                {
                    // false makes a missing value no error.
                    key.DeleteValue(module.ModuleName, false);
                }
            }
        }

        internal static TraceModuleAttribute[] GetModules(Type installerType)
        {
            // inherit is false, so attributes on base installer classes are not included; the
            // array is empty when there are none.
            return (TraceModuleAttribute[])installerType.GetCustomAttributes(typeof(TraceModuleAttribute), false);
        }
    }
}
