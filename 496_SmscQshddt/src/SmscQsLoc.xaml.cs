using System.Windows;
using SmReport;
using JalroTra;

namespace SmscQs_hddt
{
    /// <summary>
    /// Interaction logic for SmscQsLoc.xaml
    /// </summary>
    public partial class SmscQsLoc : FormFilter
    {
        bool bIsOK = false;

        public SmscQsLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hiển thị Form
        /// </summary>
        /// <returns></returns>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }


        /// <summary>
        /// Lấy dữ liệu của Grid gán vào Value cho dữ liệu khi xử lý là đúng
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The year must lie within 1900-2070 inclusive. Otherwise the dialog stays open on
            // txtBegYear.
            int nNam = (int)txtBegYear.nValue;
            if (nNam < 1900 || nNam > 2070)
            {
                ExMessageBox.Show(110, "Năm không hợp lệ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtBegYear.Focus();
            }
            else
            {
                bIsOK = true;
                // Hide ends the modal ShowDialog but keeps the window, so the caller can still
                // read the entered years.
                Hide();
            }
        }

        /// <summary>
        /// Focus to txtBegYear
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtBegYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            var numericTextBox = sender as NumericTextBox;
            numericTextBox.SelectAll();
        }

    }
}
