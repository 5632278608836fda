/*
 * Filter dialog that builds StartUp.preFilter, a SQL-style condition string, from the account and
 * unit codes entered plus NgayTC.GetYearOfDate of StartUp.M_NGAY_KY1, and copies the account text
 * into StartUp.ma_tk. OK only hides the form and leaves isClose false. Cancel, Escape and any
 * close set isClose to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using LorlaNor;
using JalroTra;

namespace Arsd0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public bool isClose = false;
        /// <summary>
        /// Registered with owner type Window and default true, so MaDVCS reads true until
        /// Form_Loaded sets it from the unit count.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            // Re-reads StartupBase.SysObj on load, so a value assigned after construction is
            // picked up.
            BindingSysObj = JalroTra.StartupBase.SysObj;
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();
            txtTaiKhoan.IsFocus = true;
            // With more than one unit, MaDVCS is false and the unit box joins the Tab order; with
            // zero or one, MaDVCS is true and Tab skips the box.
            if (StartUp.GetCountDVCS() > 1)
            {
                this.MaDVCS = false;
                txtma_dvcs.IsTabStop = true;
            }
            else
            {
                this.MaDVCS = true;
                txtma_dvcs.IsTabStop = false;
            }
            // SearchInit runs before RowResult is read; if no row is found the unit name label
            // keeps its current text.
            txtma_dvcs.SearchInit();
            if (txtma_dvcs.RowResult != null)
            {
                // M_LAN equal to "V" selects the ten_dvcs column; any other value selects
                // ten_dvcs2.
                lbTenDVCS.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult != null) lbTenTaiKhoan.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();
            else lbTenTaiKhoan.Text = "";
        }

        /// <summary>
        /// Rebuilds preFilter from scratch on each OK; " 1=1 " lets every later clause start with
        /// AND, e.g. account 131 and a blank unit give " 1=1  AND tk like '131%' and nam ="
        /// followed by the year value.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.preFilter = " 1=1 ";
            // Only an exactly empty account box is skipped; a box holding only spaces still adds
            // tk like '%'.
            if (!txtTaiKhoan.Text.Equals(""))
            {
                // Single quotes are doubled so the typed text stays inside the quoted literal, and
                // the trailing % makes it a prefix match.
                StartUp.preFilter = StartUp.preFilter + " AND tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                StartUp.preFilter = StartUp.preFilter + " AND ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }
            StartUp.preFilter = StartUp.preFilter + " and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            // ma_tk keeps the untrimmed text, unlike the filter clause.
            StartUp.ma_tk = txtTaiKhoan.Text;
            // Hide rather than Close, since closing would run Form_Closed and, outside ZalnoVel,
            // end the application.
            this.Hide();

        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // This appends to whatever preFilter already holds, then closes. Closing triggers
                // Form_Closed, which ends the application outside ZalnoVel.
                StartUp.preFilter = StartUp.preFilter + " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                isClose = true;
                this.Close();
            }
        }

        /// <summary>
        /// Runs after every close, including Cancel and Escape.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            // Run alone, closing this form ends the application. Inside the ZalnoVel host, the
            // host keeps running.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
            {
                lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else lbTenDVCS.Text = "";
        }
    }
}
