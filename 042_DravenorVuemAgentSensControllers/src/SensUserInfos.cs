/*
 * Holds a session id, an integer protocol type and a user name in a mutable struct, so every
 * assignment or argument pass copies all three fields instead of sharing them.
 */
using Dravenor.Utilities.Common;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    public struct SensUserInfos
    {
        private uint _sessionId;
        private int _protocolType;
        private string _userName;

        public uint SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        public int ProtocolType
        {
            get { return _protocolType; }
            set { _protocolType = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
    }
}
