namespace Dravenor.Common.Data
{
    /// <summary>
    /// The XenMobile hard-encoded common values.
    /// </summary>
    public class XenMobileValues
    {
        /// <summary>
        /// Defines a XenMobile Site Online Id.
        /// </summary>
        public const string XenMobileSiteName = "XMS-213A9533-9C02-48CC-A107-97B94F418407";
    }
}
