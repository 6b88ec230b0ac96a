namespace Dravenor.Common.Data.ReportItems
{
    using System;

    using Dravenor.Vuem.Common.Libraries;

    /// <summary>
    /// Class holds the data belonging to Ressource floats data
    /// </summary>
    public class BaseFloatReportItem : BaseReportItem
    {
        #region Fields

        private float floatValue;

        private DateTime timeStamp;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value item.
        /// </summary>
        /// <value>The value.</value>
        public float Value
        {
            get { return floatValue; }
            set { floatValue = value; }
        }

        /// <summary>
        /// Gets or sets the time item.
        /// </summary>
        /// <value>The DateTime of the measurement.</value>
        public System.DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// Gets the Family (Memory, Cpu, ...).
        /// </summary>
        /// <value>The Family of the measurement.</value>
        public int FamilyOrCategory
        {
            // Computed on every read from TypeFamilyOrCategory and Value, with nothing cached, so
            // it always follows the current Value. Being read-only, it is not written when
            // serialized as a plain type.
            get
            {
                switch (this.TypeFamilyOrCategory)
                {
                    case TypeFamilyOrCategory.CpuUsageFamily:
                        {
                            return ReportItemHelper.GetCpuUsageFamily(this.Value);
                        }

                    case TypeFamilyOrCategory.FreeMemoryFamily:
                        {
                            return ReportItemHelper.GetFreeMoryFamily(this.Value);
                        }

                    case TypeFamilyOrCategory.DiskQueueLengthFamily:
                        {
                            return ReportItemHelper.GetDiskQueueLengthFamily(this.Value);
                        }

                    // Categories handled by the other report items, such as LoginCategory, yield
                    // -1 here.
                    default:
                        {
                            return -1;
                        }
                }
            }
        }
        #endregion
    }
}
