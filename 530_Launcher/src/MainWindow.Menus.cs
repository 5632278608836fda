/*
 * Builds the window's menus from data rows and from XML nodes, runs the command or program tied to
 * a clicked item, switches the interface language and opens targets by source kind. BuildMenuItems
 * and BuildMenuFromXml both recurse: each level adds items under the parent and then descends into
 * the item just added. Clicked items carry their payload in Tag, a command string or an XmlNode,
 * which menu_Click and CallFunction read back. Transitem_Click flips the shared M_LAN value that
 * both builders read, then rebuilds the menu and lists. Open throttles launches through the
 * cutoffDate field and retries later with a timer.
 */
using System.Linq;

namespace Launcher {
public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
    /// <summary>
    /// Adds one item per row whose key column matches columnName, then recurses with that row's
    /// child-key value so nested rows become submenus; the whole rows array is passed down, so each
    /// level filters the full set again.
    /// </summary>
    private void BuildMenuItems(System.Windows.Controls.MenuItem parentItem, string columnName, System.Data.DataRow[] rows) {
        var filter = new CodeFilter();
        filter.columnName = columnName;
        System.Collections.Generic.IEnumerable<System.Data.DataRow> children = rows.Where(new System.Func<System.Data.DataRow, bool>(filter.MatchesRowKey));
        // Caches the IsRowMatch predicate in isVisibleRow on first use so later calls reuse it.
        if (isVisibleRow == null) isVisibleRow = IsRowMatch;
        // All is also true for an empty sequence, so a level with no child rows ends the recursion
        // here without adding anything.
        if (children.All(isVisibleRow)) return;
        foreach (System.Data.DataRow row in children) {
            string tag = row[StringResources.Get(1861)].ToString().Trim();
            // Rows with an empty tag are kept only when IsCommandVisible accepts them, while
            // tagged rows are always added.
            if (tag == "") {
                if (!IsCommandVisible(row)) continue;
            }
            var item = new System.Windows.Controls.MenuItem();
            // The header column depends on the current language, which is why Transitem_Click
            // rebuilds the menu after switching.
            if (JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) {
                item.Header = row[StringResources.Get(10481)].ToString();
            } else {
                item.Header = row[StringResources.Get(10488)].ToString();
            }
            item.Tag = tag;
            // The item is added before recursing so its own children attach beneath it.
            int index = parentItem.Items.Add(item);
            BuildMenuItems(item, row[StringResources.Get(10497)].ToString().Trim(), rows);
            // An untagged item left with no children is removed unless its header contains the
            // text StringResources.Get(10506); tagged items get menu_Click, which reads the tag
            // back.
            if (item.Tag.ToString() == "") {
                if (item.Items.Count == 0 && !item.Header.ToString().Trim().Contains(StringResources.Get(10506))) {
                    parentItem.Items.Remove(item);
                }
            } else {
                item.Click += new System.Windows.RoutedEventHandler(menu_Click);
            }
        }
    }
    private void menu_Click(object sender, System.Windows.RoutedEventArgs e) {
        // Passes the clicked item's tag string along with the CommandSource result to CellWriter,
        // then refreshes command state.
        CellWriter.Invoke(CommandSource.Invoke(Context), (sender as System.Windows.Controls.MenuItem).Tag.ToString());
        UpdateCommandState();
    }
    private void Transitem_Click(object sender, System.Windows.RoutedEventArgs e) {
        try {
            // If M_LAN equals resource 1268 it becomes 10513, otherwise it becomes 1268, so any
            // other value also ends up as 1268.
            JalroTra.StartupBase.M_LAN = JalroTra.StartupBase.M_LAN == StringResources.Get(1268) ? StringResources.Get(10513) : StringResources.Get(1268);
            SettingWriter.Invoke(VersionReader.Invoke(), StringResources.Get(5254), JalroTra.StartupBase.M_LAN);
            LogLanguageChange();
            LanguageApplier.Invoke(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.M_LAN, 1);
            // The selection is saved by position before the menu and lists are rebuilt; clearing
            // commandCache makes AttachMenu start fresh.
            int selectedIndex = CommandList.SelectedItem == null ? -1 : CommandList.SelectedIndex;
            mainMenu.Items.Clear();
            commandCache = null;
            AttachMenu(mainMenu);
            LoadCommands();
            LoadConnectionSettings();
            if (selectedIndex >= 0) CommandList.SelectedItem = CommandList.Items[selectedIndex];
            RefreshStatus();
            // The language is also saved in the startup config table, besides the setting written
            // above.
            StartupApplication.SetConfigValue(StringResources.Get(3970), JalroTra.StartupBase.M_LAN);
            StartupApplication.SaveConfigTable();
        } catch (System.Exception ex) {
            SharedInstanceHolder48.Invoke(ex);
        }
    }
    private void LogLanguageChange() {
        // Parameterized command whose user value is taken from the first row of UserInfo, so that
        // table needs at least one row.
        System.Data.SqlClient.SqlCommand command = SharedInstanceHolder42.Invoke(StringResources.Get(10516));
        command.Parameters.Add(StringResources.Get(10603), System.Data.SqlDbType.Char).Value = StringResources.Get(5254);
        command.Parameters.Add(StringResources.Get(10614), System.Data.SqlDbType.NVarChar).Value = JalroTra.StartupBase.M_LAN;
        command.Parameters.Add(StringResources.Get(4802), System.Data.SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0][StringResources.Get(1695)];
        int affected = RowCounter.Invoke(command);
    }
    private void CheckDatabaseUpdate() {
        try {
            System.Data.DataTable table = InstanceHolder1022.Invoke(JalroTra.StartupBase.SysObj);
            // With no table the login window opens directly; otherwise the user is asked first and
            // login opens only on Yes.
            bool askFirst = true;
            if (table == null) askFirst = false;
            else if (StringConverter.Invoke(table.Rows[12][StringResources.Get(5987)].ToString()) == StringResources.Get(6002)) askFirst = false;
            if (askFirst) {
                if (SingletonHolder024.Invoke(130, StringResources.Get(10627), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes) {
                    StartupApplication.ShowLoginWindow();
                }
            } else {
                StartupApplication.ShowLoginWindow();
            }
        } catch (System.Exception ex) {
            // Any failure is shown as a plain message box with the exception text.
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Each child node becomes an item whose Tag is the node itself; only nodes carrying attribute
    /// 10728 get the CallFunction handler, and recursion continues into the item just added, the
    /// last one in Items.
    /// </summary>
    private void BuildMenuFromXml(System.Xml.XmlNode parentNode, System.Windows.Controls.MenuItem parentItem) {
        System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
        foreach (System.Xml.XmlNode node in parentNode.ChildNodes) {
            item = new System.Windows.Controls.MenuItem();
            item.Header = JalroTra.StartupBase.M_LAN == StringResources.Get(1268) ? node.Attributes[StringResources.Get(10297)].Value : node.Attributes[StringResources.Get(10288)].Value;
            item.Tag = node;
            int index = parentItem.Items.Add(item);
            if (node.Attributes[StringResources.Get(10728)] != null) {
                item.Click += new System.Windows.RoutedEventHandler(CallFunction);
            }
            BuildMenuFromXml(node, (System.Windows.Controls.MenuItem)parentItem.Items[parentItem.Items.Count - 1]);
        }
        fileMenu = currentMenu;
    }
    private void CallFunction(object sender, System.Windows.RoutedEventArgs e) {
        var item = (System.Windows.Controls.MenuItem)sender;
        var node = (System.Xml.XmlNode)item.Tag;
        try {
            // Passes one node attribute to SharedInstanceHolder69, then starts a process at the
            // path DefaultHolder146 builds from the application folder and two node attributes.
            SharedInstanceHolder69.Invoke(JalroTra.StartupBase.SysObj, StringResources.Get(2142), node.Attributes[StringResources.Get(10741)].Value);
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(DefaultHolder146.Invoke(StartupApplication.ApplicationFolder, node.Attributes[StringResources.Get(10741)].Value, node.Attributes[StringResources.Get(10748)].Value));
        } catch (System.Exception ex) {
            SharedInstanceHolder48.Invoke(ex);
        }
    }
    internal void Open(string sourcePath, string targetPath) {
        // The public overload always asks DispatchCommand to refresh the list.
        Open(sourcePath, targetPath, true);
    }
    private void Open(string sourcePath, string targetPath, bool refreshList) {
        var context = new LoadContext();
        context.sourcePath = sourcePath;
        context.targetPath = targetPath;
        context.owner = this;
        // Empty input, or a source equal to resource 10757 after trimming, does nothing.
        if (string.IsNullOrEmpty(context.sourcePath)) return;
        context.sourcePath = context.sourcePath.Trim();
        if (context.sourcePath == StringResources.Get(10757)) return;
        // Source kinds are compared after CaseConverter; the first two kinds dispatch without
        // going through the launch throttle below.
        if (CaseConverter.Invoke(context.sourcePath) == StringResources.Get(10764)) {
            CheckDatabaseUpdate();
            DispatchCommand(context.targetPath, refreshList);
        } else if (CaseConverter.Invoke(context.sourcePath) == StringResources.Get(10781)) {
            LaunchApp(context.targetPath);
            DispatchCommand(context.targetPath, refreshList);
        } else {
            context.arguments = StringResources.Get(8336);
            // For this kind the source is replaced by a value derived from the target, and the
            // arguments change too.
            if (CaseConverter.Invoke(context.sourcePath) == StringResources.Get(10810)) {
                context.sourcePath = SharedInstanceHolder07.Invoke(context.targetPath);
                context.arguments = StringResources.Get(7557);
            }
            try {
                // Launches only if more than 3 seconds have passed since cutoffDate; otherwise a
                // RetryState timer waits 5 minus whole elapsed seconds, for example 1.7 s elapsed
                // gives (int)1.7 = 1, so 4 s. DispatchCommand runs in both cases.
                System.DateTime now = System.DateTime.Now;
                long elapsed = now.Ticks - cutoffDate.Ticks;
                System.TimeSpan span = new System.TimeSpan(elapsed);
                if (span.TotalSeconds > 3d) {
                    cutoffDate = System.DateTime.Now;
                    StartupApplication.LaunchProcessesFromList(context.sourcePath, context.targetPath, context.arguments);
                } else {
                    var retry = new RetryState();
                    retry.state = context;
                    retry.timer = new System.Windows.Threading.DispatcherTimer();
                    retry.timer.Interval = new System.TimeSpan(0, 0, 5 - (int)span.TotalSeconds);
                    retry.timer.Tick += new System.EventHandler(retry.OnTick);
                    retry.timer.Start();
                }
                DispatchCommand(context.targetPath, refreshList);
            } catch (System.Exception ex) {
                SharedInstanceHolder48.Invoke(ex);
            }
        }
    }
}
}
