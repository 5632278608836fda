/*
 * Shows the SQL Server instances found on the network in a list box and closes with a true or
 * false dialog result when the user confirms or cancels. The search runs on a background thread
 * and is cached in a static property, so later loads reuse it until Refresh forces a new search.
 */
using System;


using System.Linq;

using System.Data;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Input;






using JalroTra;


namespace App

{
    /// <summary>

    /// Interaction logic for StartupWindow.xaml

    /// </summary>

    public partial class ServerSelectionDialog : Form

    {

        public ServerSelectionDialog()

        {

            InitializeComponent();

        }


        /// <summary>
        /// Static, so it is shared by every instance of the dialog; null until the first search
        /// completes.
        /// </summary>
        private static string[] Servers { get; set; }


        

        void ServerDialog_Loaded(object sender, RoutedEventArgs e)

        {

            GetServers(false);

        }


        void GetServers(bool forceRefresh)

        {

            if (!forceRefresh && (Servers != null))

                ServerList.ItemsSource = Servers;

            else

            {

                // A placeholder item is shown while the background search runs.
                ServerList.ItemsSource = new string[] { "Searching..." };

                System.Threading.Thread searching = new System.Threading.Thread(delegate() {

                    System.Data.Sql.SqlDataSourceEnumerator instance =

                        System.Data.Sql.SqlDataSourceEnumerator.Instance;

                    System.Data.DataTable dataTable = instance.GetDataSources();


                    // For example, ServerName "DB1" with an empty InstanceName formats as "DB1\",
                    // which is then trimmed to "DB1".
                    Servers = (from DataRow dbRow in dataTable.Rows

                               select string.Format("{0}\\{1}", dbRow["ServerName"], dbRow["InstanceName"])

                               .TrimEnd('\\')).ToArray();


                    // ItemsSource must be set on the UI thread, so the update goes through the
                    // Dispatcher.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background

                            , new Action(() => { ServerList.ItemsSource = Servers; }));

                });

                searching.Start();

            }

        }


        

        private void btnOK_Click(object sender, RoutedEventArgs e)

        {

            this.DialogResult = true;

        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)

        {

            this.DialogResult = false;

        }


        private void btnRefresh_Click(object sender, RoutedEventArgs e)

        {

            GetServers(true);

        }


        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)

        {

            // A double-click acts like OK and closes the dialog with a true result.
            btnOK_Click(OkButton, null);

        }

    }

}
