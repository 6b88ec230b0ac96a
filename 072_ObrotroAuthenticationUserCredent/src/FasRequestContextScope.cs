using System;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    /// <summary>
    /// Installs a new thread context and restores the previous one on Dispose; scopes must be
    /// disposed in reverse order on the same thread.
    /// </summary>
    public sealed class FasRequestContextScope : IDisposable
    {
        private readonly FasRequestContext _previous;

        public FasRequestContextScope()
            : this(null)
        {
        }

        /// <param name="contextToCopy">If the parameter is not null, the relative values will be copied from parent scope.</param>
        public static FasRequestContextScope FromRequestContext(FasRequestContext contextToCopy = null)
        {
            return new FasRequestContextScope(contextToCopy);
        }

        /// <param name="correlation">IMPORTANT: the parameter may not be null</param>
        public static FasRequestContextScope FromCorrelation(Correlation correlation)
        {
            // Passing null throws ArgumentNullException from the FasRequestContext constructor.
            return FromRequestContext(new FasRequestContext(correlation));
        }

        /// <summary>
        /// This scope marks created diagnostic bundle creation requests, in order to prevent 
        /// services from reacting to REST requests which are part of diagnostic bundle processing.
        /// </summary>
        public static FasRequestContextScope CreateDiagnosticScope()
        {
            // Keeps the current correlation but forces the diagnostic flag on.
            return new FasRequestContextScope(FasRequestContext.Current, true);
        }

        public void Dispose()
        {
            // Restores whatever was current when this scope was built, which may be null.
            FasRequestContext.SetCurrent(_previous);
        }

        private FasRequestContextScope(FasRequestContext contextToCopy, bool? isPerformingDiagnostic = null)
        {
            // Captured before SetCurrent so Dispose can restore it.
            _previous = FasRequestContext.Current;

            var context = new FasRequestContext(contextToCopy, isPerformingDiagnostic);
            FasRequestContext.SetCurrent(context);
        }
    }
}
