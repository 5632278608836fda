/*
 * Edits one detail row of the pricing-function setup for the period held in StartUp.filterInfo.
 * The constructor picks a record from the shared browse grid, and Form_Loaded binds that row, a
 * detached copy of it, or nothing (for Add) as DataContext. _confirmGridview_OnOk then updates or
 * inserts the row in [cosxlsx-dmtgthct] and mirrors the result into the bound row or into
 * StartUp.dsTGTH. Choosing a function in cbo_function first resets every dependent field, then
 * applies that function's property_values string, which can enable fields, make them required or
 * preset them. The constructor reads StartUp.oBrowse and StartUp.lstFunctionInfo, so both must be
 * ready before the form is created.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using LorlaNor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using COSXLSX.TGTTH;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using SmDefine;
using System.Reflection;
using System.ComponentModel;

namespace COSXLSX.TGTTH
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : DalnoLio.Form
    {
        /// <summary>
        /// The browse grid record this form edits, views or copies. It stays null in Add when
        /// the grid is empty.
        /// </summary>
        public DataRecord currRecord { get; set; }
        /// <summary>
        /// XAML resource whose IsEditMode flag is set through EnableEditMode and read by
        /// txtStt_LostFocus.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Each ...Enable and ...AllowEmpty object is a XAML resource loaded in the constructor.
        /// cbo_function_SelectedItemChanged resets all of them to disabled and allowed-empty, and
        /// the chosen function's property_values can then change their Value.
        /// </summary>
        private CodeValueBindingObject MaGdAllowEmpty;
        private CodeValueBindingObject MaGdEnable;
        private CodeValueBindingObject MaytcpAllowEmpty;
        private CodeValueBindingObject MaytcpEnable;
        private CodeValueBindingObject MakhoAllowEmpty;
        private CodeValueBindingObject MakhoEnable;
        private CodeValueBindingObject TkvtAllowEmpty;
        private CodeValueBindingObject TkvtEnable;
        private CodeValueBindingObject HtclEnable;
        private CodeValueBindingObject TkhtclAllowEmpty;
        private CodeValueBindingObject TkhtclEnable;
        private CodeValueBindingObject NgayGiaPxEnable;
        private CodeValueBindingObject MaQsPxAllowEmpty;
        private CodeValueBindingObject MaQsPxEnable;
        private CodeValueBindingObject SoctpxEnable;

        /// <summary>
        /// Resolves the binding resources by key, chooses the record to work on, and fills
        /// cbo_function with one item per entry of StartUp.lstFunctionInfo. Any key missing from
        /// the XAML resources makes FindResource throw here.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            MaGdAllowEmpty = (CodeValueBindingObject)FindResource("MaGdAllowEmpty");
            MaGdEnable = (CodeValueBindingObject)FindResource("MaGdEnable");
            MaytcpAllowEmpty = (CodeValueBindingObject)FindResource("MaytcpAllowEmpty");
            MaytcpEnable = (CodeValueBindingObject)FindResource("MaytcpEnable");
            TkvtAllowEmpty = (CodeValueBindingObject)FindResource("TkvtAllowEmpty");
            TkvtEnable = (CodeValueBindingObject)FindResource("TkvtEnable");
            MakhoAllowEmpty = (CodeValueBindingObject)FindResource("MakhoAllowEmpty");
            MakhoEnable = (CodeValueBindingObject)FindResource("MakhoEnable");
            HtclEnable = (CodeValueBindingObject)FindResource("HtclEnable");
            TkhtclAllowEmpty = (CodeValueBindingObject)FindResource("TkhtclAllowEmpty");
            TkhtclEnable = (CodeValueBindingObject)FindResource("TkhtclEnable");
            NgayGiaPxEnable = (CodeValueBindingObject)FindResource("NgayGiaPxEnable");
            MaQsPxAllowEmpty = (CodeValueBindingObject)FindResource("MaQsPxAllowEmpty");
            MaQsPxEnable = (CodeValueBindingObject)FindResource("MaQsPxEnable");
            SoctpxEnable = (CodeValueBindingObject)FindResource("SoctpxEnable");

            // A valid active record (Index not -1) is used directly. Otherwise the first grid
            // record is taken and made active. When the grid has no records, currRecord stays
            // null, which only Add can handle.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                currRecord = StartUp.oBrowse.ActiveRecord as DataRecord;
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }

            }

            // In View the form starts as not cancelled, so closing it counts as a normal close. In
            // every other mode it stays cancelled until a save succeeds.
            IsCancel = StartUp.currActionTask != SmDefine.ActionTask.View;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                _confirmGridview.ButtonType = 1;
            // Each combo item shows both function names and carries the whole FunctionInfo as its
            // Value. The selection handler and OnOk read that Value back.
            Infragistics.Windows.Editors.ComboBoxItemsProvider cboItemProvider = new Infragistics.Windows.Editors.ComboBoxItemsProvider();
            foreach (FunctionInfo item in StartUp.lstFunctionInfo)
            {
                cboItemProvider.Items.Add(new ExComboBoxDataItem() { DisplayText = item.ten_tinh_gia, DisplayText2 = item.ten_tinh_gia2, Value = item });
            }
            cbo_function.ItemsProvider = cboItemProvider;
            IsCancel = StartUp.currActionTask != SmDefine.ActionTask.View;
            if (StartUp.currActionTask != SmDefine.ActionTask.View)
                txtStt.Focus();
        }

        /// <summary>
        /// Fills the form according to StartUp.currActionTask. Add selects the first function. Edit
        /// and View bind the grid row itself. Copy binds a detached copy that has a fresh stt. Any
        /// exception is shown as a plain message box.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView row = null;
            try
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // Selecting index 0 changes the selection, so the dependent fields are
                        // reset and set up for the first function. This throws if lstFunctionInfo
                        // is empty.
                        cbo_function.SelectedIndex = 0;
                        // Focus is queued at Background priority so that it runs after the form
                        // has finished loading and rendering.
                        Dispatcher.BeginInvoke(new Action(delegate
                        {
                            txtStt.Focus();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    case SmDefine.ActionTask.Edit:
                    case SmDefine.ActionTask.View:
                        {
                            // A null record or a non-data record (such as a group row) leaves the
                            // form unbound and empty.
                            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                row = currRecord.DataItem as DataRowView;
                                // Function codes are compared after trimming both sides. When no
                                // function matches the row's ma_tinh_gia, the combo keeps whatever
                                // it had, and the row is still bound.
                                var cboFunc = StartUp.lstFunctionInfo.Where(x => x.ma_tinh_gia.Trim().Equals(row["ma_tinh_gia"].ToString().Trim())).FirstOrDefault();
                                if (cboFunc != null)
                                {
                                    ExComboBoxDataItem itemSet = cbo_function.ItemsProvider.Items.Cast<ExComboBoxDataItem>().Where(x => ((FunctionInfo)x.Value).ma_tinh_gia.Trim().Equals(row["ma_tinh_gia"].ToString().Trim())).FirstOrDefault();
                                    // cbo_function_SelectedItemChanged clears every dependent text
                                    // box when the selection changes, so the function is chosen
                                    // before the row is made DataContext.
                                    cbo_function.SelectedItem = itemSet;
                                }
                                DataContext = row;
                                // Runs after the bindings have filled the text boxes, then calls
                                // the warehouse and account handlers directly so that their name
                                // labels show. Those handlers ignore their sender and args, so
                                // passing null is allowed.
                                Dispatcher.BeginInvoke(new Action(delegate
                                {
                                    if (!string.IsNullOrEmpty(txtMa_kho.Text.Trim())) txtMa_kho_PreviewLostFocus(null, null);
                                    if (!string.IsNullOrEmpty(txtTk_vt.Text.Trim())) txtTk_vt_PreviewLostFocus(null, null);
                                }), System.Windows.Threading.DispatcherPriority.Background);
                                txtStt.Focus();
                            }
                        }
                        break;
                    case SmDefine.ActionTask.Copy:
                        {
                            if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                            {
                                row = currRecord.DataItem as DataRowView;
                                // Clone copies only the table schema, so the new row belongs to a
                                // separate, empty table. Editing it never touches the grid's row,
                                // and Cancel leaves the grid unchanged.
                                DataRowView newRow = row.DataView.Table.Clone().DefaultView.AddNew();
                                // Copies every column value, stt_rec0 included. On save, the
                                // Add/Copy branch builds a new stt_rec0 anyway.
                                newRow.Row.ItemArray = row.Row.ItemArray;
                                var cboFunc = StartUp.lstFunctionInfo.Where(x => x.ma_tinh_gia.Trim().Equals(row["ma_tinh_gia"].ToString().Trim())).FirstOrDefault();
                                if (cboFunc != null)
                                {
                                    ExComboBoxDataItem itemSet = cbo_function.ItemsProvider.Items.Cast<ExComboBoxDataItem>().Where(x => ((FunctionInfo)x.Value).ma_tinh_gia.Trim().Equals(row["ma_tinh_gia"].ToString().Trim())).FirstOrDefault();
                                    cbo_function.SelectedItem = itemSet;
                                }
                                // Only stt is replaced with a fresh number, so that the copy does
                                // not fail the duplicate-stt check on save.
                                newRow["stt"] = StartUp.GetNewStt();
                                DataContext = newRow;
                                Dispatcher.BeginInvoke(new Action(delegate
                                {
                                    if (!string.IsNullOrEmpty(txtMa_kho.Text.Trim())) txtMa_kho_PreviewLostFocus(null, null);
                                    if (!string.IsNullOrEmpty(txtTk_vt.Text.Trim())) txtTk_vt_PreviewLostFocus(null, null);
                                }), System.Windows.Threading.DispatcherPriority.Background);
                                txtStt.Focus();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the shared edit-mode flag. While it is true, txtStt_LostFocus reverts an empty or
        /// zero stt to its old value.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// The only validation is for the price-difference posting account: a non-empty account
        /// that the lookup control rejects blocks the save and takes focus back. An empty account
        /// passes.
        /// </summary>
        private bool CheckValid()
        {
            if (!string.IsNullOrEmpty(txtTk_ht_cl.Text.Trim()) && !txtTk_ht_cl.CheckLostFocus())
            {
                ExMessageBox.Show(20801, "Tài khoản ngầm định hạch toán chênh lệch giá tồn kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_ht_cl.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the form according to StartUp.currActionTask. Edit runs an UPDATE keyed by stt_rec
        /// and stt_rec0. Add and Copy run an INSERT and may also create the header row. After a
        /// save attempt that reaches the database, the form closes with IsCancel false, whether or
        /// not any row was affected. Errors are shown as a message box and leave the form open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }
            try
            {
                // When validation fails the method returns without closing, and the user stays on
                // the form to correct it.
                if (!CheckValid()) return;
                DataRowView views = null;
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Edit:
                        // Edit assumes currRecord is set. Its bound row is the target of the
                        // in-memory update below.
                        views = currRecord.DataItem as DataRowView;
                        // A duplicate stt is rejected only when the stt was changed. For example,
                        // a row with stt 5 saved again as 5 finds itself and passes. Changing it
                        // to 7 while another row in the same period already has 7 is refused.
                        if (CheckExistsStt(txtStt.Text.Trim()) && views["stt"].ToString() != txtStt.Value.ToString())
                        {
                            ExMessageBox.Show(1900, "Trùng Stt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtStt.Focus();
                            return;
                        }

                        string strSql0 = "UPDATE [cosxlsx-dmtgthct] SET stt = @stt, ma_tinh_gia = @ma_tinh_gia, ma_gd = @ma_gd, ma_ytcp = @ma_ytcp, ma_kho = @ma_kho, tk_vt = @tk_vt, ht_cl = @ht_cl, tk_ht_cl = @tk_ht_cl, ngay_gia_px = @ngay_gia_px, ma_qs = @ma_qs, so_ct = @so_ct, [date] = @date, [time] = @time, [user_id] = @user_id WHERE stt_rec = @stt_rec AND stt_rec0 = @stt_rec0";
                        SqlCommand oSqlCommand0 = new SqlCommand();
                        oSqlCommand0.CommandText = strSql0;
                        // The text is given to an Int parameter, so a non-numeric stt fails when
                        // the command runs and ends in the catch block.
                        oSqlCommand0.Parameters.Add("@stt", SqlDbType.Int).Value = txtStt.Text.Trim();
                        // The function code is taken from the selected combo item, not from the
                        // bound row, so the update follows what the user picked.
                        var function0 = (cbo_function.SelectedItem as ExComboBoxDataItem).Value as FunctionInfo;
                        oSqlCommand0.Parameters.Add("@ma_tinh_gia", SqlDbType.VarChar).Value = function0.ma_tinh_gia;
                        oSqlCommand0.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = txtMa_gd.Text.Trim();
                        oSqlCommand0.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMa_ytcp.Text.Trim();
                        oSqlCommand0.Parameters.Add("@ma_kho", SqlDbType.Char).Value = txtMa_kho.Text.Trim();
                        oSqlCommand0.Parameters.Add("@tk_vt", SqlDbType.Char).Value = txtTk_vt.Text.Trim();
                        oSqlCommand0.Parameters.Add("@ht_cl", SqlDbType.VarChar).Value = txtHt_cl.Text.Trim();
                        oSqlCommand0.Parameters.Add("@tk_ht_cl", SqlDbType.Char).Value = txtTk_ht_cl.Text.Trim();
                        // A blank release-price date is stored as NULL rather than as a default
                        // date.
                        if (string.IsNullOrEmpty(txtNgay_gia_px.Text.Trim()))
                            oSqlCommand0.Parameters.Add("@ngay_gia_px", SqlDbType.SmallDateTime).Value = DBNull.Value;
                        else
                            oSqlCommand0.Parameters.Add("@ngay_gia_px", SqlDbType.SmallDateTime).Value = txtNgay_gia_px.dValue.Date;
                        oSqlCommand0.Parameters.Add("@ma_qs", SqlDbType.Char).Value = txtMa_qs_px.Text.Trim();
                        oSqlCommand0.Parameters.Add("@so_ct", SqlDbType.Char).Value = txtso_ct_px.Text.Trim();
                        // One timestamp string is captured so that the database and the in-memory
                        // row get the same time value.
                        string time0 = DateTime.Now.ToString("HH:mm:ss");
                        oSqlCommand0.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        oSqlCommand0.Parameters.Add("@time", SqlDbType.Char).Value = time0;
                        oSqlCommand0.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        oSqlCommand0.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUp.filterInfo.Stt_rec;
                        // The row is identified by the period's stt_rec from the filter plus the
                        // row's own stt_rec0.
                        oSqlCommand0.Parameters.Add("@stt_rec0", SqlDbType.VarChar).Value = views["stt_rec0"].ToString().Trim();
                        // The bound row is updated only when the UPDATE reports affected rows. If
                        // nothing matched, the grid row keeps its old values, and the form still
                        // closes.
                        if (Sql.ExcuteNonQuery(oSqlCommand0) > 0)
                        {
                            views["stt"] = txtStt.Text.Trim();
                            views["ma_tinh_gia"] = function0.ma_tinh_gia;
                            views["ma_gd"] = txtMa_gd.Text.Trim();
                            views["ma_ytcp"] = txtMa_ytcp.Text.Trim();
                            views["ma_kho"] = txtMa_kho.Text.Trim();
                            views["tk_vt"] = txtTk_vt.Text.Trim();
                            views["ht_cl"] = txtHt_cl.Text.Trim();
                            views["tk_ht_cl"] = txtTk_ht_cl.Text.Trim();
                            // A blank date leaves the row's existing ngay_gia_px value unchanged,
                            // while the database row gets NULL.
                            if (!string.IsNullOrEmpty(txtNgay_gia_px.Text.Trim()))
                                views["ngay_gia_px"] = txtNgay_gia_px.dValue.Date;
                            views["ma_qs"] = txtMa_qs_px.Text.Trim();
                            views["so_ct"] = txtso_ct_px.Text.Trim();
                            views["date"] = DateTime.Now.Date;
                            views["time"] = time0;
                            views["user_id"] = StartUp.M_User_Id.ToString();
                            // Display columns such as names, file, class, method and parameter are
                            // copied from the chosen FunctionInfo, so the grid shows the new
                            // function without reloading.
                            views["ten_tinh_gia"] = function0.ten_tinh_gia;
                            views["ten_tinh_gia2"] = function0.ten_tinh_gia2;
                            views["file_name"] = function0.file_name;
                            views["class_name"] = function0.class_name;
                            views["method"] = function0.method;
                            views["parameter"] = function0.parameter;
                            // The user name comes from the first row of the system user info
                            // table.
                            views["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        }

                        this.IsCancel = false;
                        this.Close();
                        break;
                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Copy:
                        // Add and Copy refuse any stt already used in the same year, period and
                        // unit, with no exception for the current row.
                        if (CheckExistsStt(txtStt.Text.Trim()))
                        {
                            ExMessageBox.Show(1900, "Trùng Stt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtStt.Focus();
                            return;
                        }

                        string strSql = "INSERT INTO [cosxlsx-dmtgthct](stt_rec,stt_rec0,stt,ma_tinh_gia,ma_gd,ma_ytcp,ma_kho,tk_vt,ht_cl,tk_ht_cl,ngay_gia_px,ma_qs,so_ct, date0, time0, user_id0,[date],[time],[user_id], trang_thai)";
                        strSql += " VALUES(@stt_rec, @stt_rec0, @stt, @ma_tinh_gia, @ma_gd, @ma_ytcp, @ma_kho, @tk_vt,@ht_cl, @tk_ht_cl, @ngay_gia_px, @ma_qs, @so_ct, @date0, @time0, @user_id0, @date,@time, @user_id, @trang_thai)";
                        SqlCommand oSqlCommand = new SqlCommand(strSql);
                        oSqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUp.filterInfo.Stt_rec;
                        // A new stt_rec0 is computed from the database just before the insert. See
                        // GetNewStt_rec0 for how it is numbered.
                        string stt_rec0 = GetNewStt_rec0();
                        oSqlCommand.Parameters.Add("@stt_rec0", SqlDbType.VarChar).Value = stt_rec0;
                        oSqlCommand.Parameters.Add("@stt", SqlDbType.Int).Value = txtStt.Text.Trim();
                        var function = (cbo_function.SelectedItem as ExComboBoxDataItem).Value as FunctionInfo;
                        oSqlCommand.Parameters.Add("@ma_tinh_gia", SqlDbType.VarChar).Value = function.ma_tinh_gia;
                        oSqlCommand.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = txtMa_gd.Text.Trim();
                        oSqlCommand.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = txtMa_ytcp.Text.Trim();
                        oSqlCommand.Parameters.Add("@ma_kho", SqlDbType.Char).Value = txtMa_kho.Text.Trim();
                        oSqlCommand.Parameters.Add("@tk_vt", SqlDbType.Char).Value = txtTk_vt.Text.Trim();
                        oSqlCommand.Parameters.Add("@ht_cl", SqlDbType.VarChar).Value = txtHt_cl.Text.Trim();
                        oSqlCommand.Parameters.Add("@tk_ht_cl", SqlDbType.Char).Value = txtTk_ht_cl.Text.Trim();
                        if (string.IsNullOrEmpty(txtNgay_gia_px.Text.Trim()))
                            oSqlCommand.Parameters.Add("@ngay_gia_px", SqlDbType.SmallDateTime).Value = DBNull.Value;
                        else
                            oSqlCommand.Parameters.Add("@ngay_gia_px", SqlDbType.SmallDateTime).Value = txtNgay_gia_px.dValue.Date;
                        oSqlCommand.Parameters.Add("@ma_qs", SqlDbType.Char).Value = txtMa_qs_px.Text.Trim();
                        oSqlCommand.Parameters.Add("@so_ct", SqlDbType.Char).Value = txtso_ct_px.Text.Trim();
                        string time00 = DateTime.Now.ToString("HH:mm:ss");
                        oSqlCommand.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        oSqlCommand.Parameters.Add("@time0", SqlDbType.Char).Value = time00;
                        oSqlCommand.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        oSqlCommand.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        oSqlCommand.Parameters.Add("@time", SqlDbType.Char).Value = time00;
                        oSqlCommand.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        // The status is stored as an empty string, while the in-memory row below
                        // gets display texts for both languages.
                        oSqlCommand.Parameters.Add("@trang_thai", SqlDbType.NVarChar).Value = string.Empty;
                        if (Sql.ExcuteNonQuery(oSqlCommand) > 0)
                        {
                            // An empty local header table means this may be the period's first
                            // detail row, so the header may be missing in the database too.
                            if (StartUp.dsTGTH.Tables["TablePH"].Rows.Count == 0)
                            {
                                // IF NOT EXISTS keeps the header unique per stt_rec when it
                                // already exists in the database even though the local table is
                                // empty. In that case no row is inserted and nothing is added
                                // locally.
                                string strSql00 = "IF NOT EXISTS (SELECT 1 FROM [cosxlsx-dmtgthph] WHERE stt_rec = @stt_rec) INSERT INTO [cosxlsx-dmtgthph](nam,thang,stt_rec,ma_dvcs,date0,time0,user_id0,[date],[time],[user_id]) VALUES(@nam,@thang,@stt_rec,@ma_dvcs,@date0,@time0,@user_id0,@date,@time,@user_id)";
                                SqlCommand oSqlCommand00 = new SqlCommand(strSql00);
                                oSqlCommand00.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.filterInfo.Nam;
                                oSqlCommand00.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.filterInfo.Ky;
                                oSqlCommand00.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUp.filterInfo.Stt_rec;
                                oSqlCommand00.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.filterInfo.Ma_dvcs;
                                oSqlCommand00.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                oSqlCommand00.Parameters.Add("@time0", SqlDbType.Char).Value = time00;
                                oSqlCommand00.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                oSqlCommand00.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                oSqlCommand00.Parameters.Add("@time", SqlDbType.Char).Value = time00;
                                oSqlCommand00.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // The local header row is added only when the conditional insert
                                // actually wrote a row.
                                if (Sql.ExcuteNonQuery(oSqlCommand00) > 0)
                                {
                                    DataRow newRowPh = StartUp.dsTGTH.Tables["TablePH"].NewRow();
                                    newRowPh["nam"] = StartUp.filterInfo.Nam;
                                    newRowPh["thang"] = StartUp.filterInfo.Ky;
                                    newRowPh["stt_rec"] = StartUp.filterInfo.Stt_rec;
                                    newRowPh["ma_dvcs"] = StartUp.filterInfo.Ma_dvcs;
                                    newRowPh["date0"] = DateTime.Now.Date;
                                    newRowPh["time0"] = time00;
                                    newRowPh["user_id0"] = StartUp.M_User_Id.ToString();
                                    newRowPh["date"] = DateTime.Now.Date;
                                    newRowPh["time"] = time00;
                                    newRowPh["user_id"] = StartUp.M_User_Id.ToString();
                                    StartUp.dsTGTH.Tables["TablePH"].Rows.Add(newRowPh);
                                    // AcceptChanges marks the new header row as unchanged, so it
                                    // matches the database and is not treated as a pending change.
                                    StartUp.dsTGTH.Tables["TablePH"].AcceptChanges();
                                }
                            }

                            // Builds the detail row for the browse grid's data table, with tag
                            // false so that it starts unselected.
                            DataRow newRowCt = StartUp.dsTGTH.Tables["TableCt"].NewRow();
                            newRowCt["stt_rec"] = StartUp.filterInfo.Stt_rec;
                            newRowCt["stt_rec0"] = stt_rec0;
                            newRowCt["tag"] = false;
                            newRowCt["stt"] = txtStt.Text.Trim();
                            newRowCt["ma_tinh_gia"] = function.ma_tinh_gia;
                            newRowCt["ma_gd"] = txtMa_gd.Text.Trim();
                            newRowCt["ma_ytcp"] = txtMa_ytcp.Text.Trim();
                            newRowCt["ma_kho"] = txtMa_kho.Text.Trim();
                            newRowCt["tk_vt"] = txtTk_vt.Text.Trim();
                            newRowCt["ht_cl"] = txtHt_cl.Text.Trim();
                            newRowCt["tk_ht_cl"] = txtTk_ht_cl.Text.Trim();
                            if (!string.IsNullOrEmpty(txtNgay_gia_px.Text.Trim()))
                                newRowCt["ngay_gia_px"] = txtNgay_gia_px.dValue.Date;
                            newRowCt["ma_qs"] = txtMa_qs_px.Text.Trim();
                            newRowCt["so_ct"] = txtso_ct_px.Text.Trim();
                            newRowCt["date0"] = DateTime.Now.Date;
                            newRowCt["time0"] = time00;
                            newRowCt["user_id0"] = StartUp.M_User_Id.ToString();
                            newRowCt["date"] = DateTime.Now.Date;
                            newRowCt["time"] = time00;
                            newRowCt["user_id"] = StartUp.M_User_Id.ToString();
                            newRowCt["trang_thai"] = "Chưa thực hiện";
                            newRowCt["trang_thai2"] = "Unfulfilled";
                            newRowCt["ten_tinh_gia"] = function.ten_tinh_gia;
                            newRowCt["ten_tinh_gia2"] = function.ten_tinh_gia2;
                            newRowCt["file_name"] = function.file_name;
                            newRowCt["class_name"] = function.class_name;
                            newRowCt["method"] = function.method;
                            newRowCt["parameter"] = function.parameter;
                            newRowCt["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            newRowCt["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            StartUp.dsTGTH.Tables["TableCT"].Rows.Add(newRowCt);
                            // Queued at Background priority so that the grid has taken in the new
                            // row before it is made the active item.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                            {
                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = newRowCt;
                            });
                        }
                        this.IsCancel = false;
                        this.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the next stt_rec0 as one more than the highest existing value, counted over all
        /// detail rows whose header matches the filter's year, period and unit. The number is
        /// formatted with StartUp.M_FORMAT_stt_rec0. For example, a current maximum of 12 gives 13
        /// before formatting, and a period with no rows gives ISNULL 0, so 1. An empty string is
        /// returned only when the query yields no table or no rows.
        /// </summary>
        private string GetNewStt_rec0()
        {
            // Because the WHERE clause tests columns of b, rows without a header are filtered out,
            // so the LEFT JOIN acts like an inner join here.
            SqlCommand oSqlCommand = new SqlCommand(@"SELECT ISNULL(CAST(MAX(stt_rec0) AS INT),0) AS stt_rec0 FROM [cosxlsx-dmtgthct] a 
                LEFT JOIN [cosxlsx-dmtgthph] b ON b.stt_rec = a.stt_rec
                WHERE b.nam = @nam AND b.thang = @thang AND b.ma_dvcs = @ma_dvcs");
            oSqlCommand.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.filterInfo.Nam;
            oSqlCommand.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.filterInfo.Ky;
            oSqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.filterInfo.Ma_dvcs;
            DataSet ds = StartupBase.SysObj.ExcuteReader(oSqlCommand);
            var table = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
            if (table != null && table.Rows.Count > 0)
            {
                int stt_rec0 = 0;
                // If the value does not parse, TryParse leaves 0, and numbering restarts at 1.
                Int32.TryParse(table.Rows[0]["stt_rec0"].ToString().Trim(), out stt_rec0);
                stt_rec0++;
                return string.Format(StartUp.M_FORMAT_stt_rec0, stt_rec0);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// True when any detail row under a header with the filter's year, period and unit already
        /// has this stt. The check covers the whole period, not a single stt_rec.
        /// </summary>
        private bool CheckExistsStt(string stt)
        {
            SqlCommand oSqlCommand = new SqlCommand(@"SELECT 1 FROM [cosxlsx-dmtgthct] a 
                LEFT JOIN [cosxlsx-dmtgthph] b ON b.stt_rec = a.stt_rec
                WHERE b.nam = @nam AND b.thang = @thang AND b.ma_dvcs = @ma_dvcs AND a.stt = @stt");
            oSqlCommand.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.filterInfo.Nam;
            oSqlCommand.Parameters.Add("@thang", SqlDbType.Int).Value = StartUp.filterInfo.Ky;
            oSqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.filterInfo.Ma_dvcs;
            // stt arrives as text and is sent as an Int parameter, so text that is not a number
            // fails when the query runs.
            oSqlCommand.Parameters.Add("@stt", SqlDbType.Int).Value = stt;
            DataSet ds = StartupBase.SysObj.ExcuteReader(oSqlCommand);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// A null obj falls back to parsing the text of defaultvalue.
        /// </summary>
        private decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse((obj != null) ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// In edit mode, an empty stt or "0" is reverted to the control's previous value when focus
        /// leaves. Outside edit mode, any text is kept.
        /// </summary>
        private void txtStt_LostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            if (FormInEditMode.IsEditMode)
            {
                if (string.IsNullOrEmpty(txt.Text.Trim()) || txt.Text.Trim().Equals("0"))
                    txt.Text = txt.OldValue.ToString();
            }

        }

        /// <summary>
        /// Resets every dependent field to disabled, allowed-empty and blank, and limits the
        /// warehouse lookup to the filter's unit. It then applies the selected function's
        /// property_values. Because this clears the text boxes, any binding that should show saved
        /// values has to be applied after the selection is made.
        /// </summary>
        private void cbo_function_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            MaGdEnable.Value = false;
            MaGdAllowEmpty.Value = true;
            txtMa_gd.Text = string.Empty;
            lblTen_ma_gd.Text = string.Empty;
            MaytcpEnable.Value = false;
            MaytcpAllowEmpty.Value = true;
            txtMa_ytcp.Text = string.Empty;
            MakhoEnable.Value = false;
            MakhoAllowEmpty.Value = true;
            txtMa_kho.Filter = string.Format("ma_dvcs = '{0}'", StartUp.filterInfo.Ma_dvcs);
            txtMa_kho.Text = string.Empty;
            lblTen_kho.Text = string.Empty;
            TkvtEnable.Value = false;
            TkvtAllowEmpty.Value = true;
            txtTk_vt.Text = string.Empty;
            lblTen_tk.Text = string.Empty;
            HtclEnable.Value = false;
            txtHt_cl.Text = string.Empty;
            TkhtclEnable.Value = false;
            TkhtclAllowEmpty.Value = true;
            txtTk_ht_cl.Text = string.Empty;
            lbTen_tk_ht_cl.Text = string.Empty;
            NgayGiaPxEnable.Value = false;
            txtNgay_gia_px.Text = string.Empty;
            MaQsPxEnable.Value = false;
            MaQsPxAllowEmpty.Value = true;
            txtMa_qs_px.Text = string.Empty;
            SoctpxEnable.Value = false;
            txtso_ct_px.Text = string.Empty;
            // Assumes the selection is an ExComboBoxDataItem that carries a FunctionInfo. A null
            // selection throws here.
            FunctionInfo function = (cbo_function.SelectedItem as ExComboBoxDataItem).Value as FunctionInfo;
            if (!string.IsNullOrEmpty(function.property_values))
            {
                // The format is entries separated by ';', each written as target:Property=value.
                // For example, "A:Value=Option|K" sets property Value on target A from option K,
                // and "A:Value=x" sets it from the literal text x. Entries without exactly one ':'
                // are skipped.
                string[] propertys = function.property_values.Split(';');
                foreach (var property in propertys)
                {
                    string[] values = property.Split(':');
                    if (values.Length == 2)
                    {
                        // The target name is looked up first as a resource key and then as a named
                        // element, so a resource wins when both exist.
                        object obj = TryFindResource(values[0]);
                        if (obj == null)
                            obj = FindName(values[0]);
                        if (obj != null)
                        {
                            // An entry with no '=' gives an empty array and is skipped by the
                            // length check.
                            var item = GetProperty(values[1]);
                            if (item.Length == 2)
                            {
                                // Only a public property found on the target's runtime type is
                                // set. An unknown property name is ignored.
                                PropertyInfo objPro = obj.GetType().GetProperty(item[0]);
                                if (objPro != null)
                                {
                                    TypeConverter typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(objPro.PropertyType);

                                    string[] objValues = item[1].Split('|');
                                    object pValue = null;
                                    // A value containing '|' is a reference. Only the "Option"
                                    // prefix is handled, and any other prefix leaves pValue null,
                                    // which is then set on the property.
                                    if (objValues.Length > 1)
                                    {
                                        if (objValues[0].Equals("Option"))
                                        {
                                            string optionValue = StartUp.GetOptionValue(objValues[1]);
                                            // Bool properties use ParseOptionBool, so an option
                                            // value of "1" counts as true. Object-typed properties
                                            // get the raw option text, or the whole "Option|key"
                                            // text when the option is empty.
                                            if (objPro.PropertyType == typeof(bool))
                                                pValue = ParseOptionBool(optionValue);
                                            else if (objPro.PropertyType != typeof(object))
                                                pValue = typeConverter.ConvertFromString(optionValue);
                                            else
                                            {
                                                if (!string.IsNullOrEmpty(optionValue))
                                                    pValue = optionValue;
                                                else
                                                    pValue = item[1];
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Plain values are converted from text by the property
                                        // type's TypeConverter. Object-typed properties receive
                                        // the text unchanged.
                                        if (objPro.PropertyType != typeof(object))
                                            pValue = typeConverter.ConvertFromString(item[1]);
                                        else
                                            pValue = item[1];
                                    }
                                    objPro.SetValue(obj, pValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a Property=value pair at the first '='. Zero '=' returns an empty array. One '='
        /// returns the two parts. With more, for example "P=a=b", the result is ["P", "a=b"], so
        /// '=' may appear inside the value.
        /// </summary>
        private string[] GetProperty(string value)
        {
            switch (value.Split('=').Length - 1)
            {
                case 0:
                    return new string[] { };
                case 1:
                    return value.Split('=');
                default:
                    string key = value.Substring(0, value.IndexOf('='));
                    string levels = value.Substring(value.IndexOf('=') + 1);
                    return new string[] { key, levels };
            }
        }

        /// <summary>
        /// A single character is true only when it is "1". Longer text goes through
        /// Boolean.TryParse, and anything unparseable, including an empty string, gives false.
        /// </summary>
        private bool ParseOptionBool(string value)
        {
            bool result = false;
            if (value.Length == 1)
                result = value.Equals("1") ? true : false;
            else
                Boolean.TryParse(value, out result);
            return result;
        }

        #region New version
        /// <summary>
        /// Shows the name from the lookup's RowResult in the label: the ten_gd column when
        /// StartupBase.M_LAN is "V", otherwise ten_gd2. When there is no result, the label is
        /// cleared.
        /// </summary>
        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_gd.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTen_ma_gd.Text = txtMa_gd.RowResult["ten_gd"].ToString();
                else
                    lblTen_ma_gd.Text = txtMa_gd.RowResult["ten_gd2"].ToString();
            }
            else
                lblTen_ma_gd.Text = string.Empty;
        }

        /// <summary>
        /// Runs the lookup as the code is typed, so the name label follows the text. Emptying the
        /// box leaves the label as it was. It is cleared on focus loss or on a function change.
        /// </summary>
        private void txtMa_gd_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_gd.Text.Trim()))
            {
                txtMa_gd.SearchInit();
                if (txtMa_gd.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTen_ma_gd.Text = txtMa_gd.RowResult["ten_gd"].ToString();
                    else
                        lblTen_ma_gd.Text = txtMa_gd.RowResult["ten_gd2"].ToString();
                }
                else
                    lblTen_ma_gd.Text = string.Empty;
            }
        }

        /// <summary>
        /// Also called directly from Form_Loaded with null arguments, to show the warehouse name
        /// for a bound row.
        /// </summary>
        private void txtMa_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kho.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTen_kho.Text = txtMa_kho.RowResult["ten_kho"].ToString();
                else
                    lblTen_kho.Text = txtMa_kho.RowResult["ten_kho2"].ToString();
            }
            else
                lblTen_kho.Text = string.Empty;
        }

        /// <summary>
        /// Also called directly from Form_Loaded with null arguments, to show the account name for
        /// a bound row.
        /// </summary>
        private void txtTk_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_vt.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTen_tk.Text = txtTk_vt.RowResult["ten_tk"].ToString();
                else
                    lblTen_tk.Text = txtTk_vt.RowResult["ten_tk2"].ToString();
            }
            else
                lblTen_tk.Text = string.Empty;
        }

        private void txtTk_ht_cl_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_ht_cl.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lbTen_tk_ht_cl.Text = txtTk_ht_cl.RowResult["ten_tk"].ToString();
                else
                    lbTen_tk_ht_cl.Text = txtTk_ht_cl.RowResult["ten_tk2"].ToString();
            }
            else
                lbTen_tk_ht_cl.Text = string.Empty;
        }

        /// <summary>
        /// Same live lookup as for ma_gd, applied to the price-difference account label.
        /// </summary>
        private void txtTk_ht_cl_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTk_ht_cl.Text.Trim()))
            {
                txtTk_ht_cl.SearchInit();
                if (txtTk_ht_cl.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lbTen_tk_ht_cl.Text = txtTk_ht_cl.RowResult["ten_tk"].ToString();
                    else
                        lbTen_tk_ht_cl.Text = txtTk_ht_cl.RowResult["ten_tk2"].ToString();
                }
                else
                    lbTen_tk_ht_cl.Text = string.Empty;
            }
        }

        /// <summary>
        /// Proposes a document number from the selected series only when the number box is empty,
        /// so a number the user typed is never overwritten.
        /// </summary>
        private void txtMa_qs_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtso_ct_px.Text.Trim()))
                txtso_ct_px.Text = GetNewSoct(txtMa_qs_px.Text);
        }

        /// <summary>
        /// Reads one row from SysFunc.GetNewSoct and uses column 0 as a format string and column 1,
        /// converted to double, as its argument. An empty result or a null or DBNull in column 1
        /// gives an empty string.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable dt = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if ((row[1] != null) && (row[1] != DBNull.Value))
                {
                    string col2width = row[1].ToString();
                    return string.Format(row[0].ToString(), (Convert.ToDouble(col2width)));
                }
            }
            return "";
        }

        #endregion

        /// <summary>
        /// F11 with no modifier keys opens the cost factor picker. A non-blank Tag on the text box
        /// is passed as an extra filter.
        /// </summary>
        private void txtMa_ytcp_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key == Key.F11)
            {
                string filter = string.Empty;
                TextBox txt = sender as TextBox;
                if (txt != null && txt.Tag != null && !string.IsNullOrEmpty(txt.Tag.ToString().Trim()))
                    filter = txt.Tag.ToString().Trim();
                OnF11(filter);
            }
        }

        /// <summary>
        /// Loads every cost factor row with an extra tag column set to false, ordered by ma_ytcp.
        /// The filter text is appended as a WHERE clause. Returns null when the query yields no
        /// table.
        /// </summary>
        private DataTable GetThpbcp(string filter)
        {
            string strSql = "SELECT CAST(0 as BIT) as tag, * FROM [cosxlsx-dmytcp]";
            if (!string.IsNullOrEmpty(filter))
                strSql += " WHERE " + filter;
            strSql += " ORDER BY ma_ytcp";
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(strSql));
            if (ds == null || ds.Tables.Count == 0)
                return null;
            return ds.Tables[0];
        }

        /// <summary>
        /// Pre-ticks the codes already in the box, shows the picker, and on OK writes back the
        /// ticked codes as a comma-separated list in table order. For example, with "A,B" in the
        /// box and C ticked in the dialog, the result is "A,B,C".
        /// </summary>
        void OnF11(string filter)
        {
            DataTable dt = GetThpbcp(filter);
            var chks = txtMa_ytcp.Text.Split(',');
            foreach (var item in chks)
            {
                // Each comma-separated part is compared untrimmed against the trimmed codes, so
                // only exact matches get ticked.
                var row = dt.Select().Where(x => x["ma_ytcp"].ToString().Trim().Equals(item)).FirstOrDefault();
                if (row != null)
                    row["tag"] = true;
            }
            // AcceptChanges makes the pre-ticked state the dialog's starting point. The ticks are
            // read back below with Select("tag = 1").
            dt.AcceptChanges();
            var f = new TGTTH.SelectThpbcp();
            f.GrdCt.DataSource = dt.DefaultView;
            if (StartupBase.M_LAN != "V")
                f.Title = "Cost factor code list";
            // When the dialog is cancelled or closed, the box keeps its previous text.
            if (f.ShowDialog() == true)
            {
                var rows = dt.Select("tag = 1");
                string str = "";
                foreach (var row in rows)
                    str += (str == "" ? "" : ",") + row["ma_ytcp"].ToString().Trim();
                txtMa_ytcp.Text = str;

            }
        }
    }
}
