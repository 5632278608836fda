using System;
using System.Data;
using System.Windows;
using SmGetUpdate.fast.upgrade;

namespace Downloads
{
    /// <summary>
    /// The update download: asks the update service for the product's update files (dtUpdate, one
    /// row per file with its link) and, when there are any, shows Window1, which downloads and runs
    /// them. The product is the first argument.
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
                DataSet ds = new UpdateService().GetAllUpdateInfo(Product);
                if (ds != null && ds.Tables.Count > 0) dtUpdate = ds.Tables[0];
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
