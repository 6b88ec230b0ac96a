using System;
using System.Configuration;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// Makes a module's trace provider. The type is the setting "TraceProvider.{module}.Type", else
    /// ProviderType (app setting "TraceProvider.Type" until set): CsvProvider, LogFileProvider or
    /// ConsoleProvider by name; any other string is handed to ExternalProviderLoader, or failing
    /// that loaded as a type name. No type gives no provider.
    /// </summary>
    public static class TraceProviderFactory
    {
        private static string s_providerType;
        private static bool s_providerTypeSet;

        public static string ProviderType
        {
            get { return s_providerTypeSet ? s_providerType : ConfigurationManager.AppSettings["TraceProvider.Type"]; }
            set
            {
                s_providerType = value;
                s_providerTypeSet = true;
            }
        }

        /// <summary>(providerType, moduleName) => provider.</summary>
        public static Func<string, string, ITraceProvider> ExternalProviderLoader { get; set; }

        /// <summary>The default setting getter: the app setting named key.</summary>
        public static string SettingGetter(string context, string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static ITraceProvider Create(string moduleName, Func<string, string, string> settingGetter = null)
        {
            var getter = settingGetter ?? SettingGetter;
            var providerType = getter(moduleName, "TraceProvider." + moduleName + ".Type") ?? ProviderType;
            if (String.IsNullOrEmpty(providerType)) return null;
            switch (providerType)
            {
                case nameof(CsvProvider):
                    return CsvProvider.Create(moduleName, settingGetter: getter);
                case nameof(LogFileProvider):
                    return LogFileProvider.Create(moduleName, settingGetter: getter);
                case nameof(ConsoleProvider):
                    return new ConsoleProvider();
            }
            var loader = ExternalProviderLoader;
            if (loader != null) return loader(providerType, moduleName);
            var type = Type.GetType(providerType, false);
            return type != null ? (ITraceProvider)Activator.CreateInstance(type) : null;
        }
    }
}
