/*
 * Runs the browse screen for the dmns personnel list and turns its key presses and toolbar
 * commands into view, add, copy, edit, change-code, print and delete actions. All state lives in
 * static fields, and currActionTask acts as the gate for them. Each command starts only while it
 * is None, sets it to its own mode, and is reset to None once the detail form closes or the action
 * is refused. showWindow loads the record through LoadDMNS into DsNS and opens FrmFATS. After that
 * it writes an audit entry for edits and reloads the grid. Extend_oBrowse_Command gives lookups
 * outside the grid the same entry into showWindow, with IsLoadFromLookUp set.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmVcLib4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace TNCNDmNs
{
    public class StartUp : StartUpTrans
    {
        public static string sqlTableName;
        public static string sqlTableCTName;
        public static string sqlTableCTCTName;
        public static string sqlTableView;
        public static string SqlTableKey;
        /// <summary>
        /// Holds the code the record had before an edit or copy. Sua and Extend_oBrowse_Command
        /// (Edit and Copy) set it before the detail form opens.
        /// </summary>
        public static string ma_ns_old = string.Empty;
        public static FrameBrowse oBrowse;
        public static DataSet DsNS;
        /// <summary>
        /// Only one action can run at a time. Handlers check for None before they start, and
        /// showWindow or Xoa put it back to None when they finish.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// True only while Extend_oBrowse_Command is running. showWindow then skips the edit
        /// snapshot, because that snapshot reads the grid's active record.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// When set, Them reloads the browse with this row after the add form closes.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static int M_THUE_TNCN_NT;

        /// <summary>
        /// Runs once, before the first use of StartUp. It fixes the table, view and key names used
        /// by every query here. It also reads the M_THUE_TNCN_NT system option as an int.
        /// </summary>
        static StartUp()
        {
            sqlTableName = "dmns";
            sqlTableCTName = "ctgtk";
            sqlTableCTCTName = "ctnpt";
            sqlTableView = "v_dmns";
            SqlTableKey = "ma_ns";

            DalnoLio.Sys.SysItem sysItem = DalnoLio.Sys.Option.Val;
            sysItem = sysItem["M_THUE_TNCN_NT"];
            M_THUE_TNCN_NT = sysItem.Int;
        }

        /// <summary>
        /// Sets the namespace, then reads the menu's command info and builds the browse over dmns.
        /// It wires F2–F8, Ctrl+F4 and the toolbar buttons to the shared action methods and shows
        /// the browse modally. Any exception during setup or while the browse is open is logged,
        /// not rethrown.
        /// </summary>
        public override void Run()
        {
            DalnoLio.StartupBase.Namespace = "TNCNDmNs";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(DalnoLio.StartupBase.Menu_Id);

                oBrowse = new FrameBrowse(sqlTableName);
                // The title comes from the "bar" column when the language is "V" and from "bar2"
                // otherwise, passed through Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[DalnoLio.StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_DoiMa);

                oBrowse.frmBrw.LanguageID = "TNCNDmNs_2";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }
        void ToolBar_Cm_Copy()
        {
            Copy();
        }
        void ToolBar_Cm_In()
        {
            In();
        }
        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        void ToolBar_Cm_Sua()
        {
            Sua();
        }
        void ToolBar_Cm_Moi()
        {
            Them();
        }
        void oBrowse_F2(object sender, EventArgs e)
        {
            // F2 opens a read-only view with is_insert 0. It needs a selected row and no running
            // action.
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                showWindow(0);
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit is allowed only when the row's ma_dvcs, trimmed, equals the current unit's code.
        /// For example, a row with "CN1 " matches a current unit of "CN1". Otherwise a message is
        /// shown and no state changes.
        /// </summary>
        private void Sua()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim()))
                {
                    DalnoLio.ExMessageBox.Show(1310, "Không thể sửa tài sản của đơn vị khác!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    currActionTask = SmDefine.ActionTask.Edit;
                    currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                    titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Sua nhan vien" : "Edit fixed asset";
                    // The key is stored trimmed, so later comparisons against the old code ignore
                    // padding.
                    ma_ns_old = (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_ns"].ToString().Trim();//Lưu mã cũ vào biến   

                    showWindow(0);
                }
            }
        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add needs no selected row. It clears the key and calls showWindow with is_insert 1, so
        /// LoadDMNS returns an empty record.
        /// </summary>
        private void Them()
        {
            if (currActionTask == SmDefine.ActionTask.None)
            {
                currActionTask = SmDefine.ActionTask.Add;

                currSqlTableKey = "";
                titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Them nhan vien" : "Add fixed asset";

                showWindow(1);

                // This runs after the modal add form has closed.
                if (LastEditRow != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        /// <summary>
        /// Copy loads the selected record with is_insert 1. showWindow then blanks its keys and
        /// assigns a new code before the form opens.
        /// </summary>
        private void Copy()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Them nhan vien" : "Add fixed asset";

                showWindow(1);
            }
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Changing a code has the same unit check as edit and delete. It does not change
        /// currActionTask, so it does not block other actions.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim()))
                {
                    DalnoLio.ExMessageBox.Show(1315, "Không thể đổi mã tài sản của đơn vị khác!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

                    // When CheckCanF6 returns false, the user must confirm. The default button is
                    // No, and answering No ends the method before the dialog opens.
                    if (!SysFunc.CheckCanF6(sqlTableName, currSqlTableKey))
                    {
                        if (DalnoLio.ExMessageBox.Show(4460, "Mã nhân viên đã có phát sinh trong kỳ khóa sổ. Có chắc chắn đổi mã không?",
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }

                    string oldValue = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                    // The dialog gets the untrimmed old value, which it compares and passes to
                    // ChangeListId. The new-value box starts with the trimmed code. Both name
                    // boxes show ten_ns or ten_ns2, depending on the language.
                    frmChangeListId frm = new frmChangeListId(sqlTableName, oldValue);
                    frm.txtOldValue.Text = oldValue;
                    frm.txtNewValue.Text = oldValue.Trim();
                    frm.txtNameOldValue.Text = oBrowse.ActiveRecord.Cells[DalnoLio.StartupBase.M_LAN.Equals("V") ? "ten_ns" : "ten_ns2"].Value.ToString().Trim();
                    frm.txtNameNewValue.Text = oBrowse.ActiveRecord.Cells[DalnoLio.StartupBase.M_LAN.Equals("V") ? "ten_ns" : "ten_ns2"].Value.ToString().Trim();
                    frm.oBrowse = oBrowse;
                    frm.ShowDialog();
                }
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Printing has no currActionTask guard and needs no selected row. It takes the first
        /// result table of TNCNDmNs-Print and drops rows with a blank ma_ns. It numbers the
        /// remaining rows in stt and previews them with the menu's rep_file report.
        /// </summary>
        private void In()
        {
            SqlCommand cmd = new SqlCommand("EXEC [TNCNDmNs-Print]");
            DataSet ds = Sql.ExcuteReader(cmd);

            SmReport4.ReportManager rptProvider = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString());

            foreach (DataRow r in ds.Tables[0].Rows)
            {
                if (string.IsNullOrEmpty(r["ma_ns"].ToString().Trim()))
                {
                    // Delete only marks the row. It stays in Rows, marked deleted, until
                    // AcceptChanges runs.
                    r.Delete();
                }
            }
            // AcceptChanges removes the marked rows, so the numbering loop below sees only the
            // kept rows. Writing stt to a row still marked deleted would throw.
            ds.AcceptChanges();
            int stt = 1;
            // stt numbers the rows 1 to n with no gaps. For example, if rows A, blank, C are
            // returned, A gets 1 and C gets 2.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                ds.Tables[0].Rows[i]["stt"] = stt;
                stt += 1;
            }
            rptProvider.Preview(ds);
        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// The steps run in order: unit check, delete permission, usage check through
        /// CheckValidDeleteTS, a confirmation that defaults to No, and then the TNCNDmNs-Delete
        /// procedure. Only SqlException is caught here.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["ma_dvcs"].ToString().Trim().Equals(DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim()))
                {
                    DalnoLio.ExMessageBox.Show(1320, "Không thể xóa tài sản của đơn vị khác!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // The key is kept untrimmed here. It is trimmed only when passed to the usage
                    // check.
                    currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

                    currActionTask = SmDefine.ActionTask.Delete;
                    if (SysFunc.CheckPermission(currActionTask, DalnoLio.StartupBase.Menu_Id))
                    {
                        try
                        {
                            // The delete procedure receives the row's stt_rec value, not the code.
                            if (CheckValidDeleteTS(currSqlTableKey.Trim()))
                            {
                                if (DalnoLio.ExMessageBox.Show(1325, "Có chắn chắn xóa không?",
                                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)

                                    DeleteVoucher((oBrowse.ActiveRecord.Cells.Record.DataItem as DataRowView)["stt_rec"].ToString());
                            }
                        }
                        catch (SqlException ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                    }
                    else
                    {
                        DalnoLio.ExMessageBox.Show(1330, "Không có quyền xóa!",
                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // This runs whatever the outcome, whether deleted, refused, cancelled or
                    // failed. The gate is reopened and the grid reloaded.
                    currActionTask = SmDefine.ActionTask.None;

                    oBrowse.frmBrw.ReloadData();
                }
            }
        }

        /// <summary>
        /// A count of 0 from CheckDeleteListDmns blocks the delete. Any other value, including a
        /// negative one, allows it.
        /// </summary>
        private bool CheckValidDeleteTS(string so_the_ts)
        {
            int nt = CheckDeleteListDmns(so_the_ts);
            if (nt == 0)
            {
                DalnoLio.ExMessageBox.Show(1335, "Đã có phát sinh không được xóa!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point for opening the detail form from outside the grid. Mode picks the same case
        /// as the matching key handler, and Current_Ma_tk supplies the key that would come from the
        /// active record. Permission is checked before anything loads.
        /// </summary>
        public void Extend_oBrowse_Command(SmDefine.ActionTask Mode, string Current_Ma_tk)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(currActionTask, DalnoLio.StartupBase.Menu_Id))
            {
                // Set before showWindow so that, in Edit mode, showWindow does not read
                // oBrowse.ActiveRecord. Later in this method it is reset and the gate reopened.
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    //Them                                
                    case SmDefine.ActionTask.Add:
                        try
                        {
                            currSqlTableKey = "";
                            titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Them nhan vien" : "Add fixed asset";

                            showWindow(1);
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    //Copy                                
                    case SmDefine.ActionTask.Copy:
                        try
                        {
                            currSqlTableKey = Current_Ma_tk;
                            ma_ns_old = Current_Ma_tk;
                            titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Them nhan vien" : "Add fixed asset";

                            showWindow(1);
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    //Sua
                    case SmDefine.ActionTask.Edit:
                        try
                        {
                            currSqlTableKey = Current_Ma_tk;
                            ma_ns_old = Current_Ma_tk;//Lưu mã cũ vào biến
                            titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Sua nhan vien" : "Edit fixed asset";

                            showWindow(0);
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    //F2
                    case SmDefine.ActionTask.View:
                        try
                        {
                            currSqlTableKey = Current_Ma_tk;
                            titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Thong tin tai san" : "asset information";

                            showWindow(0);
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
                IsLoadFromLookUp = false;
                currActionTask = SmDefine.ActionTask.None;
            }
            else
            {
                // The message uses whatever titleWindow holds, which is the title from the
                // previous action because this branch does not set it.
                DalnoLio.ExMessageBox.Show(1340, "Không có quyền [" + titleWindow.ToLower() + "]!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                currActionTask = SmDefine.ActionTask.None;
            }
        }

        /// <summary>
        /// is_insert is passed to LoadDMNS: 1 for add and copy, 0 for view and edit. The method
        /// checks permission for currActionTask and loads DsNS. It prepares copy data or an edit
        /// snapshot, then opens FrmFATS modally, writes the edit audit, and reloads the grid.
        /// </summary>
        private void showWindow(int is_insert)
        {
            if (SysFunc.CheckPermission(currActionTask, DalnoLio.StartupBase.Menu_Id))
            {
                // Table 0 of the result is the header row used below, and tables 1 and 2 are the
                // detail rows that a copy clears.
                SqlCommand cmd = new SqlCommand("exec [LoadDMNS] @ma_ns,@is_insert");
                cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = currSqlTableKey;
                cmd.Parameters.Add("@is_insert", SqlDbType.Int).Value = is_insert;

                DsNS = DataProvider.FillCommand(cmd);

                if (currActionTask == SmDefine.ActionTask.View)
                    titleWindow = DalnoLio.StartupBase.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau("Thông tin nhân viên") : "Asset information";
                // A copy becomes a new record of the current unit. Its code is derived or
                // generated, and the national ID and the detail rows' ma_ns are blanked.
                // currSqlTableKey is cleared, so nothing points at the source record afterwards.
                if (currActionTask == SmDefine.ActionTask.Copy)
                {
                    DsNS.Tables[0].Rows[0]["ma_dvcs"] = DalnoLio.StartupBase.SysObj.M_ma_dvcs;

                    // The code is replaced only when the dmdm settings for this table have
                    // increase_type 1 or 2. With any other setting the copied code stays as
                    // loaded.
                    if (DalnoLio.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length > 0)
                    {
                        // Nếu khóa nhất tại dmdm = 2: cho phép tự tăng mã ns 
                        if (DalnoLio.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + sqlTableName + "' and  increase_type = 2").Length > 0)
                        {
                            // With increase_type 2, IncreaseCode derives the next code from the
                            // source key. The result is used only when it is non-empty and no
                            // longer than the ma_ns database field.
                            string increaseMaNs = LorlaNor.SysFunc.IncreaseCode(currSqlTableKey, SqlTableKey, "dmns");

                            if (!String.IsNullOrEmpty(increaseMaNs) && increaseMaNs.Length <= DalnoLio.StartupBase.SysObj.GetDatabaseFieldLength("ma_ns"))
                                DsNS.Tables[0].Rows[0][SqlTableKey] = increaseMaNs;
                        }

                        // If the key is still blank after that step, GetNewMadm supplies a new
                        // code for the table.
                        if (string.IsNullOrEmpty(DsNS.Tables[0].Rows[0][SqlTableKey].ToString().Trim()))
                            DsNS.Tables[0].Rows[0][SqlTableKey] = SysFunc.GetNewMadm(sqlTableName);
                    }
                    DsNS.Tables[0].Rows[0]["cmnd"] = "";
                    for (int i = 0; i < DsNS.Tables[1].Rows.Count; i++)
                        DsNS.Tables[1].Rows[i]["ma_ns"] = "";
                    for (int i = 0; i < DsNS.Tables[2].Rows.Count; i++)
                        DsNS.Tables[2].Rows[i]["ma_ns"] = "";
                    currSqlTableKey = "";
                }

                DataTable dtBefEdit = null;
                // Only a grid edit keeps a before-image. The table is cloned so the snapshot has
                // the same columns without being attached to the grid's table.
                if (currActionTask == SmDefine.ActionTask.Edit && !IsLoadFromLookUp)
                {
                    DataRecord activeRecord = oBrowse.ActiveRecord;
                    DataRowView dr = activeRecord.DataItem as System.Data.DataRowView;
                    DataTable dt = dr.Row.Table;
                    dtBefEdit = dt.Clone();
                    dtBefEdit.Rows.Add(dr.Row.ItemArray);
                }

                FrmFATS frmFATS = new FrmFATS(currActionTask);
                frmFATS.Title = titleWindow;
                // ShowDialog blocks here, so everything below runs after the detail form closes.
                frmFATS.ShowDialog();

                if (currActionTask == SmDefine.ActionTask.View)
                {
                    currActionTask = SmDefine.ActionTask.None;
                }
                else
                {
                    if (currActionTask == SmDefine.ActionTask.Edit)
                    {
                        if (dtBefEdit != null && dtBefEdit.Rows.Count > 0)
                        {
                            // The second row starts as a copy of the snapshot. Only ma_ns, ten_ns
                            // and ten_ns2 are then taken from the form, so any other column in the
                            // after row keeps its old value. WriteF3 logs row 0 as before and row
                            // 1 as after.
                            dtBefEdit.Rows.Add(dtBefEdit.Rows[0].ItemArray);
                            dtBefEdit.Rows[1]["ma_ns"] = frmFATS.txtma_ns.Text.Trim();
                            dtBefEdit.Rows[1]["ten_ns"] = frmFATS.txtten_ns.Text.Trim();
                            dtBefEdit.Rows[1]["ten_ns2"] = frmFATS.tblten_ns2.Text.Trim();
                            Smdmlog4.Dmlog.WriteF3(sqlTableName, dtBefEdit.Rows[0], dtBefEdit.Rows[1]);
                        }
                    }

                    // The grid is reloaded from DsNS whenever its first visible row has a
                    // non-empty ma_ns. For a copy or add this is the key set before the form
                    // opened, or whatever the form left in it.
                    if (oBrowse != null && !String.IsNullOrEmpty(DsNS.Tables[0].DefaultView[0].Row["ma_ns"].ToString()))
                        oBrowse.frmBrw.ReloadData(DsNS.Tables[0].DefaultView[0].Row);

                    currActionTask = SmDefine.ActionTask.None;
                }
            }
            else
            {
                DalnoLio.ExMessageBox.Show(1345, "Không có quyền [" + titleWindow.ToLower() + "]!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                currActionTask = SmDefine.ActionTask.None;
            }
        }

        /// <summary>
        /// The procedure's scalar result is the count. Any exception, including a null result that
        /// cannot be cast, is logged and returns 0, and CheckValidDeleteTS treats 0 as "has
        /// transactions".
        /// </summary>
        public static int CheckDeleteListDmns(string ma_ns)
        {
            int i = 0;
            try
            {
                SqlCommand cmd = new SqlCommand("exec [CheckDeleteListId] @ma_dm,@value,@notvalue");
                cmd.Parameters.Add("@ma_dm", SqlDbType.VarChar).Value = "dmns";
                cmd.Parameters.Add("@value", SqlDbType.VarChar).Value = ma_ns;
                // The semicolon-separated list matches the two detail table names set in the
                // static constructor, plus ctcn30.
                cmd.Parameters.Add("@notvalue", SqlDbType.VarChar).Value = "ctnpt;ctgtk;ctcn30";
                i = (int)Sql.ExcuteScalar(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return i;
        }

        public static void DeleteVoucher(string ma_ns)
        {
            SqlCommand cmd = new SqlCommand("exec [TNCNDmNs-Delete] @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = ma_ns;
            Sql.ExcuteNonQuery(cmd);
        }
    }
}
