/*
 * Edits a hierarchical menu table in SQL Server through a WPF window: a tree built from an
 * in-memory copy of the command table, a form of text boxes for the selected row, and buttons that
 * update, copy or delete rows. On load the whole table is read once into tbCommand, and the tree,
 * id checks and lookups all work from that copy. After each successful database write the cached
 * row is changed to match, the tree is rebuilt from the cache, and g_menu_id decides which item is
 * reselected. Menu ids take the form NN.NN.NN, where a top-level item is NN.00.00. A top item's
 * process images let a click on a colored area select the child whose stored ARGB color matches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Reflection;
using System.Xml.Linq;


using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.IO;
using SmErrorLib;
using System.Xml.XPath;
using Infragistics.Windows.DataPresenter;

namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {

        /// <summary>
        /// In-memory copy of every command row, filled once by GetConnectInfo. Tree building, id
        /// checks and form loading all read from it, and it is patched by hand after database
        /// writes rather than reloaded.
        /// </summary>
        DataTable tbCommand = new DataTable();
        DataRow[] dr_Menu_Id0;
        /// <summary>
        /// Folder of the executing assembly, with its trailing backslash, set in GetConnectInfo and
        /// used to build the process image paths.
        /// </summary>
        string path = string.Empty;
        string M_Connect_String = string.Empty;
        public string g_old_menu_id = string.Empty;
        /// <summary>
        /// Id to select after the tree is rebuilt. Update, copy and delete each set it before
        /// ReloadTreeViewMenu runs.
        /// </summary>
        public string g_menu_id = string.Empty;
        /// <summary>
        /// Number of root items after the last AddToTreeView. The selection handler ignores events
        /// while the root count differs from it, which is the case while the tree is being rebuilt.
        /// </summary>
        public int g_count_tvItem = 0;
        public int g_type_update = 0;

        /// <summary>
        /// Id given to the second constructor; Window_Loaded selects it once the tree is built,
        /// unless it is empty.
        /// </summary>
        private string menu_id = "";
        /// <summary>
        /// Shared result flag for the recursive FindNode(TreeViewItem, string), which reads it
        /// after each nested call to stop searching.
        /// </summary>
        private bool found = false;

        public MainView(string strConnectionString)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            M_Connect_String = strConnectionString;
        }
        /// <summary>
        /// Same as the first constructor, but also stores an id to select when the window loads.
        /// </summary>
        public MainView(string strConnectionString, string menu_id)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            M_Connect_String = strConnectionString;
            this.menu_id = menu_id;
        }

        /// <summary>
        /// Convenience overload that discards the expansion flag.
        /// </summary>
        private TreeViewItem FindNode(ItemCollection items, string menu_id)
        {
            bool isExpanded = false;
            return FindNode(items, menu_id, out isExpanded);
        }
        /// <summary>
        /// Depth-first search by Tag through nested TreeViewItems. On a match the item is selected
        /// and IsExpanded is returned as true, and each ancestor on the way back sets its own
        /// IsExpanded to that flag. Every other visited branch that has children is collapsed.
        /// Returns null when no item matches.
        /// </summary>
        private TreeViewItem FindNode(ItemCollection items, string menu_id, out bool IsExpanded)
        {
            TreeViewItem tvis = null;
            IsExpanded = false;
            foreach (var item in items)
            {
                var tvi = (TreeViewItem)item;
                // Reset for each sibling, so a branch searched without a match reports false to
                // its parent.
                IsExpanded = false;
                if (tvi.Tag != null && tvi.Tag.ToString() == menu_id)
                {
                    tvis = tvi;
                    tvi.IsSelected = true;
                    IsExpanded = true;
                    break;
                }
                if (tvi.Items.Count > 0)
                {
                    tvis = FindNode(tvi.Items, menu_id, out IsExpanded);
                    tvi.IsExpanded = IsExpanded;
                    if (tvis != null)
                    {
                        break;
                    }
                }
            }

            return tvis;
        }

        /// <summary>
        /// Reads every row of the command table into tbCommand. Any exception is passed to
        /// ErrorLog.CatchMessage and the table is left as far as it got, so the tree may come up
        /// empty.
        /// </summary>
        public void GetConnectInfo()
        {
            try
            {
                path = Assembly.GetExecutingAssembly().Location;
                // Keeps everything up to and including the last backslash, so a location such as
                // C:\App\Tool.exe becomes C:\App\.
                path = path.Substring(0, path.LastIndexOf("\\") + 1);

                string sSQLCmd = "";
                sSQLCmd = "SELECT * FROM command";
                using (SqlConnection Conn = new SqlConnection(M_Connect_String))

                {
                    SqlDataAdapter da = new SqlDataAdapter();
                    Conn.Open();
                    SqlCommand cm = new SqlCommand(@sSQLCmd, Conn);
                    cm.CommandType = CommandType.Text;
                    da.SelectCommand = cm;
                    // Fill appends to the existing table, so this is meant to run once, from
                    // Window_Loaded.
                    da.Fill(tbCommand);
                    Conn.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Recursively adds, under tvitem, one child for each row whose menu_id0 equals
        /// valueFilter. Each child's header is the bar column and its Tag is the menu_id. Every
        /// child is then filled with its own children in turn. The incoming dr argument is replaced
        /// by the query result, so callers get nothing back through it.
        /// </summary>
        public void LoadingMenu(string valueFilter, DataRow[] dr, TreeViewItem tvitem)
        {
            try
            {
                // Siblings are ordered by stt first, with menu_id breaking ties.
                dr = tbCommand.Select(String.Format("menu_id0 = '{0}'", valueFilter), "stt,menu_id ASC");

                for (int i = 0; i < dr.Length; i++)
                {
                    TreeViewItem tv = new TreeViewItem();
                    tv.Header = dr[i]["bar"].ToString();
                    tv.Tag = dr[i]["menu_id"].ToString();
                    tvitem.Items.Add(tv);
                    LoadingMenu(tv.Tag.ToString(), dr, tv);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Builds the whole menu under a detached TreeViewItem and then moves its children to the
        /// root of treeViewMenu.
        /// </summary>
        public void AddToTreeView()
        {
            TreeViewItem tvi = new TreeViewItem();
            // An empty filter selects the rows with an empty menu_id0, which become the top-level
            // items.
            LoadingMenu("", dr_Menu_Id0, tvi);
            TreeViewItem[] tvii = new TreeViewItem[tvi.Items.Count];
            ItemCollection list = tvi.Items;
            int j = 0;
            // The children are copied to an array first because the collection cannot be changed
            // while it is being enumerated.
            foreach (TreeViewItem o in tvi.Items)
            {
                tvii[j] = o;
                j++;
            }
            for (int i = 0; i < tvii.Length; i++)
            {
                // A WPF element can have only one logical parent, so each item is removed from the
                // temporary parent before it is added to the tree.
                tvi.Items.Remove(tvii[i]);
                treeViewMenu.Items.Add(tvii[i]);
            }
            
            // Recorded only after all roots are added. This is what re-enables
            // treeViewMenu_SelectedItemChanged.
            g_count_tvItem = treeViewMenu.Items.Count;
        }

        //Update
        public void UpdateCommand()
        {

            string menu_id = txtMenuId.Text.Trim().ToString(); string menu_id0 = txtMenuId0.Text.Trim().ToString(); string bar = txtBar.Text.Trim().ToString(); string bar2 = txtBar2.Text.Trim().ToString();
            string shortBar = txtShortBar.Text.Trim().ToString(); string shortBar2 = txtShortBar2.Text.Trim().ToString(); string procedure = txtProcedure.Text.Trim().ToString(); string store_proc = txtStoreProc.Text.Trim().ToString();
            string Vbrowse1 = txtVbrowse1.Text.Trim().ToString(); string Vbrowse2 = txtVbrowse2.Text.Trim().ToString(); string Ebrowse1 = txtEbrowse1.Text.Trim().ToString(); string Ebrowse2 = txtEbrowse2.Text.Trim().ToString();
            string ma_ct = txtMact.Text.Trim().ToString(); string hide_yn = txthide_yn.Text.Trim().ToString(); string rep_file = txtRepFile.Text.Trim().ToString(); string title = txtTitle.Text.Trim().ToString(); string title2 = txtTitle2.Text.Trim().ToString();
            string ma_phan_he = txtMaPhanHe.Text.Trim().ToString(); string nh_menu = txtNhomMenu.Text.Trim().ToString();  string picture = txtPicture.Text.Trim().ToString(); string process_pic = txtProcessPic.Text.Trim().ToString(); string process_pic2 = txtProcessPic2.Text.Trim().ToString();
            string process_pic3 = txtProcessPic3.Text.Trim().ToString(); string process_pic4 = txtProcessPic4.Text.Trim().ToString(); string color_menu = txtColorMenu.Text.Trim().ToString(); string color = txtColor.Text.Trim().ToString();
            string StartUp = txtStartUp.Text.Trim().ToString();
            string Parameter = txtParameter.Text.Trim().ToString();

            string sSQLCmd2 = string.Empty;

            sSQLCmd2 = "Exec UpdateCommandInfo @type, @old_menu_id, @menu_id, @menu_id0, @bar, @bar2, @short_bar, @short_bar2, @procedure, @store_proc, @vbrowse1, @vbrowse2, @ebrowse1, @ebrowse2, @ma_ct, @hide_yn, @rep_file, @title, @title2, @ma_phan_he, @nh_menu, @picture, @process_pic, @process_pic2, @process_pic3, @process_pic4, @color_menu, @color , @startup, @parameter";
            try
            {
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand(@sSQLCmd2, cnn);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = g_type_update;
                    cmd.Parameters.Add("@old_menu_id", SqlDbType.Char, 8).Value = g_old_menu_id;
                    cmd.Parameters.Add("@menu_id", SqlDbType.Char, 8).Value = menu_id;
                    cmd.Parameters.Add("@menu_id0", SqlDbType.Char, 8).Value = menu_id0;
                    cmd.Parameters.Add("@bar", SqlDbType.NVarChar, 128).Value = bar;
                    cmd.Parameters.Add("@bar2", SqlDbType.NVarChar, 128).Value = bar2;
                    cmd.Parameters.Add("@short_bar", SqlDbType.NVarChar, 36).Value = shortBar;
                    cmd.Parameters.Add("@short_bar2", SqlDbType.NVarChar, 36).Value = shortBar2;
                    cmd.Parameters.Add("@procedure", SqlDbType.NVarChar, 250).Value = procedure;
                    cmd.Parameters.Add("@store_proc", SqlDbType.VarChar, 128).Value = store_proc;
                    cmd.Parameters.Add("@vbrowse1", SqlDbType.NVarChar).Value = Vbrowse1;
                    cmd.Parameters.Add("@vbrowse2", SqlDbType.NVarChar).Value = Vbrowse2;
                    cmd.Parameters.Add("@ebrowse1", SqlDbType.NVarChar).Value = Ebrowse1;
                    cmd.Parameters.Add("@ebrowse2", SqlDbType.NVarChar).Value = Ebrowse2;
                    cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = ma_ct;
                    // hide_yn, color and startup are passed as strings to Int parameters and
                    // converted when the command runs. A non-numeric value fails there and is
                    // reported by the catch below.
                    cmd.Parameters.Add("@hide_yn", SqlDbType.Int).Value = hide_yn;
                    cmd.Parameters.Add("@rep_file", SqlDbType.VarChar, 64).Value = rep_file;
                    cmd.Parameters.Add("@title", SqlDbType.NVarChar, 96).Value = title;
                    cmd.Parameters.Add("@title2", SqlDbType.NVarChar, 96).Value = title2;
                    cmd.Parameters.Add("@ma_phan_he", SqlDbType.Char, 8).Value = ma_phan_he;
                    cmd.Parameters.Add("@nh_menu", SqlDbType.Char, 8).Value = nh_menu;
                    cmd.Parameters.Add("@picture", SqlDbType.NVarChar, 64).Value = picture;
                    cmd.Parameters.Add("@process_pic", SqlDbType.NVarChar, 64).Value = process_pic;
                    cmd.Parameters.Add("@process_pic2", SqlDbType.NVarChar, 64).Value = process_pic2;
                    cmd.Parameters.Add("@process_pic3", SqlDbType.NVarChar, 64).Value = process_pic3;
                    cmd.Parameters.Add("@process_pic4", SqlDbType.NVarChar, 64).Value = process_pic4;
                    cmd.Parameters.Add("@color_menu", SqlDbType.Char, 1).Value = color_menu;
                    cmd.Parameters.Add("@color", SqlDbType.Int).Value = color;
                    cmd.Parameters.Add("@startup", SqlDbType.Int).Value = StartUp;
                    cmd.Parameters.Add("@parameter", SqlDbType.NVarChar, 128).Value = Parameter;
                    int result = 0;
                    result = cmd.ExecuteNonQuery();
                    cnn.Close();
                    // Only a positive affected-row count counts as success. Zero shows the failure
                    // message and leaves tbCommand unchanged.
                    if (result > 0)
                    {
                        MessageBox.Show("Cập nhật thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // The cached row is located by the old id, since its menu_id column still
                        // holds that value.
                        updateRowDatatable(g_old_menu_id);
                        g_menu_id = menu_id;
                    }
                    else
                    {
                        MessageBox.Show("Cập nhật không thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
        //Insert Command
        public bool InsertCommand(DataRow dr)
        {
            string sSQLCmd = string.Empty;
            bool status = true;

            sSQLCmd = "Exec UpdateCommandInfo @type, @old_menu_id, @menu_id, @menu_id0, @bar, @bar2, @short_bar, @short_bar2, @procedure, @store_proc, @vbrowse1, @vbrowse2, @ebrowse1, @ebrowse2, @ma_ct, @hide_yn, @rep_file, @title, @title2, @ma_phan_he, @nh_menu, @picture, @process_pic, @process_pic2, @process_pic3, @process_pic4, @color_menu, @color , @startup, @parameter";

            try
            {
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand(@sSQLCmd, cnn);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@type", SqlDbType.Int).Value = g_type_update;
                    cmd.Parameters.Add("@old_menu_id", SqlDbType.Char, 8).Value = g_old_menu_id;
                    cmd.Parameters.Add("@menu_id", SqlDbType.Char, 8).Value = dr["menu_id"].ToString();
                    cmd.Parameters.Add("@menu_id0", SqlDbType.Char, 8).Value = dr["menu_id0"].ToString();
                    cmd.Parameters.Add("@bar", SqlDbType.NVarChar, 128).Value = dr["bar"].ToString();
                    cmd.Parameters.Add("@bar2", SqlDbType.NVarChar, 128).Value = dr["bar2"].ToString();
                    cmd.Parameters.Add("@short_bar", SqlDbType.NVarChar, 36).Value = dr["short_bar"].ToString();
                    cmd.Parameters.Add("@short_bar2", SqlDbType.NVarChar, 36).Value = dr["short_bar2"].ToString();
                    cmd.Parameters.Add("@procedure", SqlDbType.NVarChar, 250).Value = dr["procedure"].ToString();
                    cmd.Parameters.Add("@store_proc", SqlDbType.VarChar, 128).Value = dr["store_proc"].ToString();
                    cmd.Parameters.Add("@vbrowse1", SqlDbType.NVarChar).Value = dr["vbrowse1"].ToString();
                    cmd.Parameters.Add("@vbrowse2", SqlDbType.NVarChar).Value = dr["vbrowse2"].ToString();
                    cmd.Parameters.Add("@ebrowse1", SqlDbType.NVarChar).Value = dr["ebrowse1"].ToString();
                    cmd.Parameters.Add("@ebrowse2", SqlDbType.NVarChar).Value = dr["ebrowse2"].ToString();
                    cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dr["ma_ct"].ToString();
                    cmd.Parameters.Add("@hide_yn", SqlDbType.Int).Value = dr["hide_yn"].ToString();
                    cmd.Parameters.Add("@rep_file", SqlDbType.VarChar, 64).Value = dr["rep_file"].ToString();
                    cmd.Parameters.Add("@title", SqlDbType.NVarChar, 96).Value = dr["title"].ToString();
                    cmd.Parameters.Add("@title2", SqlDbType.NVarChar, 96).Value = dr["title2"].ToString();
                    cmd.Parameters.Add("@ma_phan_he", SqlDbType.Char, 8).Value = dr["ma_phan_he"].ToString();
                    cmd.Parameters.Add("@nh_menu", SqlDbType.Char, 8).Value = dr["nh_menu"].ToString();
                    cmd.Parameters.Add("@picture", SqlDbType.NVarChar, 64).Value = dr["picture"].ToString();
                    cmd.Parameters.Add("@process_pic", SqlDbType.NVarChar, 64).Value = dr["process_pic"].ToString();
                    cmd.Parameters.Add("@process_pic2", SqlDbType.NVarChar, 64).Value = dr["process_pic2"].ToString();
                    cmd.Parameters.Add("@process_pic3", SqlDbType.NVarChar, 64).Value = dr["process_pic3"].ToString();
                    cmd.Parameters.Add("@process_pic4", SqlDbType.NVarChar, 64).Value = dr["process_pic4"].ToString();
                    cmd.Parameters.Add("@color_menu", SqlDbType.Char, 1).Value = dr["color_menu"].ToString();
                    cmd.Parameters.Add("@color", SqlDbType.Int).Value = dr["color"].ToString();
                    cmd.Parameters.Add("@startup", SqlDbType.Int).Value = dr["startup"].ToString();
                    cmd.Parameters.Add("@parameter", SqlDbType.NVarChar, 128).Value = dr["parameter"].ToString();
                    int result = 0;
                    result = cmd.ExecuteNonQuery();
                    cnn.Close();
                    if (result > 0)
                    {
                        MessageBox.Show("Copy thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        g_menu_id = dr["menu_id"].ToString();
                        status = true;
                    }
                    else
                    {
                        MessageBox.Show("Copy không thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        status = false;
                    }
                    return status;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        //Delete Command
        public bool deleteCommand(TreeViewItem item)
        {
            string menu_id = string.Empty;
            menu_id = item.Tag.ToString();
            string sSQLCmd = string.Empty;

            sSQLCmd = "Delete Command where menu_id = @menu_id";

            using (SqlConnection cnn = new SqlConnection(M_Connect_String))
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand(@sSQLCmd, cnn);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@menu_id", SqlDbType.Char, 8).Value = menu_id;
                int result = 0;
                result = cmd.ExecuteNonQuery();
                cnn.Close();
                if (result > 0)
                {
                    MessageBox.Show("Xóa thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
                else
                {
                    MessageBox.Show("Xóa không thành công", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
        }

        //Update Row in Datatable
        public void updateRowDatatable(string menu_id)
        {

            tbCommand.DefaultView.RowFilter = String.Format("menu_id = '{0}'", menu_id);
            if (tbCommand.DefaultView.Count > 0)
            {
                tbCommand.DefaultView[0]["menu_id0"] = txtMenuId0.Text.Trim().ToString();
                tbCommand.DefaultView[0]["bar"] = txtBar.Text.Trim().ToString();
                tbCommand.DefaultView[0]["bar2"] = txtBar2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["short_bar"] = txtShortBar.Text.Trim().ToString();
                tbCommand.DefaultView[0]["short_bar2"] = txtShortBar2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["procedure"] = txtProcedure.Text.Trim().ToString();
                tbCommand.DefaultView[0]["store_proc"] = txtStoreProc.Text.Trim().ToString();
                tbCommand.DefaultView[0]["Vbrowse1"] = txtVbrowse1.Text.Trim().ToString();
                tbCommand.DefaultView[0]["Vbrowse2"] = txtVbrowse2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["Ebrowse1"] = txtEbrowse1.Text.Trim().ToString();
                tbCommand.DefaultView[0]["Ebrowse2"] = txtEbrowse2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["ma_ct"] = txtMact.Text.Trim().ToString();
                tbCommand.DefaultView[0]["hide_yn"] = txthide_yn.Text.Trim().ToString();
                tbCommand.DefaultView[0]["rep_file"] = txtRepFile.Text.Trim().ToString();
                tbCommand.DefaultView[0]["title"] = txtTitle.Text.Trim().ToString();
                tbCommand.DefaultView[0]["title2"] = txtTitle2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["ma_phan_he"] = txtMaPhanHe.Text.Trim().ToString();
                tbCommand.DefaultView[0]["nh_menu"] = txtNhomMenu.Text.Trim().ToString();
                tbCommand.DefaultView[0]["picture"] = txtPicture.Text.Trim().ToString();
                tbCommand.DefaultView[0]["process_pic"] = txtProcessPic.Text.Trim().ToString();
                tbCommand.DefaultView[0]["process_pic2"] = txtProcessPic2.Text.Trim().ToString();
                tbCommand.DefaultView[0]["process_pic3"] = txtProcessPic3.Text.Trim().ToString();
                tbCommand.DefaultView[0]["process_pic4"] = txtProcessPic4.Text.Trim().ToString();
                tbCommand.DefaultView[0]["color_menu"] = txtColorMenu.Text.Trim().ToString();
                tbCommand.DefaultView[0]["color"] = txtColor.Text.Trim().ToString();
                tbCommand.DefaultView[0]["startup"] = txtStartUp.Text.Trim().ToString();
                tbCommand.DefaultView[0]["parameter"] = txtParameter.Text.Trim().ToString();
                // menu_id is written last, after all other columns have been set on the row found
                // through the old id.
                tbCommand.DefaultView[0]["menu_id"] = txtMenuId.Text.Trim().ToString();
            }
        }

        /// <summary>
        /// Copies the row behind the given item under a new, unused id at the same level. The level
        /// is read from the id: a top item NN.00.00 steps the first pair, a second-level item
        /// NN.NN.00 steps the middle pair, and any other id steps the last pair. Each step adds one
        /// and keeps the last two digits, so 01.02.00 is tried as 01.03.00 and 09 becomes 10. The
        /// copy keeps the source's menu_id0, so it lands beside the source under the same parent.
        /// </summary>
        public void CreateNote(TreeViewItem item)
        {
            string menu_id = string.Empty;
            string menu_id0 = string.Empty;

            menu_id0 = item.Tag.ToString();

            // Expects exactly the NN.NN.NN form. An id without two dots makes values[1] or
            // values[2] throw.
            string[] values = menu_id0.Split('.');

            if (values[1] == "00" && values[2] == "00")
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                // CheckMenuId returns true when the id is free, so this loop steps while the id is
                // already taken. The first try is the source id itself, which exists, so at least
                // one step is always made.
                while (!CheckMenuId(menu_id))
                {
                    values[0] = "0" + (int.Parse(values[0]) + 1).ToString();
                    // Prefixing "0" and keeping the last two characters pads 3 to "03" and wraps
                    // 99 to "00", since "0100" ends in "00".
                    values[0] = values[0].Substring(values[0].Length-2,2);
                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            else if (values[2] == "00")
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                while (!CheckMenuId(menu_id))
                {
                    values[1] = "0" + (int.Parse(values[1]) + 1).ToString();
                    values[1] = values[1].Substring(values[1].Length - 2, 2);

                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            else
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                while (!CheckMenuId(menu_id))
                {
                    values[2] = "0" + (int.Parse(values[2]) + 1).ToString();
                    values[2] = values[2].Substring(values[2].Length - 2, 2);
                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            
            DataRow[] dr = tbCommand.Select("menu_id = '" + menu_id0 + "'");
            DataRow drNew = tbCommand.NewRow();
            if (dr.Length > 0)
            {
                // ItemArray copies every column from the source row, then only menu_id is
                // replaced.
                drNew.ItemArray = dr[0].ItemArray;
                drNew["menu_id"] = menu_id;
                // validateInput reads the id from txtMenuId, so the new id is put there before the
                // check.
                txtMenuId.Text = menu_id;
                if (validateInput())
                {
                    if (InsertCommand(drNew))
                    {
                        // The new row is added to the cache only after the database insert
                        // succeeds, so a failed insert leaves tbCommand untouched.
                        tbCommand.Rows.Add(drNew);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the cached row with the item's menu_id as deleted. DataTable.Select skips deleted
        /// rows by default, so CheckMenuId treats the id as free afterwards.
        /// </summary>
        public void deleteRowInDatatable(TreeViewItem item)
        {
            string menu_id = string.Empty;
            menu_id = item.Tag.ToString();

            tbCommand.DefaultView.RowFilter = String.Format("menu_id = '{0}'", menu_id);
            if (tbCommand.DefaultView.Count > 0)
            {
                tbCommand.DefaultView[0].Delete();
            }
        }

        //MARK: REALOAD TREEVIEW SELECT ITEM
        public TreeViewItem GetTopParentItem(TreeViewItem item)
        {
            TreeViewItem tvi_Parent = new TreeViewItem();
            string menu_id0 = string.Empty;
            string item_id = string.Empty;
            menu_id0 = item.Tag.ToString();
            
            menu_id0 = menu_id0.Substring(0, 2);
            
            item_id = menu_id0 + ".00.00";
            tvi_Parent = FindTopParentNode(treeViewMenu, item_id);
            
            return tvi_Parent;

        }

        /// <summary>
        /// String form of the overload above, used when only the id is known, as after a reload.
        /// </summary>
        public TreeViewItem GetTopParentItem(string menu_id)
        {
            TreeViewItem tvi_Parent = new TreeViewItem();
            string item_id = string.Empty;

            menu_id = menu_id.Substring(0, 2);
            item_id = menu_id + ".00.00";

            tvi_Parent = FindTopParentNode(treeViewMenu, item_id);

            return tvi_Parent;

        }

        /// <summary>
        /// Looks only at the root items of the tree. When no root's Tag matches, it returns the new
        /// empty TreeViewItem made at the start rather than null, so callers get an item with a
        /// null Tag.
        /// </summary>
        public TreeViewItem FindTopParentNode(TreeView tv, string node)
        {
            ItemCollection list = tv.Items;
            TreeViewItem subItem = new TreeViewItem();
            foreach (TreeViewItem o in list)
            {
                if (node == o.Tag.ToString())
                {
                    subItem = o;
                    break;
                }
            }

            return subItem;

        }

        /// <summary>
        /// Searches below a given item for the Tag node, expanding each branch as it descends and
        /// collapsing branches that did not contain it. It reports the result through the found
        /// field instead of a return value. A match on a direct child is selected through the
        /// dispatcher at Background priority, so the selection runs after pending work of higher
        /// priority, such as the layout of the branches just expanded.
        /// </summary>
        public void FindNode(TreeViewItem tv, string node)
        {
            try
            {
                // The starting item itself can be the target, for example when the selected id is
                // a top-level item.
                if (node == tv.Tag.ToString())
                {
                    tv.IsSelected = true;
                    found = true;
                    return;
                }

                // Cleared before the children are scanned, so a nested call that finds nothing
                // leaves found false for its caller's check.
                found = false;
                ItemCollection list = tv.Items;
                tv.IsExpanded = true;
                foreach (TreeViewItem tvi in list)
                {
                    if (node == tvi.Tag.ToString())
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { tvi.IsSelected = true; }));
                        found = true;
                        return;
                    }

                    //Nếu tìm thấy con chứa node đang tìm kiếm
                    //thì quay lại đệ quy để xử lý node đó
                    //cho tới khi nào tìm thấy node, trrả biến = true, và dừng vòng foreach này
                    if (tvi.HasItems)
                    {
                        tvi.IsExpanded = true;
                        FindNode(tvi, node);
                        if (found) return;
                        tvi.IsExpanded = false;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empties the tree, rebuilds it from tbCommand rather than the database, then selects
        /// g_menu_id under its top-level parent.
        /// </summary>
        public void ReloadTreeViewMenu()
        {
            try
            {
                // Removing from the end avoids shifting the indexes still to be removed.
                for (int i = treeViewMenu.Items.Count - 1; i >= 0; i--)
                {
                    treeViewMenu.Items.RemoveAt(i);
                }
                AddToTreeView();
                if (!string.IsNullOrEmpty(g_menu_id))
                {
                    treeViewMenu.Focus();
                    // Only the root with the matching two-digit prefix is searched, so an id whose
                    // NN.00.00 root is missing is not found.
                    TreeViewItem tvi_topparent = GetTopParentItem(g_menu_id);
                    FindNode(tvi_topparent, g_menu_id);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        //Check menu_id
        public bool CheckMenuId(string menu_id)
        {
            DataRow[] dr = tbCommand.Select("menu_id = '" + menu_id + "'");
            if (dr.Length > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Walks forward from an id, at the same level as CreateNote uses, until it reaches an id
        /// that does exist in tbCommand. Used after a delete to pick the item to select next. For
        /// example, after 01.02.03 is deleted it tries 01.02.04, 01.02.05 and so on; past 99 it
        /// wraps to 00 and so can reach 01.02.00.
        /// </summary>
        public string FindNextMenuId(string menu_id)
        {
            string[] values = menu_id.Split('.');
            if (values[1] == "00" && values[2] == "00")
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                while (CheckMenuId(menu_id))
                {
                    values[0] = "0" + (int.Parse(values[0]) + 1).ToString();
                    values[0] = values[0].Substring(values[0].Length - 2, 2);
                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            else if (values[2] == "00")
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                while (CheckMenuId(menu_id))
                {
                    values[1] = "0" + (int.Parse(values[1]) + 1).ToString();
                    values[1] = values[1].Substring(values[1].Length - 2, 2);
                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            else
            {
                menu_id = values[0] + "." + values[1] + "." + values[2];
                while (CheckMenuId(menu_id))
                {
                    values[2] = "0" + (int.Parse(values[2]) + 1).ToString();
                    values[2] = values[2].Substring(values[2].Length - 2, 2);
                    menu_id = values[0] + "." + values[1] + "." + values[2];
                }
            }
            return menu_id;
        }

        /// <summary>
        /// Checks the form before an update or copy, showing a message and focusing the offending
        /// box on the first failure. The pattern is not anchored, so any text containing two
        /// digits, a dot, two digits, a dot and two digits passes.
        /// </summary>
        public bool validateInput()
        {
            string strRegEx = "";
            strRegEx = "([0-9]{2}\\.[0-9]{2}\\.[0-9]{2})";
            Regex MyRegex = new Regex(strRegEx,
                         RegexOptions.IgnoreCase);

            if (!MyRegex.IsMatch(txtMenuId.Text.Trim().ToString()))
            {
                MessageBox.Show("Menu_Id không hợp lệ", "Thông báo",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                txtMenuId.Focus();
                return false;
            }
            else if (!CheckMenuId(txtMenuId.Text.Trim().ToString()) && g_old_menu_id != txtMenuId.Text.Trim().ToString())
            {
                MessageBox.Show("Menu_Id đã tồn tại", "Thông báo",
                   MessageBoxButton.OK, MessageBoxImage.Hand);
                txtMenuId.Focus();
                return false;
            }
            else if (!MyRegex.IsMatch(txtMenuId0.Text.Trim().ToString()) && !string.IsNullOrEmpty(txtMenuId0.Text.Trim().ToString()))
            {
                MessageBox.Show("Menu_Id0 không hợp lệ", "Thông báo",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                txtMenuId0.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters: the table has to be filled before the tree is built, and the tree built
        /// before the initial id can be selected.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetConnectInfo();

            AddToTreeView();

            if (!string.IsNullOrEmpty(menu_id)) FindNode(treeViewMenu.Items, menu_id);
        }

        /// <summary>
        /// Loads the selected row's columns into the form, shows the process images of its
        /// top-level parent, and paints the color swatch. Any exception, such as a missing image
        /// file or a non-numeric color, is shown in a message box.
        /// </summary>
        private void treeViewMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {

                // Events raised while ReloadTreeViewMenu empties and refills the tree are skipped,
                // since the root count then differs from g_count_tvItem.
                if (treeViewMenu.Items.Count == g_count_tvItem)
                {
                    string menu_id = string.Empty;
                    string id = string.Empty;

                    btnOK.IsEnabled = true;
                    btnCopy.IsEnabled = true;
                    btnDelete.IsEnabled = true;

                    TreeViewItem tvi = new TreeViewItem();
                    tvi = (TreeViewItem)treeViewMenu.SelectedItem;

                    if (tvi != null)
                    {
                        DataRow[] dr;
                        string menu_id_temp = string.Empty;
                        menu_id_temp = tvi.Tag.ToString();
                        dr = tbCommand.Select(string.Format("menu_id = '{0}'", menu_id_temp));
                        // Remembers the id as loaded, so UpdateCommand can find the row even if
                        // the user edits txtMenuId.
                        g_old_menu_id = dr[0]["menu_id"].ToString();

                        txtMenuId.Text = dr[0]["menu_id"].ToString();
                        txtMenuId0.Text = dr[0]["menu_id0"].ToString();
                        txtBar.Text = dr[0]["bar"].ToString();
                        txtBar2.Text = dr[0]["bar2"].ToString();
                        txtShortBar.Text = dr[0]["short_bar"].ToString();
                        txtShortBar2.Text = dr[0]["short_bar2"].ToString();
                        txtProcedure.Text = dr[0]["procedure"].ToString();
                        txtStoreProc.Text = dr[0]["store_proc"].ToString();
                        txtVbrowse1.Text = dr[0]["Vbrowse1"].ToString();
                        txtVbrowse2.Text = dr[0]["Vbrowse2"].ToString();
                        txtEbrowse1.Text = dr[0]["Ebrowse1"].ToString();
                        txtEbrowse2.Text = dr[0]["Ebrowse2"].ToString();
                        txtMact.Text = dr[0]["ma_ct"].ToString();
                        txthide_yn.Text = dr[0]["hide_yn"].ToString();
                        txtRepFile.Text = dr[0]["rep_file"].ToString();
                        txtTitle.Text = dr[0]["title"].ToString();
                        txtTitle2.Text = dr[0]["title2"].ToString();
                        txtMaPhanHe.Text = dr[0]["ma_phan_he"].ToString();
                        txtNhomMenu.Text = dr[0]["nh_menu"].ToString();
                        txtPicture.Text = dr[0]["picture"].ToString();
                        txtProcessPic.Text = dr[0]["process_pic"].ToString();
                        txtProcessPic2.Text = dr[0]["process_pic2"].ToString();
                        txtProcessPic3.Text = dr[0]["process_pic3"].ToString();
                        txtProcessPic4.Text = dr[0]["process_pic4"].ToString();
                        txtColorMenu.Text = dr[0]["color_menu"].ToString();
                        txtColor.Text = dr[0]["color"].ToString();
                        txtStartUp.Text = dr[0]["startup"].ToString();
                        txtParameter.Text = dr[0]["parameter"].ToString();

                        TreeViewItem tvi_topparent = new TreeViewItem();
                        tvi_topparent = GetTopParentItem(tvi);
                        // The top parent's row supplies the images. Its process_pic fills mapImage
                        // and its process_pic2 fills menuImage; both files are read from the
                        // ImageProcess folder under path.
                        DataRow[] dr_Temp = tbCommand.Select(String.Format("menu_id = '{0}'", tvi_topparent.Tag));

                        menu_id = dr_Temp[0]["process_pic"].ToString().Trim();
                        id = dr_Temp[0]["process_pic2"].ToString().Trim();

                        //Nếu picture null thì sẽ ko load ảnh lên
                        if (!string.IsNullOrEmpty(menu_id) && !string.IsNullOrEmpty(id))
                        {

                            menuImage.Source = BitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format("{0}\\ImageProcess\\{1}", path, id, UriKind.Absolute)));
                            mapImage.Source = BitmapImageHelper.ConvertBitMapToImageBitmap(new System.Drawing.Bitmap(string.Format("{0}\\ImageProcess\\{1}", path, menu_id, UriKind.Absolute)));
                        }
                        else
                        {
                            menuImage.Source = null;
                            mapImage.Source = null;
                        }

                        System.Drawing.Color Temp = System.Drawing.Color.Empty;
                        // The color column holds a signed 32-bit ARGB value, as produced by
                        // Color.ToArgb in the right-click handler, and is split back into its
                        // alpha, red, green and blue bytes for the WPF brush.
                        Temp = System.Drawing.Color.FromArgb(int.Parse(txtColor.Text.ToString()));

                        SolidColorBrush selectBrush = new SolidColorBrush(
                        Color.FromArgb(Temp.A, Temp.R, Temp.G, Temp.B));

                        txtFillColor.Background = selectBrush;


                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Maps a click on the process image to a child menu item by color. The click point is
        /// scaled from the displayed size to the source size; for example, an 800-wide source shown
        /// 400 wide gives zoomX 2, so a click at x 100 reads the pixel at x 200. The pixel's ARGB
        /// value is then matched against the color column of rows under the same top-level prefix.
        /// </summary>
        private void menuImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                treeViewMenu.Focus();
                double zoomX = menuImage.Source.Width / menuImage.ActualWidth;
                double zoomY = menuImage.Source.Height / menuImage.ActualHeight;

                var point = e.GetPosition(menuImage);
                System.Drawing.Bitmap bmp = BitmapImageHelper.ConvertBitMapImageToBitmap(menuImage.Source as BitmapSource);
                Point newpnt = new Point(point.X * zoomX, point.Y * zoomY);
                // A click that scales to a position outside the bitmap throws here, and the catch
                // below shows it.
                System.Drawing.Color RGBVal_Temp = bmp.GetPixel((int)newpnt.X, (int)newpnt.Y);
                int tempARGB = RGBVal_Temp.ToArgb();
                TreeViewItem tvi_selectitem = treeViewMenu.SelectedItem as TreeViewItem;
                TreeViewItem tvi_parent = GetTopParentItem(tvi_selectitem);
                string menu_id = tvi_parent.Tag.ToString();
                menu_id = menu_id.Substring(0, 2);
                // The like pattern limits matches to ids starting with the selected item's
                // two-digit top-level prefix; if several rows share the color, the first one
                // returned is selected.
                DataRow[] dr = tbCommand.Select(string.Format("menu_id like '{0}%' and color = {1}", menu_id, tempARGB));
                if (dr.Length > 0)
                {
                    FindNode(tvi_parent, dr[0]["menu_id"].ToString());
                }
              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Picks an item's color from the displayed process image. It works only when the form's
        /// own process_pic and process_pic2 are both empty, which keeps top-level items that own
        /// the images from taking a color. The pixel's ARGB value is stored in txtColor and saved
        /// with the next update.
        /// </summary>
        private void menuImage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtProcessPic.Text.Trim().ToString()) && string.IsNullOrEmpty(txtProcessPic2.Text.Trim().ToString()))
                {
                    double zoomX = menuImage.Source.Width / menuImage.ActualWidth;
                    double zoomY = menuImage.Source.Height / menuImage.ActualHeight;

                    var point = e.GetPosition(menuImage);
                    System.Drawing.Bitmap bmp = BitmapImageHelper.ConvertBitMapImageToBitmap(menuImage.Source as BitmapSource);
                    Point newpnt = new Point(point.X * zoomX, point.Y * zoomY);
                    System.Drawing.Color RGBVal_Temp = bmp.GetPixel((int)newpnt.X, (int)newpnt.Y);
                    // Stored as the signed integer from ToArgb, the same form the left-click
                    // handler compares against.
                    txtColor.Text = RGBVal_Temp.ToArgb().ToString();

                    SolidColorBrush selectBrush = new SolidColorBrush(
                    Color.FromArgb(RGBVal_Temp.A, RGBVal_Temp.R, RGBVal_Temp.G, RGBVal_Temp.B));

                    txtFillColor.Background = selectBrush;

                    bmp.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Validates, marks the call as an edit, writes to the database, and rebuilds the tree. A
        /// failed update leaves g_menu_id unchanged, so the reload reselects the previously saved
        /// item.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (validateInput())
            {
                g_type_update = 0;
                UpdateCommand();
                ReloadTreeViewMenu();
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before CreateNote, because InsertCommand sends g_type_update as @type.
            g_type_update = 1;
            TreeViewItem item = treeViewMenu.SelectedItem as TreeViewItem;
            if (item != null)
            {
                CreateNote(item);
                ReloadTreeViewMenu();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // No is the default button, so pressing Enter on the prompt cancels the delete.
            if (MessageBox.Show("Có muốn xóa không", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                TreeViewItem item = treeViewMenu.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    if (deleteCommand(item))
                    {
                        // The cached row is removed before FindNextMenuId runs, so the deleted id
                        // now counts as free and the search moves on from it to the next existing
                        // id.
                        deleteRowInDatatable(item);
                        g_menu_id = FindNextMenuId(item.Tag.ToString());
                        ReloadTreeViewMenu();
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Turns Enter into a Tab key press, so Enter moves focus to the next control; marking the
        /// event handled keeps the Enter from reaching the focused control.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                KeyEventArgs keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
                keyEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
                InputManager.Current.ProcessInput(keyEventArgs);
                e.Handled = true;
            }
        }
        private void txthide_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txthide_yn.Text.Trim().ToString()))
            {
                txthide_yn.Text = "0";
            }
        }

        #region Message
        /// <summary>
        /// Opens the message file for the procedure named in the form. The name is upper-cased and
        /// ".EXE" is replaced with ".XML", so abc.exe becomes ABC.XML under Lang\Message beside the
        /// assembly. If the file is missing, App.SynchroFile is called and the existence check is
        /// repeated.
        /// </summary>
        private void btnMessage_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtProcedure.Text))
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Lang\\Message\\" + txtProcedure.Text.ToUpper().Replace(".EXE", ".XML");
                if (!System.IO.File.Exists(path)) App.SynchroFile(".\\Lang\\Message", txtProcedure.Text.ToUpper().Replace(".EXE", ".XML"), M_Connect_String);
                if (!System.IO.File.Exists(path))
                {
                    MessageBox.Show("File " + path + " không tồn tại!");
                    return;
                }
                FrmEditMessage Frm = new FrmEditMessage(path, M_Connect_String);
                Frm.ShowDialog();
            }
        }

        /// <summary>
        /// Opens a list form and, when its choose button is clicked on a data row, rather than a
        /// group or header record, opens the message file named in that row's file_name cell. The
        /// same fetch-and-recheck step as above is used when the file is missing.
        /// </summary>
        private void btnLibMessage_Click(object sender, RoutedEventArgs e)
        {
            FrmListSystem Frm = new FrmListSystem(M_Connect_String);
            Frm.BtnChon.Click += (s, a) =>
            {
                if (Frm.GrdDataSource.ActiveRecord != null && Frm.GrdDataSource.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Lang\\Message\\" + ((Frm.GrdDataSource.ActiveRecord as DataRecord).Cells["file_name"].Value).ToString();
                    if (!System.IO.File.Exists(path)) App.SynchroFile(".\\Lang\\Message", ((Frm.GrdDataSource.ActiveRecord as DataRecord).Cells["file_name"].Value).ToString(), M_Connect_String);
                    if (!System.IO.File.Exists(path))
                    {
                        MessageBox.Show("File " + path + " không tồn tại!");
                        return;
                    }
                    FrmEditMessage Frm2 = new FrmEditMessage(path, M_Connect_String);
                    Frm2.ShowDialog();
                }
            };
            Frm.ShowDialog();
        }

        /// <summary>
        /// Runs the export form first and continues only if it reports Ok. The chosen file name
        /// plus ".EXE" must equal the procedure in the form, compared upper-cased and trimmed; for
        /// example, "abc" matches "ABC.exe". After that the same message file is opened for
        /// editing.
        /// </summary>
        private void btnExportMessage_Click(object sender, RoutedEventArgs e)
        {
            //FrmExportMessageToXml
            FrmExportMessageToXml Frm0 = new FrmExportMessageToXml(M_Connect_String);
            Frm0.ShowDialog();
            if (!Frm0.Ok) return;

            //Kiểm tra tên project với tên file cho chắc ăn
            if (!(Frm0.FileName.ToUpper().Trim() + ".EXE").Equals(txtProcedure.Text.ToUpper().Trim()))
            {
                MessageBox.Show("Tên menu bạn chọn không khớp với project!");
                return;
            }

            if (!string.IsNullOrEmpty(txtProcedure.Text))
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Lang\\Message\\" + txtProcedure.Text.ToUpper().Replace(".EXE", ".XML");
                if (!System.IO.File.Exists(path)) App.SynchroFile(".\\Lang\\Message", txtProcedure.Text.ToUpper().Replace(".EXE", ".XML"), M_Connect_String);
                if (!System.IO.File.Exists(path))
                {
                    MessageBox.Show("File " + path + " không tồn tại!");
                    return;
                }
                FrmEditMessage Frm = new FrmEditMessage(path, M_Connect_String);
                Frm.ShowDialog();
            }
        }
        #endregion Message

        #region Browse

        /// <summary>
        /// Shared by the four browse buttons, told apart by the sender's Name. Each one passes its
        /// text box's value and a kind of V or E to the browse editor, and writes the result back
        /// only when the editor reports isOk.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button Btn = sender as Button;
            string str = string.Empty;
            string kind = string.Empty;
            switch (Btn.Name)
            {
                case "btnVbrowse1":
                    str = txtVbrowse1.Text;
                    kind = "V";
                    break;
                case "btnVbrowse2":
                    str = txtVbrowse2.Text;
                    kind = "V";
                    break;
                case "btnEbrowse1":
                    str = txtEbrowse1.Text;
                    kind = "E";
                    break;
                case "btnEbrowse2":
                    str = txtEbrowse2.Text;
                    kind = "E";
                    break;
            }

            FrmStrBrowse2 Frm = new FrmStrBrowse2(str, M_Connect_String, kind);
            Frm.ShowDialog();
            if (Frm.isOk)
            {
                switch (Btn.Name)
                {
                    case "btnVbrowse1":
                        txtVbrowse1.Text = Frm.txtStrBrowse.Text;
                        break;
                    case "btnVbrowse2":
                        txtVbrowse2.Text = Frm.txtStrBrowse.Text;
                        break;
                    case "btnEbrowse1":
                        txtEbrowse1.Text = Frm.txtStrBrowse.Text;
                        break;
                    case "btnEbrowse2":
                        txtEbrowse2.Text = Frm.txtStrBrowse.Text;
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Yes runs the translation without showing it: the form is shrunk to zero size and moved
        /// off-screen, shown and hidden so it loads, then its txtTranEbrowse text is copied back
        /// and it is closed. No opens the same form as a modal dialog, passing false instead of
        /// true.
        /// </summary>
        private void btnTranEbrowse1_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to quick translate?", "Sync string browse", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                FrmTransStrBrowse Frm = new FrmTransStrBrowse(M_Connect_String, txtEbrowse1.Text.Trim(), true);
                Frm.Width = 0; Frm.Height = 0; Frm.Top = 2000; Frm.Left = 2000;
                Frm.Show(); Frm.Hide();
                txtEbrowse1.Text = Frm.txtTranEbrowse.Text;
                Frm.Close();
            }
            else
            {
                FrmTransStrBrowse Frm = new FrmTransStrBrowse(M_Connect_String, txtEbrowse1.Text.Trim(), false);
                Frm.ShowDialog();
                txtEbrowse1.Text = Frm.txtTranEbrowse.Text;
            }
        }

        /// <summary>
        /// Same as the handler above, but for the second E browse string.
        /// </summary>
        private void btnTranEbrowse2_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to quick translate?", "Sync string browse", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                FrmTransStrBrowse Frm = new FrmTransStrBrowse(M_Connect_String, txtEbrowse2.Text.Trim(), true);
                Frm.Width = 0; Frm.Height = 0; Frm.Top = 2000; Frm.Left = 2000;
                Frm.Show(); Frm.Hide();
                txtEbrowse2.Text = Frm.txtTranEbrowse.Text;
                Frm.Close();
            }
            else
            {
                FrmTransStrBrowse Frm = new FrmTransStrBrowse(M_Connect_String, txtEbrowse2.Text.Trim(), false);
                Frm.ShowDialog();
                txtEbrowse2.Text = Frm.txtTranEbrowse.Text;
            }
        }
    }
}
