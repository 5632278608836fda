/*
 * A modal filter dialog for the Zcgtspdv report. On OK it checks the date range and project code,
 * stores the chosen report template in the DataContext row, and checks every formula line of that
 * template. It then marks the template as the default and hides itself, so that the overridden
 * ShowDialog returns true. A template button opens the NorvaVia manager, whose insert and modify
 * commands edit one detail row at a time in ZcgtspdvF on a one-row copy. F3 opens a browse of TKCP
 * accounts, in which adds, edits and deletes are written to the database and mirrored into the
 * local table tbMau.
 */
using System;
using System.Data;
using JalroTra;
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using NorvaVia;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Data.SqlClient;
using System.Linq;
using SmDefine;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors.Events;

namespace Zcgtspdv
{
    public partial class ZcgtspdvLoc : FormFilter
    {
       
      
        #region Variable
          /// <summary>
          /// Template manager for "Zcgtspdv" keyed on "stt;ma_so". btnTaoMau_Click shows it, and
          /// EditMau and ReportDataTemplate read its active records and detail grid.
          /// </summary>
          NorvaVia.Manager manager;
          /// <summary>
          /// Set to true only after OnOk passes every check and saves the default template.
          /// ShowDialog returns it, so closing the dialog any other way yields false.
          /// </summary>
          bool bResult = false;
        /// <summary>
        /// The record last activated in the account browse grid. EditTk clears it, and the F3, new
        /// and delete handlers read it, doing nothing when it is null.
        /// </summary>
        DataRecord DataRec = null;
          /// <summary>
          /// Working copy of the TKCP rows shown in the account browse. Rows are added and deleted
          /// here in step with the SQL written by InsertData and DeleteData.
          /// </summary>
          DataTable tbMau = new DataTable();
        #endregion


        public ZcgtspdvLoc()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent because it fills cboChon_mau, which exists only once
            // the XAML has loaded.
            LoadReportTemplate();
              manager = new NorvaVia.Manager(StartupBase.SysObj, "Zcgtspdv", StartUp.TemplateFields, "stt;ma_so");
           
        }

      

       
        /// <summary>
        /// _GenerateSQLString rebuilds arrStrFilter from the current grid entries, so the first
        /// element read next reflects what the user typed.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                this.GridSearch._GenerateSQLString();
                return this.GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// The checks run in a fixed order. Each failure shows a message, focuses the offending
        /// field and returns, so bResult stays false and the dialog stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Null, DBNull or unparsable input is rejected here, which also guarantees the
            // DateTime casts in the range check cannot fail.
            if ((((ValueEditor)txtNgay_ct1).Value == null) || (((ValueEditor)txtNgay_ct1).Value is DBNull) || !((ValueEditor)txtNgay_ct1).IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ((UIElement)txtNgay_ct1).Focus();
                return;
            }
            if ((((ValueEditor)txtNgay_ct2).Value == null) || (((ValueEditor)txtNgay_ct2).Value is DBNull) || !((ValueEditor)txtNgay_ct2).IsValueValid)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ((UIElement)txtNgay_ct2).Focus();
                return;
            }
            // Only a start strictly later than the end is rejected, so a single-day range with
            // equal dates passes.
            if ((DateTime)((ValueEditor)txtNgay_ct1).Value > (DateTime)((ValueEditor)txtNgay_ct2).Value)
            {
                ExMessageBox.Show(2370, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ((UIElement)txtNgay_ct2).Focus();
                return;
            }
            // SearchInit resolves the typed code to a lookup row. RowResult stays null when
            // nothing matches, including for an empty code.
            txtMaVV.SearchInit();
            if (txtMaVV.RowResult == null)
            {
                ExMessageBox.Show(2373, StartupBase.SysObj, "Mã dự án không hợp lệ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVV.IsFocus = true;
                return;
            }

            // Requires a selected template: with no selection the cast yields null and the indexer
            // throws.
            string file_mau = ((System.Data.DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            ((DataTable)base.DataContext).Rows[0]["chon_mau"] = file_mau;
            // The template's tt_qd and nh_bc are published through static StartUp fields for code
            // that runs after the dialog closes.
            StartUp.M_TT_QD = ((System.Data.DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();
            StartUp.NH_BC = ((System.Data.DataRowView)cboChon_mau.SelectedItem).Row["nh_bc"].ToString();

            // Loads the formula lines of the chosen template. DISTINCT collapses repeated (ma_so,
            // cach_tinh) pairs, and lines without a ma_so are excluded.
            string cmd = @"select DISTINCT ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";
            SqlCommand selectCommand = new SqlCommand(cmd);
            selectCommand.Parameters.AddWithValue("@mau_bc", file_mau);

            DataTable table_chitieu = StartupBase.SysObj.ExcuteReader(selectCommand).Tables[0];
            // CheckTemplate has already shown its own message on failure, so this just returns
            // with the dialog still open.
            if (!CheckTemplate(table_chitieu)) return;
            bResult = true;

            // Cập nhật lại mẫu mặc định
            DataRowView selectedItem = cboChon_mau.SelectedItem as DataRowView;
            // Sets default to 1 on the chosen template and to 0 on every other template with the
            // same ma_maubc, so LoadReportTemplate preselects it next time.
            SqlCommand updateCommand = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            updateCommand.Parameters.AddWithValue("@file_maubc", selectedItem["file_maubc"]);
            updateCommand.Parameters.AddWithValue("@ma_maubc", selectedItem["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(updateCommand);

            // Hide rather than Close ends the modal loop while keeping the window and its controls
            // readable, for example by AdvanceFilter.
            this.Hide();
        }

        /// <summary>
        /// Returns bResult instead of the window's own dialog result. OnOk sets it true only after
        /// every check passes.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        /// <summary>
        /// Enter on a check box moves focus to the next control and reports the key as handled.
        /// Every other control gets the base behaviour.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamCheckEditor)
            {
                (sender as XamCheckEditor).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// GridSearch is configured with the system object, the filter id and the v_ct00 source.
        /// AdvanceFilter depends on this setup.
        /// </summary>
        private void FrmZcgtspdvLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Zcgtspdv";
            GridSearch.tableList = "v_ct00";
        }
        private void LoadReportTemplate()
        {

            // Reads every Zcgtspdv template in [order] sequence, with the names in both languages
            // and the default flag.
            string cmd = String.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]",  "dmmaubc", "Zcgtspdv");
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(cmd));
            // With no result table the combo box keeps whatever it had before.
            if (ds.Tables.Count == 0) return;
            // Clearing the selection before swapping ItemsSource keeps the old selection from
            // carrying over to the new list.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            // V shows ten_maubc; any other language shows ten_maubc2.
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // The first row is selected, then any row whose default is "1" overrides it, and the
            // last such row wins. Example: defaults 0,1,0 select index 1. The view has no sort or
            // filter here, so view index i is table row i.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1") cboChon_mau.SelectedIndex = i;
            }
        }
      


        string m_mau_bc;
        public string Mau_bc
        {
            get { return m_mau_bc; }
            set { m_mau_bc = value; }
        }

        /// <summary>
        /// Handlers are attached only while the manager is open and are removed right after Show,
        /// so repeated clicks never stack duplicate handlers. The list is then reloaded to show
        /// templates added or renamed in the manager.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            this.manager.CommandInsert += new Manager.Command(manager_CommandInsert);
            this.manager.CommandModify += new Manager.Command(manager_CommandModify);
            this.manager.CommandExit += new Manager.Command2(manager_CommandExit);
            this.manager.Show();
            this.manager.CommandInsert -= new Manager.Command(manager_CommandInsert);
            this.manager.CommandModify -= new Manager.Command(manager_CommandModify);
            this.manager.CommandExit -= new Manager.Command2(manager_CommandExit);
            LoadReportTemplate();
        }

        void manager_CommandExit(object sender, EventArgs e)
        {
            // Groups the non-blank ma_so values in the detail grid and keeps codes that occur more
            // than once, each appended with a leading comma. Example: A, B, A gives ",A".
            DataView dr = this.manager.FormDetail.DataGrid.DataSource as DataView;

            DataTable code = dr.ToTable(false, new string[] { "ma_so" }).Copy();
            var duplicates = code.AsEnumerable().
                        Where(d => d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0).
                        GroupBy(d => d.Field<string>("ma_so")).
                        Select(g => new { ma_so = g.Key, count = g.Sum(x => 1) });
            var test1 = duplicates.Where(a => a.count > 1).Select(a => a.ma_so);

            string ds_ds = "";
            foreach (var da in test1) ds_ds += "," + da.Trim();



        }

        /// <summary>
        /// A line with a blank formula must be used in some other line's formula, and a line with a
        /// formula may only reference known codes. The first failure shows a message naming the
        /// code and returns false. An empty table passes.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable all = data;

            // CheckNorm sets a primary key on the table it receives, so it is given this copy and
            // the loaded table stays unchanged.
            DataTable copy = all.Copy();

            object value;
            object code;
            foreach (DataRow row in all.Rows)
            {
                value = row["cach_tinh"];
                code = row["ma_so"];
                if (value is DBNull || value.ToString().Trim().Length == 0)
                {
                    if (!IsInFomula(copy, code.ToString()))
                    {

                        ExMessageBox.Show(2400, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", code.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
                else
                {
                    if (!CheckNorm(copy, value.ToString(), false))
                    {
                        ExMessageBox.Show(2405, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", code.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the distinct (ma_so, cach_tinh) pairs from the manager's detail grid and hands
        /// them to ZcgtspdvF. Setting RowFilter changes the shared DataView that the grid itself
        /// displays.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView wdv = this.manager.FormDetail.DataGrid.DataSource as DataView;
                wdv.RowFilter = "ma_so NOT IS NULL";

                return wdv.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }

        }
        /// <summary>
        /// Returns true if code occurs as a substring anywhere in a non-blank formula; for example
        /// "01" is found in "101+02". The code is trimmed before the search, but the formula text
        /// is not.
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            object cach_tinh;
            foreach (DataRow row in data.Rows)
            {
                cach_tinh = row["cach_tinh"];
                if (cach_tinh is DBNull || cach_tinh.ToString().Trim().Length == 0)
                    continue;
                if (cach_tinh.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Check công thức tính
        /// </summary>
        /// <param name="norm">công thức</param>
        /// <param name="notify">hiện cửa sổ thông báo</param>
        /// <returns></returns>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            // An empty formula is accepted. The ma_so primary key makes Rows.Contains look up each
            // term by code. If the key cannot be set, for example because of duplicate or null
            // codes, the method returns true and skips the check.
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex.Message);
                return true;
            }
            // Only + and - separate terms, so "A+B-C" gives the terms A, B and C, and any other
            // character stays inside a term and must match a code exactly.
            string[] ids = norm.Split(new char[] { '+', '-' });
            for (int i = 0; i < ids.Length; i++)
            {
                if (!data.Rows.Contains(ids[i]))
                {
                    if (notify) ExMessageBox.Show(2410, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A new detail row from the manager is edited in Add mode.
        /// </summary>
        void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);
        }

        /// <summary>
        /// An existing detail row is edited in Edit mode.
        /// </summary>
        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            // This snapshot is restored when an edit is cancelled.
            object[] backup = drv.Row.ItemArray;
            // The title starts with the active template's first cell in V and its second cell
            // otherwise, then adds file_maubc and the action word.
            string title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value).ToString().Trim();
            if (StartupBase.M_LAN != "V") title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value).ToString().Trim();
            title += " - " + ((((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem) as DataRowView)["file_maubc"].ToString().Trim());

            if (mode == ActionTask.Edit)
                title += StartupBase.M_LAN == "V" ? " - Sửa" : " - Edit";
            else
            {
                title += StartupBase.M_LAN == "V" ? " - Thêm" : " - New";
                // In Add mode an active detail record is copied into the new row while the row's
                // own id is kept. Without one, the row is only tied to the template through
                // mau_bc.
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    object id = drv.Row["id"];
                    drv.Row.ItemArray = ((manager.FormDetail.ActiveRecord.DataItem) as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;

                }
                else
                    drv.Row["mau_bc"] = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells["file_maubc"].Value;
            }
            // Clone copies only the schema. The editor therefore works on a detached one-row
            // table, and drv changes only when the result is copied back.
            DataTable source = drv.Row.Table.Clone();

            source.Rows.Add(drv.Row.ItemArray);

            ZcgtspdvF f = new ZcgtspdvF();
            f.DisplayLanguage = this.DisplayLanguage;
            f.DataContext = source;
            f.BindingSysObj = this.BindingSysObj;
            f.Title = SysFunc.Cat_Dau(title);
            f.Mode = mode;
            f.ReportDataTemplate = ReportDataTemplate;
            // ZcgtspdvF calls CheckCode through this delegate to ask whether a code already
            // exists.
            f.CodeIsExisted = new ZcgtspdvF.ValidateCode(CheckCode);
            SysFunc.LoadIcon(f);

            // On cancel an added row is deleted and an edited row gets its snapshot back. On OK
            // the editor's values replace drv's values.
            if (!f.ShowDialog())
            {
                if (mode == ActionTask.Add)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                {
                    drv.Row.ItemArray = backup;
                }
            }
            else
            {
                drv.Row.ItemArray = source.Rows[0].ItemArray;
            }
        }
        /// <summary>
        /// Returns a condition that is true for every row.
        /// </summary>
        public string Getcondition()
        {

            String Cod = " 1 = 1 ";

            return Cod;
        }
      


        private bool CheckCode(string ma_so)
        {
            // A blank code counts as not existing.
            if (ma_so.Trim() == "") return false;
        
            DataView dr = this.manager.FormDetail.DataGrid.DataSource as DataView;
            DataRow[] result = dr.Table.Select(string.Format("ma_so = '{0}'", ma_so));

            return false;
        }

        /// <summary>
        /// Shows the resolved project name, ten_vv in V and ten_vv2 otherwise. The label is cleared
        /// when the box is empty or the code did not resolve.
        /// </summary>
        private void txtMaVV_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(txtMaVV.Text.Trim()) && txtMaVV.RowResult!=null)
        {
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                lblTenMaVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
            }
            else
            {
                lblTenMaVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }
        }
        else
            lblTenMaVV.Text = "";

    }

    /// <summary>
    /// Remembers the activated record for the F3, F4 and F8 handlers.
    /// </summary>
    private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
    {
        DataRec = e.Record as DataRecord;

    }
    private void EditTk()
    {
        string Cmdstr = "SELECT id,Rtrim(tk) as tk,ten_tk,ten_tk2 FROM TKCP";
        // Cleared so that a record from a previous browse session is never acted on.
        DataRec = null;
        DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(Cmdstr));
        if (ds == null || ds.Tables.Count == 0) return;
        tbMau = ds.Tables[0].Copy();
        System.Data.DataView view = tbMau.DefaultView;
        // Column spec for FormBrowse. The non-V layout lists ten_tk2 before ten_tk under English
        // headers.
        string cols = "id:0:IV;tk:H=Tài khoản:130;ten_tk:H=Tên Tài khoản:250;ten_tk2:H=Tên 2:250";
        if (StartupBase.M_LAN != "V")
            cols = "id:0:IV;tk:H=Account:130;ten_tk2:H=Account name:250;ten_tk:H=Name 2:250";
        FormBrowse oBrowse = new FormBrowse(StartupBase.SysObj, view, cols);
        oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
        oBrowse.frmBrw.Title = "Sua tai khoan chi phi";
        object oToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
        if (oToolBar != null)
        {
            ToolBar toolbar = oToolBar as ToolBar;
            ToolBarButton button = new ToolBarButton();
            button.BorderBrush = Brushes.Transparent;
            button.Name = "btnF4";
            button.Text = "Thêm mới";
            button.ToolTip = "F4";
            button.ImagePath = "Images\\AddNew.png";
            button.Click += NewButton_Click;
            // The two new buttons are inserted at positions 1 and 3. The indexes 0, 4 and 5
            // collapsed below refer to the toolbar after these inserts.
            toolbar.Items.Insert(1, button);


            ToolBarButton button1 = new ToolBarButton();
            button1.BorderBrush = Brushes.Transparent;
            button1.Name = "btnF8";
            button1.Text = "Xóa";
            button1.ToolTip = "F8";
            button1.ImagePath = "Images\\Delete.png";
            button1.Click += DeleteButton_Click;
            toolbar.Items.Insert(3, button1);

          
            (toolbar.Items[0] as ToolBarButton).Visibility = Visibility.Collapsed;
            (toolbar.Items[4] as ToolBarButton).Visibility = Visibility.Collapsed;
            (toolbar.Items[5] as ToolBarButton).Visibility = Visibility.Collapsed;


        }
        if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = "Edit account";
        // F3 edits, F4 adds and F8 deletes, through the same handlers as the toolbar buttons.
        oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
        oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
        oBrowse.F8 += new FormBrowse.GridKeyUp_F8(oBrowse_F8);
        oBrowse.frmBrw.LanguageID = "ZcgtspdvEdit";
        
        oBrowse.ShowDialog();


    }

    /// <summary>
    /// F8 runs the delete button handler with no event data.
    /// </summary>
    private void oBrowse_F8(object sender, EventArgs e)
    {
        DeleteButton_Click(sender, null);
    }

    /// <summary>
    /// F4 runs the new button handler with no event data.
    /// </summary>
    private void oBrowse_F4(object sender, EventArgs e)
    {
        NewButton_Click(sender, null);
    }
    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataRec == null) return;
        if (ExMessageBox.Show(18, StartupBase.SysObj, "Có chắc muốn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
            return;

        // The index is read before the SQL delete, then used to remove the same position from
        // tbMau's view.
        int row_position = DataRec.Index;

        // Deletes every TKCP row whose trimmed tk equals the record's trimmed tk.
        DeleteData(DataRec);

        tbMau.DefaultView.Delete(row_position);
    }

    private void NewButton_Click(object sender, RoutedEventArgs e)
    {
        AccountSelectForm frm = new AccountSelectForm();
        frm.DisplayLanguage = this.DisplayLanguage;
        DataRow row = tbMau.NewRow();
        // Temporary id; InsertData replaces it with the id assigned by the database.
        row["id"] = tbMau.Rows.Count + 1;
        // The new row is prefilled from the activated record, when one has been activated.
        if (DataRec != null)
        {
            row["tk"] = DataRec.Cells["tk"].Value;
            row["ten_tk"] = DataRec.Cells["ten_tk"].Value;
            row["ten_tk2"] = DataRec.Cells["ten_tk2"].Value;
        }

        // The form edits a detached row. If it is not confirmed, the row is never added and is
        // simply dropped.
        frm.DataContext = row;
        frm.BindingSysObj = this.BindingSysObj;
        frm.Title = "Them tai khoan";
        SysFunc.LoadIcon(frm);
        frm.ShowDialog();

        if (frm.OnEdit)
        {
            tbMau.Rows.Add(row);
            // The row joins tbMau first, then InsertData runs at Background priority and swaps the
            // temporary id for the database id.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                InsertData(row);
            }));



        }
    }

    private void oBrowse_F3(object sender, EventArgs e)
    {
        if (DataRec == null) return;
        AccountSelectForm frm = new AccountSelectForm(ActionTask.Edit);
        frm.DisplayLanguage = this.DisplayLanguage;
        DataTable newTbLoc = tbMau.Copy();
        DataRow dr = tbMau.NewRow();
        // Single quotes are doubled so the value stays a valid RowFilter literal; for example 12'3
        // becomes '12''3'. If no row matches, nothing is opened.
        newTbLoc.DefaultView.RowFilter = " tk = '" + DataRec.Cells["tk"].Value.ToString().Trim().Replace("'", "''") + "'";
        if (newTbLoc.DefaultView.Count <= 0) return;
        dr["tk"] = newTbLoc.DefaultView[0]["tk"];
        dr["ten_tk"] = newTbLoc.DefaultView[0]["ten_tk"];
        dr["ten_tk2"] = newTbLoc.DefaultView[0]["ten_tk2"];
        // Edits a detached copy, so cancelling leaves both the grid and tbMau untouched.
        frm.DataContext = dr;
        frm.BindingSysObj = this.BindingSysObj;
        frm.Title = "Sua tai khoan";
        SysFunc.LoadIcon(frm);
        frm.ShowDialog();

        if (frm.OnEdit)
        {
            DataRec.Cells["tk"].Value = dr["tk"];
            DataRec.Cells["ten_tk"].Value = dr["ten_tk"];
            DataRec.Cells["ten_tk2"].Value = dr["ten_tk2"];
            // Update commits the cell values to the underlying tbMau row. UpdateData then writes
            // every non-deleted row of tbMau, not just the edited one.
            DataRec.Update();



            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)(() =>
            {
                UpdateData(tbMau);

            }));
        }
    }




    private void UpdateData(DataTable data)
    {
        string format = "UPDATE TKCP SET tk=@tk{0}, ten_tk = @ten_tk{0}, ten_tk2 = @ten_tk2{0} WHERE id = @id{0}\n";
        string query = "";
        SqlCommand command = new SqlCommand();
        int index = 0;
        foreach (DataRow dr in data.Rows)
        {
            if (dr.RowState == DataRowState.Deleted) continue;
            query += string.Format(format, index);
            command.Parameters.AddWithValue("@tk" + index, dr["tk"]);
            command.Parameters.AddWithValue("@ten_tk" + index, dr["ten_tk"]);
            command.Parameters.AddWithValue("@ten_tk2" + index, dr["ten_tk2"]);
            command.Parameters.AddWithValue("@id" + index, dr["id"]);
            index++;
        }
        System.Diagnostics.Debug.WriteLine(query);
        if (query != "")
        {
            command.CommandText = query;
            StartupBase.SysObj.ExcuteNonQuery(command);
        }
    }
    private void InsertData(DataRow row)
    {
        // SCOPE_IDENTITY in the same batch returns the identity created by this INSERT.
        string format = "INSERT INTO TKCP(tk,ten_tk,ten_tk2)values (@tk,@ten_tk,@ten_tk2); SELECT SCOPE_IDENTITY() AS id";
        string query = format;
        SqlCommand command = new SqlCommand(query);
        command.Parameters.AddWithValue("@tk", row["tk"]);
        command.Parameters.AddWithValue("@ten_tk", row["ten_tk"]);
        command.Parameters.AddWithValue("@ten_tk2", row["ten_tk2"]);
        System.Diagnostics.Debug.WriteLine(query);
        if (query != "")
        {
            DataSet ds = StartupBase.SysObj.ExcuteReader(command);
            // The temporary id is kept when no id comes back or the id is DBNull.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !(ds.Tables[0].Rows[0]["id"] is DBNull))
                row["id"] = ds.Tables[0].Rows[0]["id"];
        }
    }
    private void DeleteData(DataRecord record)
    {
        // RTRIM on the stored value and Trim on the parameter make trailing spaces on either side
        // irrelevant to the match.
        string format = "DELETE TKCP WHERE Rtrim(tk) = @tk";
        string query = format;
        SqlCommand command = new SqlCommand(query);
        command.Parameters.AddWithValue("@tk", record.Cells["tk"].Value.ToString().Trim());
        System.Diagnostics.Debug.WriteLine(query);
        if (query != "") StartupBase.SysObj.ExcuteNonQuery(command);
    }
    private void FrmZcgtspdvLoc_PreviewKeyDown(object sender, KeyEventArgs e)
    {

    }

    private void FrmZcgtspdvLoc_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Only a bare F3 opens the account editor; F3 with Ctrl, Shift or Alt is ignored.
        if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3) EditTk();
    }
    }
   
}
