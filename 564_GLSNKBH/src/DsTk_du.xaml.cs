/*
 * Shows a grid of records and opens FrmEditTk_du as a modal dialog for the active row, either on a
 * double-click or on F3 pressed without modifiers. The first row is made active and focused on
 * load. The dialog receives the row's "stt" cell as Int16 and the row's index.
 */
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
    
namespace GLSNKBH
{
    public partial class DsTk_du : Form
    {
        public DsTk_du()
        {
            InitializeComponent();
            DisplayLanguage = JalroTra.StartupBase.M_LAN;

            LorlaNor.SysFunc.LoadIcon(this);

            this.Loaded += DsTk_du_Loaded;
        }

        private void DsTk_du_Loaded(object sender, RoutedEventArgs e)
        {
            // Điều kiện Focus đến dòng đầu tiên và đi vào grid
            if (GrdDsTk.Records.Count > 0)
            {
                GrdDsTk.ActiveRecord = GrdDsTk.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;

                // Đi vào trong Grid
                GrdDsTk.Focus();
            }
        }

        private void GrdDsTk_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FormShow();
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl + F3, Shift + F3, Alt + F3
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift))
                return;
            
            // Reached only when F3 is pressed without Ctrl, Alt or Shift.
            if (Keyboard.IsKeyDown(Key.F3))
            {
                FormShow();
            }
        }

        // mở form edit 
        private void FormShow()
        {
            // Does nothing unless the active record is a DataRecord, for example when no row is
            // active.
            if (!(GrdDsTk.ActiveRecord is Infragistics.Windows.DataPresenter.DataRecord))
                return;

            // Convert.ToInt16 throws OverflowException for an "stt" value outside the Int16 range.
            FrmEditTk_du frm = new FrmEditTk_du() { 
                currSqlTableKey = Convert.ToInt16((GrdDsTk.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["stt"].Value),
                rowIndex = (GrdDsTk.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Index
            };
            
            frm.ShowDialog();
        }

    }
}
