namespace Dravenor.Common.Data.ReportItems
{
    using System;

    using Dravenor.Vuem.Common.Libraries;

    /// <summary>
    /// Class holds the data belonging to Login and boot report item.
    /// </summary>
    public class BaseLoginBootReportItem : BaseReportItem
    {
        #region Fields
        /// <summary>
        /// Duration field
        /// </summary>
        private long duration;

        /// <summary>
        /// Time field
        /// </summary>
        private DateTime time;
                
        /// <summary>
        /// Date field
        /// </summary>
        private DateTime date;

        /// <summary>
        /// Time2 field
        /// </summary>
        private DateTime time2;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the duration item.
        /// </summary>
        /// <value>The value.</value>
        public long Duration
        {
            // A long with no unit or range check here. Every category below reads it, and a
            // negative value is passed on unchanged.
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Gets or sets the time item.
        /// </summary>
        /// <value>The time of the measurement.</value>
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Gets or sets the date item.
        /// </summary>
        /// <value>The date of the measurement.</value>
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Gets or sets the time item.
        /// </summary>
        /// <value>The time of the measurement.</value>
        public DateTime Time2
        {
            // A separate DateTime from Time. Both default to DateTime.MinValue, and nothing keeps
            // them in any order.
            get { return time2; }
            set { time2 = value; }
        }

        /// <summary>
        /// Gets the Family (login, boot, ...).
        /// </summary>
        /// <value>The Family of the measurement.</value>
        public int FamilyOrCategory
        {
            // Computed on each read. All three handled categories classify Duration, never Time,
            // Date or Time2, so only changing Duration changes the result.
            get
            {
                switch (this.TypeFamilyOrCategory)
                {
                    case TypeFamilyOrCategory.LoginCategory:
                        {
                            return ReportItemHelper.GetLoginCategory(this.Duration);
                        }

                    case TypeFamilyOrCategory.BootCategory:
                        {
                            return ReportItemHelper.GetBootCategory(this.Duration);
                        }

                    case TypeFamilyOrCategory.LoginTimeFamily:
                        {
                            return ReportItemHelper.GetLoginTimeFamily(this.Duration);
                        }

                    // Any other category returns -1, including the CPU, memory and disk families
                    // that BaseFloatReportItem handles.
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
