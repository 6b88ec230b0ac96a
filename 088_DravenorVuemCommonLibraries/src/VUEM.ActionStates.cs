using System;

namespace Dravenor.Vuem.Common.Libraries
{
    public enum VUEMActionState
    {
        Disabled = 0,
        Enabled = 1
    }

    /// <summary>
    /// Action states as the int State members hold them.
    /// </summary>
    public static class ActionState
    {
        public const int Disabled = 0;
        public const int Enabled = 1;
    }

    /// <summary>
    /// Flags of an action's State: an enabled action can be assigned, and an assigned copy is enabled.
    /// </summary>
    [Flags]
    public enum VUEMEntityOperationState
    {
        None = 0,
        Enabled = 1,
        Assignable = Enabled,
        Assigned = Enabled
    }

    /// <summary>
    /// Kinds of action group property (VUEMAssignedActionGroupProperty.PropertyType).
    /// </summary>
    public enum VUEMEntityPropertyType
    {
        None = 0,
        FilterRule = 1,
        TargetId = 2
    }

    /// <summary>
    /// The property kinds as the int PropertyType holds them.
    /// </summary>
    public static class ActionGroupProperty
    {
        public const int FilterRule = (int)VUEMEntityPropertyType.FilterRule;
        public const int TargetId = (int)VUEMEntityPropertyType.TargetId;
    }

    public static class VUEMConstant
    {
        /// <summary>Property name (lower case) of the action group entries that run an action once.</summary>
        public const string VUEM_PROPERTYVAL_RUNONCE = "runonce";
    }

    public enum VuemVersion
    {
        Legacy = 0,
        Enhanced = 1
    }

    /// <summary>
    /// The configuration an action was loaded from; null on the action when unknown.
    /// </summary>
    public class VuemItemDescriptor
    {
        public VuemDescriptor Vuem { get; set; }
    }

    public class VuemDescriptor
    {
        public VuemVersion Version { get; set; }
    }

    public static class VUEMEntityOperationStateExtensions
    {
        /// <summary>
        /// True when the int state carries every bit of the flag.
        /// </summary>
        public static bool HasAgentOperationStateFlag(this int state, VUEMEntityOperationState flag)
        {
            return ((VUEMEntityOperationState)state & flag) == flag;
        }
    }
}
