/*
 * Edits one record made of a header row and its detail rows, both loaded through StartUp.GetData,
 * and saves it back by deleting and re-inserting rows. On load, the current task decides how the
 * tables are prepared: Add starts with one blank header row, Edit keeps a copy of the old header,
 * View turns editing off, and Copy reuses the loaded data. OK runs CheckValid and then
 * saveCustomer, which writes the header, the detail rows (unless the all-objects box is ticked)
 * and a comma-separated code list, then sets StartUp.LastEditTable for the caller. The detail grid
 * is edited with F4, F5 and F8 and through the FrmLSX picker, and chkAll switches detail editing
 * on and off through FormCtInEditMode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Data.SqlTypes;
using LordeVik;
using SmDefine;
using LorlaNor;
using Infragistics.Windows.Editors;
using static JalroTra.Sys;

namespace SMPBBPHT
{
    public partial class newForm : FormList
    {
        #region Constructors

        /// <summary>
        /// Detail table (ds.Tables[1]) bound to GrdCt through its DefaultView. Button_Click
        /// replaces it with a new table, which is why that method binds the grid again afterwards.
        /// </summary>
        private DataTable _ctbpht;

        /// <summary>
        /// Gates NewRowCt, GrdCt_KeyUp, Button_Click and GrdCt_AddNewRecord; EnableEditMode is the
        /// only code here that sets it.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Tracks the inverse of chkAll, so detail editing is on only when "all objects" is
        /// unticked; View forces it off.
        /// </summary>
        EditModeBindingObject FormCtInEditMode;
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Header table; row 0 is the single record that bindings read and saveCustomer writes.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the header table taken in Edit when a row exists. saveCustomer deletes by its
        /// ma_bpht, so changing the code still removes the rows stored under the old one. It stays
        /// null for Add, Copy and View.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// ma_dvcs of the chosen header code. When it is non-empty, GrdCt_CellActivated narrows the
        /// ma_bpht2 lookup to units in this comma-separated list.
        /// </summary>
        String ma_dvcs_filter = string.Empty;
        public newForm()
        {
            InitializeComponent();
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormCtInEditMode = (EditModeBindingObject)FindResource("IsEditCtMode");
            // IsCancel starts true for every task except View. Only the OK path clears it, so
            // closing by Cancel, Escape or the window frame leaves it true.
            IsCancel = (StartUp.currActionTask != ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1; // was ConfirmButtonType.Close (one button)
        }
        #endregion

        #region Methods

        private void LoadForm()
        {           
        }

     
        #endregion

        #region Events

        /// <summary>
        /// Builds the form state from the task in StartUp.currActionTask, binds the header and
        /// grid, then queues the header lookup refresh.
        /// </summary>
        private void newForm_Loaded(Object sender, RoutedEventArgs e)
        {
            LoadForm();
            // Limits the header lookup to codes that start with StartUp.ma_bpht, with status '1'
            // and status2 '2'. Quotes are doubled, so a preset "A'B" gives "ma_bpht LIKE 'A''B%'".
            // A null preset gives LIKE '%', which matches every code.
            txtma_bpht.Filter = "ma_bpht LIKE '" + (StartUp.ma_bpht ?? "").Replace("'", "''") + "%' AND status = '1' AND status2 = '2'";

            // The key text box is found by its name, "txt" plus SqlTableKey; if no such control
            // exists, focus is left alone.
            TextBox txtma_chitiet = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtma_chitiet != null)
            {
                txtma_chitiet.SelectAll();
                txtma_chitiet.Focus();
            }

            // Chia 2 ngôn ngữ
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Set true only when the session language is "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            OldRow = null;
           
            // Tables[0] is expected to hold the header and Tables[1] the details.
            DataSet ds = StartUp.GetData(StartUp.currSqlTableKey);
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add empties both tables and appends one blank header row, so row 0
                        // exists for the bindings, the chkAll line below and saveCustomer.
                        ds.Tables[0].Clear();
                        ds.Tables[1].Clear();
                        newDataTable = ds.Tables[0];
                        DataRow row = newDataTable.NewRow();
                        newDataTable.Rows.Add(row);
                        txttenDsytcp.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Edit:
                    try
                    {                       
                        newDataTable = ds.Tables[0];
                        // The snapshot exists only when a header row was loaded; otherwise OldRow
                        // stays null and the save deletes by the typed code.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        txttenDsytcp.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        // Clearing LastEditTable tells the caller that nothing was edited.
                        StartUp.LastEditTable = null;
                        newDataTable = ds.Tables[0];
                        // Queued at Background priority, so these settings run after the Loaded
                        // handler has returned.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            chkAll.IsEnabled = false;
                            FormCtInEditMode.IsEditMode = false;
                            ConfirmGV.ButtonType = 1; // was ConfirmButtonType.Close (one button)
                            ConfirmGV.pnlButton.btnOk.Focus();
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy keeps the loaded rows but leaves OldRow null, so CheckValid treats the code
                // as new and rejects it if it already exists.
                case ActionTask.Copy:
                    try
                    {
                        newDataTable = ds.Tables[0];
                        txttenDsytcp.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Reads row 0 of the header table, so it relies on at least one header row being
            // present for every task. "1" means the record applies to all objects.
            chkAll.IsChecked = (newDataTable.Rows[0]["tat_ca_doi_tuong"].ToString().Trim() == "1");
            FormCtInEditMode.IsEditMode = (!chkAll.IsChecked.Value);

            gridMain.DataContext = newDataTable;

            _ctbpht = ds.Tables[1];
            GrdCt.DataSource = _ctbpht.DefaultView;

            // An Edit with no detail rows gets one blank row to type into; NewRowCt adds it only
            // while FormInEditMode is on.
            if (_ctbpht.DefaultView.Count == 0 && StartUp.currActionTask == ActionTask.Edit) NewRowCt();

            // Deferred so the header lookup is initialised before PreviewLostFocus fills
            // tblten_bpht and ma_dvcs_filter from the loaded code.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtma_bpht.SearchInit();
                txtma_bpht_PreviewLostFocus(null, null);
            }));            
        }

        /// <summary>
        /// Replaces the stored record: it deletes by code, then inserts the header, the details and
        /// the code list. It runs only after CheckValid has passed, and returns at once in View.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Clone copies only the schema; rows are built one per grid record.
            DataTable newtableCT = ((DataView)GrdCt.DataSource).Table.Clone();
            SqlCommand SqlDeleteCommand = new SqlCommand();

            string ma_bpht = "";
            // With an Edit snapshot the old code is used, so a renamed record removes its previous
            // rows.
            if (OldRow == null)
                ma_bpht = txtma_bpht.Text.Trim();
            else ma_bpht = OldRow.Rows[0]["ma_bpht"].ToString();


            string sql = "Delete from dmbppxph where ma_bpht = @ma_bpht;";
            sql += "\nDelete from dmbppxytcp where ma_bpht = @ma_bpht;";
            // Detail rows are deleted only when ngay_hl2 is null or not earlier than
            // StartUp.Ngay_2 as a yyyyMMdd string, so details that ended before that date stay and
            // are not re-inserted.
            sql += "\nDelete from dmbppx where ma_bpht = @ma_bpht and (ngay_hl2 is null OR ngay_hl2 >= @Ngayct2);";

            SqlDeleteCommand.CommandText = sql;
            SqlDeleteCommand.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
            SqlDeleteCommand.Parameters.Add("@Ngayct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartUp.Ngay_2.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartUp.Ngay_2);

            // The three deletes run as one batch through ExcuteScalar before any insert.
            Sql.ExcuteScalar(SqlDeleteCommand);

            newDataTable.Rows[0]["ma_bpht"] = txtma_bpht.Text.Trim();
            newDataTable.Rows[0]["tat_ca_doi_tuong"] = (chkAll.IsChecked == true) ? "1" : "0";
            DateTime today = DateTime.Now.Date;
            string currTime = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["date"] = today;
            newDataTable.Rows[0]["time"] = currTime;
            newDataTable.Rows[0]["user_id"] = User.M_User_Id;

            // In Edit the header keeps its creation stamps (date0, time0, user_id0); every other
            // task stamps creation with the current time and user.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date0"] = newDataTable.Rows[0]["date0"];
                newDataTable.Rows[0]["time0"] = newDataTable.Rows[0]["time0"];
                newDataTable.Rows[0]["user_id0"] = newDataTable.Rows[0]["user_id0"];
            }
            else
            {
                newDataTable.Rows[0]["date0"] = today;
                newDataTable.Rows[0]["time0"] = currTime;
                newDataTable.Rows[0]["user_id0"] = User.M_User_Id;
            }

            // The header is inserted into dmbppxph from the table row, passing "id" as the last
            // argument, as the detail insert also does.
            ListFunc.inserRowInDataBase("dmbppxph", newDataTable.Rows[0], StartupBase.SysObj, "id");

            // When "all objects" is ticked, no detail rows are written, and the delete above has
            // already removed the undated and current ones.
            if (chkAll.IsChecked == false)
            {
                // Walks the grid's records in grid order and reads values through their cells
                // rather than the table.
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    DataRecord record = (DataRecord)this.GrdCt.Records[i];
                    DataRowView rowView = record.DataItem as DataRowView;

                    string ma_bpht2 = record.Cells["ma_bpht2"].Value.ToString();
                    string so_lsx = record.Cells["so_lsx"].Value.ToString();
                    string ma_sp = record.Cells["ma_sp"].Value.ToString();

                    // Rows with so_lsx, ma_bpht2 and ma_sp all empty are skipped, so blank rows
                    // added with F4 are never stored.
                    if (string.IsNullOrEmpty(so_lsx) && string.IsNullOrEmpty(ma_bpht2) && string.IsNullOrEmpty(ma_sp)) continue;


                    DataRow newCtRow = newtableCT.NewRow();

                    newCtRow["stt_rec"] = record.Cells["stt_rec"].Value;
                    newCtRow["stt_rec0"] = record.Cells["stt_rec0"].Value;
                    newCtRow["ngay_hl1"] = record.Cells["ngay_hl1"].Value;
                    newCtRow["ngay_hl2"] = record.Cells["ngay_hl2"].Value;
                    newCtRow["ma_bpht2"] = ma_bpht2;
                    newCtRow["ma_bpht"] = txtma_bpht.Text;
                    newCtRow["so_lsx"] = so_lsx;
                    newCtRow["ma_sp"] = ma_sp;

                    newCtRow["date"] = today;
                    newCtRow["time"] = currTime;
                    newCtRow["user_id"] = User.M_User_Id;
                    // In Edit, each detail row takes its creation stamps from its own grid row;
                    // otherwise it is stamped now.
                    if (StartUp.currActionTask == ActionTask.Edit)
                    {
                        newCtRow["date0"] = rowView["date0"];
                        newCtRow["time0"] = rowView["time0"];
                        newCtRow["user_id0"] = rowView["user_id0"];
                    }
                    else
                    {
                        newCtRow["date0"] = today;
                        newCtRow["time0"] = currTime;
                        newCtRow["user_id0"] = User.M_User_Id;
                    }
                    ListFunc.inserRowInDataBase("dmbppx", newCtRow, StartupBase.SysObj, "id");

                }
            }



            // list YTCP
            SaveListYtcp(txtma_bpht.Text.Trim(), txttenDsytcp.Text.Trim());
            // A non-null LastEditTable tells the caller that the record was saved.
            StartUp.LastEditTable = newDataTable;

        }

        /// <summary>
        /// Splits strlist on commas, trims each part and inserts one dmbppxytcp row per part, all
        /// with the same stamps. "A, B" gives rows "A" and "B". An empty part such as the middle of
        /// "A,,B" is inserted as an empty code, and repeated codes are inserted again. An empty
        /// strlist inserts nothing.
        /// </summary>
        public static void SaveListYtcp(String ma_bpht, String strlist)
        {
            if (String.IsNullOrEmpty(strlist)) return;
            string[] newStr = strlist.Split(',').Select(x => x.Trim()).ToArray();
            // A condition that is never true returns the table's columns with no rows, so new rows
            // match the stored schema.
            string sql = "select * from [dmbppxytcp] where 1 = 0";

            DataSet ds = Sql.ExcuteReader(new SqlCommand(sql));
            DataTable datatable = ds.Tables[0];

            DateTime today = DateTime.Now.Date;
            string currTime = DateTime.Now.ToString("HH:mm:ss");

            foreach (string ma_ytcp in newStr)
            {
                DataRow newrow = datatable.NewRow();
                newrow["ma_ytcp"] = ma_ytcp;
                newrow["ma_bpht"] = ma_bpht;
                newrow["date"] = today;
                newrow["time"] = currTime;
                newrow["user_id"] = User.M_User_Id;
                newrow["date0"] = today;
                newrow["time0"] = currTime;
                newrow["user_id0"] = User.M_User_Id;

                ListFunc.inserRowInDataBase("dmbppxytcp", newrow, StartupBase.SysObj);
            }
        }
        /// <summary>
        /// Header checks set bOk and may show more than one message; the duplicate and period
        /// checks on the details return false at the first failure.
        /// </summary>
        private bool CheckValid()
        {
            Boolean bOk = true;

            #region Kiểm tra header

            // Fails when the code is empty or the lookup does not accept it.
            if (txtma_bpht.Text.Trim() == string.Empty || !txtma_bpht.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(50, "Chưa vào mã bpht gián tiếp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpht.IsFocus = true;
                bOk = false;
            }

            // When a preset code exists, the typed code must equal it exactly.
            if (!string.IsNullOrEmpty((StartUp.ma_bpht ?? "").Trim()) && txtma_bpht.Text.Trim() != StartUp.ma_bpht)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(51, "Mã bpht gián tiếp không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpht.IsFocus = true;
                bOk = false;
            }

            #endregion

            if (chkAll.IsChecked == false)
            {

                // Details are counted only when the header checks passed.
                if (bOk)
                {
                    // Counts rows where at least one of ma_sp, so_lsx or ma_bpht2 is non-empty.
                    // NOT LIKE '' is false for empty strings and not true for nulls.
                    int CountChiTiet = ((DataView)GrdCt.DataSource).ToTable().Select("ma_sp NOT LIKE '' OR so_lsx NOT LIKE '' OR ma_bpht2 NOT LIKE ''").Count();
                    if (CountChiTiet == 0)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(55, "Chưa vào chi tiết!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.Focus();
                        bOk = false;
                    }
                }
            }


            #region Kiểm tra tồn tại mã Header khi thêm

            // For New and Copy, an existing header with the same code fails validation.
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
            {
                // Edit is not checked, since the record's own code is already stored.
                SqlCommand CommandCekHeader = new SqlCommand();
                CommandCekHeader.CommandText = "Select * from [dmbppxph] where ma_bpht = @ma_bpht";
                CommandCekHeader.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtma_bpht.Text.Trim().ToString();

                DataTable dt = Sql.ExcuteReader(CommandCekHeader).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    ExMessageBox.Show(1675, "Mã bpht gián tiếp đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_bpht.IsFocus = true;
                    bOk = false;
                }
            }

            #endregion

            #region kiểm tra chi tiết hàng trùng nhau
            // Works on a copy that carries the grid view's RowFilter, so the checks see the same
            // rows as the grid.
            DataTable table = ((DataView)GrdCt.DataSource).Table.Copy();
            table.DefaultView.RowFilter = ((DataView)GrdCt.DataSource).RowFilter;

            string tempSOLSX, chkSOLSX;
            string temp_ma_bpht2, chk_ma_bpht2;
            string _ma_sp, _ma2_sp;

            // DateTime.MinValue marks a missing date in the checks below.
            DateTime _ngay_hl11 = DateTime.MinValue;
            DateTime _ngay_hl12 = DateTime.MinValue;
            DateTime _ngay_hl21 = DateTime.MinValue;
            DateTime _ngay_hl22 = DateTime.MinValue;

            // Compares only neighbouring rows in view order, so the loop does nothing with zero or
            // one row. Two neighbours clash when all three codes match and the second start falls
            // between the first start and the first end, with a missing first end treated as
            // open-ended.
            for (int cnt = 0; cnt < table.DefaultView.Count - 1; cnt++)
            {
                DataRowView RowCheck = table.DefaultView[cnt];
                DataRowView RowNext = table.DefaultView[cnt + 1];

                tempSOLSX = RowCheck["so_lsx"].ToString().Trim();
                chkSOLSX = RowNext["so_lsx"].ToString().Trim();

                temp_ma_bpht2 = RowCheck["ma_bpht2"].ToString().Trim();
                chk_ma_bpht2 = RowNext["ma_bpht2"].ToString().Trim();

                _ma_sp = RowCheck["ma_sp"].ToString().Trim();
                _ma2_sp = RowNext["ma_sp"].ToString().Trim();

                if (RowCheck["ngay_hl1"] != System.DBNull.Value)
                    _ngay_hl11 = System.Convert.ToDateTime(RowCheck["ngay_hl1"]);

                _ngay_hl12 = (RowNext["ngay_hl1"] != System.DBNull.Value) ? System.Convert.ToDateTime(RowNext["ngay_hl1"]) : DateTime.MinValue;

                if (_ngay_hl11 == DateTime.MinValue)
                {
                    ExMessageBox.Show(1505, "Chưa nhập hiệu lực từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The grid record is taken by view index, so record order is assumed to match
                    // the view.
                    GrdCt.ActiveCell = GrdCt.Records[cnt].Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }

                if (_ngay_hl12 == DateTime.MinValue)
                {
                    ExMessageBox.Show(1505, "Chưa nhập hiệu lực từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = GrdCt.Records[cnt + 1].Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }

                _ngay_hl21 = (RowCheck["ngay_hl2"] != System.DBNull.Value) ? System.Convert.ToDateTime(RowCheck["ngay_hl2"]) : DateTime.MinValue;


                if (RowNext["ngay_hl2"] != System.DBNull.Value)
                    _ngay_hl22 = System.Convert.ToDateTime(RowNext["ngay_hl2"]);

                // Example: row 1 starts at period P1 with no end, and row 2 has the same codes and
                // starts at P3; P1 <= P3 and the end is open, so the rows clash.
                if (tempSOLSX.Equals(chkSOLSX)
                     && temp_ma_bpht2.Equals(chk_ma_bpht2)
                     && _ma_sp.Equals(_ma2_sp)
                     && _ngay_hl11 <= _ngay_hl12
                   && (_ngay_hl21 == DateTime.MinValue || _ngay_hl12 <= _ngay_hl21))
                {
                    ExMessageBox.Show(1500, "Vào trùng chi tiết!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

            }

            #endregion

            // Period boundary rules apply only to per-object details.
            if (chkAll.IsChecked == false)
            {



                string ngayhl1 = string.Empty;
                string ngayhl2 = string.Empty;

                for (int rIndex = 0; rIndex < table.DefaultView.Count; rIndex++)
                {
                    DataRecord record = (DataRecord)this.GrdCt.Records[rIndex];
                    DataRowView rowView = record.DataItem as DataRowView;

                    ngayhl1 = rowView["ngay_hl1"].ToString();
                    ngayhl2 = rowView["ngay_hl2"].ToString();


                    if (string.IsNullOrEmpty(ngayhl1))
                    {
                        ExMessageBox.Show(250, "Chưa vào ngày hiệu lực", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = record.Cells["ngay_hl1"];
                        GrdCt.Focus();
                        return false;
                    }

                    // The cell text is parsed back with DateTime.Parse in the current culture.
                    DateTime datetemp1 = DateTime.Parse(ngayhl1);
                    // Only the day of month is compared with the start that NgayTC.GetStartDate
                    // gives for that date.
                    if (!(NgayTC.GetStartDate(datetemp1).Day == datetemp1.Day))
                    {
                        ExMessageBox.Show(20, "Hiệu lực từ ngày phải là ngày đầu kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = record.Cells["ngay_hl1"];
                        GrdCt.Focus();
                        return false;
                    }

                    if (ngayhl2 != "")
                    {
                        DateTime datetemp2 = DateTime.Parse(ngayhl2);

                        // The period end is built as day NgayTC.StartDate.Day of the same month,
                        // plus one month, minus one day. With a StartDate day of 1, an end in a
                        // 30-day month must be the 30th.
                        DateTime EndDateTemp2 = new DateTime(datetemp2.Year, datetemp2.Month, NgayTC.StartDate.Day).AddMonths(1).AddDays(-1);
                        if (EndDateTemp2 != datetemp2)
                        {
                            ExMessageBox.Show(24, "Hiệu lực đến ngày phải là ngày cuối kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = record.Cells["ngay_hl2"];
                            GrdCt.Focus();
                            return false;
                        }

                        if (datetemp1 > datetemp2)
                        {
                            ExMessageBox.Show(1515, "Hiệu lực đến ngày phải lớn hơn hoặc bằng hiệu lực từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = record.Cells["ngay_hl2"];
                            GrdCt.Focus();
                            return false;
                        }
                    }
                }
            }
            return bOk;
        }

        #endregion

        /// <summary>
        /// Đặt trạng thái edit mode của form
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View, OK only closes. Otherwise the form closes only after CheckValid passes and
        /// saveCustomer returns; a failed check keeps it open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                this.Close();
                return;
            }

            if (CheckValid())
            {
                saveCustomer();
                // The task is reset here and again in FormList_Closed.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                this.Close();
                return;
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key as Key.System, so the Return key state is
            // read from Keyboard instead of e.Key.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox textBox = sender as TextBox;
                textBox.SelectedText = Environment.NewLine;
                // Assigning SelectedText leaves the inserted newline selected; this moves the
                // caret past it and clears the selection.
                textBox.SelectionStart = textBox.SelectionStart + Environment.NewLine.Length;
                textBox.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Alt+Enter in txtghi_chu is kept from moving focus, so the handler above can insert a
            // line break.
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
                return false;
            return base.IsEnterToPassObject(sender);
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Cancel closes without saving, leaving IsCancel true and LastEditTable null.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifiers acts like Cancel.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    this.Close();
                }

            }
        }


        /// <summary>
        /// Appends a blank detail row while FormInEditMode is on; errors are logged, not thrown.
        /// </summary>
        private void NewRowCt()
        {
            if (FormInEditMode.IsEditMode == false) return;
            try
            {
                DataRow row = _ctbpht.NewRow();
                _ctbpht.Rows.Add(row);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Grid shortcuts work only outside View, with "all objects" unticked and FormInEditMode
        /// on.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;

            if (chkAll.IsChecked == true)
                return;

            if (FormInEditMode.IsEditMode == false) return;
            switch (e.Key)
            {
                case Key.F4:
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    // An autocomplete editor that has focus must accept its value first; if it
                    // rejects it, no row is added. The editor is recognised by its type name.
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        JalroTra.AutoCompleteTextBox bt = (Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete).ParentControl;
                        if (bt.CheckLostFocus() == false) return;
                    }
                    NewRowCt();
                    // The new row is last in the grid; its ma_bpht2 cell becomes active.
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_bpht2"];
                    break;
                case Key.F5:
                    Button_Click(null, null);
                    break;
                case Key.F8:
                    #region
                    // F8 discards the open edit, asks for confirmation (default No) and deletes
                    // the active row.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        JalroTra.AutoCompleteTextBox cb = (Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete).ParentControl;
                        if (cb.CheckLostFocus() == false) return;
                    }
                    if (ExMessageBox.Show(2830, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

                    DataRecord record = GrdCt.ActiveRecord as DataRecord;

                    if (record == null)
                        return;

                    int recordIndex = record.Index;
                    DataRowView r = record.DataItem as DataRowView;
                    if (r == null) break;

                    // The active record moves to the same index clamped to the last record, or to
                    // none when only one record remains.
                    if (GrdCt.Records.Count > 1)
                    {
                        if (!(recordIndex < GrdCt.Records.Count))
                            recordIndex = GrdCt.Records.Count - 1;
                        GrdCt.ActiveRecord = GrdCt.Records[recordIndex];
                    }
                    else
                        GrdCt.ActiveRecord = null;

                    // The delete is queued at Background priority so the active-record change
                    // above is handled first.
                    Dispatcher.BeginInvoke(new Action(() => { r.Delete(); }), DispatcherPriority.Background);

                    break;
                    #endregion

                default:
                    break;
            }
        }

        /// <summary>
        /// Opens FrmLSX with the current details in StartUp.daCT. On OK it rebuilds _ctbpht from
        /// the rows typed by hand plus the tagged lines picked, sorted by so_lsx and ma_sp. Lines
        /// already present by stt_rec and stt_rec0 are skipped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (FormInEditMode.IsEditMode == false) return;
            try
            {
                StartUp.daCT = _ctbpht;
                FrmLSX frm = new FrmLSX();
                frm.ShowDialog();
                if (frm.isOk)
                {
                    DataSet ds = frm.dsHdm;
                    DataTable firsttable = ds.Tables[1].Clone();
                    DataTable second = _ctbpht.Clone();

                    // ToTable copies the rows visible in the view into a new table, dropping rows
                    // deleted in the view.
                    _ctbpht = _ctbpht.DefaultView.ToTable();

                    // Rows with an empty stt_rec were typed by hand, not picked, and are kept in
                    // second.
                    var newrow = _ctbpht.AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == "");

                    if (newrow.ToArray().Count() != 0)
                        newrow.ToArray().CopyToDataTable(second, LoadOption.PreserveChanges);

                    // Only picked lines whose "tag" flag is true are carried over.
                    ds.Tables[1].AsEnumerable().Where(x => x.Field<Boolean>("tag")).CopyToDataTable(firsttable, LoadOption.PreserveChanges);

                    _ctbpht.Clear();

                    var firstview = _ctbpht.DefaultView.Cast<DataRowView>().ToArray();
                    foreach (var row in firstview)
                        row.Delete();


                    foreach (DataRow row in second.Rows)
                        _ctbpht.Rows.Add(row.ItemArray);

                    // The kept rows become Unchanged before the picked lines are appended.
                    _ctbpht.AcceptChanges();
                    foreach (DataRowView row in firsttable.DefaultView)
                    {
                        // Each picked line takes so_lsx from the header row with the same stt_rec;
                        // rowtemp[0] assumes such a row exists.
                        var rowtemp = ds.Tables[0].Select(string.Format("stt_rec = '{0}'", row["stt_rec"].ToString()));
                        row["so_lsx"] = rowtemp[0]["so_lsx"];
                    }

                    firsttable.DefaultView.Sort = "so_lsx,ma_sp";
                    // ToTable fixes the sorted order, so rows are appended by so_lsx and then
                    // ma_sp.
                    firsttable = firsttable.DefaultView.ToTable();

                    foreach (DataRow row in firsttable.Rows)
                    {
                        var rowtemp = ds.Tables[0].Select(string.Format("stt_rec = '{0}'", row["stt_rec"].ToString()));
                        DataRow newrowtemp = _ctbpht.NewRow();
                        // Header fields are mapped to detail columns: ma_bpht to ma_bpht2,
                        // ngay_kh1 and ngay_kh2 to ngay_hl1 and ngay_hl2.
                        newrowtemp["ma_bpht2"] = rowtemp[0]["ma_bpht"];
                        newrowtemp["stt_rec"] = row["stt_rec"];
                        newrowtemp["stt_rec0"] = row["stt_rec0"];
                        newrowtemp["ma_sp"] = row["ma_sp"];
                        newrowtemp["so_lsx"] = rowtemp[0]["so_lsx"];
                        newrowtemp["ngay_hl1"] = rowtemp[0]["ngay_kh1"];
                        newrowtemp["ngay_hl2"] = rowtemp[0]["ngay_kh2"];
                        newrowtemp["ngay_lkh"] = rowtemp[0]["ngay_lkh"];
                        newrowtemp["ten_bpht_2"] = rowtemp[0]["ten_bpht"];
                        newrowtemp["ten_sp"] = row["ten_sp"];

                        // A picked line already present, matched by stt_rec and stt_rec0, is not
                        // added again, so repeated picks leave one copy.
                        Boolean checkexit = _ctbpht.AsEnumerable().Any(x => x.Field<String>("stt_rec") == row["stt_rec"].ToString()
                                                                            && x.Field<String>("stt_rec0") == row["stt_rec0"].ToString());

                        if (checkexit == false)
                            _ctbpht.Rows.Add(newrowtemp);
                    }

                    var secondview = _ctbpht.DefaultView.Cast<DataRowView>().ToArray();
                    foreach (var row in secondview)
                    {
                        // Once at least one line is picked, rows with all three codes empty (such
                        // as an F4 blank) are removed.
                        if (string.IsNullOrEmpty(row["ma_bpht2"].ToString().Trim()) &&
                           string.IsNullOrEmpty(row["so_lsx"].ToString().Trim()) &&
                           string.IsNullOrEmpty(row["ma_sp"].ToString().Trim()) &&
                           firsttable.Rows.Count > 0)
                            row.Delete();
                    }

                    // _ctbpht is a new table here, so the grid must be bound to its view again.
                    GrdCt.DataSource = _ctbpht.DefaultView;

                    // Queued so the first record is activated after the grid has regenerated its
                    // records.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_ctbpht.DefaultView.Count > 0)
                            GrdCt.ActiveRecord = GrdCt.Records[0];
                    }), System.Windows.Threading.DispatcherPriority.Normal);

                    GrdCt.Focus();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Hàm xử lí sự kiện thêm dòng mới control AutoCompleteTextBox
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Returns true only when a blank row was appended, under the same conditions as the F4
            // shortcut.
            if (StartUp.currActionTask == ActionTask.View) return false;
            if (chkAll.IsChecked == true) return false;
            if (FormInEditMode.IsEditMode == false) return false;
            NewRowCt();
            return true;
        }

        private void GrdCt_CellActivated(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatedEventArgs e)
        {

            string fieldTemp = e.Cell.Field.Name;
            switch (fieldTemp)
            {
                case "ma_bpht2":
                    CellValuePresenter valuePresenter = CellValuePresenter.FromCell(e.Cell);
                    if (valuePresenter == null || valuePresenter.Editor == null)
                        return;
                    JalroTra.AutoCompleteTextBox autoTxt = ControlFunction.GetAutoCompleteControl(valuePresenter.Editor as JalroTra.ControlHostEditor);

                    // With a header unit list, the ma_bpht2 lookup shows codes with status '1' and
                    // status2 '1' whose ma_dvcs is in that list; without one, the lookup keeps its
                    // existing filter.
                    if (!string.IsNullOrEmpty(ma_dvcs_filter))
                        autoTxt.Filter = "status = '1' AND status2 = '1' and dbo.InList(ma_dvcs, '" + ma_dvcs_filter.Replace("'", "''") + "', ',') = 1";
                    break;
            }
        }

        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            string fieldTemp = e.Cell.Field.Name;
            switch (fieldTemp)
            {
                case "ma_bpht2":

                    JalroTra.AutoCompleteTextBox _autoBpht2 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    // Names are cleared first, so a code the lookup did not match leaves them
                    // blank.
                    e.Cell.Record.Cells["ten_bpht_2"].Value = "";
                    e.Cell.Record.Cells["ten_bpht_22"].Value = "";

                    if (_autoBpht2.RowResult != null)
                    {
                        e.Cell.Record.Cells["ten_bpht_2"].Value = _autoBpht2.RowResult["ten_bpht"];
                        e.Cell.Record.Cells["ten_bpht_22"].Value = _autoBpht2.RowResult["ten_bpht2"];
                    }
                    break;

                case "so_lsx":
                    JalroTra.AutoCompleteTextBox _autoso_lsx = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    // ngay_lkh is reset to null and filled only from a matched lookup row.
                    e.Cell.Record.Cells["ngay_lkh"].Value = System.DBNull.Value;
                    if (_autoso_lsx.RowResult != null) e.Cell.Record.Cells["ngay_lkh"].Value = _autoso_lsx.RowResult["ngay_lkh"];
                    break;
                case "ma_sp":
                    {
                        JalroTra.AutoCompleteTextBox _automa_sp = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                        e.Cell.Record.Cells["ten_sp"].Value = "";
                        e.Cell.Record.Cells["ten_sp2"].Value = "";
                        if (_automa_sp.RowResult != null)
                        {
                            // ma_sp names come from the lookup's ten_vt and ten_vt2 columns.
                            e.Cell.Record.Cells["ten_sp"].Value = _automa_sp.RowResult["ten_vt"];
                            e.Cell.Record.Cells["ten_sp2"].Value = _automa_sp.RowResult["ten_vt2"];
                        }
                    }

                    break;
            }
        }


        private void txtma_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_bpht for language "V" and ten_bpht2 otherwise. An unmatched code clears
            // the name but leaves ma_dvcs_filter at its previous value.
            if (txtma_bpht.RowResult == null)
                tblten_bpht.Text = "";
            else
            {
                tblten_bpht.Text = (StartupBase.M_LAN == "V") ? txtma_bpht.RowResult["ten_bpht"].ToString() : txtma_bpht.RowResult["ten_bpht2"].ToString();
                ma_dvcs_filter = txtma_bpht.RowResult["ma_dvcs"].ToString().Trim();
            }
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // After grid records are deleted, focus moves to the OK button.
            ConfirmGV.pnlButton.btnOk.Focus();
        }

        private void txttenDsytcp_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // F11 with no modifiers opens the list picker; it is disabled in View.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F11)
                Chon_YTCP();
        }

        private void Chon_YTCP()
        {
            ChonYTCP wnd = new ChonYTCP();

            // The picker starts from the current text; the text is replaced only when the dialog
            // returns true, and SaveListYtcp later splits it on commas.
            wnd.SetListYtcp(txttenDsytcp.Text);

            if (wnd.ShowDialog() != true) return;

            txttenDsytcp.Text = wnd.GetListYtcp();
        }

        private void chkAll_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking "all objects" turns off detail editing.
            FormCtInEditMode.IsEditMode = (!chkAll.IsChecked.Value);
        }

        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking it turns detail editing back on.
            FormCtInEditMode.IsEditMode = (!chkAll.IsChecked.Value);
        }
    }
}
