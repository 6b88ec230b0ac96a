/*
 * Looks up an app setting by key, reporting success through the return value.
 */
namespace ObdaVik.Services
{
    public interface IConfigurationService
    {
        bool TryGetAppSetting(string key, out string value);
    }
}
