using System;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Key of MultiSessionOptimizationController.UserOptimizationInfor: a user, known by its SID.
    /// Two instances built from the same SID are equal, so a new instance finds the entry another
    /// one added.
    /// </summary>
    public class UserInfor
    {
        public readonly string _userSid;
        public readonly object _locker = new object();
        public bool _userReconnected;

        public UserInfor(string userSid)
        {
            _userSid = userSid;
        }

        public override bool Equals(object obj)
        {
            return obj is UserInfor other && string.Equals(_userSid, other._userSid, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return _userSid == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_userSid);
        }
    }
}
