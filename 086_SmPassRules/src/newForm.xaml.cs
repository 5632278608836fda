/*
 * Edits the password rules stored as name/value rows in the dmpass table. On load it fills the
 * controls from PaswordSetting.Setting, raising values below the allowed minimums. On OK it
 * validates, derives the stored values, writes all five rows in one batch, calls
 * PaswordSetting.Reset and closes.
 */
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.Controls;
using System.Data.SqlClient;

namespace SmPassRules
{
    public partial class newForm : FormList
    {
        public newForm()
        {
            InitializeComponent();
            PaswordSetting.Reset();
        }

        private void cfg_OnOk(object sender, RoutedEventArgs e)
        {
            bool valid = CheckValid();
            if (valid == false) return;

            // The combo index is zero-based while LEVEL is one-based, so index 0 stores 1 and
            // index 2 stores 3.
            int level = cbCapdo.SelectedIndex+1;
            int minuteLock = (int)txtPhutkhoa.nValue;
            int changePassLogin = 0;
            // MINLEN is derived, not edited: it is 3 for level 1 and 8 for any higher level.
            int minlen = 3;
            int changepass = (int)txtThangdoimk.nValue;

            // CHANGEPASSLOGIN is stored as 1 or 0; an IsChecked of null counts as 0.
            if (chkChangePassLogin.IsChecked == true) changePassLogin = 1;
            if (level > 1) minlen = 8;

            // Every value is sent as a string, and a name with no matching row is left unchanged.
            string sql = @"UPDATE dmpass SET value = @minlen WHERE name = 'MINLEN'
                            UPDATE dmpass SET value = @level WHERE name = 'LEVEL'
                            UPDATE dmpass SET value = @minutelock WHERE name = 'MINUTELOCK'
                            UPDATE dmpass SET value = @changepasslogin WHERE name = 'CHANGEPASSLOGIN'
                            UPDATE dmpass SET value = @changepassafter WHERE name = 'CHANGEPASSAFTER'
                            ";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@minlen", minlen.ToString());
            cmd.Parameters.AddWithValue("@level", level.ToString());
            cmd.Parameters.AddWithValue("@minutelock", minuteLock.ToString());
            cmd.Parameters.AddWithValue("@changepasslogin", changePassLogin.ToString());
            cmd.Parameters.AddWithValue("@changepassafter", changepass.ToString());
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            PaswordSetting.Reset();
            DialogResult = true;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Stored LEVEL is one-based, so subtracting 1 gives the combo index; a Level of 0 or
            // less clamps to index 0.
            int level = PaswordSetting.Setting.Level - 1;
            int minuteLock = PaswordSetting.Setting.MinuteLock;
            int changePassLogin = PaswordSetting.Setting.ChangePassLogin;
            int changepass = PaswordSetting.Setting.ChangePassAfter;

            if (level < 0) level = 0;
            // Clamping to the same minimums that CheckValid enforces (5 and 3) lets the form be
            // saved unchanged; for example, a stored MINUTELOCK of 0 shows as 5.
            if (minuteLock < 5) minuteLock = 5;
            if (changepass < 3) changepass = 3;

            cbCapdo.SelectedIndex = level;
            txtPhutkhoa.Value = minuteLock;
            chkChangePassLogin.IsChecked = (changePassLogin == 1);
            txtThangdoimk.Value = changepass;

            cbCapdo.Focus();

        }

        /// <summary>
        /// Shows a message and returns false when no cbCapdo item is chosen, when txtPhutkhoa is
        /// below 5 or when txtThangdoimk is below 3, stopping at the first failure.
        /// </summary>
        private bool CheckValid()
        {
            if(cbCapdo.SelectedIndex < 0)
            {
                ExMessageBox.Show(1, StartupBase.SysObj, "Chưa chọn cấp độ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if(txtPhutkhoa.nValue < 5)
            {
                ExMessageBox.Show(2, StartupBase.SysObj, "Số phút bị khóa tối thiểu là 5 phút!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if(txtThangdoimk.nValue < 3)
            {
                ExMessageBox.Show(3, StartupBase.SysObj, "Phải đổi mật khẩu ít nhất 3 tháng một lần!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }
    }
}
