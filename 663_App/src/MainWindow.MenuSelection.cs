/*
 * Responds to a menu list selection by loading the selected command's picture set from the data
 * folder and rebuilding the clickable hot spots on MenuRoot. A second handler opens a settings
 * dialog, but only when no process listed in SysObj.SysClient is still running. After the user
 * confirms, it pushes the chosen row into SysObj and the config table, then copies rows returned
 * by a SQL query into SysObj environment entries. Three static helpers round this out: one nulls
 * SysObj when none of its public methods pass IsCommandMethod, one starts LoadSystemInfo on a new
 * thread, and one stores a fresh GUID in a process environment variable.
 */
using System;
using System.Data;
using System.Web;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Reflection;
using System.Threading;

using JalroTra;
using SmDefine;
using SmErrorLib;

namespace App
{
    public partial class MainWindow : System.Windows.Window, 
    System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector 
    {
        /// <summary>
        /// Returns early when nothing is selected, and does nothing more when the selected command
        /// has no Image, so the previous picture and hot spots remain.
        /// </summary>
        private void obMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception from loading files or building hot spots goes to ErrorBox.Show instead
            // of escaping the event handler.
            try
            {
                if (CommandList.SelectedItem == null) return;
                // Code is kept as the key later passed to CommandGrouper.BuildIndexedEntries to
                // pick this command's hot spots.
                string whereString = ((Command)CommandList.SelectedItem).Code;

                if (!string.IsNullOrEmpty(((Command)CommandList.SelectedItem).Image))
                {
                    System.Uri resourceLocater = null;
                    BitmapImage image = new BitmapImage();
                    MenuRoot.Source = new BitmapImage();
                    image.BeginInit();
                    
                    // The path format is chosen by comparing M_LAN with string table entry 992: a
                    // match uses entry 7714, and anything else uses entry 7755. Both branches
                    // format the data folder and a file name in the same way.
                    if (JalroTra.StartupBase.M_LAN == StringTable.ReadString(992))
                    {
                        resourceLocater = new System.Uri(
                          string.Format(StringTable.ReadString(7714), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).Image), System.UriKind.Absolute);
                        image.UriSource = resourceLocater;
                        image.EndInit();
                        // Each picture (main, hover, click and map) is loaded through
                        // System.Drawing from a path built with the same format but its own file
                        // name, so a missing file in any of the four throws into the catch.
                        MenuRoot.Source = graphicHitTester.ToBitmapSource(new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7714), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).Image)));
                        MenuRoot.hoverBitmap = new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7714), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).HoverImage));
                        MenuRoot.clickBitmap = new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7714), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).ClickImage));
                        MenuRoot.MapImage.Source = graphicHitTester.ToBitmapSource(new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7714), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).MapImage)));
                    }
                    else
                    {
                        resourceLocater = new System.Uri(
                        string.Format(StringTable.ReadString(7755), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).Image), System.UriKind.Absolute);
                        image.UriSource = resourceLocater;
                        image.EndInit();
                        MenuRoot.Source = graphicHitTester.ToBitmapSource(new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7755), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).Image)));
                        MenuRoot.hoverBitmap = new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7755), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).HoverImage));
                        MenuRoot.clickBitmap = new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7755), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).ClickImage));
                        MenuRoot.MapImage.Source = graphicHitTester.ToBitmapSource(new System.Drawing.Bitmap(string.Format(StringTable.ReadString(7755), MainApplication.DataFolder, ((Command)CommandList.SelectedItem).MapImage)));
                    }
                    // sourceImage takes the converted bitmap just assigned to Source, and
                    // UpdateScale runs before the hot spots are swapped.
                    MenuRoot.sourceImage = MenuRoot.Source as BitmapSource;
                    MenuRoot.UpdateScale();

                    // The hot spot list is cleared before the new items are added, so no spots
                    // from the previous selection remain before ScaleSourceImage runs.
                    ColorItemCollection items = CommandGrouper.BuildIndexedEntries(whereString, commands);
                    MenuRoot.HotSpots.Clear();
                    foreach (ColorItem item in items)
                    {
                        MenuRoot.HotSpots.Add(item);
                    }
                    MenuRoot.ScaleSourceImage();
                }
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex);
            }

        }
        /// <summary>
        /// A single live process among the SysClient ids blocks the dialog and shows message 7804
        /// instead.
        /// </summary>
        private void lkMa_dvcs_Click(object sender, RoutedEventArgs e)
        {
            bool isRemote = false;
            foreach (int idx in JalroTra.StartupBase.SysObj.SysClient)
            {
                Process proc = null;
                try
                {
                    // GetProcessById throws ArgumentException when no process has that id, so such
                    // ids are skipped and only a running process sets isRemote.
                    proc = Process.GetProcessById(idx);
                }
                catch (ArgumentException)
                {
                    continue;
                }

                if (proc != null)
                {
                    isRemote = true;
                    break;
                }
            }

            if(isRemote == true)
            {
                MessageBoxResult result = SmMessageBox.Show(150, StringTable.ReadString(7804)
                                                                , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
           
            DvcsSettingsDialog win = new DvcsSettingsDialog();
            // Only a DialogResult of true applies changes; false or null leaves every setting as
            // it was.
            bool? isOk = win.ShowDialog();
            bool? isClose = win.DialogResult;

            if (isClose == true) {
                // DvcsPathBox.Tag must hold the chosen DataRow; three of its columns go to
                // SetMaDvcs, and the resulting M_ma_dvcs is then stored as an environment entry.
                JalroTra.StartupBase.SysObj.SetMaDvcs(((DataRow)win.DvcsPathBox.Tag)[StringTable.ReadString(4049)].ToString(),
                                                                 ((DataRow)win.DvcsPathBox.Tag)[StringTable.ReadString(4157)].ToString(),
                                                                 ((DataRow)win.DvcsPathBox.Tag)[StringTable.ReadString(4138)].ToString());
                JalroTra.StartupBase.SysObj.SetEnv(StringTable.ReadString(7936), JalroTra.StartupBase.SysObj.M_ma_dvcs);
                HelpLink.Inlines.Clear();
                HelpLink.Inlines.Add(win.DvcsPathBox.Text.Trim());

                // The same key column is written into the config table, which is then saved.
                MainApplication.SetConfigValue(StringTable.ReadString(4049), ((DataRow)win.DvcsPathBox.Tag)[StringTable.ReadString(4049)].ToString());
                MainApplication.SaveConfigTable();

                // The query takes the user id from the first row of UserInfo, so UserInfo needs at
                // least one row, plus the chosen key as a VarChar parameter.
                SqlCommand cmd = new SqlCommand(StringTable.ReadString(7955));
                cmd.Parameters.Add(StringTable.ReadString(7139), SqlDbType.Int).Value =
                                                    JalroTra.StartupBase.SysObj.UserInfo.Rows[0][StringTable.ReadString(7156)];
                cmd.Parameters.Add(StringTable.ReadString(8024), SqlDbType.VarChar).Value =
                                                    ((DataRow)win.DvcsPathBox.Tag)[StringTable.ReadString(4049)].ToString();
                DataTable dt            = JalroTra.StartupBase.ExecuteDataSet(cmd).Tables[0];
                DataRow[] lst           = dt.Select(StringTable.ReadString(8041));

                // Each row matching the filter becomes an environment entry whose name is trimmed
                // and uppercased, so " abc " is stored as "ABC".
                foreach(DataRow row in lst) {
                    JalroTra.StartupBase.SysObj.SetEnv(row[StringTable.ReadString(3061)].ToString().Trim().ToUpper(),
                                                               row[StringTable.ReadString(8072)]) ;
                }

            }
            return;
        }
        /// <summary>
        /// GetMethods returns public methods, inherited ones included; the IsCommandMethod delegate
        /// is created once and cached in methodFilter.
        /// </summary>
        internal static void ResetSysObjIfUnused()
        {
            MethodInfo[] methods = JalroTra.StartupBase.SysObj.GetType().GetMethods();
            if (methodFilter == null) methodFilter = new Func<MethodInfo, bool>(IsCommandMethod);
            if (methods.Any(methodFilter)) return;
            JalroTra.StartupBase.SysObj = null;
        }
        internal static void StartWorkerThread()
        {
            // The delegate is cached, but every call starts a new thread, and Start is given no
            // argument, so LoadSystemInfo receives null.
            if (threadStart == null) threadStart = new ParameterizedThreadStart(LoadSystemInfo);
            Thread thread = new Thread(threadStart);
            thread.Start();
        }
        internal static void StoreWithNewGuid(string name)
        {
            // Null, empty or whitespace-only names are ignored; otherwise the process-level
            // variable is set to a new GUID in its default hyphenated 32-hex-digit form.
            if (string.IsNullOrWhiteSpace(name)) return;
            Guid c = Guid.NewGuid();
            Environment.SetEnvironmentVariable(name, c.ToString());
        }
    }
}
