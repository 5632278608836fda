/*
 * Builds the window's command list and menu bar for the signed-in user. LoadCommands turns the
 * shared command table into filtered, ordered commands and binds them to the command list.
 * AttachMenu stores the target menu and calls BuildMenu. BuildMenu adds stored-procedure entries
 * to mainMenu, then top-level items read from an XML file under the startup path, then a trailing
 * translate item. IsCommandVisible chains a running-instance check, an access check, a group check
 * and a role check. Throughout, comparing StartupBase.M_LAN with DB.KOR picks between two caption
 * sources.
 */
using JalroTra;
using SmDefine;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Launcher
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Recursively fills parentItem with one item per command whose menu_id0 equals menuID. A
        /// command with an empty procedure becomes a submenu, whose children are the commands whose
        /// menu_id0 equals its own menu_id.
        /// </summary>
        void AddCommandItems(ref MenuItem parentItem, string menuID)
        {
            foreach (Command item in commandSource.Where(
                                (row) => row.menu_id0 == menuID))
            {
                MenuItem menuItem = new MenuItem();

                menuItem.Header = StartupBase.M_LAN == DB.KOR ? item.bar : item.bar2;
                // The Command itself is kept in Tag so handlers can read it back from the clicked
                // item.
                menuItem.Tag = item;

                // If this command is the item with submenu.
                if (string.IsNullOrEmpty(item.procedure))
                    AddCommandItems(ref menuItem, item.menu_id);

                // The item is attached only after its own children have been added.
                parentItem.Items.Add(menuItem);
            }
        }

        public void LoadCommands()
        {
            try
            {
                commandTable = StartupBase.SysObj.CommandInfo;

                // The query is deferred, so IsRowValid and CreateCommand run only when
                // BuildCommandList enumerates it, inside this try. Rows are ordered by name, then
                // amount, then code.
                commandSource =
                    from query in commandTable.AsEnumerable()
                    where IsRowValid(query)
                    orderby GetRowName(query), GetRowAmount(query), GetRowCode(query)
                    select CreateCommand(query);

                CommandDataAccess dataAccess = new CommandDataAccess();
                commandCache = dataAccess.BuildCommandList(commandSource);

                // The list is bound to the built cache rather than to the query, so the query is
                // not re-run by the control.
                this.CommandList.ItemsSource = commandCache;
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and the list's previous source stays in
                // place.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The four checks run in order and the first failure returns false. A row whose menu id
        /// equals either of the two reserved ids passes the first check only when IsAlreadyRunning
        /// is true.
        /// </summary>
        internal static bool IsCommandVisible(DataRow row)
        {
            string menuId = row.Field<string>(StringResources.GetString(1861));
            string groupName = row.Field<string>(StringResources.GetString(10185)).Trim();
            string role = row.Field<string>(StringResources.GetString(10206));

            if (!(StartupApplication.IsAlreadyRunning
                || menuId != StringResources.GetString(10221) && menuId != StringResources.GetString(10238)))
                return false;

            // An access level of 1 admits every menu id; any other level requires the id to appear
            // in pathParts.
            if (!(accessLevel == 1 || pathParts.Any(r => menuId == r)))
                return false;

            if (!IsGroupAllowed(ServerAddress, ConfigEntries, groupName, menuId))
                return false;

            return IsRoleAllowed(ServerAddress, groupName, role);
        }

        /// <summary>
        /// A null entries array means no group restriction. Otherwise the group must equal an entry
        /// exactly, except on the two specific server addresses, where one named group is also
        /// admitted.
        /// </summary>
        internal static bool IsGroupAllowed(string serverAddress, string[] entries, string groupName, string menuId)
        {
            if (entries == null)
                return true;

            bool allowed = entries.Any(entry => entry == groupName);

            if (serverAddress == StringResources.GetString(1368) || serverAddress == StringResources.GetString(1371))
            {
                if (groupName == StringResources.GetString(10255))
                    allowed = true;
            }

            return allowed;
        }

        /// <summary>
        /// The role matters only on those two server addresses and only for that one group. There
        /// the trimmed role must match a single value; every other case returns true.
        /// </summary>
        internal static bool IsRoleAllowed(string serverAddress, string groupName, string role)
        {
            if (serverAddress == StringResources.GetString(1368) || serverAddress == StringResources.GetString(1371))
            {
                if (groupName != StringResources.GetString(10255))
                    return true;
                if (role.Trim() == StringResources.GetString(10262))
                    return true;
                return false;
            }

            return true;
        }

        public void AttachMenu(Menu Cmenu)
        {
            // BuildMenu adds its items to currentMenu, so the menu must be stored first.
            currentMenu = Cmenu;
            Menu tempMenu = BuildMenu();
        }

        public Menu BuildMenu()
        {
            DataTable _dt = StartupBase.SysObj.CommandInfo;

            Title = StartupBase.M_LAN == DB.KOR ?
                StartupApplication.ClientName
                : StartupApplication.ClientCode;

            MenuItem menuItem = new MenuItem();
            string XmlFileName = StartupBase.SysObj.M_StartUp_Path + "MENU_TEMP.xml";

            try
            {
                // Stored-procedure entries go into mainMenu before the XML items go into
                // currentMenu.
                LoadCommandMenu();

                // Open the XML file.
                XmlDocument MenuFile = new XmlDocument();
                MenuFile.Load(XmlFileName);

                XmlElement root = MenuFile.DocumentElement;

                // Each child of the document's last node becomes one top-level item. A missing
                // caption attribute throws, which skips the remaining nodes and the translate
                // item.
                foreach (XmlNode node in MenuFile.LastChild.ChildNodes)
                {
                    menuItem = new MenuItem();

                    menuItem.Header = StartupBase.M_LAN == DB.KOR
                        ? node.Attributes["HEADER"].Value
                        : node.Attributes["MENUNAME_ENG"].Value;

                    currentMenu.Items.Add(menuItem);

                    // The item just appended, the last one in currentMenu, receives the node's
                    // children.
                    BuildMenuFromXml(node, (MenuItem)currentMenu.Items[currentMenu.Items.Count - 1]);
                }

                menuItem = new MenuItem();
                menuItem.Header = StartupBase.M_LAN == DB.KOR ? "번역" : "translate";
                menuItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                menuItem.Click += new RoutedEventHandler(Transitem_Click);
                currentMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return fileMenu;
        }

        private void LoadCommandMenu()
        {
            try
            {
                SqlCommand command = new SqlCommand("ES_TEST_INF_PIPING");//procedure

                // The user id comes from the first row of UserInfo, so an empty user table throws
                // and the method adds nothing.
                command.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar).Value = Convert.ToString(StartupBase.SysObj.UserInfo.Rows[0][StringResources.GetString(10002)]);
                command.Parameters.Add("@Lan", SqlDbType.VarChar).Value = StartupBase.M_LAN;

                System.Data.DataSet dsResult = StartupBase.SysObj.ExcuteReader(command);

                DataTable dtResult = dsResult.Tables[0];
                DataRow[] rows = dtResult.Rows.Cast<DataRow>().ToArray();
                // Only rows passing HasRowName become top-level items, but every row is passed to
                // BuildMenuItems when children are looked up.
                var drCommands = rows.Where(HasRowName);
                foreach (DataRow dr in drCommands)
                {
                    System.Windows.Controls.MenuItem menuItem = new MenuItem();

                    if (StartupBase.M_LAN == DB.KOR)
                        menuItem.Header = Convert.ToString(dr[StringResources.GetString(10481)]);
                    else
                        menuItem.Header = Convert.ToString(dr[StringResources.GetString(10488)]);

                    menuItem.Tag = Convert.ToString(dr[StringResources.GetString(1861)]).Trim();

                    BuildMenuItems(menuItem, Convert.ToString(dr[StringResources.GetString(10497)]).Trim(), rows);

                    // An item with no children and a blank id is dropped. A blank id with children
                    // is kept as a submenu without a click handler.
                    if (menuItem.Items.Count <= 0 && Convert.ToString(menuItem.Tag) == "")
                        continue;

                    // Inserting at Count appends the item at the end.
                    mainMenu.Items.Insert(mainMenu.Items.Count, menuItem);

                    if (Convert.ToString(menuItem.Tag) != "")
                        menuItem.Click += new RoutedEventHandler(menu_Click);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
