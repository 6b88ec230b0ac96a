using System.Collections.Generic;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Directory look-ups the policy editor needs: account name and SID string translation, and
    /// finding organisational units by name.
    /// </summary>
    public interface IAdProxies
    {
        string LookupAccountName(string sid);

        string LookupAccountSid(string name);

        IList<string> LookupOrgUnit(string name);
    }
}
