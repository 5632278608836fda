/*
 * Shows an asset depreciation allocation list for one period and lets the user add, edit and
 * delete rows. Run looks up the command row for the current menu id and opens FrmLoc.
 * CallGridVouchers with isFirstLoad true runs the stored procedure, loads a main and a detail
 * table into DataSourceReport linked on so_the_ts, builds the FormBrowse2 window and shows it
 * modally. Hotkeys and toolbar buttons route to V_Moi, V_Sua and V_Xoa. A refresh or a delete
 * calls CallGridVouchers again with false, reusing the static command and the period saved in the
 * g_ fields. So the first-load call must come before any of these.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using System.Data;
using System.Data.SqlClient;
using FAHSPBTK.Properties;
using LorlaNor.SM.FormBrowse2;
using System.Windows.Threading;
using System.Linq;

namespace FAHSPBTK
{
    class StartUp : SmVoucherLib.StartUpTrans
    {
        /// <summary>
        /// Holds the current tbMain and tbDetail tables and their so_the_ts relation; reloads
        /// replace the tables in place rather than creating a new DataSet.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static FormBrowse2 oBrowse;
        private static DataRow CommandInfo;
        /// <summary>
        /// Shared by every reload: its text is set only on first load, and later calls only clear
        /// and rebind its parameters.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set to true by V_Moi and false by V_Sua just before the editor form opens, so it tells
        /// which mode the last editor was opened in.
        /// </summary>
        public static bool isNew = true;
        /// <summary>
        /// Last period passed to CallGridVouchers; Ctrl+R refresh and delete reuse these to query
        /// the same period again.
        /// </summary>
        public static int g_nam = 0, g_ky = 0;
        public static int g_isCopy = 0, g_namCopy = 0, g_kyCopy = 0;

        /// <summary>
        /// Sets the namespace, then reads the command row; if there is none, nothing is shown. Any
        /// exception is logged rather than thrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "FAHSPBTK";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if(CommandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.ShowDialog();

                }
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }


        /// <summary>
        /// Nạp tham số khi bắt đầu mở và khi thay đổi giá trị ngày có sự kiện sự sao chép OH
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, int isCopy, int namCopy, int kyCopy)
        {
            try
            {
                // Saved first so that later refreshes and deletes, which have no arguments of
                // their own, can repeat this exact query.
                g_nam = nam;
                g_ky = ky;
                g_isCopy = isCopy;
                g_namCopy = namCopy;
                g_kyCopy = kyCopy;

                if (isFirstLoad)
                {
                    

                    string vBrowse = "";
                    string vBrowseCt = "";
                    // The store_proc value is split on '|', and only its first segment is used as
                    // the procedure name; the five values are bound as parameters rather than
                    // concatenated.
                    string[] MyArr = (CommandInfo["store_proc"].ToString()).Split('|');                   
                    cmd.CommandText = "Exec " + MyArr[0] + " @nam , @ky, @isCopy, @namCopy , @kyCopy";
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@isCopy", SqlDbType.Int).Value = isCopy;
                    cmd.Parameters.Add("@namCopy", SqlDbType.Int).Value = namCopy;
                    cmd.Parameters.Add("@kyCopy", SqlDbType.Int).Value = kyCopy;
                    // The procedure must return at least two result sets, main rows first and
                    // detail rows second. Copy is needed because a DataTable can belong to only
                    // one DataSet, and these are added to DataSourceReport.
                    var dsFirst = StartupBase.SysObj.ExcuteReader(cmd);
                    DataTable dt = dsFirst.Tables[0].Copy();
                    DataTable dt_ct = dsFirst.Tables[1].Copy();
                    // These names must stay fixed: the reload branch and V_Moi look the tables up
                    // as tbMain and tbDetail.
                    dt.TableName = "tbMain";
                    dt_ct.TableName = "tbDetail";

                    // đưa dữ liệu vào bảng DataSourceReport
                    DataSourceReport.Tables.Add(dt);
                    // The relation passes false for createConstraints, so no unique or foreign-key
                    // constraint is created, and duplicate or orphan so_the_ts values do not
                    // throw.
                    DataSourceReport.Tables.Add(dt_ct);
                    DataColumn parentColumn = dt.Columns["so_the_ts"];
                    DataColumn childColumn = dt_ct.Columns["so_the_ts"];

                    string relationName = "so_the_ts_Relation";

                    // Khóa liên kết giữa dt và dt_ct
                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);
                    // Dung DataRelation cho DataSet
                    DataSourceReport.Relations.Add(relation);

                   
                        // If M_LAN is "V", the VBrowse1 column is read; otherwise EBrowse1 is
                        // read. The first segment is the main grid layout and the second the
                        // detail grid layout. A value without a '|' throws here and is logged by
                        // the catch.
                        string[] MyArrBrowse = (CommandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim()).Split('|');
                        vBrowse = MyArrBrowse[0];
                        vBrowseCt = MyArrBrowse[1];
                    


                    // Built over the default views of both tables; the last argument names the
                    // same so_the_ts column that links them in the relation.
                    oBrowse = new FormBrowse2(StartupBase.SysObj, dt.DefaultView, dt_ct.DefaultView, vBrowse, vBrowseCt, "so_the_ts");

                 
                    // gán hàm nhấn phím tắt
                    oBrowse.Esc += new FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);

                    
                    // Ctrl+R reloads the same period, F3 edits, F4 adds and F8 deletes; the Esc
                    // handler is empty.
                    oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                   
                    oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);

                    
                    oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);

                    oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);
                    // The detail grid gets its own key handler with the same F3, F4 and F8
                    // mapping, so these keys also work while focus is in the lower grid.
                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += oBrowseCt_PreviewKeyDown;

                    // The main grid is read-only; changes go only through FrmCapNhat or the delete
                    // command.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    // The window title comes from the bar column for Vietnamese or bar2 otherwise,
                    // passed through Cat_Dau.
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;


                    // These three buttons stand in for the hidden built-in edit controls; each
                    // tooltip shows the hotkey that triggers the same action.
                    ToolBarButton btnNew = new ToolBarButton();
                    btnNew.Text = M_LAN.Equals("V") ? "Mới" : "New";
                    btnNew.Name = "btnMoi";
                    btnNew.ToolTip = "F4";
                    btnNew.ImagePath = "Images\\AddNew.png";
                    btnNew.BorderBrush = null;
                    btnNew.Click += btnMoi_Click;

                    ToolBarButton btnEdit = new ToolBarButton();
                    btnEdit.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                    btnEdit.Name = "btnSua";
                    btnEdit.ToolTip = "F3";
                    btnEdit.ImagePath = "Images\\Edit.png";
                    btnEdit.BorderBrush = null;
                    btnEdit.Click += btnSua_Click;

                    ToolBarButton btnDelete = new ToolBarButton();
                    btnDelete.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
                    btnDelete.Name = "btnXoa";
                    btnDelete.ToolTip = "F8";
                    btnDelete.ImagePath = "Images\\Delete.png";
                    btnDelete.BorderBrush = null;
                    btnDelete.Click += btnXoa_Click;

                    // The buttons are added only if a toolbar named tbReport exists; otherwise
                    // they are silently missing and only the hotkeys work.
                    if (oBrowse.frmBrw.ToolBar.FindName("tbReport") is System.Windows.Controls.ToolBar tool)
                    {
                        tool.Items.Add(btnNew);
                        tool.Items.Add(btnEdit);
                        tool.Items.Add(btnDelete);
                    }
                   
                }
                else
                {
                    // On a reload the command keeps the text from first load; only the parameters
                    // are rebuilt, and @isCopy is always 0, so the copy flag reaches the procedure
                    // only on first load.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@isCopy", SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@namCopy", SqlDbType.Int).Value = namCopy;
                    cmd.Parameters.Add("@kyCopy", SqlDbType.Int).Value = kyCopy;


                    
                    // The relation has to be removed before the tables, because DataSet refuses to
                    // remove a table that still takes part in a relation.
                    if (DataSourceReport.Relations.Contains("so_the_ts_Relation"))
                        DataSourceReport.Relations.Remove("so_the_ts_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");


                    // The procedure runs once here for the main table and again below for the
                    // detail table, each time taking a copy of one result set.
                    DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbMain";
                    // Both the grid's data source and FormBrowse2's own view properties are
                    // updated, so the wrapper and the grid show the same new view.
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    oBrowse.ObrowseView = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);


                    DataTable dt_ct = StartupBase.SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    dt_ct.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowseCt.DataSource = dt_ct.DefaultView;
                    oBrowse.ObrowseViewCt = dt_ct.DefaultView;
                    DataSourceReport.Tables.Add(dt_ct);

                    // The relation is rebuilt on the new table objects, with the same name and no
                    // constraints as on first load.
                    DataColumn parentColumn = dt.Columns["so_the_ts"];
                    DataColumn childColumn = dt_ct.Columns["so_the_ts"];
                    string relationName = "so_the_ts_Relation";

                    // Khóa liên kết giữa dt và dt_ct
                    DataRelation relation = new DataRelation(relationName, parentColumn, childColumn, false);

                    // Dung DataRelation cho DataSet
                    DataSourceReport.Relations.Add(relation);


                }
                if (isFirstLoad)
                {
                    // Queued before the modal ShowDialog and run at Background priority from the
                    // dialog's message loop, so focus lands on the main grid after the window has
                    // been displayed.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));
                    

                    // Ngôn ngữ
                    oBrowse.frmBrw.LanguageID = "FAHSPBTK_2";
                    // Blocks until the browse window closes; only then does the process-name check
                    // below decide whether to shut the application down.
                    oBrowse.ShowDialog();

                    //Thoát luon trong truong hop chay kiem tra chuong trinh
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Gives the detail grid the same F3, F4 and F8 mapping as the main grid; any other key is
        /// ignored.
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F3)
            {
                V_Sua();
            }
            else if (e.Key == System.Windows.Input.Key.F4)
            {
                V_Moi();
            }
            else if (e.Key == System.Windows.Input.Key.F8)
            {
                V_Xoa();
            }
            else { }
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            V_Xoa();
        }
        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            V_Sua();
        }
        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }

        private static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }

        private static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }

        private static void oBrowse_F4(object sender, EventArgs e)
        {
            V_Moi();
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Refreshes with the period and copy values last saved, though the reload branch
            // itself sends @isCopy as 0.
            CallGridVouchers(false, g_nam, g_ky, g_isCopy, g_namCopy, g_kyCopy);
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void V_Moi()
        {
            // Opens the editor with an empty key. After it closes, tbMain's view is searched for
            // the so_the_ts typed in the form, and the grid record at that index is made active.
            // If no row matches, kt stays 0 and the first record is activated. For example, a
            // match at view row 2 activates Records[2].
            isNew = true;
            // focus vào báo cáo
            DataRecord Record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            string vMa = string.Empty;
            FrmCapNhat frm = new FrmCapNhat(vMa);
            frm.Title = (M_LAN.Equals("V") ? "Them " : "Add ") + LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString().ToLower());
            frm.ShowDialog();
            int kt = 0;
            if (DataSourceReport.Tables["tbMain"].DefaultView.Count > 0)
            {

                for (int i = 0; i < DataSourceReport.Tables["tbMain"].DefaultView.Count; i++)
                {
                    if (frm.txtso_the_ts.Text.Trim().ToString().Equals(DataSourceReport.Tables["tbMain"].DefaultView[i]["so_the_ts"].ToString().Trim()))
                    {
                        kt = i;
                        break;
                    }
                }
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[kt] as DataRecord;
                }));
            }

        }
        /// <summary>
        /// Edits are refused when the active row's ma_dvcs, trimmed, differs from the current
        /// unit's M_ma_dvcs. Otherwise the editor opens with that row's so_the_ts. After it closes,
        /// the record at the same index is reactivated at Background priority.
        /// </summary>
        public static void V_Sua()
        {
            isNew = false;
            DataRecord record = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);
            DataRecord Record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            if (Record != null)
            {
                DataRowView rv = (Record.DataItem as DataRowView);
                if (rv["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(635, StartupBase.SysObj, "Không thể sửa phân bổ khấu hao TSCĐ của đơn vị khác!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }


            string vMa = string.Empty;
            // Only a real data record opens the editor; with no active record, nothing happens.
            if (record != null && record.RecordType == RecordType.DataRecord)
            {            
                int visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                vMa = (record.Cells["so_the_ts"].Value).ToString();
                FrmCapNhat frm = new FrmCapNhat(vMa);
                frm.Title = (M_LAN.Equals("V") ? "Sua " : "Edit ") + LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString().ToLower());
                frm.ShowDialog();
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[visibleIndex] as DataRecord;
                }));


            }
          
        }

        /// <summary>
        /// Follows the same unit check as V_Sua, then asks for confirmation with No as the default
        /// before deleting the row for the saved period and asset code.
        /// </summary>
        public static void V_Xoa()
        {
            string vMa = string.Empty;
            DataRecord Record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            if (Record != null)
            {
                DataRowView rv = (Record.DataItem as DataRowView);
                if (rv["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(640, StartupBase.SysObj, "Không thể xoá phân bổ khấu hao TSCĐ của đơn vị khác!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            if (Record != null && Record.RecordType == RecordType.DataRecord)
            {
                if (ExMessageBox.Show(645, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    vMa = (Record.Cells["so_the_ts"].Value).ToString();
                    // A local command is used so that the shared static cmd keeps the browse query
                    // text for the reload that follows.
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "Delete hspbtstk Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts";
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = g_nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = g_ky;
                    // The asset code is sent as a fixed-length Char parameter of size 8.
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.Char, 8).Value = vMa;
                    JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);


                    // The visible index is taken before reloading, because the reload replaces the
                    // data source and the old record objects.
                    var visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
                    CallGridVouchers(false, g_nam, g_ky, g_isCopy, g_namCopy, g_kyCopy);
                    //xóa ko làm mất dòng đang focus
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {

                        // If enough rows remain, the row just above the deleted one is chosen. For
                        // example, deleting visible index 3 of 10 leaves 9, and 9 > 3, so index 2
                        // becomes active; deleting index 0 selects the new first row.
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                        }
                        else
                        {
                            // This branch runs when the deleted row was at the end. For example,
                            // deleting index 9 of 10 leaves 9 rows, 9 > 9 is false, and the last
                            // row is chosen. A second queued check re-selects it if the grid has
                            // not yet laid it out, which shows as VisibleIndex -1.
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }));
                        }

                    }));

                }
            }
        }
            
    }
}
