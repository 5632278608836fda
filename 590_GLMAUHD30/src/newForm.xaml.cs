/*
 * Dialog that adds, edits, views or copies one record of the table named by StartUp.sqlTableName,
 * using txtkh_mau_hd as the key field. On Loaded it caps text box lengths from the table's
 * columns, loads a one-row DataTable through StartUp.GetRow according to StartUp.currActionTask,
 * and binds it to gridMain. OK runs CheckValid and then saveCustomer, which stamps audit columns,
 * inserts or updates through ListFunc, and publishes the row in StartUp.LastEditTable before the
 * form closes with isOk set. State is shared through static StartUp members such as
 * currActionTask, sqlTableName, SqlTableKey and currSqlTableKey, which must be set before the form
 * is shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SysLib;
using LorlaNor;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows;
using JalroTra;
using SmReport;
using LordeVik;
using System.Data;
using SmErrorLib;
using System.Data.SqlClient;
using System.Diagnostics;
namespace GLMAUHD30
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : JalroTra.FormList
    {
        /// <summary>
        /// Resource object "IsInEditMode", fetched once in the constructor; EnableEditMode only
        /// sets its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// The table bound to gridMain. It is replaced on load with GetRow's result, and its
        /// Rows[0] is what saveCustomer writes.
        /// </summary>
        System.Data.DataTable newDataTable = new System.Data.DataTable();
        /// <summary>
        /// Copy of the loaded table in Edit mode only, otherwise null. It keeps the original values
        /// so the update can find the record by its old key and CheckValid can tell whether the key
        /// changed.
        /// </summary>
        System.Data.DataTable OldRow = null;
        /// <summary>
        /// Set true only in ConfirmGridView_OnOk, after a View close or a successful save, so a
        /// caller can read it once the dialog closes.
        /// </summary>
        public bool isOk = false;
        public newForm()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;

            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            // View mode switches the confirm control to ButtonType 1 and queues focus onto OK at
            // Background priority, so it runs after the pending higher-priority work of showing
            // the form.
            if (StartUp.currActionTask == ActionTask.View)
            {
                ConfirmGV.ButtonType = 1;
                this.Dispatcher.BeginInvoke(
                (Action)(() => { ConfirmGV.pnlButton.btnOk.Focus(); }),
                System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void LoadForm()
        {
            // Column lengths from the table schema cap each text box, so typed values fit their
            // columns.
            DataTable dtField = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
            this.txtkh_mau_hd.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtField, "kh_mau_hd");
            this.txtghi_chu.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtField, "ghi_chu");
            this.txtghi_chu2.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtField, "ghi_chu2");
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadForm();
            // The key box is found by naming convention: a key of kh_mau_hd would give
            // txtkh_mau_hd. A miss is only written to the debug output.
            TextBox txtControl = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtControl != null)
            {
                txtControl.SelectAll();
                txtControl.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add appends a blank row with status 1 to the table returned for
                        // sqlTableName. In every case a GetRow failure is logged and the form
                        // keeps whatever newDataTable held.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        DataRow tempRow = newDataTable.NewRow();
                        tempRow["status"] = 1;
                        newDataTable.Rows.Add(tempRow);
                    }
                    catch (Exception err)
                    {
                        ErrorLog.CatchMessage(err);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Snapshot taken before binding, because edits through gridMain change
                            // newDataTable in place.
                            OldRow = newDataTable.Copy();
                        }
                        // The count from CheckDeleteListId chooses the focus path. At 0 or below,
                        // the key box becomes read-only and focus goes to the box named by
                        // SqlTableObjectName. Otherwise the key stays editable and gets focus.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // The cast throws if the scalar is not an int. That exception is caught
                        // below and logged.
                        int cnt = (int)JalroTra.Sql.ExcuteScalar(cmd);
                        TextBox txtControlSTT = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

                        if (cnt <= 0)
                        {
                            if (txtControl != null)
                                txtControl.IsReadOnly = true;
                            if (txtControlSTT != null)
                            {
                                txtControlSTT.SelectAll();
                                txtControlSTT.Focus();
                            }
                        }
                        else
                        {
                            // Deferred to Background priority so it runs after loading. The
                            // GotFocus handler is called directly with null args to trim and
                            // select the key text.
                            this.Dispatcher.BeginInvoke(
                                (Action)(() =>
                                {
                                    this.txtkh_mau_hd_GotFocus(this.txtkh_mau_hd, null);
                                    this.txtkh_mau_hd.Focus();
                                }),
                                System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    catch (Exception err)
                    {
                        ErrorLog.CatchMessage(err);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // Nothing is saved in View, so LastEditTable is cleared here, as
                        // saveCustomer also does.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception err)
                    {
                        ErrorLog.CatchMessage(err);
                    }
                    break;
                 case ActionTask.Copy:
                    try
                    {
                        // Copy loads the viewed record, but it is not Edit, so saveCustomer
                        // inserts it as a new row and CheckValid always checks its key for
                        // duplicates. Copying therefore needs a changed key.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception err)
                    {
                        ErrorLog.CatchMessage(err);
                    }
                    break;
            }
            // Bound after the switch so the controls show the loaded row. If GetRow threw, the
            // table held before is bound.
            gridMain.DataContext = newDataTable;
        }

        private void saveCustomer()
        {
            // Cleared first, so if a write below throws, callers find no edited row.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // Marks the edits already pushed into the row by the bindings as accepted before the
            // audit fields are stamped.
            newDataTable.AcceptChanges();
            // User id and name come from the first UserInfo row. int.Parse throws on a non-numeric
            // id, and nothing here catches it.
            int user_id = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            String user_name = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // The search column is filled only when the table has one.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps date, time, user_id and user_name, then updates by key using OldRow's
            // values. With no OldRow, no update is sent.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                if (OldRow != null)
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }
            else
            {
                // Insert, used for Add and Copy, stamps the same fields plus their *0
                // counterparts.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }

            // Set only after the write returns, so LastEditTable always holds a table that was
            // just saved.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Each check runs only while valid is still true, so only the first failure shows a
        /// message, switches to tab 0 and focuses txtkh_mau_hd. The order is empty key, disallowed
        /// characters, then duplicate key.
        /// </summary>
        private bool CheckValid()
        {
            Boolean valid = true;
            if (this.txtkh_mau_hd.Text.Trim() == String.Empty && valid)
            {
                this.TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(JalroTra.StartupBase.SysObj, "Chưa vào [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtkh_mau_hd.Focus();
                valid = false;
            }
            if (txtkh_mau_hd.Text.Trim() != "" && valid)
            {
                // Slashes are removed before the check, so they are never reported. For example
                // "01/AB" is checked as "01AB".
                String s = LorlaNor.SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, (this.txtkh_mau_hd.Text.Trim().Replace("/", "")));
                if (s != "" && valid)
                {
                    this.TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(JalroTra.StartupBase.SysObj, "Ký hiệu không được chứa các ký tự [" + s + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtkh_mau_hd.SelectAll();
                    this.txtkh_mau_hd.Focus();
                    valid = false;
                }
                if (valid)
                {
                    //kiem tra trung primary key
                    try
                    {
                        // Add and Copy always check for an existing key. Edit checks only when the
                        // key changed from OldRow: keeping "A1" as "A1" skips the result, while
                        // changing it to an existing "A2" blocks the save.
                        Boolean checkKeyExists = true;
                        if (StartUp.currActionTask == ActionTask.Edit && valid){
                            checkKeyExists= false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkKeyExists = true;
                            }

                        SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        // The trimmed text box value is checked, not the bound row value.
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtkh_mau_hd.Text.Trim();
                        int cnt = (int)JalroTra.Sql.ExcuteScalar(cmd);
                        if (cnt > 0 && checkKeyExists)
                        {
                            this.TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(JalroTra.StartupBase.SysObj, "Ký hiệu đã có hoặc lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.txtkh_mau_hd.SelectAll();
                            this.txtkh_mau_hd.Focus();
                            valid = false;
                        }
                    }
                    catch (Exception err)
                    {
                        ErrorLog.CatchMessage(err);
                        // Any exception in the duplicate check blocks saving.
                        valid = false;
                    }
                }
            }
            return valid;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View closes with isOk true and no validation. Other modes close only after a valid save,
        /// and reset currActionTask to None first.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                isOk = true;
                this.Close();
            }
            else
            {
                if (CheckValid())
                {
                    saveCustomer();
                    StartUp.currActionTask = ActionTask.None;
                    isOk = true;
                    this.Close();
                }
            }
        }
        private void txtkh_mau_hd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Strips surrounding spaces before selecting. Loaded also calls this directly.
            txtkh_mau_hd.Text = txtkh_mau_hd.Text.Trim();
            txtkh_mau_hd.SelectAll();
        }



        private void FormList_Closed(object sender, EventArgs e)
        {
            // Runs however the form closed, so the next form does not start with a stale mode.
            StartUp.currActionTask = ActionTask.None;

        }
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            
            // An empty status becomes 0 when the field loses focus.
            if (txtstatus.Text.Trim() == "")     
                txtstatus.Value=0;
        }
        private void txtstatus_GotFocus(object sender, RoutedEventArgs e)
        {
            txtstatus.SelectAll();
        }
    }
}
