using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace COSXLT.CODMTL
{
    /// <summary>
    /// Filter dialog of the module (written for this build: no copy of it is in the tree). It asks
    /// for the workshop code (empty for all) and opens the list through
    /// StartUp.CallGridVouchers(true, code), which shows the browse until it is closed.
    /// </summary>
    public partial class FrmLoc : JalroTra.Form
    {
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;
            txtMaPx.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // OK pressed while a lookup box still has focus: its lost-focus check has not run yet.
            TextBoxAutoComplete focused = Keyboard.FocusedElement as TextBoxAutoComplete;
            if (focused != null && focused.ParentControl != null && !focused.ParentControl.CheckLostFocus())
                return;

            Hide();
            StartUp.CallGridVouchers(true, txtMaPx.Text.Trim());
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtMaPx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaPx.RowResult != null)
                lblTenPx.Text = txtMaPx.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_px" : "ten_px2"].ToString();
            else
                lblTenPx.Text = "";
        }
    }
}
