/*
 * Holds a policy command's integer return code and standard output; Success means the code was
 * zero.
 */
namespace Dravenor.Common.Data.Agent.Proxy.GroupPolicy
{
    public class PolicyProcessingResult
    {
        public PolicyProcessingResult()
        {
        }

        public int ReturnCode { get; set; }

        public bool Success => ReturnCode == 0;

        public string Stdout { get; set; }
    }
}
