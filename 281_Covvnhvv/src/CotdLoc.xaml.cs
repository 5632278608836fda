using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace Covvnhvv
{
    /// <summary>
    /// Asks which group level (loai_nh 1 to 3) the group list shows. OK closes with the choice
    /// in txtTd; Cancel, Esc or closing leave isClose set, so StartUp opens nothing.
    /// </summary>
    public partial class CotdLoc : JalroTra.Form
    {
        public bool isClose = true;

        public CotdLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtTd.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtTd.Text.Trim() == "")
            {
                ExMessageBox.Show(100, StartupBase.SysObj, "Chưa chọn loại nhóm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTd.Focus();
                return;
            }
            isClose = false;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                isClose = true;
                this.Close();
            }
        }
    }
}
