using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// Class representing the IWbemProviderInit interface.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("7B6807B1-1FBB-4FBD-8DD8-E17498EC13B8")]
    public class WmiProvider : IWbemProviderInit, IWbemServices, IWbemShutdown
    {
        #region Private Members

        private const int WBEM_S_NO_ERROR = 0;
        private const int WBEM_S_INITIALIZED = 0;
        private const int WBEM_E_NOT_FOUND = unchecked((int)0x80041002);
        private const int WBEM_E_INVALID_PARAMETER = unchecked((int)0x80041008);
        private const int WBEM_E_NOT_SUPPORTED = unchecked((int)0x8004100C);
        private const int WBEM_E_INVALID_CLASS = unchecked((int)0x80041010);
        private const int WBEM_E_PROVIDER_NOT_CAPABLE = unchecked((int)0x80041024);
        private const string WMI_METHOD_RETURNVALUE = "ReturnValue";

        private IWbemServices _namespace = null;
        private readonly object SyncRoot = new object();

        private readonly Dictionary<string, WMIClassCacheEntry> _classCache = new Dictionary<string, WMIClassCacheEntry>();

        #endregion

        public WmiProvider()
        {
            Log.TraceMsg("Initializing Provider");
        }

        /// <summary>
        /// Returns the cached entry for a class name, loading it from WMI on first use. The lookup
        /// key is the name exactly as the caller gave it, so different casings get separate entries
        /// even though each entry stores its name uppercased.
        /// </summary>
        WMIClassCacheEntry GetClass(string className, IWbemContext pCtx)
        {
            Log.TraceMsg(string.Format(CultureInfo.InvariantCulture, "GetClass {0}", className));

            WMIClassCacheEntry cachedEntry = null;
            // The lock covers the WMI load as well as the dictionary, so two threads asking for
            // the same new class load it only once. It also keeps Shutdown from clearing the cache
            // while a load is in progress.
            lock (SyncRoot)
            {
                _classCache.TryGetValue(className, out cachedEntry);
                if (cachedEntry == null)
                {
                    cachedEntry = new WMIClassCacheEntry(className);
                    // If LoadFromWMI throws, the entry is never stored, so the next call for that
                    // name tries again. Whatever it had already loaded is not released here.
                    cachedEntry.LoadFromWMI(_namespace, pCtx);
                    _classCache[className] = cachedEntry;
                }
            }

            return cachedEntry;
        }

        // IWbemProviderInit implementation

        /// <summary>
        /// This function informs provider about its WMI namespace.
        /// You can save the pointer to this namespace in remote WMI for future calls
        /// </summary>
        int IWbemProviderInit.Initialize(string wszUser, int lFlags, string wszNamespace, string wszLocale, IWbemServices pNamespace, IWbemContext pCtx, IWbemProviderInitSink pInitSink)
        {
            Log.TraceMsg("IWbemProviderInit.Initialize");

            //
            // From MSDN
            // This method is the first part of the initialization-a constructor on the provider. 
            // The provider only has to support the initialization sink.
            //
            int hr = WBEM_S_NO_ERROR;
            try
            {
                // The namespace pointer is kept for the provider's lifetime and is used by every
                // later GetClass. Shutdown releases it, so it must not be released here.
                _namespace = pNamespace;
                hr = pInitSink.SetStatus(WBEM_S_INITIALIZED, 0);
            }
            finally
            {
                //From Msdn, "The provider may start calling the methods on the IWbemServices object it receives "
                //"at any time after this call begins ( even before it returns ), although the SetStatus calls "
                //"shown in some of the examples below could be required to happen ... "
                //Therefore, not releasing namespace here.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pInitSink);
            }

            return hr;
        }

        // IWbemServices::OpenNamespace is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.OpenNamespace(string strNamespace, int lFlags, IWbemContext pCtx, ref IWbemServices ppWorkingNamespace, IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.OpenNamespace");
            //
            //From Msdn:
            //If the provider uses a separate namespace and wants SCE to open it on behalf of the client,
            //it implements this call. SCE allows any namespaces that can be referenced in relative paths by 
            //the provider. Any other namespaces are forwarded to CIMOM which can open them remotely.
            //Not by the Providers
            //

            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::CancelAsyncCall is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.CancelAsyncCall(IWbemObjectSink pSink)
        {
            Log.TraceMsg("IWbemServices.CancelAsyncCall");
            //From Msdn, CancelAsyncCall cancels all the calls requested by the sink given in the parameter list.
            //This function is not by the provider.

            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::QueryObjectSink is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.QueryObjectSink(int lFlags, out IWbemObjectSink ppResponseHandler)
        {
            Log.TraceMsg("IWbemServices.QueryObjectSink");
            //
            //From Msdn: This method is only necessary if the provider is using ADAP. 
            //

            ppResponseHandler = null;
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::GetObject is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.GetObject(
            string strObjectPath,
            int lFlags,
            IWbemContext pCtx,
            ref IWbemClassObject ppObject,
            IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.GetObject");
            //
            //From MSDN: Retrieves a single CIM object by referencing its path. 
            //

            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::GetObjectAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.GetObjectAsync(string strObjectPath, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.GetObjectAsync");

            // From MSDN: WBEM_E_NOT_SUPPORTED    requested operation is not supported; for example, enumeration was requested by provider for which the WMI filter
            // only had SELECT * FROM filterClass

            return WBEM_E_NOT_SUPPORTED;
        }

        // IWbemServices::PutClass is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.PutClass(IWbemClassObject pObject, int lFlags, IWbemContext pCtx, IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.PutClass");
            //PutClass puts a class definition for later WMI queries.
            //Not part of the provider.

            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::PutClassAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.PutClassAsync(IWbemClassObject pObject, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.PutClassAsync");

            //Implemented the same as PurClass.
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::DeleteClass is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.DeleteClass(string strClass, int lFlags, IWbemContext pCtx, IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.DeleteClass");
            //delete a class, not by the provider
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::DeleteClassAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.DeleteClassAsync(string strClass, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.DeleteClassAsync");
            //Same as DeleteClass
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::CreateClassEnum is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.CreateClassEnum(string strSuperclass, int lFlags, IWbemContext pCtx, out IEnumWbemClassObject ppEnum)
        {
            Log.TraceMsg("IWbemServices.CreateClassEnum");
            //
            //From Msdn: This function is only useful for a provider using Schema Management API (SMAPI) to expose a schema.
            //
            ppEnum = null;
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::CreateClassEnumAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.CreateClassEnumAsync(string strSuperclass, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.CreateClassEnumAsync");
            //From Msdn: This function is only useful for a provider using Schema Management API (SMAPI) to expose a schema.
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }


        // IWbemServices::PutInstance is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.PutInstance(IWbemClassObject pInst, int lFlags, IWbemContext pCtx, IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.PutInstance");
            //
            //From MSDN:
            //It should be WBEM_E_READ_ONLY if not implemented and WBEM_E_PROVIDER_NOT_CAPABLE if read only.
            //
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::PutInstanceAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.PutInstanceAsync(IWbemClassObject pInst, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.PutInstanceAsync");
            //
            //From MSDN:
            //It should be WBEM_E_READ_ONLY if not implemented and WBEM_E_PROVIDER_NOT_CAPABLE if read only.
            //

            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::DeleteInstance is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.DeleteInstance(string strObjectPath, int lFlags, IWbemContext pCtx, IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.DeleteInstance");
            //
            //From MSDN:
            //It should be WBEM_E_READ_ONLY if not implemented and WBEM_E_PROVIDER_NOT_CAPABLE if read only.
            //
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::DeleteInstanceAsync is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.DeleteInstanceAsync(string strObjectPath, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.DeleteInstanceAsync");
            //The same as DeleteInstance.
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::CreateInstanceEnum is not supported by the VDA WMI provider.   This function should never be called.
        int IWbemServices.CreateInstanceEnum(string strFilter, int lFlags, IWbemContext pCtx, out IEnumWbemClassObject ppEnum)
        {
            Log.TraceMsg("IWbemServices.CreateInstanceEnum");
            //From Msdn: Instance enumeration provides a semi-synchronous way of delivering results to the client. 
            //In this case, all resulting objects are delivered to the client when the complete set is returned.
            //For large result sets, use IWbemServices::CreateInstanceEnumAsync.
            //This function is not by the provider.

            ppEnum = null;
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::CreateInstanceEnumAsync 
        int IWbemServices.CreateInstanceEnumAsync(string strFilter, int lFlags, IWbemContext pCtx, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.CreateInstanceEnumAsync");

            // Both are needed because the finally block always calls SetStatus on the sink and
            // releases the context. Returning early skips that block entirely.
            if (pCtx == null || pResponseHandler == null)
            {
                return WBEM_E_INVALID_PARAMETER;
            }

            int hr = 0;
            try
            {
                // Impersonate WmiPrvSE caller security on this thread 
                using (var comImpersonator = new ComImpersonator())
                {
                    // Impersonate the DCOM caller on this thread, as client 
                    comImpersonator.ImpersonateClient();

                    // from MSDN: "The best instance enumeration query to provide to the client is the SELECT * FROM classname query.  This is very easy to 
                    // code and maintain in a provider and matches perfectly to the way enumeration is performed internally by CIMOM.
                    // However, if the client is using the semi-synchronous call (which it usually does,) CIMOM has to enumerate all resulting objects
                    // at once. This may be a problem for a provider that returns a large number of instances. In that case, the provider should limit
                    // the query to supported (and indexed) properties.
                    // The query can be parsed with the CIM_QueryParser
                    WMIClassCacheEntry classInfo = GetClass(strFilter, pCtx);
                    // GetClass only ever returns an entry or throws, so in practice this else
                    // branch is not taken. A missing class arrives as an exception and ends up in
                    // the catch blocks.
                    if (classInfo != null)
                    {
                        // The null session filter means instances for every session are listed.
                        // The null dependent list means no dependent classes are collected here.
                        var res = ObjectAccessHelper.Instance.GetObjectsForClass(strFilter, classInfo, null, null);

                        hr = pResponseHandler.Indicate(res.Count, res.ToArray());

                        // The sink has already received the objects in Indicate, so our own
                        // references can be dropped once it returns.
                        res.ForEach(i => Marshal.ReleaseComObject(i));
                    }
                    else
                    {
                        hr = WBEM_E_INVALID_CLASS; // could not find the class. 
                    }
                }
            }
            catch (WmiProviderException ex)
            {
                // The provider exception's own HRESULT is passed back to WMI. Any other exception
                // is reported as WBEM_E_INVALID_CLASS.
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.CreateInstanceEnumAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));
                hr = ex.ErrorCode;
            }
            catch (Exception ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.CreateInstanceEnumAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));

                hr = WBEM_E_INVALID_CLASS;
            }
            finally
            {
                // 'Set Status' must always be called per SDK even when error occurs 
                hr = pResponseHandler.SetStatus(0, hr, null, null);

                // Release Objects from Interop with no parameter release - WmiPrvSE will release the objects passed to the Provider
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pCtx);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pResponseHandler);
            }
            return hr;
        }

        // IWbemServices::ExecQuery
        int IWbemServices.ExecQuery(string strQueryLanguage, string strQuery, int lFlags, IWbemContext pCtx, out IEnumWbemClassObject ppEnum)
        {
            Log.TraceMsg("IWbemServices.ExecQuery");
            //
            //From MSDN: ExecQuery (without the Async suffix) obtains a semi-synchronous enumerator which means that all resulting objects are delivered to 
            //the client when the complete set is returned. For large result sets, use IWbemServices::ExecQueryAsync
            //IWbemServices::ExecQueryAsync supports asynchronous retrieval of the resulting class objects for query execution.
            //But this function is not used by the VDA WMI provider.

            ppEnum = null;
            return WBEM_E_NOT_SUPPORTED;
        }

        // IWbemServices::ExecQueryAsync
        int IWbemServices.ExecQueryAsync(
            string strQueryLanguage,
            string strQuery,
            int lFlags,
            IWbemContext pCtx,
            IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.ExecQueryAsync");
            //From Msdn: Use IWbemServices::ExecQueryAsync if you want to query the repository.
            //You do not have to create your own user interface unless you want to provide a GUI alternative to MMC and WMIC.
            //Use query methods to expose WQL queries to WMI consumers.
            //Note: The WMI service component CIM_QueryParser will be helpful to all providers that are supporting query execution, 
            // as it can be used to reduce database costs for querying. This class object allows you to parse and normalize WQL queries. 
            //Developers should first parse the query string into WQL tokens and then normalize the WQL query string. 
            //This parsing allows you to manipulate the token classification and normalize the query for scanning purposes, 
            //enabling a consistent view of WQL termplates across providers regardless of user input.

            if (pCtx == null || pResponseHandler == null)
            {
                return WBEM_E_INVALID_PARAMETER;

            }
            int hr = 0;
            try
            {

                // Parsing happens before impersonation and before any class lookup. A query that
                // cannot be parsed throws QueryParseException and is reported as
                // WBEM_E_PROVIDER_NOT_CAPABLE.
                ParseResult parseResult = QueryParser.ParseWMQ(strQuery); //prase query into fields, don't evaluate filter

                Log.TraceMsg(
                 string.Format(CultureInfo.InvariantCulture, "SessionID filter: {0}",
                  parseResult.SessionID != null ? Convert.ToString(parseResult.SessionID, CultureInfo.InvariantCulture) : "not defined"
            ));

                // Impersonate WmiPrvSE caller security on this thread 
                using (var comImpersonator = new ComImpersonator())
                {
                    // Impersonate the client on this thread 
                    comImpersonator.ImpersonateClient();

                    // from MSDN: "The best instance enumeration query to provide to the client is the SELECT * FROM classname query.  This is very easy to 
                    // code and maintain in a provider and matches perfectly to the way enumeration is performed internally by CIMOM.
                    // However, if the client is using the semi-synchronous call (which it usually does,) CIMOM has to enumerate all resulting objects
                    // at once. This may be a problem for a provider that returns a large number of instances. In that case, the provider should limit
                    // the query to supported (and indexed) properties.
                    // The query can be parsed with the CIM_QueryParser


                    WMIClassCacheEntry classInfo = GetClass(parseResult.ManagementClass, pCtx);
                    if (classInfo != null)
                    {
                        // The session filter is applied at the source, and dependent classes are
                        // appended to the result. The rest of the WHERE clause is evaluated below
                        // only when the parser says it is needed.
                        var res = GetInstances(classInfo, parseResult, pCtx);

                        if (parseResult.NeedToEvaluate)
                        {
                            var tmpList = new List<IWbemClassObject>();
                            foreach (var instance in res)
                            {
                                // Instances that fail the filter stay in res, so they are still
                                // released below along with the ones that were sent.
                                if (parseResult.Evaluate(instance))
                                {
                                    tmpList.Add(instance);
                                }
                            }
                            hr = pResponseHandler.Indicate(tmpList.Count, tmpList.ToArray());
                        }
                        else
                        {
                            hr = pResponseHandler.Indicate(res.Count, res.ToArray());
                        }

                        // Every fetched instance is released, including the ones filtered out.
                        // tmpList holds only references that res also holds, so it needs no
                        // release of its own.
                        res.ForEach(i => Marshal.ReleaseComObject(i));
                    }
                    else
                    {
                        hr = WBEM_E_INVALID_CLASS; // could not find the class.
                    }
                }
            }
            catch (WmiProviderException ex)
            {
                // These handlers log under the CreateInstanceEnumAsync name even though this is
                // ExecQueryAsync. Search the logs for that text when tracing query failures.
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.CreateInstanceEnumAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));
                hr = ex.ErrorCode;
            }
            catch (QueryParseException ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.CreateInstanceEnumAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));
                hr = WBEM_E_PROVIDER_NOT_CAPABLE;
            }
            catch (Exception ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.CreateInstanceEnumAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));

                hr = WBEM_E_INVALID_CLASS;
            }
            finally
            {
                // 'Set Status' must always be called per SDK even when error occurs
                hr = pResponseHandler.SetStatus(0, hr, null, null);

                // Release Objects from Interop with no parameter release - WmiPrvSE will release the objects passed to the Provider
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pCtx);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pResponseHandler);
            }
            return hr;
        }

        /// <summary>
        /// Collects instances of the queried class plus any class names that GetObjectsForClass
        /// adds to the dependent list. Each dependent class is fetched with the same session
        /// filter.
        /// </summary>
        private List<IWbemClassObject> GetInstances(WMIClassCacheEntry classInfo, ParseResult parseResult, IWbemContext pCtx)
        {
            List<IWbemClassObject> res = new List<IWbemClassObject>();
            List<string> dependent = new List<string>();

            // The dependent list is filled by the helper as an out-channel. An empty list means
            // only the main class is returned.
            var objects = ObjectAccessHelper.Instance.GetObjectsForClass(parseResult.ManagementClass, classInfo, parseResult.SessionID, dependent);

            if (objects != null && objects.Count > 0)
            {
                res.AddRange(objects);
            }

            if (dependent.Count > 0)
            {
                foreach (string dependentClass in dependent)
                {
                    WMIClassCacheEntry dependClassInfo = GetClass(dependentClass, pCtx);
                    if (dependClassInfo != null)
                    {
                        // Passing null for the dependent list stops the recursion at one level, so
                        // a dependent class's own dependents are never fetched.
                        objects = ObjectAccessHelper.Instance.GetObjectsForClass(dependentClass, dependClassInfo, parseResult.SessionID, null);
                        if (objects != null && objects.Count > 0)
                        {
                            res.AddRange(objects);
                        }
                    }
                }
            }

            return res;
        }

        // IWbemServices::ExecNotificationQuery
        int IWbemServices.ExecNotificationQuery(

            string strQueryLanguage,
            string strQuery,
            int lFlags,
            IWbemContext pCtx,
            out IEnumWbemClassObject ppEnum)
        {
            Log.TraceMsg("IWbemServices.ExecNotificationQuery");
            //Event querying is not supported by the VDA WMI provider.
            ppEnum = null;
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::ExecNotificationQueryAsync
        int IWbemServices.ExecNotificationQueryAsync(
            string strQueryLanguage,
            string strQuery,
            int lFlags,
            IWbemContext pCtx,
            IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.ExecNotificationQueryAsync");
            //from Msdn: Similar to creating an instance in that an instance of the event class is instantiated. 
            //It is not committed, but it may be changed before calling IWbemObjectSink::Indicate on it. 
            //But the provider is not supporting event queries for the VDA WMI-Provider
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }


        // IWbemServices::ExecMethod
        int IWbemServices.ExecMethod(
            string strObjectPath,
            string strMethodName,
            int lFlags,
            IWbemContext pCtx,
            IWbemClassObject pInParams,
            ref IWbemClassObject ppOutParams,
            IntPtr ppCallResult)
        {
            Log.TraceMsg("IWbemServices.ExecMethod");
            //Msdn: This method is usually a synchronous operation, but some providers may require a semi-synchronous operation if the 
            //execution time is expected to be longer than some arbitrary limit. 
            //If a delay is expected, use ExecMethodAsync instead of ExecMethod.
            return WBEM_E_PROVIDER_NOT_CAPABLE;
        }

        // IWbemServices::ExecMethodAsync
        int IWbemServices.ExecMethodAsync(string strObjectPath, string strMethodName, int lFlags, IWbemContext pCtx, IWbemClassObject pInParams, IWbemObjectSink pResponseHandler)
        {
            Log.TraceMsg("IWbemServices.ExecMethodAsync");
            if (pCtx == null || pResponseHandler == null)
            {
                return WBEM_E_INVALID_PARAMETER;
            }

            int hr = 0;
            try
            {
                // Impersonate WmiPrvSE caller security on this thread
                using (var comImpersonator = new ComImpersonator())
                {
                    // Impersonate the client on this thread
                    comImpersonator.ImpersonateClient();

                    // The object path is used directly as the class name for the cache lookup, so
                    // it is expected to be a bare class name with no key part.
                    WMIClassCacheEntry classInfo = GetClass(strObjectPath, pCtx);
                    if (classInfo != null)
                    {
                        // Marshal input parameters into managed objects
                        CaselessParameterDictionary inParams = WmiMarshal.MarshalInputParams(pInParams);

                        // Execute the method in Object Access area
                        ParameterDictionary outParams = new ParameterDictionary();
                        // The method runs before the output signature is read. If GetMethod fails
                        // afterwards, the action has already happened but nothing is indicated to
                        // the caller.
                        object hrValue = ObjectAccessHelper.Instance.ExecuteClassMethod(strObjectPath, strMethodName, classInfo, inParams, ref outParams);

                        IWbemClassObject outputPropertiesInstance = null;

                        IWbemClassObject[] objs = new IWbemClassObject[1];

                        IWbemClassObject inputClassDefinition;
                        IWbemClassObject outputClassDefinition;
                        // Only the output signature is used. The input definition is released
                        // straight away.
                        ComHelper.ThrowIfFailed(classInfo.WbemClass.GetMethod(
                            strMethodName,
                            0,
                            out inputClassDefinition,
                            out outputClassDefinition));

                        if (inputClassDefinition != null)
                        {
                            Marshal.ReleaseComObject(inputClassDefinition);
                        }

                        // A method with no output signature sends nothing to the sink, and
                        // SetStatus still reports success.
                        if (outputClassDefinition != null)
                        {
                            try
                            {
                                ComHelper.ThrowIfFailed(outputClassDefinition.SpawnInstance(0, out outputPropertiesInstance));

                                // retrieve the return property from the class information
                                object returnValue = null;
                                CIMTYPE cimType = CIMTYPE.ILLEGAL;
                                int dummy = 0;
                                // The ReturnValue property is read from the output class
                                // definition only to learn whether it exists. The value itself is
                                // then taken from hrValue.
                                int getResultCode = outputClassDefinition.Get(
                                    WMI_METHOD_RETURNVALUE,
                                    0,
                                    ref returnValue,
                                    ref cimType,
                                    ref dummy);

                                // it is possible we didn't have a return property, only handle a retrieval 
                                // failure if it is other than not found.
                                if (getResultCode != WBEM_E_NOT_FOUND)
                                {
                                    ComHelper.ThrowIfFailed(getResultCode);

                                    // populate the return parameter if one defined on the method.
                                    WmiMarshal.PrepareManagedObjectForWMI(ref hrValue);
                                    ComHelper.ThrowIfFailed(outputPropertiesInstance.Put(
                                        WMI_METHOD_RETURNVALUE,
                                        0,
                                        ref hrValue,
                                        0));
                                }

                                // Marshal output parameters into the managed object
                                WmiMarshal.FillInstanceProperties(outParams, outputPropertiesInstance);

                                objs[0] = outputPropertiesInstance;

                                // Indicate back to the underlying WMI infrastructure the results of the method call
                                ComHelper.ThrowIfFailed(pResponseHandler.Indicate(1, objs));
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(outputClassDefinition);

                                if (outputPropertiesInstance != null)
                                {
                                    Marshal.ReleaseComObject(outputPropertiesInstance);
                                }
                            }
                        }
                    }
                    else
                    {
                        hr = WBEM_E_INVALID_CLASS; // could not find the class.
                    }
                }
            }
            catch (WmiProviderException ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.ExecMethodAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));
                hr = ex.ErrorCode;
            }
            catch (Exception ex)
            {
                Log.TraceErr(
                    string.Format(CultureInfo.InvariantCulture,
                    "IWbemServices.ExecMethodAsync error: {0}\n{1}",
                ex.Message,
                    ex.StackTrace));
                hr = WBEM_E_INVALID_CLASS;
            }
            finally
            {
                // 'Set Status' must always be called per SDK even when error occurs
                hr = pResponseHandler.SetStatus(0, hr, null, null);
                // Release Objects from Interop with no parameter release - WmiPrvSE will release the objects passed to the Provider
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pCtx);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pResponseHandler);
            }
            return hr;
        }

        // IWbemShutdown::Shutdown
        //
        // From the WMI SDK, a shutdown notification is issued with this call
        // when "Because MMC and the CLI attempt to unload providers, 
        // this notification call is provided to allow a provider to terminate connections with external devices"
        int IWbemShutdown.Shutdown(int uReason, uint uMaxMilliseconds, IWbemContext pCtx)
        {
            Log.TraceMsg("IWbemShutdown.Shutdown");

            // Entries are cleaned and removed under the same lock as GetClass, so no load can add
            // an entry halfway through the clear.
            lock (SyncRoot)
            {
                foreach (var entry in _classCache.Values)
                {
                    entry.Clean();
                }
                _classCache.Clear(); // simplifies future memory cleanup


            }

            // The namespace is released outside the lock. A GetClass call racing with Shutdown
            // could still read it.
            if (_namespace != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_namespace);
                _namespace = null;
            }

            return 0;
        }
    }

    // WMI Class Cache Entry
    //
    // summary:
    // Each provider should maintain a cache of WMI class entries to provide runtime access to the WMI repository for
    // schema based operations, such as method execution.  This class stored all the necessary state associated with the class.

    class WMIClassCacheEntry
    {

        #region Private Members

        /// <summary>
        /// The name is stored uppercased, e.g. "Win32_Process" becomes "WIN32_PROCESS". That
        /// uppercased form is what is sent to GetObject and put into the full path.
        /// </summary>
        private readonly string _className;             // name of the class ('Win32_Process'), uppercase for fast compare
        private string _fullPathClassName;              // including the namespace and all
        private IWbemClassObject _class;                // the class object corresponding with the class name

        #endregion

        // constructor for cache entry, map the ClassName to the cached values
        internal WMIClassCacheEntry(string ClassName)
        {
            _className = ClassName.ToUpperInvariant();
        }

        // summary: 
        // Clean out any internal WMI component pointers
        internal void Clean()
        {
            if (_class != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_class);
                _class = null;
            }
        }

        // summary:
        // Load any necessary data from WMI that won't change over the life of the provider

        internal void LoadFromWMI(IWbemServices pNS, IWbemContext pCtx)
        {
            IWbemClassObject instanceClassDefinition = null;
            ComHelper.ThrowIfFailed(pNS.GetObject(
                _className,
                0,
                pCtx,
                ref instanceClassDefinition,
                IntPtr.Zero));
            // _class is set before the helpers run because both read it. If either helper throws,
            // the class object stays referenced only by this discarded entry.
            _class = instanceClassDefinition;

            // remainder of cached data loaded from helper functions
            LoadFullClassPath();
            LoadProviderName();
        }

        private void LoadFullClassPath()
        {
            object pathVariant = null;
            CIMTYPE cimType = CIMTYPE.EMPTY;
            int dummy = 0;
            ComHelper.ThrowIfFailed(_class.Get(
                "__NAMESPACE",
                0,
                ref pathVariant,
                ref cimType,
                ref dummy));

            // This joins the namespace and the class name, e.g. "root\cimv2" and "WIN32_PROCESS"
            // become "ROOT\CIMV2:WIN32_PROCESS" once uppercased.
            _fullPathClassName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", pathVariant.ToString(), _className);
            _fullPathClassName = _fullPathClassName.ToUpperInvariant();
        }

        private void LoadProviderName()
        {
            IWbemQualifierSet providerQualifierSet;
            ComHelper.ThrowIfFailed(_class.GetQualifierSet(out providerQualifierSet));

            try
            {
                int flags = 0;
                object providerName = null;
                // The value itself is thrown away. The call only makes loading fail with an
                // exception when the class has no "provider" qualifier.
                ComHelper.ThrowIfFailed(providerQualifierSet.Get(
                    "provider",
                    0,
                    ref providerName,
                    ref flags));
            }
            finally
            {
                // dispose of the provider qualifier set
                if (providerQualifierSet != null)
                {
                    Marshal.ReleaseComObject(providerQualifierSet);
                }
            }
        }

        // Provide access to the underlying class object that was loaded
        internal IWbemClassObject WbemClass => _class;
    }
}
