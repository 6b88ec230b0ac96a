/*
 * Holds the agent version given by the caller and this computer's SID, looked up from Active
 * Directory through a provider and cached in a field.
 */
using System.Threading;
using Obrotro.Diagnostics.ADSupport;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.LoggerService.Client
{
    internal sealed class VdaInformation
    {
        private readonly TraceModule Log;
        private string _computerSid;

        public string VdaSid { get; }

        public string VdaVersion { get; }

        public VdaInformation(string vdaVersion, TraceModule logger)
        {
            Log = logger;
            VdaVersion = vdaVersion;
            // The SID is resolved once here; when no AD provider is available it stays null and
            // VdaSid becomes an empty string.
            VdaSid = ComputerSid ?? string.Empty;
        }

        public string ComputerSid
        {
            get
            {
                if (_computerSid == null)
                {
                    using (var adProvider = ADSupport.ADSupport.CreateProvider(Log))
                    {
                        if (adProvider != null)
                        {
                            // CompareExchange stores the SID only while the field is still null,
                            // so when two threads race, the first stored value is kept.
                            Interlocked.CompareExchange(ref _computerSid,
                                adProvider.FindThisComputerSid().ToString(),
                                null);

                            Log.TraceInformation("Computer SID from AD: {0}", _computerSid);
                        }
                    }
                }

                Log.TraceInformation("Returning computer sid in vdainformation {0}", _computerSid);
                return _computerSid;
            }
            private set
            {
                Interlocked.Exchange(ref _computerSid, value);
            }
        }
    }
}
