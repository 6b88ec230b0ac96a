/*
 * Shared constants: product naming strings, a cache folder name, and the registry key path and
 * value name used to locate the install location.
 */
namespace ObdaVik
{
    public static class Globals
    {
        public const string CompanyName = "Obrotro";
        public const string ProductName = "Obrotro Files";
        public const string Cache = "Cache";

        // Reg key property names
        public const string BaseApplicationKey = @"SOFTWARE\Obrotro\Obrotro Files";
        public const string InstallLocationKey = "InstallLocation";
    }
}
