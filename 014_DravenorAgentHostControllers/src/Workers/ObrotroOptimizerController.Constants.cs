namespace Dravenor.Agent.Host.Controllers.Workers
{
    public partial class ObrotroOptimizerController
    {
        /// <summary>Folders and core script of the optimizer below the agent path.</summary>
        private const string TEMPLATE_FOLDER = @"ObrotroOptimizer\Templates\";
        private const string SCRIPTS_FOLDER = @"ObrotroOptimizer\Scripts\";
        private const string CORE_CS_PATH = @"ObrotroOptimizer\ObrotroOptimizer.ps1";

        /// <summary>Runs ahead of the core script in the same pipeline; stops on the first error.</summary>
        private const string RETURN_DEF_SCRIPT = "$ErrorActionPreference = 'Stop'";

        /// <summary>Parameter names of the core script.</summary>
        private const string CS_TEMPLATE_NAME = "Template";
        private const string CS_OUT_PATH_NAME = "OutputPath";
        private const string CS_SELECTED_GROUPS_NAME = "SelectedGroups";

        /// <summary>Where the core script writes its results.</summary>
        private string outPutPath => _AgentServiceSettings.RuntimeValues.AgentPath + @"ObrotroOptimizer\Logs\";
    }
}
