/*
 * Shows a small dialog that edits the integer StartUp.sapxep. On load the box shows the current
 * value, with -1 shown as 0. OK stores the parsed number and closes, while Escape stores -1,
 * clears FrmLoc.LastEditTable and closes.
 */
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace ZCBCKQKD
{
    public partial class SapXepFrm : Form
    {
        public SapXepFrm()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An empty or non-numeric box leaves the dialog open.
            int value;
            if (txtSapXep.Value == null || !int.TryParse(txtSapXep.Value.ToString(), out value))
                return;
            StartUp.sapxep = value;
            this.Close();
        }

        private void sapxep_Loaded(object sender, RoutedEventArgs e)
        {
            // -1 is the value CallGridVouchers assigns before each query, and it is displayed as
            // 0.
            txtSapXep.Value = StartUp.sapxep.Equals(-1) ? 0 : StartUp.sapxep;
            txtSapXep.Focus();
        }

        private void sapxep_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                // Escape puts back the same -1 that CallGridVouchers assigns.
                StartUp.sapxep = -1;
                FrmLoc.LastEditTable = null;
                this.Close();
            }
        }
    }
}
