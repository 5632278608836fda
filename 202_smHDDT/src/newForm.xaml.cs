/*
 * Shows and edits one record of the table named in StartUp, with the mode taken from
 * StartUp.currActionTask. On load the row is fetched with StartUp.GetRow: Add appends a blank row,
 * Edit keeps a copy as OldRow, and the table is bound to gridMain and GrdDetail. OK runs
 * CheckValid, whose duplicate checks query the database, then saveData, which stamps the audit
 * columns and inserts or updates through ListFunc. On success StartUp.LastEditTable holds the
 * saved table for the caller, and currActionTask is set to None before closing. Any other close
 * with a task still set calls SysFunc.RollbackMadm.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using System.Data;
using SmErrorLib;
using System.Data.SqlClient;
using LorlaNor;
using System.Diagnostics;
using LordeVik;
using SmDefine;
using System.Linq;

namespace smHDDT
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Holds the single record being shown; saveData writes to Rows[0], so by save time the
        /// table must have at least one row.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the record taken on Edit before any change; its first row gives the original
        /// key to updateRowInDatabaseByKey. It stays null in every other mode.
        /// </summary>
        DataTable OldRow = null;

        /// <summary>
        /// Resource object looked up from XAML under the key "IsInEditMode"; EnableEditMode sets
        /// its flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        public newForm()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;

            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            if (StartUp.currActionTask == ActionTask.View) GrdDetail.ButtonType = 0; // was ConfirmGridView.ButtonTypes.Delete (OK + Cancel)
        }

        private void LoadForm()
        {
            //Lay table Info
            DataTable dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);

        }


        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // Looks for a TextBox named "txt" plus the key column, e.g. key "ma_dvcs" gives
            // "txtma_dvcs", and selects and focuses its text if found.
            System.Windows.Controls.TextBox txt = SysFunc.FindChild<System.Windows.Controls.TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txt != null)
            {
                txt.SelectAll();
                txt.Focus();
            }
            else
            {
                Debug.Write("Findchild not found");
            }


            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Posted at Background priority so the focus request runs after the
                        // current Loaded work and pending layout, not before the control is ready.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            txtMa_dvcs.IsFocus = true;
                        }));

                        //Load info thông tin
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // A blank row is appended so the bound controls and saveData have a row to
                        // write into.
                        DataRow dr = newDataTable.NewRow();
                        newDataTable.Rows.Add(dr);

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        // On Edit the ma_dvcs field is locked, so the key used to find the
                        // original row cannot change.
                        txtMa_dvcs.IsReadOnly = true; 
                        //Load info thông tin
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // DefaultView[0] throws on an empty table; the catch logs it and the rest
                        // of this case is skipped.
                        txtMa_dvcs.Text = newDataTable.DefaultView[0]["ma_dvcs"].ToString();
                        if (newDataTable.Rows.Count > 0)
                        {
                            // The copy is detached from the bound table, so later edits leave
                            // OldRow with the values as loaded.
                            OldRow = newDataTable.Copy();
                        }

                        txtma_kn.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // Clearing LastEditTable tells the caller that nothing was saved.
                        StartUp.LastEditTable = null;
                        //Load info thông tin
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txtMa_dvcs.Text = newDataTable.DefaultView[0]["ma_dvcs"].ToString();

                        GrdDetail.ButtonType = 0; // was ConfirmGridView.ButtonTypes.Delete (OK + Cancel)

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy and Delete share one load path: fetch the row, show its ma_dvcs and focus
                // that field.
                case ActionTask.Copy:
                case ActionTask.Delete:
                    try
                    {
                        //Load info thông tin
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txtMa_dvcs.Text = newDataTable.DefaultView[0]["ma_dvcs"].ToString();
                        txtMa_dvcs.IsFocus = true;

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // Both grids share one table, so an edit made in either one changes the same row.
            gridMain.DataContext = GrdDetail.DataContext = newDataTable;


            //search
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_dvcs.SearchInit();
                txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
                txtma_kn.SearchInit();
                txtma_kn_PreviewLostFocus(txtma_kn, null);

            }), System.Windows.Threading.DispatcherPriority.Background);


        }


        /// <summary>
        /// Stamps who changed the row and when, then updates (Edit) or inserts (Add, Copy) it.
        /// </summary>
        private void saveData()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Commits the pending bound edits in the DataTable before the audit columns are
            // stamped; the database write itself is done by ListFunc below.
            newDataTable.AcceptChanges();

            // User info comes from the first row of SysObj.UserInfo; int.Parse throws if user_id
            // is not an integer.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // The trimmed text box value overwrites whatever the binding wrote, e.g. " A01 " is
            // stored as "A01".
            newDataTable.Rows[0]["ma_dvcs"] = txtMa_dvcs.Text.Trim();
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                // date gets the full timestamp and time a 24-hour string such as "14:05:09".
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null)
                {
                    // The update finds the database row by the key value in OldRow and writes the
                    // new values; with no OldRow nothing is written.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }

            }
            else
            {
                //Thêm mới
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            // Set only after the write returns; if the write throws, LastEditTable stays null from
            // the first step.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Runs four checks in order; the first failure switches to tab 0, shows a message, focuses
        /// the field and returns false.
        /// </summary>
        private bool CheckValid()
        {

            bool f = true;

            if (txtMa_dvcs.Text.Trim() == string.Empty && f)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3000, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_dvcs.IsFocus = true;
                f = false;
                return false;
            }

			if (txtMa_dvcs.Text.Trim() != string.Empty && f)
            {
                // The table name is joined into the SQL text, while the entered value is passed as
                // a parameter.
                SqlCommand sqlCommand2 =
                    new SqlCommand("select * from " + StartUp.sqlTableUpdateName + " where ma_dvcs = @ma_dvcs");
                sqlCommand2.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMa_dvcs.Text.Trim();
                DataTable tableSI = StartupBase.SysObj.ExcuteReader(sqlCommand2).Tables[0];
                // On Edit the record being edited matches its own unit code, so one row is allowed
                // and only a second row counts as a duplicate. On Add or Copy any match counts.
                if ( (StartUp.currActionTask != ActionTask.Edit && tableSI.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && tableSI.Rows.Count > 1))
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3010, StartupBase.SysObj, "Mã đơn vị cơ sở này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMa_dvcs.IsFocus = true;
                    f = false;
                    return false;
                }
            }

			if (txtma_kn.Text.Trim() == string.Empty && f)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3020, StartupBase.SysObj, "Chưa vào mã kết nối!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_kn.IsFocus = true;
                f = false;
                return false;
            }

			if (txtma_kn.Text.Trim() != string.Empty && f)
            {
                SqlCommand sqlCommand2 =
                    new SqlCommand("SELECT * FROM " + StartUp.sqlTableUpdateName + " WHERE ma_dvcs = @ma_dvcs AND ma_kn=@ma_kn");
                sqlCommand2.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMa_dvcs.Text.Trim();
                sqlCommand2.Parameters.Add("@ma_kn", SqlDbType.Char).Value = txtma_kn.Text.Trim();
                DataTable tableSI = StartupBase.SysObj.ExcuteReader(sqlCommand2).Tables[0];
                // Same rule for the ma_dvcs and ma_kn pair: on Add, one existing row with both
                // values is rejected; on Edit one matching row, the record itself, is allowed and
                // two are rejected.
                if ( (StartUp.currActionTask != ActionTask.Edit && tableSI.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && tableSI.Rows.Count > 1))
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3030, StartupBase.SysObj, "Mã kết nối này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_kn.IsFocus = true;
                    f = false;
                    return false;
                }
            }


            return f;
        }

        /// <summary>
        /// Sets the flag on the shared XAML resource object found in the constructor.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View mode OK only closes. Otherwise the task is set to None after a successful save,
        /// so FormList_Closed skips the rollback.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                Close();
            }
            else
            {
                if (CheckValid())
                {
                    saveData();
                    StartUp.currActionTask = ActionTask.None;
                    Close();
                }
            }

        }

        /// <summary>
        /// Runs on every close; any close with a task still set, such as Cancel, Escape or a failed
        /// save, rolls back through RollbackMadm. The task is then reset.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);

            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Rolls back and clears LastEditTable. The Close that follows fires FormList_Closed with
        /// the task still set.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            Close();
        }


        /// <summary>
        /// Only a bare Escape closes the form; with Ctrl or Shift held nothing happens. The
        /// rollback is left to FormList_Closed.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == System.Windows.Input.Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }   


        }

        /// <summary>
        /// Shows ten_dvcs from the row picked in the lookup, or clears the label when nothing
        /// matched.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult != null)
                lblTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
            else
                lblTen_dvcs.Text = "";
        }

        /// <summary>
        /// Shows ten_kn from the row picked in the lookup, or clears the label when nothing
        /// matched.
        /// </summary>
        private void txtma_kn_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_kn.RowResult != null)
                lblten_kn.Text = txtma_kn.RowResult["ten_kn"].ToString();
            else
                lblten_kn.Text = "";
        }
    }

}
