/*
 * Runs the edit dialog for one group record, with its kind (loai_nh), code (ma_nh) and names, in
 * Add, Edit, Copy or View mode as given by StartUp.currActionTask. On load it fetches the row
 * through StartUp.GetRow, prepares it for the mode and binds it to gridMain. OK calls
 * validateInput and then saveItem, which stamps the row with audit fields and inserts it or
 * updates it by key. The saved row is handed back through StartUp.LastEditRow, while Cancel and
 * Escape clear StartUp.LastEditTable. The old key values kept at load let Edit skip the duplicate
 * check when the code is unchanged.
 */
using System;
using System.Data;
using System.Windows.Threading;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Innhlot
{
    public partial class FrmNhlot
    {
        #region Value

        /// <summary>
        /// Current record's key values split on ';'; index 0 is read as the kind and index 1 as the
        /// code.
        /// </summary>
        private string[] OldKeyValue = new string[2];
        private string[] OldKeyCol = new string[2];
        /// <summary>
        /// Kind and code before editing, filled only for Edit and Copy; Add leaves them empty.
        /// </summary>
        private string strOldLoai_nh = string.Empty;
        private string strOldMa_nh = string.Empty;
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded in Edit mode; saveItem passes its first row as the old
        /// values to the keyed update.
        /// </summary>
        private DataTable OldRow = null;
        private EditModeBindingObject FormInEditMode;
        #endregion

        public FrmNhlot()
        {
            InitializeComponent();
            Loaded += FrmNhlot_Loaded;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // IsCancel starts true for every mode except View and is cleared only after a
            // successful OK.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 0; // was ButtonTypes.Delete (OK + Cancel)
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void FrmNhlot_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each text box's MaxLength comes from the column length in the table's field list, so
            // input stops at the database width.
            DataTable lsfTable = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.SqlTableName);
            txtma_nh.MaxLength = ListFunc.GetLengthColumn(lsfTable, "ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(lsfTable, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(lsfTable, "ten_nh2");
            DisplayLanguage = JalroTra.StartupBase.M_LAN;
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // A fresh row is added carrying only the current kind; the other columns
                        // keep the defaults of the table schema.
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        DataRow rowNew = newDataTable.NewRow();
                        rowNew["loai_nh"] = StartUp.loai_nh;
                        newDataTable.Rows.Add(rowNew);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // The copy is taken before binding, so edits made through the grid
                            // change only newDataTable and leave the old key intact for the
                            // update.
                            OldRow = newDataTable.Copy();
                        }
                        strOldLoai_nh = OldKeyValue[0];
                        // Trimmed so that a fixed-width char key compares equal to the trimmed
                        // text in validateInput, e.g. "AB  " becomes "AB".
                        strOldMa_nh = OldKeyValue[1].Trim();
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // A view leaves no edited row behind.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        ConfirmGV.ButtonType = 0; // was ButtonTypes.Delete (OK + Cancel)
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        // Copy keeps the source row's other values but blanks the code, so the
                        // user must enter a new one, and the duplicate check then applies.
                        newDataTable.Rows[0]["loai_nh"] = StartUp.loai_nh;
                        newDataTable.Rows[0]["ma_nh"] = string.Empty;
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1].Trim();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Runs after every branch and reads Rows[0], so it relies on GetRow (or the Add
            // branch) having left at least one row.
            newDataTable.Rows[0]["ma_nh"] = newDataTable.Rows[0]["ma_nh"].ToString().Trim();
            gridMain.DataContext = newDataTable;
            // Focus is posted at Background priority so it runs after the window has rendered; an
            // immediate Focus call during Loaded may not take effect.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    if (StartUp.currActionTask != ActionTask.View)
                        txtma_nh.Focus();
                    else
                        ConfirmGV.pnlButton.btnOk.Focus();
                }));
        }
        
        public bool validateInput()
        {
          DataTable lfsTabe=null;
            // Lengths here come from the view's field list (sqlTableView), whereas Loaded used the
            // table's list.
            lfsTabe = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableView);
            string pattern = @"^\d+$";
            Regex regex = new Regex(pattern);
            
                if (txtma_nh.Text.Trim().ToString() == string.Empty)
                {
                    // Each failed check shows a numbered message, moves focus to the offending box
                    // and returns false, so the first failing rule wins.
                    ExMessageBox.Show(1665, JalroTra.StartupBase.SysObj, "Mã nhóm không được rỗng!", "Ledger Suite 11 .NET",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    txtma_nh.Focus();
                    return false;
                }
                if (txtten_nh.Text.Trim().ToString() == string.Empty)
                {
                    ExMessageBox.Show(1670, JalroTra.StartupBase.SysObj, "Tên nhóm không được rỗng!", "Ledger Suite 11 .NET",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    txtten_nh.Focus();
                    return false;
                }
                int maxmaLoai = ListFunc.GetLengthColumn(lfsTabe, "loai_nh");
                int maxLengtham_vatTu = ListFunc.GetLengthColumn(lfsTabe, "ma_nh");
                // The text is trimmed first, so surrounding spaces never count toward the limit.
                if (txtma_nh.Text.Trim().Length > maxLengtham_vatTu)
                {

                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1680, JalroTra.StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" +
                                                 maxLengtham_vatTu + "] ký tự!", "Xac nhan nhap lieu",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtma_nh.SelectAll();
                    txtma_nh.Focus();
                    return false;
                }

                if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy ||
                        (StartUp.currActionTask == ActionTask.Edit))
                {
                    try
                    {
                        // In Edit an unchanged code is accepted without a query, which keeps the
                        // record from matching itself as a duplicate.
                        if (txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim().ToString() && StartUp.currActionTask == ActionTask.Edit) { return true; }
                        SqlCommand _select = new SqlCommand(@"Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");

                        // The kind comes from StartUp.loai_nh rather than the bound row; a
                        // non-numeric value makes int.Parse throw, and the catch below turns that
                        // into false.
                        _select.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(StartUp.loai_nh);
                        _select.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();

                        DataTable dt = JalroTra.StartupBase.SysObj.ExcuteReader(_select).Tables[0];
                        // Any row with the same code and kind rejects the input, in Add, Copy, or
                        // an Edit that changed the code.
                        if (dt.Rows.Count > 0)
                        {
                            ExMessageBox.Show(1685, JalroTra.StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Ledger Suite 11 .NET",
                                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            txtten_nh.Focus();
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Query or parse errors are logged and block the save, so the caller never
                        // writes after a failed check.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                        return false;
                    }
                }
            
            return true;
        }


        public void saveItem()
        {
            // This is cleared first, so a view or an exception before the write leaves no stale
            // row for the caller.
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // AcceptChanges runs before the audit stamps, committing the edits made through the
            // binding into the row that is then passed to the insert or update helper.
            newDataTable.AcceptChanges();
            var idUser = Convert.ToInt32(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            var userName = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // The search column is filled only when the table has one.
            if (newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.SqlTableName, ref newDataTable);
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                // Edit refreshes only the last-change stamp; time is 24-hour text, e.g. 14:05:09.
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = idUser;
                newDataTable.Rows[0]["user_name"] = userName;
                // The update finds the record by the old key values, so a changed code still
                // updates the original record.
                if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = idUser;
                newDataTable.Rows[0]["user_name"] = userName;
                // Add and Copy also set the creation stamps (the columns ending in 0) to the same
                // moment and user.
                newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = idUser;
                newDataTable.Rows[0]["user_name0"] = userName;
                ListFunc.inserRowInDataBase(StartUp.SqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }

            // The saved row is exposed to the caller; Select() with no filter returns the table's
            // rows, and this is the only one being edited.
            StartUp.LastEditRow = newDataTable.Select()[0];

        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (validateInput())
            {
                saveItem();
                // The mode is reset to None only after a successful save, and Close then runs with
                // IsCancel false.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel clears LastEditTable, not LastEditRow.
            StartUp.LastEditTable = null;
            Close();
        }

        private void txtma_nh_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The code is upper-cased when the box loses focus, so the value checked and saved is
            // normally upper-case.
            txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape with no modifier keys acts like Cancel; with Shift or Ctrl held it does
            // nothing.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.Escape)
            { StartUp.LastEditTable = null; Close(); }
        }

    }
}
