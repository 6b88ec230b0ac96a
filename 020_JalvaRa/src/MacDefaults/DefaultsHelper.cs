using System;

namespace JalvaRa.MacDefaults
{
    public static class DefaultsHelper
    {
        /// <summary>
        /// The computer name shown to the user; the host name is the one Mono can read.
        /// </summary>
        public static string GetLocalizedComputerName()
        {
            return Environment.MachineName;
        }
    }
}
