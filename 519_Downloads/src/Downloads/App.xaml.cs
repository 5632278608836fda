using System;
using System.Data;
using System.Windows;
using SMFeedBack.MiteRix;

namespace Downloads
{
    /// <summary>
    /// The update download: asks the update service for the product's update files (dtUpdate, one
    /// row per file with its link) and, when there are any, shows Window1, which downloads and runs
    /// them. The product is the first argument, handed to the service as the version it lists the
    /// updates of.
    /// </summary>
    public partial class App : Application
    {
        public static string Product = "Downloads";
        public static DataTable dtUpdate = new DataTable();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0) Product = e.Args[0];
            try
            {
                // The update service's client is 108_SMFeedBack's; the service is outside the
                // program, so here the call fails as a lost connection does.
                UpdateInfo[] updates = new UpdateLookup().GetAllUpdateInfo(Product);
                dtUpdate.Columns.Add("link");
                if (updates != null)
                    foreach (UpdateInfo update in updates)
                        dtUpdate.Rows.Add(update.link);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Product, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Shutdown();
                return;
            }
            if (dtUpdate.Rows.Count == 0)
            {
                MessageBox.Show("Không có bản cập nhật mới.", Product, MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }
            Window1 window = new Window1();
            window.Closed += (s, a) => Shutdown();
            window.Window_Download();
        }
    }
}
