/*
 * Builds and drives the main window's menus and command execution. Database menu rows and XML
 * nodes are turned recursively into MenuItem trees, and each leaf carries a Tag that its click
 * handler later reads. Switching language rebuilds the menus and command list from the shared
 * JalroTra.StartupBase.M_LAN value. RunCommand limits how often MainApplication.RunCommand is
 * called by checking the time since lastRefresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using SmDefine;
using SmErrorLib;
using System.Data.SqlClient;
using System.Diagnostics;

namespace App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Adds one menu item per row whose HeadPlugin equals headname, then recurses with each
        /// row's child key, so the tree's depth follows the row links. LINQ's All is true on an
        /// empty sequence, so a parent with no child rows returns at once.
        /// </summary>
        private void BuildMenuItems(MenuItem submenu, string headname, DataRow[] listmenu)
        {
            var rows = from row in listmenu
                       where row["HeadPlugin"].ToString() == headname
                       select row;
            if (rows.All(MatchesKey))
                return;
            foreach (var row in rows)
            {
                // Rows with an empty plugin id are group headers and skip the visibility check.
                string pluginid = row[StringTable.ReadString(4601)].ToString().Trim();
                if (pluginid != "")
                {
                    if (!IsRowVisible(row, filterKey, configParts))
                        continue;
                }
                MenuItem item = new MenuItem();
                if (JalroTra.StartupBase.M_LAN == StringTable.ReadString(992))
                    item.Header = row[StringTable.ReadString(6986)].ToString();
                else
                    item.Header = row[StringTable.ReadString(6993)].ToString();
                item.Tag = pluginid;
                submenu.Items.Add(item);
                BuildMenuItems(item, row[StringTable.ReadString(7002)].ToString().Trim(), listmenu);
                // A group that got no children is removed unless its header starts with the
                // StringTable 7011 prefix; leaf items get the click handler instead.
                if (item.Tag.ToString() == "")
                {
                    if (item.Items.Count == 0 && !item.Header.ToString().Trim().StartsWith(StringTable.ReadString(7011)))
                        submenu.Items.Remove(item);
                }
                else
                    item.Click += menu_Click;
            }
        }
        /// <summary>
        /// Records the clicked item's plugin id in ActionRecorder.Entries before Refresh, which is
        /// expected to act on it.
        /// </summary>
        private void menu_Click(object sender, RoutedEventArgs e)
        {
            ActionRecorder.Entries.Add((sender as MenuItem).Tag.ToString());
            Refresh();
        }
        private void Transitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles between two languages: any value other than the StringTable 992 string
                // becomes that string, and that string becomes the 7018 string.
                JalroTra.StartupBase.M_LAN = (JalroTra.StartupBase.M_LAN != StringTable.ReadString(992)) ? StringTable.ReadString(992) : StringTable.ReadString(7018);
                IniFormSettings(LangBase.SettingXmlPath, StringTable.ReadString(7021), JalroTra.StartupBase.M_LAN);
                SaveLanSetting();
                JalroTra.StartupBase.SysObj.ChangeLanguage(JalroTra.StartupBase.M_LAN, 1);
                // The selection is saved by index because the rebuilt list holds new items.
                int index = (CommandList.SelectedItem == null) ? -1 : CommandList.SelectedIndex;
                MainMenu.Items.Clear();
                commandItems = null;
                SetMenuHost(MainMenu);
                LoadCommands();
                LoadStartupState();
                if (index >= 0)
                    CommandList.SelectedItem = CommandList.Items.GetItemAt(index);
                UpdateStatusDisplay();
                MainApplication.SetConfigValue(StringTable.ReadString(7032), JalroTra.StartupBase.M_LAN);
                MainApplication.SaveConfigTable();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrorProc(ex);
            }
        }
        private void SaveLanSetting()
        {
            // Sends the language choice with the first UserInfo row's user value, so UserInfo must
            // hold at least one row.
            SqlCommand cmdLang = new SqlCommand(StringTable.ReadString(7039));
            cmdLang.Parameters.Add(StringTable.ReadString(1980), SqlDbType.Char).Value = StringTable.ReadString(7021);
            cmdLang.Parameters.Add(StringTable.ReadString(7126), SqlDbType.NVarChar).Value = JalroTra.StartupBase.M_LAN;
            cmdLang.Parameters.Add(StringTable.ReadString(7139), SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0][StringTable.ReadString(7156)];
            context.CreatelLanHeadMenu(cmdLang); 
        }
        private void Regitem_Click(object sender, RoutedEventArgs e)
        {
             try
            {
                // Confirmation is asked only when Theme exists and row 12's setting matches;
                // otherwise the session is saved straight away. A Theme with fewer than 13 rows
                // throws, and the message is shown below.
                DataTable theme = JalroTra.StartupBase.SysObj.Theme;
                bool valid = true;
                if (theme == null)
                {
                    valid = false;
                }
                else if (theme.Rows[12][StringTable.ReadString(1255)].ToString().ToLower() != StringTable.ReadString(7171))
                {
                    valid = false;
                }
                if (valid)
                {
                    if ((JalroTra.MessageBox.Show(130, StringTable.ReadString(7180), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)) == MessageBoxResult.Yes)
                    {
                        MainApplication.SaveSessionState();
                    }
                }
                else
                {
                    MainApplication.SaveSessionState();
                }
            }
            catch (Exception ex)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Mirrors the XML child nodes as nested menu items; each item's Tag holds its XmlNode for
        /// CallFunction.
        /// </summary>
        private void BuildXmlMenu(XmlNode node, MenuItem item)
        {
            MenuItem itemMenu = new MenuItem();

            foreach (XmlNode xmlMenu in node.ChildNodes)
            {
                itemMenu = new MenuItem();
                itemMenu.Header = (JalroTra.StartupBase.M_LAN == StringTable.ReadString(992)) ? xmlMenu.Attributes[StringTable.ReadString(6718)].Value : xmlMenu.Attributes[StringTable.ReadString(6709)].Value;

                itemMenu.Tag = xmlMenu;
                item.Items.Add(itemMenu);

                // Only nodes carrying this attribute are clickable; the rest serve as submenus.
                if (xmlMenu.Attributes[StringTable.ReadString(7281)] != null)
                {
                    itemMenu.Click += CallFunction;
                }
                // The item just added is the last in the collection, so the recursion fills that
                // same itemMenu.
                BuildXmlMenu(xmlMenu, (MenuItem)item.Items.GetItemAt(item.Items.Count - 1));
            }
            previousMenu = currentMenu;
        }
        private void CallFunction(object sender, RoutedEventArgs e)
        {
            MenuItem _item = (MenuItem)sender;
            // If the node lacks either attribute read below, the null access raises an exception
            // that ErrorProc handles.
            XmlNode _node = (XmlNode)_item.Tag;

            try
            {
                JalroTra.StartupBase.SysObj.SetAppHistory(StringTable.ReadString(5914), _node.Attributes[StringTable.ReadString(7294)].Value);
                // The program path is resolved relative to MainApplication.DataFolder, and the
                // second attribute is passed as its arguments.
                Process regedit = Process.Start(Path.Combine(MainApplication.DataFolder, _node.Attributes[StringTable.ReadString(7294)].Value), _node.Attributes[StringTable.ReadString(7301)].Value);
            }
            catch (Exception ex)
            {

                ErrorHandler.ErrorProc(ex);
            }
        }
        public void RunCommand(string command, string args)
        {
            // Public callers always get the Lb_1 update.
            RunCommand(command, args, true);
        }
        private void RunCommand(string command, string args, bool bShowTime)
        {
            long ticks;
            TimeSpan dif = new TimeSpan();
            System.Action s1 = null;
            if (string.IsNullOrEmpty(command))
                return;
            command = command.Trim();
            if (command == StringTable.ReadString(7310))
                return;
            // ToUpper makes this command match without regard to case.
            if (command.ToUpper() == StringTable.ReadString(7317))
            {
                OpenDocument(args);
                return;
            }
            try
            {
                DateTime d = DateTime.Now;
                ticks = d.Ticks - lastRefresh.Ticks;
                dif = new TimeSpan(ticks);
                // A command within 3 seconds of the last refresh is deferred. Example: 1.7 s
                // elapsed gives (int)1, so a 4 s timer, and it runs about 5.7 s after lastRefresh.
                // The deferred path does not reset lastRefresh.
                if (dif.TotalSeconds > 3)
                {
                    lastRefresh = DateTime.Now;
                    MainApplication.RunCommand(command, args);
                }
                else
                {
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 5 - (int)dif.TotalSeconds);
                    timer.Tick += (sender, e) =>
                    {
                        timer.Stop();
                        MainApplication.RunCommand(command, args);
                    };
                    timer.Start();
                }
                // These run immediately, even when the command itself was deferred.
                LaunchProcess(args);
                RunStartupCheck(args);
                if (bShowTime)
                {
                    // The first column of the first CommandInfo row matching args is posted to
                    // Lb_1 at Background priority.
                    DataRow[] rows = JalroTra.StartupBase.SysObj.CommandInfo.Select(string.Format(StringTable.ReadString(7346), args));
                    if (rows.Length > 0)
                    {
                        s1 = () => Lb_1.Content = rows[0][0];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, s1);
                    }
                }

            }

            catch (Exception ex)
            {
                ErrorHandler.ErrorProc(ex);
            }
        }

        /// <summary>
        /// Loads the table once and caches it. If the query returns no tables, the result is null
        /// and the cache stays empty, so the next read queries again.
        /// </summary>
        private DataTable TablePhanHe
        {
            get
            {
                if (cachedModuleTable != null) return (cachedModuleTable);
                else
                {
                    DataSet dataSet = context.LinqToDataSet(new SqlCommand(StringTable.ReadString(7377)));
                    #region
                    if (dataSet.Tables.Count == 0)
                        return (null);
                    else
                        cachedModuleTable = dataSet.Tables[0];
                    return (cachedModuleTable);
                    #endregion
                }
            }
        }
    }
}
