/*
 * A dialog that lists SQL Server instances found on the network and closes with OK or Cancel. On
 * load it reuses the static list from an earlier scan, which every instance of the dialog shares,
 * or starts a background thread to enumerate servers if no scan has completed. The Refresh button
 * forces a new scan. The worker stores the names and then posts the list update back to the UI
 * thread.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Data.Sql;

namespace App.Data
{
    /// <summary>
    /// Interaction logic for ServerDialog.xaml
    /// </summary>
    public partial class ServerDialog : Window
    {
        /// <summary>
        /// This is static, so one scan's result outlives the dialog. It stays null until the first
        /// scan finishes.
        /// </summary>
        private static string[] Servers { get; set; }

        public ServerDialog()
        {
            InitializeComponent();
        }

        private void ServerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh(false);
        }

        private void Refresh(bool force)
        {
            if ((force == true) || (Servers == null))
            {
                serverList.ItemsSource = new string[] { "サーバーを収集中です..." };
                Thread thread = new Thread(new ParameterizedThreadStart(CollectServerInBackground));
                thread.Start();
            }
            else
            {
                serverList.ItemsSource = Servers;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh(true);
        }

        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OKボタンのクリック
            btnOK_Click(okButton, null);
        }

        /// <summary>
        /// サーバー一覧作成（バックグラウンド）
        /// </summary>
        private void CollectServerInBackground(object wk)
        {
            var sqlList = SqlDataSourceEnumerator.Instance.GetDataSources();
            DataTable table = sqlList;

            // Each row becomes "Server\Instance", and the trailing backslash is trimmed when the
            // instance name is empty, so a server PC1 with no instance gives "PC1".
            string[] x = table.Rows.Cast<System.Data.DataRow>().Select(r => string.Format("{0}\\{1}", r["ServerName"], r["InstanceName"]).TrimEnd('\\')).ToArray();
            Servers = x;

            // ThreadのオーナーのUIスレッドから処理を戻して一覧を更新する
            Dispatcher.BeginInvoke(new Action(() =>
            {
                serverList.ItemsSource = Servers;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
