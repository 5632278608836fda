/*
 * Opens a search dialog titled from the menu's command row, then shows a grid of records for a
 * given ma_vv and ma_dvcs, filled by the first stored procedure named in that row. Toolbar buttons
 * and F-keys on the grid open a single-record form to add, edit or view a record, delete a record,
 * or open a second "adjust" grid filled by the second stored procedure. That second grid has its
 * own add, edit and delete actions. All state is held in static fields: the command row, both
 * SqlCommands, both tables and both grids. The reload methods re-run the stored commands, so Run
 * must load CommandInfo and CallGridVouchers must build the grid before any handler fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmErrorLib;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse1;
using JalroTra;
using SmDefine;
using System.Windows.Media;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using System.Data;
using LordeVik;
using SmReport;

namespace ZCCOTD
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Table name used by the view, edit and add queries in Xem, Sua and Them; Xoa names dmtd4
        /// directly.
        /// </summary>
        public static string sqlTableName = "dmtd4";
        // Action

        public static ActionTask currActionTask = default(ActionTask);

        /// <summary>
        /// Both rounding values are read from system variables in Run; nothing else in this class
        /// reads them.
        /// </summary>
        public static int M_ROUND = 0;
        public static int M_ROUND_NT = 0;
        /// <summary>
        /// Set by Them to the trimmed ma_td4 of the active row, or to "" when no row is active.
        /// </summary>
        public static string currSqlTableKey = "";

        static FrmLoc _frmSearch;
        static FormBrowse1 oBrowse;
        /// <summary>
        /// Row returned by GetCommandInfo. Columns read here are bar/bar2 (titles), store_proc (two
        /// procedure names joined by '|') and Vbrowse1/Ebrowse1 (two grid layouts joined by '|').
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Kept after CallGridVouchers so that Reload can re-run the same query with the same
        /// parameters.
        /// </summary>
        static SqlCommand cmd;
        /// <summary>
        /// Kept after DieuChinh so that ReloadDetail can re-run the adjust query for the same
        /// ma_td4 and ma_vv.
        /// </summary>
        static SqlCommand cmdDetail;
        public static string ma_td1;
        /// <summary>
        /// Used as a LIKE pattern in Xem and Sua, where a null value becomes "".
        /// </summary>
        public static string Ma_dvcs;
        /// <summary>
        /// Data behind the main grid; replaced by a fresh copy on every Reload.
        /// </summary>
        static DataTable tbDetail;
        /// <summary>
        /// Data behind the adjust grid, not a toolbar; CallGridVouchers declares a local ToolBar
        /// with the same name that hides this field.
        /// </summary>
        static DataTable tb;
        static FormBrowse1 oBrowseDetail;
        /// <summary>
        /// Held in fields so that Reload can enable or disable them after the data changes.
        /// </summary>
        static ToolBarButton btnF3;
        static ToolBarButton btnF8;
        static ToolBarButton btnF9;

        public override void Run()
        {
            Namespace = "ZCCOTD";

            try
            {
                // A null result means no command is configured for this menu, so the module stops
                // after showing the message.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(140, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Shut the application down only when it runs standalone; inside the ZalnoVel
                    // host, returning just ends this module.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                _frmSearch = new FrmLoc();
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Any language other than "V" uses the second title column.
                if (M_LAN != "V") _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Unboxing with (int) throws if the stored value is not a boxed int; the catch
                // below logs it and the search dialog is never shown.
                M_ROUND = (int)SysObj.GetSysVar("M_ROUND");
                M_ROUND_NT = (int)SysObj.GetSysVar("M_ROUND_NT");

                // Modal; Run returns only after the search dialog closes.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Run never throws to its caller.
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Fills and shows the main grid for one ma_vv and ma_dvcs. ten_vv is used only in the
        /// title. The grid is modal, and the search dialog is closed once the grid closes.
        /// </summary>
        public static void CallGridVouchers(string ma_vv, string ma_dvcs, string ten_vv)
        {
            try
            {
                ma_td1 = ma_vv;
                Ma_dvcs = ma_dvcs;
                cmd = new SqlCommand();
                // Takes the first '|' part of store_proc, so "procA|procB" runs "Exec procA @ma_vv
                // , @ma_dvcs"; the second part is used by DieuChinh.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ma_vv , @ma_dvcs";
                cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                
                // Copy gives a standalone table; Reload replaces it the same way.
                tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                tbDetail.TableName = "tbDetail";

                // GetTableShow(false) picks the first layout in Vbrowse1/Ebrowse1.
                oBrowse = new FormBrowse1(SysObj, tbDetail.DefaultView, GetTableShow(false));
                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);

                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.F9 += new FormBrowse1.GridKeyUp_F9(oBrowse_F9);

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // Example: title "Budget" with ma_vv "V01" and ten_vv "Road" becomes "Budget: V01
                // - Road".
                oBrowse.frmBrw.Title = oBrowse.frmBrw.Title.Trim() + string.Format(": {0} - {1}", ma_vv, ten_vv);
                // Rows whose is_sum equals "1" are drawn bold in black.
                SetRowColorByTag(oBrowse, "is_sum", "1", Color.FromRgb(0, 0, 0));
                
                oBrowse.frmBrw.LanguageID = "ZCCOTD_1";

                
                ToolBarButton btnAR = new ToolBarButton();
                btnAR.Text = M_LAN.Equals("V") ? "Mới" : "New";
                btnAR.Name = "btnThem";
                btnAR.ToolTip = "F4";
                btnAR.ImagePath = @"Images\PreView.png";
                btnAR.BorderBrush = null;
                
                btnAR.Click += new RoutedEventHandler(btnF4_Click);

                btnF3 = new ToolBarButton();
                btnF3.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                btnF3.Name = "btnSua";
                btnF3.ToolTip = "F3";
                btnF3.ImagePath = @"Images\Edit.png";
                btnF3.BorderBrush = null;
                btnF3.Click += new RoutedEventHandler(btnF3_Click);

                btnF8 = new ToolBarButton();
                btnF8.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
                btnF8.Name = "btnSua";
                btnF8.ToolTip = "F8";
                btnF8.ImagePath = @"Images\Delete.png";
                btnF8.BorderBrush = null;
                btnF8.Click += new RoutedEventHandler(btnF8_Click);

                btnF9 = new ToolBarButton();
                btnF9.Text = M_LAN.Equals("V") ? "Điều chỉnh" : "Adjust";
                btnF9.Name = "btnDieuChinh";
                btnF9.ToolTip = "F9";
                btnF9.ImagePath = @"Images\Edit.png";
                btnF9.BorderBrush = null;
                btnF9.Click += new RoutedEventHandler(btnF9_Click);

                // Order matters, because each Insert shifts later items. Delete goes in at 4 and
                // Adjust at 5. New at 1 then pushes them to 5 and 6, and Edit at 2 pushes them to
                // 6 and 7. Inserting at 4 needs at least four existing items.
                ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                if (tb != null)
                { 
                    tb.Items.Insert(4, btnF8);
                    tb.Items.Insert(5, btnF9);
                    tb.Items.Insert(1, btnAR);
                    tb.Items.Insert(2, btnF3);
                }

                // With no rows only New stays enabled; Reload later switches the other three back
                // on when data appears.
                if (tbDetail.DefaultView.Count == 0)
                {
                    btnF3.IsEnabled = false;
                    btnF8.IsEnabled = false;
                    btnF9.IsEnabled = false;
                }

                // Blocks until the grid closes; only then is the search dialog closed.
                oBrowse.ShowDialog();

                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void btnF2_Click(object sender, RoutedEventArgs e)
        {
            Xem();
        }

        static void oBrowse_F2(object sender, EventArgs e)
        {
            Xem();
        }

        /// <summary>
        /// Loads the active row's full record from sqlTableName and opens it read-only. The record
        /// is matched on ma_tra_cuu, on the trimmed ma_vv and on the stored Ma_dvcs.
        /// </summary>
        private static void Xem()
        { 
            // The RecordType check skips non-data records, such as group rows, whose DataItem is
            // not a DataRowView.
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                string ma_tra_cuu = oBrowse.ActiveRecord.Cells["ma_tra_cuu"].Value.ToString();
                string ma_vv = (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim();

                SqlCommand sqlCmd = new SqlCommand("select * from " + sqlTableName
                    + " where ma_tra_cuu = @ma_tra_cuu AND ma_vv LIKE @ma_vv AND ma_dvcs LIKE @ma_dvcs");
                sqlCmd.Parameters.Add("@ma_tra_cuu", SqlDbType.VarChar).Value = ma_tra_cuu;
                sqlCmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";

                currActionTask = ActionTask.View;
                ShowWindow(sqlCmd);
            }
        }

        static void oBrowse_F9(object sender, EventArgs e)
        {
            DieuChinh();
        }

        /// <summary>
        /// Opens the adjust grid for the active row, but only when its is_sum is "0"; summary rows
        /// are silently ignored. The main grid is reloaded once the adjust grid closes.
        /// </summary>
        static void DieuChinh()
        {
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                DataRowView drv = oBrowse.ActiveRecord.DataItem as DataRowView;
                if (drv["is_sum"].ToString().Equals("0"))
                {
                    cmdDetail = new SqlCommand();
                    // Uses the second '|' part of store_proc; a store_proc without '|' makes index
                    // 1 throw.
                    cmdDetail.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @ma_td4 , @ma_vv";
                    cmdDetail.Parameters.Add("@ma_td4", SqlDbType.VarChar).Value = drv["ma_td4"].ToString();
                    cmdDetail.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = drv["ma_vv"].ToString();

                    tb = SysObj.ExcuteReader(cmdDetail).Tables[0].Copy();

                    // GetTableShow(true) picks the second layout part.
                    oBrowseDetail = new FormBrowse1(SysObj, tb.DefaultView, GetTableShow(true));
                    oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowseDetail.F4 += new FormBrowse1.GridKeyUp_F4(oBrowseDetail_F4);
                    oBrowseDetail.F3 += new FormBrowse1.GridKeyUp_F3(oBrowseDetail_F3);
                    oBrowseDetail.F8 += new FormBrowse1.GridKeyUp_F8(oBrowseDetail_F8);

                    // Titles are built without diacritics, then passed through Cat_Dau just like
                    // the other titles.
                    oBrowseDetail.frmBrw.Title = string.Format("Dieu chinh du toan: {0} - {1}", drv["ma_td4"].ToString().Trim(), drv["ten_td"].ToString());
                    if (M_LAN != "V") oBrowseDetail.frmBrw.Title = string.Format(" Adjust project budget: {0} - {1}", drv["ma_td4"].ToString().Trim(), drv["ten_td2"].ToString());
                    oBrowseDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowseDetail.frmBrw.Title);
                    oBrowseDetail.frmBrw.LanguageID = "ZCCOTD_2";

                    ToolBarButton btnAR = new ToolBarButton();
                    btnAR.Text = M_LAN.Equals("V") ? "Mới" : "New";
                    btnAR.Name = "btnThem";
                    btnAR.ToolTip = "F4";
                    btnAR.ImagePath = @"Images\PreView.png";
                    btnAR.BorderBrush = null;
                    
                    // The F4 handler takes EventArgs, and RoutedEventArgs derives from EventArgs,
                    // so it can also serve as the button's Click handler.
                    btnAR.Click += new RoutedEventHandler(oBrowseDetail_F4);

                    var btnF3 = new ToolBarButton();
                    btnF3.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                    btnF3.Name = "btnSua";
                    btnF3.ToolTip = "F3";
                    btnF3.ImagePath = @"Images\Edit.png";
                    btnF3.BorderBrush = null;
                    btnF3.Click += new RoutedEventHandler(oBrowseDetail_F3);

                    var btnF8 = new ToolBarButton();
                    btnF8.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
                    btnF8.Name = "btnDelete";
                    btnF8.ToolTip = "F8";
                    btnF8.ImagePath = @"Images\Delete.png";
                    btnF8.BorderBrush = null;
                    btnF8.Click += new RoutedEventHandler(oBrowseDetail_btnF8_Click);

                    ToolBar toolBar = oBrowseDetail.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                    if (toolBar != null)
                    {
                        // Inserted in ascending order, so New, Edit and Delete end up at positions
                        // 1, 2 and 3.
                        toolBar.Items.Insert(1, btnAR);
                        toolBar.Items.Insert(2, btnF3);
                        toolBar.Items.Insert(3, btnF8);
                    }

                    // Modal; Reload runs only after the adjust window closes.
                    oBrowseDetail.ShowDialog();

                    Reload();
                }
            }
        }

        static void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        static void btnF8_Click(object sender, RoutedEventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Deletes the active row's record after two checks. The first counts ct00 rows with the
        /// same ma_td4 and ma_vv, and any match blocks the delete. The second asks for
        /// confirmation, with No as the default. Matching rows are then removed from dmtd4 and
        /// zcdmdt in one batch.
        /// </summary>
        private static void Xoa()
        {
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var ma_td4 = oBrowse.ActiveRecord.Cells["ma_td4"].Value.ToString();
                var ma_vv = (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim();

                var cmd = new SqlCommand("SELECT COUNT(1) FROM ct00 WHERE ma_td4 = @ma_td4 AND ma_vv = @ma_vv");
                cmd.Parameters.Add("@ma_td4", SqlDbType.VarChar).Value = ma_td4;
                cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                // COUNT returns an int, so the unboxing cast matches the scalar's type.
                int countRecord = (int)SysObj.ExcuteScalar(cmd);

                if (countRecord == 0)
                {
                    if (ExMessageBox.Show(120, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // The second statement uses its own parameter names, bound to the same
                        // values.
                        var cmdDel = new SqlCommand("DELETE FROM dmtd4 WHERE ma_td4 = @ma_td4 AND ma_vv = @ma_vv;DELETE FROM zcdmdt WHERE ma_td4 = @ama_td4 AND ma_vv = @ama_vv");
                        cmdDel.Parameters.Add("@ma_td4", SqlDbType.VarChar).Value = ma_td4;
                        cmdDel.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                        cmdDel.Parameters.Add("@ama_td4", SqlDbType.VarChar).Value = ma_td4;
                        cmdDel.Parameters.Add("@ama_vv", SqlDbType.VarChar).Value = ma_vv;
                        SysObj.ExcuteNonQuery(cmdDel);
                        // Reload re-runs the grid query and keeps the selection near the deleted
                        // row.
                        Reload();
                    }
                }
                else
                {
                    ExMessageBox.Show(130, SysObj, "Đã có phát sinh không được xóa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        static void btnF9_Click(object sender, RoutedEventArgs e)
        {
            DieuChinh();
        }

        static void oBrowseDetail_F8(object sender, EventArgs e)
        {
            XoaDetail();
        }

        static void oBrowseDetail_btnF8_Click(object sender, RoutedEventArgs e)
        {
            XoaDetail();
        }

        /// <summary>
        /// Deletes one adjust row, chosen by its id column, after a confirmation that defaults to
        /// No.
        /// </summary>
        private static void XoaDetail()
        {
            if (oBrowseDetail.ActiveRecord != null && oBrowseDetail.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var id = (oBrowseDetail.ActiveRecord.DataItem as DataRowView)["id"].ToString();
                if (ExMessageBox.Show(120, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    var cmdDel = new SqlCommand("DELETE FROM zcdmdt WHERE id = @id");
                    cmdDel.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    SysObj.ExcuteNonQuery(cmdDel);
                    ReloadDetail();
                }
            }
        }

        static void oBrowseDetail_btnF4_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDetail_Them();
        }

        static void oBrowseDetail_btnF3_Click(object sender, RoutedEventArgs e)
        {
            oBrowseDetail_Sua();
        }

        static void oBrowseDetail_F3(object sender, EventArgs e)
        {
            oBrowseDetail_Sua();
        }

        static void oBrowseDetail_F4(object sender, EventArgs e)
        {
            oBrowseDetail_Them();
        }

        /// <summary>
        /// Opens the zcdmdt form in Add mode, pre-filled with a copy of the active row. Clone
        /// copies only the schema, and the row is rebuilt from ItemArray, so edits in the form do
        /// not touch the grid's table. With no active data record nothing opens.
        /// </summary>
        private static void oBrowseDetail_Them()
        {
            if (oBrowseDetail.ActiveRecord != null && oBrowseDetail.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                DataRowView drv = oBrowseDetail.ActiveRecord.DataItem as DataRowView;

                DataTable tb = drv.DataView.Table.Clone();
                tb.Rows.Add(drv.Row.ItemArray);

                newFormzcdmdt aForm = new newFormzcdmdt(ActionTask.Add);
                aForm.newDataTable = tb;
                aForm.ShowDialog();

                // The grid is re-queried only when the form leaves newDataTable null after
                // closing.
                if (aForm.newDataTable == null) ReloadDetail();
            }
        }

        /// <summary>
        /// Same as oBrowseDetail_Them but opens the form in Edit mode.
        /// </summary>
        private static void oBrowseDetail_Sua()
        {
            if (oBrowseDetail.ActiveRecord != null && oBrowseDetail.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                DataRowView drv = oBrowseDetail.ActiveRecord.DataItem as DataRowView;

                DataTable tb = drv.DataView.Table.Clone();
                tb.Rows.Add(drv.Row.ItemArray);

                newFormzcdmdt aForm = new newFormzcdmdt(ActionTask.Edit);
                aForm.newDataTable = tb;
                aForm.ShowDialog();

                if (aForm.newDataTable == null) ReloadDetail();
            }
        }

        static void btnF4_Click(object sender, RoutedEventArgs e)
        {
            Them();
        }

        static void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Unlike Xem and Sua, runs without an active row. In that case the key is "".
        /// </summary>
        private static void Them()
        {
            currActionTask = ActionTask.Add;

            if (oBrowse.ActiveRecord != null) currSqlTableKey = oBrowse.ActiveRecord.Cells["ma_td4"].Value.ToString().Trim();
            else currSqlTableKey = "";

            // "where 1 = 0" returns no rows but the table's full column schema, giving the form an
            // empty table to fill.
            ShowWindow(new SqlCommand("select * from " + sqlTableName + " where 1 = 0"));
        }

        static void btnF3_Click(object sender, RoutedEventArgs e)
        {
            Sua();
        }

        static void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private static void Sua()
        {
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                string ma_tra_cuu = oBrowse.ActiveRecord.Cells["ma_tra_cuu"].Value.ToString();
                string ma_vv = (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_vv"].ToString().Trim();

                SqlCommand sqlCmd = new SqlCommand("select * from " + sqlTableName
                    + " where ma_tra_cuu = @ma_tra_cuu AND ma_vv LIKE @ma_vv AND ma_dvcs LIKE @ma_dvcs");
                sqlCmd.Parameters.Add("@ma_tra_cuu", SqlDbType.VarChar).Value = ma_tra_cuu;
                sqlCmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs ?? "";

                currActionTask = ActionTask.Edit;
                ShowWindow(sqlCmd);
            }
        }

        /// <summary>
        /// Loads the query result into a newForm and shows it modally. The title comes from
        /// currActionTask; any other task leaves it empty. When the form leaves newDataTable null
        /// after closing, the main grid is reloaded.
        /// </summary>
        static void ShowWindow(SqlCommand sqlCmd)
        {
            var newForm = new ZCCOTD.newForm();
            newForm.newDataTable = SysObj.ExcuteReader(sqlCmd).Tables[0];
            string title = "";
            switch (currActionTask)
            {
                case ActionTask.Add:
                    title = M_LAN == "V" ? "Them chi tieu" : "Add critial";
                    break;
                case ActionTask.Edit:
                    title = M_LAN == "V" ? "Sua thong tin chi tieu" : "Edit critial";
                    break;
                case ActionTask.View:
                    title = M_LAN == "V" ? "Xem thong tin chi tieu" : "View critial";
                    break;
            }

            newForm.Title = title;
            newForm.ShowDialog();

            if (newForm.newDataTable == null) Reload();
        }

        /// <summary>
        /// Re-runs cmd, rebinds the main grid and restores the selection by position, not by key.
        /// The saved index is clamped to the last record: index 5 in a grid now holding 5 records
        /// selects index 4. The Edit, Delete and Adjust buttons are enabled only when rows remain.
        /// </summary>
        private static void Reload()
        {
            int curRowIndex = -1;
            if (oBrowse.ActiveRecord != null) curRowIndex = oBrowse.ActiveRecord.Index;

            tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            tbDetail.TableName = "tbDetail";
            ((DataPresenterBase)oBrowse.frmBrw.oBrowse).DataSource = tbDetail.DefaultView;

            // An index of -1 (no active record) or an empty result leaves nothing selected.
            if (curRowIndex >= 0 && oBrowse.frmBrw.oBrowse.Records.Count > 0)
            {
                if (curRowIndex < oBrowse.frmBrw.oBrowse.Records.Count)
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[curRowIndex];
                    oBrowse.frmBrw.oBrowse.Focus();
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[oBrowse.frmBrw.oBrowse.Records.Count - 1];
                    oBrowse.frmBrw.oBrowse.Focus();
                }
            }

            if (tbDetail.DefaultView.Count == 0)
            {
                btnF3.IsEnabled = false;
                btnF8.IsEnabled = false;
                btnF9.IsEnabled = false;
            }
            else
            {
                btnF3.IsEnabled = true;
                btnF8.IsEnabled = true;
                btnF9.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same refresh as Reload, for the adjust grid, through cmdDetail. It reads
        /// ActiveRecord.Index without a null check; its callers run only after confirming an active
        /// data record.
        /// </summary>
        private static void ReloadDetail()
        {
            int curRowIndex = oBrowseDetail.ActiveRecord.Index;

            tb = SysObj.ExcuteReader(cmdDetail).Tables[0].Copy();
            oBrowseDetail.frmBrw.oBrowse.DataSource = tb.DefaultView;            

            if (curRowIndex >= 0 && oBrowseDetail.frmBrw.oBrowse.Records.Count > 0)
            {
                if (curRowIndex < oBrowseDetail.frmBrw.oBrowse.Records.Count)
                {
                    oBrowseDetail.frmBrw.oBrowse.ActiveRecord = oBrowseDetail.frmBrw.oBrowse.Records[curRowIndex];
                    oBrowseDetail.frmBrw.oBrowse.Focus();
                }
                else
                {
                    oBrowseDetail.frmBrw.oBrowse.ActiveRecord = oBrowseDetail.frmBrw.oBrowse.Records[oBrowseDetail.frmBrw.oBrowse.Records.Count - 1];
                    oBrowseDetail.frmBrw.oBrowse.Focus();
                }
            }
        }

        /// <summary>
        /// Adds a style to the grid's data cell areas that draws a record bold in the given colour
        /// when every listed column matches its value. The new style is based on the grid's current
        /// style, or on the theme default when there is none.
        /// </summary>
        static void SetRowColorByTag(FormBrowse1 frmBrw, string ColumnTag, string ArrValue, Color color)
        {
            Style dt = frmBrw.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            var ST = new Style(typeof(DataRecordCellArea));
            if (dt == null)
            {
                // If you are using a theme
                ST.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                ST.BasedOn = dt;
            }

            // Columns and values are paired by position after splitting on ';', e.g. "is_sum;x"
            // with "1;0". Each value needs a matching column, or ColumnX[i] throws.
            string[] ColumnX = ColumnTag.Split(';'), ValueX = ArrValue.Split(';');

            // A MultiDataTrigger fires only when all its conditions hold, so multiple pairs
            // combine with AND.
            MultiDataTrigger multiTrigger = new MultiDataTrigger();
            for (int i = 0; i < ValueX.Length; i++)
            {
                // The binding source is the DataRecordCellArea itself, so the path reaches the
                // row's column through its Record.DataItem.
                Binding binding = new Binding("Record.DataItem." + ColumnX[i]);
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                Condition cond = new Condition(binding, ValueX[i]);
                multiTrigger.Conditions.Add(cond);
            }
            // Foreground sets the text colour; the second setter makes the text bold.
            Setter styleSetter = new Setter(Control.ForegroundProperty, new SolidColorBrush(color));
            multiTrigger.Setters.Add(styleSetter);
            styleSetter = new Setter(Control.FontWeightProperty, FontWeights.Bold);
            multiTrigger.Setters.Add(styleSetter);
            ST.Triggers.Add(multiTrigger);
            try
            {
                // Assigning the style may throw inside the grid, so the error is logged and the
                // grid keeps its old style.
                frmBrw.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = ST;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns the grid layout string from the command row. Language "V" (case-insensitive,
        /// from GetOption rather than M_LAN) uses Vbrowse1; any other language uses Ebrowse1. Part
        /// 0 of the '|'-split value is the main grid and part 1 is the adjust grid, so "a|b" with
        /// detail true returns "b".
        /// </summary>
        public static string GetTableShow(bool detail)
        {
            string vBrowse = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    vBrowse = (detail) ? CommandInfo["Vbrowse1"].ToString().Split('|')[1] : CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                    break;
                default:
                    vBrowse = (detail) ? CommandInfo["Ebrowse1"].ToString().Split('|')[1] : CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                    break;
            }
            return vBrowse;
        }
    }
}
