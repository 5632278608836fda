/*
 * Filter window that takes a customer code, a report year and an account. On OK it checks the
 * input, runs the ARSD13 stored procedure through the shared SysObj, shows a completion message
 * and exits unless hosted by ZalnoVel. The lost-focus handlers fill the name labels from the
 * lookup row and reset an out-of-range year.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmReport4;
using SysLib;
using LorlaNor;
using System.Data.SqlClient;
namespace ARSD13
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
            // StartUp.Run sets Para to "MH" when the menu parameter is empty and the menu id
            // starts with "05", as the default id does. This switches the form to its alternate
            // localization id.
            if (StartUp.Para == "MH") LanguageID = "ARSD13_LocMH";
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Hosted inside ZalnoVel, only this window closes and the host keeps running; run on
            // its own, the whole application exits.
            if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                Application.Current.Shutdown();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When focus is in an autocomplete box with a parent control, that control's
            // lost-focus check runs first. A pending invalid entry therefore stops the run before
            // any SQL is sent.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete focused = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focused.ParentControl != null)
                {
                    if (!focused.ParentControl.CheckLostFocus()) return; //Chi thoat khi khong co loi
                }
            }
            if (CheckValid())
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "exec ARSD13 @ma_kh ,@Nam, @tk";
                // A blank customer code is passed as "%", never as an empty string.
                if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim().ToString()))
                    cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMa_kh.Text.Trim().ToString();
                else
                    cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = "%";
                
                cmd.Parameters.Add("@Nam", SqlDbType.VarChar).Value = txtNam.Text.Trim().ToString();
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = txtTk.Text.Trim().ToString();
                int count = StartupBase.SysObj.ExcuteNonQuery(cmd);


                // The window is hidden before the completion message. The same ZalnoVel test as
                // Form_Closed then decides whether the whole application shuts down.
                this.Hide();
                ExMessageBox.Show(1950, StartupBase.SysObj, "Chương trình đã thực hiện xong!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Information);
                if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                    Application.Current.Shutdown();
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // When M_LAN is "V", the name comes from ten_kh, otherwise from ten_kh2. If no row was
            // matched, the label is cleared.
            if (txtMa_kh.RowResult != null)
                lblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
            else
                lblTen_kh.Text = "";
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // The null and DBNull tests come first, so Convert.ToInt32 sees only a real value. For
            // example, 0, 1850 or 2079 becomes the current year, while 1900 and 2078 are kept.
            if (txtNam.Value == null || txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2078)
                txtNam.Text = DateTime.Now.Year.ToString();
        }

        private bool CheckValid()
        {
            bool valid = true;


            // Only the exact text "0" is rejected here; other out-of-range years are already
            // replaced by txtNam_LostFocus.
            if (txtNam.Text.Trim() == "0" && valid)
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!",
                                  "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtNam.Focus();
            }


            return valid;
        }

        private void FormFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.IsFocus = true;
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses the same language rule as the customer label, with ten_tk or ten_tk2.
            if (txtTk.RowResult != null)
  				lblTkcmd.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
  				
  				else
  					lblTkcmd.Text = ""; 
 
        }

    }

}
