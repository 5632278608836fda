/*
 * Loads a two-level table of records for one year, period and code chosen on a filter form, and
 * lets the user add, edit, view and delete rows in it. Run reads the command row for the clicked
 * menu into CommandInfo and opens the filter form FrmLoc. CallGridVouchers runs the stored
 * procedure named in that row and puts its two result tables into the shared DataSourceReport,
 * linked on "tag". It then opens a master/detail browse form whose toolbar buttons and keys call
 * V_Moi, V_Sua, V_Xem and V_Xoa. Those open FrmCapNhat for the active row's ma_px/ma_sp, or delete
 * that key's rows and reload. Run must come before CallGridVouchers, because CommandInfo is set in
 * Run, and a first load must come before any reload, because cmd and oBrowse are built then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Reporting;
using System.Windows.Controls;
using Infragistics.Windows.Input;
using Infragistics.Windows.Ribbon;
using Infragistics.Controls.Menus;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using System.Windows.Input;

namespace COSXLT.CODDNVL
{
    /// <summary>
    /// Class StartUp that inherits from the base class StartupBase
    /// </summary>
    public class StartUp : StartupBase
    {
        #region Define

        //1.Variable

        #region Variable

        /// <summary>
        /// variable that stores the DataSource for report
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        /// <summary>
        /// variable stores command information
        /// </summary>
        static DataRow CommandInfo;

        /// <summary>
        /// SqlCommand
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

        //Tham so xem cua so Sua la su dung de Update hay Insert.
        public static bool isNew = true;
        public static int M_ROUND = 0;
        /// <summary>
        /// Set to Add, Edit, View or Delete by the matching handler before its dialog opens or its
        /// delete runs, so it holds the latest action started.
        /// </summary>
        public static SmDefine.ActionTask currentTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Built once on the first load of CallGridVouchers and reused by every handler and every
        /// reload, all of which dereference it.
        /// </summary>
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        /// <summary>
        /// Run fills M_NGAY_KY1 and M_ngay_ct0 from the same system variable M_NGAY_KY1; M_ngay_ks
        /// is not assigned in this class.
        /// </summary>
        public static DateTime M_ngay_ct0, M_ngay_ks, M_NGAY_KY1;
        #endregion

        //2.Function

        #region 2.1.Run

        /// <summary>
        /// Function start
        /// </summary>
        public override void Run()
        {
            // Namespace takes this class's namespace, here COSXLT.CODDNVL.
            Namespace = typeof(StartUp).Namespace;
            try
            {
                // def formloc here
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                // Unlike Convert.ToDateTime above, this direct cast throws InvalidCastException
                // unless the variable already holds a boxed DateTime; the catch below logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                //Get info of the current menu that had been click.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row for Menu_Id nothing is shown and Run simply returns.
                if (CommandInfo != null)
                {
                    //Goi Form FormLoc
                    _frmLoc = new FrmLoc();
                    // The title comes from column "bar" when M_LAN is "V" and from "bar2"
                    // otherwise, passed through Cat_Dau.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));
                    {
                        // ShowDialog blocks until the filter form is closed.
                        _frmLoc.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during start-up is logged through CatchMessage and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }
        #endregion

        #region 2.2.Functions

        /// <summary>
        /// Function CallGridVouchers
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// With isFirstLoad true it builds the command, the tables and the browse form and shows it
        /// modally; with false it only refreshes the data in the already open browse form.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, string mapx)
        {
            try
            {
                // Kept so that later reloads, from Ctrl+R and after a delete, pass the same code
                // back in.
                sMapx = mapx;
                //Tham so truyen danh sach cac cot vao form Browse
                string VBrowse = "", EBrowse = "";

                if (isFirstLoad)
                {

                    VBrowse = EBrowse = "";
                    string[] nBrowse = CommandInfo["store_proc"].ToString().Split('|');

                    #region Load Data from Command here
                    // The whole store_proc value is used as the procedure name, and this cmd
                    // object is kept in the static field for every later reload.
                    cmd = new System.Data.SqlClient.SqlCommand(CommandInfo["store_proc"].ToString());

                    cmd.CommandType = CommandType.StoredProcedure;
                    // Values arrive from the caller; for example nam 2024, ky 3 and mapx "A" are
                    // sent as @Nam, @ky and @Mapx.
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@Mapx", SqlDbType.VarChar).Value = mapx;

                    // The command is run once per table: the first call supplies table 0 and the
                    // second supplies table 1. Copy gives tables that belong to no DataSet, which
                    // is required before Tables.Add can put them in DataSourceReport.
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    DataTable dt1 = SysObj.ExcuteReader(cmd).Tables[1].Copy();

                    // The names tbMain and tbDetail are what the reload branch looks up with
                    // Contains and Remove.
                    dt.TableName = "tbMain";
                    dt1.TableName = "tbDetail";

                    #endregion

                    #region Create Relation and Add to Dataset
                    // Relations are cleared before the tables so no relation still points at a
                    // table being removed.
                    DataSourceReport.Relations.Clear();
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(dt);
                    DataSourceReport.Tables.Add(dt1);

                    //Create relation page all detail treeview
                    DataColumn _dtmParentColumn = dt.Columns["tag"];
                    DataColumn _dtmChildColumn = dt1.Columns["tag"];

                    //Create relation1
                    string dtmRelationName = "tag_Relation";
                    // The relation links tbMain.tag to tbDetail.tag. Passing false creates no
                    // constraints, so duplicate tags in tbMain or detail rows with no matching
                    // parent do not throw.
                    DataRelation dtmRelation = new DataRelation(dtmRelationName, _dtmParentColumn, _dtmChildColumn, false);
                    DataSourceReport.Relations.Add(dtmRelation);
                    #endregion

                    #region Show form Browse and Title
                    // The column is split on '|': "a|b" gives VBrowse "a" and EBrowse "b". When
                    // M_LAN is "E", EBrowse1 is read instead. A value without '|' makes index 1
                    // throw, and the catch below logs it.
                    string[] nVBrowse = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    if (StartupBase.M_LAN == "E")
                    {
                        nVBrowse = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    }

                    VBrowse = nVBrowse[0];
                    EBrowse = nVBrowse[1];

                    //Show form Browse
                    oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dt.DefaultView, dt1.DefaultView, VBrowse, EBrowse, "tag");
                    // Each key event of the browse form is routed to a handler below; Esc goes to
                    // an empty handler.
                    oBrowse.Esc += oBrowse_Esc;
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.F2 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F2(oBrowse_F2);
                    oBrowse.F3 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F8 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F8(oBrowse_F8);
                    //event tabstart grid detail
                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += new KeyEventHandler(oBrowseCt_PreviewKeyDown);
                    // The master grid is read-only, so every change goes through FrmCapNhat.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));
                    #endregion

                    #region Xoa button cua ToolBar
                    (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
                    #endregion

                    #region Tao ToolBarButton cua ToolBar
                    //Tao ToolBarButton Moi
                    ToolBarButton btnMoi = new ToolBarButton();
                    // The four added buttons show the shortcut they mirror as a tooltip: F4 new,
                    // F3 edit, F2 view, F8 delete.
                    btnMoi.Text = "Mới";
                    btnMoi.Name = "btnMoi";
                    btnMoi.ToolTip = "F4";
                    btnMoi.ImagePath = @"Images\AddNew.png";
                    btnMoi.BorderBrush = null;
                    btnMoi.Click += new RoutedEventHandler(btnMoi_Click);

                    //Tao ToolBarButton Sua
                    ToolBarButton btnSua = new ToolBarButton();
                    btnSua.Text = "Sửa";
                    btnSua.Name = "btnSua";
                    btnSua.ToolTip = "F3";
                    btnSua.ImagePath = @"Images\Edit.png";
                    btnSua.BorderBrush = null;
                    btnSua.Click += new RoutedEventHandler(btnSua_Click);

                    //Tao ToolBarButton Xem
                    ToolBarButton btnXem = new ToolBarButton();
                    btnXem.Text = "Xem";
                    btnXem.Name = "btnXem";
                    btnXem.ToolTip = "F2";
                    btnXem.ImagePath = @"Images\View.png";
                    btnXem.BorderBrush = null;
                    btnXem.Click += new RoutedEventHandler(btnXem_Click);

                    //Tao ToolBarButton Xoa
                    ToolBarButton btnXoa = new ToolBarButton();
                    btnXoa.Text = "Xóa";
                    btnXoa.Name = "btnXoa";
                    btnXoa.ToolTip = "F8";
                    btnXoa.ImagePath = @"Images\Delete.png";
                    btnXoa.BorderBrush = null;
                    btnXoa.Click += new RoutedEventHandler(btnXoa_Click);

                    // If the toolbar named tbReport is not found, the buttons are built but never
                    // shown; the keyboard shortcuts still work.
                    ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tbReport != null)
                    {
                        //Add
                        tbReport.Items.Add(btnMoi);
                        tbReport.Items.Add(btnSua);
                        tbReport.Items.Add(btnXem);
                        tbReport.Items.Add(btnXoa);
                    }
                    #endregion

                }
                else
                {
                    //Remove Relations and Tables
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    // The reload reruns the cmd kept from the first load, so it sends the
                    // parameter values set then. The Contains checks skip any relation or table
                    // that is missing, and the relation is removed before the tables for the same
                    // reason as on first load.
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    //Load DataTable
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbMain";

                    //Gan lai DataSource vao DataBrowse
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    // Both the grid's DataSource and the browse form's own ObrowseView get the new
                    // view, so they keep showing the same table.
                    oBrowse.ObrowseView = dt.DefaultView;

                    DataSourceReport.Tables.Add(dt);


                    //Load DataTable
                    DataTable dt1 = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    dt1.TableName = "tbDetail";

                    //Gan lai DataSource vao DataBrowse
                    oBrowse.frmBrw.oBrowseCt.DataSource = dt1.DefaultView;
                    //Gan lai Dataset ban dau
                    oBrowse.ObrowseViewCt = dt1.DefaultView;

                    // Tables go back in the same order as on first load, so Tables[0] is still
                    // tbMain, which V_Moi and V_Sua rely on.
                    DataSourceReport.Tables.Add(dt1);

                    //Tao lai relative
                    DataColumn _dtmParentColumn = dt.Columns["tag"];
                    DataColumn _dtmChildColumn = dt1.Columns["tag"];

                    //Create relation1
                    string dtmRelationName = "tag_Relation";
                    DataRelation dtmRelation = new DataRelation(dtmRelationName, _dtmParentColumn, _dtmChildColumn, false);
                    // The relation is rebuilt exactly as on first load, again without constraints.
                    DataSourceReport.Relations.Add(dtmRelation);


                }
                if (isFirstLoad)
                {
                    // Focus is queued at Background priority before ShowDialog; the dialog's
                    // message loop runs it once the window and grid are up.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));

                    oBrowse.frmBrw.LanguageID = "COSXLT.CODDNVL_2";
                    // ShowDialog blocks until the browse form closes. After that, the whole WPF
                    // application shuts down unless the current process name equals the literal
                    // checked below.
                    oBrowse.ShowDialog();

                    //Shutdown --Neu Dang Chay thi Ok. Neu ko --Stop
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                }
            }
            catch (Exception e)
            {
                // Errors from loading or building the form are logged, not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }
        #endregion

        #region ---Su kien ---

        /// <summary>
        /// F2 skips the ActiveRecord check that the View button makes; V_Xem opens nothing anyway
        /// unless the active record is a data row.
        /// </summary>
        private static void oBrowse_F2(object sender, EventArgs e)
        {
            V_Xem();
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            // The Edit, View and Delete buttons do nothing when no record is active; the New
            // button has no such check.
            if (oBrowse.ActiveRecord == null)
                return;
            V_Sua();
        }
        private static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Xem();
        }
        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }
        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Xoa();
        }

        #region 2.1.1.Functions V_Xem(),V_Sua(),V_Moi()

        /// <summary>
        /// </summary>
        public static void V_Moi()
        {
            //Neu la truong hop them moi thi = true
            isNew = true;

            // New entry opens the same FrmCapNhat as edit, prefilled from whatever row is active.
            currentTask = SmDefine.ActionTask.Add;
            DataRecord dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            #region ----Truyen thong tin cua ma chinh sua qua-----

            DataRecord linkTree = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);

            #region Truyen thong tin cua ma chinh sua qua
            string maSanPham1stPara = string.Empty;
            string maSanPham2ndPara = string.Empty;
            string smaMayPara = string.Empty;

            int index = 0;
            // Only a real data row, not a group or header record, supplies keys. For ma_px "PX01"
            // and ma_sp "SP1" the three values are "PX01_SP1", "PX01" and "SP1"; otherwise all
            // three stay empty.
            if (dataRecord != null && dataRecord.RecordType == RecordType.DataRecord)
            {
                //Lay vi tri ban dau cua AtiveRecord
                index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                maSanPham1stPara = dataRecord.Cells["ma_px"].Value.ToString() + '_' + dataRecord.Cells["ma_sp"].Value.ToString();
                maSanPham2ndPara = dataRecord.Cells["ma_px"].Value.ToString();
                smaMayPara = dataRecord.Cells["ma_sp"].Value.ToString();
            }
            #endregion

            #endregion

            // The arguments are the combined key, then ma_px, then ma_sp.
            FrmCapNhat form = new FrmCapNhat(maSanPham1stPara, maSanPham2ndPara, smaMayPara);
            //Xac dinh Title Truong Hop Them FormSua
            form.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : "Add"));
            form.FormInEditMode.IsEditMode = true;
            // Modal, so the repositioning below runs only after the form is closed.
            form.ShowDialog();
            #region ---- Gan lai vi tri ban dau cua ActiveRecord ---
            // After the dialog, tbMain's view is searched for the row whose ma_px and ma_sp match
            // the form's trimmed text boxes. If none matches, index stays 0 and the first record
            // is selected.
            index = 0;
            if (DataSourceReport.Tables[0].DefaultView.Count > 0)
            {
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (form.txtMaPx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_px"].ToString().Trim()) && form.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim()))
                    {
                        index = i;
                        break;
                    }
                }
                // Deferred to Background priority so the grid has processed any data change first;
                // the view position is used directly as an index into the grid's Records.
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                }));
            }
            #endregion
        }

        /// <summary>
        /// Function V_Sua
        /// </summary>
        public static void V_Sua()
        {
            //Sua hien tai
            isNew = false;

            currentTask = SmDefine.ActionTask.Edit;
            DataRecord dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;


            #region ----Truyen thong tin cua ma chinh sua qua-----
            DataRecord linkTree = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);

            string maSanPham1stPara = string.Empty;
            string maSanPham2ndPara = string.Empty;
            string smaMayPara = string.Empty;
            #region Truyen thong tin cua ma chinh sua qua
            // Unlike V_Moi, the form opens only when the active record is a data row, so an empty
            // grid or a header selection does nothing.
            if (dataRecord != null && dataRecord.RecordType == RecordType.DataRecord)
            {
                //Lay vi tri ban dau cua AtiveRecord
                int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                maSanPham1stPara = dataRecord.Cells["ma_px"].Value.ToString() + '_' + dataRecord.Cells["ma_sp"].Value.ToString();
                maSanPham2ndPara = dataRecord.Cells["ma_px"].Value.ToString();
                smaMayPara = dataRecord.Cells["ma_sp"].Value.ToString();

                FrmCapNhat form = new FrmCapNhat(maSanPham1stPara, maSanPham2ndPara, smaMayPara);
                // The title is a fixed string chosen by language, not taken from the command row.
                form.Title = StartupBase.M_LAN.Equals("V") ? "Sua NVL do dang cho sp ban dau" : "Edit";
                form.FormInEditMode.IsEditMode = true;
                form.ShowDialog();
                #region ---- Gan lai vi tri ban dau cua ActiveRecord ---
                // Same reselection as in V_Moi: the matching ma_px/ma_sp row, or the first record
                // when none matches.
                index = 0;
                if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                {
                    for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                    {
                        if (form.txtMaPx.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_px"].ToString().Trim()) && form.txtMaSp.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_sp"].ToString().Trim()))
                        {
                            index = i;
                            break;
                        }
                    }
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                    }));
                }
                #endregion
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Function V_Xem
        /// </summary>
        public static void V_Xem()
        {
            //---Truyen gia tri cho su kien Update
            isNew = false;
            currentTask = SmDefine.ActionTask.View;
            DataRecord dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            #region ----Truyen thong tin cua ma chinh sua qua-----
            DataRecord linkTree = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);

            string maSanPham1stPara = string.Empty;
            string maSanPham2ndPara = string.Empty;
            string smaMayPara = string.Empty;

            #region Truyen thong tin cua ma chinh sua qua
            if (dataRecord != null && dataRecord.RecordType == RecordType.DataRecord)
            {
                //Lay vi tri ban dau cua AtiveRecord
                int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

                maSanPham1stPara = dataRecord.Cells["ma_px"].Value.ToString() + '_' + dataRecord.Cells["ma_sp"].Value.ToString();
                maSanPham2ndPara = dataRecord.Cells["ma_px"].Value.ToString();
                smaMayPara = dataRecord.Cells["ma_sp"].Value.ToString();

                FrmCapNhat form = new FrmCapNhat(maSanPham1stPara, maSanPham2ndPara, smaMayPara);
                form.Title = StartupBase.M_LAN.Equals("V") ? "Xem NVL do dang cho sp ban dau" : "View";
                // Opened read-only, and nothing is reselected afterwards.
                form.FormInEditMode.IsEditMode = false;
                form.ShowDialog();
            }
            #endregion

            #endregion

        }

        /// <summary>
        /// Function V_Xoa
        /// </summary>
        public static void V_Xoa()
        {
            //Su kien Xoa
            currentTask = SmDefine.ActionTask.Delete;
            //Lay gia tri bien de so sanh
            string maSanPham = string.Empty;
            string maMay = string.Empty;

            DataRecord dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (dataRecord != null && dataRecord.RecordType == RecordType.DataRecord)
            {
                // The confirmation defaults to No; only an explicit Yes deletes.
                if (ExMessageBox.Show(2850, SysObj, "Có chắc chắn xóa không?", "Fast Accounting 11 .NET",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {


                    #region Delete in the table17 -- thay the bien
                    // maSanPham holds the row's ma_px and maMay holds its ma_sp; both are sent as
                    // char(16) parameters.
                    maSanPham = dataRecord.Cells["ma_px"].Value.ToString();
                    maMay = dataRecord.Cells["ma_sp"].Value.ToString();

                    System.Data.SqlClient.SqlCommand cmdDelete17 = new System.Data.SqlClient.SqlCommand();
                    // Rows for this ma_px/ma_sp pair are deleted from [cosxlt-cdvtsx] first, then
                    // from [cosxlt-cdvtsxph], each in its own command.
                    cmdDelete17.CommandText = "Delete [cosxlt-cdvtsx] Where ma_px = @Mapx and ma_sp = @Masp";
                    cmdDelete17.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = maSanPham;
                    cmdDelete17.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = maMay;
                    SysObj.ExcuteNonQuery(cmdDelete17);
                    #endregion

                    #region Delete in the table18  -- thay the bien

                    System.Data.SqlClient.SqlCommand cmdDelete18 = new System.Data.SqlClient.SqlCommand();
                    cmdDelete18.CommandText = "Delete [cosxlt-cdvtsxph] Where ma_px = @Mapx and ma_sp = @Masp";
                    cmdDelete18.Parameters.Add("@Mapx", SqlDbType.Char, 16).Value = maSanPham;
                    cmdDelete18.Parameters.Add("@Masp", SqlDbType.Char, 16).Value = maMay;
                    SysObj.ExcuteNonQuery(cmdDelete18);
                    #endregion

                    //INT = |ActiveRecord.Index giúp giữ focus trên tree tiếp tục|
                    int visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;

                    //Load lai du lieu
                    CallGridVouchers(false, nYear, nKy, sMapx);

                    //Dieu chinh lai FirstRow cua dt ghi loi sl == 2
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                       new Action(() =>
                       {
                           // If enough records remain, the one just above the deleted position is
                           // selected, clamped at 0. For example, deleting at visible index 3
                           // selects element 2, and deleting at 0 selects element 0. Otherwise the
                           // last record is selected, or none if the grid is empty.
                           if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                           {
                               oBrowse.frmBrw.oBrowse.ActiveRecord =
                                   oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                           }
                           else
                           {
                               oBrowse.frmBrw.oBrowse.ActiveRecord =
                                   oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                               //ch hiểu tại s, nhưng đã xác nhận lỗi msg, fix bằng cách tìm láy record cuối cùng khi ko tìm thấy record trước đó (sau khi xoá)
                               oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                   new Action(() =>
                                   {
                                       // A second deferred pass: if the chosen record is not
                                       // displayed (VisibleIndex -1), the last filtered record is
                                       // selected again.
                                       if (oBrowse.frmBrw.oBrowse.ActiveRecord != null
                                           && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                           oBrowse.frmBrw.oBrowse.ActiveRecord =
                                               oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                   }));
                           }
                       }));
                }
            }
        }
        #endregion

        #region Hiển thị shortcut ctrl+...

        /// <summary>
        /// Su kien search grid detail
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.F3 edits, F4 adds and F8 deletes from the detail grid. e.Handled is never set,
            // so the key keeps routing to other handlers.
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
            else
            {
            }
        }


        private static void oBrowse_F8(object sender, EventArgs e)
        {
            // No ActiveRecord check here; V_Xoa only acts on a data row.
            V_Xoa();
        }


        /// <summary>
        /// Su kien F3
        /// </summary>
        private static void oBrowse_F3(object sender, EventArgs e)
        {
            // V_Sua only opens the form when the active record is a data row.
            V_Sua();
        }

        /// <summary>
        /// Su kien key up
        /// </summary>
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            // New always opens the form, with empty keys when no data row is active.
            V_Moi();
        }
        #endregion

        /// <summary>
        /// nYear, nKy and sMapx are the values handed back to CallGridVouchers on Ctrl+R and after
        /// a delete.
        /// </summary>
        public static int nYear;
        public static int nKy;
        public static string sMapx;
        public static string sMaytcp;

        #endregion

        #region 3.Event

        #region  F2

        #endregion

        #region Esc
        /// <summary>
        /// Esc
        /// </summary>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {

        }
        #endregion

        #region CTRL_R
        /// <summary>
        /// Ctrl + R
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads the data into the open browse form without closing it, and the master grid's
            // active record is not reselected afterwards.
            CallGridVouchers(false, nYear, nKy, sMapx);
        }
        #endregion

        #endregion

        #endregion
    }
}
