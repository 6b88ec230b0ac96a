using System;
using Dravenor.Common.Data.Contracts;

namespace Dravenor.Common.Data.Agent {
    /// <summary>
    /// This class is responsible for managing the local mapped account helper.
    /// It is designed to inject an implementation of IAgentLocalMappedAccountHelper
    /// from an external in-process library as this class is common.
    /// </summary>
    public static class AgentLocalMappedAccountHelper {
        private static volatile IAgentLocalMappedAccountHelper s_helper;
        private static readonly object s_syncObject = new object();

        /// <summary>
        /// This represents the local implementation of the IAgentLocalMappedAccountHelper based class.
        /// </summary>
        public static IAgentLocalMappedAccountHelper Instance {
            get {
                return s_helper ?? throw new ArgumentNullException(Strings.AgentLocalMappedAccountHelper_instance_is_not_initialized);
            }
        }

        public static void Initialize(IAgentLocalMappedAccountHelper helper) {
            lock (s_syncObject) {
                if (s_helper == null) {
                    s_helper = helper;
                }
            }
        }
    }
}
