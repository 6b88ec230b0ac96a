/*
 * Shared setup for the agent tests: a certificate in the current user's My store, registry policy
 * writes, and a server on the handle pipe that answers like the broker. xUnit creates one Fixture
 * per test class that uses it and disposes it after that class. Disposal removes the certificate
 * and both registry trees. SetPolicy and ServeBroker are static and can be called from any test.
 */
using System;
using System.IO.Pipes;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotro.Authentication.UserCredentialServices;
using AgentConfiguration = Obrotro.Authentication.VirtualSmartcard.Agent.Configuration;

namespace Tests.ObrotroAuthenticationVirtualSmar
{
    /// <summary>
    /// Policy values in HKLM (Mono keeps them in files), a certificate in the user's store and the
    /// broker's handle pipe, which part 039 serves on a real machine.
    /// </summary>
    public class Fixture : IDisposable
    {
        /// <summary>
        /// The embedded bytes are loaded once. This object's Thumbprint and RawData are what the
        /// tests compare against.
        /// </summary>
        public static readonly X509Certificate2 Certificate = new X509Certificate2(Convert.FromBase64String(
            "MIICEDCCAXmgAwIBAgIUVe8yJO1qOHv3Rf6VtScE/yuKBDIwDQYJKoZIhvcNAQELBQAwGTEXMBUGA1UEAwwOVGVzdCBDYXJkIFVzZXIwIBcNMjYxMjE4MjI0MjU0WhgPMjEyNjExMjQyMjQyNTRaMBkxFzAVBgNVBAMMDlRlc3QgQ2FyZCBVc2VyMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCq/kYdLJaV4RQT1/w0Zbf8879uWrhUzfgrD6mIyterXvZtcA8gSDnNnCxpAMgLybR02BbqNORsqYDZcv0KgV3SLssY3+3n/WxSUz05dxyHRMa2H5fW20wNSFaRWESoQN8e5IxaPNxb3p9PCIA8N0iWNph/jPxB6hbimB1eM2zCBQIDAQABo1MwUTAdBgNVHQ4EFgQUNF+8yLsxjYXYtnf4J8c24gTN0CUwHwYDVR0jBBgwFoAUNF+8yLsxjYXYtnf4J8c24gTN0CUwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQCmXsxsA+yF857tbXokL4ZkaGpOA07qmrKJZymbl+jcZTru66hF39ljcDHFoCZWq3XoWfTkBHfwmMBd7DBLNpyjSUtCdOLSjZwuHzcbzaUIX83EC931uln89qnx3+npegN1pRhPcxi+WebQh7fmZdKcEtC1YCQQGeuTQrXKqCSM9g=="));

        public Fixture()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
            store.Close();
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so a policy can be set before any exists. The
        /// default target is the agent's hive; callers pass another key for server addresses.
        /// </summary>
        public static void SetPolicy(string name, object value, string key = AgentConfiguration.VirtualSmartcardHive)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(name, value);
            }
        }

        /// <summary>
        /// Answers each handle request with the given server address and a numbered handle.
        /// </summary>
        public static Task ServeBroker(int requests, string ucsAddress)
        {
            return Task.Run(() =>
            {
                for (var i = 1; i <= requests; i++)
                {
                    // Each request gets its own pipe instance with a limit of one, so requests are
                    // served one after another; i numbers the handles from 1.
                    using (var pipe = new NamedPipeServerStream("Obrotro_VirtualSmartcard_Handle", PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        // The request object is filled in and written back as the reply on the
                        // same connection.
                        var request = (RequestSmartcardHandleMessage)NamedPipeMessage.Deserialize(pipe);
                        request.UcsAddress = ucsAddress;
                        request.SmartcardHandle = "handle" + i;
                        request.Error = RequestSmartcardHandleMessage.ErrorCode.Success;
                        request.Serialize(pipe);
                        pipe.Flush();
                    }
                }
            });
        }

        public void Dispose()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Certificate);
            store.Close();
            // Passing false means cleanup does not throw when a test never wrote that key.
            Registry.LocalMachine.DeleteSubKeyTree(AgentConfiguration.VirtualSmartcardHive, false);
            Registry.LocalMachine.DeleteSubKeyTree(Configuration.RegistryKeyAddresses, false);
        }
    }
}
