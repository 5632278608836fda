/*
 * Runs a browse-and-edit screen over the tkhddtdv table, keyed by ma_dvcs. Run loads the command
 * settings for Menu_Id, builds a FrameBrowse, wires function keys and toolbar buttons to handlers,
 * and then blocks in the browse dialog. Each handler records the chosen action and key in static
 * fields. showWindow then checks permission and opens newForm, while GetRow and deleteRowByKey
 * read the same fields to find or delete the record. Extend_oBrowse_Command lets other code drive
 * the same detail window and get LastEditTable back. All state is static, so one action runs at a
 * time, gated by currActionTask being None.
 */
using System;
using System.Linq;
using JalroTra;
using SysLib;
using LorlaNor;
using SmErrorLib;
using System.Data;
using System.Data.SqlClient;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using System.Windows;

namespace smHDDT
{
    public class StartUp : StartupBase
    {
        //Definition
        //--------------------------------------------------------------
        
        public static string sqlTableUpdateName = "tkhddtdv";
        /// <summary>
        /// One table serves as the browse source (sqlTableName), the delete and change-code target
        /// (sqlTableUpdateName) and the report source (sqlTableView).
        /// </summary>
        public static string sqlTableName = "tkhddtdv";
        public static string sqlTableView = "tkhddtdv";
        /// <summary>
        /// May name several key columns separated by ';'. GetRow pairs them by position with the
        /// ';'-separated values in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_dvcs";
        public static string SqlTableObjectName = "ten_kn";
		
        /// <summary>
        /// TableName appears in permission messages and in titles opened through
        /// Extend_oBrowse_Command. The two other names appear in titles opened from the grid,
        /// chosen by M_LAN.
        /// </summary>
        public static string TableName = "khai báo tài khoản hóa đơn điện tử theo đơn vị";
        public static string TableName_CatDau = "khai bao tai khoan hoa don dien tu theo don vi";
        public static string TableName_CatDau2 = "define account electronic invoice in units";

        /// <summary>
        /// Acts as a single-action guard: the grid and toolbar handlers return at once unless this
        /// is None. GetRow and showWindow read it to decide what to load and how to open the form.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Key value of the record being acted on, taken either from the active grid row or from
        /// the caller of Extend_oBrowse_Command.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set to true when the detail window is opened through Extend_oBrowse_Command.
        /// </summary>
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Returned by Extend_oBrowse_Command. When it is non-null after the detail dialog closes,
        /// its first row is passed to ReloadData; the code here only clears it.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static string Parameter = "";
        
        /// <summary>
        /// Command row for Menu_Id. Run reads parameter, bar and bar2 from it, and In reads
        /// rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

		//Functions/Subs
		//--------------------------------------------------------------
        public override void Run()
        {
            StartupBase.Namespace = "smHDDT";
            try
            {
                // M_LAN must be set before the title and every later title choice: "V" picks the
                // bar column, anything else picks bar2.
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                Parameter = CommandInfo["parameter"].ToString().Trim();

                // Everything after this depends on oBrowse, which the handlers read for the active
                // record and use to reload the grid.
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj, sqlTableName);
                
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")?CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());

                SysFunc.LoadIcon(oBrowse.frmBrw);

                // Function keys and toolbar buttons share the same worker methods. F3 and the edit
                // button both go through Sua, F4 and the new button through Them, Ctrl+F4 and the
                // copy button through Copy, and F8 and the delete button through Xoa.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(this.oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(this.oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(this.oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(this.oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(this.oBrowse_F6);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(this.oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(this.ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(this.ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(this.ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(this.ToolBar_Cm_Copy);

                oBrowse.frmBrw.ShowInTaskbar = true;

                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "smHDDT_1";

                // Blocks until the browse window closes; every handler runs while this call is
                // waiting.
                oBrowse.ShowDialog();

            }
            catch (Exception ex)
            {
                // Any failure while building or showing the browse is logged here, and Run then
                // returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns parent itself if it is a XamDataGrid,
        /// otherwise the first grid found under its children in order, or null.
        /// </summary>
        private XamDataGrid FindDataGrid(DependencyObject parent)
        {
            if (parent == null) return null;
            if (parent is XamDataGrid)
                return (XamDataGrid)parent as XamDataGrid;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = FindDataGrid(VisualTreeHelper.GetChild(parent, i));
                if (child != null && child is XamDataGrid)
                    return (XamDataGrid)child as XamDataGrid;
            }
            return null;
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            this.Copy();
        }

        private void ToolBar_Cm_DoiMa()
        {
            this.DoiMa();
        }

        private void ToolBar_Cm_Copy()
        {
            this.Copy();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void ToolBar_Cm_Xoa()
        {
            this.Xoa();
        }

        private void ToolBar_Cm_Sua()
        {
            this.Sua();
        }

        private void ToolBar_Cm_Moi()
        {
            this.Them();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // View needs a selected row. Its key is read without trimming, unlike in Them and
            // Copy.
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = SmDefine.ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " + TableName_CatDau : "View " + TableName_CatDau2;
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            this.Sua();
        }

        /// <summary>
        /// Sets the Edit action and the key first so the permission check and the query see them.
        /// On denial it resets the action and reloads the grid before returning.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = SmDefine.ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // The key value is passed as a Char parameter rather than placed in the text;
                    // the table name is fixed in the string.
                    SqlCommand cmd =
                        new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", "tkhddtdv", SqlTableKey ));
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;

                    DataTable oTable = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(1820, StartupBase.SysObj, "Không có quyền sửa [" + TableName + "]!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
                oBrowse.frmBrw.ReloadData();
                return;
            }

            // showWindow checks permission again before opening newForm.
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa " + TableName_CatDau : "Edit " + TableName_CatDau2;
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            this.Them();
        }

        /// <summary>
        /// Adding does not need a selected row. If one exists, its trimmed key is recorded,
        /// although GetRow in Add mode matches no row whatever the key.
        /// </summary>
        private void Them()
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;

            currActionTask = SmDefine.ActionTask.Add;

            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }

            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau2;
            showWindow();
        }

        /// <summary>
        /// Uses the same title as Them, but needs a selected row and sets the Copy action, so the
        /// form opens editable.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = SmDefine.ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau2;
            showWindow();
        }
        
        private void oBrowse_F6(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Trims the key cell of the active record in place before handing the browse to
        /// ChangeListID, so that call sees the key without trailing blanks; for example, a Char
        /// value "A01   " becomes "A01".
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            // Caption for the change dialog, chosen by M_LAN, followed by the name field ten_kn.
            string[] objObjects = { StartupBase.M_LAN.Equals("V") ? "Đổi mã tài khoản" : "Change account code", "ten_kn" };
            DataRecord oRecord = oBrowse.ActiveRecord;
            oRecord.Cells[SqlTableKey].Value = oRecord.Cells[SqlTableKey].Value.ToString().Trim();
            LorlaNor.SysFunc.ChangeListID(StartupBase.SysObj, sqlTableUpdateName, oBrowse,
                                       SqlTableKey, objObjects);
        }
       
        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// The select lists the browse's full_field columns from the view. DSCopyWithFilter then
        /// writes the grid's current data into that set by ref, before the report named by rep_file
        /// previews it.
        /// </summary>
        private void In()
        {
            DataSet oDs = StartupBase.SysObj.ExcuteReader(new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView));
            SmReport.ReportManager report = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref oDs, 0);

            report.Preview(oDs);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Unlike Sua, this resets the action to None and reloads the grid on every path out,
        /// whether the delete ran, was declined or was refused.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != SmDefine.ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = SmDefine.ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    SqlCommand cmd =
                        new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", "tkhddtdv", SqlTableKey ));
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    DataTable oTable = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                    // The default button is No, so only an explicit Yes deletes.
                    if (
                        ExMessageBox.Show(1810, StartupBase.SysObj,
                                 "Có chắc chắn xóa không?",
                                 "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // currActionTask is Delete here, so GetRow looks the row up by
                        // currSqlTableKey rather than returning the empty Add result.
                        deleteRowByKey(sqlTableUpdateName);
                    }

                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(1820, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            currActionTask = SmDefine.ActionTask.None;

            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// Deletes nothing when GetRow returns null after a SQL error or finds no row. Otherwise
        /// only the first matching row is passed on.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable lst = GetRow(tableName);

            if (lst != null && lst.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, lst.Rows[0],StartupBase.SysObj);
        }

        #region Extend Functions

        /// <summary>
        /// Lets another screen run the detail window for this table with its own SysObject, mode
        /// and key, and returns LastEditTable. It replaces StartupBase.SysObj with the caller's
        /// object before showing the window.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            // Cleared so a caller never receives a table from an earlier call.
            LastEditTable = null;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                // Modes other than Add, Copy, Edit and View match no case. For those, nothing
                // opens and null is returned, while currActionTask keeps that mode.
                switch (Mode)
                {
                    case SmDefine.ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            // On failure the action is reset, so later handlers are not blocked by
                            // the guard.
                            ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        break;
                    case SmDefine.ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }

                        break;


                    case SmDefine.ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa " + TableName : "Edit " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }

                        break;
                    case SmDefine.ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " + TableName : "View " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }

                        break;
                }
            }
            else
            {
                // titleWindow here still holds whatever title was set before this call.
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }

            return LastEditTable;
        }

        private void showWindow()
        {
            // Checked again here because showWindow is reached both from the grid handlers and
            // from Extend_oBrowse_Command.
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm frmdetail = new newForm();

                // View opens the form read-only, while Edit, Copy and Add open it editable. Any
                // other action leaves the form's default.
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        frmdetail.EnableEditMode(false);

                        break;
                    case SmDefine.ActionTask.Edit:
                        frmdetail.EnableEditMode(true);

                        break;
                    case SmDefine.ActionTask.Copy:
                        frmdetail.EnableEditMode(true);

                        break;
                    case SmDefine.ActionTask.Add:
                        frmdetail.EnableEditMode(true);

                        break;
                }

                // The dialog is modal, so the code below runs only after the form closes.
                frmdetail.ShowDialog();

                // View never reloads the grid.
                if (currActionTask == SmDefine.ActionTask.View) return;

                // Reloads only when LastEditTable is set. oBrowse stays null if Run has not been
                // called, as when only Extend_oBrowse_Command is used.
                if (LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        #endregion

        //FUNCTIONS
        //--------------------------------------------------------------
         public static DataTable GetRow(string sqlTableName)
        {
            // Builds a select from currActionTask and currSqlTableKey. For example, with
            // SqlTableKey "ma_dvcs" and key "A01", the text becomes "select * from tkhddtdv where
            // ma_dvcs=@ma_dvcs" with @ma_dvcs set to "A01". Returns null if the query raises
            // SqlException.
            DataTable lst = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string cmdText = "select * from " + sqlTableName + " where ";

                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    // Add matches no row, giving an empty table that still has the table's
                    // columns.
                    cmdText += "1=0";
                }
                else
                {
                    // Column list of the table; each key column's datatype field sets the
                    // SqlDbType of its parameter.
                    DataTable lstField = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    // Names and values pair by position, so key names "A;B" with value "1;2" give
                    // " A=@A and B=@B". The value must have at least as many parts as there are
                    // key names.
                    string[] lstKeyValue = currSqlTableKey.Split(';');
                    string[] lstsqlTableKey = SqlTableKey.Split(';');

                    for (int i = 0; i < lstsqlTableKey.Count(); i++)
                    {
                        if (i > 0) cmdText += " and";
                        // The key column must appear in the field list, since row 0 of the match
                        // is read.
                        DataRow[] lstarow = lstField.Select("name='" + lstsqlTableKey[i] + "'");

                        cmdText += " " + lstsqlTableKey[i] + "=@" + lstsqlTableKey[i];
                        cmd.Parameters.Add("@" + lstsqlTableKey[i], ListFunc.GetSqlDBType(lstarow[0]["datatype"].ToString())).Value = lstKeyValue[i];
                    }
                }

                cmd.CommandText = cmdText;
                lst = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return lst;

        }
        
        /// <summary>
        /// Picks one language part of a string joined by "*|". When M_LAN is "V" (any case,
        /// trimmed), the result is the part before the first separator; any other M_LAN gives the
        /// second part. For example, "Xem*|View" gives "Xem" or "View". Blank input gives an empty
        /// string.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string result = string.Empty;
            string[] lstctr = { "*|" };

            if(!string.IsNullOrEmpty(lstString.Trim()))
            {
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    result = lstString.Split(lstctr, StringSplitOptions.None)[0];
                }
                else
                {
                    result = lstString.Split(lstctr, StringSplitOptions.None)[1];
                }
            }

            return result;
        }
    }
}
