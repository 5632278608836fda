/*
 * Drives a master-detail browse of cost allocation coefficients keyed by ma_px and ma_ytcp. Run
 * reads system dates and the menu's command row, then opens FrmLoc as a modal dialog.
 * CallGridVouchers loads two result tables from the menu's stored procedure into DataSourceReport,
 * linked by their tag columns, and on first load builds and shows the FormBrowse2 window. Toolbar
 * buttons and the F3, F4 and F8 keys route to V_Sua, V_Moi and V_Xoa, which check permission
 * first, while the CTRL_R event and deletions go through the refresh path. All state is static, so
 * a first load must precede any refresh or action.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;

namespace COSXLT.CODMTL
{
    public class StartUp : StartupBase
    {
        #region Fields

        /// <summary>
        /// Command row for Menu_Id, read in Run; it supplies the stored procedure name, captions
        /// (VBrowse1/EBrowse1) and titles (bar/bar2), so CallGridVouchers needs Run to have found
        /// it.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Browse window created on the first load only; every action and handler dereferences it,
        /// so none may run before that load.
        /// </summary>
        private static FormBrowse2 oBrowse;
        private static SqlCommand cmd = new SqlCommand();

        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;
        public static DateTime M_NGAY_KY1;
        public static FrmLoc _frmLoc;
        public static string sMapx;
        public static string sMaytcp;
        /// <summary>
        /// Holds tbMain, tbDetail and tag_Relation; SelectSavedRecord reads Tables[0], which relies
        /// on tbMain being added before tbDetail in both load paths.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Set before FrmCapNhat opens: true from V_Moi, false from V_Sua.
        /// </summary>
        public static bool isNew = true;
        public static int M_ROUND = 0;

        #endregion

        #region Run

        public override void Run()
        {
            Namespace = "COSXLT.CODMTL";
            try
            {
                // M_NGAY_KY1 is converted, but M_ngay_ct0 is cast directly, which needs the stored
                // value to be a boxed DateTime; any exception here lands in the catch below.
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row for the menu, nothing is shown and Run returns.
                if (CommandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    // Language V picks the bar column and any other language picks bar2; the text
                    // passes through SysFunc.Cat_Dau.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region Grid

        /// <summary>
        /// Loads or reloads the grid data. With isFirstLoad true, it builds the command, tables and
        /// window and blocks in ShowDialog; with false, it only swaps new tables into the existing
        /// grids and needs an earlier first load.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string mapx)
        {
            try
            {
                // Kept so V_Xoa and the CTRL_R handler can refresh with the same argument.
                sMapx = mapx;
                DataTable tbMain;
                DataTable tbDetail;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = mapx;

                    // Each table comes from its own ExcuteReader run of the same command: result
                    // set 0 becomes the master table and result set 1 the details. Copies detach
                    // them from the returned DataSet so they can be added to DataSourceReport.
                    tbMain = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    tbMain.TableName = "tbMain";
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Relations.Clear();
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(tbMain);
                    DataSourceReport.Tables.Add(tbDetail);
                    // createConstraints false links rows by tag without adding key constraints, so
                    // detail tags missing from tbMain raise no error.
                    DataSourceReport.Relations.Add(new DataRelation("tag_Relation", tbMain.Columns["tag"], tbDetail.Columns["tag"], false));

                    // The caption string is split on '|' and needs at least two parts: the first
                    // captions the master grid and the second the detail grid; language E switches
                    // to EBrowse1.
                    string[] captions = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    if (M_LAN == "E")
                    {
                        captions = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    }

                    oBrowse = new FormBrowse2(SysObj, tbMain.DefaultView, tbDetail.DefaultView, captions[0], captions[1], "tag");
                    oBrowse.Esc += oBrowse_Esc;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.F3 += oBrowse_F3;
                    oBrowse.F4 += oBrowse_F4;
                    oBrowse.F8 += oBrowse_F8;
                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += oBrowseCt_PreviewKeyDown;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    // FindName must find every listed button, as a missing one yields null and
                    // throws into the catch, leaving the window unshown.
                    foreach (string buttonName in new[] { "btnRefresh", "btnEdit", "btnDetail", "btnExport", "btnPrint", "btnOption" })
                    {
                        (oBrowse.frmBrw.ToolBar.FindName(buttonName) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    }

                    // Three custom buttons replace them, with tooltips matching the F4, F3 and F8
                    // keys that reach the same actions.
                    ToolBarButton btnMoi = new ToolBarButton();
                    btnMoi.Text = "Mới";
                    btnMoi.Name = "btnMoi";
                    btnMoi.ToolTip = "F4";
                    btnMoi.ImagePath = "Images\\AddNew.png";
                    btnMoi.BorderBrush = null;
                    btnMoi.Click += btnMoi_Click;

                    ToolBarButton btnSua = new ToolBarButton();
                    btnSua.Text = "Sửa";
                    btnSua.Name = "btnSua";
                    btnSua.ToolTip = "F3";
                    btnSua.ImagePath = "Images\\Edit.png";
                    btnSua.BorderBrush = null;
                    btnSua.Click += btnSua_Click;

                    ToolBarButton btnXoa = new ToolBarButton();
                    btnXoa.Text = "Xóa";
                    btnXoa.Name = "btnXoa";
                    btnXoa.ToolTip = "F8";
                    btnXoa.ImagePath = "Images\\Delete.png";
                    btnXoa.BorderBrush = null;
                    btnXoa.Click += btnXoa_Click;

                    System.Windows.Controls.ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar;
                    // Without a tbReport toolbar, the buttons are not added and only the keys
                    // remain.
                    if (tbReport != null)
                    {
                        tbReport.Items.Add(btnMoi);
                        tbReport.Items.Add(btnSua);
                        tbReport.Items.Add(btnXoa);
                    }
                }
                else
                {
                    // The relation goes first because DataTableCollection.Remove rejects a table
                    // that still takes part in a relation.
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    // Reruns the first-load command, so the @Mapx value from that load is used;
                    // the mapx argument only updates sMapx.
                    tbMain = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbMain.TableName = "tbMain";
                    // Both the grid and FormBrowse2's ObrowseView take the new view; the same pair
                    // is updated for the details below.
                    oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                    oBrowse.ObrowseView = tbMain.DefaultView;
                    DataSourceReport.Tables.Add(tbMain);

                    tbDetail = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    tbDetail.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail.DefaultView;
                    oBrowse.ObrowseViewCt = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);

                    DataSourceReport.Relations.Add(new DataRelation("tag_Relation", tbMain.Columns["tag"], tbDetail.Columns["tag"], false));
                }

                if (isFirstLoad)
                {
                    // Focus is queued at Background priority so it runs after the dialog below is
                    // shown, since ShowDialog blocks this method until the window closes.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));
                    oBrowse.frmBrw.LanguageID = "COSXLT.CODMTL_2";
                    oBrowse.ShowDialog();
                    // After the browse closes, the application shuts down unless the process has
                    // the host process name.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region Toolbar Events

        /// <summary>
        /// The edit and delete buttons do nothing when FormBrowse2 has no active record; the new
        /// button needs none.
        /// </summary>
        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Sua();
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

        #endregion

        #region Actions

        public static void V_Moi()
        {
            // Permission is checked against Menu_Id before anything else; on refusal a message is
            // shown and no form opens.
            if (!SysFunc.CheckPermission(SysObj, SmDefine.ActionTask.Add, Menu_Id))
            {
                ExMessageBox.Show(6667, SysObj, "Không có quyền thêm hệ số phân bổ chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            isNew = true;
            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            string key = string.Empty;
            string maPx = string.Empty;
            string maYtcp = string.Empty;
            // With a data row active, its ma_px and ma_ytcp prefill the form and form the key,
            // e.g. PX1 and YT2 give PX1_YT2; otherwise all three stay empty.
            if (record != null && record.RecordType == RecordType.DataRecord)
            {
                key = record.Cells["ma_px"].Value.ToString() + "_" + record.Cells["ma_ytcp"].Value.ToString();
                maPx = record.Cells["ma_px"].Value.ToString();
                maYtcp = record.Cells["ma_ytcp"].Value.ToString();
            }

            FrmCapNhat frm = new FrmCapNhat(key, maPx, maYtcp);
            frm.Title = M_LAN.Equals("V") ? "Them he so phan bo chi phi" : "Add cost allocating coefficient";
            frm.ShowDialog();
            // Runs after the modal form closes, whether or not anything was saved.
            SelectSavedRecord(frm);
        }

        public static void V_Sua()
        {
            if (!SysFunc.CheckPermission(SysObj, SmDefine.ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(6668, SysObj, "Không có quyền sửa hệ số phân bổ chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            isNew = false;
            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            // A record that is not a plain data row ends the edit silently.
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            string key = record.Cells["ma_px"].Value.ToString() + "_" + record.Cells["ma_ytcp"].Value.ToString();
            string maPx = record.Cells["ma_px"].Value.ToString();
            string maYtcp = record.Cells["ma_ytcp"].Value.ToString();

            FrmCapNhat frm = new FrmCapNhat(key, maPx, maYtcp);
            frm.Title = M_LAN.Equals("V") ? "Sua he so phan bo chi phi" : "Edit cost allocating coefficient";
            frm.ShowDialog();
            SelectSavedRecord(frm);
        }

        /// <summary>
        /// Finds the row in tbMain's default view whose ma_px and ma_ytcp equal the form's trimmed
        /// text boxes and activates the grid record at that same position, e.g. a match at view row
        /// 4 activates Records[4]; with no match it uses the first record.
        /// </summary>
        private static void SelectSavedRecord(FrmCapNhat frm)
        {
            DataView view = DataSourceReport.Tables[0].DefaultView;
            // An empty table leaves the selection unchanged.
            if (view.Count <= 0) return;

            int index = 0;
            for (int i = 0; i < view.Count; i++)
            {
                if (frm.txtMaPx.Text.Trim().Equals(view[i]["ma_px"].ToString().Trim()) && frm.txtMaYt.Text.Trim().Equals(view[i]["ma_ytcp"].ToString().Trim()))
                {
                    index = i;
                    break;
                }
            }

            // Deferred to run after higher-priority dispatcher work such as layout.
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
            }));
        }

        public static void V_Xoa()
        {
            if (!SysFunc.CheckPermission(SysObj, SmDefine.ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(6669, SysObj, "Không có quyền xóa hệ số phân bổ chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            // The default answer is No, and any answer other than Yes cancels.
            if (ExMessageBox.Show(2900, SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;

            string maPx = record.Cells["ma_px"].Value.ToString();
            string maYtcp = record.Cells["ma_ytcp"].Value.ToString();

            // Detail rows ([cosxlt-Dmpbct]) are deleted before header rows ([cosxlt-dmpbph]), both
            // matched on the same ma_px and ma_ytcp pair through two separate calls.
            SqlCommand cmdDeleteCt = new SqlCommand();
            cmdDeleteCt.CommandText = "Delete [cosxlt-Dmpbct] Where ma_px = @Mapx and ma_ytcp = @Maytcp";
            cmdDeleteCt.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = maPx;
            cmdDeleteCt.Parameters.Add("@Maytcp", SqlDbType.VarChar).Value = maYtcp;
            SysObj.ExcuteNonQuery(cmdDeleteCt);

            SqlCommand cmdDeletePh = new SqlCommand();
            cmdDeletePh.CommandText = "Delete [cosxlt-dmpbph] Where ma_px = @Mapx and ma_ytcp = @Maytcp";
            cmdDeletePh.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = maPx;
            cmdDeletePh.Parameters.Add("@Maytcp", SqlDbType.VarChar).Value = maYtcp;
            SysObj.ExcuteNonQuery(cmdDeletePh);

            // Read before the refresh, while the deleted row is still the active one.
            int visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
            CallGridVouchers(false, sMapx);
            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // When enough rows remain, the row above the deleted position is chosen: deleting
                // visible row 3 of 5 leaves 4 rows, and 4 > 3 selects row 2; deleting row 0 stays
                // at 0.
                var records = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords();
                if (records.Count() > visibleIndex)
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = records.ElementAt(Math.Max(visibleIndex - 1, 0));
                }
                else
                {
                    // Deleting the last row (row 4 of 5 leaves 4, which is not > 4) selects the
                    // new last row, or null when none remain.
                    oBrowse.frmBrw.oBrowse.ActiveRecord = records.LastOrDefault();
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // A second deferred pass replaces a chosen record that is not visible
                        // (VisibleIndex -1) with the last filtered-in record.
                        if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                    }));
                }
            }));
        }

        #endregion

        #region Browse Events

        /// <summary>
        /// Gives the detail grid the same F3, F4 and F8 actions that reach the master grid through
        /// the browse's events.
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                V_Sua();
            }
            else if (e.Key == Key.F4)
            {
                V_Moi();
            }
            else if (e.Key == Key.F8)
            {
                V_Xoa();
            }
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

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reloads data into the open window without rebuilding it.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, sMapx);
        }

        #endregion
    }
}
