namespace Obrotro.VirtApp.Vda.Launcher
{
    using System.Reflection;

    /// <summary>
    /// The global constants.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Gets the module name.
        /// </summary>
        public static string ModuleName => moduleName;

        /// <summary>
        /// The module name.
        /// </summary>
        private static readonly string moduleName = Assembly.GetExecutingAssembly().GetName().Name;
    }
}
