/*
 * Runs a maintenance screen for free-field group codes. A selection dialog picks the free-field
 * number and group type, the static table names are switched to match, and a FrameBrowse grid is
 * shown whose keys and toolbar buttons lead to the add, edit, view, copy, delete and print
 * handlers. The handlers share static state (currActionTask, currSqlTableKey, titleWindow, title),
 * and each refuses to start unless currActionTask is None; frm_Closed puts it back to None.
 * showWindow opens FrmNHTD and reloads the grid from whatever the form leaves in LastEditTable.
 * Outside callers use the Extend_oBrowse_Command methods, which set the table names themselves and
 * return LastEditTable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SysLib;
using SmErrorLib;
using SmDefine;
using SmReport;
using LordeVik;
using System.Windows.Controls;


namespace COTDNHTD
{
    /// <summary>
    /// All working state is static, so Run, the grid handlers and the Extend_oBrowse_Command entry
    /// points all read and overwrite the same table names and task fields.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string SqlTableName = "dmnhtd";
        public static string sqlTableView = "dmnhtd";
        public static string TableName = "dmtd";
        public static string ma_danh_muc = "dmnhtd";
        /// <summary>
        /// Composite key with parts separated by ';'. strKeyValue builds currSqlTableKey in this
        /// field order, and GetRow splits both strings and pairs them by position, so the two must
        /// keep the same order.
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";
        /// <summary>
        /// Works as a busy flag: the handlers return early unless it is None, and frm_Closed, the
        /// end of Xoa and the failure paths reset it.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = String.Empty; // Biến lưu khóa chính của đối tượng đang chọn
        public static string titleWindow = String.Empty;     // Tiêu đề form

        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Cleared by Extend_oBrowse_Command; after the dialog closes, showWindow reloads the grid
        /// from its first row when it is not null.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static DataRow CommandInfo;

        /// <summary>
        /// These defaults are replaced first by the menu parameter and then by the selection dialog
        /// in Run.
        /// </summary>
        public static string Tudo="2";
        public static string Loai_nh = "2";

        /// <summary>
        /// The command's "parameter" column split on ';'. For example, "3;1" gives Tudo "3" and
        /// Loai_nh "1".
        /// </summary>
        public static string[] Parameter =null;

        public static string title;
        public static FrameBrowse oBrowse;
        public static int M_User_Id;
        public static string M_User_Name;

        /// <summary>
        /// Order matters here: the command info must be read before the dialog, because it supplies
        /// the parameter, both titles and, later, the report file. The table names are switched
        /// only after the user confirms, and the grid is built only after the tables are found to
        /// exist.
        /// </summary>
        public override void Run()
        {

            Namespace = "COTDNHTD";
            // Mở form chọn Tự do
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                CotdnhtdLoc frm = new CotdnhtdLoc();
                // Splitting an empty string still gives one empty element, so Length is at least 1
                // and an empty parameter sets Tudo to "".
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');
                if (Parameter.Length > 0)
                    Tudo = Parameter[0];
                if (Parameter.Length > 1)
                    Loai_nh = Parameter[1];
                // The "bar" column gives the title when M_LAN is "V"; any other language uses
                // "bar2".
                frm.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                frm.ShowDialog();
                // Returning here leaves the table names as they were, because the user closed the
                // dialog without choosing.
                if (frm.isClose) return;

                // The dialog's values override whatever the menu parameter supplied.
                Tudo = frm.txtTd.Value.ToString();
                Loai_nh = frm.txtloai_nh.Value.ToString();
                // Only Tudo "1" keeps the base names. Any other value is appended, e.g. "2" gives
                // dmnhtd2 and dmtd2. ma_danh_muc gets the suffix in both branches, so "1" yields
                // "dmnhtd1".
                if (!Tudo.Equals("1"))
                {
                    SqlTableName = "dmnhtd" + Tudo;
                    sqlTableView = "dmnhtd" + Tudo;
                    TableName = "dmtd" + Tudo;
                    ma_danh_muc = "dmnhtd" + Tudo;
                }
                else
                {
                    SqlTableName = "dmnhtd";
                    sqlTableView = "dmnhtd";
                    TableName = "dmtd";
                    ma_danh_muc = "dmnhtd" + Tudo;
                }
                // If any of the three objects is absent as a table or view, the dialog is closed
                // and Run ends without a message.
                if (!TableExists(SqlTableName) || !TableExists(sqlTableView) || !TableExists(TableName))
                {
                    frm.Close();
                    return;
                }
                // int.Parse throws if user_id is not numeric; the catch below logs it.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                
                // Single quotes in Loai_nh are doubled so the value stays inside the SQL string
                // literal of the browse filter.
                oBrowse = new FrameBrowse(SysObj, ma_danh_muc, "loai_nh = '" + Loai_nh.Replace("'", "''") + "'");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()).ToString();
                // The leading space is added only when Tudo is non-empty, so the title does not
                // end in a stray space.
                string s = string.IsNullOrEmpty(Tudo) ? "" : " " + Tudo;

                title = M_LAN.Equals("V") ? "nhóm tự do" + s : "free field" + s + " group";                

                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);

                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
                oBrowse.frmBrw.ShowInTaskbar = true;
                
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.LanguageID = "COTDNHTD_2";
                // ShowDialog blocks until the browse window closes; only then is the selection
                // dialog closed.
                oBrowse.ShowDialog();

                frm.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Looks the name up in sys.objects, limited to user tables ('U') and views ('V'), and
        /// passes it as an NVarChar(128) parameter rather than concatenating it.
        /// </summary>
        private static bool TableExists(string name)
        {
            SqlCommand Cm = new SqlCommand("select count(*) from sys.objects where name = @name and type in ('U', 'V')");
            Cm.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = name;
            return (int)SysObj.ExcuteScalar(Cm) > 0;
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {

        }

        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        void ToolBar_Cm_DoiMa()
        {
            PhanNhom();
        }
        void ToolBar_Cm_In()
        {
            In();
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            // View and edit need a selected record; Them does not.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.View;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + title : "View " + title + " information";

            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {

        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        void Them()
        {
            // Them does not require a selected record, so currSqlTableKey may be "". GetRow
            // ignores the key in Add mode.
            if (currActionTask != ActionTask.None)
                return;

            currActionTask = ActionTask.Add;
            currSqlTableKey = strKeyValue();
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + title;

            showWindow();
        }
        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + title : "Edit " + title + " information";

            showWindow();
        }
        void Xoa()
        {
            // currActionTask is set to Delete before the permission check because CheckPermission
            // takes the current task. It is reset to None at the end of every branch that does not
            // throw.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;

            int lh = 0;
            string mnh = string.Empty;            

            // The group type and code are read from the grid row's underlying DataRowView. If
            // there is no data record, lh stays 0 and mnh empty, and CheckExisTDMaNHTD treats 0
            // like any type other than 1 or 2.
            Infragistics.Windows.DataPresenter.DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (activeRecord != null && activeRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                // dong du lieu
                DataRowView activeRowView = activeRecord.DataItem as DataRowView;
                lh = int.Parse(activeRowView["loai_nh"].ToString());
                mnh = activeRowView["ma_nh"].ToString();
            }

            // Deletion goes ahead only when no row in TableName refers to this group code.
            if (!CheckExisTDMaNHTD(lh, mnh))
            {
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    if (ExMessageBox.Show(690, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Xóa bỏ
                        deleteRowByKey(SqlTableName);
                        oBrowse.frmBrw.ReloadData(); // Load lại danh sách
                        // When the filtered list ends up empty, GetLastRow fetches the highest
                        // loai_nh/ma_nh row from the whole table, without the browse filter, and
                        // hands it to ReloadData.
                        if (oBrowse.frmBrw.dt.Rows.Count == 0)
                        {
                            DataTable dtLastRow = GetLastRow(SqlTableName);
                            if (dtLastRow.Rows.Count > 0)
                            {
                                oBrowse.frmBrw.ReloadData(dtLastRow.Rows[0]);
                            }
                        }
                       
                    }
                }
                else
                {
                    ExMessageBox.Show(695, SysObj, "Không có quyền xóa!", "Xac nhan nhap lieu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                ExMessageBox.Show(700, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }            

            currActionTask = ActionTask.None;
            
        }
        void Copy()
        {
            // Copy uses the selected row's key as currSqlTableKey, just as Sua does, but with
            // ActionTask.Copy.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = (M_LAN.Equals("V") ? "Them " : "Add ") + title;

            showWindow();
        }
        void PhanNhom()
        {
            FrmDMPhanNhom frm = new FrmDMPhanNhom();
            frm.ShowDialog();
        }

        void In() {

            // The fields come from the browse's "full_field" definition and are read from
            // sqlTableView without the loai_nh filter. The default view is then sorted by type and
            // code, and DSCopyWithFilter is given the grid's full data before the report preview.
            SqlCommand Cm = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(Cm);
            ds.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rm.Preview(ds);
               
        }

        /// <summary>
        /// Joins the selected row's key cell values in SqlTableKey order, e.g. loai_nh 2 and ma_nh
        /// "A01" give "2;A01". Returns "" when no data record is active.
        /// </summary>
        string strKeyValue()
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return "";
            string[] strKeys = SqlTableKey.Split(';');
            string key = string.Empty;
            string keyField = string.Empty;
            for (int i = 0; i < strKeys.Count(); i++)
            {
                keyField = strKeys[i];
                if (i == strKeys.Count() - 1)
                    key += oBrowse.ActiveRecord.Cells[keyField].Value.ToString();
                else
                    key += oBrowse.ActiveRecord.Cells[keyField].Value.ToString() + ";";
            }
            return key;
        }

        #region Delete Row in Case
        /// <summary>
        /// Reads the row back from the database by currSqlTableKey before deleting. If the row is
        /// no longer there, nothing is deleted.
        /// </summary>
        public void deleteRowByKey(string tableName)
        {
            //Load lại bản ghi
            DataTable dtCurr = GetRow(tableName);
            if (dtCurr != null && dtCurr.Rows.Count > 0) // Có bản git nằm dưới cơ sở dữ liệu
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtCurr.Rows[0], SysObj);
            }
        }

        /// <summary>
        /// The group type picks which column of TableName holds the group code: 1 means nh_td1, 2
        /// means nh_td2, and any other value means nh_td3. The code is passed as Char(8). Returns
        /// true when at least one row uses the code.
        /// </summary>
        public static bool CheckExisTDMaNHTD(int loai_nh, string ma_nh)
        {
            SqlCommand Cm = new SqlCommand();
            if (loai_nh == 1) { 
                Cm.CommandText = "Select count(ma_td) From " + TableName + " Where nh_td1 = @nh_td1";
                Cm.Parameters.Add("@nh_td1", SqlDbType.Char, 8).Value = ma_nh;
            }
            else if (loai_nh == 2)
            {
                Cm.CommandText = "Select count(ma_td) From " + TableName + " Where nh_td2 = @nh_td2";
                Cm.Parameters.Add("@nh_td2", SqlDbType.Char, 8).Value = ma_nh;
            }
            else {
                Cm.CommandText = "Select count(ma_td) From " + TableName + " Where nh_td3 = @nh_td3";
                Cm.Parameters.Add("@nh_td3", SqlDbType.Char, 8).Value = ma_nh;
            }
            int count = 0;
            count = (int)SysObj.ExcuteScalar(Cm);
            if (count > 0)
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region API for external system
        /// <summary>
        /// Each of these variants fixes the three table names for one free-field number and passes
        /// that number on; it is used only in the title. ma_danh_muc is not changed.
        /// </summary>
        public DataTable Extend_oBrowse_Command_dmnhtd1(SysObject SysObj, ActionTask Mode,
                                                    string curr_ma_NHTD)
        {
            SqlTableName = "dmnhtd";
            sqlTableView = "dmnhtd";
            TableName = "dmtd";
            return Extend_oBrowse_Command(SysObj, Mode, curr_ma_NHTD, "1");
        }

        public DataTable Extend_oBrowse_Command_dmnhtd2(SysObject SysObj, ActionTask Mode,
                                                    string curr_ma_NHTD)
        {
            SqlTableName = "dmnhtd2";
            sqlTableView = "dmnhtd2";
            TableName = "dmtd2";
            return Extend_oBrowse_Command(SysObj, Mode, curr_ma_NHTD, "2");
        }

        public DataTable Extend_oBrowse_Command_dmnhtd3(SysObject SysObj, ActionTask Mode,
                                                    string curr_ma_NHTD)
        {
            SqlTableName = "dmnhtd3";
            sqlTableView = "dmnhtd3";
            TableName = "dmtd3";
            return Extend_oBrowse_Command(SysObj, Mode, curr_ma_NHTD, "3");
        }

        public void Extend_oBrowse_SetProperties(SysObject SysObj, ActionTask Mode, string properties)
        {
            if (string.IsNullOrEmpty(properties)) return;
            // Expects "name=value" pairs separated by ';'. For example, "loai_nh=2;x=1" sets
            // Loai_nh to "2" and ignores x. Entries without '=' are skipped, and only the text
            // between the first and second '=' is used as the value.
            string[] paraLst = properties.Split(';');
            string[] paraNameValue;
            string paraKey;
            foreach (string para in paraLst)
            {
                if (string.IsNullOrEmpty(para)) continue;
                paraNameValue = para.Split('=');
                if (paraNameValue.Length < 2) continue;
                paraKey = paraNameValue[0];
                switch (paraKey)
                {
                    case "loai_nh":
                        Loai_nh = paraNameValue[1];
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The permission is checked here and again in showWindow. LastEditTable is cleared on
        /// entry, so the caller gets only what this call's form left in it.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode,
                                                    string curr_ma_NHTD, string _nhom_)
        {
            // The mode is stored before the permission check because CheckPermission reads
            // currActionTask.
            currActionTask = Mode;
            LastEditTable = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                title = M_LAN.Equals("V") ? "nhóm tự do " + _nhom_ : "free field " + _nhom_ + " group";
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared StartupBase.SysObj with the caller's object, so later
                    // database calls in this class use it.
                    StartupBase.SysObj = SysObj;
                    // GetRow splits this value on ';' and pairs the parts with loai_nh and ma_nh
                    // in order.
                    currSqlTableKey = curr_ma_NHTD.Trim();
                    switch (Mode)
                    {
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + title;
                            break;
                        case ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + title : "Edit " + title + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + title : "View " + title + " information";
                            break;
                    }
                    showWindow();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                ExMessageBox.Show(3690, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Null when permission was refused; otherwise whatever the form left in LastEditTable
            // during this call.
            return LastEditTable;
        }
        #endregion

        #region showWindow
        /// <summary>
        /// Permission is checked again for the current task. On refusal the task is reset so the
        /// handlers can run again.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNHTD frm = new FrmNHTD();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        // The focus call is queued at Background priority, so it runs after the
                        // dispatcher's higher-priority work for the newly opened form.
                        frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => frm.ConfirmGV.pnlButton.btnOk.Focus()));
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                       
                        break;
                    case ActionTask.Add:                        
                        frm.EnableEditMode(true);
                        
                        break;
                }
                // The Closed handler resets currActionTask to None once the form closes.
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();
                if (currActionTask == ActionTask.View) return;
                // oBrowse is null when only the external entry points are used, so in that case
                // the grid reload is skipped.
                if (LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]); // reload lai du lieu
            }
            else
            {
                ExMessageBox.Show(710, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                    "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        #endregion

        #region GetRow
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dtTable = null;
            SqlCommand Cm = new SqlCommand();

            try
            {
                string commandText = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    commandText += "1=0";
                }
                else
                {
                    DataTable fieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] keyValues = currSqlTableKey.Split(';');
                    string[] keyFields = SqlTableKey.Split(';');

                    for (int i = 0; i < keyFields.Count(); i++)
                    {
                        if (i > 0) commandText += " and";
                        DataRow[] fieldRows = fieldList.Select("name='" + keyFields[i] + "'");
                        commandText += " " + keyFields[i] + "=@" + keyFields[i];

                        Cm.Parameters.Add("@" + keyFields[i], ListFunc.GetSqlDBType(fieldRows[0]["datatype"].ToString())).Value = keyValues[i];
                    }
                }

                Cm.CommandText = commandText;
                dtTable = SysObj.ExcuteReader(Cm).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dtTable;
        }

        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable dtTable = null;

            try
            {
                // Returns at most one row, the one with the highest loai_nh and then the highest
                // ma_nh. On a SqlException it returns null.
                string commandText = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (SqlCommand Cm = new SqlCommand())
                {
                    Cm.CommandText = commandText;
                    dtTable = SysObj.ExcuteReader(Cm).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dtTable;
        }
        #endregion
        

        public void frm_Closed(object sender, EventArgs e)
        {
            // Clearing the task here lets the grid handlers start a new action after any FrmNHTD
            // window closes.
            currActionTask = ActionTask.None;
        }

    }
}
