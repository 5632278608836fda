/*
 * Runs a browse screen for asset groups. It first asks for a group type in the CotdLoc dialog,
 * then lists the dmnhts rows of that type and routes grid keys and toolbar commands to view, add,
 * edit, copy, delete, print and the grouping form. The shared static currActionTask acts as a
 * one-action-at-a-time guard: handlers proceed only while it is None, and frm_Closed sets it back
 * to None when the edit form closes. The handlers record the active row's key in currSqlTableKey,
 * set a title and call showWindow, which opens FrmNhTs after a permission check.
 * Extend_oBrowse_Command lets other forms open the same edit popup without the browse and returns
 * LastEditTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

using JalroTra;

using System.Linq;

using LorlaNor.SM.FrameBrowse;
using System.Windows.Input;

using System.Windows.Threading;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;


namespace FANHTS
{
    public class StartUp : StartupBase
    {
        #region //Khai bao bien

        /// <summary>
        /// Menu command row loaded in Run; its "parameter", "bar"/"bar2" (title by language) and
        /// "rep_file" fields are read here.
        /// </summary>
        public static DataRow CommandInfo;

        public static string SqlTableName = "dmnhts";
        public static string sqlTableView = "v_dmnhts";

        /// <summary>
        /// Key columns joined by ';'. strKeyValue builds values in this order and GetRow splits
        /// currSqlTableKey by the same positions, so "1;TS01" pairs loai_nh=1 and ma_nh=TS01.
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";

        public static string TableName;


        /// <summary>
        /// Guard for the current action; the Add, Edit, Copy, View and Delete handlers check it is
        /// None before starting, and CheckPermission and GetRow read it to know what is being done.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Semicolon-joined key values of the row being viewed, edited, copied or deleted, in
        /// SqlTableKey order.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared at the start of Extend_oBrowse_Command; after the edit form closes, a non-null
        /// value makes showWindow reposition the grid on its first row, and Extend_oBrowse_Command
        /// returns it.
        /// </summary>
        public static DataTable LastEditTable = null;

        public static string _parameter = "";

        public static FrameBrowse oBrowse;

        public static int M_User_Id;
        public static string M_User_Name;

        /// <summary>
        /// Group type that filters the browse; set from the CotdLoc dialog in Run or from a
        /// "loai_nh=" entry in Extend_oBrowse_SetProperties.
        /// </summary>
        public static string loai_nh;
        #endregion

        #region//Khai báo hàm

        /// <summary>
        /// Order matters here: user info and command info are read first, the type dialog must
        /// return a value before the browse is built, and every handler is attached before
        /// ShowDialog blocks until the browse closes. Any exception is logged rather than rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "FANHTS";

            try
            {
                // int.Parse throws on a non-numeric user_id, which sends control to the catch
                // below before any window opens.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();

                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                _parameter = CommandInfo["parameter"].ToString();

                CotdLoc frm = new CotdLoc();
                frm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                frm.ShowDialog();
                // Closing the type dialog ends Run without creating the browse, so oBrowse keeps
                // whatever value it had before.
                if (frm.isClose)
                    return;
                loai_nh = frm.txtTd.Value.ToString().Trim();
                // Single quotes are doubled inside the filter literal, so an entry 1'2 becomes
                // loai_nh = '1''2'.
                oBrowse = new FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'");
                oBrowse.frmBrw.Title = (LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()).ToString());
                
                // TableName is appended to every popup title and permission message built later.
                TableName = M_LAN.Equals("V") ? "nhóm tài sản" : "FA group";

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
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);

                // Ctrl+F6 is caught at window level here rather than through the F6 grid event.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

                oBrowse.frmBrw.ShowInTaskbar = true;

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.LanguageID = "FANHTS_2";

                oBrowse.ShowDialog();
            }
            catch(Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        /// <summary>
        /// Relabels the toolbar button named "btnChange" once the window has loaded; if the visual
        /// tree has no such button, nothing changes.
        /// </summary>
        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBarButton btnphannhom = LorlaNor.SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
            if (btnphannhom != null)
            {
                btnphannhom.Text = "Phân nhóm";
                btnphannhom.ToolTip = "Ctrl-F6";
            }
            
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+F6 does not open the
            // grouping form.
            if (e.Key == Key.F6 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                FrmDMPhanNhom frm = new FrmDMPhanNhom();
                frm.ShowDialog();
            }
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

        /// <summary>
        /// View needs an active record; the key captured here is what GetRow uses to load the row.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKey = strKeyValue();
                titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information");

                showWindow();
            }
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

        /// <summary>
        /// Adding needs no active record and leaves currSqlTableKey untouched, because GetRow
        /// ignores the key in Add mode and queries an empty row.
        /// </summary>
        private void Them()
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;

            currActionTask = SmDefine.ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Editing needs both an idle guard and an active record; otherwise the key press does
        /// nothing.
        /// </summary>
        private void Sua()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Edit;
                currSqlTableKey = strKeyValue();
                titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information");

                showWindow();
            }
        }
        

        /// <summary>
        /// Delete runs in place without the popup. The key is captured and the task set to Delete
        /// before CheckPermission, because both the permission check and GetRow read
        /// currActionTask. The guard is set back to None at the end, whichever message was shown.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = strKeyValue();

                currActionTask = SmDefine.ActionTask.Delete;

                int ma_loai = 0;
                string ma_nhom = string.Empty;
                // If the active record is not a data row, ma_loai stays 0 and ma_nhom empty, so
                // CheckExistsMaNhTs falls to its nh_ts3 branch. A non-numeric loai_nh cell makes
                // int.Parse throw.
                DataRecord rec = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (rec != null && rec.RecordType == RecordType.DataRecord)
                {
                    ma_loai = int.Parse(rec.Cells["loai_nh"].Value.ToString());
                    ma_nhom = rec.Cells["ma_nh"].Value.ToString();
                    
                }

                // A group still referenced by any dmts row cannot be deleted.
                if (CheckExistsMaNhTs(ma_loai, ma_nhom) == false)
                {
                    if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        if (ExMessageBox.Show(690,SysObj,("Có chắc chắn xóa không?"), "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            deleteRowByKey(SqlTableName);
                            oBrowse.frmBrw.ReloadData();
                            // When the reloaded grid is empty, the grid is repositioned on the
                            // last dmnhts row by loai_nh, ma_nh descending, taken from the whole
                            // table and not limited to the chosen type.
                            if (oBrowse.frmBrw.dt.Rows.Count == 0)
                            {
                                DataTable tbDmdm = GetLastRow(SqlTableName);

                                if (tbDmdm.Rows.Count > 0)
                                {
                                    oBrowse.frmBrw.ReloadData(tbDmdm.Rows[0]);
                                }
                            }
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(695,SysObj,("Không có quyền xóa!"), "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    ExMessageBox.Show(700, SysObj, ("Đã có phát sinh không được xóa!"), "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                

                
                
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        /// <summary>
        /// Same checks as Sua, but in Copy mode with the "Add new" title, so the popup opens on the
        /// active row's key.
        /// </summary>
        private void Copy()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Copy;
                currSqlTableKey = strKeyValue();
                titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;

                showWindow();
            }
        }

        private void PhanNhom()
        {
            
            FrmDMPhanNhom frm = new FrmDMPhanNhom();
            frm.ShowDialog();
        }

        private void In()
        {
            // The column list comes from the browse's "full_field" setting and is read from the
            // view v_dmnhts, not from the base table.
            SqlCommand cmd = new SqlCommand("select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView );

            DataSet data = SysObj.ExcuteReader(cmd);
            data.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";

            SmReport.ReportManager myReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // The grid's current data and the dataset are passed to DSCopyWithFilter before the
            // report file named in CommandInfo previews the dataset.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref data, 0);
            myReport.Preview(data);
        }

        /// <summary>
        /// Joins the active record's key cells in SqlTableKey order with ';' and no trailing
        /// separator, e.g. loai_nh 2 and ma_nh "A01" give "2;A01". It assumes ActiveRecord is not
        /// null, which each caller checks first.
        /// </summary>
        private string strKeyValue()
        {
            string[] vSqlTableKey = SqlTableKey.Split(';');
            string kq = string.Empty;
            string strKey = string.Empty;

            for (int i = 0; i < vSqlTableKey.Count();i++)
            {
                strKey = vSqlTableKey[i];
                if (i == vSqlTableKey.Count() -1 )
                    kq += oBrowse.ActiveRecord.Cells[strKey].Value.ToString();
                else
                    kq += oBrowse.ActiveRecord.Cells[strKey].Value.ToString() + ";";
            }

            return kq;
        }

        /// <summary>
        /// Reloads the row by currSqlTableKey through GetRow, which builds a keyed query because
        /// the task is not Add, and deletes only when that row still exists.
        /// </summary>
        public void deleteRowByKey(string tableName)
        {
            DataTable rowDeleteFields = GetRow(tableName);

            if (rowDeleteFields != null && rowDeleteFields.Rows.Count > 0)
            {
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, rowDeleteFields.Rows[0], SysObj);
            }
        }

        /// <summary>
        /// The group type chooses which dmts column is counted: 1 uses nh_ts1, 2 uses nh_ts2, any
        /// other value nh_ts3. For type 2 and code "A01" it counts dmts rows with nh_ts2 = 'A01'
        /// and returns true when the count is above zero. The code is passed as an 8-character Char
        /// parameter.
        /// </summary>
        public static bool CheckExistsMaNhTs(int loai_nh, string ma_nh)
        {
            SqlCommand cmd = new SqlCommand();
            if (loai_nh == 1)
            {
                cmd.CommandText = "Select count(so_the_ts) From dmts Where nh_ts1 = @nh_ts1";
                cmd.Parameters.Add("@nh_ts1", SqlDbType.Char, 8).Value = ma_nh;
            }
            else if (loai_nh == 2)
            {
                cmd.CommandText = "Select count(so_the_ts) From dmts Where nh_ts2 = @nh_ts2";
                cmd.Parameters.Add("@nh_ts2", SqlDbType.Char, 8).Value = ma_nh;
            }
            else
            {
                cmd.CommandText = "Select count(so_the_ts) From dmts Where nh_ts3 = @nh_ts3";
                cmd.Parameters.Add("@nh_ts3", SqlDbType.Char, 8).Value = ma_nh;
            }
            int flag = 0;
            flag = (int)SysObj.ExcuteScalar(cmd);
            if (flag > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region// Called from lookupedit in other form

        /// <summary>
        /// Ham dung lay du lieu khi click vao luoi de nhap lieu
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="Mode"></param>
        /// <param name="curr_ma_nhts"></param>
        /// <returns></returns>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string curr_ma_nhts)
        {
            // Entry point for other forms: the mode is stored, the last result cleared, and
            // permission checked before any window opens. Add, Edit and View each set SysObj, the
            // key and the title, call showWindow, which checks permission again, and set the guard
            // back to None, also when an exception is logged.
            currActionTask = Mode;
            LastEditTable = null;
            M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {


                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case SmDefine.ActionTask.Add:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;

                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        break;
                    case SmDefine.ActionTask.Edit:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;

                            // The caller's key string must follow SqlTableKey order, e.g.
                            // "1;TS01".
                            currSqlTableKey = curr_ma_nhts;
                            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information");
                            showWindow();
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        break;
                    case SmDefine.ActionTask.View:
                        try
                        {

                            JalroTra.StartupBase.SysObj = SysObj;

                            currSqlTableKey = curr_ma_nhts;
                            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information");
                            showWindow();
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = SmDefine.ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(705, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
            // LastEditTable is cleared on entry, so it holds only what this call's edit form left.
            return LastEditTable;
        }

        /// <summary>
        /// Ham xu ly cac noi dung properties khi mo ra
        /// </summary>
        /// <param name="properties">loai_nh=1</param>
        public void Extend_oBrowse_SetProperties(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string properties)
        {
            // Parses "name=value" pairs separated by ';'. Empty segments and segments without '='
            // are skipped, and loai_nh is the only name recognised, so "loai_nh=1;x" sets loai_nh
            // to "1". For "a=b=c" only "b" is taken as the value.
            if (string.IsNullOrEmpty(properties)) return;

            string[] mcount = properties.Split(';');

            foreach (string fields in mcount)
            {
                if (string.IsNullOrEmpty(fields))
                    continue;

                string[] pcount = fields.Split('=');
                if (pcount.Length < 2)
                    continue;

                switch (pcount[0])
                {
                    case "loai_nh":
                        loai_nh = pcount[1];
                        break;
                }
            }
        }

        /// <summary>
        /// Ham dung hien thi popup de nhap lieu
        /// </summary>
        void showWindow()
        {
            // The permission check uses the current task. View mode opens the form read-only and
            // queues focus on the OK button at Background priority, so the focus call runs after
            // the form has loaded. Edit, Copy and Add open it editable. frm_Closed sets the guard
            // back to None when the form closes.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNhTs frm = new FrmNhTs();
                if (currActionTask == SmDefine.ActionTask.View)
                {
                    frm.EnableEditMode(false);
                    frm.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { frm.ConfirmGV.pnlButton.btnOk.Focus(); }));
                }

                switch (currActionTask)
                {
                    case SmDefine.ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;

                    case SmDefine.ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();

                if (currActionTask == SmDefine.ActionTask.View)
                    return;

                // The grid is repositioned only when a result row exists and a browse was built,
                // so calls from Extend_oBrowse_Command without Run skip it.
                if (LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(710, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        #endregion

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable ret = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string strSql = "select * from " + sqlTableName + " where ";

                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    strSql += "1=0";
                    cmd.CommandText = strSql;
                    ret = SysObj.ExcuteReader(cmd).Tables[0];
                }
                else
                {
                    DataTable tbField = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] vSqlTableValues = currSqlTableKey.Split(';');
                    string[] vSqlTableKey = SqlTableKey.Split(';');

                    for (int i = 0; i < vSqlTableKey.Count(); i++)
                    {
                        if (i > 0) strSql += " and";
                        DataRow[] dr = tbField.Select("name='" + vSqlTableKey[i] + "'");

                        strSql += " " + vSqlTableKey[i] + "=@" + vSqlTableKey[i];
                        cmd.Parameters.Add('@' + vSqlTableKey[i], LordeVik.ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = vSqlTableValues[i];
                    }
                }

                cmd.CommandText = strSql;
                ret = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return ret;
        }

        /// <summary>
        /// Returns at most one row, the highest loai_nh then ma_nh. The table is empty when dmnhts
        /// has no rows, and null when a SqlException is logged.
        /// </summary>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable ret = null;
            try
            {
                string strSql = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = strSql;
                    ret = SysObj.ExcuteReader(cmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return ret;
        }

        #region//event

        /// <summary>
        /// Frees the guard so the next key or toolbar action can start once the popup closes.
        /// </summary>
        public void frm_Closed(object sender, EventArgs e)
        {
            currActionTask = SmDefine.ActionTask.None;
        }
        #endregion

    }
}
