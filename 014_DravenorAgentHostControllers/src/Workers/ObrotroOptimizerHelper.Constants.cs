namespace Dravenor.Agent.Host.Controllers.Workers
{
    public static partial class ObrotroOptimizerHelper
    {
        /// <summary>Start of the OS name built from the product name, e.g. "WIN 10 22H2".</summary>
        private const string WINKeyWord = "WIN ";

        /// <summary>Separator between the OS version and its release id.</summary>
        private const string WINVersionSpace = " ";

        /// <summary>OS name read from the product name of a client (desktop) edition.</summary>
        public const string CLIENT_SKU = "Client";

        /// <summary>The groups of an optimizer template and their display name and id elements.</summary>
        private const string GroupListQueryForTemplate = "//Group";
        private const string DisplayNameTag = "DisplayName";
        private const string IdTag = "Id";
    }
}
