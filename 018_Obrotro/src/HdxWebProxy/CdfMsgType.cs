namespace Obrotro.HdxWebProxy
{
    /// <summary>
    /// Types of CDF message structures.
    /// Must be consistent with the list defined in cdf_api.h.
    /// </summary>
    public enum CdfMsgType
    {
        /// <summary>
        /// A simple text message.
        /// </summary>
        MESSAGE,

        /// <summary>
        /// The function's entry point, and the arguments.
        /// </summary>
        ENTRY,

        /// <summary>
        /// The function's exit point, and the return values.
        /// </summary>
        EXIT,

        /// <summary>
        /// An error message.
        /// </summary>
        ERROR,
    }
}
