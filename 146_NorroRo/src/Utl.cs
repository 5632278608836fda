using System;
using System.Data;
using System.Windows;

namespace NorroRo
{
    static class Utl
    {
        /// <summary>
        /// Returns true for a null or column-less table or an empty list. Otherwise it splits the
        /// list on ';' and takes the part before ':' in each item as a column name, passing if at
        /// least one name matches a column exactly; "a:10;b:20" against a table with only column b
        /// passes. When none match it shows a message and returns false.
        /// </summary>
        public static Boolean Verify(DataTable data, String fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return true;
            if (fieldList == null || fieldList.Length == 0)
                return true;

            Boolean found = false;
            Boolean result = false;
            DataColumnCollection use = data.Columns;

            String[] items = fieldList.Split(";".ToCharArray());
            String[] pair;
            for (int i = 0; i < items.Length; i++)
            {
                pair = items[i].Split(":".ToCharArray());

                found = false;
                for (int j = 0; j < use.Count; j++)
                {
                    if (use[j].ColumnName == pair[0])
                    {
                        found = true;
                        break;
                    }
                }
                result |= found;
            }
            if (!result)
                MessageBox.Show("Khai báo str Browse không đúng.");
            return result;
        }
    }
}
