/*
 * Provides the add, edit, copy and view dialog for one record of the table named by
 * StartUp.sqlTableName, whose key is typed in txtma_loai. On load it fetches a one-row DataTable
 * through StartUp.GetRow. In Add or Copy mode it assigns a generated key when DmdmInfo configures
 * numbering for that table, then binds the table to gridMain. OK runs CheckValid, then
 * saveCustomer inserts or updates the row, stamps the audit columns and publishes the table in
 * StartUp.LastEditTable. The shared StartUp.currActionTask drives every branch. It is reset to
 * None only after a successful save, so FormList_Closed rolls back the reserved code on any other
 * close.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using DalnoLio;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using Sql = DalnoLio.Sql;
using SmErrorLib;
using LorlaNor;
using SysLib;
using System.Data.SqlClient;
using SmDefine;
using System;

namespace FAPLTS
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// The single row being edited; it is the DataContext of gridMain, so the bound controls
        /// read and write its columns.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Resource object whose IsEditMode flag EnableEditMode sets.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Copy of the table taken in Edit mode before any change; CheckValid compares its key and
        /// saveCustomer passes it as the original row.
        /// </summary>
        DataTable OldRow = null;

        public newForm()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // The dialog counts as cancelled until OnOk clears the flag; View is the exception,
            // because no save can happen in it.
            this.IsCancel = StartUp.currActionTask != ActionTask.View;

            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        /// <summary>
        /// Caps each text box at the column length read from the table's field list, so typed
        /// values fit the database columns.
        /// </summary>
        private void LoadForm()
        {
            DataTable tblHT = ListFunc.GetSqlTableFieldList(DalnoLio.StartupBase.SysObj, StartUp.sqlTableName);
            txtma_loai.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_loai");
            txtten_loai.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_loai");
            txtten_loai2.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_loai2");

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key text box is found by name, txt plus the key column, so the same lookup works
            // for any key column name; when nothing matches, the focus step is skipped.
            TextBox txtTNgr_Gui = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            if (txtTNgr_Gui != null)
            {
                txtTNgr_Gui.SelectAll();
                txtTNgr_Gui.Focus();
            }

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    {
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                            DataRow data = newDataTable.NewRow();
                            // Numbering applies only when DmdmInfo lists this table with
                            // increase_type 1 or 2. With type 2 and a current key, IncreaseCode
                            // derives the next code from that key.
                            if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    var valueNew = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    // An incremented code that would not fit the key box is
                                    // dropped, e.g. an 11-character result against a MaxLength of
                                    // 10.
                                    if (!string.IsNullOrEmpty(valueNew) && valueNew.Length <= txtma_loai.MaxLength) data[StartUp.SqlTableKey] = valueNew;
                                }
                                // A new row's key is DBNull, whose ToString is empty, so
                                // GetNewMadm supplies a code whenever no incremented code was
                                // accepted, including every type 1 case.
                                if (string.IsNullOrEmpty(data[StartUp.SqlTableKey].ToString().Trim())) data[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                            }
                            newDataTable.Rows.Add(data);
                        }
                        catch (Exception oe)
                        {
                            ErrorLog.CatchMessage(oe);
                        }
                        break;
                    }
                case ActionTask.Edit:
                    {
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                            // OldRow is set only if the record was found; otherwise it stays null
                            // and saveCustomer skips the update.
                            if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();

                            // CheckDeleteListId decides whether the key may still be changed. A
                            // positive result leaves the key box editable and focused; zero or
                            // less makes it read-only and moves focus to the box named txt plus
                            // SqlTableObjectName.
                            SqlCommand sqlCheckDelete = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                            sqlCheckDelete.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            sqlCheckDelete.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                            int rt = (int)Sql.ExcuteScalar(sqlCheckDelete);

                            if (rt > 0)
                            {
                                txtTNgr_Gui.SelectAll();
                                txtTNgr_Gui.Focus();
                            }
                            else
                            {
                                txtTNgr_Gui.IsReadOnly = true;
                                TextBox txtMaBp = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                                txtMaBp.SelectAll();
                                txtMaBp.Focus();
                            }
                        }
                        catch (Exception oe)
                        {
                            ErrorLog.CatchMessage(oe);
                        }
                        break;
                    }
                case ActionTask.View:
                    {
                        try
                        {
                            StartUp.LastEditTable = null;
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                            ConfirmGV.ButtonType = 1;
                        }
                        catch (Exception oe)
                        {
                            ErrorLog.CatchMessage(oe);
                        }
                        break;
                    }
                case ActionTask.Copy:
                    {
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                            // The copied row starts with the source record's key, so GetNewMadm
                            // runs only if that key is blank. If IncreaseCode gives nothing
                            // usable, the source key stays and is left for CheckValid's duplicate
                            // test.
                            if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    var valueNew = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(valueNew) && valueNew.Length <= txtma_loai.MaxLength) newDataTable.Rows[0][StartUp.SqlTableKey] = valueNew;
                                }
                                if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())) newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                            }
                        }
                        catch (Exception oe)
                        {
                            ErrorLog.CatchMessage(oe);
                        }
                        break;
                    }
            }

            this.gridMain.DataContext = newDataTable;
            // Deferred at Background priority so it runs after higher-priority queued work such as
            // data binding. Each lookup is initialised, then its lost-focus handler is called
            // directly with nulls to fill the name label from the bound value; the handlers ignore
            // their arguments.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtnh_ts.SearchInit();
                txtnh_ts_PreviewLostFocus(null, null);
                this.txttk_ts.SearchInit();
                txttk_ts_PreviewLostFocus(null, null);
                this.txttk_kh.SearchInit();
                txttk_kh_PreviewLostFocus(null, null);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Writes the row to the database and hands the result to StartUp; it must run only after
        /// CheckValid has passed.
        /// </summary>
        private void saveCustomer()
        {
            // Cleared first so that, if the save throws partway, LastEditTable stays null instead
            // of holding an unsaved table.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            newDataTable.AcceptChanges();
            // The current user comes from the first row of UserInfo; int.Parse throws if user_id
            // is not numeric.
            int userId = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // The search column is rebuilt from the current values only when the table has one.
            if (newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);

            if (StartUp.currActionTask == ActionTask.Edit)
            {
                // date holds the full DateTime, while time holds a 24-hour string such as
                // 14:05:09.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                // The update is made by key, with OldRow's first row passed as the original values
                // next to the edited row.
                if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                // New and copied rows also get the creation columns, the ones ending in 0, with
                // the same time and user as the modification columns.
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);
            }

            // Set only after the write succeeds; View, cancel and Escape leave it null.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, which switches to the first
        /// tab, shows a numbered message and focuses the offending field.
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_loai.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(815, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_loai.Focus();
                return false;
            }

            // CheckInValidCode returns the disallowed characters found in the code, and an empty
            // string when there are none.
            string strMaLon = SysFunc.CheckInValidCode(StartUp.SysObj, txtma_loai.Text.Trim());
            if (strMaLon != "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(820, "Mã không được chứa các ký tự [" + strMaLon + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_loai.SelectAll();
                txtma_loai.Focus();
                return false;
            }

            try
            {
                // Add and Copy always test for duplicates. Edit tests only when the key changed,
                // e.g. editing TS01 and keeping TS01 skips the test, since the record's own key
                // already exists.
                bool checkAdd = true;
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    checkAdd = false;
                    if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()) checkAdd = true;
                }

                SqlCommand sqlCheckExist = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                sqlCheckExist.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                sqlCheckExist.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_loai.Text.Trim();
                // The existence query runs even when checkAdd is false, but its result then blocks
                // nothing.
                int result = (int)Sql.ExcuteScalar(sqlCheckExist);

                if (result > 0 && checkAdd)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(825, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_loai.SelectAll();
                    txtma_loai.Focus();
                    return false;
                }

                if (checkAdd)
                {
                    string valueOld = "";
                    if (StartUp.currActionTask == ActionTask.Edit) valueOld = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                    // Also rejects a code that nests with existing ones; in Edit mode the old key
                    // is passed so the record is not compared with itself.
                    if (SysFunc.CheckStringContain(StartUp.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_loai.Text.Trim(), valueOld))
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(830, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtma_loai.SelectAll();
                        txtma_loai.Focus();
                        return false;
                    }
                }
            }
            catch (Exception oe)
            {
                // Any database or lookup error fails validation after being logged, so nothing is
                // saved.
                ErrorLog.CatchMessage(oe);
                return false;
            }

            if (txtten_loai.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(835, "Chưa vào tên [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_loai.Focus();
                return false;
            }

            // The three lookup fields are required, and each uses its own SetFocus.
            if (txtnh_ts.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(846, "Chưa vào nhóm tài sản!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtnh_ts.SetFocus();
                return false;
            }

            if (txttk_ts.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(847, "Chưa vào tài khoản tài sản!", MessageBoxButton.OK, MessageBoxImage.Information);
                txttk_ts.SetFocus();
                return false;
            }

            if (txttk_kh.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(848, "Chưa vào tài khoản khấu hao!", MessageBoxButton.OK, MessageBoxImage.Information);
                txttk_kh.SetFocus();
                return false;
            }

            return true;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View mode OK just closes. Otherwise nothing happens until CheckValid passes, so an
        /// invalid form stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else if (CheckValid())
            {
                saveCustomer();
                // Reset before Close so that FormList_Closed sees None and does not roll back the
                // code that was just saved.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                Close();
            }
        }

        /// <summary>
        /// Any close while a task is still set rolls back the reserved code. This includes View
        /// mode, since OK does not reset the task there.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);

            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Rolls back the reserved code and clears the published table, so StartUp receives no
        /// result from a cancelled dialog.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release anywhere in the form, keeping the key free of surrounding
            // spaces.
            txtma_loai.Text = txtma_loai.Text.Trim();

            // Escape with no modifier closes without saving; the task is still set, so
            // FormList_Closed rolls back the reserved code.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtma_loai_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_loai.Text = txtma_loai.Text.Trim();
            this.txtma_loai.SelectAll();
        }

        /// <summary>
        /// Shows the selected group's name in the column matching the language flag IsVie; with no
        /// selection the label is cleared.
        /// </summary>
        private void txtnh_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtnh_ts.RowResult == null) tblten_nh_ts.Text = "";
            else tblten_nh_ts.Text = txtnh_ts.RowResult[IsVie ? "ten_nh_ts" : "ten_nh_ts2"].ToString();
        }

        private void txttk_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txttk_ts.RowResult == null) tblten_tk_ts.Text = "";
            else tblten_tk_ts.Text = txttk_ts.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txttk_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txttk_kh.RowResult == null) tblten_tk_kh.Text = "";
            else tblten_tk_kh.Text = txttk_kh.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
        }
    }
}
