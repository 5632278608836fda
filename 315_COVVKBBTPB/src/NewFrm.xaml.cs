/*
 * Dialog for adding, editing or viewing one row of the dmbtpbvv table, opened over a browse grid
 * held in StartUp. The constructor picks the grid record to work on. Form_Loaded fetches that
 * record, or a blank row in add mode, into a one-row DataTable bound to GridMain. The account
 * lookups' LostFocus handlers copy the looked-up names into that row. On OK the input is validated
 * and stt is checked for uniqueness, then the row is inserted or updated by id. The browse grid is
 * then reloaded and reselects the saved row, and IsCancel is cleared before the dialog closes.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data.SqlClient;
using System.Data.OleDb;
using SmReport;
using System.Windows.Threading;

namespace COVVKBBTPB
{
    public partial class NewFrm
    {
        #region Variable
        /// <summary>
        /// Grid record the dialog opens on. It stays null when the browse grid has neither a usable
        /// active record nor any records.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));
        /// <summary>
        /// Edit-mode flag object taken from the resources under the key IsInEditMode, so
        /// EnableEditMode changes what binds to that shared resource.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// One-row table holding the record being entered or edited. Every handler reads and writes
        /// Rows[0], and Form_Loaded binds its default view to GridMain.
        /// </summary>
        private DataTable newDataTable;
        /// <summary>
        /// Copy of the fetched row, taken before any edits in edit and view modes and passed to the
        /// update as the original values. It stays null in add mode.
        /// </summary>
        private DataTable OldRow;
        public Boolean IsChanged = false;
        #endregion
        #region Constructor
        public NewFrm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Add and edit start as cancelled, and only a completed save clears the flag; view
            // starts with it already cleared.
            IsCancel = !(StartUp.currActionTask == SmDefine.ActionTask.View);

            // An active record with index -1 is not used. In that case the first record of the
            // browse grid is taken and made active instead.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {

                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }

        }
        #endregion
        #region Event
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        // Add mode fetches with no record. An empty result gets one fresh row so
                        // that Rows[0] exists for the rest of the form.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView, null);
                        if (newDataTable.Rows.Count == 0) newDataTable.Rows.Add(newDataTable.NewRow());
                        DataRow newRow = newDataTable.Rows[0];
                        SqlCommand cmd_ = new SqlCommand("SELECT MAX(stt) FROM dmbtpbvv");
                        DataTable dt_ = SysObj.ExcuteReader(cmd_).Tables[0];
                        // The next stt is one past the current maximum: a maximum of 7 gives 8,
                        // and an empty table or a NULL maximum starts at 1. A maximum beyond the
                        // Int16 range throws, which lands in the catch below before GridMain is
                        // bound.
                        if (dt_.Rows.Count == 0 || dt_.Rows[0][0] == DBNull.Value)
                            newRow["stt"] = 1;
                        else
                            newRow["stt"] = Convert.ToInt16(dt_.Rows[0][0]) + 1;
                        // The allocation method defaults to 1 only when the fetched row has none,
                        // while the name is always reset to empty.
                        if (newRow["cach_pb"] == DBNull.Value) newRow["cach_pb"] = 1;
                        newRow["ten_bt"] = "";
                        txtStt.Focus();
                        break;

                    case SmDefine.ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView, currRecord);
                        // Snapshot taken right after the fetch so the update in OnOk can pass both
                        // the original and the edited values.
                        OldRow = newDataTable.Copy();
                        txtStt.Focus();
                        break;
                    case SmDefine.ActionTask.View:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView, currRecord);
                        OldRow = newDataTable.Copy();
                        // View mode only changes the confirm bar's ButtonType and does not focus
                        // stt.
                        _confirmGridview.ButtonType = 1;
                        break;
                }
                // Binding the default view lets the form's controls edit Rows[0] directly. Any
                // exception above skips this binding and is only shown in a message box.
                GridMain.DataContext = newDataTable.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void EnableEditMode(Boolean isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }


        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // In view mode OK writes nothing here; it only clears IsCancel and closes.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                IsCancel = false;
                this.Close();
                return;
            }
            try
            {
                // Validation stops at the first failure, checking stt, the name, the allocating
                // account, the receiving account and, for method 2, the debit/credit lists. Each
                // failure shows its message, focuses the field and returns with IsCancel still
                // set.
                if (txtStt.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3996, SysObj, "Chưa vào số thứ tự!", "Fast Book 11 .NET",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtStt.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(txtTenBT.Text.Trim()))
                {
                    ExMessageBox.Show(3997, SysObj, "Chưa vào tên bút toán!", "Fast Book 11 .NET",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTenBT.Focus();
                    return;
                }

                if (!txtMaTaiKhoan.CheckLostFocus())
                {
                    ExMessageBox.Show(4000, SysObj, "Chưa vào tài khoản phân bổ (tài khoản có)!", "Fast Book 11 .NET",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaTaiKhoan.IsFocus = true;
                    return;
                }
                if (!txtMaTaiKhoanNPB.CheckLostFocus())
                {
                    ExMessageBox.Show(4005, SysObj, "Chưa vào tài khoản nhận phân bổ (tài khoản nợ)!", "Fast Book 11 .NET",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaTaiKhoanNPB.IsFocus = true;
                    return;
                }

                // Method 2 needs at least one of the two account lists; both empty is rejected.
                if (cbCachPB.Value.ToString() == "2")
                    if (string.IsNullOrEmpty(txtDSTkNo.Text.Trim()) && string.IsNullOrEmpty(txtDSTkCo.Text.Trim()))
                    {
                        ExMessageBox.Show(4007, SysObj, "Chưa vào danh sách tài khoản nợ/ có!", "Fast Book 11 .NET",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDSTkNo.Focus();
                        return;
                    }
                if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
                // For any other method both list boxes are blanked, discarding entries typed while
                // method 2 was selected.
                if (cbCachPB.Value.ToString() != "2")
                {
                    txtDSTkNo.Text = "";
                    txtDSTkCo.Text = "";
                }
                //update informations
                newDataTable.Rows[0]["stt"] = txtStt.Value;
                // User id and name come from the first row of the session's UserInfo. A
                // non-numeric user_id makes int.Parse throw into the catch.
                int user_id = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                String user_name = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                {
                    // Edit stamps only the last-change date, time and user; the fields ending in 0
                    // are left as fetched.
                    newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = user_id;
                    newDataTable.Rows[0]["user_name"] = user_name;

                    // Another row with the same stt blocks the save. The row's own id is excluded,
                    // so keeping its current number is allowed.
                    SqlCommand cmd_ = new SqlCommand("SELECT 1 FROM dmbtpbvv WHERE stt = @stt AND id != @Id");
                    cmd_.Parameters.Add("@stt", SqlDbType.Int).Value = txtStt.Value;
                    cmd_.Parameters.Add("@id", SqlDbType.Int).Value = newDataTable.Rows[0]["id"];
                    if (SysObj.ExcuteReader(cmd_).Tables[0].Rows.Count > 0)
                    {
                        ExMessageBox.Show(3996, SysObj, "Số thứ tự đã có!", "Fast Book 11 .NET",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtStt.Focus();
                        return;
                    }
                    
                    if (OldRow != null)
                    {
                        // The update is keyed on id, with the snapshot supplying the old values
                        // and Rows[0] the new ones.
                        LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], SysObj, "id");
                    }
                }
                else
                {
                    //Check constraint

                    SqlCommand cmd_ = new SqlCommand("SELECT 1 FROM dmbtpbvv WHERE stt = @stt");
                    cmd_.Parameters.Add("@stt", SqlDbType.Int).Value = txtStt.Value;
                    // In add mode any existing row with this stt blocks the insert, since there is
                    // no own id to exclude.
                    if (SysObj.ExcuteReader(cmd_).Tables[0].Rows.Count > 0)
                    {
                        ExMessageBox.Show(3996, SysObj, "Số thứ tự đã có!", "Fast Book 11 .NET",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtStt.Focus();
                        return;
                    }
                    // A new row gets the same time and user in both its creation fields (suffix 0)
                    // and its last-change fields.
                    newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                    newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id0"] = user_id;
                    newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = user_id;
                    newDataTable.Rows[0]["user_name"] = user_name;
                    newDataTable.Rows[0]["user_name0"] = user_name;
                    LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], SysObj, "id");
                }
                // The browse data is re-read with StartUp.cmd and rebound, so the grid includes
                // the row just saved.
                StartUp.dt = SysObj.ExcuteReader(StartUp.cmd).Tables[0];
                StartUp.oBrowse.DataGrid.DataSource = StartUp.dt.DefaultView;

                // Reselects the saved row by comparing trimmed stt text, skipping non-data records
                // and stopping at the first match. If nothing matches, the active record is left
                // as the grid set it.
                Action action = () =>
                {
                    for (int i = 0; i < StartUp.oBrowse.DataGrid.Records.Count; i++)
                    {
                        if (StartUp.oBrowse.DataGrid.Records[i].RecordType == RecordType.DataRecord)
                        {
                            if ((StartUp.oBrowse.DataGrid.Records[i] as DataRecord).Cells["stt"].Value.ToString().Trim() == newDataTable.Rows[0]["stt"].ToString().Trim())
                            {
                                StartUp.oBrowse.DataGrid.ActiveRecord = StartUp.oBrowse.DataGrid.Records[i];
                                return;
                            }
                        }
                    }
                };

                // Queued at Background priority on the grid's dispatcher, so the search runs after
                // the rebinding above has been processed rather than inside this handler.
                StartUp.oBrowse.DataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);


                // IsCancel is cleared only here, after a successful save.
                IsCancel = false;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes without touching IsCancel, so add and edit still report cancelled as set in
            // the constructor.
            this.Close();
        }

        #endregion

        private void txtMaTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            // Copies the looked-up account names into the row, or clears them when no lookup row
            // matched; view mode leaves the row untouched.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            if (txtMaTaiKhoan.RowResult != null)
            {
                newDataTable.Rows[0]["ten_tk_pb"] = txtMaTaiKhoan.RowResult["ten_tk"].ToString();
                newDataTable.Rows[0]["ten_tk_pb2"] = txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else
            {
                newDataTable.Rows[0]["ten_tk_pb"] = "";
                newDataTable.Rows[0]["ten_tk_pb2"] = "";
            }
        }

        private void txtMaTaiKhoanNPB_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same as the allocating-account handler, but fills the receiving account's names in
            // ten_tk_no and ten_tk_no2.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            if (txtMaTaiKhoanNPB.RowResult != null)
            {
                newDataTable.Rows[0]["ten_tk_no"] = txtMaTaiKhoanNPB.RowResult["ten_tk"].ToString();
                newDataTable.Rows[0]["ten_tk_no2"] = txtMaTaiKhoanNPB.RowResult["ten_tk2"].ToString();
            }
            else
            {
                newDataTable.Rows[0]["ten_tk_no"] = "";
                newDataTable.Rows[0]["ten_tk_no2"] = "";
            }
        }

    }
}
