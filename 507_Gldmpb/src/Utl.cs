using System;
using System.Data;
using System.Diagnostics;
using System.Windows;

namespace Gldmpb
{
    static class Utl
    {
        /// <summary>
        /// Returns true without checking when the table has no columns or the list is null or
        /// empty. Entries are split on ';' and only the text before the first ':' is matched,
        /// case-sensitively, against column names.
        /// </summary>
        public static bool Verify(DataTable data, string fieldList)
        {
            bool functionReturnValue = false;

            if (data == null || data.Columns.Count == 0)
                return true;
            if (fieldList == null || fieldList.Length == 0)
                return true;

            functionReturnValue = false;
            DataColumnCollection dataCols = data.Columns;

            bool bIsPresent = false;

            string[] arrField = fieldList.Split(";".ToCharArray());
            string[] keyField;
            foreach (string varStr in arrField)
            {
                keyField = varStr.Split(":".ToCharArray());
                bIsPresent = false;
                for (int i = 0; i < dataCols.Count; i++)
                {
                    if (dataCols[i].ColumnName == keyField[0])
                    {
                        bIsPresent = true;
                        break;
                    }
                }

                // The results are ORed, so a single matching entry makes the whole list pass.
                // Names that do not match are only written to debug output.
                functionReturnValue = functionReturnValue | bIsPresent;

                if (bIsPresent == false)
                    Debug.WriteLine(string.Format("Column {0} is invalid.", keyField[0]));
            }

            // The message appears only when no listed entry matches any column.
            if (functionReturnValue == false)
                MessageBox.Show("Khai báo str Browse không đúng.");

            return functionReturnValue;
        }
    }
}
