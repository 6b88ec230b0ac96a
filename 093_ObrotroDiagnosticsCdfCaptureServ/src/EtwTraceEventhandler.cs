/*
 * Receives ETW trace events and routes them to a local CSV trace handler and, when configured, to
 * a Splunk sender. The constructor chooses the CSV handler, which may be wrapped in a sorting
 * handler, and collects identifiers and static metadata from the registry. It builds the Splunk
 * sender from the first source that yields one: a DPAPI-protected registry blob, then the
 * SplunkConfig registry key, then app settings; it also sets the process-wide default web proxy.
 * OnHandleTraceEvent filters CDF and Docker provider events per module and converts events from
 * other providers into new CDF records, numbering CSV records from the shared _traceNumber
 * counter. Dispose and FlushSortingHandler drain the sender and the sorting heap.
 */
namespace Obrotro.Diagnostics.CdfCaptureService
{
    using Obrotro.Diagnostics.CdfCaptureService.Tracing;
    using Obrotro.Diagnostics.CdfCaptureService.Utils;
    using Obrotro.Diagnostics.Tracing;
    using Microsoft.Diagnostics.Tracing;
    using Microsoft.Win32;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;

    /// <summary>
    /// Dispose must run to flush buffered Splunk data and the sorting heap. After it runs, the
    /// sender field is null, so any later event takes the CSV-only path.
    /// </summary>
    internal sealed class EtwTraceEventhandler : IEtwTraceEventHandler, IDisposable
    {
        /// <summary>
        /// Owning service. Its SiteId selects which registry locations are read, and its
        /// CaptureSession counts errors for every CDF and Docker event.
        /// </summary>
        private readonly CdfCaptureService _cdfCaptureService;
        /// <summary>
        /// Either the CsvProvider passed in or a CdfTraceRecordSortingHandler wrapping it.
        /// FlushSortingHandler casts it back to the sorting type, which is valid only while
        /// _sortingHeapEnabled is true.
        /// </summary>
        private readonly ICdfCaptureTraceRecordHandler _csvProvider;
        /// <summary>
        /// Per-module filters keyed by ModuleName. A module without an entry is never forwarded by
        /// MatchSplunkFilter.
        /// </summary>
        private readonly Dictionary<string, CdfFilter> _splunkFiltersByName;
        /// <summary>
        /// Per-module filters for records that carry *Event metadata. A module without an entry
        /// passes.
        /// </summary>
        private readonly Dictionary<string, CdfFilter> _splunkEventFiltersByName;
        /// <summary>
        /// Null when no configuration source produced a sender, or after Dispose. Every routing
        /// decision branches on it, and it is not readonly so that Dispose can swap it out with
        /// Interlocked.Exchange.
        /// </summary>
        private SplunkSender _splunkSender;
        /// <summary>
        /// Next sequence number handed out while the sorting heap is off. It starts at 1, is
        /// post-incremented for each CSV record numbered here, and is reset to 1 by
        /// FlushSortingHandler.
        /// </summary>
        private long _traceNumber = 1;
        /// <summary>
        /// Pairs added to each Splunk record that lacks the key. Keys compare case-insensitively,
        /// so a SplunkMetadata registry value named customerid replaces the CustomerId entry
        /// instead of adding a second one.
        /// </summary>
        private readonly Dictionary<string, string> _staticMetadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set only in the constructor, when the sorting handler is installed. It decides whether
        /// records are cloned or numbered here, and how FlushSortingHandler behaves.
        /// </summary>
        private readonly bool _sortingHeapEnabled = false;

        public bool IsSplunkInitialized
        {
            // False when no configuration source produced a sender, and again after Dispose clears
            // it.
            get { return this._splunkSender != null; }
        }

        /// <summary>
        /// Read in the constructor on Connector or DDC sites and by
        /// RefreshDdcControlPlaneAndTenantIds. It is the first DPAPI purpose string when the Splunk
        /// and Azure blobs are decrypted.
        /// </summary>
        public string TenantIdValue { get; private set; }

        /// <summary>
        /// Passed as the DPAPI primary purpose when decrypting. It stays null on sites other than
        /// Connector and DDC.
        /// </summary>
        public string ControlPlaneIdValue { get; private set; }

        /// <summary>
        /// Assigned only on Connector sites, from the AgentFoundation CustomerName value.
        /// </summary>
        public string CustomerIdValue { get; }

        public string SasTokenValue { get; }

        /// <summary>
        /// Works in a fixed order. It first chooses the CSV handler, then reads identifiers and
        /// static metadata, builds the Splunk sender from the first source that works, and finally
        /// applies the app-setting and capture-config overrides and the web proxy. Everything after
        /// the CSV handler choice sits inside one catch-all, so a failure there leaves the handler
        /// running with whatever Splunk state had been reached, possibly none.
        /// </summary>
        public EtwTraceEventhandler(CdfCaptureService cdfCaptureService, CsvProvider cvsProvider, CdfCaptureConfig cdfCaptureConfig, Dictionary<string, CdfFilter> splunkFiltersByName, Dictionary<string, CdfFilter> splunkEventFiltersByName)
        {
            this._cdfCaptureService = cdfCaptureService;
            this._splunkFiltersByName = splunkFiltersByName;
            this._splunkEventFiltersByName = splunkEventFiltersByName;

            // Only an explicit true enables the sorting heap path. Any other value keeps the plain
            // CSV provider.
            if (cdfCaptureConfig.DockerEtwEnabled == true)
            {
                int sortSize;
                // A missing or non-numeric CsvSession.SortingHeapSize falls back to 1000.
                if (!int.TryParse(ConfigurationManager.AppSettings["CsvSession.SortingHeapSize"], out sortSize))
                {
                    sortSize = 1000;
                }

                // A size of 2 or more installs the sorting handler, with the size passed as its
                // sort size. A value of 1, 0 or a negative number keeps the plain provider, so a
                // configured 500 enables sorting while 1 disables it.
                if (sortSize > 1)
                {
                    Log.Default.TraceInformation("EtwTraceEventhandler.Ctor - DockerEtwEnabled = true, CsvSession.SortingHeapSize = {0}", sortSize);
                    this._csvProvider = new CdfTraceRecordSortingHandler(cvsProvider, sortSize, 1L);
                    this._sortingHeapEnabled = true;
                }
                else
                {
                    Log.Default.TraceInformation("EtwTraceEventhandler.Ctor - DockerEtwEnabled = true, SortingHeap DISABLED because CsvSession.SortingHeapSize is less than 1 ({0})", sortSize);
                    this._csvProvider = cvsProvider;
                }
            }
            else
            {
                Log.Default.TraceInformation("EtwTraceEventhandler.Ctor - DockerEtwEnabled = false");
                this._csvProvider = cvsProvider;
            }
            // A missing UseCcAgentLogger setting counts as true, and only an explicit false turns
            // it off. It is used only on Connector sites, when choosing between the local log file
            // and the HTTP collector.
            var useAgentLogger = (cdfCaptureConfig.UseCcAgentLogger == null) || (cdfCaptureConfig.UseCcAgentLogger == true);

            try
            {
                // The Connector site reads the XaXdCloudProxy and AgentFoundation keys and the DDC
                // site reads the Config key. Any other site reads neither, so the identifiers stay
                // null.
                var isConnector = this._cdfCaptureService.SiteId == CdfCaptureService.SiteIds.Connector;
                var isDdc = this._cdfCaptureService.SiteId == CdfCaptureService.SiteIds.DDC;
                Log.Default.TraceVerbose("EtwTraceEventhandler.ctor - SiteId = {0}", this._cdfCaptureService.SiteId);

                if (isConnector)
                {
                    // Read ControlPlaneId, TenantId, etc. from registry
                    this.ControlPlaneIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy", @"ControlPlaneId", null) as string;
                    this.TenantIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy", @"TenantId", null) as string;
                    this.CustomerIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\CloudServices\AgentFoundation", @"CustomerName", null) as string;
                }
                else if (isDdc)
                {
                    // Read ControlPlaneId, TenantId, etc. from registry
                    this.ControlPlaneIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Config", @"ControlPlaneId", null) as string;
                    this.TenantIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Config", @"TenantId", null) as string;
                }

                Log.Default.TraceVerbose("EtwTraceEventhandler.ctor - [ControlPlaneIdValue='{0}', TenantIdValue='{1}', isDdc={2}, isConnector={3}]", this.ControlPlaneIdValue, this.TenantIdValue, isDdc, isConnector);

                // Only non-empty identifiers become static metadata, so a Splunk record never
                // carries a blank DDC:ControlPlaneId, DDC:TenantId or CustomerId.
                if (!string.IsNullOrEmpty(this.ControlPlaneIdValue))
                {
                    this._staticMetadata["DDC:ControlPlaneId"] = this.ControlPlaneIdValue;
                }
                if (!string.IsNullOrEmpty(this.TenantIdValue))
                {
                    this._staticMetadata["DDC:TenantId"] = this.TenantIdValue;
                }

                if (!string.IsNullOrEmpty(this.CustomerIdValue))
                {
                    this._staticMetadata["CustomerId"] = this.CustomerIdValue;
                }

                // Values under SplunkMetadata are copied last and replace earlier entries with the
                // same name. A value that is not a string, such as a DWORD, is stored as null
                // because of the as-cast.
                using (var splunkMetadataKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\CdfCaptureService\SplunkMetadata", RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (splunkMetadataKey != null)
                    {
                        foreach (var valueName in splunkMetadataKey.GetValueNames())
                        {
                            this._staticMetadata[valueName] = splunkMetadataKey.GetValue(valueName, string.Empty) as string;
                        }
                    }
                }

                // The encrypted blob is read only on Connector and DDC sites. It is always taken
                // from the XaXdCloudProxy key, even on DDC.
                if (isConnector || isDdc)
                {
                    var dataBin = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy", @"SplunkConfig", null) as byte[];
                    if (dataBin != null)
                    {
                        SplunkConfig splunkConfig;
                        try
                        {
                            var edgeNumber = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\CloudServices\AgentFoundation", @"EdgeServerId", null) as string;
                            // The DPAPI purposes must match those used when the blob was
                            // protected. They are TenantId alone, or TenantId followed by
                            // EdgeServerId when that value exists.
                            var entropyStrings = edgeNumber != null ? new[] { this.TenantIdValue, edgeNumber } : new[] { this.TenantIdValue };
                            using (var dataStream = new MemoryStream(Unprotect(this.ControlPlaneIdValue, entropyStrings, dataBin)))
                            {
                                splunkConfig = (SplunkConfig)new DataContractJsonSerializer(typeof(SplunkConfig)).ReadObject(dataStream);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unable to obtain/decrypt encrypted Splunk config
                            // Use data will default empty strings in sender config
                            splunkConfig = new SplunkConfig();
                            Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Ctor - Unable to obtain SplunkConfig. Error: {0}", ex);
                        }

                        // Local log folder under the common application data directory. The file
                        // sender is chosen only if this folder already exists; it is not created
                        // here.
                        var outputFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Obrotro\WorkspaceCloud\Logs\Plugins\CdfCaptureService");

                        // If it is cloud and it's configured to use agent logger OR we didn't receive a token, send Splunk data to local file.
                        if (isConnector && (useAgentLogger || string.IsNullOrWhiteSpace(splunkConfig.Token)) && Directory.Exists(outputFolderPath))
                        {
                            // When the folder is missing, or on a DDC site, control falls to the
                            // token check below. With no token there either, no sender is built
                            // here and the fallback sources that follow are tried.
                            this._splunkSender = SplunkSender.GetInstance(splunkConfig.Index, Path.Combine(outputFolderPath, @"CdfCaptureService.log"), true, Log.Default);
                            Log.Default.TraceInformation("EtwTraceEventhandler.ctor - Using encrypted parameters: OutputFolder={0}", this._splunkSender.OutputFile);
                        }
                        else if (!string.IsNullOrWhiteSpace(splunkConfig.Token))
                        {
                            // new Uri throws if Host is empty or malformed. That happens before
                            // assignment, so the outer catch logs it and Splunk stays disabled.
                            this._splunkSender = SplunkSender.GetInstance(splunkConfig.Index, splunkConfig.Token, new Uri(splunkConfig.Host), Log.Default);
                            Log.Default.TraceInformation("EtwTraceEventhandler.ctor - Using encrypted parameters: HostUrl={0}, Index={1}", this._splunkSender.HttpEventCollectorUri, this._splunkSender.SplunkIndex);
                        }
                    }
                }

                // Only the registry-key and app-settings paths assign these; the encrypted-config
                // path never does. A value still null later triggers the built-in defaults.
                string sourceType = null;
                string version = null;

                if (this._splunkSender == null)
                {
                    // Second source, tried only when the encrypted blob produced no sender.
                    using (var splunkConfigKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\CdfCaptureService\SplunkConfig", RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (splunkConfigKey != null)
                        {
                            var index = splunkConfigKey.GetValue("Index", string.Empty) as string;
                            var token = splunkConfigKey.GetValue("Token", string.Empty) as string;
                            var hostUrl = splunkConfigKey.GetValue("HostUrl", string.Empty) as string;
                            sourceType = splunkConfigKey.GetValue("SourceType", string.Empty) as string;
                            version = splunkConfigKey.GetValue("Version", string.Empty) as string;

                            // Both Token and HostUrl are required, while Index is passed as read,
                            // even when it is empty. SourceType and Version are applied only when
                            // they are non-empty.
                            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(hostUrl))
                            {
                                this._splunkSender = SplunkSender.GetInstance(index, token, new Uri(hostUrl), Log.Default);
                                if (!string.IsNullOrEmpty(sourceType))
                                {
                                    this._splunkSender.SourceType = sourceType;
                                }
                                if (!string.IsNullOrEmpty(version))
                                {
                                    this._splunkSender.Version = version;
                                }
                                Log.Default.TraceInformation("EtwTraceEventhandler.ctor - Using SplunkConfig registry key: HostUrl={0}, Index={1}", hostUrl, index);
                            }
                            else
                            {
                                Log.Default.TraceError("EtwTraceEventhandler.ctor - SplunkConfig registry key has incomplete data");
                            }
                        }
                    }
                }

                // Last source: app settings. Missing keys read as null, and sourceType and version
                // are overwritten here even if the registry key had set them.
                if (this._splunkSender == null)
                {
                    var index = ConfigurationManager.AppSettings["SplunkSender.Default.Index"];
                    var token = ConfigurationManager.AppSettings["SplunkSender.Default.Token"];
                    var hostUrl = ConfigurationManager.AppSettings["SplunkSender.Default.HostUrl"];
                    sourceType = ConfigurationManager.AppSettings["SplunkSender.Default.SourceType"];
                    version = ConfigurationManager.AppSettings["SplunkSender.Default.Version"];

                    if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(hostUrl))
                    {
                        this._splunkSender = SplunkSender.GetInstance(index, token, new Uri(hostUrl), Log.Default);
                        if (!string.IsNullOrEmpty(sourceType))
                        {
                            this._splunkSender.SourceType = sourceType;
                        }
                        if (!string.IsNullOrEmpty(version))
                        {
                            this._splunkSender.Version = version;
                        }
                        Log.Default.TraceInformation("EtwTraceEventhandler.ctor - Using AppConfig SplunkSender.Default configuration : HostUrl={0}, Index={1}", hostUrl, index);
                    }
                    else
                    {
                        Log.Default.TraceInformation("EtwTraceEventhandler.ctor - No SplunkSender config data was found. Splunk forwarding will be disabled.");
                    }
                }

                // The overrides below apply whichever source built the sender.
                if (this._splunkSender != null)
                {
                    // Override Splunk sender parameters
                    var sAutoFlushIntervalSeconds = ConfigurationManager.AppSettings["SplunkSender.Default.AutoFlushIntervalSeconds"];
                    int autoFlushIntervalSeconds;
                    if (!string.IsNullOrWhiteSpace(sAutoFlushIntervalSeconds) && int.TryParse(sAutoFlushIntervalSeconds, out autoFlushIntervalSeconds))
                    {
                        // Out-of-range values are clamped to 60 rather than rejected: 0 and 120
                        // both give a 60-second interval, while 15 gives 15 seconds. An unparsable
                        // value leaves the sender's own interval, which is logged either way.
                        if (autoFlushIntervalSeconds < 1 || autoFlushIntervalSeconds > 60)
                        {
                            autoFlushIntervalSeconds = 60;
                        }
                        this._splunkSender.AutoFlushInterval = TimeSpan.FromSeconds(autoFlushIntervalSeconds);
                    }
                    Log.Default.TraceInformation("Splunk sender AutoFlushIntervalSeconds: {0}", this._splunkSender.AutoFlushInterval.TotalSeconds);

                    // Override Splunk sender parameters
                    var sMaxMessageCharLength = ConfigurationManager.AppSettings["CsvSession.Splunk.MaxMessageCharLength"];
                    int maxMessageCharLength;
                    // Each of the three length limits is applied only when its setting parses as
                    // an integer. No range check is made here.
                    if (int.TryParse(sMaxMessageCharLength, out maxMessageCharLength))
                    {
                        this._splunkSender.MaxMessageCharLength = maxMessageCharLength;
                        Log.Default.TraceInformation("Splunk sender MaxMessageCharLength: {0}", this._splunkSender.MaxMessageCharLength);
                    }

                    var sMaxEventCharLength = ConfigurationManager.AppSettings["CsvSession.Splunk.MaxEventCharLength"];
                    int maxEventCharLength;
                    if (int.TryParse(sMaxEventCharLength, out maxEventCharLength))
                    {
                        this._splunkSender.MaxEventCharLength = maxEventCharLength;
                        Log.Default.TraceInformation("Splunk sender MaxEventCharLength: {0}", this._splunkSender.MaxEventCharLength);
                    }

                    var sMaxBatchCharLength = ConfigurationManager.AppSettings["CsvSession.Splunk.MaxBatchCharLength"];
                    int maxBatchCharLength;
                    if (int.TryParse(sMaxBatchCharLength, out maxBatchCharLength))
                    {
                        this._splunkSender.MaxBatchCharLength = maxBatchCharLength;
                        Log.Default.TraceInformation("Splunk sender MaxBatchCharLength: {0}", this._splunkSender.MaxBatchCharLength);
                    }

                    // Default source type override, use "*.ETW" for ETW traces
                    if (sourceType == null)
                    {
                        this._splunkSender.SourceType = @"XaXd:CdfCapture";
                    }
                    if (version == null)
                    {
                        // Falls back to the version string of the executing assembly.
                        this._splunkSender.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }

                    // A SplunkVersion in the capture config wins over every earlier version
                    // source, because it is applied last.
                    if (!string.IsNullOrEmpty(cdfCaptureConfig.SplunkVersion))
                    {
                        this._splunkSender.Version = cdfCaptureConfig.SplunkVersion;
                    }

                    if (!string.IsNullOrEmpty(cdfCaptureConfig.SplunkPropertiesWrapper))
                    {
                        this._splunkSender.PropertiesWrapper = cdfCaptureConfig.SplunkPropertiesWrapper;
                    }

                    if ((cdfCaptureConfig.SplunkPropertiesWrapperExclude != null) && (cdfCaptureConfig.SplunkPropertiesWrapperExclude.Length > 0))
                    {
                        this._splunkSender.PropertiesWrapperExclude = cdfCaptureConfig.SplunkPropertiesWrapperExclude;
                    }

                    // TraceNumber is always excluded from Splunk output, and configured exclusions
                    // are appended after it. Except also drops duplicates, so a configured list of
                    // TraceNumber, Pid, Pid yields TraceNumber, Pid.
                    this._splunkSender.ExcludedProperties = new string[] { "TraceNumber" };
                    if ((cdfCaptureConfig.SplunkExcludedProperties != null) && (cdfCaptureConfig.SplunkExcludedProperties.Length > 0))
                    {
                        this._splunkSender.ExcludedProperties = this._splunkSender.ExcludedProperties.Concat(cdfCaptureConfig.SplunkExcludedProperties.Except(this._splunkSender.ExcludedProperties));
                    }

                    // A null SplunkEmbedJsonAlways leaves the sender's own default in place.
                    if (cdfCaptureConfig.SplunkEmbedJsonAlways.HasValue)
                    {
                        this._splunkSender.EmbedJsonAlways = cdfCaptureConfig.SplunkEmbedJsonAlways.Value;
                    }

                    // Runs only when a sender exists, and changes WebRequest.DefaultWebProxy for
                    // the whole process.
                    ConfigWebProxy();
                }
            }
            catch (Exception ex)
            {
                // Catch everything to ensure that the CdfCaptureService continues running
                // even if there was a problem configuring the Splunk forward (should not happen)
                try
                {
                    Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Ctor - Error: {0}", ex);
                    InMemoryTracing.Flush(2);
                }
                catch { }
            }
        }

        /// <summary>
        /// Re-reads both identifiers from the Config key, whatever the site, so that later
        /// TryGetAzureConfig calls decrypt with current values. The copies already placed in
        /// _staticMetadata are not updated.
        /// </summary>
        public void RefreshDdcControlPlaneAndTenantIds()
        {
            ControlPlaneIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Config", @"ControlPlaneId", null) as string;
            TenantIdValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Config", @"TenantId", null) as string;
        }

        /// <summary>
        /// Decrypts the AzureConfig blob with the same DPAPI purposes as the Splunk blob, then
        /// deserializes it from JSON. It returns null when the registry value is absent, and also
        /// when reading, decrypting or deserializing throws; in that case the error is logged.
        /// </summary>
        public AzureConfig TryGetAzureConfig()
        {
            var dataBin = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\XaXdCloudProxy", @"AzureConfig", null) as byte[];
            if (dataBin != null)
            {
                try
                {
                    var edgeNumber = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\CloudServices\AgentFoundation", @"EdgeServerId", null) as string;
                    var entropyStrings = edgeNumber != null ? new[] { this.TenantIdValue, edgeNumber } : new[] { this.TenantIdValue };
                    using (var dataStream = new MemoryStream(Unprotect(this.ControlPlaneIdValue, entropyStrings, dataBin)))
                    {
                        return (AzureConfig)new DataContractJsonSerializer(typeof(AzureConfig)).ReadObject(dataStream);
                    }
                }
                catch (Exception ex)
                {
                    // Unable to obtain/decrypt encrypted Azure config
                    Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Ctor - Unable to obtain AzureConfig. Error: {0}", ex);
                }
            }
            return null;
        }
        
        /// <summary>
        /// DPAPI exists on Windows only; kept in its own method so that elsewhere the type is not
        /// needed to run the callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static byte[] Unprotect(string controlPlaneId, string[] entropyStrings, byte[] dataBin)
        {
            // The application name and all purposes together form the DPAPI entropy. Unprotect
            // throws when they differ from those used to protect the data, and callers turn that
            // into a logged failure.
            return new DpapiDataProtector("CdfCaptureService", controlPlaneId, entropyStrings).Unprotect(dataBin);
        }

        /// <summary>
        /// Sets the process-wide WebRequest.DefaultWebProxy. A missing or unparsable
        /// CsvSession.UseDefaultWebProxy counts as true. When it is off, an empty WebProxy with no
        /// address is installed, so connections go direct; when it is on, the WinHttp proxy is kept
        /// unless it would leave HTTPS traffic unproxied.
        /// </summary>
        private static void ConfigWebProxy()
        {
            bool useWebProxy;
            if (!bool.TryParse(ConfigurationManager.AppSettings["CsvSession.UseDefaultWebProxy"], out useWebProxy))
            {
                // Default to 'true'
                useWebProxy = true;
            }

            Log.Default.TraceInformation("EtwTraceEventhandler.ConfigWebProxy - CsvSession.UseDefaultWebProxy={0}", useWebProxy);

            // Set current WebProxy to default Windows protocol stack proxy configuration
            WebRequest.DefaultWebProxy = Obrotro.Networking.WebSocket.Core.WinHttp.GetWebProxy();
            Log.Default.TraceInformation("EtwTraceEventhandler.ConfigWebProxy - {0} WinHttp configured WebProxy: [{1}]",
                                         useWebProxy ? "USING" : "IGNORING",
                                         WebRequest.DefaultWebProxy);

            if (useWebProxy)
            {
                // These URIs serve only as arguments to GetProxy; no request is sent to them.
                var testHttpUri = new Uri(@"http://test.uri.com/");
                var testHttpsUri = new Uri(@"https://test.uri.com/");

                // This code forces creation of a DefaultWebProxy. If the proxy does not
                // redirect the test HTTPS request, an empty WebProxy is used instead.
                TestWebProxy(testHttpUri);
                // GetProxy returns the target URI itself when no proxy applies, so a match means
                // HTTPS would go direct, and the WinHttp proxy is replaced with an empty one. The
                // HTTP probe result is only logged.
                if (TestWebProxy(testHttpsUri))
                {
                    WebRequest.DefaultWebProxy = new WebProxy();
                }
            }
            else
            {
                WebRequest.DefaultWebProxy = new WebProxy();
            }
        }

        /// <summary>
        /// Returns true when the current default proxy hands back the test URI unchanged, comparing
        /// absolute URIs case-insensitively. It throws if DefaultWebProxy is null, and
        /// ConfigWebProxy assigns it just before calling this.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool TestWebProxy(Uri testUri)
        {
            var webProxy = WebRequest.DefaultWebProxy.GetProxy(testUri);

            Log.Default.TraceInformation("EtwTraceEventhandle.TestWebProxy - WebRequest.DefaultWebProxy.GetProxy(\"{0}\") returns: \"{1}\"",
                                              testUri.AbsoluteUri,
                                              webProxy.AbsoluteUri);

            return webProxy.AbsoluteUri.Equals(testUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Forwarding rule for ordinary records. A record passes only if its module has a filter,
        /// its class bits overlap the filter's class mask, and its level is not above the filter's
        /// level. For example, a filter with level 3 passes records at levels 3 and below and
        /// rejects level 4.
        /// </summary>
        private bool MatchSplunkFilter(ICdfTraceRecord cdfTraceRecord)
        {
            CdfFilter level;
            if (!this._splunkFiltersByName.TryGetValue(cdfTraceRecord.ModuleName, out level))
            {
                // No filter specified for the module named
                return false;
            }
            else
            {
                if ((cdfTraceRecord.Class & level.Class) == 0)
                {
                    // The trace record class bit-and the filter class results in no matching class
                    return false;
                }
                else
                {
                    if (cdfTraceRecord.Level > level.Level)
                    {
                        // The trace record level has a larger value (e.g. -verbose vs. -info)
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same class and level test as MatchSplunkFilter, for records with *Event
        /// metadata. The difference is that a module without a filter passes instead of failing.
        /// </summary>
        private bool MatchSplunkEventFilter(ICdfTraceRecord cdfTraceRecord)
        {
            CdfFilter level;
            if (!this._splunkEventFiltersByName.TryGetValue(cdfTraceRecord.ModuleName, out level))
            {
                // No filter specified for the module named
                return true;
            }
            else
            {
                if ((cdfTraceRecord.Class & level.Class) == 0)
                {
                    // The trace record class bit-and the filter class results in no matching class
                    return false;
                }
                else
                {
                    if (cdfTraceRecord.Level > level.Level)
                    {
                        // The trace record level has a larger value (e.g. -verbose vs. -info)
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Entry point for each ETW event. CDF and Docker provider events are treated as
        /// ICdfTraceRecord and routed by the Splunk filters. Events from other providers become a
        /// new CdfTraceRecord, which is always written to CSV and optionally forwarded. Every
        /// exception is caught, so one bad event cannot stop the capture.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void OnHandleTraceEvent(TraceEvent traceEvent)
        {
            try
            {
                if (traceEvent.ProviderGuid.Equals(CdfNetTraceEvent.ProviderGuid) || traceEvent.ProviderGuid.Equals(DockerTraceEvent.ProviderGuid))
                {
                    // Relies on events from these two providers implementing ICdfTraceRecord. If
                    // one did not, the InvalidCastException would be logged by the catch below.
                    var cdfTraceRecord = (ICdfTraceRecord) traceEvent;

                    // Count Errors and Warnings in session object
                    this._cdfCaptureService.CaptureSession.CountErrors(cdfTraceRecord);

                    // Without a sender, every CDF record goes to CSV. With the sorting heap on,
                    // the handler gets a clone and no number is assigned here; otherwise the live
                    // record takes the next _traceNumber.
                    if (this._splunkSender == null)
                    {
                        if (this._sortingHeapEnabled)
                        {
                            cdfTraceRecord = cdfTraceRecord.Clone();
                        }
                        else
                        {
                            // Keep tacking trace number
                            cdfTraceRecord.TraceNumber = this._traceNumber++;
                        }

                        // Send Cdf record to local CSV file
                        this._csvProvider.OnHandleRecord(cdfTraceRecord);
                    }
                    else
                    {
                        string ev;
                        // A *Event metadata entry marks the record as an event. Its value also
                        // controls CSV output, and NoCDF suppresses it.
                        var matchEvent = cdfTraceRecord.Metadata.TryGetValue(@"*Event", out ev);

                        // Either test can send the record to Splunk: an event that passes its
                        // event filter, or any record that passes the module filter. A record that
                        // matches neither goes to CSV in the else branch.
                        if ((matchEvent && MatchSplunkEventFilter(cdfTraceRecord)) || MatchSplunkFilter(cdfTraceRecord))
                        {
                            // Make a copy of the record with Splunk send specific metadata
                            // because we don't want to modify the CDF record and have it sent
                            // to the CDF file logs
                            var splunkTraceRecord = new CdfTraceRecord(cdfTraceRecord);
                            // Edits the copy's underlying dictionary directly, so the original
                            // record's metadata is untouched.
                            var metadata = ((IHaveMetadataDictionary)splunkTraceRecord.Metadata).GetDictionary();

                            // On this Splunk path only events reach the CSV file. A forwarded
                            // record without *Event is not written locally, and neither is an
                            // event whose value is NoCDF.
                            if (matchEvent)
                            {
                                if (!"NoCDF".Equals(ev, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The copy is already a new object, so it is passed on without
                                    // cloning even when the sorting heap is on.
                                    if (!this._sortingHeapEnabled)
                                    {
                                        // Keep tacking trace number
                                        splunkTraceRecord.TraceNumber = this._traceNumber++;
                                    }

                                    // Send CDF record to local CSV file
                                    this._csvProvider.OnHandleRecord(splunkTraceRecord);
                                }
                                // Removed so the marker is not sent to Splunk. This happens after
                                // the CSV handler has received the same object.
                                metadata.Remove(@"*Event");
                            }

                            // Add our static metadata
                            foreach (var kvp in this._staticMetadata)
                            {
                                // Record metadata wins over static metadata: a key already present
                                // keeps its value.
                                if (!metadata.ContainsKey(kvp.Key))
                                {
                                    metadata.Add(kvp.Key, kvp.Value);
                                }
                            }
                            this._splunkSender.Send(splunkTraceRecord);
                        }
                        else
                        {
                            // Records that are not forwarded get the same CSV handling as when no
                            // sender exists.
                            if (this._sortingHeapEnabled)
                            {
                                cdfTraceRecord = cdfTraceRecord.Clone();
                            }
                            else
                            {
                                // Keep tacking trace number
                                cdfTraceRecord.TraceNumber = this._traceNumber++;
                            }

                            // Send Cdf record to local CSV file
                            this._csvProvider.OnHandleRecord(cdfTraceRecord);
                        }
                    }
                }
                else
                {
                    // The event ID, name, task, task name and every payload value are added to tc
                    // as strings.
                    var tc = new TC(false);
                    tc.Add("EventID",traceEvent.ID.ToString());
                    tc.Add("EventName", traceEvent.EventName);
                    tc.Add("Task", traceEvent.Task.ToString());
                    tc.Add("TaskName", traceEvent.TaskName);

                    // Import all of the event data to a dictionary
                    var nameSet = new HashSet<string>();
                    for (var indexName = 0; indexName < traceEvent.PayloadNames.Length; indexName++)
                    {
                        var payloadName = traceEvent.PayloadNames[indexName];
                        // nameSet records payload names so that static metadata does not repeat a
                        // payload field with the same name. The check is case-sensitive, and the
                        // fixed keys EventID, EventName, Task and TaskName are not in it.
                        nameSet.Add(payloadName);
                        tc.Add(payloadName, traceEvent.PayloadValue(indexName).ToString());
                    }

                    // With the sorting heap on, the record is numbered 0 here. Otherwise it takes
                    // the next counter value; for example, it gets 42 and the counter moves to 43.
                    var traceNumber = !this._sortingHeapEnabled ? this._traceNumber++ : 0;

                    // tc.ToString() is evaluated now, so the string given to the CSV record holds
                    // only the event fields and payload. Static metadata and the header fields
                    // added below reach Splunk but not the CSV file. The ETW level becomes a CDF
                    // class through CdfClassFromTraceEventLevel.
                    var cdfTraceRecord = new CdfTraceRecord(traceNumber, traceEvent.TimeStamp, 0, traceEvent.ProcessID, traceEvent.ThreadID,
                                                            traceEvent.ProcessorNumber, traceEvent.ProviderName, CdfClassFromTraceEventLevel(traceEvent.Level), 0,
                                                            traceEvent.FormattedMessage, null, null, 0, tc.ToString());

                    // Add our static metadata
                    foreach (var kvp in this._staticMetadata)
                    {
                        if (!nameSet.Contains(kvp.Key))
                        {
                            tc.Add(kvp.Key, kvp.Value);
                        }
                    }

                    // Send Cdf record to local CSV file
                    this._csvProvider.OnHandleRecord(cdfTraceRecord);


                    // Every such event has already gone to CSV before this point. Forwarding uses
                    // the same module filter as CDF records, looked up by the new record's
                    // ModuleName. Only forwarded events get the extra ETW header fields, and each
                    // one carries the XaXd:CdfCapture.ETW source type instead of the sender
                    // default.
                    if (this._splunkSender != null && MatchSplunkFilter(cdfTraceRecord))
                    {
                        tc.Add(@"ActivityID", traceEvent.ActivityID.ToString())
                          .Add(@"EventIndex", traceEvent.EventIndex.ToString())
                          .Add(@"Channel", traceEvent.Channel.ToString())
                          .Add(@"Source", traceEvent.Source.ToString())
                          .Add(@"Level", traceEvent.Level.ToString())
                          .Add(@"Opcode", traceEvent.Opcode.ToString())
                          .Add(@"OpcodeName", traceEvent.OpcodeName)
                          .Add(@"Keywords", traceEvent.Keywords.ToString())
                          .Add(@"ProcessID", traceEvent.ProcessID.ToString(CultureInfo.InvariantCulture))
                          .Add(@"ThreadID", traceEvent.ThreadID.ToString(CultureInfo.InvariantCulture))
                          .Add(@"ProcessorNumber", traceEvent.ProcessorNumber.ToString(CultureInfo.InvariantCulture));

                        var splunkTraceRecord = new SplunkTrace(traceEvent.TimeStamp, traceEvent.ProviderName, tc, traceEvent.FormattedMessage) { SourceType = @"XaXd:CdfCapture.ETW" };

                        this._splunkSender.Send(splunkTraceRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                // A NullReferenceException raised while CaptureSession is null is dropped
                // silently. Any other exception is logged and the in-memory trace flushed, inside
                // a try of its own so that a failure while logging is swallowed too.
                if ((this._cdfCaptureService.CaptureSession == null) && (ex is NullReferenceException))
                {
                    // Ignore if CaptureSession is null (CdfCaptureService probably being disposed)
                }
                else
                {
                    // Catch everything to ensure that the CdfCaptureService continues running
                    // even if there was a problem sending a trace event line (should not happen)
                    try
                    {
                        Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.OnHandleTraceEvent - Error: {0}", ex);
                        InMemoryTracing.Flush(2);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Always, Critical and Error become Error; Warning and Verbose keep their names;
        /// Informational, or any value not listed, becomes Information. For example, level 4 and an
        /// out-of-range level 9 both give Information.
        /// </summary>
        private static CdfClass CdfClassFromTraceEventLevel(TraceEventLevel level)
        {
            switch (level)
            {
                case TraceEventLevel.Always: // 0
                case TraceEventLevel.Critical: // 1
                case TraceEventLevel.Error: // 2
                    return CdfClass.Error;

                case TraceEventLevel.Warning: // 3
                    return CdfClass.Warning;

                case TraceEventLevel.Verbose: // 5
                    return CdfClass.Verbose;

                default:    // 4 Info
                    return CdfClass.Information;
            }
        }


        /// <summary>
        /// Clears the sender first, then flushes the sorting heap, with a separate catch for each
        /// step so a failure in one does not skip the next. Afterwards IsSplunkInitialized is
        /// false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Dispose()
        {
            // Flush & dispose Splunk sender
            if (this._splunkSender != null)
            {
                // Interlocked.Exchange hands the sender to exactly one caller, so repeated or
                // concurrent Dispose calls flush and dispose it at most once.
                var tempSplunkSender = System.Threading.Interlocked.Exchange(ref this._splunkSender, null);
                if (tempSplunkSender != null)
                {
                    try
                    {
                        tempSplunkSender.Flush();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Dispose - Error: {0}", ex);
                            InMemoryTracing.Flush(2);
                        }
                        catch { }
                    }
                    // Tried apart from Flush, so the sender is still disposed when the final flush
                    // throws.
                    try
                    {
                        tempSplunkSender.Dispose();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Dispose - Error: {0}", ex);
                            InMemoryTracing.Flush(2);
                        }
                        catch { }
                    }
                }
            }

            // Flush sorting heap if enabled
            try
            {
                // Runs even when no sender existed. With sorting off, it only resets the trace
                // counter.
                this.FlushSortingHandler();
            }
            catch (Exception ex)
            {
                // Catch everything to ensure that the CdfCaptureService continues running
                try
                {
                    Log.Default.TraceError("CdfCaptureService.EtwTraceEventhandler.Dispose - Error: {0}", ex);
                    InMemoryTracing.Flush(2);
                }
                catch { }
            }
        }

        /// <summary>
        /// Does nothing when no sender exists or after Dispose.
        /// </summary>
        public void FlushSplunk()
        {
            if (this._splunkSender != null)
            {
                this._splunkSender.Flush();
            }
        }

        /// <summary>
        /// Flushes Sorting CSV provider heap and returns last message timestamp.
        /// </summary>
        public long FlushSortingHandler()
        {
            // With sorting on, returns what the sorting handler's Flush reports. With sorting off,
            // returns the next unused trace number and restarts numbering at 1: after records
            // numbered 1 to 3 it returns 4.
            long lastTimeStamp;
            if (this._sortingHeapEnabled)
            {
                lastTimeStamp = ((CdfTraceRecordSortingHandler)this._csvProvider).Flush(1L);
            }
            else
            {
                lastTimeStamp = this._traceNumber;
                this._traceNumber = 1;
            }
            return lastTimeStamp;
        }
    }
}
