/*
 * Reads facts about the current session through session parameter accessors keyed by
 * Program.sessionID. GetUserSid returns the user's SID. GetClientInfo returns the client name,
 * product id and hardware id, choosing its accessor type by whether IsPICAInstalled finds its
 * registry value. Both methods catch and trace every exception instead of throwing, and return
 * whatever defaults or values they had reached.
 */
using System;
using Microsoft.Win32;
using Obrotro.Ica;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    public static class SessionHelper
    {
        public static string GetUserSid()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("SessionHelper::GetUserSid : Entry");
            // Stays null if building the accessor or reading UserSid throws.
            string usSid = null;

            try
            {
                Obrotro.Ica.SessionParametersAccessors params_ = new Obrotro.Ica.SessionParametersAccessors(Program.sessionID);
                usSid = params_.UserSid;
            }
            catch (System.Exception e)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("Program::GetUserSid::Exception occurred {0}", e.ToString());
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("SessionHelper::GetUserSid : Exit");
            return usSid;
        }

        public static bool IsPICAInstalled()
        {
            bool isPICAInstalled = false;
            string keyPath = @"SOFTWARE\Obrotro\PortICA";
            string valueName = "PorticaV2";

            // OpenSubKey returns null when the key does not exist, which leaves the result false.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath);

            if (key != null)
            {
                // Only the presence of the value is tested; its data and type are ignored.
                isPICAInstalled = (key.GetValue(valueName) != null) ;
            }

            return isPICAInstalled;
        }

        public static (String productNumber, Int32 productId, UInt32 hardwareId) GetClientInfo()
        {
            // These are the defaults returned when reading fails. A throw part way keeps any
            // fields already read, so a name read before a failed product id read is still
            // returned.
            String clientProductNumber = "";
            Int32 clientProductId = 0;
            UInt32 clientHardwareId = 0;

            try
            {
                // Both branches read the same three fields; only the accessor type differs.
                if (IsPICAInstalled() == true)
                {
                    Obrotro.ICA.PicaSessionParametersAccessors params_ = new Obrotro.ICA.PicaSessionParametersAccessors(Program.sessionID);
                    clientProductNumber = params_.ClientName;
                    clientProductId = params_.ClientProductId;
                    clientHardwareId = (UInt32)params_.ClientHardwareId;
                }
                else
                {
                    Obrotro.Ica.SessionParametersAccessors params_ = new Obrotro.Ica.SessionParametersAccessors(Program.sessionID);
                    clientProductNumber = params_.ClientName;
                    clientProductId = params_.ClientProductId;
                    clientHardwareId =  (UInt32)params_.ClientHardwareId; 
                }
            }
            catch (System.Exception e)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("Program::GetClientInfo::Exception occurred {0}", e.ToString());
            }

            GfxStatusIndicatorTracer.Cdf.TraceMsg("GetClientUID: Client Name = {0}",
                clientProductNumber);
            GfxStatusIndicatorTracer.Cdf.TraceMsg("GetClientUID: Client ProductId = {0}",
                clientProductId);
            // Logged as eight hex digits, so 255 becomes 000000ff.
            GfxStatusIndicatorTracer.Cdf.TraceMsg("GetClientUID: Client SerialNumber = {0}",
                clientHardwareId.ToString("x8"));


            return (clientProductNumber, clientProductId, clientHardwareId);

        }
    }
}
