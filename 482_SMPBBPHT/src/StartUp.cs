/*
 * Runs one maintenance module. A filter dialog collects a code, year and period, and the app
 * closes if that dialog is not confirmed. GetData then loads a master and a detail table through
 * the stored procedure named in CommandInfo and shows them in a FormBrowse2 window. The stock
 * toolbar buttons are hidden and New/Edit/Copy/View/Delete buttons are inserted; these and
 * F2/F3/F4/F8/Ctrl+F4 set the static currActionTask, currSqlTableKey and titleWindow before
 * calling showWindow. showWindow checks permission, opens newForm, and after a save reloads both
 * grids and reselects the saved code. Each handler does nothing unless currActionTask is None.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Microsoft.Win32;
using SysLib;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Britevex.Windows;
using SmDefine;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using LorlaNor.SM.FormBrowse2;
using LordeVik;
using System.Windows.Interop;
using SmVoucherLib;

namespace SMPBBPHT
{
    /// <summary>
    /// Bắt đầu chương trình
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu row from SysFunc.GetCommandInfo; the code reads its bar, bar2, VBrowse1, EBrowse1
        /// and store_proc columns, so Run must set it before GetData is called.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// tên của bảng sẽ thao tác
        /// </summary>
        public static string sqlTableName = "dmbppx";

        /// <summary>
        /// tên của bảng hoặc View để cập nhật danh sách
        /// </summary>
        public static string sqlTableView = "dmbppx";

        /// <summary>
        /// field chứa từ cần tra
        /// </summary>
        public static string SqlTableKey = "ma_bpht";
        public static string M_THANG1 = "1";

        /// <summary>
        /// Language-dependent label set in Run and embedded in every window title and permission
        /// message.
        /// </summary>
        public static string TableName;
        /// <summary>
        /// Created once in Run; the key and button handlers dereference it without a null check,
        /// while showWindow checks it before refreshing.
        /// </summary>
        public static FormBrowse2 oBrowse;

        /// <summary>
        /// Mode Edit có giá trị nào trong 5 giá trị của kiểu EditMode
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// Giá trị của SqlTableKey để làm việc (Xem/Sửa/Xóa)
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        /// <summary>
        /// tựa của cửa sổ edit
        /// </summary>
        public static string titleWindow = string.Empty;

        /// <summary>
        /// khi thêm thì kiểm tra xem từ đâu gọi.
        /// có gọi từ một lookup hay không
        /// </summary>
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Lưu lại dòng cuối cùng mà mình vừa cập nhật
        /// </summary>
        public static DataTable LastEditTable = null;

        /// <summary>
        /// Third and fourth '|' fields of the browse setting; both are left empty when that setting
        /// is blank.
        /// </summary>
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";
        /// <summary>
        /// Static so OBrowse_Loaded can focus it; Run replaces it with the instance that is
        /// actually inserted into the toolbar.
        /// </summary>
        private static ToolBarButton btnMoi = new ToolBarButton();

        /// <summary>
        /// First and second tables loaded at startup; showWindow later binds freshly loaded tables
        /// to the grids without updating these two fields.
        /// </summary>
        public static DataTable tbMain;
        public static DataTable tbDetail;
        /// <summary>
        /// Trimmed code typed into the filter dialog.
        /// </summary>
        public static string ma_bpht;
        /// <summary>
        /// Filter dialog; GetData reads the year and period from its text boxes, so it must exist
        /// before any data load.
        /// </summary>
        public static FrmLoc _loc;
        public static DataTable daCT;

        public static DateTime Ngay_1;
        public static DateTime Ngay_2;
        public static int Nam;
        public static int Ky;

        /// <summary>
        /// Startup sequence: filter dialog, data load, browse setup, modal browse, then application
        /// shutdown.
        /// </summary>
        public override void Run()
        {
            Namespace = "SMPBBPHT";

            try
            {
                // M_LAN "V" selects the Vietnamese text; any other value selects English.
                TableName = (M_LAN.Equals("V") ? "khai bao phan bo bp gian tiep cho cac doi tuong" : "department cost distribution to objects definition");
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                _loc = new FrmLoc();

                _loc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));
                _loc.ShowDialog();
                // If the dialog is not confirmed, the app shuts down before any database call is
                // made.
                if (! _loc.isok)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                ma_bpht = _loc.txtMa_bpht.Text.Trim();




                // An empty code is passed; the year and period are taken from the filter dialog.
                DataSet data = GetData("");
                tbMain = data.Tables[0];
                tbDetail = data.Tables[1];

                // The browse setting is split on '|': field 0 is the grid format and field 1 lists
                // the hidden fields. For example, "A|B|C|D" gives formatLuoi "A", sFiledNotDisplay
                // "B", stringBrowse3 "C" and stringBrowse4 "D". Fewer than two fields throws, and
                // the outer catch handles it.
                string[] sbrowse = CommandInfo["VBrowse1"].ToString().Trim().Split(new char[] { '|' });
                if (M_LAN == "E") sbrowse = CommandInfo["EBrowse1"].ToString().Trim().Split(new char[] { '|' });
                string formatLuoi = sbrowse[0];
                string sFiledNotDisplay = sbrowse[1];

                // This second split is not trimmed and needs at least four fields, because indexes
                // 2 and 3 are read below.
                string[] sBrowse = null;
                if (M_LAN.Equals("V"))
                {
                    if (CommandInfo["VBrowse1"].ToString().Trim() != "")
                        sBrowse = CommandInfo["VBrowse1"].ToString().Split(new char[] { '|' });
                }
                else
                {
                    if (CommandInfo["EBrowse1"].ToString().Trim() != "")
                        sBrowse = CommandInfo["EBrowse1"].ToString().Split(new char[] { '|' });
                }

                if (sBrowse != null)
                {
                    stringBrowse3 = sBrowse[2];
                    stringBrowse4 = sBrowse[3];
                }

                //create browse form
                oBrowse = new FormBrowse2(SysObj, tbMain.DefaultView, tbDetail.DefaultView, formatLuoi, sFiledNotDisplay, "ma_bpht")
                {

                    frmBrw = { Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) }
                };
                // F2 views, F3 edits, F4 adds and F8 deletes; Copy is caught separately in
                // PreviewKeyDown.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.F8 += oBrowse_F8;
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.frmBrw.oBrowse.Loaded += OBrowse_Loaded;


                (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;


                // Only this button gets an English Text2.
                btnMoi = new ToolBarButton();
                btnMoi.Text = "Mới";
                btnMoi.Text2 = "New";
                btnMoi.Name = "btnMoi";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = "Images\\AddNew.png";
                btnMoi.BorderBrush = null;

                btnMoi.Click += btnMoi_Click;


                ToolBarButton btnCopy = new ToolBarButton();
                btnCopy.Text = "Copy";
                btnCopy.Name = "btnCopy";
                btnCopy.ToolTip = "Ctrl + F4";
                btnCopy.ImagePath = "Images\\Copy.png";
                btnCopy.BorderBrush = null;

                btnCopy.Click += btnCopy_Click;

                ToolBarButton btnSua = new ToolBarButton();
                btnSua.Text = "Sửa";
                btnSua.Name = "btnSua";
                btnSua.ToolTip = "F3";
                btnSua.ImagePath = "Images\\Edit.png";
                btnSua.BorderBrush = null;
                btnSua.Click += btnSua_Click;

                ToolBarButton btnXem = new ToolBarButton();
                btnXem.Text = "Xem";
                btnXem.Name = "btnXem";
                btnXem.ToolTip = "F2";
                btnXem.ImagePath = "Images\\View.png";
                btnXem.BorderBrush = null;
                btnXem.Click += btnXem_Click;

                ToolBarButton btnXoa = new ToolBarButton();
                btnXoa.Text = "Xóa";
                btnXoa.Name = "btnXoa";
                btnXoa.ToolTip = "F8";
                btnXoa.ImagePath = "Images\\Delete.png";
                btnXoa.BorderBrush = null;
                btnXoa.Click += btnXoa_Click;


                // The five buttons are placed at positions 0 to 4 of the tbReport toolbar. If that
                // toolbar is not found, the buttons are not shown, but the function keys still
                // work.
                ToolBar toolbarNghiepVu = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                if (toolbarNghiepVu != null)
                {
                    toolbarNghiepVu.Items.Insert(0, btnMoi);
                    toolbarNghiepVu.Items.Insert(1, btnSua);
                    toolbarNghiepVu.Items.Insert(2, btnCopy);
                    toolbarNghiepVu.Items.Insert(3, btnXem);
                    toolbarNghiepVu.Items.Insert(4, btnXoa);
                }


                oBrowse.frmBrw.ShowInTaskbar = true;

                oBrowse.frmBrw.LanguageID = "SMPBBPHT_1";
                // Blocks until the browse window closes, after which the application is shut down.
                oBrowse.ShowDialog();
                System.Windows.Application.Current.Shutdown();

            }
            catch (Exception exc)
            {
                // Only logs; this path does not call Shutdown.
                ErrorLog.CatchMessage(exc);
            }
        }

        /// <summary>
        /// The check is queued at Background priority so it runs after higher-priority dispatcher
        /// work. New then gets focus only when the grid shows no records.
        /// </summary>
        static void OBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0) btnMoi.Focus();
            }));
        }

        /// <summary>
        /// Reads the keyboard state instead of e.Key, so it matches whenever F4 and either Ctrl key
        /// are down. Handled is set only in that case, so a plain F4 still reaches the browse's F4
        /// handler.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

                currActionTask = ActionTask.Copy;

                // The active row's key becomes the copy source. A record that is not a
                // DataRecord-type row, such as a group row, yields "".
                currSqlTableKey = (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord) ?
                    oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
                titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName);

                showWindow();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same copy path as Ctrl+F4, started from the toolbar.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Copy;

            currSqlTableKey = (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord) ?
                oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName);

            showWindow();
        }



        /// <summary>
        /// The toolbar handlers require an active record and then use the same routines as the
        /// function keys; New has no such check because Them allows an empty selection.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            Sua();
        }
        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            // Null arguments are passed because oBrowse_F2 does not read them.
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

        /// <summary>
        /// Opens the selected row read-only; showWindow returns right after the dialog closes, so
        /// nothing is refreshed.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ");

            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ");

            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add still passes the active data row's key, or "" when no data row is active, through
        /// currSqlTableKey.
        /// </summary>
        void Them()
        {
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Add;

            currSqlTableKey = "";
            DataRecord currentRow = oBrowse.ActiveRecord;
            if (currentRow != null && currentRow.RecordType == RecordType.DataRecord)
                currSqlTableKey = currentRow.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName);

            showWindow();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// The permission check comes before the confirmation prompt, and currActionTask is
        /// returned to None on every path, so the delete finishes its own state cycle.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            // This key is not trimmed; deleteRowByKey reads and trims its own copy from the row.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(75, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    deleteRowByKey();
            }
            else
                ExMessageBox.Show(85, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// The database row is deleted first through the stored procedure. The detail grid rows are
        /// then deleted, followed by the master row. An exception from the SQL call skips both
        /// local deletes, and every exception is silently swallowed.
        /// </summary>
        void deleteRowByKey()
        {
            if (oBrowse.ActiveRecord == null) return;

            try
            {
                DataRecord currentRow = oBrowse.ActiveRecord;
                System.Data.DataRowView col = currentRow.DataItem as System.Data.DataRowView;
                int Index = currentRow.Index;

                string keyValue = col["ma_bpht"].ToString().Trim();
                SqlCommand sqlCommand = new SqlCommand("EXEC [dbo].[SMBPHT-Del] @Ma_bpht");
                sqlCommand.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = keyValue;
                JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                DataView oTableMain = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
                // ToArray takes a snapshot, so deleting rows does not change the view while it is
                // being enumerated.
                foreach (DataRowView eRowView in oTableMain.Cast<DataRowView>().ToArray())
                {
                    eRowView.Delete();
                }


                col.Delete();
                // Deferred until the grid has dropped the deleted record. The same index is then
                // reselected, or the last index if it fell off the end. For example, deleting
                // index 5 of 6 records leaves 5, so Index becomes 4.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                {
                    int oTable = oBrowse.frmBrw.oBrowse.Records.Count;
                    if (oTable <= 0) return;
                    if (Index >= oTable) Index = oTable - 1;
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[Index];


                }), System.Windows.Threading.DispatcherPriority.Background);

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Entry point for lookups: it runs the same edit window for a given mode and key and
        /// returns LastEditTable. That value is null unless the form sets it during the dialog,
        /// because it is cleared here first.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode; // gan mode de truong hop khong co quyen thi return
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                try
                {
                    // Replaces the shared SysObj with the caller's object, so showWindow and any
                    // later data calls use it.
                    StartUp.SysObj = SysObj;
                    currSqlTableKey = Current_Ma_kh.Trim();
                    switch (Mode)
                    {
                        case ActionTask.Copy:
                        case ActionTask.Add:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName);

                            break;
                        case ActionTask.Edit:
                            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ");

                            break;
                        case ActionTask.View:
                            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ");

                            break;
                    }
                    showWindow();
                }
                catch (Exception e)
                {
                    ErrorLog.CatchMessage(e);
                }
            }
            else
            {
                // This branch sets no title, so the message shows whatever titleWindow an earlier
                // action left, which may be empty.
                ExMessageBox.Show(90, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            return LastEditTable;
        }

        /// <summary>
        /// Permission is checked again for the current task. View opens the form read-only and the
        /// other modes open it editable. The grids are refreshed only after a non-cancelled save
        /// that set LastEditTable, and only when a browse window exists.
        /// </summary>
        void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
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
                frm.ShowDialog();
                if (currActionTask == ActionTask.View) return;

                if (!frm.IsCancel)
                {
                    if (LastEditTable != null && oBrowse != null)
                    {
                        DataSet data = GetData("");
                        DataTable dtMaster = data.Tables[0];
                        DataTable dtDetail = data.Tables[1];

                        // Both tables are detached from their DataSet before being bound as the
                        // grids' new sources.
                        data.Tables.Remove(dtMaster);
                        data.Tables.Remove(dtDetail);

                        oBrowse.frmBrw.oBrowse.DataSource = dtMaster.DefaultView;
                        oBrowse.frmBrw.oBrowseCt.DataSource = dtDetail.DefaultView;

                        // Searches for the code shown in the form after saving; index stays 0 when
                        // it is not found. For example, a saved "BP02" at view position 3 gives
                        // index 3.
                        if (dtMaster.DefaultView.Count > 0)
                        {
                            int index = 0;
                            for (int i = 0; i < dtMaster.DefaultView.Count; i++)
                            {
                                if (frm.txtma_bpht.Text.Trim().ToString().Equals(dtMaster.DefaultView[i]["ma_bpht"].ToString().Trim()))
                                {
                                    index = i; break;
                                }
                            }

                            // Deferred so the grid has rebuilt its records from the new source
                            // before one is activated.
                            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                            }));
                        }
                    }
                }
            }
            else
            {
                // Denial returns the task to None so the next action is not blocked.
                ExMessageBox.Show(95, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

        }
        #region chi tiet bp gian tiep cho tung doi tuong
        /// <summary>
        /// Returns the detail rows for one code, with names joined from the code, product and
        /// production-order tables. For Add, "1=0" returns an empty table that still carries the
        /// columns. A null code is sent as "", and a SqlException is logged and yields null.
        /// </summary>
        public static DataTable Getbphtct(string ma_bp)
        {
            DataTable dt = null;
            SqlCommand sqlCommand = new SqlCommand();
            try
            {
                String strSQL = "select dmbppx.*, lsxph.ngay_lkh, dmbpht.ten_bpht, dmbpht.ten_bpht2, b.ten_bpht as ten_bpht_2, b.ten_bpht2 as ten_bpht_22, dmvt.ten_vt as ten_sp, dmvt.ten_vt2 as ten_sp2 from dmbppx LEFT JOIN dmbpht ON dmbppx.ma_bpht = dmbpht.ma_bpht LEFT JOIN dmbpht b ON dmbppx.ma_bpht2 = b.ma_bpht LEFT JOIN dmvt ON dmbppx.ma_sp = dmvt.ma_vt LEFT JOIN lsxph ON dmbppx.so_lsx = lsxph.so_lsx where ";
                if (currActionTask == ActionTask.Add)
                    strSQL += "1=0";
                else
                {
                    strSQL += "dmbppx.ma_bpht = @ma_bp ";
                    sqlCommand.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = ma_bp ?? "";
                }
                sqlCommand.CommandText = strSQL;
                dt = JalroTra.Sql.ExcuteReader(sqlCommand).Tables[0];
            }
            catch (SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }
            return dt;
        }
        #endregion

        public static DataSet GetHdb(string filter)
        {
            SqlCommand sqlCommand=new SqlCommand("exec [ARCTHD8-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            sqlCommand.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "LSX";
            sqlCommand.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            sqlCommand.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            sqlCommand.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "" ;
            sqlCommand.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;
            return SmVoucherLib.DataProvider.FillCommand(SysObj, sqlCommand);
        }
        #region du lieu
        /// <summary>
        /// Calls the stored procedure named in CommandInfo, sending the year and period as text
        /// from the filter dialog. Callers expect master rows in Tables[0] and detail rows in
        /// Tables[1], and CommandInfo and _loc must already be set.
        /// </summary>
        public static DataSet GetData(string ma_bpht)
        {
            SqlCommand sqlCommand = new SqlCommand(CommandInfo["store_proc"].ToString());
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@ma_bpht", System.Data.SqlDbType.VarChar).Value = ma_bpht;
            sqlCommand.Parameters.Add("@Nam", System.Data.SqlDbType.VarChar).Value = _loc.txtYear.Text.Trim();
            sqlCommand.Parameters.Add("@Ky", System.Data.SqlDbType.VarChar).Value = _loc.txtPeriod.Text.Trim();
            DataSet data = JalroTra.Sql.ExcuteReader(sqlCommand);
            return data;
        }
        #endregion
    }
}
