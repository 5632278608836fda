/*
 * Asks for the current user's password again before going on, and shows the stored path text from
 * the user's record.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Text;

namespace INCONVERHD
{
	/// <summary>
	/// Interaction logic for FrmConv.xaml
	/// </summary>
	public partial class FrmConv : SmReport.FormFilter
	{
		public FrmConv()
		{
			InitializeComponent();
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			// The check passes only when the hash of the typed password equals the password column
			// of the first user row. On a mismatch the text is selected so it can be retyped.
			if (Encrypt(txtpassword.Password) != JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["password"].ToString())
			{
				JalroTra.ExMessageBox.Show(3851,
				   JalroTra.StartupBase.SysObj, "Mật khẩu không chính xác, vui lòng nhập lại mật khẩu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtpassword.SelectAll();
				txtpassword.Focus();
			}
			else DialogResult = true;
		}

		/// <summary>
		/// Lowercases the password and takes its UTF-16 bytes. It then hashes them with MD5 and
		/// returns uppercase hex pairs joined by dashes, such as "0A-1B-…".
		/// </summary>
		private string Encrypt(string password)
		{
			password = password.ToLower();
			UnicodeEncoding byteConverter = new UnicodeEncoding();
			byte[] bt = byteConverter.GetBytes(password);
			MD5 md5 = CryptoConfig.CreateFromName("MD5") as MD5;
			byte[] md5bytes = md5.ComputeHash(bt);
			string s2 = BitConverter.ToString(md5bytes);
			return s2;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void FrmFrmConv_Loaded(object sender, RoutedEventArgs e)
		{
			txtPath.Text = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["comment"].ToString().Trim();
			txtpassword.Focus();
		}
	}
}
