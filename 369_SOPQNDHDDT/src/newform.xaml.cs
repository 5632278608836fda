/*
 * Dialog that adds, edits, views or deletes one row keyed by ma_nsd, choosing its behaviour from
 * StartUp.currActionTask. On load it fetches the row through StartUp.GetRow(StartUp.sqlTableView),
 * or appends a blank row when adding. It binds the table to gridMain and GrdDetail, then runs the
 * ma_nsd and ma_kn lookups in the background to fill the name label, id_nsd and dich_vu_hddt. OK
 * runs CheckValid and then saveData, which stamps the row, updates it by key against a saved copy
 * or inserts it, and publishes it in StartUp.LastEditTable. Any close that leaves currActionTask
 * other than None makes the Closed handler call RollbackMadm.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using JalroTra;

using LorlaNor;
using SmErrorLib;
using SmDefine;
using LordeVik;

namespace SOPQND_HDDT
{
	/// <summary>
	/// Interaction logic for newform.xaml
	/// </summary>
	public partial class newForm : FormList
	{
		/// <summary>
		/// XAML resource "IsInEditMode"; EnableEditMode toggles it so bindings can switch the form
		/// between editable and read-only.
		/// </summary>
		EditModeBindingObject FormInEditMode;
		/// <summary>
		/// XAML resource "IsAdmin", filled from StartUp.isAdmin in the constructor.
		/// </summary>
		CodeValueBindingObject IsAdmin;
        // ----- exForm -------------------------------------------------------------------
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the fetched table taken in Edit mode, before any user change; its first row
        /// supplies the original key values for the update in saveData.
        /// </summary>
        private DataTable OldRow = null;

        /// <summary>
        /// Starts as "4", so the password is hashed unless the ma_kn lookup supplies another value;
        /// txtma_kn_PreviewLostFocus overwrites it.
        /// </summary>
        private string dich_vu_hddt = "4";

		// ----------------------------------------------------------------------------------
        public newForm()
		{
			InitializeComponent();
			// FindResource only works after InitializeComponent has loaded the XAML resources.
			FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode") ;
			IsAdmin = (CodeValueBindingObject)this.FindResource("IsAdmin");
			IsAdmin.Value = StartUp.isAdmin;
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);

            // Every mode except View starts as cancelled; ConfirmGridView_OnOk clears this only
            // after a successful save or a View close.
            this.IsCancel = StartUp.currActionTask != ActionTask.View;

            if (StartUp.currActionTask == ActionTask.View) this.GrdDetail.ButtonType = 1; // was ConfirmButtonType.Cancel (one button)
		}

        #region Sub & Fun
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            switch (StartUp.currActionTask)
            {
                    #region case ActionTask.Add:
                case ActionTask.Add:
                    try
                    {
                        // Focus is set through the dispatcher at Input priority, so the request
                        // runs after the pending load work and not during the Loaded handler.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                          new Action(() =>
                          {
                              this.txtMa_nsd.IsFocus = true;
                          }));

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        
                        // A blank row is added so later code can always use Rows[0], both saveData
                        // and the ma_nsd lookup handler.
                        DataRow newRow = newDataTable.NewRow();
                        
                        newDataTable.Rows.Add(newRow);

                        this.DataContext = newRow;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                    #endregion case ActionTask.Add:
                    #region case ActionTask.Edit:
                case ActionTask.Edit:
                    try
                    {
                        // The key cannot change while editing; CheckValid's duplicate test relies
                        // on the edited row being counted once.
                        this.txtMa_nsd.IsReadOnly = true;

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        this.txtMa_nsd.Text = newDataTable.DefaultView[0]["ma_nsd"].ToString();
                       
                        // Table.Copy duplicates the rows, so OldRow keeps the values as loaded
                        // even after the bound row is edited.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();



                        this.txtMa_nsd.IsFocus = true;

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                    #endregion case ActionTask.Edit:
                    #region case ActionTask.View:
                case ActionTask.View:
                    try
                    {
                        this.txtPasshddt.IsEnabled = false;

                        // Cleared so a View leaves the caller nothing to refresh.
                        StartUp.LastEditTable = null;

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        this.txtMa_nsd.Text = newDataTable.DefaultView[0]["ma_nsd"].ToString();
                  
                        this.GrdDetail.ButtonType = 1; // was ConfirmButtonType.Cancel (one button)
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                    #endregion case ActionTask.View:
                    #region case ActionTask.Delete:
                case ActionTask.Delete:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        this.txtMa_nsd.Text = newDataTable.DefaultView[0]["ma_nsd"].ToString();
                       
                        this.txtMa_nsd.IsFocus = true;

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                    #endregion case ActionTask.Delete:
            }

            // Both grids share the same table, so anything entered in either one ends up in
            // Rows[0].
            this.gridMain.DataContext = this.GrdDetail.DataContext = newDataTable;

            // Background priority defers the lookups until the bound text is in place. Calling the
            // lost-focus handlers by hand, with null args, fills the label and dich_vu_hddt for
            // existing rows; neither handler reads the args.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_nsd.SearchInit();
                txtMa_nsd_PreviewLostFocus(txtMa_nsd, null);

                txtma_kn.SearchInit();
                txtma_kn_PreviewLostFocus(txtma_kn, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void saveData()
        {
            // Cleared first, so the caller sees no table if the method returns early or an
            // exception escapes.
            StartUp.LastEditTable = null;

            if (StartUp.currActionTask == ActionTask.View) return;

            // AcceptChanges marks the current values as original; an Added row becomes Unchanged
            // before the fields below are written.
            newDataTable.AcceptChanges();
            
            // Takes the logged-in user from the first row of SysObj.UserInfo; int.Parse throws
            // when user_id is not numeric.
            int user_id = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            newDataTable.Rows[0]["ma_nsd"] = txtMa_nsd.Text.Trim();
            newDataTable.Rows[0]["user_hddt"] = txtUserhddt.Text.Trim();
            if (dich_vu_hddt.ToString().Equals("2") || dich_vu_hddt.ToString().Equals("3") || dich_vu_hddt.ToString().Equals("7") || dich_vu_hddt.ToString().Equals("5") || StartUp.M_SD_TOKEN.Equals("1") ) { newDataTable.Rows[0]["pass_hddt"] = StartUp.Encrypt(txtPasshddt.Password.Trim()); }
            if (dich_vu_hddt.ToString().Equals("4")) newDataTable.Rows[0]["pass_hddt"] = StartUp.GetHashCode(txtPasshddt.Password.Trim());

            // An edit refreshes only the last-change stamps. The update runs only when OldRow was
            // captured, so a failed load saves nothing.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = System.DateTime.Now;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
                }

            }
            else
            {//add
                // An insert sets both the change stamps and the creation stamps (the fields ending
                // in 0) to the same moment and user.
                newDataTable.Rows[0]["date"] = System.DateTime.Now;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                newDataTable.Rows[0]["date0"] = System.DateTime.Now;
                newDataTable.Rows[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, newDataTable.Rows[0], StartUp.SysObj);
            }
            // Published only after the database call returns, for the opener to pick up.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Stops at the first failed check. Each failure selects the first tab, shows a numbered
        /// message, moves focus to the offending field and returns false.
        /// </summary>
        private Boolean CheckValid()
        {
            Boolean valResult = true;

            if (txtMa_nsd.Text.Trim() == string.Empty && valResult == true)
            {
                this.TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3000, StartUp.SysObj, "Chưa vào mã người dùng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_nsd.IsFocus = true;
                valResult = false;
                return false;
            }
            
            //Kiem tra Khóa có trùng không
            if (txtMa_nsd.Text.Trim() != string.Empty && valResult == true)
            {
                // The table name is concatenated into the query, while the key value goes in as a
                // Char parameter.
                SqlCommand aCmd = new SqlCommand("select * from " + StartUp.sqlTableUpdateName + " where ma_nsd = @ma_nsd");
                aCmd.Parameters.Add("@ma_nsd", SqlDbType.Char).Value = txtMa_nsd.Text.Trim();
                DataTable aTable = StartUp.SysObj.ExcuteReader(aCmd).Tables[0];

                // In Edit mode the stored row matches itself, so one hit is allowed. Example:
                // editing an existing user gives Rows.Count 1, which passes, and 2 fails. In any
                // other mode a single hit is already a duplicate.
                if ((StartUp.currActionTask != ActionTask.Edit && aTable.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && aTable.Rows.Count > 1))
                {
                    this.TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3010, StartUp.SysObj, "Mã người dùng này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_nsd.IsFocus = true;
                    valResult = false;
                    return false;
                }
            }

            if (txtma_kn.Text.Trim() == string.Empty && valResult == true)
            {
                this.TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3020, StartUp.SysObj, "Chưa vào mã kết nối!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_kn.IsFocus = true;
                valResult = false;
                return false;
            }

            //Kiem tra Khóa có trùng không
            if (txtma_kn.Text.Trim() != string.Empty && valResult == true)
            {
                // Checks the ma_nsd and ma_kn pair with the same count rule used for ma_nsd alone.
                SqlCommand aCmd = new SqlCommand("SELECT * FROM " + StartUp.sqlTableUpdateName
               + @" WHERE ma_nsd = @ma_nsd AND ma_kn=@ma_kn");
                aCmd.Parameters.Add("@ma_nsd", SqlDbType.Char).Value = txtMa_nsd.Text.Trim();
                aCmd.Parameters.Add("@ma_kn", SqlDbType.Char).Value = txtma_kn.Text.Trim();
                DataTable aTable = StartUp.SysObj.ExcuteReader(aCmd).Tables[0];

                if ((StartUp.currActionTask != ActionTask.Edit && aTable.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && aTable.Rows.Count > 1))
                {
                    this.TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3030, StartUp.SysObj, "Mã kết nối này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_kn.IsFocus = true;
                    valResult = false;
                    return false;
                }
            }

            // user_hddt is required, but no duplicate check is made for it.
            if (string.IsNullOrEmpty(txtUserhddt.Text.Trim()) && valResult == true)
            {
                this.TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(110501, StartUp.SysObj, "Chưa vào Tk người dùng hđđt!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtUserhddt.Focus();
                valResult = false;
                return false;
            }

            return valResult;
        }

        public void EnableEditMode(Boolean isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View saves nothing. currActionTask stays View, so the Closed handler still calls
            // RollbackMadm.
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }

            if (!CheckValid()) return;
            saveData();
            // Setting None before Close stops FormList_Closed from rolling back after a successful
            // save.
            StartUp.currActionTask = ActionTask.None;
            this.IsCancel = false;
            this.Close();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Any close without a completed OK (Escape, the window button or Cancel) reaches this
            // point with the task unchanged, so RollbackMadm runs.
            if (StartUp.currActionTask != ActionTask.None)
                LorlaNor.SysFunc.RollbackMadm(this.BindingSysObj, StartUp.sqlTableName);
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Rolls back here and then closes. currActionTask is still set, so FormList_Closed
            // calls RollbackMadm again.
            LorlaNor.SysFunc.RollbackMadm(this.BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the form; with a modifier held the key is ignored.
            // Rollback happens in the Closed handler.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }
        private void txtMa_nsd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // RowResult is the lookup row matched for the typed code. Its comment fills the label
            // and its user_id is stored in id_nsd; with no match the label is cleared and id_nsd
            // keeps its previous value.
            if (txtMa_nsd.RowResult != null)
            {
                lblTen_nsd.Text = txtMa_nsd.RowResult["comment"].ToString();
                newDataTable.Rows[0]["id_nsd"] = txtMa_nsd.RowResult["user_id"];
            }
            else
                lblTen_nsd.Text = "";
        }
        private void txtma_kn_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no match dich_vu_hddt keeps its last value, "4" at first, which then chooses
            // the password treatment in saveData.
            if (txtma_kn.RowResult != null)
            {
                dich_vu_hddt = txtma_kn.RowResult["dich_vu_hddt"].ToString().Trim();
            }
        }
        #endregion
    }
}
