namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// Supported state for enabling or disabling state machine
    /// </summary>
    public enum SwitchState
    {        
        /// <summary>
        /// None is the default value (0), so an uninitialized field is neither Disable nor Enable.
        /// </summary>
        None,
        Disable,
        Enable
    }
}
