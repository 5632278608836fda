/*
 * Loads spreadsheet rows into a SQL table, runs a posting stored procedure, and shows any rows or
 * codes that failed in modal browse dialogs. UploadTable empties the target table, inserts each
 * row through the parameterised INSERT built by GetUploadCommand, and on any failure empties the
 * table again and lists the failed rows with their reasons. Post executes the procedure named in
 * ImportInfo and passes its result tables to CheckError. CheckError first handles a
 * check_tien_nhap_le table, then hands the rest to a ShowError_ handler chosen by the import code.
 * Every connection takes its string from GetConnectionString, and the waiting window in StartUp is
 * closed before each error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using NorsaNo;
namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        //Add table
        public static bool UploadTable(string tableName, DataSet db, string strbrowse)
        {
            // strException is a static field of the class; it is reset here so it holds only this
            // upload's SQL error messages, one per line.
            strException = "";
            // The target table is emptied first so rows from an earlier run are not mixed with
            // this upload.
            DeleteTableOld(tableName);
            //Save row import error
            DataTable errorTable = db.Tables["DataExcel"].Clone();
            // errorTable has the source columns in the same order plus ly_do, so a failed row can
            // be copied across whole and shown next to its reason.
            errorTable.Columns.Add("ly_do");
            foreach (DataRow row in db.Tables["DataExcel"].Rows)
            {
                // Each row gets its own connection, which the finally block closes, so one failed
                // insert does not affect the next row; the 500000 timeout only applies when the
                // configured string sets none.
                SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
                cnn.Open();
                try
                {
                    // The command text depends only on the table's columns, so every row runs the
                    // same INSERT with different parameter values.
                    SqlCommand cmd = GetUploadCommand(tableName, row);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException un)
                {
                    // Only SQL errors are collected into strException; other failures go to
                    // ErrorLog instead, but both kinds add the row to errorTable.
                    strException = strException + un.Message + "\n";
                    DataRow dr = errorTable.NewRow();
                    // Assigning ItemArray fills the leading columns by position, which works
                    // because errorTable was cloned from the same schema; ly_do is set separately
                    // just after.
                    dr.ItemArray = row.ItemArray;
                    dr["ly_do"] = un.Message;
                    errorTable.Rows.Add(dr);
                }
                catch (Exception def)
                {
                    ErrorLog.CatchMessage(def);
                    DataRow dr = errorTable.NewRow();
                    dr.ItemArray = row.ItemArray;
                    dr["ly_do"] = def.Message;
                    errorTable.Rows.Add(dr);
                }
                finally
                {
                    cnn.Close();
                }
            }
            //Browse show line error
            if (errorTable.Rows.Count > 0)
            {
                // A single failed row empties the table again and removes the rows that did
                // insert, so the upload is all-or-nothing and the method returns false with the
                // table left empty.
                DeleteTableOld(tableName);
                // The waiting window is closed first so it does not stay on top of the modal error
                // browse.
                if (StartUp.waiting != null) StartUp.waiting.Close();
                // The ly_do column spec goes in front of the caller's strbrowse spec, so the
                // reason column comes first, with a Vietnamese header when M_LAN is "V" and an
                // English one otherwise.
                FormBrowse frmBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, errorTable.DefaultView, (JalroTra.StartupBase.M_LAN.Equals("V") ? "ly_do:H=Lý do lỗi:300;" : "ly_do:H=Error description:300;") + strbrowse);
                frmBrowse.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V") ? "So lieu loi" : "The data errors";
                // The switch compares the upper-cased name, but the LanguageID is built from
                // tableName as passed; for example "ctvtkkimex" matches and gives
                // "WelroTorCt_ctvtkkimex". Every other table gets "WelroTorCt_5".
                switch (tableName.ToUpper())
                {
                    case "CTVTKKIMEX":
                        frmBrowse.frmBrw.LanguageID = string.Format("WelroTorCt_{0}", tableName);
                        break;
                    default:
                        frmBrowse.frmBrw.LanguageID = "WelroTorCt_5";
                        break;
                }
               
                // ShowDialog blocks until the user closes the browse, so false is returned only
                // after the errors have been shown.
                frmBrowse.ShowDialog();
                return false;
            }
            return true;
        }
        private static SqlCommand GetUploadCommand(string tableName, DataRow row)
        {
            string strParam = "";
            string strColumns = "";
            SqlCommand cmd = new SqlCommand();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                string tmp = row.Table.Columns[i].ColumnName.Trim();
                string paramName = string.Format("@p{0}", i);
                // Column names are trimmed and wrapped in brackets, and any ] inside is doubled so
                // the name stays one identifier; "so luong" becomes [so luong] and "a]b" becomes
                // [a]]b].
                string columnName = "[" + tmp.Replace("]", "]]") + "]";
                //gan gia tri cho Parameter
                if (strParam == "")
                {
                    strParam = paramName;
                    strColumns = columnName;
                }
                else
                {
                    strParam += "," + paramName;
                    strColumns += "," + columnName;
                }
                // The cell value is passed unchanged, so a DBNull cell inserts NULL.
                cmd.Parameters.Add(new SqlParameter(paramName, row[i]));
                // The text is rebuilt on every pass and only the last one counts; for columns
                // ma_vt and sl and table T it ends as INSERT INTO T ([ma_vt],[sl]) VALUES
                // (@p0,@p1). A table with no columns leaves CommandText empty.
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, strColumns, strParam);
            }
            return cmd;
        }
        /// <summary>
        /// Deletes every row from the named table over its own short-lived connection; UploadTable
        /// calls it before inserting and again when any row fails.
        /// </summary>
        private static void DeleteTableOld(string tableName)
        {
            SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
            cnn.Open();
            string sql = string.Format("Delete from {0}", tableName);
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = sql;
            cmd.Connection = cnn;
            cmd.ExecuteNonQuery();
            cnn.Close();
        }
        /// <summary>
        /// Returns the system connection string and appends a Connect Timeout of _time only when
        /// the string has no timeout setting of its own.
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            string strCon = "";
            try
            {
                strCon = StartupBase.SysObj.M_ConnectString;
                // The test is on the upper-cased text, so an existing "Connection Timeout=30" or
                // "connect timeout=30" is kept; "Server=s;Database=d" with 500000 becomes
                // "Server=s;Database=d;Connect Timeout = 500000".
                if (!strCon.ToUpper().Contains("TIMEOUT"))
                    strCon += ";Connect Timeout = " + _time;
            }
            catch (Exception def)
            {
                // Any failure while reading or testing the setting is logged, and an empty string
                // is returned, which callers pass straight to SqlConnection.
                ErrorLog.CatchMessage(def);
                return "";
            }
            return strCon;
        }
        /// <summary>
        /// Runs the posting procedure for the current user and unit and returns CheckError's
        /// verdict on its result tables; any exception along the way closes the waiting window,
        /// shows message 6200 and returns false.
        /// </summary>
        public static bool Post(ImportInfo info)
        {
            try
            {
                SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
                SqlCommand cmd = new SqlCommand();
                string strCheckLongNoCo01 = info.CheckLong;
                // For CO01, info.CheckLong is sent as given; for any other code it is forced to
                // "0" when StartUp.M_CHECK_LONG is "1". Ma_Imex "AP01" with M_CHECK_LONG "1" and
                // CheckLong "1" sends "0".
                if (!info.Ma_Imex.Equals("CO01")) if(StartUp.M_CHECK_LONG.Equals("1")) strCheckLongNoCo01 = "0";
                // The procedure gets its five arguments by position, so this order has to match
                // its parameter list.
                cmd.CommandText = string.Format("EXEC {0} @check_trung, @check_long, @user_id, @over_write, @ma_dvcs", info.PostProc);
                // Null text fields are sent as empty strings rather than null.
                cmd.Parameters.AddWithValue("@check_trung", info.CheckTrung ?? "");
                cmd.Parameters.AddWithValue("@check_long", strCheckLongNoCo01 ?? "");
                cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                cmd.Parameters.AddWithValue("@over_write", info.OverWrite ?? "");
                cmd.Parameters.AddWithValue("@ma_dvcs", JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim());
                // The overwrite flag is copied into the static ChepDe field before the procedure
                // runs, so it is set even when execution fails.
                ChepDe = info.OverWrite;
                cmd.Connection = cnn;
                // CommandTimeout is in seconds; 600000 stops a long posting from being cut off at
                // the default limit.
                cmd.CommandTimeout = 600000;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and adds one DataTable per result set,
                // in the order the procedure returns them.
                da.Fill(ds);
                cnn.Close();
                return CheckError(ds, info.Ma_Imex);
            }
            catch (Exception exp)
            {
                // The waiting window is closed so it does not cover the modal error message.
                if (StartUp.waiting != null) StartUp.waiting.Close();
                ExMessageBox.Show(6200, StartupBase.SysObj, exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Returns true only when both checks pass: no rows in a check_tien_nhap_le table, and the
        /// handler for the import code reports no errors.
        /// </summary>
        private static bool CheckError(DataSet dsError, string maImex)
        {
            bool val = true;
            DataTable dtError = new DataTable();
            // A table is recognised by its first column name; its browse column spec comes from
            // the Vbrowse or Ebrowse column of its first row, so the procedure decides which
            // columns are shown.
            foreach (DataTable tb in dsError.Tables)
            {
                if (tb.Columns[0].ColumnName == "check_tien_nhap_le")
                {
                    if (tb.Rows.Count > 0)
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, tb.Rows[0]["Vbrowse"].ToString().Trim(), "Danh sách tiền nhập lẻ");
                        else
                            ShowError(tb, tb.Rows[0]["Ebrowse"].ToString().Trim(), "List of retail money");
                        val = false;
                    }
                    // The matched table is kept and removed after the loop, because the Tables
                    // collection cannot change while foreach is walking it; if several match, the
                    // last one is kept.
                    dtError = tb;
                }
            }
            // The removal shifts later tables down one index, which matters for handlers that read
            // tables by position, such as ShowError_CO05.
            if (dtError.Columns.Count > 0 && dtError.Columns[0].ColumnName == "check_tien_nhap_le")
                dsError.Tables.Remove(dtError);

            // Each handler runs before val in its &&, so its dialogs appear even when val is
            // already false. The code is trimmed, so "AP01 " matches AP01; a code not listed
            // returns false without any dialog.
            switch (maImex.Trim())
            {
                case "AP01":
                    return ShowError_AP01(dsError) && val;
                case "AP02":
                    return ShowError_AP02(dsError) && val;
                case "AP03":
                    return ShowError_AP03(dsError) && val;
                case "AP04":
                    return ShowError_AP04(dsError) && val;
                case "AP05":
                    return ShowError_AP05(dsError) && val;
                case "AP06":
                    return ShowError_AP06(dsError) && val;
                case "AR06":
                    return ShowError_AR06(dsError) && val;
                case "AP07":
                    return ShowError_AP07(dsError) && val;
                case "AR07":
                    return ShowError_AR07(dsError) && val;
                case "CO01":
                    return ShowError_CO01(dsError) && val;
                case "CO02":
                    return ShowError_CO02(dsError) && val;
                case "CO03":
                    return ShowError_CO03(dsError) && val;
                case "CO04":
                    return ShowError_CO04(dsError) && val;
                case "GL01":
                    return ShowError_GL01(dsError) && val;
                case "GL02":
                    return ShowError_GL02(dsError) && val;
                case "IN01":
                    return ShowError_IN01(dsError) && val;
                case "IN02":
                    return ShowError_IN02(dsError) && val;
                case "IN03":
                    return ShowError_IN03(dsError) && val;
                case "IN04":
                    return ShowError_IN04(dsError) && val;
                case "IN05":
                    return ShowError_IN05(dsError) && val;
                case "IN06":
                    return ShowError_IN06(dsError) && val;
                case "IN07":
                    return ShowError_IN07(dsError) && val;
                case "IN08":
                    return ShowError_IN08(dsError) && val;
                case "IN09":
                    return ShowError_IN09(dsError) && val;
                case "IN10":
                    return ShowError_IN10(dsError) && val;
                case "IN11":
                    return ShowError_IN11(dsError) && val;
                case "TN01":
                    return ShowError_TN01(dsError) && val;
                case "TN02":
                    return ShowError_TN02(dsError) && val;
                case "FA01":
                    return ShowError_FA01(dsError) && val;
                case "FX01":
                    return ShowError_FX01(dsError) && val;
                case "CA01":
                    return ShowError_CA01(dsError) && val;
                case "SPDD":
                    return ShowError_SPDD(dsError) && val;
                case "CDSPDDCK":
                    return ShowError_CDSPDDCK(dsError) && val;
                case "GTDD":
                    return ShowError_GTDD(dsError) && val;
                case "NVLDD":
                    return ShowError_NVLDD(dsError) && val;
                case "CO301":
                    return ShowError_CO301(dsError) && val;
                case "CO05":
                    return ShowError_CO05(dsError) && val;
                case "HSPBCP":
                    return ShowError_HSPBCP(dsError) && val;
                default: return false;
            }
        }

        /// <summary>
        /// Reads result tables by position: duplicates, invalid names, unknown units, invalid
        /// codes, invalid aggregation types, invalid status, unknown currencies and unknown
        /// projects, at indexes 0 to 7. The Count guards allow the procedure to return fewer
        /// tables; each non-empty table opens its own dialog and makes the result false.
        /// </summary>
        private static bool ShowError_CO05(DataSet ds)
        {
            bool val = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Both language branches pass the same Vietnamese headers and title, so the
                // session language changes nothing for this table.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_td4:H=Mã chỉ tiêu;lan:H=Lần", "Số liệu trùng từ file Excel"); else ShowError(ds.Tables[0], "ma_td4:H=Mã chỉ tiêu;lan:H=Lần", "Số liệu trùng từ file Excel");
                val = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ"); 
                else ShowError(ds.Tables[1], "ten_td:H=Tên chỉ tiêu", "Danh sách tên chỉ tiêu không hợp lệ");
                val = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS"); 
                else ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                val = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu", "Danh sách mã chỉ tiêu không hợp lệ"); 
                else ShowError(ds.Tables[3], "ma_td4:H=Mã chỉ tiêu;ten_td:H=Tên chỉ tiêu", "Danh sách mã chỉ tiêu không hợp lệ");
                val = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu", "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ"); 
                else ShowError(ds.Tables[4], "kieu_ct:H=Kiểu tập hợp chỉ tiêu", "Danh sách kiểu tập hợp chỉ tiêu không hợp lệ");
                val = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "status:H=Trạng thái", "Danh sách trạng thái không hợp lệ"); 
                else ShowError(ds.Tables[5], "status:H=Trạng thái", "Danh sách trạng thái không hợp lệ");
                val = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ"); 
                else ShowError(ds.Tables[6], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                val = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                // This is the only table in the method whose English branch uses English headers
                // and title.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án"); 
                else ShowError(ds.Tables[7], "ma_vv:H=Project code", "List of project code is not in the list of project");
                val = false;
            }
            return val;
        }
        /// <summary>
        /// Identifies each result table by its first column name rather than its position, so the
        /// order of tables does not matter; empty tables are skipped, and a table with an
        /// unrecognised first column is ignored and leaves the result unchanged.
        /// </summary>
        private static bool ShowError_CO301(DataSet ds)
        {
            bool val = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    case "trung":
                        // The duplicate list shows the free code, its field and how many times it
                        // occurs.
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "trung:H=Mã td;kieu:H=Trường tự do;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else ShowError(tb, "trung:H=Free code;kieu:H=Free fields;lan:H=Times", "List data duplicate");
                        val = false;
                        break;
                    case "ma_td_not_kieu":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_not_kieu:H=Mã tự do;kieu:H=Trường tự do", "Danh sách mã td có trường tự do không hợp kệ");
                        else ShowError(tb, "ma_td_not_kieu:H=Free code;kieu:H=Free fields", "List the free code have free field not valid");
                        val = false;
                        break;
                    // The nine ma_td_nhom cases share one pattern and differ only in the free code
                    // number (1 to 3) and the group type (1 to 3) named in the headers and title.
                    case "ma_td_nhom1_1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_1:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 1 có nhóm kiểu 1 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom1_1:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 1 have group 1 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom1_2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_2:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 1 có nhóm kiểu 2 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom1_2:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 1 have group 2 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom1_3":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom1_3:H=Mã tự do 1;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 1 có nhóm kiểu 3 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom1_3:H=Free code 1;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 1 have group 3 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom2_1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_1:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 2 có nhóm kiểu 1 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom2_1:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 2 have group 1 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom2_2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_2:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 2 có nhóm kiểu 2 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom2_2:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 2 have group 2 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom2_3":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom2_3:H=Mã tự do 2;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 2 có nhóm kiểu 3 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom2_3:H=Free code 2;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 2 have group 3 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom3_1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_1:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 1", "Danh sách mã td 3 có nhóm kiểu 1 không hợp lệ");
                        else  ShowError(tb, "ma_td_nhom3_1:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 1", "List the free code 3 have group 1 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom3_2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_2:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 2", "Danh sách mã td 3 có nhóm kiểu 2 không hợp lệ");
                        else  ShowError(tb, "ma_td_nhom3_2:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 2", "List the free code 3 have group 2 not valid");
                        val = false;
                        break;
                    case "ma_td_nhom3_3":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_td_nhom3_3:H=Mã tự do 3;kieu:H=Trường tự do;nhom_td:H=Phân nhóm kiểu 3", "Danh sách mã td 3 có nhóm kiểu 3 không hợp lệ");
                        else ShowError(tb, "ma_td_nhom3_3:H=Free code 3;kieu:H=Free fields;nhom_td:H=Group 3", "List the free code 3 have group 3 not valid");
                        val = false;
                        break;
                }
            }
            return val;
        }
        /// <summary>
        /// Uses the same first-column dispatch as ShowError_CO301: empty tables are skipped,
        /// unknown ones are ignored, and each recognised non-empty table opens one dialog and makes
        /// the result false.
        /// </summary>
        private static bool ShowError_NVLDD(DataSet ds)
        {
            bool val = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    case "trung":
                        // The duplicate table is shown by its key columns (unit, year, month,
                        // product, item, order number, department, cost factor) plus the repeat
                        // count, not by the trung column itself.
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_ytcp:H=Tk thpbcp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else ShowError(tb, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;ma_vt:H=Item code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_ytcp:H=Cost factor code;lan:H=Times", "List data duplicate");
                        val = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else ShowError(tb, "ma_sp:H=Product code", "List the product not in list product");
                        val = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else ShowError(tb, "ma_vt:H=Item code", "List the item code not in list item");
                        val = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else ShowError(tb, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        val = false;
                        break;
                    // This case and ma_sp_not_lsx1 and ma_sp_not_bpht1 report products whose
                    // costing object type conflicts with the order number or department given; the
                    // title names the type involved.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else ShowError(tb, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        val = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else  ShowError(tb, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        val = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else ShowError(tb, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        val = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else ShowError(tb, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        val = false;
                        break;
                    case "ma_sp_not_ytcp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp", "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        else ShowError(tb, "ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code", "List the product code have no cost factor code or cost factor code is valid");
                        val = false;
                        break;
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code not in unit list");
                        val = false;
                        break;
                }
            }
            // val becomes false once any recognised table has rows; a set holding only empty or
            // unrecognised tables returns true.
            return val;
        }
    }
}
