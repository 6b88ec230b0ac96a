using Obrotro.Dmc.Vda.Common;
using System;
using System.Globalization;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Wmi.Classes
{
    /// <summary>
    /// Singleton WMI class used only to fetch a remote-assistance connection string for a session.
    /// </summary>
    [InstrumentationClass(InstrumentationType.Instance)]
    [ManagementEntity(Name = "Obrotro_Shadow", Singleton = true)]
    public static class Obrotro_Shadow
    {
        /// <summary>
        /// sessionId must parse as UInt32. COM failures are rethrown as WmiProviderException
        /// carrying the HRESULT.
        /// </summary>
        [ManagementTask]
        public static string GetRAConnectionString(string sessionId)
        {
            try
            {
                return SessionUtils.GetSessionObject(Convert.ToUInt32(sessionId, CultureInfo.InvariantCulture)).GetRAConnectionString();
            }
            catch (COMException ex)
            {
                Log.TraceErr(string.Format(CultureInfo.InvariantCulture, "Session COM API failed with error: {0}\n{1}",
                    ex.Message, ex.StackTrace));
                throw new WmiProviderException(ex.Message, ex.ErrorCode);
            }
        }

    }
}
