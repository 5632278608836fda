/*
 * Builds the form's WPF control tree in code rather than from markup. InitializeComponent first
 * adds shared binding objects to the form's Resources and hooks the form's record-navigation and
 * editing commands (Cm_Dau, Cm_Moi, Cm_Nhan and the rest) to their V_ handlers. It then creates
 * every control through Add, parent first and children after, storing each one in a field and
 * attaching its event handlers. The handlers in the rest of the partial class reach controls only
 * through these fields, so the fields stay null until InitializeComponent has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using SmCtl = JalroTra;
using IgCtl = Infragistics.Windows.Controls;
using IgEd = Infragistics.Windows.Editors;
using IgDp = Infragistics.Windows.DataPresenter;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Static, so every open instance of the form reads and writes the same two row values.
        /// </summary>
        public static int iRow = 0, OldiRow = 0;
        /// <summary>
        /// Twelve field names gathered in one static array that all instances share.
        /// </summary>
        public static string[] FieldKm = new string[] { "km_ck", "tk_km", "tk_km_i", "t_sl_km", "t_tien_km_nt", "t_tien_km", "t_thue_km_nt", "t_thue_km", "tien_tc_nt", "tien_tc", "t_tt_km_nt", "t_tt_km" };
        /// <summary>
        /// Eight field names in one static array that all instances share, in the same way as
        /// FieldKm.
        /// </summary>
        public static string[] FieldCk = { "tk_ck", "tl_ck", "ck", "ck_nt", "t_ck_nt", "t_ck", "t_tien_sau_ck_nt", "t_tien_sau_ck" };

        /// <summary>
        /// The default value is an empty string. WPF calls StrFilterQsPnPropertyChanged whenever
        /// the effective value of StrFilterQsPn changes on an instance, but not when the same value
        /// is set again.
        /// </summary>
        public static readonly DependencyProperty StrFilterQsPnProperty =
          DependencyProperty.Register(
          "StrFilterQsPn",
          typeof(string),
          typeof(FrmSOCTPN4),
          new UIPropertyMetadata(string.Empty, StrFilterQsPnPropertyChanged)
          );

        /// <summary>
        /// Static like iRow, so this pair keeps its values across instances instead of being reset
        /// for each new form.
        /// </summary>
        private static string last_stt_rec = "";
        private static bool last_group_result = false;

        /// <summary>
        /// Set to this as the first step of InitializeComponent. It lets the setup code name the
        /// form through a field.
        /// </summary>
        internal FrmSOCTPN4 FormMain;

        /// <summary>
        /// Each control field is assigned exactly once, by InitializeComponent, and keeps the
        /// reference that Add returned.
        /// </summary>
        internal SmCtl.GridLayout GrdLayout00;
        internal SmCtl.GridLayout GrdLayout10;
        internal GroupBox gbInfo;
        internal SmCtl.GridLayout GrdLayout25;
        internal TextBlock tblma_kh;
        internal SmCtl.AutoCompleteTextBox txtMa_kh;
        internal TextBlock tblTen_kh;
        internal TextBlock tbldia_chi;
        internal TextBox txtDia_chi;
        internal TextBlock tblma_so_thue;
        internal TextBox txtMaSoThue;
        internal Image img_mst_info;
        internal TextBlock tblong_ba;
        internal TextBox txtOng_ba;
        internal TextBlock tblso_du_kh;
        internal SmCtl.NumericTextBox txtso_du_kh;
        internal TextBlock tbldien_giai;
        internal TextBox txtDien_giai;
        internal TextBlock tblma_nx;
        internal SmCtl.AutoCompleteTextBox txtMa_nx;
        internal TextBlock tblTenTK;
        internal TextBlock tblNVBH;
        internal SmCtl.AutoCompleteTextBox txtMa_bp;
        internal TextBlock txtTen_bp;
        internal GroupBox gbVoucher;
        internal SmCtl.GridLayout GrdVoucher;
        internal TextBlock tblngay_ct_pnf;
        internal SmCtl.DateTextBox txtNgay_ct_pnf;
        internal TextBlock tblngay_lct;
        internal SmCtl.DateTextBox txtngay_lct;
        internal TextBlock tblma_qs_pnf;
        internal SmCtl.AutoCompleteTextBox txtMa_qs_pnf;
        internal TextBlock tblso_ct_pnf;
        internal TextBox txtSo_ct_pnf;
        internal SmCtl.GridLayout GrdLayoutNT;
        internal TextBlock tblTy_gia;
        internal SmCtl.AutoCompleteTextBox cbMa_nt;
        internal SmCtl.ExRateTextBox txtTy_gia;
        internal SmCtl.GridLayout GrdLayoutStatus;
        internal TextBlock tblStatus;
        internal IgEd.XamComboEditor txtStatus;
        internal SmCtl.GridLayout GrdLayout11;
        internal GroupBox gbTax;
        internal SmCtl.GridLayout GrdLayout27;
        internal TextBlock tblNgay_ct;
        internal SmCtl.DateTextBox txtNgay_ct;
        internal TextBlock tblma_qs;
        internal SmCtl.AutoCompleteTextBox txtMa_qs;
        internal TextBlock tblso_ct;
        internal TextBox txtSo_ct;
        internal SmCtl.GridLayout GrdLayout40;
        internal IgCtl.XamTabControl TabInfo;
        internal IgCtl.TabItemEx tabItemHT;
        internal SmCtl.GridLayout GrdLayoutCT;
        internal SmCtl.DragDropBasicGridView DragDropGrid;
        internal Grid XamDataGridLayout;
        internal SmCtl.DataGridView GrdCt;
        internal IgCtl.TabItemEx tabHDDT;
        internal SmCtl.GridLayout gridlayoutHDDT;
        internal SmCtl.GridLayout gridlayoutHDDT10;
        internal TextBlock tblsd_hddt_yn;
        internal SmCtl.MaskedTextBox txtsd_hddt_yn;
        internal TextBlock tblsd_hd_des;
        internal TextBlock tblmau_hddt;
        internal TextBox txtmau_hddt;
        internal TextBlock tblso_seri_hddt;
        internal TextBox txtky_hieu;
        internal TextBlock tblso_ct_hddt;
        internal TextBox txtso_ct_hddt;
        internal TextBlock tblstatus_hddt;
        internal SmCtl.MaskedTextBox txtstatus;
        internal TextBlock tblstatus_des;
        internal TextBlock tblty_gia_hd;
        internal SmCtl.ExRateTextBox txtTy_gia_hd;
        internal TextBox txtTy_gia_hd1;
        internal TextBlock tblemail_hddt;
        internal TextBox txtemail_hddt;
        internal CheckBox ChkIsRecieve_Mail;
        internal Button btnHuyHDDT3;
        internal TextBlock tblm_gc_hddt_td1;
        internal TextBox txtm_gc_hddt_td1;
        internal TextBlock tblm_gc_hddt_td2;
        internal TextBox txtm_gc_hddt_td2;
        internal TextBlock tblm_gc_hddt_td3;
        internal TextBox txtm_gc_hddt_td3;
        internal TextBlock tblreason;
        internal TextBox txtreason;
        internal TextBlock tblxuly_hddt;
        internal SmCtl.MaskedTextBox txtxuly;
        internal TextBlock tblxuly_des;
        internal TextBlock tblghi_chu_hddt;
        internal TextBox txtghi_chu_hddt;
        internal IgCtl.TabItemEx tabItemNote;
        internal SmCtl.GridLayout gridlayout50;
        internal SmCtl.GridLayout Gridbs;
        internal TextBlock tblma_dv_mua;
        internal TextBox txtma_dv_mua;
        internal TextBlock tblso_cmnd;
        internal TextBox txtso_cmnd;
        internal TextBlock tblso_hc;
        internal TextBox txtso_hc;
        internal TextBlock lbNhom_hh;
        internal TextBox txtNhom_hh;
        internal TextBlock tblkh_mau_hd;
        internal SmCtl.AutoCompleteTextBox txtkh_mau_hd;
        internal TextBlock tblSo_seri0;
        internal TextBox txtSo_seri0;
        internal TextBlock tblGhi_chu_thue;
        internal TextBox txtGc_thue;
        internal TextBlock tblGhi_chu;
        internal TextBox txtghi_chu;
        internal TextBlock tblgc_td4;
        internal TextBox txtgc_td4;
        internal TextBlock tblgc_td5;
        internal TextBox txtgc_td5;
        internal TextBlock tblgc_td6;
        internal TextBox txtgc_td6;
        internal TextBlock tblgc_td7;
        internal TextBox txtgc_td7;
        internal TextBlock tblgc_td8;
        internal TextBox txtgc_td8;
        internal TextBlock tblgc_td9;
        internal TextBox txtgc_td9;
        internal Button btnKH_Thue;
        internal Button btnCap_nhat;
        internal CheckBox txtkhong_post_thue_gc;
        internal CheckBox txtsua_kh_thue;
        internal GroupBox Grdgroup_gc;
        internal SmCtl.GridLayout GrdInfo_gc;
        internal TextBlock tblTen_kh_gc;
        internal TextBox txtTen_kh_gc;
        internal TextBlock tblDia_chi_gc;
        internal TextBox txtDia_chi_gc;
        internal TextBlock tblMa_so_thue_gc;
        internal TextBox txtMa_so_thue_gc;
        internal TextBlock tblemail_hddt_gc;
        internal TextBox txtemail_hddt_gc;
        internal IgCtl.TabItemEx tabItemTT;
        internal SmCtl.DragDropBasicGridView DragDropGridTT;
        internal Grid XamDataGridLayoutTT;
        internal SmCtl.DataGridView GrdTT;
        internal StackPanel stackIsCheckedSuaTien;
        internal CheckBox ChkSuaTien;
        internal CheckBox ChkNhapGiaTB;
        internal TextBlock tblCtrlTab;
        internal SmCtl.GridLayout GrdLayout12;
        internal StackPanel stackIsCheckedSuaThue;
        internal CheckBox ChkSuaHtThue;
        internal CheckBox ChkSuaTienThue;
        internal CheckBox ChkTinhThueTruocCK;
        internal CheckBox ChkThueDauVao;
        internal CheckBox ChkCo_km;
        internal CheckBox ChkCo_ck;
        internal GroupBox gbTotal;
        internal SmCtl.GridLayout GrdLayout30;
        internal SmCtl.GridLayout GrdLayout23;
        internal SmCtl.GridLayout GrdMaThue;
        internal TextBlock tblMa_thue;
        internal SmCtl.AutoCompleteTextBox txtMa_thue;
        internal TextBlock tblThue_suat;
        internal SmCtl.NumericTextBox txtThue_suat;
        internal TextBlock tblTk_thue;
        internal SmCtl.GridLayout GrdTkThue;
        internal SmCtl.AutoCompleteTextBox txtTk_thue_no;
        internal TextBlock tblPhan_cach;
        internal SmCtl.AutoCompleteTextBox txtTk_thue_co;
        internal Button btnSoHD;
        internal StackPanel pnlSo_ct_tt;
        internal TextBox lblSo_ct_tt;
        internal SmCtl.GridLayout GrdLayout22;
        internal TextBlock tblHt_tt;
        internal TextBox txtHt_tt;
        internal Button btnThongTin;
        internal SmCtl.GridLayout GrdLayout21;
        internal TextBlock tblT_tien_nt2;
        internal SmCtl.NumericTextBox txtT_Tien_nt2;
        internal TextBlock tblT_thue_nt;
        internal SmCtl.NumericTextBox txtT_thue_nt;
        internal TextBlock tblT_ck_nt;
        internal SmCtl.NumericTextBox txtT_ck_nt;
        internal TextBlock tblt_tt_nt;
        internal SmCtl.NumericTextBox txtT_tt_nt;
        internal SmCtl.GridLayout GrdLayout20;
        internal SmCtl.NumericTextBox txtT_Tien2;
        internal SmCtl.NumericTextBox txtT_thue;
        internal SmCtl.NumericTextBox txtT_ck;
        internal SmCtl.NumericTextBox txtT_tt;

        /// <summary>
        /// Must run once per instance and before any handler fires. Running it a second time would
        /// throw, because ResourceDictionary.Add rejects a key that already exists, and if it did
        /// not throw every event would get a second handler. Parents are created before their
        /// children because Add attaches each child at creation. For example, gbInfo has to exist
        /// before GrdLayout25 can be placed in it. Where the code casts to UIElement, ValueEditor,
        /// Selector or DataPresenterBase, the cast picks the event declared on that base type. The
        /// TextBlock created with a null name stays local, and only its Image child is kept in a
        /// field.
        /// </summary>
        public void InitializeComponent()
        {
            FormMain = this;
            FormMain.Resources.Add("IsInEditMode", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Ma_nt0", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Lan0", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedSua_tien", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedPn_gia_tb", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedCo_km", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedCo_ck", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedSua_Thue", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedSua_tkthue", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsInEInvoice", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("IsCanEditHTTT", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Ma_nt1", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("CustomerNameFieldEditable", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("SuaThongtinOngBa", new SmCtl.CodeValueBindingObject());
            FormMain.Resources.Add("sd2dvt", new SmCtl.CodeValueBindingObject());
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Tim += V_Tim;
            FormMain.Cm_In += V_In;
            FormMain.PreviewKeyDown += FormMain_PreviewKeyDown;
            FormMain.EditModeEnded += FormMain_EditModeEnded;

            GrdLayout00 = Add<SmCtl.GridLayout>(this, "GrdLayout00");

            // Customer and voucher header
            GrdLayout10 = Add<SmCtl.GridLayout>(GrdLayout00, "GrdLayout10");
            gbInfo = Add<GroupBox>(GrdLayout10, "gbInfo");
            GrdLayout25 = Add<SmCtl.GridLayout>(gbInfo, "GrdLayout25");
            tblma_kh = Add<TextBlock>(GrdLayout25, "tblma_kh");
            txtMa_kh = Add<SmCtl.AutoCompleteTextBox>(GrdLayout25, "txtMa_kh");
            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;
            tblTen_kh = Add<TextBlock>(GrdLayout25, "tblTen_kh");
            tbldia_chi = Add<TextBlock>(GrdLayout25, "tbldia_chi");
            txtDia_chi = Add<TextBox>(GrdLayout25, "txtDia_chi");
            txtDia_chi.GotFocus += txtDia_chi_GotFocus;
            tblma_so_thue = Add<TextBlock>(GrdLayout25, "tblma_so_thue");
            txtMaSoThue = Add<TextBox>(GrdLayout25, "txtMaSoThue");
            TextBlock mstUpdate = Add<TextBlock>(GrdLayout25, null);
            mstUpdate.ToolTipOpening += btn_mst_update_ToolTipOpening;
            mstUpdate.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
            img_mst_info = Add<Image>(mstUpdate, "img_mst_info");
            tblong_ba = Add<TextBlock>(GrdLayout25, "tblong_ba");
            txtOng_ba = Add<TextBox>(GrdLayout25, "txtOng_ba");
            tblso_du_kh = Add<TextBlock>(GrdLayout25, "tblso_du_kh");
            txtso_du_kh = Add<SmCtl.NumericTextBox>(GrdLayout25, "txtso_du_kh");
            tbldien_giai = Add<TextBlock>(GrdLayout25, "tbldien_giai");
            txtDien_giai = Add<TextBox>(GrdLayout25, "txtDien_giai");
            tblma_nx = Add<TextBlock>(GrdLayout25, "tblma_nx");
            txtMa_nx = Add<SmCtl.AutoCompleteTextBox>(GrdLayout25, "txtMa_nx");
            txtMa_nx.PreviewLostFocus += txtMa_nx_PreviewLostFocus;
            tblTenTK = Add<TextBlock>(GrdLayout25, "tblTenTK");
            tblNVBH = Add<TextBlock>(GrdLayout25, "tblNVBH");
            txtMa_bp = Add<SmCtl.AutoCompleteTextBox>(GrdLayout25, "txtMa_bp");
            txtMa_bp.PreviewLostFocus += txtMa_bp_PreviewLostFocus;
            txtTen_bp = Add<TextBlock>(GrdLayout25, "txtTen_bp");

            gbVoucher = Add<GroupBox>(GrdLayout10, "gbVoucher");
            GrdVoucher = Add<SmCtl.GridLayout>(gbVoucher, "GrdVoucher");
            tblngay_ct_pnf = Add<TextBlock>(GrdVoucher, "tblngay_ct_pnf");
            txtNgay_ct_pnf = Add<SmCtl.DateTextBox>(GrdVoucher, "txtNgay_ct_pnf");
            ((UIElement)txtNgay_ct_pnf).LostFocus += txtNgay_ct_pnf_LostFocus;
            ((IgEd.ValueEditor)txtNgay_ct_pnf).ValueChanged += txtNgay_ct_pnf_ValueChanged;
            tblngay_lct = Add<TextBlock>(GrdVoucher, "tblngay_lct");
            txtngay_lct = Add<SmCtl.DateTextBox>(GrdVoucher, "txtngay_lct");
            ((UIElement)txtngay_lct).GotFocus += txtngay_lct_GotFocus;
            ((UIElement)txtngay_lct).LostFocus += txtngay_lct_LostFocus;
            tblma_qs_pnf = Add<TextBlock>(GrdVoucher, "tblma_qs_pnf");
            txtMa_qs_pnf = Add<SmCtl.AutoCompleteTextBox>(GrdVoucher, "txtMa_qs_pnf");
            txtMa_qs_pnf.PreviewLostFocus += txtMa_qs_pnf_PreviewLostFocus;
            tblso_ct_pnf = Add<TextBlock>(GrdVoucher, "tblso_ct_pnf");
            txtSo_ct_pnf = Add<TextBox>(GrdVoucher, "txtSo_ct_pnf");
            txtSo_ct_pnf.GotFocus += txtSo_ct_pnf_GotFocus;
            GrdLayoutNT = Add<SmCtl.GridLayout>(GrdVoucher, "GrdLayoutNT");
            tblTy_gia = Add<TextBlock>(GrdLayoutNT, "tblTy_gia");
            cbMa_nt = Add<SmCtl.AutoCompleteTextBox>(GrdLayoutNT, "cbMa_nt");
            cbMa_nt.PreviewLostFocus += cbMa_nt_PreviewLostFocus;
            txtTy_gia = Add<SmCtl.ExRateTextBox>(GrdLayoutNT, "txtTy_gia");
            ((UIElement)txtTy_gia).GotFocus += txtTy_gia_GotFocus;
            ((UIElement)txtTy_gia).LostFocus += txtTy_gia_LostFocus;
            GrdLayoutStatus = Add<SmCtl.GridLayout>(GrdVoucher, "GrdLayoutStatus");
            tblStatus = Add<TextBlock>(GrdLayoutStatus, "tblStatus");
            txtStatus = Add<IgEd.XamComboEditor>(GrdLayoutStatus, "txtStatus");

            // Tax invoice header
            GrdLayout11 = Add<SmCtl.GridLayout>(GrdLayout00, "GrdLayout11");
            gbTax = Add<GroupBox>(GrdLayout11, "gbTax");
            GrdLayout27 = Add<SmCtl.GridLayout>(gbTax, "GrdLayout27");
            tblNgay_ct = Add<TextBlock>(GrdLayout27, "tblNgay_ct");
            txtNgay_ct = Add<SmCtl.DateTextBox>(GrdLayout27, "txtNgay_ct");
            tblma_qs = Add<TextBlock>(GrdLayout27, "tblma_qs");
            txtMa_qs = Add<SmCtl.AutoCompleteTextBox>(GrdLayout27, "txtMa_qs");
            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            tblso_ct = Add<TextBlock>(GrdLayout27, "tblso_ct");
            txtSo_ct = Add<TextBox>(GrdLayout27, "txtSo_ct");

            // Tabs
            GrdLayout40 = Add<SmCtl.GridLayout>(GrdLayout00, "GrdLayout40");
            TabInfo = Add<IgCtl.XamTabControl>(GrdLayout40, "TabInfo");
            ((Selector)TabInfo).SelectionChanged += TabInfo_SelectionChanged;

            tabItemHT = Add<IgCtl.TabItemEx>(TabInfo, "tabItemHT");
            GrdLayoutCT = Add<SmCtl.GridLayout>(tabItemHT, "GrdLayoutCT");
            DragDropGrid = Add<SmCtl.DragDropBasicGridView>(GrdLayoutCT, "DragDropGrid");
            XamDataGridLayout = Add<Grid>(DragDropGrid, "XamDataGridLayout");
            GrdCt = Add<SmCtl.DataGridView>(XamDataGridLayout, "GrdCt");
            GrdCt.PreviewEditModeEnded += GrdCt_EditModeEnded;
            ((IgDp.DataPresenterBase)GrdCt).CellDeactivating += GrdCt_CellDeactivating;
            ((IgDp.DataPresenterBase)GrdCt).EditModeStarted += GrdCt_EditModeStarted;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            ((UIElement)GrdCt).PreviewKeyDown += GrdCt_PreviewKeyDown;
            ((UIElement)GrdCt).KeyUp += GrdCt_KeyUp;
            ((UIElement)GrdCt).KeyDown += GrdCt_KeyDown;

            tabHDDT = Add<IgCtl.TabItemEx>(TabInfo, "tabHDDT");
            gridlayoutHDDT = Add<SmCtl.GridLayout>(tabHDDT, "gridlayoutHDDT");
            gridlayoutHDDT10 = Add<SmCtl.GridLayout>(gridlayoutHDDT, "gridlayoutHDDT10");
            tblsd_hddt_yn = Add<TextBlock>(gridlayoutHDDT10, "tblsd_hddt_yn");
            txtsd_hddt_yn = Add<SmCtl.MaskedTextBox>(gridlayoutHDDT10, "txtsd_hddt_yn");
            ((UIElement)txtsd_hddt_yn).LostFocus += txtsd_hddt_yn_LostFocus;
            tblsd_hd_des = Add<TextBlock>(gridlayoutHDDT10, "tblsd_hd_des");
            tblmau_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblmau_hddt");
            txtmau_hddt = Add<TextBox>(gridlayoutHDDT10, "txtmau_hddt");
            tblso_seri_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblso_seri_hddt");
            txtky_hieu = Add<TextBox>(gridlayoutHDDT10, "txtky_hieu");
            tblso_ct_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblso_ct_hddt");
            txtso_ct_hddt = Add<TextBox>(gridlayoutHDDT10, "txtso_ct_hddt");
            tblstatus_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblstatus_hddt");
            txtstatus = Add<SmCtl.MaskedTextBox>(gridlayoutHDDT10, "txtstatus");
            tblstatus_des = Add<TextBlock>(gridlayoutHDDT10, "tblstatus_des");
            tblty_gia_hd = Add<TextBlock>(gridlayoutHDDT10, "tblty_gia_hd");
            txtTy_gia_hd = Add<SmCtl.ExRateTextBox>(gridlayoutHDDT10, "txtTy_gia_hd");
            txtTy_gia_hd1 = Add<TextBox>(gridlayoutHDDT10, "txtTy_gia_hd1");
            tblemail_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblemail_hddt");
            txtemail_hddt = Add<TextBox>(gridlayoutHDDT10, "txtemail_hddt");
            ChkIsRecieve_Mail = Add<CheckBox>(gridlayoutHDDT10, "ChkIsRecieve_Mail");
            ChkIsRecieve_Mail.Click += ChkIsRecieve_Mail_Click;
            btnHuyHDDT3 = Add<Button>(gridlayoutHDDT10, "btnHuyHDDT3");
            btnHuyHDDT3.Click += btnHuyHDDT3_Click;
            tblm_gc_hddt_td1 = Add<TextBlock>(gridlayoutHDDT10, "tblm_gc_hddt_td1");
            txtm_gc_hddt_td1 = Add<TextBox>(gridlayoutHDDT10, "txtm_gc_hddt_td1");
            tblm_gc_hddt_td2 = Add<TextBlock>(gridlayoutHDDT10, "tblm_gc_hddt_td2");
            txtm_gc_hddt_td2 = Add<TextBox>(gridlayoutHDDT10, "txtm_gc_hddt_td2");
            tblm_gc_hddt_td3 = Add<TextBlock>(gridlayoutHDDT10, "tblm_gc_hddt_td3");
            txtm_gc_hddt_td3 = Add<TextBox>(gridlayoutHDDT10, "txtm_gc_hddt_td3");
            tblreason = Add<TextBlock>(gridlayoutHDDT10, "tblreason");
            txtreason = Add<TextBox>(gridlayoutHDDT10, "txtreason");
            tblxuly_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblxuly_hddt");
            txtxuly = Add<SmCtl.MaskedTextBox>(gridlayoutHDDT10, "txtxuly");
            tblxuly_des = Add<TextBlock>(gridlayoutHDDT10, "tblxuly_des");
            tblghi_chu_hddt = Add<TextBlock>(gridlayoutHDDT10, "tblghi_chu_hddt");
            txtghi_chu_hddt = Add<TextBox>(gridlayoutHDDT10, "txtghi_chu_hddt");
            txtghi_chu_hddt.LostFocus += txtghi_chu_hddt_LostFocus;

            tabItemNote = Add<IgCtl.TabItemEx>(TabInfo, "tabItemNote");
            gridlayout50 = Add<SmCtl.GridLayout>(tabItemNote, "gridlayout50");
            Gridbs = Add<SmCtl.GridLayout>(gridlayout50, "Gridbs");
            tblma_dv_mua = Add<TextBlock>(Gridbs, "tblma_dv_mua");
            txtma_dv_mua = Add<TextBox>(Gridbs, "txtma_dv_mua");
            tblso_cmnd = Add<TextBlock>(Gridbs, "tblso_cmnd");
            txtso_cmnd = Add<TextBox>(Gridbs, "txtso_cmnd");
            tblso_hc = Add<TextBlock>(Gridbs, "tblso_hc");
            txtso_hc = Add<TextBox>(Gridbs, "txtso_hc");
            lbNhom_hh = Add<TextBlock>(Gridbs, "lbNhom_hh");
            txtNhom_hh = Add<TextBox>(Gridbs, "txtNhom_hh");
            txtNhom_hh.KeyDown += txtNhom_hang_KeyDown;
            tblkh_mau_hd = Add<TextBlock>(Gridbs, "tblkh_mau_hd");
            txtkh_mau_hd = Add<SmCtl.AutoCompleteTextBox>(Gridbs, "txtkh_mau_hd");
            tblSo_seri0 = Add<TextBlock>(Gridbs, "tblSo_seri0");
            txtSo_seri0 = Add<TextBox>(Gridbs, "txtSo_seri0");
            tblGhi_chu_thue = Add<TextBlock>(Gridbs, "tblGhi_chu_thue");
            txtGc_thue = Add<TextBox>(Gridbs, "txtGc_thue");
            tblGhi_chu = Add<TextBlock>(Gridbs, "tblGhi_chu");
            txtghi_chu = Add<TextBox>(Gridbs, "txtghi_chu");
            tblgc_td4 = Add<TextBlock>(Gridbs, "tblgc_td4");
            txtgc_td4 = Add<TextBox>(Gridbs, "txtgc_td4");
            tblgc_td5 = Add<TextBlock>(Gridbs, "tblgc_td5");
            txtgc_td5 = Add<TextBox>(Gridbs, "txtgc_td5");
            tblgc_td6 = Add<TextBlock>(Gridbs, "tblgc_td6");
            txtgc_td6 = Add<TextBox>(Gridbs, "txtgc_td6");
            tblgc_td7 = Add<TextBlock>(Gridbs, "tblgc_td7");
            txtgc_td7 = Add<TextBox>(Gridbs, "txtgc_td7");
            tblgc_td8 = Add<TextBlock>(Gridbs, "tblgc_td8");
            txtgc_td8 = Add<TextBox>(Gridbs, "txtgc_td8");
            tblgc_td9 = Add<TextBlock>(Gridbs, "tblgc_td9");
            txtgc_td9 = Add<TextBox>(Gridbs, "txtgc_td9");
            btnKH_Thue = Add<Button>(Gridbs, "btnKH_Thue");
            btnKH_Thue.Click += btnKH_Thue_Click;
            btnCap_nhat = Add<Button>(Gridbs, "btnCap_nhat");
            btnCap_nhat.Click += btnCap_nhat_Click;
            txtkhong_post_thue_gc = Add<CheckBox>(Gridbs, "txtkhong_post_thue_gc");
            txtsua_kh_thue = Add<CheckBox>(Gridbs, "txtsua_kh_thue");
            txtsua_kh_thue.Checked += txtsua_kh_thue_Checked;
            txtsua_kh_thue.Unchecked += txtsua_kh_thue_Unchecked;
            Grdgroup_gc = Add<GroupBox>(gridlayout50, "Grdgroup_gc");
            GrdInfo_gc = Add<SmCtl.GridLayout>(Grdgroup_gc, "GrdInfo_gc");
            tblTen_kh_gc = Add<TextBlock>(GrdInfo_gc, "tblTen_kh_gc");
            txtTen_kh_gc = Add<TextBox>(GrdInfo_gc, "txtTen_kh_gc");
            tblDia_chi_gc = Add<TextBlock>(GrdInfo_gc, "tblDia_chi_gc");
            txtDia_chi_gc = Add<TextBox>(GrdInfo_gc, "txtDia_chi_gc");
            tblMa_so_thue_gc = Add<TextBlock>(GrdInfo_gc, "tblMa_so_thue_gc");
            txtMa_so_thue_gc = Add<TextBox>(GrdInfo_gc, "txtMa_so_thue_gc");
            tblemail_hddt_gc = Add<TextBlock>(GrdInfo_gc, "tblemail_hddt_gc");
            txtemail_hddt_gc = Add<TextBox>(GrdInfo_gc, "txtemail_hddt_gc");

            tabItemTT = Add<IgCtl.TabItemEx>(TabInfo, "tabItemTT");
            DragDropGridTT = Add<SmCtl.DragDropBasicGridView>(tabItemTT, "DragDropGridTT");
            XamDataGridLayoutTT = Add<Grid>(DragDropGridTT, "XamDataGridLayoutTT");
            GrdTT = Add<SmCtl.DataGridView>(XamDataGridLayoutTT, "GrdTT");

            stackIsCheckedSuaTien = Add<StackPanel>(GrdLayout40, "stackIsCheckedSuaTien");
            ChkSuaTien = Add<CheckBox>(stackIsCheckedSuaTien, "ChkSuaTien");
            ChkSuaTien.Click += ChkSuaTien_Click;
            ChkNhapGiaTB = Add<CheckBox>(stackIsCheckedSuaTien, "ChkNhapGiaTB");
            ChkNhapGiaTB.Click += ChkNhapGiaTB_Click;
            tblCtrlTab = Add<TextBlock>(GrdLayout40, "tblCtrlTab");

            // Options and totals
            GrdLayout12 = Add<SmCtl.GridLayout>(GrdLayout00, "GrdLayout12");
            stackIsCheckedSuaThue = Add<StackPanel>(GrdLayout12, "stackIsCheckedSuaThue");
            ChkSuaHtThue = Add<CheckBox>(stackIsCheckedSuaThue, "ChkSuaHtThue");
            ChkSuaHtThue.Click += ChkSuaHtThue_Click;
            ChkSuaTienThue = Add<CheckBox>(stackIsCheckedSuaThue, "ChkSuaTienThue");
            ChkSuaTienThue.Click += ChkSuaTienThue_Click;
            ChkSuaTienThue.Unchecked += ChkSuaTienThue_Unchecked;
            ChkTinhThueTruocCK = Add<CheckBox>(stackIsCheckedSuaThue, "ChkTinhThueTruocCK");
            ChkTinhThueTruocCK.Click += ChkTinhThueTruocCK_Click;
            ChkThueDauVao = Add<CheckBox>(stackIsCheckedSuaThue, "ChkThueDauVao");
            ChkCo_km = Add<CheckBox>(stackIsCheckedSuaThue, "ChkCo_km");
            ChkCo_km.Checked += ChkCo_km_Checked;
            ChkCo_km.Unchecked += ChkCo_km_Unchecked;
            ChkCo_km.Click += ChkCo_km_Click;
            ChkCo_ck = Add<CheckBox>(stackIsCheckedSuaThue, "ChkCo_ck");
            ChkCo_ck.Checked += ChkCo_ck_Checked;
            ChkCo_ck.Unchecked += ChkCo_ck_Unchecked;
            ChkCo_ck.Click += ChkCo_ck_Click;

            gbTotal = Add<GroupBox>(GrdLayout12, "gbTotal");
            GrdLayout30 = Add<SmCtl.GridLayout>(gbTotal, "GrdLayout30");
            GrdLayout23 = Add<SmCtl.GridLayout>(GrdLayout30, "GrdLayout23");
            GrdMaThue = Add<SmCtl.GridLayout>(GrdLayout23, "GrdMaThue");
            tblMa_thue = Add<TextBlock>(GrdMaThue, "tblMa_thue");
            txtMa_thue = Add<SmCtl.AutoCompleteTextBox>(GrdMaThue, "txtMa_thue");
            txtMa_thue.PreviewLostFocus += txtMa_thue_PreviewLostFocus;
            tblThue_suat = Add<TextBlock>(GrdMaThue, "tblThue_suat");
            txtThue_suat = Add<SmCtl.NumericTextBox>(GrdMaThue, "txtThue_suat");
            tblTk_thue = Add<TextBlock>(GrdMaThue, "tblTk_thue");
            GrdTkThue = Add<SmCtl.GridLayout>(GrdMaThue, "GrdTkThue");
            txtTk_thue_no = Add<SmCtl.AutoCompleteTextBox>(GrdTkThue, "txtTk_thue_no");
            txtTk_thue_no.PreviewLostFocus += txtTk_thue_no_PreviewLostFocus;
            tblPhan_cach = Add<TextBlock>(GrdTkThue, "tblPhan_cach");
            txtTk_thue_co = Add<SmCtl.AutoCompleteTextBox>(GrdTkThue, "txtTk_thue_co");
            btnSoHD = Add<Button>(GrdLayout23, "btnSoHD");
            btnSoHD.Click += btnSoHD_Click;
            pnlSo_ct_tt = Add<StackPanel>(GrdLayout23, "pnlSo_ct_tt");
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += pnlSo_ct_tt_PreviewMouseLeftButtonUp;
            lblSo_ct_tt = Add<TextBox>(pnlSo_ct_tt, "lblSo_ct_tt");
            lblSo_ct_tt.TextChanged += lblSo_ct_tt_TextChanged;

            GrdLayout22 = Add<SmCtl.GridLayout>(GrdLayout30, "GrdLayout22");
            tblHt_tt = Add<TextBlock>(GrdLayout22, "tblHt_tt");
            txtHt_tt = Add<TextBox>(GrdLayout22, "txtHt_tt");
            txtHt_tt.PreviewLostKeyboardFocus += txtHt_tt_PreviewLostKeyboardFocus;
            txtHt_tt.LostFocus += txtHt_tt_LostFocus;
            btnThongTin = Add<Button>(GrdLayout22, "btnThongTin");
            btnThongTin.Click += btnThongTin_Click;

            GrdLayout21 = Add<SmCtl.GridLayout>(GrdLayout30, "GrdLayout21");
            tblT_tien_nt2 = Add<TextBlock>(GrdLayout21, "tblT_tien_nt2");
            txtT_Tien_nt2 = Add<SmCtl.NumericTextBox>(GrdLayout21, "txtT_Tien_nt2");
            tblT_thue_nt = Add<TextBlock>(GrdLayout21, "tblT_thue_nt");
            txtT_thue_nt = Add<SmCtl.NumericTextBox>(GrdLayout21, "txtT_thue_nt");
            ((UIElement)txtT_thue_nt).LostFocus += txtT_thue_nt_LostFocus;
            tblT_ck_nt = Add<TextBlock>(GrdLayout21, "tblT_ck_nt");
            txtT_ck_nt = Add<SmCtl.NumericTextBox>(GrdLayout21, "txtT_ck_nt");
            tblt_tt_nt = Add<TextBlock>(GrdLayout21, "tblt_tt_nt");
            txtT_tt_nt = Add<SmCtl.NumericTextBox>(GrdLayout21, "txtT_tt_nt");

            GrdLayout20 = Add<SmCtl.GridLayout>(GrdLayout30, "GrdLayout20");
            txtT_Tien2 = Add<SmCtl.NumericTextBox>(GrdLayout20, "txtT_Tien2");
            txtT_thue = Add<SmCtl.NumericTextBox>(GrdLayout20, "txtT_thue");
            ((UIElement)txtT_thue).LostFocus += txtT_thue_LostFocus;
            txtT_ck = Add<SmCtl.NumericTextBox>(GrdLayout20, "txtT_ck");
            txtT_tt = Add<SmCtl.NumericTextBox>(GrdLayout20, "txtT_tt");
        }

        /// <summary>
        /// Creates a T, names it if asked, and appends it to the parent. The caller keeps the
        /// returned reference in a field. Setting Name in code does not register the element with a
        /// NameScope, so FindName will not locate it. A content-style parent such as a GroupBox or
        /// a tab item accepts only one child through IAddChild, which is why each such parent here
        /// gets a single layout grid.
        /// </summary>
        private static T Add<T>(object parent, string name) where T : FrameworkElement, new()
        {
            // The new() constraint is what allows this call, so T must have a public parameterless
            // constructor.
            T child = new T();
            // A null name leaves Name at its default. The same default is kept for the unnamed
            // TextBlock that wraps the tax-code info image.
            if (name != null)
                child.Name = name;
            // Panels, content controls and TextBlock all implement IAddChild. TextBlock wraps the
            // added Image in an inline container, which is how img_mst_info ends up inside
            // mstUpdate.
            IAddChild host = parent as IAddChild;
            // If the parent does not implement IAddChild, the child is still created, named and
            // returned, but it is never attached to the visual tree.
            if (host != null)
                host.AddChild(child);
            // The child is returned whether or not it was attached, so the caller's field is
            // always non-null after this call.
            return child;
        }
    }
}
