/*
 * Builds the capture service's list of trace providers by merging TraceProviders.json and
 * TraceProviders.new.json, both read from the executable's directory, with provider GUIDs read
 * from the registry. The constructor runs ReadTraceProvidersJson once and keeps its return value
 * and three out dictionaries in readonly fields, so nothing changes after construction. Each named
 * provider is resolved to a GUID, class and level as a TraceProviderInfo, and Splunk filters are
 * collected for captured providers. When no provider is named, capture falls back to every
 * registry module, or to the logging module alone. The method may rewrite TraceProviders.json with
 * the resolved GUIDs so later starts can skip the registry read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    internal sealed class TraceProvidersInfo
    {
        public TraceProvidersInfo()
        {
            CdfCaptureConfig = ReadTraceProvidersJson(
                out SplunkFiltersByName,
                out SplunkEventFiltersByName,
                out TraceProviderInfosByName);
        }

        public readonly CdfCaptureConfig CdfCaptureConfig;

        /// <summary>
        /// Keyed by provider name with ordinal, case-sensitive comparison, as are the other two
        /// dictionaries. Filled only when SplunkEnabled is true and the provider's Capture flag is
        /// set.
        /// </summary>
        public readonly Dictionary<string, CdfFilter> SplunkFiltersByName;

        public readonly Dictionary<string, CdfFilter> SplunkEventFiltersByName;

        /// <summary>
        /// Holds what capture should enable, including a "DockerEtw" entry when DockerEtwEnabled is
        /// true. When no provider is configured, it holds registry-wide or fallback entries
        /// instead.
        /// </summary>
        public readonly Dictionary<string, TraceProviderInfo> TraceProviderInfosByName;

        private static CdfCaptureConfig ReadTraceProvidersJson(out Dictionary<string, CdfFilter> outSplunkFiltersByName,
            out Dictionary<string, CdfFilter> outSplunkEventFiltersByName,
            out Dictionary<string, TraceProviderInfo> outTraceProviderInfosByName)
        {
            var splunkFiltersByName = new Dictionary<string, CdfFilter>(StringComparer.Ordinal);
            var splunkEventFiltersByName = new Dictionary<string, CdfFilter>(StringComparer.Ordinal);

            var jsonSerializer = new DataContractJsonSerializer(typeof(CdfCaptureConfig));
            // The path is resolved next to the assembly that contains Program, not from the
            // current working directory.
            var captureConfigFile = new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "TraceProviders.json"));

            CdfCaptureConfig cdfCaptureConfig;
            // A missing file gives a built-in default config rather than an error. A malformed
            // file throws from ReadObject, which is not caught here.
            if (captureConfigFile.Exists)
            {
                using (var stream = File.OpenRead(captureConfigFile.FullName))
                {
                    cdfCaptureConfig = (CdfCaptureConfig)jsonSerializer.ReadObject(stream);
                }
            }
            else
            {
                cdfCaptureConfig = new CdfCaptureConfig
                (
                    "1.0", false, null, null, null, null, false, true, false, null
                );
            }

            // read additional trace providers from file TraceProviders.new.json
            var providerSettingsByName = new Dictionary<string, TraceProviderSetting>(StringComparer.Ordinal);
            var newProvidersFile = new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "TraceProviders.new.json"));
            // A zero-length TraceProviders.new.json is skipped as if absent, so an empty
            // placeholder file does no harm.
            if (newProvidersFile.Exists && newProvidersFile.Length > 0)
            {
                CdfCaptureConfig newProvidersCdfCaptureConfig = null;
                using (var stream = File.OpenRead(newProvidersFile.FullName))
                {
                    newProvidersCdfCaptureConfig = (CdfCaptureConfig)jsonSerializer.ReadObject(stream);
                }
                // Each scalar from the new file overrides the main file's value only when it is
                // non-null; a null means "not set" and keeps the main value.
                if (newProvidersCdfCaptureConfig.Version != null)
                {
                    cdfCaptureConfig.Version = newProvidersCdfCaptureConfig.Version;
                }
                if (newProvidersCdfCaptureConfig.SplunkEnabled != null)
                {
                    cdfCaptureConfig.SplunkEnabled = newProvidersCdfCaptureConfig.SplunkEnabled;
                }
                if (newProvidersCdfCaptureConfig.UseCcAgentLogger != null)
                {
                    cdfCaptureConfig.UseCcAgentLogger = newProvidersCdfCaptureConfig.UseCcAgentLogger;
                }
                if (newProvidersCdfCaptureConfig.DockerEtwEnabled != null)
                {
                    cdfCaptureConfig.DockerEtwEnabled = newProvidersCdfCaptureConfig.DockerEtwEnabled;
                }
                if (newProvidersCdfCaptureConfig.Providers != null)
                {
                    // New-file providers are entered first, so on a duplicate name the new file's
                    // entry wins and the same-named main entry is ignored at the loop below.
                    // Entries with a null Name are dropped.
                    foreach (var providerSetting in newProvidersCdfCaptureConfig.Providers)
                    {
                        if (providerSetting.Name != null && !providerSettingsByName.ContainsKey(providerSetting.Name))
                        {
                            providerSettingsByName.Add(providerSetting.Name, providerSetting);
                        }
                    }
                }
            }
            if (cdfCaptureConfig.Providers != null)
            {
                foreach (var providerSetting in cdfCaptureConfig.Providers)
                {
                    if (providerSetting.Name != null && !providerSettingsByName.ContainsKey(providerSetting.Name))
                    {
                        providerSettingsByName.Add(providerSetting.Name, providerSetting);
                    }
                }
            }

            var traceProviderInfosByName = new Dictionary<string, TraceProviderInfo>(StringComparer.Ordinal);
            IDictionary<string, string> guidStringsByName = null;
            // The registry is read when NeedRegGuids is null or true, or when no provider is named
            // at all. For example, NeedRegGuids false with three providers skips it, while
            // NeedRegGuids false with zero providers still reads it to drive the fallback below.
            if (cdfCaptureConfig.NeedRegGuids != false || providerSettingsByName.Count == 0)
            {
                try
                {
                    guidStringsByName = CdfCapture.GetAllTraceModulesFromRegistry();
                }
                catch (System.Security.SecurityException ex)
                {
                    Tracing.Log.Default.TraceError(new TC(151, "ReadTraceProvidersJson", "C:\\tc\\work\\b04f2232c79479fb\\Cloud\\CdfCaptureService\\Components\\CdfCaptureService\\TraceProvidersInfo.cs"),
                        "Failed to read trace modules from registry. Error: {0}", ex);
                }
            }

            // DockerEtwEnabled is nullable, so null counts as disabled.
            if (cdfCaptureConfig.DockerEtwEnabled == true)
            {
                traceProviderInfosByName["DockerEtw"] = new TraceProviderInfo
                (
                    Utils.DockerTraceEvent.ProviderGuid,
                    cdfClass: CdfClass.MaxClass,
                    level: CdfLevel.MaxLevel
                );
            }

            if (providerSettingsByName.Count > 0)
            {
                // A null SplunkEnabled counts as false, so no filters are collected.
                var doAddFilters = (cdfCaptureConfig.SplunkEnabled == true);
                foreach (var providerSetting in providerSettingsByName.Values)
                {
                    if (providerSetting.Guid != null)
                    {
                        Guid guid;
                        if (Guid.TryParse(providerSetting.Guid, out guid))
                        {
                            traceProviderInfosByName.Add(providerSetting.Name, new TraceProviderInfo
                            (
                                guid,
                                cdfClass: providerSetting.CaptureFilter.Class,
                                level: providerSetting.CaptureFilter.Level
                            ));
                        }
                        else
                        {
                            // An unparsable GUID is cleared so the next block resolves the
                            // provider as if no GUID had been given. The cleared value is then
                            // also refilled on write-back, because the IsNullOrEmpty check sees it
                            // as missing.
                            providerSetting.Guid = null;
                        }
                    }
                    if (providerSetting.Guid == null)
                    {
                        string providerGuidString;
                        Guid guid;
                        // Resolution order is the registry entry with this exact name whose value
                        // parses, otherwise a GUID computed from the name by
                        // Rfc4122.GenerateGuidFromName. For example, provider "Foo" with no Guid
                        // and no registry data gets the name-computed GUID.
                        if (guidStringsByName == null || !guidStringsByName.TryGetValue(providerSetting.Name, out providerGuidString) || !Guid.TryParse(providerGuidString, out guid))
                        {
                            guid = Rfc4122.GenerateGuidFromName(providerSetting.Name);
                        }
                        traceProviderInfosByName.Add(providerSetting.Name, new TraceProviderInfo
                        (
                            guid,
                            cdfClass: providerSetting.CaptureFilter.Class,
                            level: providerSetting.CaptureFilter.Level
                        ));
                    }
                    // A provider with Capture false still gets a TraceProviderInfo above; only its
                    // Splunk filters are left out.
                    if (doAddFilters && providerSetting.Capture)
                    {
                        if (providerSetting.SplunkFilter != null)
                        {
                            splunkFiltersByName.Add(providerSetting.Name, providerSetting.SplunkFilter);
                        }
                        if (providerSetting.SplunkEventFilter != null)
                        {
                            splunkEventFiltersByName.Add(providerSetting.Name, providerSetting.SplunkEventFilter);
                        }
                    }
                }
            }
            else if (guidStringsByName != null && guidStringsByName.Count > 0)
            {
                // Every registry entry whose value parses is captured at maximum class and level;
                // unparsable entries are skipped silently. The count in the warning therefore
                // covers only parsed entries, plus DockerEtw when that is enabled.
                foreach (var kvp in guidStringsByName)
                {
                    Guid guid;
                    if (Guid.TryParse(kvp.Value, out guid))
                    {
                        traceProviderInfosByName.Add(kvp.Key, new TraceProviderInfo
                        (
                            guid,
                            cdfClass: CdfClass.MaxClass,
                            level: CdfLevel.MaxLevel
                        ));
                    }
                }
                Tracing.Log.Default.TraceWarning(new TC(215, "ReadTraceProvidersJson", "C:\\tc\\work\\b04f2232c79479fb\\Cloud\\CdfCaptureService\\Components\\CdfCaptureService\\TraceProvidersInfo.cs"),
                    "TraceProviders.json and TraceProviders.new.json have no providers. Will capture all {0} providers from the registry.", traceProviderInfosByName.Count);
            }
            else
            {
                Tracing.Log.Default.TraceWarning(new TC(219, "ReadTraceProvidersJson", "C:\\tc\\work\\b04f2232c79479fb\\Cloud\\CdfCaptureService\\Components\\CdfCaptureService\\TraceProvidersInfo.cs"),
                    "TraceProviders.json and TraceProviders.new.json have no providers, and there are no providers from the registry.");
                // Last resort: the service's own logging module is captured at maximum class and
                // level, so this branch never leaves the dictionary empty.
                traceProviderInfosByName[Tracing.Log.CdfModuleName] = new TraceProviderInfo
                (
                    Guid.Parse(Tracing.Log.CdfModuleGuid),
                    cdfClass: CdfClass.MaxClass,
                    level: CdfLevel.MaxLevel
                );
            }

            // store the provider guids read from the registry back to the json file
            if (guidStringsByName != null && cdfCaptureConfig.NeedRegGuids != false)
            {
                // Write-back runs only after a successful registry read with NeedRegGuids not set
                // to false, and that includes a missing TraceProviders.json. Setting the flag
                // false before serializing means the rewritten file skips the registry read on
                // later starts, as long as it still names providers.
                cdfCaptureConfig.NeedRegGuids = false;
                if (cdfCaptureConfig.Providers != null)
                {
                    // set Guid and CaptureFilter nodes for provider settings loaded from config
                    foreach (var providerSetting in cdfCaptureConfig.Providers)
                    {
                        TraceProviderInfo providerInfo;
                        // Only providers from the main file are updated and written back;
                        // providers that appear only in the new file are not added. On a duplicate
                        // name, the resolved values come from the new file's entry.
                        if (providerSetting.Name != null && traceProviderInfosByName.TryGetValue(providerSetting.Name, out providerInfo))
                        {
                            // A non-empty Guid is kept as written, but CaptureFilter is always
                            // replaced with the resolved class and level.
                            if (string.IsNullOrEmpty(providerSetting.Guid))
                            {
                                providerSetting.Guid = providerInfo.Guid.ToString();
                            }
                            providerSetting.CaptureFilter = new CdfFilter
                            (
                                providerInfo.Class,
                                providerInfo.Level
                            );
                        }
                    }
                }

                using (var memoryStream = new MemoryStream())
                {
                    // The config is serialized into memory first so JsonTextFormatter can
                    // re-indent it by 2 before anything touches the file.
                    jsonSerializer.WriteObject(memoryStream, cdfCaptureConfig);
                    memoryStream.Position = 0;

                    using (var jsonStreamReader = new StreamReader(memoryStream, System.Text.Encoding.ASCII, detectEncodingFromByteOrderMarks: false))
                    {
                        var json = Networking.WebSocket.Core.JsonTextFormatter.Format(jsonStreamReader.ReadToEnd(),
                            2);
                        // The write overwrites TraceProviders.json, or creates it if it was
                        // absent, as UTF-8 without a byte-order mark. Invalid characters throw
                        // instead of being replaced.
                        using (var writer = new StreamWriter(captureConfigFile.FullName,
                            append: false, encoding: new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true),
                            bufferSize: 4096))
                        {
                            writer.Write(json);
                        }
                    }
                }
            }

            // The out values are assigned only here, so any exception earlier makes the
            // constructor fail without partial results.
            outSplunkFiltersByName = splunkFiltersByName;
            outSplunkEventFiltersByName = splunkEventFiltersByName;
            outTraceProviderInfosByName = traceProviderInfosByName;

            return cdfCaptureConfig;
        }
    }

    /// <summary>
    /// An immutable GUID, class and level for one provider. Omitted arguments default to
    /// CdfClass.MaxClass and level 255.
    /// </summary>
    internal sealed class TraceProviderInfo
    {
        public TraceProviderInfo(Guid guid,
            CdfClass cdfClass = CdfClass.MaxClass,
            int level = 255)
        {
            Guid = guid;
            Class = cdfClass;
            Level = level;
        }

        public readonly Guid Guid;

        public readonly CdfClass Class;

        public readonly int Level;
    }
}
