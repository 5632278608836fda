/*
 * Adds, edits or views one row of the table named by StartUp.sqlTableName, which holds ma_kho,
 * ma_vt, lot_nbr, a unit dvt_hai and the opening values ton00_dvt_hai, du00 and du_nt00. The
 * constructor picks a grid record, and Form_Loaded fills the inputs from it according to
 * StartUp.currActionTask. A Background dispatcher pass then resolves the lookups, fills the unit
 * list and sets which inputs are read-only. _confirmGridview_OnOk validates through IsValid,
 * checks the new key for duplicates, and runs a parameterised UPDATE or INSERT. It then reloads
 * StartUp.dt into the grid, reselects the saved row and runs INSD13. The *_old fields captured at
 * load form the WHERE filter for edits, so they must hold the row exactly as it was loaded.
 */
namespace Inlotsd0
{
    #region --Using Directives --
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using JalroTra;
    using LorlaNor;
    using SmDefine;

    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    #endregion

    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        #region --Declare Variables--

        /// <summary>
        /// Grid record the dialog reads from, stored in currRecordProperty as a dependency property
        /// so XAML bindings can target it; stays null when StartUp.dt has no rows.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        public static readonly DependencyProperty currRecordProperty
            = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

        /// <summary>
        /// Resource object found under the key IsInEditMode in the constructor; EnableEditMode
        /// writes its IsEditMode, so anything bound to it follows.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Holds the loaded ma_vt value, while tk_old holds the loaded ma_kho. These two and
        /// lot_nbr_old are filled only for Edit, and together with dvt_old they build fil_old, the
        /// filter that finds the row to update. For Add the first three stay empty, so fil_old
        /// never equals fil, because IsValid requires a non-empty ma_vt.
        /// </summary>
        private string ma_kh_old = string.Empty;
        private string tk_old = string.Empty;
        private string lot_nbr_old = string.Empty;
        private string dvt_old = string.Empty;

        public bool IsChanged = false;
        /// <summary>
        /// One-column table behind cboDvt; UpdateDvt refills it, and Form_Loaded matches dvt_old
        /// against it.
        /// </summary>
        private DataTable tblDvt = new DataTable();

        #endregion --Declare Variables--

        #region --System--

        /// <summary>
        /// Chooses the record before any loading: the browse's active record if it has a real
        /// index, otherwise the first record of frmBrw.oBrowse, which is also made active so the
        /// grid shows the same row the dialog uses.
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();
            // FindResource throws when the key is absent, so the XAML must define IsInEditMode.
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            if (StartUp.dt.Rows.Count > 0)
            {
                // An index of -1 is treated as no usable record and falls through to the first
                // row.
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                    currRecord = StartUp.oBrowse.ActiveRecord;
                else
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }

            // The "dvt" column must exist before the view is bound, since UpdateDvt adds rows by
            // position and the combo reads that field.
            this.tblDvt.Columns.Add("dvt", typeof(string));
            this.cboDvt.ItemsSource = this.tblDvt.DefaultView;

        }

        #endregion

        #region --Form--

        /// <summary>
        /// Fills the inputs for the current action; work that needs the filled codes to be resolved
        /// is deferred to a later dispatcher pass inside the try.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends to the ma_kho lookup filter: excludes rows with ton_kho_vv equal to 1 and
            // requires ma_kho and ma_dvcs to start with the configured prefixes.
            txtMaKho.FilterAdd = txtMaKho.FilterAdd + " ton_kho_vv != 1 AND ma_kho like '" + StartUp.ma_kho.Trim() +
                                 "%' AND ma_dvcs LIKE '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "%'";

            // A missing option becomes "" instead of null before it is assigned as a Format.
            string M_IP_TIEN_NT = (StartupBase.SysObj.GetOption("M_IP_TIEN_NT") ?? "").ToString();
            string M_IP_TIEN = (StartupBase.SysObj.GetOption("M_IP_TIEN") ?? "").ToString();
            string M_IP_SL = (StartupBase.SysObj.GetOption("M_IP_SL") ?? "").ToString();
            txtDuDauNT.Format = M_IP_TIEN_NT;
            txtDuDau.Format = M_IP_TIEN;
            txtTonDau.Format = M_IP_SL;

            // IsCancel starts true for Add and Edit and false for View; every successful OK path
            // sets it false just before Close.
            IsCancel = !(StartUp.currActionTask == ActionTask.View);

            // Without the two-unit option the unit combo cannot be changed and is skipped by Tab.
            if (StartUp.M_2DVT_CK != "1")
            {
                cboDvt.IsReadOnly = true;
                cboDvt.IsTabStop = false;
            }
            try
            {

                switch (StartUp.currActionTask)
                {
                    // Add copies only ma_kho and its name from the current row, so the new entry
                    // starts in the same kho with the other inputs empty.
                    case ActionTask.Add:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            // M_LAN "V" picks the ten_* column and any other value the ten_*2
                            // column; every name label below follows the same rule.
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as DataRowView)["ten_kho2"].ToString();

                        }
                        txtMaKho.IsFocus = true;
                        break;
                    // Edit saves the loaded key values in the *_old fields before showing them;
                    // the save locates the row to update with these values, not with the edited
                    // ones.
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            tk_old = currRecord.Cells["ma_kho"].Value.ToString();
                            txtMaKho.Text = tk_old;

                            ma_kh_old = currRecord.Cells["ma_vt"].Value.ToString();
                            txtMaVT.Text = ma_kh_old;

                            lot_nbr_old = currRecord.Cells["lot_nbr"].Value.ToString();
                            txtMaLot.Text = lot_nbr_old;

                            txtDuDau.Value = currRecord.Cells["du00"].Value;
                            // The quantity shown is ton00_dvt_hai, the amount in the dvt_hai unit;
                            // ton00 itself is recomputed on save through dbo.GetSlChuan.
                            txtTonDau.Value = currRecord.Cells["ton00_dvt_hai"].Value;
                            txtDuDauNT.Value = currRecord.Cells["du_nt00"].Value;

                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as DataRowView)["ten_kho2"].ToString();
                            lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_lot"].ToString() : (currRecord.DataItem as DataRowView)["ten_lot2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_vt"].ToString() : (currRecord.DataItem as DataRowView)["ten_vt2"].ToString();

                            txtMaKho.IsFocus = true;
                        }
                        break;
                    // View shows the same values and locks the unit combo. The lot name is set
                    // here because txtMaLot_LostFocus leaves lbTenVv untouched in View.
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaKho.Text = currRecord.Cells["ma_kho"].Value.ToString();
                            txtMaVT.Text = currRecord.Cells["ma_vt"].Value.ToString();
                            txtMaLot.Text = currRecord.Cells["lot_nbr"].Value.ToString();
                            txtDuDau.Text = currRecord.Cells["du00"].Value.ToString();
                            txtTonDau.Text = currRecord.Cells["ton00_dvt_hai"].Value.ToString();
                            txtDuDauNT.Value = currRecord.Cells["du_nt00"].Value;

                            cboDvt.IsReadOnly = true;
                            cboDvt.IsTabStop = false;

                            lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_kho"].ToString() : (currRecord.DataItem as DataRowView)["ten_kho2"].ToString();
                            lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_vt"].ToString() : (currRecord.DataItem as DataRowView)["ten_vt2"].ToString();
                            lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? (currRecord.DataItem as DataRowView)["ten_lot"].ToString() : (currRecord.DataItem as DataRowView)["ten_lot2"].ToString();

                        }
                        _confirmGridview.ButtonType = 1;
                        // In View, OK only closes the dialog, so focus starts on it.
                        _confirmGridview.pnlButton.btnOk.Focus();

                        break;
                }

                // Deferred at Background priority so it runs after the controls have loaded.
                // txtMaVT is resolved before UpdateDvt reads its RowResult, txtMaLot before its
                // LostFocus handler copies the lot dates, and the unit list is filled before
                // dvt_old is matched against it.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                {
                    txtMaVT.SearchInit();
                    UpdateDvt();

                    txtMaLot.SearchInit();
                    // Called directly; the handler uses neither argument.
                    this.txtMaLot_LostFocus(null, null);

                    // With no record, as with an empty grid, the unit selection and
                    // SetReadonlyMaLot are skipped.
                    if (currRecord == null)
                        return;
                    DataRowView _dr = (currRecord.DataItem as DataRowView);
                    // Read in every mode, including Add, where it holds the current grid row's
                    // unit.
                    dvt_old = _dr["dvt_hai"].ToString().Trim();
                    // Selects the entry whose trimmed dvt equals dvt_old: for the list [kg, g] and
                    // dvt_old "g" the index becomes 1. If several match, the last one wins; if
                    // none match, the selection is unchanged.
                    for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                    {
                        string dvt = tblDvt.DefaultView[i]["dvt"].ToString().Trim();
                        if (dvt.CompareTo(dvt_old) == 0)
                            cboDvt.SelectedIndex = i;
                    }

                    // Runs last so the read-only states follow the ma_vt resolved above.
                    SetReadonlyMaLot();
                }));
            }
            catch (Exception ex)
            {
                // Only errors from the synchronous part land here; the deferred action runs after
                // this method has returned.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Rebuilds the unit list from the resolved item: its dvt first, then dvt_hai when
        /// M_2DVT_CK is "1" and dvt_hai is non-empty. For example, dvt "kg" with dvt_hai "g" gives
        /// [kg, g], or only [kg] with the option off. When no item is resolved it returns at once
        /// and the old list stays.
        /// </summary>
        private void UpdateDvt()
        {
            if (txtMaVT.RowResult == null)
                return;
            tblDvt.Rows.Clear();
            tblDvt.Rows.Add(new object[] { txtMaVT.RowResult["dvt"].ToString() });

            if (StartUp.M_2DVT_CK == "1")
            {
                String dvt_hai = txtMaVT.RowResult["dvt_hai"].ToString();
                if (dvt_hai != "")
                    tblDvt.Rows.Add(new object[] { dvt_hai });
            }

            tblDvt.AcceptChanges();
        }

        /// <summary>
        /// Saves the dialog. View just closes; otherwise the focused lookup is checked, the form is
        /// validated, the key is tested for duplicates, the row is written, the grid is refreshed
        /// and INSD13 is run.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }

            try
            {
                // If focus is still inside an auto-complete box, its parent lookup is checked
                // first, and a failed check aborts the save. The type test is exact, so subclasses
                // are not checked.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete focusedTextBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (focusedTextBox.ParentControl != null)
                    {
                        if (!focusedTextBox.ParentControl.CheckLostFocus())
                            return;
                    }
                }

                if (IsValid())
                {
                    // Builds the new key as ma_vt;ma_kho;lot_nbr;year;unit, such as
                    // "VT01;K1;L1;<year of M_NGAY_KY1>;kg", which CreateSqlfilter turns into a
                    // WHERE filter using StartUp.SqlTableKey.
                    string fil = "";
                    fil += txtMaVT.Text.Trim();
                    fil += ";" + txtMaKho.Text.Trim();
                    fil += ";" + txtMaLot.Text.Trim();
                    fil += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    fil += ";" + cboDvt.DisplayText.Trim();

                    // Same layout built from the values captured at load; for Add the first three
                    // parts are empty.
                    string fil_old = "";
                    fil_old += ma_kh_old.Trim();
                    fil_old += ";" + tk_old.Trim();
                    fil_old += ";" + lot_nbr_old.Trim();
                    fil_old += ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                    fil_old += ";" + dvt_old.Trim();

                    string filter_add = StartUp.CreateSqlfilter(StartUp.SqlTableKey, fil);
                    string filter_old = StartUp.CreateSqlfilter(StartUp.SqlTableKey, fil_old);
                    bool check = true;
                    bool ok = false;
                    // When the key is unchanged, as with an edit that touched only the amounts, no
                    // lookup is needed. Otherwise any existing row matching the new key makes ok
                    // false.
                    if (fil.Equals(fil_old))
                        check = false;
                    if (check)
                    {
                        string ssql = "Select * from " + StartUp.sqlTableName + " WHERE ";
                        ssql += filter_add;
                        SqlCommand cmd = new SqlCommand(ssql);
                        DataTable dtTmp = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                        if (dtTmp.Rows.Count != 0)
                            ok = false;
                        else ok = true;
                    }
                    else ok = true;

                    switch (StartUp.currActionTask)
                    {
                        case ActionTask.View:
                            IsCancel = false;
                            Close();
                            break;
                        case ActionTask.Edit:
                            // Edit writes only when the new key is free or unchanged.
                            if (ok)
                            {
                                #region Update Values
                                // Updates the row found by filter_old. dvt is derived from ma_vt
                                // by dbo.GetDvtChuan, and ton00 from the dvt_hai quantity by
                                // dbo.GetSlChuan, so only ton00_dvt_hai comes from the form.
                                // date0, time0 and user_id0 are not touched.
                                string sql;
                                sql = "Update " + StartUp.sqlTableName + " Set ";
                                sql += "ma_kho =@ma_kho, ";
                                sql += "ma_vt =@ma_vt, ";
                                sql += "lot_nbr =@lot_nbr, ";
                                sql += "dvt = dbo.GetDvtChuan(@ma_vt), ";
                                sql += "dvt_hai =@dvt_hai, ";
                                sql += "ton00=dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai), ";
                                sql += "ton00_dvt_hai=@ton00_dvt_hai, ";
                                sql += "du00=@du00, ";
                                sql += "du_nt00=@du_nt00, ";
                                sql += "[date]=@date, ";
                                sql += "[time]=@time, ";
                                sql += "user_id=@user_id ";

                                sql += " WHERE " + filter_old;

                                SqlCommand cmdLocal = new SqlCommand();
                                cmdLocal.CommandText = sql;
                                cmdLocal.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                cmdLocal.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmdLocal.Parameters.Add("@lot_nbr", SqlDbType.VarChar).Value = (txtMaLot.Text.Trim());
                                cmdLocal.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                cmdLocal.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmdLocal.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmdLocal.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                                cmdLocal.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                // @date keeps only the day, and @time is the clock time as
                                // "HH:mm:ss" text in 24-hour form.
                                cmdLocal.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdLocal.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                #endregion

                                // Only when a row changed: StartUp.cmd is re-run, the grid is
                                // rebound to the new table, and the row matching the form's kho,
                                // vt, lot and unit is made active.
                                if (StartupBase.SysObj.ExcuteNonQuery(cmdLocal) > 0)
                                {
                                    StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                    for (int j = 0; j < StartUp.dt.Rows.Count; j++)
                                    {
                                        DataRow _dr = StartUp.dt.Rows[j];
                                        if (_dr["ma_kho"].ToString().Trim() == txtMaKho.Text.Trim() &&
                                            _dr["ma_vt"].ToString().Trim() == txtMaVT.Text.Trim() &&
                                            _dr["lot_nbr"].ToString().Trim() == txtMaLot.Text.Trim() &&
                                            _dr["dvt_hai"].ToString().Trim() == cboDvt.DisplayText.Trim())
                                        {
                                            // Deferred to ContextIdle so the rebound grid has
                                            // built its records before ActiveDataItem is set. _dr
                                            // is declared inside the loop, so each queued action
                                            // keeps its own row, and with several matches the last
                                            // one queued ends up active.
                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
                                            {
                                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr;
                                            }));
                                        }
                                    }
                                }

                                // The dialog closes even when no row was updated.
                                IsCancel = false;
                                Close();
                            }
                            else
                            {
                                // A taken key keeps the dialog open, and the return skips INSD13.
                                ExMessageBox.Show(1715, StartupBase.SysObj, "Tồn kho của mã vật tư này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            break;
                        // Add runs its own lookup on the new key and does not use ok from above.
                        case ActionTask.Add:
                            string filter_add1 = StartUp.CreateSqlfilter(StartUp.SqlTableKey, fil);
                            string ssql1 = "Select * from " + StartUp.sqlTableName + " WHERE ";
                            ssql1 += filter_add1;
                            SqlCommand cmd1 = new SqlCommand(ssql1);
                            DataTable dtTmp1 = StartupBase.SysObj.ExcuteReader(cmd1).Tables[0];
                            if (dtTmp1.Rows.Count != 0)
                            {
                                ExMessageBox.Show(1720, StartupBase.SysObj, "Tồn kho của mã vật tư này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            else
                            {
                                #region Update Values
                                string sql;
                                // Inserts nam from the period year and derives dvt and ton00 the
                                // same way as the update. date0, time0 and user_id0 get the same
                                // moment and user as date, time and user_id.
                                sql = "Insert into " + StartUp.sqlTableName +
                                      " (nam,ma_kho,ma_vt,lot_nbr,dvt,dvt_hai,ton00,ton00_dvt_hai,du00,du_nt00,[date],[time],user_id,date0,time0,user_id0) ";
                                sql += "VALUES ";
                                sql += " (@nam,@ma_kho,@ma_vt,@lot_nbr,dbo.GetDvtChuan(@ma_vt),@dvt_hai,dbo.GetSlChuan(@ma_vt, @dvt_hai, @ton00_dvt_hai),@ton00_dvt_hai,@du00,@du_nt00,@date,@time,@user_id,@date0,@time0,@user_id0)";

                                SqlCommand cmdLocal = new SqlCommand();
                                cmdLocal.CommandText = sql;
                                // Same year as the fourth part of fil, so the inserted row matches
                                // the key that was just checked.
                                cmdLocal.Parameters.Add("@nam", SqlDbType.Char).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                cmdLocal.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                cmdLocal.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmdLocal.Parameters.Add("@lot_nbr", SqlDbType.VarChar).Value = (txtMaLot.Text.Trim());
                                cmdLocal.Parameters.Add("@dvt_hai", SqlDbType.NVarChar).Value = cboDvt.DisplayText;
                                cmdLocal.Parameters.Add("@ton00_dvt_hai", SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmdLocal.Parameters.Add("@du00", SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmdLocal.Parameters.Add("@du_nt00", SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                                cmdLocal.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdLocal.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdLocal.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmdLocal.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmdLocal.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmdLocal.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                #endregion
                                // Same refresh and reselection as after an update.
                                if (StartupBase.SysObj.ExcuteNonQuery(cmdLocal) > 0)
                                {
                                    StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;

                                    for (int j = 0; j < StartUp.dt.Rows.Count; j++)
                                    {
                                        DataRow _dr = StartUp.dt.Rows[j];
                                        if (_dr["ma_kho"].ToString().Trim() == txtMaKho.Text.Trim() &&
                                            _dr["ma_vt"].ToString().Trim() == txtMaVT.Text.Trim() &&
                                            _dr["lot_nbr"].ToString().Trim() == txtMaLot.Text.Trim() &&
                                            _dr["dvt_hai"].ToString().Trim() == cboDvt.DisplayText.Trim())
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
                                            {
                                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr;
                                            }));
                                        }
                                    }
                                }

                                IsCancel = false;
                                Close();
                            }

                            break;
                    }
                    // Runs the stored procedure INSD13 for Add and Edit with the trimmed kho and
                    // vt and the year of M_NGAY_KY1; its row count is ignored.
                    if (StartUp.currActionTask != ActionTask.View)
                    {
                        SqlCommand cmd = new SqlCommand("INSD13");
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MaKho", SqlDbType.NVarChar).Value = txtMaKho.Text.Trim();
                        cmd.Parameters.Add("@MaVt", SqlDbType.NVarChar).Value = txtMaVT.Text.Trim();
                        cmd.Parameters.Add("@Nam", SqlDbType.NVarChar).Value = StartUp.M_NGAY_KY1.Year;
                        StartupBase.SysObj.ExcuteNonQuery(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                // Database and lookup errors are shown and the dialog stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks the three codes in order, stopping at the first failure, which shows one message
        /// and focuses that input. ma_kho must be non-empty and resolved, and ma_vt only non-empty.
        /// The lot must be non-empty and pass CheckLostFocus unless txtMaLot is read-only, in which
        /// case any lot is accepted. The lot filter is first narrowed to the current ma_vt and the
        /// lot lookup re-run.
        /// </summary>
        private bool IsValid()
        {
            txtMaLot_PreviewGotFocus(null, null);
            txtMaLot.SearchInit();

            bool isTrue = true;
            if (string.IsNullOrEmpty(txtMaKho.Text.Trim()) || txtMaKho.RowResult == null)
            {
                isTrue = false;
                ExMessageBox.Show(1725, StartupBase.SysObj, "Chưa nhập mã kho!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKho.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                isTrue = false;
                ExMessageBox.Show(1730, StartupBase.SysObj, "Chưa nhập mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtMaLot.Text.Trim()) || !txtMaLot.CheckLostFocus())
            {
                if (!txtMaLot.IsReadOnly)
                {
                    isTrue = false;
                    ExMessageBox.Show(130, StartupBase.SysObj, "Chưa nhập mã lô!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaLot.IsFocus = true;
                }
            }
            return isTrue;
        }

        /// <summary>
        /// Shows the item name in the chosen language. Only when the code really changed is the
        /// unit list rebuilt, with index 0 (the item's dvt) selected, so a dvt_hai loaded for Edit
        /// survives a plain focus change. An unresolved code clears the name; View is ignored.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (txtMaVT.RowResult != null)
            {
                lbTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                if (txtMaVT.IsDataChanged)
                {
                    UpdateDvt();
                    cboDvt.SelectedIndex = 0;
                }
            }
            else lbTenVT.Text = string.Empty;
        }

        /// <summary>
        /// Shows the kho name in the chosen language, or clears it when the code does not resolve;
        /// ignored in View.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (txtMaKho.RowResult != null)
            {
                lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else lbTenKho.Text = string.Empty;
        }

        /// <summary>
        /// Selects the whole number on focus so typing replaces it; skipped in View. The cast needs
        /// the sender to be a NumericTextBox.
        /// </summary>
        private void txtTonDau_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
                return;
            (sender as NumericTextBox).SelectAll();
        }

        /// <summary>
        /// Copies ngay_lot, ngay_sx and ngay_sd from the resolved lot into the date fields, or
        /// DBNull when the lot does not resolve. The dates refresh in every mode, but the name
        /// label is left alone in View.
        /// </summary>
        private void txtMaLot_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaLot.RowResult != null)
            {
                if (StartUp.currActionTask != ActionTask.View)
                    lbTenVv.Text = StartupBase.M_LAN.Equals("V") ? txtMaLot.RowResult["ten_lot"].ToString() : txtMaLot.RowResult["ten_lot2"].ToString();
                txtNgay_lot.Value = txtMaLot.RowResult["ngay_lot"];
                txtNgay_sx.Value = txtMaLot.RowResult["ngay_sx"];
                txtNgay_sd.Value = txtMaLot.RowResult["ngay_sd"];
            }
            else
            {
                if (StartUp.currActionTask != ActionTask.View)
                    lbTenVv.Text = string.Empty;
                txtNgay_lot.Value = DBNull.Value;
                txtNgay_sx.Value = DBNull.Value;
                txtNgay_sd.Value = DBNull.Value;
            }
        }

        /// <summary>
        /// On every ma_vt change, limits the lot lookup to that item and re-evaluates the read-only
        /// states. The null checks cover calls made before those fields are assigned.
        /// </summary>
        private void txtMaVT_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtMaLot == null && txtDuDauNT == null) return;
            if (txtMaLot != null) this.txtMaLot_PreviewGotFocus(null, null);
            SetReadonlyMaLot();
        }

        private void txtMaLot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Doubles single quotes, so the code A'B gives ma_vt = 'A''B'.
            this.txtMaLot.FilterAdd = String.Format("ma_vt = '{0}'", txtMaVT.Text.Trim().Replace("'", "''"));
        }

        /// <summary>
        /// Re-resolves ma_vt, then sets the input states from the item's flags. txtMaLot is
        /// editable only when vt_ton_lot is "1". txtDuDauNT is editable when gia_ton is "2", and
        /// also for "1" when M_GIA_TB_NT is not "0": with "0" and gia_ton "1" it is locked, and
        /// with "1" it is open. An unresolved item, or a row that is deleted or detached, leaves
        /// all states as they were.
        /// </summary>
        private void SetReadonlyMaLot()
        {
            if (txtMaVT == null) return;
            txtMaVT.SearchInit();
            if (txtMaVT.RowResult != null)
            {
                if (txtMaVT.RowResult.RowState == DataRowState.Deleted || txtMaVT.RowResult.RowState == DataRowState.Detached)
                    return;
                if (txtMaLot != null)
                {
                    if (txtMaVT.RowResult["vt_ton_lot"].ToString().Trim() == "1")
                    {
                        txtMaLot.IsReadOnly = false;
                        txtMaLot.IsTabStop = true;
                    }
                    else
                    {
                        txtMaLot.IsReadOnly = true;
                        txtMaLot.IsTabStop = false;
                    }
                }

                if (txtDuDauNT != null)
                {
                    if (StartUp.M_GIA_TB_NT.Equals("0"))
                    {
                        if (txtMaVT.RowResult["gia_ton"].ToString().Trim() == "2")
                        {
                            txtDuDauNT.IsReadOnly = false;
                            txtDuDauNT.IsTabStop = true;
                        }
                        else
                        {
                            txtDuDauNT.IsReadOnly = true;
                            txtDuDauNT.IsTabStop = false;
                        }
                    }
                    else
                    {
                        if (txtMaVT.RowResult["gia_ton"].ToString().Trim() == "2" ||
                            txtMaVT.RowResult["gia_ton"].ToString().Trim() == "1")
                        {
                            txtDuDauNT.IsReadOnly = false;
                            txtDuDauNT.IsTabStop = true;
                        }
                        else
                        {
                            txtDuDauNT.IsReadOnly = true;
                            txtDuDauNT.IsTabStop = false;
                        }
                    }
                }
            }
        }
    }
}
