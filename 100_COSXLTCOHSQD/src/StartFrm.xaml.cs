/*
 * Asks for a year, prefilled with the current one, before the program goes on. OK stores a valid
 * year in StartUp.nam and only hides the window. Cancel and Escape close it, and closing shuts the
 * whole application down, so only the OK path keeps it running. Escape also appends a date and
 * year condition to StartUp.preFilter before closing.
 */
using LorlaNor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

namespace COSXLT.COHSQD
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : JalroTra.Form
    {
        public StartFrm()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);

            this.BindingSysObj = StartupBase.SysObj;

            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();
            txtNam.SelectAll();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if(CheckValidNam())
            {
                // This parse cannot fail, because CheckValidNam has already accepted the same text
                // as an Int32.
                StartUp.nam = decimal.Parse(txtNam.Text.Trim());
                this.Hide();
            }
        }

        /// <summary>
        /// Only emptiness, being a whole number and the upper bound 2078 are checked here; there is
        /// no lower bound.
        /// </summary>
        private bool CheckValidNam()
        {
            if(string.IsNullOrEmpty(txtNam.Text.Trim()))
            {
                ExMessageBox.Show(2950, StartupBase.SysObj, "Năm không hợp lệ!");
                txtNam.Focus();
                txtNam.SelectAll();
                return false;
            }

            var namValue = 0;
            // Int32.TryParse with default styles allows leading and trailing spaces, so the
            // untrimmed text parses the same as the trimmed text checked above.
            if (!Int32.TryParse(txtNam.Text, out namValue) || namValue > 2078)
            {
                ExMessageBox.Show(2960, StartupBase.SysObj, "Năm không hợp lệ!");
                txtNam.Focus();
                txtNam.SelectAll();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Appends text of the form " AND date0 > '<short date>' and nam =<year>" taken
                // from StartUp.M_NGAY_KY1; the short-date form follows the current culture.
                StartUp.preFilter += " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString()+ "' and nam =" + StartUp.M_NGAY_KY1.Year;
                this.Close();
            }
                
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Hide does not raise Closed, so this runs only when the window is actually closed,
            // such as through Cancel or Escape.
            Application.Current.Shutdown();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }
    }
}
