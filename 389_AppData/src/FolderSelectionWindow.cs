/*
 * Shows the subfolders of a patch master folder as a checkable list and reports which ones the
 * user kept selected. When the window loads, a background thread reads a master list and remembers
 * its patch directory number. It then lists and sorts the subfolders and checks the first folder's
 * file list against the stored master version. Finally it hands the results to the UI thread,
 * which fills the shared table. The row-level check boxes, the select-all box and Ctrl+E all edit
 * that same table, and callers read it afterwards through GetItemTable.
 */
namespace App.Data {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xml;

    public partial class FolderSelectionWindow : Window {

        /// <summary>
        /// Backs the list view through its DefaultView. Every UI handler reads or writes it, and
        /// the loader fills it on the UI thread.
        /// </summary>
        private DataTable itemTable = new DataTable();
        
        /// <summary>
        /// Builds the five columns in the order Selected, Dir Name, File Name, Message, Flag.
        /// ProcessFolders adds rows positionally in that same order, so both must change together.
        /// </summary>
        public FolderSelectionWindow() {
            this.InitializeComponent();
            DataColumn selectedColumn = this.itemTable.Columns.Add(((string)("Selected")), typeof(bool));
            DataColumn dirNameColumn = this.itemTable.Columns.Add(((string)("Dir Name")), typeof(string));
            DataColumn fileNameColumn = this.itemTable.Columns.Add(((string)("File Name")), typeof(string));
            DataColumn messageColumn = this.itemTable.Columns.Add(((string)("Message")), typeof(string));
            DataColumn flagColumn = this.itemTable.Columns.Add(((string)("Flag")), typeof(bool));
            this.FolderList.ItemsSource = this.itemTable.DefaultView;
        }
        /// <summary>
        /// Setting DialogResult ends a ShowDialog call with true, after which the caller reads the
        /// table.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = ((bool?)(true));
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = ((bool?)(false));
        }
        /// <summary>
        /// Returns the table itself, so the caller sees the user's final check box and Flag values.
        /// </summary>
        public DataTable GetItemTable() {
            return this.itemTable;
        }
        /// <summary>
        /// Loading runs off the UI thread. The parameter passed to LoadFolders is null because
        /// Start is called without an argument.
        /// </summary>
        private void WinVer_Loaded(object sender, RoutedEventArgs e) {
            Thread loadThread = new Thread(new ParameterizedThreadStart(this.LoadFolders));
            loadThread.Start();
        }
        /// <summary>
        /// Applies the select-all box to every row. Both an unchecked and an indeterminate (null)
        /// state clear the Selected column.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            CheckBox checkBox = ((CheckBox)(sender));
            foreach(DataRowView row in this.itemTable.DefaultView) {
                row["Selected"] = ((bool)((checkBox.IsChecked.GetValueOrDefault() == true && checkBox.IsChecked.HasValue)));
            }
        }
        private void SetStatus(string message) {
            this.StatusText.Text = message;
        }
        /// <summary>
        /// Derives the three-state select-all value from the rows. For rows true,true,false,
        /// allSelected ends false and anySelected true, so the box becomes indeterminate (null). An
        /// empty view leaves allSelected true, which checks the box.
        /// </summary>
        private void UpdateSelectAllState() {
            System.Nullable<bool> allSelected = true;
            System.Nullable<bool> anySelected = false;
            foreach(DataRowView row in this.itemTable.DefaultView) {
                allSelected = ((bool?)(((bool)((bool?)(row["Selected"])))) & allSelected);
                anySelected = ((bool?)(((bool)((bool?)(row["Selected"])))) | anySelected);
            }
            if (allSelected.GetValueOrDefault() == true
                        && allSelected.HasValue) {
                this.SelectAllCheckBox.IsChecked = ((bool?)(true));
                return;
            }
            if (!(anySelected.GetValueOrDefault() == true
                        && anySelected.HasValue)) {
                this.SelectAllCheckBox.IsChecked = ((bool)(false));
                return;
            }
            this.SelectAllCheckBox.IsChecked = ((bool?)(default(bool?)));
        }
        /// <summary>
        /// Deferred at Background priority so it runs after higher-priority dispatcher work, such
        /// as binding updates, has reached the row values.
        /// </summary>
        private void chkItem_Checked(object sender, RoutedEventArgs e) {
            Dispatcher dispatcher = this.Dispatcher;
            dispatcher.BeginInvoke(new Action(this.UpdateSelectAllState), DispatcherPriority.Background);
        }
        /// <summary>
        /// Only Ctrl alone plus E sets Flag on every row. Ctrl+Shift+E does not match because
        /// Modifiers must equal Control exactly.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if ((((ModifierKeys)(Keyboard.Modifiers)) == ModifierKeys.Control)) {
                Key pressedKey = ((Key)(e.Key));
                if ((Key.E == pressedKey)) {
                    foreach(DataRowView row in this.itemTable.DefaultView) {
                        row["Flag"] = ((bool)(true));
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on the loader thread, so any change to the window is queued through the Dispatcher.
        /// </summary>
        private void LoadFolders(object state) {
            DataSet masterList;
            try {
                masterList = DatabaseHelper.QueryDataSet("\\\\dornerix02\\data\\ITProd\\PatchDeploy\\MasterFileList.xml");
            }
            catch (System.Exception) {
                // If the master list cannot be read, the app shows an error and shuts down instead
                // of opening an empty list.
                Dispatcher dispatcher = this.Dispatcher;
                DispatcherOperation errorOperation = dispatcher.BeginInvoke(new Action(() => {
                    MessageBoxResult result = MessageBox.Show("Version file is corrupt or not available", "Error");
                    Application.Current.Shutdown();
                }), DispatcherPriority.Background);
                return;
            }
            try {
                LoadContext memberData = new LoadContext();
                memberData.Owner = this;
                // An empty FolderName sorts before every padded folder name, so with no master
                // rows every folder counts as newer in ProcessFolders.
                memberData.FolderName = "";
                if ((Convert.ToInt32(masterList.Tables[0].Rows.Count) > 0)) {
                    memberData.FolderName = masterList.Tables[0].Rows[0]["PatchDir"].ToString();
                    // Stores the full PatchDir text under "Dir Name". CheckMasterVersion reads it
                    // back through RegistryWriter.ReadValue.
                    RegistryWriter.WriteValue("Dir Name", memberData.FolderName);
                    Dispatcher statusDispatcher = this.Dispatcher;
                    statusDispatcher.BeginInvoke(new Action<string>(this.SetStatus), DispatcherPriority.Background, new object[] {
                                memberData.FolderName});
                    string[] dirsplit = memberData.FolderName.Split('.');
                    // Keeps only the last dot-separated part, padded to five digits: "a.b.42"
                    // becomes "00042", which matches the padded folder names compared in
                    // ProcessFolders.
                    memberData.FolderName = dirsplit[(dirsplit.Length - 1)].PadLeft(5, '0');
                }
                DirectoryInfo di = new DirectoryInfo(Path.Combine(RegistryWriter.PatchMasterFolder, (@"PatchMaster")));
                // Padding makes numeric names sort by value, so "7" ("00007") comes before "12"
                // ("00012"). Names of five or more characters are left as they are.
                memberData.Folders = di.GetDirectories("*", SearchOption.TopDirectoryOnly).OrderBy(folder => folder.Name.ToString().PadLeft(5, '0')).ToArray();
                if ((memberData.Folders.Length > 0)) {
                    // Only the first folder in sorted order has its file list checked against the
                    // stored master.
                    this.CheckMasterVersion(Path.Combine(memberData.Folders[0].FullName, "Required_Files\\File_List.xml"));
                }
                Dispatcher uiDispatcher = this.Dispatcher;
                DispatcherOperation processOperation = uiDispatcher.BeginInvoke(new Action(memberData.ProcessFolders), DispatcherPriority.Background, new object[] {
                            });
            }
            catch (System.Exception) {
            }
        }
        /// <summary>
        /// When the paths and five-character prefixes match, the numeric suffixes after index 6 are
        /// compared. For example, a local suffix of 8 accepts a master of 9 but reports a master of
        /// 10. Strings too short for Substring, or missing tables, end in the empty catch without a
        /// message or shutdown. When the function returns early there is no message and no
        /// shutdown.
        /// </summary>
        private void CheckMasterVersion(string fileListPath) {
            string localMaster = RegistryWriter.ReadValue("Dir Name");
            if (!File.Exists(fileListPath)) {
                return;
            }
            DataSet fileList = new DataSet();
            try {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // The file list is parsed with DTDs prohibited and no resolver, so no external
                // entities or documents are loaded.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(fileListPath, readerSettings)) {
                    fileList.ReadXml(reader);
                }
                string localMasterPath = fileList.Tables[0].Rows[0]["MasterPath"].ToString();
                string masterFileVersion = fileList.Tables[0].Rows[0]["MasterDir"].ToString();
                if (string.Equals(localMasterPath, RegistryWriter.PatchMasterPath)
                            && string.Equals(masterFileVersion.Substring(0, 5), localMaster.Substring(0, 5))) {
                    string masterNumberText = masterFileVersion.Substring(6);
                    string localNumberText = localMaster.Substring(6);
                    int masterNumber = 0;
                    int localNumber = 0;
                    // A suffix that does not parse leaves its number at 0.
                    bool masterParsed = int.TryParse(masterNumberText, out masterNumber);
                    bool localParsed = int.TryParse(localNumberText, out localNumber);
                    if ((localNumber + 1) >= masterNumber) {
                        return;
                    }
                    MessageBox.Show(System.String.Format(("Master file is different version than other PCs" +
                                    "\r\nMaster File: {1}\r\nLocal Master: {0}\r\n"), localMaster, masterFileVersion), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else {
                    MessageBoxResult result1 = MessageBox.Show(System.String.Format(("Master file is different version than other PCs" +
                                        (("\r\nMaster File: {2}\r\n" +
                                            ((("Local Master: {3}\r\nLocal Master Path: {0}\r\n" +
                                                        "PatchMaster Path: {1}") + ("\r\n" +
                                                        "Will Continue to Update")))))), localMasterPath, RegistryWriter.PatchMasterPath, masterFileVersion, localMaster), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Reached after either error message, and queues an application shutdown on the UI
                // thread.
                Dispatcher dispatcher = this.Dispatcher;
                dispatcher.BeginInvoke(new Action(() => {
                    Application.Current.Shutdown();
                }), DispatcherPriority.Background, new object[] {
                            });
            }
            catch {
            }
        }
        /// <summary>
        /// Carries the target folder number, the sorted folders and the window from the loader
        /// thread to ProcessFolders on the UI thread.
        /// </summary>
        private sealed class LoadContext {
            public string FolderName;
            public DirectoryInfo[] Folders;
            public FolderSelectionWindow Owner;
            public LoadContext() {
            }
            /// <summary>
            /// Adds one row per folder. A folder whose padded name sorts after FolderName is
            /// preselected with Flag false; otherwise it is unselected with Flag true. For example,
            /// "43" against "00042" is selected. The Message column holds PatchVersion.txt when
            /// that file exists.
            /// </summary>
            public void ProcessFolders() {
                bool flag = true;
                string message, filename;
                bool found;
                foreach (DirectoryInfo folder in Folders) {
                    message = "";
                    filename = "";
                    found = folder.Name.ToString().PadLeft(5, '0')
                                .CompareTo(FolderName) > 0;
                    filename = Path.Combine(folder.FullName, "PatchVersion.txt");
                    if (File.Exists(filename)) {
                        message = ((string)(File.ReadAllText(filename)));
                    }
                    // flag stays true only if every folder is newer, including when there are no
                    // folders. Only then is the select-all box checked here.
                    flag &= found;
                    Owner.itemTable.Rows.Add(new object[] {
                                found, folder.Name, folder.FullName,
                                message, !found});
                }
                if (flag) {
                    Owner.SelectAllCheckBox.IsChecked = ((bool?)(flag));
                }
                Dispatcher ownerDispatcher = Owner.Dispatcher;
                // Queued at Background priority so the list has produced its items before it
                // scrolls to the last row.
                DispatcherOperation scrollOperation = ownerDispatcher.BeginInvoke(new Action(() => {
                    if ((Owner.FolderList.Items.Count > 0)) {
                        Owner.FolderList.ScrollIntoView(Owner.FolderList.Items[(Owner.FolderList.Items.Count - 1)]);
                    }
                }), DispatcherPriority.Background);
            }
        }
    }
}
