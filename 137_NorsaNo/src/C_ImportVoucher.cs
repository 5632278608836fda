/*
 * Loads rows read from an Excel sheet into a staging table, runs a posting stored procedure, and
 * turns the result sets it returns into error grids for the user. UploadTable empties the named
 * table and inserts each row of the DataExcel table through its own connection, using a
 * parameterized INSERT from GetUploadCommand. If any row fails, it empties the table again and
 * shows the failed rows. Post executes the procedure named in an ImportInfo and collects every
 * result set into one DataSet. CheckError applies a closing-date guard and a retail-amount check,
 * then hands the set to a ShowError_ handler chosen by the import code. The waiting window in
 * StartUp is closed before each modal error grid, and GetConnectionString supplies the connection
 * text to every database call here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SmErrorLib;
using NorsaNo;
using DalnoLio;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using LorlaNor.IFArgument;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Replaced on each Post call with the result of GetTableMaNT for that import's template
        /// table, just before the checks run. Because it is static, the values from the most recent
        /// Post are what every reader sees.
        /// </summary>
        static DataTable tbMant;
        internal static ImportInfo Info { get; set; }
        /// <summary>
        /// Returns true only when every row of db.Tables["DataExcel"] was inserted into tableName.
        /// The table is cleared first so rows from an earlier run do not mix in. strbrowse is the
        /// grid layout for the columns of the failed rows, and the reason column is put in front of
        /// it.
        /// </summary>
        public static bool UploadTable(string tableName, DataSet db, string strbrowse)
        {            
            // strException only collects the SqlException messages of this run, so it must be
            // reset before the loop starts adding to it.
            strException = "";//Khai báo lại khi load lên
            DeleteTableOld(tableName);
            // dtErr copies only the schema of the Excel table, not its rows, so each failed row
            // keeps its original values and gains one extra ly_do column holding the reason.
            DataTable dtErr = db.Tables["DataExcel"].Clone();
            dtErr.Columns.Add("ly_do");
                
            // Rows are inserted one at a time with no transaction, so successful rows are
            // committed as the loop goes. After a failure, only the second DeleteTableOld call
            // removes them again.
            foreach (DataRow row in db.Tables["DataExcel"].Rows)
            {
                // Each row opens and closes its own connection. Open sits before the try, so a
                // failure to connect is not turned into an error row; the exception leaves the
                // method instead.
                SqlConnection con = new SqlConnection(GetConnectionString(500000));
                con.Open();
                try
                {
                    // The command is rebuilt for every row because its parameter values come from
                    // that row, while the column list stays the same.
                    SqlCommand cmd = GetUploadCommand(tableName, row);
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    // SqlException rows reach the error list with the database message as their
                    // reason. The same messages also accumulate in strException.
                    strException += ex.Message + "\n";

                    DataRow rw = dtErr.NewRow();
                    rw.ItemArray = row.ItemArray;
                    rw["ly_do"] = ex.Message;
                    dtErr.Rows.Add(rw);
                }
                catch (Exception ex)
                {
                    // Other failures are logged and the row is also listed with the message as its
                    // reason, so the method returns false.
                    ErrorLog.CatchMessage(ex);

                    DataRow rw = dtErr.NewRow();
                    rw.ItemArray = row.ItemArray;
                    rw["ly_do"] = ex.Message;
                    dtErr.Rows.Add(rw);
                }
                finally
                {
                    // Runs for successful and failed rows alike, so every iteration starts with a
                    // fresh connection and none is left open.
                    con.Close();
                }
            }

            // A single failed row is enough to discard every row inserted in this run, leaving the
            // table empty rather than half filled.
            if (dtErr.Rows.Count > 0)
            {
                DeleteTableOld(tableName);
                if(StartUp.waiting != null) StartUp.waiting.Close();

                // The reason column comes first in the grid, with a Vietnamese header when M_LAN
                // is "V" and an English one otherwise. The caller's strbrowse layout follows after
                // the semicolon.
                FormBrowse frm = new FormBrowse(dtErr.DefaultView, (DalnoLio.StartupBase.M_LAN.Equals("V") ? "ly_do:H=Lý do lỗi:300;" : "ly_do:H=Error description:300;") + strbrowse);
                frm.frmBrw.Title = (DalnoLio.StartupBase.M_LAN.Equals("V") ? "So lieu loi" : "The data errors");
                // The name is upper-cased only for this match, so any casing of ctvtkkimex reaches
                // the first case.
                switch (tableName.ToUpper())
                {
                    case "CTVTKKIMEX":
                        // Only CTVTKKIMEX gets a language id of its own, built from tableName as
                        // passed; "ctvtkkimex" gives "WelroTorCt_ctvtkkimex". Every other table
                        // shares WelroTorCt_5.
                        frm.frmBrw.LanguageID = string.Format("WelroTorCt_{0}", tableName);
                        break;
                    default:
                        frm.frmBrw.LanguageID = "WelroTorCt_5";
                        break;
                }
                
                // ShowDialog blocks until the user closes the grid, so false is returned only
                // after the failed rows have been seen.
                frm.ShowDialog();
                return false;
            }
            // Reached only when no row failed; the inserted rows stay in the table.
            return true;
        }

        private static SqlCommand GetUploadCommand(string tableName, DataRow row)
        {
            string columns = "";
            string values = "";
            SqlCommand cmd = new SqlCommand();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                string columnName =row.Table.Columns[i].ColumnName.Trim();
                string paramName = string.Format("@p{0}", i);
                // Brackets with any closing bracket doubled keep names with spaces or reserved
                // words usable; a column named a]b becomes [a]]b].
                string quotedColumn = "[" + columnName.Replace("]", "]]") + "]";
                // An empty values string marks the first column, which takes no leading comma.
                if (values == "")
                {
                    columns = quotedColumn;
                    values = paramName;
                }
                else
                {
                    columns += "," + quotedColumn;
                    values += "," + paramName;
                }

                
                // Cell values travel as parameters, not as text, and a DBNull cell is sent as SQL
                // NULL. Each parameter's SQL type is inferred from the cell's .NET value.
                cmd.Parameters.Add(new SqlParameter(paramName, row[columnName]));
                // CommandText is rewritten on every pass, so only the text from the last column
                // remains. A table with no columns leaves it empty. tableName goes into the text
                // as written, so it must already be a usable table name.
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, columns, values);
            }
            return cmd;
        }

        /// <summary>
        /// Removes every row of tableName with a plain DELETE on its own connection; the table and
        /// its schema stay in place. The name is placed in the text unquoted, as in
        /// GetUploadCommand.
        /// </summary>
        private static void DeleteTableOld(string tableName)
        {
            SqlConnection con = new SqlConnection(GetConnectionString(500000));
            con.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = string.Format("Delete from {0}", tableName);
            cmd.Connection = con;
            cmd.ExecuteNonQuery();
            con.Close();
        }

        /// <summary>
        /// Returns the application's connection string and adds a connect timeout of _time seconds
        /// when none is named. With 500000 and a string that has no timeout, the result ends in
        /// ;Connect Timeout = 500000. If reading the setting throws, the error is logged and an
        /// empty string is returned instead of an exception.
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            string str = "";
            DataSet ds = new DataSet();
            try
            {                
                str = DalnoLio.StartupBase.SysObj.M_ConnectString;
                // Upper-casing before Contains means Connect Timeout, Connection Timeout or any
                // other key containing timeout in any casing counts as present, so an existing
                // value is never overridden or duplicated.
                if (!str.ToUpper().Contains("TIMEOUT"))
                    str += ";Connect Timeout = " + _time;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return "";
            }
            return str;
        }

        /// <summary>
        /// Runs the procedure named by info.PostProc, reads all its result sets, and reports
        /// whether the import passed its checks. It returns false when execution fails, when any
        /// exception is thrown, or when pending notice errors exist. Otherwise the result of the
        /// final CheckError call is returned.
        /// </summary>
        public static bool Post(ImportInfo info)
        {
            try
            {                
                SqlConnection con = new SqlConnection(GetConnectionString(500000));
                SqlCommand cmd = new SqlCommand();
               
                string _checkLong = info.CheckLong;
                // A global M_CHECK_LONG of "1" forces check_long to "0" for every import, whatever
                // the import definition asks for.
                if(StartUp.M_CHECK_LONG.Equals("1"))
                    _checkLong = "0";

                // The extra err_flag argument is sent only when notice errors are already pending
                // and this import code appears in the comma-separated dsMaImexErr list. The match
                // ignores surrounding spaces and letter case, so a list of "GL02, in04" matches a
                // code of "IN04".
                if (StartUp.tbNoticErr.Rows.Count > 0 && dsMaImexErr.Split(',').Any(x => x.Trim().ToUpper().Equals(info.Ma_Imex.Trim().ToUpper())))
                {
                    // Arguments in an EXEC text are passed by position, so the order of the names
                    // here must follow the procedure's parameter order, with err_flag last.
                    cmd.CommandText = string.Format("EXEC {0} @check_trung, @check_long, @user_id, @over_write, @ma_dvcs, @err_flag",
                                               info.PostProc);
                    cmd.Parameters.AddWithValue("@err_flag", "1");
                }
                else
                    cmd.CommandText = string.Format("EXEC {0} @check_trung, @check_long, @user_id, @over_write, @ma_dvcs",
                                                   info.PostProc);
                // Null import settings are sent as empty strings, while a null user id is sent as
                // SQL NULL. A parameter whose value is plain null would not be sent at all.
                cmd.Parameters.AddWithValue("@check_trung", (object)info.CheckTrung ?? "");
                cmd.Parameters.AddWithValue("@check_long", (object)_checkLong ?? "");
                cmd.Parameters.AddWithValue("@user_id", (object)StartUp._User_id ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@over_write", (object)info.OverWrite ?? "");
                // The unit code is trimmed before sending; a null M_ma_dvcs throws here and ends
                // in the outer catch.
                cmd.Parameters.AddWithValue("@ma_dvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
                // ChepDe is set before the procedure runs, so it holds this import's overwrite
                // choice even when execution then fails.
                ChepDe = info.OverWrite;
                cmd.Connection = con;
                // CommandTimeout counts seconds, so 600000 allows about 6.9 days (600000 / 86400).
                // It is separate from the connect timeout added by GetConnectionString.
                cmd.CommandTimeout = 600000;
                // Fill opens the closed connection itself, closes it again afterwards, and adds
                // one table per result set in the order the procedure returns them. The ShowError_
                // handlers rely either on that order or on each set's first column name.
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                try
                {
                    adp.Fill(ds);
                }
                catch (Exception ex)
                {
                    // A failed Fill is reported but not rethrown, and Post returns false without
                    // running the checks. The log file in the temp
                    // folder is overwritten each time with the command text only, without
                    // parameter values.
                    ExMessageBox.Show(String.Format("Sql Ex: {0}", ex.Message), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NorsaNo.log"), cmd.CommandText);
                    if (StartUp.waiting != null) StartUp.waiting.Close();
                    return false;
                }

                // Fill has already closed the connection it opened, so this call has nothing left
                // to release.
                con.Close();

                // tbMant is refreshed from the import's template before any check reads the result
                // sets.
                tbMant = GetTableMaNT(info.TableTemplate);
                // This first pass shows the error grids it finds. Its return value is not used;
                // the branch below looks only at StartUp.tbNoticErr.
                CheckError(ds, info.Ma_Imex);

                // Pending notice errors stop the import. The waiting window is closed, and the
                // collected rows are shown with info.current_file and info.FileName passed along
                // as message parts.
                if (StartUp.tbNoticErr.Rows.Count > 0)
                {
                    string strBrowse = GenStringBrowseErr();
                    string[] strMsgErr = new string[] { info.current_file, info.FileName };
                    if (StartUp.waiting != null) StartUp.waiting.Close();
                    ShowBrowseError(StartUp.tbNoticErr, strBrowse, DalnoLio.StartupBase.M_LAN.Equals("V") ? "Chi tiết lỗi" : "Detail error", strMsgErr);
                    return false;
                }
                else
                {
                    // isShowAllErr is cleared before the second CheckError pass, and that pass's
                    // result becomes Post's result.
                    isShowAllErr = false;
                    return CheckError(ds, info.Ma_Imex);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the command, reading settings, the checks or the
                // dialogs ends here: the waiting window is closed and false is returned.
                if (StartUp.waiting != null) StartUp.waiting.Close();
                ExMessageBox.Show(6200, ex.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Applies checks shared by all imports, then dispatches on the trimmed import code to the
        /// matching ShowError_ handler and combines its result with the shared one. The match is
        /// case-sensitive after trimming, so "gl01" falls into default. Unknown codes return false
        /// without showing anything.
        /// </summary>
        private static bool CheckError(DataSet dsError, string maImex)
        {
            #region Check finance date - Chi cho phép update số dư tk vào các ngày sau khi khóa sổ
            // For these nine codes, the import is refused when the closing date is on or after the
            // first period date. For example, ky1 01/01 and ks 01/01 are equal, so the import is
            // blocked, while ks 31/12 of the year before lets it through.
            if (new string[] { "GL02", "AP03", "IN04", "IN08", "IN06", "IN10", "CO03", "CO04" , "IN05" }.Contains(maImex.Trim()))
            {
                // Both system variables must hold DateTime values; any other value makes the cast
                // throw, which Post's outer catch reports.
                DateTime ngayKy1 = (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                DateTime ngayKS = (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_KS"); //Ngày khóa sổ

                // A one-row table is built only so the two dates can be shown in the same grid as
                // every other error.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("m_ngay_ky1", typeof(DateTime)));
                dt.Columns.Add(new DataColumn("m_ngay_ks", typeof(DateTime)));

                DataRow rw = dt.NewRow();
                rw["m_ngay_ky1"] = ngayKy1;
                rw["m_ngay_ks"] = ngayKS;
                dt.Rows.Add(rw);

                if (ngayKS >= ngayKy1)
                {
                    ShowError(dt, DalnoLio.StartupBase.M_LAN.Equals("V") ? "m_ngay_ky1:H=Ngày kỳ 1:D;m_ngay_ks:H=Ngày khóa sổ:D" :
                                                                          "m_ngay_ky1:H=Period 1 Date:D;m_ngay_ks:H=Closing Date:D",
                                  DalnoLio.StartupBase.M_LAN.Equals("V") ? "Số liệu đã khóa sổ!" :
                                                                          "Books have been closed");
                    // Returning here skips both the retail-amount check and the per-code handler.
                    return false;
                }

            }
            #endregion

            // kq carries the result of the shared checks. tbKtra starts as a table with no
            // columns, so the removal test below fails when no matching result set exists.
            bool kq = true;
            DataTable tbKtra = new DataTable();

            for (int i = 0; i < dsError.Tables.Count; i++)
            {
                // A result set whose first column is check_tien_nhap_le is recognised by name
                // wherever it appears. Its grid layout is read from the Vbrowse or Ebrowse column
                // of its own first row, so the procedure supplies the layout.
                if (dsError.Tables[i].Columns[0].ColumnName == "check_tien_nhap_le")
                {
                    if (dsError.Tables[i].Rows.Count > 0)
                    {
                        ShowError(dsError.Tables[i],
                            dsError.Tables[i].Rows[0][DalnoLio.StartupBase.M_LAN.Equals("V") ? "Vbrowse" : "Ebrowse"].ToString().Trim(),
                            DalnoLio.StartupBase.M_LAN.Equals("V") ? "Danh sách tiền nhập lẻ" : "List of retail money");
                        kq = false;
                    }
                    // tbKtra is assigned even for an empty set, and a later match replaces an
                    // earlier one, so only the last such set is removed below.
                    tbKtra = dsError.Tables[i];
                }
            }
            // Removing the set keeps it from reaching the handlers, and ShowError_CO05 in
            // particular reads result sets by index.
            if(tbKtra.Columns.Count>0)
                if(tbKtra.Columns[0].ColumnName == "check_tien_nhap_le")
                    dsError.Tables.Remove(tbKtra); 
            
            // Each handler result is combined with & rather than &&, so the handler always runs
            // and shows its own grids even after the retail-amount check has failed.
            switch (maImex.Trim())
            {
                case "AP01":        // Cho phép cập nhật số dư nợ đầu vào AP
                    return ShowError_AP01(dsError) & kq;
                case "AP02":        // Cho phép cập nhật số dư có đầu vào AP
                    return ShowError_AP02(dsError) & kq;
                case "AP03":        // Cho phép cập nhật hóa đơn đầu vào AP
                    return ShowError_AP03(dsError) & kq;
                case "AP04":        // Cho phép cập nhật dữ liệu chi tiền
                    return ShowError_AP04(dsError) & kq;
                case "AP05":        // Cho phép cập nhật thuế GTGT đầu vào
                    return ShowError_AP05(dsError) & kq;
                case "AP06":        // Cho phép cập nhật thuế GTGT đầu vào từ bảng
                    return ShowError_AP06(dsError) & kq;
                case "AR06":        // Cho phép cập nhật máy bán hàng/ Pos máy bán hàng
                    return ShowError_AR06(dsError) & kq;
                case "AP07":        // Cho phép cập nhật số dư nợ đầu vào phi thương mại
                    return ShowError_AP07(dsError) & kq;
                case "AP08":        // Cho phép cập nhật dữ liệu chi tiền phi thương mại/Chi tiền PTM
                    return ShowError_AP08(dsError) & kq;
                case "AR07":        // Cho phép cập nhật số dư nợ đầu ra
                    return ShowError_AR07(dsError) & kq;
                case "AR08":        // Cho phép cập nhật số dư có đầu ra
                    return ShowError_AR08(dsError) & kq;
                case "AR09":        // Cho phép cập nhật hóa đơn bán hàng
                    return ShowError_AR09(dsError) & kq;
                case "AR10":        // Cho phép cập nhật dữ liệu thu tiền
                    return ShowError_AR10(dsError) & kq;
                case "CO01":        // Cho phép cập nhật số dư đầu vào CP
                    return ShowError_CO01(dsError) & kq;
                case "CO02":        // Cho phép cập nhật Cập nhật số dư đầu kỳ cho CP phân bổ
                    return ShowError_CO02(dsError) & kq;
                case "CO03":        // Cho phép cập nhật số dư đầu kỳ cho CPSX
                    return ShowError_CO03(dsError) & kq;
                case "CO04":        // Cho phép cập nhật bổ sung chỉ tiêu phân tích vào số dư đầu kỳ cho CPSX
                    return ShowError_CO04(dsError) & kq;
                case "CO06":        // Cho phép cập nhật sản lượng - Định mức sản phẩm dở dang đầu kỳ
                    return ShowError_CO06(dsError) & kq;
                case "CO07":        // Cho phép cập nhật sản lượng - Định mức bán thành phẩm đầu kỳ
                    return ShowError_CO07(dsError) & kq;
                case "GL01":        // Cho phép cập nhật số dư đầu kỳ
                    return ShowError_GL01(dsError) & kq;
                case "GL02":        // Cho phép cập nhật chi tiết số dư đầu kỳ
                    return ShowError_GL02(dsError) & kq;
                case "GL03":        // Cho phép cập nhật phát sinh Nhật ký chung
                    return ShowError_GL03(dsError) & kq;
                case "PK4":         // Cho phép cập nhật thông tin khách hàng
                    return ShowError_PK4(dsError) & kq;
                case "IN01":        // Cho phép cập nhật số dư đầu kỳ kho và vị trí
                    return ShowError_IN01(dsError) & kq;
                case "IN02":        // Cho phép cập nhật số dư màu, cỡ đầu kỳ
                    return ShowError_IN02(dsError) & kq;
                case "IN03":        // Cho phép cập nhật số dư tồn kho đầu kỳ + Hạn dùng ký gửi
                    return ShowError_IN03(dsError) & kq;
                case "IN04":        // Cho phép cập nhật chi tiết hóa đơn đầu vào
                    return ShowError_IN04(dsError) & kq;
                case "IN05":        // Cho phép cập nhật số dư đầu kỳ 5 lớp
                    return ShowError_IN05(dsError) & kq;
                case "IN06":        // Cho phép cập nhật số dư chi tiết màu, cỡ đầu kỳ
                    return ShowError_IN06(dsError) & kq;
                case "IN07":        // Cho phép cập nhật chuyển phí mua hàng
                    return ShowError_IN07(dsError) & kq;
                case "IN08":        // Cho phép cập nhật chi tiết hóa đơn đầu vào nhiều kho nhiều lô
                    return ShowError_IN08(dsError) & kq;
                case "IN09":
                    return ShowError_IN09(dsError) & kq;
                case "IN10":        // Cho phép cập nhật chi tiết tồn đầu kỳ 5 lớp
                    return ShowError_IN10(dsError) & kq;
                case "IN11":        // Cho phép cập nhật số dư vị trí + lô đầu kỳ
                    return ShowError_IN11(dsError) & kq;
                case "TN01":        // Cho phép cập nhật số dư đầu kỳ CCDC
                    return ShowError_TN01(dsError) & kq;
                case "TN02":        // Cho phép cập nhật chi tiết tồn đầu kỳ CCDC
                    return ShowError_TN02(dsError) & kq;
                case "FA01":        // Cho phép cập nhật số dư đầu kỳ TSCĐ
                    return ShowError_FA01(dsError) & kq;
                case "FA02":        // Cho phép cập nhật giá trị phát sinh TSCĐ
                    return ShowError_FA02(dsError) & kq;
                case "FX01":        //Cho phép cập nhật phát sinh ngoài phần mềm MISA
                    return ShowError_FX01(dsError) & kq;
                case "FX02":        //Cho phép cập nhật số dư tồn đầu kỳ FSOFT
                    return ShowError_FX02(dsError) & kq;
                case "CA01":        // Cho phép cập nhật chỉ tiêu giá thành
                    return ShowError_CA01(dsError) & kq;
                case "SPDD":        // Cho phép cập nhật chuẩn hóa số liệu sản phẩm dở dang
                    return ShowError_SPDD(dsError) & kq;
                case "CDSPDDCK":    // Cho phép cập nhật chuẩn hóa số liệu cân đối sản phẩm dở dang cuối kỳ
                    return ShowError_CDSPDDCK(dsError) & kq;
                case "GTDD":        // Cho phép cập nhật chuẩn hóa số liệu giao thành phẩm dở dang nội bộ
                    return ShowError_GTDD(dsError) & kq;
                case "NVLDD":       // Cho phép cập nhật chuẩn hóa số liệu nguyên vật liệu dở dang
                    return ShowError_NVLDD(dsError) & kq;
                case "CO301":       // Cho phép cập nhật chi tiết tự do
                    return ShowError_CO301(dsError) & kq;
                case "CO05":        // Cho phép cập nhật dữ liệu cân đối sản phẩm dở dang
                    return ShowError_CO05(dsError) & kq;                 
                case "HSPBCP":       // Cập nhật hệ số phân bổ cho chi phí trả trước (Phân bổ chi phí dụng cụ)
                    return ShowError_HSPBCP(dsError) & kq;
                case "TGNT":        // Cập nhật tỷ giá ngoại tệ
                    return ShowError_TGNT(dsError) & kq;
                case "PO01":        // Cập nhật số dư Đơn hàng mua
                    return ShowError_PO01(dsError) & kq;
                default:
                    // Codes without a case here can never pass, even when the procedure returned
                    // no errors.
                    return false;
            }
        }


        /// <summary>
        /// Performs no checks, so a PO01 result depends only on the shared checks in CheckError.
        /// </summary>
        private static bool ShowError_PO01(DataSet ds)
        {
            bool kq = true;
            return kq;
        }

        /// <summary>
        /// Result sets are recognised by their first column name, so their order does not matter.
        /// Empty sets and sets with any other first column are ignored. Each recognised non-empty
        /// set opens its own grid and makes the result false, so one call may show several grids.
        /// </summary>
        private static bool ShowError_TGNT(DataSet ds)
        {
            bool kq = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    case "ma_nt":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_nt:H=Mã nt", "Danh sách mã ngoại tệ không có trong danh mục các đồng tiền");
                        else
                            ShowError(tb, "ma_nt:H=Currency", "List of foreign currency codes not included in the list of currencies");
                        kq = false;
                        break;
                    // ma_nt_trung marks currency and date pairs that occur more than once, so the
                    // grid shows both the code and the date.
                    case "ma_nt_trung":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_nt_trung:H=Mã nt;ngay_ct:H=Ngày:D", "Danh sách các dòng trùng mã n.tệ và ngày");
                        else
                            ShowError(tb, "ma_nt_trung:H=Currency;ngay_ct:H=Date:D", "List of foreign currency codes duplicate");
                        kq = false;
                        break;
                    case "ngay_ct":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_ct:H=Ngày:D", "Danh sách ngày không hợp lệ");
                        else
                            ShowError(tb, "ngay_ct:H=Date:D", "List of invalid dates");
                        kq = false;
                        break;
                    case "ty_gia":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ty_gia:H=Tỷ giá", "Danh sách tỷ giá bỏ trống");
                        else
                            ShowError(tb, "ty_gia:H=Exchange rate", "Empty exchange rate list");
                        kq = false;
                        break;
                }
            }
            return kq;
        }

        /// <summary>
        /// Unlike the name-based handlers, this one reads result sets by position. Set 0 shows
        /// ma_td4 and lan, 1 ten_td, 2 ma_dvcs, 3 ma_td4 with ten_td, 4 kieu_ct, 5 status, 6 ma_nt
        /// and 7 ma_vv. Each check is guarded by Tables.Count, so fewer sets just skip the later
        /// checks, and sets past index 7 are ignored.
        /// </summary>
        private static bool ShowError_CO05(DataSet ds)
        {
            bool kq = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_td4:H=Mã chỉ tiêu;lan:H=Lần", "Số liệu trùng từ file Excel");
                else
                    ShowError(ds.Tables[0], "ma_td4:H=Mã chỉ tiêu;lan:H=Lần", "Số liệu trùng từ file Excel");
                kq = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ");
                kq = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                kq = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu", "Danh sách mã chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu", "Danh sách mã chỉ tiêu không hợp lệ");
                kq = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu", "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu", "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ");
                kq = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "status:H=Trạng thái", "Danh sách trạng thái không hợp lệ");
                else
                    ShowError(ds.Tables[5], "status:H=Trạng thái", "Danh sách trạng thái không hợp lệ");
                kq = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                else
                    ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                kq = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[7], "ma_vv:H=Project code", "List of project code is not in the list of project");
                kq = false;
            }
            return kq;
        }

        /// <summary>
        /// Name-based like ShowError_TGNT. Each ma_td_nhomX_Y set lists free codes of field X (1 to
        /// 3) whose group of kind Y (1 to 3) does not fit; for example, ma_td_nhom2_3 covers free
        /// code 2 with group kind 3.
        /// </summary>
        private static bool ShowError_CO301(DataSet ds)
        {
            bool kq = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    // The trung grid shows the code together with its field kind and the lan count
                    // of repeats.
                    case "trung":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "trung:H=Mã td;kieu:H=Trường tự do;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, "trung:H=Free code;kieu:H=Free fields;lan:H=Times", "List data duplicate");
                        kq = false;
                        break;
                    case "ma_td_not_kieu":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_not_kieu:H=Mã tự do;kieu:H=Trường tự do", "Danh sách mã td có trường tự do không hợp lệ");
                        else
                            ShowError(tb, "ma_td_not_kieu:H=Free code;kieu:H=Free fields", "List the free code have free field not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom1_1":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_1:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 1 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom1_1:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 1 have group 1 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom1_2":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_2:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 1 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom1_2:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 1 have group 2 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom1_3":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_3:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 1 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom1_3:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 1 have group 3 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom2_1":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_1:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 2 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom2_1:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 2 have group 1 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom2_2":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_2:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 2 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom2_2:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 2 have group 2 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom2_3":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_3:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 2 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom2_3:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 2 have group 3 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom3_1":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_1:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 3 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom3_1:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 3 have group 1 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom3_2":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_2:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 3 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom3_2:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 3 have group 2 not valid");
                        kq = false;
                        break;
                    case "ma_td_nhom3_3":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_3:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 3 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb, "ma_td_nhom3_3:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 3 have group 3 not valid");
                        kq = false;
                        break;
                    case "status":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "status:H=Trạng thái", "Danh sách mã td có trạng thái không hợp lệ");
                        else
                            ShowError(tb, "status:H=Status", "List the free code have invalid status");
                        kq = false;
                        break;
                }
            }
            // DmIsOverWrite receives the whole DataSet after the table checks and is combined with
            // &, so it runs even when an error grid was already shown.
            kq = DmIsOverWrite(ds) & kq;
            return kq;
        }

        /// <summary>
        /// Checks NVLDD result sets by first column name, as ShowError_TGNT does: empty sets and
        /// unknown names are skipped, and each shown grid makes the result false.
        /// </summary>
        private static bool ShowError_NVLDD(DataSet ds)
        {
            bool kq = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    // The grid for trung lists the key columns from ma_dvcs through ma_ytcp plus
                    // lan, rather than the trung column itself.
                    case "trung":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_ytcp:H=Tk thpbcp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;ma_vt:H=Item code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_ytcp:H=Cost factor code;lan:H=Times", "List data duplicate");
                        kq = false;
                        break;
                    case "ma_sp":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List the product not in list product");
                        kq = false;
                        break;
                    case "ma_vt":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(tb, "ma_vt:H=Item code", "List the item code not in list item");
                        kq = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        kq = false;
                        break;
                    // These sets test whether a product's order number and department match how
                    // its cost is collected. ma_sp_1_have flags products costed per product that
                    // still carry either one, ma_sp_not_lsx1 products costed by order that carry a
                    // department, and ma_sp_not_bpht1 products costed by department that carry an
                    // order number.
                    case "ma_sp_1_have":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(tb, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        kq = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(tb, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        kq = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        kq = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(tb, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        kq = false;
                        break;
                    case "ma_sp_not_ytcp":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp", "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code", "List the product code have no cost factor code or cost factor code is valid");
                        kq = false;
                        break;
                    case "ma_dvcs":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                            ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code not in unit list");
                        kq = false;
                        break;
                }
            }
            return kq;
        }
    }
}
