/*
 * Builds the form's whole control tree in code. The constructor calls InitializeComponent, which
 * first hooks the form's command, load, edit-end and key events, then creates every control from
 * the outermost to the innermost. Each control is made by AddControl, which names it, attaches it
 * to its parent through AddChild and returns it. The result is stored in an internal field, so
 * other parts of this partial class can reach it, and the control's event handlers are attached
 * right after it is created. The tree is one root layout holding three parts: the header groups, a
 * tab control with its editing panels, and the totals group.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using SmVoucherLib;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmErrorLib;
using System.Data.SqlClient;
using Microsoft.Win32;
using SmWeb;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra.HyperLinkText;
using ArapLib;
using WpfControls = System.Windows.Controls;
using SmControls = JalroTra;
namespace ARCTHD8
{
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// Static, so every instance of this form shares one value instead of each window keeping
        /// its own.
        /// </summary>
        public static int iRow = 0;

        #region ====== Khởi tạo =====

            public FrmArcthd1()
            {
                // Until this call returns, every control field below is null, so nothing that
                // touches a control may run before it.
                InitializeComponent();
            }

        #endregion ====== Khởi tạo =====

        #region ====== Giao diện =====

        /// <summary>
        /// Set to this at the start of InitializeComponent, so it is just another reference to the
        /// form itself.
        /// </summary>
        internal FrmArcthd1 FormMain;
        internal SmControls.GridLayout GrdLayout00;
        internal SmControls.GridLayout GrdPh;
        internal WpfControls.GroupBox gbInfo;
        internal SmControls.GridLayout GrdLayout10;
        internal WpfControls.TextBlock tblma_kh;
        internal SmControls.AutoCompleteTextBox txtMa_kh;
        internal WpfControls.TextBlock txtTen_kh;
        internal WpfControls.TextBlock tbldia_chi;
        internal WpfControls.TextBox txtDia_chi;
        internal WpfControls.TextBlock tblma_so_thue;
        internal WpfControls.TextBox txtma_so_thue;
        /// <summary>
        /// This image is not placed in the layout directly. It sits as an inline element inside an
        /// unnamed TextBlock. That TextBlock's ToolTip is set to an empty string because WPF raises
        /// ToolTipOpening only when ToolTip is not null.
        /// </summary>
        internal WpfControls.Image img_mst_info;
        internal WpfControls.TextBlock tblong_ba;
        internal WpfControls.TextBox txtOng_ba;
        internal WpfControls.TextBlock tblSoDuKH;
        internal SmControls.NumericTextBox txtSoDuKH;
        internal WpfControls.TextBlock tbldien_giai;
        internal WpfControls.TextBox txtDien_giai;
        internal WpfControls.TextBlock tblma_nx;
        internal SmControls.AutoCompleteTextBox txtMa_nx;
        internal WpfControls.TextBlock txtTen_nx;
        internal WpfControls.TextBlock tblma_bp;
        internal SmControls.AutoCompleteTextBox txtma_bp;
        internal WpfControls.TextBlock lblTenNVBH;
        internal WpfControls.GroupBox gbVoucher;
        internal SmControls.GridLayout GrdVoucher;
        internal WpfControls.TextBlock tblngay_ct;
        internal SmControls.DateTextBox txtNgay_ct;
        internal WpfControls.TextBlock tblngay_lhd;
        internal SmControls.DateTextBox txtNgay_lhd;
        internal WpfControls.TextBlock tblma_qs;
        internal SmControls.AutoCompleteTextBox txtMa_qs;
        internal WpfControls.TextBlock tblso_ct;
        internal WpfControls.TextBox txtSo_ct;
        internal SmControls.GridLayout GrNT;
        internal WpfControls.TextBlock tblty_gia;
        internal SmControls.AutoCompleteTextBox txtMa_nt;
        internal SmControls.ExRateTextBox txtTy_gia;
        internal SmControls.GridLayout GrStatus;
        internal WpfControls.TextBlock tblstatus;
        internal Infragistics.Windows.Editors.XamComboEditor txtStatus;
        internal WpfControls.TextBox txtLan_In;
        internal SmControls.GridLayout GrdLayout37;
        /// <summary>
        /// Its tabs are added in this order: tabItemHT, tabHDDT, tabItemTTgc. Tab order follows the
        /// order of the AddControl calls.
        /// </summary>
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        internal Infragistics.Windows.Controls.TabItemEx tabItemHT;
        internal SmControls.DragDropBasicGridView DragDropGrid;
        internal WpfControls.Grid XamDataGridLayout;
        /// <summary>
        /// The detail grid sits three levels down: tabItemHT, then DragDropGrid, then
        /// XamDataGridLayout. Its edit, record, cell and key handlers are all attached as soon as
        /// it is created.
        /// </summary>
        internal SmControls.DataGridView GrdCt;
        internal Infragistics.Windows.Controls.TabItemEx tabHDDT;
        internal SmControls.GridLayout gridlayoutHDDT;
        internal SmControls.GridLayout gridlayoutHDDT10;
        internal WpfControls.TextBlock tblsd_hddt_yn;
        internal SmControls.MaskedTextBox txtsd_hddt_yn;
        internal WpfControls.TextBlock tblsd_hd_des;
        internal WpfControls.TextBlock tblmau_hddt;
        internal WpfControls.TextBox txtmau_hddt;
        internal WpfControls.TextBlock tblso_seri_hddt;
        internal WpfControls.TextBox txtky_hieu;
        internal WpfControls.TextBlock tblso_ct_hddt;
        internal WpfControls.TextBox txtso_ct_hddt;
        internal WpfControls.TextBlock tblstatus_hddt;
        internal SmControls.MaskedTextBox txtstatus;
        internal WpfControls.TextBlock tblstatus_des;
        internal WpfControls.TextBlock tblty_gia_hd;
        internal SmControls.ExRateTextBox txtTy_gia_hd;
        internal WpfControls.TextBox txtTy_gia_hd1;
        internal WpfControls.TextBlock tblemail_hddt;
        internal WpfControls.TextBox txtemail_hddt;
        internal WpfControls.CheckBox ChkIsRecieve_Mail;
        internal WpfControls.Button btnHuyHDDT3;
        internal WpfControls.TextBlock tblreason;
        internal WpfControls.TextBox txtreason;
        internal WpfControls.TextBlock tblxuly_hddt;
        internal SmControls.MaskedTextBox txtxuly;
        internal WpfControls.TextBlock tblxuly_des;
        internal WpfControls.TextBlock tblghi_chu_hddt;
        internal WpfControls.TextBox txtghi_chu_hddt;
        internal Infragistics.Windows.Controls.TabItemEx tabItemTTgc;
        internal SmControls.GridLayout gridlayout40;
        internal SmControls.GridLayout gridlayout50;
        internal SmControls.GridLayout Gridbs;
        internal WpfControls.TextBlock tblma_dv_mua;
        internal WpfControls.TextBox txtma_dv_mua;
        internal WpfControls.TextBlock tblso_cmnd;
        internal WpfControls.TextBox txtso_cmnd;
        internal WpfControls.TextBlock tblso_hc;
        internal WpfControls.TextBox txtso_hc;
        internal WpfControls.TextBlock lbNhom_hh;
        internal WpfControls.TextBox txtNhom_hh;
        internal WpfControls.TextBlock tblGhi_chu;
        internal WpfControls.TextBox txtghi_chu;
        internal WpfControls.TextBlock tblGhi_chuHDDT;
        internal WpfControls.TextBox txtghi_chuHDDT;
        internal WpfControls.TextBlock tblgc_td4;
        internal WpfControls.TextBox txtgc_td4;
        internal WpfControls.TextBlock tblgc_td5;
        internal WpfControls.TextBox txtgc_td5;
        internal WpfControls.TextBlock tblgc_td6;
        internal WpfControls.TextBox txtgc_td6;
        internal WpfControls.TextBlock tblgc_td7;
        internal WpfControls.TextBox txtgc_td7;
        internal WpfControls.TextBlock tblgc_td8;
        internal WpfControls.TextBox txtgc_td8;
        internal WpfControls.TextBlock tblgc_td9;
        internal WpfControls.TextBox txtgc_td9;
        internal WpfControls.Button btnKH_Thue;
        internal WpfControls.Button btnCap_nhat;
        internal WpfControls.CheckBox txtkhong_post_thue_gc;
        internal WpfControls.CheckBox txtsua_kh_thue;
        internal WpfControls.GroupBox Grdgroup_gc;
        internal SmControls.GridLayout GrdInfo_gc;
        internal WpfControls.TextBlock tblTen_kh_gc;
        internal WpfControls.TextBox txtTen_kh_gc;
        internal WpfControls.TextBlock tblDia_chi_gc;
        internal WpfControls.TextBox txtDia_chi_gc;
        internal WpfControls.TextBlock tblMa_so_thue_gc;
        internal WpfControls.TextBox txtMa_so_thue_gc;
        internal WpfControls.TextBlock tblemail_hddt_gc;
        internal WpfControls.TextBox txtemail_hddt_gc;
        internal WpfControls.StackPanel PanelSuaTruongTien;
        internal WpfControls.Button btnChonHDB;
        internal WpfControls.CheckBox Chksua_tien;
        internal WpfControls.TextBlock tblF5;
        internal WpfControls.TextBlock tblF4_F8;
        internal WpfControls.StackPanel panelSuaThue;
        internal WpfControls.CheckBox Chksua_tk_thue;
        internal WpfControls.CheckBox ChkSua_thue;
        internal WpfControls.GroupBox GroupTotal;
        internal SmControls.GridLayout GrdLayour35;
        internal SmControls.GridLayout GrdLayoutThue;
        internal WpfControls.TextBlock tblma_thue;
        internal SmControls.AutoCompleteTextBox txtMa_thue;
        internal WpfControls.TextBlock tblThue_suat;
        internal SmControls.NumericTextBox txtThue_suat;
        internal WpfControls.TextBlock tblTk_thue;
        internal SmControls.GridLayout PanelThue;
        internal SmControls.AutoCompleteTextBox txtTk_thue_no;
        internal WpfControls.TextBlock tbl01;
        internal SmControls.AutoCompleteTextBox txtTk_thue_co;
        internal WpfControls.TextBlock tblGc_thue;
        internal WpfControls.TextBox txtGc_thue;
        internal SmControls.GridLayout GrdLayoutHan_ck;
        internal WpfControls.StackPanel pnlSo_ct_tt;
        internal WpfControls.TextBox lblSo_ct_tt;
        internal WpfControls.TextBlock tblHt_tt;
        internal WpfControls.TextBox txtHt_tt;
        internal SmControls.AutoCompleteTextBox txtma_thck;
        internal SmControls.GridLayout GrdLayoutTong_NT;
        internal WpfControls.TextBlock tblt_tien_nt;
        internal SmControls.NumericTextBox txtt_tien_nt;
        internal WpfControls.TextBlock tblt_thue_nt;
        internal SmControls.NumericTextBox txtT_thue_nt;
        internal WpfControls.TextBlock tblt_tt_nt;
        internal SmControls.NumericTextBox txtT_tt_nt;
        internal SmControls.GridLayout GrdLayoutTong;
        internal SmControls.NumericTextBox txtt_tien;
        internal SmControls.NumericTextBox txtT_thue;
        internal SmControls.NumericTextBox txtT_tt;

        /// <summary>
        /// Creates controls strictly from parent to child, so each parent exists before anything is
        /// added to it. For parents that keep a list of children, the call order sets their order.
        /// Every GroupBox and tab item gets exactly one child, because a content control holds only
        /// one. Handlers are attached after each control is created, so none of them can fire for a
        /// control that has no field yet. Swapping the creation calls can reorder children or hand
        /// a parent a null reference.
        /// </summary>
        private void InitializeComponent()
        {
            FormMain = this;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_HuyHD += V_HuyHD;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_Tim += V_Tim;
            FormMain.Cm_In += V_In;
            FormMain.Loaded += FormMain_Loaded;
            FormMain.EditModeEnded += FormMain_EditModeEnded;
            FormMain.PreviewKeyDown += FormMain_PreviewKeyDown;

            GrdLayout00 = AddControl<SmControls.GridLayout>(this, "GrdLayout00");
            GrdPh = AddControl<SmControls.GridLayout>(GrdLayout00, "GrdPh");

            // Thông tin khách hàng
            gbInfo = AddControl<WpfControls.GroupBox>(GrdPh, "gbInfo");
            GrdLayout10 = AddControl<SmControls.GridLayout>(gbInfo, "GrdLayout10");
            tblma_kh = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblma_kh");
            txtMa_kh = AddControl<SmControls.AutoCompleteTextBox>(GrdLayout10, "txtMa_kh");
            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;
            txtTen_kh = AddControl<WpfControls.TextBlock>(GrdLayout10, "txtTen_kh");
            tbldia_chi = AddControl<WpfControls.TextBlock>(GrdLayout10, "tbldia_chi");
            txtDia_chi = AddControl<WpfControls.TextBox>(GrdLayout10, "txtDia_chi");
            txtDia_chi.GotFocus += txtDia_chi_GotFocus;
            tblma_so_thue = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblma_so_thue");
            txtma_so_thue = AddControl<WpfControls.TextBox>(GrdLayout10, "txtma_so_thue");
            WpfControls.TextBlock mstInfo = AddControl<WpfControls.TextBlock>(GrdLayout10, null);
            mstInfo.ToolTip = string.Empty;
            mstInfo.ToolTipOpening += btn_mst_update_ToolTipOpening;
            mstInfo.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
            img_mst_info = AddControl<WpfControls.Image>(mstInfo, "img_mst_info");
            tblong_ba = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblong_ba");
            txtOng_ba = AddControl<WpfControls.TextBox>(GrdLayout10, "txtOng_ba");
            tblSoDuKH = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblSoDuKH");
            txtSoDuKH = AddControl<SmControls.NumericTextBox>(GrdLayout10, "txtSoDuKH");
            tbldien_giai = AddControl<WpfControls.TextBlock>(GrdLayout10, "tbldien_giai");
            txtDien_giai = AddControl<WpfControls.TextBox>(GrdLayout10, "txtDien_giai");
            tblma_nx = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblma_nx");
            txtMa_nx = AddControl<SmControls.AutoCompleteTextBox>(GrdLayout10, "txtMa_nx");
            txtMa_nx.PreviewLostFocus += txtMa_nx_PreviewLostFocus;
            txtTen_nx = AddControl<WpfControls.TextBlock>(GrdLayout10, "txtTen_nx");
            tblma_bp = AddControl<WpfControls.TextBlock>(GrdLayout10, "tblma_bp");
            txtma_bp = AddControl<SmControls.AutoCompleteTextBox>(GrdLayout10, "txtma_bp");
            txtma_bp.PreviewLostFocus += txtma_bp_PreviewLostFocus;
            lblTenNVBH = AddControl<WpfControls.TextBlock>(GrdLayout10, "lblTenNVBH");

            // Thông tin chứng từ
            gbVoucher = AddControl<WpfControls.GroupBox>(GrdPh, "gbVoucher");
            GrdVoucher = AddControl<SmControls.GridLayout>(gbVoucher, "GrdVoucher");
            tblngay_ct = AddControl<WpfControls.TextBlock>(GrdVoucher, "tblngay_ct");
            txtNgay_ct = AddControl<SmControls.DateTextBox>(GrdVoucher, "txtNgay_ct");
            ((UIElement)txtNgay_ct).LostFocus += txtNgay_ct_LostFocus;
            tblngay_lhd = AddControl<WpfControls.TextBlock>(GrdVoucher, "tblngay_lhd");
            txtNgay_lhd = AddControl<SmControls.DateTextBox>(GrdVoucher, "txtNgay_lhd");
            ((UIElement)txtNgay_lhd).LostFocus += txtNgay_lhd_LostFocus;
            ((UIElement)txtNgay_lhd).GotFocus += txtNgay_lhd_GotFocus;
            tblma_qs = AddControl<WpfControls.TextBlock>(GrdVoucher, "tblma_qs");
            txtMa_qs = AddControl<SmControls.AutoCompleteTextBox>(GrdVoucher, "txtMa_qs");
            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            tblso_ct = AddControl<WpfControls.TextBlock>(GrdVoucher, "tblso_ct");
            txtSo_ct = AddControl<WpfControls.TextBox>(GrdVoucher, "txtSo_ct");
            GrNT = AddControl<SmControls.GridLayout>(GrdVoucher, "GrNT");
            tblty_gia = AddControl<WpfControls.TextBlock>(GrNT, "tblty_gia");
            txtMa_nt = AddControl<SmControls.AutoCompleteTextBox>(GrNT, "txtMa_nt");
            txtMa_nt.PreviewLostFocus += txtMa_nt_PreviewLostFocus;
            txtTy_gia = AddControl<SmControls.ExRateTextBox>(GrNT, "txtTy_gia");
            ((UIElement)txtTy_gia).LostFocus += txtTy_gia_LostFocus;
            ((UIElement)txtTy_gia).GotFocus += txtTy_gia_GotFocus;
            GrStatus = AddControl<SmControls.GridLayout>(GrdVoucher, "GrStatus");
            tblstatus = AddControl<WpfControls.TextBlock>(GrStatus, "tblstatus");
            txtStatus = AddControl<Infragistics.Windows.Editors.XamComboEditor>(GrStatus, "txtStatus");
            txtLan_In = AddControl<WpfControls.TextBox>(GrStatus, "txtLan_In");

            // Chi tiết
            GrdLayout37 = AddControl<SmControls.GridLayout>(GrdLayout00, "GrdLayout37");
            TabInfo = AddControl<Infragistics.Windows.Controls.XamTabControl>(GrdLayout37, "TabInfo");
            ((Selector)TabInfo).SelectionChanged += TabInfo_SelectionChanged;

            tabItemHT = AddControl<Infragistics.Windows.Controls.TabItemEx>(TabInfo, "tabItemHT");
            DragDropGrid = AddControl<SmControls.DragDropBasicGridView>(tabItemHT, "DragDropGrid");
            XamDataGridLayout = AddControl<WpfControls.Grid>(DragDropGrid, "XamDataGridLayout");
            GrdCt = AddControl<SmControls.DataGridView>(XamDataGridLayout, "GrdCt");
            GrdCt.PreviewEditModeEnded += GrdCt_PreviewEditModeEnded;
            ((UIElement)GrdCt).PreviewGotKeyboardFocus += GrdCt_PreviewGotKeyboardFocus;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            ((DataPresenterBase)GrdCt).CellDeactivating += GrdCt_CellDeactivating;
            ((UIElement)GrdCt).KeyDown += GrdCt_KeyDown;
            ((UIElement)GrdCt).PreviewKeyDown += GrdCt_PreviewKeyDown;
            ((UIElement)GrdCt).KeyUp += GrdCt_KeyUp;

            // Hóa đơn điện tử
            tabHDDT = AddControl<Infragistics.Windows.Controls.TabItemEx>(TabInfo, "tabHDDT");
            gridlayoutHDDT = AddControl<SmControls.GridLayout>(tabHDDT, "gridlayoutHDDT");
            gridlayoutHDDT10 = AddControl<SmControls.GridLayout>(gridlayoutHDDT, "gridlayoutHDDT10");
            tblsd_hddt_yn = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblsd_hddt_yn");
            txtsd_hddt_yn = AddControl<SmControls.MaskedTextBox>(gridlayoutHDDT10, "txtsd_hddt_yn");
            ((UIElement)txtsd_hddt_yn).LostFocus += txtsd_hddt_yn_LostFocus;
            tblsd_hd_des = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblsd_hd_des");
            tblmau_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblmau_hddt");
            txtmau_hddt = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtmau_hddt");
            tblso_seri_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblso_seri_hddt");
            txtky_hieu = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtky_hieu");
            tblso_ct_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblso_ct_hddt");
            txtso_ct_hddt = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtso_ct_hddt");
            tblstatus_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblstatus_hddt");
            txtstatus = AddControl<SmControls.MaskedTextBox>(gridlayoutHDDT10, "txtstatus");
            tblstatus_des = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblstatus_des");
            tblty_gia_hd = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblty_gia_hd");
            txtTy_gia_hd = AddControl<SmControls.ExRateTextBox>(gridlayoutHDDT10, "txtTy_gia_hd");
            txtTy_gia_hd1 = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtTy_gia_hd1");
            tblemail_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblemail_hddt");
            txtemail_hddt = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtemail_hddt");
            ChkIsRecieve_Mail = AddControl<WpfControls.CheckBox>(gridlayoutHDDT10, "ChkIsRecieve_Mail");
            ChkIsRecieve_Mail.Click += ChkIsRecieve_Mail_Click;
            btnHuyHDDT3 = AddControl<WpfControls.Button>(gridlayoutHDDT10, "btnHuyHDDT3");
            btnHuyHDDT3.Click += btnHuyHDDT3_Click;
            tblreason = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblreason");
            txtreason = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtreason");
            tblxuly_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblxuly_hddt");
            txtxuly = AddControl<SmControls.MaskedTextBox>(gridlayoutHDDT10, "txtxuly");
            tblxuly_des = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblxuly_des");
            tblghi_chu_hddt = AddControl<WpfControls.TextBlock>(gridlayoutHDDT10, "tblghi_chu_hddt");
            txtghi_chu_hddt = AddControl<WpfControls.TextBox>(gridlayoutHDDT10, "txtghi_chu_hddt");
            txtghi_chu_hddt.LostFocus += txtghi_chu_hddt_LostFocus;

            // Thông tin ghi chú
            tabItemTTgc = AddControl<Infragistics.Windows.Controls.TabItemEx>(TabInfo, "tabItemTTgc");
            gridlayout40 = AddControl<SmControls.GridLayout>(tabItemTTgc, "gridlayout40");
            gridlayout50 = AddControl<SmControls.GridLayout>(gridlayout40, "gridlayout50");
            Gridbs = AddControl<SmControls.GridLayout>(gridlayout50, "Gridbs");
            tblma_dv_mua = AddControl<WpfControls.TextBlock>(Gridbs, "tblma_dv_mua");
            txtma_dv_mua = AddControl<WpfControls.TextBox>(Gridbs, "txtma_dv_mua");
            tblso_cmnd = AddControl<WpfControls.TextBlock>(Gridbs, "tblso_cmnd");
            txtso_cmnd = AddControl<WpfControls.TextBox>(Gridbs, "txtso_cmnd");
            tblso_hc = AddControl<WpfControls.TextBlock>(Gridbs, "tblso_hc");
            txtso_hc = AddControl<WpfControls.TextBox>(Gridbs, "txtso_hc");
            lbNhom_hh = AddControl<WpfControls.TextBlock>(Gridbs, "lbNhom_hh");
            txtNhom_hh = AddControl<WpfControls.TextBox>(Gridbs, "txtNhom_hh");
            tblGhi_chu = AddControl<WpfControls.TextBlock>(Gridbs, "tblGhi_chu");
            txtghi_chu = AddControl<WpfControls.TextBox>(Gridbs, "txtghi_chu");
            tblGhi_chuHDDT = AddControl<WpfControls.TextBlock>(Gridbs, "tblGhi_chuHDDT");
            txtghi_chuHDDT = AddControl<WpfControls.TextBox>(Gridbs, "txtghi_chuHDDT");
            tblgc_td4 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td4");
            txtgc_td4 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td4");
            tblgc_td5 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td5");
            txtgc_td5 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td5");
            tblgc_td6 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td6");
            txtgc_td6 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td6");
            tblgc_td7 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td7");
            txtgc_td7 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td7");
            tblgc_td8 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td8");
            txtgc_td8 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td8");
            tblgc_td9 = AddControl<WpfControls.TextBlock>(Gridbs, "tblgc_td9");
            txtgc_td9 = AddControl<WpfControls.TextBox>(Gridbs, "txtgc_td9");
            btnKH_Thue = AddControl<WpfControls.Button>(Gridbs, "btnKH_Thue");
            btnKH_Thue.Click += btnKH_Thue_Click;
            btnCap_nhat = AddControl<WpfControls.Button>(Gridbs, "btnCap_nhat");
            btnCap_nhat.Click += btnCap_nhat_Click;
            txtkhong_post_thue_gc = AddControl<WpfControls.CheckBox>(Gridbs, "txtkhong_post_thue_gc");
            txtsua_kh_thue = AddControl<WpfControls.CheckBox>(Gridbs, "txtsua_kh_thue");
            txtsua_kh_thue.Checked += txtsua_kh_thue_Checked;
            txtsua_kh_thue.Unchecked += txtsua_kh_thue_Unchecked;
            Grdgroup_gc = AddControl<WpfControls.GroupBox>(Gridbs, "Grdgroup_gc");
            GrdInfo_gc = AddControl<SmControls.GridLayout>(Grdgroup_gc, "GrdInfo_gc");
            tblTen_kh_gc = AddControl<WpfControls.TextBlock>(GrdInfo_gc, "tblTen_kh_gc");
            txtTen_kh_gc = AddControl<WpfControls.TextBox>(GrdInfo_gc, "txtTen_kh_gc");
            tblDia_chi_gc = AddControl<WpfControls.TextBlock>(GrdInfo_gc, "tblDia_chi_gc");
            txtDia_chi_gc = AddControl<WpfControls.TextBox>(GrdInfo_gc, "txtDia_chi_gc");
            tblMa_so_thue_gc = AddControl<WpfControls.TextBlock>(GrdInfo_gc, "tblMa_so_thue_gc");
            txtMa_so_thue_gc = AddControl<WpfControls.TextBox>(GrdInfo_gc, "txtMa_so_thue_gc");
            tblemail_hddt_gc = AddControl<WpfControls.TextBlock>(GrdInfo_gc, "tblemail_hddt_gc");
            txtemail_hddt_gc = AddControl<WpfControls.TextBox>(GrdInfo_gc, "txtemail_hddt_gc");

            // Sửa tiền, sửa thuế
            PanelSuaTruongTien = AddControl<WpfControls.StackPanel>(GrdLayout37, "PanelSuaTruongTien");
            btnChonHDB = AddControl<WpfControls.Button>(PanelSuaTruongTien, "btnChonHDB");
            btnChonHDB.Click += Button_Click;
            Chksua_tien = AddControl<WpfControls.CheckBox>(PanelSuaTruongTien, "Chksua_tien");
            Chksua_tien.Checked += Chksua_tien_Checked;
            Chksua_tien.Unchecked += Chksua_tien_Unchecked;
            tblF5 = AddControl<WpfControls.TextBlock>(PanelSuaTruongTien, "tblF5");
            tblF4_F8 = AddControl<WpfControls.TextBlock>(PanelSuaTruongTien, "tblF4_F8");
            panelSuaThue = AddControl<WpfControls.StackPanel>(GrdLayout37, "panelSuaThue");
            Chksua_tk_thue = AddControl<WpfControls.CheckBox>(panelSuaThue, "Chksua_tk_thue");
            Chksua_tk_thue.Click += Chksua_tk_thue_Click;
            ChkSua_thue = AddControl<WpfControls.CheckBox>(panelSuaThue, "ChkSua_thue");
            ChkSua_thue.Unchecked += ChkSua_thue_Unchecked;
            ChkSua_thue.Click += ChkSua_thue_Click;

            // Tổng cộng
            GroupTotal = AddControl<WpfControls.GroupBox>(GrdLayout00, "GroupTotal");
            GrdLayour35 = AddControl<SmControls.GridLayout>(GroupTotal, "GrdLayour35");
            GrdLayoutThue = AddControl<SmControls.GridLayout>(GrdLayour35, "GrdLayoutThue");
            tblma_thue = AddControl<WpfControls.TextBlock>(GrdLayoutThue, "tblma_thue");
            txtMa_thue = AddControl<SmControls.AutoCompleteTextBox>(GrdLayoutThue, "txtMa_thue");
            ((UIElement)txtMa_thue).LostFocus += txtMa_thue_LostFocus;
            txtMa_thue.PreviewLostFocus += txtMa_thue_PreviewLostFocus;
            tblThue_suat = AddControl<WpfControls.TextBlock>(GrdLayoutThue, "tblThue_suat");
            txtThue_suat = AddControl<SmControls.NumericTextBox>(GrdLayoutThue, "txtThue_suat");
            ((ValueEditor)txtThue_suat).ValueChanged += txtThue_suat_ValueChanged;
            tblTk_thue = AddControl<WpfControls.TextBlock>(GrdLayoutThue, "tblTk_thue");
            PanelThue = AddControl<SmControls.GridLayout>(GrdLayoutThue, "PanelThue");
            txtTk_thue_no = AddControl<SmControls.AutoCompleteTextBox>(PanelThue, "txtTk_thue_no");
            ((UIElement)txtTk_thue_no).GotFocus += txtTk_thue_no_GotFocus;
            tbl01 = AddControl<WpfControls.TextBlock>(PanelThue, "tbl01");
            txtTk_thue_co = AddControl<SmControls.AutoCompleteTextBox>(PanelThue, "txtTk_thue_co");
            txtTk_thue_co.PreviewLostFocus += txtTk_thue_co_PreviewLostFocus;
            txtTk_thue_co.PreviewGotFocus += txtTk_thue_co_PreviewGotFocus;
            tblGc_thue = AddControl<WpfControls.TextBlock>(GrdLayoutThue, "tblGc_thue");
            txtGc_thue = AddControl<WpfControls.TextBox>(GrdLayoutThue, "txtGc_thue");
            txtGc_thue.PreviewKeyDown += txtGc_thue_PreviewKeyDown;

            GrdLayoutHan_ck = AddControl<SmControls.GridLayout>(GrdLayour35, "GrdLayoutHan_ck");
            pnlSo_ct_tt = AddControl<WpfControls.StackPanel>(GrdLayoutHan_ck, "pnlSo_ct_tt");
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += pnlSo_ct_tt_PreviewMouseLeftButtonUp;
            lblSo_ct_tt = AddControl<WpfControls.TextBox>(pnlSo_ct_tt, "lblSo_ct_tt");
            lblSo_ct_tt.TextChanged += lblSo_ct_tt_TextChanged;
            tblHt_tt = AddControl<WpfControls.TextBlock>(GrdLayoutHan_ck, "tblHt_tt");
            txtHt_tt = AddControl<WpfControls.TextBox>(GrdLayoutHan_ck, "txtHt_tt");
            txtHt_tt.PreviewLostKeyboardFocus += txtHt_tt_PreviewLostKeyboardFocus;
            txtHt_tt.LostFocus += txtHt_tt_LostFocus;
            txtma_thck = AddControl<SmControls.AutoCompleteTextBox>(GrdLayoutHan_ck, "txtma_thck");

            GrdLayoutTong_NT = AddControl<SmControls.GridLayout>(GrdLayour35, "GrdLayoutTong_NT");
            tblt_tien_nt = AddControl<WpfControls.TextBlock>(GrdLayoutTong_NT, "tblt_tien_nt");
            txtt_tien_nt = AddControl<SmControls.NumericTextBox>(GrdLayoutTong_NT, "txtt_tien_nt");
            tblt_thue_nt = AddControl<WpfControls.TextBlock>(GrdLayoutTong_NT, "tblt_thue_nt");
            txtT_thue_nt = AddControl<SmControls.NumericTextBox>(GrdLayoutTong_NT, "txtT_thue_nt");
            ((ValueEditor)txtT_thue_nt).ValueChanged += txtT_thue_nt_ValueChanged;
            ((UIElement)txtT_thue_nt).LostFocus += txtT_thue_nt_LostFocus;
            ((UIElement)txtT_thue_nt).GotFocus += txtT_thue_nt_GotFocus;
            tblt_tt_nt = AddControl<WpfControls.TextBlock>(GrdLayoutTong_NT, "tblt_tt_nt");
            txtT_tt_nt = AddControl<SmControls.NumericTextBox>(GrdLayoutTong_NT, "txtT_tt_nt");

            GrdLayoutTong = AddControl<SmControls.GridLayout>(GrdLayour35, "GrdLayoutTong");
            txtt_tien = AddControl<SmControls.NumericTextBox>(GrdLayoutTong, "txtt_tien");
            txtT_thue = AddControl<SmControls.NumericTextBox>(GrdLayoutTong, "txtT_thue");
            ((ValueEditor)txtT_thue).ValueChanged += txtT_thue_ValueChanged;
            ((UIElement)txtT_thue).LostFocus += txtT_thue_LostFocus;
            txtT_tt = AddControl<SmControls.NumericTextBox>(GrdLayoutTong, "txtT_tt");
        }

        /// <summary>
        /// The new() constraint allows any FrameworkElement with a parameterless constructor. The
        /// control is returned so the caller can keep it in a field and hook its events.
        /// </summary>
        private static T AddControl<T>(FrameworkElement parent, string name) where T : FrameworkElement, new()
        {
            T control = new T();
            // A null name leaves Name unset, as with the unnamed TextBlock that wraps
            // img_mst_info.
            if (name != null)
                control.Name = name;
            // With a null parent the control is created but stays detached from the tree.
            if (parent != null)
                AddChild(parent, control);
            return control;
        }

        /// <summary>
        /// Chooses how to attach the child from the parent's type. Panels and ItemsControls append
        /// it to their collection. ContentControls, such as GroupBox and the tab items, and
        /// Decorators get it as their single Content or Child, so a second call replaces the first.
        /// TextBlocks take it as an inline.
        /// </summary>
        private static void AddChild(FrameworkElement parent, UIElement child)
        {
            // A parent that matches none of these types, such as an Image, leaves the child
            // unattached without any error. That is why new parent kinds need a branch here.
            if (parent is WpfControls.Panel)
                ((WpfControls.Panel)parent).Children.Add(child);
            else if (parent is WpfControls.ItemsControl)
                ((WpfControls.ItemsControl)parent).Items.Add(child);
            else if (parent is WpfControls.ContentControl)
                ((WpfControls.ContentControl)parent).Content = child;
            else if (parent is WpfControls.Decorator)
                ((WpfControls.Decorator)parent).Child = child;
            else if (parent is WpfControls.TextBlock)
                ((WpfControls.TextBlock)parent).Inlines.Add(new InlineUIContainer(child));
        }

        #endregion ====== Giao diện =====

    }
}
