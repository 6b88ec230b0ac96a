using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration
{
    /// <summary>
    /// Turns objects into DataRows of one shared table named after T. Columns are added the first
    /// time a DataMember property is seen.
    /// </summary>
    public abstract class BulkDataProviderBase<T>
    {
        private readonly List<T> _objectsList;

        private readonly DataTable _table;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BulkDataProviderBase{T}" /> class.
        /// </summary>
        /// <param name="type">The type to use to construct the DataTable.</param>
        protected BulkDataProviderBase(T type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            _table = new DataTable(typeof(T).Name);
            _objectsList = new List<T> { type };
        }

        /// <summary>
        ///     Initializes a new instance of the BulkDataProviderBase type using all types in the provided collection.
        /// </summary>
        /// <param name="types">Collection of objects to construct the DataTable.</param>
        protected BulkDataProviderBase(ICollection<T> types)
        {
            _table = new DataTable(typeof(T).Name);
            _objectsList = new List<T>();

            // Null items are not rejected here; they fail later when their row is built.
            foreach (var type in types)
            {
                _objectsList.Add(type);
            }
        }

        /// <summary>
        ///     Returns the built DataRows
        /// </summary>
        public virtual List<DataRow> Rows
        {
            get
            {
                // Rows are rebuilt on every get. An object whose row fails to build is dropped
                // silently, so the count can be lower than the input.
                return _objectsList.Select(GetDataRow).Where(t => t != null).ToList();
            }
        }
        /// <summary>
        ///     Returns a single DataRow representing a single Rule Type object to build into a DataTable.
        /// </summary>
        protected virtual DataRow GetDataRow(T type)
        {
            // Properties come from the runtime type, so a subclass can add columns beyond T's.
            var propertyInfo = type.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty);
            var dataRow = _table.NewRow();

            foreach (var info in propertyInfo)
            {
                foreach (var customAttribute in info.GetCustomAttributes(true))
                {
                    if (customAttribute is DataMemberAttribute dataMemberAttribute)
                    {
                        // The DataMember Name overrides the property name as the column name. Two
                        // properties that resolve to the same name share one column.
                        var propertyName = !string.IsNullOrEmpty(dataMemberAttribute.Name) ? dataMemberAttribute.Name : info.Name;
                        try
                        {
                            if (!dataRow.Table.Columns.Contains(propertyName))
                            {
                                // Column types come from the first object that adds them. A later
                                // value that cannot be stored there throws and drops that row.
                                dataRow.Table.Columns.Add(propertyName, info.PropertyType);
                            }

                            dataRow[propertyName] = info.GetValue(type, null);
                        }
                        catch (Exception)
                        {
                            // Any failure drops the whole row. Columns added before the failure
                            // stay on the shared table.
                            return null;
                        }
                        // Only the first DataMemberAttribute on a property is used.
                        break;
                    }
                }
            }
            return dataRow;
        }
    }
}
