/*
 * Shows a filter dialog, runs the menu's stored procedure for one period and project code, and
 * shows the two result tables as a master and detail browse window with keyboard and toolbar
 * actions. Each action handler checks and sets the shared static currActionTask and
 * currSqlTableKey, then showWindow opens the entry form in the matching mode. After an edit, the
 * stored procedure command kept in cmd is run again to rebind both grids and reselect the edited
 * row. GetRow and Getbphtct read the same statics (currActionTask, currSqlTableKey, Nam, Ky), so
 * the action must be set before they are called. Extend_oBrowse_Command opens the same form from a
 * lookup and returns LastEditTable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using LordeVik;
using SmErrorLib;
using JalroTra;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;

namespace CODMPBVV
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row read in Run; its bar and bar2 columns give the titles, store_proc names
        /// the procedure, and VBrowse1 or EBrowse1 gives the grid columns.
        /// </summary>
        public static DataRow CommandInfo;
        public static String TableName;
        public static FormBrowse2 oBrowse; // danh mục trực chính
        public static String M_IP_TIEN;
        public static String M_IP_TIEN_NT;

        public static String sqlTableName = "dmvvvv";
        public static String sqlTableView = "v_dmvvvv";

        /// <summary>
        /// GetRow splits this on ';' and pairs each column with the value in the same position of
        /// currSqlTableKey, so a key of several columns is possible; here it is a single column.
        /// </summary>
        public static String SqlTableKey = "ma_vv_gt";
        public static String SqlTableObjectName = "ten_vv";
        
        /// <summary>
        /// None (formerly UnUsed) means no action window is open. Every handler returns early unless it is None,
        /// so only one action runs at a time.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key value of the active record for the pending action, trimmed except in Xoa; GetRow
        /// splits it on ';' in step with SqlTableKey, and AddNew queries ignore it.
        /// </summary>
        public static String currSqlTableKey = String.Empty;
        /// <summary>
        /// Title of the action window, also put into the no-permission messages after being
        /// lowered.
        /// </summary>
        public static String titleWindow = String.Empty;
        // Caption of the form message boxes; the same text this StartUp gives its own.
        public static String AppCaption = "Xac nhan nhap lieu";
        public static Boolean IsLoadFromLookUp = false;

        public static DataTable tbMain;
        public static DataTable tbDetail;
        /// <summary>
        /// Non-null after the form closes means something was saved; showWindow and
        /// btnGetList_Click refresh the grids only then, and Extend_oBrowse_Command returns it.
        /// </summary>
        public static DataTable LastEditTable;
        /// <summary>
        /// Built once in Run and run again, unchanged, after every edit, delete and list
        /// declaration, so the handlers that refresh must not run before Run has set it.
        /// </summary>
        SqlCommand cmd; // dung de refresh khi appli to Parent

        public static String ma_vv;
        public static DateTime Ngay_ct1, Ngay_ct2;
        /// <summary>
        /// Period and year sent to the stored procedure and turned by GetRow and Getbphtct into the
        /// cut-off date for the validity columns.
        /// </summary>
        public static Int32 Nam, Ky;

        /// <summary>
        /// Any exception in setup or while the browse window is open is passed to ErrorLog instead
        /// of ending the method.
        /// </summary>
        public override void Run()
        {
            Namespace = "CODMPBVV"; // de LoadPackage
            
            try
            {
                // Any language code other than "V" uses the English table name; the same test
                // picks bar or bar2 for the titles.
                TableName = (M_LAN.Equals("V")) ? "khai bao phan bo du an gian tiep cho cac du an truc tiep" : "project cost distribution to project definition"; // cua chuong trinh
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                FrmLoc Frm = new FrmLoc();
                Frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")?CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
                Frm.ShowDialog();  // Hiển thị form dạng modal

                // Closing the filter dialog without confirming ends the application before any
                // data is read.
                if (!Frm.isok)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                // Lấy thông tin lọc
                ma_vv = Frm.txtMa_vv.Text.Trim();

                // Parameter names must match the stored procedure; its first result set fills the
                // master grid and its second the detail grid.
                cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = Ky;
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@ma_vv_gt", SqlDbType.VarChar).Value = ma_vv;

                DataSet ds = SysObj.ExcuteReader(cmd);
                // Copy detaches the tables from the DataSet, so later refreshes can bind new
                // tables without touching these.
                tbMain = ds.Tables[0].Copy();
                tbDetail = ds.Tables[1].Copy();

                // Tên và thứ tự hiển thị các cột
                String[] aview = CommandInfo["VBrowse1"].ToString().Trim().Split('|');

                // Only "E" switches to EBrowse1, while the titles switch on anything other than
                // "V", so another language code gets VBrowse1 columns with the bar2 title.
                if (M_LAN == "E")
                    aview = CommandInfo["EBrowse1"].ToString().Trim().Split('|');

                // The browse string needs at least two '|' parts; with fewer, the index throws and
                // the catch logs it, leaving no window shown.
                String aname = aview[0];
                String acaption = aview[1];
                oBrowse = new FormBrowse2(SysObj, tbMain.DefaultView, tbDetail.DefaultView, aname, acaption, SqlTableKey);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += oBrowse_F2;  // Xem bản ghi
                oBrowse.F3 += oBrowse_F3;   // Sua bản ghi
                oBrowse.F4 += oBrowse_F4;   // Them bản ghi
                oBrowse.F8 += oBrowse_F8;   // Xóa bản ghi
                oBrowse.F6 += oBrowse_F6;   // Lập D.S dự án trực tiếp

                // Catches Ctrl+F4 on the whole window, which the F2 to F8 events of the browse do
                // not cover.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                //Ẩn đi các tool bar mặc đinh
                (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnFilter") as Button).Visibility = Visibility.Collapsed;

                // tool bar minh tao ra de thao tac voi so lieu
                // Them

                ToolBarButton btnMoi = new ToolBarButton();
                btnMoi.Text = "Mới";
                btnMoi.Name = "btnMoi";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = "Images\\AddNew.png";
                btnMoi.BorderBrush = null;
                btnMoi.Click += new RoutedEventHandler(btnMoi_Click);

                // Copy

                ToolBarButton btnCopy = new ToolBarButton();
                btnCopy.Text = "Copy";
                btnCopy.Name = "btnCopy";
                btnCopy.ToolTip = "Ctrl + F4";
                btnCopy.ImagePath = "Images\\Copy.png";
                btnCopy.BorderBrush = null;
                btnCopy.Click += new RoutedEventHandler(btnCopy_Click);

                // Sua

                ToolBarButton btnEdit = new ToolBarButton();
                btnEdit.Text = "Sửa";
                btnEdit.Name = "btnSua";
                btnEdit.ToolTip = "F3";
                btnEdit.ImagePath = "Images\\Edit.png";
                btnEdit.BorderBrush = null;
                btnEdit.Click += new RoutedEventHandler(btnSua_Click);

                // View

                ToolBarButton btnView = new ToolBarButton();
                btnView.Text = "Xem";
                btnView.Name = "btnXem";
                btnView.ToolTip = "F2";
                btnView.ImagePath = "Images\\View.png";
                btnView.BorderBrush = null;
                btnView.Click += new RoutedEventHandler(btnXem_Click);

                // Delete

                ToolBarButton btnDelete = new ToolBarButton();
                btnDelete.Text = "Xóa";
                btnDelete.Name = "btnXoa";
                btnDelete.ToolTip = "F8";
                btnDelete.ImagePath = "Images\\Delete.png";
                btnDelete.BorderBrush = null;
                btnDelete.Click += new RoutedEventHandler(btnXoa_Click);

                // Lap D.S dự án trực tiếp

                ToolBarButton btnGetList = new ToolBarButton();
                btnGetList.Text = "Khai báo d.s dự án trực tiếp";
                btnGetList.Name = "btnGetList";
                btnGetList.ToolTip = "F6";
                btnGetList.ImagePath = "Images\\Edit.png";
                btnGetList.BorderBrush = null;
                // The list button starts disabled when no master rows exist; Xoa disables it again
                // and showWindow re-enables it, both finding it at toolbar position 5.
                if(tbMain.Rows.Count == 0) btnGetList.IsEnabled = false;
                btnGetList.Click += new RoutedEventHandler(btnGetList_Click);

                ToolBar tb1 = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                if (tb1 != null)
                {
                    // Positions 0 to 5 are relied on later: Items[5] is expected to be btnGetList.
                    // If tbReport is not found, no buttons are added.
                    tb1.Items.Insert(0, btnMoi);
                    tb1.Items.Insert(1, btnEdit);
                    tb1.Items.Insert(2, btnCopy);
                    tb1.Items.Insert(3, btnView);
                    tb1.Items.Insert(4, btnDelete);
                    tb1.Items.Insert(5, btnGetList);
                }

                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "CODMPBVV_1";  // để tự động  load ngôn ngữ
                // Blocks until the browse closes, then the application is shut down.
                oBrowse.ShowDialog();     //form modal
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            // F6 is ignored when the bound table is empty, matching the disabled button.
            DataView data = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            if (data.Table.Rows.Count == 0) return;

            btnGetList_Click(null, null);
        }

        /// <summary>
        /// Unlike the other actions, this does not check or set currActionTask, so it can open
        /// while another action window is recorded as open.
        /// </summary>
        private void btnGetList_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand db = new SqlCommand();
            // Lists active projects of type 1, each with a tag bit starting at false and a row
            // number stt in ma_vv order, as the grid source of the declaration form.
            db.CommandText = "SELECT CAST(0 AS BIT) tag,ROW_NUMBER () OVER (ORDER BY ma_vv) stt,ma_vv,ten_vv,ten_vv2 FROM dmvv WHERE su_dung=1 AND loai_vv=1";
            DataTable tb1 = SysObj.ExcuteReader(db).Tables[0];

            FrmCapNhat frm = new FrmCapNhat();
            frm.Title = SysFunc.Cat_Dau("Khai báo d.s dự án trực tiếp");
            // The form gets the same year and period that were sent to the stored procedure.
            frm.iNam = Nam;
            frm.iKy = Ky;
            frm.GrdCt.DataSource = tb1.DefaultView;
            frm.ShowDialog();  // Hiển thị form dạng modal

            // Lưu lại dòng last sửa
            if (LastEditTable != null && oBrowse != null)
            {
                // Reruns the stored procedure so both grids show what the form saved.
                DataSet ds = SysObj.ExcuteReader(cmd);
                // These locals hide the static tbMain and tbDetail, so those fields keep the
                // tables loaded in Run while the grids now show the new ones.
                DataTable tbMain = ds.Tables[0].Copy();
                DataTable tbDetail = ds.Tables[1].Copy();

                //+++++++++++++ SET DataSource
                oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail.DefaultView;
                //+++++++++++++ END SET DataSource

                if (tbMain.DefaultView.Count > 0)
                {
                    // Starts at 0, so the first row is selected when no row matches the code the
                    // form returns in ma_vv_tt.
                    var index = 0;
                    for (int i = 0; i < tbMain.DefaultView.Count; i++)
                    {
                        if (frm.ma_vv_tt.Equals(tbMain.DefaultView[i]["ma_vv_gt"].ToString().Trim()))
                        {
                            index = i;
                            break;
                        }
                    }

                    // Deferred at background priority so the grid has built records for the new
                    // source before Records[index] is read.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(delegate
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as Infragistics.Windows.DataPresenter.DataRecord;
                    }));
                }
            }
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads key state directly, so Ctrl+F4 triggers while both keys are held whichever key
            // raised the event.
            if (Keyboard.IsKeyDown(Key.F4) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (currActionTask != ActionTask.None) return;
                if (oBrowse.ActiveRecord == null) return;
                currActionTask = ActionTask.Copy;
                // Same steps as btnCopy_Click; marking the event handled keeps Ctrl+F4 from going
                // on to other handlers.
                currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                showWindow();
                e.Handled = true;
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            // Copy (formerly NoNewInput) opens the add window with the active record's key.
            // Records that are not data rows give an empty key.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        /// <summary>
        /// Button handlers check for an active record and then call the same routines as the
        /// function keys, so both paths keep the same rules.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            Sua();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            oBrowse_F2(sender, null);
        }

        private void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            Them();
        }

        private void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            Xoa();
        }

        // public sub-routine
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Opening is refused while another action is recorded, which stops F2 from opening a
            // second window over a running one.
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            // Unlike Copy and AddNew, this reads the key cell without checking RecordType, so the
            // active record must have a SqlTableKey cell.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Shared by F3 and the Sửa button; sets Edit mode and the active key, then showWindow
        /// checks permission before opening.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.AddNew;
            // AddNew still records the active row's key when the active record is a data row,
            // otherwise an empty string; GetRow uses "1=0" for AddNew, so that key does not
            // filter.
            currSqlTableKey = (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord) ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName;
            showWindow();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        private void Xoa()
        {
            // Deletes in place, without opening a window; currActionTask is set to Delete only so
            // the permission check has a mode, and it is set back to None on every path that
            // returns or finishes.
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;
            // The key is not trimmed here, unlike the other actions, and GetRow uses it as the
            // parameter value.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            // Permission is checked before the confirmation prompt, so a user without rights is
            // never asked to confirm.
            if (!SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                ExMessageBox.Show(85, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return;
            }

            try
            {
                // No is the default button, so only an explicit Yes continues to the delete.
                if (ExMessageBox.Show(75, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    currActionTask = ActionTask.None;
                    return;
                }

                // Deletes the matching rows from the table before the grids are refreshed.
                deleteRowByKey(sqlTableName);

                // xac dinh visibleIndex truoc khi delete
                Int32 visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;

                // Reruns the stored procedure kept in cmd so the deleted row disappears from both
                // grids.
                DataSet ds1 = SysObj.ExcuteReader(cmd);
                DataTable tb1 = ds1.Tables[0].Copy();
                DataTable tb2 = ds1.Tables[1].Copy();

                oBrowse.frmBrw.oBrowse.DataSource = tb1.DefaultView;
                oBrowse.frmBrw.oBrowseCt.DataSource = tb2.DefaultView;

                ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                // Disables the list button once no master rows remain, as Run does at start.
                if (tb1.Rows.Count == 0) (tbReport.Items[5] as Button).IsEnabled = false;

                // Selection waits at background priority until the grid has rebuilt its records
                // from the new source.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(delegate
                {
                    // While the filtered records outnumber the saved index, the row above the
                    // deleted one is chosen, or the first row at index 0; for example, removing
                    // the row at index 3 with 10 rows left selects index 2.
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = (Infragistics.Windows.DataPresenter.Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                    }
                    else
                    {
                        // When the deleted row was at or past the end, the last remaining record
                        // is chosen, or none if the grid is empty.
                        oBrowse.frmBrw.oBrowse.ActiveRecord = (Infragistics.Windows.DataPresenter.Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                        // A second deferred pass reselects the last record if the one chosen has
                        // VisibleIndex -1, meaning it is not yet shown.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(delegate
                        {
                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1) oBrowse.frmBrw.oBrowse.ActiveRecord = (Infragistics.Windows.DataPresenter.Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        }));
                    }
                }));
            }
            catch (System.Data.SqlClient.SqlException exSql)
            {
                // Only SqlException is caught here; other exceptions leave the method without the
                // reset below.
                ErrorLog.CatchMessage(exSql);
            }
            // Runs after success or a logged SQL error, so the next action can open.
            currActionTask = ActionTask.None;
        }

        // Xoa keys now and lineno
        private void deleteRowByKey(String tableName)
        {
            // GetRow uses the current key, so every row with that key that is valid at the period
            // end is removed one by one by its id column.
            DataTable row = GetRow(tableName);
            foreach (DataRow r in row.Rows)
                ListFunc.deleteRowInDatabaseByKey(sqlTableName, "id", r, SysObj);
        }

        // Functions
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, String Current_Ma_kh)
        {
            // Entry point used from a lookup. It returns whatever LastEditTable holds after the
            // window closes, or null when permission is denied.
            if (Mode == ActionTask.Add) Mode = ActionTask.AddNew;
            // Mode is written to the shared state before the permission check, so that check and
            // showWindow both see it.
            currActionTask = Mode;
            // Cleared so that a result from an earlier call is not returned unless the window sets
            // it again.
            LastEditTable = null;
            if (!SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                ExMessageBox.Show(90, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return LastEditTable;
            }

            IsLoadFromLookUp = true;
            try
            {
                // Replaces the shared SysObj with the caller's object before the window opens, so
                // the form and queries use the caller's connection.
                StartUp.SysObj = SysObj;
                currSqlTableKey = Current_Ma_kh.Trim();
                // Modes other than the four listed keep the previous titleWindow.
                switch (Mode)
                {
                    case ActionTask.AddNew:
                    case ActionTask.Copy:
                        titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName;
                        break;
                    case ActionTask.Edit:
                        titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ";
                        break;
                    case ActionTask.View:
                        titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";
                        break;
                }
                showWindow();
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return LastEditTable;
        }
        private void showWindow()
        {
            // Permission is checked again for every path, including handlers that did not check
            // it; on refusal the shared action is reset so a new action can start.
            if (!SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                ExMessageBox.Show(95, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return;
            }
            
            // Each call builds a new form; View turns editing off, and Edit, Copy and AddNew turn
            // it on.
            newForm frmMaterialUnit = new newForm();
            switch (currActionTask)
            {
                case ActionTask.View:
                    frmMaterialUnit.EnableEditMode(false);
                    // In View mode, the first row of gridLayout20 is collapsed to zero height and
                    // the detail grid loses its KeyUp handler, so it shows data without editing by
                    // key.
                    frmMaterialUnit.gridLayout20.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                    frmMaterialUnit.GrdCt.KeyUp -= new System.Windows.Input.KeyEventHandler(frmMaterialUnit.GrdCt_KeyUp);
                    break;
                case ActionTask.Edit:
                    frmMaterialUnit.EnableEditMode(true);
                    break;
                case ActionTask.Copy:
                    frmMaterialUnit.EnableEditMode(true);
                    break;
                case ActionTask.AddNew:
                    frmMaterialUnit.EnableEditMode(true);
                    break;
            }

            frmMaterialUnit.ShowDialog();  // Hiển thị form dạng modal

            // View changes nothing, so no refresh is done; currActionTask is left as set, as on
            // every path after the form opens.
            if (currActionTask == ActionTask.View) return;

            // Lưu lại dòng last sửa
            if (LastEditTable != null && oBrowse != null)
            {
                // Refreshes only when the form left LastEditTable set and a browse window exists;
                // a lookup call with no browse open only returns LastEditTable.
                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable tbMain = ds.Tables[0].Copy();
                DataTable tbDetail = ds.Tables[1].Copy();

                //+++++++++++++ SET DataSource
                oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail.DefaultView;
                //+++++++++++++ END SET DataSource

                //+++++ SET GRID VISIBLE NEW INPUT
                ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                // A save can turn an empty list into a non-empty one, so the list button at
                // position 5 is enabled here.
                if (tbMain.Rows.Count > 0) (tbReport.Items[5] as Button).IsEnabled = true;
                //+++++ END SET GRID VISIBLE NEW INPUT

                if (tbMain.DefaultView.Count > 0)
                {
                    // Reselects the row whose ma_vv_gt equals the code typed in the form; with no
                    // match, index 0 selects the first row.
                    var index = 0;
                    for (int i = 0; i < tbMain.DefaultView.Count; i++)
                    {
                        if (frmMaterialUnit.txtma_vv.Text.Trim().ToString().Equals(tbMain.DefaultView[i]["ma_vv_gt"].ToString().Trim()))
                        {
                            index = i;
                            break;
                        }
                    }

                    // Deferred so the grid has created records for the new source before the index
                    // is used.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(delegate
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as Infragistics.Windows.DataPresenter.DataRecord;
                    }));
                }
            }
        }

        /// <summary>
        /// Builds a select on the given table for the current key, or an empty result with the
        /// table's columns for AddNew, limited to rows valid at the end of period Ky of year Nam.
        /// Returns null when the query raises a SqlException.
        /// </summary>
        public static DataTable GetRow(String sqlTableName)
        {
            DataTable tb = null;
            SqlCommand db = new SqlCommand();
            try
            {
                String cmd = "select * from " + sqlTableName + " where ";
                // "1=0" matches nothing, so AddNew gets an empty table that still carries the
                // columns; the date filter is appended after it either way.
                if (currActionTask == ActionTask.AddNew)
                    cmd += "1=0";
                else
                {
                    DataTable Column_Info = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // Key values and key columns are matched by position, so currSqlTableKey needs
                    // at least as many ';' parts as SqlTableKey.
                    String[] sKey = currSqlTableKey.Split(';');
                    String[] sSqlTableKey = SqlTableKey.Split(';');
                    for (int i = 0; i < sSqlTableKey.Count(); i++)
                    {
                        if (i > 0) cmd += " and";
                        DataRow[] _field = Column_Info.Select("name='" + sSqlTableKey[i] + "'");
                        cmd += " " + sSqlTableKey[i] + "=@" + sSqlTableKey[i];
                        // The parameter type comes from the column's datatype in the field list;
                        // if the key column is missing from that list, _field[0] throws.
                        db.Parameters.Add("@" + sSqlTableKey[i], ListFunc.GetSqlDBType(_field[0]["datatype"].ToString())).Value = sKey[i];
                    }
                }

                // iCheck ngay_hl1,ngay_hl2
                DateTime d = NgayTC.EndOfPeriod(Nam, Ky);
                // The string is the year, the month of the period end padded to two digits, and
                // that month's day count for year Nam; a period ending in month 7 gives the year
                // followed by "0731".
                String m = Ky.ToString();
                m = d.Month.ToString();
                if (m.Length < 2) m = '0' + m;
                String ngay_ct = (Nam.ToString() + m + DateTime.DaysInMonth(Nam, d.Month).ToString());

                // Keeps only rows whose validity started on or before the cut-off and has not
                // ended before it, a null ngay_hl2 meaning no end.
                cmd = cmd + " AND (ngay_hl1 <= '" + ngay_ct + "')";
                cmd = cmd + " AND (ngay_hl2 >= '" + ngay_ct + "' OR ngay_hl2 IS NULL)";

                // ----- End -----

                db.CommandText = cmd;
                tb = SysObj.ExcuteReader(db).Tables[0];
                // Only a single-row result has its key trimmed; with several rows they stay as
                // read.
                if (tb.Rows.Count == 1) tb.Rows[0][SqlTableKey] = tb.Rows[0][SqlTableKey].ToString().Trim();
            }
            catch (System.Data.SqlClient.SqlException exSql)
            {
                ErrorLog.CatchMessage(exSql);
            }
            return tb;
        }

        /// <summary>
        /// Reads the distribution rows of one indirect project code valid at the period end, with
        /// names from dmvv for both codes; returns null when a SqlException is raised.
        /// </summary>
        public static DataTable Getbphtct(String ma_vv)
        {
            DataTable tb = null;
            SqlCommand db = new SqlCommand();
            try
            {
                // dmvv is joined twice: on ma_vv_gt for ten_vv and ten_vv2, and as b on ma_vv for
                // ten_vv_2 and ten_vv_22. LEFT JOIN keeps rows whose codes have no dmvv entry.
                String cmd = "select dmvvvv.*, dmvv.ten_vv, dmvv.ten_vv2, b.ten_vv as ten_vv_2, b.ten_vv2 as ten_vv_22 from dmvvvv LEFT JOIN dmvv ON dmvvvv.ma_vv_gt = dmvv.ma_vv LEFT JOIN dmvv b ON dmvvvv.ma_vv = b.ma_vv where ";
                // For AddNew the query ends at "1=0" with no date filter or order, giving an empty
                // table with the joined columns.
                if (currActionTask == ActionTask.AddNew)
                    cmd += "1=0";
                else
                {
                    // iCheck ngay_hl1,ngay_hl2
                    DateTime d = NgayTC.EndOfPeriod(Nam, Ky);
                    String m = Ky.ToString();
                    m = d.Month.ToString();
                    if (m.Length < 2) m = '0' + m;
                    String ngay_ct = (Nam.ToString() + m + DateTime.DaysInMonth(Nam, d.Month).ToString());

                    cmd = cmd + "dmvvvv.ma_vv_gt = @ma_vv_gt ";
                    // A null code is sent as an empty string, so the query runs and matches rows
                    // with an empty ma_vv_gt, if any.
                    db.Parameters.Add("@ma_vv_gt", SqlDbType.VarChar).Value = ma_vv ?? String.Empty;
                    cmd = cmd + " AND (ngay_hl1 <= '" + ngay_ct + "')";
                    cmd = cmd + " AND (ngay_hl2 >= '" + ngay_ct + "' OR ngay_hl2 IS NULL)";

                    // ----- End -----

                    cmd += " ORDER BY ngay_hl1,ma_vv";
                }

                // Rows come back ordered by start date and then by the direct project code.
                db.CommandText = cmd;
                tb = SysObj.ExcuteReader(db).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException exSql)
            {
                ErrorLog.CatchMessage(exSql);
            }
            return tb;
        }
    }
}
