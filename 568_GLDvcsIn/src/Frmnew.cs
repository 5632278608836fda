/*
 * Edits one record of the unit table in a modal dialog opened by StartUp.showWindow, working from
 * the shared static state in StartUp. On load it reads the record through StartUp.GetRow, choosing
 * by StartUp.currActionTask, and binds the resulting table to gridMain. On OK, CheckValid must
 * pass before saveCustomer stamps the audit columns, then either updates or inserts the row. It
 * then publishes the table in StartUp.LastEditTable so the browser can reload that row. Closing by
 * any route resets currActionTask to None, which the browser's commands require before they open
 * another form.
 */
using DalnoLio;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameEdit;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GLDvcsIn
{
    /// <summary>
    /// Interaction logic for frmnew.xaml
    /// </summary>
    public partial class FrmNew : FormList
    {
        /// <summary>
        /// Fetched from resources in the constructor; StartUp.showWindow sets its IsEditMode
        /// through EnableEditMode before ShowDialog.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the record as loaded, set only for Edit when a row was found; used as the
        /// old row for the update and to skip the duplicate check when the code is unchanged.
        /// </summary>
        DataTable OldRow = null;

        public FrmNew()
        {
            InitializeComponent();
			FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
			// Starts true for every task except View, so leaving by Esc, Cancel or the window's
			// close box counts as cancelled; only a successful OK sets it false.
			IsCancel = !(StartUp.currActionTask == ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = ConfirmButtonType.OK;
			Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        #region txtMa_dvcs
        /// <summary>
        /// SearchInit resolves the typed code; if nothing matches, the name label and tax field are
        /// cleared, otherwise they are filled from the found row, with the name column chosen by
        /// IsVie.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult == null)
            {
                lblTen_dvcs.Text = "";
                txtMst.Text = "";
            }
            else
            {
                lblTen_dvcs.Text = txtMa_dvcs.RowResult[IsVie ? "ten_dvcs" : "ten_dvcs2"].ToString();
                txtMst.Text = txtMa_dvcs.RowResult["mst"].ToString();
            }
        }
        #endregion

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // For Add, GetRow returns an empty table shaped like the view (WHERE 1=0),
                        // so one new row with status "1" is added to give the bindings a row to
                        // edit.
                        newDataTable = (DataTable)StartUp.GetRow(StartUp.sqlTableView);
						var row1 = newDataTable.NewRow();
						row1["status"] =  "1";
						newDataTable.Rows.Add(row1);
					}
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
					try
					{
						//du lieu rieng
						newDataTable = (DataTable)StartUp.GetRow(StartUp.sqlTableView);
						// Copy gives an independent snapshot, so edits bound to newDataTable do
						// not change OldRow.
						if (newDataTable.Rows.Count > 0)
							OldRow = newDataTable.Copy();
					}
					catch (Exception ex)
					{
						ErrorLog.CatchMessage(ex);
					}
					break;
                case ActionTask.View:
                    try
                    {
                        // View never saves, so no edited table is published for the browser to
                        // reload.
                        StartUp.LastEditTable = null;
                        newDataTable = (DataTable)StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    ConfirmGV.ButtonType = ConfirmButtonType.OK;
                    break;
                case ActionTask.Copy:
                    try
                    {
                        newDataTable = (DataTable)StartUp.GetRow(StartUp.sqlTableView);
                        // Copy keeps the source's ma_dvcs, so CheckValid rejects the save as a
                        // duplicate until the user enters a new code.
                        if (newDataTable.Columns.Contains("mst")) newDataTable.Rows[0]["mst"] = "";
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            gridMain.DataContext = newDataTable;
            // Runs at Background priority, after the bindings have filled the controls, so the
            // lookup refresh reads the bound code before focus is set.
            Dispatcher.BeginInvoke((Action)(() => {
                txtMa_dvcs_PreviewLostFocus(null, null);
                if (StartUp.currActionTask == ActionTask.View) ConfirmGV.pnlButton.btnOk.Focus();
                else txtMa_dvcs.SetFocus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Save du lieu len server
        /// </summary>
        private void saveCustomer()
        {
            // Cleared first so nothing stale is published if the save throws; View returns without
            // writing.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            newDataTable.AcceptChanges();

            // The current user's id and name come from the first row of UserInfo; the id must
            // parse as an int.
            int employee_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // Edit stamps only the modification columns; Add and Copy also fill the columns
            // suffixed 0 with the same time and user.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = employee_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null)
                {
					// The snapshot from load is passed as the old row alongside the edited row.
					ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
				}
            }
            else

            {
                newDataTable.Rows[0]["date"]        =
                newDataTable.Rows[0]["date0"]       = DateTime.Now;

                newDataTable.Rows[0]["time"]        = 
                newDataTable.Rows[0]["time0"]       = DateTime.Now.ToString("HH:mm:ss");

                newDataTable.Rows[0]["user_id"]     = 
                newDataTable.Rows[0]["user_id0"]    = employee_id;

                newDataTable.Rows[0]["user_name"]   = 
                newDataTable.Rows[0]["user_name0"]  = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
			StartUp.LastEditTable = newDataTable;
			// When the saved code matches the current unit (trimmed, case-insensitive), the system
			// options for that unit are refreshed.
			if (txtMa_dvcs.Text.Trim().Equals(StartupBase.SysObj.M_ma_dvcs.Trim(), StringComparison.OrdinalIgnoreCase))
				StartupBase.SysObj.UpdateOptionByCurrentUnit();
		}

        /// <summary>
        /// Xac nhan ro rang du lieu nhap
        /// </summary>
        private bool CheckValid()
        {
            // Any failed check shows a message, switches to the first tab, focuses the code box
            // and returns false.
            bool little = true;

			//Ma khac rong, ton tai tren server va khac ma ban dau
			if (txtMa_dvcs.Text.Trim() == "" || !txtMa_dvcs.CheckLostFocus())
			{
				ExMessageBox.Show(820, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Information);
				TabInfor.SelectedIndex = 0;
				txtMa_dvcs.Focus();
				return false;
			}

			// Example: editing a record loaded as "HN" and leaving "hn" makes rt_b false, so no
			// duplicate lookup runs; changing it to a code already stored fails the check.
			bool rt_b = true;
			if ((OldRow != null) && OldRow.Rows.Count > 0 && (StartUp.currActionTask == ActionTask.Edit))
                rt_b = OldRow.Rows[0]["ma_dvcs"].ToString().Trim().ToUpper() != this.txtMa_dvcs.Text.Trim().ToUpper();

            if (rt_b && IsExistCode(txtMa_dvcs.Text.Trim().ToUpper()))
            {
                ExMessageBox.Show(828, $"Thông tin mã đơn vị cơ sở [{txtMa_dvcs.Text.Trim()}] đã có!", MessageBoxButton.OK, MessageBoxImage.Information);
                TabInfor.SelectedIndex = 0;
                txtMa_dvcs.Focus();
                return false;
            }
            return little;
        }

        /// <summary>
        /// Unit code existed in server
        /// </summary>
        /// <param name="ma_dvcs"></param>
        /// <returns></returns>
        private bool IsExistCode(string ma_dvcs)
        {
            //Check unit code existed
            SqlCommand sqlComm = new SqlCommand("SELECT 1 as tag FROM dmdvcsIn WHERE ma_dvcs = @Ma_dvcs");
            // The code is passed as a VarChar parameter; any row found returns 1.
            sqlComm.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
            var ret = Sql.ExcuteScalar(sqlComm);

            // A null scalar means no row matched, so the code is free.
            if (ret == null || (ret != null && ret.ToString().Trim() != "1"))
                return false;
            return true;
        }

        /// <summary>
        /// Pro: Enable or Disable Text in grid
        /// </summary>
        /// <param name="isEditMode"></param>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View closes without validating or saving; other tasks close only after validation
            // and save succeed.
            if (StartUp.currActionTask == ActionTask.View) { IsCancel = false; Close(); return; }
            else if (CheckValid())
            {
                saveCustomer();
				StartUp.currActionTask = ActionTask.None;
				IsCancel = false;
				Close();
			}
		}

		/// <summary>
		/// Resetting here covers every way of closing, so StartUp's commands can start the next
		/// task.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			StartUp.currActionTask = ActionTask.None;
			base.OnClosed(e);
		}

		private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing LastEditTable stops showWindow from reloading the grid after a cancel.
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Esc cancels; Esc with any modifier key is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape) //Esc
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
    }
}
