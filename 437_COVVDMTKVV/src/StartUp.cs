/*
 * Shows a browse window over the dmtkvv table and opens newForm as a modal dialog to view, edit,
 * add or copy a row. F2, F3, F4, Ctrl+F4 and the toolbar start those actions, and F8 or the
 * toolbar deletes a row. The browse window and the dialog share state through static fields.
 * currActionTask names the action in progress, and each entry point here starts only when it is
 * None. currSqlTableKey holds the selected key, and LastEditTable carries the saved table back.
 * Extend_oBrowse_Command opens the same dialog for another program and returns that table. GetRow
 * loads the row by key for the dialog and for deletion.
 */
using System;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace COVVDMTKVV
{
    public class StartUp : JalroTra.StartupBase
    {
        #region Define

        /// <summary>
        /// Row from the commands table for Menu_Id; its title, title2 and rep_file columns supply
        /// the window caption and the report file.
        /// </summary>
        public static DataRow CommandInfo;           // Chuỗi chứa thông tin của chức năng
        public static string TableName;              // Tên bảng
        public static string sqlTableName = "dmtkvv";
        public static string sqlTableView = "v_dmtkvv";
        /// <summary>
        /// May list several key columns separated by ';', matched one-for-one with the
        /// ';'-separated values in currSqlTableKey inside GetRow.
        /// </summary>
        public static string SqlTableKey = "tk";      // Khóa chính
        public static string SqlTableObjectName = "ten_tk";
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// None means idle. Every action below sets it before opening the dialog, and the dialog's
        /// Closed handler or a failed permission check sets it back.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;  // Thao tac dang lam
        public static string currSqlTableKey = String.Empty;   // Khoa chinh dang hien hanh
        public static string titleWindow = String.Empty;
        public static bool IsLoadFromLookUp = false;          // Goi tu chuong trinh khac
        /// <summary>
        /// Set by newForm to its bound table after a save, and to null on cancel, Escape or view.
        /// showWindow reloads the browse grid from it, and Extend_oBrowse_Command returns it.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static string M_IP_TIEN,M_IP_TIEN_NT;
        public static string sqlMaDM = String.Empty;
        #endregion

        #region Load - ShowWindow

        public override void Run()
        {
            // Namespace
            JalroTra.StartupBase.Namespace = "COVVDMTKVV";
            //
            try
            {
                // Any M_LAN other than "V" selects the English texts, here and in every title
                // built below.
                TableName = M_LAN.Equals("V") ? "tk theo dõi số dư dự án" : "account balance list";
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Tao cac thong tin lien quan den chuc nang
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);              // Thong tin tu table commands
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title"].ToString()); // Caption
                // Non-"V" languages take the title2 column instead of title.
                if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                // Gan su kien cho frmBrowse dya treen cac phim tat
                oBrowse.F2 += oBrowse_F2;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.Ctrl_F4 += oBrowse_Ctrl_F4;
                
                oBrowse.F8 += oBrowse_F8;
                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;

                // Hien thi tren taskbar
                oBrowse.frmBrw.ShowInTaskbar = true;

                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "COVVDMTKVVBrowse";

                //
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                // Setup failures, such as a missing option or command row, are logged rather than
                // rethrown, and in that case the browse window is not shown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        #endregion

        #region Toolbar + Grid

        // Toolbar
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
        // Grid

        void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs an idle state and a selected record, because the key is read from the
            // active record's SqlTableKey cell.
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        void Sua()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        void Them()
        {
            if (currActionTask == SmDefine.ActionTask.None)
            {
                currActionTask = SmDefine.ActionTask.AddNew;
                // A new row does not need a source key. The selected data record's key is kept if
                // there is one, otherwise an empty string. GetRow ignores the key in AddNew mode.
                currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                showWindow();
            }
        }

        void Copy()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                // Copy reuses the add-new title. The selected row is loaded as the template, and
                // newForm later saves it through the insert path.
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Selects ten_tk2 plus the browse's field list from v_dmtkvv ordered by tk_lkvv, and
        /// previews it with the rep_file report.
        /// </summary>
        void In()
        {
            // Tạo câu lệnh truy vấn
            

            SqlCommand oCmd = new SqlCommand
                ("select ten_tk2," + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView + " order by tk_lkvv");

            // Lấy dữ liệu
            DataSet ds = SysObj.ExcuteReader(oCmd);

            // Khởi tạo báo cáo
            SmReport.ReportManager manager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            // In Report
            manager.Preview(ds);
        }


        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        void Xoa()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // The key is stored as read. The usage query trims its own copy, and
                // deleteRowByKey looks the row up through GetRow with this stored value.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                // The mode is set before CheckPermission because the permission is checked for the
                // current action.
                currActionTask = SmDefine.ActionTask.Delete;
                string sql;
                DataSet ds;
                if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // Prefix match: any cdvv row whose tk starts with the key blocks deletion.
                        // For key "1111", cdvv rows "1111" and "11112" both count.
                        sql = "select 1 from cdvv where [tk] LIKE @tk + '%'";
                        SqlCommand cmdCheck = new SqlCommand(sql);
                        cmdCheck.Parameters.Add("@tk", SqlDbType.VarChar).Value = currSqlTableKey.Trim();
                        ds = SysObj.ExcuteReader(cmdCheck);
                        if (ds.Tables[0].Rows.Count==0)
                        {
                            // The confirmation defaults to No, so only an explicit Yes deletes.
                            if (JalroTra.ExMessageBox.Show(3840, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(3845,SysObj,"Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                        
                    }
                    catch (SqlException ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    JalroTra.ExMessageBox.Show(3850, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                // Every path through the delete, whether denied, blocked, cancelled or done,
                // returns to idle and reloads the grid.
                currActionTask = SmDefine.ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }    


		// Delete
        private void deleteRowByKey(string tableName)
        {
            // GetRow runs in Delete mode, so it filters by key. The first row it returns is handed
            // to the key-based delete, and nothing happens if no row was found.
            DataTable ret = GetRow(tableName);
            if (ret != null && ret.Rows.Count > 0)
				LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, ret.Rows[0], SysObj);
        }

        #endregion

        #region "Control for extend program"

        // Hàm gọi từ chương trình khác
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            // Add is mapped to AddNew so that the title switch, GetRow and newForm see a single
            // add mode.
            if (Mode == SmDefine.ActionTask.Add) Mode = SmDefine.ActionTask.AddNew;
            currActionTask = Mode;
            // Cleared so the caller gets null unless the dialog saves.
            LastEditTable = null;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                // Create variables

                try
                {
                    // Parameter for function in DLL
                    JalroTra.StartupBase.SysObj = SysObj;
                    // For AddNew the key is kept but not used, because GetRow returns an empty
                    // template in that mode.
                    currSqlTableKey = Current_Ma_kh.Trim();
                    switch (Mode)
                    {
                        case SmDefine.ActionTask.AddNew:
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case SmDefine.ActionTask.Copy:
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case SmDefine.ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case SmDefine.ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }
                    showWindow();
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(3855, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }

            // The table newForm saved, or null after a denial, a cancel or a view.
            return LastEditTable;
        }

        #endregion

        #region "Hien thi"

        /// <summary>
        /// Hiển thị form
        /// </summary>
        private void showWindow()
        {
            // Permission is checked per action, including the action set by
            // Extend_oBrowse_Command.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id)) // Permission in table menus
            {
                newForm frmNew = new newForm();
                // View opens read-only. Edit, Copy and AddNew open editable.
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        frmNew.EnableEditMode(false);
                        break;
                    case SmDefine.ActionTask.Edit:
                        frmNew.EnableEditMode(true);
                        break;
					case SmDefine.ActionTask.Copy:
                        frmNew.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.AddNew:
                        frmNew.EnableEditMode(true);
                        break;
                }

                // Blocks until the dialog closes. The dialog's Closed handler has already reset
                // currActionTask by the time this returns.
                frmNew.ShowDialog();
                if (currActionTask != SmDefine.ActionTask.View)
                {
                    // When a table was handed back, the grid reloads with its first row.
                    if (LastEditTable != null && oBrowse != null)
                        oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                }
            }
            else
            {
                JalroTra.ExMessageBox.Show(3860, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                // Back to idle so the user can start another action.
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        #endregion

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable ret = null;
            SqlCommand oCmd = new SqlCommand();
            try
            {
                string sqlCmd = "select * from " + sqlTableView + " where ";
                if (currActionTask == SmDefine.ActionTask.AddNew)
                {
                    sqlCmd += "1=0";
                }
                else
                {
                    DataTable fieldList = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    // values needs at least as many entries as fields, because values[i] is
                    // indexed for each key column.
                    string[] values = currSqlTableKey.Split(';');
                    string[] fields = SqlTableKey.Split(';');

                    for (int i =0; i< fields.Count(); i++)
                    {
                        if (i > 0) sqlCmd += " and";
                        // Each key column must appear in the field list. An empty match throws at
                        // row[0], and that exception is not a SqlException, so this catch does not
                        // handle it.
                        DataRow[] row = fieldList.Select("name='" + fields[i] + "'");
                        sqlCmd += " " + fields[i] + "=@" + fields[i];
                        oCmd.Parameters.Add("@" + fields[i], LordeVik.ListFunc.GetSqlDBType(row[0]["datatype"].ToString())).Value = values[i];
                        
                    }
                }
                oCmd.CommandText = sqlCmd;
                ret = SysObj.ExcuteReader(oCmd).Tables[0];
            }
            catch (SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return ret;
        }
    }

}
