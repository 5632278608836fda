namespace Gltk0		/* Gltk0 */
{
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using SysLib;
    using SmDefine;
    using LorlaNor;
    using LordeVik;
    using SmErrorLib;
    using System.Data;
    using JalroTra;
    using LorlaNor.SM.FrameBrowse;
    using LorlaNor.SM.FormBrowse;

    public class StartUp : StartupBase
    {
        public static string sqlTableName = "dmtk0";
        public static string sqlTableView = "v_dmtk0";

        public static string SqlTableKey = "tk0";
        public static string SqlTableObjectName = "ten_tk0";

        public static string TableName = "tài khoản";
        public static string TableName2 = "account";

        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static System.Data.DataRow LastEditRow = null;
        public static FrameBrowse oBrowse;

        public static System.Data.DataRow CommandInfo;

        public static string M_Ma_nt0;

        public static System.Data.DataTable dtRegInfo;

        public override void Run()
        {
            StartupBase.Namespace = "Gltk0";
            try
            {
                M_Ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtRegInfo = SysObj.GetRegInfo();

                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);

                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

                oBrowse.Closing += new FrameBrowse.Form_Closing(oBrowse_Closing);

                oBrowse.frmBrw.LanguageID = "Gltk0Browse";

                oBrowse.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void oBrowse_Closing(object sender, EventArgs e)
        {
            SqlCommand cmd = new SqlCommand("exec [GetListTKContain]");
            System.Data.DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            string Ebrowse;
            FormBrowse oFormBrowse;

            if (M_LAN.Equals("V"))
                Ebrowse = CommandInfo["Vbrowse1"].ToString();
            else
                Ebrowse = CommandInfo["Ebrowse1"].ToString();

            if (dt.DefaultView.Count > 0)
            {
                oFormBrowse = new FormBrowse(SysObj, dt.DefaultView, Ebrowse);
                oFormBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau("Danh sach cac tai khoan long nhau. Hay khai bao lai!") : "Add";

                oFormBrowse.frmBrw.LanguageID = "gltk0_0";

                oFormBrowse.SetRowColorByTag("ftag", "1");

                oFormBrowse.ShowDialog();
            }
            UpdateAll();
        }

        public static void UpdateAll()
        {
            try
            {
                SqlCommand sqlCmd = new SqlCommand("exec GLTK0_CreateDMTK");
                SysObj.ExcuteNonQuery(sqlCmd);

                sqlCmd = new SqlCommand("exec UpdateBacTk");
                SysObj.ExcuteNonQuery(sqlCmd);

                sqlCmd = new SqlCommand("exec UpdateAllLoaiTk");
                SysObj.ExcuteNonQuery(sqlCmd);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString();
                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2 + " information";
                showWindow();
            }
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information";
                if (CheckIsTkMe(currSqlTableKey) > 0)
                {
                    if (ExMessageBox.Show(3235, SysObj, "Tài khoản [" + currSqlTableKey + "] có tài khoản con, có sửa không?",
                     "Xac nhan nhap lieu", System.Windows.MessageBoxButton.YesNo,
                     System.Windows.MessageBoxImage.Question,
                     System.Windows.MessageBoxResult.No) == MessageBoxResult.Yes)
                    {

                        showWindow();

                    }
                    else
                        currActionTask = ActionTask.None;
                }
                else
                {
                    showWindow();
                }
            }
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.Add;
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                showWindow();

                //Load lai danh muc sau khi update
                if (LastEditRow != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        private void Copy()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currActionTask = ActionTask.Copy;
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString();
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                showWindow();

                //Load lai danh muc sau khi update
                if (LastEditRow != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        private void DoiMa()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString().Trim();
                if (CheckIsTkMe(currSqlTableKey.Trim()) > 0)
                {
                    ExMessageBox.Show(3240, SysObj, "Không phải tài khoản chi tiết không đổi được!", "", System.Windows.MessageBoxButton.OK, 
                        System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                oBrowse.ActiveRecord.Cells[SqlTableKey].Value = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                string Ma = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString().Trim();
                string Ten = (oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten_tk0" : "ten_tk02"].Value).ToString().Trim();
                string tk_me = (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["tk_me"].ToString().Trim();
                frmChangeListId frmTmp = new frmChangeListId(SysObj, Ma, tk_me, Ten);
                frmTmp.txtOldValue.Text = Ma;
                frmTmp.txtNewValue.Text = Ma;
                frmTmp.oBrowse = oBrowse;

                frmTmp.Title = M_LAN.Equals("V") ? "Doi ma tai khoan" : "Change account code";
                frmTmp.ShowDialog();
            }
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            System.Data.DataSet dsOrigin = SysObj.ExcuteReader(cmd);
            SmReport.ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsOrigin, "Table");

            oReport.Preview(dsOrigin);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if ((currActionTask == ActionTask.None) && (oBrowse.ActiveRecord != null))
            {
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString();
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        if (CheckValidDeleteTK(currSqlTableKey.Trim()))
                        {
                            if (ExMessageBox.Show(3245, SysObj, "Có chắn chắn xóa không?", "", System.Windows.MessageBoxButton.YesNo, 
                                System.Windows.MessageBoxImage.Question,
                                System.Windows.MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                                UpdateAll();
                            }
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(3250, SysObj, "Không có quyền xóa [" + (M_LAN.Equals("V") ? TableName : TableName2) + "]!",
                        "", System.Windows.MessageBoxButton.OK, 
                        System.Windows.MessageBoxImage.Asterisk);
                }
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }

        public static bool CheckStringContain(string tk, string tk_me)
        {
            if (!string.IsNullOrEmpty(tk_me.Trim()))
            {
                if (tk_me.Length > tk.Length)
                    return false;

                if (!tk.StartsWith(tk_me))
                    return false;
            }
            return true;
        }

        private bool CheckValidDeleteTK(string tk)
        {
            if (CheckIsTkMe(tk) > 0)
            {
                ExMessageBox.Show(3255, SysObj, "Tài khoản [" + tk + "] có tài khoản con, không xóa được!", "", System.Windows.MessageBoxButton.OK, 
                    System.Windows.MessageBoxImage.Asterisk);
                return false;
            }

            int count = CheckDeleteListIdDmtk(sqlTableName, tk);
            if (count <= 0)
            {
                ExMessageBox.Show(3260, SysObj, "Đã có phát sinh không được xóa!", "", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        private void deleteRowByKey(string tableName)
        {
            System.Data.DataTable dt = GetRow(tableName);
            if (dt.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);

                //update da tk: lay tk_me_mới, tk_me_cu trong row bi xóa
                SqlCommand sqlCmd = new SqlCommand("exec UpdateLoaiTk '', @tk_me_old, '', @action");
                sqlCmd.Parameters.Add("@tk_me_old", SqlDbType.VarChar).Value = dt.Rows[0]["tk_me"].ToString().Trim();
                sqlCmd.Parameters.Add("@action", SqlDbType.Char).Value = "d";
                SysObj.ExcuteNonQuery(sqlCmd);
            }
        }

        public System.Data.DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_tk)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                                showWindow();
                            }
                            catch (Exception e)
                            {
                                ErrorLog.CatchMessage(e);
                            }
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                currSqlTableKey = Current_Ma_tk;
                                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information";
                                showWindow();
                            }
                            catch (Exception e)
                            {
                                ErrorLog.CatchMessage(e);
                            }
                            break;
                        }
                    case ActionTask.View:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                currSqlTableKey = Current_Ma_tk;
                                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2 + " information";
                                showWindow();
                            }
                            catch (Exception e)
                            {
                                ErrorLog.CatchMessage(e);
                            }
                            break;
                        }
                }
            }
            else
            {
                ExMessageBox.Show(3265, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                 "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            if (LastEditRow==null)
                return null;
            return LastEditRow.Table;
        }

        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frmTmp = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmTmp.EnableEditMode(false);
                        break;
                    case ActionTask.Add:
                        frmTmp.EnableEditMode(true);
                        break;
                    case ActionTask.Edit:
                        frmTmp.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frmTmp.EnableEditMode(true);
                        break;
                }

                frmTmp.ShowDialog();

                if (frmTmp.isOk)
                if (!(currActionTask == ActionTask.View))
                {
                    //Load lai danh muc sau khi update
                    if (LastEditRow != null && oBrowse != null)
                        oBrowse.frmBrw.ReloadData(LastEditRow);
                }
            }
            else
            {
                ExMessageBox.Show(3270, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                 "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK,
                 System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            System.Data.DataTable dt = null;
            SqlCommand sqlCmd = new SqlCommand();
            try
            {
                string sqlQuery = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    sqlQuery += "1=0";
                }
                else
                {
                    System.Data.DataTable dtFieldInfo = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] arrValue = currSqlTableKey.Split(';');
                    string[] arrKey = SqlTableKey.Split(';');
                    for (int i = 0; i < arrKey.Count(); i++)
                    {
                        if (i > 0)
                            sqlQuery += " and";
                        System.Data.DataRow[] dr = dtFieldInfo.Select("name='" + arrKey[i] + "'");
                        sqlQuery += " " + arrKey[i] + "=@" + arrKey[i];
                        sqlCmd.Parameters.Add("@" + arrKey[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = arrValue[i];
                    }
                }
                sqlCmd.CommandText = sqlQuery;
                dt = SysObj.ExcuteReader(sqlCmd).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        public static int Checktkme(string sqlTableKey)
        {
            int count_record = 0;
            try
            {
                SqlCommand sqlCmd = new SqlCommand("select count(1) from ct00 where tk like @sqlTableKey OR tk_du like @sqlTableKey");
                sqlCmd.Parameters.Add("@sqlTableKey", System.Data.SqlDbType.Char).Value = sqlTableKey;
                count_record = (int)SysObj.ExcuteScalar(sqlCmd);
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return count_record;
        }

        public static int CheckDeleteListIdDmtk(string ma_dm, string sqlTableKey)
        {
            // kiem tra thao tac xoa, khong xoa khi TK da dung trong bang khac
            int count_record = 0;
            try
            {
                SqlCommand sqlCmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @sqlTableKey");
                sqlCmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = ma_dm;
                sqlCmd.Parameters.Add("@sqlTableKey", System.Data.SqlDbType.Char).Value = sqlTableKey;
                count_record = (int)SysObj.ExcuteScalar(sqlCmd);
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return count_record;
        }

        public static int CheckIsTkMe(string tk)
        {
            int count_record = 0;
            try
            {
                SqlCommand sqlCmd = new SqlCommand("select count(*) from dmtk0 where tk_me = @tk");
                sqlCmd.Parameters.Add("@tk", System.Data.SqlDbType.Char).Value = tk;
                count_record = (int)SysObj.ExcuteScalar(sqlCmd);
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return count_record;
        }
    }
}	/* Gltk0 */
