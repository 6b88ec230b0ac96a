/*
 * Implements a COM-visible credential selector through which a local SYSTEM caller learns which
 * logon method a user has, then fetches a password or has certificate operations done by a remote
 * credential service. An Initialize overload decodes a reference string: its first character picks
 * a server from FederatedAuthenticationServer.List(), and the rest becomes a cookie sent on every
 * later service call. Initialize has to run first, since until then UcsAddress is null and every
 * service call fails. Each public entry starts with CheckCaller, and each remote call runs on a
 * worker thread under RunWithTimeout, so the state shared between calls is read and written under
 * one lock.
 */
using System;
using System.Runtime.InteropServices;
using Obrotro_Authentication_HdxCredentialSelector_Sdk;
using System.Threading;
using System.Security.Principal;
using System.ServiceModel;
using Obrotro.Authentication.UserCredentialServices;
using Tracing = Obrotro.Authentication.UserCredentialServices.Tracing;
using CdfModule = Obrotro.Authentication.UserCredentialServices.Tracing.SecurityLogModule;
namespace Obrotro.Authentication.IdentityAssertion {

    /// <summary>
    /// Exposed to COM with no generated class interface, so callers reach it only through
    /// IHdxCredentialSelector and IHdxCertificateLogon. Creating an instance runs the caller check,
    /// so a caller that is not SYSTEM fails at construction.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("25349F35-6E8B-4271-993E-464BC4036BBB")]
    [ComVisible(true)]
    public class HdxCredentialSelector : IHdxCredentialSelector, IHdxCertificateLogon
    {

        /// <summary>
        /// Join limit that RunWithTimeout uses when no explicit timeout is passed;
        /// GetHdxCertificateLogonReference overrides it with 60 seconds.
        /// </summary>
        private const int DefaultTimeoutSeconds = 30;

        /// <summary>
        /// The full reference string as passed to Initialize, first character included;
        /// GetHdxCertificateLogonReference reuses that first character.
        /// </summary>
        private string _credentialData;
        /// <summary>
        /// The reference minus its first character, sent to the service to identify the user on
        /// every call.
        /// </summary>
        private string _cookie;
        /// <summary>
        /// The server chosen from the first character of the reference, or null when none matched
        /// or no reference was given.
        /// </summary>
        private FederatedAuthenticationServer _ucsAddress;
        /// <summary>
        /// Ensures the security trace that includes the logon certificate is written only once
        /// between Initialize calls.
        /// </summary>
        private bool _eventLoggedCertificate;
        /// <summary>
        /// Guards every field above, because they are read and written from the worker threads that
        /// RunWithTimeout starts.
        /// </summary>
        private object _stateLock = new object();

        public HdxCredentialSelector()
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::HdxCredentialSelector()");
            // The caller must be SYSTEM but may be in any session.
            CheckCaller(false);
        }

        /// <summary>
        /// Called with a reference string in credentialData; username, domain and
        /// credentialUsageScenario are only traced, and the server and cookie come from
        /// credentialData alone.
        /// </summary>
        public void Initialize(string username, string domain, string credentialData, int credentialUsageScenario)
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::Initialize() [username: {0}][Domain: {1}][credentialUsageScenario:{2}]", username, domain, credentialUsageScenario);
            CheckCaller(false);
            // ProcessCredentialData catches its own exceptions, so only a timeout or a failed
            // caller check can surface from here.
            RunWithTimeout(() =>
           {
               ProcessCredentialData(credentialData);
           });
        }

        /// <summary>
        /// Used on the certificate path with a reference produced by
        /// GetHdxCertificateLogonReference, so the same server index is decoded again and the
        /// certificate string becomes the cookie.
        /// </summary>
        public void Initialize(string hdxCertificateReference)
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::Initialize [hdxCertificateReference: XXX]");
            // Certificate operations demand a SYSTEM caller in session 0.
            CheckCaller(true);
            RunWithTimeout(() =>
           {
               ProcessCredentialData(hdxCertificateReference);
               // An unmatched server is only logged here; the failure shows up later when a
               // certificate call throws from ConnectToLogonCsp.
               if (UcsAddress == null)
               {
                   Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::Initialize() Error contacting User Credential Service");
               }
           });
        }

        /// <summary>
        /// Decodes a reference string into CredentialData, Cookie and UcsAddress. Example: "Cabc"
        /// gives index 'C' - 'A' = 2, cookie "abc", and the server whose Index is 2; if no server
        /// has that index, UcsAddress stays null.
        /// </summary>
        private void ProcessCredentialData(string credentialData)
        {
            // Cleared before parsing so a new reference never inherits a server from an earlier
            // one.
            UcsAddress = null;
            // Reset so the certificate trace is written again for the new reference.
            EventLoggedCertificate = false;
            {
                // On null or empty input, CredentialData and Cookie keep whatever an earlier call
                // stored, while UcsAddress remains null.
                if (string.IsNullOrEmpty(credentialData))
                {
                    return;
                }

                // Errors while listing servers are logged and swallowed, leaving UcsAddress null.
                try
                {
                    // Stored before the server lookup, so QueryLogonMethod can still report the
                    // requested index when no server matches.
                    CredentialData = credentialData;
                    Cookie = credentialData.Substring(1);
                    // Any character below 'A' gives a negative index, which no server matches when
                    // all Index values are non-negative.
                    int index = credentialData[0] - 'A';
                    // The first server whose Index equals the decoded value wins; later duplicates
                    // are ignored.
                    foreach (FederatedAuthenticationServer value in FederatedAuthenticationServer.List())
                    {
                        if (index == value.Index)
                        {
                            UcsAddress = value;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is traced; the exception does not propagate to the caller
                    // of Initialize.
                    Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::ProcessCredentialData() Failed to identify the User Credential Service: {0}",
                        ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns a channel factory for the credential-conversion contract of the selected server,
        /// throwing LogonCspException when Initialize did not resolve a server.
        /// </summary>
        private ChannelFactory<IConvertCredentials> ConnectToUserCredentialService()
        {
            // Read once into a local so the null check and the later use see the same value even
            // if another thread changes UcsAddress.
            FederatedAuthenticationServer ucs = UcsAddress;
            if (ucs == null) {
                Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::ConnectToUserCredentialService() failed to locate to User Credential Service");
                throw new LogonCspException("Could not locate User Credential Server");
            }
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::ConnectToUserCredentialService() Connecting to User Credential Service: {0}", ucs);
            // The caller owns the returned factory and closes it in its finally block.
            return ucs.GetCredentialMapping();
        }

        /// <summary>
        /// Same as ConnectToUserCredentialService but for the contract that does certificate key
        /// operations.
        /// </summary>
        private ChannelFactory<ILogonCsp> ConnectToLogonCsp()
        {
            FederatedAuthenticationServer ucs = UcsAddress;
            if (ucs == null) {
                Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::ConnectToLogonCsp() failed to locate to User Credential Service");
                throw new LogonCspException("Could not locate User Credential Server");
            }
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::ConnectToLogonCsp() Connecting to User Credential Service: {0}", ucs);
            return ucs.GetLogonCsp();
        }

        /// <summary>
        /// Each property below wraps one field with _stateLock; the lock covers single reads and
        /// writes only, not a read followed by a write.
        /// </summary>
        private string CredentialData
        {
            get
            {
                lock (_stateLock)
                {
                    return _credentialData;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    _credentialData = value;
                }
            }
        }

        private string Cookie
        {
            get
            {
                lock (_stateLock)
                {
                    return _cookie;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    _cookie = value;
                }
            }
        }

        /// <summary>
        /// Null means no server, which ConnectToUserCredentialService, ConnectToLogonCsp and
        /// QueryLogonMethod each treat as a failure.
        /// </summary>
        private FederatedAuthenticationServer UcsAddress
        {
            get
            {
                lock (_stateLock)
                {
                    return _ucsAddress;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    _ucsAddress = value;
                }
            }
        }

        /// <summary>
        /// Read and set from GetLogonCertificate; cleared only by ProcessCredentialData.
        /// </summary>
        private bool EventLoggedCertificate
        {
            get
            {
                lock (_stateLock)
                {
                    return _eventLoggedCertificate;
                }
            }
            set
            {
                lock (_stateLock)
                {
                    _eventLoggedCertificate = value;
                }
            }
        }

        /// <summary>
        /// Decides the logon method for the user behind the cookie: HdxCertificateLogon if the
        /// service has a certificate, PasswordLogon if it has only a password, otherwise
        /// AccessDenied. The incoming value of methodsIn is only traced and then overwritten.
        /// </summary>
        public void QueryLogonMethod(ref HdxLogonMethod methodsIn)
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::QueryLogonMethod() [available methods: {0}]", methodsIn);
            CheckCaller(false);

            // Default result, so any path that leaves the lambda without setting a method,
            // including a timeout exception, denies access.
            HdxLogonMethod methods = HdxLogonMethod.AccessDenied;

            RunWithTimeout(() =>
           {
               // Each return inside this lambda leaves only the lambda; the result is copied out
               // after RunWithTimeout.
               FederatedAuthenticationServer ucsAddress = UcsAddress;
               if (ucsAddress == null)
               {
                   // Only used to report which server index was requested and failed to match.
                   var credentialData = CredentialData;
                   if (string.IsNullOrEmpty(credentialData))
                   {
                       Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(101, "Identity Assertion Logon failed.  Unrecognised Federated Authentication Service [id: {0}]", "<N/A>");
                   }
                   else
                   {
                       // Reports the decoded index, for example 2 for a reference starting with
                       // 'C'.
                       Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(101, "Identity Assertion Logon failed.  Unrecognised Federated Authentication Service [id: {0}]", credentialData[0] - 'A');
                   }
                   methods = HdxLogonMethod.AccessDenied;
               }
               else
               {
                   // Kept outside the try so the finally block can close the factory whatever
                   // happens.
                   ChannelFactory<IConvertCredentials> proxy = null;
                   try
                   {
                       proxy = ConnectToUserCredentialService();
                       IConvertCredentials channel = proxy.CreateChannel();
                       using (new OperationContextScope((IContextChannel)channel))
                       {
                           // Called on the channel before the credential query; its return value
                           // is not read.
                           channel.GetConvertCredentialsVersionNumber(1);
                           var cookie = Cookie;
                           string userName;
                           string userSid;
                           // The service returns the user name and the SID it expects for that
                           // user along with the available credentials.
                           AvailableCredentials availableCredentials = channel.CheckAvailableCredentials(cookie,
                               out userName, out userSid);
                           SecurityIdentifier sid;
                           try
                           {
                               // Resolves the returned name to a local Windows identity to get its
                               // SID; if the account cannot be resolved, logon is denied.
                               using (WindowsIdentity wi = new WindowsIdentity(userName))
                               {
                                   sid = wi.User;
                               }
                           }
                           catch (Exception ex)
                           {
                               Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(102, "Identity Assertion Logon failed.  Could not lookup SID for {0} [Exception: {1}{2}]", userName, ex.Message, ex.StackTrace);
                               methods = HdxLogonMethod.AccessDenied;
                               return;
                           }
                           // The locally resolved SID must equal the SID the service reported, or
                           // access is denied.
                           if (sid != new SecurityIdentifier(userSid))
                           {
                               Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(103, "Identity Assertion Logon failed.  User {0} has SID {1}, expected SID {2}.", userName, sid, userSid);
                               methods = HdxLogonMethod.AccessDenied;
                               return;
                           }
                           Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::QueryLogonMethod() Result: [Certificate: {0}][Password: {1}]", availableCredentials.IsCertificateAvailable, availableCredentials.IsPasswordAvailable);
                           // Certificate logon takes priority when both a certificate and a
                           // password are available.
                           if (availableCredentials.IsCertificateAvailable)
                           {
                               // With a virtual smart card, a session record keyed by SID stores
                               // the server address, cookie and user name; without one,
                               // SessionTracker.Remove is called for that SID.
                               if (availableCredentials.IsVirtualSmartcardAvailable)
                               {
                                   SessionTracker.Store(sid, new SessionTracker
                                   {
                                       UcsAddress = ucsAddress.Address,
                                       UcsHandle = cookie,
                                       UserName = userName,
                                   });
                               }
                               else
                               {
                                   SessionTracker.Remove(sid);
                               }
                               // Returning here still runs the finally block, which closes the
                               // factory.
                               methods =  HdxLogonMethod.HdxCertificateLogon;
                               return;
                           }
                           // Reached only when no certificate is available.
                           if (availableCredentials.IsPasswordAvailable)
                           {
                               methods = HdxLogonMethod.PasswordLogon;
                               return;
                           }
                       }
                   }
                   catch (Exception ex)
                   {
                       // Any failure talking to the service, including a null server from
                       // ConnectToUserCredentialService, is logged and leads to AccessDenied
                       // below.
                       Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(104, "Identity Assertion Logon failed.  Failed to connect to Federated Authentication Service: {0} [Error: {1} {2}]", ucsAddress, ex.Message, ex.StackTrace);
                   }
                   finally
                   {
                       // Errors from Close are ignored so they cannot replace the result already
                       // chosen.
                       if (proxy != null)
                       {
                           try
                           {
                               proxy.Close();
                           }
                           catch (Exception) { }
                       }
                   }
                   // Reached after an exception, or when the service reports neither a certificate
                   // nor a password.
                   methods = HdxLogonMethod.AccessDenied;
               }
           });

            // Written back only after the worker finished within the timeout; a timeout throws
            // before this line and leaves methodsIn unchanged.
            methodsIn = methods;
        }

        /// <summary>
        /// Fetches the user name, domain and password for the cookie. Service errors are logged and
        /// not rethrown, so the outputs may come back null instead of raising an error.
        /// </summary>
        public void GetPasswordLogon(out string usernameOut, out string domainOut, out string passwordOut)
        {
            string username = null;
            string domain = null;
            string password = null;

            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::GetPasswordLogon() User Credential Service: {0}", UcsAddress);
            CheckCaller(false);
            // Locals are assigned inside the worker thread and copied to the out parameters only
            // after RunWithTimeout returns.
            RunWithTimeout(() =>
           {
               ChannelFactory<IConvertCredentials> proxy = null;
               try
               {
                   proxy = ConnectToUserCredentialService();
                   IConvertCredentials channel = proxy.CreateChannel();
                   using (new OperationContextScope((IContextChannel)channel))
                   {
                       // The ref parameters start as null and are filled by the service.
                       channel.ObtainDomainPassword(Cookie, ref username, ref domain, ref password);
                       Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(105, "Identity Assertion Logon.  Logging in [Username: {0}][Domain: {1}]", username, domain);
                   }
               }
               catch (Exception ex)
               {
                   // Swallowed, so only a timeout or a failed caller check makes this method
                   // throw.
                   Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(107, "Identity Assertion Logon failed.  [Exception: {0}{1}]", ex.Message, ex.StackTrace);
               }
               finally
               {
                   if (proxy != null)
                   {
                       try
                       {
                           proxy.Close();
                       }
                       catch (Exception) { /* Not really a lot we can do at this point */ }
                   }
               }
           });

            usernameOut = username;
            domainOut = domain;
            passwordOut = password;
        }

        /// <summary>
        /// Smart card logon is not offered here; after the caller check this always throws, so a
        /// caller that is not SYSTEM sees access denied instead.
        /// </summary>
        public void GetSmartcardLogon(out string username, out string domain, out string pin, out string cardName, out string readerName, out string containerName, out string cspName)
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::GetSmartcardLogon");
            CheckCaller(false);
            throw new LogonCspException("Invalid logon method");
        }

        /// <summary>
        /// Builds a reference for the certificate logon by keeping the server character of the
        /// original reference and appending the certificate string the service returns, for example
        /// 'C' + "xyz" gives "Cxyz". On failure the error is logged and the output is null.
        /// </summary>
        public void GetHdxCertificateLogonReference(out string hdxCertificateReferenceOut)
        {
            string hdxCertificateReference = null;

            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::GetHdxCertificateLogonReference");
            CheckCaller(false);

            // Runs under a 60 second limit instead of the default 30.
            RunWithTimeout(() =>
           {
               // Set to null so a failure inside the try leaves a null result.
               hdxCertificateReference = null;
               ChannelFactory<IConvertCredentials> proxy = null;
               try
               {
                   proxy = ConnectToUserCredentialService();
                   IConvertCredentials channel = proxy.CreateChannel();
                   using (new OperationContextScope((IContextChannel)channel))
                   {
                       string certificate;
                       channel.ObtainLogonCertificate(Cookie, out certificate);
                       // CredentialData[0] is a char, so the + appends it as text ahead of the
                       // certificate string.
                       hdxCertificateReference = CredentialData[0] + certificate;
                       Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::GetHdxCertificateLogonReference() OK");
                   }
               }
               catch (Exception ex)
               {
                   Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::GetHdxCertificateLogonReference() Error contacting User Credential Service at: {0} [Error: {1} {2}]", UcsAddress, ex.Message, ex.StackTrace);
               }
               finally
               {
                   if (proxy != null)
                   {
                       try
                       {
                           proxy.Close();
                       }
                       catch (Exception) { /* Not really a lot we can do at this point */ }
                   }
               }
           }, new TimeSpan(0, 0, 60));
            // Assigned only when RunWithTimeout returns normally.
            hdxCertificateReferenceOut = hdxCertificateReference;
        }


        /// <summary>
        /// Raw credential serialization is not provided; after the caller check this always throws.
        /// </summary>
        public void GetRawCredentialSerialization(out byte[] credentialGetSerializationResponse)
        {
            Tracing.SecurityLoggingBase<CdfModule>.TraceError("HdxCredentialSelector::GetRawCredentialSerialization");
            CheckCaller(false);
            throw new LogonCspException("Invalid logon method");
        }

        /// <summary>
        /// Returns the DER bytes of the user's logon certificate from the remote service. Unlike
        /// the password path, errors are rethrown and end up wrapped by RunWithTimeout in a
        /// LogonCspException.
        /// </summary>
        public void GetLogonCertificate(out byte[] certificateOut)
        {
            byte[] certificate = null;

            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::GetLogonCertificate");
            // Session 0 is required for all certificate-key operations.
            CheckCaller(true);
            RunWithTimeout(() =>
           {
               ChannelFactory<ILogonCsp> proxy = null;
               try
               {
                   proxy = ConnectToLogonCsp();
                   ILogonCsp channel = proxy.CreateChannel();
                   using (new OperationContextScope((IContextChannel)channel))
                   {
                       // The cookie identifies the key; the null and 0 arguments are passed as
                       // given.
                       byte[] cert = channel.GetPublicKey(Cookie, null, 0).X509Certificate;
                       // Only the first successful fetch after Initialize writes the certificate
                       // to the security trace, so repeated calls during one logon do not repeat
                       // it.
                       if (!EventLoggedCertificate)
                       {
                           Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(106, "Identity Assertion Logon.\n\nFederated Authentication Service: {0}\n\nLogging in [Certificate: {1}]", UcsAddress.Address, new System.Security.Cryptography.X509Certificates.X509Certificate2(cert));
                           EventLoggedCertificate = true;
                       }
                       certificate = cert;
                   }
               }
               catch (Exception ex)
               {
                   Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(107, "Identity Assertion Logon failed.  [Exception: {0}{1}]", ex.Message, ex.StackTrace);
                   // Rethrown so the COM caller sees the failure, after RunWithTimeout wraps it.
                   throw;
               }
               finally
               {
                   if (proxy != null)
                   {
                       try
                       {
                           proxy.Close();
                       }
                       catch (Exception) { /* Not really a lot we can do at this point */ }
                   }
               }
           });
            certificateOut = certificate;
        }

        /// <summary>
        /// Has the remote service sign a caller-supplied hash with the key behind the cookie,
        /// passing hashAlgorithm on unchanged. Errors propagate wrapped in a LogonCspException.
        /// </summary>
        public void PerformCertificateHash(byte[] hash, int hashAlgorithm, out byte[] signatureOut)
        {
            byte[] signature = null;
            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::PerformCertificateHash");
            // Requires a SYSTEM caller in session 0, as the other certificate methods do.
            CheckCaller(true);
            RunWithTimeout(() =>
           {
               ChannelFactory<ILogonCsp> proxy = null;
               try
               {
                   proxy = ConnectToLogonCsp();
                   ILogonCsp channel = proxy.CreateChannel();
                   using (new OperationContextScope((IContextChannel)channel))
                   {
                       // The result is assigned only if the remote call succeeds; otherwise it
                       // stays null and the exception is rethrown.
                       signature = channel.SignHash(Cookie, null, 0, hashAlgorithm, hash);
                   }
               }
               catch (Exception ex)
               {
                   Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(107, "HdxCredentialSelector::PerformCertificateHash() Failed: [Error: {0} {1}]", ex.Message, ex.StackTrace);
                   // The finally block still closes the factory before the exception leaves the
                   // worker.
                   throw;
               }
               finally
               {
                   if (proxy != null)
                   {
                       try
                       {
                           proxy.Close();
                       }
                       catch (Exception) { /* Not really a lot we can do at this point */ }
                   }
               }
           });
            signatureOut = signature;
        }

        /// <summary>
        /// Has the remote service decrypt data with the key behind the cookie, passing paddingType
        /// on. Failures propagate wrapped in a LogonCspException.
        /// </summary>
        public void PerformCertificateDecrypt(byte[] encryptedData, int paddingType, int sessionKeyAlgorithm, out byte[] decryptedDataOut)
        {
            byte[] decryptedData = null;

            Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::PerformCertificateDecrypt");
            // Same session 0 requirement as the other key operations.
            CheckCaller(true);
            RunWithTimeout(() =>
           {
               decryptedData = null;
               ChannelFactory<ILogonCsp> proxy = null;
               try
               {
                   proxy = ConnectToLogonCsp();
                   ILogonCsp channel = proxy.CreateChannel();
                   using (new OperationContextScope((IContextChannel)channel))
                   {
                       // The cookie identifies the key; the null and zero arguments are passed to
                       // DecryptData as given.
                       decryptedData = channel.DecryptData(Cookie, null, 0, 0, paddingType, encryptedData);
                   }
               }
               catch (Exception ex)
               {
                   Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(107, "HdxCredentialSelector::PerformCertificateDecrypt() Failed: [Error: {0} {1}]", ex.Message, ex.StackTrace);
                   throw;
               }
               finally
               {
                   if (proxy != null)
                   {
                       try
                       {
                           proxy.Close();
                       }
                       catch (Exception) { /* Not really a lot we can do at this point */ }
                   }
               }
           });
            decryptedDataOut = decryptedData;
        }

        /// <summary>
        /// Parameterless callback type accepted by RunWithTimeout; the work lambdas pass results
        /// out through captured locals.
        /// </summary>
        private delegate void FunctionWithTimeout();

        /// <summary>
        /// Runs function on a new thread and waits up to timeout, 30 seconds when none is given. A
        /// timeout throws LogonCspException with InternalError; an exception from function is
        /// rethrown wrapped, with the original as inner exception.
        /// </summary>
        private static void RunWithTimeout(FunctionWithTimeout function, TimeSpan? timeout = default)
        {
            Exception exceptionToThrow = null;
            // A dedicated thread lets the wait be bounded; the calling thread blocks in Join until
            // the work ends or the limit passes.
            Thread t = new Thread(
                new ThreadStart(
                   () =>
                   {
                       try
                       {
                           function();
                       }
                       catch (Exception ex)
                       {
                           // Captured here and rethrown on the calling thread, since an exception
                           // left unhandled on the worker would not reach the caller.
                           exceptionToThrow = ex;
                       }
                   }));
            t.Start();
            // On timeout the worker is not stopped, so it may still complete later and write to
            // the captured locals after the caller has already received the exception.
            if (!t.Join(timeout ?? new TimeSpan(0, 0, DefaultTimeoutSeconds)))
            {
                Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(107, "HdxCredentialSelector::RunWithTimeout() Timeout [StackTrace: {0}]", new System.Diagnostics.StackTrace());
                throw new LogonCspException(LogonCspException.ErrorCodes.InternalError, "Timeout Exception");
            }
            // Reached only after a successful Join, so the worker has finished writing
            // exceptionToThrow.
            if (exceptionToThrow != null)
            {
                throw new LogonCspException("Exception during HdxCredentialSelector::RunWithTimeout: " + exceptionToThrow.Message, exceptionToThrow);
            }
        }

        /// <summary>
        /// Impersonates the COM client and throws LogonCspException unless it is SYSTEM at an
        /// impersonation level above Anonymous and, when mustBeSession0 is true, in session 0. The
        /// finally block always frees the buffer, reverts impersonation if it was started, and logs
        /// the outcome.
        /// </summary>
        private static void CheckCaller(bool mustBeSession0)
        {
            string details = "";
            bool ok = false;
            IntPtr sessionId = IntPtr.Zero;
            bool revertNeeded = true;
            try
            {
                // A non-zero HRESULT means impersonation did not begin, so there is nothing to
                // revert.
                if (NativeMethods.CoImpersonateClient() != 0)
                {
                    // Prevents CoRevertToSelf from running in the finally block when impersonation
                    // was never started.
                    revertNeeded = false;
                    details = "CheckCaller()  -- Could not identify caller.";
                    throw new LogonCspException("Access Denied: " + details);
                }
                // While impersonating, this returns the client's token; Query access is enough to
                // read its name, level and session.
                WindowsIdentity caller = WindowsIdentity.GetCurrent(TokenAccessLevels.Query);
                details = "CheckCaller() [caller: " + caller.Name + ", IsSystem: " + caller.IsSystem + ", impersonationLevel: " + caller.ImpersonationLevel + "]";
                // None means no impersonation token was obtained, and Anonymous gives no usable
                // identity, so both are rejected.
                if (caller.ImpersonationLevel == TokenImpersonationLevel.None || caller.ImpersonationLevel == TokenImpersonationLevel.Anonymous)
                {
                    throw new LogonCspException("Access Denied: " + details);
                }
                // Only the LocalSystem account may use this object.
                if (!caller.IsSystem)
                {
                    throw new LogonCspException("Access Denied: " + details);
                }
                // Four bytes hold the session id DWORD that GetTokenInformation writes for
                // TokenSessionId.
                sessionId = Marshal.AllocCoTaskMem(4);
                int ret;
                // Failure to read the session id denies access and does not default to any
                // session.
                if (!NativeMethods.GetTokenInformation(caller.Token, NativeMethods.TOKEN_INFORMATION_CLASS.TokenSessionId, sessionId, 4, out ret))
                {
                    details += "[Session: <error retrieving TokenSessionId>]";
                    throw new LogonCspException("Access Denied: " + details);
                }
                // Read as a 32-bit integer from the unmanaged buffer.
                int allowedSessionId = Marshal.ReadInt32(sessionId);
                details += "[Session: " + allowedSessionId + "]";
                // Without mustBeSession0, any session is accepted once the caller is SYSTEM.
                if (mustBeSession0 && (allowedSessionId != 0))
                {
                    throw new LogonCspException("Access Denied: " + details);
                }
                ok = true;
            }
            finally
            {
                // Freed here so the buffer is released whether or not an exception was thrown.
                if (sessionId != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(sessionId);
                }
                // Reverting in the finally block means the thread does not keep the client's
                // identity after a denial.
                if (revertNeeded)
                {
                    // Failures to revert are only logged as a warning, so they do not replace an
                    // access-denied exception already in flight.
                    int hr = NativeMethods.CoRevertToSelf();
                    if (hr < 0)
                    {
                        Tracing.SecurityLoggingBase<CdfModule>.TraceWarning("HdxCredentialSelector::CheckCaller() CoRevertToSelf returned error: [{0}]", hr);
                    }
                }
                // ok is set only after every check passed; otherwise a security event records the
                // caller details gathered so far.
                if (ok)
                {
                    Tracing.SecurityLoggingBase<CdfModule>.TraceInformation("HdxCredentialSelector::CheckCaller() ok: [{0}]", details);
                }
                else
                {
                    Tracing.SecurityLoggingBase<CdfModule>.TraceSecurity(108, "Identity Assertion Subsystem.  ACCESS_DENIED [Caller: {0}]", details);
                }
            }
        }
    }

}
