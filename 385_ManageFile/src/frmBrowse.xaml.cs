/*
 * Lets the user pick a saved database entry from a grid instead of typing login details. Loading
 * fills the grid from DatabaseManager.LoadFast and selects the first record. The select button
 * turns four cells of the active record into App.M_Connect_String, hides this window while FrmMain
 * runs modally, then closes.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for frmBrowse.xaml
    /// </summary>
    public partial class FrmBrowse
    {
        private DatabaseManager dbm = new DatabaseManager();
        private string DataSource = string.Empty;
        private string InitialCatalog = string.Empty;
        private string UserID = string.Empty;
        private string Password = string.Empty;
        
        public FrmBrowse()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdDataSource.DataSource = dbm.LoadFast().DefaultView;
            if (GrdDataSource.Records.Count > 0) GrdDataSource.ActiveRecord = GrdDataSource.Records[0];
        }

        private void BtnChon_Click(object sender, RoutedEventArgs e)
        {
            if (GrdDataSource.ActiveRecord != null)
            {
                Infragistics.Windows.DataPresenter.DataRecord record = GrdDataSource.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                // Grid rows must have DataSource, InitialCatalog, UserID and Password cells;
                // unlike FrmLogin, no connection is opened here to test them.
                DataSource = record.Cells["DataSource"].Value.ToString();
                InitialCatalog = record.Cells["InitialCatalog"].Value.ToString();
                UserID = record.Cells["UserID"].Value.ToString();
                Password = record.Cells["Password"].Value.ToString();
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = DataSource;
                builder.InitialCatalog = InitialCatalog;
                builder.UserID = UserID;
                builder.Password = Password;
                App.M_Connect_String = builder.ConnectionString;
                FrmMain frmMain = new FrmMain(DataSource, InitialCatalog);
                Hide();
                frmMain.ShowDialog();
                // Runs only after the modal FrmMain returns.
                Close();
            }
            else
            {
                MessageBox.Show("Please choice Database!");
            }
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
