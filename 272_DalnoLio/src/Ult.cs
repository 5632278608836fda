/*
 * For each string column of a table, reports the longest value found and its length, as rows of a
 * three-column table named info.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;

namespace DalnoLio
{
    public class Ult
    {
        public static DataTable CheckDataMaxLength(DataTable tbl)
        {
            var tempTable = new DataTable("info");
            tempTable.Columns.Add("name");
            tempTable.Columns.Add("maxlength");
            tempTable.Columns.Add("data");

            foreach (DataColumn col in tbl.Columns)
            {
                if(Type.GetTypeCode(col.DataType)!= TypeCode.String)
                    continue;

                // Null cells become empty strings here, so they count as length zero; among
                // equally long values the first row wins; a table with no rows adds nothing for
                // the column.
                var r = tbl.Rows.Cast<DataRow>().OrderByDescending(x => x[col.ColumnName].ToString().Length).FirstOrDefault();
                if (r == null) continue;
                var length = r[col.ColumnName].ToString().Length;

                tempTable.Rows.Add(col.ColumnName, length, r[col.ColumnName].ToString());
            }
            return tempTable;
        }

    }
}
