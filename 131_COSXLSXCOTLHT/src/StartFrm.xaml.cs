/*
 * Year-entry dialog shown during startup. On confirmation it checks the year against the opening
 * period and appends year and month parameters to the shared StartUp filter string. The user can
 * also leave with Cancel or Escape, and Escape additionally narrows StartUp.preFilter.
 */
using System;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace COSXLSX.COTLHT
{
    public partial class StartFrm
    {
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            // The field defaults to the current calendar year, so the user can confirm without
            // typing.
            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty year, or one earlier than the year of M_NGAY_KY1, is rejected. The Value
            // cast only runs on non-empty text because || short-circuits.
            if (string.IsNullOrEmpty(txtNam.Text) || 
                (int)txtNam.Value < LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1))
            {
                ExMessageBox.Show(2140, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng kỳ mở sổ", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else
            {
                StartUp.m_year = txtNam.Text.Trim();
                // This appends instead of assigning, so each confirmation adds to the existing
                // filterParameter. The trailing comma separates the year from the month parameter.
                StartUp.filterParameter += " @year = " + StartUp.m_year + ",";
                StartUp.filterParameter += " @month = " + StartUp.m_month;
                // Hiding instead of closing avoids Form_Closed, which would set isClose and could
                // shut down the application.
                Hide();
            }
        }

        /// <summary>
        /// Every close path sets this to true. It stays false only after a confirmed year hides the
        /// form.
        /// </summary>
        public bool isClose = false;

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }
        void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Unlike Cancel, Escape limits preFilter to rows dated after M_NGAY_KY1 and in
                // that date's year.
                StartUp.preFilter += " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                isClose = true;
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            // Only outside the ZalnoVel host does closing the form end the application.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var editor = sender as Infragistics.Windows.Editors.XamMaskedEditor;
            // Selecting the whole content on focus makes typing replace the existing value.
            editor.SelectAll();
        }
    }
}
