/*
 * Asks the user for a date range, months and filters, loads invoice rows from a stored procedure
 * named in the menu's command info, and shows them in a browse grid where rows are ticked through
 * the boolean "chon" column. Ticked rows get a declaration type and note from a dialog, are
 * written back into the grid, and are then saved by bulk-copying them into a session temp table
 * and running a save procedure on the same connection. Run must go first: it sets CommandInfo,
 * _startFrm and the static oBrowse and tblData that every handler reads. Tax codes in the grid are
 * also sent for a status check, once in the background and again on demand.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace GLThueLoaiKK
{
    /// <summary>
    /// Entry class; the host calls Run, and the other members are reached only from it or from the
    /// handlers it wires up.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Static so the static members GetMst4Check and btnMstInfo_Click can reach the grid
        /// without an instance.
        /// </summary>
        public static FormBrowse oBrowse;
        public static System.Data.SqlClient.SqlCommand cmd;
        /// <summary>
        /// Set once in Run; LoadData, GetTitle and the title lines read columns from it, so none of
        /// them may run before Run.
        /// </summary>
        private static System.Data.DataRow CommandInfo;

        public override void Run()
        {
            Namespace = "GLThueLoaiKK";

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // Static defaults for the date filter, set before the form is built so it can show
            // them.
            StartFrm.loc_ngay1 = JalroTra.Sys.Var["M_NGAY_CT1"];
            StartFrm.loc_ngay2 = JalroTra.Sys.Var["M_NGAY_CT2"];

            _startFrm = new StartFrm();
            _startFrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // Any language code other than "V" takes the second bar column.
            if (JalroTra.StartupBase.M_LAN != "V") _startFrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            int thang1 = JalroTra.Sys.Var.M_THANG1, thang2 = JalroTra.Sys.Var.M_THANG2;
            // With three or more parameters the months come from positions 1 and 2 plus one, so
            // "0" and "2" give months 1 to 3.
            if (Parameters != null && Parameters.Length >= 3)
            {
                thang1 = JalroTra.Sys.Data.TryToInt(Parameters[1]) + 1;
                thang2 = JalroTra.Sys.Data.TryToInt(Parameters[2]) + 1;
            }
            _startFrm.txtPeriod1.Value = thang1;
            _startFrm.txtPeriod2.Value = thang2;
            _startFrm.ShowDialog();
            // A closed start form ends Run here, before any data is loaded.
            if (_startFrm.isClosed)
                return;

            // Months passed by parameters are not stored back, so the stored defaults change only
            // when the user picked the months.
            if (Parameters == null || Parameters.Length < 3)
            {
                JalroTra.Sys.Var["M_THANG1"] = _startFrm.txtPeriod1.Value;
                JalroTra.Sys.Var["M_THANG2"] = _startFrm.txtPeriod2.Value;
            }

            DataSet ds = LoadData();
            tblData = ds.Tables[0];
            // Detaches the table from its DataSet so it stands alone as tblData.
            ds.Tables.Remove(tblData);

            strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            if (JalroTra.StartupBase.M_LAN != "V") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            oBrowse = new FormBrowse(tblData.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = GetTitle();

            InitToolbar();
            oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;
            // Queued at Background priority, so the tax-code check runs inside the browse window's
            // dialog loop after the grid is bound.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                var mst4Check = GetMst4Check();
                SysLib.SysUtil.Mst.UpdateStatus(mst4Check);
            }), System.Windows.Threading.DispatcherPriority.Background);

            oBrowse.frmBrw.LanguageID = "GLThueLoaiKKBrowse";
            oBrowse.ShowDialog();
            // Ends the process once the browse window closes.
            Environment.Exit(0);
        }

        /// <summary>
        /// Reads the grid's current source rather than tblData, trims each code, skips empty ones
        /// and two fixed values, and joins the rest without repeats in first-seen order; codes "A",
        /// "B", "A" give "A;B".
        /// </summary>
        private static string GetMst4Check()
        {
            var dataView = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var lst = new List<string>();
            foreach (DataRowView data in dataView)
            {
                var mst = data["ma_so_thue"].ToString().Trim();
                if (mst == "" || mst == "100000001" || mst == "1000000001")
                    continue;
                lst.Add(mst);
            }
            var mststr = string.Join(";", lst.Distinct());
            return mststr;
        }

        /// <summary>
        /// The procedure name is read from command info and placed into the command text; the seven
        /// values follow in this fixed order, and a new command replaces cmd on every call.
        /// </summary>
        private DataSet LoadData()
        {
            var store_proc = CommandInfo["store_proc"].ToString().Trim();
            cmd = new System.Data.SqlClient.SqlCommand("exec " + store_proc + " @Ngay_ct1, @Ngay_ct2, @Loai_hd, @Loai_kk, @Ma_ct, @Ma_kh, @Ma_dvcs");
            cmd.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = _startFrm.txtTuNgay.Value;
            cmd.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = _startFrm.txtDenNgay.Value;
            cmd.Parameters.Add("@Loai_hd", System.Data.SqlDbType.VarChar).Value = _startFrm.txtLoai_hd.Text;
            // The check box becomes "1" when ticked and "0" otherwise, including when its state is
            // null.
            cmd.Parameters.Add("@Loai_kk", System.Data.SqlDbType.VarChar).Value = _startFrm.chkLoai_goc.IsChecked == true ? "1" : "0";
            cmd.Parameters.Add("@Ma_ct", System.Data.SqlDbType.VarChar).Value = _startFrm.txtma_cts.Text;
            cmd.Parameters.Add("@Ma_kh", System.Data.SqlDbType.VarChar).Value = _startFrm.txtMa_kh.Text.Trim();
            cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = _startFrm.txtMa_dvcs.Text.Trim();

            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            return ds;
        }

        /// <summary>
        /// Builds the bar title and appends the month range and year; months 1 and 3 in English
        /// give " (From month 1 to month 3, year …)".
        /// </summary>
        private string GetTitle()
        {
            string title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (JalroTra.StartupBase.M_LAN != "V") title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            if (JalroTra.StartupBase.M_LAN == "V")
                title += string.Format(" (Từ tháng {0} đến tháng {1} năm {2})", _startFrm.txtPeriod1.Value, _startFrm.txtPeriod2.Value, _startFrm.txtYear.Value);
            else
                title += string.Format(" (From month {0} to month {1}, year {2})", _startFrm.txtPeriod1.Value, _startFrm.txtPeriod2.Value, _startFrm.txtYear.Value);
            return title;
        }

        /// <summary>
        /// Adds two buttons to the "tbReport" toolbar; if that toolbar is not found, none are
        /// added.
        /// </summary>
        private void InitToolbar()
        {
            PrintToolBar t = oBrowse.frmBrw.ToolBar as PrintToolBar;
            System.Windows.Controls.ToolBar tbReport = t.FindName("tbReport") as System.Windows.Controls.ToolBar;
            if (tbReport == null)
                return;

            ToolBarButton btnF4 = new ToolBarButton
            {
                Name = "btnF4",
                Text = "Khai báo loại kê khai",
                Text2 = "Declare",
                ToolTip = "F4",
                ImagePath = "Images\\Export.png",
                BorderBrush = Brushes.Transparent
            };
            btnF4.Click += btnNew_Click;
            // Index 2 sets the button's position among the toolbar's existing items.
            tbReport.Items.Insert(2, btnF4);

            ToolBarButton btnMstInfo = new ToolBarButton
            {
                Name = "btnMstInfo",
                Text = "Kiểm tra tình trạng DN",
                Text2 = "Customer status checking",
                ImagePath = AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png",
                BorderBrush = Brushes.Transparent
            };
            btnMstInfo.Click += btnMstInfo_Click;
            // Index 7 is counted after the insert at index 2 above.
            tbReport.Items.Insert(7, btnMstInfo);
        }

        /// <summary>
        /// Opens the declaration dialog for every ticked row, after checking that at least one row
        /// is ticked.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Commits any pending cell edit so a just-clicked "chon" box reaches the row before
            // the ticked rows are gathered.
            oBrowse.DataGrid.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
            var cell = oBrowse.DataGrid.ActiveCell;
            if (cell != null && cell.Field.Name == "chon")
                oBrowse.DataGrid.ActiveCell = null;

            var dataView = oBrowse.DataGrid.DataSource as DataView;
            // The cast needs every row's "chon" to hold a bool; a DBNull there throws.
            var dataRows = dataView.Cast<DataRowView>().Where(x => (bool)x["chon"]).ToArray();
            var sodong = dataRows.Length;
            if (sodong == 0)
            {
                ExMessageBox.Show(1233, "Chưa chọn hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            NewFrm f = new NewFrm();
            var result = f.ShowDialog();
            // Anything other than an OK result leaves the rows unchanged.
            if (result != true) return;
            var loai_kk = f.cbKiem_tra.Value.ToString();
            var ghi_chu = f.txtGhiChu.Text.Trim();

            Update(dataRows, loai_kk, ghi_chu);
        }

        /// <summary>
        /// Space toggles the active row, Ctrl+A ticks and Ctrl+U unticks every filtered-in row;
        /// only the Space case marks the key as handled.
        /// </summary>
        private void FrmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var save = oBrowse.DataGrid.ActiveRecord;
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                    SelectOne();
                    oBrowse.DataGrid.ActiveRecord = null;
                    e.Handled = true;
                    break;
                }
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                    SelectAll(true);
                    oBrowse.DataGrid.ActiveRecord = null;
                    break;

                    case Key.U:
                    SelectAll(false);
                    oBrowse.DataGrid.ActiveRecord = null;
                    break;
                }
            }
            // Restores the record that was active before the key, since each case clears it.
            oBrowse.DataGrid.ActiveRecord = save;
        }

        /// <summary>
        /// Works on filtered-in records only, so rows hidden by a grid filter keep their tick, and
        /// it skips filter and summary rows.
        /// </summary>
        private void SelectAll(bool tag)
        {
            if (oBrowse.DataGrid.Records.Count == 0) return;
            var records = oBrowse.DataGrid.RecordManager.GetFilteredInDataRecords();
            foreach (Infragistics.Windows.DataPresenter.Record rec in records)
            {
                if (rec is FilterRecord || rec is SummaryRecord) continue;
                var aRec = rec as Infragistics.Windows.DataPresenter.DataRecord;
                if (aRec == null || aRec.DataItem == null)
                    continue;
                var rowView = aRec.DataItem as DataRowView;
                rowView["chon"] = tag;
            }
        }

        /// <summary>
        /// Flips "chon" on the active data row; a missing record, a row without a data item, or a
        /// filter row does nothing.
        /// </summary>
        private void SelectOne()
        {
            if (oBrowse.DataGrid.ActiveRecord == null)
                return;
            var rec = oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (!(rec != null && rec.DataItem != null) || rec is FilterRecord)
                return;
            var rowview = rec.DataItem as DataRowView;
            var chon = (bool)rowview["chon"];
            rowview["chon"] = !chon;
        }

        /// <summary>
        /// Changes the grid rows first, then saves them; rows must not be empty, since
        /// CopyToDataTable needs at least one row, which btnNew_Click ensures.
        /// </summary>
        private void Update(DataRowView[] rows, string loai_kk, string ghi_chu)
        {
            var activeRecord = oBrowse.DataGrid.ActiveRecord;
            oBrowse.DataGrid.ActiveCell = null;
            // Cleared while the rows change and restored below at Background priority, after the
            // grid has handled the edits.
            oBrowse.DataGrid.ActiveRecord = null;

            foreach (var rowView in rows)
            {
                rowView["loai_kk"] = loai_kk;
                rowView["ten_loai_kk"] = GetTen_loai_kk(loai_kk, "V");
                rowView["ten_loai_kk2"] = GetTen_loai_kk(loai_kk, "E");
                rowView["ghi_chu"] = ghi_chu;
                // The tick is cleared before the copy, so the saved rows also carry false in
                // "chon".
                rowView["chon"] = false;
            }

            // The always-false condition returns only the column layout of CtThueLoaiKK.
            DataSet ds = JalroTra.Sql.ExcuteReader("SELECT * FROM CtThueLoaiKK WHERE 1 = 0");
            DataTable tblTemp = ds.Tables[0];
            tblTemp.TableName = "#CtThueLoaiKKTemp";
            DataTable tblSelected = rows.Select(x => x.Row).CopyToDataTable();
            // Ignore drops grid columns that CtThueLoaiKK lacks, so only the table's own columns
            // are sent.
            tblTemp.Merge(tblSelected, true, MissingSchemaAction.Ignore);

            // The temp table, bulk copy and save procedure share one connection because a "#" temp
            // table exists only in the session that made it.
            using (SqlConnection connection = GetConnection())
            {
                SqlCommand command = new SqlCommand("SELECT * INTO #CtThueLoaiKKTemp FROM CtThueLoaiKK WHERE 1 = 0", connection);
                command.ExecuteNonQuery();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                {
                    bulkCopy.BatchSize = 100;
                    // The timeout is in seconds.
                    bulkCopy.BulkCopyTimeout = 9000000;
                    bulkCopy.DestinationTableName = "#CtThueLoaiKKTemp";
                    bulkCopy.WriteToServer(tblTemp);
                }
                command = new SqlCommand("EXEC dbo.SaveCtThueLoaiKK", connection);
                command.ExecuteNonQuery();
            }

            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                oBrowse.DataGrid.ActiveRecord = activeRecord;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Only codes "1" and "2" have names; any other code gives an empty string. "V" selects
        /// Vietnamese text, any other language value English.
        /// </summary>
        private static string GetTen_loai_kk(string loai, string lan)
        {
            switch (loai)
            {
                case "1":
                    if (lan == "V") return "1 - Kê khai kỳ trước";
                    return "1 - Declare the previous period";

                case "2":
                    if (lan == "V") return "2 - Kê khai bổ sung ở HTKK";
                    return "2 - Additional declaration in HTKK";
            }
            return "";
        }

        /// <summary>
        /// Returns an opened connection that the caller must dispose, as Update does with using.
        /// </summary>
        internal static System.Data.SqlClient.SqlConnection GetConnection()
        {
            System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(JalroTra.StartupBase.SysObj.M_ConnectString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Reruns LoadData with the start form's current values and rebinds the grid to the new
        /// table; the title is left as it was.
        /// </summary>
        public void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            DataSet ds = LoadData();
            tblData = ds.Tables[0];
            ds.Tables.Remove(tblData);
            oBrowse.DataGrid.DataSource = tblData.DefaultView;
        }

        /// <summary>
        /// Reuses the start form without a modal dialog: OnOk is set to ReLoad, and its Closing
        /// handler cancels the close and only hides the form.
        /// </summary>
        private void oBrowse_CTRL_L(Object sender, EventArgs e)
        {
            _startFrm.OnOk = ReLoad;
            _startFrm.Visibility = Visibility.Visible;
            _startFrm.Dispatcher.BeginInvoke(new Action(() =>
            {
                _startFrm.txtYear.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            _startFrm.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _startFrm.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Refreshes the rows and title after the start form is confirmed, and stores the months on
        /// the same terms as Run.
        /// </summary>
        public void ReLoad()
        {
            oBrowse_CTRL_R(null, null);
            oBrowse.frmBrw.Title = GetTitle();
            if (Parameters == null || Parameters.Length < 3)
            {
                JalroTra.Sys.Var["M_THANG1"] = _startFrm.txtPeriod1.Value;
                JalroTra.Sys.Var["M_THANG2"] = _startFrm.txtPeriod2.Value;
            }
        }


        /// <summary>
        /// Any exception during the check shows the fixed connection error message. An empty code
        /// list stops before the service call, and zero returned rows means every code is active.
        /// </summary>
        private static void btnMstInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mst = GetMst4Check();
                if (string.IsNullOrEmpty(mst))
                {
                    ExMessageBox.Show(2996, "Không có thông tin DN để kiểm tra!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                var dt = SysLib.SysUtil.Mst.CheckStatus(mst);
                // Column layout for FormBrowse: semicolon-separated entries, each holding a field
                // name, width and header.
                var fields = "stt:45:h=Stt:N:FL;mst:100:h=Mã số thuế:FL;ten_cty:250:h=Tên công ty;tinh_trang:250:h=Tình trạng";
                if (JalroTra.StartupBase.M_LAN == "E")
                    fields = "stt:45:h=No.:N:FL;mst:100:h=Tax code:FL;ten_cty:250:h=Company name;tinh_trang:250:h=Status";
                if (dt.Rows.Count > 0)
                    ShowBrowseMST(dt, fields, JalroTra.StartupBase.M_LAN == "V" ? "Danh sách các DN đóng cửa, tạm dừng" : "List of customers closed or halted");
                else
                    ExMessageBox.Show(2990, "Các DN đều có tình trạng \"Đang hoạt động\"", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception)
            {
                ExMessageBox.Show(1123, "Lỗi, không lấy được thông tin dữ liệu. Vui lòng kiểm tra lại đường truyền mạng hoặc liên hệ Contoso để hỗ trợ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Its local oBrowse hides the static field, so the main grid is left alone; the language
        /// switch is queued to run once the window is showing.
        /// </summary>
        public static void ShowBrowseMST(DataTable data, string fields, string title)
        {
            var oBrowse = new FormBrowse(StartupBase.SysObj, data.DefaultView, fields);
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "GLThueLoaiKK_MST";
            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { oBrowse.frmBrw.ChangeLanguage(M_LAN); }));
            oBrowse.ShowDialog();
        }
        #region variables

        /// <summary>
        /// Grid layout text from VBrowse1, or EBrowse1 for languages other than "V".
        /// </summary>
        private string strBrowse = "";

        #endregion variables

        private StartFrm _startFrm = null;

        /// <summary>
        /// Starts empty and is replaced by every load; the grid binds to its DefaultView.
        /// </summary>
        public static DataTable tblData = new DataTable();

        public static string titleWindow = string.Empty;
    }
}
