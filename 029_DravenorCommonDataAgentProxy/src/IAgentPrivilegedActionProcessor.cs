/*
 * Declares an entity-setting processor whose overloads take a setting name, a numeric value or a
 * policy action.
 */
using Dravenor.Common.Data;

namespace Dravenor.Common.Data.Agent.Proxy
{
  public interface IAgentPrivilegedActionProcessor
  {
    bool ProcessEntitySetting(string settingName);

    bool ProcessEntitySetting(uint settingValue);

    bool ProcessEntitySetting(TransformerPolicyAction policyAction);
  }
}
