using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace GLDMCLTG
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm
    {
        public StartFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// StartUp.Run reads this after ShowDialog. True means nothing is loaded.
        /// </summary>
        public bool isClose = false;

        /// <summary>
        /// khi form load thì focus vào maskedit đầu tiên
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The year defaults to the current calendar year.
            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();
        }

        /// <summary>
        /// Su Kien khi click ok ben Filter
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.m_year = txtNam.Text.Trim();

            // The year is not put into the text. It is bound as @nam by StartUp.Run, and only the
            // copy flag is written literally as 1 or 0.
            StartUp.filterParameter += " @nam = @nam, @IsCopy = " + (chkCopy.IsChecked == true ? "1" : "0");
            // Uses Hide rather than Close, so Form_Closed neither sets isClose nor shuts the
            // application down.
            Hide();
        }
        /// <summary>
        /// Su kien Event cua ConfirmGridView
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        /// <summary>
        /// su kien nhan phim Esc de tu dong filter
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                StartUp.preFilter += " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() + "' and nam =" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                isClose = true;
                Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClose = true;
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        private void NumericTextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            txt.SelectAll();
        }

    }
}
