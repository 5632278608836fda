/*
 * Drives the launcher's main window. Selecting a menu entry redraws the graphic menu: its picture,
 * caption, owner and title images, and its command hotspots. The unit-change link refuses to run
 * while a tracked client process is alive. Otherwise it applies the chosen unit through the shared
 * StartupBase.SysObj, saves it to config and reloads permissions. Static helpers validate SysObj
 * by reflection, start a LoadPaths thread and stamp a session GUID into the environment.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using SysLib;
using System.Diagnostics;
using JalroTra;
using System.Threading;
using System.Reflection;

namespace Launcher
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        void obMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Nothing is redrawn while the list has no selection, such as while it is being
                // cleared.
                if (CommandList.SelectedItem == null) return;
                Command command = CommandList.SelectedItem as Command;
                string name = command.menu_id;

                // Entries without a picture leave the previous image and hotspots on screen.
                if (!string.IsNullOrEmpty(command.Process_Pic))
                {
                    Uri uri = null;
                    BitmapImage image = new BitmapImage();
                    GraphicMenu.Cursor = Cursors.Arrow;
                    image.BeginInit();

                    string sFormat;
                    // Either format receives the application folder and a picture name as its two
                    // arguments, so every image path below is built the same way.
                    if (StartupBase.M_LAN == "zh-TW")
                        sFormat = StringResources.GetString(12012);
                    else
                        sFormat = StringResources.GetString(12053);

                    uri = new Uri(string.Format(sFormat, StartupApplication.ApplicationFolder, command.Process_Pic), UriKind.Absolute);
                    image.UriSource = uri;
                    image.EndInit();

                    GraphicMenu.Source = imageHelper.LoadImage(new Uri(string.Format(sFormat, StartupApplication.ApplicationFolder, command.Process_Pic)));
                    GraphicMenu.OwnerUri = new Uri(string.Format(sFormat, StartupApplication.ApplicationFolder, command.Process_Pic3));
                    GraphicMenu.TitleUri = new Uri(string.Format(sFormat, StartupApplication.ApplicationFolder, command.Process_Pic4));
                    GraphicMenu.CaptionImage.Source = imageHelper.LoadImage(new Uri(string.Format(sFormat, StartupApplication.ApplicationFolder, command.Process_Pic2)));

                    // BaseBitmap must be taken from the newly assigned Source before
                    // ResetHotSpots, and RefreshHotSpots must follow the item reload, so hotspots
                    // match the new picture and commands.
                    GraphicMenu.BaseBitmap = GraphicMenu.Source as BitmapSource;
                    GraphicMenu.ResetHotSpots();
                    CommandQuery commands = CommandDataAccess.FilterCommands(name, commandSource);
                    // Items are cleared first so records from the previously selected menu do not
                    // remain.
                    GraphicMenu.Items.Clear();
                    foreach (CommandRecord record in commands)
                    {
                        GraphicMenu.Items.Add(record);
                    }
                    GraphicMenu.RefreshHotSpots();
                }
             
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a bad image path can leave the menu partly updated.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }          
        }

        void lkMa_dvcs_Click(object sender, RoutedEventArgs e)
        {
            bool bHasInstance = false;

            //multi process check
            foreach (int iClient in StartupBase.SysObj.SysClient)
            {
                try
                {
                  Process process = Process.GetProcessById(iClient);
                  if (process != null)
                  {
                      bHasInstance = true;
                      break;
                  }
                }
                catch (Exception){}
            }

            if (bHasInstance == true)
            {
                Sm.SmMessageBox.Show(150, StringResources.GetString(12102), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            DvcsSettingsDialog dvcsFrm = new DvcsSettingsDialog();
            dvcsFrm.ShowDialog();
            // DialogResult is nullable; only an explicit true applies the change.
            bool? blnResult = dvcsFrm.DialogResult;

            if (blnResult == true)
            {
                // The unit is applied first, then logged, shown in the link and persisted, so the
                // saved config follows the active SysObj state.
                StartupBase.SysObj.ChangeDmdvcs(
                    dvcsFrm.dvcsBox.RowResult[StringResources.GetString(3400)].ToString(),
                    dvcsFrm.dvcsBox.RowResult[StringResources.GetString(3415)].ToString(),
                    dvcsFrm.dvcsBox.RowResult[StringResources.GetString(3432)].ToString());
                StartupBase.SysObj.WriteLog(StringResources.GetString(3451), StartupBase.SysObj.UnitCode);

                dvcsLink.Inlines.Clear();
                dvcsLink.Inlines.Add(dvcsFrm.dvcsBox.Text.Trim());
                StartupApplication.SetConfigValue(StringResources.GetString(3400), dvcsFrm.dvcsBox.RowResult[StringResources.GetString(3400)].ToString());
                StartupApplication.SaveConfigTable();

                // Permissions for the new unit are read using the user id from the first UserInfo
                // row and the selected unit code, then filtered with a DataTable select
                // expression.
                SqlCommand com = new SqlCommand(StringResources.GetString(12234));
                com.Parameters.Add(StringResources.GetString(4802), SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0][StringResources.GetString(1695)];
                com.Parameters.Add(StringResources.GetString(4819), SqlDbType.VarChar).Value = dvcsFrm.dvcsBox.RowResult[StringResources.GetString(3400)].ToString();
                DataTable dtPer = StartupBase.SysObj.ExcuteReader(com).Tables[0];
                DataRow[] rows = dtPer.Select(StringResources.GetString(12303));

                foreach (DataRow dr in rows)
                {
                    // int.Parse throws if the key column holds non-numeric text. Entries are added
                    // to the existing ComUtil.Permissions collection.
                    ComUtil.Permissions.Add(int.Parse(dr[StringResources.GetString(2236)].ToString().Trim()), dr[StringResources.GetString(2245)]);
                }
            }
        }

        internal static void ClearSysObjIfUnmatched()
        {
            // SysObj is kept only if at least one public method of its runtime type passes
            // IsMarkedMethod; otherwise it is set to null. The predicate delegate is created once
            // and cached.
            MethodInfo[] minfo = StartupBase.SysObj.GetType().GetMethods();
            if (isEntryPoint == null)
                isEntryPoint = new Func<MethodInfo, bool>(IsMarkedMethod);
            if (minfo.Any(isEntryPoint))
                return;

            StartupBase.SysObj = null;
        }

        #region---------Method----------
        internal static void StartBackgroundThread()
        {
            // Each call starts a new thread; Start() with no argument passes null to LoadPaths.
            if (scanThreadStart == null)
                scanThreadStart = new ParameterizedThreadStart(LoadPaths);
            Thread newthread = new Thread(scanThreadStart);
            newthread.Start();
        }

        internal static void StartSession(string sName)
        {
            // Blank or whitespace names are ignored. Otherwise the process-level variable is
            // overwritten with a fresh GUID, which child processes started afterwards inherit.
            if (string.IsNullOrWhiteSpace(sName))
                return;

            Guid sessionId = Guid.NewGuid();
            Environment.SetEnvironmentVariable(sName, sessionId.ToString());
        }

        #endregion
    }
}
