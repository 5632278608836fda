using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using LorlaNor;
using LorlaNor.SM.FormBrowse1;


using JalroTra;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;
using SysLib;

namespace COVVGDSD0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Text = DateTime.Now.Year.ToString();

            txtMaDVCS.Text = SysObj.M_ma_dvcs.Trim();
            txtMaDVCS.SearchInit();
            tblTenDVCS.Text = (txtMaDVCS.RowResult == null) ? "" : SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            txtNam.Focus();

        }

        /// <summary>
        /// If focus is in an autocomplete box, its check runs first; a failed check keeps the form
        /// open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete t = (TextBoxAutoComplete)Keyboard.FocusedElement;
                if (t.ParentControl != null)
                {
                    if (!t.ParentControl.CheckLostFocus()) return;
                }
            }

            //kiem tra khóa sổ
            if (Convert.ToInt32(txtNam.Text.Trim()) < StartUp.M_NGAY_KS.Year || (Convert.ToInt32(txtNam.Text.Trim()) == StartUp.M_NGAY_KS.Year && StartUp.M_NGAY_KS.Month == 12))
            {
                ExMessageBox.Show(1, SysObj, "Số liệu đã khóa sổ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Rebuilt from the base on each OK, so filters from an earlier OK do not
                // accumulate.
                StartUp.preFilter = " 1=1 ";
                StartUp.preFilter += " and nam = " + txtNam.Text.Trim();

                if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                    StartUp.preFilter += " and ma_dvcs = '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "'";

                StartUp.g_nam = Convert.ToInt32(txtNam.Text.Trim());


                // Hide, not Close, because Form_Closed would shut the application down.
                this.Hide();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Close below raises Form_Closed, which ends the application.
                StartUp.preFilter += " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                this.Close();
            }
        }

        /// <summary>
        /// Every Close of this form, including Cancel and Escape, ends the application.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDVCS.RowResult == null) tblTenDVCS.Text = "";
            else
            {
                if (StartUp.M_LAN == "V")
                    tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString().Trim();
                else
                    tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString().Trim();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty year falls back to the current year.
            if (string.IsNullOrEmpty(txtNam.Text.Trim()))
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }
    }
}
