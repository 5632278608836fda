using System;
using System.Data.SqlClient;
using System.Windows;

namespace ToolEditCommand
{
    /// <summary>
    /// The start window when the tool runs without arguments: it asks for what the two
    /// arguments would give (the database connection string and, optionally, the menu to select)
    /// and opens MainView on that database, as App does with arguments.
    /// </summary>
    public partial class FrmBrowse : Window
    {
        public FrmBrowse()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string txtConnectString = txtConnect.Text.Trim();
            if (string.IsNullOrEmpty(txtConnectString))
            {
                txtConnect.Focus();
                return;
            }
            try
            {
                string database;
                using (SqlConnection cnn = new SqlConnection(txtConnectString))
                {
                    cnn.Open();
                    database = cnn.Database;
                }

                MainView _MainWindow = new MainView(txtConnectString, txtMenuId.Text.Trim());
                _MainWindow.Title = "Fast Book 11 .NET: Database " + database;
                Hide();
                _MainWindow.ShowDialog();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
