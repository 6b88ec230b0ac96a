/*
 * Turns one or more model objects into DataRows of a DataTable named after T, ready for bulk
 * loading. The row builder reads each public instance property that carries DataMemberAttribute.
 * The first time a name is seen it adds a column typed as that property, then it copies the value
 * in. All rows share the single table, so its columns grow as rows are built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration
{
    public abstract class BulkDataProviderBase<T>
    {
        private readonly List<T> _types;
        /// <summary>
        /// The one table shared by every row this instance creates; columns are added to it lazily
        /// by GetDataRow.
        /// </summary>
        private readonly DataTable _typeTable;

        #region Constructors

        protected BulkDataProviderBase(T type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(@"Invalid BulkDataProvider type.");
            }

            _typeTable = new DataTable(typeof(T).Name);
            _types = new List<T> { type };
        }

        /// <summary>
        /// Copies the items into a private list, so later changes to the passed collection are not
        /// seen by Rows.
        /// </summary>
        protected BulkDataProviderBase(ICollection<T> types)
        {
            _typeTable = new DataTable(typeof(T).Name);
            _types = new List<T>();

            foreach (T type in types)
            {
                _types.Add(type);
            }
        }

        #endregion

        #region Properties

        public virtual List<DataRow> Rows
        {
            // Builds fresh rows on every read. An item whose values could not be stored yields
            // null from GetDataRow and is dropped, so the list can be shorter than the item count.
            get { return _types.Select(GetDataRow).Where(t => t != null).ToList(); }
        }

        #endregion

        #region Methods

        protected virtual DataRow GetDataRow(T type)
        {
            var properties = type.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty);

            var dataRow = _typeTable.NewRow();

            foreach (var property in properties)
            {
                // Passing true includes attributes inherited from base declarations of the
                // property.
                var customAttributes = property.GetCustomAttributes((true));
                foreach (var customAttribute in customAttributes)
                {
                    var attribute = customAttribute as DataMemberAttribute;

                    if (attribute == null)
                        continue;

                    // The column name is the DataMember Name when one is set, otherwise the
                    // property name.
                    string name = !string.IsNullOrEmpty(attribute.Name) ? attribute.Name : property.Name;

                    try
                    {
                        // A column keeps the type of the first property that created it. Any
                        // exception while adding the column or storing the value makes the method
                        // return null, which drops the whole item from Rows.
                        if (!dataRow.Table.Columns.Contains(name))
                            dataRow.Table.Columns.Add(name, property.PropertyType);
                        dataRow[name] = property.GetValue(type, null);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    // Stops after the first DataMemberAttribute, so each property fills at most
                    // one column.
                    break;
                }
            }
            return dataRow;
        }

        #endregion
    }
}
