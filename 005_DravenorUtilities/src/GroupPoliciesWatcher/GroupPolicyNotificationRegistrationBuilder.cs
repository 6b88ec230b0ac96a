/*
 * Creates registrations for GroupPolicyWatcher; it is virtual so that tests can supply
 * substitutes.
 */
namespace Dravenor.Utilities.GroupPoliciesWatcher
{
    public class GroupPolicyNotificationRegistrationBuilder
    {
        public virtual GroupPolicyNotificationRegistration CreateRegistration()
        {
            return new GroupPolicyNotificationRegistration();
        }
    }
}
