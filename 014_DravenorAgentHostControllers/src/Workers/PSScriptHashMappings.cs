/*
 * Holds a fixed lookup from 64-character lowercase hexadecimal strings to PowerShell script file
 * names, eight entries in all. It is exposed through one static field, so callers can resolve a
 * string to a script name without creating an instance.
 */
using System.Collections.Generic;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public class PSScriptHashMappings
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so the same digits in uppercase
        /// find nothing. An absent key makes the indexer throw, while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<string, string> PSScriptHashDictionary = new Dictionary<string, string>
        {
            { "60f5fc6fa1de8c757f94205c18dab52be40b88a2fce3d4f605eb9b1dc818648e", "ElevateCommandScriptMachineTimezone.ps1" },
            { "c3ab8ff13720e8ad9047dd39466b3c8974e592c2fa383d4a3960714caef0c4f2", "SetExecutionPolicyScript.ps1" },
            { "05a79cceffd54e3418fe6f68ff271388dd5f8f6ad2500bd9bb4226776c5f5aa9", "RegisterAgentBeforeShutdown.ps1" },

            { "e334ac31d555fe2d305acc930bd6b55f1cc736540080a09e50ee609f500ab7b1", "ElevateCommandScriptPowerCleanup.ps1" },
            { "ce3cbeec6446df8758a815b718dba53d80b17f974b9905cae09c3494052a323e", "ElevateCommandScriptPower.ps1" },
            { "2b557a333d36eff00064cad0eff3e1d829a84f5677621da18d2af8a949033498", "ElevateCommandScriptMachineDisplayDevices.ps1" },

            { "561a53545eafac62b4d737fbdfd370fe5d30c55ca6fdb4da7d8ca19b21a8d47e", "ElevateCommandScriptDefaultDefender.ps1" },
            { "678e0c96eaad92caadf8e39ddec88c8e8396f7dc6556df5fcee1b4dc120ab0c9", "ElevateCommandScriptERServices.ps1" }
        };
    }
}
