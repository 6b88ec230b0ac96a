using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    /// <summary>
    ///     Constructs a DataTable representation of the passed in WemPrivilegeMgmtRule type(s) that can be used to insert into an SQL server
    ///     table with the expected schema.
    /// </summary>
    public class WemPrivilegeMgmtBulkDataProvider : BulkDataProviderBase<WemPrivilegeMgmtRule>
    {
        /// <summary>
        /// Wraps one rule; a null rule throws ArgumentNullException in the base.
        /// </summary>
        public WemPrivilegeMgmtBulkDataProvider(WemPrivilegeMgmtRule type)
            : base(type)
        { }

        /// <summary>
        /// Copies the collection, so later changes to it do not affect the rows. A null collection
        /// throws when the base enumerates it.
        /// </summary>
        public WemPrivilegeMgmtBulkDataProvider(ICollection<WemPrivilegeMgmtRule> types)
            : base(types)
        { }
    }
}
