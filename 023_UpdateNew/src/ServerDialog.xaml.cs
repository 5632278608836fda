/*
 * A dialog that lists SQL Server instances found by SqlDataSourceEnumerator. The scan runs on a
 * separate thread, which stores its results in the static Servers and passes the list back to the
 * UI thread through the dispatcher. Because Servers is static, reopening the dialog reuses the
 * earlier scan unless Refresh forces a new one. Double-clicking an entry acts like OK.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UpdateNew
{
    /// <summary>
    /// ServerDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ServerDialog : Window
    {
        public ServerDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list is static so it outlives each dialog instance and is shared by all of them.
        /// </summary>
        static string[] Servers { get; set; }

        private void ServerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Load(false);
        }

        private void Load(bool reload)
        {
            if (!reload && Servers != null)
            {
                lst.ItemsSource = Servers;
                return;
            }
            // This placeholder stays until the scan finishes. Until then it is the only list item,
            // so OK would accept it.
            lst.ItemsSource = new string[] { "Loading ..." };
            Thread t = new Thread(new ParameterizedThreadStart(o =>
                {
                    var instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
                    DataTable table = instance.GetDataSources();

                    // Each row becomes "ServerName\InstanceName". Trim removes the trailing
                    // backslash when the instance name is empty, so "PC1\" becomes "PC1".
                    string[] _list = table.Rows.Cast<DataRow>().Select(x => string.Format("{0}\\{1}", x["ServerName"], x["InstanceName"]).Trim('\\')).ToArray();
                    Servers = _list;

                    // ItemsSource belongs to the UI thread, so the worker hands the result back
                    // through the dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lst.ItemsSource = Servers;
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }));
            // New threads are foreground by default, so the process does not exit until a running
            // scan ends.
            t.Start();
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
            Load(true);
        }

        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnOK_Click(btnOK, null);
        }
    }
}
