/*
 * Imports report-template rows from an Excel workbook into the dmmaubcct table for the template
 * row passed to the constructor. The user picks an .xls file, and the OK handler copies it to a
 * temp folder. GetData then reads the first sheet through the Jet OLE DB provider, drops blank
 * rows and F-numbered columns, and renames columns to the text inside their last parentheses. It
 * also reshapes date cells against the imexdmmaubcct schema and, when the code box holds "2",
 * remaps characters. Check validates flags and account lists, and UploadTable replaces this
 * template's rows one insert at a time. The other buttons copy or open sample workbooks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using NorvaVia4;
using SmReport4;
using DalnoLio;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;

#endregion

namespace Gltcd200
{
    /// <summary>
    /// Interaction logic for NorsaNoF4.xaml
    /// </summary>
    public partial class NorsaNoF4 : SmReport4.FormFilter
    {
        /// <summary>
        /// ShowDialog returns this value after the window closes.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// Its "file_maubc" value is stamped into mau_bc on every imported row and is the key
        /// DeleteTableOld deletes by, so it must be set before OK is pressed.
        /// </summary>
        public DataRowView _rowInfo;
        public string bangma = "";
        /// <summary>
        /// Set from the dialog's SafeFileName. When non-blank it names the temp copy, so a path
        /// typed by hand after a dialog pick is still copied under the picked file's name.
        /// </summary>
        public string Ten_file = "";

        #region Constructor
        public NorsaNoF4(DataRowView drv)
        {
            InitializeComponent();
            txtFileName.Focus();
            // UploadTable and DeleteTableOld index this row, so a null row only fails when OK is
            // pressed.
            this._rowInfo = drv;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The steps run in a fixed order, and each one returns early after showing its own
        /// message: path checks, temp copy, load, validation, upload. The window closes only after
        /// a full upload.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtFileName.Text.Trim() == "")
            {
                ExMessageBox.Show(615, string.Format("Chưa chọn file excel!", txtFileName.Text), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtFileName.Focus();
                return;
            }
            if (!File.Exists(txtFileName.Text))
            {
                ExMessageBox.Show(620, string.Format("Tập tin [{0}] không tồn tại!", txtFileName.Text), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtFileName.Focus();
                return;
            }

            // The import works on a copy in %Temp%\ExcelImport. CreateDirectory does nothing when
            // the folder already exists.
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("Temp") + @"\" + "ExcelImport" + @"\");
            // Example: with Ten_file blank and the path C:\data\mau.xls, the copy becomes
            // %Temp%\ExcelImport\mau.xls.
            string tempName = Ten_file.Trim() != "" ? Ten_file.Trim() : Path.GetFileName(txtFileName.Text);
            string tempFile = System.Environment.GetEnvironmentVariable("Temp") + @"\" + "ExcelImport" + @"\" + tempName;

            string excelFile = txtFileName.Text;
            // Overwrites an earlier copy of the same name. Clearing the read-only flag keeps the
            // next overwrite of this temp name from failing on a read-only destination.
            File.Copy(excelFile, tempFile, true);
            if (File.Exists(tempFile))
            {
                FileInfo fi = new System.IO.FileInfo(tempFile);
                if (fi.IsReadOnly)
                    fi.IsReadOnly = false;
            }
            DataSet _dataSet;

            bangma = txtBANGMA.Text.Trim();

            // GetData returns null when reading, schema lookup, column renaming or conversion
            // fails. Most of those paths already showed a specific message, so this one is a
            // second, general notice.
            _dataSet = GetData(tempFile);
            if (_dataSet == null)
            {
                ExMessageBox.Show(620, @"Không thể tải file excel!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Check stops at the first bad row and shows which ma_so it was, so nothing is deleted
            // or inserted unless every row passes.
            if (!Check(_dataSet)) return;

            bool bComplete;
            // An empty browse spec means the error grid gets only the ly_do column header
            // definition.
            bComplete = UploadTable("dmmaubcct", _dataSet, "");

            if (!bComplete)
                ExMessageBox.Show(621, @"Không thể đưa dữ liệu vào chương trình!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                ExMessageBox.Show(622, @"Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
            }
        }

        /// <summary>
        /// Walks the DataExcel rows in order and returns false at the first failure, after showing
        /// a message. The sheet must supply the columns in_ck, bold, tk_no, tk_co and ma_so,
        /// because the DataRow indexer throws for an unknown column name. Each account item costs
        /// one database query.
        /// </summary>
        public bool Check(DataSet ds)
        {

            foreach (DataRow row in ds.Tables["DataExcel"].Rows)
            {
                // Example: "1" or "0" passes. "2", "1.5", an empty cell or DBNull fails.
                if (!IsCode(row["in_ck"], 0, 1))
                {
                    ExMessageBox.Show(624, string.Format("Khai báo sai 'In báo cáo' cho chỉ tiêu: [{0}]!", row["ma_so"]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!IsCode(row["bold"], 0, 1))
                {
                    ExMessageBox.Show(626, string.Format("Khai báo sai 'Kiểu chữ đậm' cho chỉ tiêu: [{0}]!", row["ma_so"]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // An account list is skipped when it is DBNull, empty or exactly "#". Otherwise it
                // is split on commas, and each trimmed item must match at least one dmtk.tk.
                // Example: "111,112" runs two queries. Because the match uses LIKE, an item such
                // as "11%" passes if any account starts with 11.
                if (row["tk_no"] != DBNull.Value && !string.IsNullOrEmpty(row["tk_no"].ToString()) && row["tk_no"].ToString().Trim() != "#")
                {
                    string[] temp = row["tk_no"].ToString().Split(new char[] { ',' });
                    foreach (string item in temp)
                    {
                        var tol_cmd = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        tol_cmd.Parameters.AddWithValue("@tk", item.Trim());
                        if (Sql.ExcuteReader(tol_cmd).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(673, string.Format("Khai báo sai 'Các tk nợ' cho chỉ tiêu: [{0}]!", row["ma_so"]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }

                // The same rule as tk_no, applied to the credit-side list, with its own message
                // number.
                if (row["tk_co"] != DBNull.Value && !string.IsNullOrEmpty(row["tk_co"].ToString()) && row["tk_co"].ToString().Trim() != "#")
                {
                    string[] temp = row["tk_co"].ToString().Split(new char[] { ',' });
                    foreach (string item in temp)
                    {
                        var tol_cmd = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        tol_cmd.Parameters.AddWithValue("@tk", item.Trim());

                        if (Sql.ExcuteReader(tol_cmd).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(672, string.Format("Khai báo sai 'Các tk có' cho chỉ tiêu: [{0}]!", row["ma_so"]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Example: IsCode("1", 0, 1) is true. short.TryParse accepts surrounding spaces, so " 1 "
        /// passes too, while "1.0" does not parse and fails.
        /// </summary>
        private static bool IsCode(object value, params short[] codes)
        {
            short code;
            return value != DBNull.Value && short.TryParse(value.ToString(), out code) && codes.Contains(code);
        }

        #endregion

        #region Methods import
        /// <summary>
        /// Deletes this template's existing rows first, adds audit columns, then inserts every row
        /// over its own connection. A row that raises SqlException is copied into tbErrors with its
        /// message in ly_do. Any other exception is only logged, and that row is neither inserted
        /// nor listed. If any SqlException occurred, the template's rows are deleted again, so no
        /// partial import remains, but the rows removed at the start are not restored either.
        /// </summary>
        public bool UploadTable(string tableName, DataSet db, string strbrowse)
        {

            string lsError = "";

            this.DeleteTableOld(tableName);

            // Columns.Add throws DuplicateNameException if the sheet already has one of these
            // column names, or if UploadTable runs twice on the same DataSet.
            db.Tables["DataExcel"].Columns.Add("mau_bc");
            db.Tables["DataExcel"].Columns.Add("user_id", typeof(Int32));
            db.Tables["DataExcel"].Columns.Add("date", typeof(DateTime));
            db.Tables["DataExcel"].Columns.Add("time");
            db.Tables["DataExcel"].Columns.Add("user_id0", typeof(Int32));
            db.Tables["DataExcel"].Columns.Add("date0", typeof(DateTime));
            db.Tables["DataExcel"].Columns.Add("time0");

            // Clone copies the schema, including the audit columns just added, but no rows. ly_do
            // is added only to the error table, so it never reaches the INSERT.
            DataTable tbErrors = db.Tables["DataExcel"].Clone();
            tbErrors.Columns.Add("ly_do");

            foreach (DataRow row in db.Tables["DataExcel"].Rows)
            {
                // GetConnectionString(10000) appends a connect timeout of 10000 seconds unless the
                // configured string already mentions a timeout.
                SqlConnection cnn = new SqlConnection(GetConnectionString(10000));
                cnn.Open();
                try
                {
                    // Creation and change fields get the same values: today's date, the current
                    // time as "HH:mm:ss" text, and the user_id from the first row of UserInfo,
                    // parsed as Int32.
                    row["mau_bc"] = _rowInfo["file_maubc"];
                    row["date"] = DateTime.Now.Date;
                    row["time"] = DateTime.Now.ToString("HH:mm:ss");
                    row["user_id"] = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

                    row["date0"] = DateTime.Now.Date;
                    row["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    row["user_id0"] = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

                    // The INSERT lists every column of DataExcel, including the audit columns, so
                    // each sheet column name must exist in the target table or that row fails with
                    // SqlException.
                    SqlCommand cmd = GetUploadCommand(tableName, row);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException sqlEx)
                {
                    lsError += sqlEx.Message + "\n";
                    DataRow rwError = tbErrors.NewRow();
                    rwError.ItemArray = row.ItemArray;
                    rwError["ly_do"] = sqlEx.Message;
                    tbErrors.Rows.Add(rwError);
                }
                catch (Exception ex)
                {
                    // Errors such as a failed Int32.Parse land here and leave the row out of the
                    // error grid.
                    ErrorLog.CatchMessage(ex);
                }
                finally
                {
                    cnn.Close();
                }
            }
            // A single SQL failure rejects the whole import.
            if (tbErrors.Rows.Count > 0)
            {
                DeleteTableOld(tableName);
                // The language flag picks the ly_do column header, and strbrowse is appended to
                // it.
                FormBrowse formBrowse = new FormBrowse(tbErrors.DefaultView,
                    (StartupBase.M_LAN.Equals("V") ? "ly_do:H=Lý do lỗi:300;" : "ly_do:H=Error description:300;") + strbrowse);
                formBrowse.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? "So lieu loi" : "The data errors";
                formBrowse.frmBrw.LanguageID = "WelroTorCt_5";
                formBrowse.ShowDialog();
                return false;
            }
            else
                return true;
        }
        private SqlCommand GetUploadCommand(string tableName, DataRow row)
        {
            string lsSQL = "";
            string lsCols = "";
            SqlCommand cmd = new SqlCommand();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                string lsColname = row.Table.Columns[i].ColumnName.Trim();
                string lsParam = string.Format("@p{0}", i);

                if (lsSQL == "")
                {
                    lsSQL = lsParam;
                    lsCols = QuoteColumnName(lsColname);
                }
                else
                {
                    lsSQL += "," + lsParam;
                    lsCols += "," + QuoteColumnName(lsColname);
                }

                cmd.Parameters.Add(new SqlParameter(lsParam, row[lsColname]));
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, lsCols, lsSQL);
            }
            return cmd;
        }

        /// <summary>
        /// Doubles any closing bracket so the name stays one identifier. Example: "a]b" becomes
        /// "[a]]b]".
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Removes every row in the table whose mau_bc equals this template's file_maubc. It is
        /// called both before inserting and after a failed upload.
        /// </summary>
        private void DeleteTableOld(string tableName)
        {
            SqlConnection cnn = new SqlConnection(GetConnectionString(10000));
            cnn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = string.Format("Delete from {0} WHERE mau_bc = @mau_bc", tableName);
            cmd.Parameters.AddWithValue("@mau_bc", _rowInfo["file_maubc"] ?? DBNull.Value);
            cmd.Connection = cnn;

            cmd.ExecuteNonQuery();
            cnn.Close();
        }

        /// <summary>
        /// Adds a timeout clause only when the configured string lacks "TIMEOUT" in any letter
        /// case. Example: "Server=s;Database=d" with 10000 becomes "Server=s;Database=d;Connect
        /// Timeout = 10000". A string that already has "Connection Timeout=30" keeps it. Any
        /// exception while reading the configured string is logged, and "" is returned.
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            var json = "";
            DataSet ds = new DataSet();
            
            try
            {
                json = StartupBase.SysObj.M_ConnectString;

                if (!json.ToUpper().Contains("TIMEOUT"))
                    json += ";Connect Timeout = " + _time.ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return "";
            }
            return json;
        }
        #endregion

        #region import excel
        /// <summary>
        /// Returns a DataSet holding "DataExcel" (sheet rows) and "StrucImex" (the column schema of
        /// imexdmmaubcct), or null. Copy is needed because a DataTable can belong to only one
        /// DataSet. Dates are normalised before the optional character remap, and exceptions from
        /// either step become message 689 and a null result.
        /// </summary>
        public DataSet GetData(string _tempPath)
        {
            DataSet db = new DataSet();
            try
            {
                DataTable tbExcel = GetDataFromExcel(_tempPath);
                DataTable tbStruct = GetStructTable("imexdmmaubcct");
                if (tbExcel == null || tbStruct == null) return null;
                db.Tables.Add(tbExcel.Copy());
                db.Tables.Add(tbStruct.Copy());

                ConverDateTime(ref db);
                // Reads the text box directly, not the bangma field, though both hold the same
                // trimmed text at this point.
                if (txtBANGMA.Text.Trim() == "2")
                    ConverFont(ref db);
            }
            catch (Exception ex)
            {
                ExMessageBox.Show(689, "[" + ex.Message + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            return db;
        }
        /// <summary>
        /// Remaps text only in cells whose column is found in StrucImex with a parsable
        /// character_maximum_length other than -1. Non-character columns have a null length, which
        /// fails the parse. A result that comes back empty leaves the cell unchanged. Converted
        /// cells are trimmed.
        /// </summary>
        public void ConverFont(ref DataSet dtImport)
        {
            for (int i = 0; i < dtImport.Tables["DataExcel"].Rows.Count; i++)
            {
                for (int j = 0; j < dtImport.Tables["DataExcel"].Columns.Count; j++)
                {
                    DataRow[] columStructRow = dtImport.Tables["StrucImex"].Select("column_name = '" + dtImport.Tables["DataExcel"].Columns[j]?.ToString() + "'");
                    if (columStructRow.Length > 0)
                    {
                        int leng = 0;
                        if (int.TryParse(columStructRow[0]["character_maximum_length"].ToString(), out leng))
                        {
                            if (leng != -1)
                            {
                                string strConvertFont = ConvertTcvn3ToUnicode(dtImport.Tables["DataExcel"].Rows[i][j].ToString().Trim());
                                if (string.IsNullOrEmpty(strConvertFont))
                                    continue;
                                dtImport.Tables["DataExcel"].Rows[i][j] = strConvertFont;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The mapping is positional: a character at index k of TCNV3String becomes the character
        /// at index k of UnicodeString. Each distinct mapped character found in the input is
        /// replaced everywhere with one Replace, in table order, and characters outside the table
        /// are kept.
        /// </summary>
        public string ConvertTcvn3ToUnicode(string input)
        {
            input = input.Trim();
            List<char> listChar = GetAllChar(input);
            int CountChar = listChar.Count();
            for (int iChar = 0; iChar < CountChar; iChar++)
            {
                int index = TCNV3String.IndexOf(listChar[iChar]);
                if (index < 0)
                    continue;
                else
                    input = input.Replace(TCNV3String[index], UnicodeString[index]);
            }
            return input;
        }
        /// <summary>
        /// Returns each distinct character of s that occurs in TCNV3String, ordered by its index in
        /// that table with an exchange sort. Example: if s holds table characters at indexes 7, 3
        /// and 7, the result is the index-3 character followed by the index-7 character.
        /// </summary>
        public static List<char> GetAllChar(string s)
        {
            List<char> all = new List<char>();
            int nChar = s.Length;
            for (int i = 0; i < nChar; i++)
            {
                if (!all.Contains(s[i]) && TCNV3String.Contains(s[i])) all.Add(s[i]);
            }
            int n = all.Count;
            for (int i = 0; i < n - 1; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    if (TCNV3String.IndexOf(all[i]) > TCNV3String.IndexOf(all[j]))
                    {
                        char temp = all[i];
                        all[i] = all[j];
                        all[j] = temp;
                    }
                }
            }
            return all;
        }
        /// <summary>
        /// These two strings are paired by position, so editing one requires the same edit at the
        /// same index in the other.
        /// </summary>
        public static string TCNV3String = "ÊÈèÉÌéÐÒÕúóÓÔíÝáãìõâêòµ¸¶·¹¨»¾¼½Æ©ÇË®ÎÏÑªÖ×ØÜÞßäôù«åæç¬ëîïñ\u00ADøö÷ýûüþ¡¢§£¤¥¦";
        public static string UnicodeString = "ấẩốẫèộéềếỳúểễớíỏóỡừõờũàáảãạăằắẳẵặâầậđẻẽẹêệìỉĩịòọụựôồổỗơởợùủưứửữýỷỹỵĂÂĐÊÔƠƯ";

        /// <summary>
        /// For columns whose schema data_type is smalldatetime, every cell that is not already a
        /// DateTime is rewritten as yyyyMMdd text. The value is read as day-month-year after spaces
        /// are removed and "/" is turned into "-". Example: "5/3/2021 10:00" becomes
        /// "5-3-202110:00", which splits into "5", "3" and "202110:00", giving "20210305". Values
        /// that do not split into three parts, including DBNull, are left unchanged. A year part
        /// shorter than four characters throws, and GetData catches it.
        /// </summary>
        private void ConverDateTime(ref DataSet dtImport)
        {
            for (int i = 0; i < dtImport.Tables["DataExcel"].Rows.Count; i++)
            {
                for (int j = 0; j < dtImport.Tables["DataExcel"].Columns.Count; j++)
                {
                    DataRow[] columStructRow = dtImport.Tables["StrucImex"].Select("column_name = '" + dtImport.Tables["DataExcel"].Columns[j]?.ToString() + "'");
                    if (columStructRow.Length > 0)
                    {
                        if (columStructRow[0]["data_type"].ToString().Trim() == "smalldatetime" && !dtImport.Tables["DataExcel"].Rows[i][j].GetType().FullName.Equals("System.DateTime"))
                        {
                            string[] arr = dtImport.Tables["DataExcel"].Rows[i][j].ToString().Replace(" ", "").Replace("/", "-").Split(new char[] { '-' });
                            if (arr.Length == 3)
                            {
                                dtImport.Tables["DataExcel"].Rows[i][j] = arr[2].Substring(0, 4) + (arr[1].Length > 1 ? arr[1] : "0" + arr[1]) + (arr[0].Length > 1 ? arr[0] : "0" + arr[0]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns information_schema.columns rows for the name, which is matched with LIKE. The
        /// table is renamed "StrucImex" because ConverFont and ConverDateTime select from it by
        /// that name. A blank name or an empty result gives null.
        /// </summary>
        public DataTable GetStructTable(string tableName)
        {
            if (tableName == null || tableName == "") return null;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText += string.Format("SELECT * FROM information_schema.columns WHERE table_name like '{0}'", tableName.Trim());

            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0) return null;
            ds.Tables[0].TableName = "StrucImex";
            return ds.Tables[0];
        }

        /// <summary>
        /// Opens the workbook as Excel 8.0 (.xls) through Jet 4.0. HDR=Yes makes the first sheet
        /// row the column names, and IMEX=1 reads mixed-type columns as text. Only the first table
        /// the provider lists is read. Open and read failures show a message and return null. The
        /// result then loses blank rows and F-numbered columns, is named "DataExcel", and goes
        /// through SetColumnName, which may itself return null.
        /// </summary>
        public DataTable GetDataFromExcel(string _fileName)
        {

            string HDR = "Yes";
            string fullPath = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _fileName + ";Extended Properties=\"Excel 8.0;HDR=" + HDR + ";IMEX=1\"";

            DataSet dt = new DataSet();
            using (OleDbConnection cnn = new OleDbConnection(fullPath))
            {
                try { cnn.Open(); }
                catch (Exception ex)
                {
                    ExMessageBox.Show(670, "[" + ex.Message + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return null;
                }
                try
                {
                    // The fourth restriction, TABLE_TYPE = "TABLE", limits the list to the
                    // workbook's tables.
                    DataTable schemaTable = cnn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    foreach (DataRow schemaRow in schemaTable.Rows)
                    {
                        string sheet = schemaRow["TABLE_NAME"].ToString();
                        OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + sheet + "]", cnn);
                        cmd.CommandType = CommandType.Text;
                        DataTable dataSetTransaction = new DataTable(sheet);
                        ((DataSet)dt).Tables.Add(dataSetTransaction);
                        OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmd);
                        dataAdapter.Fill(dataSetTransaction);
                        // Stops after the first table, so any later sheets are ignored.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    ExMessageBox.Show(675, "[" + ex.Message + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cnn.Close();
                    return null;
                }
                cnn.Close();
            }
            if (dt.Tables.Count == 0) return null;
            DataTable tbTemp = XoaDongTrang(dt.Tables[0]);
            XoaCotTrang(ref tbTemp);
            tbTemp.TableName = "DataExcel";
            return SetColumnName(tbTemp);
        }
        //da boi het cac cot trong 
        public static void XoaCotTrang(ref DataTable tbExcel)
        {
            // Drops each column whose trimmed name is "F" followed by an integer, the names the
            // provider gives to header cells left empty. After a removal, i is reset to -1 so the
            // scan restarts from the first column. Example: of "Ma (ma_so)" and "F3", only F3
            // goes. A plain "F" is kept, because the empty remainder does not parse.
            string strName = "";
            int val = 0;
            for (int i = 0; i < tbExcel.Columns.Count; i++)
            {
                strName = tbExcel.Columns[i].ColumnName.Trim();
                if (strName.IndexOf("F") == 0 && int.TryParse(strName.Substring(1, strName.Length - 1), out val))
                {
                    tbExcel.Columns.Remove(strName);
                    i = -1;
                }
            }
        }

        public static DataTable XoaDongTrang(DataTable tbExcel)
        {
            // A row is copied only when at least one cell has non-blank trimmed text, so isRemove
            // being true here means the row is kept. The input table itself is not changed.
            bool isRemove = false;
            DataTable tbRvalue = tbExcel.Clone();
            for (int i = 0; i < tbExcel.Rows.Count; i++)
            {
                isRemove = false;
                for (int j = 0; j < tbExcel.Columns.Count; j++)
                {
                    if (tbExcel.Rows[i][j].ToString().Trim() != "")
                    {
                        isRemove = true;
                        break;
                    }
                }
                if (isRemove)
                {
                    tbRvalue.ImportRow(tbExcel.Rows[i]);
                }
            }
            return tbRvalue;
        }
        /// <summary>
        /// Renames each column to the trimmed text between its last "(" and last ")". Example: "Ma
        /// so (ma_so)" becomes "ma_so". A name lacking either parenthesis returns null after
        /// message 680. A ")" placed before the "(", or a duplicate resulting name, throws and
        /// returns null after message 687. Columns renamed before the failure keep their new names.
        /// </summary>
        private static DataTable SetColumnName(DataTable tb)
        {
            try
            {
                for (int i = 0; i < tb.Columns.Count; i++)
                {
                    string name = tb.Columns[i].ColumnName.ToString();
                    int l_ngoac = name.LastIndexOf('(');
                    int r_ngoac = name.LastIndexOf(')');
                    if (l_ngoac == -1 || r_ngoac == -1)
                    {
                        ExMessageBox.Show(680, string.Format("Tên cột << [{0}] >> trong file  excel không đúng định dạng!", name), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return null;
                    }
                    string trueName = name.Substring(l_ngoac + 1, r_ngoac - l_ngoac - 1).Trim();
                    tb.Columns[i].ColumnName = trueName;
                }

            }
            catch (Exception ex)
            {
                ExMessageBox.Show(687, "[" + ex.Message + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            return tb;
        }
        #endregion import excel 

        #region ShowDialog
        /// <summary>
        /// Shows the window modally through the base class, then reports bResult.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return this.bResult;
        }
        #endregion

        #region Open File
        //Thuc hien chon file muon duyvet tu he thong folder trên máy tính

        private String TemplateTitle
        {
            get
            {
                // Requires DataContext to be a DataRowView. The row's "ten" is used when M_LAN is
                // "V", otherwise "ten2".
                DataRowView row = this.DataContext as DataRowView;
                return (StartupBase.M_LAN.Equals("V") ? row["ten"].ToString().Trim() : row["ten2"].ToString().Trim());
            }
        }

        /// <summary>
        /// When the box already holds a path, the process current directory is switched to that
        /// file's folder while the dialog runs, and the dialog is pre-filled with the file name.
        /// The original directory is restored afterwards whether or not a file was chosen.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            string currentDir = Environment.CurrentDirectory;
            string strFilePath = txtFileName.Text;

            string strFileName = "";
            //if file path has existed
            if (strFilePath.Trim() != "")
            {
                //set default folder to the folder where file is located
                strFilePath = Path.GetDirectoryName(txtFileName.Text);
                if (strFilePath.Trim() != "" && Directory.Exists(strFilePath))
                {
                    Environment.CurrentDirectory = strFilePath;
                }
                //set file name to file input
                strFileName = Path.GetFileName(txtFileName.Text);
            }

            OpenFileDialog inputFileDialog = new OpenFileDialog();
            inputFileDialog.FileName = strFileName;
            inputFileDialog.Filter = "Microsoft excel (*.Xls)|*.xls";
            var showDialog = inputFileDialog.ShowDialog();
            // Cancelling leaves both the text box and Ten_file unchanged.
            if (showDialog != null && (bool)showDialog)
            {
                //assign file path to FileName
                txtFileName.Text = inputFileDialog.FileName;
                Ten_file = inputFileDialog.SafeFileName;
            }
            Environment.CurrentDirectory = currentDir;
        }
        #endregion Open File

        private void btnXuatMau_Click(object sender, RoutedEventArgs e)
        {
            // Syncs the GLTCD200.xls sample into the startup folder, copies it to the chosen path,
            // and opens the copy with its associated program. If the user cancels, desFile stays
            // "", so nothing is copied or opened.
            StartupBase.SysObj.SynchroFile(@".\Excel-Mau", "GLTCD200.xls");
            var src = StartupBase.SysObj.M_StartUp_Path + @"Excel-Mau\GLTCD200.xls";
            var sfd = new SaveFileDialog();
            sfd.Filter = "Excel 2003 (.xls)|*.xls";
            string desFile = "";
            var showDialog = sfd.ShowDialog();
            if (showDialog != null && (bool)showDialog)
            {
                desFile = sfd.FileName;
                try
                {
                    File.Copy(src, desFile, true);
                }
                catch (Exception ex)
                {
                    ExMessageBox.Show(125, "[" + ex.Message + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            if (File.Exists(desFile))
                System.Diagnostics.Process.Start(desFile);
        }

        private void btnXemMau_Click(object sender, RoutedEventArgs e)
        {
            // This button opens GLTCB200.xls in place, a different workbook name from the one the
            // export button copies.
            StartupBase.SysObj.SynchroFile(@".\Excel-Mau", "GLTCB200.xls");
            var xlFile = StartupBase.SysObj.M_StartUp_Path + @"Excel-Mau\GLTCB200.xls";
            if (File.Exists(xlFile))
                System.Diagnostics.Process.Start(xlFile);
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            // Opens the selected file with its associated program only when the path exists.
            if(File.Exists(txtFileName.Text))
                System.Diagnostics.Process.Start(txtFileName.Text);
        }
    }
}
