namespace Dravenor.Common.Data.ReportItems
{
    using System;

    using Dravenor.Vuem.Common.Libraries;

    /// <summary>
    /// Class holds the data belonging to Ressource long type data
    /// </summary>
    public class BaseLongReportItem : BaseReportItem
    {
        #region Fields
        private long longValue;

        private DateTime timeStamp;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value item.
        /// </summary>
        /// <value>The value.</value>
        public long Value
        {
            // Ignored by FamilyOrCategory when the category is DeviceFamily.
            get { return longValue; }
            set { longValue = value; }
        }

        /// <summary>
        /// Gets or sets the time item.
        /// </summary>
        /// <value>The DateTime of the measurement.</value>
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// Gets the Family (ClientDuration, CPUScore, ...).
        /// </summary>
        /// <value>The Family of the measurement.</value>
        public int FamilyOrCategory
        {
            get
            {
                // Recomputed on every read from TypeFamilyOrCategory; nothing is cached.
                switch (this.TypeFamilyOrCategory)
                {
                    case TypeFamilyOrCategory.GlobalExecutionFamily:
                        {
                            return ReportItemHelper.GetGlobalExecutionFamily(this.Value);
                        }

                    // Unlike the other case, this one classifies Text rather than Value, and Text
                    // is null if never set.
                    case TypeFamilyOrCategory.DeviceFamily:
                        {
                            return ReportItemHelper.GetDeviceOsFamily(this.Text);
                        }

                    // Categories handled by the float and login-boot items return -1 here.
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
