/*
 * Defines the serialized shape of the capture configuration: top-level optional flags and strings
 * plus a list of per-provider settings, each with a capture filter and two optional further
 * filters. Unset optional members are dropped on write, and TraceProviderSetting keeps a non-null
 * capture filter after reading. CdfFilter serializes itself by hand as a Class name string and a
 * Level integer, and falls back to defaults when entries are missing or malformed. Two small
 * contracts hold connection settings (index, token, host) and a SAS token.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Obrotro.Diagnostics.CdfCaptureService.Utils;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    /// <summary>
    /// Optional members are nullable or reference types with EmitDefaultValue off, so an unset
    /// value is left out when written and reads back as null, letting a reader tell "absent" apart
    /// from false.
    /// </summary>
    [DataContract]
    sealed class CdfCaptureConfig
    {
        [DataMember(EmitDefaultValue = false)]
        public string Version;

        [DataMember(EmitDefaultValue = false)]
        public bool? SplunkEnabled;

        [DataMember(EmitDefaultValue = false)]
        public string SplunkVersion;

        [DataMember(EmitDefaultValue = false)]
        public string SplunkPropertiesWrapper;

        [DataMember(EmitDefaultValue = false)]
        public string[] SplunkPropertiesWrapperExclude;

        [DataMember(EmitDefaultValue = false)]
        public string[] SplunkExcludedProperties;

        [DataMember(EmitDefaultValue = false)]
        public bool? SplunkEmbedJsonAlways;

        [DataMember(EmitDefaultValue = false)]
        public bool? UseCcAgentLogger;

        [DataMember(EmitDefaultValue = false)]
        public bool? DockerEtwEnabled;

        [DataMember(EmitDefaultValue = false)]
        public bool? NeedRegGuids;

        [DataMember]
        public TraceProviderSetting[] Providers;

        /// <summary>
        /// NeedRegGuids is not a parameter and stays null, so it is omitted when an instance built
        /// here is serialized.
        /// </summary>
        public CdfCaptureConfig(string version, bool splunkEnabled, string splunkVersion, string splunkPropertiesWrapper, string[] splunkPropertiesWrapperExclude, string[] splunkExcludedProperties, bool splunkEmbedJsonAlways, bool useCcAgentLogger, bool dockerEtwEnabled, TraceProviderSetting[] providers)
        {
            Version = version;
            SplunkEnabled = splunkEnabled;
            SplunkVersion = splunkVersion;
            SplunkPropertiesWrapper = splunkPropertiesWrapper;
            SplunkPropertiesWrapperExclude = splunkPropertiesWrapperExclude;
            SplunkExcludedProperties = splunkExcludedProperties;
            SplunkEmbedJsonAlways = splunkEmbedJsonAlways;
            UseCcAgentLogger = useCcAgentLogger;
            DockerEtwEnabled = dockerEtwEnabled;
            Providers = providers;
        }
    }

    [DataContract]
    sealed class TraceProviderSetting
    {
        [DataMember]
        public string Name;

        [DataMember(EmitDefaultValue = false)]
        public string Guid;

        [DataMember]
        public bool Capture;

        [DataMember]
        public CdfFilter CaptureFilter = new CdfFilter();

        [DataMember(EmitDefaultValue = false)]
        public CdfFilter SplunkFilter;

        [DataMember(EmitDefaultValue = false)]
        public CdfFilter SplunkEventFilter;

        /// <summary>
        /// DataContractSerializer creates objects without running constructors or field
        /// initializers, so this resets CaptureFilter to the default filter before members are
        /// read; input that omits CaptureFilter still ends up with a non-null filter.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            CaptureFilter = new CdfFilter();
        }
    }


    [Serializable]
    sealed class CdfFilter : ISerializable
    {
        public CdfClass Class;

        public int Level;

        /// <summary>
        /// The default filter is Class -1 and Level 255; the deserializing constructor falls back
        /// to the same values.
        /// </summary>
        public CdfFilter()
        {
            Class = (CdfClass)(-1);
            Level = 255;
        }

        public CdfFilter(CdfClass cdfClass, int level)
        {
            Class = cdfClass;
            Level = level;
        }

        /// <summary>
        /// A missing Class entry makes GetString throw, which is swallowed and keeps -1. A string
        /// that is present but does not parse leaves Class at the enum's zero value, because
        /// Enum.TryParse resets its out argument on failure.
        /// </summary>
        private CdfFilter(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            Class = (CdfClass)(-1);
            try
            {
                Enum.TryParse(info.GetString("Class"), out Class);
            }
            catch
            {
            }
            try
            {
                // A missing or non-integer Level falls back to 255.
                Level = info.GetInt32("Level");
            }
            catch
            {
                Level = 255;
            }
        }
        
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            // Class is written as its member name, or as its number when no member matches;
            // (CdfClass)(-1) is written as "-1", which Enum.TryParse in the constructor above
            // accepts, so the default filter round-trips.
            info.AddValue("Class", Class.ToString());
            info.AddValue("Level", Level);
        }
    }

    [DataContract]
    sealed class SplunkConfig
    {
        [DataMember]
        public string Index { get; set; }
        [DataMember]
        public string Token { get; set; }
        [DataMember]
        public string Host { get; set; }
    }

    [DataContract]
    sealed class AzureConfig
    {
        [DataMember]
        public string sasToken { get; set; }
    }
}
