/*
 * Edits one record of opening work-in-progress quantities for the year and month held in StartUp,
 * keyed by workshop code, product code and a type code. The constructor picks the grid record to
 * work on. Form_Loaded fills the boxes from that record and, for edit or view, builds seekOld from
 * the loaded key. The OK handler validates with KiemTraRangBuocF4, checks the new key with
 * StartUp.CheckExist and saves through Them_SuaSoLuongSPDDDauKy with "S" for edit or "M" for add.
 * It then updates the grid cell values or inserts a new row into StartUp.dt. Name labels use the
 * "V" columns when M_LAN is "V", otherwise the "2" columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using LorlaNor;
using SmDefine;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace COSXLT.COTLHT
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        #region Declare - Khai báo

        /// <summary>
        /// Grid record shown by the form and, on edit, written back after a successful save; stays
        /// null when the browse grid has no records.
        /// </summary>
        DataRecord currRecord;
        /// <summary>
        /// Key of the record as loaded: year, month and the trimmed ma_px, ma_sp and loai_yt joined
        /// with no separator. It is passed to the save call and stays empty on add.
        /// </summary>
        string seekOld = "";
        private EditModeBindingObject FormInEditMode = null;
        /// <summary>
        /// Language option, filled in Form_Loaded; before that it is empty, so any "V" comparison
        /// fails.
        /// </summary>
        string M_LAN = string.Empty;
        #endregion

        #region Initialize method - Phương thức khởi tạo
        public NewFrm()
        {
            InitializeComponent();
            FormInEditMode = this.FindResource("IsInEditMode") as EditModeBindingObject;
            BindingSysObj = StartupBase.SysObj;
            // An active record whose Index is -1 counts as none. The fallback takes the first
            // record of the inner grid and makes it active, so the grid selection matches the
            // record the form shows.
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
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = this.BindingSysObj.GetOption("M_LAN").ToString();
            txtMaPX.IsFocus = true;
            //Load ICON
            SysFunc.LoadIcon(this);
            try
            {
                // Only a real data row fills the codes. This also runs on Add, so a new entry
                // starts with the codes of the selected row; only edit and view load the
                // quantities below.
                if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                {
                    txtMaPX.Text = currRecord.Cells["ma_px"].Value.ToString();
                    if (txtMaPX.Text != "")
                    {
                        // SearchInit runs the lookup for the code already in the box so RowResult
                        // holds its row before the name is read from it.
                        txtMaPX.SearchInit();
                        lblTenPX.Text = txtMaPX.RowResult[M_LAN.Equals("V") ? "ten_px" : "ten_px2"].ToString();
                    }
                    txtMaSP.Text = currRecord.Cells["ma_sp"].Value.ToString();
                    if (txtMaSP.Text != "")
                    {
                        txtMaSP.SearchInit();
                        lblTenSP.Text = txtMaSP.RowResult[M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
                    }
                    txtLoaiyt.Text = currRecord.Cells["loai_yt"].Value.ToString();
                    txtLoaiyt.SearchInit();
                    // Called directly with null arguments because the handler uses neither sender
                    // nor event data.
                    txtLoaiyt_PreviewLostFocus(null, null);
                }
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // An empty cell is parsed as "0", so "" gives 0m rather than a parse
                            // error.
                            txtSoLuongDD.Value = decimal.Parse(currRecord.Cells["sl_dd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_dd"].Value.ToString());
                            txtSoLuongQD.Value = decimal.Parse(currRecord.Cells["sl_qd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_qd"].Value.ToString());
                            txtTyLeHT.Value = decimal.Parse(currRecord.Cells["tl_ht"].Value.ToString() == "" ? "0" : currRecord.Cells["tl_ht"].Value.ToString());
                            // With codes PX1, SP1 and A, the key is year + month + "PX1SP1A",
                            // built from the trimmed cell values.
                            seekOld = StartUp.m_year + StartUp.m_month + currRecord.Cells["ma_px"].Value.ToString().Trim()
                                + currRecord.Cells["ma_sp"].Value.ToString().Trim() + currRecord.Cells["loai_yt"].Value.ToString().Trim();

                        }
                        break;
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtSoLuongDD.Value = decimal.Parse(currRecord.Cells["sl_dd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_dd"].Value.ToString());
                            txtSoLuongQD.Value = decimal.Parse(currRecord.Cells["sl_qd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_qd"].Value.ToString());
                            txtTyLeHT.Value = decimal.Parse(currRecord.Cells["tl_ht"].Value.ToString() == "" ? "0" : currRecord.Cells["tl_ht"].Value.ToString());
                            seekOld = StartUp.m_year + StartUp.m_month + currRecord.Cells["ma_px"].Value.ToString().Trim()
                                + currRecord.Cells["ma_sp"].Value.ToString().Trim() + currRecord.Cells["loai_yt"].Value.ToString().Trim();
                        }
                        // Queued at Background priority, so the button type is set after loading
                        // has finished.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            this._confirmGridview.ButtonType = 1; // was ConfirmButtonType.Close (one button)
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared focus handler for the numeric boxes; every box gets its text selected, and only
        /// txtSoLuongQD may be computed first.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.NumericTextBox nmTextBox = sender as JalroTra.NumericTextBox;
            switch (nmTextBox.Name)
            {
                case "txtSoLuongQD":
                    // A non-zero converted quantity is kept; only zero is recomputed. For example,
                    // sl_dd 200 and tl_ht 50 give 200 * 50 / 100 = 100.
                    if (nmTextBox.nValue != 0)
                        return;
                    decimal SoLuongDD = txtSoLuongDD.nValue;
                    decimal TyLeHT = txtTyLeHT.nValue;
                    nmTextBox.Value = SoLuongDD * TyLeHT / 100;
                    break;
            }
            nmTextBox.SelectAll();
        }

        #region Enable Button

        public void EnableEditMode(bool isEditMode)
        {
            // Drives the bound IsEditMode flag taken from the IsInEditMode resource in the
            // constructor.
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // In View mode, OK only closes the form, with no validation or save.
                if (StartUp.currActionTask == ActionTask.View)
                {
                    this.Close();
                    return;
                }                
                if (KiemTraRangBuocF4() == false) return;
                // The duplicate check uses the codes as typed; only loai_yt is trimmed here.
                bool Exist = StartUp.CheckExist(StartUp.m_year, StartUp.m_month, txtMaPX.Text, txtMaSP.Text, txtLoaiyt.Text.Trim());
                int result = 0;
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Edit:
                        ///kiem tra xem gia tri nhap vao da ton tai hay chu
                        if (Exist)
                        {
                            // On edit, a key that already exists is only an error when it differs
                            // from the record's own loaded key. Saving the same key finds the
                            // record itself and passes.
                            if (currRecord.Cells["nam"].Value.ToString().Trim() != StartUp.m_year.ToString() || currRecord.Cells["thang"].Value.ToString().Trim() != StartUp.m_month.ToString()
                                || currRecord.Cells["ma_px"].Value.ToString().Trim() != txtMaPX.Text || currRecord.Cells["loai_yt"].Value.ToString().Trim() != txtLoaiyt.Text
                                || currRecord.Cells["ma_sp"].Value.ToString().Trim() != txtMaSP.Text)
                            {
                                JalroTra.ExMessageBox.Show(3185, StartupBase.SysObj, "Mã phân xưởng đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                txtMaPX.IsFocus = true;
                                return;
                            }
                        }
                        // The box texts go through decimal.Parse, so text that does not parse
                        // throws and the catch block shows the message.
                        result = StartUp.Them_SuaSoLuongSPDDDauKy(txtMaPX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiyt.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "S");
                        // Only a positive result counts as success; otherwise the form stays open
                        // and shows no message.
                        if (result > 0)
                        {
                            currRecord.Cells["ma_px"].Value = txtMaPX.Text;
                            currRecord.Cells["ma_sp"].Value = txtMaSP.Text;
                            currRecord.Cells["loai_yt"].Value = txtLoaiyt.Text;
                            currRecord.Cells["sl_dd"].Value = txtSoLuongDD.Value;
                            currRecord.Cells["tl_ht"].Value = txtTyLeHT.Value;
                            currRecord.Cells["sl_qd"].Value = txtSoLuongQD.Value;
                            // Only one name column is updated, picked by StartupBase.M_LAN.
                            if (JalroTra.StartupBase.M_LAN == "V")
                                currRecord.Cells["ten_sp"].Value = lblTenSP.Text;
                            else
                                currRecord.Cells["ten_sp2"].Value = lblTenSP.Text;
                            this.Close();

                        }

                        break;
                    case ActionTask.Add:
                        if (Exist)
                        {
                            JalroTra.ExMessageBox.Show(3190, StartupBase.SysObj, "Mã phân xưởng đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMaSP.IsFocus = true;
                            return;
                        }
                        // Add passes seekOld unchanged, so it is empty unless this method is
                        // reached after an edit or view load.
                        result = StartUp.Them_SuaSoLuongSPDDDauKy(txtMaPX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiyt.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "M");
                        if (result > 0)
                        {
                            // The new row is built from the boxes plus the current year and month.
                            // It is inserted at index 0 so it appears first in the table.
                            DataRow row = StartUp.dt.NewRow();
                            row["ma_px"] = txtMaPX.Text;
                            row["ma_sp"] = txtMaSP.Text;
                            if (M_LAN == "V")
                                row["ten_sp"] = lblTenSP.Text;
                            else
                                row["ten_sp2"] = lblTenSP.Text;
                            row["sl_dd"] = txtSoLuongDD.Value;
                            row["tl_ht"] = txtTyLeHT.Value;
                            row["sl_qd"] = txtSoLuongQD.Value;
                            row["nam"] = StartUp.m_year;
                            row["thang"] = StartUp.m_month;
                            row["loai_yt"] = txtLoaiyt.Text;
                            StartUp.dt.Rows.InsertAt(row, 0);
                            // Deferred to Background priority so the grid has picked up the
                            // inserted row before it is made active.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                            {
                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = row;
                            }));
                            this.Close();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hàm hủy
        /// </summary>        
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes without saving anything.
            this.Close();
        }

        #region<KiemTraRangBuocF4>
        /// <summary>
        /// Checks run in this order: workshop code, product code, converted quantity. The first
        /// failure shows its message, focuses that field and returns false.
        /// </summary>
        public bool KiemTraRangBuocF4()
        {

            if (txtMaPX.Text == "")
            {
                JalroTra.ExMessageBox.Show(3195, StartupBase.SysObj, "Chưa nhập mã phân xưởng!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaPX.IsFocus = true;
                return false;
            }

            if (txtMaSP.Text == "")
            {
                JalroTra.ExMessageBox.Show(3200, StartupBase.SysObj, "Chưa nhập mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaSP.IsFocus = true;
                return false;
            }            
            // A zero converted quantity is rejected like an empty one. A negative value passes
            // this check.
            if ((txtSoLuongQD.Text == "") || (decimal.Parse(txtSoLuongQD.Text) == 0))
            {
                JalroTra.ExMessageBox.Show(3205, StartupBase.SysObj, "Chưa nhập số lượng quy đổi!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtSoLuongQD.Focus();
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Shared by both lookup boxes and chosen by control Name. When the lookup found no row,
        /// the label keeps its previous text.
        /// </summary>
        private void txtMaPX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txtBox = sender as AutoCompleteTextBox;
            if (txtBox.RowResult == null) return;
            switch (txtBox.Name)
            {
                case "txtMaPX":
                    lblTenPX.Text = txtMaPX.RowResult[M_LAN.Equals("V") ? "ten_px" : "ten_px2"].ToString();
                    break;
                case "txtMaSP":
                    lblTenSP.Text = txtMaSP.RowResult[M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
                    break;
            }
        }

        private void txtLoaiyt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the label when no lookup row exists. The language option is read again here
            // rather than taken from M_LAN.
            lblTenLoaiYt.Text = txtLoaiyt.RowResult == null ? "" : txtLoaiyt.RowResult[StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "ghi_chu" : "ghi_chu2"].ToString();
        }


    }

}
