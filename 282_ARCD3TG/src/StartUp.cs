/*
 * Loads this menu's command row, lets the user pick report options in the search form FrmLoc, and
 * shows the result of the first stored procedure named in store_proc in a browse grid.
 * CallGridVouchers runs that procedure with the chosen options and keeps the result in the static
 * DataSourceReport. On the first call it builds and shows the browse window; on later calls it
 * rebuilds the layout of the existing grid. Keys in the browse window re-run the query (Ctrl+R),
 * show the search form again (Ctrl+L), open a per-customer detail list from the second procedure
 * (F5), or pass copies of the result tables to frmPrint (F7). All state is held in static fields,
 * so Run must set CommandInfo before any other method here runs.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

#endregion

// Statup

namespace ARCD3TG
{
    internal class StartUp : StartupBase
    {
        #region Khai báo Form, Obj dùng chung

        /// <summary>
        ///     Form Giao diện tìm kiếm và chọn tham số
        /// </summary>
        public static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false while the browse window is open. The Closing handler added by Ctrl+L checks
        /// it, so closing the search form only hides it until this is set true.
        /// </summary>
        private static bool browseClosed;

        /// <summary>
        ///     Form hiển thị chứng từ
        /// </summary>
        public static FormBrowse oBrowse;

        /// <summary>
        ///     Form Giao diện chi tiết
        /// </summary>
        public static FormBrowse _formDetail;

        /// <summary>
        ///     Thông tin DataRow chứa 1 dòng thông tin truy vấn chứng từ
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Always this menu's own row. CommandInfo may instead be a copied command's row that has
        /// this row's bar and title values written into it.
        /// </summary>
        public static DataRow CommandInfo0;

        /// <summary>
        /// Replaced on each load by the procedure's result. Its first two tables are renamed
        /// tbDetail and tbListnhom and tbInfo is appended, and F5, F7 and frmPrint look tables up
        /// by these names.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string[] Parameter = null;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        public static string ngay_ct00 = string.Empty;
        /// <summary>
        /// ky_bc, NoCo, ngay_ct00, Condition and KindStyleReport hold the options of the last
        /// CallGridVouchers call, and F5, Ctrl+R and frmPrint reuse them. In frmPrint, NoCo "1"
        /// selects the ps_no columns and any other value selects the ps_co columns.
        /// </summary>
        public static int ky_bc = 1;
        public static string NoCo = "1";
        public static string Condition = string.Empty;
        /// <summary>
        /// Stays -1 until the first load. A value of 0 selects the first browse strings and 1
        /// selects the second.
        /// </summary>
        public static int KindStyleReport = -1;

        /// <summary>
        /// Holds the summary query between loads, but each load assigns a newly built command to
        /// it.
        /// </summary>
        private static SqlCommand cmd;

        #endregion



        /// <summary>
        ///     // Hàm khởi tạo cửa sổ ban đầu và hiển thị cửa sổ tìm kiếm
        /// </summary>
        public override void Run()
        {
            Namespace = "ARCD3TG";
            try
            {
                // Lấy Info command
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // A null row shows the message and returns before any form opens, so no other
                // method in this class is ever reached.
                if (CommandInfo == null)
                {
                    // Chưa khai báo command hoặc menu id không đúng
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    // Đóng ứng dụng nếu cần
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                Parameter = CommandInfo0["parameter"].ToString().Trim().Split(';');

                // Chuyển đổi thông thường và hợp nhất hạch toán
                var copyBmenu = CommandInfo0["menu_copy"].ToString().Trim();
                // When menu_copy names another command, that row supplies store_proc, the browse
                // strings and rep_file. The four title fields are copied over from this menu's row
                // so the windows keep this menu's titles. If the copied command is not found, the
                // menu's own row is used instead.
                if (copyBmenu != "")
                {
                    CommandInfo = SysFunc.GetCommandInfo(SysObj, copyBmenu);
                    if (CommandInfo == null)
                        CommandInfo = CommandInfo0;
                    else
                    {
                        CommandInfo["bar"] = CommandInfo0["bar"];
                        CommandInfo["bar2"] = CommandInfo0["bar2"];

                        //Đổi tiêu đề
                        CommandInfo["title"] = CommandInfo0["title"];
                        CommandInfo["title2"] = CommandInfo0["title2"];
                    }
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // browseClosed is reset so that the new search form is hidden, not closed, while a
                // browse window opened from it is still open.
                _frmSearch = new FrmLoc();
                browseClosed = false;
                // An M_LAN of "V" picks bar and any other value picks bar2. The browse window
                // title makes the same choice.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // The search form is modal, so shutdown happens only after it closes. Inside
                // ZalnoVel the process is left running.
                _frmSearch.ShowDialog();
                // Đóng ứng dụng nếu cần
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception or) { ErrorLog.CatchMessage(or); }
        }

        /// <summary>
        ///     Thực thi câu lênh lấy dữ liệu.  <br />
        ///     Su dụng biến toàn cục: ky_bc, store_proc
        /// </summary>
        /// <param name="isFirstLoad"></param>
        /// <param name="ngayct00"></param>
        /// <param name="kieubc"></param>
        /// <param name="kybc"></param>
        /// <param name="noco"></param>
        /// <param name="AdvFilter"></param>
        /// <param name="KindReport"></param>
        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc, string noco, string AdvFilter,
            int KindReport)
        {
            // Any exception, such as a kybc that is not an integer or a result with fewer than two
            // tables, goes to ErrorLog.CatchMessage and ends this call.
            try
            {
                ky_bc = int.Parse(kybc);
                NoCo = noco;
                // A value whose text is empty becomes an empty string. Any other value must be a
                // DateTime and is formatted as eight digits: year, then month, then day.
                ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                Condition = AdvFilter;
                KindStyleReport = KindReport;

                // Chosen by M_LAN and the report kind. For a kind other than 0 or 1 the string is
                // empty.
                string strbrowse = GetTable4DetailShow(KindStyleReport);
                DataTable dt;
                // Thực thi truy vấn
                if (isFirstLoad)
                {
                    // Khởi tạo mới command
                    cmd = new SqlCommand {CommandText = @"Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + @" @Kieu_bc,@Ky_bc,@Noco,@Ngay_ct00,@Condition,@Maubc"};
                    // The procedure name is the part of store_proc before the first '|'. The part
                    // after it is the detail procedure that F5 uses. kybc is sent as text even
                    // though it was parsed above.
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
                    cmd.Parameters.Add("@Noco", SqlDbType.VarChar).Value = noco;
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                    cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    // The grid is bound to a copy of the first table, so the renamed table kept in
                    // DataSourceReport is a separate table from the one the browse shows.
                    dt = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    // Tables[1] must have the columns nhom and ten_nhom. UpdatePeriodField expands
                    // the du and du_nt browse columns from it, and frmPrint makes one printed
                    // column per row.
                    DataSourceReport.Tables[1].TableName = "tbListnhom";
                    // Cập nhật mô tả nếu trường tự động tham chiếu động
                    strbrowse = UpdatePeriodField(strbrowse, DataSourceReport.Tables[1]);
                    // The browse window and its key handlers are created only on this first call.
                    // Later calls assume oBrowse already exists.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, strbrowse);
                    // Bổ sung phím tắt cho Browse
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ARCD3TG_1";
                }
                else
                {
                    // A later call reuses the browse window from the first load. The command, the
                    // field layout, the sum fields and the data source are built again for the new
                    // result.
                    cmd.Parameters.Clear();
                    ky_bc = int.Parse(kybc);
                    NoCo = noco;
                    ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    Condition = AdvFilter;
                    KindStyleReport = KindReport;
                    // Khởi tạo mới command
                    cmd = new SqlCommand {CommandText = @"Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + @" @Kieu_bc,@Ky_bc,@Noco,@Ngay_ct00,@Condition,@Maubc"};
                    cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
                    cmd.Parameters.Add("@Noco", SqlDbType.VarChar).Value = noco;
                    cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                    cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    dt = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbListnhom";
                    // Cập nhật mô tả nếu trường tự động tham chiếu động
                    strbrowse = UpdatePeriodField(strbrowse, DataSourceReport.Tables[1]);
                    // Xóa layour cũ nếu có(vì là load lần 2)
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    // Tạo định dang mới
                    var fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strbrowse, dt);
                    // The layout is built from the newly expanded browse string and the new table,
                    // so group columns that change between loads appear correctly.
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    // Tạo sumarry filed mới
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strbrowse);
                    // Show đữ liệu 
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    //Xóa bỏ định dạng cũ
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    // Called after the new data source is set, so the active record and the totals
                    // refer to the new rows.
                    oBrowse.SetActiveRecord();
                    oBrowse.UpdateSumaryFields();
                    //Disable nút thay đổi chứng từ
                    var btn = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button;
                    btn.IsEnabled = false;
                }
                // Holds one row with the account code and both account names from the search
                // form's txtTk. Its RowResult must hold ten_tk and ten_tk2.
                DataTable tbinfo = new DataTable("tbInfo");
                tbinfo.Columns.Add("tk");
                tbinfo.Columns.Add("ten_tk");
                tbinfo.Columns.Add("ten_tk2");
                tbinfo.Rows.Add(_frmSearch.txtTk.Text.Trim(), _frmSearch.txtTk.RowResult["ten_tk"].ToString().Trim(),
                    _frmSearch.txtTk.RowResult["ten_tk2"].ToString().Trim());
                // Added after the load, so each new DataSourceReport holds exactly one tbInfo. F7
                // copies it into the print set.
                DataSourceReport.Tables.Add(tbinfo);
                if (isFirstLoad)
                {
                    // Blocks until the browse window closes. Ctrl+R and Ctrl+L run while this call
                    // is waiting.
                    oBrowse.ShowDialog();
                    // Đóng ứng dụng nếu cần
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();

                    // Set before the search form is closed, so the Closing handler added by Ctrl+L
                    // lets it close instead of hiding it.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Replaces each du or du_nt entry of the semicolon-separated browse string with one entry
        /// per group row. Every other entry is kept unchanged. Example: entry "du:Dư {0}" with
        /// group rows (nhom "1", ten_nhom "Q1") and (nhom "2", ten_nhom "Q2") becomes "du1:Dư
        /// Q1;du2:Dư Q2".
        /// </summary>
        private static string UpdatePeriodField(string strbrowse, DataTable tbList)
        {
            return string.Join(";", strbrowse.Split(';')
                .Select(
                    x =>
                    {
                        var xArr = x.Split(':');
                        var key = xArr[0];
                        if (key != "du" && key != "du_nt")
                            return x;
                        // desc keeps everything after the key, including the leading ':', and its
                        // {0} placeholder takes the group name.
                        var desc = x.Substring(key.Length);
                        var liststr = new System.Collections.Generic.List<string>();
                        foreach (DataRow row in tbList.Rows)
                        {
                            liststr.Add(key + row["nhom"].ToString().Trim() + string.Format(desc, row["ten_nhom"]));
                        }
                        // With no group rows, the entry becomes an empty string between its
                        // separators.
                        return string.Join(";", liststr.ToArray());
                    }
                )
                .ToArray());
        }

        /// <summary>
        /// Reads the date, report kind, period count and side again from the search form. It reuses
        /// the stored Condition and KindStyleReport and passes false, so the existing browse window
        /// is refreshed.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtKieuBc.Text.Trim(), _frmSearch.txtSokyBc.Text.Trim(),
                _frmSearch.txtNoCo.Text.Trim(), Condition, KindStyleReport);
        }

        /// <summary>
        /// Shows the hidden or closed search form again over the open browse window, with
        /// isFirstLoad false.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Posted at Background priority so that focus is set after the form has become
            // visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.txtTk.IsFocus = true; }),
                System.Windows.Threading.DispatcherPriority.Background);
            // While browseClosed is false, closing the search form is cancelled and the form is
            // only hidden, so the browse code can still read its fields.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        ///     Xem chi tiết <br />
        ///     Su dụng biến toàn cục: NoCo, Condition, KindStyleReport
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Only a real data record opens the detail list. A group or summary row, or no
                // selection, does nothing.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;
                string makh = oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim();
                string tenkh;
                if (M_LAN == "V")
                    tenkh = oBrowse.ActiveRecord.Cells["ten_kh"].Value.ToString().Trim();
                else
                    tenkh = oBrowse.ActiveRecord.Cells["ten_kh2"].Value.ToString().Trim();
                // A row with an empty customer code opens nothing.
                if (string.IsNullOrEmpty(makh)) return;

                SqlCommand cmd = new SqlCommand();
                // Uses the part of store_proc after the '|', with the start date and options kept
                // from the last load.
                cmd.CommandText = @"Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@makh,@NoCo,@Condition,@Maubc";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ngay_ct00;
                // The end date comes from the ngayct2 column of the first row of the table named
                // tbNgayct2 in DataSourceReport. An empty value is sent as an empty string, and
                // any other value is formatted as yyyyMMdd.
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]);
                cmd.Parameters.Add("@makh", SqlDbType.VarChar).Value = makh;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
                var dss = SysObj.ExcuteReader(cmd);
                dss.Tables[0].TableName = "tbDetail";
                dss.Tables[1].TableName = "tbStringBrowse";
                DataTable dt = dss.Tables[0].Copy();
                // The detail result's second table supplies the browse string. It is chosen by
                // language and by whether KindStyleReport is 0; any other kind uses the NT
                // variants.
                string strbrowse = M_LAN.Equals("V")
                    ? (KindStyleReport == 0
                        ? dss.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString()
                        : dss.Tables["tbStringBrowse"].Rows[0]["StringBrowseNT"].ToString())
                    : (KindStyleReport == 0
                        ? dss.Tables["tbStringBrowse"].Rows[0]["StringBrowseEng"].ToString()
                        : dss.Tables["tbStringBrowse"].Rows[0]["StringBrowseNTEng"].ToString());
                _formDetail = new FormBrowse(SysObj, dt.DefaultView, strbrowse);
                // Bổ sung phím tắt cho Browse
                _formDetail.Esc += oBrowse_Esc;
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet ps cua khach hang: " : "Details: ") + makh + " - " +
                                           SysFunc.Cat_Dau(tenkh);
                _formDetail.frmBrw.LanguageID = "ARCD3TG_2";
                // Hiển thị
                _formDetail.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        ///     Thoát form chi tiêt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        /// <summary>
        ///     In hoặc Xem hoặc Xuất ra excel <br />
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Builds the print set from copies, so changes made while printing do not reach the
            // browse data. The empty tbHeader, tbColumn and tbSum tables are filled later by
            // frmPrint, page by page.
            frmPrint frmPrint = new frmPrint();
            frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
            frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbDetail"].Copy());
            frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbListnhom"].Copy());
            DataTable tbHeader = new DataTable("tbHeader");
            tbHeader.Columns.Add("header1");
            tbHeader.Columns.Add("header2");
            tbHeader.Columns.Add("header3");
            tbHeader.Columns.Add("header4");
            tbHeader.Columns.Add("header5");
            frmPrint.DsPrint.Tables.Add(tbHeader);
            DataTable tbColumn = new DataTable("tbColumn");
            tbColumn.Columns.Add("stt");
            tbColumn.Columns.Add("ma_kh");
            tbColumn.Columns.Add("ten_kh");
            tbColumn.Columns.Add("Column1", Type.GetType("System.Decimal"));
            tbColumn.Columns.Add("Column2", Type.GetType("System.Decimal"));
            tbColumn.Columns.Add("Column3", Type.GetType("System.Decimal"));
            tbColumn.Columns.Add("Column4", Type.GetType("System.Decimal"));
            tbColumn.Columns.Add("Column5", Type.GetType("System.Decimal"));
            frmPrint.DsPrint.Tables.Add(tbColumn);
            DataTable tbSum = new DataTable("tbSum");
            tbSum.Columns.Add("sum1");
            tbSum.Columns.Add("sum2");
            tbSum.Columns.Add("sum3");
            tbSum.Columns.Add("sum4");
            tbSum.Columns.Add("sum5");
            frmPrint.DsPrint.Tables.Add(tbSum);

            // Both calls act on the tbDetail table of the print set and are given the browse grid,
            // before the print form opens.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref frmPrint.DsPrint, "tbDetail");
            SysFunc.ResetFilter(ref frmPrint.DsPrint, "tbDetail");
            frmPrint.ShowDialog();
        }
        
        /// <summary>
        /// Hàm lấy câu truy vấn hiển thị ở form view
        /// </summary>
        /// <param name="KindReport"></param>
        /// <returns></returns>
        public static string GetTable4DetailShow(int KindReport)
        {
            string strbrowse = string.Empty;
            // The language code is compared in upper case, so "v" also selects the Vietnamese
            // strings. Every other code selects the Ebrowse fields.
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            strbrowse = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strbrowse = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            strbrowse = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strbrowse = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return strbrowse;
        }
    }
}
