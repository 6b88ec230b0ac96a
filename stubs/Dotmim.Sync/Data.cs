// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the in-memory set of
// tables and rows a sync step carries (DmSet) and its serializable form (DmSetSurrogate).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dotmim.Sync.Enumerations;

namespace Dotmim.Sync.Data
{
    /// <summary>
    /// Tables, columns and rows are plain lists in this stub, while the library's DmSet keeps them
    /// in its own collection types tied to their owning set and table.
    /// </summary>
    [Serializable]
    public class DmSet
    {
        public string DmSetName { get; set; }

        public List<DmTable> Tables { get; set; } = new List<DmTable>();
    }

    [Serializable]
    public class DmTable
    {
        public string TableName { get; set; }

        public List<DmColumn> Columns { get; set; } = new List<DmColumn>();

        public List<string> PrimaryKeys { get; set; } = new List<string>();

        public List<DmRow> Rows { get; set; } = new List<DmRow>();
    }

    [Serializable]
    public class DmColumn
    {
        public string ColumnName { get; set; }

        public Type DataType { get; set; }

        public bool AllowDBNull { get; set; } = true;
    }

    /// <summary>
    /// A row here holds one array of values and a state, while the library's DmRow also keeps an
    /// original version of its values beside the current one.
    /// </summary>
    [Serializable]
    public class DmRow
    {
        public DmRowState RowState { get; set; }

        /// <summary>One value a column, in column order; null for a database NULL.</summary>
        public object[] ItemArray { get; set; }
    }
}

namespace Dotmim.Sync.Data.Surrogate
{
    using Dotmim.Sync.Data;

    [Serializable]
    public class DmSetSurrogate : IDisposable
    {
        public DmSetSurrogate()
        {
        }

        public DmSetSurrogate(DmSet set)
        {
            if (set == null)
            {
                return;
            }

            this.DmSetName = set.DmSetName;
            this.Tables = set.Tables.Select(t => new DmTableSurrogate
            {
                TableName = t.TableName,
                Columns = t.Columns.Select(c => new DmColumnSurrogate { ColumnName = c.ColumnName, DataType = c.DataType.FullName, AllowDBNull = c.AllowDBNull }).ToList(),
                PrimaryKeys = t.PrimaryKeys.ToList(),
                RowStates = t.Rows.Select(r => r.RowState).ToList(),
                Records = t.Rows.Select(r => r.ItemArray).ToList()
            }).ToList();
        }

        public string DmSetName { get; set; }

        public List<DmTableSurrogate> Tables { get; set; } = new List<DmTableSurrogate>();

        /// <summary>
        /// Values are turned back into their column's type, since a JSON payload brings numbers as
        /// Int64/Double, GUIDs as text and binary data as base64 text.
        /// </summary>
        public DmSet ConvertToDmSet()
        {
            var set = new DmSet { DmSetName = this.DmSetName };

            foreach (var t in this.Tables)
            {
                var table = new DmTable
                {
                    TableName = t.TableName,
                    Columns = t.Columns.Select(c => new DmColumn { ColumnName = c.ColumnName, DataType = Type.GetType(c.DataType, true), AllowDBNull = c.AllowDBNull }).ToList(),
                    PrimaryKeys = t.PrimaryKeys.ToList()
                };

                for (int i = 0; i < t.Records.Count; i++)
                {
                    var values = new object[table.Columns.Count];
                    for (int c = 0; c < values.Length; c++)
                    {
                        values[c] = ConvertValue(t.Records[i][c], table.Columns[c].DataType);
                    }

                    table.Rows.Add(new DmRow { RowState = t.RowStates[i], ItemArray = values });
                }

                set.Tables.Add(table);
            }

            return set;
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || value is DBNull || type.IsInstanceOfType(value))
            {
                return value is DBNull ? null : value;
            }

            if (type == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }

            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(value.ToString());
            }

            if (type == typeof(DateTime))
            {
                return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public void Clear()
        {
            this.Tables.Clear();
        }

        public void Dispose()
        {
            this.Clear();
        }
    }

    [Serializable]
    public class DmTableSurrogate
    {
        public string TableName { get; set; }

        public List<DmColumnSurrogate> Columns { get; set; } = new List<DmColumnSurrogate>();

        public List<string> PrimaryKeys { get; set; } = new List<string>();

        public List<DmRowState> RowStates { get; set; } = new List<DmRowState>();

        public List<object[]> Records { get; set; } = new List<object[]>();
    }

    [Serializable]
    public class DmColumnSurrogate
    {
        public string ColumnName { get; set; }

        /// <summary>Full name of the column's .NET type, e.g. System.Int32.</summary>
        public string DataType { get; set; }

        public bool AllowDBNull { get; set; }
    }
}
