/*
 * Drives a dialog that adds, edits, views or copies one record of the table named by
 * StartUp.sqlTableName, picking the mode from the shared StartUp.currActionTask. On load the row
 * is fetched into newDataTable and bound to gridMain; in Edit mode a snapshot is also kept in
 * OldRow. On OK, CheckValid checks the two account codes and txtNo_Co, then saveCustomer stamps
 * audit columns and either inserts the row or updates the stored record located by the snapshot's
 * key values. The saved table is published in StartUp.LastEditTable; Cancel and Escape leave it
 * null. currActionTask is reset to None when the dialog saves and when it closes.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using JalroTra;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;

namespace COVVDMTKLKVV
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Edit-mode flag object from the window resources, toggled through EnableEditMode.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// One-row table bound to gridMain; the handlers below read and write Rows[0], so they rely
        /// on it holding a row.
        /// </summary>
        private System.Data.DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded for Edit, used as the original values for the keyed update
        /// and for the key comparison in CheckValid; stays null for the other actions.
        /// </summary>
        private System.Data.DataTable OldRow = null;
        public string no_co = "1";
        public newForm()
        {
            InitializeComponent();
            // The resource lookup has to follow InitializeComponent, which loads the window's
            // resources.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        private void LoadForm()
        {
            DataTable tbl = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // IsCancel starts true for every action but View; only the OK handler clears it, so
            // any other way of closing leaves it true.
            this.IsCancel = (StartUp.currActionTask != SmDefine.ActionTask.View);
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.AddNew:
                    try
                    {
                        // GetRow supplies the table's columns; a blank row is appended so Rows[0]
                        // exists for binding and saving.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newDataTable.Rows.Add(newRow);
                        txttk_lkvv.IsFocus = true;
                    }
                    catch (Exception sys)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(sys);
                    }
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy is a separate table, so edits made through the bound
                            // newDataTable leave the snapshot unchanged.
                            OldRow = newDataTable.Copy();

                        }
                        txtNo_Co.Focus();
                    }
                    catch (Exception sys)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(sys);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1;

                        if (StartUp.currActionTask == SmDefine.ActionTask.View)
                        {
                            // Focus is queued at Background priority so it runs after the window
                            // has been laid out.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                            {
                                ConfirmGV.Focus();
                            }));
                        }
                    }
                    catch (Exception sys)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(sys);
                    }

                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // When option M_AUTO_LIST_NUM is "1", no_co from the fetched row is put
                        // into txtNo_Co; an empty fetch throws on Rows[0] and is logged by the
                        // catch.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            txtNo_Co.Text = newDataTable.Rows[0]["no_co"].ToString();
                        }
                        txttk_lkvv.IsFocus = true;
                    }
                    catch (Exception sys)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(sys);
                    }
                    break;
            }
            gridMain.DataContext = newDataTable;
            // Queued until after the binding takes effect; calling the LostFocus handler directly
            // fills ten_tk and ten_tk2 from the initial lookup result.
            this.Dispatcher.BeginInvoke(new Action(() => {
                txttk_lkvv.SearchInit();
                txttk_lkvv_LostFocus(txttk_lkvv, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

      

        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            // View writes nothing, and LastEditTable has already been cleared.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            // Marks pending binding edits as accepted; the ListFunc calls below take their values
            // straight from Rows[0].
            newDataTable.AcceptChanges();
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            if (newDataTable.Columns.Contains("search")) LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                // Edit refreshes only the last-change stamps; the creation stamps date0, time0 and
                // user_id0 are left as stored.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;

                if (OldRow != null)
                {
                    // The update finds the record by OldRow's key values, so a changed key still
                    // targets the original record; if Edit fetched no row, the update is skipped.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                // Every action reaching here other than Edit, that is AddNew and Copy, inserts a
                // new record with both change and creation stamps set.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            // Published only after the write, so callers see a table only when a save ran.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in order; each failure selects the first tab, shows a message, focuses the
        /// field and clears bret so later checks are skipped.
        /// </summary>
        private bool CheckValid()
        {
            bool bret = true;
            if (txttk_lkvv.Text.Trim() == string.Empty && bret)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3815, StartupBase.SysObj, "Chưa vào tài khoản lũy kế dự án!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_lkvv.IsFocus = true;
                bret = false;
            }
            if (txttk_lkvv.Text.Trim() != "" && bret)
            {               
                string Invalid = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj, txttk_lkvv.Text.Trim());
                if (Invalid != "" && bret)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3820, StartupBase.SysObj, "Tài khoản không được chứa các ký tự [" + Invalid + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_lkvv.IsFocus = true;
                    bret = false;
                }
                if (bret)
                {
                    try
                    {
                        bool CheckPresentInvoice = true;
                        // In Edit, an existing match counts as a duplicate only if some key column
                        // changed. For example, with key "tk_lkvv;tk_du" and both unchanged, the
                        // record itself gives a count of 1 and is not reported.
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit && bret)
                        {
                            CheckPresentInvoice = false;
                            string[] split = StartUp.SqlTableKey.Split(';');
                            foreach (string columnName in split)
                            {
                                if (OldRow.Rows[0][columnName].ToString().Trim() != newDataTable.Rows[0][columnName].ToString().Trim())
                                    CheckPresentInvoice = true;
                            }
                        }
                       
                        // Counts stored records with the same tk_lkvv and tk_du pair, both trimmed
                        // from the text boxes.
                        SqlCommand cmd = new SqlCommand("SELECT COUNT(1) from " + StartUp.sqlTableName + " WHERE tk_lkvv = @tk AND tk_du = @tk_du");
                        cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txttk_lkvv.Text.Trim();
                        cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = txttk_du.Text.Trim();
                        int count = (int)StartupBase.SysObj.ExcuteScalar(cmd);
                        if (count > 0 && CheckPresentInvoice)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(3825, StartupBase.SysObj, "Cặp tài khoản đã có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txttk_lkvv.IsFocus = true;
                            bret = false;
                        }
                    }
                    catch (Exception ex)
                    { SmErrorLib.ErrorLog.CatchMessage(ex); }
                    // Runs even when the duplicate query threw, because the catch only logs and
                    // leaves bret as it was; this failure returns directly without switching tabs.
                    if (string.IsNullOrEmpty(txtNo_Co.Text))
                    {
                        ExMessageBox.Show(3835, StartupBase.SysObj, "Chưa xác định tài khoản nợ hoặc có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNo_Co.Focus();
                        return false;
                    }
                }
            }               
            return bret;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View, OK just closes; otherwise the dialog stays open until CheckValid passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                IsCancel = false;
                this.Close();
                return;
            }
            if (CheckValid())
            {
                saveCustomer();
                // Reset before Close; FormList_Closed resets it again on every close path.
                StartUp.currActionTask = SmDefine.ActionTask.None;
                IsCancel = false;
                this.Close();
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret and moves the caret past it, leaving
            // nothing selected.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox txt = (sender as TextBox);
                txt.SelectedText = Environment.NewLine;
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returning false keeps Alt+Enter in txtghi_chu from moving focus, so the line-break
            // handler above can act.
            if (((sender is TextBox && (sender as TextBox).Name == "txtghi_chu") && (Keyboard.Modifiers == ModifierKeys.Alt)))
            {
                return false;
            }
            return base.IsEnterToPassObject(sender);
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier key closes the dialog the same way Cancel does.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txttk_lkvv_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no lookup result only the display text is cleared; ten_tk and ten_tk2 in the
            // row keep their earlier values.
            if (txttk_lkvv.RowResult == null) tblten_tk.Text = "";
            else
            {
                newDataTable.Rows[0]["ten_tk"] = txttk_lkvv.RowResult["ten_tk"].ToString().Trim();
                newDataTable.Rows[0]["ten_tk2"] = txttk_lkvv.RowResult["ten_tk2"].ToString().Trim();
            }
            // Marks the copied names as unchanged, so the row carries no pending edits.
            newDataTable.AcceptChanges();
        }

        private void txttk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same pattern for the second account; its names go to ten_tk_du and ten_tk_du2, taken
            // from the lookup's ten_tk and ten_tk2.
            if (txttk_du.RowResult == null) tblten_tkdu.Text = "";
            else
            {
                newDataTable.Rows[0]["ten_tk_du"] = txttk_du.RowResult["ten_tk"].ToString().Trim();
                newDataTable.Rows[0]["ten_tk_du2"] = txttk_du.RowResult["ten_tk2"].ToString().Trim();
            }
            newDataTable.AcceptChanges();
        }
    }
}
