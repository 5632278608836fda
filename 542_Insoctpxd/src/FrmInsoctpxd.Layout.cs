using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using SysLib;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGridView = JalroTra.DataGridView;
using Form = JalroTra.Form;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Data.SqlClient;
using System.Data.Common;

namespace Insoctpxd
{
    public partial class FrmInsoctpxd : FormTrans
    {
        #region ---Layout---

        /// <summary>
        /// FormMain is set to this at the start of InitializeComponent, so the command, key, load
        /// and close handlers hooked through it attach to this form itself.
        /// </summary>
        internal FrmInsoctpxd FormMain;
        internal GridLayout GrdLayout00;
        internal GridLayout GridLayoutInfo;
        internal System.Windows.Controls.GroupBox gbInfo;
        internal GridLayout GrdLayout10;
        internal System.Windows.Controls.TextBlock tblma_gd;
        internal AutoCompleteTextBox txtma_gd;
        internal System.Windows.Controls.TextBlock txtten_gd;
        internal System.Windows.Controls.TextBlock tblma_kh;
        internal AutoCompleteTextBox txtMa_kh;
        internal System.Windows.Controls.TextBlock txtTen_kh;
        internal System.Windows.Controls.TextBlock tbldia_chi;
        internal TextBox txtDia_chi;
        internal System.Windows.Controls.TextBlock tblong_ba;
        internal TextBox txtOng_ba;
        internal System.Windows.Controls.TextBlock tbldien_giai;
        internal TextBox txtDien_giai;
        internal System.Windows.Controls.TextBlock tblma_bp;
        internal AutoCompleteTextBox txtma_bp;
        internal System.Windows.Controls.TextBlock txtTen_bp;
        internal System.Windows.Controls.GroupBox gbVoucher;
        internal GridLayout GrdVoucher;
        internal System.Windows.Controls.TextBlock tblngay_ct;
        internal DateTextBox txtNgay_ct;
        internal System.Windows.Controls.TextBlock tblngay_lct;
        internal DateTextBox txtNgay_lct;
        internal System.Windows.Controls.TextBlock tblma_qs;
        internal AutoCompleteTextBox txtMa_qs;
        internal System.Windows.Controls.TextBlock tblso_ct;
        internal TextBox txtSo_ct;
        internal GridLayout GrNT;
        internal System.Windows.Controls.TextBlock tblty_gia;
        internal AutoCompleteTextBox txtMa_nt;
        internal ExRateTextBox txtTy_gia;
        internal GridLayout GrStatus;
        internal System.Windows.Controls.TextBlock tblstatus;
        internal XamComboEditor txtStatus;
        internal NumericTextBox txtsl_in;
        internal GridLayout GrdLayout11;
        internal System.Windows.Controls.GroupBox gbTax;
        internal GridLayout GrdLayout27;
        internal System.Windows.Controls.TextBlock tbl_AllowChange;
        internal System.Windows.Controls.Button btnDM;
        internal System.Windows.Controls.TextBlock tblMa_SP;
        internal TextBox txtMa_sp;
        internal System.Windows.Controls.TextBlock tblTen_SP;
        internal System.Windows.Controls.TextBlock tblSL;
        internal NumericTextBox txtso_luongSP;
        internal System.Windows.Controls.TextBlock tblMa_BPHT;
        internal TextBox txtBPHT;
        internal System.Windows.Controls.TextBlock tblso_lsx;
        internal TextBox txtso_lsx;
        internal System.Windows.Controls.TextBlock tblNgay_LSX;
        internal System.Windows.Controls.TextBlock tblma_kho;
        internal AutoCompleteTextBox txtMa_kho;
        internal System.Windows.Controls.TextBlock txtTen_kho;
        internal GridLayout GrdLayout15;
        internal XamTabControl TabInfo;
        internal TabItemEx tabItemHT;
        internal DragDropBasicGridView DragDropGrid;
        internal System.Windows.Controls.Grid XamDataGridLayout;
        internal DataGridView GrdCt;
        internal TabItemEx tabPHInfo;
        internal GridLayout gridlayout40;
        internal System.Windows.Controls.TextBlock tblso_lenhdd;
        internal TextBox txtso_lenhdd;
        internal System.Windows.Controls.TextBlock tblngay_lenhdd;
        internal DateTextBox txtngay_lenhdd;
        internal System.Windows.Controls.TextBlock tblcua_lenhdd;
        internal TextBox txtcua_lenhdd;
        internal System.Windows.Controls.TextBlock tblviec_lenhdd;
        internal TextBox txtviec_lenhdd;
        internal System.Windows.Controls.TextBlock tblmst_lenhdd;
        internal TextBox txtmst_lenhdd;
        internal System.Windows.Controls.TextBlock tblnvc_lenhdd;
        internal TextBox txtnvc_lenhdd;
        internal System.Windows.Controls.TextBlock tblhd_lenhdd;
        internal TextBox txthd_lenhdd;
        internal System.Windows.Controls.TextBlock tblphuong_tien_lenhdd;
        internal TextBox txtphuong_tien_lenhdd;
        internal System.Windows.Controls.TextBlock tblhd_tenkhoxuat;
        internal TextBox txthd_tenkhoxuat;
        internal System.Windows.Controls.TextBlock tblhd_tenkhonhap;
        internal TextBox txthd_tenkhonhap;
        internal TabItemEx tabPHInfoTT68;
        internal GridLayout gridlayout40TT68;
        internal System.Windows.Controls.TextBlock tblten_nguoi_xuat_hang;
        internal TextBox txtten_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBlock tblmst_nguoi_xuat_hang;
        internal TextBox txtmst_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBlock tblso_lenhddTT68;
        internal TextBox txtso_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblngay_lenhddTT68;
        internal DateTextBox txtngay_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblcua_lenhddTT68;
        internal TextBox txtcua_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblviec_lenhddTT68;
        internal TextBox txtviec_lenhddTT68;
        internal System.Windows.Controls.TextBlock tbldia_chi_kho_xuatTT68;
        internal TextBox txtdia_chi_kho_xuatTT68;
        internal System.Windows.Controls.TextBlock tblnvc_lenhddTT68;
        internal TextBox txtnvc_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblphuong_tien_lenhddTT68;
        internal TextBox txtphuong_tien_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblhd_lenhddTT68;
        internal TextBox txthd_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblten_nguoi_nhan_hangTT68;
        internal TextBox txttblten_nguoi_nhan_hangTT68;
        internal System.Windows.Controls.TextBlock tbldia_chi_kho_nhapTT68;
        internal TextBox txtdia_chi_kho_nhapTT68;
        internal System.Windows.Controls.TextBlock tblmst_nguoi_xuat_hangTT8;
        internal TextBox txttblmst_nguoi_xuat_hangTT8;
        internal TabItemEx tabHDDT;
        internal GridLayout gridlayoutHDDT;
        internal GridLayout gridlayoutHDDT10;
        internal System.Windows.Controls.TextBlock tblsd_hddt_yn;
        internal MaskedTextBox txtsd_hddt_yn;
        internal System.Windows.Controls.TextBlock tblsd_hd_des;
        internal System.Windows.Controls.Button btnPhatHanh;
        internal System.Windows.Controls.Button btnHuyHDDT;
        internal System.Windows.Controls.TextBlock tblmau_hddt;
        internal TextBox txtmau_hddt;
        internal System.Windows.Controls.TextBlock tblso_seri_hddt;
        internal TextBox txtky_hieu;
        internal System.Windows.Controls.TextBlock tblso_ct_hddt;
        internal TextBox txtso_ct_hddt;
        internal System.Windows.Controls.TextBlock tblstatus_hddt;
        internal MaskedTextBox txtstatus;
        internal System.Windows.Controls.TextBlock tblstatus_des;
        internal System.Windows.Controls.TextBlock tblty_gia_hd;
        internal ExRateTextBox txtTy_gia_hd;
        internal TextBox txtTy_gia_hd1;
        internal TabItemEx tabItemNote;
        internal GridLayout gridlayout50;
        internal System.Windows.Controls.TextBlock tblGhi_chu;
        internal TextBox txtghi_chu;
        internal System.Windows.Controls.Button btnDinhkem;
        internal System.Windows.Controls.Button btnChondhb;
        internal System.Windows.Controls.Button btnChonDMNVL;
        internal System.Windows.Controls.Button btnChonpn;
        internal System.Windows.Controls.GroupBox GroupTotal;
        internal GridLayout GridLayoutTotalPH;
        internal GridLayout GrdLayoutTong_NT;
        internal System.Windows.Controls.TextBlock tblt_tien_cl_nt;
        internal NumericTextBox txtt_tien_cl_nt;
        internal NumericTextBox txtt_tien_cl;

        /// <summary>
        /// Creates a control of type T with the given name and attaches it according to the
        /// parent's kind: added to a Panel's Children, added to an ItemsControl's Items, set as a
        /// ContentControl's Content, or set as a Decorator's Child. A ContentControl or Decorator
        /// holds one child, so a second Place into the same parent replaces the first.
        /// </summary>
        private static void Place<T>(object parent, out T child, string name) where T : FrameworkElement, new()
        {
            child = new T { Name = name };
            var panel = parent as System.Windows.Controls.Panel;
            if (panel != null)
            {
                panel.Children.Add(child);
                return;
            }
            var items = parent as System.Windows.Controls.ItemsControl;
            if (items != null)
            {
                items.Items.Add(child);
                return;
            }
            // GroupBox parents such as gbInfo and gbVoucher land here, each taking its single
            // inner layout as Content.
            var content = parent as System.Windows.Controls.ContentControl;
            if (content != null)
            {
                content.Content = child;
                return;
            }
            var decorator = parent as System.Windows.Controls.Decorator;
            // Any other parent, including a null one, leaves the child unattached with no error,
            // though the out field is still assigned.
            if (decorator != null) decorator.Child = child;
        }

        /// <summary>
        /// Builds the tree top-down. A parent's field must be placed before its children, because
        /// an unassigned field is null and Place would then silently attach nothing. Event hooks
        /// come after every Place call, since each control field stays null until placed and
        /// hooking earlier would throw NullReferenceException. The casts to UIElement and
        /// DataPresenterBase bind to the base-class event even if the control type declares a
        /// member with the same name. btnChonDMNVL shares btnDM's click handler.
        /// </summary>
        private void InitializeComponent()
        {
            FormMain = this;
            FormMain.Name = "FormMain";
            FormMain.Resources.Add("IsInEditMode", new CodeValueBindingObject());
            FormMain.Resources.Add("IsInEInvoice", new CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Ma_nt0", new CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Ma_nt1", new CodeValueBindingObject());
            FormMain.Resources.Add("Voucher_Lan0", new CodeValueBindingObject());
            FormMain.Resources.Add("IsPxcl", new CodeValueBindingObject());
            FormMain.Resources.Add("IsPxban", new CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedSua_tien", new CodeValueBindingObject());
            FormMain.Resources.Add("IsCheckedPx_gia_dd", new CodeValueBindingObject());
            FormMain.Resources.Add("Ty_Gia_ValueChange", new CodeValueBindingObject());
            FormMain.Resources.Add("sd2dvt", new CodeValueBindingObject());
            FormMain.Resources.Add("M_Ngay_lct", new CodeValueBindingObject());

            Place(this, out GrdLayout00, "GrdLayout00");
            Place(GrdLayout00, out GridLayoutInfo, "GridLayoutInfo");

            Place(GridLayoutInfo, out gbInfo, "gbInfo");
            Place(gbInfo, out GrdLayout10, "GrdLayout10");
            Place(GrdLayout10, out tblma_gd, "tblma_gd");
            Place(GrdLayout10, out txtma_gd, "txtma_gd");
            Place(GrdLayout10, out txtten_gd, "txtten_gd");
            Place(GrdLayout10, out tblma_kh, "tblma_kh");
            Place(GrdLayout10, out txtMa_kh, "txtMa_kh");
            Place(GrdLayout10, out txtTen_kh, "txtTen_kh");
            Place(GrdLayout10, out tbldia_chi, "tbldia_chi");
            Place(GrdLayout10, out txtDia_chi, "txtDia_chi");
            Place(GrdLayout10, out tblong_ba, "tblong_ba");
            Place(GrdLayout10, out txtOng_ba, "txtOng_ba");
            Place(GrdLayout10, out tbldien_giai, "tbldien_giai");
            Place(GrdLayout10, out txtDien_giai, "txtDien_giai");
            Place(GrdLayout10, out tblma_bp, "tblma_bp");
            Place(GrdLayout10, out txtma_bp, "txtma_bp");
            Place(GrdLayout10, out txtTen_bp, "txtTen_bp");

            Place(GridLayoutInfo, out gbVoucher, "gbVoucher");
            Place(gbVoucher, out GrdVoucher, "GrdVoucher");
            Place(GrdVoucher, out tblngay_ct, "tblngay_ct");
            Place(GrdVoucher, out txtNgay_ct, "txtNgay_ct");
            Place(GrdVoucher, out tblngay_lct, "tblngay_lct");
            Place(GrdVoucher, out txtNgay_lct, "txtNgay_lct");
            Place(GrdVoucher, out tblma_qs, "tblma_qs");
            Place(GrdVoucher, out txtMa_qs, "txtMa_qs");
            Place(GrdVoucher, out tblso_ct, "tblso_ct");
            Place(GrdVoucher, out txtSo_ct, "txtSo_ct");
            Place(GrdVoucher, out GrNT, "GrNT");
            Place(GrNT, out tblty_gia, "tblty_gia");
            Place(GrNT, out txtMa_nt, "txtMa_nt");
            Place(GrNT, out txtTy_gia, "txtTy_gia");
            Place(GrdVoucher, out GrStatus, "GrStatus");
            Place(GrStatus, out tblstatus, "tblstatus");
            Place(GrStatus, out txtStatus, "txtStatus");
            Place(GrStatus, out txtsl_in, "txtsl_in");

            Place(GridLayoutInfo, out GrdLayout11, "GrdLayout11");
            Place(GrdLayout11, out gbTax, "gbTax");
            Place(gbTax, out GrdLayout27, "GrdLayout27");
            Place(GrdLayout27, out tbl_AllowChange, "tbl_AllowChange");
            Place(GrdLayout27, out btnDM, "btnDM");
            Place(GrdLayout27, out tblMa_SP, "tblMa_SP");
            Place(GrdLayout27, out txtMa_sp, "txtMa_sp");
            Place(GrdLayout27, out tblTen_SP, "tblTen_SP");
            Place(GrdLayout27, out tblSL, "tblSL");
            Place(GrdLayout27, out txtso_luongSP, "txtso_luongSP");
            Place(GrdLayout27, out tblMa_BPHT, "tblMa_BPHT");
            Place(GrdLayout27, out txtBPHT, "txtBPHT");
            Place(GrdLayout27, out tblso_lsx, "tblso_lsx");
            Place(GrdLayout27, out txtso_lsx, "txtso_lsx");
            Place(GrdLayout27, out tblNgay_LSX, "tblNgay_LSX");
            Place(GrdLayout27, out tblma_kho, "tblma_kho");
            Place(GrdLayout27, out txtMa_kho, "txtMa_kho");
            Place(GrdLayout27, out txtTen_kho, "txtTen_kho");

            Place(GrdLayout00, out GrdLayout15, "GrdLayout15");
            Place(GrdLayout15, out TabInfo, "TabInfo");

            Place(TabInfo, out tabItemHT, "tabItemHT");
            Place(tabItemHT, out DragDropGrid, "DragDropGrid");
            Place(DragDropGrid, out XamDataGridLayout, "XamDataGridLayout");
            Place(XamDataGridLayout, out GrdCt, "GrdCt");

            Place(TabInfo, out tabPHInfo, "tabPHInfo");
            Place(tabPHInfo, out gridlayout40, "gridlayout40");
            Place(gridlayout40, out tblso_lenhdd, "tblso_lenhdd");
            Place(gridlayout40, out txtso_lenhdd, "txtso_lenhdd");
            Place(gridlayout40, out tblngay_lenhdd, "tblngay_lenhdd");
            Place(gridlayout40, out txtngay_lenhdd, "txtngay_lenhdd");
            Place(gridlayout40, out tblcua_lenhdd, "tblcua_lenhdd");
            Place(gridlayout40, out txtcua_lenhdd, "txtcua_lenhdd");
            Place(gridlayout40, out tblviec_lenhdd, "tblviec_lenhdd");
            Place(gridlayout40, out txtviec_lenhdd, "txtviec_lenhdd");
            Place(gridlayout40, out tblmst_lenhdd, "tblmst_lenhdd");
            Place(gridlayout40, out txtmst_lenhdd, "txtmst_lenhdd");
            Place(gridlayout40, out tblnvc_lenhdd, "tblnvc_lenhdd");
            Place(gridlayout40, out txtnvc_lenhdd, "txtnvc_lenhdd");
            Place(gridlayout40, out tblhd_lenhdd, "tblhd_lenhdd");
            Place(gridlayout40, out txthd_lenhdd, "txthd_lenhdd");
            Place(gridlayout40, out tblphuong_tien_lenhdd, "tblphuong_tien_lenhdd");
            Place(gridlayout40, out txtphuong_tien_lenhdd, "txtphuong_tien_lenhdd");
            Place(gridlayout40, out tblhd_tenkhoxuat, "tblhd_tenkhoxuat");
            Place(gridlayout40, out txthd_tenkhoxuat, "txthd_tenkhoxuat");
            Place(gridlayout40, out tblhd_tenkhonhap, "tblhd_tenkhonhap");
            Place(gridlayout40, out txthd_tenkhonhap, "txthd_tenkhonhap");

            Place(TabInfo, out tabPHInfoTT68, "tabPHInfoTT68");
            Place(tabPHInfoTT68, out gridlayout40TT68, "gridlayout40TT68");
            Place(gridlayout40TT68, out tblten_nguoi_xuat_hang, "tblten_nguoi_xuat_hang");
            Place(gridlayout40TT68, out txtten_nguoi_xuat_hang, "txtten_nguoi_xuat_hang");
            Place(gridlayout40TT68, out tblmst_nguoi_xuat_hang, "tblmst_nguoi_xuat_hang");
            Place(gridlayout40TT68, out txtmst_nguoi_xuat_hang, "txtmst_nguoi_xuat_hang");
            Place(gridlayout40TT68, out tblso_lenhddTT68, "tblso_lenhddTT68");
            Place(gridlayout40TT68, out txtso_lenhddTT68, "txtso_lenhddTT68");
            Place(gridlayout40TT68, out tblngay_lenhddTT68, "tblngay_lenhddTT68");
            Place(gridlayout40TT68, out txtngay_lenhddTT68, "txtngay_lenhddTT68");
            Place(gridlayout40TT68, out tblcua_lenhddTT68, "tblcua_lenhddTT68");
            Place(gridlayout40TT68, out txtcua_lenhddTT68, "txtcua_lenhddTT68");
            Place(gridlayout40TT68, out tblviec_lenhddTT68, "tblviec_lenhddTT68");
            Place(gridlayout40TT68, out txtviec_lenhddTT68, "txtviec_lenhddTT68");
            Place(gridlayout40TT68, out tbldia_chi_kho_xuatTT68, "tbldia_chi_kho_xuatTT68");
            Place(gridlayout40TT68, out txtdia_chi_kho_xuatTT68, "txtdia_chi_kho_xuatTT68");
            Place(gridlayout40TT68, out tblnvc_lenhddTT68, "tblnvc_lenhddTT68");
            Place(gridlayout40TT68, out txtnvc_lenhddTT68, "txtnvc_lenhddTT68");
            Place(gridlayout40TT68, out tblphuong_tien_lenhddTT68, "tblphuong_tien_lenhddTT68");
            Place(gridlayout40TT68, out txtphuong_tien_lenhddTT68, "txtphuong_tien_lenhddTT68");
            Place(gridlayout40TT68, out tblhd_lenhddTT68, "tblhd_lenhddTT68");
            Place(gridlayout40TT68, out txthd_lenhddTT68, "txthd_lenhddTT68");
            Place(gridlayout40TT68, out tblten_nguoi_nhan_hangTT68, "tblten_nguoi_nhan_hangTT68");
            Place(gridlayout40TT68, out txttblten_nguoi_nhan_hangTT68, "txttblten_nguoi_nhan_hangTT68");
            Place(gridlayout40TT68, out tbldia_chi_kho_nhapTT68, "tbldia_chi_kho_nhapTT68");
            Place(gridlayout40TT68, out txtdia_chi_kho_nhapTT68, "txtdia_chi_kho_nhapTT68");
            Place(gridlayout40TT68, out tblmst_nguoi_xuat_hangTT8, "tblmst_nguoi_xuat_hangTT8");
            Place(gridlayout40TT68, out txttblmst_nguoi_xuat_hangTT8, "txttblmst_nguoi_xuat_hangTT8");

            Place(TabInfo, out tabHDDT, "tabHDDT");
            Place(tabHDDT, out gridlayoutHDDT, "gridlayoutHDDT");
            Place(gridlayoutHDDT, out gridlayoutHDDT10, "gridlayoutHDDT10");
            Place(gridlayoutHDDT10, out tblsd_hddt_yn, "tblsd_hddt_yn");
            Place(gridlayoutHDDT10, out txtsd_hddt_yn, "txtsd_hddt_yn");
            Place(gridlayoutHDDT10, out tblsd_hd_des, "tblsd_hd_des");
            Place(gridlayoutHDDT10, out btnPhatHanh, "btnPhatHanh");
            Place(gridlayoutHDDT10, out btnHuyHDDT, "btnHuyHDDT");
            Place(gridlayoutHDDT, out tblmau_hddt, "tblmau_hddt");
            Place(gridlayoutHDDT, out txtmau_hddt, "txtmau_hddt");
            Place(gridlayoutHDDT, out tblso_seri_hddt, "tblso_seri_hddt");
            Place(gridlayoutHDDT, out txtky_hieu, "txtky_hieu");
            Place(gridlayoutHDDT, out tblso_ct_hddt, "tblso_ct_hddt");
            Place(gridlayoutHDDT, out txtso_ct_hddt, "txtso_ct_hddt");
            Place(gridlayoutHDDT, out tblstatus_hddt, "tblstatus_hddt");
            Place(gridlayoutHDDT, out txtstatus, "txtstatus");
            Place(gridlayoutHDDT, out tblstatus_des, "tblstatus_des");
            Place(gridlayoutHDDT, out tblty_gia_hd, "tblty_gia_hd");
            Place(gridlayoutHDDT, out txtTy_gia_hd, "txtTy_gia_hd");
            Place(gridlayoutHDDT, out txtTy_gia_hd1, "txtTy_gia_hd1");

            Place(TabInfo, out tabItemNote, "tabItemNote");
            Place(tabItemNote, out gridlayout50, "gridlayout50");
            Place(gridlayout50, out tblGhi_chu, "tblGhi_chu");
            Place(gridlayout50, out txtghi_chu, "txtghi_chu");

            Place(GrdLayout00, out btnDinhkem, "btnDinhkem");
            Place(GrdLayout00, out btnChondhb, "btnChondhb");
            Place(GrdLayout00, out btnChonDMNVL, "btnChonDMNVL");
            Place(GrdLayout00, out btnChonpn, "btnChonpn");

            Place(GrdLayout00, out GroupTotal, "GroupTotal");
            Place(GroupTotal, out GridLayoutTotalPH, "GridLayoutTotalPH");
            Place(GridLayoutTotalPH, out GrdLayoutTong_NT, "GrdLayoutTong_NT");
            Place(GrdLayoutTong_NT, out tblt_tien_cl_nt, "tblt_tien_cl_nt");
            Place(GrdLayoutTong_NT, out txtt_tien_cl_nt, "txtt_tien_cl_nt");
            Place(GrdLayoutTong_NT, out txtt_tien_cl, "txtt_tien_cl");

            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_HuyHD += V_HuyHD;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Tim += V_Tim;
            FormMain.Cm_In += V_In;
            FormMain.PreviewKeyDown += FormMain_PreviewKeyDown;
            FormMain.Loaded += FrmInsoctpxd_Loaded;
            FormMain.Closed += FormMain_Closed;

            txtma_gd.PreviewLostFocus += txtma_gd_PreviewLostFocus;
            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;
            txtDia_chi.GotFocus += txtDia_chi_GotFocus;
            txtma_bp.PreviewLostFocus += txtma_bp_PreviewLostFocus;
            ((UIElement)txtma_bp).GotFocus += txtma_bp_GotFocus;
            ((UIElement)txtNgay_ct).LostFocus += txtNgay_ct_LostFocus;
            ((UIElement)txtNgay_lct).LostFocus += txtNgay_lct_LostFocus;
            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            txtMa_nt.PreviewLostFocus += txtMa_nt_PreviewLostFocus;
            ((UIElement)txtTy_gia).LostFocus += txtTy_gia_LostFocus;
            ((UIElement)txtTy_gia).GotFocus += txtTy_gia_GotFocus;
            btnDM.Click += btnDM_Click;
            ((UIElement)txtso_luongSP).LostFocus += txtso_luongSP_LostFocus;
            txtMa_kho.PreviewLostFocus += txtMa_kho_PreviewLostFocus;
            txtMa_kho.PreviewGotFocus += txtMa_kho_PreviewGotFocus;

            GrdCt.PreviewEditModeEnded += GrdCt_PreviewEditModeEnded;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            ((UIElement)GrdCt).KeyDown += GrdCt_KeyDown;
            ((UIElement)GrdCt).KeyUp += GrdCt_KeyUp;
            ((UIElement)GrdCt).PreviewKeyDown += GrdCt_PreviewKeyDown;
            ((DataPresenterBase)GrdCt).CellActivating += GrdCt_CellActivating;
            ((UIElement)GrdCt).PreviewGotKeyboardFocus += txtma_gd_PreviewLostFocus;
            ((DataPresenterBase)GrdCt).EditModeEnded += GrdCt_EditModeEnded;

            txtnvc_lenhdd.GotFocus += txtnvc_lenhdd_GotFocus;
            txthd_tenkhoxuat.GotFocus += txthd_tenkhoxuat_GotFocus;
            txthd_tenkhonhap.GotFocus += txthd_tenkhonhap_GotFocus;
            txthd_tenkhonhap.LostFocus += txthd_tenkhonhap_LostFocus;
            txtdia_chi_kho_xuatTT68.GotFocus += txtdia_chi_kho_xuatTT68_GotFocus;
            txtnvc_lenhddTT68.GotFocus += txtnvc_lenhddTT68_GotFocus;
            txttblten_nguoi_nhan_hangTT68.GotFocus += txttblten_nguoi_nhan_hangTT68_GotFocus;
            txtdia_chi_kho_nhapTT68.GotFocus += txtdia_chi_kho_nhapTT68_GotFocus;
            txttblmst_nguoi_xuat_hangTT8.GotFocus += txttblmst_nguoi_xuat_hangTT8_GotFocus;
            ((UIElement)txtsd_hddt_yn).LostFocus += txtsd_hddt_yn_LostFocus;
            btnPhatHanh.Click += btnPhatHanh_Click;
            btnHuyHDDT.Click += btnHuyHDDT_Click;
            btnDinhkem.Click += btnDinhkem_Click;
            btnChondhb.Click += btnChondhb_Click;
            btnChonDMNVL.Click += btnDM_Click;
            btnChonpn.Click += btnChonpn_Click;
        }

        #endregion

        #region ---PP Dinh Kem File---
#if OTHER_VERSION // an earlier btnDinhkem_Click; the window's is in FrmInsoctpxd.GridOverrides.cs
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until the voucher has a key; Voucher_Key1 must not be null, since
            // Trim is called on it.
            if (Voucher_Key1.Trim() == "") return;
        }
#endif


        #endregion
    }
}
