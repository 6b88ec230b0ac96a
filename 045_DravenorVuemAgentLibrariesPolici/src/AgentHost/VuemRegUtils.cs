namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Registry locations the per-user USV settings are written to, relative to the user's hive.
    /// </summary>
    internal static class VuemRegUtils
    {
        public const string PathUserEnvironmentSettings = @"Software\Policies\Microsoft\Windows";

        public const string PathUserLocalSettings = @"System";

        public const string RegValueVueLocalCacheType = "LocalProfileCacheDirectory";
    }
}
