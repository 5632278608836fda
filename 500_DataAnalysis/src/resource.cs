/*
 * Runs database maintenance tasks over Startup's connection string. layQuery asks a stored
 * procedure for the statements that move each column from one user-defined type to another, and
 * collects them. getStatus runs a script batch by batch, split at GO lines, and records "OK" or a
 * failure text in st. BackupProcedures and BackupFunctions write each object's stored definition
 * to its own .sql file under Startup.strPath. Other methods list and read .sql files and export
 * field lengths to XML. The cmd field is reused by every call, and er, st and stUploadFile hold
 * the status of the last operation.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using LorlaNor;
using System.Diagnostics;

namespace DataAnalysis
{
    public class resource
    {
        #region Field

        SqlCommand cmd = null;
        public string er = "";
        public bool stb = true;
        public string st = "";
        public string stUploadFile = "OK";

        #endregion

        #region Method

        public DataTable layQuery(string _udt_o, string _udt_n)
        {
            DataTable qT = new DataTable("queryTable");
            DataColumn dc = new DataColumn("query", typeof(string)); qT.Columns.Add(dc);
            cmd = new SqlCommand("SELECT DISTINCT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE DOMAIN_NAME = @domain_name");
            cmd.Parameters.AddWithValue("@domain_name", (object)_udt_o ?? DBNull.Value);
            string mess;
            string _mess = "";
            // Finds every distinct column declared with the old type name. Each such column then
            // gets one procedure call below.
            DataTable dt = Startup.ExcuteReaderDataSet(cmd, out _mess).Tables[0];
            int valItem = dt.Rows.Count;
            for (int i = 0; i < valItem; i++)
            {
                DataSet dstt = new DataSet();
                cmd = new SqlCommand("EXEC [dbo].[00_Sua_cot_UDT] @column_name, @old_udt_name, @new_udt_name");
                cmd.Parameters.Add(new SqlParameter("@column_name", System.Data.SqlDbType.VarChar)).Value = dt.Rows[i]["COLUMN_NAME"].ToString();
                cmd.Parameters.Add(new SqlParameter("@old_udt_name", System.Data.SqlDbType.VarChar)).Value = _udt_o;
                cmd.Parameters.Add(new SqlParameter("@new_udt_name", System.Data.SqlDbType.VarChar)).Value = _udt_n;
                dstt = Startup.ExcuteReaderDataSet(cmd, out mess);
                for (int j = 0; j < dstt.Tables.Count; j++)
                {
                    DataTable _dtt = dstt.Tables[j];
                    for (int t = 0; t < _dtt.Rows.Count; t++)
                    {
                        // Rows reading "GO" are separators and are left out, so qT holds only
                        // statements. Each returned table must have a "query" column.
                        if (_dtt.Rows[t]["query"].ToString().Trim().ToUpper() != "GO")
                        {
                            DataRow _dr = qT.NewRow();
                            _dr[0] = _dtt.Rows[t]["query"].ToString();
                            qT.Rows.Add(_dr);
                        }
                    }
                }
            }
            return qT;
        }

        public string getStatus(SqlCommand cmd)
        {
            string mess = "";
            ExcuteNonQuery(cmd, out mess);
            // An empty message means every batch ran. er is cleared only on success, and st
            // becomes "OK" or "Fail;Error: " plus the first error.
            if (mess == "")
            {
                er = "";
                st = "OK";
            }
            else
            {
                st = "Fail;Error: " + mess;
            }
            return st;
        }

        public void ExcuteNonQuery(SqlCommand cmd, out string message)
        {
            string mess = "";
            // A line starting with GO or go splits the batches. For example "A\nGO\nB" runs as "A"
            // and then "\nB". Batches run in order, and the first failure stops the rest.
            string[] arr = cmd.CommandText.Split(new string[] { "\nGO", "\n\rGO", "\nGO\n", "\ngo", "\n\rgo", "\ngo\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in arr)
            {
                SqlCommand _cmd = new SqlCommand(item);
                ExcuteNonQuery1(_cmd, out mess);
                if (mess != "")
                {
                    break;
                }
            }
            message = mess;
        }

        /// <summary>
        /// Each batch gets its own connection, disposed by the using block. message is "" on
        /// success or the exception text on failure.
        /// </summary>
        public static void ExcuteNonQuery1(SqlCommand cmd, out string message)
        {
            StringBuilder exc = new StringBuilder();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(Startup.M_Connect_String))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
                    cmd.Connection = sqlConnection;
                    cmd.CommandTimeout = 60000;
                    cmd.ExecuteNonQuery();
                    sqlConnection.Close();
                    message = "";
                }
            }
            catch (System.Exception e)
            {
                message = e.Message;
            }
        }

        private void SaveDefinition(string name, string path, DbObjectTypes type)
        {
            DataSet ds = new DataSet();
            string mess = "";
            // syscomments keeps a definition in ordered chunks. Rows are sorted by number, then by
            // colid, so the chunks join back in the right order.
            cmd = new SqlCommand("SELECT number, colid, text FROM syscomments WHERE OBJECT_NAME(id) = @name ORDER By number, colid");
            cmd.Parameters.AddWithValue("@name", (object)name ?? DBNull.Value);
            ds = Startup.ExcuteReaderDataSet(cmd, out mess);
            string dropString = string.Empty;
            switch (type)
            {
                case DbObjectTypes.PROCEDURE:
                    // The drop guard checks that a procedure with this name exists. The name is
                    // written with ' doubled in the literal and ] doubled inside the brackets.
                    dropString = string.Format("IF EXISTS(SELECT 1 FROM sys.objects WHERE name = '{0}' AND type = 'P')\n DROP {1} [{2}]\n", name.Replace("'", "''"), type.ToString(), name.Replace("]", "]]"));
                    break;
                case DbObjectTypes.FUNCTION:
                    dropString = string.Format("IF EXISTS(SELECT 1 FROM sys.objects WHERE name = '{0}' AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))\n DROP {1} [{2}]\n", name.Replace("'", "''"), type.ToString(), name.Replace("]", "]]"));
                    break;
            }
            // No file is written when no definition text was found.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            string filePath = System.IO.Path.Combine(path, name + ".sql");
            SaveScript(ds.Tables[0].Rows, filePath, dropString);
        }

        private void SaveScript(DataRowCollection rows, string path, string dropString)
        {
            try
            {
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                StreamWriter sw = new StreamWriter(fs);
                string order = "";
                sw.Write(dropString);
                foreach (DataRow row in rows)
                {
                    // order starts as "", so the file reads: drop statement, "\nGO\n", then the
                    // chunks. A new GO is written each time the number changes.
                    if (order != row["number"].ToString()) sw.Write("\nGO\n");
                    sw.Write(row["text"].ToString());
                    order = row["number"].ToString();
                }
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        public void BackupProcedures(string procName)
        {
            string path = System.IO.Path.Combine(Startup.strPath, "StoreProcedure");
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(path);
            if (!System.IO.Directory.Exists(path)) return;
            // procName is placed into the IN list as given, so it must already be a SQL list such
            // as 'p1','p2'.
            cmd = new SqlCommand("SELECT * FROM sys.objects WHERE type = 'P' AND name in (" + procName + ") ORDER BY Name");
            DataSet ds = new DataSet();
            string mess = "";
            ds = Startup.ExcuteReaderDataSet(cmd, out mess);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            DataRowCollection rows = ds.Tables[0].Rows;
            foreach (DataRow row in rows)
            {
                SaveDefinition(row["name"].ToString(), path, DbObjectTypes.PROCEDURE);
            }
        }

        public void BackupFunctions(string FuncName)
        {
            string path = System.IO.Path.Combine(Startup.strPath, "Functions");
            System.IO.Directory.CreateDirectory(path);
            if (!System.IO.Directory.Exists(path)) return;
            string strSql = "SELECT * FROM sys.objects WHERE type in (N'FN', N'IF', N'TF', N'FS', N'FT')";
            // A blank FuncName backs up every function type listed above.
            if (!String.IsNullOrEmpty(FuncName.Trim()))
                strSql += " AND name in (" + FuncName + ")";
            strSql += " ORDER BY Name";
            cmd = new SqlCommand(strSql);
            DataSet ds = new DataSet();
            string mess = "";
            ds = Startup.ExcuteReaderDataSet(cmd, out mess);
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
                string[] files = Directory.GetFiles(path, "*.sql");
                return files;
            }
            catch (Exception)
            {
                // Any failure, such as a missing folder, gives an empty array instead of an
                // exception.
                return new string[0];
            }
        }

        /// <summary>
        /// resourceName is opened as a file path and read to the end.
        /// </summary>
        public string GetStreamText(string resourceName)
        {
            string text = "";
            using (StreamReader stream = new StreamReader(resourceName))
            {
                text = stream.ReadToEnd();
            }
            return text;
        }

        public void getGetDatabaseFieldLengthXml()
        {
            try
            {
                string mess = "";
                // Goes two folders up from strPath, for example "C:\a\b\c" becomes "C:\a".
                string dirSys = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(Startup.strPath));
                string filePath = dirSys + @"\DataFieldLength.xml";
                if (!System.IO.Directory.Exists(dirSys))
                    System.IO.Directory.CreateDirectory(dirSys);
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);

                cmd = new SqlCommand("EXEC [GetDatabaseFieldLengthXml]");
                DataSet ds = Startup.ExcuteReaderDataSet(cmd, out mess);
                ds.WriteXml(filePath, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                // Only a failure changes stUploadFile, so after a success it keeps its earlier
                // value, "OK" at first.
                stUploadFile = "Fail;Error: "+ex;
            }
        }

        #endregion
    }
}
