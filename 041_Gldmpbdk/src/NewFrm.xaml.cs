/*
 * Adds, copies, edits or views one row of the table named by StartUp.sqlTableName, picking the
 * mode from StartUp.currActionTask. The constructor picks the browse-grid record to work from.
 * Form_Loaded fills the controls from that record and from system options. _confirmGridview_OnOk
 * checks the inputs and rejects a second row with the same ma_dvcs and ma_bt. It then runs a
 * parameterised UPDATE or INSERT and copies the saved values into the grid's row or into a new row
 * of StartUp.dt. Focus handlers keep derived values in step: remaining and per-period amounts, the
 * end year and month, the start and end dates, and whether a customer code is required.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using ZalsaNex;
using SmDefine;
using LorlaNor;

namespace Gldmpbdk
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Binding object taken from the XAML resource "IsInEditMode"; EnableEditMode writes its
        /// IsEditMode flag. FindResource throws if the key is missing, so the resource must be
        /// declared in the form's XAML.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Grid record that Form_Loaded reads from and that the Edit save path writes back into. It
        /// stays null when the browse grid has no records, and then every loading branch skips
        /// filling fields.
        /// </summary>
        public DataRecord currRecord { get; set; }
        public NewFrm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which loads the resources that FindResource
            // searches.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // An active record whose Index is -1 is not taken as a data row. The code then falls
            // back to the first record of the browse grid.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                currRecord = StartUp.oBrowse.ActiveRecord as DataRecord;
            else
            {
                // With no usable active record, the first grid record is used and also made
                // active, so the grid selection matches what the dialog shows. With zero records
                // currRecord stays null.
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            // IsCancel stays true for every task except View, so closing the dialog without
            // confirming reports a cancel. OnOk sets it to false only after a save attempt. For
            // View the confirm control also gets ButtonType 1.
            IsCancel = !(StartUp.currActionTask == ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View)
                _confirmGridview.ButtonType = 1;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the column list of the target table so the code and both name boxes cannot
            // take more characters than their columns. The same txtMa_bt.MaxLength later bounds an
            // auto-incremented code in Add and Copy.
            DataTable dt = ListFunc.GetSqlTableFieldList(StartUp.sqlTableName);
            txtMa_bt.MaxLength = ListFunc.GetLengthColumn(dt, "ma_bt");
            txtTen_bt.MaxLength = ListFunc.GetLengthColumn(dt, "ten_bt");
            txtTen_bt2.MaxLength = ListFunc.GetLengthColumn(dt, "ten_bt2");

            // Display formats come from system options, and a missing option gives an empty format
            // string. Foreign-currency amounts use M_IP_TIEN_NT; the period count and
            // home-currency amounts use M_IP_TIEN.
            var IpNt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT")?.ToString() ?? "";
            var Ip = StartupBase.SysObj.GetOption("M_IP_TIEN")?.ToString() ?? "";
            txtTien_nt.Format = txtTien_pb_nt.Format = txtTien_cl_nt.Format = txtTien_ky_nt.Format = IpNt;
            txtSo_ky_pb.Format = txtTien.Format = txtTien_pb.Format = txtTien_cl.Format = txtTien_ky.Format = Ip;

            // Default unit for a new entry. Copy, Edit and View overwrite it with the record's own
            // ma_dvcs.
            txtma_dvcs.Text = StartUp.M_MA_DVCS;

            DataRowView currentRow = null;

            // Any exception while filling the form is shown as a message box. The dialog stays
            // open with whatever fields were already filled.
            try
            {
                switch (StartUp.currActionTask)
                {
                    // Add starts from fixed defaults: zero periods, allocation type 2, the home
                    // currency and the checkbox off.
                    case ActionTask.Add:
                        this.txtSo_ky_pb.Value = 0;
                        this.txtLoai_pb.Value = 2;
                        txtma_nt.Text = StartupBase.M_MA_NT0;
                        chkCp_khl_yn.IsChecked = false;
                        // In Add the current grid row is only a seed: its ma_bt feeds code
                        // generation and its ma_nt sets the currency. Every other field keeps its
                        // default.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            currentRow = currRecord.DataItem as DataRowView;
                            string ma_bt = currentRow["ma_bt"].ToString().Trim();
                            // Auto-numbering applies only when DmdmInfo has a row whose ma_dm
                            // matches the table name through LIKE and whose increase_type is 1 or
                            // 2. The table name is spliced into the filter text, so a quote in it
                            // would break the expression.
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                            {
                                // Type 2 derives the next code from the seed row's ma_bt through
                                // SysFunc.IncreaseCode. The result is kept only if it is non-empty
                                // and fits MaxLength; for example, a 12-character result with a
                                // MaxLength of 10 is dropped.
                                if (!string.IsNullOrEmpty(ma_bt) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    var idcode = SysFunc.IncreaseCode(ma_bt, "ma_bt", StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(idcode) && idcode.Length <= txtMa_bt.MaxLength)
                                        txtMa_bt.Text = idcode;
                                }
                                // When the box is still empty afterwards, SysFunc.GetNewMadm
                                // supplies a code. That happens with type 1, an empty seed code,
                                // or an increment that was dropped.
                                if (string.IsNullOrEmpty(txtMa_bt.Text.Trim()))
                                    txtMa_bt.Text = SysFunc.GetNewMadm(StartUp.sqlTableName);
                            }
                            // A blank ma_nt means the home currency M_MA_NT0. This undoes the save
                            // paths, which store "" in the grid row when the currency equals the
                            // home code.
                            if (currentRow["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = currentRow["ma_nt"].ToString();
                        }
                        // When the session has a fixed unit, the unit box is locked to it.
                        // Otherwise the unit lookup gets focus.
                        if (!string.IsNullOrEmpty(StartUp.M_MA_DVCS))
                            txtma_dvcs.IsReadOnly = true;
                        else
                            txtma_dvcs.IsFocus = true;
                        // New entries start with status2 "1". Copy, Edit and View instead take
                        // status2 from the record.
                        txtTrang_thai.Text = "1";
                        // Called directly with null arguments, which the handler never reads. It
                        // enables or zeroes the foreign-currency amounts for the chosen currency.
                        txtma_nt_LostFocus(null, null);
                        txtMa_bt.Focus();
                        break;
                    // Copy runs the same code generation as Add and then copies every other field
                    // from the source row. The new entry differs from the source only in ma_bt and
                    // in the key made at save time.
                    case ActionTask.Copy:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            currentRow = currRecord.DataItem as DataRowView;
                            string ma_bt = currentRow["ma_bt"].ToString().Trim();
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                            {
                                if (!string.IsNullOrEmpty(ma_bt) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    var idcode = SysFunc.IncreaseCode(ma_bt, "ma_bt", StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(idcode) && idcode.Length <= txtMa_bt.MaxLength)
                                        txtMa_bt.Text = idcode;
                                }
                                if (string.IsNullOrEmpty(txtMa_bt.Text.Trim()))
                                    txtMa_bt.Text = SysFunc.GetNewMadm(StartUp.sqlTableName);
                            }
                            // Some values come through the grid record's Cells and others through
                            // its DataRowView; both read the same underlying record.
                            txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtTen_bt.Text = currRecord.Cells["ten_bt"].Value.ToString();
                            txtTen_bt2.Text = currentRow["ten_bt2"].ToString();
                            this.txtLoai_pb.Text = currentRow["loai_pb"].ToString();

                            txtMonth1.Text = currentRow["ky_bd"].ToString();
                            TxtYear1.Text = currentRow["nam_bd"].ToString();
                            txtMonth2.Text = currentRow["ky_kt"].ToString();
                            TxtYear2.Text = currentRow["nam_kt"].ToString();
                            txtTk_no.Text = currentRow["tk_no"].ToString();
                            txtTk_co.Text = currentRow["tk_co"].ToString();

                            if (currentRow["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = currentRow["ma_nt"].ToString();

                            // The period count and the two total amounts are passed as the cell's
                            // raw value, while the other amounts go through ToDec.
                            txtSo_ky_pb.Value = currRecord.Cells["so_ky_pb"].Value;
                            txtTien_nt.Value = currRecord.Cells["tien_nt"].Value;
                            txtTien.Value = currRecord.Cells["tien"].Value;
                            txtTien_pb_nt.Value = currentRow["tien_pb_nt"].ToDec();
                            txtTien_pb.Value = currentRow["tien_pb"].ToDec();
                            txtTien_cl_nt.Value = currentRow["tien_cl_nt"].ToDec();
                            txtTien_cl.Value = currentRow["tien_cl"].ToDec();
                            txtTien_ky_nt.Value = currentRow["tien_ky_nt"].ToDec();
                            txtTien_ky.Value = currentRow["tien_ky"].ToDec();

                            txtma_kh.Text = currentRow["ma_kh"].ToString();
                            txtma_vv.Text = currentRow["ma_vv"].ToString();
                            txtMa_bpht.Text = currentRow["ma_bpht"].ToString();
                            txtma_phi.Text = currentRow["ma_phi"].ToString();
                            txtMa_hd.Text = currentRow["ma_hd"].ToString();
                            txtMa_hdm.Text = currentRow["ma_hdm"].ToString();
                            txtMa_sp.Text = currentRow["ma_sp"].ToString();
                            txtSo_lsx.Text = currentRow["so_lsx"].ToString();
                            txtMa_td.Text = currentRow["ma_td"].ToString();
                            txtMa_td2.Text = currentRow["ma_td2"].ToString();
                            txtMa_td3.Text = currentRow["ma_td3"].ToString();
                            // cp_khl_yn is stored as a bit column. Sys.Data.ToBool turns it into
                            // the checkbox state.
                            chkCp_khl_yn.IsChecked = Sys.Data.ToBool(currentRow["cp_khl_yn"]);
                            txtTrang_thai.Text = currentRow["status2"].ToString();
                        }
                        break;
                    // Edit loads every field, including the code itself, so the user can rename
                    // the entry. OnOk later rejects a rename onto another row's code.
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            currentRow = currRecord.DataItem as DataRowView;
                            txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_bt.Text = currRecord.Cells["ma_bt"].Value.ToString();
                            txtTen_bt.Text = currRecord.Cells["ten_bt"].Value.ToString();
                            txtTen_bt2.Text = currentRow["ten_bt2"].ToString();
                            this.txtLoai_pb.Text = currentRow["loai_pb"].ToString();

                            txtMonth1.Text = currentRow["ky_bd"].ToString();
                            TxtYear1.Text = currentRow["nam_bd"].ToString();
                            txtMonth2.Text = currentRow["ky_kt"].ToString();
                            TxtYear2.Text = currentRow["nam_kt"].ToString();
                            txtTk_no.Text = currentRow["tk_no"].ToString();
                            txtTk_co.Text = currentRow["tk_co"].ToString();

                            if (currentRow["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = currentRow["ma_nt"].ToString();

                            txtSo_ky_pb.Value = currRecord.Cells["so_ky_pb"].Value;
                            txtTien_nt.Value = currRecord.Cells["tien_nt"].Value;
                            txtTien.Value = currRecord.Cells["tien"].Value;
                            txtTien_pb_nt.Value = currentRow["tien_pb_nt"].ToDec();
                            txtTien_pb.Value = currentRow["tien_pb"].ToDec();
                            txtTien_cl_nt.Value = currentRow["tien_cl_nt"].ToDec();
                            txtTien_cl.Value = currentRow["tien_cl"].ToDec();
                            txtTien_ky_nt.Value = currentRow["tien_ky_nt"].ToDec();
                            txtTien_ky.Value = currentRow["tien_ky"].ToDec();

                            txtma_kh.Text = currentRow["ma_kh"].ToString();
                            txtma_vv.Text = currentRow["ma_vv"].ToString();
                            txtMa_bpht.Text = currentRow["ma_bpht"].ToString();
                            txtma_phi.Text = currentRow["ma_phi"].ToString();
                            txtMa_hd.Text = currentRow["ma_hd"].ToString();
                            txtMa_hdm.Text = currentRow["ma_hdm"].ToString();
                            txtMa_sp.Text = currentRow["ma_sp"].ToString();
                            txtSo_lsx.Text = currentRow["so_lsx"].ToString();
                            txtMa_td.Text = currentRow["ma_td"].ToString();
                            txtMa_td2.Text = currentRow["ma_td2"].ToString();
                            txtMa_td3.Text = currentRow["ma_td3"].ToString();
                            chkCp_khl_yn.IsChecked = Sys.Data.ToBool(currentRow["cp_khl_yn"]);
                            txtTrang_thai.Text = currentRow["status2"].ToString();

                            // Looks in ctpbdk for any row that references this entry's stt_rec_bt.
                            // The value is trimmed and passed as a parameter.
                            SqlCommand cmd = new SqlCommand("SELECT TOP 1 stt_rec_bt FROM ctpbdk WHERE stt_rec_bt = @stt_rec_bt");
                            cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = currentRow["stt_rec_bt"].ToString().Trim();
                            DataTable dt1 = Sql.ExcuteReader(cmd).Tables[0].Copy();
                            // If a referencing row exists, the code, the period count and the
                            // start and end year and month are disabled, leaving only the other
                            // fields editable. Focus then starts at the name instead of the code.
                            if (dt1.Rows.Count > 0)
                            {
                                this.txtMa_bt.IsEnabled = false;

                                this.txtSo_ky_pb.IsEnabled = false;
                                this.txtMonth1.IsEnabled = false;
                                this.TxtYear1.IsEnabled = false;
                                this.txtMonth2.IsEnabled = false;
                                this.TxtYear2.IsEnabled = false;
                                txtTen_bt.Focus();
                            }
                            else
                                txtMa_bt.Focus();
                        }
                        break;
                    // View loads the same fields as Edit but without the ctpbdk lock. OnOk closes
                    // the dialog before any save code runs.
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            currentRow = currRecord.DataItem as DataRowView;
                            txtma_dvcs.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMa_bt.Text = currRecord.Cells["ma_bt"].Value.ToString();
                            txtTen_bt.Text = currRecord.Cells["ten_bt"].Value.ToString();
                            txtTen_bt2.Text = currentRow["ten_bt2"].ToString();
                            this.txtLoai_pb.Text = currentRow["loai_pb"].ToString();

                            txtMonth1.Text = currentRow["ky_bd"].ToString();
                            TxtYear1.Text = currentRow["nam_bd"].ToString();
                            txtMonth2.Text = currentRow["ky_kt"].ToString();
                            TxtYear2.Text = currentRow["nam_kt"].ToString();
                            txtTk_no.Text = currentRow["tk_no"].ToString();
                            txtTk_co.Text = currentRow["tk_co"].ToString();

                            if (currentRow["ma_nt"].ToString().Trim() == "")
                                txtma_nt.Text = StartupBase.M_MA_NT0;
                            else
                                txtma_nt.Text = currentRow["ma_nt"].ToString();

                            txtSo_ky_pb.Value = currRecord.Cells["so_ky_pb"].Value;
                            txtTien_nt.Value = currRecord.Cells["tien_nt"].Value;
                            txtTien.Value = currRecord.Cells["tien"].Value;
                            txtTien_pb_nt.Value = currentRow["tien_pb_nt"].ToDec();
                            txtTien_pb.Value = currentRow["tien_pb"].ToDec();
                            txtTien_cl_nt.Value = currentRow["tien_cl_nt"].ToDec();
                            txtTien_cl.Value = currentRow["tien_cl"].ToDec();
                            txtTien_ky_nt.Value = currentRow["tien_ky_nt"].ToDec();
                            txtTien_ky.Value = currentRow["tien_ky"].ToDec();

                            txtma_kh.Text = currentRow["ma_kh"].ToString();
                            txtma_vv.Text = currentRow["ma_vv"].ToString();
                            txtMa_bpht.Text = currentRow["ma_bpht"].ToString();
                            txtma_phi.Text = currentRow["ma_phi"].ToString();
                            txtMa_hd.Text = currentRow["ma_hd"].ToString();
                            txtMa_hdm.Text = currentRow["ma_hdm"].ToString();
                            txtMa_sp.Text = currentRow["ma_sp"].ToString();
                            txtSo_lsx.Text = currentRow["so_lsx"].ToString();
                            txtMa_td.Text = currentRow["ma_td"].ToString();
                            txtMa_td2.Text = currentRow["ma_td2"].ToString();
                            txtMa_td3.Text = currentRow["ma_td3"].ToString();
                            chkCp_khl_yn.IsChecked = Sys.Data.ToBool(currentRow["cp_khl_yn"]);
                            txtTrang_thai.Text = currentRow["status2"].ToString();
                        }
                        break;
                }
                // After any branch, both account lookups are initialised and their LostFocus
                // handlers run once. This fills the account names and the tk_cn flags, and with
                // them whether a customer is required, before the user touches anything.
                this.txtTk_no.SearchInit();
                txtTk_no_LostFocus(null, null);
                this.txtTk_co.SearchInit();
                txtTk_co_LostFocus(null, null);
                // Runs again here so the values loaded by Copy, Edit or View also set the enabled
                // state of the foreign-currency amounts.
                txtma_nt_LostFocus(null, null);
                // Derives ngay_bd and ngay_kt from the loaded years and months. OnOk compares
                // these dates and saves them.
                ShowDay();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Switches the shared edit-mode binding object that the XAML reads through the
        /// "IsInEditMode" resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Confirm handler that runs in three stages: it checks the inputs, then checks for a
        /// duplicate code, then writes the row. Every failed check shows a numbered ExMessageBox,
        /// moves focus to the offending control and returns with the dialog still open.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // View never validates or saves; it just closes with IsCancel false.
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }

            try
            {
                // When focus sits in an autocomplete box whose parent lookup fails its own
                // CheckLostFocus, saving stops here. No message is shown at this point.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete txtTemp = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (txtTemp.ParentControl != null)
                    {
                        if (!txtTemp.ParentControl.CheckLostFocus())
                            return;
                    }
                }

                // Code and name are required after trimming, so input made only of spaces is
                // rejected.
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

                // TryParse leaves 0 when the text is empty or not numeric, so such input fails the
                // range checks below. For example, month "" gives 0 and month "13" gives 13, and
                // both are rejected.
                int iy1 = 0;
                int im1 = 0;
                int iy2 = 0;
                int im2 = 0;
                int.TryParse(TxtYear1.Text, out iy1);
                int.TryParse(txtMonth1.Text, out im1);
                int.TryParse(TxtYear2.Text, out iy2);
                int.TryParse(txtMonth2.Text, out im2);
                // The start month must be 1 to 12 and the start year 1900 to 2700. Each failure
                // also selects the whole field so the user can retype it.
                if (im1 < 1 || im1 > 12)
                {
                    ExMessageBox.Show(1361, "Kỳ bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMonth1.Focus();
                    txtMonth1.SelectAll();
                    return;
                }
                if (iy1 < 1900 || iy1 > 2700)
                {
                    ExMessageBox.Show(1366, "Năm bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtYear1.Focus();
                    TxtYear1.SelectAll();
                    return;
                }

                // The end month must also be 1 to 12.
                if (im2 < 1 || im2 > 12)
                {
                    ExMessageBox.Show(1363, "Kỳ kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMonth2.Focus();
                    txtMonth2.SelectAll();
                    return;
                }
                // This message is raised when the start year is out of range or later than the end
                // year. For example, start year 2001 with end year 2000 is rejected.
                if (iy1 < 1900 || iy1 > 2700 || iy1 > iy2)
                {
                    ExMessageBox.Show(1364, "Năm kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtYear2.Focus();
                    TxtYear2.SelectAll();
                    return;
                }
                // Compares the dates ShowDay computed rather than the raw fields. This catches an
                // end month earlier than the start month in the same year, for example 12/2000 to
                // 11/2000.
                if (txtngay_bd.dValue > txtngay_kt.dValue)
                {
                    ExMessageBox.Show(370, "Kỳ bắt đầu không được lớn hơn kỳ kết thúc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMonth1.Focus();
                    txtMonth1.SelectAll();
                    return;
                }

                // Both the debit and the credit account are required.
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
                // OnTkChanged clears the customer lookup's AllowEmty when either account has tk_cn
                // "1". With such an account, an empty customer can fail this check.
                if (!txtma_kh.CheckLostFocus())
                {
                    ExMessageBox.Show(929, "Chưa nhập mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_kh.IsFocus = true;
                    return;
                }

                DataRowView currentRow = null;
                string stt_rec_bt = "";

                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        IsCancel = false;
                        Close();
                        break;
                    // BeginEdit opens an edit on the grid row, so its changes are held until the
                    // EndEdit further down.
                    case ActionTask.Edit:
                        currentRow = currRecord.DataItem as DataRowView;
                        currentRow.BeginEdit();
                        stt_rec_bt = currentRow["stt_rec_bt"].ToString();
                        // Looks for a duplicate: another row with the same unit and code.
                        // Excluding the row's own stt_rec_bt lets an unchanged code save. Any
                        // match shows message 1900 and keeps the dialog open.
                        string strSqlIf = "stt_rec_bt != @stt_rec_bt AND ma_dvcs = @ma_dvcs AND ma_bt = @ma_bt";
                        string sqlIf = "Select * from " + StartUp.sqlTableName + " WHERE " + strSqlIf;
                        SqlCommand cmdIf = new SqlCommand(sqlIf);
                        cmdIf.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                        cmdIf.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmdIf.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        DataTable dataIf = Sql.ExcuteReader(cmdIf).Tables[0];
                        if (dataIf.Rows.Count > 0)
                        {
                            ExMessageBox.Show(1900, "Trùng bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_bt.Focus();
                            return;
                        }

                        // The UPDATE is keyed by stt_rec_bt and rewrites every editable column
                        // plus the change-audit columns [date], [time], user_id and user_name. The
                        // creation columns ending in 0 are left untouched. The table name is
                        // concatenated, and all values go in as parameters.
                        var strSql = "UPDATE " + StartUp.sqlTableName + " Set ";
                        strSql += "ma_dvcs =@ma_dvcs, ";
                        strSql += "ma_bt =@ma_bt, ";
                        strSql += "ten_bt =@ten_bt, ";
                        strSql += "ten_bt2 =@ten_bt2, ";
                        strSql += "loai_pb =@loai_pb, ";

                        strSql += "so_ky_pb=@so_ky_pb, ";

                        strSql += "ky_bd=@ky_bd, ";
                        strSql += "nam_bd=@nam_bd, ";
                        strSql += "ngay_bd=@ngay_bd, ";

                        strSql += "ky_kt=@ky_kt, ";
                        strSql += "nam_kt=@nam_kt, ";
                        strSql += "ngay_kt=@ngay_kt, ";

                        strSql += "tk_no=@tk_no, ";
                        strSql += "tk_co=@tk_co, ";

                        strSql += "ma_nt=@ma_nt, ";
                        strSql += "tien=@tien, ";
                        strSql += "tien_pb=@tien_pb, ";
                        strSql += "tien_cl=@tien_cl, ";
                        strSql += "tien_ky=@tien_ky, ";
                        strSql += "tien_nt=@tien_nt, ";
                        strSql += "tien_pb_nt=@tien_pb_nt, ";
                        strSql += "tien_cl_nt=@tien_cl_nt, ";
                        strSql += "tien_ky_nt=@tien_ky_nt, ";

                        strSql += "ma_kh=@ma_kh, ";
                        strSql += "ma_vv=@ma_vv, ";
                        strSql += "ma_phi=@ma_phi, ";
                        strSql += "ma_bpht=@ma_bpht, ";

                        strSql += "ma_hd=@ma_hd, ";
                        strSql += "ma_hdm=@ma_hdm, ";

                        strSql += "ma_sp=@ma_sp, ";
                        strSql += "so_lsx=@so_lsx, ";

                        strSql += "ma_td=@ma_td, ";
                        strSql += "ma_td2=@ma_td2, ";
                        strSql += "ma_td3=@ma_td3, ";

                        strSql += "cp_khl_yn=@Cp_khl_yn, ";
                        strSql += "status2=@status2, ";

                        strSql += "[date]=@date, ";
                        strSql += "[time]=@time, ";
                        strSql += "user_id=@user_id, ";
                        strSql += "user_name=@user_name ";

                        strSql += " WHERE stt_rec_bt = @stt_rec_bt";

                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = strSql;
                        cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmd.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt2", SqlDbType.NVarChar).Value = txtTen_bt2.Text.Trim();
                        cmd.Parameters.Add("@loai_pb", SqlDbType.VarChar).Value = this.txtLoai_pb.Text.Trim();

                        // Amounts and the period count are sent through nValue as Decimal. Months
                        // and years are sent through the editors' Value as Int.
                        cmd.Parameters.Add("@so_ky_pb", SqlDbType.Decimal).Value = this.txtSo_ky_pb.nValue;

                        // ngay_bd and ngay_kt are the dates ShowDay derived from the year and
                        // month fields, sent as SmallDateTime.
                        cmd.Parameters.Add("@ky_bd", SqlDbType.Int).Value = this.txtMonth1.Value;
                        cmd.Parameters.Add("@nam_bd", SqlDbType.Int).Value = this.TxtYear1.Value;
                        cmd.Parameters.Add("@ngay_bd", SqlDbType.SmallDateTime).Value = this.txtngay_bd.Value;

                        cmd.Parameters.Add("@ky_kt", SqlDbType.Int).Value = this.txtMonth2.Value;
                        cmd.Parameters.Add("@nam_kt", SqlDbType.Int).Value = this.TxtYear2.Value;
                        cmd.Parameters.Add("@ngay_kt", SqlDbType.SmallDateTime).Value = this.txtngay_kt.Value;

                        cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = txtTk_no.Text.Trim();
                        cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = txtTk_co.Text.Trim();

                        cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                        cmd.Parameters.Add("@tien", SqlDbType.Decimal).Value = this.txtTien.nValue;
                        cmd.Parameters.Add("@tien_pb", SqlDbType.Decimal).Value = this.txtTien_pb.nValue;
                        cmd.Parameters.Add("@tien_cl", SqlDbType.Decimal).Value = this.txtTien_cl.nValue;
                        cmd.Parameters.Add("@tien_ky", SqlDbType.Decimal).Value = this.txtTien_ky.nValue;
                        cmd.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = this.txtTien_nt.nValue;
                        cmd.Parameters.Add("@tien_pb_nt", SqlDbType.Decimal).Value = this.txtTien_pb_nt.nValue;
                        cmd.Parameters.Add("@tien_cl_nt", SqlDbType.Decimal).Value = this.txtTien_cl_nt.nValue;
                        cmd.Parameters.Add("@tien_ky_nt", SqlDbType.Decimal).Value = this.txtTien_ky_nt.nValue;

                        cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtma_kh.Text.Trim();
                        cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
                        cmd.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = txtma_phi.Text.Trim();
                        cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMa_bpht.Text.Trim();

                        cmd.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMa_hd.Text.Trim();
                        cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtMa_hdm.Text.Trim();

                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMa_sp.Text.Trim();
                        cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();

                        cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMa_td.Text.Trim();
                        cmd.Parameters.Add("@ma_td2", SqlDbType.VarChar).Value = txtMa_td2.Text.Trim();
                        cmd.Parameters.Add("@ma_td3", SqlDbType.VarChar).Value = txtMa_td3.Text.Trim();

                        cmd.Parameters.Add("@Cp_khl_yn", SqlDbType.Bit).Value = chkCp_khl_yn.IsChecked == true ? 1 : 0;
                        cmd.Parameters.Add("@status2", SqlDbType.VarChar).Value = this.txtTrang_thai.Text.Trim();

                        // @date gets today's date with no time part. @time gets the clock as
                        // "HH:mm:ss" text. The user name is read from the first row of UserInfo.
                        cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                        // The grid row is updated only when the UPDATE reports at least one
                        // affected row. Either way the code below sets IsCancel to false and
                        // closes the dialog.
                        if (Sql.ExcuteNonQuery(cmd) > 0)
                        {
                            // The code, name, accounts and totals are written through the grid
                            // cells, and the remaining columns through the DataRowView.
                            currRecord.Cells["ma_dvcs"].Value = txtma_dvcs.Text.Trim();
                            currRecord.Cells["ma_bt"].Value = txtMa_bt.Text;
                            currRecord.Cells["ten_bt"].Value = txtTen_bt.Text;
                            currentRow["ten_bt2"] = txtTen_bt2.Text;
                            currentRow["loai_pb"] = this.txtLoai_pb.Text;

                            currentRow["so_ky_pb"] = this.txtSo_ky_pb.nValue;

                            currentRow["ky_bd"] = this.txtMonth1.Value;
                            currentRow["nam_bd"] = this.TxtYear1.Value;
                            currentRow["ngay_bd"] = this.txtngay_bd.Value;

                            currentRow["ky_kt"] = this.txtMonth2.Value;
                            currentRow["nam_kt"] = this.TxtYear2.Value;
                            currentRow["ngay_kt"] = this.txtngay_kt.Value;

                            currRecord.Cells["tk_no"].Value = txtTk_no.Text;
                            currRecord.Cells["tk_co"].Value = txtTk_co.Text;

                            currRecord.Cells["tien"].Value = txtTien.nValue;
                            currRecord.Cells["tien_nt"].Value = txtTien_nt.nValue;
                            currentRow["ma_nt"] = txtma_nt.Text;
                            currentRow["tien_pb"] = this.txtTien_pb.nValue;
                            currentRow["tien_pb_nt"] = this.txtTien_pb_nt.nValue;
                            currentRow["tien_cl"] = this.txtTien_cl.nValue;
                            currentRow["tien_cl_nt"] = this.txtTien_cl_nt.nValue;
                            currentRow["tien_ky"] = this.txtTien_ky.nValue;
                            currentRow["tien_ky_nt"] = this.txtTien_ky_nt.nValue;

                            currentRow["ma_kh"] = this.txtma_kh.Text;
                            currentRow["ma_vv"] = this.txtma_vv.Text;
                            currentRow["ma_phi"] = this.txtma_phi.Text;
                            currentRow["ma_bpht"] = this.txtMa_bpht.Text;

                            currentRow["ma_hd"] = this.txtMa_hd.Text;
                            currentRow["ma_hdm"] = this.txtMa_hdm.Text;

                            currentRow["ma_sp"] = this.txtMa_sp.Text;
                            currentRow["so_lsx"] = this.txtSo_lsx.Text;

                            currentRow["ma_td"] = this.txtMa_td.Text;
                            currentRow["ma_td2"] = this.txtMa_td2.Text;
                            currentRow["ma_td3"] = this.txtMa_td3.Text;

                            currentRow["cp_khl_yn"] = this.chkCp_khl_yn.IsChecked ?? false;
                            currentRow["status2"] = this.txtTrang_thai.Text;

                            // The grid's date column gets a short date string, formatted with the
                            // current culture.
                            currentRow["date"] = DateTime.Now.Date.ToShortDateString();
                            currentRow["time"] = DateTime.Now.ToString("HH:mm:ss");
                            currentRow["user_id"] = StartUp.M_User_Id;
                            currentRow["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            // The display names for the allocation type are looked up again, since
                            // loai_pb may have changed.
                            currentRow["ten_loai"] = StartUp.GetTen_loai_pb(currentRow["loai_pb"].ToString().Trim());
                            currentRow["ten_loai2"] = StartUp.GetTen_loai_pb2(currentRow["loai_pb"].ToString().Trim());

                            // The database keeps the actual currency code, but the grid row shows
                            // "" for the home currency. Form_Loaded maps that blank back to
                            // M_MA_NT0.
                            if (currentRow["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
                                currentRow["ma_nt"] = "";
                        }

                        IsCancel = false;
                        // UpdateName runs before EndEdit, so the name-derived columns are
                        // committed in the same edit as the other columns.
                        StartUp.UpdateName(currentRow.Row);
                        currentRow.EndEdit();
                        Close();

                        break;
                    case ActionTask.Copy:
                        // Copy checks for a duplicate the same way as Edit but with no
                        // self-exclusion, because the row is new. Any row with the same unit and
                        // code blocks the insert.
                        strSqlIf = "ma_dvcs = @ma_dvcs AND ma_bt = @ma_bt";
                        sqlIf = "Select * from " + StartUp.sqlTableName + " WHERE " + strSqlIf;
                        cmdIf = new SqlCommand(sqlIf);
                        cmdIf.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmdIf.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        dataIf = Sql.ExcuteReader(cmdIf).Tables[0];
                        if (dataIf.Rows.Count > 0)
                        {
                            ExMessageBox.Show(1900, "Trùng bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_bt.Focus();
                            return;
                        }

                        // The new key is fetched before the INSERT and used both in the database
                        // and in the new grid row.
                        stt_rec_bt = GetNewStt_rec_bt();

                        // The INSERT fills the change-audit columns and the creation columns
                        // ending in 0 from the same current user and moment.
                        strSql = "INSERT INTO " + StartUp.sqlTableName + " (stt_rec_bt, ma_dvcs,ma_bt,ten_bt,ten_bt2,loai_pb,so_ky_pb,ky_bd,nam_bd, ngay_bd,ky_kt,nam_kt, ngay_kt,tk_no,tk_co,ma_nt,tien,tien_pb,tien_cl,tien_ky,tien_nt,tien_pb_nt,tien_cl_nt,tien_ky_nt,ma_kh,ma_vv,ma_phi,ma_bpht,ma_hd,ma_hdm,ma_sp,so_lsx,ma_td,ma_td2,ma_td3, cp_khl_yn,status2,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
                        strSql += "VALUES ";
                        strSql += " (@stt_rec_bt, @ma_dvcs,@ma_bt,@ten_bt,@ten_bt2,@loai_pb,@so_ky_pb,@ky_bd,@nam_bd, @ngay_bd,@ky_kt,@nam_kt,@Ngay_kt,@tk_no,@tk_co,@ma_nt,@tien,@tien_pb,@tien_cl,@tien_ky,@tien_nt,@tien_pb_nt,@tien_cl_nt,@tien_ky_nt,@ma_kh,@ma_vv,@ma_phi,@ma_bpht,@ma_hd,@ma_hdm,@ma_sp,@so_lsx,@ma_td,@ma_td2,@ma_td3,@Cp_khl_yn, @status2, @date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";

                        cmd = new SqlCommand();
                        cmd.CommandText = strSql;
                        cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmd.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt2", SqlDbType.NVarChar).Value = txtTen_bt2.Text.Trim();
                        cmd.Parameters.Add("@loai_pb", SqlDbType.VarChar).Value = this.txtLoai_pb.Text.Trim();

                        cmd.Parameters.Add("@so_ky_pb", SqlDbType.Decimal).Value = this.txtSo_ky_pb.nValue;

                        cmd.Parameters.Add("@ky_bd", SqlDbType.Int).Value = this.txtMonth1.Value;
                        cmd.Parameters.Add("@nam_bd", SqlDbType.Int).Value = this.TxtYear1.Value;
                        cmd.Parameters.Add("@ngay_bd", SqlDbType.SmallDateTime).Value = this.txtngay_bd.Value;

                        cmd.Parameters.Add("@ky_kt", SqlDbType.Int).Value = this.txtMonth2.Value;
                        cmd.Parameters.Add("@nam_kt", SqlDbType.Int).Value = this.TxtYear2.Value;
                        cmd.Parameters.Add("@ngay_kt", SqlDbType.SmallDateTime).Value = this.txtngay_kt.Value;

                        cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = txtTk_no.Text.Trim();
                        cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = txtTk_co.Text.Trim();

                        cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                        cmd.Parameters.Add("@tien", SqlDbType.Decimal).Value = this.txtTien.nValue;
                        cmd.Parameters.Add("@tien_pb", SqlDbType.Decimal).Value = this.txtTien_pb.nValue;
                        cmd.Parameters.Add("@tien_cl", SqlDbType.Decimal).Value = this.txtTien_cl.nValue;
                        cmd.Parameters.Add("@tien_ky", SqlDbType.Decimal).Value = this.txtTien_ky.nValue;
                        cmd.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = this.txtTien_nt.nValue;
                        cmd.Parameters.Add("@tien_pb_nt", SqlDbType.Decimal).Value = this.txtTien_pb_nt.nValue;
                        cmd.Parameters.Add("@tien_cl_nt", SqlDbType.Decimal).Value = this.txtTien_cl_nt.nValue;
                        cmd.Parameters.Add("@tien_ky_nt", SqlDbType.Decimal).Value = this.txtTien_ky_nt.nValue;

                        cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtma_kh.Text.Trim();
                        cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
                        cmd.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = txtma_phi.Text.Trim();
                        cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMa_bpht.Text.Trim();

                        cmd.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMa_hd.Text.Trim();
                        cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtMa_hdm.Text.Trim();

                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMa_sp.Text.Trim();
                        cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();

                        cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMa_td.Text.Trim();
                        cmd.Parameters.Add("@ma_td2", SqlDbType.VarChar).Value = txtMa_td2.Text.Trim();
                        cmd.Parameters.Add("@ma_td3", SqlDbType.VarChar).Value = txtMa_td3.Text.Trim();

                        cmd.Parameters.Add("@Cp_khl_yn", SqlDbType.Bit).Value = chkCp_khl_yn.IsChecked == true ? 1 : 0;

                        cmd.Parameters.Add("@status2", SqlDbType.VarChar).Value = this.txtTrang_thai.Text.Trim();

                        cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        cmd.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                        cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                        // A new row is added to StartUp.dt only when the INSERT reports at least
                        // one affected row. Its values mirror the parameters just sent.
                        if (Sql.ExcuteNonQuery(cmd) > 0)
                        {

                            DataRow dtRow = StartUp.dt.NewRow();
                            dtRow["stt_rec_bt"] = stt_rec_bt;
                            dtRow["ma_dvcs"] = txtma_dvcs.Text.Trim();
                            dtRow["ma_bt"] = txtMa_bt.Text;
                            dtRow["ten_bt"] = txtTen_bt.Text;
                            dtRow["ten_bt2"] = txtTen_bt2.Text;
                            dtRow["loai_pb"] = this.txtLoai_pb.Text;

                            dtRow["so_ky_pb"] = this.txtSo_ky_pb.nValue;

                            dtRow["ky_bd"] = this.txtMonth1.Value;
                            dtRow["nam_bd"] = this.TxtYear1.Value;
                            dtRow["ngay_bd"] = this.txtngay_bd.Value;

                            dtRow["ky_kt"] = this.txtMonth2.Value;
                            dtRow["nam_kt"] = this.TxtYear2.Value;
                            dtRow["ngay_kt"] = this.txtngay_kt.Value;

                            dtRow["tk_no"] = txtTk_no.Text;
                            dtRow["tk_co"] = txtTk_co.Text;
                            dtRow["ma_nt"] = txtma_nt.Text;

                            dtRow["tien"] = this.txtTien.nValue;
                            dtRow["tien_nt"] = this.txtTien_nt.nValue;
                            dtRow["tien_pb"] = this.txtTien_pb.nValue;
                            dtRow["tien_pb_nt"] = this.txtTien_pb_nt.nValue;
                            dtRow["tien_cl"] = this.txtTien_cl.nValue;
                            dtRow["tien_cl_nt"] = this.txtTien_cl_nt.nValue;
                            dtRow["tien_ky"] = this.txtTien_ky.nValue;
                            dtRow["tien_ky_nt"] = this.txtTien_ky_nt.nValue;

                            dtRow["ma_kh"] = this.txtma_kh.Text;
                            dtRow["ma_vv"] = this.txtma_vv.Text;
                            dtRow["ma_phi"] = this.txtma_phi.Text;
                            dtRow["ma_bpht"] = this.txtMa_bpht.Text;

                            dtRow["ma_hd"] = this.txtMa_hd.Text;
                            dtRow["ma_hdm"] = this.txtMa_hdm.Text;

                            dtRow["ma_sp"] = this.txtMa_sp.Text;
                            dtRow["so_lsx"] = this.txtSo_lsx.Text;

                            dtRow["ma_td"] = this.txtMa_td.Text;
                            dtRow["ma_td2"] = this.txtMa_td2.Text;
                            dtRow["ma_td3"] = this.txtMa_td3.Text;

                            dtRow["cp_khl_yn"] = this.chkCp_khl_yn.IsChecked ?? false;
                            dtRow["status2"] = this.txtTrang_thai.Text;

                            // The chained assignments give the creation and change columns the
                            // same date, time and user.
                            dtRow["date"] = dtRow["date0"] = DateTime.Now.Date.ToShortDateString();
                            dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                            dtRow["user_id"] = dtRow["user_id0"] = StartUp.M_User_Id;
                            dtRow["user_name"] = dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            dtRow["ten_loai"] = StartUp.GetTen_loai_pb(dtRow["loai_pb"].ToString().Trim());
                            dtRow["ten_loai2"] = StartUp.GetTen_loai_pb2(dtRow["loai_pb"].ToString().Trim());

                            // As in Edit, the home currency is shown as a blank ma_nt in the grid.
                            if (dtRow["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
                                dtRow["ma_nt"] = "";

                            // UpdateName fills the name columns before the row joins StartUp.dt,
                            // so the grid shows the row complete.
                            StartUp.UpdateName(dtRow);
                            StartUp.dt.Rows.Add(dtRow);

                            // Making the new row active is queued at Background priority. It runs
                            // only after the dispatcher has handled higher-priority work such as
                            // layout and rendering.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow;
                            }));
                        }
                        IsCancel = false;
                        Close();
                        break;
                    case ActionTask.Add:

                        // Add follows the same steps as Copy: duplicate check, new key, INSERT,
                        // then a new grid row.
                        strSqlIf = "ma_dvcs = @ma_dvcs AND ma_bt = @ma_bt";
                        sqlIf = "Select * from " + StartUp.sqlTableName + " WHERE " + strSqlIf;
                        cmdIf = new SqlCommand(sqlIf);
                        cmdIf.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmdIf.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        dataIf = Sql.ExcuteReader(cmdIf).Tables[0];
                        if (dataIf.Rows.Count > 0)
                        {
                            ExMessageBox.Show(1900, "Trùng bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_bt.Focus();
                            return;
                        }

                        stt_rec_bt = GetNewStt_rec_bt();

                        strSql = "INSERT INTO " + StartUp.sqlTableName + " (stt_rec_bt, ma_dvcs,ma_bt,ten_bt,ten_bt2,loai_pb,so_ky_pb,ky_bd,nam_bd, ngay_bd,ky_kt,nam_kt, ngay_kt,tk_no,tk_co,ma_nt,tien,tien_pb,tien_cl,tien_ky,tien_nt,tien_pb_nt,tien_cl_nt,tien_ky_nt,ma_kh,ma_vv,ma_phi,ma_bpht,ma_hd,ma_hdm,ma_sp,so_lsx,ma_td,ma_td2,ma_td3,cp_khl_yn,status2,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
                        strSql += "VALUES ";
                        strSql += " (@stt_rec_bt, @ma_dvcs,@ma_bt,@ten_bt,@ten_bt2,@loai_pb,@so_ky_pb,@ky_bd,@nam_bd, @ngay_bd,@ky_kt,@nam_kt,@Ngay_kt,@tk_no,@tk_co,@ma_nt,@tien,@tien_pb,@tien_cl,@tien_ky,@tien_nt,@tien_pb_nt,@tien_cl_nt,@tien_ky_nt,@ma_kh,@ma_vv,@ma_phi,@ma_bpht,@ma_hd,@ma_hdm,@ma_sp,@so_lsx,@ma_td,@ma_td2,@ma_td3,@Cp_khl_yn,@status2, @date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";

                        cmd = new SqlCommand();
                        cmd.CommandText = strSql;
                        cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtma_dvcs.Text.Trim();
                        cmd.Parameters.Add("@ma_bt", SqlDbType.VarChar).Value = txtMa_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt", SqlDbType.NVarChar).Value = txtTen_bt.Text.Trim();
                        cmd.Parameters.Add("@ten_bt2", SqlDbType.NVarChar).Value = txtTen_bt2.Text.Trim();
                        cmd.Parameters.Add("@loai_pb", SqlDbType.VarChar).Value = this.txtLoai_pb.Text.Trim();

                        cmd.Parameters.Add("@so_ky_pb", SqlDbType.Decimal).Value = this.txtSo_ky_pb.nValue;

                        cmd.Parameters.Add("@ky_bd", SqlDbType.Int).Value = this.txtMonth1.Value;
                        cmd.Parameters.Add("@nam_bd", SqlDbType.Int).Value = this.TxtYear1.Value;
                        cmd.Parameters.Add("@ngay_bd", SqlDbType.SmallDateTime).Value = this.txtngay_bd.Value;

                        cmd.Parameters.Add("@ky_kt", SqlDbType.Int).Value = this.txtMonth2.Value;
                        cmd.Parameters.Add("@nam_kt", SqlDbType.Int).Value = this.TxtYear2.Value;
                        cmd.Parameters.Add("@ngay_kt", SqlDbType.SmallDateTime).Value = this.txtngay_kt.Value;

                        cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = txtTk_no.Text.Trim();
                        cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = txtTk_co.Text.Trim();

                        cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                        cmd.Parameters.Add("@tien", SqlDbType.Decimal).Value = this.txtTien.nValue;
                        cmd.Parameters.Add("@tien_pb", SqlDbType.Decimal).Value = this.txtTien_pb.nValue;
                        cmd.Parameters.Add("@tien_cl", SqlDbType.Decimal).Value = this.txtTien_cl.nValue;
                        cmd.Parameters.Add("@tien_ky", SqlDbType.Decimal).Value = this.txtTien_ky.nValue;

                        cmd.Parameters.Add("@tien_nt", SqlDbType.Decimal).Value = this.txtTien_nt.nValue;
                        cmd.Parameters.Add("@tien_pb_nt", SqlDbType.Decimal).Value = this.txtTien_pb_nt.nValue;
                        cmd.Parameters.Add("@tien_cl_nt", SqlDbType.Decimal).Value = this.txtTien_cl_nt.nValue;
                        cmd.Parameters.Add("@tien_ky_nt", SqlDbType.Decimal).Value = this.txtTien_ky_nt.nValue;

                        cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtma_kh.Text.Trim();
                        cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
                        cmd.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = txtma_phi.Text.Trim();
                        cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = txtMa_bpht.Text.Trim();

                        cmd.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = txtMa_hd.Text.Trim();
                        cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = txtMa_hdm.Text.Trim();

                        cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = txtMa_sp.Text.Trim();
                        cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = txtSo_lsx.Text.Trim();

                        cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMa_td.Text.Trim();
                        cmd.Parameters.Add("@ma_td2", SqlDbType.VarChar).Value = txtMa_td2.Text.Trim();
                        cmd.Parameters.Add("@ma_td3", SqlDbType.VarChar).Value = txtMa_td3.Text.Trim();

                        cmd.Parameters.Add("@Cp_khl_yn", SqlDbType.Bit).Value = chkCp_khl_yn.IsChecked == true ? 1 : 0;
                        cmd.Parameters.Add("@status2", SqlDbType.VarChar).Value = this.txtTrang_thai.Text.Trim();

                        cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        cmd.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                        cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                        cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                        cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                        cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                        if (Sql.ExcuteNonQuery(cmd) > 0)
                        {
                            DataRow dtRow = StartUp.dt.NewRow();
                            dtRow["stt_rec_bt"] = stt_rec_bt;
                            dtRow["ma_dvcs"] = txtma_dvcs.Text.Trim();
                            dtRow["ma_bt"] = txtMa_bt.Text;
                            dtRow["ten_bt"] = txtTen_bt.Text;
                            dtRow["ten_bt2"] = txtTen_bt2.Text;
                            dtRow["loai_pb"] = this.txtLoai_pb.Text;

                            dtRow["so_ky_pb"] = this.txtSo_ky_pb.nValue;

                            dtRow["ky_bd"] = this.txtMonth1.Value;
                            dtRow["nam_bd"] = this.TxtYear1.Value;
                            dtRow["ngay_bd"] = this.txtngay_bd.Value;

                            dtRow["ky_kt"] = this.txtMonth2.Value;
                            dtRow["nam_kt"] = this.TxtYear2.Value;
                            dtRow["ngay_kt"] = this.txtngay_kt.Value;

                            dtRow["tk_no"] = txtTk_no.Text;
                            dtRow["tk_co"] = txtTk_co.Text;
                            dtRow["ma_nt"] = txtma_nt.Text;

                            dtRow["tien"] = this.txtTien.nValue;
                            dtRow["tien_nt"] = this.txtTien_nt.nValue;
                            dtRow["tien_pb"] = this.txtTien_pb.nValue;
                            dtRow["tien_pb_nt"] = this.txtTien_pb_nt.nValue;
                            dtRow["tien_cl"] = this.txtTien_cl.nValue;
                            dtRow["tien_cl_nt"] = this.txtTien_cl_nt.nValue;
                            dtRow["tien_ky"] = this.txtTien_ky.nValue;
                            dtRow["tien_ky_nt"] = this.txtTien_ky_nt.nValue;

                            dtRow["ma_kh"] = this.txtma_kh.Text;
                            dtRow["ma_vv"] = this.txtma_vv.Text;
                            dtRow["ma_phi"] = this.txtma_phi.Text;
                            dtRow["ma_bpht"] = this.txtMa_bpht.Text;

                            dtRow["ma_hd"] = this.txtMa_hd.Text;
                            dtRow["ma_hdm"] = this.txtMa_hdm.Text;

                            dtRow["ma_sp"] = this.txtMa_sp.Text;
                            dtRow["so_lsx"] = this.txtSo_lsx.Text;

                            dtRow["ma_td"] = this.txtMa_td.Text;
                            dtRow["ma_td2"] = this.txtMa_td2.Text;
                            dtRow["ma_td3"] = this.txtMa_td3.Text;

                            dtRow["cp_khl_yn"] = this.chkCp_khl_yn.IsChecked ?? false;
                            dtRow["status2"] = this.txtTrang_thai.Text;

                            dtRow["date"] = dtRow["date0"] = DateTime.Now.Date.ToShortDateString();
                            dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                            dtRow["user_id"] = dtRow["user_id0"] = StartUp.M_User_Id;
                            dtRow["user_name"] = dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                            dtRow["ten_loai"] = StartUp.GetTen_loai_pb(dtRow["loai_pb"].ToString().Trim());
                            dtRow["ten_loai2"] = StartUp.GetTen_loai_pb2(dtRow["loai_pb"].ToString().Trim());

                            if (dtRow["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0)
                                dtRow["ma_nt"] = "";

                            StartUp.UpdateName(dtRow);
                            StartUp.dt.Rows.Add(dtRow);

                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow;
                            }));
                        }
                        IsCancel = false;
                        Close();
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Asks the stored procedure Gldmpbdk-GetSttRec for the next stt_rec_bt for StartUp.Ma_ct.
        /// A null scalar yields a fixed first value with Ma_ct appended.
        /// </summary>
        private string GetNewStt_rec_bt()
        {
            SqlCommand cmd = new SqlCommand("EXEC [dbo].[Gldmpbdk-GetSttRec] @Ma_ct");
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUp.Ma_ct;
            object val = Sql.ExcuteScalar(cmd);
            if (val == null)
                return "A0000001" + StartUp.Ma_ct;
            else
                return val.ToString();
        }

        /// <summary>
        /// Amount handlers: text that does not parse as a decimal resets the box to 0. The
        /// recompute then runs on a clean number. Home-currency boxes call UpdateMoney;
        /// foreign-currency boxes call UpdateMoney_NT.
        /// </summary>
        private void txtTien_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal numValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out numValue))
                txtTien.Value = 0;
            UpdateMoney();
        }

        private void txtTien_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal numValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out numValue))
                txtTien_pb.Value = 0;
            UpdateMoney();
        }

        private void txtTien_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal numValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out numValue))
                txtTien_nt.Value = 0;
            UpdateMoney_NT();
        }

        private void txtTien_pb_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal numValue;
            if (!decimal.TryParse((sender as NumericTextBox).Value.ToString(), out numValue))
                txtTien_pb_nt.Value = 0;
            UpdateMoney_NT();
        }

        /// <summary>
        /// Selecting the whole content on focus lets typing replace the amount instead of appending
        /// to it.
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
        /// An emptied allocation type falls back to "2", the same default Add uses.
        /// </summary>
        private void txtLoai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtLoai_pb.Text == "") this.txtLoai_pb.Text = "2";
        }
        #region UpdateMoney Processing
        /// <summary>
        /// tk_cn values of the chosen debit and credit accounts. "0" stands for no account or a
        /// cleared one, and OnTkChanged compares them with "1".
        /// </summary>
        private string loai_tk_no_cn = "0";
        private string loai_tk_co_cn = "0";
        private void txtTk_no_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no lookup row, the account name is cleared and the flag is reset. Otherwise the
            // name comes from ten_tk when M_LAN is "V" and from ten_tk2 otherwise, and the flag
            // from tk_cn.
            if (txtTk_no.RowResult == null)
            {
                txtTen_tk_no.Text = "";
                loai_tk_no_cn = "0";
            }
            else
            {
                txtTen_tk_no.Text = StartupBase.M_LAN == "V" ? txtTk_no.RowResult["ten_tk"].ToString() : txtTk_no.RowResult["ten_tk2"].ToString();
                loai_tk_no_cn = txtTk_no.RowResult["tk_cn"].ToString().Trim();
            }
            // Re-evaluates whether a customer is required after this account changes.
            OnTkChanged();
        }

        /// <summary>
        /// Same as the debit handler, for the credit account.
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
                txtTen_tk_co.Text = StartupBase.M_LAN == "V" ? txtTk_co.RowResult["ten_tk"].ToString() : txtTk_co.RowResult["ten_tk2"].ToString();
                loai_tk_co_cn = txtTk_co.RowResult["tk_cn"].ToString().Trim();
            }
            OnTkChanged();
        }

        /// <summary>
        /// When the currency equals the home code, all four foreign-currency amounts are disabled
        /// and set to 0, so they save as zero. The recompute afterwards keeps the remaining and
        /// per-period foreign values consistent.
        /// </summary>
        private void txtma_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            var isVnd = txtma_nt.Text.Equals(StartupBase.M_MA_NT0);
            txtTien_nt.IsEnabled = !isVnd;
            txtTien_pb_nt.IsEnabled = !isVnd;
            txtTien_cl_nt.IsEnabled = !isVnd;
            txtTien_ky_nt.IsEnabled = !isVnd;
            if (isVnd)
            {
                txtTien_nt.Value = txtTien_pb_nt.Value = txtTien_cl_nt.Value = txtTien_ky_nt.Value = 0;
            }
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
        /// A parseable period count recomputes both currencies' per-period amounts; otherwise the
        /// count resets to 0. The end period is recomputed only once focus has left the whole
        /// control.
        /// </summary>
        private void txtSo_ky_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal numValue;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out numValue))
            {
                UpdateMoney();
                UpdateMoney_NT();
            }
            else
                txtSo_ky_pb.Value = 0;

            var edit = sender as NumericTextBox;
            if (edit.IsFocusWithin) return;
            Update_period();
            Update_period();
        }

        /// <summary>
        /// Records lastperiod as year*12 + month + count when focus arrives. Update_period compares
        /// against it to skip work when nothing changed. Empty or non-numeric year or month makes
        /// Convert.ToInt32 throw, and the catch leaves the old snapshot.
        /// </summary>
        private void txtSo_ky_pb_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSo_ky_pb.SelectAll();

            if (txtSo_ky_pb.IsFocusWithin) return;

            try
            {
                int iy = Convert.ToInt32(TxtYear1.Text);
                int im = Convert.ToInt32(txtMonth1.Text);
                int nk = (int)txtSo_ky_pb.nValue;
                lastperiod = iy * 12 + im + nk;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Foreign-currency figures: the remaining amount is tien_nt minus tien_pb_nt. The
        /// per-period amount is tien_nt divided by so_ky_pb, rounded with SysFunc.Round to
        /// M_ROUND_NT digits. For example, 1200 total, 300 allocated and 4 periods give 900
        /// remaining and 300 per period.
        /// </summary>
        private void UpdateMoney_NT()
        {
            int dlt = Var.M_ROUND_NT;
            decimal vt = txtTien_nt.Value.ToDec();
            decimal vt_pb = txtTien_pb_nt.Value.ToDec();

            decimal nky = txtSo_ky_pb.Value.ToDec();

            decimal vt_cl = vt - vt_pb;
            this.txtTien_cl_nt.Value = vt_cl;

            vt_cl = vt;
            // With a zero period count the per-period amount is left as it was, avoiding a
            // division by zero.
            if (nky != 0)
                this.txtTien_ky_nt.Value = SysFunc.Round(vt_cl / nky, dlt);
        }

        /// <summary>
        /// Same arithmetic as UpdateMoney_NT for the home-currency boxes, rounded to M_ROUND
        /// digits.
        /// </summary>
        private void UpdateMoney()
        {
            int dlt = Var.M_ROUND;
            decimal vt = txtTien.Value.ToDec();
            decimal vt_pb = txtTien_pb.Value.ToDec();

            decimal nky = txtSo_ky_pb.Value.ToDec();

            decimal vt_cl = vt - vt_pb;
            this.txtTien_cl.Value = vt_cl;

            vt_cl = vt;
            if (nky != 0)
                this.txtTien_ky.Value = SysFunc.Round(vt_cl / nky, dlt);
        }
        #endregion

        /// <summary>
        /// Shared focus handler for masked editors: it selects all text and takes the same
        /// lastperiod snapshot as txtSo_ky_pb_GotFocus. It returns early, without a snapshot, when
        /// IsFocusWithin reports true. Conversion errors are swallowed.
        /// </summary>
        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var edit = sender as XamMaskedEditor;
                edit.SelectAll();

                if (edit.IsFocusWithin) return;

                int iy = Convert.ToInt32(TxtYear1.Text);
                int im = Convert.ToInt32(txtMonth1.Text);
                int nk = (int)txtSo_ky_pb.nValue;
                lastperiod = iy * 12 + im + nk;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Snapshot of start year*12 + start month + period count, written by the GotFocus handlers
        /// and by Update_period. For example, year 2000, month 11 and 3 periods give 24014.
        /// </summary>
        private int lastperiod = 0;
        /// <summary>
        /// Recomputes the end period when a masked editor with a non-null value other than "0"
        /// loses focus. It does nothing while focus stays inside the editor.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var edit = sender as XamMaskedEditor;
            if (edit.Value == null) return;
            if (edit.IsFocusWithin) return;

            if (!edit.Value.ToString().Equals("0"))
                Update_period();
        }

        /// <summary>
        /// Turns the four year and month fields into ngay_bd, the start of the first period, and
        /// ngay_kt, the end of the last, through NgayTC. A field that does not convert throws, and
        /// the catch leaves both dates unchanged.
        /// </summary>
        private void ShowDay()
        {
            try
            {
                int iy1 = Convert.ToInt32(TxtYear1.Text);
                int im1 = Convert.ToInt32(txtMonth1.Text);
                int iy2 = Convert.ToInt32(TxtYear2.Text);
                int im2 = Convert.ToInt32(txtMonth2.Text);
                DateTime dBegin = NgayTC.StartOfPeriod(iy1, im1);
                DateTime dEnd = NgayTC.EndOfPeriod(iy2, im2);
                txtngay_bd.Value = dBegin;
                txtngay_kt.Value = dEnd;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the end year and month from the start year, start month and period count. It stops
        /// early when that sum equals lastperiod, that is, when nothing changed since the snapshot.
        /// </summary>
        private void Update_period()
        {//Update lai ky 2
            try
            {
                int nk = (int)txtSo_ky_pb.nValue;
                int iy1 = Convert.ToInt32(TxtYear1.Text);
                int im1 = Convert.ToInt32(txtMonth1.Text);
                int nk1 = (int)txtSo_ky_pb.nValue;

                if (lastperiod == (iy1 * 12 + im1 + nk1))
                    return;

                // The snapshot is stored before the zero check below, so a later call with the
                // same inputs also returns early.
                lastperiod = iy1 * 12 + im1 + nk1;


                // A zero year, month or count leaves the end period untouched.
                if (iy1 == 0 || im1 == 0 || nk == 0)
                    return; //khong tinh duoc

                //Tinh toan nam, ky ket thuc
                int iperiod_b = iy1 * 12 + im1;
                // The last period is the start period plus count minus 1. For year 2000, month 11
                // and 3 periods: 24011 + 2 = 24013, giving year 2001 and month 1.
                int iperiod_e = iperiod_b + (nk - 1);
                int m_nam2 = iperiod_e / 12;
                int m_ky2 = iperiod_e % 12;
                // A remainder of 0 means December of the previous year. For year 2000, month 10
                // and 3 periods: 24012 divides to 2001 with remainder 0, which becomes year 2000
                // and month 12.
                if (m_ky2 == 0)
                {
                    m_nam2--;
                    m_ky2 = 12;
                }
                TxtYear2.Value = m_nam2;
                txtMonth2.Value = m_ky2;
                ShowDay();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Changing the end year or month by hand only refreshes the dates. It does not touch the
        /// period count.
        /// </summary>
        private void txtky2_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowDay();
        }

        /// <summary>
        /// A customer may be left empty only when neither account has tk_cn "1".
        /// </summary>
        private void OnTkChanged()
        {
            txtma_kh.AllowEmty = loai_tk_no_cn != "1" && loai_tk_co_cn != "1";
        }


        /// <summary>
        /// Blocks Enter from moving on while a month field is outside 1 to 12 or a year field is
        /// outside 1900 to 2079. A non-numeric entry parses as 0 and is blocked too. The editor is
        /// put back into edit mode with the caret at the end through the dispatcher at Background
        /// priority.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender == txtMonth1 || sender == txtMonth2)
            {
                var edit = sender as XamMaskedEditor;
                int im2 = 0;
                int.TryParse(edit.Text, out im2);
                if (im2 < 1 || im2 > 12)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        edit.StartEditMode();
                        edit.SelectionStart = edit.Text.Length;
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    return false;
                }
            }

            if (sender == TxtYear1 || sender == TxtYear2)
            {
                var edit = sender as XamMaskedEditor;
                int iy = 0;
                int.TryParse(edit.Text, out iy);
                if (iy < 1900 || iy > 2079)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        edit.StartEditMode();
                        edit.SelectionStart = edit.Text.Length;
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    return false;
                }
            }
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Keeps keyboard focus in a month editor whose text is not 1 to 12 by marking the focus
        /// change handled. It then refocuses and resumes editing with the caret at the end.
        /// </summary>
        private void txtKy_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var editor = (sender as XamMaskedEditor);
            int im2 = 0;
            int.TryParse(editor.Text, out im2);
            if (im2 < 1 || im2 > 12)
            {
                e.Handled = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    editor.Focus();
                    editor.StartEditMode();
                    editor.SelectionStart = editor.Text.Length;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Same focus lock for year editors, using the 1900 to 2079 range.
        /// </summary>
        private void txtNam_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var editor = (sender as XamMaskedEditor);
            int iy = 0;
            int.TryParse(editor.Text, out iy);
            if (iy < 1900 || iy > 2079)
            {
                e.Handled = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    editor.Focus();
                    editor.StartEditMode();
                    editor.SelectionStart = editor.Text.Length;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
    }
}
