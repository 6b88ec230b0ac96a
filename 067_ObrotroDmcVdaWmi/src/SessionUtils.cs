/*
 * Obtains the session object running in a given Windows session. It binds a "Session:n!clsid:..."
 * moniker to get that session's class factory, asks the factory for an instance through the
 * IUnknown IID, and wraps the pointer as ISessionObject; a non-zero HRESULT is logged and raised
 * as WmiProviderException.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Runtime.InteropServices.ComTypes;
using Obrotro.Dmc.Vda.Com;
using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Wmi
{ 
    static class SessionUtils
    {
        internal static ISessionObject GetSessionObject(UInt32 windowsSessionId)
        {
            string sessionMoniker = "Session:{0}!clsid:{1}";
            string sessionClassId = "{7208BD48-B348-4A35-B870-EAD2CDF1670B}";

            IClassFactory classFactory =  (IClassFactory)(Marshal.BindToMoniker(String.Format(CultureInfo.InvariantCulture, sessionMoniker, windowsSessionId, sessionClassId) ));

            Guid iid = new Guid("00000000-0000-0000-C000-000000000046");
            IntPtr comObject;
            int hr = classFactory.CreateInstance(IntPtr.Zero, ref iid, out comObject);
            if (hr != 0)
            {
                Log.TraceErr("GetSessionObject failed with error:{0}", hr);
                throw new WmiProviderException("Unable to create the instance of Session DCOM server",hr);
            }

            try
            {
                return (ISessionObject)Marshal.GetObjectForIUnknown(comObject);
            }
            finally
            {
                // GetObjectForIUnknown holds its own reference, so releasing the one returned by
                // CreateInstance leaves the wrapper valid.
                Marshal.Release(comObject);
            }
        }

    }
}
