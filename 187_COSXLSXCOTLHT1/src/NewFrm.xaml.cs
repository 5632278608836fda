/*
 * Dialog that views, adds, copies or edits one row of the grid held by StartUp. Each row is keyed
 * by year, month and the four codes ma_bpht, so_lsx, ma_sp and loai_yt. The constructor picks the
 * row. Form_Loaded copies its cells into the boxes and, for Edit and View, saves the old key in
 * seekOld. The product lookup copies its doi_tuong_gt into txtdoi_tuong_gt, which in edit mode
 * locks or opens txtLSX and txtMaPX. On OK the input is validated, checked with StartUp.CheckExist
 * and saved through StartUp.Them_SuaSoLuongSPDDCuoiKy; IsCancel tells whether anything was
 * confirmed.
 */
using Infragistics.Windows.DataPresenter;
using SmDefine;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;

namespace COSXLSX.COTLHT1
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : JalroTra.Form
    {
        /// <summary>
        /// Row the form reads from and compares against on OK. It stays null when the grid has no
        /// usable active record and no rows, and Form_Loaded then fills nothing.
        /// </summary>
        private DataRecord currRecord = null;
        /// <summary>
        /// Binding object from the XAML resource IsInEditMode. EnableEditMode sets it, and
        /// txtdoi_tuong_gt_ValueChanged does nothing while it is off.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Key of the row as it was when opened: the current period plus the four trimmed codes,
        /// joined without separators. It is passed unchanged to the save call and stays empty for
        /// Add and Copy.
        /// </summary>
        private string seekOld = "";
        /// <summary>
        /// Set true at the end of the OK handler when no check returned early; the View path
        /// returns before it and never sets it.
        /// </summary>
        public bool isok = false;
        public NewFrm()
        {
            InitializeComponent();
            // FindResource throws when the key is not found, so this depends on
            // InitializeComponent having loaded the form's resources first.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // An active record with index -1 is treated as none. The first row of frmBrw.oBrowse
            // is then taken and also made active there, so the grid and the form refer to the same
            // row.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    // The as cast gives null when the first row is not a DataRecord, and
                    // Form_Loaded then skips filling.
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }

        /// <summary>
        /// Hien thi du lieu len form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtSoLuongDD.Format = StartUp.M_IP_SL;
                txtSoLuongQD.Format = StartUp.M_IP_SL;

                // Add starts with empty boxes; Edit, Copy and View start from the chosen row's
                // cells.
                if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord && StartUp.currActionTask != ActionTask.Add)
                {
                    this.txtMaPX.Text = currRecord.Cells["ma_bpht"].Value.ToString();
                    // Each lookup handler is called directly with null arguments, which works
                    // because it reads only RowResult. This fills the name label, and the product
                    // handler also fills txtdoi_tuong_gt.
                    this.txtMaPX.SearchInit();
                    txtMaPX_PreviewLostFocus(null, null);

                    this.txtLSX.Text = currRecord.Cells["so_lsx"].Value.ToString();
                    this.txtLSX.SearchInit();
                    txtLSX_PreviewLostFocus(null, null);

                    this.txtMaSP.Text = currRecord.Cells["ma_sp"].Value.ToString();
                    this.txtMaSP.SearchInit();
                    txtMaSP_PreviewLostFocus(null, null);

                    this.txtLoaiYT.Text = currRecord.Cells["loai_yt"].Value.ToString();
                    this.txtLoaiYT.SearchInit();
                    txtLoaiYT_PreviewLostFocus(null, null);

                    // An empty cell is read as 0; for example sl_dd "" gives 0 and "12" gives 12.
                    this.txtSoLuongDD.Value = decimal.Parse(currRecord.Cells["sl_dd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_dd"].Value.ToString());
                    this.txtSoLuongQD.Value = decimal.Parse(currRecord.Cells["sl_qd"].Value.ToString() == "" ? "0" : currRecord.Cells["sl_qd"].Value.ToString());
                    this.txtTyLeHT.Value = decimal.Parse(currRecord.Cells["tl_ht"].Value.ToString() == "" ? "0" : currRecord.Cells["tl_ht"].Value.ToString());
                }

                // Every action except View starts as cancelled. Only a successful OK clears
                // IsCancel before closing.
                IsCancel = (!(StartUp.currActionTask == ActionTask.View));

                switch (StartUp.currActionTask)
                {
                    // Add has no statements of its own, so it falls through to Copy and both put
                    // focus on the product box.
                    case ActionTask.Add:

                    case ActionTask.Copy:
                        this.txtMaSP.IsFocus = true;
                        break;
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // Uses the current StartUp period, not the row's own nam and thang
                            // cells. With codes PX1, L01, SP1 and A, the result is the year and
                            // month followed by PX1L01SP1A.
                            seekOld = StartUp.m_year + StartUp.m_month + currRecord.Cells["ma_bpht"].Value.ToString().Trim() + currRecord.Cells["so_lsx"].Value.ToString().Trim() + currRecord.Cells["ma_sp"].Value.ToString().Trim() + currRecord.Cells["loai_yt"].Value.ToString().Trim();
                        }
                        this.txtMaSP.IsFocus = true;
                        break;
                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            seekOld = StartUp.m_year + StartUp.m_month + currRecord.Cells["ma_bpht"].Value.ToString().Trim() + currRecord.Cells["so_lsx"].Value.ToString().Trim() + currRecord.Cells["ma_sp"].Value.ToString().Trim() + currRecord.Cells["loai_yt"].Value.ToString().Trim();
                        }
                        // Queued at Background priority so it runs once loading has settled. It
                        // then sets ButtonType 1 and moves focus to the OK button.
                        this.Dispatcher.BeginInvoke((Action)(() => {
                            _confirmGridview.ButtonType = 1;
                            _confirmGridview.pnlButton.btnOk.Focus();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            switch (txt.Name)
            {
                case "txtSoLuongQD":
                    // Only a zero value is filled in, so a typed value is kept. Returning here
                    // also skips SelectAll for a non-zero value.
                    if (txt.nValue != 0)
                        return;
                    decimal sl_dd = decimal.Parse(this.txtSoLuongDD.Text);
                    decimal ty_le = decimal.Parse(this.txtTyLeHT.Text);
                    // For example txtSoLuongDD 200 and txtTyLeHT 40 give 200 * 40 / 100 = 80.
                    txt.Value = sl_dd * ty_le / 100;
                    break;
                default: break;
            }
            txt.SelectAll();
        }

        public void EnableEditMode(bool isEditMode)
        {
            // Changing this flag switches txtdoi_tuong_gt_ValueChanged on or off for later
            // changes.
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // View saves nothing here. Closing with IsCancel false is the only sign the user
                // confirmed.
                if (StartUp.currActionTask == ActionTask.View)
                {
                    IsCancel = false;
                    Close();
                    return;
                }
                // A failed check has already shown its message and moved focus, so nothing is
                // saved.
                if (!KiemTraRangBuocF4()) return;

                // True when a row with the current period and these four codes already exists;
                // only the loai_yt text is trimmed before the call.
                bool ve = StartUp.CheckExist(StartUp.m_year, StartUp.m_month, txtMaPX.Text, txtLSX.Text, txtMaSP.Text, txtLoaiYT.Text.ToString().Trim());
                int g = 0;
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Edit:
                        // In Edit the match can be the edited row itself. The save is refused only
                        // when a key cell of currRecord, including nam and thang compared with the
                        // current period, differs from what would be saved; a differing key means
                        // another row already holds it.
                        if (ve)
                        {
                            if (currRecord.Cells["nam"].Value.ToString().Trim() != StartUp.m_year.ToString() ||
                                currRecord.Cells["thang"].Value.ToString().Trim() != StartUp.m_month.ToString() ||
                                currRecord.Cells["ma_bpht"].Value.ToString().Trim() != txtMaPX.Text.Trim() ||
                                currRecord.Cells["so_lsx"].Value.ToString().Trim() != txtLSX.Text.Trim() ||
                                currRecord.Cells["loai_yt"].Value.ToString().Trim() != txtLoaiYT.Text.Trim() ||
                                currRecord.Cells["ma_sp"].Value.ToString().Trim() != txtMaSP.Text.Trim())
                            {
                                JalroTra.ExMessageBox.Show(2170, JalroTra.StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                this.txtMaSP.IsFocus = true;
                                return;
                            }
                        }
                        // Edit passes "S" and seekOld. A result above 0 closes the form with
                        // IsCancel false; otherwise an error message shows and the form stays
                        // open.
                        g = StartUp.Them_SuaSoLuongSPDDCuoiKy(txtMaPX.Text.Trim(), txtLSX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiYT.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "S");
                        if (g > 0)
                        {
                            IsCancel = false;
                            Close();
                        }
                        else
                            JalroTra.ExMessageBox.Show(2165, JalroTra.StartupBase.SysObj, "Có lỗi xảy ra trong quá trình kết nối CSDL", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Add and Copy refuse any match, because the new key must not exist yet.
                        if (ve)
                        {
                            JalroTra.ExMessageBox.Show(2170, JalroTra.StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            this.txtMaSP.IsFocus = true;
                            return;
                        }
                        // Add and Copy pass "M", with seekOld still empty.
                        g = StartUp.Them_SuaSoLuongSPDDCuoiKy(txtMaPX.Text.Trim(), txtLSX.Text.Trim(), txtMaSP.Text.Trim(), txtLoaiYT.Text.Trim(), decimal.Parse(txtSoLuongDD.Text), decimal.Parse(txtTyLeHT.Text), decimal.Parse(txtSoLuongQD.Text), seekOld, "M");
                        if (g > 0)
                        {
                            IsCancel = false;
                            Close();
                        }
                        else
                            JalroTra.ExMessageBox.Show(2175, JalroTra.StartupBase.SysObj, "Có lỗi xảy ra trong quá trình kết nối CSDL", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    default: break;
                }
                // Reached after any branch of the switch that did not return, including a save
                // that returned 0 or less.
                isok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Checks the inputs in a fixed order and stops at the first one missing, showing its
        /// message and focusing that box. It returns true only when every check passes.
        /// </summary>
        public bool KiemTraRangBuocF4()
        {
            if (txtMaSP.Text == "")
            {
                JalroTra.ExMessageBox.Show(2130, JalroTra.StartupBase.SysObj, "Chưa nhập mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaSP.IsFocus = true;
                return false;
            }
            else
            {
                // The product's doi_tuong_gt decides which codes are required: 2 needs txtLSX, 3
                // needs txtMaPX, and 4 needs both, with txtLSX checked first. Any other value
                // needs neither. These are the same boxes txtdoi_tuong_gt_ValueChanged leaves open
                // for each value.
                switch (txtMaSP.RowResult["doi_tuong_gt"].ToString())
                {
                    case "2":
                        if (txtLSX.Text.Trim() == "")
                        {
                            JalroTra.ExMessageBox.Show(2125, JalroTra.StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtLSX.IsFocus = true;
                            return false;
                        }
                        break;
                    case "3":
                        if (txtMaPX.Text.Trim() == "")
                        {
                            JalroTra.ExMessageBox.Show(2126, JalroTra.StartupBase.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMaPX.IsFocus = true;
                            return false;
                        }
                        break;
                    case "4":
                        if (txtLSX.Text.Trim() == "")
                        {
                            JalroTra.ExMessageBox.Show(2125, JalroTra.StartupBase.SysObj, "Chưa nhập lệnh sản xuất!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtLSX.IsFocus = true;
                            return false;
                        }
                        else if (txtMaPX.Text.Trim() == "")
                        {
                            JalroTra.ExMessageBox.Show(2126, JalroTra.StartupBase.SysObj, "Chưa nhập bộ phận hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMaPX.IsFocus = true;
                            return false;
                        }
                        break;
                    default: break;
                }

                // After these, loai_yt and a non-zero converted quantity are also required.
                if (txtMaSP.Text == "")
                {
                    JalroTra.ExMessageBox.Show(2185, JalroTra.StartupBase.SysObj, "Chưa nhập mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMaSP.IsFocus = true;
                    return false;
                }
                else if (txtLoaiYT.Text == "")
                {
                    JalroTra.ExMessageBox.Show(2186, JalroTra.StartupBase.SysObj, "Chưa vào nhóm tỷ lệ hoàn thành!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtLoaiYT.IsFocus = true;
                    return false;
                }
                else if (txtSoLuongQD.Text == "" || decimal.Parse(txtSoLuongQD.Text) == 0)
                {
                    JalroTra.ExMessageBox.Show(2190, JalroTra.StartupBase.SysObj, "Chưa nhập số lượng quy đổi!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtSoLuongQD.Focus();
                    return false;
                }
                return true;
            }
        }

        private void txtMaSP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_vt when the M_LAN option is V and ten_vt2 otherwise. With no lookup row
            // the label is cleared.
            lblTenSP.Text = (txtMaSP.RowResult == null ? "" : txtMaSP.RowResult[JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "ten_vt" : "ten_vt2"].ToString());
            // A missing row and DBNull both give empty text, which txtdoi_tuong_gt_ValueChanged
            // handles in its default case by leaving both boxes as they are.
            txtdoi_tuong_gt.Text = (txtMaSP.RowResult == null || txtMaSP.RowResult["doi_tuong_gt"] == System.DBNull.Value ? "" : txtMaSP.RowResult["doi_tuong_gt"].ToString());
        }

        private void txtLoaiYT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same language rule, choosing between ghi_chu and ghi_chu2.
            lblTenLoaiYT.Text = (txtLoaiYT.RowResult == null ? "" : txtLoaiYT.RowResult[JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? "ghi_chu" : "ghi_chu2"].ToString());
        }

        private void txtMaPX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPX.RowResult == null)
                lblTenPX.Text = "";
            else
            {
                // Reads the language from StartupBase.M_LAN, while the product and loai_yt
                // handlers ask SysObj.GetOption for M_LAN.
                if (JalroTra.StartupBase.M_LAN == "V")
                    lblTenPX.Text = txtMaPX.RowResult["ten_bpht"].ToString();
                else
                    lblTenPX.Text = txtMaPX.RowResult["ten_bpht2"].ToString();
            }
        }

        private void txtLSX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLSX.RowResult == null)
                lblten_LSX.Text = "";
            else
            {
                // ten_lsx for V, ten_lsx2 for any other language.
                if (JalroTra.StartupBase.M_LAN == "V")
                    lblten_LSX.Text = txtLSX.RowResult["ten_lsx"].ToString();
                else
                    lblten_LSX.Text = txtLSX.RowResult["ten_lsx2"].ToString();
            }
        }

        /// <summary>
        /// Runs only in edit mode. A box being locked is cleared together with its label, made
        /// read-only and taken out of the tab order. A box being opened becomes editable and keeps
        /// whatever it holds.
        /// </summary>
        private void txtdoi_tuong_gt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!FormInEditMode.IsEditMode)
                return;
            // 1 locks both boxes, 2 opens only txtLSX, 3 opens only txtMaPX, 4 opens both; any
            // other value changes nothing.
            switch (txtdoi_tuong_gt.Text.Trim())
            {
                case ("1"):
                    txtLSX.Text = "";
                    lblten_LSX.Text = "";
                    this.txtLSX.IsReadOnly = true;
                    txtLSX.IsTabStop = false;
                    // Queued at Background priority so it runs after the current change is
                    // processed. If the box just made read-only still has focus, focus moves on to
                    // the next element.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (this.txtLSX.IsFocus)
                            {
                                FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                TraversalRequest request = new TraversalRequest(focusDirection);
                                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                                if (elementWithFocus != null)
                                {
                                    elementWithFocus.MoveFocus(request);

                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);

                    txtMaPX.Text = "";
                    lblTenPX.Text = "";
                    this.txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    // Same deferred focus move, for txtMaPX.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (this.txtMaPX.IsFocus)
                            {
                                FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                TraversalRequest request = new TraversalRequest(focusDirection);
                                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                                if (elementWithFocus != null)
                                {
                                    elementWithFocus.MoveFocus(request);

                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);

                    break;
                case ("2")://lsx
                    this.txtLSX.IsReadOnly = false;
                    txtLSX.IsTabStop = true;
                    txtMaPX.Text = "";
                    lblTenPX.Text = "";
                    this.txtMaPX.IsReadOnly = true;
                    txtMaPX.IsTabStop = false;
                    // Same deferred focus move, for txtMaPX, while txtLSX stays open.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (this.txtMaPX.IsFocus)
                            {
                                FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                TraversalRequest request = new TraversalRequest(focusDirection);
                                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                                if (elementWithFocus != null)
                                {
                                    elementWithFocus.MoveFocus(request);

                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);

                    break;
                case ("3")://bphthoan
                    txtLSX.Text = "";
                    lblten_LSX.Text = "";
                    this.txtLSX.IsReadOnly = true;
                    txtLSX.IsTabStop = false;
                    // Same deferred focus move, for txtLSX, while txtMaPX is opened below.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (this.txtLSX.IsFocus)
                            {
                                FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                                TraversalRequest request = new TraversalRequest(focusDirection);
                                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                                if (elementWithFocus != null)
                                {
                                    elementWithFocus.MoveFocus(request);

                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);


                    this.txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
                case ("4"):
                    this.txtLSX.IsReadOnly = false;
                    txtLSX.IsTabStop = true;
                    this.txtMaPX.IsReadOnly = false;
                    txtMaPX.IsTabStop = true;
                    break;
                default: break;
            }
        }

    }
}
