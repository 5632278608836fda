/*
 * Runs a browse-and-edit module over the hspbcc table, whose rows are keyed by ma_cc_me and
 * ma_bpcc. Run shows a filter dialog, calls the menu's stored procedure with the chosen year,
 * period and codes, and opens a master-detail grid with its own toolbar buttons. Buttons and
 * F2/F3/F4/F8 route into view, edit, add, copy and delete handlers. These handlers share the
 * static currActionTask as a one-action-at-a-time guard and ValueKey as the selected row's key.
 * showWindow opens the entry form and, after any non-view action, re-runs the same stored command
 * to refresh both grids. GetRow and Getbphtct read rows by key, or return an empty schema-only
 * result while adding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;

using LorlaNor;
using SmDefine;
using System.Windows.Controls.Primitives;

using LorlaNor.SM.FormBrowse2;

using JalroTra;
using LordeVik;

using Infragistics.Windows.DataPresenter;

namespace FXHSPBCC
{
    public class StartUp : StartupBase
    {
        #region
        /// <summary>
        /// Menu row read in Run. Its store_proc, bar/bar2 and VBrowse1/EBrowse1 columns supply the
        /// query, the window titles and the grid columns.
        /// </summary>
        public static DataRow CommandInfo;
        public static string sqlTableName = "hspbcc";
        public static string sqlTableView = "hspbcc";
        public static string TableName;
        public static FormBrowse2 oBrowse;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// Key of the row being acted on, as semicolon-separated values in the same order as
        /// SqlTableKey, so ";" is an empty two-part key.
        /// </summary>
        public static string ValueKey = "";
        /// <summary>
        /// GetRow pairs each name here with the value at the same position in ValueKey.
        /// </summary>
        public static string SqlTableKey = "ma_cc_me;ma_bpcc"; // Nhiều trường dạng VchChiPhi;ItemCP
        /// <summary>
        /// Handlers return early unless this is None, then set their own task before opening a
        /// window, so only one action runs at a time.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Checked after the entry form closes; while it is null the grids are not reloaded.
        /// </summary>
        public static System.Data.DataTable LastEditTable = null;
        public static DataTable tbMain;
        public static DataTable tbDetail;
        /// <summary>
        /// Built once in Run with the filter parameters and re-executed after deletes and saves, so
        /// the refreshed grids keep the same filter.
        /// </summary>
        SqlCommand cmd;
        public StartUp() { }


        /// <summary>
        /// Filter values from the startup dialog, passed unchanged to the stored procedure.
        /// </summary>
        public static int nam, ky;
        public static string ma_cc_me, ma_bpcc, ma_dvcs;

        #endregion

        public override void Run()
        {
            StartupBase.Namespace = "FXHSPBCC";


            try
            {
                // Localized module name used in window titles and permission messages; M_LAN "V"
                // selects the Vietnamese text.
                TableName = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? "khai báo hệ số phân bổ chi phí CCDC" : "FX depreciate allocation coefficient by acct. definition");
                M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN")).ToString();
                M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);

                FrmLoc frmsetting = new FrmLoc();


                frmsetting.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                frmsetting.ShowDialog();
                // Cancelling the filter dialog ends the application without loading any data.
                if (!frmsetting.isok)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                // Convert.ToInt16 throws for values outside the Int16 range, and the catch below
                // logs that.
                nam = Convert.ToInt16(frmsetting.txtNam.Value); ky = Convert.ToInt16(frmsetting.txtTuKy.Value);
                ma_cc_me = frmsetting.txtMa_ts.Text.Trim(); ma_bpcc = frmsetting.txtMa_bpts.Text.Trim(); ma_dvcs = frmsetting.txtMa_dvcs.Text.Trim();
                cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky", System.Data.SqlDbType.Int).Value = ky;
                cmd.Parameters.Add("@ma_cc", System.Data.SqlDbType.VarChar).Value = ma_cc_me;
                cmd.Parameters.Add("@ma_bpcc", System.Data.SqlDbType.VarChar).Value = ma_bpcc;
                cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;

                DataSet ds = SysObj.ExcuteReader(cmd);
                // The procedure must return at least two result sets: the first feeds the main
                // grid and the second the detail grid.
                tbMain = ds.Tables[0].Copy();
                tbDetail = ds.Tables[1].Copy();
                // The browse definition has the form "columns|widths", and English mode swaps in
                // EBrowse1. Both parts must be present for s1[1].
                string[] s1 = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                if (StartupBase.M_LAN == "E")
                    s1 = CommandInfo["EBrowse1"].ToString().Trim().Split('|');

                string cols1 = s1[0];
                string width1 = s1[1];

                // The last argument is the same key-column pair as SqlTableKey.
                oBrowse = new FormBrowse2(SysObj,
                    tbMain.DefaultView,
                    tbDetail.DefaultView,
                    cols1,
                    width1, "ma_cc_me;ma_bpcc");

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                SysFunc.LoadIcon(oBrowse.frmBrw);

                // F2 views, F3 edits, F4 adds and F8 deletes; copy is reached through its toolbar
                // button.
                oBrowse.F2 += new FormBrowse2.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);


                // Xóa default button
                (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = System.Windows.Visibility.Collapsed;

                // The replacement buttons call the same Them/Sua/Xoa/view paths as the function
                // keys, so the busy and permission checks match.
                ToolBarButton btnMoi = new ToolBarButton();
                btnMoi.Text = "Mới";
                btnMoi.Name = "btnMoi"; btnMoi.ToolTip = "F4"; btnMoi.ImagePath = @"Images\AddNew.png"; btnMoi.BorderBrush = null;
                btnMoi.Click += new System.Windows.RoutedEventHandler(btnMoi_Click);
                ToolBarButton btnCopy = new ToolBarButton();
                btnCopy.Text = "Copy";
                btnCopy.Name = "btnCopy"; btnCopy.ToolTip = "Ctrl + F4"; btnCopy.ImagePath = @"Images\Copy.png"; btnCopy.BorderBrush = null;
                btnCopy.Click += new System.Windows.RoutedEventHandler(btnCopy_Click);
                ToolBarButton btnEdit = new ToolBarButton();
                btnEdit.Text = "Sửa";
                btnEdit.Name = "btnSua"; btnEdit.ToolTip = "F3"; btnEdit.ImagePath = @"Images\Edit.png"; btnEdit.BorderBrush = null;
                btnEdit.Click += new System.Windows.RoutedEventHandler(btnSua_Click);
                ToolBarButton btnView = new ToolBarButton();
                btnView.Text = "Xem";
                btnView.Name = "btnXem"; btnView.ToolTip = "F2"; btnView.ImagePath = @"Images\View.png"; btnView.BorderBrush = null;
                btnView.Click += new System.Windows.RoutedEventHandler(btnXem_Click);
                ToolBarButton btnDelete = new ToolBarButton();
                btnDelete.Text = "Xóa";
                btnDelete.Name = "btnXoa"; btnDelete.ToolTip = "F8"; btnDelete.ImagePath = @"Images\Delete.png"; btnDelete.BorderBrush = null;
                btnDelete.Click += new System.Windows.RoutedEventHandler(btnXoa_Click);
                ToolBar tb2 = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                // The buttons are added only if the report toolbar is found, inserted at positions
                // 0 to 4 ahead of its existing items.
                if (tb2 != null)
                {
                    tb2.Items.Insert(0, btnMoi);
                    tb2.Items.Insert(1, btnEdit);
                    tb2.Items.Insert(2, btnCopy);
                    tb2.Items.Insert(3, btnView);
                    tb2.Items.Insert(4, btnDelete);
                }

                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = "FXHSPBCC_1";
                // ShowDialog blocks until the browse window closes, after which the application
                // shuts down.
                oBrowse.ShowDialog();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception error)
            {
                // Any setup failure, such as a missing result set or menu column, is logged
                // instead of propagated.
                SmErrorLib.ErrorLog.CatchMessage(error);
            }
        }

        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Treats F4 held with either Ctrl key as copy, and marks the event handled.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F4) && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
                currActionTask = ActionTask.Copy;
                bool manlinb = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;
                titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName);
                showWindow();
                e.Handled = true;
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copy stores the selected row's key as edit does, but uses an add title for the
            // window.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            bool manlinb = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;

            // Key example: ma_cc_me "CC01" and ma_bpcc "BP2" give ValueKey "CC01;BP2".
            ValueKey = oBrowse.ActiveRecord.Cells["ma_cc_me"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_bpcc"].Value.ToString().Trim();
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName);
            showWindow();
        }

        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            Sua();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            // Passes null event args, which oBrowse_F2 never reads.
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

        // Xem
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // After the form closes, showWindow returns early for View, so the grids are not
            // reloaded.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            ValueKey = oBrowse.ActiveRecord.Cells["ma_cc_me"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_bpcc"].Value.ToString().Trim();
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ");
            showWindow();
        }

        // Sửa
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            ValueKey = oBrowse.ActiveRecord.Cells["ma_cc_me"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_bpcc"].Value.ToString().Trim();
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ");
            showWindow();
        }

        // Thêm mới
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            // Adding needs no selected row. ValueKey ";" splits into two empty values, but GetRow
            // uses "1=0" while the task is Add.
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            bool manlinb = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;

            ValueKey = ";";
            titleWindow = (StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName);
            showWindow();
        }

        // Xóa
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            // Delete checks permission itself instead of going through showWindow. It resets
            // currActionTask at the end, after a confirmation, a refusal or a SQL error.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Delete;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // The default answer is No, so pressing Enter does not delete.
                    if (ExMessageBox.Show(75, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        ValueKey = oBrowse.ActiveRecord.Cells["ma_cc_me"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_bpcc"].Value.ToString().Trim();
                        // This must run while currActionTask is Delete, so GetRow queries by key
                        // instead of returning the empty Add shape.
                        deleteRowByKey(sqlTableName);
                        // The visible index is read before the data source is replaced, so a
                        // neighbouring row can be reselected afterwards.
                        int index = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
                        DataSet ds = SysObj.ExcuteReader(cmd);
                        // These locals shadow the static tbMain/tbDetail, which keep the tables
                        // loaded in Run.
                        DataTable tbMain = ds.Tables[0].Copy();
                        DataTable tbMainCt = ds.Tables[1].Copy();
                        oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                        oBrowse.frmBrw.oBrowseCt.DataSource = tbMainCt.DefaultView;

                        // Reselection is deferred to background priority so it runs after the grid
                        // rebuilds its records. Example: deleting the row at index 3 with more
                        // than 3 rows left selects index 2, and deleting index 0 selects the new
                        // first row.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                 new Action(delegate()
                 {
                     if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > index)
                     {
                         oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(index > 0 ? index - 1 : 0);
                     }
                     else
                     {
                         // Otherwise the last row is selected. A second deferred pass selects it
                         // again if the chosen record's VisibleIndex is still -1.
                         oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                         oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                         {
                             if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                 oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                         }));
                     }
                 }));
                    }
                }
                catch (SqlException er)
                {
                    SmErrorLib.ErrorLog.CatchMessage(er);
                }
            }
            else
            {
                ExMessageBox.Show(85, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            currActionTask = ActionTask.None;
        }

        private void deleteRowByKey(string tableName)
        {
            DataTable delDataSource = GetRow(tableName);
            // Only the first row found by key is deleted; a null or empty result deletes nothing.
            if (delDataSource != null && delDataSource.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey("hspbcc", "ma_cc_me;ma_bpcc", delDataSource.Rows[0], SysObj);
            }
        }

        // Hiển thị nhập liệu - showWindow
        private void showWindow()
        {
            // On refusal the task is reset here; the permitted path does not reset currActionTask
            // in this method.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm frmnew = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        // View opens the form read-only, while Edit, Copy and Add open it
                        // editable.
                        frmnew.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmnew.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frmnew.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmnew.EnableEditMode(true);
                        break;
                    default:
                        break;
                }
                frmnew.ShowDialog();

                if (currActionTask == ActionTask.View) return;

                // A null LastEditTable skips the refresh and leaves the grids as they were.
                if (LastEditTable != null && oBrowse != null)
                {
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable tbMain = ds.Tables[0].Copy();
                    DataTable tbMainCt= ds.Tables[1].Copy();
                    oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = tbMainCt.DefaultView;

                    // Looks for the row whose ma_bpcc and ma_cc_me equal the form's code boxes. If
                    // none matches, index stays 0 and the first record is selected.
                    if (tbMain.DefaultView.Count > 0)
                    {
                        int index = 0;
                        for (int i = 0; i < tbMain.DefaultView.Count; i++)
                        {
                            if (frmnew.txtma_bpts.Text.Trim().ToString().Equals(tbMain.DefaultView[i]["ma_bpcc"].ToString().Trim()) && frmnew.txtma_ts.Text.Trim().ToString().Equals(tbMain.DefaultView[i]["ma_cc_me"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }
                        // Deferred so Records reflects the new data source; the DefaultView
                        // position is used as the record index.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                    new Action(delegate()
                                    {
                                        oBrowse.frmBrw.oBrowse.ActiveRecord = (oBrowse.frmBrw.oBrowse.Records[index] as DataRecord);
                                    }));
                    }
                }
            }
            else
            {
                ExMessageBox.Show(95, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);

                currActionTask = ActionTask.None;
            }
        }

        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            System.Data.DataTable _table = null;

            SqlCommand cmd = new SqlCommand();
            try
            {
                // Builds a keyed select. Example: ValueKey "CC01;BP2" gives "select * from hspbcc
                // where ma_cc_me=@ma_cc_me and ma_bpcc=@ma_bpcc", with values CC01 and BP2.
                string sql = "select * from " + sqlTableName + " where ";
                // For Add, "1=0" returns no rows but keeps the table's columns, which gives an
                // empty row schema.
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable tableInfo = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] s1 = ValueKey.Split(';');
                    string[] s2 = SqlTableKey.Split(';');
                    for (int i = 0; i < s2.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        // Each key column's SQL type comes from the table's field list. ValueKey
                        // needs at least as many parts as SqlTableKey for s1[i].
                        DataRow[] dr = tableInfo.Select("name='" + s2[i] + "'");
                        sql += " " + s2[i] + "=@" + s2[i] + "";
                        cmd.Parameters.Add("@" + s2[i] + "", ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = s1[i];
                    }
                }
                cmd.CommandText = sql;

                // On a SqlException the error is logged and null is returned, which deleteRowByKey
                // treats as nothing to delete.
                _table = SysObj.ExcuteReader(cmd).Tables[0];
            }

            catch (SqlException er)
            {
                SmErrorLib.ErrorLog.CatchMessage(er);
            }
            return _table;
        }

        /// <summary>
        /// Same pattern as GetRow with fixed columns: an empty schema-only result for Add,
        /// otherwise rows matching ma_bpcc and ma_cc_me. Null arguments are sent as empty strings.
        /// </summary>
        public static System.Data.DataTable Getbphtct(string _ma_bp, string _ma_cc_me)
        {
            System.Data.DataTable _table = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sql = "select * FROM hspbcc where ";
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    sql += "ma_bpcc = @ma_bp  AND ma_cc_me = @ma_cc_me";
                    cmd.Parameters.Add("@ma_bp", System.Data.SqlDbType.VarChar).Value = _ma_bp ?? "";
                    cmd.Parameters.Add("@ma_cc_me", System.Data.SqlDbType.VarChar).Value = _ma_cc_me ?? "";
                }
                cmd.CommandText = sql;

                _table = SysObj.ExcuteReader(cmd).Tables[0];
            }

            catch (SqlException er)
            {
                SmErrorLib.ErrorLog.CatchMessage(er);
            }
            return _table;
        }
    }
}
