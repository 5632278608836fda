using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using System.Data.SqlClient;

namespace ARCTHD5_HDDT
{
    /**
    * MODULE : THUẾ
    * SO CHUNG TU : PHIEU BAN HANG HDDT
    */
    public partial class FrmArcthd5Hddt : FormTrans
    {
        /// <summary>
        /// Static, so every open instance of this form shares one value, and two copies of the
        /// screen overwrite each other's row. It starts at 0.
        /// </summary>
        public static int iRow = 0;

        /// <summary>
        /// Registered under the name "StrFilterQsPn", owned by this form, with an empty string as
        /// default. WPF calls the static StrFilterQsPnPropertyChanged only when the value actually
        /// changes, so assigning an equal string again does nothing. The callback receives the form
        /// instance as its DependencyObject argument.
        /// </summary>
        public static readonly DependencyProperty StrFilterQsPnProperty = DependencyProperty.Register("StrFilterQsPn", typeof(string), typeof(FrmArcthd5Hddt), new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(StrFilterQsPnPropertyChanged)));

#if PASTED_GENERATED_CODE // the generated fields and Connect of FrmArcthd5Hddt.xaml, pasted as code; the markup compiler now generates them
        /// <summary>
        /// Refers to the form itself and is assigned at the start of InitializeLayout; it is null
        /// before that call.
        /// </summary>
        internal FrmArcthd5Hddt FormMain;
        internal GridLayout GrdLayout00;
        internal GridLayout GrdPh;
        internal System.Windows.Controls.GroupBox gbInfo;
        internal GridLayout GrdLayout10;
        internal System.Windows.Controls.TextBlock tblma_kh;
        internal AutoCompleteTextBox txtMa_kh;
        internal System.Windows.Controls.TextBlock txtTen_kh;
        internal System.Windows.Controls.TextBlock tbldia_chi;
        internal System.Windows.Controls.TextBox txtDia_chi;
        internal System.Windows.Controls.TextBlock tblma_so_thue;
        internal System.Windows.Controls.TextBox txtma_so_thue;
        internal System.Windows.Controls.TextBlock tblMst_update;
        internal System.Windows.Controls.Image img_mst_info;
        internal System.Windows.Controls.TextBlock tblong_ba;
        internal System.Windows.Controls.TextBox txtOng_ba;
        internal System.Windows.Controls.TextBlock tblSoDuKH;
        internal NumericTextBox txtSoDuKH;
        internal System.Windows.Controls.TextBlock tbldien_giai;
        internal System.Windows.Controls.TextBox txtDien_giai;
        internal System.Windows.Controls.TextBlock tblma_nx;
        internal AutoCompleteTextBox txtMa_nx;
        internal System.Windows.Controls.TextBlock txtTen_nx;
        internal System.Windows.Controls.TextBlock tblma_bp;
        internal AutoCompleteTextBox txtma_bp;
        internal System.Windows.Controls.TextBlock lblTenNVBH;
        internal System.Windows.Controls.GroupBox gbVoucher;
        internal GridLayout GrdVoucher;
        internal System.Windows.Controls.TextBlock tblngay_ct_ndvf;
        internal DateTextBox txtNgay_ct_ndvf;
        internal System.Windows.Controls.TextBlock tblngay_lhd;
        internal DateTextBox txtNgay_lhd;
        internal System.Windows.Controls.TextBlock tblma_qs_ndvf;
        internal AutoCompleteTextBox txtMa_qs_ndvf;
        internal System.Windows.Controls.TextBlock tblso_ct_ndvf;
        internal System.Windows.Controls.TextBox txtSo_ct_ndvf;
        internal GridLayout GrNT;
        internal System.Windows.Controls.TextBlock tblty_gia;
        internal AutoCompleteTextBox txtMa_nt;
        internal ExRateTextBox txtTy_gia;
        internal GridLayout GrStatus;
        internal System.Windows.Controls.TextBlock tblstatus;
        internal XamComboEditor txtStatus;
        internal GridLayout GrdLayout11;
        internal System.Windows.Controls.GroupBox gbTax;
        internal GridLayout GrdLayout27;
        internal System.Windows.Controls.TextBlock tblNgay_ct;
        internal DateTextBox txtNgay_ct;
        internal System.Windows.Controls.TextBlock tblma_qs;
        internal AutoCompleteTextBox txtMa_qs;
        internal System.Windows.Controls.TextBlock tblso_ct;
        internal System.Windows.Controls.TextBox txtSo_ct;
        internal GridLayout GrdLayout30;
        internal XamTabControl TabInfo;
        internal TabItemEx tabItemHT;
        internal DragDropBasicGridView DragDropGrid;
        internal System.Windows.Controls.Grid XamDataGridLayout;
        internal JalroTra.DataGridView GrdCt;
        internal Field txtgia;
        internal TabItemEx tabHDDT;
        internal GridLayout gridlayoutHDDT;
        internal GridLayout gridlayoutHDDT10;
        internal System.Windows.Controls.TextBlock tblsd_hddt_yn;
        internal MaskedTextBox txtsd_hddt_yn;
        internal System.Windows.Controls.TextBlock tblsd_hd_des;
        internal System.Windows.Controls.TextBlock tblmau_hddt;
        internal System.Windows.Controls.TextBox txtmau_hddt;
        internal System.Windows.Controls.TextBlock tblso_seri_hddt;
        internal System.Windows.Controls.TextBox txtky_hieu;
        internal System.Windows.Controls.TextBlock tblso_ct_hddt;
        internal System.Windows.Controls.TextBox txtso_ct_hddt;
        internal System.Windows.Controls.TextBlock tblstatus_hddt;
        internal MaskedTextBox txtstatus;
        internal System.Windows.Controls.TextBlock tblstatus_des;
        internal System.Windows.Controls.TextBlock tblty_gia_hd;
        internal ExRateTextBox txtTy_gia_hd;
        internal System.Windows.Controls.TextBox txtTy_gia_hd1;
        internal System.Windows.Controls.TextBlock tblemail_hddt;
        internal System.Windows.Controls.TextBox txtemail_hddt;
        internal System.Windows.Controls.CheckBox ChkIsRecieve_Mail;
        internal System.Windows.Controls.Button btnHuyHDDT3;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td1;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td1;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td2;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td2;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td3;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td3;
        internal System.Windows.Controls.TextBlock tblreason;
        internal System.Windows.Controls.TextBox txtreason;
        internal System.Windows.Controls.TextBlock tblxuly_hddt;
        internal MaskedTextBox txtxuly;
        internal System.Windows.Controls.TextBlock tblxuly_des;
        internal System.Windows.Controls.TextBlock tblghi_chu_hddt;
        internal System.Windows.Controls.TextBox txtghi_chu_hddt;
        internal TabItemEx tabItemNote;
        internal GridLayout gridlayout50;
        internal GridLayout Gridbs;
        internal System.Windows.Controls.TextBlock tblma_dv_mua;
        internal System.Windows.Controls.TextBox txtma_dv_mua;
        internal System.Windows.Controls.TextBlock tblso_cmnd;
        internal System.Windows.Controls.TextBox txtso_cmnd;
        internal System.Windows.Controls.TextBlock tblso_hc;
        internal System.Windows.Controls.TextBox txtso_hc;
        internal System.Windows.Controls.TextBlock lbNhom_hh;
        internal System.Windows.Controls.TextBox txtNhom_hh;
        internal System.Windows.Controls.TextBlock tblkh_mau_hd;
        internal AutoCompleteTextBox txtkh_mau_hd;
        internal System.Windows.Controls.TextBlock tblSo_seri0;
        internal System.Windows.Controls.TextBox txtSo_seri0;
        internal System.Windows.Controls.TextBlock tblGhi_chu_thue;
        internal System.Windows.Controls.TextBox txtGc_thue;
        internal System.Windows.Controls.TextBlock tblGhi_chu;
        internal System.Windows.Controls.TextBox txtghi_chu;
        internal System.Windows.Controls.TextBlock tblgc_td4;
        internal System.Windows.Controls.TextBox txtgc_td4;
        internal System.Windows.Controls.TextBlock tblgc_td5;
        internal System.Windows.Controls.TextBox txtgc_td5;
        internal System.Windows.Controls.TextBlock tblgc_td6;
        internal System.Windows.Controls.TextBox txtgc_td6;
        internal System.Windows.Controls.TextBlock tblgc_td7;
        internal System.Windows.Controls.TextBox txtgc_td7;
        internal System.Windows.Controls.TextBlock tblgc_td8;
        internal System.Windows.Controls.TextBox txtgc_td8;
        internal System.Windows.Controls.TextBlock tblgc_td9;
        internal System.Windows.Controls.TextBox txtgc_td9;
        internal System.Windows.Controls.Button btnKH_Thue;
        internal System.Windows.Controls.Button btnCap_nhat;
        /// <summary>
        /// A CheckBox, so its state is read through IsChecked rather than Text.
        /// </summary>
        internal System.Windows.Controls.CheckBox txtkhong_post_thue_gc;
        internal System.Windows.Controls.CheckBox txtsua_kh_thue;
        internal System.Windows.Controls.GroupBox Grdgroup_gc;
        internal GridLayout GrdInfo_gc;
        internal System.Windows.Controls.TextBlock tblTen_kh_gc;
        internal System.Windows.Controls.TextBox txtTen_kh_gc;
        internal System.Windows.Controls.TextBlock tblDia_chi_gc;
        internal System.Windows.Controls.TextBox txtDia_chi_gc;
        internal System.Windows.Controls.TextBlock tblMa_so_thue_gc;
        internal System.Windows.Controls.TextBox txtMa_so_thue_gc;
        internal System.Windows.Controls.TextBlock tblemail_hddt_gc;
        internal System.Windows.Controls.TextBox txtemail_hddt_gc;
        internal System.Windows.Controls.StackPanel PanelSuaTruongTien;
        internal System.Windows.Controls.CheckBox Chksua_tien;
        internal System.Windows.Controls.TextBlock tblF4_F8;
        internal System.Windows.Controls.StackPanel PanelSuathue;
        internal System.Windows.Controls.CheckBox Chksua_tk_thue;
        internal System.Windows.Controls.CheckBox ChkThueDauVao;
        internal System.Windows.Controls.GroupBox GroupTotal;
        internal GridLayout GrdLayout33;
        internal GridLayout GrdLayoutHan_ck;
        internal System.Windows.Controls.TextBlock tblt_so_luong;
        internal AutoCompleteTextBox txtTk_du_voi_Tk_thue;
        internal System.Windows.Controls.Button btnPhanbo;
        internal System.Windows.Controls.StackPanel pnlSo_ct_tt;
        internal System.Windows.Controls.TextBox lblSo_ct_tt;
        internal GridLayout GrdLayouthh;
        internal System.Windows.Controls.TextBlock tblHt_tt;
        internal System.Windows.Controls.TextBox txtHt_tt;
        internal GridLayout GrdLayoutTong_NT;
        internal System.Windows.Controls.TextBlock tblt_tien_nt;
        internal NumericTextBox txtt_tien_nt;
        internal System.Windows.Controls.TextBlock tblt_thue_nt;
        internal NumericTextBox txtT_thue_nt;
        internal System.Windows.Controls.TextBlock tblt_tt_nt;
        internal NumericTextBox txtT_tt_nt;
        internal GridLayout GrdLayoutTong;
        internal NumericTextBox txtt_tien;
        internal NumericTextBox txtT_thue;
        internal NumericTextBox txtT_tt;

        /// <summary>
        /// Creates the controls and attaches their handlers; no property values or parents are set
        /// here. Call it once per form. Each += adds another subscription, so a second call would
        /// make every command and event run its handler twice and would replace the control fields
        /// with new instances.
        /// </summary>
        private void InitializeLayout()
        {
            // Must come before the subscriptions below, which go through FormMain; while the field
            // is still null they would throw NullReferenceException.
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
            // PreviewKeyDown tunnels from the outer element inward. For a key pressed inside a
            // child element such as GrdCt, this handler runs before the child's PreviewKeyDown and
            // KeyDown, and marking the key handled here keeps it from them.
            FormMain.PreviewKeyDown += FormMain_PreviewKeyDown;
            FormMain.EditModeEnded += FormMain_EditModeEnded;

            // Each handler is attached right after its control is constructed, because the field
            // is null until then and += on it would throw.
            GrdLayout00 = new GridLayout();
            GrdPh = new GridLayout();
            gbInfo = new System.Windows.Controls.GroupBox();
            GrdLayout10 = new GridLayout();
            tblma_kh = new System.Windows.Controls.TextBlock();
            txtMa_kh = new AutoCompleteTextBox();
            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;
            // A TextBlock, so it displays the text and accepts no input.
            txtTen_kh = new System.Windows.Controls.TextBlock();
            tbldia_chi = new System.Windows.Controls.TextBlock();
            txtDia_chi = new System.Windows.Controls.TextBox();
            txtDia_chi.GotFocus += txtDia_chi_GotFocus;
            tblma_so_thue = new System.Windows.Controls.TextBlock();
            txtma_so_thue = new System.Windows.Controls.TextBox();
            tblMst_update = new System.Windows.Controls.TextBlock();
            // WPF raises ToolTipOpening only when the block's ToolTip is non-null, so this handler
            // never runs unless some tooltip value is assigned. Marking the event handled in the
            // handler keeps the tooltip from opening.
            tblMst_update.ToolTipOpening += btn_mst_update_ToolTipOpening;
            tblMst_update.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
            img_mst_info = new System.Windows.Controls.Image();
            tblong_ba = new System.Windows.Controls.TextBlock();
            txtOng_ba = new System.Windows.Controls.TextBox();
            tblSoDuKH = new System.Windows.Controls.TextBlock();
            txtSoDuKH = new NumericTextBox();
            tbldien_giai = new System.Windows.Controls.TextBlock();
            txtDien_giai = new System.Windows.Controls.TextBox();
            tblma_nx = new System.Windows.Controls.TextBlock();
            txtMa_nx = new AutoCompleteTextBox();
            txtMa_nx.PreviewLostFocus += txtMa_nx_PreviewLostFocus;
            // A TextBlock, so it displays the text and accepts no input.
            txtTen_nx = new System.Windows.Controls.TextBlock();
            tblma_bp = new System.Windows.Controls.TextBlock();
            txtma_bp = new AutoCompleteTextBox();
            txtma_bp.PreviewLostFocus += txtma_bp_PreviewLostFocus;
            lblTenNVBH = new System.Windows.Controls.TextBlock();
            gbVoucher = new System.Windows.Controls.GroupBox();
            GrdVoucher = new GridLayout();
            tblngay_ct_ndvf = new System.Windows.Controls.TextBlock();
            txtNgay_ct_ndvf = new DateTextBox();
            // ValueChanged and LostFocus are separate events, so code in either handler must not
            // assume the other has already run.
            txtNgay_ct_ndvf.ValueChanged += txtNgay_ct_ndvf_ValueChanged;
            txtNgay_ct_ndvf.LostFocus += txtNgay_ct_ndvf_LostFocus;
            tblngay_lhd = new System.Windows.Controls.TextBlock();
            txtNgay_lhd = new DateTextBox();
            txtNgay_lhd.LostFocus += txtNgay_lhd_LostFocus;
            tblma_qs_ndvf = new System.Windows.Controls.TextBlock();
            txtMa_qs_ndvf = new AutoCompleteTextBox();
            txtMa_qs_ndvf.PreviewLostFocus += txtMa_qs_ndvf_PreviewLostFocus;
            tblso_ct_ndvf = new System.Windows.Controls.TextBlock();
            txtSo_ct_ndvf = new System.Windows.Controls.TextBox();
            GrNT = new GridLayout();
            tblty_gia = new System.Windows.Controls.TextBlock();
            txtMa_nt = new AutoCompleteTextBox();
            txtMa_nt.PreviewLostFocus += txtMa_nt_PreviewLostFocus;
            txtTy_gia = new ExRateTextBox();
            txtTy_gia.LostFocus += txtTy_gia_LostFocus;
            txtTy_gia.GotFocus += txtTy_gia_GotFocus;
            GrStatus = new GridLayout();
            tblstatus = new System.Windows.Controls.TextBlock();
            txtStatus = new XamComboEditor();
            GrdLayout11 = new GridLayout();
            gbTax = new System.Windows.Controls.GroupBox();
            GrdLayout27 = new GridLayout();
            tblNgay_ct = new System.Windows.Controls.TextBlock();
            txtNgay_ct = new DateTextBox();
            tblma_qs = new System.Windows.Controls.TextBlock();
            txtMa_qs = new AutoCompleteTextBox();
            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            tblso_ct = new System.Windows.Controls.TextBlock();
            txtSo_ct = new System.Windows.Controls.TextBox();
            GrdLayout30 = new GridLayout();
            TabInfo = new XamTabControl();
            // SelectionChanged is a bubbling routed event. A selection change in any selector
            // control placed inside a tab also reaches TabInfo_SelectionChanged, not only a change
            // of tab.
            TabInfo.SelectionChanged += TabInfo_SelectionChanged;
            tabItemHT = new TabItemEx();
            DragDropGrid = new DragDropBasicGridView();
            XamDataGridLayout = new System.Windows.Controls.Grid();
            GrdCt = new JalroTra.DataGridView();
            GrdCt.PreviewEditModeEnded += GrdCt_PreviewEditModeEnded;
            GrdCt.PreviewGotKeyboardFocus += GrdCt_PreviewGotKeyboardFocus;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            GrdCt.KeyDown += GrdCt_KeyDown;
            GrdCt.KeyUp += GrdCt_KeyUp;
            // On the grid, PreviewKeyDown runs before KeyDown, so a key marked handled in
            // GrdCt_PreviewKeyDown does not reach GrdCt_KeyDown. KeyUp is a separate event and
            // still fires.
            GrdCt.PreviewKeyDown += GrdCt_PreviewKeyDown;
            // Field is a DataPresenter column definition for a grid, not an input box.
            txtgia = new Field();
            tabHDDT = new TabItemEx();
            gridlayoutHDDT = new GridLayout();
            gridlayoutHDDT10 = new GridLayout();
            tblsd_hddt_yn = new System.Windows.Controls.TextBlock();
            txtsd_hddt_yn = new MaskedTextBox();
            txtsd_hddt_yn.LostFocus += txtsd_hddt_yn_LostFocus;
            tblsd_hd_des = new System.Windows.Controls.TextBlock();
            tblmau_hddt = new System.Windows.Controls.TextBlock();
            txtmau_hddt = new System.Windows.Controls.TextBox();
            tblso_seri_hddt = new System.Windows.Controls.TextBlock();
            txtky_hieu = new System.Windows.Controls.TextBox();
            tblso_ct_hddt = new System.Windows.Controls.TextBlock();
            txtso_ct_hddt = new System.Windows.Controls.TextBox();
            tblstatus_hddt = new System.Windows.Controls.TextBlock();
            txtstatus = new MaskedTextBox();
            tblstatus_des = new System.Windows.Controls.TextBlock();
            tblty_gia_hd = new System.Windows.Controls.TextBlock();
            txtTy_gia_hd = new ExRateTextBox();
            txtTy_gia_hd1 = new System.Windows.Controls.TextBox();
            tblemail_hddt = new System.Windows.Controls.TextBlock();
            txtemail_hddt = new System.Windows.Controls.TextBox();
            ChkIsRecieve_Mail = new System.Windows.Controls.CheckBox();
            // Click fires only for a user click or keyboard activation, not when IsChecked is set
            // in code. Loading a record that changes this box therefore does not run
            // ChkIsRecieve_Mail_Click. The boxes further down use Checked and Unchecked, which do
            // run on code changes.
            ChkIsRecieve_Mail.Click += ChkIsRecieve_Mail_Click;
            btnHuyHDDT3 = new System.Windows.Controls.Button();
            btnHuyHDDT3.Click += btnHuyHDDT3_Click;
            tblm_gc_hddt_td1 = new System.Windows.Controls.TextBlock();
            txtm_gc_hddt_td1 = new System.Windows.Controls.TextBox();
            tblm_gc_hddt_td2 = new System.Windows.Controls.TextBlock();
            txtm_gc_hddt_td2 = new System.Windows.Controls.TextBox();
            tblm_gc_hddt_td3 = new System.Windows.Controls.TextBlock();
            txtm_gc_hddt_td3 = new System.Windows.Controls.TextBox();
            tblreason = new System.Windows.Controls.TextBlock();
            txtreason = new System.Windows.Controls.TextBox();
            tblxuly_hddt = new System.Windows.Controls.TextBlock();
            txtxuly = new MaskedTextBox();
            tblxuly_des = new System.Windows.Controls.TextBlock();
            tblghi_chu_hddt = new System.Windows.Controls.TextBlock();
            txtghi_chu_hddt = new System.Windows.Controls.TextBox();
            txtghi_chu_hddt.LostFocus += txtghi_chu_hddt_LostFocus;
            tabItemNote = new TabItemEx();
            gridlayout50 = new GridLayout();
            Gridbs = new GridLayout();
            tblma_dv_mua = new System.Windows.Controls.TextBlock();
            txtma_dv_mua = new System.Windows.Controls.TextBox();
            tblso_cmnd = new System.Windows.Controls.TextBlock();
            txtso_cmnd = new System.Windows.Controls.TextBox();
            tblso_hc = new System.Windows.Controls.TextBlock();
            txtso_hc = new System.Windows.Controls.TextBox();
            lbNhom_hh = new System.Windows.Controls.TextBlock();
            txtNhom_hh = new System.Windows.Controls.TextBox();
            tblkh_mau_hd = new System.Windows.Controls.TextBlock();
            txtkh_mau_hd = new AutoCompleteTextBox();
            tblSo_seri0 = new System.Windows.Controls.TextBlock();
            txtSo_seri0 = new System.Windows.Controls.TextBox();
            tblGhi_chu_thue = new System.Windows.Controls.TextBlock();
            txtGc_thue = new System.Windows.Controls.TextBox();
            tblGhi_chu = new System.Windows.Controls.TextBlock();
            txtghi_chu = new System.Windows.Controls.TextBox();
            tblgc_td4 = new System.Windows.Controls.TextBlock();
            txtgc_td4 = new System.Windows.Controls.TextBox();
            tblgc_td5 = new System.Windows.Controls.TextBlock();
            txtgc_td5 = new System.Windows.Controls.TextBox();
            tblgc_td6 = new System.Windows.Controls.TextBlock();
            txtgc_td6 = new System.Windows.Controls.TextBox();
            tblgc_td7 = new System.Windows.Controls.TextBlock();
            txtgc_td7 = new System.Windows.Controls.TextBox();
            tblgc_td8 = new System.Windows.Controls.TextBlock();
            txtgc_td8 = new System.Windows.Controls.TextBox();
            tblgc_td9 = new System.Windows.Controls.TextBlock();
            txtgc_td9 = new System.Windows.Controls.TextBox();
            btnKH_Thue = new System.Windows.Controls.Button();
            btnKH_Thue.Click += btnKH_Thue_Click;
            btnCap_nhat = new System.Windows.Controls.Button();
            btnCap_nhat.Click += btnCap_nhat_Click;
            txtkhong_post_thue_gc = new System.Windows.Controls.CheckBox();
            txtsua_kh_thue = new System.Windows.Controls.CheckBox();
            // Checked and Unchecked fire on every IsChecked change, including assignments made in
            // code while a record is shown, so both handlers are called outside user input too. A
            // change to a null IsChecked raises Indeterminate instead, and neither handler runs.
            txtsua_kh_thue.Checked += txtsua_kh_thue_Checked;
            txtsua_kh_thue.Unchecked += txtsua_kh_thue_Unchecked;
            Grdgroup_gc = new System.Windows.Controls.GroupBox();
            GrdInfo_gc = new GridLayout();
            tblTen_kh_gc = new System.Windows.Controls.TextBlock();
            txtTen_kh_gc = new System.Windows.Controls.TextBox();
            tblDia_chi_gc = new System.Windows.Controls.TextBlock();
            txtDia_chi_gc = new System.Windows.Controls.TextBox();
            tblMa_so_thue_gc = new System.Windows.Controls.TextBlock();
            txtMa_so_thue_gc = new System.Windows.Controls.TextBox();
            tblemail_hddt_gc = new System.Windows.Controls.TextBlock();
            txtemail_hddt_gc = new System.Windows.Controls.TextBox();
            PanelSuaTruongTien = new System.Windows.Controls.StackPanel();
            Chksua_tien = new System.Windows.Controls.CheckBox();
            // As with the box above, setting Chksua_tien.IsChecked from code runs these handlers.
            Chksua_tien.Checked += Chksua_tien_Checked;
            Chksua_tien.Unchecked += Chksua_tien_Unchecked;
            tblF4_F8 = new System.Windows.Controls.TextBlock();
            PanelSuathue = new System.Windows.Controls.StackPanel();
            Chksua_tk_thue = new System.Windows.Controls.CheckBox();
            // As with the box above, setting Chksua_tk_thue.IsChecked from code runs these
            // handlers.
            Chksua_tk_thue.Checked += Chksua_tk_thue_Checked;
            Chksua_tk_thue.Unchecked += Chksua_tk_thue_Unchecked;
            ChkThueDauVao = new System.Windows.Controls.CheckBox();
            GroupTotal = new System.Windows.Controls.GroupBox();
            GrdLayout33 = new GridLayout();
            GrdLayoutHan_ck = new GridLayout();
            tblt_so_luong = new System.Windows.Controls.TextBlock();
            txtTk_du_voi_Tk_thue = new AutoCompleteTextBox();
            txtTk_du_voi_Tk_thue.PreviewGotFocus += txtTk_du_voi_Tk_thue_PreviewGotFocus;
            btnPhanbo = new System.Windows.Controls.Button();
            btnPhanbo.Click += btnPhanbo_Click;
            pnlSo_ct_tt = new System.Windows.Controls.StackPanel();
            // PreviewMouseLeftButtonUp tunnels, so the panel sees a release over lblSo_ct_tt
            // before the text box does. A panel with no Background is hit-tested only where its
            // children are, so releases over empty panel area never arrive.
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += pnlSo_ct_tt_PreviewMouseLeftButtonUp;
            // A TextBox, so it can take typed input and raises TextChanged.
            lblSo_ct_tt = new System.Windows.Controls.TextBox();
            // TextChanged fires on every change, including text assigned in code, so filling
            // lblSo_ct_tt while a voucher is loaded runs this handler.
            lblSo_ct_tt.TextChanged += lblSo_ct_tt_TextChanged;
            GrdLayouthh = new GridLayout();
            tblHt_tt = new System.Windows.Controls.TextBlock();
            txtHt_tt = new System.Windows.Controls.TextBox();
            // PreviewLostKeyboardFocus is raised before keyboard focus moves, and marking it
            // handled keeps focus in the box. In that case the LostFocus handler wired next does
            // not follow. When focus does move, the preview handler always runs first.
            txtHt_tt.PreviewLostKeyboardFocus += txtHt_tt_PreviewLostKeyboardFocus;
            txtHt_tt.LostFocus += txtHt_tt_LostFocus;
            GrdLayoutTong_NT = new GridLayout();
            tblt_tien_nt = new System.Windows.Controls.TextBlock();
            txtt_tien_nt = new NumericTextBox();
            tblt_thue_nt = new System.Windows.Controls.TextBlock();
            txtT_thue_nt = new NumericTextBox();
            tblt_tt_nt = new System.Windows.Controls.TextBlock();
            txtT_tt_nt = new NumericTextBox();
            GrdLayoutTong = new GridLayout();
            txtt_tien = new NumericTextBox();
            txtT_thue = new NumericTextBox();
            txtT_tt = new NumericTextBox();
        }
#endif
    }
}
