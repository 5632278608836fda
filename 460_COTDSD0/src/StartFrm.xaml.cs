/*
 * Filter dialog shown by StartUp.Run before the list opens. On load it fills the period date and
 * the unit and account name labels. On OK it rebuilds StartUp.preFilter as a SQL WHERE fragment,
 * stores the account in StartUp.ma_tk and hides itself, so Run's ShowDialog returns. Escape
 * extends the filter and closes the form, and closing the form requests application shutdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse1;
using LorlaNor;
namespace COTDSD0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm :SmReport.FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
            // Takes the system object that App startup connected; message boxes in this form pass
            // it on as BindingSysObj.
            BindingSysObj = StartupBase.SysObj;
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            // Shows StartUp.M_NGAY_KY1, read in Run before this form is created, in the current
            // culture's short date format.
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();

            txtMaDVCS.SearchInit();
            // The label is empty when the lookup found no row; otherwise it shows ten_dvcs when
            // the M_LAN option is V, and ten_dvcs2 for any other language.
            tblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();

            // The && binds tighter than ||, so row 18 of dtRegInfo is read only when dtRegInfo is
            // not null. Either FK test sends the first focus to the account box instead of the
            // unit box.
            if (StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FK") || StartUp.dtRegInfo != null && StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK"))
            {
                txtTaiKhoan.IsFocus = true;
            }
            else txtMaDVCS.IsFocus = true;

            txtTaiKhoan.SearchInit();

            // Called directly with a null event argument, so the account name label is filled once
            // at load by the same rule used when the box loses focus.
            txtTaiKhoan_LostFocus(txtTaiKhoan, null);
        }

        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString();
                else tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else tblTenTk.Text = "";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The filter restarts from " 1=1 " on every OK, so nothing from an earlier click
            // remains. For example, account 131 and unit A give " 1=1  AND tk like '131%' and nam
            // =<year of M_NGAY_KY1> and ma_dvcs = 'A'".
            StartUp.preFilter = " 1=1 ";
            if (!txtTaiKhoan.Text.Equals(""))
            {
                // The account is matched as a prefix, and single quotes are doubled so that a
                // quote in the text does not end the SQL literal.
                StartUp.preFilter += " AND tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            }
            StartUp.preFilter += " and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
            {
                StartUp.preFilter += " and ma_dvcs = '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "'";
            }

            // When M_NGAY_KY1 is on or before M_NGAY_KS, the dialog stays open after the message.
            // preFilter has already been rebuilt by then, but ma_tk keeps its old value.
            if (StartUp.M_NGAY_KY1 <= StartUp.M_NGAY_KS)
            {
                ExMessageBox.Show(1, BindingSysObj, "Số liệu đã khóa sổ!", "Ledger Suite .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            StartUp.ma_tk = txtTaiKhoan.Text;
            // Hide rather than Close, so Run's ShowDialog returns and Run can still read
            // txtMaDVCS. The Closed event, and with it the shutdown in Form_Closed, does not fire.
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                object preFilter = StartUp.preFilter;
                {
                    // Escape appends a date0 condition after the period date, plus the year, to
                    // whatever preFilter holds (initially " 1=1 "), then closes the form.
                    StartUp.preFilter = preFilter + " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                }
                Close();
            }
        }
        void Form_Closed(object sender, System.EventArgs e)
        {
            // Closing, unlike the Hide used by OK, asks the whole application to shut down.
            System.Windows.Application.Current.Shutdown();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as at load, but it reads StartupBase.M_LAN and trims the name.
            if (txtMaDVCS.RowResult == null)
                tblTenDVCS.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString().Trim();
                else
                    tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString().Trim();
            }
        }

    }
}
