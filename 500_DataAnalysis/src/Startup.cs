/*
 * Static entry point and data-access hub for the analysis tool. Run prepares the remote system
 * object, then loads connection settings through GetConnectInfo. On success it hides the
 * application's main window, shows FormMain modally, and closes the main window when FormMain
 * returns. Every database helper opens a new SqlConnection from M_Connect_String, so
 * GetConnectInfo must succeed first. The other helpers query into DataTable or DataSet, run
 * non-queries, export a grid to Excel or a table to XML, bulk-load XML or DataTable rows into a
 * table, and read Excel sheets through Jet OLE DB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SysLib;
using LorlaNor;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Reflection;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Data.OleDb;
using System.Diagnostics;

namespace DataAnalysis
{
    public class Startup : JalroTra.StartupBase
    {
        #region Field

        /// <summary>
        /// Set only by Run and exposed read-only through _Form, so it stays null until the main
        /// form has been created.
        /// </summary>
        private static FormMain _form = null;

        /// <summary>
        /// Joined unchanged into the connection string as its Password, so it must be assigned
        /// before GetConnectInfo.
        /// </summary>
        public static string _passWord = string.Empty;
        static string path = string.Empty;
        public static string M_Connect_String = string.Empty;
        public static string dataSource = string.Empty;
        public static string initCatalog = string.Empty;
        public static string M_SAVE_LOG = string.Empty;
        public static string userID = string.Empty;

        #endregion

        #region Property

        public static FormMain _Form
        {
            get { return _form; }
        }

        public static string strPath = "";

        #endregion

        #region Method

        public bool Run()
        {
            RemotingClient.InitClientRemoteObject(ref SysObj);
            SysObj.SynchroFile(".", "EvreDex.Crypto.dll");
            if (GetConnectInfo())
            {
                // Read after the connection check, so the setting is only loaded once a login has
                // succeeded.
                M_SAVE_LOG = SysObj.GetSysVar("M_SAVE_LOG").ToString().Trim();
                System.Windows.Application.Current.MainWindow.Hide();
                _form = new FormMain();
                // ShowDialog blocks until FormMain closes. The hidden main window is closed only
                // afterwards.
                _form.ShowDialog();
                System.Windows.Application.Current.MainWindow.Close();
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool GetConnectInfo()
        {
            try
            {
                // Cleared first because the code below appends with +=. Without this, a second
                // call would extend the old string.
                M_Connect_String = string.Empty;
                path = Assembly.GetExecutingAssembly().Location;
                path = System.IO.Path.GetDirectoryName(path);
                // The settings file must sit in the same folder as the running assembly.
                XDocument doc = XDocument.Load(path + "\\fastdb.xml");
                XElement root = doc.Element("configuration");
                IEnumerable<XElement> lst = root.Elements("Setting");
                foreach (XElement element in lst)
                {
                    switch (element.Attribute("name").Value)
                    {
                        case "SqlServerConnectString":
                            IEnumerable<XElement> lst2 = element.Elements("Value");
                            foreach (XElement item in lst2)
                            {
                                // Only Value entries whose Default is "1" add to the string. If
                                // none matches, the string stays empty and the test open below
                                // fails, so the method returns false.
                                if (item.Element("Default").Value == "1")
                                {
                                    dataSource = item.Element("DataSource").Value;
                                    initCatalog = item.Element("InitialCatalog").Value;
                                    userID = item.Element("UserID").Value;
                                    M_Connect_String += "Data Source=" + dataSource;
                                    M_Connect_String += ";Initial Catalog=" + initCatalog;
                                    M_Connect_String += ";User ID=" + userID;
                                    M_Connect_String += ";Password=" + _passWord;
                                    // A 60000-second timeout is appended unless some field already
                                    // contains the word "timeout".
                                    if (!M_Connect_String.ToLower().Contains("timeout"))
                                        M_Connect_String += ";Connection Timeout=60000";
                                }
                            }
                            break;
                    }
                }
                // A throwaway open and close checks the server, the database and the credentials.
                // Any failure is reported as a login message and returns false.
                try
                {
                    SqlConnection conn = new SqlConnection(M_Connect_String);
                    conn.Open();
                    conn.Close();
                }
                catch
                {
                    MessageBox.Show("Mật khẩu đăng nhập không đúng!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Errors are shown in a message box and not rethrown, so the caller cannot tell success
        /// from failure.
        /// </summary>
        public static void ExcuteNonQuery(SqlCommand cmd)
        {
            try
            {
                SqlConnection sqlConnection = new SqlConnection(M_Connect_String);
                if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
                cmd.Connection = sqlConnection;
                // CommandTimeout is in seconds, so 60000 allows very long statements.
                cmd.CommandTimeout = 60000;
                cmd.ExecuteNonQuery();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike ExcuteNonQuery, this does not catch errors: a failed Open or Fill propagates to
        /// the caller.
        /// </summary>
        public static DataTable ExcuteReader(SqlCommand cmd)
        {
            DataTable dtb = new DataTable();
            SqlConnection sqlConnection = new SqlConnection(M_Connect_String);
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
            cmd.Connection = sqlConnection;
            cmd.CommandTimeout = 60000;
            SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd);
            sqlAdapter.Fill(dtb);
            sqlConnection.Close();
            return dtb;
        }

        public static void ExportToExcel(XamDataGrid grid)
        {
            SaveFileDialog sfdialog = new SaveFileDialog();
            // 65536 rows and 256 columns are the limits of the old .xls format. Larger grids are
            // offered only .xlsx. The grid's DataSource must be a DataView for these casts.
            if (((DataView)grid.DataSource).Count > 65536 || ((DataView)grid.DataSource).Table.Columns.Count > 256)
                sfdialog.Filter = "Excel 2007|*.xlsx";
            else sfdialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            sfdialog.Title = "Save an Image File";
            sfdialog.ShowDialog();
            // A cancelled dialog leaves FileName empty, so nothing is written.
            if (!(string.IsNullOrEmpty(sfdialog.FileName)))
            {
                GridViewExporter exporter = new GridViewExporter();
                FileStream stream = File.Open(sfdialog.FileName, FileMode.Create);
                exporter.Export(grid, stream, sfdialog.FileName);
                stream.Close();
                // Opens the saved file with the application registered for its extension.
                System.Diagnostics.Process.Start(sfdialog.FileName);
            }
        }

        public static void ExportToXML(DataTable tb)
        {
            SaveFileDialog sfdialog = new SaveFileDialog();
            sfdialog.Filter = "Xml |*.xml";
            sfdialog.Title = "Save an Image File";
            sfdialog.ShowDialog();
            DataSet ds = new DataSet();
            // A copy is added because a DataTable can belong to only one DataSet, and the caller's
            // table may already be in one.
            ds.Tables.Add(tb.Copy());
            if (!(string.IsNullOrEmpty(sfdialog.FileName)))
            {
                // WriteSchema stores column types with the data, which ImportFromXML's ReadXml can
                // use.
                ds.WriteXml(sfdialog.FileName, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Loads an XML file into the table named in the record's table_name cell. First it reads
        /// that table's non-identity columns in ordinal order. Then it maps only the XML columns
        /// whose names match one of them, and bulk-copies the first XML table in one transaction.
        /// </summary>
        public static void ImportFromXML(DataRecord dr)
        {
            try
            {
                OpenFileDialog sfdialog = new OpenFileDialog();
                sfdialog.Filter = "xml files|*.xml";
                sfdialog.Multiselect = false;
                if (sfdialog.ShowDialog() == true)
                {
                    DataSet ds = new DataSet();
                    ds.ReadXml(sfdialog.FileName);
                    string mess = "";
                    SqlCommand cmdColumns = new SqlCommand("select column_name,data_type from information_schema.columns where table_name LIKE @table_name"
                         + " and COLUMNPROPERTY(object_id(TABLE_NAME), COLUMN_NAME, 'IsIdentity') = 0 order by ordinal_position");
                    cmdColumns.Parameters.AddWithValue("@table_name", dr.Cells["table_name"].Value.ToString().Trim());
                    // ExcuteReaderDataSet returns an empty DataSet on error, so Tables[0] would
                    // throw here and land in the outer catch.
                    DataTable dt = ExcuteReaderDataSet(cmdColumns, out mess).Tables[0];
                    using (SqlConnection conn = new SqlConnection(M_Connect_String))
                    {
                        try
                        {
                            conn.Open();
                        }
                        catch (Exception er)
                        {
                            MessageBox.Show(er.Message);
                        }
                        using (SqlTransaction sqlTransaction = conn.BeginTransaction())
                        using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, sqlTransaction))
                        {
                            sqlbulkcopy.BatchSize = 500;
                            // Brackets quote the name, and any "]" inside it is doubled to keep
                            // the brackets intact.
                            sqlbulkcopy.DestinationTableName = "[" + dr.Cells["table_name"].Value.ToString().Trim().Replace("]", "]]") + "]";
                            // Each XML column is mapped at most once, stopping at its first name
                            // match. XML columns with no match are not sent, which also leaves out
                            // identity columns.
                            foreach (DataColumn col in ds.Tables[0].Columns)
                            {
                                foreach (DataRow drf in dt.Rows)
                                {
                                    if (col.ColumnName.Trim().Equals(drf["column_name"].ToString().Trim()))
                                    {
                                        sqlbulkcopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                                        break;
                                    }
                                }
                            }
                            // Rows go in batches of 500, but all batches share the transaction, so
                            // nothing is kept unless Commit is reached.
                            sqlbulkcopy.WriteToServer(ds.Tables[0]);
                            sqlTransaction.Commit();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static string ConvertArrayByteToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            // Two lower-case hex digits per byte, then upper-cased. For example {0x0A, 0xFF}
            // becomes "0x0AFF".
            return "0x" + hex.ToString().ToUpper().Trim();
        }

        /// <summary>
        /// Returns a copy of the list of base-table names in name order. It returns null when the
        /// query yields no table or throws.
        /// </summary>
        public static DataTable GetListTable()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("SELECT table_name FROM information_schema.tables where table_type like 'BASE TABLE' ORDER BY table_name");
                string mess = "";
                DataSet ds = ExcuteReaderDataSet(cmd, out mess);
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0].Copy();
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The InfoMessage handler gathers server informational messages, such as PRINT output, one
        /// per line into message. On error the exception is shown and the DataSet is still
        /// returned, possibly empty, with message left as "".
        /// </summary>
        public static DataSet ExcuteReaderDataSet(SqlCommand cmd, out string message)
        {
            DataSet ds = new DataSet();
            message = "";
            try
            {
                string _mess = "";
                SqlConnection _conn = new SqlConnection(M_Connect_String);
                _conn.InfoMessage += new SqlInfoMessageEventHandler((s, e) =>
                {
                    _mess = _mess + e.Message + Environment.NewLine;
                });
                cmd.CommandTimeout = 60000;
                if (_conn.State == System.Data.ConnectionState.Closed) _conn.Open();
                cmd.Connection = _conn;
                SqlDataAdapter dataSqlAdapter = new SqlDataAdapter(cmd);
                dataSqlAdapter.Fill(ds);
                _conn.Close();
                message = _mess;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            return ds;
        }

        public static DataTable GetDataFromExcel(string _fileName)
        {
            string HDR = "Yes";
            // Uses Jet 4.0 with Excel 8.0, meaning .xls files. HDR=Yes treats the first row as
            // column names. IMEX=1 reads mixed-type columns as text.
            string path = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _fileName + ";Extended Properties=\"Excel 8.0;HDR=" + HDR + ";IMEX=1\"";
            System.Data.DataTable dt = null;
            // Create connection object by using the preceding connection string.
            using (OleDbConnection objConn = new OleDbConnection(path))
            {
                try
                {
                    //Open conn.

                    objConn.Open();
                }
                catch (Exception x)
                {
                    MessageBox.Show(x.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }

                try
                {
                    // Get the data table containg the schema guid.
                    System.Data.DataTable dbSchema = objConn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                    // Each sheet or range listed in the schema creates a new dt, so the returned
                    // table holds the last one read.
                    foreach (DataRow drSchema in dbSchema.Rows)
                    {
                        string strTableName = drSchema["TABLE_NAME"].ToString();
                        // Create OleDbCommand object and select data from the worksheet.
                        using (OleDbCommand objCmdSelect = new OleDbCommand("SELECT * FROM [" + strTableName + "]", objConn))
                        {
                            // Set to command type.
                            objCmdSelect.CommandType = System.Data.CommandType.Text;
                            dt = new System.Data.DataTable(strTableName);
                            new OleDbDataAdapter(objCmdSelect).Fill(dt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    objConn.Close();
                    return null;
                }

                objConn.Close();
            }
            return dt;
        }

        public static void UploadDataToTable(string tablename, DataTable dtData)
        {
            SqlConnection conn = new SqlConnection(M_Connect_String);
            try
            {

                // "WHERE 1 = 0" returns no rows but gives the destination's full column set for
                // mapping.
                SqlCommand cmdSchema = new SqlCommand("SELECT * FROM " + tablename + " WHERE 1 = 0");
                cmdSchema.Connection = conn;
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                DataTable dtt = new DataTable();
                SqlDataAdapter dadapter = new SqlDataAdapter(cmdSchema);
                dadapter.Fill(dtt);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandTimeout = 60000;
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                cmd.Connection = conn;

                SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
                bulkCopy.DestinationTableName = tablename;
                // Only destination columns that also exist by name in dtData are mapped. Other
                // columns are left to the server's defaults.
                foreach (DataColumn column in dtt.Columns)
                {
                    if (dtData.Columns.Contains(column.ColumnName))
                        bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulkCopy.WriteToServer(dtData);
                bulkCopy.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Runs whether the copy succeeded or failed, so the connection is always closed.
                conn.Close();
            }
        }

        #endregion
    }
}
