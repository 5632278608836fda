/*
 * Header panel of the voucher window that reads and writes the first row of the DefaultView of
 * StartUpTrans.DsTrans table 0 as its focus events fire. On load it resolves three
 * CodeValueBindingObject resources and asks the owning window to refresh. The date handlers keep
 * txtngay_lct in step with txtNgay_ct, following the setting StartUpTrans.M_ngay_lct. A change of
 * cbMa_nt recomputes ty_gia and calls Owner.TyGiaValueChange. Leaving txtMa_qs fills so_ct through
 * Owner.GetNewSoct and Owner.CheckValidSoct, caching the result in so_cttmp and ma_qstmp.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using LordeVik;
using SmDefine;
using TordaZo;
using SmVoucherLib;
using Infragistics.Windows.Editors;



namespace Insoctpng.Components
{
    /// <summary>
    /// Interaction logic for ReceiptVoucherBox.xaml
    /// </summary>
    public partial class ReceiptVoucherBox : GroupBox
    {
        /// <summary>
        /// Cached by the Owner property on first use, so the window lookup runs only once.
        /// </summary>
        private FrmInsoctpng _owner = null;
        /// <summary>
        /// Filled from XAML resources in GroupBox_Loaded, so these fields are null until the box
        /// has loaded.
        /// </summary>
        public CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject M_Ngay_lct;
        public CodeValueBindingObject Voucher_Ma_nt0;

        public ReceiptVoucherBox()
        {
            InitializeComponent();
        }

        private void GroupBox_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no owning FrmInsoctpng window and no data, so loading stops
            // here.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            M_Ngay_lct = (CodeValueBindingObject)this.FindResource("M_Ngay_lct");
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");

            // True only when the setting is exactly "1"; any other value, "0" included, gives
            // false.
            M_Ngay_lct.Value = StartUpTrans.M_ngay_lct.Equals("1");
            Owner.UpdateMa_nt0();

        }

        private FrmInsoctpng Owner
        {
            get
            {
                // Returns null in the designer, so callers that dereference it must only run at
                // runtime.
                if (DesignerProperties.GetIsInDesignMode(this)) return null;

                // The cast assumes the hosting window is a FrmInsoctpng.
                if (_owner == null) _owner = (FrmInsoctpng)Window.GetWindow(this);
                return _owner;
            }
        }

        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            // With M_ngay_lct "0", txtngay_lct always takes txtNgay_ct's value when that box has
            // text. In every other case it is filled only when it is empty, so a date the user
            // typed is kept.
            if (StartUpTrans.M_ngay_lct.Equals("0") && !String.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
            {
                txtngay_lct.Value = txtNgay_ct.Value;
            }
            else
            {
                if (String.IsNullOrEmpty(txtngay_lct.Text.ToString()))
                {
                    txtngay_lct.Value = txtNgay_ct.Value;
                }
            }
        }

        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin is checked so the warning is skipped while focus is still inside the
            // editor's own parts.
            if (!txtngay_lct.IsFocusWithin)
            {
                if ((FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Edit) || FormTrans.currActionTask == ActionTask.Copy)
                {
                    // Only the date parts are compared, so 08:00 and 17:00 on the same day do not
                    // raise message 780.
                    if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                        ExMessageBox.Show(780, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus can leave the combo before GroupBox_Loaded has set this field.
            if (Voucher_Ma_nt0 == null) return;

            if (cbMa_nt.IsDataChanged)
            {
                // The new value is read back from the data row, not from the combo text.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                Owner.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                if (cbMa_nt.RowResult != null)
                {
                    // loai_tg is copied from the chosen lookup row into the header row.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];

                    // For a code matching M_ma_nt0 the rate is fixed at 1 in both the editor and
                    // the row. Other codes get a rate from StartUp.GetRates for the date part of
                    // txtNgay_ct.
                    if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        txtTy_gia.Value = 1;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                    }
                    else
                        txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                // Runs after any change, even when RowResult is null and no rate was set.
                Owner.TyGiaValueChange();
            }
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // When Voucher_Ma_nt0.Value is true the rate is fixed, so a simulated Tab moves focus
            // past this box.
            if (!Voucher_Ma_nt0.Value) return;
            Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // View and Save modes do not edit, so the rate change is not passed on.
            if (FormTrans.currActionTask == ActionTask.View || FormTrans.currActionTask == ActionTask.Save) return;
            if (txtTy_gia.OldValue != txtTy_gia.nValue) Owner.TyGiaValueChange();
        }
        private void txtNgay_ct_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty date becomes the current date and time before the checks below run.
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;

            if (!txtNgay_ct.IsFocusWithin)
            {
                if ((FormTrans.currActionTask == ActionTask.Edit || FormTrans.currActionTask == ActionTask.Copy) || FormTrans.currActionTask == ActionTask.Add)
                {

                    // Under setting "0", each change of txtNgay_ct is copied into txtngay_lct,
                    // matching the rule in txtngay_lct_GotFocus.
                    if (StartUpTrans.M_ngay_lct.Equals("0"))
                        if (!String.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                            txtngay_lct.Value = txtNgay_ct.Value;
                }
            }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs only in edit mode and only once ma_qs is set.
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        // A new number is fetched when there is no cached number, or when ma_qs
                        // differs from the cached ma_qstmp. For example, ma_qs "A" with ma_qstmp
                        // "B" fetches a new one; otherwise the cached so_cttmp is reused.
                        if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) || !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
                        {
                            txtSo_ct.Text = Owner.GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else
                            txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                    }

                    // Runs even when so_ct was already filled. A true result replaces the number
                    // and refreshes the cache.
                    if (Owner.CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        txtSo_ct.Text = Owner.GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                    }
                }
        }

        private void txtSo_ct_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DataTable tbl = null;
            // Each time the box gets focus, its MaxLength is set to the length of the so_ct column
            // in the field list of "v_PH77".
            tbl = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "v_PH77");
            txtSo_ct.MaxLength = LordeVik.ListFunc.GetLengthColumn(tbl, "so_ct");
        }

        private void cbMa_nt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Queued at Background priority, so the check runs after the current event and any
            // higher-priority dispatcher work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, cbMa_nt.Text);
            }));
        }

        private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
        {
            Owner.gbPx.Visibility = System.Windows.Visibility.Visible;
            Owner.gbRcpt.Visibility = System.Windows.Visibility.Collapsed;
            // Switches the window to the second tab and shows gbPx in place of gbRcpt.
            Owner.tabctrlMain.SelectedIndex = 1;

            // Focus is set later, after the tab switch and visibility change are processed, so the
            // target is in the visible tree.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Owner.Grdpx.txtFocus.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal void OnChonInv()
        {
            // Runs the search on txtMa_qs, then applies the same number assignment as leaving that
            // box. The handler ignores its null sender and arguments.
            txtMa_qs.SearchInit();
            txtMa_qs_PreviewLostFocus(null, null);
        }
    }
}
