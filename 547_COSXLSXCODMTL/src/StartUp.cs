/*
 * Runs a maintenance screen for records keyed by so_lsx, ma_ytcp and ma_bpht, shown as a master
 * grid with detail rows. Run opens FrmLoc as a dialog. CallGridVouchers runs the stored procedure
 * named in the menu's command row, links its two result tables on a "tag" column, and shows a
 * FormBrowse2 with its own New, Copy, Edit, View and Delete buttons. Those buttons and their
 * shortcut keys call V_Moi, V_Copy, V_Sua, V_Xem and V_Xoa. Each of these opens FrmCapNhat in the
 * matching mode or deletes the row, then reselects a row in the grid. All state is static, and
 * CallGridVouchers with isFirstLoad true must run before any refresh or action, because they reuse
 * the oBrowse and cmd it creates.
 */
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using ToolBarButton = JalroTra.ToolBarButton;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace COSXLSX.CODMTL
{
    /// <summary>
    /// Every member that holds state is static, so a second first-load call replaces the single
    /// oBrowse and cmd that all the handlers use.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbMain and tbDetail and the tag_Relation between them. It is emptied and refilled
        /// on every load, and the V_ methods search Tables[0] (tbMain) to find a saved row again.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Menu command row read in Run. The columns used are bar, bar2, store_proc, VBrowse1 and
        /// EBrowse1. If it is null, Run shows nothing.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Built on first load with the filter parameters. A refresh executes it again unchanged,
        /// so it sends the parameter values captured at first load.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static FormBrowse2 oBrowse;
        /// <summary>
        /// Set true by V_Moi and V_Copy and false by V_Sua and V_Xem.
        /// </summary>
        public static bool isNew = true;


        //declare data storage fields
        public static int M_ROUND = 0;
        public static DateTime M_ngay_ks;

        /// <summary>
        /// The last action chosen. Each V_ method sets it before it opens the form or deletes.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Kept as a field so OBrowse_Loaded can focus it when the grid is empty.
        /// </summary>
        private static ToolBarButton btnMoi = new ToolBarButton();
        /// <summary>
        /// Assigned in Run. CallGridVouchers reads year and period from it, so Run must have set it
        /// first.
        /// </summary>
        public static FrmLoc _frmLoc;

        public static DateTime Ngay_ct1, Ngay_ct2;
        /// <summary>
        /// Parsed from the filter form on every CallGridVouchers call.
        /// </summary>
        public static int Nam, Ky;
        /// <summary>
        /// The filter values from the last call. Ctrl+R and V_Xoa pass them back when they reload.
        /// </summary>
        public static string sSo_lsx;
        public static string sMa_ytcp;
        public static string sma_bpht;

        internal static string[] list_lsx = new string[] { "2", "4" };
        internal static string[] list_bpht = new string[] { "3", "4" };
        public override void Run()
        {
            Namespace = "COSXLSX.CODMTL";
            try
            {
                // Looks up the command row for this menu. A null result leaves the screen
                // unopened.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    // Uses the bar column when M_LAN is "V", otherwise bar2, and passes it through
                    // SysFunc.Cat_Dau.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // The year defaults to the current year and the period is left for the user to
                    // type.
                    _frmLoc.txtYear.Text = DateTime.Today.Year.ToString();
                    _frmLoc.txtPeriod.Focus();
                    // Blocks until the filter dialog closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged through ErrorLog and not rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// With isFirstLoad true, builds the command, the tables, the browse window and its
        /// toolbar, then shows it modally. With false, reloads the data into the browse that
        /// already exists. The filter strings must not be null, because they are trimmed.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string so_lsx, string ma_ytcp, string ma_bpht)
        {
            try
            {
                sSo_lsx = so_lsx;
                sMa_ytcp = ma_ytcp;
                sma_bpht = ma_bpht;
                // A non-numeric year or period makes Convert.ToInt32 throw. The catch below logs
                // it and nothing loads.
                Nam = Convert.ToInt32(_frmLoc.txtYear.Text);
                Ky = Convert.ToInt32(_frmLoc.txtPeriod.Text);

                if (isFirstLoad)
                {

                    string FieldDisplay = "", BrowseName = "";
                    string[] As = CommandInfo["store_proc"].ToString().Split('|');

                    // The store_proc column supplies the procedure name as the command text.
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Each filter is trimmed and given a trailing "%". For example "LSX01 "
                    // becomes "LSX01%", and an empty filter becomes "%".
                    cmd.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = so_lsx.Trim() + "%";
                    cmd.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = sMa_ytcp.Trim() + "%";
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = sma_bpht.Trim() + "%";
                    cmd.Parameters.Add("@Nam", SqlDbType.VarChar).Value = Nam;
                    cmd.Parameters.Add("@Ky", SqlDbType.VarChar).Value = Ky;

                    // The procedure must return at least two result sets: the first becomes the
                    // master table and the second the detail table. With fewer, the indexer throws
                    // and the catch logs it.
                    DataSet DS = Sql.ExcuteReader(cmd);
                    DataTable dt = DS.Tables[0];
                    DataTable ct = DS.Tables[1];
                    // A DataTable can belong to only one DataSet, so both tables are detached from
                    // DS before they are added to DataSourceReport. Otherwise the add would throw.
                    DS.Tables.Remove(dt);
                    DS.Tables.Remove(ct);

                    dt.TableName = "tbMain";
                    ct.TableName = "tbDetail";

                    // Relations are cleared first, because a table that a relation still
                    // references cannot be removed.
                    DataSourceReport.Relations.Clear();
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(dt);
                    DataSourceReport.Tables.Add(ct);

                    DataColumn MainCols = dt.Columns["tag"];
                    DataColumn DetailsCols = ct.Columns["tag"];
                    string strRelation = "tag_Relation";
                    // With createConstraints false, no unique key is put on tbMain.tag and no
                    // foreign key on tbDetail.tag. Duplicate or unmatched tags therefore load
                    // without error. A missing tag column in either table makes the constructor
                    // throw.
                    DataRelation rel = new DataRelation(strRelation, MainCols, DetailsCols, false);
                    DataSourceReport.Relations.Add(rel);

                    // The browse spec has the form "fields|name". The English column is used only
                    // when M_LAN is "E". A value without "|" makes cs[1] throw.
                    string[] cs = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    if (M_LAN == "E") cs = CommandInfo["EBrowse1"].ToString().Trim().Split('|');

                    FieldDisplay = cs[0];
                    BrowseName = cs[1];

                    // The browse receives both views, the display fields and name, and "tag" as
                    // the key that links them.
                    oBrowse = new FormBrowse2(dt.DefaultView, ct.DefaultView, FieldDisplay, BrowseName, "tag");
                    // Shortcut wiring: Ctrl+R refreshes, F2 views, F3 edits, F4 adds and F8
                    // deletes.
                    oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.F2 += new FormBrowse2.GridKeyUp_F2(oBrowse_F2);
                    oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);

                    // Ctrl+F4 for Copy is caught through PreviewKeyDown on both the master and the
                    // detail grid.
                    oBrowse.frmBrw.oBrowse.PreviewKeyDown += oBrowseCt_PreviewKeyDown;

                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += oBrowseCt_PreviewKeyDown;
                    // The master grid is read-only. All changes go through FrmCapNhat.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // When the grid loads with no rows, focus moves to the New button.
                    oBrowse.frmBrw.oBrowse.Loaded += OBrowse_Loaded;

                    (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;

                    // Rebuilt on every first load. OBrowse_Loaded focuses this field's current
                    // instance.
                    btnMoi = new ToolBarButton();
                    btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
                    btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
                    btnMoi.Name = "btnMoi";
                    // Each ToolTip shows the shortcut that the key handlers route to the same
                    // action.
                    btnMoi.ToolTip = "F4";
                    btnMoi.ImagePath = @"Images\AddNew.png";
                    btnMoi.BorderBrush = null;
                    btnMoi.Click += btnMoi_Click;

                    ToolBarButton btnCopy = new ToolBarButton();
                    btnCopy.Text = "Copy";
                    btnCopy.Text2 = "Copy";
                    btnCopy.Name = "btnCopy";
                    btnCopy.ToolTip = "Ctrl+F4";
                    btnCopy.ImagePath = @"Images\Copy.png";
                    btnCopy.BorderBrush = null;
                    btnCopy.Click += btnCopy_Click;

                    ToolBarButton btnEdit = new ToolBarButton();
                    btnEdit.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                    btnEdit.Name = "btnSua";
                    btnEdit.ToolTip = "F3";
                    btnEdit.ImagePath = @"Images\Edit.png";
                    btnEdit.BorderBrush = null;
                    btnEdit.Click += btnSua_Click;

                    ToolBarButton btnView = new ToolBarButton();
                    btnView.Text = M_LAN.Equals("V") ? "Xem" : "View";
                    btnView.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
                    btnView.Name = "btnView";
                    btnView.ToolTip = "F2";
                    btnView.ImagePath = @"Images\View.png";
                    btnView.BorderBrush = null;
                    btnView.Click += btnXem_Click;

                    ToolBarButton btnDelete = new ToolBarButton();
                    btnDelete.Text = "Xóa";
                    btnDelete.Name = "btnXoa";
                    btnDelete.ToolTip = "F8";
                    btnDelete.ImagePath = @"Images\Delete.png";
                    btnDelete.BorderBrush = null;
                    btnDelete.Click += btnXoa_Click;

                    // Set tool bar
                    var m_ToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar;
                    // If no "tbReport" toolbar is found, these buttons are not shown, but the
                    // shortcut keys still work.
                    if (m_ToolBar != null)
                    {
                        // Inserted at indexes 0 to 4, so the five buttons come before the
                        // toolbar's existing items.
                        m_ToolBar.Items.Insert(0, btnMoi);
                        m_ToolBar.Items.Insert(1, btnCopy);
                        m_ToolBar.Items.Insert(2, btnEdit);
                        m_ToolBar.Items.Insert(3, btnView);
                        m_ToolBar.Items.Insert(4, btnDelete);
                    }
                }
                else
                {
                    // The Contains checks let a refresh go ahead even if a relation or table is
                    // missing. The relation is removed before the tables it links.
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    //refresh data
                    DataSet DS1 = Sql.ExcuteReader(cmd);
                    // Re-executes the command saved on first load, so the same two result sets are
                    // expected.
                    DataTable dt = DS1.Tables[0];
                    DataTable ct = DS1.Tables[1];
                    DS1.Tables.Remove(dt);
                    DS1.Tables.Remove(ct);

                    dt.TableName = "tbMain";
                    // The new views replace the grid sources and FormBrowse2's own view
                    // references, so the browse and DataSourceReport stay in step.
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    oBrowse.ObrowseView = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);

                    ct.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowseCt.DataSource = ct.DefaultView;
                    oBrowse.ObrowseViewCt = ct.DefaultView;
                    DataSourceReport.Tables.Add(ct);

                    DataColumn MainCols = dt.Columns["tag"];
                    DataColumn DetailsCols = ct.Columns["tag"];
                    string strRelation = "tag_Relation";
                    DataRelation rel = new DataRelation(strRelation, MainCols, DetailsCols, false);
                    // The relation is rebuilt on the new tables under the same name and with the
                    // same constraint setting as on first load.
                    DataSourceReport.Relations.Add(rel);
                }
                if (isFirstLoad)
                {
                    // Queued at Background priority before ShowDialog. It runs once the dialog's
                    // message loop starts, after the grid is shown.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));
                    oBrowse.frmBrw.LanguageID = "COSXLSX.CODMTL_2";
                    // Blocks until the browse window closes.
                    oBrowse.ShowDialog();
                    // Outside a process named ZalnoVel, closing the browse also shuts down the
                    // application.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Deferred so the record count is read after the grid has bound its data.
        /// </summary>
        private static void OBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // An empty grid puts focus on New so the user can add the first row.
                if (oBrowse.DataGrid.Records.Count == 0) btnMoi.Focus();
            }));
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            // Edit, Copy, View and Delete need a selected row. New does not, so btnMoi_Click has
            // no such guard.
            if (oBrowse.ActiveRecord == null) return;
            V_Sua();
        }

        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }

        private static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Copy();
        }

        private static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Xem();
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            V_Xoa();
        }


        public static void V_Moi()
        {

            isNew = true;
            currActionTask = ActionTask.Add;
            // The active record seeds the form's key values. If it is missing or not a data row,
            // the form gets empty strings.
            var dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            Infragistics.Windows.DataPresenter.DataRecord Curr_dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            string record_id = string.Empty, so_lsx = string.Empty, ma_ytcp = string.Empty, ma_bpht = string.Empty;
            var cur_index1 = 0;
            if (dr != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                cur_index1 = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                // Builds so_lsx#ma_bpht$ma_ytcp. For example "L01  ", "B1" and "Y2" give
                // "L01#B1$Y2". In this method only so_lsx is trimmed at the end.
                record_id = dr.Cells["so_lsx"].Value.ToString().TrimEnd() + "#" + dr.Cells["ma_bpht"].Value.ToString() + "$" + dr.Cells["ma_ytcp"].Value.ToString();
                so_lsx = dr.Cells["so_lsx"].Value.ToString();
                ma_ytcp = dr.Cells["ma_ytcp"].Value.ToString();
                ma_bpht = dr.Cells["ma_bpht"].Value.ToString();
            }
            FrmCapNhat FrmCN = new FrmCapNhat(record_id, so_lsx, ma_ytcp, ma_bpht);
            FrmCN.SetMode(ActionTask.Add);
            FrmCN.Title = M_LAN.Equals("V") ? "Them he so phan bo chi phi" : "Add cost allocating coefficient definition";
            // The dialog blocks, and IsOk reports whether the user confirmed.
            FrmCN.ShowDialog();
            //auto focus 
            cur_index1 = 0;
            if (!FrmCN.IsOk)
            {
                // On cancel, focus returns to the browse window and nothing is reselected.
                oBrowse.frmBrw.Focus();
                return;
            }
            else if (DataSourceReport.Tables[0].DefaultView.Count > 0)
            {
                // get new item position
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (FrmCN.txtSo_lsx.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                        && FrmCN.txtMa_ytcp.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_ytcp"].ToString().Trim())
                        && FrmCN.txtma_bpht.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                    {
                        // This index in the view is applied to the grid's Records. It selects the
                        // right row only while the grid lists rows in the view's order.
                        cur_index1 = i;
                        break;
                    }
                }
                //move focus to new added item
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Deferred so the grid has processed any data changes before the record is
                    // activated.
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[cur_index1] as Infragistics.Windows.DataPresenter.DataRecord;
                }));
            }
        }

        /// <summary>
        /// Same flow as V_Moi but in Copy mode. All three key parts of record_id are trimmed at the
        /// end.
        /// </summary>
        public static void V_Copy()
        {
            isNew = true;
            currActionTask = ActionTask.Copy;
            var dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            Infragistics.Windows.DataPresenter.DataRecord Curr_dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            string record_id = string.Empty, so_lsx = string.Empty, ma_ytcp = string.Empty, ma_bpht = string.Empty;
            var cur_index1 = 0;
            if (dr != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                cur_index1 = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                record_id = dr.Cells["so_lsx"].Value.ToString().TrimEnd() + "#" + dr.Cells["ma_bpht"].Value.ToString().TrimEnd() + "$" + dr.Cells["ma_ytcp"].Value.ToString().TrimEnd();
                so_lsx = dr.Cells["so_lsx"].Value.ToString();
                ma_ytcp = dr.Cells["ma_ytcp"].Value.ToString();
                ma_bpht = dr.Cells["ma_bpht"].Value.ToString();
            }
            FrmCapNhat FrmCN = new FrmCapNhat(record_id, so_lsx, ma_ytcp, ma_bpht);
            FrmCN.SetMode(ActionTask.Copy);
            FrmCN.Title = M_LAN.Equals("V") ? "Them he so phan bo chi phi" : "Add cost allocating coefficient definition";
            FrmCN.ShowDialog();
            //auto focus 
            cur_index1 = 0;
            // On cancel it returns without refocusing the browse window.
            if (!FrmCN.IsOk)
            {
                return;
            }
            if (DataSourceReport.Tables[0].DefaultView.Count > 0)
            {
                // get new item position
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (FrmCN.txtSo_lsx.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                        && FrmCN.txtMa_ytcp.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_ytcp"].ToString().Trim())
                        && FrmCN.txtma_bpht.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                    {
                        cur_index1 = i;
                        break;
                    }
                }
                //move focus to new added item
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[cur_index1] as Infragistics.Windows.DataPresenter.DataRecord;
                }));
            }
        }

        /// <summary>
        /// Edit opens the form only when a data row is active. After a confirmed save it reselects
        /// the edited row by its key.
        /// </summary>
        public static void V_Sua()
        {
            isNew = false;
            currActionTask = ActionTask.Edit;
            var dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            Infragistics.Windows.DataPresenter.DataRecord Curr_dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            string record_id = string.Empty, so_lsx = string.Empty, ma_ytcp = string.Empty, ma_bpht = string.Empty;
            if (dr != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                var cur_index1 = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                record_id = dr.Cells["so_lsx"].Value.ToString().TrimEnd() + "#" + dr.Cells["ma_bpht"].Value.ToString().TrimEnd() + "$" + dr.Cells["ma_ytcp"].Value.ToString().TrimEnd();
                so_lsx = dr.Cells["so_lsx"].Value.ToString();
                ma_ytcp = dr.Cells["ma_ytcp"].Value.ToString();
                ma_bpht = dr.Cells["ma_bpht"].Value.ToString();
                FrmCapNhat FrmCN = new FrmCapNhat(record_id, so_lsx, ma_ytcp, ma_bpht);
                FrmCN.SetMode(ActionTask.Edit);
                FrmCN.Title = M_LAN.Equals("V") ? "Sua he so phan bo chi phi" : "Edit cost allocating coefficient definition";
                FrmCN.ShowDialog();
                // If the user cancels, the grid selection is left as it was.
                if (!FrmCN.IsOk)
                {
                    return;
                }
                // Resets the selection index so the first row is the fallback when no match is
                // found.
                cur_index1 = 0;
                if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                {
                    // get edited item position
                    for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                    {
                        if (FrmCN.txtSo_lsx.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["so_lsx"].ToString().Trim())
                        && FrmCN.txtMa_ytcp.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_ytcp"].ToString().Trim())
                        && FrmCN.txtma_bpht.Text.Trim().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_bpht"].ToString().Trim()))
                        {
                            cur_index1 = i;
                            break;
                        }
                    }
                    //move focus to edited item
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[cur_index1] as Infragistics.Windows.DataPresenter.DataRecord;
                    }));
                }
            }
        }

        /// <summary>
        /// Opens the form read-only for the active row. Nothing is reloaded or reselected
        /// afterwards.
        /// </summary>
        public static void V_Xem()
        {
            isNew = false;
            currActionTask = ActionTask.View;
            var dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            Infragistics.Windows.DataPresenter.DataRecord Curr_dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            string record_id = string.Empty, so_lsx = string.Empty, ma_ytcp = string.Empty, ma_bpht = string.Empty;
            if (dr != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                var cur_index1 = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                record_id = dr.Cells["so_lsx"].Value.ToString().TrimEnd() + "#" + dr.Cells["ma_bpht"].Value.ToString().TrimEnd() + "$" + dr.Cells["ma_ytcp"].Value.ToString().TrimEnd();
                so_lsx = dr.Cells["so_lsx"].Value.ToString();
                ma_ytcp = dr.Cells["ma_ytcp"].Value.ToString();
                ma_bpht = dr.Cells["ma_bpht"].Value.ToString();
                FrmCapNhat FrmCN = new FrmCapNhat(record_id, so_lsx, ma_ytcp, ma_bpht);
                FrmCN.SetMode(ActionTask.View);
                FrmCN.Title = M_LAN.Equals("V") ? "Xem he so phan bo chi phi" : "View cost allocating coefficient definition";
                FrmCN.ShowDialog();
            }
        }

        /// <summary>
        /// Deletes the active row's key from both tables after confirmation, then reloads and
        /// selects a neighbouring row.
        /// </summary>
        public static void V_Xoa()
        {
            currActionTask = ActionTask.Delete;
            string so_lsx = string.Empty, ma_ytcp = string.Empty, ma_bpht = string.Empty;
            Infragistics.Windows.DataPresenter.DataRecord dr = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (dr != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                // Only Yes goes ahead, and the default answer is No.
                if (ExMessageBox.Show(1760, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    so_lsx = dr.Cells["so_lsx"].Value.ToString();
                    ma_ytcp = dr.Cells["ma_ytcp"].Value.ToString();
                    ma_bpht = dr.Cells["ma_bpht"].Value.ToString();

                    SqlCommand cmdXoa = new SqlCommand();
                    // Deletes by exact, untrimmed key values. The two deletes run as separate
                    // commands.
                    cmdXoa.CommandText = "Delete [cosxlsx-Dmpbct] Where so_lsx = @So_lsx and ma_ytcp = @Ma_ytcp and ma_bpht = @ma_bpht";
                    cmdXoa.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmdXoa.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
                    cmdXoa.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    Sql.ExcuteNonQuery(cmdXoa);

                    SqlCommand cmdXoa1 = new SqlCommand();
                    cmdXoa1.CommandText = "Delete [cosxlsx-dmpbph] Where so_lsx = @So_lsx and ma_ytcp = @Ma_ytcp and ma_bpht = @ma_bpht";
                    cmdXoa1.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmdXoa1.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
                    cmdXoa1.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    Sql.ExcuteNonQuery(cmdXoa1);

                    // The visible position is read before the reload, because the reload replaces
                    // the grid's records.
                    var cur_index1 = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
                    // Reloads with the saved filters, using the command stored on first load.
                    CallGridVouchers(false, sSo_lsx, sMa_ytcp, sma_bpht);
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Selects the row above the deleted one. For example, deleting visible
                        // index 3 with 5 rows left selects element 2, and deleting index 0 selects
                        // element 0.
                        if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > cur_index1)
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(cur_index1 > 0 ? cur_index1 - 1 : 0);
                        }
                        else
                        {
                            // Reached when the deleted row was last. For example, with 3 rows,
                            // deleting index 2 leaves 2 rows, and 2 > 2 is false, so the last row
                            // is selected.
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                // A second pass after layout. If the chosen record has no visible
                                // position (VisibleIndex -1), the last filtered record is assigned
                                // again.
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }));

                        }

                    }));
                }
            }
        }

        /// <summary>
        /// Handles Ctrl+F4 on either grid, checking both Ctrl keys. Other keys pass through
        /// unchanged.
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                V_Copy();
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            V_Copy();
        }

        /// <summary>
        /// F8 goes to the same confirm-and-delete path as the Delete button.
        /// </summary>
        private static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }

        /// <summary>
        /// F2 opens the active row read-only.
        /// </summary>
        private static void oBrowse_F2(object sender, EventArgs e)
        {
            V_Xem();
        }

        /// <summary>
        /// F3 opens the active row for editing. V_Sua checks the record itself, so no guard is
        /// needed here.
        /// </summary>
        private static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }

        /// <summary>
        /// F4 starts a new record, seeded from the active row if there is one.
        /// </summary>
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            V_Moi();
        }

        /// <summary>
        /// Ctrl+R reloads through the refresh branch with the stored filter values.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, sSo_lsx, sMa_ytcp, sma_bpht);
        }
    }
}
