/*
 * Runs a WPF dialog that adds, edits, deletes or repairs one list record keyed by ma_bpts,
 * choosing its behaviour from the shared StartUp.currActionTask. On load it sizes the text boxes,
 * reads the current row through StartUp.GetRow into newDataTable, prepares that row for the action
 * and binds it to gridMain. Confirming runs CheckValid and then save, which stamps audit columns
 * and inserts or updates the database; a delete confirmation skips both and only hands the row
 * back. The caller gets the result through StartUp.LastEditTable, which cancel and Escape clear.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Controls;
using LorlaNor;
using SmErrorLib;

using JalroTra; 
using SmDefine;
using LordeVik;
#endregion

namespace FABPTS
{
	public partial class newForm : FormList
	{
        /// <summary>
        /// Snapshot of the loaded row, taken only in Edit mode and otherwise null; save passes it
        /// as the original row for the keyed update, and CheckValid uses it to tell whether the key
        /// was changed.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Working table whose first row is set as gridMain's DataContext; save and CheckValid read
        /// and write Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// XAML resource object; EnableEditMode sets its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        public newForm()
		{
			this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            // Delete gets the agree/don't agree/cancel buttons at construction, and newForm_Loaded
            // sets them again.
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                this.ConfirmGV.ButtonType = ButtonTypes.AgreeDontAgreeCancel;
            }
        }

        /// <summary>
        /// Caps each text box at the length the table's field list reports for its column.
        /// txtma_bpts.MaxLength set here is later used to drop generated codes that are too long,
        /// so this must run before the action switch in newForm_Loaded.
        /// </summary>
        private void LoadForm()
        {          
            DataTable dmcolTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtma_bpts.MaxLength = ListFunc.GetLengthColumn(dmcolTable, "ma_bpts");
            txtten_bpts.MaxLength = ListFunc.GetLengthColumn(dmcolTable, "ten_bpts");
            txtten_bpts2.MaxLength = ListFunc.GetLengthColumn(dmcolTable, "ten_bpts2");
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
		{
            this.LoadForm();
            // The key box is found by the name "txt" plus the key column; if SqlTableKey is
            // ma_bpts this finds txtma_bpts, and if no box matches, the focus step is skipped.
            TextBox txt = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txt != null)
            {
                txt.SelectAll();
                txt.Focus();                
            }

			switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
					{
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            DataRow dr = newDataTable.NewRow();
                            // Automatic key numbering happens only when option M_AUTO_LIST_NUM is
                            // "1"; otherwise the new row's key is left for the user to type.
                            if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                // Incrementing from the current key applies only when a current
                                // key exists and the DmdmInfo entry for this table has
                                // increase_type 2.
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string newcode = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    // A generated code is used only if it is non-empty and fits
                                    // the key box; for example, a 9-character code against a
                                    // MaxLength of 8 is dropped and the fallback below supplies
                                    // the key.
                                    if (!string.IsNullOrEmpty(newcode) && newcode.Length <= this.txtma_bpts.MaxLength)
                                        dr[StartUp.SqlTableKey] = newcode;
                                }

                                // Fallback when no key has been set yet: GetNewMadm's result is
                                // trimmed and used.
                                if (string.IsNullOrEmpty(dr[StartUp.SqlTableKey].ToString().Trim()))
                                    dr[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName).Trim();
                            }

                            // The row is added only after its key is filled, so the bound grid
                            // shows the prepared key.
                            newDataTable.Rows.Add(dr);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
						break;
					}
				case ActionTask.Edit:
					{
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            newDataTable.Rows[0]["ma_bpts"] = newDataTable.Rows[0]["ma_bpts"].ToString().Trim();
                            if(newDataTable.Rows.Count > 0 )
                            {
                                // The key is trimmed so that it matches the trimmed text box text
                                // compared in CheckValid; the snapshot below is taken after
                                // trimming, so OldRow holds the trimmed key too.
                                newDataTable.Rows[0][StartUp.SqlTableKey] = newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                                OldRow = newDataTable.Copy();
                            }


                            // dbo.CheckDeleteListId is asked about the current key; a result of
                            // zero or less makes the key box read-only and moves focus to the box
                            // named "txt" plus SqlTableObjectName.
                            SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;

                            int res = (int)StartupBase.SysObj.ExcuteScalar(cmd);
                            if (res <= 0)
                            {
                                if (txt != null)
                                    txt.IsReadOnly = true;

                                TextBox txt1 = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                                if (txt1 != null)
                                {
                                    txt1.SelectAll();
                                    txt1.Focus();
                                }                              
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
						break; 
					}
                 case ActionTask.Delete:
                        {
                            try
                            {
                                // Cleared first so that closing without confirming returns nothing
                                // to the caller.
                                StartUp.LastEditTable = null;
                                newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                                this.ConfirmGV.ButtonType = ButtonTypes.AgreeDontAgreeCancel;
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                            break;
                        }
                 case ActionTask.Repair:
				{                
					try
					{
                        // Repair applies the same numbering rules as Add, but to the loaded first
                        // row instead of a new one; here the GetNewMadm result is stored without
                        // trimming.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string newcode = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newcode) && newcode.Length <= this.txtma_bpts.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = newcode;
                            }

                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
					}
					catch(Exception ex)
					{
                        ErrorLog.CatchMessage(ex);
					}
					break;
				}
			}
			
			// Bound after the switch so the grid sees the prepared row; if a case threw, whatever
			// newDataTable holds at that point is bound.
			this.gridMain.DataContext = newDataTable;
		}

        /// <summary>
        /// For Delete, it returns a copy of the loaded row without touching the database; for other
        /// actions it stamps audit fields, writes the row and publishes the live table.
        /// </summary>
        private void save()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                StartUp.LastEditTable = newDataTable.Copy();
                return;
            }

            // Marks the row unchanged before the audit columns below are written.
            newDataTable.AcceptChanges();	 
			
            //Thong tin nguoi nhap
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // Thong tin search
			if (newDataTable.Columns.Contains("search"))
			{
                // The search column is rebuilt only when the table has one; the table is passed by
                // ref, so it may be replaced.
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
			}
            
            // Edit stamps the modification date, time and user, then updates by key with OldRow as
            // the original values; if OldRow is null, nothing is written but LastEditTable is
            // still set.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                } 
            }
            else
            {
                // Add and Repair both stamp the modification columns and the creation columns
                // ending in 0, then insert the row.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);

            }

            // The caller receives the live table itself, not a copy.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Runs its checks in a fixed order: empty key, invalid characters, existing key, nested
        /// key, then empty name. Each later check runs only while ok is still true, so at most one
        /// message is shown, with the first tab selected and focus on the failing box. Any
        /// exception during the database checks is logged and counts as invalid.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;
            if (txtma_bpts.Text.Trim() == String.Empty)
            {
                if (ok)
                {
                    this.TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(290, StartupBase.SysObj, "Chưa vào mã bộ phận sử dụng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtma_bpts.Focus();
                    ok = false;
                }
            }

            if (txtma_bpts.Text.Trim() != "")
            {
                if (ok)
                {
                    string chk = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_bpts.Text.Trim());
                    if (chk != "")
                    {
                        if (ok)
                        {
                            this.TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(295, StartupBase.SysObj, "Mã không được chứa các ký tự [" + chk + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_bpts.SelectAll();
                            this.txtma_bpts.Focus();
                            ok = false;
                        }
                    }
                    if (ok)
                    {
                        try
                        {
                            bool check = true;
                            // In Edit, the existence and nesting checks count only if the key
                            // changed; for example, an old key "BP01" still "BP01" sets check to
                            // false, so a database hit on the record itself is not rejected.
                            if (StartUp.currActionTask == ActionTask.Edit)
                            {
                                if (ok)
                                {
                                    check = false;
                                    if (!OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim().Equals(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                    {
                                        check = true;
                                    }
                                }
                            }
                            // dbo.CheckExistListId is asked about the typed key; a positive result
                            // rejects it when check is true.
                            SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_bpts.Text.Trim();
                            int res = (int)StartupBase.SysObj.ExcuteScalar(cmd);
                            if (res > 0)
                            {
                                if (check)
                                {
                                    this.TabInfor.SelectedIndex = 0;
                                    ExMessageBox.Show(300, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtma_bpts.SelectAll();
                                    this.txtma_bpts.Focus();
                                    ok = false;
                                }    
                            } 
                            if(ok)
                            {
                                if(check)
                                {
                                    // The nesting check gets the original key when editing and an
                                    // empty string otherwise, and it runs only when the key is new
                                    // or changed.
                                    string oldstr = "";
                                    if (StartUp.currActionTask == ActionTask.Edit)
                                    {
                                        oldstr = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                                    }
                                    if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_bpts.Text.Trim(), oldstr))
                                    {
                                        this.TabInfor.SelectedIndex = 0;
                                        ExMessageBox.Show(305, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        txtma_bpts.SelectAll();
                                        this.txtma_bpts.Focus();
                                        ok = false;
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            ok = false;
                        }
                    }
                }
            }

            // The name is checked last, and only if all the key checks passed.
            if (ok && txtten_bpts.Text.Trim() == "")
            {
                this.TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(310, StartupBase.SysObj, "Chưa vào tên bộ phận sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtten_bpts.Focus();
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Trimming on focus removes trailing padding from the loaded value before the user edits
        /// it.
        /// </summary>
        private void txtma_bpts_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_bpts.Text = txtma_bpts.Text.Trim();
            txtma_bpts.SelectAll();
        }

        /// <summary>
        /// Public entry for toggling the edit-mode resource flag that the XAML reads.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // Delete confirmation passes the loaded row back through save(), which sets
            // LastEditTable, and then closes the window.
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                save();
                this.Close();
                return;
            }
            // Other actions save only after validation passes; on failure the window stays open
            // with focus on the bad field.
            if (CheckValid())
            {
                save();
                // Resets the action to View before closing; the Closed handler does the same for
                // every other way of closing.
                StartUp.currActionTask = ActionTask.View;
                this.Close();
            }
        }

        /// <summary>
        /// Every close resets the shared action to View, so a later form does not inherit Add, Edit
        /// or Delete.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.View;
        }

        /// <summary>
        /// Cancel clears LastEditTable, so the caller sees no result even if save ran earlier.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        #region FormList_PreviewKeyUp
        /// <summary>
        /// Escape acts like cancel only when no modifier key is held; Ctrl+Escape and similar are
        /// ignored.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    this.Close();
                }
            }
        }
        #endregion
    }
}
