using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace Obrotro.Diagnostics.ADSupport
{
    /// <summary>
    /// Looks up this computer's account in its domain.
    /// </summary>
    public sealed class ADSupport : IDisposable
    {
        private readonly PrincipalContext _context;

        private ADSupport(PrincipalContext context)
        {
            _context = context;
        }

        /// <summary>A provider for the domain this computer is joined to, or null when there is none.</summary>
        public static ADSupport CreateProvider(Obrotro.Diagnostics.TraceModule log)
        {
            try
            {
                return new ADSupport(new PrincipalContext(ContextType.Domain));
            }
            catch (Exception e)
            {
                log?.TraceWarning("ADSupport.CreateProvider - No domain: {0}", e.Message);
                return null;
            }
        }

        public SecurityIdentifier FindThisComputerSid()
        {
            using (var computer = ComputerPrincipal.FindByIdentity(_context, Environment.MachineName))
            {
                return computer?.Sid;
            }
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
