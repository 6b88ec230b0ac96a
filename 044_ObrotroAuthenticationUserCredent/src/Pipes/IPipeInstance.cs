using System;

namespace Obrotro.Authentication.UserCredentialServices.Pipes
{
    /// <summary>
    /// One server end of a pipe, made by NamedPipeService for each client it waits for.
    /// </summary>
    public interface IPipeInstance : IDisposable
    {
        void WaitForConnection();
    }
}
