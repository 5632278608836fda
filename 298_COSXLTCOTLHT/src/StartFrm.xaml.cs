/*
 * Year prompt that StartUp.Run shows before any data loads. It starts with the current year and
 * rejects a year earlier than that of the opening period M_NGAY_KY1. On OK it stores the year and
 * builds the stored-procedure parameter text in StartUp's static fields. OK hides the form rather
 * than closing it, so isClose stays false and Run goes on. Cancel, Escape and any close set
 * isClose, which makes Run return without loading.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

#endregion

namespace COSXLT.COTLHT
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Read by StartUp.Run after ShowDialog returns; true means stop.
        /// </summary>
        public Boolean isClose = false;
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartUp.SysObj;
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtNam.Text = DateTime.Now.Year.ToString();

            txtNam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Example: with M_NGAY_KY1 in 2023, entering 2022 shows the message and keeps focus
            // here, while 2023 or later passes.
            if (string.IsNullOrEmpty(txtNam.Text) || (int)txtNam.Value < LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1))
            {
                ExMessageBox.Show(3210, StartUp.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else
            {
                StartUp.m_year = txtNam.Text.Trim();
                // With year 2024 this yields " @year = 2024, @month = 0", which Run appends after
                // its EXEC text.
                StartUp.filterParameter = " @year = " + StartUp.m_year + ",";
                StartUp.filterParameter += " @month = " + StartUp.m_month;

                this.Hide();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                StartUp.preFilter = StartUp.preFilter + " AND date0 > '" + LorlaNor.NgayTC.GetStartDate(StartUp.M_NGAY_KY1).ToString() + "' and nam = '" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() + "'";
                isClose = true;
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            // Outside the process named ZalnoVel, closing this prompt ends the application.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Infragistics.Windows.Editors.XamMaskedEditor editor = sender as Infragistics.Windows.Editors.XamMaskedEditor;
            editor.SelectAll();
        }
    }
}
