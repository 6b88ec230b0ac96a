using System;

namespace Obrotro.Diagnostics
{
    /// <summary>
    /// Names the module and Guid of a TraceModule subclass; Trace and TraceRecorder write under them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class TracingModuleAttribute : Attribute
    {
        public TracingModuleAttribute(string moduleName, string moduleGuid)
        {
            ModuleName = moduleName;
            ModuleGuid = moduleGuid;
        }

        public TracingModuleAttribute(string moduleName, string moduleGuid, string providerGuid)
            : this(moduleName, moduleGuid)
        {
            ProviderGuid = providerGuid;
        }

        public string ModuleName { get; }

        public string ModuleGuid { get; }

        public string ProviderGuid { get; }
    }
}
