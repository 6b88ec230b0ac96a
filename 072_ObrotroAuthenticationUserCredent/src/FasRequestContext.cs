/*
 * Carries the per-request correlation and diagnostic flag for the current thread.
 * FasRequestContextScope installs a new context when created and restores the previous one on
 * Dispose, so nested scopes unwind in stack order.
 */
using System;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class FasRequestContext
    {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, so another thread sees no context unless a
        /// scope is opened there.
        /// </summary>
        [ThreadStatic]
        private static FasRequestContext _current;

        private readonly Correlation _correlation;
        private readonly bool _isPerformingDiagnostic;

        public static Correlation Correlation => Current?._correlation;

        public static bool IsPerformingDiagnostic => Current?._isPerformingDiagnostic ?? false;

        public static FasRequestContext Current => _current;

        /// <remarks>
        /// Use <see cref="FasRequestContextScope.FromCorrelation(Correlation)"/> to create a new context
        /// from a given correlation in a convenient <c>using</c> block:
        /// <code>
        ///  using (FasRequestContextScope.FromCorrelation(correlation))
        ///  {
        ///  }
        /// </code>
        /// </remarks>
        internal FasRequestContext(Correlation correlation)
        {
            _correlation = correlation ?? throw new ArgumentNullException(nameof(correlation));
        }

        internal FasRequestContext(FasRequestContext contextToCopy = null, bool? isPerformingDiagnostic = null)
        {
            _correlation = contextToCopy?._correlation ?? Correlation.Create();
            // An explicit flag wins, otherwise it is inherited: copying a context whose flag is
            // true with a null argument yields true. With nothing to copy, the flag is false and a
            // new GUID correlation is created.
            _isPerformingDiagnostic = isPerformingDiagnostic ?? (contextToCopy?._isPerformingDiagnostic ?? false);
        }

        internal static void SetCurrent(FasRequestContext context)
        {
            _current = context;
        }

        internal Correlation GetCorrelation() => _correlation;

        internal bool GetIsPerformingDiagnostic() => _isPerformingDiagnostic;
    }
}
