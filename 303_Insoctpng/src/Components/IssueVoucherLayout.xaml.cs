/*
 * A GridLayout holding the issue voucher's customer and tax-code fields. When the customer code
 * loses focus in edit mode, the looked-up customer row fills the name, tax code, contact and
 * address, writing some of them into the first row of DsTrans's first table. Clicking the tax-code
 * text looks the code up and shows either a detail dialog at the mouse position or a message. The
 * tooltip picks one of two ';'-separated texts by language. OnNew, OnCopy and OnEdit have empty
 * bodies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;

namespace Insoctpng.Components
{
    public partial class IssueVoucherLayout : GridLayout
    {
        private FrmInsoctpng _owner = null;
        private FrmInsoctpng Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return null;
                // The window is cached once found, and the cast throws if the host window is not a
                // FrmInsoctpng.
                if (_owner == null) _owner = (FrmInsoctpng)Window.GetWindow(this);
                return _owner;
            }
        }

        public CodeValueBindingObject IsInEditMode;
        public IssueVoucherLayout()
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            // In the designer IsInEditMode stays null.
            this.IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock firstButton = sender as TextBlock;
            // Index 0 is used when M_LAN is "V" and index 1 otherwise, so any other language needs
            // at least two parts.
            string[] _tooltip_mst_check = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            firstButton.ToolTip = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? _tooltip_mst_check[0] : _tooltip_mst_check[1];

        }
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            // The mouse position is taken first so the dialog can open where the click happened.
            Point lPos = LorlaNor.SysFunc.GetMousePosition();
            if (String.IsNullOrEmpty(txtMaSoThue.Text.Trim())) return;
            var ldt = LorlaNor.SysFunc.getInfoMST(txtMaSoThue.Text.Trim());
            // A null result means nothing was found for the code, and message 1835 is shown
            // instead.
            if (ldt != null)
            {
                LorlaNor.SM.SMFormMstInfo.FrmMstInfo f = new LorlaNor.SM.SMFormMstInfo.FrmMstInfo(lPos, txtMaSoThue.Text.Trim(), ldt);
                f.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtMaSoThue.Text.Trim() + "]", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        internal void OnNew()
        {
        }

        internal void OnCopy()
        {
        }

        internal void OnEdit()
        {
        }

        private void txtMa_kh_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
            // Outside edit mode, leaving the field changes nothing.
            if (!IsInEditMode.Value)
                return;
            // SearchInit runs before RowResult is read, and with no match the name, tax code and
            // contact fields keep their values.
            txtMa_kh_px.SearchInit();
            if (txtMa_kh_px.RowResult == null) return;
            // The ten_kh column is used when M_LAN is "V", otherwise ten_kh2.
            txtTen_kh_px.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_kh_px.RowResult["ten_kh"].ToString().Trim() : txtMa_kh_px.RowResult["ten_kh2"].ToString().Trim();
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue_px"] = txtMa_kh_px.RowResult["ma_so_thue"].ToString().Trim();
            // When M_ong_ba is "0" the contact is always replaced from doi_tac. Otherwise it is
            // filled only when empty.
            if (SmVoucherLib.StartUpTrans.M_ong_ba == "0")
                txtOng_ba_px.Text = txtMa_kh_px.RowResult["doi_tac"].ToString();
            else if (String.IsNullOrEmpty(txtOng_ba_px.Text.Trim()))
                txtOng_ba_px.Text = txtMa_kh_px.RowResult["doi_tac"].ToString();
            // The address is copied only when the code changed, so an edited dia_chi_px survives
            // leaving an unchanged code.
            if (!txtMa_kh_px.IsDataChanged) return;
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_px"] = txtMa_kh_px.RowResult["dia_chi"].ToString().Trim();
        }

        private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is sent on to the customer code once the current focus change finishes.
            this.Dispatcher.BeginInvoke(new Action(() => { txtMa_kh_px.SetFocus(); }), DispatcherPriority.Background);
        }
    }
}
