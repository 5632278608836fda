using System.Linq;
using JalroTra;
using SmReport;
using System;
using System.Windows;
using System.Windows.Controls;

namespace INBKSDHD
{
    /// <summary>
    /// Interaction logic for FrmReMail.xaml
    /// </summary>
    public partial class FrmReMail : FormFilter
    {
        public string email_list = string.Empty;
        int Partner = 0;
        public FrmReMail(int _Partner)
        {
            InitializeComponent();
            Partner = _Partner;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                email_list = txtEmailNew.Text.Trim();
                DialogResult = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void FrmReMail_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmailNew.Focus();
            if (Partner == 7)
                rdMailNew.IsEnabled = false;
        }

        public bool CheckValid()
        {
            bool ok = true;

            if (string.IsNullOrEmpty(txtEmailNew.Text.Trim()) && rdMailNew.IsChecked.GetValueOrDefault())
            {
                JalroTra.ExMessageBox.Show(3910,
                                                      "Vui lòng nhập địa chỉ e-mail!",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();
                ok = false;
            }

            if (ok && !txtEmailNew.Text.Trim().Contains("@") && rdMailNew.IsChecked.GetValueOrDefault())
            {
                JalroTra.ExMessageBox.Show(3920,
                                                      "Địa chỉ e-mail không hợp lệ!",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();
                ok = false;
            }
            if (ok && !txtEmailNew.Text.Trim().Contains(".") && rdMailNew.IsChecked.GetValueOrDefault())
            {
                JalroTra.ExMessageBox.Show(3920,
                                                      "Địa chỉ e-mail không hợp lệ!",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();
                ok = false;
            }



            return ok;
        }
    }
}
