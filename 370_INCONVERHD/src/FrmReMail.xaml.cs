/*
 * Dialog for entering a new e-mail address, which is returned in email_list when OK passes
 * validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace INCONVERHD
{
	/// <summary>
	/// Interaction logic for FrmReMail.xaml
	/// </summary>
	public partial class FrmReMail : SmReport.FormFilter
	{
        public string email_list = string.Empty;

		public FrmReMail()
		{
			InitializeComponent();           
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            if (CheckValid())
            {
                // The text is copied even when the new-mail option is not selected, because
                // CheckValid checks nothing in that case.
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
		}

        /// <summary>
        /// The checks apply only while rdMailNew is ticked. The address must be non-empty and
        /// contain "@" and ".", so "a@b" fails. Each later check runs only if the earlier ones
        /// passed, so the user sees at most one message.
        /// </summary>
        public bool CheckValid()
        {
            bool isvalid = true;
            if (string.IsNullOrEmpty(txtEmailNew.Text.Trim()) 
                && (rdMailNew.IsChecked == true))
            {
                JalroTra.ExMessageBox.Show(3910,
                   JalroTra.StartupBase.SysObj, "Vui lòng nhập địa chỉ e-mail!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();                
                isvalid = false;
            }
            if (isvalid && !txtEmailNew.Text.Trim().Contains("@") && (rdMailNew.IsChecked == true))
            {
                JalroTra.ExMessageBox.Show(3920,
                   JalroTra.StartupBase.SysObj, "Địa chỉ e-mail không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();
                isvalid = false;
            }
            if (isvalid && !txtEmailNew.Text.Trim().Contains(".") && (rdMailNew.IsChecked == true))
            {
                JalroTra.ExMessageBox.Show(3920,
                   JalroTra.StartupBase.SysObj, "Địa chỉ e-mail không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtEmailNew.Focus();
                isvalid = false;
            }
            return isvalid;
        }

        
	}
}
