using Dravenor.Agents.Configuration.Internationalization;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// End of session possible behaviour.
    /// </summary>
    public enum EndOfSession
    {
        /// <summary>
        /// Members take their default values 0 to 3 in this order, so inserting or reordering them
        /// changes any value stored or sent as a number. The spelling Shudown is the member name
        /// and must match wherever it is referenced.
        /// </summary>
        Nothing, LogOff, Shudown, Restart
    }
}
