/*
 * Reads facts about SQL Server databases and runs SQL against them through one static
 * SqlConnection that each static helper replaces, opens, and then closes and disposes.
 * openConnection builds the connection from FrmMain.stringConnection plus an Initial Catalog.
 * GetDataTable, GetDataQuery, ThucThi and GetFieldChange each call it, run their commands and call
 * CloseConnection in a finally block, so calls must not overlap on the shared field. An instance
 * fills its string properties through Get_Data, which runs separate queries for the CT00 date,
 * version, SanPham, size and file paths, each on a fresh connection. The helpers catch database
 * errors, show them in a message box and return null, false or an empty string.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;

namespace Database
{
    public class C_Data
    {
        private string _ten;
        private string _sanpham;
        private string _file_mdf;
        private string _file_ldf;
        private string _phienban;
        private string _ngay_ct00;
        private string _size;

        public string Ten
        {
            get
            {
                return _ten; 
            }

            set 
            { 
                _ten = value; 
            }
        }
        public string Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public string SanPham 
        {
            get 
            { 
                return _sanpham; 
            }

            set 
            { 
                _sanpham = value; 
            } 
        }
        public string FileMDF 
        {
            get { return _file_mdf; }
            set { _file_mdf = value; }
        }
        public string FileLDF 
        {
            get { return _file_ldf; }
            set { _file_ldf = value; }
        }
        public string PhienBan 
        {
            get { return _phienban; }
            set { _phienban = value; }
        }
        public string Ngay_CT00 
        {
            get { return _ngay_ct00; }

            set { _ngay_ct00 = value; }
        }
        /// <summary>
        /// Tao mot bien duy nhat
        /// </summary>
        public static SqlConnection sqlConnection;
        public static int dong = 0;
        /// <summary>
        /// Cap nhap gia tri cua cac thuoc tinh
        /// </summary>
        public C_Data() 
        {
            // The chained assignment sets every backing value to "", so no property reads as null
            // before Get_Data runs.
            Ten = _size = SanPham = FileMDF = FileLDF = Ngay_CT00 = PhienBan = "";
        }
        /// <summary>
        /// Tra ve chuoi connection
        /// </summary>
        /// <param name="_DataInfo"></param>
        /// <returns></returns>
        public static string ConnectionString( string _DataInfo)
        {
            // Only builds the text and does not connect; a base of "Server=X" with the name
            // "Sales" gives "Server=X;Initial Catalog = Sales".
            string str_connection = FrmMain.stringConnection;
                   str_connection += ";Initial Catalog = " + _DataInfo;
            return str_connection;
        }
        /// <summary>
        /// Tra ve TRUE neu ket noi thanh dorsarel
        /// </summary>
        /// <param name="_DataInfo"></param>
        /// <returns></returns>
        public static bool openConnection(string _DataInfo)
        {
            // Builds the same text ConnectionString returns, then puts a new connection in the
            // shared static field in place of the previous object.
            string str_Connection = FrmMain.stringConnection;
                   str_Connection += ";Initial Catalog = " + _DataInfo;
            try
            {
                sqlConnection = new SqlConnection(str_Connection);
                sqlConnection.Open();
                return true;
            }
            catch(Exception er)
            {
                // On failure the user sees the message and false is returned; if the SqlConnection
                // was created, the field refers to it unopened.
                MessageBox.Show(er.Message, "Error!");
                return false;
            }
        }
        /// <summary>
        /// Tra ve Data ve cac Properties
        /// </summary>
        /// <param name="str_data"></param>
        public void Get_Data(string str_data)
        {
            // Each getter opens and closes its own connection through GetDataTable, so these are
            // five separate round trips; their order does not matter because none of them reads a
            // property set by another.
            Ngay_CT00 = GetDateCT00(str_data);
            PhienBan = GetVersion(str_data);
            SanPham = GetSanPham(str_data);
            Size = GetSize(str_data);
            DataTable d_name_path = GetName_Path(str_data);
            // The first and second physical_name rows, in the order the query returns them, become
            // the MDF and LDF paths; a null table, from no files or a query error, leaves both
            // empty.
            FileMDF = d_name_path == null ? "" : d_name_path.Rows[0][0].ToString().Trim();
            FileLDF = d_name_path == null ? "" : d_name_path.Rows[1][0].ToString().Trim();
        }
        /// <summary>
        /// Trả về tên và đường dẫn file
        /// </summary>
        /// <param name="str_data"></param>
        /// <returns></returns>
        private DataTable GetName_Path(string str_data)
        {
            // Runs against master because sys.master_files lists the files of every database on
            // the server; the name is trimmed and its single quotes are doubled so it fits inside
            // the quoted literal.
            string cmd_sql = String.Format("SELECT physical_name FROM sys.master_files WHERE DB_NAME(database_id) = '{0}'", str_data.Trim().Replace("'", "''"));
            DataTable d_results = GetDataTable(cmd_sql, "master");
            return d_results;
        }
        /// <summary>
        /// Tra ve kick thuoc cuong database tinh bang MB
        /// </summary>
        /// <param name="str_data"></param>
        private string GetSize(string str_data)
        {
            // sys.master_files reports size in 8 KB pages, and the sum covers all files of the
            // database.
            string cmd_sql = String.Format("SELECT  sum(size) as Size FROM sys.master_files WHERE DB_NAME(database_id) = '{0}'", str_data.Trim().Replace("'", "''"));
            DataTable d_results = GetDataTable( cmd_sql, "master");
            // Pages times 8 gives KB, and dividing by 1024 gives MB, which is the same as dividing
            // pages by 128; for example 1280 pages give 1280 * 8 / 1024 = 10, shown with N2 as
            // "10.00 MB".
            if (d_results != null)
            {
               // A name with no files gives a NULL sum, which prints as an empty string, so "" is
               // returned.
               if(string.IsNullOrEmpty(d_results.Rows[0][0].ToString()))
                    return "";
               else
                    //chia cho 128 la MB
                return (double.Parse(d_results.Rows[0][0].ToString().Trim()) * 8 / 1024 ).ToString("N2") + " MB";
            }
            // Reached when GetDataTable returned null.
            return "";
        }
        /// <summary>
        /// Tra ve gia tri SanPham
        /// </summary>
        /// <param name="str_data"></param>
        /// <returns></returns>
        private string GetSanPham(string str_data)
        {
            // The batch runs in the target database and first checks that sysvar has both a value
            // and a name column; the select on sysvar is held in a string and run through
            // sp_executesql, so it is compiled only after those checks pass, and a missing column
            // yields one empty-string row.
            string cmd_sql = "";
            cmd_sql += " If(EXISTS(SELECT * from INFORMATION_SCHEMA.[COLUMNS] WHERE TABLE_NAME = 'sysvar' AND COLUMN_NAME = 'value'))";
            cmd_sql += " Begin ";
            cmd_sql += "    If(EXISTS(SELECT * from INFORMATION_SCHEMA.[COLUMNS] WHERE TABLE_NAME = 'sysvar' AND COLUMN_NAME = 'name'))";
            cmd_sql += "         Begin ";
            cmd_sql += "             declare @cmd nvarchar(500) ";
            cmd_sql += "             set @cmd = 'select value from sysvar where rtrim(name) = ''M_FAST_VER''' ";
            cmd_sql += "             exec sp_executesql @cmd ";
            cmd_sql += "         End ";
            cmd_sql += "    Else select ''";
            cmd_sql += " End ";
            cmd_sql += " Else select N''";
            DataTable d_results = GetDataTable(cmd_sql, str_data);
            // A non-null table always has at least one row, because GetDataTable turns an empty
            // result into null; a sysvar with no M_FAST_VER row therefore also ends as "".
            if (d_results != null)
                return d_results.Rows[0][0].ToString().Trim();
            return "";
        }
        /// <summary>
        /// Tra ve Database Version
        /// </summary>
        /// <param name="str_data"></param>
        /// <returns></returns> 
        private string GetVersion(string str_data)
        {
            // Same batch as GetSanPham but looks up M_DATABASE_VERSION; the trimmed value is
            // returned, or "" when the columns, the row or the connection is missing.
            string cmd_sql = "";
            cmd_sql += " If(EXISTS(SELECT * from INFORMATION_SCHEMA.[COLUMNS] WHERE TABLE_NAME = 'sysvar' AND COLUMN_NAME = 'value'))";
            cmd_sql += " Begin ";
            cmd_sql += "    If(EXISTS(SELECT * from INFORMATION_SCHEMA.[COLUMNS] WHERE TABLE_NAME = 'sysvar' AND COLUMN_NAME = 'name'))";
            cmd_sql += "         Begin ";
            cmd_sql += "             declare @cmd nvarchar(500) ";
            cmd_sql += "              set @cmd = 'select value from sysvar where rtrim(name) = ''M_DATABASE_VERSION''' ";
            cmd_sql += "             exec sp_executesql @cmd ";
            cmd_sql += "         End ";
            cmd_sql += "    Else select ''";
            cmd_sql += " End ";
            cmd_sql += " Else select N''";
            DataTable d_results = GetDataTable(cmd_sql, str_data);
            if (d_results != null)
                return d_results.Rows[0][0].ToString().Trim();
            return "";
        }
        /// <summary>
        /// Tra ve date CT00
        /// </summary>
        /// <param name="str_data"></param>
        /// <returns></returns> 
        private string GetDateCT00(string str_data)
        {
            // Only checks that ct00 has a date column; the EXEC string keeps the MAX query from
            // being compiled when that column is absent, and the fallback yields an empty string.
            string cmd_sql = "";
            cmd_sql += " If(EXISTS(SELECT * from INFORMATION_SCHEMA.[COLUMNS] WHERE TABLE_NAME = 'ct00' AND COLUMN_NAME = 'date'))";
            cmd_sql += "        EXEC ('select Max([date]) from ct00')";
            cmd_sql += " Else select ''";
            DataTable d_results = GetDataTable(cmd_sql, str_data);
            // An empty ct00 gives a NULL maximum, which the empty-string test catches before the
            // cast; any other value is cast to DateTime and printed as two-digit day, two-digit
            // month and four-digit year joined by " - ".
            if (d_results != null)
                return string.IsNullOrEmpty(d_results.Rows[0][0].ToString().Trim()) ? "" :
                       String.Format("{0:dd - MM - yyyy}", (DateTime)d_results.Rows[0][0]);
            return "";
        }
        /// <summary>
        /// Tra ve gia tri DataTable
        /// </summary>
        /// <param name="query"></param>
        /// <param name="_dataInfo">String (Ten Data) </param>
        /// <returns></returns>
        public static DataTable GetDataTable(string query, string _dataInfo)
        {
            // Each call opens the shared connection for the given database name, then closes and
            // disposes it in finally, whether the query succeeds, fails or returns nothing.
            if (openConnection(_dataInfo))
            {
                try
                {
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);

                    // CommandTimeout is in seconds, so 6000 lets a query run for up to 100
                    // minutes.
                    sqlCommand.CommandTimeout = 6000;
                    SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
                    DataTable dataTable = new DataTable();
                    sqlDataAdapter.Fill(dataTable);
                    // An empty result comes back as null, so callers can index Rows[0] whenever
                    // the table is non-null.
                    if (dataTable.Rows.Count > 0)
                    {
                        return dataTable;
                    }
                    return null;
                }
                catch (Exception er) { MessageBox.Show(er.Message, "Error!"); return null; }
                finally { CloseConnection(); }
            }
            // Reached when openConnection failed, after its message box has already been shown.
            return null;
        }
        /// <summary>
        /// Tra ve Gia tri DataSet
        /// </summary>
        /// <param name="query"></param>
        /// <param name="_dataInfo">String (Ten Data) </param>
        /// <returns></returns>
        public static DataSet GetDataQuery(string query, string _dataInfo)
        {
            // Checks whether querylog and sysvar exist; GetDataTable opens and closes its own
            // connection for this.
            string cmd_check_table_sql = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME IN('querylog','sysvar')";
            DataTable da_tblExist = GetDataTable(cmd_check_table_sql, _dataInfo);
            // The connection opened here serves the main query at the end when the log tables are
            // not both present.
            if (openConnection(_dataInfo))
            {
                // More than one row is taken to mean that both tables are present.
                if (da_tblExist != null && da_tblExist.Rows.Count > 1)
                {
                    cmd_check_table_sql = "SELECT * FROM sysvar WHERE name = 'M_SAVE_LOG' AND value = 1";
                    // Closes the connection just opened, because GetDataTable puts a new
                    // connection in the shared field for the M_SAVE_LOG check.
                    CloseConnection();
                    da_tblExist = GetDataTable(cmd_check_table_sql, _dataInfo);
                    // A log row is written only when sysvar has M_SAVE_LOG set to 1; it records
                    // the query text, the date as yyyyMMdd, the time as HH:mm and the machine
                    // name, all passed as parameters.
                    if (da_tblExist != null && da_tblExist.Rows.Count > 0)
                    {
                        string _date = DateTime.Now.ToString("yyyyMMdd");
                        string _time = DateTime.Now.ToString("HH:mm");
                        string _pc = System.Environment.MachineName;
                        SqlCommand cmd = new SqlCommand();
                                    cmd.CommandText = "INSERT INTO querylog(date, time, query, computer_name) VALUES (@date, @time, @query, @computer_name)";
                                    cmd.Parameters.Add(new SqlParameter("@date", SqlDbType.VarChar)).Value = _date;
                                    cmd.Parameters.Add(new SqlParameter("@time", SqlDbType.VarChar)).Value = _time;
                                    cmd.Parameters.Add(new SqlParameter("@query", SqlDbType.NVarChar)).Value = query;
                                    cmd.Parameters.Add(new SqlParameter("@computer_name", SqlDbType.VarChar)).Value = _pc;
                                    #region
                                    // After GetDataTable the shared connection is closed and
                                    // disposed, so it is reopened here before the insert.
                                    if (sqlConnection.State != ConnectionState.Open)
                                        openConnection(_dataInfo);
                                    #endregion
                                    cmd.Connection = sqlConnection;
                                    // If the log insert fails, the message is shown and null is
                                    // returned, so the query itself does not run.
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception er) { MessageBox.Show(er.Message, "Error!"); CloseConnection(); return null; }
                                    // Closed after logging; the state check below reopens it
                                    // before the query runs.
                                    sqlConnection.Close();
                    }
                }
                try
                {
                    #region
                    // Reopens after the logging path; on the other paths the connection is still
                    // open from the earlier openConnection.
                    if (sqlConnection.State != ConnectionState.Open)
                        openConnection(_dataInfo);
                    #endregion
                    SqlCommand cmd = new SqlCommand(query, sqlConnection);
                    SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
                    DataSet dataTable = new DataSet();
                    // Fill loads each result set of the query as its own table, so a query with
                    // several statements returns several tables; the DataSet is returned even when
                    // it holds no rows.
                    sqlDataAdapter.Fill(dataTable);
                    return dataTable;
                }
                catch (Exception er) { MessageBox.Show(er.Message, "Error!"); return null; }
                finally { CloseConnection(); }
            }
            // Returned when the second openConnection fails.
            return null;
        }
        /// <summary>
        /// Close ket noi
        /// </summary>
        public static void CloseConnection() 
        {
            // Every helper calls this in finally, so between calls the field refers to a disposed
            // object until openConnection assigns a new one.
            sqlConnection.Close();
            sqlConnection.Dispose();
        }
        /// <summary>
        /// Thuc thi cau lenh sql va commit
        /// </summary>
        /// <param name="_sqlcmd"></param>
        /// <param name="flag"></param>
        /// <param name="_dataInfo"></param>
        public static void ThucThi(string _sqlcmd, bool flag, string _dataInfo)
        {
            // Batches split on any line that holds only GO, with CRLF or LF line endings,
            // including a GO at the very start or end of the text.
            string[] list = Regex.Split(_sqlcmd, @"^\s*GO\s*$", RegexOptions.Multiline);
            // All batches run in order on one connection; the first failing batch throws and stops
            // the rest, and no transaction is used, so batches already run stay applied.
            if (openConnection(_dataInfo))
            {
                try
                {
                    foreach (string _cmd in list)
                    {
                        if (_cmd.Trim() != "")
                        {
                            // Each batch gets the same 6000-second timeout as GetDataTable.
                            SqlCommand sqlcommand = new SqlCommand(_cmd, sqlConnection);
                                       sqlcommand.CommandTimeout = 6000;
                            sqlcommand.ExecuteNonQuery();
                        }
                    }
                    // The success message appears only when flag is true and every non-blank batch
                    // ran without error.
                    if (flag) MessageBox.Show("Thành công!", "Thong bao");
                }
                catch (Exception er) { MessageBox.Show(er.Message, "Error!"); }
                finally { CloseConnection(); }
            }
        }
        /// <summary>
        /// Tra ve bang thong tin
        /// </summary>
        /// <param name="_field"></param>
        /// <param name="_size"></param>
        /// <param name="_dataInfo"></param>
        /// <returns></returns>
        public static DataSet GetFieldChange(string _field, int _size, string _dataInfo)
        {
            // Runs the ChangeFieldSize procedure in the given database with the field name and
            // size as typed parameters, and returns all its result sets as a DataSet, or null
            // after showing the error.
            if (openConnection(_dataInfo))
            {
                try
                {
                    SqlCommand command = new SqlCommand();
                               command.Connection = sqlConnection;
                               command.CommandText = "Exec ChangeFieldSize @field, @size";
                               command.Parameters.Add("@field", SqlDbType.VarChar).Value = _field;
                               command.Parameters.Add("@size", SqlDbType.Int).Value = _size;
                               SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                               DataSet dataSet = new DataSet();
                               sqlDataAdapter.Fill(dataSet);
                               return dataSet;
                }
                catch (Exception er) { MessageBox.Show(er.Message, "Error!"); return null; }
                finally { CloseConnection(); }
            }
            return null;
        }
    }
}
