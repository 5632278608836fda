/*
 * Runs a browse screen over the cost-factor catalog, after checking that the menu command belongs
 * to the COSXLSX module. It maps grid keys and toolbar buttons to view, edit, add, copy,
 * change-code, print and delete actions, and adds an extra toolbar button that reports factors
 * sharing accounts or direct departments. The handlers share static state: currActionTask blocks a
 * second action while it is not None, currSqlTableKey carries the selected key, and titleWindow
 * holds the dialog title. showWindow opens newForm and reloads the grid from LastEditTable unless
 * the dialog is cancelled, and Extend_oBrowse_Command lets a lookup open the same form and get
 * LastEditTable back. Static helpers load a row by key, cache two type catalogs, and call stored
 * procedures to validate departments and find duplicate factors.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SysLib;
using ZalsaNex;
using SmReport4;
using System.Windows.Markup;
using System.Dynamic;
using Sql = DalnoLio.Sql;
using ToolBarButton = JalroTra.ToolBarButton;


namespace COSXLSX.WELMEBEX
{
    /// <summary>
    /// Relies on SysObj, Menu_Id, M_LAN and Namespace supplied by StartupBase; M_LAN equal to "V"
    /// selects Vietnamese texts and any other value selects English.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row from SysFunc.GetCommandInfo; its ma_phan_he, bar, bar2 and rep_file
        /// columns are read below.
        /// </summary>
        public static DataRow CommandInfo = null;
        public static string sqlTableName = "[cosxlsx-dmytcp]";//tên bảng thật, có db owner đi kèm
        public static string sqlTableView = "[v_cosxlsx-dmytcp]";//tên bảng tên view, có db owner đi kèm
        /// <summary>
        /// List code passed to FrameBrowse and to the CheckDeleteListId procedure.
        /// </summary>
        public static string sqlMaDM = "cosxlsx-dmytcp0";//ma_dm
        /// <summary>
        /// GetRow splits this on ';' and pairs each part with the same-position part of
        /// currSqlTableKey, so a composite key needs both strings in the same order.
        /// </summary>
        public static string SqlTableKey = "ma_ytcp";//khóa tìm kiếm
        public static string SqlTableObjectName = "ten_ytcp";
        /// <summary>
        /// Splitting "1;2;4" gives the three strings "1", "2" and "4".
        /// </summary>
        public static string[] cpbhts = "1;2;4".Split(';');
        public static DataSet _ds = new DataSet();
        /// <summary>
        /// Localized catalog name set in Run and appended to every dialog title and message.
        /// </summary>
        public static string TableName;
        public static FrameBrowse oBrowse = null;
        /// <summary>
        /// None means no action dialog is open; the view, edit, add, copy, change-code and delete
        /// handlers return early on any other value.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set only by Extend_oBrowse_Command.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared on each lookup call; showWindow reloads the grid from its first row when it is
        /// non-null.
        /// </summary>
        public static DataTable LastEditTable = null;
        /// <summary>
        /// Backing caches for Dmloaicp and Dmloaipb, filled on first read.
        /// </summary>
        public static DataTable _dmloaicp = null;
        public static DataTable _dmloaipb = null;

        public override void Run()
        {
            Namespace = "COSXLSX.WELMEBEX";

            //---------Begin Neu goi truc tiep form nay
            try
            {
                TableName = StartupBase.M_LAN.Equals("V") ? "tập hợp phân bổ chi phí" : "cost factors";

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                    Application.Current.Shutdown();

                // Only commands whose trimmed module code is COSXLSX continue; any other module
                // shuts the application down.
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("COSXLSX"))
                {
                    Application.Current.Shutdown();
                    return;
                }

                SysObj.SynchroFile(@".\Images", "KTSL.png");

                oBrowse = new FrameBrowse(SysObj, sqlMaDM);
                // The window title comes from bar in Vietnamese or bar2 otherwise, passed through
                // SysFunc.Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Grid keys: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 change code, F8 delete.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                //Gan su kien toolbar
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);

                // Extra "check declare" button; clicking it runs CheckTrung over all factors.
                ToolBarButton btTL = new ToolBarButton();
                if (StartupBase.M_LAN == "V") btTL.Text = "Kiểm tra khai báo"; else btTL.Text = "Check declare";
                btTL.Name = "btnKTSL";
                btTL.ImagePath = @"Images\Execute.png";
                btTL.BorderBrush = null;
                btTL.Click += new RoutedEventHandler(btnKTSL_Click);

                // Tìm nút cần chèn sau
                var tbListObj = oBrowse.frmBrw.ToolBar.FindName("tbList");
                if (tbListObj != null)
                {
                    var tbList = tbListObj as System.Windows.Controls.ToolBar;
                    var targetButton = tbList.Items
                        .Cast<ToolBarButton>()
                        .FirstOrDefault(x => x != null && x.Name == "btnHelp");
                    if (targetButton != null)
                    {
                        // Inserting at the Help button's own index puts the new button just before
                        // it; without a Help button it goes at the end.
                        int index = tbList.Items.IndexOf(targetButton);
                        tbList.Items.Insert(index, btTL);
                    }
                    else
                    {
                        tbList.Items.Add(btTL);
                    }
                }

                oBrowse.frmBrw.LanguageID = "COSXLSX.WELMEBEX_2";
                // Blocks until the browse window closes; exceptions raised during setup are logged
                // by the catch below.
                oBrowse.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            //---------End Neu goi truc tiep form nay
        }


        void btnKTSL_Click(object sender, RoutedEventArgs e)
        {
            // An empty code checks every factor, and it also makes CheckTrung show a message when
            // no duplicates are found.
            CheckTrung("");//Kiểm tra ytcp có TK hoặc BPHT trùng nhau
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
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
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            // The key is trimmed so that GetRow matches it against the stored value.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit mode requires a selected record; the key of that record is what GetRow loads into
        /// the form.
        /// </summary>
        void Sua()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Adding needs no selection; GetRow ignores the key in Add mode and returns an empty table
        /// with the column layout.
        /// </summary>
        void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            // Only a real data record supplies a key; other record types in the grid, or no
            // selection, leave the key empty.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Copy carries the source record's key so the form can start from that row, but it uses
        /// the same title as Add.
        /// </summary>
        void Copy()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }


        /// <summary>
        /// Unlike the other actions, changing the code never sets currActionTask, so it does not
        /// block a later action.
        /// </summary>
        void DoiMa()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;

            DataRecord activeRecord = oBrowse.ActiveRecord;
            // Trims the key inside the grid cell itself before it is read again and handed on with
            // oBrowse.
            activeRecord.Cells[SqlTableKey].Value = activeRecord.Cells[SqlTableKey].Value.ToString().Trim();

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            // When CheckCanF6 returns false, the user must confirm; the default answer No cancels
            // the change.
            if (!SysFunc.CheckCanF6(sqlTableName, currSqlTableKey))
                if (ExMessageBox.Show(4460, "Tk đã có phát sinh trong kỳ khóa sổ. Có chắc chắn đổi mã không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            string sMsg = StartupBase.M_LAN.Equals("V") ? "Doi/Gop ma " + TableName : "Change/Combine " + TableName + " code";
            // The prompt text plus the name column, ten_ytcp in Vietnamese or ten_ytcp2 otherwise.
            string[] fields = { sMsg, StartupBase.M_LAN.Equals("V") ? "ten_ytcp" : "ten_ytcp2" };
            SysFunc.ChangeListID(SysObj, "cosxlsx-dmytcp", oBrowse, SqlTableKey, fields);
        }
        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        void In()
        {
            // Selects the browse field list from the view, ordered by ma_ytcp, then hands the
            // result to a report built from the command's rep_file.
            SqlCommand cm = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView + " order by ma_ytcp ");
            DataSet ds = Sql.ExcuteReader(cm);

            ReportManager rpManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rpManager.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }


        /// <summary>
        /// Delete flow: check permission, ask CheckDeleteListId whether the key may be removed,
        /// confirm, delete, then always reset the task and reload.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            // The key is not trimmed here; deleteRowByKey trims it before use.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    SqlCommand cm = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    cm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlMaDM;
                    cm.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    // A result above zero means deletion is allowed; zero or less shows the
                    // message that points to F6 (change or merge code) instead.
                    int i = (int)Sql.ExcuteScalar(cm);
                    if (i > 0)
                    {
                        if (ExMessageBox.Show(1810, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            deleteRowByKey(sqlTableName);
                    }
                    else
                        ExMessageBox.Show(4301, "Đã có phát sinh số liệu. Nếu cần xóa thì dùng chức năng F6 - Đổi/Gộp mã", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(2420, "Không có quyền xóa [" + TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Reached on every path, including a denied permission or a logged SqlException, so
            // the next action is never blocked by this one.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }


        /// <summary>
        /// Deletes by the trimmed current key, first through DataHelper.Delete and then with a
        /// parameterized delete on the catalog table.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            SqlCommand cm = new SqlCommand();
            cm.CommandText = "delete from [cosxlsx-dmytcp] where ma_ytcp = @ma_ytcp";
            cm.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = currSqlTableKey.Trim();


            DataHelper.Delete(currSqlTableKey.Trim());
            Sql.ExcuteNonQuery(cm);
        }

        //Gọi lookup
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Mode is stored before the permission check because CheckPermission and showWindow
            // both read currActionTask.
            currActionTask = Mode;
            LastEditTable = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                try
                {
                    // Replaces the shared SysObj with the caller's instance, which later database
                    // helpers use.
                    StartupBase.SysObj = SysObj;
                    // A null Current_Ma_kh makes Trim throw; the catch logs it and resets the task
                    // to None.
                    currSqlTableKey = Current_Ma_kh.Trim();

                    // A mode not listed here leaves titleWindow as it was from an earlier call.
                    switch (Mode)
                    {
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }

                    showWindow();
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                // titleWindow has not been set on this path, so the message shows whatever title
                // an earlier action left.
                ExMessageBox.Show(2425, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            // LastEditTable is static and is cleared on entry, so after a denial or a cancel it
            // holds no row left by an earlier edit.
            return LastEditTable;
        }

        private void showWindow()
        {
            // Permission is checked again for the current task, which covers calls from both the
            // grid handlers and the lookup.
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                // View opens the form read-only; Edit, Copy and Add open it editable.
                newForm f = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        f.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        f.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        f.EnableEditMode(true);
                        break;
                }
                f.ShowDialog();
                // Viewing changes nothing, so the grid is not reloaded.
                if (currActionTask == ActionTask.View)
                    return;
                // oBrowse is checked because a lookup call can run without Run having created the
                // browse; the reload goes to the first row of LastEditTable.
                if (!f.IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(2430, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// The parameter hides the static field of the same name, so the table or view passed in is
        /// the one queried.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand cm = new SqlCommand();

            try
            {
                // Example: with key ma_ytcp and current key "CP01 " the text becomes "select *
                // from T where ma_ytcp=@ma_ytcp" with the value "CP01".
                string sqlCmd = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    // A condition that is never true returns no rows but keeps the columns, giving
                    // the form an empty shape for a new record.
                    sqlCmd += "1=0";
                }
                else
                {
                    DataTable tb = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] ss = currSqlTableKey.Split(';');
                    string[] skeys = SqlTableKey.Split(';');

                    for (int k = 0; k < skeys.Count(); k++)
                    {
                        if (k > 0) sqlCmd += " and";
                        // Each key's SQL data type comes from the table's field list; a key
                        // missing from that list, or fewer key values than key fields, throws an
                        // exception other than SqlException, which this catch does not handle.
                        DataRow[] kdrows = tb.Select("name='" + skeys[k] + "'");
                        sqlCmd += " " + skeys[k] + "=@" + skeys[k];
                        cm.Parameters.Add("@" + skeys[k], ListFunc.GetSqlDBType(kdrows[0]["datatype"].ToString())).Value = ss[k].Trim();
                    }
                }

                cm.CommandText = sqlCmd;
                dt = Sql.ExcuteReader(cm).Tables[0];

                // Trims the key in the loaded row so the form and grid compare it without padding.
                if (dt.Rows.Count > 0)
                    dt.Rows[0][SqlTableKey] = dt.Rows[0][SqlTableKey].ToString().Trim();
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Returns null when the query raises a SqlException.
            return dt;
        }


        /// <summary>
        /// Lấy danh mục loại chi phí
        /// </summary>
        public static DataTable Dmloaicp
        {
            get
            {
                // Loaded once per process; later changes to dmloaicp are not seen while the cache
                // is set.
                if (_dmloaicp != null) return _dmloaicp;
                SqlCommand cm = new SqlCommand("SELECT * FROM dmloaicp");
                DataSet ds = Sql.ExcuteReader(cm);
                _dmloaicp = ds.Tables[0];
                return _dmloaicp;
            }
        }

        public static DataTable Dmloaipb
        {
            get
            {
                // Same one-time cache as Dmloaicp, here for dmloaipb.
                if (_dmloaipb != null) return _dmloaipb;
                SqlCommand cm = new SqlCommand("SELECT * FROM dmloaipb");
                DataSet ds = Sql.ExcuteReader(cm);
                _dmloaipb = ds.Tables[0];
                return _dmloaipb;
            }
        }

        //Lấy tên loại tập hợp phân bổ
        public static string GetTen_lcp(string loai_cp)
        {
            // Compares the untrimmed column text exactly and returns an empty string when no row
            // matches.
            var drcp = Dmloaicp.Rows.Cast<DataRow>().FirstOrDefault(x => x["loai_cp"].ToString() == loai_cp);
            if (drcp == null) return "";
            return drcp["ten_lcp"].ToString();
        }

        //Lấy tên loại tập hợp phân bổ
        public static string GetTen_lcp2(string loai_cp)
        {
            // Same lookup as GetTen_lcp but returns the second-language name ten_lcp2.
            var drcp = Dmloaicp.Rows.Cast<DataRow>().FirstOrDefault(x => x["loai_cp"].ToString() == loai_cp);
            if (drcp == null) return "";
            return drcp["ten_lcp2"].ToString();
        }

        //Lấy tên loại phân bổ
        public static string GetTen_lpb(string loai_pb)
        {
            // Exact match on loai_pb; an empty string when none is found.
            var drcp = Dmloaipb.Rows.Cast<DataRow>().FirstOrDefault(x => x["loai_pb"].ToString() == loai_pb);
            if (drcp == null) return "";
            return drcp["ten_lpb"].ToString();
        }

        //Lấy tên loại phân bổ
        public static string GetTen_lpb2(string loai_pb)
        {
            // Same as GetTen_lpb, returning ten_lpb2.
            var drcp = Dmloaipb.Rows.Cast<DataRow>().FirstOrDefault(x => x["loai_pb"].ToString() == loai_pb);
            if (drcp == null) return "";
            return drcp["ten_lpb2"].ToString();
        }

        //Kiểm tra bp được phân bổ vào có hợp lệ hay không
        public static bool IsChinhxacBpht(string loai_cp, string bppb)
        {
            SqlCommand cm = new SqlCommand("EXEC [COSXLSX-CheckBpht] @Loai_cp, @bppb");
            cm.Parameters.Add("@Loai_cp", SqlDbType.VarChar).Value = loai_cp;
            cm.Parameters.Add("@bppb", SqlDbType.VarChar).Value = bppb;

            object result = Sql.ExcuteScalar(cm);

            // Valid only when the procedure returns the text OK after trimming; a null or any
            // other result means invalid.
            bool isValid = result != null && result.ToString().Trim() == "OK";
            return isValid;
        }

        public static DataTable GetTrung(string action, string ma_ytcp, string tk_no, string tkpb, string bppb)
        {
            SqlCommand cm = new SqlCommand("EXEC [COSXLSX-CheckYtcp] @Action, @Ma_ytcp, @tk_no, @tkpb, @bppb");
            cm.Parameters.Add("@Action", SqlDbType.VarChar).Value = action;
            cm.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
            cm.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = tk_no;
            cm.Parameters.Add("@tkpb", SqlDbType.VarChar).Value = tkpb;
            cm.Parameters.Add("@bppb", SqlDbType.VarChar).Value = bppb;

            var ds = Sql.ExcuteReader(cm);
            // Returns null when the procedure yields no result set; otherwise only the first table
            // is used.
            if (ds.Tables.Count == 0) 
                return null;

            DataTable dt = ds.Tables[0]; // lấy DataTable đầu tiên

            return dt;
        }

        //Ktra tập hợp có TK hoặc BPHT trùng nhau
        public static bool CheckTrung(string ma_ytcp)
        {
            // Runs the CHECK action with empty account and department arguments, so matching rests
            // on the factor code alone, where empty stands for all.
            var dt = GetTrung("CHECK", ma_ytcp, "", "", "");
            if (dt == null || dt.Rows.Count == 0)
            {
                // The "none found" message appears only for the full check; a check of a single
                // code stays silent and returns false.
                if (ma_ytcp == "")
                    ExMessageBox.Show(333, "Không có mã thpbcp nào có tk hoặc mã bpht trực tiếp trùng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Duplicates are reported once each, so rows CP01, CP01, CP02 produce the list "CP01,
            // CP02".
            string[] ytcp = dt.Rows.Cast<DataRow>()
                .Select(a => a["ma_ytcp"].ToString().Trim())
                .Distinct()
                .ToArray();
            string ytcpList = string.Join(", ", ytcp);

            ExMessageBox.Show(331, $"Các mã thpbcp [{ytcpList}] có tk hoặc mã bpht trực tiếp trùng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // True means duplicates were found and already shown to the user.
            return true;
        }

    }
}
