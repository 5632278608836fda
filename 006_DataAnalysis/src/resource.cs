/*
 * Database helper that runs SQL through Startup's connection string and data helpers. It runs
 * scripts batch by batch and reports "OK" or "Fail;Error: …" strings, which frmExecR08 splits on
 * ';'. It also builds query lists for changing a column's user-defined type, saves procedure and
 * function definitions as .sql files under Startup.strPath, and exports field lengths to XML. The
 * cmd, st, er and stUploadFile fields are shared by every call on one instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;

namespace DataAnalysis
{
    public class resource
    {
        /// <summary>
        /// Replaced by each method that builds a query, so it holds only the most recent command.
        /// </summary>
        SqlCommand cmd = null;
        public string er = "";
        public bool stb = true;
        public string st = "";
        /// <summary>
        /// Starts as "OK" and is set only on failure, never back, so one failure stays visible to
        /// later reads on the same instance.
        /// </summary>
        public string stUploadFile = "OK";
        /// <summary>
        /// Finds every column whose DOMAIN_NAME equals the old type name and calls
        /// [dbo].[00_Sua_cot_UDT] for each one. It collects the "query" column of every result
        /// table into a one-column table. When no column matches, the table comes back empty.
        /// </summary>
        public DataTable layQuery(string _udt_o, string _udt_n)
        {
            DataTable dt = new DataTable("queryTable");
            DataColumn Column = new DataColumn("query", typeof(System.String));
            dt.Columns.Add(Column);

            DataSet ds = new DataSet();
            cmd = new SqlCommand("SELECT DISTINCT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE DOMAIN_NAME = @domain_name");
            // A null type name becomes "", so the parameter always has a value.
            cmd.Parameters.Add(new SqlParameter("@domain_name", SqlDbType.VarChar)).Value = _udt_o ?? "";
            string err2;
            string _err = "";
            DataTable dt2 = Startup.ExcuteReaderDataSet(cmd, out _err).Tables[0];
            for (int k = dt2.Rows.Count, j = 0; j < k; j++)
            {
                ds = new DataSet();
                cmd = new SqlCommand("EXEC [dbo].[00_Sua_cot_UDT] @column_name, @old_udt_name, @new_udt_name");
                cmd.Parameters.Add(new SqlParameter("@column_name", SqlDbType.VarChar)).Value = dt2.Rows[j]["COLUMN_NAME"].ToString();
                cmd.Parameters.Add(new SqlParameter("@old_udt_name", SqlDbType.VarChar)).Value = _udt_o;
                cmd.Parameters.Add(new SqlParameter("@new_udt_name", SqlDbType.VarChar)).Value = _udt_n;
                ds = Startup.ExcuteReaderDataSet(cmd, out err2);
                for (int g = 0; g < ds.Tables.Count; g++)
                {
                    DataTable tbl = ds.Tables[g];
                    for (int i = 0; i < tbl.Rows.Count; i++)
                    {
                        // The row is trimmed and upper-cased first, so " go " is dropped as well
                        // as "GO".
                        if (tbl.Rows[i]["query"].ToString().Trim().ToUpper() != "GO")
                        {
                            DataRow dr = dt.NewRow();
                            dr[0] = tbl.Rows[i]["query"].ToString();
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            return dt;
        }
        /// <summary>
        /// er is cleared only on success; on failure the returned string carries the error instead.
        /// </summary>
        public string getStatus(SqlCommand cmd)
        {
            //excute lệnh
            string a2 = string.Empty;
            ExcuteNonQuery(cmd, out a2);
            if (a2 == "")
            {
                er = "";
                st = "OK";
            }
            else
            {
                st = "Fail;" + "Error: " + a2;
            }
            return st;
        }
        public void ExcuteNonQuery(SqlCommand cmd, out string message)
        {
            string messageX = "";
            // The script is split on GO lines. RemoveEmptyEntries means an empty script yields no
            // batches, and the message stays "".
            string[] lstSql = cmd.CommandText.Split(new[] {
                "\nGO", "\n\rGO", "\nGO\n", "\ngo", "\n\rgo", "\ngo\n"
            }, StringSplitOptions.RemoveEmptyEntries);

            // Each batch runs on its own connection and the loop stops at the first failure.
            // Batches already run are not undone, and the message is that failure's text.
            foreach (string sql in lstSql)
            {
                SqlCommand cmdX = new SqlCommand(sql);
                ExcuteNonQuery1(cmdX, out messageX);
                if (messageX != "")
                {
                    break;
                }
            }
            message = messageX;
        }

        /// <summary>
        /// Opens a fresh connection per call and sets CommandTimeout (in seconds) to 60000. Any
        /// exception becomes the message; success leaves it "".
        /// </summary>
        public static void ExcuteNonQuery1(SqlCommand cmd, out string message)
        {
            StringBuilder ls_msg = new StringBuilder();
            try
            {
                using (SqlConnection oCon = new SqlConnection(Startup.M_Connect_String))
                {
                    if (oCon.State == ConnectionState.Closed) oCon.Open();
                    cmd.Connection = oCon;
                    cmd.CommandTimeout = 60000;
                    cmd.ExecuteNonQuery();
                    // The connection is closed here on success. If an exception is thrown, it is
                    // disposed when the block ends.
                    oCon.Close();
                    message = "";
                }
            }
            catch (Exception Err)
            {
                message = Err.Message;
            }
        }

        /// <summary>
        /// Reads the object's text rows from syscomments ordered by number and colid, then writes
        /// them after a guarded DROP. The enum name becomes the keyword, for example "DROP
        /// PROCEDURE [name]". No file is written when no rows are found.
        /// </summary>
        private void SaveDefinition(string name, string path, DbObjectTypes type)
        {
            DataSet ds = new DataSet();
            string err = "";
            cmd = new SqlCommand("SELECT number, colid, text FROM syscomments WHERE OBJECT_NAME(id) = @name ORDER By number, colid");
            cmd.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar)).Value = name ?? "";
            ds = Startup.ExcuteReaderDataSet(cmd, out err);
            string drop = string.Empty;
            switch (type)
            {
                case DbObjectTypes.PROCEDURE:
                    drop = string.Format("IF EXISTS(SELECT 1 FROM sys.objects WHERE name = '{0}' AND type = 'P')\n DROP {1} [{0}]\n", name, type.ToString());
                    break;
                case DbObjectTypes.FUNCTION:
                    drop = string.Format("IF EXISTS(SELECT 1 FROM sys.objects WHERE name = '{0}' AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))\n DROP {1} [{0}]\n", name, type.ToString());
                    break;
            }
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            string fileName = Path.Combine(path, name + ".sql");
            SaveScript(ds.Tables[0].Rows, fileName, drop);
        }
        /// <summary>
        /// Writes "\nGO\n" whenever number changes, including before the first row because number
        /// starts as "". Rows with the same number are joined directly. Example: numbers 1,1,2 give
        /// GO, text, text, GO, text.
        /// </summary>
        private void SaveScript(DataRowCollection rows, string path, string dropString)
        {
            try
            {
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                StreamWriter sw = new StreamWriter(fs);
                string number = "";
                sw.Write(dropString);
                foreach (DataRow row in rows)
                {
                    if (number != row["number"].ToString())
                        sw.Write("\nGO\n");
                    sw.Write(row["text"].ToString());
                    number = row["number"].ToString();
                }
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // Errors go only to debug output, so a partial or missing file is not reported to
                // the caller.
                Debug.WriteLine(ex.Message);
            }
        }
        public void BackupProcedures(string procName)
        {
            string path = Path.Combine(Startup.strPath, "StoreProcedure");
            Directory.CreateDirectory(path);
            if (!Directory.Exists(path)) return;
            // procName is placed inside IN (...) as given, so it must already be a comma-separated
            // list of quoted names such as 'a','b'.
            cmd = new SqlCommand("SELECT * FROM sys.objects WHERE type = 'P' AND name in (" + procName + ") ORDER BY Name");
            DataSet ds = new DataSet();
            string err = "";
            ds = Startup.ExcuteReaderDataSet(cmd, out err);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            DataRowCollection rows = ds.Tables[0].Rows;
            foreach (DataRow row in rows)
            {
                SaveDefinition(row["name"].ToString(), path, DbObjectTypes.PROCEDURE);
            }
        }
        public void BackupFunctions(string FuncName)
        {
            string path = Path.Combine(Startup.strPath, "Functions");
            Directory.CreateDirectory(path);
            if (!Directory.Exists(path)) return;
            string Query = "SELECT * FROM sys.objects WHERE type in (N'FN', N'IF', N'TF', N'FS', N'FT')";
            // A blank name list backs up every function; otherwise it takes the same quoted,
            // comma-separated form as for procedures.
            if (!string.IsNullOrEmpty(FuncName.Trim()))
            {
                Query = Query + " AND name in (" + FuncName + ")";
            }
            Query += " ORDER BY Name";

            cmd = new SqlCommand(Query);
            DataSet ds = new DataSet();
            string err = "";
            ds = Startup.ExcuteReaderDataSet(cmd, out err);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            DataRowCollection rows = ds.Tables[0].Rows;
            foreach (DataRow row in rows)
            {
                SaveDefinition(row["name"].ToString(), path, DbObjectTypes.FUNCTION);
            }
        }
        public string[] GetFileList(string path)
        {
            try
            {
                return Directory.GetFiles(path, "*.sql");
            }
            catch (Exception)
            {
                // Any failure, such as a missing folder, gives an empty array rather than an
                // exception.
                return new string[0];
            }
        }
        /// <summary>
        /// resourceName is used as a file path, and the whole file is read into one string.
        /// </summary>
        public string GetStreamText(string resourceName)
        {
            string result = "";
            using (StreamReader Sr = new StreamReader(resourceName))
            {
                result = Sr.ReadToEnd();
            }
            return result;
        }

        public void getGetDatabaseFieldLengthXml()
        {
            try 
            {
            string err = "";
            // Goes two levels up from strPath. Example: "C:\a\b\" gives "C:\a\b" first, then
            // "C:\a", so the file is "C:\a\DataFieldLength.xml".
            string dirdeskCL = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Startup.strPath));
            string filename = dirdeskCL + "\\" + "DataFieldLength.xml";
            if (!System.IO.Directory.Exists(dirdeskCL)) System.IO.Directory.CreateDirectory(dirdeskCL);
            // The old file is deleted before the query runs, so a failed export leaves no file
            // from an earlier run.
            if (System.IO.File.Exists(filename)) System.IO.File.Delete(filename);
            cmd = new SqlCommand("EXEC [GetDatabaseFieldLengthXml]");

            DataSet ds = new DataSet();
            ds = Startup.ExcuteReaderDataSet(cmd, out err);

            // The schema is written with the data so the XML can be read back with its column
            // types.
            ds.WriteXml(filename, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                // Concatenating ex stores its full ToString text in the "Fail;Error: …" form that
                // frmExecR08 splits.
                stUploadFile = "Fail;" + "Error: " + ex;
            }
        }
    }
}
