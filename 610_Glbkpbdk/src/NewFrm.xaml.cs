/*
 * Adds, edits or views one row of the table named by StartUp.sqlTableName, using the browse grid's
 * current record as its source or template. Form_Loaded sets input limits and number formats,
 * fills the controls from the record (or proposes a new code on Add), then runs the account,
 * currency and date handlers so the derived controls match the loaded values. Lost-focus handlers
 * keep the derived money boxes and the end period up to date, and lastperiod is a snapshot taken
 * on focus that stops Update_period from overwriting an end period nothing has changed.
 * _confirmGridview_OnOk validates the inputs, rejects a duplicate ma_dvcs/ma_bt pair, runs a
 * parameterized UPDATE or INSERT, and copies the saved values into the grid row or
 * StartUp.dataTable before closing. The base currency is written to the database as its code, but
 * the grid row holds a blank in its place.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Threading;

using LorlaNor;
using JalroTra;
using SmDefine;
using SmErrorLib;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace Glbkpbdk
{
    public partial class NewFrm : JalroTra.Form
    {
        /// <summary>
        /// Shared edit-mode object taken from the resource "IsInEditMode"; EnableEditMode sets its
        /// flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Grid record the form reads on Edit and View and writes back after a successful UPDATE;
        /// on Add it only supplies the code and currency used as a starting point.
        /// </summary>
        public DataRecord currRecord { get; set; }
        /// <summary>
        /// Snapshot of year*12 + start month + period count, taken on focus. Update_period compares
        /// against it and recalculates the end period only when the sum has changed. Example: year
        /// 2024, month 3, 6 periods gives 24288 + 3 + 6 = 24297.
        /// </summary>
        int lastperiod = 0;
        /// <summary>
        /// tk_cn flag of the looked-up debit account; "0" when no account matched. A value of "1"
        /// on either account makes txtma_kh required (see OnTkChanged).
        /// </summary>
        string loai_tk_no_cn = "0";
        /// <summary>
        /// tk_cn flag of the looked-up credit account, with the same rule as loai_tk_no_cn.
        /// </summary>
        string loai_tk_co_cn = "0";

        /// <summary>
        /// Chooses the record the form works on before any control is filled; Form_Loaded depends
        /// on currRecord being set here.
        /// </summary>
        public NewFrm()
        {
            // Required to initialize variables
            InitializeComponent();

            // Cast to EditModeBindingObject; a resource of another type throws here.
            this.FormInEditMode = ((EditModeBindingObject)(this.FindResource("IsInEditMode")));

            // Uses the grid's active record only when its Index is not -1. Otherwise it falls back
            // to the first record, provided the grid has any.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                currRecord = StartUp.oBrowse.ActiveRecord;
            else if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
            {
                // Takes the first record and also makes it active, so the grid selection matches
                // the record the form shows.
                this.currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
            }

            // Starts as cancelled for Add and Edit; only a completed save path in
            // _confirmGridview_OnOk sets IsCancel to false.
            this.IsCancel = !(StartUp.currActionTask == ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) _confirmGridview.ButtonType = 1; // was ConfirmGridView.ButtonTypes.Close (one button)
        }

        /// <summary>
        /// Runs the load in a fixed order: limits and formats first, then control values by action,
        /// then the lookups and date boxes that depend on those values.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the table's field list once. The three MaxLength values taken from it must be
            // set before the Add branch, because a generated code is accepted only if it fits
            // txtMa_bt.MaxLength.
            DataTable dtFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);

            txtMa_bt.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtFieldList, "ma_bt");

            txtTen_bt.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtFieldList, "ten_bt");

            txtTen_bt2.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtFieldList, "ten_bt2");

            // Format theo option
            string m_ip_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            string m_ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";

            // Foreign-amount boxes use the M_IP_TIEN_NT format. The base-amount boxes, and the
            // period-count box as well, use M_IP_TIEN.
            txtTien_nt.Format = txtTien_pb_nt.Format = txtTien_cl_nt.Format =
                txtTien_ky_nt.Format = m_ip_tien_nt;
            txtTien_cl.Format = txtTien_ky.Format = txtTien_pb.Format = txtTien.Format =
                txtSo_ky_pb.Format = m_ip_tien;

            // Default unit from the session. Edit and View overwrite it with the record's own
            // ma_dvcs.
            txtma_dvcs.Text = StartUp.M_MA_DVCS;
            System.Data.DataRowView rowView = null;
            try
            {
                switch (StartUp.currActionTask)
                {
                    // New-row defaults: zero periods, loai_pb 2 (the same default
                    // txtLoai_pb_LostFocus restores), and the base currency.
                    case ActionTask.Add:
                        txtSo_ky_pb.Value = 0;
                        txtLoai_pb.Value = 2;
                        txtma_nt.Text = StartupBase.M_MA_NT0;

                        // The current grid row serves as a template: its code can seed the next
                        // code, and its currency is carried over.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            rowView = currRecord.DataItem as DataRowView;

                            var main_ma = rowView["ma_bt"].ToString().Trim() ?? "";

                            // Automatic code generation applies only when DmdmInfo has a row for
                            // this table with increase_type 1 or 2. The table name is placed
                            // directly into the filter text.
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                            {
                                // With increase_type 2 and a non-empty template code, the next
                                // code is derived from the template. The result is kept only if it
                                // is non-empty and no longer than the column allows.
                                if (string.IsNullOrEmpty(main_ma) == false && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string str1 = SysFunc.IncreaseCode(
                                                            StartupBase.SysObj
                                                            , main_ma
                                                            , "ma_bt"
                                                            , StartUp.sqlTableName
                                                        );
                                    if (string.IsNullOrEmpty(str1) == false && str1.Length <= txtMa_bt.MaxLength)
                                        txtMa_bt.Text = str1;
                                }
                                // Falls back to GetNewMadm when no code was set: always with
                                // increase_type 1, and with type 2 whenever IncreaseCode gave
                                // nothing usable.
                                if (string.IsNullOrEmpty(txtMa_bt.Text.Trim()))
                                    txtMa_bt.Text = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                            }

                            // A blank ma_nt in a grid row stands for the base currency, matching
                            // how saves blank it; the code is restored here so the currency box is
                            // never empty.
                            if (rowView["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = rowView["ma_nt"].ToString();
                        }

                        // A session-wide unit is locked. Without one, focus is put on the unit box
                        // so the user can fill it in.
                        if (string.IsNullOrEmpty(StartUp.M_MA_DVCS) == false)
                        {
                            txtma_dvcs.IsReadOnly = true;
                        }
                        else
                        {
                            txtma_dvcs.IsFocus = true;
                        }
                        // Called directly with null arguments, because the handler reads only its
                        // controls. This applies the base-currency rule to the foreign-amount
                        // boxes before the user types.
                        txtma_nt_LostFocus(null, null);
                        txtMa_bt.Focus();

                        break;
                    // Some fields are read through the grid's Cells and others straight from the
                    // DataRowView; both come from the same record.
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            rowView = currRecord.DataItem as DataRowView;

                            txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_bt.Text = currRecord.Cells["ma_bt"].Value.ToString();
                            txtTen_bt.Text = currRecord.Cells["ten_bt"].Value.ToString();
                            txtTen_bt2.Text = rowView["ten_bt2"].ToString();
                            txtLoai_pb.Text = rowView["loai_pb"].ToString();
                            txtMonth1.Text = rowView["ky_bd"].ToString();
                            TxtYear1.Text = rowView["nam_bd"].ToString();
                            txtMonth2.Text = rowView["ky_kt"].ToString();
                            TxtYear2.Text = rowView["nam_kt"].ToString();
                            txtTk_no.Text = rowView["tk_no"].ToString();
                            txtTk_co.Text = rowView["tk_co"].ToString();
                            if (rowView["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = rowView["ma_nt"].ToString();

                            txtSo_ky_pb.Value = currRecord.Cells["so_ky_pb"].Value;
                            txtTien_nt.Value = currRecord.Cells["tien_nt"].Value;
                            txtTien.Value = currRecord.Cells["tien"].Value;

                            // Money columns go through ParseDecimal, so a DBNull or blank value
                            // shows as 0 instead of throwing.
                            txtTien_pb_nt.Value = ParseDecimal(rowView["tien_pb_nt"].ToString(), 0);
                            txtTien_pb.Value = ParseDecimal(rowView["tien_pb"].ToString(), 0);
                            txtTien_cl_nt.Value = ParseDecimal(rowView["tien_cl_nt"].ToString(), 0);
                            txtTien_cl.Value = ParseDecimal(rowView["tien_cl"].ToString(), 0);
                            txtTien_ky_nt.Value = ParseDecimal(rowView["tien_ky_nt"].ToString(), 0);
                            txtTien_ky.Value = ParseDecimal(rowView["tien_ky"].ToString(), 0);

                            txtma_kh.Text = rowView["ma_kh"].ToString();
                            txtma_vv.Text = rowView["ma_vv"].ToString();
                            txtMa_bpht.Text = rowView["ma_bpht"].ToString();
                            txtma_phi.Text = rowView["ma_phi"].ToString();
                            txtMa_hd.Text = rowView["ma_hd"].ToString();
                            txtMa_hdm.Text = rowView["ma_hdm"].ToString();
                            txtMa_sp.Text = rowView["ma_sp"].ToString();
                            txtSo_lsx.Text = rowView["so_lsx"].ToString();
                            txtMa_td.Text = rowView["ma_td"].ToString();
                            txtMa_td2.Text = rowView["ma_td2"].ToString();
                            txtMa_td3.Text = rowView["ma_td3"].ToString();

                            // Looks for any ctpbdk row that references this stt_rec_bt. The result
                            // decides which fields stay editable.
                            SqlCommand ccmd = new SqlCommand("SELECT TOP 1 stt_rec_bt FROM ctpbdk WHERE stt_rec_bt = @stt_rec_bt");
                            ccmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = rowView["stt_rec_bt"].ToString().Trim();

                            DataSet dsList = Sql.ExcuteReader(ccmd);
                            DataTable dtsus = dsList.Tables[0].Copy();
                            // When at least one ctpbdk row exists, the code, period count and
                            // start/end period boxes are disabled, so only the other fields can
                            // change; focus moves to the name. Otherwise focus starts on the code.
                            if (dtsus.Rows.Count > 0)
                            {
                                txtMa_bt.IsEnabled = false;
                                txtSo_ky_pb.IsEnabled = false;
                                txtMonth1.IsEnabled = false;
                                TxtYear1.IsEnabled = false;
                                txtMonth2.IsEnabled = false;
                                TxtYear2.IsEnabled = false;
                                txtTen_bt.Focus();
                            }
                            else
                                txtMa_bt.Focus();
                        }
                        break;
                    // Loads the same values as Edit but skips the ctpbdk check; Save in this mode
                    // only closes the form.
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            rowView = currRecord.DataItem as DataRowView;

                            txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_bt.Text = currRecord.Cells["ma_bt"].Value.ToString();
                            txtTen_bt.Text = currRecord.Cells["ten_bt"].Value.ToString();
                            txtTen_bt2.Text = rowView["ten_bt2"].ToString();
                            txtLoai_pb.Text = rowView["loai_pb"].ToString();
                            txtMonth1.Text = rowView["ky_bd"].ToString();
                            TxtYear1.Text = rowView["nam_bd"].ToString();
                            txtMonth2.Text = rowView["ky_kt"].ToString();
                            TxtYear2.Text = rowView["nam_kt"].ToString();
                            txtTk_no.Text = rowView["tk_no"].ToString();
                            txtTk_co.Text = rowView["tk_co"].ToString();
                            if (rowView["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = rowView["ma_nt"].ToString();

                            txtSo_ky_pb.Value = currRecord.Cells["so_ky_pb"].Value;
                            txtTien_nt.Value = currRecord.Cells["tien_nt"].Value;
                            txtTien.Value = currRecord.Cells["tien"].Value;

                            txtTien_pb_nt.Value = ParseDecimal(rowView["tien_pb_nt"].ToString(), 0);
                            txtTien_pb.Value = ParseDecimal(rowView["tien_pb"].ToString(), 0);
                            txtTien_cl_nt.Value = ParseDecimal(rowView["tien_cl_nt"].ToString(), 0);
                            txtTien_cl.Value = ParseDecimal(rowView["tien_cl"].ToString(), 0);
                            txtTien_ky_nt.Value = ParseDecimal(rowView["tien_ky_nt"].ToString(), 0);
                            txtTien_ky.Value = ParseDecimal(rowView["tien_ky"].ToString(), 0);

                            txtma_kh.Text = rowView["ma_kh"].ToString();
                            txtma_vv.Text = rowView["ma_vv"].ToString();
                            txtMa_bpht.Text = rowView["ma_bpht"].ToString();
                            txtma_phi.Text = rowView["ma_phi"].ToString();
                            txtMa_hd.Text = rowView["ma_hd"].ToString();
                            txtMa_hdm.Text = rowView["ma_hdm"].ToString();
                            txtMa_sp.Text = rowView["ma_sp"].ToString();
                            txtSo_lsx.Text = rowView["so_lsx"].ToString();
                            txtMa_td.Text = rowView["ma_td"].ToString();
                            txtMa_td2.Text = rowView["ma_td2"].ToString();
                            txtMa_td3.Text = rowView["ma_td3"].ToString();
                        }
                        break;
                }

                // Each account box is initialized and then its lost-focus handler runs, which
                // fills the account name and tk_cn flag. Each handler also calls OnTkChanged, so
                // the requirement on txtma_kh reflects both accounts.
                txtTk_no.SearchInit();
                txtTk_no_LostFocus(null, null);
                txtTk_co.SearchInit();
                txtTk_co_LostFocus(null, null);
                txtma_nt_LostFocus(null, null);

                // Converts the loaded periods to dates. On Add the period boxes may be empty;
                // ShowDay swallows the conversion error and the date boxes are left unchanged.
                ShowDay();
            }
            catch (Exception llException)
            {
                // Any load error is reported, and the form stays open with whatever controls were
                // already filled.
                MessageBox.Show(llException.Message);
            }

            
        }

        /// <summary>
        /// Toggles the shared edit-mode flag that XAML bindings read through the IsInEditMode
        /// resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;

        }

        /// <summary>
        /// Save handler. View just closes; Add and Edit validate in a fixed order, stopping at the
        /// first failure, check for a duplicate, write to the database and then update the grid's
        /// data.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
            }
            else
            {
                try
                {
                    // Matches only the exact TextBoxAutoComplete type. If that box has a parent
                    // control whose CheckLostFocus fails, saving stops without a message from this
                    // method.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        var affc = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (affc.ParentControl != null)
                        {
                            if (!affc.ParentControl.CheckLostFocus()) return;
                        }
                    }

                    if (string.IsNullOrEmpty(txtMa_bt.Text.Trim()))
                    {
                        ExMessageBox.Show(1905, "Chưa nhập mã bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_bt.Focus();
                        return;
                    }
                    if (string.IsNullOrEmpty(txtTen_bt.Text.Trim()))
                    {
                        ExMessageBox.Show(1910, "Chưa nhập tên bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTen_bt.Focus();
                        return;
                    }
                    // TryParse leaves 0 when a box is empty or non-numeric, so such input fails
                    // the range checks that follow.
                    int nam1 = 0, ky1 = 0, nam2 = 0, ky2 = 0;
                    int.TryParse(TxtYear1.Text, out nam1);
                    int.TryParse(txtMonth1.Text, out ky1);
                    int.TryParse(TxtYear2.Text, out nam2);
                    int.TryParse(txtMonth2.Text, out ky2);

                    // Start month must be 1–12 and start year 1900–2700. Each failure shows its
                    // message, focuses the box and selects its text.
                    if (ky1 < 1 || ky1 > 12)
                    {
                        ExMessageBox.Show(1361, "Kỳ bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMonth1.Focus();
                        txtMonth1.SelectAll();
                        return;
                    }
                    if (nam1 < 1900 || nam1 > 2700)
                    {
                        ExMessageBox.Show(1366, "Năm bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TxtYear1.Focus();
                        TxtYear1.SelectAll();
                        return;
                    }
                    if (ky2 < 1 || ky2 > 12)
                    {
                        ExMessageBox.Show(1363, "Kỳ kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMonth2.Focus();
                        txtMonth2.SelectAll();
                        return;
                    }
                    // End year must also be within range and not earlier than the start year.
                    // Same-year ordering is checked next, through the dates.
                    if (nam2 < 1900 || nam2 > 2700 || nam1 > nam2)
                    {
                        ExMessageBox.Show(1364, "Năm kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TxtYear2.Focus();
                        TxtYear2.SelectAll();
                        return;
                    }
                    // Compares the dates ShowDay computed, which catches a reversed order within
                    // one year. Example: start 3/2024 and end 1/2024 pass the year checks but fail
                    // here.
                    if (txtngay_bd.dValue > txtngay_kt.dValue)
                    {
                        ExMessageBox.Show(370, "Kỳ bắt đầu không được lớn hơn kỳ kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMonth1.Focus();
                        txtMonth1.SelectAll();
                        return;
                    }

                    // Both accounts are required.
                    if (string.IsNullOrEmpty(txtTk_no.Text.Trim()))
                    {
                        ExMessageBox.Show(1915, "Chưa nhập tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTk_no.IsFocus = true;
                        return;
                    }
                    if (string.IsNullOrEmpty(txtTk_co.Text.Trim()))
                    {
                        ExMessageBox.Show(1920, "Chưa nhập tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTk_co.IsFocus = true;
                        return;
                    }
                    // txtma_kh's own check respects AllowEmty, which OnTkChanged sets from the
                    // accounts' tk_cn flags, so a customer code is required only when either flag
                    // is "1".
                    if (txtma_kh.CheckLostFocus()==false)
                    {
                        ExMessageBox.Show(929,"Chưa nhập mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_kh.IsFocus = true;
                        return;
                    }

                    DataRowView rowView = null;
                    string stt_rec_bt = "";
                    
                    string sWhere;
                    string strSql_check;
                    switch (StartUp.currActionTask)
                    {
                        case ActionTask.View:
                            this.IsCancel = false;
                            this.Close();
                            break;
                        // Edit path: check for duplicates against other rows, update by
                        // stt_rec_bt, then mirror the values into the grid row.
                        case ActionTask.Edit:
                            rowView = currRecord.DataItem as DataRowView;
                            // Opens an edit on the row view; EndEdit below commits the changes
                            // made to it after a successful save.
                            rowView.BeginEdit();

                            stt_rec_bt = rowView["stt_rec_bt"].ToString();

                            // Excludes the row being edited by stt_rec_bt, so keeping the same
                            // unit and code is not reported as a duplicate.
                            sWhere = "stt_rec_bt != @stt_rec_bt AND ma_dvcs = @ma_dvcs AND ma_bt = @ma_bt";
                            // The table name is built into the text; every value is passed as a
                            // parameter.
                            strSql_check = "Select * from " + StartUp.sqlTableName + " WHERE " + sWhere;

                            SqlCommand sqlCommand1 = new SqlCommand(strSql_check);
                            sqlCommand1.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                            sqlCommand1.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                            sqlCommand1.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                            DataSet dsList1 = Sql.ExcuteReader(sqlCommand1);
                            DataTable dtList1 = dsList1.Tables[0];
                            if (dtList1.Rows.Count != 0)
                            {

                                ExMessageBox.Show(1900,"Trùng bút toán!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                                txtMa_bt.Focus();
                                return;
                            }

                            // Rewrites every editable column plus the date, time and user columns
                            // of the last change. The creation columns (date0, time0, user_id0,
                            // user_name0) are not touched.
                            string sql1 = "UPDATE " + StartUp.sqlTableName + " Set ";
                            sql1 += "ma_dvcs =@ma_dvcs, ";
                            sql1 += "ma_bt =@ma_bt, ";
                            sql1 += "ten_bt =@ten_bt, ";
                            sql1 += "ten_bt2 =@ten_bt2, ";
                            sql1 += "loai_pb =@loai_pb, ";
                            sql1 += "so_ky_pb=@so_ky_pb, ";
                            sql1 += "ky_bd=@ky_bd, ";
                            sql1 += "nam_bd=@nam_bd, ";
                            sql1 += "ngay_bd=@ngay_bd, ";
                            sql1 += "ky_kt=@ky_kt, ";
                            sql1 += "nam_kt=@nam_kt, ";
                            sql1 += "ngay_kt=@ngay_kt, ";
                            sql1 += "tk_no=@tk_no, ";
                            sql1 += "tk_co=@tk_co, ";
                            sql1 += "ma_nt=@ma_nt, ";
                            sql1 += "tien=@tien, ";
                            sql1 += "tien_pb=@tien_pb, ";
                            sql1 += "tien_cl=@tien_cl, ";
                            sql1 += "tien_ky=@tien_ky, ";
                            sql1 += "tien_nt=@tien_nt, ";
                            sql1 += "tien_pb_nt=@tien_pb_nt, ";
                            sql1 += "tien_cl_nt=@tien_cl_nt, ";
                            sql1 += "tien_ky_nt=@tien_ky_nt, ";
                            sql1 += "ma_kh=@ma_kh, ";
                            sql1 += "ma_vv=@ma_vv, ";
                            sql1 += "ma_phi=@ma_phi, ";
                            sql1 += "ma_bpht=@ma_bpht, ";
                            sql1 += "ma_hd=@ma_hd, ";
                            sql1 += "ma_hdm=@ma_hdm, ";
                            sql1 += "ma_sp=@ma_sp, ";
                            sql1 += "so_lsx=@so_lsx, ";
                            sql1 += "ma_td=@ma_td, ";
                            sql1 += "ma_td2=@ma_td2, ";
                            sql1 += "ma_td3=@ma_td3, ";
                            sql1 += "[date]=@date, ";
                            sql1 += "[time]=@time, ";
                            sql1 += "user_id=@user_id, ";
                            sql1 += "user_name=@user_name ";
                            sql1 += " WHERE stt_rec_bt = @stt_rec_bt";
 
                            SqlCommand sqlSelect1 = new SqlCommand();
                            sqlSelect1.CommandText = sql1;
                            sqlSelect1.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                            sqlSelect1.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                            sqlSelect1.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim();
                            sqlSelect1.Parameters.Add("@ten_bt2", SqlDbType.NVarChar).Value = txtTen_bt2.Text.Trim();
                            sqlSelect1.Parameters.Add("@loai_pb", SqlDbType.VarChar).Value = txtLoai_pb.Text.Trim();
                            // The period count is sent as a Decimal from nValue; months and years
                            // go as Int from the editors' Value.
                            sqlSelect1.Parameters.Add("@so_ky_pb", SqlDbType.Decimal).Value = txtSo_ky_pb.nValue;
                            sqlSelect1.Parameters.Add("@ky_bd", SqlDbType.Int).Value = txtMonth1.Value;
                            sqlSelect1.Parameters.Add("@nam_bd", SqlDbType.Int).Value = TxtYear1.Value;
                            sqlSelect1.Parameters.Add("@ngay_bd", SqlDbType.SmallDateTime).Value = txtngay_bd.Value;
                            sqlSelect1.Parameters.Add("@ky_kt", SqlDbType.Int).Value = txtMonth2.Value;
                            sqlSelect1.Parameters.Add("@nam_kt", SqlDbType.Int).Value = TxtYear2.Value;
                            sqlSelect1.Parameters.Add("@ngay_kt", SqlDbType.SmallDateTime).Value = txtngay_kt.Value;
                            sqlSelect1.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = txtTk_no.Text.Trim();
                            sqlSelect1.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = txtTk_co.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                            sqlSelect1.Parameters.Add("@tien", SqlDbType.Decimal).Value = txtTien.nValue;
                            sqlSelect1.Parameters.Add("@tien_pb", SqlDbType.Decimal).Value = txtTien_pb.nValue;
                            sqlSelect1.Parameters.Add("@tien_cl", SqlDbType.Decimal).Value = txtTien_cl.nValue;
                            sqlSelect1.Parameters.Add("@tien_ky", SqlDbType.Decimal).Value = txtTien_ky.nValue;
                            sqlSelect1.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = txtTien_nt.nValue;
                            sqlSelect1.Parameters.Add("@tien_pb_nt", SqlDbType.Decimal).Value = txtTien_pb_nt.nValue;
                            sqlSelect1.Parameters.Add("@tien_cl_nt", SqlDbType.Decimal).Value = txtTien_cl_nt.nValue;
                            sqlSelect1.Parameters.Add("@tien_ky_nt", SqlDbType.Decimal).Value = txtTien_ky_nt.nValue;
                            sqlSelect1.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtma_kh.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = txtma_phi.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMa_bpht.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMa_hd.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtMa_hdm.Text.Trim();

                            sqlSelect1.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMa_sp.Text.Trim();
                            sqlSelect1.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMa_td.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_td2", SqlDbType.VarChar).Value = txtMa_td2.Text.Trim();
                            sqlSelect1.Parameters.Add("@ma_td3", SqlDbType.VarChar).Value = txtMa_td3.Text.Trim();

                            // date is sent as today's date with no time part; time is sent as
                            // "HH:mm:ss" text.
                            sqlSelect1.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            sqlSelect1.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                            sqlSelect1.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            // The user name is taken from the first row of UserInfo.
                            sqlSelect1.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            // The grid row is updated only if the UPDATE reported at least one
                            // affected row. The form closes either way.
                            if (Sql.ExcuteNonQuery(sqlSelect1) > 0)
                            {
                                // Fields shown as grid cells are set through Cells; the rest are
                                // set on the row view.
                                currRecord.Cells["ma_dvcs"].Value = txtma_dvcs.Text.Trim();
                                currRecord.Cells["ma_bt"].Value = txtMa_bt.Text;
                                currRecord.Cells["ten_bt"].Value = txtTen_bt.Text;
                                rowView["ten_bt2"] = txtTen_bt2.Text;
                                rowView["loai_pb"] = txtLoai_pb.Text;
                                rowView["so_ky_pb"] = txtSo_ky_pb.nValue;
                                rowView["ky_bd"] = txtMonth1.Value;
                                rowView["nam_bd"] = TxtYear1.Value;
                                rowView["ngay_bd"] = txtngay_bd.Value;
                                rowView["ky_kt"] = txtMonth2.Value;
                                rowView["nam_kt"] = TxtYear2.Value;
                                rowView["ngay_kt"] = txtngay_kt.Value;

                                currRecord.Cells["tk_no"].Value = txtTk_no.Text;
                                currRecord.Cells["tk_co"].Value = txtTk_co.Text;

                                currRecord.Cells["tien"].Value = txtTien.nValue;
                                currRecord.Cells["tien_nt"].Value = txtTien_nt.nValue;
                                rowView["ma_nt"] = txtma_nt.Text;
                                rowView["tien_pb"] = txtTien_pb.nValue;
                                rowView["tien_pb_nt"] = txtTien_pb_nt.nValue;
                                rowView["tien_cl"] = txtTien_cl.nValue;
                                rowView["tien_cl_nt"] = txtTien_cl_nt.nValue;
                                rowView["tien_ky"] = txtTien_ky.nValue;
                                rowView["tien_ky_nt"] = txtTien_ky_nt.nValue;
                                rowView["ma_kh"] = txtma_kh.Text;
                                rowView["ma_vv"] = txtma_vv.Text;
                                rowView["ma_phi"] = txtma_phi.Text;
                                rowView["ma_bpht"] = txtMa_bpht.Text;
                                rowView["ma_hd"] = txtMa_hd.Text;
                                rowView["ma_hdm"] = txtMa_hdm.Text;

                                rowView["ma_sp"] = txtMa_sp.Text;
                                rowView["so_lsx"] = txtSo_lsx.Text;
                                rowView["ma_td"] = txtMa_td.Text;
                                rowView["ma_td2"] = txtMa_td2.Text;
                                rowView["ma_td3"] = txtMa_td3.Text;

                                // In the grid row the date column holds a short date string, not
                                // the DateTime sent to the database.
                                rowView["date"] = DateTime.Now.Date.ToShortDateString();
                                rowView["time"] = DateTime.Now.ToString("HH:mm:ss");
                                rowView["user_id"] = StartUp.M_User_Id;
                                rowView["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                // Recomputes both display names for the allocation type from the
                                // saved loai_pb, so the grid text follows the new value.
                                rowView["ten_loai"] = StartUp.GetTen_loai_pb(rowView["loai_pb"].ToString().Trim());
                                rowView["ten_loai2"] = StartUp.GetTen_loai_pb2(rowView["loai_pb"].ToString().Trim());

                                // Blanks the base currency in the grid row to match how rows are
                                // held there; Form_Loaded maps the blank back to M_MA_NT0.
                                if (rowView["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
                                    rowView["ma_nt"] = "";
                            }

                            this.IsCancel = false;
                            rowView.EndEdit();
                            this.Close();
                            break;
                        // Add path: reject a unit/code pair that already exists anywhere in the
                        // table, get a new key, insert, then add a matching row to
                        // StartUp.dataTable.
                        case ActionTask.Add:
                            sWhere = "ma_dvcs = @ma_dvcs AND ma_bt = @ma_bt";
                            strSql_check = "Select * from " + StartUp.sqlTableName + " WHERE " + sWhere;

                            SqlCommand sqlCommand = new SqlCommand(strSql_check);
                            sqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                            sqlCommand.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                            DataSet dsList = Sql.ExcuteReader(sqlCommand);
                            DataTable dtList = dsList.Tables[0];
                            if (dtList.Rows.Count != 0)
                            {

                                ExMessageBox.Show(1900,"Trùng bút toán!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                                txtMa_bt.Focus();
                                return;
                            }
                            // The key is requested only after the duplicate check has passed.
                            stt_rec_bt = GetNewStt_rec_bt();
                           
                            // Sets the creation columns (date0, time0, user_id0, user_name0) and
                            // the last-change columns to the same current user and time.
                            string sql = "INSERT INTO " + StartUp.sqlTableName + " (stt_rec_bt, ma_dvcs,ma_bt,ten_bt,ten_bt2,loai_pb,so_ky_pb,ky_bd,nam_bd, ngay_bd,ky_kt,nam_kt, ngay_kt,tk_no,tk_co,ma_nt,tien,tien_pb,tien_cl,tien_ky,tien_nt,tien_pb_nt,tien_cl_nt,tien_ky_nt,ma_kh,ma_vv,ma_phi,ma_bpht,ma_hd,ma_hdm,ma_sp,so_lsx,ma_td,ma_td2,ma_td3,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
                            sql += "VALUES ";
                            sql += " (@stt_rec_bt, @ma_dvcs,@ma_bt,@ten_bt,@ten_bt2,@loai_pb,@so_ky_pb,@ky_bd,@nam_bd, @ngay_bd,@ky_kt,@nam_kt,@Ngay_kt,@tk_no,@tk_co,@ma_nt,@tien,@tien_pb,@tien_cl,@tien_ky,@tien_nt,@tien_pb_nt,@tien_cl_nt,@tien_ky_nt,@ma_kh,@ma_vv,@ma_phi,@ma_bpht,@ma_hd,@ma_hdm,@ma_sp,@so_lsx,@ma_td,@ma_td2,@ma_td3, @date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";


                            SqlCommand sqlInsert = new SqlCommand();
                            sqlInsert.CommandText = sql;
                            sqlInsert.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                            sqlInsert.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                            sqlInsert.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim();
                            sqlInsert.Parameters.Add("@ten_bt2", SqlDbType.NVarChar).Value = txtTen_bt2.Text.Trim();
                            sqlInsert.Parameters.Add("@loai_pb", SqlDbType.VarChar).Value = txtLoai_pb.Text.Trim();
                            sqlInsert.Parameters.Add("@so_ky_pb", SqlDbType.Decimal).Value = txtSo_ky_pb.nValue;
                            sqlInsert.Parameters.Add("@ky_bd", SqlDbType.Int).Value = txtMonth1.Value;
                            sqlInsert.Parameters.Add("@nam_bd", SqlDbType.Int).Value = TxtYear1.Value;
                            sqlInsert.Parameters.Add("@ngay_bd", SqlDbType.SmallDateTime).Value = txtngay_bd.Value;
                            sqlInsert.Parameters.Add("@ky_kt", SqlDbType.Int).Value = txtMonth2.Value;
                            sqlInsert.Parameters.Add("@nam_kt", SqlDbType.Int).Value = TxtYear2.Value;
                            sqlInsert.Parameters.Add("@ngay_kt", SqlDbType.SmallDateTime).Value = txtngay_kt.Value;
                            sqlInsert.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = txtTk_no.Text.Trim();
                            sqlInsert.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = txtTk_co.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                            sqlInsert.Parameters.Add("@tien", SqlDbType.Decimal).Value = txtTien.nValue;
                            sqlInsert.Parameters.Add("@tien_pb", SqlDbType.Decimal).Value = txtTien_pb.nValue;
                            sqlInsert.Parameters.Add("@tien_cl", SqlDbType.Decimal).Value = txtTien_cl.nValue;
                            sqlInsert.Parameters.Add("@tien_ky", SqlDbType.Decimal).Value = txtTien_ky.nValue;
                            sqlInsert.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = txtTien_nt.nValue;
                            sqlInsert.Parameters.Add("@tien_pb_nt", SqlDbType.Decimal).Value = txtTien_pb_nt.nValue;
                            sqlInsert.Parameters.Add("@tien_cl_nt", SqlDbType.Decimal).Value = txtTien_cl_nt.nValue;
                            sqlInsert.Parameters.Add("@tien_ky_nt", SqlDbType.Decimal).Value = txtTien_ky_nt.nValue;
                            sqlInsert.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtma_kh.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = txtma_phi.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMa_bpht.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMa_hd.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtMa_hdm.Text.Trim();

                            sqlInsert.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMa_sp.Text.Trim();
                            sqlInsert.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMa_td.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_td2", SqlDbType.VarChar).Value = txtMa_td2.Text.Trim();
                            sqlInsert.Parameters.Add("@ma_td3", SqlDbType.VarChar).Value = txtMa_td3.Text.Trim();

                            sqlInsert.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            sqlInsert.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                            sqlInsert.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            sqlInsert.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            sqlInsert.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            sqlInsert.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                            sqlInsert.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            sqlInsert.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            // The local row is added only when the INSERT reports at least one
                            // affected row.
                            if (Sql.ExcuteNonQuery(sqlInsert) > 0)
                            {
                       
                                // Built from StartUp.dataTable's schema so it can be added to that
                                // table; it carries the same values as the INSERT plus the two
                                // display names.
                                DataRow dtRow = StartUp.dataTable.NewRow();
                                dtRow["stt_rec_bt"] = stt_rec_bt;
                                dtRow["ma_dvcs"] = txtma_dvcs.Text.Trim();
                                dtRow["ma_bt"] = txtMa_bt.Text;
                                dtRow["ten_bt"] = txtTen_bt.Text;
                                dtRow["ten_bt2"] = txtTen_bt2.Text;
                                dtRow["loai_pb"] = txtLoai_pb.Text;
                                dtRow["so_ky_pb"] = txtSo_ky_pb.nValue;
                                dtRow["ky_bd"] = txtMonth1.Value;
                                dtRow["nam_bd"] = TxtYear1.Value;
                                dtRow["ngay_bd"] = txtngay_bd.Value;
                                dtRow["ky_kt"] = txtMonth2.Value;
                                dtRow["nam_kt"] = TxtYear2.Value;
                                dtRow["ngay_kt"] = txtngay_kt.Value;
                                dtRow["tk_no"] = txtTk_no.Text;
                                dtRow["tk_co"] = txtTk_co.Text;
                                dtRow["ma_nt"] = txtma_nt.Text;
                                dtRow["tien"] = txtTien.nValue;
                                dtRow["tien_nt"] = txtTien_nt.nValue;
                                dtRow["tien_pb"] = txtTien_pb.nValue;
                                dtRow["tien_pb_nt"] = txtTien_pb_nt.nValue;
                                dtRow["tien_cl"] = txtTien_cl.nValue;
                                dtRow["tien_cl_nt"] = txtTien_cl_nt.nValue;
                                dtRow["tien_ky"] = txtTien_ky.nValue;
                                dtRow["tien_ky_nt"] = txtTien_ky_nt.nValue;
                                dtRow["ma_kh"] = txtma_kh.Text;
                                dtRow["ma_vv"] = txtma_vv.Text;
                                dtRow["ma_phi"] = txtma_phi.Text;
                                dtRow["ma_bpht"] = txtMa_bpht.Text;
                                dtRow["ma_hd"] = txtMa_hd.Text;
                                dtRow["ma_hdm"] = txtMa_hdm.Text;
                                dtRow["ma_sp"] = txtMa_sp.Text;
                                dtRow["so_lsx"] = txtSo_lsx.Text;
                                dtRow["ma_td"] = txtMa_td.Text;
                                dtRow["ma_td2"] = txtMa_td2.Text;
                                dtRow["ma_td3"] = txtMa_td3.Text;

                                // Chained assignments give the creation and last-change columns
                                // identical values in the grid row.
                                dtRow["date"] = dtRow["date0"] = DateTime.Now.Date.ToShortDateString();
                                dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                dtRow["user_id"] = dtRow["user_id0"] = StartUp.M_User_Id;
                                dtRow["user_name"] = dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dtRow["ten_loai"] = StartUp.GetTen_loai_pb(dtRow["loai_pb"].ToString().Trim());
                                dtRow["ten_loai2"] = StartUp.GetTen_loai_pb2(dtRow["loai_pb"].ToString().Trim());

                                if (dtRow["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
                                    dtRow["ma_nt"] = "";

                                StartUp.dataTable.Rows.Add(dtRow);

                                // Selecting the new row is deferred to Background priority, so it
                                // runs after this handler and the row addition have been
                                // processed.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow; }));

                            }

                            this.IsCancel = false;
                            this.Close();
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    // Any error is reported and the form stays open. If the error happens in Edit
                    // after BeginEdit, the row view is left in edit mode.
                    MessageBox.Show(ex.Message);
                }
            }


        }

        #region UDF's

        /// <summary>
        /// Returns the key for a new row from the stored procedure, passing StartUp.Ma_ct. If the
        /// scalar call returns null, it falls back to the literal "A0000001" followed by Ma_ct.
        /// </summary>
        private string GetNewStt_rec_bt()
        {
            var cmd = new SqlCommand("EXEC [dbo].[Gldmpbdk-GetSttRec] @Ma_ct");
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUp.Ma_ct;
            var obj = Sql.ExcuteScalar(cmd);
            if (obj == null) return "A0000001" + StartUp.Ma_ct;
            else return obj.ToString();
        }
        #endregion

        #region Event's
        /// <summary>
        /// If the box's value does not parse, it is reset to 0; then the difference and per-period
        /// amounts are recomputed from the current values.
        /// </summary>
        private void txtTien_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal nValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out nValue))
                txtTien.Value = 0;
            
            UpdateMoney();
        }

        /// <summary>
        /// Same reset-and-recompute for the allocated amount, which feeds the difference in
        /// UpdateMoney.
        /// </summary>
        private void txtTien_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal nValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out nValue))
                txtTien_pb.Value = 0;

            UpdateMoney();
        }

        /// <summary>
        /// Foreign-currency counterpart: reset an unparsable value to 0, then run UpdateMoney_NT.
        /// </summary>
        private void txtTien_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal nValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out nValue))
                txtTien_nt.Value = 0;
            
            UpdateMoney_NT();
        }

        /// <summary>
        /// Foreign allocated amount: reset if unparsable, then recompute the foreign difference.
        /// </summary>
        private void txtTien_pb_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal nValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out nValue))
                txtTien_pb_nt.Value = 0;

            UpdateMoney_NT();
        }

        /// <summary>
        /// Selects the whole amount on focus so typing replaces it; the other GotFocus handlers
        /// below do the same for their boxes.
        /// </summary>
        private void txtTien_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien.SelectAll();
        }

        private void txtTien_pb_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_pb.SelectAll();
        }

        private void txtTien_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_nt.SelectAll();
        }

        private void txtTien_pb_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_pb_nt.SelectAll();
        }

        /// <summary>
        /// An emptied type box goes back to "2", the same default Add uses.
        /// </summary>
        private void txtLoai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtLoai_pb.Text == "") txtLoai_pb.Text = "2";
        }

        /// <summary>
        /// RowResult is null when the typed account matched nothing. In that case the name is
        /// cleared and the flag becomes "0"; otherwise the name is ten_tk when M_LAN is "V" and
        /// ten_tk2 for any other language.
        /// </summary>
        private void txtTk_no_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_no.RowResult == null)
            {
                txtTen_tk_no.Text = "";
                loai_tk_no_cn = "0";
            }
            else
            {
                txtTen_tk_no.Text = (StartupBase.M_LAN == "V" ? txtTk_no.RowResult["ten_tk"].ToString() : txtTk_no.RowResult["ten_tk2"].ToString());
                loai_tk_no_cn = txtTk_no.RowResult["tk_cn"].ToString().Trim();
            }

            OnTkChanged();
        }

        /// <summary>
        /// Credit-account counterpart of txtTk_no_LostFocus; it updates loai_tk_co_cn and then
        /// recomputes the customer requirement.
        /// </summary>
        private void txtTk_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_co.RowResult == null)
            {
                txtTen_tk_co.Text = "";
                loai_tk_co_cn = "0";
            }
            else
            {
                txtTen_tk_co.Text = (StartupBase.M_LAN == "V" ? txtTk_co.RowResult["ten_tk"].ToString() : txtTk_co.RowResult["ten_tk2"].ToString());
                loai_tk_co_cn = txtTk_co.RowResult["tk_cn"].ToString().Trim();
            }

            OnTkChanged();
        }

        /// <summary>
        /// Exact, untrimmed comparison with the base currency code. For the base currency, all four
        /// foreign boxes are disabled and zeroed; for any other currency they are enabled and keep
        /// their values.
        /// </summary>
        private void txtma_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            bool isMaNt0 = txtma_nt.Text.Equals(StartupBase.M_MA_NT0);

            txtTien_nt.IsEnabled = !isMaNt0;
            txtTien_pb_nt.IsEnabled = !isMaNt0;
            txtTien_cl_nt.IsEnabled = !isMaNt0;
            txtTien_ky_nt.IsEnabled = !isMaNt0;

            if (isMaNt0)
            {
                txtTien_nt.Value = txtTien_pb_nt.Value = txtTien_cl_nt.Value = txtTien_ky_nt.Value = 0;
            }

            // Recomputes the foreign derived amounts, which become 0 once the inputs are zeroed.
            UpdateMoney_NT();
        }

        private void txtTien_cl_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_cl_nt.SelectAll();
        }

        private void txtTien_cl_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_cl.SelectAll();
        }

        private void txtTien_ky_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_ky_nt.SelectAll();
        }

        private void txtTien_ky_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTien_ky.SelectAll();
        }

        /// <summary>
        /// A valid count recomputes both sets of derived amounts; an invalid one is reset to 0
        /// without recomputing.
        /// </summary>
        private void txtSo_ky_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal nValue;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out nValue))
            {
                UpdateMoney();
                UpdateMoney_NT();
            }
            else
                txtSo_ky_pb.Value = 0;

            // While focus is still inside the box the end period is left alone; otherwise
            // Update_period recalculates it, which does nothing if the snapshot sum is unchanged.
            var txtBox = sender as NumericTextBox;
            if (txtBox.IsFocusWithin) return;
            Update_period();
        }

        /// <summary>
        /// Besides selecting the text, takes the lastperiod snapshot so that leaving the box with
        /// nothing changed keeps the end period the user may have typed.
        /// </summary>
        private void txtSo_ky_pb_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSo_ky_pb.SelectAll();

            if (txtSo_ky_pb.IsFocusWithin) return;

            // If the year or month text is not numeric, Convert throws and the snapshot keeps its
            // previous value.
            try
            {
                int nam1 = Convert.ToInt32(TxtYear1.Text);
                int ky1 = Convert.ToInt32(txtMonth1.Text);
                int so_ky_pb = (int)txtSo_ky_pb.nValue;
                lastperiod = ((nam1 * 12) + ky1) + so_ky_pb;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Foreign difference = amount − allocated. Per-period amount = whole amount ÷ period
        /// count, rounded to M_ROUND_NT digits. Example: 1000, 250, 3 periods, 2 digits gives 750
        /// and 333.33.
        /// </summary>
        private void UpdateMoney_NT()
        {
            int round_nt = (int)this.ParseDecimal(StartupBase.SysObj.GetSysVar("M_ROUND_NT"), 0);
            decimal tien_nt = this.ParseDecimal(txtTien_nt.Value, 0);
            decimal tien_pb_nt = this.ParseDecimal(txtTien_pb_nt.Value, 0);
            decimal so_ky_pb = this.ParseDecimal(txtSo_ky_pb.Value, 0);

            decimal nValue = tien_nt - tien_pb_nt;
            this.txtTien_cl_nt.Value = nValue;

            nValue = tien_nt;
            // With zero periods the per-period box keeps its previous value, which also avoids
            // dividing by zero.
            if (so_ky_pb != 0)
                this.txtTien_ky_nt.Value = SysFunc.Round((nValue / so_ky_pb), round_nt);
        }

        /// <summary>
        /// Base-currency version using M_ROUND. Example: amount 1,200,000, allocated 200,000, 6
        /// periods, 0 digits gives a difference of 1,000,000 and 200,000 per period.
        /// </summary>
        private void UpdateMoney()
        {
            int round = (int)this.ParseDecimal(StartupBase.SysObj.GetSysVar("M_ROUND"), 0);
            decimal tien = this.ParseDecimal(txtTien.Value, 0);
            decimal tien_pb = this.ParseDecimal(txtTien_pb.Value, 0);
            decimal so_ky_pb = this.ParseDecimal(txtSo_ky_pb.Value, 0);

            decimal nValue = tien - tien_pb;
            this.txtTien_cl.Value = nValue;

            nValue = tien;
            if (so_ky_pb != 0)
                this.txtTien_ky.Value = SysFunc.Round((nValue / so_ky_pb), round);
        }

        /// <summary>
        /// A null input returns defaultvalue. A non-null value that does not parse (including
        /// DBNull, whose text is empty) returns 0, because TryParse overwrites result; every call
        /// here passes 0 as the default.
        /// </summary>
        private decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Shared focus handler for the period editors: it selects the text and takes the same
        /// lastperiod snapshot as txtSo_ky_pb_GotFocus. Any failure, including a non-numeric year
        /// or month, is ignored.
        /// </summary>
        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                XamMaskedEditor txtbox = sender as XamMaskedEditor;
                txtbox.SelectAll();

                if (txtbox.IsFocusWithin) return;

                int nam1 = Convert.ToInt32(TxtYear1.Text);
                int ky1 = Convert.ToInt32(txtMonth1.Text);
                int so_ky_pb = (int)txtSo_ky_pb.nValue;
                lastperiod = ((nam1 * 12) + ky1) + so_ky_pb;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaving a period editor recalculates the end period, except when the editor has no
        /// value, still contains focus, or holds exactly "0".
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {

            XamMaskedEditor txtbox = sender as XamMaskedEditor;
            if (txtbox.Value == null) return;

            if (txtbox.IsFocusWithin) return;
            if (txtbox.Value.ToString().Equals("0")) return;
            Update_period();
        }

        /// <summary>
        /// Turns the start year and month into the first date of that period, and the end year and
        /// month into the last date, using NgayTC. Non-numeric input leaves both date boxes as they
        /// were.
        /// </summary>
        private void ShowDay()
        {
            try
            {
                int nam1 = Convert.ToInt32(TxtYear1.Text);
                int ky1 = Convert.ToInt32(txtMonth1.Text);
                int nam2 = Convert.ToInt32(TxtYear2.Text);
                int ky2 = Convert.ToInt32(txtMonth2.Text);

                DateTime ngay_bd = NgayTC.StartOfPeriod(nam1, ky1);
                DateTime ngay_kt = NgayTC.EndOfPeriod(nam2, ky2);

                txtngay_bd.Value = ngay_bd;
                txtngay_kt.Value = ngay_kt;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Derives the end period from the start period and the count. It returns early when the
        /// snapshot sum is unchanged, so an end period typed by the user survives.
        /// </summary>
        private void Update_period()
        {
            try
            {
                int so_ky_pb = (int)txtSo_ky_pb.nValue;
                int nam1 = Convert.ToInt32(TxtYear1.Text);
                int ky1 = Convert.ToInt32(txtMonth1.Text);
                int so_ky_pb_1 = (int)txtSo_ky_pb.nValue;

                // The new sum is stored even when the zero check below then returns, so the next
                // call with the same inputs stops here.
                if (lastperiod == (nam1 * 12 + ky1 + so_ky_pb_1)) return;
                else lastperiod = (nam1 * 12 + ky1 + so_ky_pb_1);

                if (nam1 == 0 || ky1 == 0 || so_ky_pb == 0) return;

                // Periods are counted as year*12 + month; the last period is the start plus count
                // − 1. Example: 2024/11 with 3 periods gives 24299 + 2 = 24301, which is 2025
                // remainder 1, so the end is 1/2025.
                Int32 period1 = ((nam1 * 12) + (ky1));
                Int32 period2 = period1 + (so_ky_pb - 1);

                Int32 nam2 = period2 / 12;
                Int32 ky2 = period2 % 12;
                // A remainder of 0 means December of the year before the quotient. Example: 2024/1
                // with 12 periods gives 24300, so the end is 12/2024 rather than month 0 of 2025.
                if (ky2 == 0)
                {
                    nam2--;
                    ky2 = 12;
                }

                // Writes the end period and refreshes both dates from it.
                TxtYear2.Value = nam2;
                txtMonth2.Value = ky2;
                ShowDay();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A directly edited end month only refreshes the dates; it does not change the period
        /// count.
        /// </summary>
        private void txtky2_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowDay();
        }

        /// <summary>
        /// A customer code may be empty only when neither account has tk_cn "1".
        /// </summary>
        private void OnTkChanged()
        {
            txtma_kh.AllowEmty = !(loai_tk_no_cn == "1" || loai_tk_co_cn == "1");
        }
        #endregion

        /// <summary>
        /// Stops Enter from moving to the next control while a month editor is outside 1–12 or a
        /// year editor is outside 1900–2079. The editor is put back into edit mode with the caret
        /// at the end.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender == txtMonth1 || sender == txtMonth2)
            {
                XamMaskedEditor editor = sender as XamMaskedEditor;
                int kyTign = 0;
                int.TryParse(editor.Text, out kyTign);
                if (kyTign < 1 || kyTign > 12)
                {
                    // Deferred to Background priority so it runs after the current key handling
                    // has finished.
                    base.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            editor.StartEditMode();
                            editor.SelectionStart = editor.Text.Length;
                        }), DispatcherPriority.Background);
                    return false;
                }
            }
            if (sender == TxtYear1 || sender == TxtYear2)
            {
                XamMaskedEditor editor = sender as XamMaskedEditor;
                int ThangTign = 0;
                int.TryParse(editor.Text, out ThangTign);
                if (ThangTign < 1900 || ThangTign > 2079)
                {
                    base.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            editor.StartEditMode();
                            editor.SelectionStart = editor.Text.Length;
                        }), DispatcherPriority.Background);
                    return false;
                }
            }

            // Every other control, and valid month and year values, follow the base form's Enter
            // behaviour.
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Marking the preview event handled keeps keyboard focus in a month editor whose value is
        /// outside 1–12. Refocus and edit mode are then restored after the current focus change.
        /// </summary>
        private void txtKy_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            XamMaskedEditor editor = sender as XamMaskedEditor;
            int kyTign = 0;
            int.TryParse(editor.Text, out kyTign);
            if (kyTign < 1 || kyTign > 12)
            {
                e.Handled = true;
                base.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        editor.Focus();
                        editor.StartEditMode();
                        editor.SelectionStart = editor.Text.Length;
                    }), DispatcherPriority.Background);
                return;
            }
        }

        /// <summary>
        /// Year counterpart of txtKy_PreviewLostKeyboardFocus: keeps focus while the value is
        /// outside 1900–2079.
        /// </summary>
        private void txtNam_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            XamMaskedEditor editor = sender as XamMaskedEditor;
            int ThangTign = 0;
            int.TryParse(editor.Text, out ThangTign);
            if (ThangTign < 1900 || ThangTign > 2079)
            {
                e.Handled = true;
                base.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        editor.Focus();
                        editor.StartEditMode();
                        editor.SelectionStart = editor.Text.Length;
                    }), DispatcherPriority.Background);
                return;
            }
        }
    }
}
