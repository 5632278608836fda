using System;
using System.Data;
using System.Data.OleDb;

namespace ImportDataTest
{
    /// <summary>
    /// Reads the first worksheet of the chosen workbook into the table "DataExcel" that
    /// C_ImportVoucher.UploadTable sends to the staging table. Each template row (DataImpStruct
    /// table 0) names a field (col) and its Excel column letter (header); the first sheet row holds
    /// the captions, every following non-empty row becomes one record with its Excel row number in
    /// cell_ex. StrBrowse is the browse field list of these fields.
    /// </summary>
    public static class C_GetDataExcel
    {
        public static string StrBrowse = string.Empty;

        public static DataSet GetData(string fileName, DataTable tbStruct)
        {
            string cnnString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";Extended Properties=\"Excel 12.0;HDR=NO;IMEX=1\"";
            DataTable sheet = new DataTable();
            using (OleDbConnection cnn = new OleDbConnection(cnnString))
            {
                cnn.Open();
                DataTable schema = cnn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                string sheetName = schema.Rows[0]["TABLE_NAME"].ToString();
                using (OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM [" + sheetName.Replace("]", "]]") + "]", cnn))
                    da.Fill(sheet);
            }

            DataTable data = new DataTable("DataExcel");
            StrBrowse = string.Empty;
            foreach (DataRow s in tbStruct.Rows)
            {
                string col = s["col"].ToString().Trim().ToLower();
                data.Columns.Add(col, typeof(string));
                StrBrowse += (StrBrowse.Length == 0 ? "" : ";") + col + ":100:h=" + s["header"].ToString().Trim();
            }
            data.Columns.Add("cell_ex", typeof(string));

            for (int r = 1; r < sheet.Rows.Count; r++)
            {
                DataRow dr = data.NewRow();
                bool empty = true;
                foreach (DataRow s in tbStruct.Rows)
                {
                    int c = ColumnIndex(s["header"].ToString().Trim());
                    string v = c < sheet.Columns.Count ? sheet.Rows[r][c].ToString().Trim() : string.Empty;
                    if (v.Length > 0) empty = false;
                    dr[s["col"].ToString().Trim().ToLower()] = v;
                }
                if (empty) continue;
                dr["cell_ex"] = (r + 1).ToString();
                data.Rows.Add(dr);
            }

            DataSet ds = new DataSet();
            ds.Tables.Add(data);
            return ds;
        }

        /// <summary>Excel column letters to a zero-based index: A is 0, Z is 25, AA is 26.</summary>
        static int ColumnIndex(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpper())
                n = n * 26 + (ch - 'A' + 1);
            return n - 1;
        }
    }
}
