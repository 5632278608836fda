/*
 * Imports an Excel sheet of report lines into the dmmaubcct table for the report template in the
 * row given to the constructor. The OK handler copies the chosen file to a temp folder. GetData
 * then reads its first sheet through Jet OLE DB, drops blank rows and F-numbered columns, and
 * renames each column from its header text. It also reformats date cells and, when txtBANGMA is
 * "2", converts TCVN3 text, using column metadata for imexdmmaubcct. Check validates each row, and
 * UploadTable replaces the template's rows in dmmaubcct, listing failed rows in a browse window.
 * Other buttons pick the file or save, view or open the sample workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using System.Data.OleDb;
using JalroTra;
using SmReport;
using SmDefine;
using Microsoft.Win32;
using SmErrorLib;
using System.Windows.Media.Effects;
using System.IO;
using LorlaNor.SM.FormBrowse;
using System.Diagnostics;
using System.Linq;
namespace Gltcb200
{
    public partial class NorsaNoF4 : FormFilter
    {
        #region khai bao bien
        private bool bResult = false;
        public string bangma = "";
        /// <summary>
        /// Name of the temp copy: "A" plus the picked file's name, set by btnOpen_Click and empty
        /// until a file is picked there.
        /// </summary>
        public string Ten_file = "";
        /// <summary>
        /// Template row from the caller; its file_maubc value scopes the delete in DeleteTableOld
        /// and is stamped into mau_bc on every imported row.
        /// </summary>
        public DataRowView _rowInfo;
        #endregion
        public NorsaNoF4(DataRowView drv)
        {
            InitializeComponent();
            txtFileName.Focus();
            _rowInfo = drv;
        }
        #region event
        /// <summary>
        /// Runs the import in a fixed order: check the path, copy it to temp, load, validate,
        /// upload. Each step that fails shows its own message and returns with the form still open.
        /// Only full success closes the form. Anything thrown outside those steps, such as a failed
        /// copy, is logged instead.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                #region
                if (txtFileName.Text.Trim() == "")
                {
                    ExMessageBox.Show(615, StartupBase.SysObj, String.Format("Chưa chọn file excel!", txtFileName.Text), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtFileName.Focus();
                    return;
                }

                if (!System.IO.File.Exists(txtFileName.Text))
                {
                    ExMessageBox.Show(620, StartupBase.SysObj, String.Format("Tập tin [{0}] không tồn tại!", txtFileName.Text), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtFileName.Focus();
                    return;
                }
                // The import reads a temp copy, not the user's file. Ten_file is set in
                // btnOpen_Click, so it is only filled once a file has been picked through the
                // dialog; a typed path falls back to its own file name.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "ExcelImport\\");
                // Both branches give "A" plus the source file name, e.g. D:\x\mau.xls becomes
                // ExcelImport\Amau.xls under the temp folder.
                string sDes = System.IO.Path.GetTempPath() + "ExcelImport\\" + (Ten_file.Trim() != "" ? Ten_file.Trim() : "A" + System.IO.Path.GetFileName(txtFileName.Text));
                string sSrc = txtFileName.Text;
                // Overwrite is on, so importing a file with the same name again replaces the
                // previous copy.
                System.IO.File.Copy(sSrc, sDes, true);
                FileInfo f = new FileInfo(sDes);
                // A read-only source passes that attribute to the copy. It is cleared so that the
                // next overwrite of this temp path does not fail.
                if (f.IsReadOnly)
                {
                    f.IsReadOnly = false;
                }

                // GetData returns null on every failure, and most of those paths have already
                // shown a more specific message.
                DataSet dsImport = GetData(sDes);
                if (dsImport == null)
                {
                    ExMessageBox.Show(620, StartupBase.SysObj, "Không thể tải file excel!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (!Check(dsImport))
                    return;
                // The empty strbrowse means the error browse shows only the ly_do column spec.
                bool flag = UploadTable("dmmaubcct", dsImport, "");
                if (!flag)
                {
                    ExMessageBox.Show(621, StartupBase.SysObj, "Không thể đưa dữ liệu vào chương trình!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                ExMessageBox.Show(623, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        // Thực hienj check dữ liệu trước khi bắn vào DataTable
        public bool Check(DataSet ds)
        {
            foreach (DataRow dr in ds.Tables["DataExcel"].Rows)
            {
                if (dr["in_ck"] == DBNull.Value || (Convert.ToInt16(dr["in_ck"]) != 0 && Convert.ToInt16(dr["in_ck"]) != 1))
                {
                    ExMessageBox.Show(624, StartupBase.SysObj, String.Format("Khai báo sai 'In báo cáo' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["bold"] == System.DBNull.Value || (Convert.ToInt16(dr["bold"]) != 0 && Convert.ToInt16(dr["bold"]) != 1))
                {
                    ExMessageBox.Show(626, StartupBase.SysObj, String.Format("Khai báo sai 'Kiểu chữ đậm' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["ts_nv"] == System.DBNull.Value || (Convert.ToInt16(dr["ts_nv"]) != 1 && Convert.ToInt16(dr["ts_nv"]) != 2))
                {
                    ExMessageBox.Show(627, StartupBase.SysObj, String.Format("Khai báo sai 'Phân loại' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["ngoai_bang"] == System.DBNull.Value || (Convert.ToInt16(dr["ngoai_bang"]) != 1 && Convert.ToInt16(dr["ngoai_bang"]) != 2))
                {
                    ExMessageBox.Show(628, StartupBase.SysObj, String.Format("Khai báo sai 'Ngoại bảng' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["kind"] == System.DBNull.Value || (Convert.ToInt16(dr["kind"]) != 1 && Convert.ToInt16(dr["kind"]) != 2 && Convert.ToInt16(dr["kind"]) != 3))
                {
                    ExMessageBox.Show(629, StartupBase.SysObj, String.Format("Khai báo sai 'Cách tính' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["khong_am"] != null && dr["khong_am"] != System.DBNull.Value && (Convert.ToInt16(dr["khong_am"]) != 0 && Convert.ToInt16(dr["khong_am"]) != 1))
                {
                    ExMessageBox.Show(671, StartupBase.SysObj, String.Format("Khai báo sai 'Tk ở 2 vế' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                if (dr["dorsarel_no"] != null && dr["dorsarel_no"] != System.DBNull.Value && (Convert.ToInt16(dr["dorsarel_no"]) != 0 && Convert.ToInt16(dr["dorsarel_no"]) != 1))
                {
                    ExMessageBox.Show(674, StartupBase.SysObj, String.Format("Khai báo sai 'Số dư c.nợ' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                // tk is split on commas, and each piece must match at least one dmtk row, one
                // query per piece. Because of LIKE, a piece with % or _ matches as a pattern, e.g.
                // "111%" passes if any account starts with 111. Pieces are used exactly as split,
                // with no trimming.
                if (dr["tk"] != System.DBNull.Value && !String.IsNullOrEmpty(dr["tk"].ToString()))
                {
                    string[] words = dr["tk"].ToString().Split(',');

                    foreach (string word in words)
                    {
                        string tk = word;
                        SqlCommand sqlCom = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        sqlCom.Parameters.AddWithValue("@tk", tk);
                        if (StartupBase.SysObj.ExcuteReader(sqlCom).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(673, StartupBase.SysObj, String.Format("Khai báo sai 'Tk' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                    }
                }
                // Same rule as tk, applied to tk_du with its own message.
                if (dr["tk_du"] != System.DBNull.Value && !String.IsNullOrEmpty(dr["tk_du"].ToString()))
                {
                    string[] words = dr["tk_du"].ToString().Split(',');

                    foreach (string word in words)
                    {
                        string tk_du = word;
                        SqlCommand sqlCom = new SqlCommand("SELECT 1 FROM dmtk WHERE tk LIKE @tk");
                        sqlCom.Parameters.AddWithValue("@tk", tk_du);
                        if (StartupBase.SysObj.ExcuteReader(sqlCom).Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(672, StartupBase.SysObj, String.Format("Khai báo sai 'Tk đối ứng' cho chỉ tiêu: [{0}]!", dr["ma_so"]), "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        // Thực hiện upload dữ liệu vào DataTable
        public bool UploadTable(string tableName, DataSet db, String strbrowse)
        {
            #region Code

            string Message = "";
            DeleteTableOld(tableName);
            // These added columns make GetUploadCommand include mau_bc and the audit fields in the
            // INSERT. The DataSet is changed in place, so calling this twice on it throws
            // DuplicateNameException.
            db.Tables["DataExcel"].Columns.Add("mau_bc");
            db.Tables["DataExcel"].Columns.Add("user_id", typeof(Int32));
            db.Tables["DataExcel"].Columns.Add("date", typeof(DateTime));
            db.Tables["DataExcel"].Columns.Add("time");
            db.Tables["DataExcel"].Columns.Add("user_id0", typeof(Int32));
            db.Tables["DataExcel"].Columns.Add("date0", typeof(DateTime));
            db.Tables["DataExcel"].Columns.Add("time0");
            // Cloned after the columns are added, so a failed row's ItemArray fits, with ly_do
            // left over for the reason.
            DataTable dtError = db.Tables["DataExcel"].Clone();
            dtError.Columns.Add("ly_do");
            foreach (DataRow DR in db.Tables["DataExcel"].Rows)
            {
                // GetConnectionString(10000) adds "Connect Timeout = 10000" (seconds) unless the
                // stored string already mentions a timeout.
                SqlConnection conn = new SqlConnection(GetConnectionString(10000));
                conn.Open();
                try
                {
                    DR["mau_bc"] = _rowInfo["file_maubc"];
                    // Created and modified stamps get the same values: today's date, a HH:mm:ss
                    // time string, and the user_id from the first UserInfo row.
                    DR["date"] = DateTime.Now.Date;
                    DR["time"] = DateTime.Now.ToString("HH:mm:ss");
                    DR["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    DR["date0"] = DateTime.Now.Date;
                    DR["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    DR["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    SqlCommand com = GetUploadCommand(tableName, DR);
                    com.Connection = conn;
                    com.ExecuteNonQuery();
                }
                catch (SqlException e)
                {
                    Message += e.Message + "\n";
                    // The failed row is copied with its SQL error text so the browse window can
                    // show why it was rejected.
                    DataRow r = dtError.NewRow();
                    r.ItemArray = DR.ItemArray;
                    r["ly_do"] = e.Message;
                    dtError.Rows.Add(r);
                }
                catch (Exception e)
                {
                    // Errors other than SqlException are logged only; the row is not added to
                    // dtError.
                    ErrorLog.CatchMessage(e);
                }
                finally
                {
                    // Runs on every path, so each per-row connection is released before the next
                    // row opens another.
                    conn.Close();
                    conn.Dispose();
                }
            }
            if (dtError.Rows.Count > 0)
            {
                // Removes the rows that did succeed, so the template is left empty rather than
                // half imported.
                DeleteTableOld(tableName);
                // The column spec shows ly_do under a header picked by M_LAN, 300 wide, followed
                // by whatever strbrowse adds.
                FormBrowse frmBrw = new FormBrowse(StartupBase.SysObj, dtError.DefaultView, (StartupBase.M_LAN.Equals("V") ? "ly_do:H=Lý do lỗi:300;" : "ly_do:H=Error description:300;") + strbrowse);
                ((Window)(frmBrw.frmBrw)).Title = StartupBase.M_LAN.Equals("V") ? "So lieu loi" : "The data errors";
                ((JalroTra.Form)(frmBrw.frmBrw)).LanguageID = "WelroTorCt_5";
                frmBrw.ShowDialog();
                return false;
            }
            return true;
            #endregion
        }
        //tạo dòng insert vào DataTable 
        private SqlCommand GetUploadCommand(string tableName, DataRow row)
        {
            #region Code
            String sqlColumns = "";
            String sqlInsert = "";
            SqlCommand sqlCommand = new SqlCommand();

            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                String columnName = row.Table.Columns[i].ColumnName.Trim();
                String paramName = string.Format("@p{0}", i);
                if (sqlInsert == "")
                {
                    sqlColumns = QuoteColumnName(columnName);
                    sqlInsert = paramName;
                }
                else
                {
                    sqlColumns += "," + QuoteColumnName(columnName);
                    sqlInsert += "," + paramName;
                }
                sqlCommand.Parameters.Add(new SqlParameter(paramName, row[columnName]));
                sqlCommand.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, sqlColumns, sqlInsert);
            }
            return sqlCommand;
            #endregion
        }
        /// <summary>
        /// Brackets the name and doubles any closing bracket, e.g. a]b becomes [a]]b].
        /// </summary>
        private static string QuoteColumnName(string columnName)
        {
            return "[" + columnName.Replace("]", "]]") + "]";
        }
        // Xóa dữ liệu cũ
        private void DeleteTableOld(string tableName)
        {
            #region Code
            SqlConnection conn = new SqlConnection(GetConnectionString(10000));
            conn.Open();
            SqlCommand com = new SqlCommand()
            {
                CommandText = string.Format("Delete from {0} WHERE mau_bc = @mau_bc", tableName),
                Connection = conn
            };
            com.Parameters.AddWithValue("@mau_bc", _rowInfo["file_maubc"]);
            com.ExecuteNonQuery();
            conn.Close();
            #endregion
        }
        //Lấy chuỗi kết nối với timeout
        public static String GetConnectionString(int _time)
        {
            #region Code
            string _Connection = "";
            DataSet dt = new DataSet();
            try
            {
                _Connection = StartupBase.SysObj.M_ConnectString;
                if (!_Connection.ToUpper().Contains("TIMEOUT")) _Connection = _Connection + ";Connect Timeout = " + _time;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
                return "";
            }
            return _Connection;
            #endregion
        }
        // Lấy dữ liệu từ hàm GetDataFromExcel()
        public DataSet GetData(string filePath)
        {
            #region Code
            DataSet ds = new DataSet();
            try
            {
                DataTable tb = GetDataFromExcel(filePath);
                DataTable tbStructImex = GetStructTable("imexdmmaubcct");
                if (tb == null || tbStructImex == null)
                    return null;
                ds.Tables.Add(tb.Copy());
                ds.Tables.Add(tbStructImex.Copy());
                ConverDateTime(ref ds);
                if (txtBANGMA.Text.Trim() == "2")
                    ConverFont(ref ds);
            }
            catch (Exception e)
            {
                ExMessageBox.Show(689, StartupBase.SysObj, "[" + e.Message + "]", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            return ds;
            #endregion
        }
        //Chuyển font TCVN3 sang Unicode cho dữ liệu excel
        public void ConverFont(ref DataSet dtImport)
        {
            for (int j = 0; j < dtImport.Tables["DataExcel"].Rows.Count; j++)
            {
                for (int k = 0; k < dtImport.Tables["DataExcel"].Columns.Count; k++)
                {
                    DataRow[] drFontColumn = dtImport.Tables["StrucImex"].Select("column_name = '" + dtImport.Tables["DataExcel"].Columns[k] + "'");
                    if (drFontColumn.Length > 0)
                    {
                        int temp = 0;
                        if (int.TryParse(drFontColumn[0]["character_maximum_length"].ToString(), out temp))
                        {
                            if (temp == -1)
                                continue;
                            string strFont = ConvertTcvn3ToUnicode(dtImport.Tables["DataExcel"].Rows[j][k].ToString().Trim());
                            if (String.IsNullOrEmpty(strFont)) continue;
                            dtImport.Tables["DataExcel"].Rows[j][k] = strFont;
                        }
                    }
                }
            }
        }
        //Chuyển đổi cấu trúc từ tcvn3 sang unicode
        public string ConvertTcvn3ToUnicode(string input)
        {
            #region Code

            input = input.Trim();
            List<char> lsKyTu = GetAllChar(input);
            int lenListChar = lsKyTu.Count();
            for (int i = 0; i < lenListChar; i++)
            {
                int index = TCNV3String.IndexOf(lsKyTu[i]);
                if (index < 0) continue;
                else
                    input = input.Replace(TCNV3String[index], UnicodeString[index]);
            }
            return input;
            #endregion
        }
        // Phương thức dùng để lấy ra tất cả các ký tự của tập hợp ký tự nguồn (TCVN3)
        public static List<char> GetAllChar(string s)
        {
            #region Code
            List<char> lsKyTu = new List<char>();
            int len = s.Length;
            for (int i = 0; i < len; i++)
                if (!lsKyTu.Contains(s[i]) && TCNV3String.Contains(s[i]))
                    lsKyTu.Add(s[i]);
            int lenList = lsKyTu.Count;
            for (int i = 0; i < lenList - 1; i++)
            {
                for (int j = i + 1; j < lenList; j++)
                    if (TCNV3String.IndexOf(lsKyTu[i]) > TCNV3String.IndexOf(lsKyTu[j]))
                    {
                        char temp = lsKyTu[i];
                        lsKyTu[i] = lsKyTu[j];
                        lsKyTu[j] = temp;
                    }
            }
            return lsKyTu;
            #endregion
        }
        // Phuong thức dùng format lại ngày tháng
        private void ConverDateTime(ref DataSet dtImport)
        {
            #region Code
            string[] title, time;
            for (int j = 0; j < dtImport.Tables["DataExcel"].Rows.Count; j++)
            {
                for (int k = 0; k < dtImport.Tables["DataExcel"].Columns.Count; k++)
                {
                    DataRow[] drTime = dtImport.Tables["StrucImex"].Select("column_name = '" + dtImport.Tables["DataExcel"].Columns[k] + "'");
                    if (drTime.Length > 0)
                    {
                        if (drTime[0]["data_type"].ToString().Trim() == "smalldatetime")
                        {
                            if (!dtImport.Tables["DataExcel"].Rows[j][k].GetType().FullName.Equals("System.DateTime"))
                            {
                                // Parts are read as day-month-year. For example, "5/3/2020 0:00"
                                // loses its spaces, becomes "5-3-20200:00" and splits into 5, 3,
                                // 20200:00. The first four year characters give 2020, and padding
                                // gives "20200305".
                                title = dtImport.Tables["DataExcel"].Rows[j][k].ToString().Replace(" ", "").Replace("/", "-").Split('-');
                                if (title.Length == 3)
                                {
                                    dtImport.Tables["DataExcel"].Rows[j][k] = title[2].Substring(0, 4) + (title[1].Length > 1 ? title[1] : "0" + title[1]) + (title[0].Length > 1 ? title[0] : "0" + title[0]);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }
        //Lấy cấu trúc bảng
        public DataTable GetStructTable(string tableName)
        {
            #region Code
            if (tableName == null || tableName == "")
                return null;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText += "SELECT * FROM information_schema.columns WHERE table_name like @table_name";
            cmd.Parameters.AddWithValue("@table_name", tableName.Trim());
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0)
                return null;
            ds.Tables[0].TableName = "StrucImex";
            return ds.Tables[0];
            #endregion
        }
        //Lấy dữ liệu từ file excel vào DataTable
        public DataTable GetDataFromExcel(string _fileName)
        {
            #region Code
            string parameter = "Yes";
            String connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                           "Data Source=" + _fileName + ";Extended Properties=\"Excel 8.0;" +
                           "HDR=" + parameter + ";IMEX=1\"";
            DataSet dt = new DataSet();
            using (OleDbConnection cnnxls = new OleDbConnection(connectionstring))
            {
                try
                {
                    cnnxls.Open();
                }
                catch (Exception e)
                {
                    ExMessageBox.Show(670, StartupBase.SysObj, "[" + e.Message + "]", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                try
                {
                    // Only the first table the provider lists is read, because the loop breaks
                    // after filling it.
                    DataTable dts = cnnxls.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    foreach (DataRow r in dts.Rows)
                    {
                        string name = r["TABLE_NAME"].ToString();
                        OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + name + "]", cnnxls);
                        cmd.CommandType = CommandType.Text;
                        DataTable tab = new DataTable(name);
                        dt.Tables.Add(tab);
                        new OleDbDataAdapter(cmd).Fill(tab);
                        break;
                    }
                }
                catch (Exception e)
                {
                    ExMessageBox.Show(675, StartupBase.SysObj, "[" + e.Message + "]", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    cnnxls.Close();
                    return null;
                }
                cnnxls.Close();
            }
            if (dt.Tables.Count == 0)
                return null;
            // Blank rows go first, then F-numbered columns, and only then are headers parsed, so
            // unnamed columns never reach SetColumnName's format check.
            DataTable dataTemp = XoaDongTrang(dt.Tables[0]);
            XoaCotTrang(ref dataTemp);
            dataTemp.TableName = "DataExcel";
            return SetColumnName(dataTemp);
            #endregion
        }
        //Xóa cột trắng
        public static void XoaCotTrang(ref DataTable tbExcel)
        {
            #region
            string columnName = "";
            int tmp = 0;
            for (int j = 0; j < tbExcel.Columns.Count; j++)
            {
                columnName = tbExcel.Columns[j].ColumnName.Trim();
                if (columnName.IndexOf("F") == 0 && int.TryParse(columnName.Substring(1, columnName.Length - 1), out tmp))
                {
                    tbExcel.Columns.Remove(columnName);
                    j = -1;
                }
            }
            #endregion
        }
        //Xóa dòng trắng
        public static DataTable XoaDongTrang(DataTable tbExcel)
        {
            #region
            bool flag = false;
            DataTable tbExcelNew = tbExcel.Clone();
            for (int i = 0; i < tbExcel.Rows.Count; i++)
            {
                flag = false;
                for (int k = 0; k < tbExcel.Columns.Count; k++)
                {
                    if (tbExcel.Rows[i][k].ToString().Trim() != "")
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    tbExcelNew.ImportRow(tbExcel.Rows[i]);
                }
            }
            return tbExcelNew;
            #endregion
        }
        //Đặt cột trong DataTable
        private static DataTable SetColumnName(DataTable tb)
        {
            #region Code
            try
            {
                for (int j = 0; j < tb.Columns.Count; j++)
                {
                    string title = tb.Columns[j].ColumnName.ToString();
                    int lastIndexOpen = title.LastIndexOf('(');
                    int lastIndexClose = title.LastIndexOf(')');
                    if (lastIndexOpen == -1 || lastIndexClose == -1)
                    {
                        ExMessageBox.Show(680, StartupBase.SysObj, String.Format("Tên cột << [{0}] >> trong file  excel không đúng định dạng!", title), "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }
                    string columnName = title.Substring(lastIndexOpen + 1, lastIndexClose - lastIndexOpen - 1).Trim();
                    tb.Columns[j].ColumnName = columnName;
                }
            }
            catch (Exception e)
            {
                ExMessageBox.Show(687, StartupBase.SysObj, "[" + e.Message + "]", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            return tb;
            #endregion
        }
        //Hàm cần thiết để thực hiện Dialog
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion event
        #region properpty
        /// <summary>
        /// Reads the template name from the DataContext row: ten when M_LAN is "V", otherwise ten2.
        /// </summary>
        private string TemplateTitle
        {
            get
            {
                DataRowView drvTitle = DataContext as DataRowView;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    return drvTitle["ten"].ToString().Trim();
                }
                else
                {
                    return drvTitle["ten2"].ToString().Trim();
                }
            }
        }

        #endregion
        #region Public variables
        /// <summary>
        /// Parallel lookup strings: the character at index i of TCNV3String is replaced by the one
        /// at index i of UnicodeString. Both must keep the same length and order.
        /// </summary>
        public static string TCNV3String = "ÊÈèÉÌéÐÒÕúóÓÔíÝáãìõâêòµ¸¶·¹¨»¾¼½Æ©ÇË®ÎÏÑªÖ×ØÜÞßäôù«åæç¬ëîïñ\u00ADøö÷ýûüþ¡¢§£¤¥¦";
        public static string UnicodeString = "ấẩốẫèộéềếỳúểễớíỏóỡừõờũàáảãạăằắẳẵặâầậđẻẽẹêệìỉĩịòọụựôồổỗơởợùủưứửữýỷỹỵĂÂĐÊÔƠƯ";
        #endregion

        /// <summary>
        /// Sets the process current directory to the folder of the current path so the dialog opens
        /// there, then restores the saved directory. Only .xls is offered, matching the Jet Excel
        /// 8.0 reader.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            string tempPath = System.Environment.CurrentDirectory;
            #region
            string filePath = txtFileName.Text, fileName = "";
            if (filePath.Trim() != "")
            {
                filePath = System.IO.Path.GetDirectoryName(txtFileName.Text);
                if (filePath.Trim() != "" && System.IO.Directory.Exists(filePath)) System.Environment.CurrentDirectory = filePath;
                fileName = System.IO.Path.GetFileName(txtFileName.Text);
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = fileName;
            dlg.Filter = "Microsoft excel (*.Xls)|*.xls";
            if (dlg.ShowDialog() == true)
            {
                txtFileName.Text = dlg.FileName;
                Ten_file = "A" + dlg.SafeFileName;
            }
            #endregion
            // Restores the directory saved on entry whether or not a file was picked.
            System.Environment.CurrentDirectory = tempPath;
        }

        /// <summary>
        /// After SynchroFile for GLTCB200.xls, copies the sample from Excel-Mau under the startup
        /// path to a path the user chooses, then opens it with its associated application. If the
        /// dialog is cancelled, strfilePath stays "", so nothing is copied or opened.
        /// </summary>
        private void btnXuatMau_Click(object sender, RoutedEventArgs e)
        {
            #region
            StartupBase.SysObj.SynchroFile(".\\Excel-Mau", "GLTCB200.xls");
            string templeFileName = StartupBase.SysObj.M_StartUp_Path + "Excel-Mau\\GLTCB200.xls";
            string strfilePath = "";
            SaveFileDialog sf = new SaveFileDialog();
            sf.Filter = "Excel 2003 (.xls)|*.xls";
            if (sf.ShowDialog() == true)
            {
                strfilePath = sf.FileName;
                try
                {
                    System.IO.File.Copy(templeFileName, strfilePath, true);
                }
                catch (Exception ex)
                {
                    ExMessageBox.Show(125, StartupBase.SysObj, "[" + ex.Message + "]", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            if (System.IO.File.Exists(strfilePath)) System.Diagnostics.Process.Start(strfilePath);
            #endregion
        }

        /// <summary>
        /// Opens the sample workbook in place through its associated application, if the file
        /// exists after SynchroFile.
        /// </summary>
        private void btnXemMau_Click(object sender, RoutedEventArgs e)
        {
            StartupBase.SysObj.SynchroFile(".\\Excel-Mau", "GLTCB200.xls");
            string templeFileName = StartupBase.SysObj.M_StartUp_Path + "Excel-Mau\\GLTCB200.xls";
            if (System.IO.File.Exists(templeFileName)) System.Diagnostics.Process.Start(templeFileName);
        }

        /// <summary>
        /// Opens the currently entered file with its associated application, if it exists.
        /// </summary>
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.File.Exists(txtFileName.Text)) System.Diagnostics.Process.Start(txtFileName.Text);
        }
    }
}
