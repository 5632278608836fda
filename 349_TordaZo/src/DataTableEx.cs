using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalroTra;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;

namespace TordaZo
{
    public static class DataTableEx
    {
        /// <summary>
        /// Tạo DataTable mới chỉ gồm các cột được truyền vào và gộp dữ liệu
        /// </summary>
        /// <param name="target">DataTable nguồn</param>
        /// <param name="sourceRows">Mảng DataRow đầu vào (thường từ dt.Select())</param>
        /// <param name="colPairs">Dictionary ánh xạ tên cột dùng như cấu trúc mới {{new,old}} , trường hợp cột cũ là cột mới thì bỏ qua</param>
        /// <param name="selectedColumns">Danh sách các cột mới trong DataTable mới muốn giữ lại. Bao gồm cột từ colPairs và cột mới bổ sung</param>
        /// <returns>DataTable mới với dữ liệu gom nhóm hash_inv</returns>
        /// <example>oldDataTable.CopySelectedColumns(selectedRows, colPairs, new[] { "hash_inv", "so_luong1", "tien2", "thue_nk2"});</example>
        public static DataTable CopySelectedColumns(this DataTable target, DataRow[] sourceRows, Dictionary<string, string> colPairs, params string[] selectedColumns)
        {
            // Names in selectedColumns that target lacks are not created here.
            DataTable result = new DataTable();

            // Thêm các cột cần giữ (nếu tồn tại)
            foreach (var col in selectedColumns)
            {
                if (target.Columns.Contains(col))
                {
                    DataColumn sourceCol = target.Columns[col];
                    result.Columns.Add(new DataColumn(col, sourceCol.DataType));
                }
            }

            // With no rows the result keeps the new names, because the renaming below is skipped.
            if (sourceRows.Length == 0) return result;

            DataTable sourceTable = sourceRows[0].Table;

            // Gộp dữ liệu theo hash_inv
            var groupedRows = sourceRows
                .GroupBy(x => x["hash_inv"].ToString().Trim())
                .Select(x =>
                {
                    // Built from sourceTable's schema but never added to it; it only carries the
                    // grouped values into result.
                    DataRow newRow = sourceTable.NewRow();
                    // One row per trimmed hash_inv, with every other selected column summed
                    // through ToDec. Example: rows ("A", so_luong1 2) and ("A ", so_luong1 3) give
                    // ("A", 5).
                    foreach (var colName in selectedColumns)
                    {
                        if (!result.Columns.Contains(colName)) continue;
                        if (colName == "hash_inv")
                            newRow[colName] = x.Key;
                        else
                            newRow[colName] = x.Sum(y => y[colName].ToDec());
                    }
                    return newRow;
                })
                .ToArray();

            foreach (var row in groupedRows)
            {
                var newRow = result.NewRow();
                foreach (var col in selectedColumns)
                {
                    if (result.Columns.Contains(col)) newRow[col] = row[col];
                }
                result.Rows.Add(newRow);
            }

            // Đổi tên cột cho phù hợp như DataTable gốc
            foreach (var pair in colPairs)
            {
                // Keys are the new names and values the names from the original table. Pairs whose
                // new column is absent are skipped.
                if (result.Columns.Contains(pair.Key))
                    result.Columns[pair.Key].ColumnName = pair.Value;
            }

            return result;
        }

        /// <summary>
        /// Cập nhật cột trong DataTable 'target' dựa vào DataTable 'source'
        /// và ánh xạ giữa tên cột trong 2 bảng.
        /// </summary>
        /// <param name="target">Bảng cần cập nhật (ví dụ invtablePN)</param>
        /// <param name="source">Bảng nguồn cập nhật (ví dụ invtable854)</param>
        /// <param name="keyColumn">Tên cột chứa giá trị so sánh (ví dụ "ma_vt")</param>
        /// <param name="columnMapping">
        /// Dictionary ánh xạ cột: key là tên cột trong source, value là tên cột trong target
        /// Ví dụ: { {"ten_vt", "ten_vt_tregia"}, {"dvt", "dvt_tregia"} }
        /// </param>
        public static void UpdateColumnsByKey(this DataTable target, DataTable source, string keyColumn, Dictionary<string, string> columnMapping)
        {
            // Each source row updates only the first target row with the same key. With duplicate
            // source keys the last one wins, and rows with a null key are skipped.
            foreach (DataRow sourceRow in source.Rows)
            {
                if (sourceRow.IsNull(keyColumn)) continue;

                string key = sourceRow[keyColumn].ToString();
                // Single quotes are doubled so the key stays one string literal in the Select
                // filter.
                DataRow[] found = target.Select($"{keyColumn} = '{key.Replace("'", "''")}'");

                if (found.Length > 0)
                {
                    DataRow targetRow = found[0];

                    foreach (var map in columnMapping)
                    {
                        string sourceCol = map.Key;
                        string targetCol = map.Value;

                        // Mappings whose source column is missing are ignored.
                        if (source.Columns.Contains(sourceCol))
                        {
                            if (!target.Columns.Contains(targetCol))
                            {
                                // Created on demand with the source column's type, so this and
                                // later rows can write to it.
                                target.Columns.Add(targetCol, source.Columns[sourceCol].DataType);
                            }

                            targetRow[targetCol] = sourceRow[sourceCol];
                        }
                    }
                }
            }
        }
    }
}
