/*
 * Manages a SQL Server catalog of files (table dmfile) through a WPF window: a folder tree is
 * built from each row's backslash-separated path, and a grid shows the rows of the selected
 * folder. Loading, via Window_Loaded or Refresh, must run SetConnectInfo before InitTreeView,
 * because the tree is built from App.tbFile, which SetConnectInfo fills. Deleting rows or folders
 * sends parameterized DELETEs inside one transaction and then updates the in-memory table and the
 * tree. Other buttons open dialogs or upload changed report files to table dmbc, and closing the
 * window writes App.tbConnection to the per-user registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Documents.Excel;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using System.Data;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ManageFile
{
    public partial class FrmMain : Window
    {
        /// <summary>
        /// Snapshot of the rows the grid is about to delete, filled in grFile_RecordsDeleting and
        /// read in grFile_RecordsDeleted, since the grid's own records are already gone by then;
        /// null until the first grid delete.
        /// </summary>
        DataTable tbDelete = null;
        /// <summary>
        /// The two arguments only label the menu headers; no data is loaded until Window_Loaded
        /// calls Refresh.
        /// </summary>
        public FrmMain(string DataSource, string InitialCatalog)
        {
            InitializeComponent();
            MnMayChu.Header = "Máy chủ SQL: " + DataSource;
            MnDatabase.Header = "Bộ số liệu: " + InitialCatalog;
        }
        public void SetConnectInfo()
        {
            try
            {
                // App.M_Path becomes the executable's folder with its trailing backslash, e.g. a
                // location of X\Y\ManageFile.exe gives X\Y\.
                App.M_Path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                App.M_Path = App.M_Path.Substring(0, App.M_Path.LastIndexOf("\\") + 1);
                using (SqlConnection oConnection = new SqlConnection(App.M_Connect_String))
                {
                    oConnection.Open();
                    // Adds the descript column on first use, so the SELECT below can name it on
                    // databases created without it.
                    string sql = "IF NOT EXISTS(SELECT 1 FROM information_schema.columns WHERE column_name = 'descript' AND table_name = 'dmfile')";
                    sql += "\n\tALTER TABLE Dmfile ADD descript NVARCHAR(MAX)";
                    SqlCommand cmd = new SqlCommand(sql, oConnection);
                    cmd.ExecuteNonQuery();

                    SqlDataAdapter da = new SqlDataAdapter();
                    // file_contain is returned as a null image column, so App.tbFile has the
                    // column in its schema without loading any file contents.
                    SqlCommand cmd1 = new SqlCommand("SELECT [id],[start_up],[path],[file_name],[file_group],[hash_code], cast(null as image) as file_contain,[is_zip],[is_obfuscator],[date_time],[host], descript FROM dmfile", oConnection);
                    cmd1.CommandType = CommandType.Text;
                    da.SelectCommand = cmd1;

                    // Cleared before Fill, so a refresh replaces the rows instead of adding to
                    // them.
                    App.tbFile.Clear();
                    da.Fill(App.tbFile);

                    oConnection.Close();
                }
            }
            catch (System.Exception ex)
            {
                // On any failure the message is shown and the window closes.
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }
        /// <summary>
        /// Adds a node under tvitem for each folder level of every distinct path in dtSource that
        /// the tree does not yet hold; it is used for the full table and for rows added by
        /// FrmAddNew.
        /// </summary>
        public void LoadingMenu(TreeViewItem tvitem, DataTable dtSource)
        {
            try
            {
                // Paths are de-duplicated and sorted, so each folder chain is walked once.
                var result = dtSource.AsEnumerable().Select(c => c.Field<string>("path")).Distinct().OrderBy(c => c);
                foreach (var e in result)
                {
                    // Splits on a single backslash.
                    string[] strTree = e.Split(Convert.ToChar(@"\"));
                    for (int idx = 0; idx < strTree.Length; idx++)
                    {
                        string content = strTree[idx];
                        // Skips a segment equal to the root's header, so the leading "." of stored
                        // paths does not become a child of the "." root.
                        if (tvitem.Header != null && tvitem.Header.ToString() == content)
                        {
                            continue;
                        }
                        // The tag is the path up to and including this segment, e.g. for .\Bin\Rpt
                        // at idx 2 it is .\Bin\Rpt, so nodes are told apart by full path, not by
                        // name alone.
                        string combo = string.Join("\\", strTree.Take(idx + 1).ToArray());
                        if (GetTreeViewItem(tvitem, content, combo) == null)
                        {
                            // The parent is looked up by the previous segment and its prefix path;
                            // since segments run from left to right, it was found or created on an
                            // earlier pass. For .\Bin, the parent lookup is (".", "."), which
                            // matches the root itself.
                            if (idx > 0)
                            {
                                TreeViewItem treeitem0 = GetTreeViewItem(tvitem, strTree[idx - 1], string.Join("\\", strTree.Take(idx).ToArray()));
                                TreeViewItem newitem0 = new TreeViewItem();
                                newitem0.Header = content;
                                newitem0.Tag = combo;
                                treeitem0.Items.Add(newitem0);
                            }
                            else
                            {
                                // A first segment that is not the root header becomes a top-level
                                // child of tvitem.
                                TreeViewItem newitem0 = new TreeViewItem();
                                newitem0.Header = content;
                                newitem0.Tag = combo;
                                tvitem.Items.Add(newitem0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Builds a fresh root "." node, fills it from App.tbFile before attaching it, then
        /// replaces whatever the tree held.
        /// </summary>
        public void InitTreeView()
        {
            TreeViewItem tv0 = new TreeViewItem();
            tv0.Header = ".";
            tv0.Tag = ".";

            LoadingMenu(tv0, App.tbFile);
            treeViewFolder.Items.Clear();
            treeViewFolder.Items.Add(tv0);
        }
        /// <summary>
        /// Depth-first search from container for the node whose header and tag both match; returns
        /// null when none does.
        /// </summary>
        private TreeViewItem GetTreeViewItem(TreeViewItem container, string header, string tag)
        {
            if (container != null)
            {
                if (container.Header != null && container.Header.ToString() == header && container.Tag.ToString() == tag)
                    return container;

                // Templates are applied so the node's items presenter and panel exist before the
                // child containers are read.
                container.ApplyTemplate();
                ItemsPresenter itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // The Tree template has not named the ItemsPresenter, 
                    // so walk the descendents and find the child.
                    itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        // Forces a layout pass and searches again when the presenter is not found
                        // at first.
                        container.UpdateLayout();

                        itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // The presenter's first visual child is taken as the panel that hosts the child
                // items.
                Panel itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);


                // Ensure that the generator for this panel has been created.
                UIElementCollection children = itemsHostPanel.Children;

                VirtualizingStackPanel virtualizingPanel = itemsHostPanel as VirtualizingStackPanel;

                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    TreeViewItem subContainer;
                    if (virtualizingPanel != null)
                    {
                        subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                    }
                    else
                    {
                        subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                    }
                    if (subContainer != null)
                    {
                        TreeViewItem resultContainer = GetTreeViewItem(subContainer, header, tag);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }
                        else
                        {
                            // A branch that did not contain the match is collapsed on the way
                            // back.
                            subContainer.IsExpanded = false;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Depth-first search of the visual tree; each child is checked before its own descendants,
        /// and the first match is returned.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the data, tree and grid when the window opens.
            Refresh();
        }
        private void treeViewMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only an actual TreeViewItem changes the filter.
            if(e.NewValue != null && e.NewValue.GetType().Equals(typeof(TreeViewItem)))
            {
                TreeViewItem selecteditem = e.NewValue as TreeViewItem;
                // Shows only rows whose path equals the node's tag exactly, so files in subfolders
                // are not listed; quotes are doubled for the filter literal, e.g. a'b gives path =
                // 'a''b'.
                App.tbFile.DefaultView.RowFilter = "path = '" + Convert.ToString(selecteditem.Tag).Replace("'", "''") + "'";
            }
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            FrmAddNew frm;
            // With a folder selected, its path is passed on to the add dialog.
            if (treeViewFolder.SelectedItem != null)
                frm = new FrmAddNew((treeViewFolder.SelectedItem as TreeViewItem).Tag.ToString());
            else
                frm = new FrmAddNew();
            frm.ShowDialog();
            if (frm.isOk)
            {
                // New paths from the dialog are merged into the existing root node, not rebuilt.
                if(frm.tbCopy.Rows.Count > 0)
                    LoadingMenu(treeViewFolder.Items[0] as TreeViewItem, frm.tbCopy);
                if (frm.AddRow != null)
                {
                    // Maps the added DataRow to its view row, then to the grid record, and
                    // activates it; if the current filter hides the row, both lookups give null.
                    var r = App.tbFile.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x.Row == frm.AddRow);
                    grFile.ActiveRecord = grFile.Records.FirstOrDefault(x => (x as Infragistics.Windows.DataPresenter.DataRecord).DataItem == r);
                }
            }
        }      
        /// <summary>
        /// Runs after the grid removed the records: deletes each snapshotted row from dmfile by
        /// path and file name in one transaction, rolling back all of it if any statement fails.
        /// </summary>
        private void grFile_RecordsDeleted(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            try
            {

                SqlConnection oConnection = new SqlConnection(App.M_Connect_String);
                oConnection.Open();
                SqlTransaction sqlTran = oConnection.BeginTransaction();
                SqlCommand command = new SqlCommand();
                command.Transaction = sqlTran;
                command.Connection = oConnection;
                try
                {
                    foreach (DataRow r in tbDelete.Rows)
                    {
                        command.Parameters.Clear();
                        command.CommandText = "DELETE FROM [dmfile] WHERE path = @path AND file_name = @file_name;";
                        // Path and file name are trimmed before matching.
                        command.Parameters.Add("@path", SqlDbType.NVarChar).Value = r["path"].ToString().Trim();
                        command.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = r["file_name"].ToString().Trim();
                        command.ExecuteNonQuery();
                    }
                    sqlTran.Commit();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    sqlTran.Rollback();
                }

                // When the folder's list is now empty, the selected node and any empty ancestors
                // are pruned from the tree.
                if (grFile.Records.Count == 0)
                {
                    DeleteFolder(treeViewFolder.SelectedItem as TreeViewItem);
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// kiem tra folder sau khi xoa, kieu tra xem folder nay co don file nao khong
        /// </summary>
        private void DeleteFolder(TreeViewItem item)
        {
            // Removes a non-top-level node that has no child nodes and no rows in App.tbFile for
            // its path, then repeats on its parent, so a chain of emptied folders collapses upward
            // and stops at the first node that still holds something.
            if (item.Parent != treeViewFolder && item.Items.Count == 0)
            {
                if (App.tbFile.Select("path = '" + item.Tag.ToString().Replace("'", "''") + "'").Count() == 0)
                {
                    TreeViewItem p = item.Parent as TreeViewItem;
                    (item.Parent as TreeViewItem).Items.Remove(item);
                    DeleteFolder(p);
                }
            }
        }
        private void grFile_RecordsDeleting(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletingEventArgs e)
        {
            // Clone copies only the columns, so the snapshot starts empty with App.tbFile's
            // schema; each row's values are then copied in.
            tbDelete = App.tbFile.Clone();
            for (int i = 0; i < e.Records.Count;i++ )
            {
                tbDelete.Rows.Add(((e.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView).Row.ItemArray);
            }
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Selected grid records take priority; the grid's delete command raises
            // RecordsDeleting and RecordsDeleted, which do the database work.
            if(grFile.SelectedItems.Count() > 0)
            {
                grFile.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.DeleteSelectedDataRecords);
            }else if (treeViewFolder.SelectedItem != null)
            {
                if (MessageBox.Show("Do want remove this folder ?", "Delete Folder", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    TreeViewItem item = treeViewFolder.SelectedItem as TreeViewItem;
                    // The folder's own path and every path below it (followed by a backslash)
                    // are selected.
                    DataRow[] rows = App.tbFile.Select("path = '" + item.Tag.ToString().Replace("'", "''") + "' OR path LIKE '" + item.Tag.ToString().Replace("'", "''") + "\\%'");
                    // Every matching row is deleted by path and file name within one transaction.
                    SqlConnection oConnection = new SqlConnection(App.M_Connect_String);
                    oConnection.Open();
                    SqlTransaction sqlTran = oConnection.BeginTransaction();
                    SqlCommand command = new SqlCommand();
                    command.Transaction = sqlTran;
                    command.Connection = oConnection;
                    try
                    {
                        foreach (DataRow r in rows)
                        {
                            command.Parameters.Clear();
                            command.CommandText = "DELETE FROM [dmfile] WHERE path = @path AND file_name = @file_name;";
                            command.Parameters.Add("@path", SqlDbType.NVarChar).Value = r["path"].ToString().Trim();
                            command.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = r["file_name"].ToString().Trim();
                            command.ExecuteNonQuery();
                        }
                        sqlTran.Commit();

                        // Local rows and the node are removed only after the commit; on failure
                        // the rollback leaves both the database and the window unchanged.
                        for (int i = 0; i < rows.Length;i++ )
                        {
                            App.tbFile.Rows.Remove(rows[i]);
                        }
                        // A top-level node is kept and only emptied of its children.
                        if (item.Parent != treeViewFolder)
                            (item.Parent as TreeViewItem).Items.Remove(item);
                        else
                            item.Items.Clear();
                        
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        sqlTran.Rollback();
                    }
                }
            }
        }
        /// <summary>
        /// Clearing the grid's selection when the tree gets focus makes Delete and Get Version act
        /// on the folder rather than on stale grid records.
        /// </summary>
        private void treeViewFolder_GotFocus(object sender, RoutedEventArgs e)
        {
            grFile.SelectedItems.Records.Clear();
            grFile.ActiveRecord = null;
        }
        private void btnGetVersion_Click(object sender, RoutedEventArgs e)
        {
            FrmGetVersion oFrm;
            // Selected records take priority over the selected folder; with neither, nothing
            // opens.
            if (grFile.SelectedItems.Count() > 0)
            {
                oFrm = new FrmGetVersion(grFile.SelectedItems.Records);
                oFrm.ShowDialog();
            }
            else if (treeViewFolder.SelectedItem != null)
            {
                oFrm = new FrmGetVersion((treeViewFolder.SelectedItem as TreeViewItem).Tag.ToString());
                oFrm.ShowDialog();
            }
        }
        private void grFile_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Dropped files are handed to the add dialog for the selected folder; without a
                // selected folder the drop is ignored.
                if (e.Data.GetDataPresent(DataFormats.FileDrop) && treeViewFolder.SelectedItem != null)
                {
                    string[] strFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                    FrmAddNew oFrm = new FrmAddNew((treeViewFolder.SelectedItem as TreeViewItem).Tag.ToString(), strFiles);
                    oFrm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For each dmbc row whose rpt_data is null, finds the matching template file under the
        /// executable's folder and, if the file exists and its MD5 hash differs from the stored
        /// hash_code, uploads its bytes and the new hash.
        /// </summary>
        void btnReport_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(App.M_Connect_String))
            {
                string sql = App.M_Connect_String;
                SqlDataAdapter da = new SqlDataAdapter();
                conn.Open();
                SqlCommand cmd1 = new SqlCommand("SELECT [id],[mau],[lan],[report],[hash_code] FROM [dmbc] WHERE [rpt_data] IS NULL", conn);
                cmd1.CommandType = CommandType.Text;
                da.SelectCommand = cmd1;

                da.Fill(dt);
                conn.Close();
            }
            // One connection is reused for every update; a failed row shows its message and the
            // loop moves on.
            if (dt.Rows.Count > 0)
            {
                using(SqlConnection conn = new SqlConnection(App.M_Connect_String))
                {
                    conn.Open();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        int e0index = i;
                        DataRow row = dt.Rows[e0index];
                        string spath = System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1);
                        spath += App.GetPathTemplateReport(row);
                        if (File.Exists(spath))
                        {
                            string hash = App.GetMD5HashFromFile(spath);
                            // The stored hash is trimmed before comparing; a row whose file hash
                            // already equals it is skipped even though rpt_data is null.
                            if (!hash.Equals(row["hash_code"].ToString().Trim()))
                            {
                                byte[] data = App.ReadBinFileToBytes(spath);
                                try
                                {
                                    if (conn.State == System.Data.ConnectionState.Closed)
                                        conn.Open();
                                    SqlCommand command = new SqlCommand();
                                    command.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                    command.Parameters.Add("@rpt_data", SqlDbType.Image).Value = data;
                                    command.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hash;
                                    command.Parameters.Add("@id", SqlDbType.Int).Value = row["id"].ToString();
                                    command.Connection = conn;
                                    command.ExecuteNonQuery();
                                }
                                catch (System.Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                    conn.Close();
                }
             }
        }
        void btnGetReport_Click(object sender, RoutedEventArgs e)
        {
            FrmGetdmbc oFrm = new FrmGetdmbc();
            oFrm.ShowDialog();
        }
        /// <summary>
        /// Order matters: the table is reloaded, the tree rebuilt from it, then the view filter set
        /// to 1=0 so the grid shows nothing until a folder is selected; selecting the root then
        /// sets the filter through treeViewMenu_SelectedItemChanged.
        /// </summary>
        void Refresh()
        {
            try
            {
                SetConnectInfo();
                InitTreeView();

                App.tbFile.DefaultView.RowFilter = "1=0";
                grFile.DataSource = App.tbFile.DefaultView;

                if(treeViewFolder.Items.Count > 0)
                    (treeViewFolder.Items[0] as TreeViewItem).IsSelected = true;

                GrdDataSource.DataSource = App.tbConnection.DefaultView;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        /// <summary>
        /// Opens FrmPath without blocking, for the selected folder's path.
        /// </summary>
        private void btnSynchro_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewFolder.SelectedItem != null)
            {
                FrmPath frm = new FrmPath((treeViewFolder.SelectedItem as TreeViewItem).Tag.ToString());
                frm.Show();
            }
            else MessageBox.Show("Please choose path!");
        }
        private void btnGenerateReport_Click(object sender, RoutedEventArgs e)
        {
            FrmGenerateReport oFrm = new FrmGenerateReport();
            oFrm.ShowDialog();
        }
        private void btnUpdateLanguageDictionary_Click(object sender, RoutedEventArgs e)
        {
            FrmUpdateLanguageDictionary oFrm = new FrmUpdateLanguageDictionary();
            oFrm.ShowDialog();
        }
        /// <summary>
        /// Writes each connection row as server;database;user;password, joined with a pipe, e.g.
        /// two rows give s1;d1;u1;p1|s2;d2;u2;p2 and an empty table gives an empty string.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            string[] ColleagueArray = new string[App.tbConnection.Rows.Count];
            for (int i = 0; i < App.tbConnection.Rows.Count; i++)
            {
                DataRow row = App.tbConnection.Rows[i];
                ColleagueArray[i] = row["server_name"].ToString() + ";" + row["db_name"].ToString() + ";" + row["user_name"].ToString() + ";" + row["password"].ToString();
            }
            // The key is opened for writing and created if absent; if creation gives null, nothing
            // is saved.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Fast\ManageFile", true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(@"Software\Fast\ManageFile", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key == null) return;
            }
            key.SetValue("lstDataSource", string.Join("|", ColleagueArray), RegistryValueKind.String);
            key.Close();
        }
    }
}
