using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Threading;
using JalroTra;
using SmReport;
using SmDefine;
using System.Data.SqlClient;
using System.Data;


namespace COVVGDSD1
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Resource object defined in the XAML and looked up once in the constructor;
        /// EnableEditMode flips its IsEditMode flag so that any bindings to that resource in the
        /// markup update together.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// The stage code, project code and unit of the row being edited are captured in
        /// Form_Loaded only when the task is Edit, and stay empty for Add and View. The save
        /// compares them with the new values and uses them in the UPDATE's WHERE clause, so the old
        /// key still finds the row after the user changes a code.
        /// </summary>
        string ma_gd_old = string.Empty;
        string vv_old = string.Empty;
        string ma_dvcs_old = string.Empty;
        // SQL text that the save builds for the update and the insert.
        string CommandSQL = string.Empty;
        public bool IsChanged = false;
        public NewFrm()
        {
            // InitializeComponent must run before FindResource, because the "IsInEditMode"
            // resource only exists once the XAML has been loaded.
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // The record to show is the browse's active record when one is selected and its Index
            // is not -1. Otherwise the first record of frmBrw.oBrowse is used and also made active
            // there. If that grid is empty, currRecord stays null and every branch of Form_Loaded
            // skips filling the fields.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }

        }

        #region [Properties]

        /// <summary>
        /// Dependency property rather than a plain field, so XAML bindings can follow the record
        /// the form works on; its default is null.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set
            {
                SetValue(currRecordProperty, value);

            }
        }

        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(DataRecord),
            typeof(NewFrm), new UIPropertyMetadata(null));

        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            // The numeric display format for the acceptance value comes from the system option
            // M_IP_TIEN, so the editor formats amounts the same way as other money fields.
            string FormatNumeric = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            txtGiaTriNgThu.Format = FormatNumeric;
            // Closing the form by any route other than a successful OK counts as a cancel for Add
            // and Edit. For View the flag is false from the start, so closing a read-only form is
            // never reported as cancelled.
            base.IsCancel = StartUp.currActionTask != ActionTask.View;
            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Each branch requires a real data row (not a header or group record) with
                        // a bound DataItem. The names are read from the row's DataRowView because
                        // the name columns may not exist as grid fields.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // For Add, only the project code and its name are carried over from
                            // the current row, so a new stage can be entered for the same project;
                            // the stage and value start blank.
                            txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();

                            // M_LAN equal to "V" selects the primary-language name column ten_vv;
                            // any other value selects ten_vv2. The same rule applies to every name
                            // label on this form.
                            lbTenVV.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                        }
                        txtMaVV.IsFocus = true;
                        break;
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // The chained assignment fills the text box and also remembers the
                            // original key part in one step. The old unit is taken from the
                            // current StartUp.Ma_dvcs, not from the row, so the unit part of the
                            // old and new keys can only differ if that global changes while the
                            // form is open.
                            vv_old = txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            ma_gd_old = txtMaGD.Text = currRecord.Cells["ma_gd"].Value.ToString();
                            ma_dvcs_old = StartUp.Ma_dvcs;
                            txtGiaTriNgThu.Value = currRecord.Cells["gia_tri_ngthu"].Value;


                            lbTenGD.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_gd"].ToString() : (currRecord.DataItem as DataRowView)["ten_gd2"].ToString();
                            lbTenVV.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                            txtMaVV.IsFocus = true;
                        }
                        break;
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // View only copies values in and does not record old keys, because OK
                            // in View mode closes the form without saving.
                            txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            txtMaGD.Text = currRecord.Cells["ma_gd"].Value.ToString();
                            txtGiaTriNgThu.Value = currRecord.Cells["gia_tri_ngthu"].Value.ToString();


                            lbTenGD.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_gd"].ToString() : (currRecord.DataItem as DataRowView)["ten_gd2"].ToString();
                            lbTenVV.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() : (currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Any exception while filling the form is only shown as a message; the form stays
                // open with whatever fields were filled before the failure.
                MessageBox.Show(ex.Message);
            }
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK just closes the form and clears the cancel flag, so the caller
            // treats the close as accepted.
            if (StartUp.currActionTask == ActionTask.View)
            {
                base.IsCancel = false;
                this.Close();

            }
            else
            {
                #region [Code]
                try
                {
                    #region[Kiểm lại chuỗi ma]
                    // When focus is still inside an auto-complete lookup, its parent control is
                    // asked whether the typed code is valid. If it is not, a message chosen by the
                    // control's name (project or stage) is shown, the lookup grid is opened, and
                    // the save stops. This check runs before any database work.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete currTextBoxAutoComplete = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (currTextBoxAutoComplete.ParentControl != null)
                        {
                            if (!currTextBoxAutoComplete.ParentControl.CheckLostFocus())
                            {
                                // Only the two lookups named TXTMAVV and TXTMAGD show a message.
                                // Any other invalid lookup just opens its grid and aborts the save
                                // silently.
                                switch (((String)currTextBoxAutoComplete.ParentControl.Name).ToUpper())
                                {
                                    case "TXTMAVV":
                                        ExMessageBox.Show(3990, StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case "TXTMAGD":
                                        ExMessageBox.Show(3995, StartupBase.SysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                }
                                currTextBoxAutoComplete.ParentControl.IsShowGrid = true;
                                return;
                            }
                        }
                    }
                    #endregion
                    // Both codes are mandatory parts of the key, so an empty or whitespace-only
                    // code stops the save and puts focus back on that box.
                    if (string.IsNullOrEmpty(txtMaVV.Text.Trim().ToString()))
                    {
                        ExMessageBox.Show(4005, StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaVV.IsFocus = true;
                        return;
                    }
                    if (string.IsNullOrEmpty(txtMaGD.Text.Trim().ToString()))
                    {
                        ExMessageBox.Show(4010, StartupBase.SysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaGD.IsFocus = true;
                        return;
                    }

                    string PkNew = "";

                    // The composite key is the unit, stage, project and year joined by semicolons.
                    // For example, unit A, stage G1, project V1 and year Y give "A;G1;V1;Y". In
                    // Add mode the old parts are empty, so PkOld is ";;;Y" and never equals a key
                    // with non-empty codes.
                    PkNew = StartUp.Ma_dvcs;
                    PkNew = PkNew + ";" + txtMaGD.Text.Trim();
                    PkNew = PkNew + ";" + txtMaVV.Text.Trim();
                    PkNew = PkNew + ";" + StartUp.g_nam.ToString();
                    string PkOld = "";
                    PkOld += ma_dvcs_old.Trim();
                    PkOld += ";" + ma_gd_old.Trim();
                    PkOld += ";" + vv_old.Trim();
                    PkOld += ";" + StartUp.g_nam.ToString();
                    bool ChkKhac = true;
                    // Despite its name, ChkTonTai ends up true when saving may go ahead: either
                    // the key is unchanged, or no row with the new key exists yet. It is false
                    // only when the changed key collides with an existing row.
                    bool ChkTonTai = false; //nếu bản ghi hiện ko phải là bản ghi sửa thì bắt tồn tại
                    //so sánh giá trị cũ và mới

                    if (PkNew.Equals(PkOld)) ChkKhac = false;

                    //Nếu sửa bản ghi khác bản ghi hiện tại thì kiểm tra pk mới (bản ghi sửa)
                    if (ChkKhac)
                    {
                        // The duplicate lookup uses the new unit, stage and project with the
                        // current year. Any returned row means the target key is already taken.
                        SqlCommand cmd = new SqlCommand();
                        string CmdSQL = "Select * from " + StartUp.sqlTableName + " WHERE ";
                        CmdSQL += AddKeyFilter(cmd, StartUp.Ma_dvcs, txtMaGD.Text.Trim(), txtMaVV.Text.Trim());
                        cmd.CommandText = CmdSQL;
                        DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                        if (dt.Rows.Count != 0) ChkTonTai = false; else ChkTonTai = true;
                    }
                    else ChkTonTai = true;
                    bool result = false;
                    // The View case cannot be reached here, because View mode already returned
                    // through the first branch of this handler.
                    switch (StartUp.currActionTask)
                    {
                        case ActionTask.View:
                            base.IsCancel = false;
                            this.Close();
                            break;
                        case ActionTask.Edit:
                            // A key collision shows the "already exists" message and returns with
                            // the form still open, so the user can correct the codes.
                            if (ChkTonTai)
                            {
                                // The SET list writes the new key columns and value, plus the
                                // last-modified date, time and user. The creation columns (date0,
                                // time0, user_id0) are left untouched.
                                CommandSQL = "Update " + StartUp.sqlTableName + " Set ";
                                CommandSQL += "nam = @nam, ";
                                CommandSQL += "ma_vv = @ma_vv, ";
                                CommandSQL += "ma_gd = @ma_gd, ";
                                CommandSQL += "ma_dvcs =@ma_dvcs, ";
                                CommandSQL += "gia_tri_ngthu = @gia_tri_ngthu, ";
                                CommandSQL += "[date]=@date, ";
                                CommandSQL += "[time]=@time, ";
                                CommandSQL += "user_id=@user_id ";
                                SqlCommand cmd = new SqlCommand();
                                // The WHERE clause targets the row by its old key. AddKeyFilter's
                                // parameters carry a k_ prefix, so they do not clash with the SET
                                // parameters @ma_vv, @ma_gd and @ma_dvcs on the same command.
                                CommandSQL += " WHERE " + AddKeyFilter(cmd, ma_dvcs_old.Trim(), ma_gd_old.Trim(), vv_old.Trim());
                                cmd.CommandText = CommandSQL;
                                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                                cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVV.Text.Trim();
                                cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = txtMaGD.Text.Trim();
                                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.Ma_dvcs;
                                // nValue is the editor's numeric value, sent as decimal. The time
                                // is stored as HH:mm:ss text in a char column, separate from the
                                // date-only value.
                                cmd.Parameters.Add("@gia_tri_ngthu", SqlDbType.Decimal).Value = txtGiaTriNgThu.nValue;

                                cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // The grid row is updated in place only when the UPDATE reports at
                                // least one affected row, so the browse shows the new values
                                // without reloading the table.
                                if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                                {
                                    currRecord.Cells["ma_vv"].Value = txtMaVV.Text;
                                    currRecord.Cells["ma_gd"].Value = txtMaGD.Text;
                                    // SearchInit is called before reading RowResult, so the
                                    // lookups resolve the codes now in the boxes. The name cells
                                    // are then filled from the lookup result, or blanked when a
                                    // code did not resolve.
                                    txtMaGD.SearchInit();
                                    txtMaVV.SearchInit();
                                    if (txtMaGD.RowResult != null)
                                    {
                                        // Each name cell is written only if the grid's field
                                        // layout has that field, because writing Cells by a
                                        // missing name would fail.
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd")) currRecord.Cells["ten_gd"].Value = txtMaGD.RowResult["ten_gd"].ToString().Trim();
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd2")) currRecord.Cells["ten_gd2"].Value = txtMaGD.RowResult["ten_gd2"].ToString().Trim();
                                    }
                                    else
                                    {
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd")) currRecord.Cells["ten_gd"].Value = "";
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_gd2")) currRecord.Cells["ten_gd2"].Value = "";
                                    }
                                    if (txtMaVV.RowResult != null)
                                    {
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv")) currRecord.Cells["ten_vv"].Value = txtMaVV.RowResult["ten_vv"].ToString().Trim();
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2")) currRecord.Cells["ten_vv2"].Value = txtMaVV.RowResult["ten_vv2"].ToString().Trim();
                                    }
                                    else
                                    {
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv")) currRecord.Cells["ten_vv"].Value = "";
                                        if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2")) currRecord.Cells["ten_vv2"].Value = "";
                                    }
                                    currRecord.Cells["date"].Value = DateTime.Now;
                                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                    (currRecord.DataItem as DataRowView)["user_id"] = StartUp.M_User_Id;
                                    (currRecord.DataItem as DataRowView)["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    currRecord.Cells["gia_tri_ngthu"].Value = txtGiaTriNgThu.nValue;
                                    result = true;
                                }
                                // The form closes after a key check passes whether or not the
                                // UPDATE changed a row. Only the grid refresh depends on the
                                // affected-row count.
                                base.IsCancel = false;
                                this.Close();
                            }
                            else
                            {
                                ExMessageBox.Show(4015, StartupBase.SysObj, "Giá trị nghiệm thu giai đoạn này đã có!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            break;
                        case ActionTask.Add:
                            SqlCommand cmd0sql = new SqlCommand();
                            // Add always checks the new key against the table, independent of the
                            // earlier ChkTonTai result, and stops with a message when the key
                            // already exists.
                            string CmdSQLcheckDuPlicated = "Select * from " + StartUp.sqlTableName + " WHERE ";
                            CmdSQLcheckDuPlicated += AddKeyFilter(cmd0sql, StartUp.Ma_dvcs, txtMaGD.Text.Trim(), txtMaVV.Text.Trim());
                            cmd0sql.CommandText = CmdSQLcheckDuPlicated;
                            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd0sql).Tables[0];
                            if (dt.Rows.Count != 0)
                            {
                                ExMessageBox.Show(4020, StartupBase.SysObj, "Giá trị nghiệm thu giai đoạn này đã có!!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            if (string.IsNullOrEmpty(txtMaVV.Text.Trim()))
                            {
                                ExMessageBox.Show(4025, StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaVV.IsFocus = true;
                                return;
                            }
                            else if (string.IsNullOrEmpty(txtMaGD.Text.Trim()))
                            {
                                ExMessageBox.Show(4030, StartupBase.SysObj, "Chưa vào mã giai đoạn!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaGD.IsFocus = true;
                                return;
                            }
                            else
                            {
                                // A new row starts with zero for gia_tri_hd and gia_tri_tt, and
                                // carries the current dk_ck_kc key from StartUp.
                                CommandSQL = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,ma_vv,ma_gd,dk_ck_kc,gia_tri_ngthu,gia_tri_hd,gia_tri_tt,[date],[time],user_id,date0,time0,user_id0) ";
                                CommandSQL += "VALUES ";
                                CommandSQL += " (@nam,@ma_dvcs,@ma_vv,@ma_gd,@dk_ck_kc,@gia_tri_ngthu,@gia_tri_hd,@gia_tri_tt,@date,@time,@user_id,@date0,@time0,@user_id0) ";
                                SqlCommand cmd = new SqlCommand();
                                cmd.CommandText = CommandSQL;
                                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.g_nam;
                                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = StartUp.Ma_dvcs;
                                cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVV.Text.Trim();
                                cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = txtMaGD.Text.Trim();

                                cmd.Parameters.Add("@dk_ck_kc", SqlDbType.Char).Value = StartUp.key_dk_ck_kc;
                                cmd.Parameters.Add("@gia_tri_ngthu", SqlDbType.Decimal).Value = txtGiaTriNgThu.nValue;
                                cmd.Parameters.Add("@gia_tri_hd", SqlDbType.Decimal).Value = 0;
                                cmd.Parameters.Add("@gia_tri_tt", SqlDbType.Decimal).Value = 0;

                                // The creation stamp (date0, time0, user_id0) and the
                                // last-modified stamp (date, time, user_id) get the same moment
                                // and user on insert.
                                cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                                {

                                    // After a successful insert, the browse table is reloaded with
                                    // the shared StartUp.cmd and rebound, so the new row appears
                                    // in the grid.
                                    StartUp.dt = StartupBase.SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                                    StartUp.oBrowse.frmBrw.oBrowse.DataSource = StartUp.dt.DefaultView;
                                    // Rows are matched on unit, project, stage and dk_ck_kc; the
                                    // year is not compared. The selection is posted at Background
                                    // priority so it runs after the grid has processed its new
                                    // DataSource. Each iteration declares its own _dr, so every
                                    // posted action selects the row from its own iteration; if
                                    // several rows match, the last one posted ends up active.
                                    for (int i = 0; i < StartUp.dt.Rows.Count; i++)
                                    {
                                        DataRow _dr = StartUp.dt.Rows[i];
                                        if (_dr["ma_dvcs"].ToString().Trim() == StartUp.Ma_dvcs &&
                                            _dr["ma_vv"].ToString().Trim() == txtMaVV.Text.Trim() &&
                                            _dr["ma_gd"].ToString().Trim() == txtMaGD.Text.Trim() &&
                                            _dr["dk_ck_kc"].ToString().Trim() == StartUp.key_dk_ck_kc)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                                            {
                                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = _dr;
                                            }));
                                        }

                                    }
                                    result = true;
                                }
                                // As with Edit, the form closes once the insert has been
                                // attempted, even if no row was added.
                                base.IsCancel = false;
                                this.Close();
                            }
                            break;
                    }
                    if (result) result = true;
                }
                catch (Exception ex)
                {
                    // A database or binding error is shown as a message and the form stays open.
                    MessageBox.Show(ex.Message);
                }
                #endregion
            }
        }

        /// <summary>
        /// Adds four parameters (unit, stage, project and the current year) to the given command
        /// and returns the matching WHERE text without a leading WHERE. The text is only valid on
        /// the same command that received the parameters. A second call on the same command would
        /// add duplicate parameter names, which is why every call site uses a fresh SqlCommand.
        /// </summary>
        private static string AddKeyFilter(SqlCommand cmd, string ma_dvcs, string ma_gd, string ma_vv)
        {
            cmd.Parameters.Add("@k_ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            cmd.Parameters.Add("@k_ma_gd", SqlDbType.VarChar).Value = ma_gd;
            cmd.Parameters.Add("@k_ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add("@k_nam", SqlDbType.Int).Value = StartUp.g_nam;
            return "ma_dvcs = @k_ma_dvcs AND ma_gd = @k_ma_gd AND ma_vv = @k_ma_vv AND nam = @k_nam";
        }

        void COVVGDSD0_Closed(object sender, EventArgs e)
        {
        }
        void COVVGDSD0_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            #region[Code]
            // Escape closes the form without changing IsCancel, so in Add or Edit mode it counts
            // as a cancel.
            if (e.Key.Equals(Key.Escape)) this.Close();
            #endregion
        }

        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            #region[Code]
            // In View mode the label keeps the name loaded from the row. Otherwise the name comes
            // from the lookup's RowResult, which is read here without calling SearchInit, and is
            // cleared when no match is held.
            if (StartUp.currActionTask == ActionTask.View) return;
            if (txtMaVV.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") lbTenVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else lbTenVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();
            }
            else
            {
                lbTenVV.Text = string.Empty;
            }
            #endregion
        }


        private void txtMaGD_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            #region[Code]
            // Marking every key as handled while the stage box is read-only keeps keystrokes from
            // reaching the lookup, so neither its text nor its search can change.
            if (txtMaGD.IsReadOnly)
            {
                e.Handled = true;
            }
            #endregion
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            #region[Code]
            // Cancel closes the form with IsCancel still as Form_Loaded set it: true for Add and
            // Edit, false for View.
            this.Close();
            #endregion
        }

        private void txtGiaTriNgThu_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View) return;
            // Selecting all the text on focus lets typing replace the whole amount instead of
            // inserting into it; View mode skips this.
            txtGiaTriNgThu.SelectAll();
        }


        private void txtMaGD_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            #region[Kiểm tra lại]
            if (StartUp.currActionTask == ActionTask.View) return;
            // SearchInit runs before focus leaves, so RowResult matches the code just typed and
            // the stage name label is refreshed from it, or cleared when nothing matches.
            txtMaGD.SearchInit();
            if (txtMaGD.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") lbTenGD.Text = txtMaGD.RowResult["ten_gd"].ToString();
                else lbTenGD.Text = txtMaGD.RowResult["ten_gd2"].ToString();
            }
            else lbTenGD.Text = string.Empty;
            #endregion
        }
    }
}
