/*
 * Runs a browse screen over material norms, keyed by workshop code (ma_px) and product code
 * (ma_sp), with a header grid above a detail grid. Run reads the menu's command row and opens the
 * codmnvlLoc window. CallGridVouchers with isFirstLoad true must come first: it builds the shared
 * stored-procedure command, fills DataSourceReport, creates the browse window and wires keys and
 * toolbar buttons. Later reloads with isFirstLoad false reuse that command and window. The New,
 * Copy, Edit and View actions open FrmCapNhat and then reselect a row. Delete removes the rows in
 * SQL, reloads, and restores the grid position.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using COSXLT.CODMNVL.Properties;
using SmDefine;

namespace COSXLT.CODMNVL
{
    /// <summary>
    /// Keeps all screen state in static fields, so one browse session exists per process and every
    /// handler works on the same window and DataSet.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row from SysFunc.GetCommandInfo; it supplies the stored procedure name, the
        /// window titles and the browse layout codes.
        /// </summary>
        private static DataRow CommandInfo;
        private static FormBrowse2 oBrowse;
        /// <summary>
        /// Holds the header table "tbMain" and the detail table "tbDetail", linked through
        /// "tag_Relation" on the "tag" column. The grids are bound to the DefaultViews of these
        /// same tables.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static SqlCommand cmd = new SqlCommand();
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Set by each action before FrmCapNhat opens: true for New and Copy, false for Edit and
        /// View.
        /// </summary>
        public static bool isNew = true;
        public static int M_ROUND = 0;
        public static codmnvlLoc _frmLoc;
        public static string sMapx;
        public static string sMasp;

        /// <summary>
        /// Does nothing visible when CommandInfo is null. Any exception, including a bad M_NGAY_KY1
        /// date, is logged through ErrorLog and not rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "COSXLT.CODMNVL";
            try
            {
                M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new codmnvlLoc();
                    // M_LAN "V" selects the "bar" column for the title and any other value selects
                    // "bar2". The same rule picks the titles and browse codes elsewhere.
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad false, this depends on the command and browse window from an earlier
        /// first load. Here mapx and masp only update sMapx/sMasp, and the query still uses the
        /// first load's parameters.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string mapx, string masp)
        {
            try
            {
                sMapx = mapx;
                sMasp = masp;

                #region Khởi tạo ban đầu
                if (isFirstLoad)
                {
                    String oNum1 = "";
                    string oNum2 = "";
                    CommandInfo["store_proc"].ToString().Split('|');
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = mapx;
                    cmd.Parameters.Add("@Masp", SqlDbType.VarChar).Value = masp;

                    // The stored procedure must return at least two result sets: header rows
                    // first, detail rows second. Each table is copied so it is detached from the
                    // returned DataSet and can be added to DataSourceReport.
                    DataTable dtMain1 = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    DataTable dtDetail1 = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    dtMain1.TableName = "tbMain";
                    dtDetail1.TableName = "tbDetail";

                    // Relations are cleared before tables because a DataSet refuses to remove a
                    // table that a relation still references.
                    DataSourceReport.Relations.Clear();
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(dtMain1);
                    DataSourceReport.Tables.Add(dtDetail1);

                    DataColumn parentColumn = dtMain1.Columns["tag"];
                    DataColumn childColumn = dtDetail1.Columns["tag"];

                    string Relation_Name = "tag_Relation";
                    // Passing false creates no unique or foreign-key constraints. A detail row
                    // whose tag has no matching header row is therefore accepted rather than
                    // raising an error.
                    DataRelation relation = new DataRelation(Relation_Name, parentColumn, childColumn, false);

                    DataSourceReport.Relations.Add(relation);

                    // The layout value must contain at least two '|'-separated parts, the header
                    // layout code and the detail layout code. A value without '|' throws
                    // IndexOutOfRangeException, which the catch below logs, and no window is
                    // shown.
                    string[] voucherCodes = CommandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim().Split('|');
                    oNum1 = voucherCodes[0];
                    oNum2 = voucherCodes[1];

                    // The last argument names "tag" as the column FormBrowse2 uses to tie the
                    // header grid to the detail grid.
                    oBrowse = new FormBrowse2(SysObj, dtMain1.DefaultView, dtDetail1.DefaultView,
                        oNum1, oNum2, "tag");
                    oBrowse.Esc += oBrowse_Esc;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.F2 += oBrowse_F2;
                    oBrowse.F3 += oBrowse_F3;
                    oBrowse.F4 += oBrowse_F4;
                    oBrowse.F8 += oBrowse_F8;
                    // The detail grid gets its own key handler so F2/F3/F4/F8 also work when it
                    // has focus.
                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += new KeyEventHandler(oBrowseCt_PreviewKeyDown);
                    // The header grid is read-only. All changes go through FrmCapNhat or the
                    // delete statements.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());

                    // set các button Refresh vaf Detail ko nhìn thấy
                    (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility =
                        (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility =
                            (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility =
                                (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility =
                                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility =
                                        (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
                    // tạo các button mới
                    ToolBarButton newAdd = new ToolBarButton { Text = "Mới", Name = "btnMoi", ToolTip = "F4" };
                    // Every custom button has BorderBrush set to null; the shortcut in each
                    // ToolTip matches the key handlers wired above.
                    newAdd.ImagePath = @"Images\AddNew.png";
                    newAdd.BorderBrush = null;
                    newAdd.Click += btnMoi_Click;

                    ToolBarButton newCopy = new ToolBarButton { Text = "Copy", Name = "btnCopy", ToolTip = "Ctrl+F4" };
                    newCopy.ImagePath = @"Images\Copy.png";
                    newCopy.BorderBrush = null;
                    newCopy.Click += btnCopy_Click;

                    ToolBarButton newEdit = new ToolBarButton { Text = "Sửa", Name = "btnSua", ToolTip = "F3" };
                    newEdit.ImagePath = @"Images\Edit.png";
                    newEdit.BorderBrush = null;
                    newEdit.Click += btnSua_Click;

                    ToolBarButton newView = new ToolBarButton { Text = "Xem", Text2 = "View", Name = "btnXem", ToolTip = "F2" };
                    newView.ImagePath = @"Images\View.png";
                    newView.BorderBrush = null;
                    newView.Click += btnXem_Click;

                    ToolBarButton newDel = new ToolBarButton { Text = "Xóa", Name = "btnXoa", ToolTip = "F8" };
                    newDel.ImagePath = @"Images\Delete.png";
                    newDel.BorderBrush = null;
                    newDel.Click += btnXoa_Click;

                    // The five buttons are added only if the toolbar contains an element named
                    // "tbReport". Otherwise they are silently left out.
                    ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tbReport != null)
                    {
                        tbReport.Items.Add(newAdd);
                        tbReport.Items.Add(newCopy);
                        tbReport.Items.Add(newEdit);
                        tbReport.Items.Add(newView);
                        tbReport.Items.Add(newDel);
                    }
                }
                #endregion
                else
                {
                    // The relation goes before the tables for the same reason as on first load;
                    // the Contains checks let a reload run safely even if a previous reload failed
                    // partway.
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    DataTable dtMain2 = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dtMain2.TableName = "tbMain";
                    // Both the grid's DataSource and the wrapper's ObrowseView are pointed at the
                    // new view, so the grid and FormBrowse2 see the same rows.
                    oBrowse.frmBrw.oBrowse.DataSource = dtMain2.DefaultView;
                    oBrowse.ObrowseView = dtMain2.DefaultView;
                    DataSourceReport.Tables.Add(dtMain2);

                    DataTable dtDetail2 = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    dtDetail2.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowseCt.DataSource = dtDetail2.DefaultView;
                    oBrowse.ObrowseViewCt = dtDetail2.DefaultView;
                    DataSourceReport.Tables.Add(dtDetail2);

                    DataColumn parentColumn = dtMain2.Columns["tag"];
                    DataColumn childColumn = dtDetail2.Columns["tag"];
                    string Relation_Name = "tag_Relation";
                    // The relation is rebuilt on the new tables because the removed one still
                    // pointed at the old table objects.
                    DataRelation relation = new DataRelation(Relation_Name, parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);
                }

                if (isFirstLoad)
                {
                    // The focus call is queued at Background priority so it runs once the modal
                    // window below is up and rendered.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (Action)(() => oBrowse.frmBrw.oBrowse.Focus()));
                    oBrowse.frmBrw.LanguageID = "COSXLT.CODMNVL_2";
                    // Blocks until the browse window closes. Reload calls made from its handlers
                    // return normally and never reach this line.
                    oBrowse.ShowDialog();
                    // Once the window closes, the whole WPF application is shut down unless the
                    // current process carries the name tested here.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #region 11.8 Event: xử lý grid
        /// <summary>
        /// Key and button handlers for the header grid. They skip the action when no record is
        /// active, except New, which needs no row.
        /// </summary>
        private static void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Xem();
        }

        private static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Copy();
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Sua();
        }

        private static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Xem();
        }

        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Xoa();
        }
        /// <summary>
        /// The first line is the permission gate: without Add rights a message is shown and nothing
        /// opens. FrmCapNhat gets empty code, mapx and masp, so it starts blank.
        /// </summary>
        public static void V_Moi()
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Add, StartupBase.Menu_Id))
            {
                ExMessageBox.Show(6679, SysObj, "Không có quyền thêm định mức nguyên vật liệu!", "", 
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                isNew = true;
                DataRecord cRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                DataRecord rRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

                string code = string.Empty;
                string mapx = string.Empty;
                string masp = string.Empty;
               
                // The header row count is taken before the dialog. If it is unchanged afterwards,
                // nothing was saved and the selection is left alone.
                int count = DataSourceReport.Tables[0].DefaultView.Count;
                int index = 0;

                var frm = new FrmCapNhat(code, mapx, masp)
                {
                    Title = M_LAN.Equals("V") ? "Them dinh muc nguyen vat lieu" : "Additional material norm",
                    FormInEditMode = { IsEditMode = true }
                };
                frm.ShowDialog();
                index = 0;
                if (count == DataSourceReport.Tables[0].DefaultView.Count) return;
                if (oBrowse != null)
                {
                    if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                    {
                        // Looks for the first header row whose trimmed ma_px and ma_sp equal the
                        // form's text boxes, so the new norm becomes active. With no match, index
                        // stays 0 and the first record is selected.
                        for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                        {
                            if (frm.txtMaPx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_px"].ToString().Trim()) &&
                                frm.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }
                        // Selection is queued at Background priority so it happens after the grid
                        // has processed the refreshed data.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(
                           () => oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord));
                    }
                }
            }
        }

        /// <summary>
        /// Needs Add rights, like New, and only acts on an active data record. The form gets the
        /// source row's keys and isNew is true.
        /// </summary>
        public static void V_Copy()
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Add, Menu_Id))
            {
                ExMessageBox.Show(6679, SysObj, "Không có quyền thêm định mức nguyên vật liệu!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                isNew = true;
                DataRecord cRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                DataRecord rRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

                string code = string.Empty;
                string mapx = string.Empty;
                string masp = string.Empty;
                if (cRow != null && cRow.RecordType == RecordType.DataRecord)
                {
                    int index = 0;
                    int count = DataSourceReport.Tables[0].DefaultView.Count;
                    // Builds the key as workshop and product joined by an underscore. For example,
                    // ma_px "PX01" and ma_sp "SP05" give "PX01_SP05".
                    code = cRow.Cells["ma_px"].Value+"_"+cRow.Cells["ma_sp"].Value;
                    mapx = cRow.Cells["ma_px"].Value.ToString();
                    masp = cRow.Cells["ma_sp"].Value.ToString();
                    var frm = new FrmCapNhat(code, mapx, masp)
                    {
                        Title = M_LAN.Equals("V") ? "Them dinh muc nguyen vat lieu" : "Additional material norm",
                        FormInEditMode = { IsEditMode = true }
                    };
                    frm.ShowDialog();
                    index = 0;
                    // Same count check as New: if no header row was added, the current selection
                    // is kept.
                    if (count == DataSourceReport.Tables[0].DefaultView.Count) return;
                    if (oBrowse != null)
                    {
                        if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                        {
                            for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                            {
                                if (frm.txtMaPx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_px"].ToString().Trim()) &&
                                    frm.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim()))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(
                               () => oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs Edit rights. It opens the active row in edit mode with isNew false.
        /// </summary>
        public static void V_Sua()
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(6678, SysObj, "Không có quyền sửa định mức nguyên vật liệu!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                isNew = false;
                DataRecord cRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                DataRecord rRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

                string code = string.Empty;
                string mapx = string.Empty;
                string masp = string.Empty;
                if (cRow != null && cRow.RecordType == RecordType.DataRecord)
                {
                    int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                    code = cRow.Cells["ma_px"].Value + "_" + cRow.Cells["ma_sp"].Value;
                    mapx = cRow.Cells["ma_px"].Value.ToString();
                    masp = cRow.Cells["ma_sp"].Value.ToString();
                    var frm = new FrmCapNhat(code, mapx, masp)
                    {
                        Title = M_LAN.Equals("V") ? "Sua dinh muc nguyen vat lieu" : "Fix material norm",
                        FormInEditMode = { IsEditMode = true }
                    };
                    frm.ShowDialog();
                    index = 0;
                    // There is no count check here because an edit keeps the row count. The row
                    // matching the form's final codes is always reselected, or the first row when
                    // none matches.
                    if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                    {
                        for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                        {
                            if (frm.txtMaPx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_px"].ToString().Trim()) &&
                                frm.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(
                           () => oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord));
                    }
                }
            }
        }

        /// <summary>
        /// No permission check: it opens the active row with IsEditMode false and does not reselect
        /// afterwards.
        /// </summary>
        public static void V_Xem()
        {
            isNew = false;
            DataRecord cRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRecord rRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            string code = string.Empty;
            string mapx = string.Empty;
            string masp = string.Empty;
            if (cRow != null && cRow.RecordType == RecordType.DataRecord)
            {
                int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                code = cRow.Cells["ma_px"].Value + "_" + cRow.Cells["ma_sp"].Value;
                mapx = cRow.Cells["ma_px"].Value.ToString();
                masp = cRow.Cells["ma_sp"].Value.ToString();

                var frm = new FrmCapNhat(code, mapx, masp)
                {
                    Title = M_LAN.Equals("V") ? "Xem dinh muc nguyen vat lieu" : "Fix material norm",
                    FormInEditMode = { IsEditMode = false }
                };
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Needs Delete rights, an active data record, and a Yes answer; the dialog defaults to No.
        /// All rows for the pair are removed in two statements.
        /// </summary>
        public static void V_Xoa()
        {
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(6699, SysObj, "Không có quyền xóa định mức nguyên vật liệu!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                SqlCommand cmd1 = new SqlCommand();
                string mapx = string.Empty;
                string masp = string.Empty;
                DataRecord cRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (cRow != null && cRow.RecordType == RecordType.DataRecord && ExMessageBox.Show(2675, SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    mapx = cRow.Cells["ma_px"].Value.ToString();
                    masp = cRow.Cells["ma_sp"].Value.ToString();
                    cmd1 = new SqlCommand();
                    // Detail rows go first, then the header row. Both match on the same
                    // ma_px/ma_sp pair as parameters.
                    cmd1.CommandText = "Delete [cosxlt-Dmdmvtct] Where ma_px = @Mapx and ma_sp = @Masp";
                    cmd1.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = mapx;
                    cmd1.Parameters.Add("@Masp", SqlDbType.VarChar).Value = masp;
                    SysObj.ExcuteNonQuery(cmd1);

                    SqlCommand cmd2= new SqlCommand();
                    cmd2.CommandText = "Delete [cosxlt-Dmdmvt] Where ma_px = @Mapx and ma_sp = @Masp";
                    cmd2.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = mapx;
                    cmd2.Parameters.Add("@Masp", SqlDbType.VarChar).Value = masp;
                    SysObj.ExcuteNonQuery(cmd2);

                    // The visible position is saved before the reload replaces the records, so a
                    // nearby row can be selected afterwards.
                    int curPosition = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;

                    // Named arguments in a non-trailing position need C# 7.2 or later. The empty
                    // strings only reset sMapx/sMasp, since the reused command keeps its
                    // first-load parameters.
                    CallGridVouchers(isFirstLoad: false, "" , "");

                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(
                        () =>
                        {
                            // If records remain past the old position, the row before it is
                            // selected. For example, deleting at position 3 with 10 rows left
                            // selects element 2; position 0 stays at 0 through Math.Max.
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > curPosition)
                            {
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(curPosition - 1, 0));

                            }
                            else
                            {

                                // When the deleted row was last, for example position 9 with 9
                                // rows left, the new last row is selected. A second queued pass
                                // picks it again if the grid still reports VisibleIndex -1,
                                // meaning not yet laid out.
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                               (Action)(() =>
                               {
                                   if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                   {
                                       oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                   }
                               }));
                            }
                        }));
                }
            }
        }

        #endregion

        #region 11.9 EVENT: xử lý grid chi tiết
        /// <summary>
        /// Keys on the detail grid call the same actions as the header grid, always for the header
        /// grid's active record. Each key is tested on its own, and F4 acts only with no modifier.
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                V_Xem();
            }
            if (e.Key == Key.F3)
            {
                V_Sua();
            }
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.None)
            {
                V_Moi();
            }
            if (e.Key == Key.F8)
            {
                V_Xoa();
            }
        }
        #endregion

        #region 11.7 EVENT:Xử lý grid

        private static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }

        private static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }

        /// <summary>
        /// Ctrl+F4 copies and plain F4 creates; F4 with any other modifier combination does
        /// nothing.
        /// </summary>
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
                V_Copy();
            else if (Keyboard.Modifiers == ModifierKeys.None)
                V_Moi();
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ctrl+R reloads both grids with the command built on first load.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, "", "");
        }
        #endregion

    }
}
