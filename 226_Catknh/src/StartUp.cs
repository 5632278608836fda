/*
 * Runs a browse grid over the dmtknh table and routes grid keys and toolbar buttons to view, add,
 * edit, copy, print and delete actions. All actions share static state: currActionTask,
 * currSqlTableKey, the two window titles and LastEditTable. A handler sets these before showWindow
 * opens newForm. A handler only starts when currActionTask is None (zero), so a second action
 * cannot begin while one is recorded. GetRow builds a parameterised select for the current key,
 * and Extend_oBrowse_Command lets lookup dialogs drive add, edit or view directly and get the
 * edited row back.
 */
using System;
using SmErrorLib;
using SysLib;
using LorlaNor.SM.FrameBrowse;
using JalroTra;
using LordeVik;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using LorlaNor;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace Catknh
{
    /// <summary>
    /// The static fields are shared by every handler, by GetRow and by the lookup entry point, so
    /// their values carry from one call to the next.
    /// </summary>
    public class StartUp : StartupBase
    {
        //Khai bao bien global
        public static DataRow CommandInfo;
        /// <summary>
        /// Base table for GetRow and deletes; sqlTableView is used only by the print query in In.
        /// </summary>
        public static String sqlTableName = "dmtknh";
        public static String sqlTableView = "v_dmtknh";
        /// <summary>
        /// May list several columns joined by ';'; then currSqlTableKey must hold the same number
        /// of values in the same order, as GetRow pairs them by index.
        /// </summary>
        public static String SqlTableKey = "tk";
        public static String SqlTableObjectName = "ten_nh";
        /// <summary>
        /// Used in window titles: the _CatDau form in titleWindow, TableName in titleWindow2 when
        /// M_LAN is "V", and the _En form otherwise.
        /// </summary>
        public static String TableName = "tài khoản ngân hàng";
        public static String TableName_CatDau = "tai khoan ngan hang";
        public static String TableName_CatDau_En = "bank account";

        //Bien cho xu ly nghiep vu
        public static SmDefine.ActionTask currActionTask = 0;
        /// <summary>
        /// Key of the row the current action works on, read from the SqlTableKey cell of the active
        /// grid record; Add does not set it, and GetRow ignores it in that case.
        /// </summary>
        public static String currSqlTableKey = String.Empty;
        /// <summary>
        /// titleWindow holds the _CatDau form and titleWindow2 the TableName form; every action
        /// sets both before showWindow runs.
        /// </summary>
        public static String titleWindow = String.Empty;
        public static String titleWindow2 = String.Empty;
        /// <summary>
        /// Set only in Run; showWindow checks it for null before reloading, since lookup calls can
        /// run without the browse.
        /// </summary>
        public static FrameBrowse oBrowse;
        /// <summary>
        /// Set to true when an action arrives through Extend_oBrowse_Command rather than from the
        /// grid.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Read after the edit dialog closes: showWindow reloads the grid at its first row and
        /// Extend_oBrowse_Command returns it. Null means there is nothing to reload.
        /// </summary>
        public static DataTable LastEditTable = null;

        public override void Run()
        {
            //Bat buoc phai co cau lenh nay 
            Namespace = "Catknh";
            try
            {
                // The command row supplies the title (bar or bar2, chosen by language) and
                // rep_file, the report used by In.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);


                oBrowse = new FrameBrowse(StartupBase.SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // Key map: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F7 print, F8 delete.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);   
                
                // The toolbar buttons call the same private methods as the keys, so both paths
                // pass the same currActionTask and active-record checks.
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.LanguageID = "Catknh_1";
                // Blocks until the browse window closes; all of the actions below run inside this
                // modal loop.
                oBrowse.ShowDialog();
            }

            catch (Exception ex)
            {
                // Setup errors are logged and not rethrown, so Run returns normally.
                ErrorLog.CatchMessage(ex);
            }

        }
        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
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

        #region Xu ly su kien cac nut bam tren form

        /// <summary>
        /// View needs a selected row and no action in progress; the key is read before showWindow
        /// so the form can load that row.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.View;

                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName_CatDau : "View " + TableName_CatDau_En + " information ";
                titleWindow2 = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName_CatDau_En + " information ";
                showWindow();
            }
        }
        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit follows the same guard as View and also needs a selected row.
        /// </summary>
        private void Sua()
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = M_LAN.Equals("V") ? "Sua thong tin " + TableName_CatDau : "Edit " + TableName_CatDau_En + " information ";
                titleWindow2 = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName_CatDau_En + " information ";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add needs no selected row because GetRow reads no key for Add.
        /// </summary>
        private void Them()
        {
            if (currActionTask == 0)
            {
                currActionTask = SmDefine.ActionTask.Add;
                titleWindow = M_LAN.Equals("V") ? "Them thong tin " + TableName_CatDau : "Add " + TableName_CatDau_En + " ";
                titleWindow2 = M_LAN.Equals("V") ? "Thêm thông tin " + TableName : "Add " + TableName_CatDau_En + " ";
                showWindow();
            }
        }

        /// <summary>
        /// Copy keeps the source row's key but shows Add titles; GetRow treats Copy like Edit and
        /// loads the source row by this key.
        /// </summary>
        private void Copy()
        {
            if (currActionTask == 0 && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = M_LAN.Equals("V") ? "Them thong tin " + TableName_CatDau : "Add " + TableName_CatDau_En + " ";
                titleWindow2 = M_LAN.Equals("V") ? "Thêm thông tin " + TableName : "Add " + TableName_CatDau_En + " ";
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        /// <summary>
        /// Selects the browse's full_field column list from sqlTableView. It then passes the grid's
        /// current data and that result to DSCopyWithFilter, and previews the report named by
        /// rep_file.
        /// </summary>
        private void In()
        {
            String rSql = "select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView;

            SqlCommand cmd = new SqlCommand(rSql);
            DataSet rDataSet = SysObj.ExcuteReader(cmd);

            ReportManager Report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref rDataSet);
            Report.Preview(rDataSet);
        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        /// <summary>
        /// Delete sets currActionTask before the permission check because CheckPermission tests
        /// that task. Whatever happens next, the task returns to None and the grid reloads.
        /// </summary>
        private void Xoa()
        {
            if ((currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null))
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                currActionTask = SmDefine.ActionTask.Delete;
                if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
                {
                    try
                    {
                        if (ExMessageBox.Show(1235, StartupBase.SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // Runs only after the user answers Yes; the default button is No.
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    catch (SqlException e)
                    {
                        // Only SqlException is caught here; other exceptions leave this method
                        // before the reset below.
                        ErrorLog.CatchMessage(e);
                    }
                }
                else
                {
                    ExMessageBox.Show(1245, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                currActionTask = SmDefine.ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }
        #endregion

        /// <summary>
        /// GetRow runs while currActionTask is Delete, so it selects by key. Nothing is deleted
        /// when no row matches or the query failed and returned null.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable curTable = GetRow(tableName);

            if (curTable != null && curTable.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, curTable.Rows[0], StartupBase.SysObj);
        
        }
        #region Lenh bat buoc - Tham so nhan tu cac form tra cuu (Lookup dialog)

        /// <summary>
        /// Entry point for lookup dialogs. It takes the mode from the caller without the None
        /// check, clears LastEditTable, and returns it after the dialog. The result is null when
        /// nothing was saved, permission was denied or an error occurred. Modes other than Add,
        /// Edit and View open no window.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_tk)
        {
            currActionTask = Mode;
            LastEditTable = null;
            // This check uses the caller's SysObj; showWindow checks again with
            // StartupBase.SysObj, which each case assigns first.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case SmDefine.ActionTask.Add: // Thêm
                        {
                            try
                            {
                                // showWindow and GetRow use StartupBase.SysObj, so the caller's
                                // object must be in place before the window opens.
                                StartupBase.SysObj = SysObj;
                                titleWindow = "Them " + TableName_CatDau;
                                titleWindow2 = "Thêm " + TableName;
                                showWindow();
                            }
                            catch (Exception le)
                            {
                                ErrorLog.CatchMessage(le);
                                currActionTask = SmDefine.ActionTask.None;
                            }
                            break;
                        }
                    case SmDefine.ActionTask.Edit: // Sửa
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;

                                // Edit and View load the row by this key in GetRow; Add leaves the
                                // key unused.
                                currSqlTableKey = Current_tk;

                                titleWindow = "Sua thong tin " + TableName_CatDau;
                                titleWindow2 = "Sửa thông tin " + TableName;
                                showWindow();
                            }
                            catch (Exception le)
                            {
                                ErrorLog.CatchMessage(le);
                                currActionTask = SmDefine.ActionTask.None;
                            }
                            break;
                        }
                    case SmDefine.ActionTask.View: // Xem
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;

                                currSqlTableKey = Current_tk;

                                titleWindow = "Xem thong tin " + TableName_CatDau;
                                titleWindow2 = "Xem thông tin " + TableName;
                                showWindow();
                            }
                            catch (Exception le)
                            {
                                ErrorLog.CatchMessage(le);
                                currActionTask = SmDefine.ActionTask.None;
                            }
                            break;
                        }
                }
            }
            else
            {
                ExMessageBox.Show(1250, SysObj, "Không có quyền [" + titleWindow2.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }

            return LastEditTable;
        }

        /// <summary>
        /// Checks permission for the current task. View opens read-only; Edit, Copy and Add open
        /// editable. After the dialog closes, the grid reloads at the first row of LastEditTable.
        /// That reload is skipped for View, for a cancel, when no table was left, or when there is
        /// no browse.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm frmNew = new newForm();

                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View: { frmNew.EnableEditMode(false); break; }
                    case SmDefine.ActionTask.Edit: { frmNew.EnableEditMode(true); break; }
                    case SmDefine.ActionTask.Copy: { frmNew.EnableEditMode(true); break; }
                    case SmDefine.ActionTask.Add: { frmNew.EnableEditMode(true); break; }
                }

                frmNew.ShowDialog();
                if (currActionTask == SmDefine.ActionTask.View) return;
                if (frmNew.IsCancel || LastEditTable == null || oBrowse==null) return;
                // Reloading with the saved row moves the grid to that record.
                oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1255, StartupBase.SysObj, "Không có quyền [" + titleWindow2.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On denial the task is reset so the next action can start.
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        #endregion
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tmpDataTable = null;
            SqlCommand queryCommand = new SqlCommand();
            try
            {
                //build query string
                String cmdStr = "select * from " + sqlTableName + " where ";
                //if action is Add new record
                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    cmdStr += "1=0";
                }
                else
                {
                    DataTable sqlTableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);

                    //currSqlTableKey could hold key value from Edit, Delete or Copy mode
                    //currSqlTableKey sometime can be combined by "Value1;Value2  ..." which means to reate key for combined filed key in database table
                    //ex : select * from dmkh1 where makh1='1' and makh2='2' and makh3='3'
                    string[] currKeyValue = currSqlTableKey.Split(';');
                    //SqlTableKey sometime can be combined by "makh1;makh2;makh3 ..." which means to create key multi field key in database table
                    string[] currKeyField = SqlTableKey.Split(';');

                    for (int i = 0; i < currKeyField.Count(); i++)
                    {
                        if (i > 0) cmdStr += " and";

                        // The column's SQL type comes from the table's field list, so each key
                        // name must exist there or GetRow[0] fails.
                        DataRow[] GetRow = sqlTableFields.Select("name='" + currKeyField[i] + "'");
                        
                        cmdStr += " " + currKeyField[i] + "=@" + currKeyField[i];
                        queryCommand.Parameters.Add("@" + currKeyField[i], ListFunc.GetSqlDBType(GetRow[0]["datatype"].ToString())).Value = currKeyValue[i];
                    }
                }

                queryCommand.CommandText = cmdStr;
                tmpDataTable = SysObj.ExcuteReader(queryCommand).Tables[0]; //tmpDataTable la  bang du lieu laay tu ket qua reply thu duoc
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return tmpDataTable; //tra ve gia tri 
        }
    }
}
