/*
 * A filter dialog that turns the account prefix, the year of M_NGAY_KY1 and the unit code into the
 * where-clause text StartUp.preFilter. On OK it rebuilds the filter, refuses to continue when the
 * period is already locked, and otherwise hides itself. Hiding matters because closing the window
 * shuts down the whole application. The unit and account name labels follow the language option:
 * "V" picks the ten_* column and anything else picks the ten_*2 column.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SysLib;
using LorlaNor;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using JalroTra;
using LorlaNor;

namespace COVVSD0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm :  FormFilter
    {
        #region Contructor
        public StartFrm()
        {
            InitializeComponent();
            // Binds the form to the shared system object that App connected at startup.
            BindingSysObj = StartupBase.SysObj;
        }
        #endregion

        #region Private Events
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);

            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();

            //Init AutoCompleteTextBox
            txtMaDVCS.SearchInit();
            // Empty when no unit row matched. Otherwise the name column depends on the M_LAN
            // option.
            tblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            txtTaiKhoan.SearchInit();

            // Called with a null event so the account name label is filled as soon as the form
            // opens.
            txtTaiKhoan_LostFocus(txtTaiKhoan, null);
        }

        #region"AutoCompleteTextBox"

        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult != null)
            {
                if (StartupBase.M_LAN == "V") tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString(); else tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else tblTenTk.Text = "";
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Starts from an always-true clause so each optional condition below can begin with
            // AND.
            StartUp.preFilter = " 1=1 ";

            if (!txtTaiKhoan.Text.Equals(""))
            {
                // A prefix match with single quotes doubled inside the literal, e.g. "131" gives
                // tk like '131%'.
                StartUp.preFilter += " AND tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            }

            StartUp.preFilter += " and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
            {
                StartUp.preFilter += " and ma_dvcs = '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "'";
            }

            // When M_NGAY_KY1 is not later than M_NGAY_KS, the message is shown and the form stays
            // open. preFilter has already been rebuilt, but ma_tk is left unchanged.
            if (StartUp.M_NGAY_KY1 <= StartUp.M_NGAY_KS)
            {
                ExMessageBox.Show(1, BindingSysObj, "Số liệu đã khóa sổ!", "Ledger Suite 11 .NET", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                return;
            }

            StartUp.ma_tk = txtTaiKhoan.Text;
            // Hide, not Close, so Form_Closed does not fire and the application keeps running.
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Appends to whatever preFilter already holds before closing, and closing ends the
                // application.
                StartUp.preFilter += " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Any close, whether by Cancel, Escape or the window frame, ends the whole program.
            Application.Current.Shutdown();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDVCS.RowResult == null)
            {
                tblTenDVCS.Text = "";
                return;
            }
            if (txtMaDVCS.RowResult != null)
            {

                if (StartupBase.M_LAN == "V") tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString().Trim(); else tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString().Trim();

            }


        }

        #endregion
    }
}
