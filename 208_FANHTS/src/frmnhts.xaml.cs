/*
 * Provides a WPF window that adds, edits, views or copies one group record, keyed by the pair
 * loai_nh and ma_nh. Most of its state comes from StartUp's static members: the action task, the
 * table names, and the ';'-separated key columns and values. On Loaded, the row is fetched into
 * tempDatatable and bound to gridMain, with a blank row added for Add. OK runs validateInput and
 * then saveItem, which either updates the row by its old key (Edit) or inserts it. It then leaves
 * the saved table in StartUp.LastEditTable for the caller, while Cancel and Escape clear that
 * table.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;
using System.Data.SqlClient;
using System.Data;
using SmErrorLib;

namespace FANHTS
{
    /// <summary>
    /// Interaction logic for frmnhts.xaml
    /// </summary>
    public partial class FrmNhTs : FormList
    {
        #region Variables
        /// <summary>
        /// Resource object from the XAML named "IsInEditMode"; EnableEditMode only flips its
        /// IsEditMode flag, which the XAML can bind to.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Both arrays are replaced on load by splitting StartUp's ';'-separated key strings. Index
        /// 0 is loai_nh and index 1 is ma_nh, so a key value of "2;ABC" gives "2" and "ABC".
        /// </summary>
        string[] OldKeyValue = new string[2];
        string[] OldKeyCol = new string[2];
        /// <summary>
        /// Key as loaded, used by validateInput to skip the duplicate query when an Edit keeps it;
        /// Add leaves both empty.
        /// </summary>
        string strOldLoai_nh = string.Empty, strOldMa_nh = string.Empty;
        /// <summary>
        /// The table the form binds to; saveItem stamps and saves Rows[0] of it.
        /// </summary>
        DataTable tempDatatable = new DataTable();
        /// <summary>
        /// A copy of the row as loaded for Edit. saveItem uses it as the old-key row and skips
        /// the database update when it stays null.
        /// </summary>
        DataTable OldRow = null;
        public bool isExists = false;
        #endregion
        #region boi
        public FrmNhTs()
            : base()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            this.Loaded += new RoutedEventHandler(FrmNhts_Loaded);
            // FindResource throws when the key is absent, so the XAML must define "IsInEditMode".
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            LorlaNor.SysFunc.LoadIcon(this);
            // In View mode the confirm bar shows a single button.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                ConfirmGV.ButtonType = 1; // was ButtonTypes.OneButtons (one button)
        }
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion
        #region Action
        private void FrmNhts_Loaded(object sender, RoutedEventArgs e)
        {
            // The columns of StartUp.SqlTableName give each text box a MaxLength equal to the
            // column width, so typing stops at the limit.
            DataTable tblFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.SqlTableName);

            txtma_nh.MaxLength = LordeVik.ListFunc.GetLengthColumn(tblFieldList, "ma_nh");
            txtten_nh.MaxLength = LordeVik.ListFunc.GetLengthColumn(tblFieldList, "ten_nh");
            txtten_nh2.MaxLength = LordeVik.ListFunc.GetLengthColumn(tblFieldList, "ten_nh2");

            DisplayLanguage = StartupBase.M_LAN;
            // Set before the switch, because every case except Add reads OldKeyValue[0] and
            // OldKeyValue[1].
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        // Add adds a blank row to the table returned by GetRow, for the form to
                        // bind to.
                        DataRow mRow = tempDatatable.NewRow();                      
                        tempDatatable.Rows.Add(mRow);
                        txtloai_nh.IsReadOnly = false;
                    }
                    catch (System.Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        if (tempDatatable.Rows.Count > 0)
                        {
                            // The copy is taken before any edit reaches the bound row, so OldRow
                            // keeps the original key for the update's match; with no row fetched
                            // it stays null and nothing is updated.
                            OldRow = tempDatatable.Copy();
                        }
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                        // int.Parse throws for a non-numeric loai_nh, which the catch logs. When
                        // the check returns true, both key boxes are locked and only the name can
                        // change; otherwise the key stays editable.
                        if (StartUp.CheckExistsMaNhTs(int.Parse(OldKeyValue[0]), OldKeyValue[1]))
                        {
                            txtloai_nh.IsReadOnly = true;
                            txtma_nh.IsReadOnly = true;
                            txtten_nh.Focus();
                        }
                        else
                        {
                            txtloai_nh.Focus();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        // View never saves, so the caller gets no edited table from it.
                        StartUp.LastEditTable = null;
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (System.Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        // Copy binds the fetched source row as is; saveItem later inserts it as a
                        // new record, and validateInput still checks its key for duplicates.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (System.Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                default:
                    break;
            }
            // Every branch binds here, even when GetRow failed and tempDatatable still holds the
            // previous (initially empty) table.
            gridMain.DataContext = tempDatatable;
            // Only Add and Copy get here. The default loai_nh and the focus are queued at
            // Background priority, so they run after the new DataContext's bindings have been
            // applied.
            if(StartUp.currActionTask != SmDefine.ActionTask.View && StartUp.currActionTask != SmDefine.ActionTask.Edit)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                { 
                    // StartUp.loai_nh pre-fills the group type; the user can still overwrite it
                    // before saving.
                    txtloai_nh.Text = StartUp.loai_nh;
                    txtma_nh.Focus();
                }));
            }
        }
        
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure. Each failure shows a
        /// message, focuses the field at fault and returns false. Only a full pass returns true.
        /// </summary>
        public bool validateInput()
        {

            DataTable tblFieldList = null;
            tblFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);

            // Accepts digits only, so "12" passes while "-1", "1 2" and "1a" fail. Because this
            // check comes first, the int.Parse calls further down only fail on overflow.
            string sPatternNumeric = "^\\d+$";
            System.Text.RegularExpressions.Regex regNumeric = new System.Text.RegularExpressions.Regex(sPatternNumeric);

            if (txtloai_nh.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(650, StartupBase.SysObj, "Loại nhóm không được rỗng!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.Focus();
                return false;
            }
            else if (!regNumeric.IsMatch(txtloai_nh.Text.Trim().ToString()))
            {
                ExMessageBox.Show(655, StartupBase.SysObj, "Loại nhóm phải là số!"
                    , "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.Focus();
                return false;
            }
            else if (txtma_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(660, StartupBase.SysObj, "Mã nhóm không được rỗng!"
                    , "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }

            else if (txtten_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(665, StartupBase.SysObj, "Tên nhóm không được rỗng!", "Ledger Suite"
                    , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                return false;
            }
            
            // The field list here comes from StartUp.sqlTableView, not from the table used for
            // MaxLength on load. The trimmed text is measured, so spaces at either end don't
            // count.
            int loai_nhLen = LordeVik.ListFunc.GetLengthColumn(tblFieldList, "loai_nh");
            if ((txtloai_nh.Text.Trim()).Length > loai_nhLen)
            {
                // Switches to the first tab, so the field getting focus is visible.
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(670, StartupBase.SysObj, "Chiều dài loại nhóm không được lớn hơn [" 
                    + loai_nhLen + "] ký tự!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.SelectAll();
                txtloai_nh.Focus();
                return false;
            }
            
            int ma_nhLen = LordeVik.ListFunc.GetLengthColumn(tblFieldList, "ma_nh");
            if ((txtma_nh.Text.Trim()).Length > ma_nhLen)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(675, StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" + ma_nhLen 
                    + "] ký tự!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }

            // Returns the characters in the code that aren't allowed, or "" when there are none.
            string Unamecode = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_nh.Text.Trim());
            if (Unamecode != "")
            {
                ExMessageBox.Show(680, StartupBase.SysObj, "Mã không được chứa các ký tự [" + Unamecode + "]!"
                    , "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                txtma_nh.SelectAll();
                return false;
            }
            if (StartUp.currActionTask == SmDefine.ActionTask.Add 
                || StartUp.currActionTask == SmDefine.ActionTask.Copy || StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                try
                {
                    // In Edit, an unchanged key is the row's own, so the duplicate lookup is
                    // skipped. A changed key, Add and Copy all run the query.
                    if (txtloai_nh.Text.Trim().ToString() == strOldLoai_nh.Trim() && txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim())
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                        {
                            return true;
                        }
                    // The table name is concatenated into the SQL text, while both key values go
                    // in as parameters.
                    SqlCommand cmd = new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
                    // A digit string too large for an int, such as "99999999999", passes the regex
                    // but throws OverflowException here; the catch then logs it and returns false.
                    cmd.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(txtloai_nh.Text.Trim().ToString());
                    cmd.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();
                    DataTable tbl = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                    // Any row with the same loai_nh and ma_nh blocks the save.
                    if (tbl.Rows.Count > 0)
                    {
                        ExMessageBox.Show(685, StartupBase.SysObj, "Mã đã có hoặc lòng nhau!", "Ledger Suite"
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtloai_nh.Focus();
                        return false;
                    }
                }
                catch (System.Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Luu
        /// <summary>
        /// Does nothing in View. Otherwise it stamps date, time, user_id and user_name on Rows[0]
        /// and writes it. It expects validateInput to have passed and Loaded to have filled
        /// tempDatatable.
        /// </summary>
        public void saveItem()
        {
            // Cleared first, so LastEditTable holds a table only after an insert or update
            // finishes; View leaves it null.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            { }

            else
            {
                // The search column is filled only when the table has one, through the shared
                // SetStrSearch helper.
                if (tempDatatable.Columns.Contains("search"))
                    LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
                // Reads the first row of the session's UserInfo; int.Parse throws if user_id isn't
                // numeric.
                int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

                string user_name = (StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()).Trim();

                if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                {
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField<int>("user_id", user_id);
                    tempDatatable.Rows[0].SetField<string>("user_name", user_name);

                    // The old key row is matched against StartUp.SqlTableKey, so a changed loai_nh
                    // or ma_nh still updates the original record.
                    if (OldRow != null)
                    {
                        LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey
                           , OldRow.Rows[0], tempDatatable.Rows[0], StartupBase.SysObj);
                    }

                    // Set even when OldRow was null and no update ran.
                    StartUp.LastEditTable = tempDatatable;
                }
                else
                {
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField<int>("user_id", user_id);
                    tempDatatable.Rows[0].SetField<string>("user_name", user_name);

                    // The insert also stamps the fields ending in 0 with the same values; Edit
                    // leaves them as they were loaded.
                    tempDatatable.Rows[0]["date0"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time0", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField<int>("user_id0", user_id);
                    tempDatatable.Rows[0].SetField<string>("user_name0", user_name);

                    // An insert is used for both Add and Copy.
                    LordeVik.ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], StartupBase.SysObj);
                    StartUp.LastEditTable = tempDatatable;
                }
            }
        }
        /// <summary>
        /// Saves only after validation passes, and then closes; on failure the window stays open
        /// with the bad field focused.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (validateInput())
            {
                saveItem();
                // Resets the shared action task, so a later window doesn't see the finished
                // action.
                StartUp.currActionTask = SmDefine.ActionTask.None;
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clears the result, so the caller finds no saved table after Cancel.
            StartUp.LastEditTable = null;
            this.Close();
        }
        #endregion

        /// <summary>
        /// Trims the code on entry and upper-cases it on exit, so "  abc" is stored as "ABC".
        /// </summary>
        private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_nh.Text = txtma_nh.Text.Trim().ToString();
        }

        private void txtma_nh_LostFocus(object sender, RoutedEventArgs e)
        {
            txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare Escape acts as Cancel; Escape with Shift, Ctrl or Alt held does nothing
            // here.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    this.Close();
                }
            }
        }
    }
}
