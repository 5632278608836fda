/*
 * Drives a WPF voucher-entry window built on FormTrans. It shows one header row from
 * StartUpTrans.DsTrans.Tables[0] and that header's detail lines from Tables[1] by putting the same
 * stt_rec RowFilter on both DefaultViews, and the static iRow holds the index of the header being
 * shown. Toolbar handlers (V_Moi, V_Copy, V_Sua, V_Huy, V_Xoa, V_Nhan and the four move methods)
 * switch currActionTask and IsInEditMode, and they snapshot data into DsVitual so a cancel can
 * restore or remove it. Grid events fill each line from lookup results, recompute amounts with the
 * configured rounding and roll the totals into the header through Sum_ALL. Saving validates the
 * voucher, writes it through DataProvider, runs the server checks and then posts on a worker
 * thread; most handlers read DefaultView[0] of Tables[0], so they expect the header filter to
 * match exactly one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;

using LorlaNor;
using SmErrorLib;
using SmDefine;
using SmVoucherLib;
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using static JalroTra.Sql;
using LordeVik;
using Smdmdoc;
using InvtLib;
namespace INSOCTPND
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPND.xaml
    /// </summary>
    public partial class FrmINSOCTPND : FormTrans
    {

        #region Defines
        /// <summary>
        /// Index into Tables[0].Rows of the header on screen. It is static, so every instance of
        /// the window shares it, and every RowFilter built from Rows[iRow] depends on it being
        /// current.
        /// </summary>
        public static int iRow = 0;
        /// <summary>
        /// Holds the iRow that was in effect before V_Moi or OnCopy appended a row, so that
        /// cancelling the add or copy in V_Huy can return to that voucher.
        /// </summary>
        public static int OldiRow = 0;
        /// <summary>
        /// Holds ma_kho_i of the first visible detail line. It is refreshed when the window loads
        /// and each time FormMain_EditModeEnded runs.
        /// </summary>
        public string Old_ma_kho = string.Empty;
        #endregion

        #region Variables
        /// <summary>
        /// These binding objects are fetched by key from FormMain's resources in FormTrans_Loaded,
        /// so they stay null until the window has loaded; cbMa_nt_PreviewLostFocus checks
        /// Voucher_Ma_nt0 for null for that reason.
        /// </summary>
        private JalroTra.CodeValueBindingObject Voucher_Ma_nt0;
        private JalroTra.CodeValueBindingObject Voucher_Lan0;
        private JalroTra.CodeValueBindingObject Sd2Dvt;
        /// <summary>
        /// Static and bound one-way to FormTrans.IsEditModeProperty during load, so writing its
        /// Value switches the form's edit mode; nearly every grid and text handler returns early
        /// while Value is false.
        /// </summary>
        public static JalroTra.CodeValueBindingObject IsInEditMode;
        private JalroTra.CodeValueBindingObject IsCheckedSua_tien;
        private JalroTra.CodeValueBindingObject IsCheckedPn_gia_tb;

        /// <summary>
        /// Row cache for pasting. OnPrepairPasteValuesIn loads it with the dmvt rows for the pasted
        /// ma_vt codes, OnPastingLine looks codes up in it for each line, and
        /// OnCompletedPasteValuesIn clears it again.
        /// </summary>
        CodeChecker dsdm = new CodeChecker();
        
        /// <summary>
        /// Filled by StartUp.CheckData() during a save. V_Nhan reads column 0 of each row as an
        /// error code and column 1 as a grid record index.
        /// </summary>
        private DataSet dsCheckData;
        /// <summary>
        /// Snapshot taken when Add, Copy or Edit starts. For Add and Copy it is a full copy of
        /// DsTrans; for Edit it holds only the shown header and its lines. V_Huy cancels nothing
        /// while it is null.
        /// </summary>
        private DataSet DsVitual;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so a value assigned on the UI thread is not
        /// seen by the posting thread; the thread started in V_Nhan assigns it itself before
        /// calling Post.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        #endregion

        #region Khoi tao
        /// <summary>
        /// Khoi tao
        /// </summary>
        public FrmINSOCTPND()
        {
            // The four header controls only exist after InitializeComponent, so handing them to
            // the base-class slots C_QS, C_NgayHT, C_Ma_nt and C_So_ct has to come after that
            // call.
            InitializeComponent();
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_Ma_nt = cbMa_nt;
            C_So_ct = txtSo_ct;
        }

        /// <summary>
        /// Cleared when the customer picked in txtMa_kh brings a non-empty dia_chi into the header.
        /// txtDia_chi_GotFocus then sends Tab, so the cursor skips the address box.
        /// </summary>
        private bool txtDiaChiFocusable = true;

        /// <summary>
        /// Ho tro cac xu ly truoc khi nap man hinh
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception raised while loading is passed to ErrorLog.CatchMessage, and the rest
            // of the load is skipped.
            try
            {
                // The window opens in View, so ty_gia and date handlers that act only in Add, Edit
                // or Copy stay passive until a command starts.
                currActionTask = ActionTask.View;

                // With more than one header row the window starts on the last one (5 rows give
                // iRow 4); with zero or one row it uses index 0.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else iRow = 0;

                // Every binding object is resolved here before any statement below reads or writes
                // its Text or Value.
                IsInEditMode = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                Sd2Dvt = (JalroTra.CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                IsCheckedSua_tien = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedPn_gia_tb = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedPn_gia_tb");

                // Text keeps the raw option M_2DVT_CK, and Value is true only when that option is
                // exactly "1".
                Sd2Dvt.Text = Option.M_2DVT_CK; Sd2Dvt.Value = Option.M_2DVT_CK == "1";

                // A one-way binding on the "Value" path: the form's IsEditMode follows
                // IsInEditMode.Value, but a change made to the form property is not written back.
                System.Windows.Data.Binding isEditModeBinding = new System.Windows.Data.Binding("Value");
                isEditModeBinding.Source = IsInEditMode; isEditModeBinding.Mode = BindingMode.OneWay;
                SetBinding(FormTrans.IsEditModeProperty, isEditModeBinding);

                // Free code fields are set up on GrdCt for this voucher type before LoadData
                // assigns the grid its DataSource.
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                
                // LoadData and the currency-based layout run only when at least one header row
                // exists. The statements after this block read DefaultView[0] without that check,
                // so with no rows the index raises and the catch logs it.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    this.LoadData();
                    this.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    this.IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    this.IsCheckedPn_gia_tb.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1";
                }

                // Voucher_Lan0 is true for the language code "V"; the labels and names elsewhere
                // in the file switch on the same M_LAN test.
                Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // True when the voucher currency equals the base currency M_MA_NT0.
                // txtTy_gia_GotFocus uses this flag to skip the rate box.
                this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));

                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();

                this.SetFocusToolbar();

                //Check TON KHO DVT CHINH / DVT HAI
                if (Option.M_TON_KHO13 == "0")
                {
                    // Each stock column is looked up with Any before it is indexed, so a field
                    // layout that lacks the column is simply left alone.
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }


                // Worked cases: M_TON_KHO13 "0" hides both stock columns whatever the second
                // option is; "1" with M_TON_KHO13_2DVT "2" shows only ton13, widened to 80; "1"
                // with "3" shows both columns and relabels ton13 by language.
                if (!Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }

                if (Option.M_TON_KHO13 != "0" && !Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);
                }
                if (Option.M_TON_KHO13 != "0" && Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";
                }

                // Passing "2" means all lines are refreshed only when M_TON_KHO13 is "2"; see the
                // static UpdateTonKho for how the argument and the option combine.
                UpdateTonKho("2");


                // When App.IS_CAL_FROM_CL_KK is "1", the system state IS_CAL_FROM_CL_KK is set to
                // 2 at ApplicationIdle priority, which is after the load and any pending layout
                // work have finished. Xoa_vc tests the same App flag to close the window.
                if (App.IS_CAL_FROM_CL_KK == "1")
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        JalroTra.StartupBase.SysObj.SetState("IS_CAL_FROM_CL_KK", 2);
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
                    
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion

        #region LoadData,MoveRecord
        /// <summary>
        /// Hien thi du lieu trinh dien
        /// </summary>
        private void LoadData()
        {
            // The header filter is built from Rows[iRow], so iRow has to be set before LoadData is
            // called.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            #region Add theo nguyen tac khi load form sua phieu thi yeu cau chi load ct phieu dang xem, khi mo form input thi van load tat ca ds ct
            // When M_VIEW_CK is "1", base.Tables is not empty, TablePh has more than two rows and
            // no Editing_Stt_Rec is set, the detail filter "1=0" shows no lines at all. In every
            // other case the lines are filtered to the same stt_rec as the header.
            string M_VIEW_CK = JalroTra.Sys.Option["M_VIEW_CK"].ToString().Trim();
            if ((M_VIEW_CK == "1") && (base.Tables.Count > 0) && (base.TablePh.Rows.Count > 2) && (string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec)))
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "1=0";
            else
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            #endregion

            // stt_rec0 is read as a string elsewhere, so this sort is textual and matches numeric
            // order only while all the formatted sequence numbers have the same width.
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0 ASC";

            // The status combo is bound to tbStatus, and it is disabled below when that list has
            // exactly one entry.
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            //view master Tables[0]
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            // All three header panels share a single DefaultView, so later RowFilter changes move
            // them together without setting DataContext again.
            GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

            //view detail
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

            // With only one status available there is nothing to choose, so the combo is locked.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1) txtStatus.IsEnabled = false;

        }


        #region MoveRecords
        /// <summary>
        /// Chuttyeenr tới chứng từ đầu tiên
        /// </summary>
        private void V_Dau()
        {
            // The first voucher is index 1 when at least two rows exist and index 0 otherwise.
            // V_Truoc stops at 1 and V_Xem leaves row 0 out, so row 0 is reached only when it is
            // the sole row.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;
            // Both filters use the same key, so the header panels and the grid switch to the new
            // voucher together.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            // The currency flag is read again after the filter changes, because DefaultView[0] is
            // now the newly shown header.
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            // Stock figures for every line are recalculated only when M_TON_KHO13 is "2".
            UpdateTonKho("2");
        }
        /// <summary>
        /// Chuyển tới chứng từ phía trước
        /// </summary>
        private void V_Truoc()
        {
            // Moving back stops at index 1, so index 0 is not reached from this command.
            if (iRow > 1)
            {
                iRow--;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
                UpdateTonKho("2");
            }
        }

        /// <summary>
        /// Chuyển tới chứng từ phía sau
        /// </summary>
        private void V_Sau()
        {
            // Moving forward stops at the last index, Rows.Count - 1.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
                UpdateTonKho("2");
            }
        }

        /// <summary>
        /// Chuyển tới chứng từ cuối cùng
        /// </summary>
        private void V_Cuoi()
        {
            // Jumps to the last row in table order; V_Moi and OnCopy append there, so after an add
            // this is the newest voucher.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            UpdateTonKho("2");
        }
        #endregion
        #endregion

        #region Cac command
        /// <summary>
        /// Moi
        /// </summary>
        private void V_Moi()
        {
            try
            {
                // NewTrans supplies the key for the new voucher. When it returns empty,
                // currActionTask is still set to Add but nothing else changes.
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, Option.M_WS_ID);
                currActionTask = ActionTask.Add;
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // The focus request is queued at Background priority so it runs after the new
                    // header row has been bound to the panels.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                    {
                        txtMa_gd.IsFocus = true;
                    }));
                    // The full copy is taken before the new row is added. V_Huy needs DsVitual to
                    // be non-null before it will undo an add.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                    r["stt_rec"] = stt_rec;
                    r["ma_ct"] = StartUpTrans.Ma_ct;
                    // The date typed in txtNgay_ct is kept when CheckValidNgayKs accepts it;
                    // otherwise the new voucher gets today's date.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                        r["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else
                        r["ngay_ct"] = DateTime.Now.Date;
                    // A new voucher starts with the status held in DmctInfo["ma_post"].
                    r["status"] = StartUpTrans.DmctInfo["ma_post"];
                    r["sua_tien"] = 0;
                    // When only one row exists, the defaults come from StartUp.M_ma_gd and
                    // DmctInfo. Otherwise ma_gd and ma_nt are taken from the header at iRow, and
                    // that header's ma_qs is passed to GetDMQS as an extra argument.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        r["ma_gd"] = StartUp.M_ma_gd;
                        r["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), JalroTra.Sys.User.M_User_Id);
                    }
                    else
                    {
                        r["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_gd"];
                        r["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), JalroTra.Sys.User.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    // In the base currency both rates are set to 1. For any other currency only
                    // ty_giaf is looked up with GetRates for the voucher date, and ty_gia is left
                    // as the new row holds it.
                    if (r["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                    {
                        r["ty_gia"] = 1;
                        r["ty_giaf"] = 1;
                    }
                    else
                        r["ty_giaf"] = StartUp.GetRates(r["ma_nt"].ToString().Trim(), Convert.ToDateTime(r["ngay_ct"]).Date);
                    r["t_tien"] = 0;
                    r["t_tien_nt"] = 0;
                    r["t_so_luong"] = 0;
                    r["is_qlinso"] = 1;
                    // AcceptChanges right after the add leaves the new header in the Unchanged
                    // state.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(r);
                    //update table view lot rule
                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                    // The filters point at the new key before NewRowCt runs, because NewRowCt
                    // reads stt_rec from DefaultView[0] to attach the first line.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    // The flag is read from the new row, so it shows whatever pn_gia_tb the new
                    // row holds.
                    this.IsCheckedPn_gia_tb.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1";
                    // Adds the first blank line. It takes its warehouse and ma_nx_i from grid
                    // record 0 if the grid still has records, or empty strings otherwise.
                    this.NewRowCt();
                    // The filters are applied again after the line has been added, so the grid
                    // shows the new voucher's first line.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    txtngay_lct.Text = "";
                    // iRow moves to the appended row, and the previous position is kept in OldiRow
                    // so a cancel can go back.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;
                    // sua_tien is reset to 0 on the visible row as well, so a later V_Nhan runs
                    // CanBangTien when the rate is non-zero.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 0;
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }


        /// <summary>
        /// Copy
        /// </summary>
        private void V_Copy()
        {
            // Nothing is copied when the shown header has an empty stt_rec.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // The copy dialog provides the new date through the static FrmINSOCTPNDCopy.ngay_ct.
            // OnCopy runs only when ShowDialog returns true; false or null cancels the copy.
            FrmINSOCTPNDCopy f = new FrmINSOCTPNDCopy();
            bool? windowResult = f.ShowDialog();
            if (!(windowResult == true)) return; OnCopy();
        }

        /// <summary>
        /// Copy Action
        /// </summary>
        private void OnCopy()
        {
            // As in V_Moi, Copy is recorded before the key request, so an empty key leaves
            // currActionTask as Copy and makes no other change.
            currActionTask = ActionTask.Copy;
            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, Option.M_WS_ID);
            if (string.IsNullOrEmpty(stt_rec)) return;
            DsVitual = StartUpTrans.DsTrans.Copy();

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                txtMa_gd.IsFocus = true;
            }));

            //master table
            DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
            // The new header starts from every column of the source header at iRow, and the
            // statements below then replace the key, date, numbering, attachments and totals.
            r.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            r["stt_rec"] = stt_rec;
            r["ngay_ct"] = FrmINSOCTPNDCopy.ngay_ct;
            // A quyen is chosen for the copy's date, with the source's ma_qs passed as a hint. A
            // new so_ct is generated only when a quyen comes back; otherwise so_ct is left blank
            // and V_Nhan asks for it.
            r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), JalroTra.Sys.User.M_User_Id, r["ma_qs"].ToString().Trim());
            if (r["ma_qs"].ToString().Trim() != "")
                r["so_ct"] = GetNewSoct(StartupBase.SysObj, r["ma_qs"].ToString());
            else
                r["so_ct"] = "";
            // so_cttmp remembers the generated number. txtMa_qs_PreviewLostFocus goes back to it
            // if so_ct is cleared while ma_qs still equals ma_qstmp, which was copied over from
            // the source.
            r["so_cttmp"] = r["so_ct"];
            // The copy starts with no attachments and zero totals; V_Nhan recomputes the totals
            // through Sum_ALL when it saves.
            r["doc_ids"] = "";
            r["doc_files"] = "";
            r["is_qlinso"] = 1;
            r["t_tien_nt"] = 0;
            r["t_tien"] = 0;
            StartUpTrans.DsTrans.Tables[0].Rows.Add(r);
            //detail table
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // The header filter still matches the source voucher here, because the new row has
                // another key, so DefaultView[0] gives the source's stt_rec. Select runs on the
                // whole table, not on the view.
                DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                foreach (DataRow d in rows)
                {
                    // The account from check_tk is applied only when non-empty. It is written
                    // after the ItemArray copy, to the new line only.
                    String tk_vt = check_tk(d["ma_kho_i"].ToString().Trim(), d["ma_vt"].ToString().Trim());
                    DataRow r1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    r1.ItemArray = d.ItemArray;
                    if (tk_vt.Trim() != string.Empty) r1["tk_vt"] = tk_vt;
                    r1["stt_rec"] = stt_rec;
                    // Prices and amounts are zeroed on each copied line, while quantities,
                    // warehouses and accounts are carried over.
                    r1["gia"] = 0;
                    r1["gia_nt"] = 0;
                    r1["tien_nt"] = 0;
                    r1["tien"] = 0;
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(r1);
                }
            }
            // Same bookkeeping as V_Moi: the old position goes to OldiRow, and iRow and both
            // filters move to the appended voucher.
            OldiRow = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            // The no-argument overload passes "1", so stock is refreshed when M_TON_KHO13 is "1"
            // or "2".
            this.UpdateTonKho();
            IsInEditMode.Value = true;
            this.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// Sua
        /// </summary>
        private void V_Sua()
        {
            // Editing needs at least one header row; with none, message 420 is shown and nothing
            // else happens.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(420, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
            else
            {
                // The voucher's date must pass CheckValidNgayKs, or the edit is refused with
                // message 425.
                if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(425, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    txtMa_gd.IsFocus = true;
                }));
                currActionTask = ActionTask.Edit;

                // The check box flag is taken from the stored pn_gia_tb before edit mode opens.
                IsCheckedPn_gia_tb.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1";
                this.UpdateTonKho();
                // For Edit the snapshot is two new tables holding only the visible header and its
                // lines. V_Huy's Edit branch depends on this shape, reading the header from
                // DsVitual.Tables[0].Rows[0].
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                IsInEditMode.Value = true;

                // The currency flag is refreshed so that the rate box's read-only and skip
                // behaviour fits the voucher being edited.
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            }
        }

        /// <summary>
        /// Huy
        /// </summary>
        private void V_Huy()
        {
            // Edit mode is switched off first, even when there is nothing to restore below.
            IsInEditMode.Value = false;
            // Without a snapshot, or with no header rows, a cancel only leaves edit mode.
            if ((DsVitual != null) && (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0))
            {
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        currActionTask = ActionTask.View;
                        // The key of the edited voucher is saved before the filters are moved away
                        // from it.
                        string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The views are first pointed at Rows[0], so the rows removed next are not
                        // the ones currently on display.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            // Every detail row with this key is removed from the table, including
                            // lines added during the edit, before the snapshot lines are merged
                            // back in.
                            DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow d in rows)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(d);
                            }
                        }
                        // The edited header at iRow is replaced by a fresh row carrying the
                        // snapshot's values. It is inserted at the same index, so iRow still
                        // points at this voucher.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                        r.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        // Merging the snapshot table puts back exactly the lines that existed when
                        // the edit started.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        string docs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                        // Dmdoc.Clean receives the key together with the doc_ids of the restored
                        // header.
                        Smdmdoc.Dmdoc.Clean(stt_rec, docs);
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // A cancelled add or copy is handled by Xoa_vc with 0, while V_Xoa passes
                        // 1.
                        Xoa_vc(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            // Goes back to the voucher that was shown before the add or copy,
                            // through StartUp.DataFilter on its key.
                            iRow = OldiRow;
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Xoa
        /// </summary>
        private void V_Xoa()
        {
            // Nothing is deleted when the shown header has an empty key.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // The log entry is written before Xoa_vc runs, while the header row can still be read.
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }

        /// <summary>
        /// luu_tbl_xoa is passed unchanged to StartUp.DeleteVoucher: V_Xoa passes 1 and V_Huy
        /// passes 0.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            currActionTask = ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // UpdateTkSd13(1, 0) runs while the voucher's rows are still loaded, before the
                // delete is sent.
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                // The views are moved to Rows[0] before RemoveAt(iRow), so neither filter is left
                // on the row being removed.
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                // The voucher's lines are found with Select on the whole table, so removing them
                // does not depend on the current view filter.
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow d in rows) StartUpTrans.DsTrans.Tables[1].Rows.Remove(d);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // When the deleted row was the last one, the position steps back one: with 4
                    // rows and iRow 3, 3 rows remain and iRow becomes 2. Otherwise the next
                    // voucher moves up into the same index.
                    iRow = (iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }

                // With App.IS_CAL_FROM_CL_KK "1" the window can close here, returning before
                // currActionTask is reset.
                if (App.IS_CAL_FROM_CL_KK == "1")
                {
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0 || StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() == "")
                    {
                        this.Close();
                        return;
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
            // Reached after the catch as well, so currActionTask returns to None even when the
            // delete failed partway.
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Tim
        /// </summary>
        private void V_Tim()
        {
            try
            {
                // FrmTim is modal and is given the filter id and table list. After it closes, the
                // stock figures are refreshed for whatever it filtered to.
                currActionTask = ActionTask.View;
                FrmTim f = new FrmTim(StartUpTrans.filterId, StartUp.tableList);
                f.ShowDialog();
                UpdateTonKho("2");
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Xem
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            string tableList = "", filterId = "";
            // The browse command is chosen by language, and its text is split on '|': the first
            // part is the table list and the second the filter id.
            string[] commands = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|') : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|');
            tableList = commands[0];
            filterId = commands[1];
            // The browse list is built from a copy without row 0, so its indexes are one lower
            // than Tables[0] indexes.
            DataTable dataSource = StartUpTrans.DsTrans.Tables[0].Copy(); dataSource.Rows.RemoveAt(0);
            FormView f;
            f = new FormView(StartupBase.SysObj, dataSource.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView,
                        tableList, filterId, "stt_rec");

            // The browse window sums t_tien_nt and t_tien over the listed vouchers.
            f.ListFieldSum = "t_tien_nt;t_tien";
            f.frmBrw.Title = StartUpTrans.M_LAN.Equals("V") ? SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());
            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, f.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            f.frmBrw.LanguageID = "INSOCTPND_5";
            f.ShowDialog();
            // When the browse window closes with an active record, that voucher is shown; closing
            // with none leaves the current voucher.
            if (f.DataGrid.ActiveRecord != null)
            {
                DataRecord r = f.DataGrid.ActiveRecord as DataRecord;
                DataRowView row = r.DataItem as DataRowView;
                int iRowTmp = r.DataItemIndex;
                if (iRowTmp >= 0)
                {
                    string strrows0 = row["stt_rec"].ToString();
                    // The +1 restores the row 0 that was removed from the list: picking the first
                    // listed voucher gives DataItemIndex 0 and iRow 1.
                    iRow = iRowTmp + 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + strrows0 + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + strrows0 + "'";
                    UpdateTonKho("2");
                }
            }
        }

        /// <summary>
        /// in
        /// </summary>
        private void V_In()
        {
            // Printing is handled entirely by the modal FrmIn.
            FrmIn f = new FrmIn();
            f.ShowDialog();
        }
        #endregion

        #region Nhan
        /// <summary>
        /// Ghi du lieu
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // rwCt is the visible header. The header checks and later reads such as the rate
                // go through this row or DefaultView[0].
                DataRowView rwCt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // e is the error flag; once it is true, every later stage of the save is skipped.
                bool e = false;
                // A sequence save skips the interactive checks, the totals, line validation and
                // CanBangTien, and it keeps the status and so_ct values as they are.
                if (!IsSequenceSave)
                {
                    // Committing the grid edit first puts a half-typed cell value into its data
                    // row before it is validated.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // When focus is in an auto-complete box, its parent's CheckLostFocus runs, and
                    // a false result stops the save silently.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete x;
                        x = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (x.ParentControl != null)
                            if (!x.ParentControl.CheckLostFocus()) return;
                    }

                    // Header checks in order: ma_kh, empty date, date outside
                    // M_NGAY_BAT_DAU..M_NGAY_KET_THUC (only when a start date is set), ma_qs,
                    // so_ct. The first failure shows its message and focuses the field.
                    if (string.IsNullOrEmpty(rwCt["ma_kh"].ToString()))
                    {
                        ExMessageBox.Show(430, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_kh.IsFocus = true;
                        e = true;
                    }
                    else if (String.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                    {
                        ExMessageBox.Show(435, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNgay_ct.Focus();
                        e = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU.HasValue && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                        || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        e = true;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(rwCt["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        e = true;
                        txtMa_qs.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(rwCt["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(440, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct.Focus();
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                        e = true;
                    }
                }
                if (!e)
                {
                    if (!IsSequenceSave)
                    {
                        // Totals are recomputed before the lines are checked, so the header
                        // amounts reflect the committed grid values.
                        Sum_ALL();
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            // Each grid record is checked for ma_vt, ma_kho_i, tk_vt and ma_nx_i,
                            // then for zero quantity when gia_ton is 3, then for zero quantity
                            // when loai_vt is "51" with ma_gd "4". The first failure activates
                            // that cell and returns.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                DataRecord rec = ((DataPresenterBase)GrdCt).Records[i] as DataRecord;
                                DataRowView rwPTgNT = rec.DataItem as DataRowView;
                                if (string.IsNullOrEmpty(rwPTgNT["ma_vt"].ToString()))
                                {
                                    ExMessageBox.Show(455, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["ma_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(rwPTgNT["ma_kho_i"].ToString()))
                                {
                                    ExMessageBox.Show(460, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["ma_kho_i"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(rwPTgNT["tk_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(465, "Chưa vào tk nợ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["tk_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(rwPTgNT["ma_nx_i"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(470, "Chưa vào tk có!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["ma_nx_i"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (rwPTgNT["gia_ton"] != DBNull.Value && int.Parse(rwPTgNT["gia_ton"].ToString()) == 3)
                                {
                                    if (decimal.Parse(rwPTgNT["so_luong"].ToString()) == 0)
                                    {
                                        ExMessageBox.Show(475, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["so_luong"];
                                        // The focus is queued so it comes after the message box
                                        // and the ActiveCell change.
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => GrdCt.Focus()));
                                        return;
                                    }
                                }
                                if (rwPTgNT["loai_vt"].ToString().Equals("51") && txtMa_gd.Text.Trim().Equals("4"))
                                {
                                    if (decimal.Parse(rwPTgNT["so_luong"].ToString()) == 0)
                                    {
                                        ExMessageBox.Show(476, "Chưa có số lượng nhập kho!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        // Here both the cell activation and the focus are queued,
                                        // so they run after the message box has closed.
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                        {
                                            ((DataPresenterBase)GrdCt).ActiveCell = rec.Cells["so_luong"];
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // A voucher with no lines cannot be saved: message 490 is shown and e
                            // is set.
                            ExMessageBox.Show(490, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                            GrdCt.Focus();
                            e = true;
                        }
                    }
                    if (!e)
                    {
                        if (!IsSequenceSave)
                        {
                            // Every line takes the header's ngay_ct and so_ct and the current
                            // voucher type, so the detail rows match the header.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_ct"] = StartUpTrans.Ma_ct;
                            }

                            // CanBangTien runs only when the amounts were not edited by hand
                            // (sua_tien not "1") and the rate is non-zero.
                            decimal ty_gia = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"]);
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1" && ty_gia != 0)
                                CanBangTien();
                        }
                        DataTable dtCt, dtPTgNT;
                        // The header is written from a one-row clone, so the changes made for
                        // writing do not touch the row on screen.
                        dtCt = StartUpTrans.DsTrans.Tables[0].Clone();
                        dtCt.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        //ghi deactive vào phh
                        if (!IsSequenceSave) dtCt.Rows[0]["status"] = 0;

                        // The header goes to the table named in DmctInfo["m_phdbf"], keyed on
                        // stt_rec. A failure shows message 495 and leaves the voucher in edit
                        // mode.
                        if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtCt, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(495, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        dtPTgNT = StartUpTrans.DsTrans.Tables[1].Clone();

                        // Except in a sequence save, each visible line takes so_ct from txtSo_ct,
                        // and the lines are copied into a clone for UpdateCtTable.
                        foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (!IsSequenceSave) r.Row["so_ct"] = txtSo_ct.Text;
                            dtPTgNT.Rows.Add(r.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtPTgNT, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(495, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // When a table named m_phdbf (trimmed) with "Ex" appended exists, the
                        // header row is also written there by key.
                        string expandTbl = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                        if (Schema.IsExist(expandTbl))
                        {
                            if (!DataProvider.UpdateCtTable(expandTbl, dtCt, dtCt.DefaultView[0]["stt_rec"].ToString()))
                            {
                                ExMessageBox.Show(495, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                        // These server checks run after the writes above. When one sets e, posting
                        // and leaving edit mode are skipped, so the user corrects the voucher and
                        // saves again.
                        if (!IsSequenceSave)
                        {
                            if (!e)
                            {
                                dsCheckData = StartUp.CheckData();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    foreach (DataRowView dr in dsCheckData.Tables[0].DefaultView)
                                    {
                                        // Only the first failing check is reported; the loop stops
                                        // once e is true.
                                        if (e) break;
                                        string loi = dr[0].ToString();
                                        switch (loi)
                                        {
                                            // Duplicate number: with M_trung_so "1" the user is
                                            // asked, and No is the default and keeps editing; "2"
                                            // refuses the save; any other value accepts the
                                            // voucher.
                                            case "PH01":
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(500, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, this.txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?"
                                                        , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        e = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(505, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    e = true;
                                                }
                                                break;
                                            case "PH0SD001":
                                                int rowIndex = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(31001, "Mã khách hàng không có trong dmkh hoặc mã khách hàng không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                e = true;
                                                txtMa_kh.IsFocus = true;
                                                break;
                                            // For the CT codes, dr[1] is used as an index into
                                            // GrdCt.Records to activate the faulty account cell
                                            // (tk_vt for CT01 and CT03, ma_nx_i for CT02 and
                                            // CT04).
                                            case "CT01":
                                                int rowIndex1 = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(510, "Tk nợ là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                e = true;
                                                ((DataPresenterBase)GrdCt).ActiveCell = (((DataPresenterBase)GrdCt).Records[rowIndex1] as DataRecord).Cells["tk_vt"];
                                                GrdCt.Focus();
                                                break;
                                            case "CT02":
                                                int rowIndex2 = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(515, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                e = true;
                                                ((DataPresenterBase)GrdCt).ActiveCell = (((DataPresenterBase)GrdCt).Records[rowIndex2] as DataRecord).Cells["ma_nx_i"];
                                                GrdCt.Focus();
                                                break;
                                            case "CT03":
                                                int rowIndex3 = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(1510, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                e = true;
                                                ((DataPresenterBase)GrdCt).ActiveCell = (((DataPresenterBase)GrdCt).Records[rowIndex3] as DataRecord).Cells["tk_vt"];
                                                GrdCt.Focus();
                                                break;
                                            case "CT04":
                                                int rowIndex4 = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(1515, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                e = true;
                                                ((DataPresenterBase)GrdCt).ActiveCell = (((DataPresenterBase)GrdCt).Records[rowIndex4] as DataRecord).Cells["ma_nx_i"];
                                                GrdCt.Focus();
                                                break;
                                            default:
                                                break;
                                        }
                                        dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                    }
                                }
                            }
                        }
                        // The key comes from the first visible line; a normal save has already
                        // required at least one line.
                        string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        if (!e)
                        {
                            // Posting runs on a new thread so the window stays responsive. The
                            // delegate sets the ThreadStatic postStt_rec on that thread before
                            // calling Post.
                            ThreadStart job = new ThreadStart(delegate
                            {
                                postStt_rec = stt_rec;
                                Post();
                                // After posting, the stock refresh is sent back to the UI thread
                                // and runs only if the voucher on screen still has the saved key,
                                // in case the user has moved on.
                                if (!IsSequenceSave)
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                                    {
                                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(stt_rec))
                                            UpdateTonKho("2");
                                    }));
                            });
                            new Thread(job).Start();

                            // The log entry is written as soon as the thread starts, without
                            // waiting for posting to finish.
                            WritePhLog(currActionTask, "V_Nhan");

                            if (!IsSequenceSave)
                            {
                                
                                // When GetiRow reports a position for the saved key that differs
                                // from iRow, the header is moved there. Example: with iRow 5 and
                                // oldRow 2, a copy is inserted at 2, the original moves to 6 and
                                // is removed, and iRow becomes 2.
                                int oldRow = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                if (iRow != oldRow)
                                {
                                    DataRow rOlder = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                    DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                                    r.ItemArray = rOlder.ItemArray;
                                    // When iRow is smaller than oldRow, the copy goes in at oldRow
                                    // + 1, because removing the original afterwards shifts it down
                                    // to oldRow; with iRow 1 and oldRow 3 it lands at 4 and ends
                                    // at 3.
                                    if (iRow > oldRow) StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r, oldRow);
                                    else StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r, oldRow + 1);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    StartUpTrans.DsTrans.Tables[0].Rows.Remove(rOlder);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    iRow = oldRow;
                                }
                                // Only a normal save returns the window to View; a sequence save
                                // leaves the mode unchanged.
                                currActionTask = ActionTask.View;
                                IsInEditMode.Value = false;
                                
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion

        #region Post
        /// <summary>
        /// Called on the worker thread from V_Nhan, so it reads the key from the ThreadStatic field
        /// set on that thread.
        /// </summary>
        private void Post()
        {
            //Ghi nhan lich su
            VoucherAction.Posting();
            // The procedure name is Post_store[2] when that array has at least three entries;
            // otherwise the default procedure is used. The key is passed as the VarChar parameter
            // @stt_rec.
            string sqlQuery = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sqlQuery = string.Format(sqlQuery, StartUpTrans.Post_store[2]);
            else
                sqlQuery = string.Format(sqlQuery, "[INCTPND-Post]");

            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlQuery);
            // Uses the voucher key captured on the UI thread when the save started.
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = postStt_rec;
            Sql.ExcuteNonQuery(cmd);
            // VoucherAction.Posted follows the execution, so it is not reached if ExcuteNonQuery
            // throws.
            VoucherAction.Posted();
        }
        #endregion

        #region Thay doi layout cua XamDataGrid va TextBox
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            // Nothing is refreshed when no header is visible.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0) return;
            // After edit mode ends, the rate box's read-only state and the currency flag are set
            // again from the stored ma_nt.
            this.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
            }
        }
        #endregion

        #region Xu ly TextBox Load/Lost Focus
        /// <summary>
        /// Returns the added line, or null after logging an error; the callers here ignore the
        /// returned value.
        /// </summary>
        private DataRow NewRowCt()
        {
            DataRow R;
            try
            {
                R = StartUpTrans.DsTrans.Tables[1].NewRow();
                // The line takes the key of the visible header, so the header filter must already
                // point at the target voucher.
                R["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int i = 0; int max = 0;
                // With records on screen, the next sequence number is the textual maximum of
                // stt_rec0 for this key plus one, and warehouse and ma_nx_i come from grid record
                // 0. Example: "001" and "002" give max 2, so the new number is 3.
                if (this.GrdCt.Records.Count > 0)
                {
                    var stt_rec0 = (from myRow in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                    where myRow.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                    select myRow.Field<string>("stt_rec0")).Max();
                    // If the maximum cannot be parsed, max stays 0 and the new line is numbered 1.
                    if (stt_rec0 != null) Int32.TryParse(stt_rec0.ToString(), out max); R["ma_kho_i"] = (((DataPresenterBase)GrdCt).Records[0] as DataRecord).Cells["ma_kho_i"].Value;
                    R["ma_nx_i"] = (((DataPresenterBase)GrdCt).Records[0] as DataRecord).Cells["ma_nx_i"].Value;
                }
                else
                {
                    R["ma_kho_i"] = "";
                    R["ma_nx_i"] = "";
                }
                // LoadDmfixDmkho is given the new row and the warehouse column name before the row
                // is added.
                LoadDmfixDmkho(R, "ma_kho_i");

                i = max;
                i++;
                // The number is formatted with the system variable M_FORMAT_stt_rec0, so its width
                // follows that setting.
                R["stt_rec0"] = String.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i);
                R["ma_ct"] = StartUpTrans.Ma_ct;
                // The line date is today when txtNgay_ct has no value; otherwise it is the date
                // part of the header date.
                R["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                R["so_luong"] = 0;
                R["gia_nt"] = 0;
                R["tien_nt"] = 0;
                R["tien"] = 0;
                R["gia"] = 0;
                R["ton13"] = 0; R["ton13_dvt_hai"] = 0;
                // Free code fields are carried from the current lines into the new row before it
                // is added to the table.
                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, R, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(R);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); return null; }
            return R;
        }

        #region ma_kh Event
        /// <summary>
        /// Xu ly su kien khi go lost focus textbox txtMa_kh
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only in edit mode, and only when the lookup found a customer; otherwise the names
            // and address are left as they are.
            if (IsInEditMode.Value)
            {
                if (txtMa_kh.RowResult == null) return;
                DataRowView rowCt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string ten_kh = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                string ten_kh2 = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
                // Both names are stored on the header, and the label shows the one for the current
                // language.
                tblTen_kh.Text = StartUpTrans.M_LAN.Equals("V") ? ten_kh : ten_kh2;
                rowCt["ten_kh"] = (ten_kh);
                rowCt["ten_kh2"] = (ten_kh2);
                // With M_ong_ba "0", txtOng_ba is overwritten with doi_tac every time; with any
                // other value it is filled only while empty.
                if (StartUpTrans.M_ong_ba == "0")
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                // A customer with a stored address fills dia_chi and makes the address box skip
                // itself; without one, the box can be typed into.
                if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                    txtDiaChiFocusable = true;
                else
                {
                    rowCt["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                    txtDiaChiFocusable = false;
                }
            }
        }
        #endregion

        #region dia_chi
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sending Tab passes focus to the next control, so the user cannot edit an address
            // that came from the customer.
            if (!txtDiaChiFocusable)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }
        #endregion

        #region ngay_ct Event
        /// <summary>
        /// Xu ly su kien khi go lost focus textbox txtNgay_ct
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // A cleared date is replaced with the current time rather than left empty.
            if (this.txtNgay_ct.Value == DBNull.Value)
            {
                txtNgay_ct.Value = DateTime.Now;
            }
            // Acts only once focus has really left the date control, and only in Add, Edit or
            // Copy.
            if (!txtNgay_ct.IsFocusWithin)
                if (((currActionTask == ActionTask.Add) || (currActionTask == ActionTask.Edit)) || (currActionTask == ActionTask.Copy))
                {
                    // With M_ngay_lct "0", the second date follows the header date every time it
                    // changes.
                    if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                        txtngay_lct.Value = txtNgay_ct.Value;
                }
        }

        /// <summary>
        /// Xu ly su kien khi get focus textbox txtngay_lct
        /// </summary>
        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            // With M_ngay_lct "0" the second date is overwritten on focus; otherwise it is filled
            // from the header date only while empty.
            if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
            {
                txtngay_lct.Value = txtNgay_ct.Value;
            }
            else
            {
                if (String.IsNullOrEmpty(txtngay_lct.Text.ToString()))
                {
                    txtngay_lct.Value = txtNgay_ct.Value;
                }
            }
        }

        /// <summary>
        /// Xu ly su kien khi go lost focus textbox txtngay_lct
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
            {
                if (currActionTask == ActionTask.Copy || currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit)
                {
                    // Only the date parts are compared. A mismatch shows message 525 but keeps the
                    // value.
                    DateTime date = txtNgay_ct.dValue; date = date.Date;
                    if (!date.Equals(txtngay_lct.dValue.Date)) ExMessageBox.Show(525, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        #endregion

        #region so_ct event
        /// <summary>
        /// Xu ly su kien khi go lost focus textbox txtMa_qs
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs only in edit mode and only when a quyen is set on the header.
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    // With so_ct empty, a new number is fetched when so_cttmp is empty or the
                    // quyen differs from ma_qstmp; otherwise the remembered so_cttmp is put back.
                    // Either way both remembered columns end up matching the number shown.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) ||
                                    !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else
                            txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                    }
                    // When CheckValidSoct returns true for this quyen, number and voucher key, a
                    // new number replaces the text and the remembered columns are updated.
                    if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                    }
                }
        }

        /// <summary>
        /// Xu ly su kien khi get focus textbox txtSo_ct
        /// </summary>
        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            DataTable dt = null;
            // MaxLength comes from the length of the so_ct column of v_PH71 and is read again on
            // every focus.
            dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "v_PH71");
            txtSo_ct.MaxLength = ListFunc.GetLengthColumn(dt, "so_ct");
        }
        #endregion

        #region cbMa_nt event

        /// <summary>
        /// Xu ly su kien khi go lost focus textbox cbMa_nt
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The handler can fire before load has resolved the binding objects; it does nothing
            // in that case.
            if (Voucher_Ma_nt0 == null) return;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            // With a lookup result, loai_tg is copied. The base currency sets the rate to 1 in
            // both the box and the row; any other currency puts the GetRates value for the header
            // date into the box only.
            if (cbMa_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
            }
            // Recalculation runs even without a lookup result, using whatever rate the box now
            // holds.
            this.TyGiaValueChange();
        }

        #region ty_gia Event
        /// <summary>
        /// Xu ly su kien khi get focus textbox txtty_gia
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // For a base-currency voucher, Continue navigation lets the sent Tab leave the
            // GrdLayoutNT panel instead of cycling within it.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrdLayoutNT, KeyboardNavigationMode.Continue);
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }

        /// <summary>
        /// Xu ly su kien khi go lost focus textbox txtty-gia
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ignored in View and None, and recalculation runs only when the rate really changed.
            if ((currActionTask == ActionTask.View) || (currActionTask == ActionTask.None)) return;
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
                this.TyGiaValueChange();
        }

        #endregion

        #region Function
        public void TyGiaValueChange()
        {
            // The base currency forces the rate to 1, and an empty box becomes 0, which then skips
            // the recalculation.
            if (cbMa_nt.RowResult != null) txtTy_gia.Value = (cbMa_nt.RowResult["ma_nt"].ToString().Trim() == StartupBase.M_MA_NT0) ? 1 : txtTy_gia.Value;
            if (String.IsNullOrEmpty(txtTy_gia.Text.ToString())) txtTy_gia.Value = 0;

            try
            {
                // No recalculation during a delete.
                if (currActionTask == ActionTask.Delete) return;
                if (IsInEditMode.Value)
                {
                    if (txtTy_gia.Value != null && txtTy_gia.Value != DBNull.Value && txtTy_gia.nValue != 0)
                    {
                        if (txtTy_gia.Value != null && txtTy_gia.Value != DBNull.Value && txtTy_gia.nValue != 0)
                        {
                            // Lines are recalculated only when the grid has records and the first
                            // row of the grid table's default view has a ma_vt.
                            if (GrdCt.Records.Count > 0 && ((DataView)GrdCt.DataSource).Table.DefaultView[0]["ma_vt"] != DBNull.Value)
                            {
                                decimal gia_nt2 = default(decimal);
                                decimal gia_nt = default(decimal);
                                decimal so_luong = default(decimal);
                                decimal tyGia = default(decimal);
                                decimal t_tien_nt = default(decimal);
                                tyGia = txtTy_gia.nValue;
                                t_tien_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"]);
                                // For each line with tien_nt: tien_nt = round(so_luong × gia_nt),
                                // gia = round(rate × gia_nt), tien = round(rate × tien_nt).
                                // Example: 10 × 2.5 at rate 20 gives 25, 50 and 500. A zero
                                // product leaves that value unchanged.
                                for (int i = 0; i <= GrdCt.Records.Count - 1; i++)
                                {
                                    DataRecord r = GrdCt.Records[i] as DataRecord;
                                    DataRowView row = (DataRowView)r.DataItem;
                                    if (row["tien_nt"] != DBNull.Value)
                                    {
                                        so_luong = row["so_luong"] == DBNull.Value ? 0 : Convert.ToDecimal(r.Cells["so_luong"].Value);
                                        gia_nt = row["gia_nt"] == DBNull.Value ? 0 : Convert.ToDecimal(row["gia_nt"]);
                                        gia_nt2 = Convert.ToDecimal(row["tien_nt"]);
                                        if (so_luong * gia_nt != 0)
                                        {
                                            gia_nt2 = LorlaNor.SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
                                            row["tien_nt"] = gia_nt2;
                                        }
                                        if (tyGia * gia_nt != 0) row["gia"] = LorlaNor.SysFunc.Round(tyGia * gia_nt, StartUpTrans.M_ROUND_GIA);
                                        if (tyGia * gia_nt2 != 0) row["tien"] = LorlaNor.SysFunc.Round(tyGia * gia_nt2, StartUpTrans.M_ROUND);
                                    }
                                }
                                // The header totals are rolled up again from the recalculated
                                // lines.
                                Sum_ALL();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion
        #endregion
        #endregion

        #region IsVisibilityFieldsXamDataGrid

        /// <summary>
        /// Only a null object falls back to the default. An unparsable value gives 0, because
        /// TryParse writes 0 to its out argument on failure: "abc" with default 5 returns 0.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int value = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Edits are ignored outside edit mode, when no cell is active, and for rows that
                // are deleted or detached.
                if (!IsInEditMode.Value) return;
                DataRecord R = e.Cell.Record;
                DataRowView rwGrdCt = R.DataItem as DataRowView;
                if ((GrdCt.ActiveCell != null) && rwGrdCt.Row.RowState != DataRowState.Deleted && rwGrdCt.Row.RowState != DataRowState.Detached)
                {
                    switch (e.Cell.Field.Name)
                    {
                        // A ma_vt that really changed fills the line through OnMa_vt_Changed. An
                        // unchanged one only re-runs the warehouse lookup and CheckDmfixDmkho
                        // while the form is in edit mode.
                        case "ma_vt":
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txt_ma_vt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt_ma_vt.IsDataChanged)
                            {
                                OnMa_vt_Changed(e.Cell, txt_ma_vt);
                            }
                            else
                            {
                                if (IsEditMode)
                                {
                                    CellValuePresenter presenter_ma_kho_i = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                                    AutoCompleteTextBox txt_ma_kho_i = ControlFunction.GetAutoCompleteControl(presenter_ma_kho_i.Editor as ControlHostEditor);
                                    if (txt_ma_kho_i != null)
                                    {
                                        txt_ma_kho_i.SearchInit();
                                        CheckDmfixDmkho(txt_ma_kho_i);
                                    }
                                }
                            }
                            break;
                        // A unit change only refreshes the stock figures of that line.
                        case "dvt":
                            if (e.Editor.Value == null) return;
                            var cls = e.Cell.Record.Cells;
                            this.UpdateTonKho(e.Cell.Record);
                            break;
                        // When the item's loai_vt is "51" and ma_gd is "4", ma_sp is forced to the
                        // item code and locked; otherwise it is editable.
                        case "ma_sp":
                            if (e.Editor.Value == null) return;
                            CellValuePresenter presenter_ma_vt = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
                            if (presenter_ma_vt != null)
                            {
                                AutoCompleteTextBox txt_ma_vt2 = ControlFunction.GetAutoCompleteControl(presenter_ma_vt.Editor as ControlHostEditor);
                                if (txt_ma_vt2.RowResult != null)
                                {
                                    if (txt_ma_vt2.RowResult["loai_vt"].ToString().Trim().Equals("51") && txtMa_gd.Text.Trim().Equals("4"))
                                    {
                                        e.Editor.Value = txt_ma_vt2.Text.Trim();
                                        e.Editor.IsReadOnly = true;
                                    }
                                    else
                                    {
                                        e.Editor.IsReadOnly = false;
                                    }
                                }
                            }
                            break;
                        // The account is set in order: the item's tk_vt when sua_tk_vt is "0",
                        // then the warehouse's tk_dl when it is non-empty, so the warehouse
                        // account wins. Warehouse address and names are copied only when those
                        // columns exist.
                        case "ma_kho_i":
                            if (e.Editor.Value == null) return;
                            var cellsKi = e.Cell.Record.Cells;
                            CellValuePresenter vtPresenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
                            AutoCompleteTextBox vtControl = ControlFunction.GetAutoCompleteControl(vtPresenter.Editor as ControlHostEditor);
                            if (vtControl != null)
                            {
                                vtControl.SearchInit();
                                if (vtControl.RowResult != null)
                                {
                                    if (vtControl.RowResult["sua_tk_vt"].ToString().Equals("0"))
                                        e.Cell.Record.Cells["tk_vt"].Value = vtControl.RowResult["tk_vt"];
                                }
                            }
                            AutoCompleteTextBox ctrlKho = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (ctrlKho != null)
                            {
                                ctrlKho.SearchInit();
                                if (ctrlKho.RowResult != null)
                                {
                                    if (ctrlKho.RowResult["tk_dl"] != DBNull.Value
                                        && !string.IsNullOrEmpty(ctrlKho.RowResult["tk_dl"].ToString().Trim()))
                                    {
                                        e.Cell.Record.Cells["tk_vt"].Value = ctrlKho.RowResult["tk_dl"];
                                    }
                                    if (ctrlKho.RowResult.Table.Columns.Contains("dia_chi"))
                                        cellsKi["dia_chi_kho"].Value = ctrlKho.RowResult["dia_chi"];
                                    if (ctrlKho.RowResult.Table.Columns.Contains("ten_kho"))
                                        cellsKi["ten_kho"].Value = ctrlKho.RowResult["ten_kho"];
                                    if (ctrlKho.RowResult.Table.Columns.Contains("ten_kho2"))
                                        cellsKi["ten_kho2"].Value = ctrlKho.RowResult["ten_kho2"];
                                }
                            }
                            // Stock is refreshed only when the item lookup has a result.
                            if(vtControl.RowResult!=null)
                                this.UpdateTonKho(e.Cell.Record);
                            break;
                        // For gia_ton 3, a zero quantity shows message 530 and returns before any
                        // recalculation, but the zero stays in the cell.
                        case "so_luong":
                            try
                            {
                                decimal soLuong = (e.Editor as NumericTextBox).nValue;
                                if(ParseInt(e.Cell.Record.Cells["gia_ton"].Value, 0) == 3)
                                    if (soLuong == 0)
                                    {
                                        ExMessageBox.Show(530, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        return;
                                    }
                                // Amounts and totals are recomputed only when the quantity
                                // actually changed.
                                if (e.Cell.IsDataChanged)
                                {
                                    OnSo_luongChanged(e.Cell.Record);
                                    Sum_ALL();
                                }
                            }
                            catch(Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                            break;
                        // A changed ma_vv_i refreshes stock and, when the grid has both columns,
                        // sets ma_td4_i from get_matd4 unless that returns "FALSE".
                        case "ma_vv_i":
                            if (e.Cell.IsDataChanged)
                            {
                                this.UpdateTonKho(e.Cell.Record);
                                FieldCollection fields = e.Cell.DataPresenter.FieldLayouts[0].Fields;
                                if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
                                {
                                    string ma_td4_i = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim()
                                        , e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
                                    if (!ma_td4_i.Equals("FALSE")) e.Cell.Record.Cells["ma_td4_i"].Value = ma_td4_i;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// so_luong is read from the cell and the other values from the data row, and the rate
        /// comes from txtTy_gia.
        /// </summary>
        private void OnSo_luongChanged(DataRecord rec)
        {
            DataRowView r = rec.DataItem as DataRowView;
            decimal so_luong = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
            decimal gia_nt = JalroTra.Sys.Data.ToDec(r["gia_nt"]);
            decimal gia = JalroTra.Sys.Data.ToDec(r["gia"]);
            decimal tien_nt = JalroTra.Sys.Data.ToDec(r["tien_nt"]);
            decimal tien = JalroTra.Sys.Data.ToDec(r["tien"]);
            decimal ty_gia = txtTy_gia.nValue;
            // A zero quantity also zeroes both prices. tien_nt and tien keep their old values,
            // because every product below is then zero.
            if (so_luong == 0)
            {
                gia_nt = 0;
                r["gia_nt"] = 0;
                gia = 0;
                r["gia"] = 0;
            }
            // tien_nt = round(so_luong × gia_nt). tien is derived from tien_nt × rate, or from
            // so_luong × gia when that product is zero. Example at rate 20: 4 × 12.5 gives 50 and
            // then 1000.
            if (so_luong * gia_nt != 0)
            {
                tien_nt = LorlaNor.SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
                r["tien_nt"] = tien_nt;
            }
            if (tien_nt * ty_gia != 0)
            {
                tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                r["tien"] = tien;
            }
            else
            {
                if (so_luong * gia != 0)
                {
                    tien = LorlaNor.SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);
                    r["tien"] = tien;
                }
            }
            // In the base currency, tien is set equal to rounded tien_nt and gia to rounded
            // gia_nt, overriding the rate-based results.
            if (cbMa_nt.Text == StartupBase.M_MA_NT0)
            {
                r["tien"] = LorlaNor.SysFunc.Round(tien_nt, StartUpTrans.M_ROUND_NT);
                r["gia"] = LorlaNor.SysFunc.Round(gia_nt, StartUpTrans.M_ROUND_GIA);
            }
        }

        /// <summary>
        /// A record added through the grid becomes a NewRowCt line, which is numbered and filled
        /// with defaults.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // The pending edit is committed, then focus moves to the save button once the delete
            // has been processed.
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,new System.Action(() =>
            {
                ((JalroTra.ToolBarButton)this.Toolbar.FindName("btnSave")).Focus();
            }));
        }
        #endregion

        #region Xu ly phim nong
        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Hot keys work only in edit mode.
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    DataRecord r = ((DataPresenterBase)GrdCt).ActiveRecord as DataRecord;
                    // F4 needs a ma_vt on the active record. Plain F4 appends a line and activates
                    // its ma_vt; Ctrl+F4 inserts a line through InsertRecord when nothing is
                    // selected, or copies the selected records.
                    if (r.Cells["ma_vt"].Value == null || r.Cells["ma_vt"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCt();
                            ((DataPresenterBase)GrdCt).ActiveRecord = ((DataPresenterBase)GrdCt).Records[((DataPresenterBase)GrdCt).Records.Count - 1];
                            ((DataPresenterBase)GrdCt).ActiveCell = (((DataPresenterBase)GrdCt).ActiveRecord as DataRecord).Cells["ma_vt"];
                            break;
                        case ModifierKeys.Control:
                            var records = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (records.Length == 0)
                                InsertRecord(() =>
                                {
                                    NewRowCt();
                                },GrdCt, "ma_vt");
                            else CopyMultiRecord(records, GrdCt, "ma_vt");
                            break;
                    }
                    break;
                case Key.F5:
                    // F5 commits the edit, then offers the records from GetINSOCTPND_PX for this
                    // item and warehouse to pick a price from.
                    if (((DataPresenterBase)GrdCt).ActiveRecord != null)
                    {
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                        CellValuePresenter presenter_ma_vt = CellValuePresenter.FromCell(((((DataPresenterBase)GrdCt).ActiveRecord as DataRecord)).Cells["ma_vt"]);
                        if (presenter_ma_vt != null)
                        {
                            ControlHostEditor cellEditor = presenter_ma_vt.Editor as ControlHostEditor;
                            if (cellEditor != null)
                            {
                                AutoCompleteTextBox txt_ma_vt = ControlFunction.GetAutoCompleteControl(cellEditor);
                                if (string.IsNullOrEmpty(txt_ma_vt.Text.Trim())) { ExMessageBox.Show(535, "Chưa nhập mã vật tư!", MessageBoxButton.OK, MessageBoxImage.Information); break; }
                                if (txt_ma_vt != null)
                                {
                                    if (txt_ma_vt.CheckLostFocus())
                                    {
                                        DataRecord activeRec = ((DataPresenterBase)GrdCt).ActiveRecord as DataRecord;
                                        DataRowView rwGrdCt = activeRec.DataItem as DataRowView;
                                        string ma_vt = activeRec.Cells["ma_vt"].Value.ToString();
                                        string ten_vt = activeRec.Cells["ten_vt"].Value.ToString();
                                        if (!StartUpTrans.M_LAN.Equals("V")) ten_vt = activeRec.Cells["ten_vt2"].Value.ToString();
                                        string ma_kho_i = activeRec.Cells["ma_kho_i"].Value.ToString();
                                        DataTable dt = StartUp.GetINSOCTPND_PX(ma_vt, ma_kho_i);
                                        if (dt.Rows.Count > 0)
                                        {
                                            FrmINSOCTPND_PX f = new FrmINSOCTPND_PX(dt, ten_vt);
                                            f.ShowDialog();
                                            DataRowView rwPX = f.drvFrmINSOCTPND_PX;
                                            if (rwPX != null)
                                            {
                                                // In the base currency both prices come from the
                                                // picked gia; otherwise gia_nt and gia are taken
                                                // separately.
                                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                                {
                                                    rwGrdCt["gia_nt"] = rwPX["gia"];
                                                    rwGrdCt["gia"] = rwPX["gia"];
                                                }
                                                else
                                                {
                                                    rwGrdCt["gia_nt"] = rwPX["gia_nt"];
                                                    rwGrdCt["gia"] = rwPX["gia"];
                                                }
                                                decimal so_luong = 0, gia_nt = 0, gia = 0, tien_nt = 0, ty_gia = 0;
                                                gia_nt = JalroTra.Sys.Data.ToDec(rwGrdCt["gia_nt"].ToString());
                                                gia = JalroTra.Sys.Data.ToDec(rwGrdCt["gia"].ToString());
                                                so_luong = JalroTra.Sys.Data.ToDec(rwGrdCt["so_luong"].ToString());
                                                ty_gia = txtTy_gia.nValue;
                                                // The amounts are recomputed only when sua_tien is
                                                // not "1". tien stays unchanged when tien_nt was not
                                                // recomputed, because the local tien_nt is then 0.
                                                if (gia_nt * so_luong != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                                {
                                                    tien_nt = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                                                    rwGrdCt["tien_nt"] = tien_nt;
                                                }
                                                if (tien_nt * ty_gia != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1") rwGrdCt["tien"] = LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
                                            }
                                        }
                                        else
                                        {
                                            // Message 540 appears when no records exist for this
                                            // item and warehouse; message 545 appears when the
                                            // item box fails CheckLostFocus.
                                            ExMessageBox.Show(540, "Không có phiếu xuất cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                    }
                                    else
                                    {
                                        ExMessageBox.Show(545, "Không có phiếu xuất cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Key.F8:
                    Record[] selectedRecords = GrdCt.GetSelectedRecords();
                    // F8 asks with message 550 for a single line or 1073 for a selection; No, the
                    // default, cancels.
                    if (selectedRecords.Length == 0)
                    {
                        if ((ExMessageBox.Show(550, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)) return;
                    }
                    else
                    {
                        if ((ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)) return;
                    }

                    DataRecord r1 = this.GrdCt.ActiveRecord as DataRecord;
                    if (r1 == null && selectedRecords.Length > 0) r1 = selectedRecords[0] as DataRecord;

                    if (r1 != null)
                    {
                        int xoa = 0;
                        int i = 0;

                        Cell cellTmp = ((DataPresenterBase)GrdCt).ActiveCell;
                        // Deleting the last record makes the one above it active; any other delete
                        // leaves xoa at 0. With 5 records, deleting index 4 gives 3 and deleting
                        // index 2 gives 0.
                        if (((Record)r1).Index == ((DataPresenterBase)GrdCt).Records.Count - 1)
                            xoa = ((Record)r1).Index - 1;
                        i = ((DataPresenterBase)GrdCt).ActiveCell == null ? 0 : ((DataPresenterBase)GrdCt).ActiveCell.Field.Index;
                        ((DataPresenterBase)GrdCt).ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (i >= 0)
                        {
                            // Each row is taken from its record's own data item, whatever the view's
                            // order.
                            if (selectedRecords.Length == 0) StartUpTrans.DsTrans.Tables[1].Rows.Remove((r1.DataItem as DataRowView).Row);
                            else
                            {
                                foreach (DataRecord record in selectedRecords)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((record.DataItem as DataRowView).Row);
                            }
                            // AcceptChanges removes the deleted rows from the table for good.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // The position is clamped to the last remaining record, and the totals
                            // are summed again.
                            if (((DataPresenterBase)GrdCt).Records.Count > 0) ((DataPresenterBase)GrdCt).ActiveRecord = ((DataPresenterBase)GrdCt).Records[(xoa > (((DataPresenterBase)GrdCt).Records.Count - 1)) ? ((DataPresenterBase)GrdCt).Records.Count - 1 : xoa];
                            
                            Sum_ALL();
                        }
                    }
                    break;
                default: break;
            }
        }

        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N appends a line and makes the last record active.
            if ((Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))))
            {
                NewRowCt();
                ((DataPresenterBase)GrdCt).ActiveRecord = ((DataPresenterBase)GrdCt).Records[((DataPresenterBase)GrdCt).Records.Count - 1];
            }
        }
        #endregion

        private void ChkNhapGiaTB_Click(object sender, RoutedEventArgs e)
        {
            // The flag mirrors the check box; false is taken when IsChecked is false.
            IsCheckedPn_gia_tb.Value = ChkNhapGiaTB.IsChecked.Value;
        }

        private void txtghi_chu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret and places the caret after it; plain
            // Enter moves focus to the save button. Both mark the key as handled.
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                TextBox textInput = sender as TextBox;
                textInput.SelectedText = Environment.NewLine;
                textInput.SelectionStart = textInput.SelectionStart + Environment.NewLine.Length;
                textInput.SelectionLength = 0;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                ((ToolBarButton)this.Toolbar.FindName("btnSave")).Focus();
                e.Handled = true;
            }
        }

        #region txtMa_gd
        private void txtMa_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // SearchInit runs before RowResult is read. The label shows ten_gd or ten_gd2
            // according to the language.
            txtMa_gd.SearchInit();
            if (txtMa_gd.RowResult == null) return;
            tblTen_gd.Text = StartUpTrans.M_LAN.Equals("V") ? txtMa_gd.RowResult["ten_gd"].ToString() : txtMa_gd.RowResult["ten_gd2"].ToString();
        }
        #endregion

        #region IsVisibilityFieldsXamDataGrid
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            // Both branches hide sua_tk_vt and set its width to 0; the only difference is that the
            // rate box is read-only for the base currency.
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                txtTy_gia.IsReadOnly = true;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                txtTy_gia.IsReadOnly = false;
            }
            // The grid's language texts are applied again after the layout change.
            LanguageProvider.ChangeLanguage(GrdCt, LanguageID.Trim() + ".TabInfo.tabItemHT", StartUpTrans.M_LAN, false);
        }
        #endregion

        #region Sum_ALL
        private void Sum_ALL()
        {
            // Compute uses the detail view's RowFilter, so the totals cover only the shown
            // voucher's lines. Under the "1=0" filter no rows match and the sums are DBNull.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
        }
        #endregion

        public override string GetLanguageString(string code, string language)
        {
            // Language strings come from StartUp.
            return StartUp.GetLanguageString(code, language);
        }

        #region CanBangTien
        public void CanBangTien()
        {
            decimal tgNT = default(decimal);
            decimal tgQD = default(decimal);
            decimal tgNTCT = default(decimal);
            decimal tgQDCT = default(decimal);
            decimal ty_gia = 1;
            DataRowView rwCt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // tgNT comes from the header t_tien_nt, which Sum_ALL set just before in V_Nhan.
            decimal.TryParse(rwCt["t_tien_nt"].ToString(), out tgNT);
            decimal.TryParse(rwCt["t_tien"].ToString(), out tgQD);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out tgNTCT);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out tgQDCT);
            decimal.TryParse(rwCt["ty_gia"].ToString(), out ty_gia);

            rwCt["t_tien"] = LorlaNor.SysFunc.Round(tgNT * ty_gia, StartUpTrans.M_ROUND);

            foreach (DataRowView R in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (JalroTra.Sys.Data.ToDec(R["tien_nt"]) != 0)
                {
                    R["tien"] = LorlaNor.SysFunc.Round((JalroTra.Sys.Data.ToDec(R["tien"]) + (JalroTra.Sys.Data.ToDec(rwCt["t_tien"]) - tgQDCT)), StartUpTrans.M_ROUND);
                    // Only one line takes the whole difference; the loop stops there.
                    break;
                }
            }
        }
        #endregion

        #region Update Ton13
        private void UpdateTonKho(DataRecord rec)
        {
            // Refreshes the stock of a single line against the shown header.
            FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        private void UpdateTonKho()
        {
            // "1" means this refresh runs when M_TON_KHO13 is "1" or "2".
            UpdateTonKho("1");
        }

        /// <summary>
        /// Runs when M_TON_KHO13 is "2" or equals the argument: "1" acts for options "1" and "2",
        /// and "2" acts only for "2".
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if (Option.M_TON_KHO13 == "2" || Option.M_TON_KHO13 == is_updateall)
                FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        #endregion

        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            try
            {
                // Acts only in edit mode when leaving a ma_vt cell of a live row.
                if (!IsInEditMode.Value) return;
                if (e.Cell.Field.Name != "ma_vt") return;
                DataRowView rwGrdCt = e.Cell.Record.DataItem as DataRowView;
                if (rwGrdCt == null || rwGrdCt.Row.RowState == DataRowState.Deleted || rwGrdCt.Row.RowState == DataRowState.Detached) return;
                CellValuePresenter presenter = CellValuePresenter.FromCell(e.Cell);
                if (presenter == null || presenter.Editor == null) return;
                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(presenter.Editor as ControlHostEditor);
                if (txt == null) return;
                txt.SearchInit();
                if (txt.RowResult != null)
                {
                    // sua_tk_vt is copied from the item. Unless it is "1", a non-empty item tk_vt
                    // sets the account, and then a non-empty warehouse tk_dl overrides it and is
                    // also kept in tk_vt_dmvt.
                    rwGrdCt["sua_tk_vt"] = txt.RowResult["sua_tk_vt"];
                    if (rwGrdCt["sua_tk_vt"].ToString() != "1" && txt.RowResult["tk_vt"].ToString() != "")
                        e.Cell.Record.Cells["tk_vt"].Value = txt.RowResult["tk_vt"].ToString();
                }
                CellValuePresenter presenterKho = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
                AutoCompleteTextBox txt_Kho = ControlFunction.GetAutoCompleteControl(presenterKho.Editor as ControlHostEditor);
                if (txt_Kho != null)
                {
                    txt_Kho.SearchInit();
                    if (txt_Kho.RowResult != null)
                    {
                        if (txt_Kho.RowResult["tk_dl"] != DBNull.Value
                            && !string.IsNullOrEmpty(txt_Kho.RowResult["tk_dl"].ToString().Trim()))
                        {
                            e.Cell.Record.Cells["tk_vt"].Value = txt_Kho.RowResult["tk_dl"].ToString();
                            rwGrdCt["tk_vt_dmvt"] = txt_Kho.RowResult["tk_dl"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void FormMain_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl with the main-row 5 key clears txtMa_gd's focus flag and moves focus to the
            // save button.
            if (e.Key == Key.D5 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                txtMa_gd.IsFocus = false;
                ((ToolBarButton)this.Toolbar.FindName("btnSave")).Focus();
            }
        }

        private void GrdCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // In edit mode, Ctrl+Up and Ctrl+Down move the active line through MoveUp and
            // MoveDown.
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control) MoveUp(((DataPresenterBase)GrdCt).ActiveRecord as DataRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control) MoveDown(((DataPresenterBase)GrdCt).ActiveRecord as DataRecord);
                    break;
            }
        }

        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rwTbl0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = rwTbl0["stt_rec"].ToString();
            // A null result from GetFiles changes nothing. Otherwise the new ids and file names
            // are joined onto the header's doc_ids and doc_files with Doc.Concat and saved with
            // the header.
            Doc doc = Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (doc == null) return;
            string docs = rwTbl0["doc_ids"].ToString().Trim();
            string paths = rwTbl0["doc_files"].ToString().Trim();
            docs = Doc.Concat(docs, doc.Doc_Ids);
            paths = Doc.Concat(paths, doc.Doc_FileNames);
            rwTbl0["doc_ids"] = docs;
            rwTbl0["doc_files"] = paths;
        }

        //Thuc hien cac thao tac mang tinh multi-records
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            // Runs only with a grid and a selection; actions other than "DEL" and "COPY" are
            // ignored.
            if (grd == null) return;
            var records = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (records.Length == 0) return;
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(records, grd as DataGridView, "ma_vt");
                    break;
                case "COPY":
                    CopyMultiRecord(records, grd as DataGridView, "ma_vt");
                    break;
            }
        }

        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            // Asks with message 1073, then discards cell edits before removing any rows.
            if ((ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)) return;
            ((DataPresenterBase)grd).ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            DataRecord r1 = ((DataPresenterBase)grd).ActiveRecord as DataRecord;
            // The active record, or else the first selected one, gives the index to reselect
            // afterwards.
            if (r1 == null) r1 = reccords[0];
            int xoa = ((Record)r1).Index;
            
            DataView dv = ((DataPresenterBase)grd).DataSource as DataView;
            DataTable dt = dv.Table;
            // The rows are listed first and then removed from the table, so the loop does not read
            // records that are being deleted.
            foreach (DataRow row in reccords.Select(record => ((DataRowView)record.DataItem).Row).ToList()) dt.Rows.Remove(row);
            dt.AcceptChanges();
            Sum_ALL();
            if (((DataPresenterBase)grd).Records.Count == 0) return;
            // The position is clamped: with 3 records left and xoa 4, record 2 becomes active.
            if (xoa >= ((DataPresenterBase)grd).Records.Count) xoa = ((DataPresenterBase)grd).Records.Count - 1;
            ((DataPresenterBase)grd).ActiveRecord = ((DataPresenterBase)grd).Records[xoa];
        }

        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            // The base CopyRecord copies the lines, and the totals are summed again.
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }

        #region New action after paste values in
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            // Without a lookup result the line is left as typed.
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }
        /// <summary>
        /// Shared by typed and pasted item codes; fills names, units, loai_vt and the stock flags
        /// from the dmvt row.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            string loai_vt = string.Empty;
            string dvt = string.Empty;
            string dvt_hai = string.Empty;
            DataRecord rec = cell.Record;
            DataRowView rowCt = rec.DataItem as DataRowView;
            loai_vt = vt["loai_vt"].ToString().Trim();
            dvt = vt["dvt"].ToString().Trim();
            dvt_hai = vt["dvt_hai"].ToString().Trim();
            rec.Cells["ten_vt"].Value = vt["ten_vt"];
            rec.Cells["ten_vt2"].Value = vt["ten_vt2"];
            rec.Cells["dvt"].Value = dvt;
            rec.Cells["loai_vt"].Value = loai_vt;

            rec.Cells["dmvt_dvt"].Value = dvt;
            rec.Cells["dmvt_dvt_hai"].Value = dvt_hai;

            rec.Cells["gia_ton"].Value = vt["gia_ton"];
            rowCt["vt_ton_kho"] = vt["vt_ton_kho"];
            rec.Cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            rowCt["sua_tk_vt"] = vt["sua_tk_vt"];
            rowCt["vt_ton_kho"] = vt["vt_ton_kho"];
            // The item account replaces tk_vt when the cell is empty or sua_tk_vt is "0"; ma_nx_i
            // takes tk_spdd only while empty.
            if (string.IsNullOrEmpty(rec.Cells["tk_vt"].Value.ToString().Trim()) || vt["sua_tk_vt"].ToString().Trim().Equals("0"))
                rec.Cells["tk_vt"].Value = vt["tk_vt"];
            if (string.IsNullOrEmpty(rec.Cells["ma_nx_i"].Value.ToString().Trim()))
                rec.Cells["ma_nx_i"].Value = vt["tk_spdd"];
            // The default warehouse replaces ma_kho_i only when non-empty. That warehouse's tk_dl
            // is then applied to tk_vt, so it wins over the item account.
            if (vt["ma_kho_def"].ToString().Trim() != "") rec.Cells["ma_kho_i"].Value = vt["ma_kho_def"];
            CellValuePresenter presenter = CellValuePresenter.FromCell(rec.Cells["ma_kho_i"]);
            if (presenter != null)
            {
                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(presenter.Editor as ControlHostEditor);
                if (txt != null)
                {
                    txt.SearchInit();
                    if (txt.RowResult != null)
                    {
                        if (txt.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txt.RowResult["tk_dl"].ToString().Trim()))
                            rec.Cells["tk_vt"].Value = txt.RowResult["tk_dl"];
                    }
                    CheckDmfixDmkho(txt);
                }
            }
            // For vt_ton_kho "0", quantity and both prices are zeroed, and t_so_luong is summed
            // again at once.
            if (vt["vt_ton_kho"].ToString().Equals("0"))
            {
                rec.Cells["so_luong"].Value = 0;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                rowCt["gia_nt"] = 0;
                rowCt["gia"] = 0;
            }

            var fields = cell.DataPresenter.FieldLayouts[0].Fields;
            if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
            {
                string ma_td4_i = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, rec.Cells["ma_vt"].Value.ToString().Trim()
                    , rec.Cells["ma_vv_i"].Value.ToString().Trim());
                if (!ma_td4_i.Equals("FALSE")) rec.Cells["ma_td4_i"].Value = ma_td4_i;
            }
            // Stock is refreshed after the warehouse and analysis codes are in place.
            this.UpdateTonKho(rec);

            // For loai_vt "51" with ma_gd "4", ma_sp takes the item code, through the cell when
            // the field exists or through the data row otherwise.
            if (loai_vt.Equals("51") && txtMa_gd.Text.Trim().Equals("4"))
            {
                if (rec.Cells.Any(x => x.Field.Name == "ma_sp"))  rec.Cells["ma_sp"].Value = cell.Value;
                else (rec.DataItem as DataRowView)["ma_sp"] = cell.Value;
            }
        }
        #endregion

        #region OnPrepairPasteValuesIn
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            // Outside edit mode there are no checks, and the base method is not called.
            if (!base.IsEditMode) return;

            // Pasted codes must exist: items with status 1 and loai_vt not 71 or 81, warehouses
            // with status 1, and accounts with loai_tk 1 and trang_thai_sd 1 or null.
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_nx_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("ma_nx_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));

            base.OnPrepairPasteValuesIn(cells);
            // With errors the cache is not loaded, so no lines are filled from it.
            if (cells.HasError) return;

            dsdm.Clear();
            // The cache uses the same dmvt filter as the check above.
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // The cache is cleared, the base runs, and the totals are summed again.
            if (dsdm == null) return;
            dsdm.Clear(); base.OnCompletedPasteValuesIn(cells);
            Sum_ALL();
        }

        protected override void OnPastingLine(PasteLineArgs e)
        {
            // Outside edit mode the line is marked handled and nothing is pasted.
            if (!base.IsEditMode) { e.Handled = true; return; };
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            int index = e.RecordIndex;
            DataRecord rec = null;

            // A line index past the end creates a grid record; if none can be created, the paste
            // of this line stops.
            if (index < grd.Records.Count) rec = ((DataPresenterBase)grd).Records[index] as DataRecord;
            else
            {
                rec = grd.NewRecord(); if (rec == null) return;
            }

            // Read-only fields, missing cells and units rejected by CanPaste are skipped; the
            // other values are written into their cells in the order given.
            foreach (DataPastedValue v in e.Values)
            {
                if (v.Field.Settings.AllowEdit == false)
                {
                    continue;
                }
                Cell cell = rec.Cells[v.Field];
                if (cell == null)
                {
                    continue;
                }
                if (!CanPaste(rec, v.Field.Name, v.Value))
                {
                    continue;
                }

                if (!AllowPaste(cell)) continue;

                cell.Value = v.Value;

                DataRowView[] rowView = null;

                switch (v.Field.Name)
                {
                    case "ma_vt":
                        // A pasted ma_vt that is not in the cache keeps the pasted text but fills
                        // nothing else.
                        rowView = dsdm.FindRows("dmvt", "ma_vt", v.Value.ToString());
                        if (rowView.Length == 0)
                        {
                            continue;
                        }
                        OnMa_vt_Changed(cell, rowView[0].Row);
                        break;
                }
            }
            // Handled is set before the base call, and the amounts are recalculated after it.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            // A pasted dvt is accepted only when it matches dmvt_dvt or dmvt_dvt_hai as they stand
            // at that moment, such as units just filled by a ma_vt pasted earlier on the same
            // line.
            switch (colname)
            {
                case "dvt":
                    string dvt = value.ToString().Trim();
                    string dvt0 = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dvt2 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dvt0 == dvt) return true;
                    if (dvt2 == dvt) return true;
                    return false;
                default:
                    return true;
            }
        }
        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            // A pasted non-zero tien_nt sets sua_tien to 1, which makes V_Nhan skip CanBangTien
            // and F5 keep its amounts.
            decimal tien_nt = JalroTra.Sys.Data.ToDec(e.GetValue("tien_nt"));
            if (tien_nt != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;
            // A zero tien_nt with a pasted quantity recomputes the line through OnSo_luongChanged.
            if (tien_nt == 0 && e.Values.Any(x => x.Field.Name == "so_luong"))
            {
                OnSo_luongChanged(rec);
            }
        }
        #endregion
    }
}
