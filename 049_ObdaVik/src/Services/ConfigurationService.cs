/*
 * Reads an appSettings value and returns true only when the key exists.
 */
using System.Configuration;

namespace ObdaVik.Services
{
    public class ConfigurationService : IConfigurationService
    {
        public bool TryGetAppSetting(string key, out string value)
        {
            value = ConfigurationManager.AppSettings[key];
            return value != null;
        }
    }
}
