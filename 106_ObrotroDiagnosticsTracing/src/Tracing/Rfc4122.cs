using System;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>Name-based (RFC 4122 version 5) Guids.</summary>
    public static class Rfc4122
    {
        /// <summary>The Guid a trace module of this name gets when none is given.</summary>
        public static Guid GenerateGuidFromName(string name)
        {
            return Obrotro.Diagnostics.TraceModule.GuidFor(name, null);
        }
    }
}
