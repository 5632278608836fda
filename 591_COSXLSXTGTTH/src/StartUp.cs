/*
 * Runs a module that asks for a filter, optionally copies records with a stored procedure, then
 * loads a header table and a detail table for the chosen year, period and unit. It shows the
 * detail rows in a browse grid whose keys and toolbar commands open a detail window for view,
 * edit, copy or add, delete tagged rows, or pass the detail table to an execute step. Shared state
 * lives in static fields: filterInfo is read after the filter dialog closes, dsTGTH holds both
 * tables, and oBrowse is the grid. currActionTask lets only one action run at a time and is reset
 * when the detail window closes or a delete ends.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using LorlaNor;
using SmDefine;
using LorlaNor.SM.FormBrowse1;
using DalnoLio;
using COSXLSX.TGTTH;
using System.Windows.Controls;
using ToolBarButton = JalroTra.ToolBarButton;

namespace COSXLSX.TGTTH
{
    /// <summary>
    /// Entry class for the module; Run must finish loading CommandInfo, the options and dsTGTH
    /// before any of the grid handlers below can work, since they all read those static fields.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Detail table name; it appears only in the delete-permission message below.
        /// </summary>
        public static string TableName = "cosxlsx-dmtgthct";
        /// <summary>
        /// Guard shared by every action handler: each returns at once unless this is None.
        /// window_Closed, a denied permission in showWindow, and the end of a delete set it back to
        /// None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Filled in Run through Convert.ToInt16, so a user id above 32767 throws an
        /// OverflowException there.
        /// </summary>
        public static int M_User_Id = 0;
        public static SqlCommand cmd;
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds Nam, Ky, Ma_dvcs, Stt_rec and IsCopy, which Run, the delete handler and GetNewStt
        /// read as query parameters.
        /// </summary>
        public static FilterInfo filterInfo = new FilterInfo();
        /// <summary>
        /// After Run, table 0 is named TablePH (header) and table 1 is named TableCT (detail); all
        /// later code finds them by these names.
        /// </summary>
        public static DataSet dsTGTH;
        public static FormBrowse1 oBrowse;
        public static List<FunctionInfo> lstFunctionInfo = new List<FunctionInfo>();

        private static string _M_TK_CL_VT = string.Empty;
        /// <summary>
        /// The getter turns null into an empty string, so readers always get a string.
        /// </summary>
        public static string M_TK_CL_VT
        {
            get { if (!string.IsNullOrEmpty(_M_TK_CL_VT)) return _M_TK_CL_VT; else return string.Empty; } 
            set { _M_TK_CL_VT = value; }
        }
        private static string _M_TALBEMEX_CL_CK = string.Empty;
        public static string M_TALBEMEX_CL_CK
        {
            get { if (!string.IsNullOrEmpty(_M_TALBEMEX_CL_CK)) return _M_TALBEMEX_CL_CK; else return string.Empty; }
            set { _M_TALBEMEX_CL_CK = value; }
        }
        private static object _M_NGAY_GIA_PX = null;
        /// <summary>
        /// The setter stores a DateTime only when the value's trimmed text parses as a date; null
        /// or unparsable input leaves null. Readers therefore get null or a boxed DateTime, never
        /// the raw text.
        /// </summary>
        public static object M_NGAY_GIA_PX
        {
            get { return _M_NGAY_GIA_PX; }
            set
            {
                _M_NGAY_GIA_PX = null;
                if (value != null)
                {
                    DateTime d;
                    if (DateTime.TryParse(value.ToString().Trim(), out d)) _M_NGAY_GIA_PX = d;
                }
            }
        }

        /// <summary>
        /// Replaced in Run by the M_WS_ID option; NewStt_rec uses it as the key prefix.
        /// </summary>
        public static string Ws_id = "A";
        public static string M_FORMAT_stt_rec0 = string.Empty;

        /// <summary>
        /// Reads options, shows the filter dialog, runs the optional copy, loads the data, then
        /// builds and shows the browse grid. ShowDialog at the end blocks until the grid closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.TGTTH";
            // This row supplies the window titles (bar or bar2) and the browse layout (VBrowse1 or
            // EBrowse1), chosen by whether M_LAN is "V".
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_TK_CL_VT = SysObj.GetOption("M_TK_CL_VT").ToString().Trim();
            M_TALBEMEX_CL_CK = SysObj.GetOption("M_TALBEMEX_CL_CK").ToString().Trim();
            Ws_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
            M_FORMAT_stt_rec0 = ((object)SysObj.GetSysVar("M_FORMAT_stt_rec0")).ToString();
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Passes the option text to the object setter above, which parses it to a DateTime or
            // stores null.
            M_NGAY_GIA_PX = SysObj.GetOption("M_NGAY_GIA_PX").ToString().Trim();

            FrmLoc frm = new FrmLoc();

            if (CommandInfo != null)
            {
                frm = new FrmLoc();
                frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Cancelling the filter dialog ends the whole process, so nothing below runs
                // without a filter.
                if (frm.ShowDialog() == false) Environment.Exit(0);
            }

            // The copy runs before the load below, so the grid already shows any rows the
            // procedure copied.
            if (filterInfo.IsCopy)
            {
                cmd = new SqlCommand("Exec [COSXLSX.TGTTH_Copy] @nam,@ky,@ma_dvcs,@stt_rec,@user_id");
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = filterInfo.Nam;
                cmd.Parameters.Add("@ky", SqlDbType.Int).Value = filterInfo.Ky;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = filterInfo.Ma_dvcs;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = filterInfo.Stt_rec;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
                Sql.ExcuteNonQuery(cmd);
            }

            lstFunctionInfo = FunctionInfo.GetList();

            // The procedure must return at least two result sets, because the next lines rename
            // tables 0 and 1.
            cmd = new SqlCommand("Exec [COSXLSX.TGTTH_Get] @nam,@ky,@ma_dvcs");
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = filterInfo.Nam;
            cmd.Parameters.Add("@ky", SqlDbType.Int).Value = filterInfo.Ky;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = filterInfo.Ma_dvcs;
            dsTGTH = Sql.ExcuteReader(cmd);
            dsTGTH.Tables[0].TableName = "TablePH";
            dsTGTH.Tables[1].TableName = "TableCT";
            // The grid binds to this view, so rows appear ordered by stt_rec, then stt, then
            // stt_rec0.
            dsTGTH.Tables["TableCT"].DefaultView.Sort = "stt_rec,stt,stt_rec0";

            string bh_cmd = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dsTGTH.Tables["TableCT"].DefaultView, bh_cmd);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            // Each action is wired both to a key event and to a toolbar command. The toolbar
            // handlers call the key handlers with null arguments, so both paths share one guard.
            oBrowse.F2 += oBrowse_F2;
            oBrowse.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;

            oBrowse.F3 += oBrowse_F3;
            oBrowse.frmBrw.ToolBar.Cm_Sua += v_Sua;

            oBrowse.F4 += oBrowse_F4;
            oBrowse.frmBrw.ToolBar.Cm_Moi += v_Them;

            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += v_Xoa;

            oBrowse.F5 += OBrowse_F5;
            oBrowse.frmBrw.ToolBar.Cm_Copy += v_Copy;

            oBrowse.Ctrl_F4 += oBrowse_Ctrl_F4;

            oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;

            // Inserts an Execute button at toolbar position 4, wired to the same Execute as F5,
            // and moves the existing btnCopy button to position 1.
            object objTBList = oBrowse.frmBrw.ToolBar.FindName("tbList");
            if (objTBList != null)
            {
                ToolBar tb = objTBList as ToolBar;
                ToolBarButton btn = new ToolBarButton();
                btn.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btn.Name = "btnExecute";
                btn.Text = "Thực hiện các bước chọn";
                btn.Text2 = "Perform selection steps";
                btn.ToolTip = "F5";
                btn.ImagePath = "Images\\Execute.png";
                btn.Click += btnExecute_Click;
                tb.Items.Insert(4, btn);

                var lstCtrl = tb.Items.Cast<ToolBarButton>().Select(item => item).ToList();
                if (lstCtrl != null)
                {
                    ToolBarButton btnCopy = lstCtrl.SingleOrDefault(x => x.Name == "btnCopy");
                    if (btnCopy != null) { tb.Items.Remove(btnCopy); tb.Items.Insert(1, btnCopy); }
                }
            }

            oBrowse.frmBrw.LanguageID = "COSXLSX.TGTTH_brw";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// F5 runs the execute step here, not a copy; copying is on Ctrl+F4 and the toolbar Copy
        /// command.
        /// </summary>
        private void OBrowse_F5(object sender, EventArgs e)
        {
            Execute();
        }
        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            Execute();
        }
        /// <summary>
        /// Commits any cell being edited so a just-ticked tag reaches its DataRowView, then accepts
        /// changes. It stops with a message if the table is empty or no row is tagged. Otherwise it
        /// hands the whole detail table, not just the tagged rows, to ExecuteInfo.
        /// </summary>
        private void Execute()
        {
            if (StartUp.oBrowse.DataGrid.ActiveCell != null) StartUp.oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (StartUp.oBrowse.DataGrid.ActiveRecord != null) (StartUp.oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
           
            StartUp.dsTGTH.Tables["TableCT"].AcceptChanges();
            if (StartUp.dsTGTH.Tables["TableCT"].Rows.Count == 0)
            {
                ExMessageBox.Show(270110, StartupBase.SysObj, "Chưa có khai báo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // A tagged row is one whose tag prints as "True". A false value prints "False" and
            // DBNull prints an empty string, so both count as untagged.
            List<DataRowView> lstDrv = StartUp.oBrowse.DataGrid.Records.Select(x => (x as DataRecord).DataItem as DataRowView).Where(x => x["tag"].ToString().Trim().Equals("True")).ToList();
            if (lstDrv.Count == 0)
            {
                ExMessageBox.Show(250101, StartupBase.SysObj, "Chưa chọn khai báo!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ExecuteInfo exec = new ExecuteInfo(StartUp.dsTGTH.Tables["TableCT"]);
            exec.Start();
        }
        /// <summary>
        /// Ctrl+A tags every row and Ctrl+U untags every row. Space with no modifier toggles the
        /// active row, and the Space check reads the live keyboard state rather than e.Key.
        /// </summary>
        private void FrmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.A:
                        SelectAll(true);
                        break;
                    case System.Windows.Input.Key.U:
                        SelectAll(false);
                        break;
                    default: break;
                }
            }
            else
            {
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space)) SelectEntry();
            }
        }
        /// <summary>
        /// Toggles the tag cell of the active data row. A null or DBNull value becomes false, not
        /// true, so an untouched row needs two presses to be tagged.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord r = StartUp.oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;

            Cell cell = r.Cells["tag"];
            if (cell.Value == null || cell.Value is System.DBNull) cell.Value = false; else cell.Value = !(Convert.ToBoolean(cell.Value));
        }
        private void SelectAll(bool tag)
        {
            SysFunc.DataGridSetAllValueColumn(StartUp.oBrowse.DataGrid, tag);
        }

        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }
        /// <summary>
        /// View, edit and copy need an active record; add does not.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = StartUp.oBrowse.ActiveRecord;
            if (r != null)
            {
                if (StartUp.currActionTask != ActionTask.None) return;
                StartUp.currActionTask = ActionTask.View;
                showWindow();
            }
        }
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = StartUp.oBrowse.ActiveRecord;
            if (r != null)
            {
                if (StartUp.currActionTask != ActionTask.None) return;
                StartUp.currActionTask = ActionTask.Edit;
                showWindow();
            }
        }
        private void v_Copy()
        {
            Copy();
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        private void Copy()
        {
            DataRecord r = StartUp.oBrowse.ActiveRecord;
            if (r != null)
            {
                if (StartUp.currActionTask != ActionTask.None) return;
                StartUp.currActionTask = ActionTask.Copy;
                showWindow();
            }
        }
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None) return;
            StartUp.currActionTask = ActionTask.Add;
            showWindow();
        }
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        /// <summary>
        /// Deletes the tagged rows, or the active row when none is tagged. It checks the delete
        /// permission and asks for confirmation first. It then calls the delete procedure with the
        /// filter's stt_rec and a comma-joined stt_rec0 list, removes the rows from the view and
        /// drops the matching header row.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None) return;
            if (StartUp.oBrowse.ActiveRecord == null || StartUp.oBrowse.ActiveRecord.Index == -1) return;

            // Ends editing first, as Execute does, so ticks made just before the delete are
            // counted.
            if (StartUp.oBrowse.DataGrid.ActiveCell != null) StartUp.oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (StartUp.oBrowse.DataGrid.ActiveRecord != null) (StartUp.oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            List<DataRowView> lstDrv = StartUp.oBrowse.DataGrid.Records.Select(x => (x as DataRecord).DataItem as DataRowView).Where(x => x["tag"].ToString().Trim().Equals("True")).ToList();
            if (lstDrv.Count == 0)
            {
                if (StartUp.oBrowse.DataGrid.ActiveRecord == null)
                {
                    ExMessageBox.Show(250101, StartupBase.SysObj, "Chưa chọn khai báo!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                lstDrv.Add(StartUp.oBrowse.ActiveRecord.DataItem as DataRowView);
            }

            if (!SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(1925, "Không có quyền xóa [" + TableName + "]", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!(ExMessageBox.Show(250102, "Có chắc chắn xóa không ?", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)) return;

            string lstStt_rec0 = string.Empty;
            // Joins keys with commas and no spaces: rows with stt_rec0 "001" and "002" give
            // "001,002".
            foreach (DataRowView drv in lstDrv) lstStt_rec0 += (string.IsNullOrEmpty(lstStt_rec0) ? string.Empty : ",") + drv["stt_rec0"].ToString().Trim();
            // Holds the guard during the database call so no other action can start; the last line
            // resets it.
            StartUp.currActionTask = ActionTask.Delete;
            SqlCommand sqlCommand = new SqlCommand("Exec [COSXLSX.TGTTH_Del] @stt_rec, @stt_rec0");
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.Char).Value = filterInfo.Stt_rec;
            sqlCommand.Parameters.Add("@stt_rec0", SqlDbType.VarChar).Value = lstStt_rec0;
            Sql.ExcuteNonQuery(sqlCommand);
            lstDrv.ForEach(x => x.Delete());

            // Removes only the local header row whose trimmed stt_rec equals the filter's; the
            // database side is left to the delete procedure.
            DataRow dr = dsTGTH.Tables["TablePH"].Select().Where(x => x["stt_rec"].ToString().Trim().Equals(filterInfo.Stt_rec)).FirstOrDefault();
            if (dr != null) dsTGTH.Tables["TablePH"].Rows.Remove(dr);
            StartUp.currActionTask = ActionTask.None;
        }
        
        /// <summary>
        /// Opens NewFrm for the current task if the user has permission for it. View opens
        /// read-only, while edit, copy and add are editable; copy is titled as an add. Only Add
        /// sets DataContext here, to a new row built on a Clone of the grid's table. The clone
        /// copies the schema without rows, so that row is not in the grid until other code adds it.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, StartUp.currActionTask, Menu_Id))
            {
                NewFrm frm = new NewFrm();
                string temp = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString().ToLower() : CommandInfo["bar2"].ToString().ToLower());
                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        frm.Title = (M_LAN.Equals("V") ? "Xem " : "View ") + temp;
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.Title = (M_LAN.Equals("V") ? "Sua " : "Edit ") + temp;
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.Title = (M_LAN.Equals("V") ? "Them " : "Add ") + temp;
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        DataRowView drvNew = ((StartUp.oBrowse.DataGrid.DataSource as DataView).Table.Clone()).DefaultView.AddNew();
                        
                        // Numbers the new row one past the highest stt already stored for the
                        // filter's year, period and unit.
                        drvNew["stt"] = GetNewStt();

                        frm.DataContext = drvNew;
                        frm.Title = (M_LAN.Equals("V") ? "Them " : "Add ") + temp;
                        frm.EnableEditMode(true);
                        break;
                }
                // Resets the guard when the window closes, so it is None again once ShowDialog
                // returns.
                frm.Closed += window_Closed;
                frm.ShowDialog();

                DataRecord r = StartUp.oBrowse.ActiveRecord;
                // Redraws the active row's stt cell, which the dialog may have changed.
                if (r != null) r.RefreshCellValue(StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord.FieldLayout.Fields["stt"]);
            }
            else
            {
                // No window opens on this path, so window_Closed never fires; the guard has to be
                // reset here.
                ExMessageBox.Show(1945, "Không có quyền [" + StartUp.titleWindow.ToLower() + "]");
                StartUp.currActionTask = ActionTask.None;
            }
            StartUp.oBrowse.frmBrw.Focus();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Reads a public static property of StartUp by name through reflection. A null value falls
        /// back to the SysObj option with the name upper-cased. The string properties never return
        /// null, so only M_NGAY_GIA_PX can fall back. A name that matches no property makes
        /// GetProperty return null and throws.
        /// </summary>
        public static string GetOptionValue(string optionName)
        {
            object obj = typeof(StartUp).GetProperty(optionName).GetValue(typeof(StartUp), null);
            if (obj != null) return obj.ToString();
            else return ((object)StartupBase.SysObj.GetOption(optionName.ToUpper())).ToString().Trim();
        }
        /// <summary>
        /// Returns the result set at index, or null when the call returns fewer sets.
        /// </summary>
        public static DataTable GetTable(SqlCommand sqlCommand, int index)
        {
            DataSet dataSet = Sql.ExcuteReader(sqlCommand);
            DataTable dataTable = null;
            if (dataSet != null && dataSet.Tables.Count > index) dataTable = dataSet.Tables[index];
            return dataTable;
        }
        public static DataTable GetTable(string query)
        {
            SqlCommand sqlCommand = new SqlCommand(query);
            DataSet dataSet = Sql.ExcuteReader(sqlCommand);
            DataTable dataTable = null;
            if (dataSet != null && dataSet.Tables.Count > 0) dataTable = dataSet.Tables[0];
            return dataTable;
        }
        /// <summary>
        /// Builds the next header key as Ws_id, "TGT" and seven digits. It takes the highest
        /// existing key with that prefix and adds one.
        /// </summary>
        public static string NewStt_rec()
        {
            string stt_rec = "";
            int i = 0;
            SqlCommand maxCmd = new SqlCommand("SELECT MAX(stt_rec) FROM [cosxlsx-dmtgthph] WHERE stt_rec LIKE @Prefix");
            maxCmd.Parameters.Add("@Prefix", SqlDbType.VarChar).Value = Ws_id + "TGT%";
            object obj = Sql.ExcuteScalar(maxCmd);
            // The header table has no stt_rec of this Ws_id, so numbering starts at 1, for example
            // "ATGT0000001".
            if (obj == null || obj == DBNull.Value) return string.Format("{0}TGT{1:0000000}", Ws_id, i + 1);

            stt_rec = obj.ToString();
            // Dropping four characters assumes a one-character Ws_id: "ATGT0000041" gives
            // "0000041", so i is 41 and the result is "ATGT0000042". If the rest does not parse, i
            // stays 0 and the result ends in 0000001.
            stt_rec = stt_rec.Substring(4);
            int.TryParse(stt_rec, out i);
            stt_rec = string.Format("{0}TGT{1:0000000}", Ws_id, i + 1);
            return stt_rec;
        }
        /// <summary>
        /// Returns one past the highest detail stt whose header matches the filter's year, period
        /// (the header's thang column) and unit. ISNULL makes an empty match give 0, so the first
        /// row gets 1, and a maximum of 7 gives 8.
        /// </summary>
        public static int GetNewStt()
        {
            string cmd = @"SELECT ISNULL(MAX(stt),0) stt FROM [cosxlsx-dmtgthct] a 
                WHERE EXISTS(SELECT 1 FROM [cosxlsx-dmtgthph] b 
                    WHERE b.nam = @nam AND b.thang = @ky AND b.ma_dvcs = @ma_dvcs AND b.stt_rec = a.stt_rec)";
            SqlCommand sqlCommand = new SqlCommand(cmd);
            sqlCommand.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.filterInfo.Nam;
            sqlCommand.Parameters.Add("@ky", SqlDbType.Int).Value = StartUp.filterInfo.Ky;
            // A null unit is sent as DBNull. Comparing with it by = matches no header, so the
            // result is 1.
            sqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = (object)StartUp.filterInfo.Ma_dvcs ?? DBNull.Value;
            return int.Parse(Sql.ExcuteScalar(sqlCommand).ToString()) + 1;
        }
    }
}
