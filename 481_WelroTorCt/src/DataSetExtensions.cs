/*
 * Lists, in ascending order, the zero-based indexes of a DataSet's tables that have at least one
 * row; tables with 0, 3 and 1 rows give [1, 2].
 */
using System.Collections.Generic;
using System.Data;

namespace WelroTorCt
{
    public static class DataSetExtensions
    {
        public static List<int> GetIndexesOfTableContainsData(this DataSet ds)
        {
            List<int> indexesOfTablesContainsData = new List<int>();

            for (int i = 0; i < ds.Tables.Count; i++)
            {
                var table = ds.Tables[i];

                // With no non-empty tables the result is an empty list, not null.
                if (table.Rows.Count == 0)
                {
                    continue;
                }

                indexesOfTablesContainsData.Add(i);
            }

            return indexesOfTablesContainsData;
        }
    }
}
