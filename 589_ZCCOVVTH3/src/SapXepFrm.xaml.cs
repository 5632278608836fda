/*
 * A small dialog that hands a sort choice back through the static StartUp.SortMode. On load it
 * shows the current value, with -1 shown as 0. OK stores the typed number, or 0 when the field is
 * blank. Escape stores -1.
 */
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace ZCCOVVTH3
{
    public partial class SapXepFrm
    {
        public SapXepFrm()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string text = txtSapXep.Value == null ? "" : txtSapXep.Value.ToString().Trim();
            // A blank box gives 0, which the caller treats as the procedure's original order.
            StartUp.SortMode = text.Length == 0 ? 0 : int.Parse(text);
            Close();
        }

        private void sapxep_Loaded(object sender, RoutedEventArgs e)
        {
            txtSapXep.Value = StartUp.SortMode.Equals(-1) ? 0 : StartUp.SortMode;
            txtSapXep.Focus();
        }

        private void sapxep_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (e.Key == Key.Escape)
                {
                    // Escape stores -1, which the caller takes as a cancel and leaves the grid's
                    // order unchanged.
                    StartUp.SortMode = -1;
                    Close();
                }
        }

        private void txtSapXep_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty puts 0 back, the same value OK would store for blank input.
            if (string.IsNullOrEmpty(txtSapXep.Text.Trim())) txtSapXep.Text = "0";
        }
    }
}
