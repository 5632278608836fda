/*
 * Adds, edits or views one cdntxt row (document date and number, warehouse, item, currency,
 * quantity, tien and tien_nt) for the list held in StartUp.dt and shown in StartUp.oBrowse. The
 * constructor picks the grid record to work from, and Form_Loaded fills the controls according to
 * StartUp.currActionTask; in Edit it also keeps the row key and the old figures in fields. OK runs
 * IsValid and the duplicate so_ct check, then executes the INSD0NTXT procedure (ptype 0 for Add, 1
 * for Edit). Only when that reports affected rows does it run INSD0NTXT_Update with new and old
 * figures and copy the result into the grid, updating the record in place for Edit and adding a
 * new DataTable row for Add. Edit therefore depends on Form_Loaded having run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using SmDefine;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;

namespace INSD0NTXT
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {   // Biến cấp độ Form     
        /// <summary>
        /// The grid record the form reads in Form_Loaded and, after a successful Edit, writes back
        /// to. It stays null when StartUp.dt has no rows, so every branch that reads it first
        /// checks for null and for a real data record.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// The XAML resource "IsInEditMode", fetched in the constructor; EnableEditMode only sets
        /// its IsEditMode flag, so anything bound to that resource follows the change.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// The CLR wrapper is called ma_nt but the property is registered as "M_MAU_BC_NT", so XAML
        /// bindings must use the registered name; its default is a boxed int 0 although the
        /// declared type is object.
        /// </summary>
        public static readonly DependencyProperty M_MAU_BC_NTProperty = DependencyProperty.Register("M_MAU_BC_NT", typeof(object), typeof(NewFrm), new UIPropertyMetadata(0));
        public object ma_nt
        {
            get { return GetValue(M_MAU_BC_NTProperty); }
            set { SetValue(M_MAU_BC_NTProperty, value); }
        }
        public string stt_rec_nt = string.Empty;
        public string so_ct_old = string.Empty;
        /// <summary>
        /// Quantity and amounts as they were before editing, captured in Form_Loaded's Edit branch
        /// and sent to INSD0NTXT_Update as the _old parameters so the procedure receives both the
        /// old and the new figures; Add sends zeros instead of these fields.
        /// </summary>
        public decimal so_luong_old = 0;
        public decimal tien_old = 0;
        public decimal tien_nt_old = 0;

        /// <summary>
        /// Chooses the working record before the window loads: the browse's active record if it has
        /// a valid index, otherwise the first record of frmBrw.oBrowse, which is also made active.
        /// When the table is empty, currRecord stays null and Form_Loaded falls back to defaults.
        /// </summary>
        public NewFrm()
        {
            this.InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            this.BindingSysObj = StartupBase.SysObj;
            if (StartUp.dt.Rows.Count > 0)
            {
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                {
                    this.currRecord = StartUp.oBrowse.ActiveRecord;
                }
                else
                {
                    this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }

            }
            // The so_ct column width limits input here, and the same width is used wherever so_ct
            // is left-padded with spaces; for example, a width of 12 turns "123" into nine spaces
            // followed by "123".
            int _SoCtLength = BindingSysObj.GetDatabaseFieldLength("so_ct");
            this.txtSoCt.MaxLength = _SoCtLength;
            
        }

        /// <summary>
        /// Sets the warehouse lookup filter and the numeric formats, then fills the controls for
        /// the current action; any exception is shown in a message box and the form stays open.
        /// </summary>
        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // A set StartUp.ma_kho limits the warehouse lookup to codes starting with that prefix;
            // otherwise the lookup is limited to rows whose ma_dvcs starts with the current unit's
            // M_ma_dvcs. The filter is built by joining the text directly into the expression.
            if (StartUp.ma_kho.Length > 0)
                txtMaKho.FilterAdd = ("ma_kho like '" + StartUp.ma_kho.Trim() + "%'");
            else txtMaKho.FilterAdd = "ma_dvcs like '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "%'";

             // Display formats for the foreign amount, amount and quantity boxes come from the
             // options M_IP_TIEN_NT, M_IP_TIEN and M_IP_SL.
             string M_IP_TIEN_NT = BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
             string M_IP_TIEN = BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "";
             string M_IP_SL = BindingSysObj.GetOption("M_IP_SL").ToString() ?? "";

             txtDuDauNT.Format = M_IP_TIEN_NT;
             txtDuDau.Format = M_IP_TIEN;
             txtTonDau.Format = M_IP_SL;

            LorlaNor.SysFunc.LoadIcon(this);
            try
            {
                switch ((ActionTask)StartUp.currActionTask)
                {
                    // Add with a usable current record copies its values into the controls as a
                    // starting point but does not keep its stt_rec_nt, so saving still creates a
                    // new row with a new key.
                    case ActionTask.Add:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtNgayCt.Text = (currRecord.Cells["ngay_ct"].Value).ToString();
                            txtSoCt.Text = currRecord.Cells["so_ct"].Value.ToString().Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            txtMaKho.Text = (currRecord.Cells["ma_kho"].Value).ToString();
                            txtMaVT.Text = (currRecord.Cells["ma_vt"].Value).ToString();
                            txtDuDau.Value = currRecord.Cells["tien"].Value;
                            txtTonDau.Value = currRecord.Cells["so_luong"].Value;
                            txtDuDauNT.Value = currRecord.Cells["tien_nt"].Value;
                            txtMaNt.Text = (currRecord.DataItem as System.Data.DataRowView)["ma_nt"].ToString();
                            // Names come from ten_kho and ten_vt when M_LAN is "V" and from
                            // ten_kho2 and ten_vt2 for any other value; dvt has only one column.
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V")
                                ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString()
                                : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();

                            lbTenVT.Text = StartupBase.M_LAN.Equals("V")
                                ? (currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString()
                                : (currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                            lbDvt.Text = (currRecord.DataItem as System.Data.DataRowView)["dvt"].ToString();
                        }
                        else
                        {
                            // With no record to copy, the date defaults to the day before
                            // M_NGAY_KY1, the latest date IsValid accepts, and the currency
                            // defaults to M_MA_NT0.
                            txtNgayCt.Text = StartUp.M_NGAY_KY1.AddDays(-1).Date.ToString();
                            txtMaNt.Text = StartupBase.M_MA_NT0;
                        }
                        txtNgayCt.Focus();
                        break;

                    // Edit keeps the key and the old figures for the OK handler. The amounts go
                    // through decimal.Parse on the cell text, so a cell whose text does not parse
                    // as a number throws, and the catch below shows the message.
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            stt_rec_nt = currRecord.Cells["stt_rec_nt"].Value.ToString();
                            txtNgayCt.Text = (currRecord.Cells["ngay_ct"].Value).ToString();
                            // so_ct_old receives the same padded number that is shown in the box.
                            txtSoCt.Text = so_ct_old = currRecord.Cells["so_ct"].Value.ToString().Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            txtMaKho.Text = (currRecord.Cells["ma_kho"].Value).ToString();
                            txtMaVT.Text = (currRecord.Cells["ma_vt"].Value).ToString();
                            txtDuDau.Value = tien_old = decimal.Parse(currRecord.Cells["tien"].Value.ToString());
                            txtTonDau.Value = so_luong_old = decimal.Parse(currRecord.Cells["so_luong"].Value.ToString());
                            txtDuDauNT.Value = tien_nt_old = decimal.Parse(currRecord.Cells["tien_nt"].Value.ToString());
                            txtMaNt.Text = (currRecord.DataItem as System.Data.DataRowView)["ma_nt"].ToString();
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V")
                                ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString()
                                : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();

                            lbTenVT.Text = StartupBase.M_LAN.Equals("V")
                                ? (currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString()
                                : (currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                            lbDvt.Text = (currRecord.DataItem as System.Data.DataRowView)["dvt"].ToString();

                            // Warehouse and item are locked in Edit; INSD0NTXT_Update is given a
                            // single ma_kho and ma_vt pair together with both the old and the new
                            // figures.
                            txtMaVT.IsEnabled = false;
                            txtMaKho.IsEnabled = false;
                            txtNgayCt.Focus();
                        }

                        break;
                    // View fills the same fields but keeps nothing for saving; OK in View only
                    // closes the form.
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtNgayCt.Text = (currRecord.Cells["ngay_ct"].Value).ToString();
                            txtSoCt.Text = currRecord.Cells["so_ct"].Value.ToString().Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            txtMaKho.Text = (currRecord.Cells["ma_kho"].Value).ToString();
                            txtMaVT.Text = (currRecord.Cells["ma_vt"].Value).ToString();
                            txtDuDau.Value = currRecord.Cells["tien"].Value;
                            txtTonDau.Value = currRecord.Cells["so_luong"].Value;
                            txtDuDauNT.Value = currRecord.Cells["tien_nt"].Value;
                            txtMaNt.Text = (currRecord.DataItem as System.Data.DataRowView)["ma_nt"].ToString();
                            lbTenKho.Text = StartupBase.M_LAN.Equals("V")
                                ? (currRecord.DataItem as System.Data.DataRowView)["ten_kho"].ToString()
                                : (currRecord.DataItem as System.Data.DataRowView)["ten_kho2"].ToString();

                            lbTenVT.Text = StartupBase.M_LAN.Equals("V")
                               ? (currRecord.DataItem as System.Data.DataRowView)["ten_vt"].ToString()
                               : (currRecord.DataItem as System.Data.DataRowView)["ten_vt2"].ToString();
                            lbDvt.Text = (currRecord.DataItem as System.Data.DataRowView)["dvt"].ToString();
                        }
                        _confirmGridview.ButtonType = 1;
                        // Focus on the OK button is queued at Background priority, so it runs
                        // after the higher-priority loading and layout work already queued for the
                        // window.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { this._confirmGridview.pnlButton.btnOk.Focus(); }));
                        break;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Turns the form's edit-mode flag on or off through the shared XAML resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Handles OK: confirms any pending autocomplete entry, validates, warns on a duplicate
        /// document number, then saves for the current action and closes. Any exception is shown
        /// and the form stays open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                //Xử lý trường hợp so_ct, ma_tk... vừa nhập bằng máy scan mà chọn In mà không bấm tab
                if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    // If focus is still in an autocomplete box, its parent's CheckLostFocus runs
                    // first; a failed check stops the save so that a code which was scanned or
                    // typed but never confirmed is not used.
                    JalroTra.TextBoxAutoComplete acBox = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                    if (acBox.ParentControl != null)
                    {
                        if (!acBox.ParentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                }
                // IsValid shows its own message and moves focus to the failing field, so a false
                // result just ends the handler.
                if (IsValid())
                {
                    if (StartUp.currActionTask != ActionTask.View)
                    {
                        // The number is compared after trimming on both sides, so stored padding
                        // does not hide a match. The user may still choose Yes and save a
                        // duplicate; No returns focus to so_ct.
                        if (checkExistsSoCt(txtSoCt.Text.Trim()))
                        {
                            if (ExMessageBox.Show(1780, this.BindingSysObj, "Có chứng từ trùng số. Có lưu chứng từ này không?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                            {
                                txtSoCt.Focus();
                                return;
                            }
                        }
                    }

                    switch ((ActionTask)StartUp.currActionTask)
                    {
                        #region View
                        // For View, OK only closes the form; no command is sent from here.
                        case ActionTask.View:
                            Close();
                            break;
                        #endregion
                        #region Edit
                        // Edit sends ptype 1 with the kept stt_rec_nt. The follow-up update and
                        // the grid refresh run only when this call returns more than 0; the form
                        // closes either way.
                        case ActionTask.Edit:
                            SqlCommand cmd = new SqlCommand();
                            cmd.CommandText = "Exec INSD0NTXT @ptype, @stt_rec_nt, @ngay_ct, @so_ct, @ma_kho, @ma_vt, @ma_nt, @so_luong, @tien, @tien_nt, @date, @time, @user_id";
                            cmd.Parameters.Add("@ptype", System.Data.SqlDbType.Int).Value = 1;
                            cmd.Parameters.Add("@stt_rec_nt", System.Data.SqlDbType.VarChar).Value = stt_rec_nt;
                            // Only the date part of the entered date is sent, and so_ct is
                            // left-padded with spaces to the column width so stored numbers all
                            // have the same length.
                            cmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = Convert.ToDateTime(txtNgayCt.dValue).Date;
                            cmd.Parameters.Add("@so_ct", System.Data.SqlDbType.VarChar).Value = txtSoCt.Text.Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            cmd.Parameters.Add("@ma_kho", System.Data.SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                            cmd.Parameters.Add("@ma_vt", System.Data.SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                            cmd.Parameters.Add("@ma_nt", System.Data.SqlDbType.VarChar).Value = txtMaNt.Text.Trim();
                            cmd.Parameters.Add("@so_luong", System.Data.SqlDbType.Decimal).Value = txtTonDau.nValue;
                            cmd.Parameters.Add("@tien", System.Data.SqlDbType.Decimal).Value = txtDuDau.nValue;
                            cmd.Parameters.Add("@tien_nt", System.Data.SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                            cmd.Parameters.Add("@date", System.Data.SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            // The time is sent as HH:mm:ss text, for example 14:05:09, and the
                            // date as today's date without a time.
                            cmd.Parameters.Add("@time", System.Data.SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
                            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Char).Value = StartUp.M_User_Id.ToString();
                            if (BindingSysObj.ExcuteNonQuery(cmd) > 0)
                            {
                                cmd = new SqlCommand();
                                cmd.CommandText = "Exec INSD0NTXT_Update @ma_kho, @ma_vt, @so_luong, @tien, @tien_nt, @so_luong_old, @tien_old, @tien_nt_old, @date, @time, @user_id";
                                cmd.Parameters.Add("@ma_kho", System.Data.SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                cmd.Parameters.Add("@ma_vt", System.Data.SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmd.Parameters.Add("@so_luong", System.Data.SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmd.Parameters.Add("@tien", System.Data.SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmd.Parameters.Add("@tien_nt", System.Data.SqlDbType.Decimal).Value = txtDuDauNT.nValue;

                                // Old figures come from Form_Loaded; for example, changing the
                                // quantity from 10 to 15 sends @so_luong 15 and @so_luong_old 10.
                                cmd.Parameters.Add("@so_luong_old", System.Data.SqlDbType.Decimal).Value = so_luong_old ;
                                cmd.Parameters.Add("@tien_old", System.Data.SqlDbType.Decimal).Value = tien_old;
                                cmd.Parameters.Add("@tien_nt_old", System.Data.SqlDbType.Decimal).Value = tien_nt_old;

                                cmd.Parameters.Add("@date", System.Data.SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", System.Data.SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Char).Value = StartUp.M_User_Id.ToString();
                                BindingSysObj.ExcuteNonQuery(cmd);
                                // The grid record is updated in place, so the list shows the
                                // change without reloading; ten_vt is refreshed only when the item
                                // lookup has a result row, and date, time and user_name record
                                // this change.
                                currRecord.Cells["ngay_ct"].Value = txtNgayCt.dValue;
                                currRecord.Cells["so_ct"].Value = txtSoCt.Text.Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                currRecord.Cells["ma_kho"].Value = txtMaKho.Text.Trim();
                                currRecord.Cells["ma_vt"].Value = txtMaVT.Text.Trim();
                                if (txtMaVT != null && txtMaVT.RowResult != null)
                                {
                                    currRecord.Cells["ten_vt"].Value = txtMaVT.RowResult["ten_vt"].ToString().Trim();
                                }
                                currRecord.Cells["ma_nt"].Value = txtMaNt.Text.Trim();
                                currRecord.Cells["date"].Value = DateTime.Now.Date;
                                currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                currRecord.Cells["user_name"].Value = StartUp.M_User_Name;
                                currRecord.Cells["so_luong"].Value = txtTonDau.nValue;
                                currRecord.Cells["tien"].Value = txtDuDau.nValue;
                                currRecord.Cells["tien_nt"].Value = txtDuDauNT.nValue;
                            }
                            Close();
                            break;
                        #endregion
                        #region New
                        // Add first asks GetSttRec for a new key, using the document code
                        // StartUp.Ma_ct and the workstation option M_WS_ID, then inserts the row
                        // with ptype 0 under that key.
                        case ActionTask.Add:
                            string new_stt_rec_nt = string.Empty;
                            cmd = new SqlCommand();
                            cmd.CommandText = "Exec [GetSttRec] @ma_ct, @ws_id";
                            cmd.Parameters.Add("@ma_ct", System.Data.SqlDbType.VarChar).Value = StartUp.Ma_ct;
                            cmd.Parameters.Add("@ws_id", System.Data.SqlDbType.VarChar).Value = BindingSysObj.GetOption("M_WS_ID").ToString();
                            new_stt_rec_nt = BindingSysObj.ExcuteScalar(cmd).ToString();

                            cmd = new SqlCommand();
                            cmd.CommandText = "Exec INSD0NTXT @ptype, @stt_rec_nt, @ngay_ct, @so_ct, @ma_kho, @ma_vt, @ma_nt, @so_luong, @tien, @tien_nt, @date, @time, @user_id";
                            cmd.Parameters.Add("@ptype", System.Data.SqlDbType.Int).Value = 0;
                            cmd.Parameters.Add("@stt_rec_nt", System.Data.SqlDbType.VarChar).Value = new_stt_rec_nt;
                            cmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = Convert.ToDateTime(txtNgayCt.dValue).Date;
                            cmd.Parameters.Add("@so_ct", System.Data.SqlDbType.VarChar).Value = txtSoCt.Text.Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            cmd.Parameters.Add("@ma_kho", System.Data.SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                            cmd.Parameters.Add("@ma_vt", System.Data.SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                            cmd.Parameters.Add("@ma_nt", System.Data.SqlDbType.VarChar).Value = txtMaNt.Text.Trim();
                            cmd.Parameters.Add("@so_luong", System.Data.SqlDbType.Decimal).Value = txtTonDau.nValue;
                            cmd.Parameters.Add("@tien", System.Data.SqlDbType.Decimal).Value = txtDuDau.nValue;
                            cmd.Parameters.Add("@tien_nt", System.Data.SqlDbType.Decimal).Value = txtDuDauNT.nValue;
                            cmd.Parameters.Add("@date", System.Data.SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            // TimeOfDay is always shorter than a day, so its text begins with
                            // hh:mm:ss, and the first 8 characters give the same form as the Edit
                            // branch, for example 14:05:09.
                            cmd.Parameters.Add("@time", System.Data.SqlDbType.VarChar).Value = DateTime.Now.TimeOfDay.ToString().Substring(0, 8);
                            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Char).Value = StartUp.M_User_Id.ToString();
                            if (BindingSysObj.ExcuteNonQuery(cmd) > 0)
                            {
                                cmd = new SqlCommand();
                                cmd.CommandText = "Exec INSD0NTXT_Update @ma_kho, @ma_vt, @so_luong, @tien, @tien_nt, @so_luong_old, @tien_old, @tien_nt_old, @date, @time, @user_id";
                                cmd.Parameters.Add("@ma_kho", System.Data.SqlDbType.VarChar).Value = txtMaKho.Text.Trim();
                                cmd.Parameters.Add("@ma_vt", System.Data.SqlDbType.VarChar).Value = txtMaVT.Text.Trim();
                                cmd.Parameters.Add("@so_luong", System.Data.SqlDbType.Decimal).Value = txtTonDau.nValue;
                                cmd.Parameters.Add("@tien", System.Data.SqlDbType.Decimal).Value = txtDuDau.nValue;
                                cmd.Parameters.Add("@tien_nt", System.Data.SqlDbType.Decimal).Value = txtDuDauNT.nValue;

                                // A new row has no earlier figures, so zeros go in as the old
                                // values; for example, quantity 15 is sent with @so_luong_old 0.
                                cmd.Parameters.Add("@so_luong_old", System.Data.SqlDbType.Decimal).Value = 0;
                                cmd.Parameters.Add("@tien_old", System.Data.SqlDbType.Decimal).Value = 0;
                                cmd.Parameters.Add("@tien_nt_old", System.Data.SqlDbType.Decimal).Value = 0;

                                cmd.Parameters.Add("@date", System.Data.SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", System.Data.SqlDbType.VarChar).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Char).Value = StartUp.M_User_Id.ToString();
                                BindingSysObj.ExcuteNonQuery(cmd);
                                // Builds a row for the in-memory table matching the grid's
                                // columns; nam is the year of M_NGAY_KY1, not of the entered date.
                                System.Data.DataRow dtRow = StartUp.dt.NewRow();
                                dtRow["stt_rec_nt"] = new_stt_rec_nt;
                                dtRow["nam"] = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                                dtRow["ngay_ct"] = txtNgayCt.dValue;
                                dtRow["so_ct"] = txtSoCt.Text.Trim().PadLeft(BindingSysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                dtRow["ma_kho"] = txtMaKho.Text;
                                dtRow["ma_vt"] = txtMaVT.Text;
                                dtRow["ma_nt"] = txtMaNt.Text;
                                // SearchInit runs before RowResult is read so that names and dvt
                                // come from the lookup of the final code; when a lookup has no
                                // result, those name columns are left unset.
                                txtMaVT.SearchInit();
                                if (txtMaVT != null && txtMaVT.RowResult != null)
                                {
                                    dtRow["ten_vt"] = txtMaVT.RowResult["ten_vt"].ToString().Trim();
                                    dtRow["ten_vt2"] = txtMaVT.RowResult["ten_vt2"].ToString().Trim();
                                    dtRow["dvt"] = txtMaVT.RowResult["dvt"].ToString().Trim();
                                }
                                txtMaKho.SearchInit();
                                if (txtMaKho.RowResult != null)
                                {
                                    dtRow["ten_kho"] = txtMaKho.RowResult["ten_kho"].ToString().Trim();
                                    dtRow["ten_kho2"] = txtMaKho.RowResult["ten_kho2"].ToString().Trim();
                                }
                                dtRow["so_luong"] = txtTonDau.nValue;
                                dtRow["tien"] = txtDuDau.nValue;
                                dtRow["tien_nt"] = txtDuDauNT.nValue;
                                // The creation columns date0, time0 and user_name0 get the same
                                // values as the last-change columns date, time and user_name.
                                dtRow["date"] = dtRow["date0"] = DateTime.Now.Date;
                                dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                dtRow["user_name"] = dtRow["user_name0"] = StartUp.M_User_Name;
                                // After the row is added, the view is sorted by ngay_ct then
                                // so_ct, so the new row takes its place in date and number order.
                                StartUp.dt.Rows.Add(dtRow);
                                StartUp.dt.DefaultView.Sort = "ngay_ct, so_ct";
                                // Selecting the new row is queued at Background priority, so it
                                // runs after the higher-priority dispatcher work queued by the add
                                // and sort; it is skipped if StartUp.oBrowse is null.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                                {
                                    if (StartUp.oBrowse != null) StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow;
                                }));
                            }
                            Close();
                            break;
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void INSD0_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which is reported and focused; View
        /// is always valid.
        /// </summary>
        private bool IsValid()
        {
            // Checks run in this order: warehouse present, warehouse found by the lookup, item
            // present, then date.
            bool isValid = true;
            if (StartUp.currActionTask != ActionTask.View)
            {
                // SearchInit refreshes the warehouse lookup so RowResult matches the current text
                // before it is tested.
                txtMaKho.SearchInit();
                if (string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                {

                    isValid = false;
                    
                    ExMessageBox.Show(1785, this.BindingSysObj, "Chưa nhập mã kho!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    txtMaKho.IsFocus = true;
                }
                else if (txtMaKho.RowResult == null)
                {
                    isValid = false;
                    ExMessageBox.Show(1787, this.BindingSysObj, "Mã kho không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    txtMaKho.IsFocus = true;
                }
                else if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                {
                    isValid = false;
                    ExMessageBox.Show(1790, this.BindingSysObj, "Chưa nhập mã vật tư!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtMaVT.IsFocus = true;
                }
                else if ((!string.IsNullOrEmpty(txtNgayCt.dValue.ToString())) && (txtNgayCt.dValue >= StartUp.M_NGAY_KY1))
                {
                    isValid = false;
                    ExMessageBox.Show(1795, this.BindingSysObj, "Ngày chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtNgayCt.Focus();
                }
            }
            return isValid;
        }


        /// <summary>
        /// Counts cdntxt rows whose trimmed so_ct equals the given number, leaving out the row
        /// keyed by stt_rec_nt, and returns true when the count is not 0. In Edit this keeps the
        /// record being edited from counting against itself.
        /// </summary>
        private bool checkExistsSoCt(string so_ct)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Select count(stt_rec_nt) From cdntxt Where LTRIM(RTRIM(so_ct)) = @so_ct and stt_rec_nt <> @stt_rec_nt";
            cmd.Parameters.Add("@so_ct", System.Data.SqlDbType.VarChar).Value = so_ct;
            cmd.Parameters.Add("@stt_rec_nt", System.Data.SqlDbType.VarChar).Value = stt_rec_nt;
            // ExcuteScalar's result is parsed as text, so the count must come back as a plain
            // integer.
            int count = int.Parse(BindingSysObj.ExcuteScalar(cmd).ToString());
            if (count != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Escape closes the form without saving, the same as Cancel.
        /// </summary>
        private void INSD0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                Close();
        }

        /// <summary>
        /// Refreshes the item name and unit from the lookup result when focus leaves the box, using
        /// the ten_vt or ten_vt2 choice made from M_LAN, and clears both labels when the code has
        /// no result.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVT.RowResult != null)
            {
                lbTenVT.Text = StartupBase.M_LAN.Equals("V")
                    ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                lbDvt.Text = txtMaVT.RowResult["dvt"].ToString();
            }
            else
            {
                lbTenVT.Text = string.Empty;
                lbDvt.Text = string.Empty;
            }
        }
        
        /// <summary>
        /// Refreshes the warehouse name the same way, clearing it when the code is not found.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKho.RowResult != null) lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            else lbTenKho.Text = string.Empty;
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each of the GotFocus handlers selects the box's whole content, so typing replaces the
        /// old value instead of adding to it.
        /// </summary>
        private void txtTonDau_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTonDau.SelectAll();
        }

        private void txtDuDau_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuDau.SelectAll();
        }

        private void txtDuDauNT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuDauNT.SelectAll();
        }

        private void txtSoCt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSoCt.SelectAll();
        }
    }
}
