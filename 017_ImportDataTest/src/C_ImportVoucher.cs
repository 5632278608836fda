/*
 * Loads spreadsheet rows into a SQL Server table and then runs an import's posting stored
 * procedure, showing any rows or codes it rejects in browse dialogs. UploadTable empties the
 * target table, inserts each row of the "DataExcel" table with a parameterized INSERT from
 * GetUploadCommand, and keeps failed rows with their message; if any row fails it empties the
 * table again and shows them. Post runs the procedure named in ImportInfo, fills a DataSet with
 * its result sets and passes them by import code through CheckError to the ShowError_ handlers,
 * which each turn non-empty result tables into error lists. These steps share static state such as
 * strException, StartUp.tbNoticErr, ChepDe and isShowAllErr, and they build every connection
 * through GetConnectionString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using LorlaNor.IFArgument;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using LorlaNor;
using SmErrorLib;

namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        static DataTable tbMant;


        /// <summary>
        /// Returns true only when every row of db.Tables["DataExcel"] was inserted into tableName.
        /// The data table's column names must match the target table's columns, because
        /// GetUploadCommand uses them directly as the INSERT column list. strbrowse is the caller's
        /// column spec for the error browse, and it is appended after the ly_do column spec.
        /// </summary>
        public static bool UploadTable(string tableName, DataSet db, string strbrowse)
        {
            // The field is cleared here so it holds messages from this upload only, one line per
            // failed row.
            strException = "";
            // delete old data 
            DeleteTableOld(tableName);

            // Clone copies the schema but no rows, so dtErr starts empty with the same columns as
            // the source, plus ly_do for the error message.
            DataTable dtErr = db.Tables["DataExcel"].Clone();
            dtErr.Columns.Add("ly_do");

            // upload excel data to server 
            foreach (DataRow row in db.Tables["DataExcel"].Rows)
            {
                // Each row gets its own connection and its own command with no shared transaction.
                // One failing row therefore does not stop the rest, and rows that succeed stay in
                // the table until the cleanup below.
                SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
                cnn.Open();
                try
                {
                    SqlCommand cmd = GetUploadCommand(tableName, row);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    // SQL errors are only recorded in strException and dtErr. Other exceptions,
                    // handled below, are also passed to ErrorLog.
                    strException += ex.Message + "\n";
                    DataRow dr = dtErr.NewRow();
                    // The source array has one value fewer than dtErr has columns, so the values
                    // fill the original columns by position and ly_do is left for the next line.
                    dr.ItemArray = row.ItemArray;
                    dr["ly_do"] = ex.Message;
                    dtErr.Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    strException += ex.Message + "\n";
                    DataRow dr = dtErr.NewRow();
                    dr.ItemArray = row.ItemArray;
                    dr["ly_do"] = ex.Message;
                    dtErr.Rows.Add(dr);
                }
                finally
                {
                    // Runs after success and after failure, so each per-row connection is closed
                    // before the next row opens its own.
                    cnn.Close();
                }
            }


            // When even one row fails, the table is emptied again. The successful rows do not stay
            // behind, and the user sees only the failed rows.
            if (dtErr.Rows.Count > 0)
            {
                DeleteTableOld(tableName);
                // The waiting window is closed before the modal browse opens.
                if (StartUp.waiting != null)
                    StartUp.waiting.Close();
                // The browse spec starts with the ly_do column at width 300, with its header
                // chosen by M_LAN ("V" or any other value), followed by the caller's strbrowse.
                FormBrowse brw = new FormBrowse(DalnoLio.StartupBase.SysObj, dtErr.DefaultView,
                    (DalnoLio.StartupBase.M_LAN.Equals("V")
                        ? "ly_do:H=Lý do lỗi:300;"
                        : "ly_do:H=Error description:300;") + strbrowse);
                brw.frmBrw.Title = DalnoLio.StartupBase.M_LAN.Equals("V") ? "So lieu loi" : "The data errors";
                // The comparison is upper-case, but the ID keeps the table name as passed, so
                // "ctvtkkimex" gives "WelroTorCt_ctvtkkimex". All other tables share "WelroTorCt_5".
                switch (tableName.ToUpper())
                {
                    case "CTVTKKIMEX":
                        brw.frmBrw.LanguageID = string.Format("WelroTorCt_{0}", tableName);
                        break;
                    default:
                        brw.frmBrw.LanguageID = "WelroTorCt_5";
                        break;
                }

                // ShowDialog blocks until the user closes the error list, and the method then
                // reports failure.
                brw.ShowDialog();
                return false;
            }

            return true;
        }

        private static SqlCommand GetUploadCommand(string tableName, DataRow row)
        {
            string strC = "";
            string strV = "";
            SqlCommand cmd = new SqlCommand();

            //Tách dữ liệu từ file excel ra câu lệnh insert
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                // Trimming means a header read as "ma_vt " still matches the column ma_vt.
                string column_name = row.Table.Columns[i].ColumnName.Trim();
                string param_name = string.Format("@p{0}", i);
                // An empty strV marks the first column, so no leading comma is written.
                if (strV == "")
                {
                    strC = QuoteIdentifier(column_name);
                    strV = param_name;
                }
                else
                {
                    strC += "," + QuoteIdentifier(column_name);
                    strV += "," + param_name;
                }

                // The cell value is passed as it is, so a DBNull cell becomes SQL NULL and the
                // parameter type is taken from the value.
                cmd.Parameters.Add(new SqlParameter(param_name, row[i]));
                // CommandText is rebuilt on every pass, and only the text set after the last
                // column is the one that gets used.
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName,
                    strC, strV);
            }


            return cmd;
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so "a]b"
        /// becomes "[a]]b]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Deletes every row of tableName. The name is put into the SQL text unchanged. Exceptions
        /// are not caught here, so a failure in UploadTable's first call stops the upload before
        /// any insert.
        /// </summary>
        private static void DeleteTableOld(string tableName)
        {
            // OPEN CONNECTIONS
            SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
            cnn.Open();
            //Thực hiện xóa dữ liệu cũ
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = string.Format("Delete from {0}", tableName);
            cmd.Connection = cnn;
            cmd.ExecuteNonQuery();
            cnn.Close();
        }

        /// <summary>
        /// Takes the application's connection string and adds a Connect Timeout of _time only when
        /// no timeout is already in it. For example, "Server=s;Database=d" with 500000 becomes
        /// "Server=s;Database=d;Connect Timeout = 500000".
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            string result = "";
            DataSet ds = new DataSet();
            try
            {
                result = DalnoLio.StartupBase.SysObj.M_ConnectString;
                // The check is case-insensitive and matches any key containing TIMEOUT, so an
                // existing "Connection Timeout" also prevents the append.
                if (!result.ToUpper().Contains("TIMEOUT"))
                    result += ";Connect Timeout = " + _time;
            }
            catch (Exception ex)
            {
                // If reading the configured string throws, the error is logged and an empty string
                // is returned, so a later SqlConnection built from it has no server to reach.
                ErrorLog.CatchMessage(ex);
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Runs the import's posting procedure and returns false when it raises an exception or
        /// when StartUp.tbNoticErr holds notices. Otherwise it returns CheckError's verdict on the
        /// procedure's result sets.
        /// </summary>
        public static bool Post(ImportInfo info)
        {
            try
            {
                SqlConnection conn = new SqlConnection(GetConnectionString(500000));
                SqlCommand proc_command = new SqlCommand();
                // For imports other than CO01, the caller's CheckLong value is replaced by "0"
                // whenever StartUp.M_CHECK_LONG is "1".
                string lStrCheckLong = info.CheckLong;
                if (!info.Ma_Imex.Equals("CO01"))
                {
                    if (StartUp.M_CHECK_LONG.Equals("1"))
                        lStrCheckLong = "0";
                }

                // The extra @Flag = "1" argument is sent only when notices already exist and the
                // import code is in the comma-separated dsMaImexErr list. The match trims and
                // upper-cases both sides, so "TNPH, TNCN" matches a Ma_Imex of " tncn".
                if (StartUp.tbNoticErr.Rows.Count > 0 && dsMaImexErr.Split(',').Any(x => x.Trim().ToUpper().Equals(info.Ma_Imex.Trim().ToUpper())))
                {
                    // The procedure name is put into the text, and the arguments are bound by
                    // position in the order written.
                    proc_command.CommandText = string.Format(
                    "EXEC {0} @CheckTrung, @CheckLong, @UserId, @OverWrite, @MaDvcs, @Flag", info.PostProc);
                    proc_command.Parameters.AddWithValue("@Flag", "1");
                }


                else
                {
                    proc_command.CommandText = string.Format(
                    "EXEC {0} @CheckTrung, @CheckLong, @UserId, @OverWrite, @MaDvcs",
                        info.PostProc);
                }
                // Null inputs are sent as empty strings, except @UserId, which is sent as DBNull.
                proc_command.Parameters.AddWithValue("@CheckTrung", (object)info.CheckTrung ?? "");
                proc_command.Parameters.AddWithValue("@CheckLong", (object)lStrCheckLong ?? "");
                proc_command.Parameters.AddWithValue("@UserId", (object)StartUp._User_id ?? DBNull.Value);
                proc_command.Parameters.AddWithValue("@OverWrite", (object)info.OverWrite ?? "");
                // The unit code comes from the system object, trimmed, and not from ImportInfo.
                proc_command.Parameters.AddWithValue("@MaDvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
                // The overwrite choice is also kept in the static ChepDe.
                ChepDe = info.OverWrite;

                proc_command.Connection = conn;
                // CommandTimeout is in seconds.
                proc_command.CommandTimeout = 600000;
                SqlDataAdapter da = new SqlDataAdapter(proc_command);
                DataSet ds = new DataSet();
                // SqlDataAdapter.Fill opens the closed connection itself and closes it afterwards.
                // Each result set of the procedure becomes one table in ds, in the order the
                // procedure returns them.
                da.Fill(ds);
                conn.Close();

                // The handler for this import code shows its error tables here. StartUp.tbNoticErr
                // is then examined.
                CheckError(ds, info.Ma_Imex);

                if (StartUp.tbNoticErr.Rows.Count > 0)
                {
                    // Any notices are shown with a generated column spec, together with the
                    // current and source file names, and posting is reported as failed.
                    string strBrwseErr = GenStringBrowseErr();

                    string[] strErrFile = new string[] { info.current_file, info.FileName };

                    if (StartUp.waiting != null)
                        StartUp.waiting.Close();
                    ShowBrowseError(StartUp.tbNoticErr, strBrwseErr,
                        DalnoLio.StartupBase.M_LAN.Equals("V") ? "Chi tiết lỗi" : "Detail error", strErrFile);
                    return false;
                }
                else
                {
                    // With no notices, isShowAllErr is reset.
                    isShowAllErr = false;
                }

                // Reached only when tbNoticErr is empty. CheckError runs again on the same result
                // sets, and its boolean becomes the result of Post.
                return CheckError(ds, info.Ma_Imex); //Check isAccept
            }
            catch (Exception ex)
            {
                // Any exception during posting closes the waiting window and shows the message
                // under code 6200. False is then returned.
                if (StartUp.waiting != null)
                    StartUp.waiting.Close();
                DalnoLio.ExMessageBox.Show(6200, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra Error của Post()
        /// </summary>
        /// <param name="dsError"></param>
        /// <param name="maImex"></param>
        /// <returns></returns>
        private static bool CheckError(DataSet dsError, string maImex)
        {
            // Picks the handler by import code and returns true only when that handler reports
            // that no error table had rows.
            bool flag = true;
            DataTable tbErr = new DataTable();
            // The code is trimmed but not upper-cased, so "tnph" falls to the default case.
            string strKey = maImex.Trim();
            switch (strKey)
            {
                case "TNPH":
                    if ((ShowError_TNPH(dsError) && flag)) return true;
                    break;
                case "TNCN":
                    if ((ShowError_TNCN(dsError) && flag)) return true;
                    break;
                case "TNBAC":
                    if ((ShowError_TNBAC(dsError) && flag)) return true;
                    break;
                case "TNNVU":
                    if ((ShowError_TNNVU(dsError) && flag)) return true;
                    break;
                case "TNMNU":
                    if ((ShowError_TNMNU(dsError) && flag)) return true;
                    break;
                case "TLHP":
                    if ((ShowError_TLHP(dsError) && flag)) return true;
                    break;
                case "TLCD":
                    if ((ShowError_TLCD(dsError) && flag)) return true;
                    break;
                case "TLCH":
                    if ((ShowError_TLCH(dsError) && flag)) return true;
                    break;
                case "TNCH":
                    if ((ShowError_TNCH(dsError) && flag)) return true;
                    break;
                // An import code not listed here returns false without showing anything.
                default:
                    return false;
            }

            return false;//Error
        }

        /// <summary>
        /// Kiểm tra Error của Post (Case: CO05)
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private static bool ShowError_CO05(DataSet ds) // CO05
        {
            // Reads the result sets by position: 0 duplicates, 1 invalid names, 2 unit codes, 3
            // indicator codes, 4 collection types, 5 statuses, 6 currencies and 7 project codes.
            // Each non-empty table shows its own dialog and clears flag, so every list is shown
            // before returning. For example, rows in tables 0 and 6 give two dialogs and false.
            bool flag = true; //Pass all valid
            // for checking duplicate primary key only
            if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
            {
                // The Tables.Count guard lets the procedure return fewer result sets without an
                // index error.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], @"ma_td4:H=Mã chỉ tiêu;lan:H=Lần",
                    "Số liệu trùng từ file Excel");
                else
                    ShowError(ds.Tables[0], @"ma_td4:H=Mã chỉ tiêu;lan:H=Lần",
                    "Số liệu trùng từ file Excel");
                flag = false;
            }

            // check ma_td4 is not exists
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // Table 1 lists names only, through the ten_td column.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ");
                flag = false;
            }


            ///validate
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Table 2 lists unit codes in ma_dvcs.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                flag = false;
            }
            // Each later check repeats the guard-then-show pattern, so missing tables are simply
            // treated as having no errors.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu",
                    "Danh sách mã chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu",
                    "Danh sách mã chỉ tiêu không hợp lệ");
                flag = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu",
                    "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ");
                else
                    ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu",
                    "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ");
                flag = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "status:H=Trạng thái",
                    "Danh sách trạng thái không hợp lệ");
                else
                    ShowError(ds.Tables[5], "status:H=Trạng thái",
                    "Danh sách trạng thái không hợp lệ");
                flag = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                else
                    ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                flag = false;
            }

            // Table 7 is the last position read. Any further result sets are ignored.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[7], "ma_vv:H=Project code", "List of project code is not in the list of project");
                flag = false;
            }

            // True only when every table from 0 to 7 was missing or empty.
            return flag;
        }

        /// <summary>
        /// Kiem tra loi PostNhap (Case: CO301)
        /// </summary>
        private static bool ShowError_CO301(DataSet ds)
        {
            // Starts as true and is cleared by any non-empty table whose first column name matches
            // a case.
            bool flag = true; //Pass all valid
            // Tables are identified by their first column's name and not by position, so
            // result-set order does not matter. A non-empty table whose first column matches no
            // case is ignored and does not clear flag.
            foreach (DataTable tb in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read and show no dialog.
                if (tb.Rows.Count == 0) continue;
                // The match is on the exact, case-sensitive column name.
                string strKey = tb.Columns[0].ColumnName;
                switch (strKey)
                {
                    #region Kiểm tra lỗi CTTD151
                    //luu y: NHOM_TD BAT BUOC DEFAULT=0
                    case "ma_td_nhom1_1": //kiem tra kieu = C; ngay; so; % voi nhom_td
                        // The nine ma_td_nhom{n}_{k} cases cover free codes 1 to 3, each with
                        // group types 1 to 3. Each shows the code, kieu and nhom_td columns.
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom1_1:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1",
                            "Danh sách mã td 1 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom1_1:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 1",
                            "List the free code 1 have group 1 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom1_2": //kiem tra kieu = nam; -1 voi nhom_td; nam = yyyy * -1
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom1_2:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2",
                            "Danh sách mã td 1 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom1_2:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 2",
                            "List the free code 1 have group 2 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom1_3": //kiem tra kieu = nam; >0; query with nam = yyyy
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom1_3:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3",
                            "Danh sách mã td 1 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom1_3:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 3",
                            "List the free code 1 have group 3 not valid");
                        flag = false;
                        break;
                    // kiem tra td2
                    case "ma_td_nhom2_1": //kiem tra kieu = C; ngay; so; % voi nhom_td
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom2_1:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1",
                            "Danh sách mã td 2 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom2_1:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 1",
                            "List the free code 2 have group 1 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom2_2": //kiem tra kieu = nam; -1 voi nhom_td; nam = yyyy * -1
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom2_2:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2",
                            "Danh sách mã td 2 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom2_2:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 2",
                            "List the free code 2 have group 2 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom2_3": //kiem tra kieu = nam; >0; query with nam = yyyy
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom2_3:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3",
                            "Danh sách mã td 2 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom2_3:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 3",
                            "List the free code 2 have group 3 not valid");
                        flag = false;
                        break;
                    // kiem tra td3
                    case "ma_td_nhom3_1": //kiem tra kieu = C; ngay; so; % voi nhom_td
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom3_1:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1",
                            "Danh sách mã td 3 có nhóm kiểu 1 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom3_1:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 1",
                            "List the free code 3 have group 1 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom3_2": //kiem tra kieu = nam; -1 voi nhom_td; nam = yyyy * -1
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom3_2:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2",
                            "Danh sách mã td 3 có nhóm kiểu 2 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom3_2:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 2",
                            "List the free code 3 have group 1 not valid");
                        flag = false;
                        break;
                    case "ma_td_nhom3_3": //kiem tra kieu = nam; >0; query with nam = yyyy
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_nhom3_3:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3",
                            "Danh sách mã td 3 có nhóm kiểu 3 không hợp lệ");
                        else
                            ShowError(tb,
                            @"ma_td_nhom3_3:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 3",
                            "List the free code 3 have group 3 not valid");
                        flag = false;
                        break;

                    #endregion
                    // Duplicate rows carry the code, its field and a lan count column.
                    case "trung":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"trung:H=Mã td;kieu:H=Trường tự do;lan:H=Lần",
                            "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, @"trung:H=Free code;kieu:H=Free fields;lan:H=Times",
                            "List data duplicate");
                        flag = false;
                        break;
                    // Codes whose free field does not fit are shown with the code and kieu
                    // columns.
                    case "ma_td_not_kieu":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_td_not_kieu:H=Mã tự do;kieu:H=Trường tự do",
                            "Danh sách mã td có trường tự do không hợp kệ");
                        else
                            ShowError(tb, @"ma_td_not_kieu:H=Free code;kieu:H=Free fields",
                            "List the free code have free field not valid");
                        flag = false;
                        break;
                }
            }

            //Kiểm tra sự tồn tại mã sử dụng trong danh sách nhập
            flag = DmIsOverWrite(ds) && flag;

            // The value returned also folds in DmIsOverWrite(ds). It is written before && and is
            // therefore called on every run, even when flag is already false.
            return flag;
        }

        /// <summary>
        /// Kiem tra loi PostSX (Case: NVLDD)
        /// </summary>
        private static bool ShowError_NVLDD(DataSet ds)
        {
            // Starts as true and is cleared by any non-empty table whose first column name matches
            // a case.
            bool flag = true; //Pass all valid
            // Tables are matched by their first column's name, so the procedure may return them in
            // any order. Tables with unknown first columns are ignored.
            foreach (DataTable tb in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read.
                if (tb.Rows.Count == 0) continue;
                string strKey = tb.Columns[0].ColumnName;
                switch (strKey)
                {
                    // A duplicate table is identified by the column "trung", but the browse lists
                    // the key columns from ma_dvcs to ma_ytcp plus lan. Only those named columns
                    // are given headers.
                    case "trung":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                        {
                            // The header spec uses "name:H=caption" entries separated by
                            // semicolons.
                            ShowError(tb, @"ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_ytcp:H=Tk thpbcp;lan:H=Lần",
                                "Danh sách dữ liệu bị trùng");
                        }
                        else
                        {
                            ShowError(tb,
                                @"ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;ma_vt:H=Item code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_ytcp:H=Cost factor code;lan:H=Times",
                                "List data duplicate");
                        }
                        flag = false;
                        break;
                    // Product codes that could not be found are listed by ma_sp alone.
                    case "ma_sp":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                        {
                            ShowError(tb, @"ma_sp:H=Product code",
                                "List the product not in list product");
                        }

                        flag = false;
                        break;
                    case "ma_vt":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                        {
                            ShowError(tb, @"ma_vt:H=Item code", "List the item code not in list item");
                        }

                        flag = false;
                        break;
                    // Products whose so_lsx is missing or rejected are listed with their so_lsx
                    // value.
                    case "ma_sp_not_lsx":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                        {
                            ShowError(tb, @"ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List the product is have manufacturing order no. is not valid");
                        }

                        flag = false;
                        break;
                    // This table is shown with so_lsx and ma_bpht beside the product, so the user
                    // sees which of the two was filled in.
                    case "ma_sp_1_have": // kiem tra ma_sp thuoc doi tuong gia thanh = 1(SP) va nhap so_lsx or ma_bpht thi bao loi
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                        {
                            ShowError(tb, @"ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code",
                                "List the product of cost object calculation is: product, have MO no. or dept. code");
                        }

                        flag = false;
                        break;
                    // Only ma_bpht is shown beside the product for this table.
                    case "ma_sp_not_lsx1": // kiem tra ma_sp thuoc doi tuong gia thanh = 2(LSX-SP) va khong nhap so_lsx bao loi
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                        {
                            ShowError(tb, @"ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code",
                                "List the product of cost object calculation is: MO - product, have dept. code");
                        }

                        flag = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                        {
                            ShowError(tb, @"ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code",
                                "List the product is have dept. code is not valid");
                        }

                        flag = false;
                        break;

                    // Only so_lsx is shown beside the product for this table.
                    case "ma_sp_not_bpht1": // kiem tra ma_sp thuoc doi tuong gia thanh = 3(BP-SP) va nhap so_lsx bao loi
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                        {
                            ShowError(tb, @"ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        }
                        flag = false;
                        break;

                    // Products whose ma_ytcp is missing or rejected are listed with their ma_ytcp.
                    case "ma_sp_not_ytcp":
                        if (DalnoLio.StartupBase.M_LAN == "V")
                            ShowError(tb, @"ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp",
                                "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        else
                        {
                            ShowError(tb, @"ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code",
                                "List the product code have no cost factor code or cost factor code is valid");
                        }

                        flag = false;
                        break;

                    // Unit codes that could not be found are listed by ma_dvcs alone.
                    case "ma_dvcs":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, @"ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                        {
                            ShowError(tb, @"ma_dvcs:H=Unit code", "List the unit code not in unit list");
                        }

                        flag = false;
                        break;
                }
            }

            // True only when no matched table had rows. Unlike ShowError_CO301, nothing further is
            // combined into the result.
            return flag;
        }
    }
}
