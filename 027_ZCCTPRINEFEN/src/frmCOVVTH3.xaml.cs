/*
 * Filter window for a report. OK validates the dates and project code, writes the chosen values
 * into StartUp.dtInfo row 0, hides the window and calls StartUp.CallReport with SQL condition
 * strings. F3 runs a stored procedure and lists its rows in a FormBrowse1 window, held in the
 * static oBrowseF3, whose keys and toolbar trigger edit, add and delete. StartUp.sActionTask is
 * the shared state for these actions: it holds "Edit" or "Add" while a NewFrm dialog is open,
 * "Delete" during a deletion and "None" otherwise, and frm_Closed resets it.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using System.Data;
using SysLib;
using System.Windows.Input;
using DalnoLio;
using Infragistics.Windows.Controls;
using LorlaNor.SM.FormBrowse1;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;

namespace ZCCT_PRINEFEN
{
    public partial class FrmCOVVTH3 : SmReport4.FormFilter
    {
        /// <summary>
        /// Static, so the V_ methods and the handlers can reach the browse window; it stays null
        /// until F3 has been pressed once.
        /// </summary>
        public static FormBrowse1 oBrowseF3 = null;
        public FrmCOVVTH3()
        {
            InitializeComponent();
            this.BindingSysObj = DalnoLio.StartupBase.SysObj;
            this.DisplayLanguage = DalnoLio.StartupBase.M_LAN;
            this.Loaded += FrmFilter_Loaded;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch gets the system object and table list here, before OK can call
            // _GenerateSQLString on it.
            this.GridSearch.SysObj = DalnoLio.StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        #region DEVELOPER CODING HERE

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValid())
            {
                // When focus is inside an autocomplete lookup box, that box's own lost-focus check
                // runs first, and OK is dropped if the check fails, so an unchecked typed code
                // never reaches the report.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var texBoxAuto = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (texBoxAuto.ParentControl != null)
                    {
                        if (!texBoxAuto.ParentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                }

                // The advanced filter is generated and pending grid edits are committed before
                // GetAdvStringCondition reads GridSearch.arrStrFilter[0] in the CallReport call
                // below.
                this.GridSearch._GenerateSQLString();
                this.GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                // Row 0 of dtInfo must already exist; the dates are stored as culture-dependent
                // short date strings with the time part removed.
                StartUp.dtInfo.Rows[0]["StartDate"] =
                    Convert.ToDateTime(txtngay_ct1.Value).Date.ToShortDateString();
                StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(txtngay_ct2.Value).Date.ToShortDateString();
                StartUp.dtInfo.Rows[0]["ma_vv"] = txtma_vv.Text.Trim();
                // Both name columns come from the lookup row matched for the project code,
                // whatever the display language.
                StartUp.dtInfo.Rows[0]["ten_vv"] = txtma_vv.RowResult["ten_vv"].ToString().Trim();
                StartUp.dtInfo.Rows[0]["ten_vv2"] = txtma_vv.RowResult["ten_vv2"].ToString().Trim();
                this.Hide();
                // Passes the raw date values rather than the strings stored above, plus both
                // condition strings and the template index from cbmau_bc converted to Int16.
                StartUp.CallReport(true, txtMaDVCS.Text.Trim(), txtma_vv.Text.Trim(), txtngay_ct1.Value, txtngay_ct2.Value,
                    GetStringCondition(), GetAdvStringCondition(), Convert.ToInt16(cbmau_bc.Value));
            }
        }
        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // No matched lookup row clears the name label; otherwise M_LAN "V" shows ten_vv and
            // any other language shows ten_vv2.
            if (txtma_vv.RowResult == null)
            {
                tblten_vv.Text = "";
            }
            else
                tblten_vv.Text = StartupBase.M_LAN == "V"
                    ? txtma_vv.RowResult["ten_vv"].ToString()
                    : txtma_vv.RowResult["ten_vv2"].ToString();

        }

        public string GetStringCondition()
        {
            // Starting from "1=1" lets each filter be appended with AND. Example: project AB'1 and
            // unit 01 give " 1=1  AND ma_vv = 'AB''1' AND ma_dvcs like '01%'". Quotes are doubled
            // so the value stays inside its literal, and the unit is a prefix match.
            string condition = " 1=1 ";
            if (!String.IsNullOrEmpty(txtma_vv.Text))
                condition += $" AND ma_vv = '{txtma_vv.Text.Replace("'", "''")}'";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
                condition += $" AND ma_dvcs like '{txtMaDVCS.Text.Replace("'", "''")}%'";
            return condition;
        }

        public string GetAdvStringCondition()
        {
            string condition = " 1 = 1 ";
            // Only the first entry of arrStrFilter is used; when it is empty the result is just "
            // 1 = 1 ".
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                condition += $" AND {this.GridSearch.arrStrFilter[0]}";
            return condition;
        }

        /// <summary>
        /// The checks run in a fixed order: start date empty, start date invalid, end date empty,
        /// end date invalid, start after end, project code empty. Each check is guarded by bCheck,
        /// so only the first failure shows a message and moves focus.
        /// </summary>
        private bool CheckValid()
        {
            bool bCheck = true;
            if (bCheck && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(
                    4265,
                    StartupBase.SysObj,
                    ("Ngày lọc chứng từ không hợp lệ!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtngay_ct1.Focus();
            }

            if (bCheck && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(
                    4270,
                    StartupBase.SysObj,
                    ("Ngày lọc chứng từ không hợp lệ!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            if (bCheck && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(
                    4280,
                    StartupBase.SysObj,
                    ("Ngày lọc chứng từ không hợp lệ!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtngay_ct2.Focus();
            }

            if (bCheck && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(
                    4285,
                    StartupBase.SysObj,
                    ("Ngày lọc chứng từ không hợp lệ!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }

            // Both values are known to be non-null by this point, so the nullable comparison
            // compares the two dates.
            if (bCheck && (DateTime?) txtngay_ct1.Value > (DateTime?) txtngay_ct2.Value)
            {
                ExMessageBox.Show(
                    4290,
                    StartupBase.SysObj,
                    ("Ngày lọc chứng từ không hợp lệ!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            if (bCheck && string.IsNullOrEmpty(txtma_vv.Text.Trim()))
            {
                ExMessageBox.Show(
                    4295,
                    StartupBase.SysObj,
                    ("Chưa vào mã dự án!"),
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk
                );
                bCheck = false;
                txtma_vv.IsFocus = true;
            }

            return bCheck;
        }

        /// Sửa cách tính 
        private void frmCOVVTH3_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The procedure name is CommandInfo["store_proc"] plus "_F3". The title is the second
            // '|'-separated part of Vbrowse1 or Ebrowse1, depending on the language.
            if (e.Key == Key.F3)
            {
                var combo_sp = StartUp.CommandInfo["store_proc"].ToString();
                var title = string.Empty;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    title = StartUp.CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                }

                else
                {
                    title = StartUp.CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                }

                // EXEC on a varchar variable runs the procedure whose name the variable holds, so
                // the name is passed as a parameter rather than written into the command text.
                SqlCommand sql = new SqlCommand("Exec @store");
                sql.Parameters.Add("@store", SqlDbType.VarChar).Value = combo_sp + "_F3";
                DataSet dsthamso = StartupBase.SysObj.ExcuteReader(sql);
                oBrowseF3 = new FormBrowse1(StartupBase.SysObj, dsthamso.Tables[0].DefaultView, title);
                // F3 and the Sua toolbar button edit, F4 and Moi add, F8 and Xoa delete, and Esc
                // closes the browse window.
                oBrowseF3.Esc += oBrowseF3_Esc;
                oBrowseF3.F3 += oBrowseF3_F3;
                oBrowseF3.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowseF3.F4 += oBrowseF3_F4;
                oBrowseF3.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowseF3.F8 += oBrowseF3_F8;
                oBrowseF3.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                // The grid itself is read-only; changes go through NewFrm or V_Xoa.
                oBrowseF3.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowseF3.frmBrw.Title = "Sua cach tinh";
                oBrowseF3.frmBrw.LanguageID = "ZCCT_PRINEFEN_1";
                oBrowseF3.ShowDialog();
            }
        }

        public void V_Sua()
        {

            // The task has to be set before ShowWindow, because ShowWindow chooses the dialog
            // title from it.
            StartUp.sActionTask = "Edit";
            this.ShowWindow();
        }

        // Add info 
        public void V_Moi()
        {
            StartUp.sActionTask = "Add";
            this.ShowWindow();
        }

        public void V_Xoa()
        {
            DataRecord rcr = FrmCOVVTH3.oBrowseF3.ActiveRecord as DataRecord;
            // Only real data records can be deleted, not group or summary rows, and the
            // confirmation defaults to No.
            if (rcr != null && rcr.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(4045, StartupBase.SysObj,
                        "Có chắc chắn xóa không ?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Deletion is abandoned if another action is still marked as running, and then
                    // the state is left unchanged.
                    if (!StartUp.sActionTask.Equals("None")) return;
                    string Key_var = rcr.Cells["field_name"].Value.ToString().Trim();

                    StartUp.sActionTask = "Delete";

                    // ToTable copies the grid's view in display order, so the ActiveRecord's
                    // DataItemIndex gives the matching row in this copy.
                    DataTable dt = (oBrowseF3.frmBrw.oBrowse.DataSource as DataView).ToTable();

                    deleteRowByKey("zc_cp_lk", "field_name", Key_var, dt, StartupBase.SysObj);

                    StartUp.sActionTask = "None";
                }
            }
        }

        /// <summary>
        /// Deletes the row from the database by its key column, and only when the call returns 1 or
        /// more removes it from the local copy, then rebinds the grid to that copy.
        /// </summary>
        private void deleteRowByKey(string tableName, string strKey, string key, DataTable dt,
            SysLib.SysObject SysObj)
        {
            if (oBrowseF3.ActiveRecord != null)
            {
                int index = oBrowseF3.ActiveRecord.Index;
                int indexData = oBrowseF3.ActiveRecord.DataItemIndex;
                int visIndex = oBrowseF3.ActiveRecord.VisibleIndex;
                int i = ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[indexData], SysObj);
                if (i >= 1)
                {
                    dt.Rows[indexData].Delete();
                    dt.AcceptChanges();
                    oBrowseF3.DataGrid.DataSource = dt.DefaultView;
                    // Reselection is deferred to Background priority so it runs after the grid has
                    // rebuilt its records from the new source. Example: deleting visible row 3
                    // with 10 rows left selects row 2, the one above; deleting the last row
                    // selects the new last one; row 0 stays at 0 through Math.Max.
                    oBrowseF3.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(delegate
                        {
                            if (oBrowseF3.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visIndex)
                                oBrowseF3.frmBrw.oBrowse.ActiveRecord = oBrowseF3.frmBrw.oBrowse.RecordManager
                                    .GetFilteredInDataRecords()
                                    .ElementAt(Math.Max(visIndex - 1, 0));
                            else
                                oBrowseF3.frmBrw.oBrowse.ActiveRecord = oBrowseF3.frmBrw.oBrowse.RecordManager
                                    .GetFilteredInDataRecords()
                                    .LastOrDefault();
                            // A second deferred pass moves to the last record if the chosen one
                            // ended up hidden, shown by a VisibleIndex of -1.
                            oBrowseF3.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                new Action(delegate
                                {
                                    if (oBrowseF3.frmBrw.oBrowse.ActiveRecord != null &&
                                        oBrowseF3.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                        oBrowseF3.frmBrw.oBrowse.ActiveRecord = oBrowseF3.frmBrw.oBrowse.RecordManager
                                            .GetFilteredInDataRecords()
                                            .LastOrDefault();
                                }));
                        }));
                }
            }
        }

        private void ShowWindow()
        {
            // The title depends on sActionTask and M_LAN; for any task other than the three
            // listed, NewFrm keeps its default title.
            NewFrm frm = new NewFrm();

            // Tùy chọn header
            switch (StartUp.sActionTask)
            {
                case "Edit":
                    frm.Title = "Sua dorsarel viec";
                    if (StartupBase.M_LAN != "V")
                    {
                        frm.Title = "Edit job";
                    }

                    break;
                case "Add":
                    frm.Title = "Them dorsarel viec";
                    if (StartupBase.M_LAN != "V")
                    {
                        frm.Title = "Add job";
                    }

                    break;
                case "Delete":
                    frm.Title = "Xoa dorsarel viec";
                    if (StartupBase.M_LAN != "V")
                    {
                        frm.Title = "Delete job";
                    }

                    break;
            }

            frm.Closed += frm_Closed;

            // The dialog gets the active record, or else the first record, which is also made
            // active; if the list is empty, currRecord is left unset.
            if (oBrowseF3.ActiveRecord != null && oBrowseF3.ActiveRecord.Index != -1)
            {
                frm.currRecord = oBrowseF3.ActiveRecord;
            }
            else
            {
                if (oBrowseF3.frmBrw.oBrowse.Records.Count > 0)
                {
                    frm.currRecord = oBrowseF3.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    oBrowseF3.frmBrw.oBrowse.ActiveRecord = oBrowseF3.frmBrw.oBrowse.Records[0];
                }
            }

            // Modal; when it closes, frm_Closed resets sActionTask to "None".
            frm.ShowDialog();
        }

        private void frm_Closed(object sender, EventArgs e)
        {
            StartUp.sActionTask = "None";
        }

        private void ToolBar_Cm_Sua()
        {
            this.V_Sua();
        }

        private void oBrowseF3_F3(object sender, EventArgs e)
        {
            this.V_Sua();
        }

        private void ToolBar_Cm_Moi()
        {
            this.V_Moi();
        }

        private void oBrowseF3_F4(object sender, EventArgs e)
        {
            this.V_Moi();
        }

        private void ToolBar_Cm_Xoa()
        {
            this.V_Xoa();
        }

        private void oBrowseF3_F8(object sender, EventArgs e)
        {
            this.V_Xoa();
        }

        private void oBrowseF3_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse1).frmBrw.Close();
        }

        #endregion
    }
}
