// Written for 411_GLCD1200 from its family twin 326_Glcd1dv/src/Checker.cs (no part of GLCD1200 holds it; StartUp's F5 details call Checker.Verify).
using System;
using System.Data;
using System.Linq;

namespace Glcd1200
{
    public static class Checker
    {
        /// <summary>
        /// fieldList is ';'-separated, and only the text before the first ':' of each entry is
        /// looked up as a column name.
        /// </summary>
        public static void Verify(DataTable data, String fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;

            DataColumnCollection column = data.Columns;
            String[] f = fieldList.Split(";".ToCharArray());

            foreach (String t in f)
            {
                String[] _f = t.Split(":".ToCharArray());
                column.Contains(_f[0]);
            }
        }
    }
}
