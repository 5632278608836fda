/*
 * Builds the main window's command list and menu bar. LoadCommands filters, sorts and groups rows
 * of the startup command table and binds them to CommandList; IsRowVisible chains an access check,
 * MatchesFilter and CanShowItem into one row test. SetMenuHost stores the target menu and calls
 * BuildMenu, which first appends database module entries to MainMenu, then adds one top-level item
 * per child of the root element in XML\Connect.xml, then a right-aligned inspection item. Header
 * text is chosen by whether M_LAN equals "α".
 */
using System.Data;
using System.Linq;

namespace App
{
    public partial class MainWindow : System.Windows.Window
    {
        public void LoadCommands()
        {
            try
            {
                commandTable = JalroTra.StartupBase.SysObj.CommandInfo;
                // The query is deferred: FilterRow, the sort keys and BuildCommand run only when
                // commands is enumerated, so their exceptions reach this catch only if that
                // happens inside ArrangeCommands. Ties on display name fall back to amount, then
                // category.
                commands = (from row in commandTable.AsEnumerable()
                            where FilterRow(row)
                            orderby GetDisplayName(row), GetAmount(row), GetCategory(row)
                            select BuildCommand(row));
                CommandGrouper Obj = new CommandGrouper();
                // The list is bound to ItemsSource on every load; later loads clear the old
                // collection and bind the rebuilt one.
                if (commandItems != null)
                {
                    commandItems.Clear();
                    // The old collection is cleared before rebuilding, so if ArrangeCommands
                    // throws the list shows nothing rather than the previous commands.
                    commandItems = Obj.ArrangeCommands("", commands);
                    CommandList.ItemsSource = commandItems;
                    previousMenu.UpdateLayout();
                }
                else
                {
                    commandItems = Obj.ArrangeCommands("", commands);
                    CommandList.ItemsSource = commandItems;
                }
            }
            catch (System.Exception ex)
            {
                SmErrorLib.Global.viewMessage(ex);
            }
        }

        private bool IsRowVisible(System.Data.DataRow Source, string MM, string[] Cs)
        {
            string Sc = Source.Field<string>("CmdType");
            // Field<string> gives null for DBNull, so a null ModuleCode throws here; a null Alert
            // throws later in CanShowItem, and only in GRD/Treeview mode when the module code test
            // fails.
            string s = Source.Field<string>("ModuleCode").Trim();
            string Af = Source.Field<string>("Alert");
            bool On = Sc != StringTable.ReadString(6637);
            if (On == false)
            {
                System.Console.WriteLine("0");
            }
            // Access level 1 sees every command type; any other level sees only types listed in
            // allowedNames.
            On = accessLevel == 1 || allowedNames.Any(name => name == Sc);
            if (On == false) return false;
            // Arguments go by position: MatchesFilter's Af and CanShowItem's Cs both receive the
            // trimmed module code, and CanShowItem's Af receives the alert text.
            On = MatchesFilter(MM, Cs, s, Sc);
            if (On == false) return false;
            else return CanShowItem(MM, s, Af);
        }

        private bool CanShowItem(string MM, string Cs, string Af)
        {
            string Ak = MM;
            if (Ak != null)
            {
                // In grid or tree view mode a row needs its module code to equal string 6670 or
                // its trimmed alert to equal string 6683; every other mode, null included, passes
                // the row.
                if (Ak == "GRD" || Ak == "Treeview")
                {
                    if (Cs.Equals(StringTable.ReadString(6670))) return true;
                    if (Af.Trim() == StringTable.ReadString(6683)) return true;
                    return false;
                }
            }
            return true;
        }

        private bool MatchesFilter(string MM, string[] Cs, string Af, string Sc)
        {
            // A null prefix array turns the filter off; an empty array makes Any false, so only
            // the GRD/Treeview rule below can pass a row. With prefixes {"AB"}, "ABC1" passes and
            // "XAB" does not.
            if (Cs == null) return true;
            bool On = Cs.Any(BB => Af.StartsWith(BB));
            string Ak = MM;
            if (Ak != null)
            {
                if (Ak == "GRD" || Ak == "Treeview")
                {
                    if (Af == StringTable.ReadString(6670)) On = true;
                }
            }
            return On;
        }

        public void SetMenuHost(System.Windows.Controls.Menu currentMenu)
        {
            // BuildMenu adds its XML and inspection items to currentMenu, so the host is stored
            // first; a null host throws on the first Add and is reported by the catch.
            this.currentMenu = currentMenu;
            BuildMenu();
        }

        public System.Windows.Controls.Menu BuildMenu()
        {
            Title = JalroTra.StartupBase.M_LAN == "α" ? MainApplication.StatusMessage : MainApplication.ErrorText;
            System.Xml.XmlDocument xmlDocument;
            System.Windows.Controls.MenuItem obj = new System.Windows.Controls.MenuItem();
            string FolderPath = JalroTra.StartupBase.SysObj.M_StartUp_Path + "\\XML\\Connect.xml";
            try
            {
                AddDatabaseMenuItems();
                xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(FolderPath);
                System.Xml.XmlElement xE = xmlDocument.DocumentElement;
                bool Exp = false;
                // A child lacking the "BR" or "bT" attribute, such as a comment node, throws and
                // ends the loop, keeping the items already added.
                foreach (System.Xml.XmlNode Formats in xE.ChildNodes)
                {
                    obj = new System.Windows.Controls.MenuItem();
                    obj.Header = Formats.Attributes[JalroTra.StartupBase.M_LAN == "α" ? "BR" : "bT"].Value;
                    currentMenu.Items.Add(obj);
                    BuildXmlMenu(Formats, (System.Windows.Controls.MenuItem)currentMenu.Items[currentMenu.Items.Count - 1]);
                    // Only the first XML group gets "Add Item", placed before its last child; if
                    // that group has no children, Insert at index -1 throws and the rest of the
                    // menu is skipped.
                    if (!Exp)
                    {
                        var Invk = new System.Windows.Controls.MenuItem();
                        Invk.Header = JalroTra.StartupBase.M_LAN == "α" ? "Add Item" : "新增資料";
                        Invk.Click += new System.Windows.RoutedEventHandler(Regitem_Click);
                        obj.Items.Insert(obj.Items.Count - 1, Invk);
                        Exp = true;
                    }
                }
                var item = new System.Windows.Controls.MenuItem();
                item.Header = JalroTra.StartupBase.M_LAN == "α" ? "Emergency Inspection" : "緊急點檢";
                item.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                item.Click += new System.Windows.RoutedEventHandler(Transitem_Click);
                currentMenu.Items.Add(item);
            }
            catch (System.Exception ex)
            {
                SmErrorLib.Global.viewMessage(ex);
            }
            return previousMenu;
        }

        private void AddDatabaseMenuItems()
        {
            // Failures are swallowed without a message, so BuildMenu goes on to the XML part even
            // when no database items were added.
            try
            {
                System.Data.SqlClient.SqlCommand SS = new System.Data.SqlClient.SqlCommand("SELECT * FROM dbo.sm018_module_menu where ModuleCode like @Search order by ModuleGrdCode ");
                // Rows[0] requires at least one user row; the value is used as a LIKE pattern, so
                // wildcards in it widen the match.
                SS.Parameters.Add("@Search", System.Data.SqlDbType.VarChar).Value = JalroTra.StartupBase.SysObj.UserInfo.Rows[0][StringTable.ReadString(6432)].ToString();
                SS.Parameters.Add("@Lan", System.Data.SqlDbType.VarChar).Value = JalroTra.StartupBase.M_LAN;
                System.Data.DataSet MoDule = SmGridLib.SmGridCommon_DB.TotalData(SS);
                System.Data.DataTable ModuleTable = MoDule.Tables[0];
                System.Data.DataRow[] Tables = ModuleTable.Rows.Cast<System.Data.DataRow>().ToArray();
                System.Collections.Generic.IEnumerable<System.Data.DataRow> Labs = Tables.Where(HasContent);
                foreach (System.Data.DataRow Module in Labs)
                {
                    System.Windows.Controls.MenuItem Sh = new System.Windows.Controls.MenuItem();
                    Sh.Header = JalroTra.StartupBase.M_LAN == "α" ? Module[StringTable.ReadString(6986)].ToString() : Module[StringTable.ReadString(6993)].ToString();
                    Sh.Tag = Module["CmdType"].ToString().Trim();
                    // BuildMenuItems gets the full row array, not only rows passing HasContent.
                    BuildMenuItems(Sh, Module[StringTable.ReadString(7002)].ToString().Trim(), Tables);
                    // A module is kept if it gained children or has an empty CmdType, in which
                    // case it is a leaf handled by menu_Click; a typed module without children is
                    // dropped.
                    if (Sh.Items.Count > 0 || Sh.Tag.ToString().Equals(""))
                    {
                        MainMenu.Items.Insert(MainMenu.Items.Count, Sh);
                        if (Sh.Tag.ToString().Equals(""))
                        {
                            Sh.Click += new System.Windows.RoutedEventHandler(menu_Click);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
