/*
 * Shows stored answer results joined with their question and topic rows in a browse grid, and lets
 * the user tick rows and delete them from the results table after a permission check and a
 * confirmation. The startup handler connects the shared remote object, picks the menu id and calls
 * Run, which loads the command settings, builds the grid form, hooks the key and toolbar handlers,
 * and shows the form modally. Deletion flows from v_Xoa through GetCurrKeyValueToString,
 * deleteRowByKey and GetRow. These methods share the static currSqlTableKey, which must be set
 * before GetRow reads it. Every delete attempt ends by re-querying the grid.
 */
using System;
using System.Linq;
using System.Windows;

namespace Qlketqualt
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // SysObj is passed by ref so the remoting client can assign it. It must be ready
            // before Run, because the command lookup, queries and permission checks all go through
            // it.
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
            StartUp NewMain = new StartUp();
            // Menu_Id is read later by GetCommandInfo and CheckPermission; with no command-line
            // arguments it falls back to "01.20.68".
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.20.68";
            NewMain.Run();
        }
    }

    public class StartUp : DalnoLio.StartupBase
    {
        /// <summary>
        /// Used only in the message shown when delete permission is refused.
        /// </summary>
        public static string TableName = "kết quả kiểm tra kiến thức kế toán";
        public static string strBrowse = String.Empty;
        public static System.Data.DataTable dt = new System.Data.DataTable();
        public static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Holds the key values of one row joined by ';' in the same order as SqlTableKey, for
        /// example "U1;Q7" for ma_nsd U1 and ma_cau_hoi Q7.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;

        public static string sqlTableUpdateName = "ketqualt";

        /// <summary>
        /// Semicolon-separated key columns. GetRow pairs each name by index with the value at the
        /// same position in currSqlTableKey, so the order here must match.
        /// </summary>
        public static string SqlTableKey = "ma_nsd;ma_cau_hoi";

        public static System.Data.DataRow CommandInfo;
        /// <summary>
        /// Khởi động Form 
        /// </summary>
        public override void Run()
        {
            Namespace = "Qlketqualt";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                    System.Windows.Application.Current.Shutdown();

                // The column layout text comes from VBrowse1 when M_LAN is "V" and from EBrowse1
                // otherwise.
                strBrowse = M_LAN == "V" ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();

                // chon is a checkbox column that starts false on every row. ket_qua is spread over
                // three bit flags: 1 sets dung, 0 sets sai, 2 sets bo_qua, so ket_qua 2 gives
                // false, false, true. The left joins keep result rows that have no matching
                // question or topic.
                string sqlSelect = "SELECT " +
                      "CAST(0 AS BIT) AS chon, " +
                      "b.ma_hoc_phan,b.ma_chu_de, b.ma_bac,a.ma_nsd, a.ma_cau_hoi, " +
                    " CAST(CASE WHEN a.ket_qua = 1 THEN 1 ELSE 0 END AS BIT) AS dung, " +
                    " CAST(CASE WHEN a.ket_qua = 0 THEN 1 ELSE 0 END AS BIT) AS sai, " +
                    " CAST(CASE WHEN a.ket_qua = 2 THEN 1 ELSE 0 END AS BIT) AS bo_qua, " +
                    " a.ngay2,a.gio2, a.thoi_gian, c.ten_chu_de, c.ten_chu_de2," +
                    "b.stt_cau_hoi " +
                    " FROM ketqualt a " +
                    "LEFT JOIN dmcauhoilt b ON a.ma_cau_hoi = b.ma_cau_hoi " +
                    "LEFT JOIN dmchude c ON b.ma_hoc_phan = c.ma_hoc_phan AND b.ma_chu_de = c.ma_chu_de " +
                    " ORDER BY b.ma_hoc_phan, b.ma_chu_de, b.ma_bac, a.ma_nsd, a.ma_cau_hoi";
                cmd = new System.Data.SqlClient.SqlCommand(sqlSelect);
                dt = SysObj.ExcuteReader(cmd).Tables[0];
                oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                oBrowse.F8 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.oBrowse.PreviewKeyDown += oBrowse_PreviewKeyDown;
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                // Any language other than "V" replaces the title set from bar with the one from
                // bar2.
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                oBrowse.frmBrw.LanguageID = "Qlketqualt_3";

                (oBrowse.frmBrw.ToolBar.FindName("btnExport") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;

                // The three flags derived from ket_qua are made read-only in the grid.
                string[] arrFielName = new[] { "dung", "sai", "bo_qua" };
                foreach (var field in oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields)
                {
                    if (arrFielName.Any(x => x == field.Name))
                        field.Settings.AllowEdit = false;
                }

                // Blocks until the browse form closes, so the shutdown check below runs only after
                // the user leaves.
                oBrowse.ShowDialog();

                // Shuts down only when run on its own. When hosted in ZalnoVel, the host keeps
                // running.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Setting Handled on these keys stops them at the form: Ctrl+S, Ctrl+F4, F2, F3, F4 and
        /// F6. F4 is caught with or without modifiers.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.S
                    && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                 || (e.Key == System.Windows.Input.Key.F4 && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                 || (e.Key == System.Windows.Input.Key.F2 || e.Key == System.Windows.Input.Key.F3 || e.Key == System.Windows.Input.Key.F4)
                 || e.Key == System.Windows.Input.Key.F6)
            {
                e.Handled = true;
            }
        }

        private void oBrowse_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+A ticks rows and Ctrl+U clears them. Space with no modifier toggles the active
            // row.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (e.Key == System.Windows.Input.Key.A)
                    SelectAll(true);

                if (e.Key == System.Windows.Input.Key.U)
                    SelectAll(false);
            }

            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.Space)
                SelectEntry();

        }

        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                var r = oBrowse.frmBrw.oBrowse.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;

                // A row is ticked only when it is visible and tag is true, so rows hidden by
                // filtering end up false even on select-all. EndEditMode and Update commit the
                // value to the underlying DataRowView, which v_Xoa reads.
                r.Cells["chon"].Value = r.VisibilityResolved == System.Windows.Visibility.Visible & tag;
                r.Cells["chon"].EndEditMode();
                r.Update();
            }
        }

        private void SelectEntry()
        {
            var record = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (record == null || record.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            var cell = record.Cells["chon"];
            // An empty or DBNull cell becomes false; otherwise the boolean is flipped.
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value ? true : false;
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            v_Xoa();
        }

        private void v_Xoa()
        {
            bool isMultiDelete = false;
            // Commits a checkbox still in edit mode so its value is included when ticked rows are
            // collected.
            oBrowse.frmBrw.oBrowse.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);

            // Rows whose chon is true are collected. If there are any, they are deleted and the
            // active record is ignored.
            var checkBoxList = oBrowse.frmBrw.oBrowse.Records.Select(a => a as Infragistics.Windows.DataPresenter.DataRecord).Where(b => (bool)(b.DataItem as System.Data.DataRowView)["chon"]).ToArray();
            if (checkBoxList.Length > 0)
                isMultiDelete = true;

            if (!isMultiDelete)
            {
                // With no ticked rows and no active record, the method returns before the
                // permission check and the reload.
                if (oBrowse.ActiveRecord == null)
                    return;
                currSqlTableKey = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            }

            currActionTask = SmDefine.ActionTask.Delete;
            // Delete permission is checked against the current Menu_Id.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    if (DalnoLio.ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (!isMultiDelete)
                        {
                            deleteRowByKey(sqlTableUpdateName);
                        }
                        else
                        {
                            // currSqlTableKey is overwritten on each pass before deleteRowByKey,
                            // because GetRow builds its query from that shared field.
                            foreach (var oRow in checkBoxList)
                            {
                                currSqlTableKey = GetCurrKeyValueToString(oRow, SqlTableKey);
                                deleteRowByKey(sqlTableUpdateName);
                            }
                        }
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
            else
                DalnoLio.ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // The reset and reload run after a delete, a cancelled confirmation or a refused
            // permission alike.
            currActionTask = SmDefine.ActionTask.None;
            reload();
        }

        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                // Key columns holding DBNull are skipped, so the result can carry fewer values
                // than there are key fields.
                string[] arrKeyField = SqlTableKey.Split(new char[] { ';' });
                string keyCurr = string.Empty;
                for (int i = 0; i < arrKeyField.Length; i++)
                {
                    if ((r.DataItem as System.Data.DataRowView)[arrKeyField[i]] != DBNull.Value)
                        keyCurr += (r.DataItem as System.Data.DataRowView)[arrKeyField[i]].ToString().Trim() + ";";
                }
                // Drops the trailing separator, for example "U1;Q7;" (length 6) becomes "U1;Q7".
                // The separator is removed only when the string is longer than 2 characters.
                if (keyCurr.Length > 2)
                    keyCurr = keyCurr.Substring(0, keyCurr.Length - 1);
                return keyCurr;
            }
            else
                return string.Empty;
        }

        private void reload()
        {
            // Re-runs the same query as Run, so every chon tick is cleared after a delete.
            string sqlSelect = "SELECT " +
                      "CAST(0 AS BIT) AS chon, " +
                      "b.ma_hoc_phan,b.ma_chu_de, b.ma_bac,a.ma_nsd, a.ma_cau_hoi, " +
                    " CAST(CASE WHEN a.ket_qua = 1 THEN 1 ELSE 0 END AS BIT) AS dung, " +
                    " CAST(CASE WHEN a.ket_qua = 0 THEN 1 ELSE 0 END AS BIT) AS sai, " +
                    " CAST(CASE WHEN a.ket_qua = 2 THEN 1 ELSE 0 END AS BIT) AS bo_qua, " +
                    " a.ngay2,a.gio2, a.thoi_gian, c.ten_chu_de, c.ten_chu_de2," +
                    "b.stt_cau_hoi " +
                    " FROM ketqualt a " +
                    "LEFT JOIN dmcauhoilt b ON a.ma_cau_hoi = b.ma_cau_hoi " +
                    "LEFT JOIN dmchude c ON b.ma_hoc_phan = c.ma_hoc_phan AND b.ma_chu_de = c.ma_chu_de " +
                    " ORDER BY b.ma_hoc_phan, b.ma_chu_de, b.ma_bac, a.ma_nsd, a.ma_cau_hoi";
            cmd = new System.Data.SqlClient.SqlCommand(sqlSelect);
            dt = SysObj.ExcuteReader(cmd).Tables[0];

            // Both the grid and the form's ObrowseView are pointed at the new view, so each one
            // works on the refreshed rows.
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.ObrowseView = dt.DefaultView;
            int sumRow = dt.Rows.Count;
            // When rows exist, the first one becomes active and the grid takes focus; an empty
            // result leaves the active record unchanged.
            if (sumRow > 0)
            {
                oBrowse.DataGrid.ActiveRecord = (Infragistics.Windows.DataPresenter.Record)oBrowse.DataGrid.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                oBrowse.DataGrid.Focus();
            }
        }

        private void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        private void deleteRowByKey(string tableName)
        {
            // Reads the stored row matching currSqlTableKey and passes its first row with the key
            // list to the delete helper. Nothing is deleted when GetRow returns null or no rows.
            var tableData = GetRow(tableName);
            if (tableData != null && tableData.Rows.Count > 0)
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, tableData.Rows[0], SysObj);
        }

        /// <summary>
        /// Lấy 1 dòng dữ liệu theo key
        /// </summary>
        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            System.Data.DataTable dtgetrow = null;
            System.Data.SqlClient.SqlCommand SqlCommand1 = new System.Data.SqlClient.SqlCommand();
            try
            {
                // For ketqualt this builds "select * from ketqualt where ma_nsd=@ma_nsd and
                // ma_cau_hoi=@ma_cau_hoi". The table name is concatenated into the text while key
                // values go in as parameters.
                string query_cmd = "select * from " + sqlTableName + " where ";
                System.Data.DataTable oTable = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                string[] arrKey = currSqlTableKey.Split(new char[] { ';' });
                string[] arrKeyField = SqlTableKey.Split(new char[] { ';' });
                for (int i = 0; i < arrKeyField.Count(); i++)
                {
                    if (i > 0) query_cmd += " and";
                    // The table's field list supplies each key column's datatype, which is mapped
                    // to the parameter's SqlDbType.
                    System.Data.DataRow[] foundRows = oTable.Select("name='" + arrKeyField[i] + "'");
                    query_cmd += " " + arrKeyField[i] + "=@" + arrKeyField[i];
                    // arrKey[i] is paired with arrKeyField[i] by position, so the value order in
                    // currSqlTableKey decides which column each value binds to.
                    SqlCommand1.Parameters.Add("@" + arrKeyField[i], ZalsaNex.ListFunc.GetSqlDBType(foundRows[0]["datatype"].ToString())).Value = arrKey[i];
                }
                SqlCommand1.CommandText = query_cmd;
                dtgetrow = DalnoLio.Sql.ExcuteReader(SqlCommand1).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // A SqlException is logged and null is returned, which makes deleteRowByKey skip
                // the delete.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return dtgetrow;
        }

        /// <summary>
        /// Hàm cắt 1 chuỗi trả với ngôn ngữ. M_NOKNTD = "*|"
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            // Splits on "*|": for "A*|B", language "V" returns "A" and any other returns "B".
            // Input without a second part gives "" for non-V, and blank input gives "".
            string value = string.Empty;
            var strSplit = new[] { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
            {
                if (M_LAN.ToUpper().Trim().Equals("V"))
                    value = lstString.Split(strSplit, StringSplitOptions.None)[0];
                else
                {
                    var parts = lstString.Split(strSplit, StringSplitOptions.None);
                    value = parts.Length > 1 ? parts[1] : string.Empty;
                }
            }
            return value;
        }
    }
}
