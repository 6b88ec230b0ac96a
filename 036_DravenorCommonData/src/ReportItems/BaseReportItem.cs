/*
 * Base for report rows, storing a TypeFamilyOrCategory selector, user, agent and process IDs, and
 * two free text fields, all as plain get/set properties.
 */
namespace Dravenor.Common.Data.ReportItems
{
    /// <summary>
    /// Class holds the data belonging to base report items.
    /// </summary>
    public class BaseReportItem
    {
        #region Fields

        private TypeFamilyOrCategory typeFamilyOrCategory;

        private long idUser;

        private long idAgent;

        private long idProcess;

        private string text;

        private string text2;
        #endregion

        #region Properties

        /// <summary>
        /// BaseFloatReportItem, BaseLongReportItem and BaseLoginBootReportItem switch on this value
        /// to choose which ReportItemHelper method computes their FamilyOrCategory. Each returns -1
        /// for a value its own switch does not list.
        /// </summary>
        public TypeFamilyOrCategory TypeFamilyOrCategory
        {
            get { return typeFamilyOrCategory; }
            set { typeFamilyOrCategory = value; }
        }

        public long IdUser
        {
            get { return idUser; }
            set { idUser = value; }
        }

        public long IdAgent
        {
            get { return idAgent; }
            set { idAgent = value; }
        }

        public long IdProcess
        {
            get { return idProcess; }
            set { idProcess = value; }
        }

        /// <summary>
        /// When TypeFamilyOrCategory is DeviceFamily, BaseLongReportItem passes this Text, not its
        /// numeric Value, to GetDeviceOsFamily.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string Text2
        {
            get { return text2; }
            set { text2 = value; }
        }
        #endregion
    }
}
