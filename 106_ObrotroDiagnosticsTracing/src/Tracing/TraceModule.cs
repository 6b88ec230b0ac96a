using System;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// The trace module under this namespace; all its behaviour is Obrotro.Diagnostics.TraceModule's.
    /// </summary>
    public class TraceModule : Obrotro.Diagnostics.TraceModule
    {
        public TraceModule(string name)
            : base(name)
        {
        }

        public TraceModule(string name, Func<string, string, string> settingGetter)
            : base(name, settingGetter)
        {
        }
    }

    /// <summary>
    /// Base of a class holding a product's named modules as static fields; the module of the class
    /// itself is the first one its installer's [TraceModule] attribute names.
    /// </summary>
    public abstract class TraceModule<TInstaller> : TraceModule where TInstaller : TraceModuleInstaller
    {
        protected TraceModule()
            : base(TraceModuleInstaller.GetModules(typeof(TInstaller))[0].ModuleName)
        {
        }
    }

    /// <summary>Names a trace module that a TraceModuleInstaller registers; a null Guid is made from the name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TraceModuleAttribute : Attribute
    {
        public TraceModuleAttribute(string moduleName, string moduleGuid = null)
        {
            ModuleName = moduleName;
            ModuleGuid = moduleGuid;
        }

        public string ModuleName { get; }

        public string ModuleGuid { get; }
    }
}
