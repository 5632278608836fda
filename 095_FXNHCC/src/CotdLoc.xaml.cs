using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace FXNHCC
{
    /// <summary>
    /// Written for 095_FXNHCC after 208_FANHTS's: start window of the tool group lists, the group level (txtTd, 1 to 3) whose groups
    /// (browse dmnhcc + level) StartUp then browses. isClose stays true unless OK was accepted.
    /// It stays a copy rather than a reference to 208's: StartUp reads its txtTd, a field the
    /// XAML makes internal, and its caption names tool groups, not asset groups.
    /// </summary>
    public partial class CotdLoc : SmReport.FormFilter
    {
        public bool isClose = true;

        public CotdLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void frmCotdLoc_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtTd.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string level = txtTd.Value == null ? "" : txtTd.Value.ToString().Trim();
            if (level != "1" && level != "2" && level != "3")
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Loại nhóm không hợp lệ!");
                txtTd.Focus();
                return;
            }
            isClose = false;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        private void frmCotdLoc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isClose = true;
                Close();
            }
        }
    }
}
