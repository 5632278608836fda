/*
 * Collapses invoice rows into one summed row per hash and copies mapped column values from one
 * table into another by matching a key column. CopySelectedColumns builds a fresh table whose
 * schema comes from the target table, fills it from the supplied rows, and only then applies the
 * renames in colPairs. UpdateColumnsByKey changes the target table in place, adding any mapped
 * column it lacks before writing to it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalnoLio;

namespace SeldaVia
{
    public static class DataTableEx
    {
        /// <summary>
        /// Only selected columns that exist in target are created, using target's data types.
        /// Source rows are grouped by trimmed hash_inv, so "A " and "A" fall into one group. Each
        /// other kept column is summed through Sys.Data.ToDec: amounts 100 and 50 in that group
        /// yield one row holding 150. An empty sourceRows array returns the empty table with its
        /// columns.
        /// </summary>
        public static DataTable CopySelectedColumns(this DataTable target, DataRow[] sourceRows, Dictionary<string, string> colPairs, params string[] selectedColumns)
        {
            var tbl = new DataTable();
            foreach (var colName in selectedColumns)
            {
                if (!target.Columns.Contains(colName)) continue;
                var sourceColumn = target.Columns[colName];
                var newColumn = new DataColumn(colName, sourceColumn.DataType);
                tbl.Columns.Add(newColumn);
            }
            // The early return is needed because the next line reads the table from the first row.
            if (sourceRows.Length == 0) return tbl;
            var sourceTable = sourceRows[0].Table;
            var rowsHash = sourceRows.GroupBy(x => x["hash_inv"].ToString().Trim()).Select(x =>
            {
                // Grouped rows use the source table's schema. Selected columns that target lacks
                // are skipped.
                var row = sourceTable.NewRow();
                foreach (var colName in selectedColumns)
                {
                    if (!tbl.Columns.Contains(colName)) continue;
                    if (colName == "hash_inv") row[colName] = x.Key;
                    else row[colName] = x.Sum(y => Sys.Data.ToDec(y[colName]));
                }
                return row;
            }).ToArray();
            // Rows are copied by column name before any rename, so the lookups still use the
            // original names.
            foreach (var tempRow in rowsHash)
            {
                var newRow = tbl.NewRow();
                foreach (var colName in selectedColumns) if (tbl.Columns.Contains(colName)) newRow[colName] = tempRow[colName];
                tbl.Rows.Add(newRow);
            }

            // A rename applies only when its key names a column that was kept; keys not in the new
            // table are ignored.
            foreach (var colPair in colPairs) if (tbl.Columns.Contains(colPair.Key)) tbl.Columns[colPair.Key].ColumnName = colPair.Value;
            return tbl;
        }

        public static void UpdateColumnsByKey(this DataTable target, DataTable source, string keyColumn, Dictionary<string, string> columnMapping)
        {
            // Source rows with a null key are skipped, and so are rows with no match in target.
            foreach (DataRow sourceRow in source.Rows)
            {
                if (sourceRow.IsNull(keyColumn)) continue;
                string keyValue = sourceRow[keyColumn].ToString();
                // The key is placed inside single quotes with embedded quotes doubled, so the
                // filter compares it as a string literal. Only the first matching target row is
                // updated.
                DataRow[] targetRows = target.Select(string.Format("{0} = '{1}'", keyColumn, keyValue.Replace("'", "''")));
                if (targetRows.Length == 0) continue;
                DataRow targetRow = targetRows[0];
                foreach (var colMap in columnMapping)
                {
                    string sourceColName = colMap.Key;
                    string targetColName = colMap.Value;
                    if (!source.Columns.Contains(sourceColName)) continue;
                    // A newly added target column takes the source column's type and stays null in
                    // every row this loop does not write.
                    if (!target.Columns.Contains(targetColName)) target.Columns.Add(targetColName, source.Columns[sourceColName].DataType);
                    targetRow[targetColName] = sourceRow[sourceColName];
                }
            }
        }
    }
}
