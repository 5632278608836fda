/*
 * Start dialog that asks for a year, stores it in StartUp.preFilter as a filter on nam, and hides
 * itself. Closing it by any route shuts the application down.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows;
using SmReport;
using JalroTra;
using TextBox = System.Windows.Controls.TextBox;


namespace COVVKBBTPB
{
    public partial class StartFrm
    {
        #region Constructor

        public StartFrm()
        {
            InitializeComponent();
            txtNam.Focus();
        }
        #endregion

        #region Event

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Value = DateTime.Today.Year;
            // The selection is queued at Background priority so it runs after loading finishes,
            // selecting the year just set.
            txtNam.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    txtNam.SelectAll();
                }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNam.Text.Trim()))
            {
                ExMessageBox.Show(4077, SysObj, "Chưa vào năm!", "Fast Book 11 .NET",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The filter text is " nam = " followed by the entered year value.
            StartUp.preFilter = " nam = " + txtNam.Value.ToString();
            // Hiding instead of closing keeps the application running, since Form_Closed calls
            // Shutdown.
            this.Hide();

            return;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private void Form_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
