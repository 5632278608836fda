using System.Windows;
using JalroTra;

namespace TNCNTK1_TT80
{
    /// <summary>
    /// Edit dialog of one line of the declaration (F3): the item text (chi_tieu, read only) and its
    /// value (gia_tri), bound to the one-row table StartUp gives as DataContext; StartUp copies the
    /// row back when ShowDialog returns true. The family's other modules hold the same dialog for
    /// their own columns.
    /// </summary>
    public partial class Glthuetk1nAF3 : SmReport.FormFilter
    {
        bool bResult = false;

        public Glthuetk1nAF3()
        {
            InitializeComponent();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Commits the value being typed before the row is read back.
            txtGia_tri.GetBindingExpression(NumericTextBox.ValueProperty)?.UpdateSource();
            bResult = true;
            Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtGia_tri.Format = StartUp.Ip_tien;
            txtGia_tri.Focus();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
