using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace COTDNHTD
{
    /// <summary>
    /// Start window of the free-field group lists, after the family's CotdLoc (095_FXNHCC,
    /// 208_FANHTS): the free field (txtTd, 1 to 3) and the group type (txtloai_nh, 1 to 3) whose
    /// groups StartUp then browses, both proposed from the menu parameter. OK hides the window
    /// (StartUp closes it after the browse); isClose stays true unless OK was accepted.
    /// </summary>
    public partial class CotdnhtdLoc : SmReport.FormFilter
    {
        public bool isClose = true;

        public CotdnhtdLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void frmCotdnhtdLoc_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtTd.Value = StartUp.Tudo;
            txtloai_nh.Value = StartUp.Loai_nh;
            txtTd.Focus();
        }

        private static bool IsLevel(object value)
        {
            string s = value == null ? "" : value.ToString().Trim();
            return s == "1" || s == "2" || s == "3";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsLevel(txtTd.Value))
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Trường tự do không hợp lệ!");
                txtTd.Focus();
                return;
            }
            if (!IsLevel(txtloai_nh.Value))
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Loại nhóm không hợp lệ!");
                txtloai_nh.Focus();
                return;
            }
            isClose = false;
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        private void frmCotdnhtdLoc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isClose = true;
                Close();
            }
        }
    }
}
