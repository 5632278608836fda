/*
 * Lets the user pick a SQL Server instance from a list filled by a network enumeration. The list
 * is cached in a static array shared by every dialog instance, so the slow enumeration runs on a
 * background thread only on a load with an empty cache or on an explicit refresh. Later loads
 * reuse the cache. The worker stores its result and posts back to the UI thread, which calls
 * RefreshSources again to redraw the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Sql;
using System.Data;
using JalroTra;
using System.Windows.Threading;
namespace Launcher
{
    /// <summary>
    /// Interaction logic for ServerDialog.xaml
    /// </summary>
    public partial class ServerDialog : JalroTra.Form
    {
        /// <summary>
        /// Shared across instances and null until the first enumeration finishes; RefreshSources
        /// treats null as the signal to enumerate.
        /// </summary>
        private static String[] _servers;
        public ServerDialog()
        {
            this.InitializeComponent();
        }
        static String[] Servers
        {
            get
            {
                return _servers;
            }
            set
            {
                _servers = value;
            }
        }
        private void ServerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshSources(false);
        }
        private void RefreshSources(Boolean refreshing)
        {
            if (refreshing || _servers == null)
            {
                ServerList.Items.Clear();
                // This placeholder item stays until the worker thread calls back through the
                // dispatcher.
                ServerList.Items.Add("Please wait, finding servers...");
                // FindServers takes an object, so Start() with no argument runs it with null.
                System.Threading.Thread t = new System.Threading.Thread(FindServers);
                t.Start();
            }
            else
            {
                ServerList.Items.Clear();
                foreach (String str in _servers)
                    ServerList.Items.Add(str);
            }
        }
        private void FindServers(object param)
        {
            SqlDataSourceEnumerator e = SqlDataSourceEnumerator.Instance;
            DataTable t = e.GetDataSources();
            // A null InstanceName concatenates as empty, so a default instance on HOST gives
            // "HOST\" and TrimEnd leaves "HOST"; a named one gives "HOST\SQL".
            String[] servers = t.Rows.Cast<DataRow>().Select(r => String.Concat(r.Field<String>("ServerName"), "\\", r.Field<String>("InstanceName")).TrimEnd('\\')).ToArray();
            ServerDialog.Servers = servers;
            // The list box belongs to the UI thread, so the redraw is posted through the
            // dispatcher. The cache is already set, so RefreshSources(false) takes the fill
            // branch.
            this.Dispatcher.BeginInvoke
            (
                DispatcherPriority.Background
                ,
                (Action)delegate()
                {
                    this.RefreshSources(false);
                }

            );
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
            this.RefreshSources(true);
        }

        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProcessInput(this, OkButton, null);
        }




    }
}
