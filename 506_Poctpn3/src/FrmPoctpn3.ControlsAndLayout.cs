/*
 * Builds the voucher form's whole interface in code rather than markup. InitializeComponent wires
 * the form's command events to the V_ handlers, then creates every control, attaches its event
 * handlers and places it in nested GridLayout panels through PlaceInGrid. The root grid has three
 * rows: a header with customer, voucher and invoice group boxes side by side, a tab area for item
 * lines, costs, VAT lines and notes with option checkboxes beneath, and a totals box. Because
 * PlaceInGrid creates rows only when an element lands in them, each RowDefinitions[n] height
 * change must follow the placement that creates row n.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using Infragistics.Windows.Controls;
using SmReport;
using SmVoucherLib;
using Apttpb;



namespace Poctpn3
{
    /// <summary>
    /// Form: FormTrans
    /// </summary>
    public partial class FrmPoctpn3 : FormTrans
    {

        #region Properties
        /// <summary>
        /// Registered with an empty-string default, so changeCall runs only when the value actually
        /// changes away from or back to a different string.
        /// </summary>
        public static DependencyProperty Fieldso_ct0Property = DependencyProperty.Register(
            "Fieldso_ct0", typeof(string), typeof(FrmPoctpn3), new UIPropertyMetadata("", changeCall));
        /// <summary>
        /// Static, so iRow and OldiRow are shared by every open instance of this form rather than
        /// held per form.
        /// </summary>
        public static int iRow = 0;
        public static int OldiRow = 0;

        #endregion

        #region Controls
        /// <summary>
        /// Set to this at the start of InitializeComponent; all command and lifecycle subscriptions
        /// go through it.
        /// </summary>
        internal FrmPoctpn3 FormMain;
        internal GridLayout GrdLayout00;
        internal GridLayout GrdLayout10;
        internal GroupBox gbInfo;
        internal GridLayout grdChung;
        internal TextBlock tblma_kh;
        internal AutoCompleteTextBox txtMa_kh;
        internal TextBlock tblTen_kh;
        internal TextBlock tbldia_chi;
        internal TextBox txtDia_chi;
        internal TextBlock tblma_so_thue;
        internal TextBox txtMaSoThue;
        /// <summary>
        /// Hosted inline in a TextBlock whose ToolTip is set to string.Empty; WPF raises
        /// ToolTipOpening only when ToolTip is non-null, so that empty value lets the handler
        /// supply the text when the tooltip is about to show.
        /// </summary>
        internal Image img_mst_info;
        internal TextBlock tblong_ba;
        internal TextBox txtOng_ba;
        internal TextBlock tblso_du_kh;
        internal NumericTextBox txtso_du_kh;
        internal TextBlock tbldien_giai;
        internal TextBox txtDien_giai;
        internal TextBlock tblma_nx;
        internal AutoCompleteTextBox txtMa_nx;
        internal TextBlock tblTenTK;
        internal GroupBox gbVoucher;
        internal GridLayout GrdVoucher;
        internal TextBlock tblngay_ct;
        internal DateTextBox txtNgay_ct;
        internal TextBlock tblngay_lct;
        internal DateTextBox txtngay_lct;
        internal TextBlock tblma_qs;
        internal AutoCompleteTextBox txtMa_qs;
        internal TextBlock tblso_ct;
        internal TextBox txtSo_ct;
        internal GridLayout GrdLayoutNT;
        internal TextBlock tblTy_gia;
        internal AutoCompleteTextBox cbMa_nt;
        internal ExRateTextBox txtTy_gia;
        internal GridLayout GrdLayoutStatus;
        internal TextBlock tblStatus;
        internal XamComboEditor txtStatus;
        internal GridLayout GrdLayout11;
        internal GroupBox gbTax;
        internal GridLayout GrdLayout27;
        internal TextBlock tblMa_TC;
        internal AutoCompleteTextBox txtMa_Tc;
        internal TextBlock tblso_ct0;
        internal TextBox txtSo_ct0;
        internal TextBlock tblmau_hd;
        internal AutoCompleteTextBox txtmau_hd;
        internal TextBlock tblso_seri_hd;
        internal TextBox txtky_hieu;
        internal TextBlock tblNgay_ct0;
        internal DateTextBox txtNgay_ct0;
        internal TextBlock tblGc_thue;
        internal TextBox txtGc_thue;
        internal GroupBox gbPN;
        internal GridLayout GrdLayoutPN;
        internal Button btnChonpn;
        internal Button btnChonHuypn;
        internal TextBox txtpn_info;
        internal StackPanel pnlSo_ct_tt;
        internal GridLayout GrdLayout15;
        internal XamTabControl TabInfo;
        internal TabItemEx tiHT;
        internal GridLayout GrdLayoutCT;
        internal DragDropBasicGridView DragDropGrid;
        internal Grid XamDataGridLayout;
        /// <summary>
        /// Its PreviewEditModeEnded event, not EditModeEnded, is wired to GrdCt_EditModeEnded, so
        /// the handler runs before the grid commits the edit.
        /// </summary>
        internal DataGridView GrdCt;
        internal TabItemEx tiCP;
        internal GridLayout GrdTongChiPhi;
        internal StackPanel stkCP;
        internal GridLayout GrdMoneyCP;
        internal GridLayout GrdInfoCP;
        internal TextBlock tbltk_i;
        internal AutoCompleteTextBox txttk_i;
        internal TextBlock tblma_kh_i;
        internal AutoCompleteTextBox txtMa_kh_i;
        internal TextBlock tblTen_kh_cp;
        internal TextBlock tbltong_cp;
        internal NumericTextBox txttong_cp_nt;
        internal NumericTextBox txttong_cp;
        internal TextBlock tblloai_pb;
        internal MaskedTextBox txtloai_pb;
        internal Button btnPhanBo;
        internal DataGridView GrdCp;
        internal TabItemEx tiThue;
        internal GridLayout GrdLayoutThue;
        internal DragDropBasicGridView DragDropGridGT;
        internal Grid XamDataGridLayoutGT;
        internal DataGridView GrdCtgt;
        internal TabItemEx tabItemNote;
        internal GridLayout gridlayout50;
        internal TextBlock tblGhi_chu;
        internal TextBox txtghi_chu;
        internal Button btnDinhkem;
        internal StackPanel stackIsChecked;
        internal Button btnChonHDM;
        internal CheckBox ChkGopCTTT30;
        internal CheckBox ChkSuaTien;
        internal TextBlock tblCtrlTab;
        internal StackPanel GrdthueCheck;
        internal CheckBox ChkSuaHtThue;
        internal CheckBox ChkSuaTienThue;
        internal GroupBox gbTotal;
        internal GridLayout GrdLayoutTongDorsarel;
        internal GridLayout grdTotal;
        internal GridLayout Grd_thue;
        internal TextBlock tblma_thue;
        internal AutoCompleteTextBox txtMa_thue;
        internal TextBlock tblThue_suat;
        internal NumericTextBox txtThue_suat;
        internal TextBlock tblTk_thue;
        internal GridLayout GrdTkThue;
        internal AutoCompleteTextBox txtTk_thue_no;
        internal TextBlock tblPhan_cach;
        internal AutoCompleteTextBox txtTk_thue_co;
        internal TextBlock tblHan_ck;
        internal AutoCompleteTextBox txtma_thck;
        internal TextBlock tblHan_tt;
        internal NumericTextBox txtHan_tt;
        internal GridLayout GrdLayout22;
        internal Button btnSoHD;
        internal StackPanel pnlSo_ct_pb;
        internal TextBox lblSo_ct_pb;
        internal GridLayout grd_TaoPc;
        internal Button btnTaoPc;
        internal TextBlock lblstt_rec_pc;
        internal GridLayout GrdLayout21;
        internal TextBlock tblt_tien_nt;
        internal NumericTextBox txtT_Tien_nt;
        internal TextBlock tblt_cp_nt;
        internal NumericTextBox txtT_cp_nt;
        internal TextBlock tblt_thue_nt;
        internal NumericTextBox txtT_thue_nt;
        internal TextBlock tblt_tt_nt;
        internal NumericTextBox txtT_tt_nt;
        internal GridLayout GrdLayout20;
        /// <summary>
        /// Placed in column 2 of GrdLayoutTongDorsarel beside GrdLayout21; rows 0 to 3 line up with
        /// the four labelled totals there, so these boxes carry no labels of their own.
        /// </summary>
        internal NumericTextBox txtT_Tien_Nt0;
        internal NumericTextBox txtT_cp_Nt0;
        internal NumericTextBox txtT_thue_Nt0;
        internal NumericTextBox txtT_tt_Nt0;
        #endregion

        #region Layout
        /// <summary>
        /// Order matters: each RowDefinitions[1] or [0] star-height assignment comes after an
        /// element is placed in that row, because the index does not exist until then. Placing the
        /// same element twice would throw, since WPF refuses to add a child that already has a
        /// parent.
        /// </summary>
        public void InitializeComponent()
        {
            FormMain = this;
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_In += V_In;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Tim += V_Tim;
            FormMain.EditModeEnded += FormMain_EditModeEnded;
            FormMain.Loaded += FormTrans_Loaded;

            GrdLayout00 = new GridLayout();
            Content = GrdLayout00;

            // Header
            GrdLayout10 = new GridLayout();
            PlaceInGrid(GrdLayout00, GrdLayout10, 0, 0);

            // Customer information
            gbInfo = new GroupBox();
            PlaceInGrid(GrdLayout10, gbInfo, 0, 0);
            grdChung = new GridLayout();
            gbInfo.Content = grdChung;

            tblma_kh = new TextBlock();
            PlaceInGrid(grdChung, tblma_kh, 0, 0);
            txtMa_kh = new AutoCompleteTextBox();
            txtMa_kh.TextChanged += txtMa_kh_TextChanged;
            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;
            PlaceInGrid(grdChung, txtMa_kh, 0, 1);
            tblTen_kh = new TextBlock();
            PlaceInGrid(grdChung, tblTen_kh, 0, 2);

            tbldia_chi = new TextBlock();
            PlaceInGrid(grdChung, tbldia_chi, 1, 0);
            txtDia_chi = new TextBox();
            txtDia_chi.GotFocus += txtDia_chi_GotFocus;
            PlaceInGrid(grdChung, txtDia_chi, 1, 1);

            tblma_so_thue = new TextBlock();
            PlaceInGrid(grdChung, tblma_so_thue, 2, 0);
            txtMaSoThue = new TextBox();
            PlaceInGrid(grdChung, txtMaSoThue, 2, 1);
            TextBlock tblMstUpdate = new TextBlock();
            tblMstUpdate.ToolTip = string.Empty;
            tblMstUpdate.ToolTipOpening += btn_mst_update_ToolTipOpening;
            tblMstUpdate.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
            img_mst_info = new Image();
            tblMstUpdate.Inlines.Add(new System.Windows.Documents.InlineUIContainer(img_mst_info));
            PlaceInGrid(grdChung, tblMstUpdate, 2, 2);

            tblong_ba = new TextBlock();
            PlaceInGrid(grdChung, tblong_ba, 3, 0);
            txtOng_ba = new TextBox();
            PlaceInGrid(grdChung, txtOng_ba, 3, 1);

            tblso_du_kh = new TextBlock();
            PlaceInGrid(grdChung, tblso_du_kh, 4, 0);
            txtso_du_kh = new NumericTextBox();
            PlaceInGrid(grdChung, txtso_du_kh, 4, 1);

            tbldien_giai = new TextBlock();
            PlaceInGrid(grdChung, tbldien_giai, 5, 0);
            txtDien_giai = new TextBox();
            PlaceInGrid(grdChung, txtDien_giai, 5, 1);

            tblma_nx = new TextBlock();
            PlaceInGrid(grdChung, tblma_nx, 6, 0);
            txtMa_nx = new AutoCompleteTextBox();
            txtMa_nx.TextChanged += txtMa_nx_TextChanged;
            txtMa_nx.PreviewLostFocus += txtMa_nx_PreviewLostFocus;
            PlaceInGrid(grdChung, txtMa_nx, 6, 1);
            tblTenTK = new TextBlock();
            PlaceInGrid(grdChung, tblTenTK, 6, 2);

            // Voucher information
            gbVoucher = new GroupBox();
            PlaceInGrid(GrdLayout10, gbVoucher, 0, 1);
            GrdVoucher = new GridLayout();
            gbVoucher.Content = GrdVoucher;

            tblngay_ct = new TextBlock();
            PlaceInGrid(GrdVoucher, tblngay_ct, 0, 0);
            txtNgay_ct = new DateTextBox();
            ((UIElement)txtNgay_ct).LostFocus += txtNgay_ct_LostFocus;
            PlaceInGrid(GrdVoucher, txtNgay_ct, 0, 1);

            tblngay_lct = new TextBlock();
            PlaceInGrid(GrdVoucher, tblngay_lct, 1, 0);
            txtngay_lct = new DateTextBox();
            ((UIElement)txtngay_lct).GotFocus += txtngay_lct_GotFocus;
            ((UIElement)txtngay_lct).LostFocus += txtngay_lct_LostFocus;
            PlaceInGrid(GrdVoucher, txtngay_lct, 1, 1);

            tblma_qs = new TextBlock();
            PlaceInGrid(GrdVoucher, tblma_qs, 2, 0);
            txtMa_qs = new AutoCompleteTextBox();
            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            PlaceInGrid(GrdVoucher, txtMa_qs, 2, 1);

            tblso_ct = new TextBlock();
            PlaceInGrid(GrdVoucher, tblso_ct, 3, 0);
            txtSo_ct = new TextBox();
            txtSo_ct.GotFocus += txtSo_ct_GotFocus;
            PlaceInGrid(GrdVoucher, txtSo_ct, 3, 1);

            GrdLayoutNT = new GridLayout();
            PlaceInGrid(GrdVoucher, GrdLayoutNT, 4, 0);
            Grid.SetColumnSpan(GrdLayoutNT, 2);
            tblTy_gia = new TextBlock();
            PlaceInGrid(GrdLayoutNT, tblTy_gia, 0, 0);
            cbMa_nt = new AutoCompleteTextBox();
            cbMa_nt.TextChanged += cbMa_nt_TextChanged;
            cbMa_nt.PreviewLostFocus += cbMa_nt_PreviewLostFocus;
            PlaceInGrid(GrdLayoutNT, cbMa_nt, 0, 1);
            txtTy_gia = new ExRateTextBox();
            ((UIElement)txtTy_gia).GotFocus += txtTy_gia_GotFocus;
            ((UIElement)txtTy_gia).LostFocus += txtTy_gia_LostFocus;
            PlaceInGrid(GrdLayoutNT, txtTy_gia, 0, 2);

            GrdLayoutStatus = new GridLayout();
            PlaceInGrid(GrdVoucher, GrdLayoutStatus, 5, 0);
            Grid.SetColumnSpan(GrdLayoutStatus, 2);
            tblStatus = new TextBlock();
            PlaceInGrid(GrdLayoutStatus, tblStatus, 0, 0);
            txtStatus = new XamComboEditor();
            PlaceInGrid(GrdLayoutStatus, txtStatus, 0, 1);

            // Invoice and receipt information
            GrdLayout11 = new GridLayout();
            PlaceInGrid(GrdLayout10, GrdLayout11, 0, 2);

            gbTax = new GroupBox();
            PlaceInGrid(GrdLayout11, gbTax, 0, 0);
            GrdLayout27 = new GridLayout();
            gbTax.Content = GrdLayout27;

            tblMa_TC = new TextBlock();
            PlaceInGrid(GrdLayout27, tblMa_TC, 0, 0);
            txtMa_Tc = new AutoCompleteTextBox();
            txtMa_Tc.PreviewLostFocus += txtMa_Tc_PreviewLostFocus;
            PlaceInGrid(GrdLayout27, txtMa_Tc, 0, 1);

            tblso_ct0 = new TextBlock();
            PlaceInGrid(GrdLayout27, tblso_ct0, 1, 0);
            txtSo_ct0 = new TextBox();
            txtSo_ct0.PreviewLostKeyboardFocus += txtSo_ct0_PreviewLostKeyboardFocus;
            txtSo_ct0.LostFocus += txtSo_ct0_LostFocus;
            PlaceInGrid(GrdLayout27, txtSo_ct0, 1, 1);

            tblmau_hd = new TextBlock();
            PlaceInGrid(GrdLayout27, tblmau_hd, 2, 0);
            txtmau_hd = new AutoCompleteTextBox();
            txtmau_hd.PreviewLostFocus += txtmau_hd_PreviewLostFocus;
            PlaceInGrid(GrdLayout27, txtmau_hd, 2, 1);

            tblso_seri_hd = new TextBlock();
            PlaceInGrid(GrdLayout27, tblso_seri_hd, 3, 0);
            txtky_hieu = new TextBox();
            txtky_hieu.PreviewLostKeyboardFocus += txtky_hieu_PreviewLostKeyboardFocus;
            PlaceInGrid(GrdLayout27, txtky_hieu, 3, 1);

            tblNgay_ct0 = new TextBlock();
            PlaceInGrid(GrdLayout27, tblNgay_ct0, 4, 0);
            txtNgay_ct0 = new DateTextBox();
            ((UIElement)txtNgay_ct0).PreviewLostKeyboardFocus += txtNgay_ct0_PreviewLostKeyboardFocus;
            PlaceInGrid(GrdLayout27, txtNgay_ct0, 4, 1);

            tblGc_thue = new TextBlock();
            PlaceInGrid(GrdLayout27, tblGc_thue, 5, 0);
            txtGc_thue = new TextBox();
            txtGc_thue.PreviewKeyDown += txtGc_thue_PreviewKeyDown;
            PlaceInGrid(GrdLayout27, txtGc_thue, 5, 1);

            gbPN = new GroupBox();
            PlaceInGrid(GrdLayout11, gbPN, 1, 0);
            GrdLayoutPN = new GridLayout();
            gbPN.Content = GrdLayoutPN;

            btnChonpn = new Button();
            btnChonpn.Click += btnChonpn_Click;
            PlaceInGrid(GrdLayoutPN, btnChonpn, 0, 0);
            btnChonHuypn = new Button();
            btnChonHuypn.Click += btnChonHuypn_Click;
            PlaceInGrid(GrdLayoutPN, btnChonHuypn, 0, 1);
            txtpn_info = new TextBox();
            txtpn_info.TextChanged += lblSo_ct_tt_TextChanged;
            PlaceInGrid(GrdLayoutPN, txtpn_info, 0, 2);
            ScrollViewer svSo_ct_tt = new ScrollViewer();
            svSo_ct_tt.ScrollChanged += ScrollViewer_ScrollChanged;
            PlaceInGrid(GrdLayoutPN, svSo_ct_tt, 1, 0);
            Grid.SetColumnSpan(svSo_ct_tt, 3);
            pnlSo_ct_tt = new StackPanel();
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += pnlSo_ct_tt_PreviewMouseLeftButtonUp;
            svSo_ct_tt.Content = pnlSo_ct_tt;

            // Detail tabs
            GrdLayout15 = new GridLayout();
            PlaceInGrid(GrdLayout00, GrdLayout15, 1, 0);
            GrdLayout00.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);

            TabInfo = new XamTabControl();
            ((Selector)TabInfo).SelectionChanged += TabInfo_SelectionChanged;
            PlaceInGrid(GrdLayout15, TabInfo, 0, 0);
            GrdLayout15.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            Grid.SetColumnSpan(TabInfo, 2);

            // Item lines
            tiHT = new TabItemEx();
            TabInfo.Items.Add(tiHT);
            GrdLayoutCT = new GridLayout();
            tiHT.Content = GrdLayoutCT;
            DragDropGrid = new DragDropBasicGridView();
            PlaceInGrid(GrdLayoutCT, DragDropGrid, 0, 0);
            XamDataGridLayout = new Grid();
            PlaceInGrid(GrdLayoutCT, XamDataGridLayout, 1, 0);
            GrdLayoutCT.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            GrdCt = new DataGridView();
            GrdCt.PreviewEditModeEnded += GrdCt_EditModeEnded;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            ((UIElement)GrdCt).PreviewKeyDown += GrdCt_PreviewKeyDown;
            XamDataGridLayout.Children.Add(GrdCt);

            // Costs
            tiCP = new TabItemEx();
            TabInfo.Items.Add(tiCP);
            GrdTongChiPhi = new GridLayout();
            tiCP.Content = GrdTongChiPhi;
            stkCP = new StackPanel();
            PlaceInGrid(GrdTongChiPhi, stkCP, 0, 0);
            GrdMoneyCP = new GridLayout();
            stkCP.Children.Add(GrdMoneyCP);
            GrdInfoCP = new GridLayout();
            PlaceInGrid(GrdMoneyCP, GrdInfoCP, 0, 0);
            Grid.SetColumnSpan(GrdInfoCP, 4);

            tbltk_i = new TextBlock();
            PlaceInGrid(GrdInfoCP, tbltk_i, 0, 0);
            txttk_i = new AutoCompleteTextBox();
            PlaceInGrid(GrdInfoCP, txttk_i, 0, 1);
            tblma_kh_i = new TextBlock();
            PlaceInGrid(GrdInfoCP, tblma_kh_i, 1, 0);
            txtMa_kh_i = new AutoCompleteTextBox();
            txtMa_kh_i.TextChanged += txtMa_kh_i_TextChanged;
            txtMa_kh_i.PreviewLostFocus += txtMa_kh_i_PreviewLostFocus;
            PlaceInGrid(GrdInfoCP, txtMa_kh_i, 1, 1);
            tblTen_kh_cp = new TextBlock();
            PlaceInGrid(GrdInfoCP, tblTen_kh_cp, 1, 2);

            tbltong_cp = new TextBlock();
            PlaceInGrid(GrdMoneyCP, tbltong_cp, 1, 0);
            txttong_cp_nt = new NumericTextBox();
            ((UIElement)txttong_cp_nt).LostFocus += txttong_cp_nt_LostFocus;
            ((UIElement)txttong_cp_nt).GotFocus += txttong_cp_nt_GotFocus;
            PlaceInGrid(GrdMoneyCP, txttong_cp_nt, 1, 1);
            txttong_cp = new NumericTextBox();
            ((UIElement)txttong_cp).LostFocus += txttong_cp_LostFocus;
            ((UIElement)txttong_cp).GotFocus += txttong_cp_GotFocus;
            PlaceInGrid(GrdMoneyCP, txttong_cp, 1, 2);

            tblloai_pb = new TextBlock();
            PlaceInGrid(GrdMoneyCP, tblloai_pb, 2, 0);
            txtloai_pb = new MaskedTextBox();
            ((UIElement)txtloai_pb).LostFocus += txtloai_pb_LostFocus;
            PlaceInGrid(GrdMoneyCP, txtloai_pb, 2, 1);
            btnPhanBo = new Button();
            btnPhanBo.Click += btnPhanBo_Click;
            PlaceInGrid(GrdMoneyCP, btnPhanBo, 2, 3);

            GrdCp = new DataGridView();
            GrdCp.AddNewRecord += GrdCp_AddNewRecord;
            GrdCp.PreviewEditModeEnded += GrdCp_EditModeEnded;
            ((DataPresenterBase)GrdCp).RecordActivated += GrdCp_RecordActivated;
            PlaceInGrid(GrdTongChiPhi, GrdCp, 1, 0);
            GrdTongChiPhi.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);

            // VAT lines
            tiThue = new TabItemEx();
            TabInfo.Items.Add(tiThue);
            GrdLayoutThue = new GridLayout();
            tiThue.Content = GrdLayoutThue;
            DragDropGridGT = new DragDropBasicGridView();
            PlaceInGrid(GrdLayoutThue, DragDropGridGT, 0, 0);
            XamDataGridLayoutGT = new Grid();
            PlaceInGrid(GrdLayoutThue, XamDataGridLayoutGT, 1, 0);
            GrdLayoutThue.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            GrdCtgt = new DataGridView();
            GrdCtgt.PreviewEditModeEnded += GrdCtgt_EditModeEnded;
            GrdCtgt.AddNewRecord += GrdCtgt_AddNewRecord;
            GrdCtgt.RecordDelete += GrdCtgt_RecordDelete;
            ((UIElement)GrdCtgt).KeyUp += GrdCtgt_KeyUp;
            ((UIElement)GrdCtgt).KeyDown += GrdCtgt_KeyDown;
            ((DataPresenterBase)GrdCtgt).RecordActivated += GrdCtgt_RecordActivated;
            XamDataGridLayoutGT.Children.Add(GrdCtgt);

            // Notes
            tabItemNote = new TabItemEx();
            TabInfo.Items.Add(tabItemNote);
            gridlayout50 = new GridLayout();
            tabItemNote.Content = gridlayout50;
            tblGhi_chu = new TextBlock();
            PlaceInGrid(gridlayout50, tblGhi_chu, 0, 0);
            txtghi_chu = new TextBox();
            PlaceInGrid(gridlayout50, txtghi_chu, 0, 1);
            btnDinhkem = new Button();
            btnDinhkem.Click += btnDinhkem_Click;
            PlaceInGrid(gridlayout50, btnDinhkem, 1, 1);

            // Options below the tabs
            stackIsChecked = new StackPanel();
            stackIsChecked.Orientation = Orientation.Horizontal;
            PlaceInGrid(GrdLayout15, stackIsChecked, 1, 0);
            btnChonHDM = new Button();
            btnChonHDM.Click += btnChonHDM_Click;
            stackIsChecked.Children.Add(btnChonHDM);
            ChkGopCTTT30 = new CheckBox();
            stackIsChecked.Children.Add(ChkGopCTTT30);
            ChkSuaTien = new CheckBox();
            ChkSuaTien.Click += ChkSuaTien_Click;
            stackIsChecked.Children.Add(ChkSuaTien);
            tblCtrlTab = new TextBlock();
            stackIsChecked.Children.Add(tblCtrlTab);

            GrdthueCheck = new StackPanel();
            GrdthueCheck.Orientation = Orientation.Horizontal;
            PlaceInGrid(GrdLayout15, GrdthueCheck, 1, 1);
            ChkSuaHtThue = new CheckBox();
            ChkSuaHtThue.Click += ChkSuaHtThue_Click;
            GrdthueCheck.Children.Add(ChkSuaHtThue);
            ChkSuaTienThue = new CheckBox();
            ChkSuaTienThue.Click += ChkSuaTienThue_Click;
            ChkSuaTienThue.Unchecked += ChkSuaTienThue_Unchecked;
            GrdthueCheck.Children.Add(ChkSuaTienThue);

            // Totals
            gbTotal = new GroupBox();
            PlaceInGrid(GrdLayout00, gbTotal, 2, 0);
            GrdLayoutTongDorsarel = new GridLayout();
            gbTotal.Content = GrdLayoutTongDorsarel;

            grdTotal = new GridLayout();
            PlaceInGrid(GrdLayoutTongDorsarel, grdTotal, 0, 0);

            Grd_thue = new GridLayout();
            PlaceInGrid(grdTotal, Grd_thue, 0, 0);

            tblma_thue = new TextBlock();
            PlaceInGrid(Grd_thue, tblma_thue, 0, 0);
            txtMa_thue = new AutoCompleteTextBox();
            txtMa_thue.PreviewLostFocus += txtMa_thue_PreviewLostFocus;
            txtMa_thue.TextChanged += txtMa_thue_TextChanged;
            PlaceInGrid(Grd_thue, txtMa_thue, 0, 1);

            tblThue_suat = new TextBlock();
            PlaceInGrid(Grd_thue, tblThue_suat, 0, 2);
            txtThue_suat = new NumericTextBox();
            ((ValueEditor)txtThue_suat).ValueChanged += txtThue_suat_ValueChanged;
            PlaceInGrid(Grd_thue, txtThue_suat, 0, 3);

            tblTk_thue = new TextBlock();
            PlaceInGrid(Grd_thue, tblTk_thue, 1, 0);
            GrdTkThue = new GridLayout();
            PlaceInGrid(Grd_thue, GrdTkThue, 1, 1);
            Grid.SetColumnSpan(GrdTkThue, 3);
            txtTk_thue_no = new AutoCompleteTextBox();
            txtTk_thue_no.PreviewLostFocus += txtTk_thue_no_PreviewLostFocus;
            PlaceInGrid(GrdTkThue, txtTk_thue_no, 0, 0);
            tblPhan_cach = new TextBlock();
            PlaceInGrid(GrdTkThue, tblPhan_cach, 0, 1);
            txtTk_thue_co = new AutoCompleteTextBox();
            txtTk_thue_co.PreviewLostFocus += txtTk_thue_co_PreviewLostFocus;
            PlaceInGrid(GrdTkThue, txtTk_thue_co, 0, 2);

            tblHan_ck = new TextBlock();
            PlaceInGrid(Grd_thue, tblHan_ck, 2, 0);
            txtma_thck = new AutoCompleteTextBox();
            txtma_thck.PreviewLostFocus += txtma_thck_PreviewLostFocus;
            txtma_thck.TextChanged += txtma_thck_TextChanged;
            PlaceInGrid(Grd_thue, txtma_thck, 2, 1);

            tblHan_tt = new TextBlock();
            PlaceInGrid(Grd_thue, tblHan_tt, 2, 2);
            txtHan_tt = new NumericTextBox();
            ((UIElement)txtHan_tt).LostFocus += txtHan_tt_LostFocus;
            PlaceInGrid(Grd_thue, txtHan_tt, 2, 3);

            GrdLayout22 = new GridLayout();
            PlaceInGrid(grdTotal, GrdLayout22, 1, 0);
            btnSoHD = new Button();
            btnSoHD.Click += btnSoHD_Click;
            PlaceInGrid(GrdLayout22, btnSoHD, 0, 0);
            pnlSo_ct_pb = new StackPanel();
            pnlSo_ct_pb.PreviewMouseLeftButtonUp += pnlSo_ct_pb_PreviewMouseLeftButtonUp;
            PlaceInGrid(GrdLayout22, pnlSo_ct_pb, 0, 1);
            lblSo_ct_pb = new TextBox();
            lblSo_ct_pb.TextChanged += lblSo_ct_pb_TextChanged;
            pnlSo_ct_pb.Children.Add(lblSo_ct_pb);
            grd_TaoPc = new GridLayout();
            PlaceInGrid(GrdLayout22, grd_TaoPc, 0, 2);
            btnTaoPc = new Button();
            btnTaoPc.Click += btnLapPc_Click;
            PlaceInGrid(grd_TaoPc, btnTaoPc, 0, 0);
            lblstt_rec_pc = new TextBlock();
            lblstt_rec_pc.MouseDown += lblstt_rec_pc_MouseDown;
            PlaceInGrid(grd_TaoPc, lblstt_rec_pc, 0, 1);

            GrdLayout21 = new GridLayout();
            PlaceInGrid(GrdLayoutTongDorsarel, GrdLayout21, 0, 1);
            tblt_tien_nt = new TextBlock();
            PlaceInGrid(GrdLayout21, tblt_tien_nt, 0, 0);
            txtT_Tien_nt = new NumericTextBox();
            PlaceInGrid(GrdLayout21, txtT_Tien_nt, 0, 1);
            tblt_cp_nt = new TextBlock();
            PlaceInGrid(GrdLayout21, tblt_cp_nt, 1, 0);
            txtT_cp_nt = new NumericTextBox();
            PlaceInGrid(GrdLayout21, txtT_cp_nt, 1, 1);
            tblt_thue_nt = new TextBlock();
            PlaceInGrid(GrdLayout21, tblt_thue_nt, 2, 0);
            txtT_thue_nt = new NumericTextBox();
            PlaceInGrid(GrdLayout21, txtT_thue_nt, 2, 1);
            tblt_tt_nt = new TextBlock();
            PlaceInGrid(GrdLayout21, tblt_tt_nt, 3, 0);
            txtT_tt_nt = new NumericTextBox();
            PlaceInGrid(GrdLayout21, txtT_tt_nt, 3, 1);

            GrdLayout20 = new GridLayout();
            PlaceInGrid(GrdLayoutTongDorsarel, GrdLayout20, 0, 2);
            txtT_Tien_Nt0 = new NumericTextBox();
            PlaceInGrid(GrdLayout20, txtT_Tien_Nt0, 0, 0);
            txtT_cp_Nt0 = new NumericTextBox();
            PlaceInGrid(GrdLayout20, txtT_cp_Nt0, 1, 0);
            txtT_thue_Nt0 = new NumericTextBox();
            PlaceInGrid(GrdLayout20, txtT_thue_Nt0, 2, 0);
            txtT_tt_Nt0 = new NumericTextBox();
            PlaceInGrid(GrdLayout20, txtT_tt_Nt0, 3, 0);
        }

        /// <summary>
        /// Grows the grid on demand and then adds the element at the given cell. Example: on an
        /// empty grid, row 2 and column 2 add rows 0 to 2 and columns 0 to 2, all Auto-sized; a
        /// later call at (1,1) adds nothing. The caller must not pass an element that is already in
        /// a panel.
        /// </summary>
        private static void PlaceInGrid(Grid grid, UIElement element, int row, int column)
        {
            // New rows and columns get Auto size; callers switch a row to star sizing afterwards
            // when it should take the remaining space.
            while (grid.RowDefinitions.Count <= row)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (grid.ColumnDefinitions.Count <= column)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
        #endregion

        /// <summary>
        /// Pairs the string dstk_no with the decimal amount tien; as a struct it is copied on
        /// assignment, so changing a copy leaves the original unchanged.
        /// </summary>
        private struct TT_Tkkt
        {
            public string dstk_no;
            public decimal tien;
        }
    }
}
