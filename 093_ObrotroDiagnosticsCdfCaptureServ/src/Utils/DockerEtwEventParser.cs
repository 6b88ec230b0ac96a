/*
 * Delivers Docker ETW events from a TraceEvent source to a handler. Each subscription to CdfRecord
 * registers a new DockerTraceEvent template that wraps the handler, and removal unregisters it by
 * handler, event id 0 and DockerTraceEvent.ProviderGuid. EnumerateTemplates is empty, so no
 * templates are announced through enumeration.
 */
using System;
using Microsoft.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    internal sealed class DockerEtwEventParser : TraceEventParser
    {
        public DockerEtwEventParser(TraceEventSource source)
            : base(source,
            false
        )
        {
        }

        public event Action<DockerTraceEvent> CdfRecord
        {
            add
            {
                source.RegisterEventTemplate(new DockerTraceEvent(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, 0, DockerTraceEvent.ProviderGuid);
            }
        }

        protected override void EnumerateTemplates(Func<string, string, EventFilterResponse> eventsToObserve, Action<TraceEvent> callback)
        {
        }

        protected override string GetProviderName()
        {
            return "DockerEtw";
        }
    }
}
