/*
 * Runs a browse screen over the dmls table. It is filtered by a year asked for first, and keys and
 * toolbar buttons view, add, edit, copy, delete and print rows. All state lives in static fields
 * shared by the handlers, GetRow and the lookup entry point: the current action, the
 * semicolon-joined key of the chosen row, the window title and LastEditTable. Each browse action
 * does nothing unless currActionTask is None. It then records the mode and key and calls
 * showWindow, which checks permission and opens newForm. GetRow turns the stored key back into a
 * parameterized query. Run must set M_LAN and TableName before any action builds its titles.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SmDefine;
using System.Linq;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmReport;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using SysLib;



namespace ZCCOLS
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu row for Menu_Id. Run takes the title from its bar or bar2 column, and In reads the
        /// report file name from rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Base table used for browsing, delete checks and GetRow. sqlTableView is the view that In
        /// selects from for printing.
        /// </summary>
        public static string sqlTableName = "dmls" ;
        public static string sqlTableView = "v_dmls";
        public static string TableName;
        /// <summary>
        /// Key column names joined by ';'. currSqlTableKey holds the matching values in the same
        /// order, e.g. nam 2024 and ma_vv A1 give "2024;A1".
        /// </summary>
        public static string SqlTableKey = "nam;ma_vv";
        /// <summary>
        /// Anything other than None counts as busy, and the browse actions refuse to start another
        /// action.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;       
        public static string currSqlTableKey = String.Empty;
        public static string titleWindow = String.Empty;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared by Extend_oBrowse_Command and returned from it. showWindow reloads the grid
        /// around its first row after a non-view form closes.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// Year chosen in FrmLoc. A value of 0 means the field was left empty.
        /// </summary>
        public static int year;

        public override void Run()
        {
            Namespace = "ZCCOLS";
            try
            {
                // Options are read first because every title and message below depends on whether
                // M_LAN is "V".
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);

                FrmLoc frmloc = new FrmLoc();

                // A null or false result from the year dialog counts as cancel, and the whole
                // application shuts down.
                if (!(frmloc.ShowDialog() ?? false))
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                // A chosen year becomes the default filter, e.g. 2023 gives "nam = 2023". With 0,
                // no filter is set and year falls back to the current year.
                if (year != 0) oBrowse.frmBrw.defaultfilter = "nam = " + year; else year = System.DateTime.Now.Year;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau  (M_LAN.Equals("V")? CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
                TableName = M_LAN.Equals("V")? "lãi suất":"interest rate";
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F7 prints and F8 deletes. The
                // toolbar buttons below reach the same methods, except for view.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);

                // The grid is found by name so the number format can be attached once its field
                // layout is built.
                XamDataGrid grd = oBrowse.frmBrw.FindName("GrdBrowse") as XamDataGrid;
                grd.FieldLayoutInitialized+=new EventHandler<FieldLayoutInitializedEventArgs>(oBrowse_FieldLayoutInitialized);


                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "ZCCOLS_1";
                // Blocks until the browse window closes. Any exception during setup is logged, not
                // rethrown.
                oBrowse.ShowDialog();


            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Gives the twelve tl_ls columns and tl_gl one shared editor style in the first field
        /// layout. The same Style instance serves all thirteen fields.
        /// </summary>
        void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grdMaster = sender as XamDataGrid;
            // Positive values get thousands grouping and two decimals, so 1234.5 shows as
            // 1,234.50. The third section applies to zero, and because it has no required digit,
            // zero shows blank.
            String m_ct = "#,#0.00;#,-#0.00;#,#";
            Style FormatStyle = new Style(typeof(NumericTextBox));
            Setter CurrFormat = new Setter(Infragistics.Windows.Editors.XamTextEditor.FormatProperty, m_ct);
            FormatStyle.Setters.Add(CurrFormat);

            

            grdMaster.FieldLayouts[0].Fields["tl_ls01"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls02"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls03"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls04"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls05"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls06"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls07"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls08"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls09"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls10"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls11"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_ls12"].Settings.EditorStyle = FormatStyle;
            grdMaster.FieldLayouts[0].Fields["tl_gl"].Settings.EditorStyle = FormatStyle;
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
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


        /// <summary>
        /// Viewing needs an active row and no action in progress. The key and title are set before
        /// showWindow, which opens the form read-only for View.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit path shared by F3 and the toolbar. It uses the same guard and key capture as view,
        /// but the form opens editable.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Edit;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();

        }

        /// <summary>
        /// Adding needs no selected row, so no key is captured. In Add mode GetRow builds a query
        /// that returns columns without rows.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Copy captures the source row's key as edit does but uses the add title. The form
        /// receives the Copy mode.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Copy;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }
         void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

         /// <summary>
         /// Selects the browse's full field list from the view. It then passes the browse's current
         /// data and that set to SysFunc.DSCopyWithFilter, and previews the result with the report
         /// named in rep_file.
         /// </summary>
         private void In()
         {
             SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
             DataSet SqlDataSource = SysObj.ExcuteReader(cmd);

             ReportManager R = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
             SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref SqlDataSource, 0);
             R.Preview(SqlDataSource);
         }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Steps run in order: capture the key, set Delete, check permission, ask
        /// dbo.CheckDeleteListId, confirm, delete. Whatever the outcome, the action is reset and
        /// the grid reloaded.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            currActionTask = ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @value");
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    cmd.Parameters.Add("@value", SqlDbType.Char).Value = currSqlTableKey;
                    // A scalar result greater than 0 allows the delete. Otherwise the user is told
                    // the record already has entries and cannot be deleted.
                    if ((int)SysObj.ExcuteScalar(cmd) > 0)
                    {
                        if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {                            
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(1815, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Reached on every path, including denied permission and a logged SqlException, so the
            // busy guard is released.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// Re-reads the row through GetRow using the current key in Delete mode. It deletes only
        /// when a row comes back, so a null result or no match does nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable LookupTable = GetRow(tableName);

            if(LookupTable != null && LookupTable.Rows.Count>0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, LookupTable.Rows[0], SysObj);
        }


        /// <summary>
        /// Opens the form for a caller from a lookup, with the caller's mode and key. It returns
        /// what LastEditTable holds, which is cleared on entry.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, SmDefine.ActionTask Mode, string current_key)
        {
            // Unlike the browse actions, this entry has no busy guard, so the caller's mode
            // replaces any action in progress.
            SmDefine.ActionTask Mode_Ext = Mode;
            currActionTask = Mode_Ext;
            LastEditTable = null;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // The caller's SysObj replaces the shared one, so GetRow and showWindow use
                    // the caller's object.
                    StartupBase.SysObj = SysObj;
                    // The key must already be semicolon-joined in SqlTableKey order. Only its
                    // outer spaces are trimmed.
                    currSqlTableKey = current_key.Trim();
                    // Copy shares the add title. Delete and any other mode leave titleWindow
                    // unchanged.
                    switch (Mode)
                    {
                        case ActionTask.Copy:
                        case ActionTask.Add: titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Edit: titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View: titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }
                    showWindow();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {                
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
                return LastEditTable;
        }

        /// <summary>
        /// Checks permission again for the current action and opens newForm modally, read-only only
        /// for View. After a non-view form closes, the grid reloads around LastEditTable's first
        /// row when that table is set. oBrowse stays null unless Run has created it, so lookup
        /// callers without Run get no reload.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frmNew = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View: frmNew.EnableEditMode(false);
                        break;
                    default: frmNew.EnableEditMode(true);
                        break;
                }
                frmNew.ShowDialog();
                if (currActionTask == ActionTask.View) return;
                if (LastEditTable != null && oBrowse!=null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Selects the row whose key columns equal the values in currSqlTableKey, with one typed
        /// parameter per key column. In Add mode the where clause is 1=0, which returns the table's
        /// columns with no rows. A SqlException is logged and null is returned.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable LookupTable = null;
            try
            {
                string strSql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    strSql += "1=0";
                    return SysObj.ExcuteReader(new SqlCommand(strSql)).Tables[0];
                }

                SqlCommand cmd = new SqlCommand();
                DataTable TableFieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);               
                // Values and names pair by position: "2024;A1" against "nam;ma_vv" gives "where
                // nam=@nam and ma_vv=@ma_vv".
                string[] keyValue = currSqlTableKey.Split(';');
                string[] keyName = SqlTableKey.Split(';');

                for (int i = 0; i < keyName.Count(); i++)
                {
                    if (i > 0) strSql += " and";
                    // The column's row in the field list supplies the datatype that picks the
                    // SqlDbType for its parameter.
                    DataRow[] dr = TableFieldList.Select("name='" + keyName[i] + "'");
                    strSql += " " + keyName[i] + "=@" + keyName[i];
                    cmd.Parameters.Add("@" + keyName[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = keyValue[i];
                }
                cmd.CommandText = strSql;
                LookupTable = SysObj.ExcuteReader(cmd).Tables[0];

                // Key values in the returned rows are trimmed to match the trimmed values that
                // SetCurrSqlTableKey produces.
                foreach (DataRow dr in LookupTable.Rows)
                {
                    foreach (string s in keyName)
                    {
                        dr[s] = dr[s].ToString().Trim();
                    }
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return LookupTable;
        }

        /// <summary>
        /// Splits on "*|" and returns the part for the language. The first part is used when M_LAN
        /// is "V", ignoring case and spaces, and the second part otherwise. Blank input gives an
        /// empty string. E.g. "Lãi*|Rate" with "E" gives "Rate". Text without the separator has no
        /// second part, so a non-V language throws IndexOutOfRangeException.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string lstChon = String.Empty;
            string[] strSplit = { "*|" };
            if (lstString.Trim() != String.Empty)
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    lstChon = lstString.Split(strSplit, StringSplitOptions.None)[0];
                }
                else
                {
                    lstChon = lstString.Split(strSplit, StringSplitOptions.None)[1];
                }
            return lstChon;
        }


        /// <summary>
        /// Joins the record's key cells, trimmed, with ';' in SqlTableKey order so GetRow can split
        /// them back. A row with nam 2024 and ma_vv " A1 " gives "2024;A1".
        /// </summary>
        private static void SetCurrSqlTableKey(DataRecord dr)
        {
            string[] keyName = SqlTableKey.Split(';');
            currSqlTableKey = dr.Cells[keyName[0]].Value.ToString().Trim();

            for (int i = 1; i < keyName.Length; i++)
            {
                currSqlTableKey += ";" + dr.Cells[keyName[i]].Value.ToString().Trim();
            }
        }
        /// <summary>
        /// Two rows match when every key column has the same string form. The comparison is ordinal
        /// and untrimmed, so "A1" and "A1 " differ.
        /// </summary>
        public static bool IsSameKeyValue(DataRow dr1, DataRow dr2)
        {
            string[] a = SqlTableKey.Split(';');
            foreach (string s in a)
            {
                if (dr1[s].ToString() != dr2[s].ToString()) return false;
            }

            return true;
        }
    }
}
