/*
 * Filter window that takes two codes and shows their looked-up names as each box loses focus. On
 * OK it stores both trimmed codes in StartUp's static fields, hides itself and asks StartUp to
 * open the voucher grid; Cancel sets isClose and closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace COSXLT.CODMNVL
{
    public partial class codmnvlLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Set true only by Cancel; OK hides the window without touching it.
        /// </summary>
        public bool isClose = false;
        public codmnvlLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }
        private void FrmcodmnvlLoc_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;

            txtPx.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            // If focus is still in an autocomplete box, its parent control's lost-focus check runs
            // first, and a failing check keeps the window open.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete tmp = (Keyboard.FocusedElement as TextBoxAutoComplete);
                if (tmp.ParentControl != null)
                    if (!tmp.ParentControl.CheckLostFocus())
                        return;
            }

            StartUp.sMapx = txtPx.Text.Trim().ToString();
            StartUp.sMasp = txtSp.Text.Trim().ToString();

            this.Hide();
            StartUp.CallGridVouchers(true, StartUp.sMapx, StartUp.sMasp);
        }

        private void txtPx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // An empty code skips the lookup and leaves the previous name label unchanged.
            if (string.IsNullOrEmpty(txtPx.Text.Trim()))
                return;
            txtPx.SearchInit();
            // The M_LAN option picks the column: V reads ten_px, any other value ten_px2; no
            // matching row clears the label.
            lblTenPx.Text = (txtPx.RowResult == null) ? ""
                : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtPx.RowResult["ten_px"] : txtPx.RowResult["ten_px2"]).ToString();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();

        }

        private void txtSp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtSp.SearchInit();
            lblTenSp.Text = (txtSp.RowResult == null) ? ""
                : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtSp.RowResult["ten_vt"] : txtSp.RowResult["ten_vt2"]).ToString();
        }
    }
}
