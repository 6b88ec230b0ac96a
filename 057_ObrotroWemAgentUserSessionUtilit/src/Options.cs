/*
 * BaseOptions supplies the shared -d/--debug switch, and FilterOptions is the filter verb carrying
 * the --group-policy cache key.
 */
using CommandLine;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal class BaseOptions
    {
        [Option('d', "debug", HelpText = "Enable debug mode.")]
        public bool Debug { get; set; }
    }

    [Verb("filter", false, HelpText = "Filter WEM actions.")]
    internal class FilterOptions : BaseOptions
    {
        [Option("group-policy", HelpText = "Input group policy to be filtered.")]
        public string GroupPolicyCacheKey { get; set; }
    }
}
