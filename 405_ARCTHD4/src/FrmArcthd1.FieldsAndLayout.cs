using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SmVoucherLib;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// Static, so one value is shared by every open instance of this form rather than kept per
        /// form.
        /// </summary>
        public static int iRow = 0;

#if PASTED_GENERATED_CODE
        #region Layout
        /// <summary>
        /// Refers to this form itself. The command, Loaded, key and edit-mode events are subscribed
        /// through it.
        /// </summary>
        internal FrmArcthd1 FormMain;
        internal JalroTra.GridLayout GrdLayout00;
        internal JalroTra.GridLayout GrdPh;
        internal GroupBox gbInfo;
        internal JalroTra.GridLayout GrdLayout10;
        internal TextBlock tblma_kh;
        internal JalroTra.AutoCompleteTextBox txtMa_kh;
        internal TextBlock txtTen_kh;
        internal TextBlock tbldia_chi;
        internal TextBox txtDia_chi;
        internal TextBlock tblma_so_thue;
        internal TextBox txtma_so_thue;
        internal Image img_mst_info;
        internal TextBlock tblong_ba;
        internal TextBox txtOng_ba;
        internal TextBlock tblSoDuKH;
        internal JalroTra.NumericTextBox txtSoDuKH;
        internal TextBlock tbldien_giai;
        internal TextBox txtDien_giai;
        internal TextBlock tblma_nx;
        internal JalroTra.AutoCompleteTextBox txtMa_nx;
        internal TextBlock txtTen_nx;
        internal TextBlock tblma_bp;
        internal JalroTra.AutoCompleteTextBox txtma_bp;
        internal TextBlock lblTenNVBH;
        internal GroupBox gbVoucher;
        internal JalroTra.GridLayout GrdVoucher;
        internal TextBlock tblngay_ct;
        internal JalroTra.DateTextBox txtNgay_ct;
        internal TextBlock tblngay_lhd;
        internal JalroTra.DateTextBox txtNgay_lhd;
        internal TextBlock tblma_qs;
        internal JalroTra.AutoCompleteTextBox txtMa_qs;
        internal TextBlock tblso_ct;
        internal TextBox txtSo_ct;
        internal JalroTra.GridLayout GrNT;
        internal TextBlock tblty_gia;
        internal JalroTra.AutoCompleteTextBox txtMa_nt;
        internal JalroTra.ExRateTextBox txtTy_gia;
        internal JalroTra.GridLayout GrStatus;
        internal TextBlock tblstatus;
        internal Infragistics.Windows.Editors.XamComboEditor txtStatus;
        internal TextBox txtLan_In;
        internal JalroTra.GridLayout GrdLayout37;
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        internal Infragistics.Windows.Controls.TabItemEx tabItemHT;
        internal JalroTra.DragDropBasicGridView DragDropGrid;
        internal Grid XamDataGridLayout;
        /// <summary>
        /// PreviewKeyDown runs before KeyDown. If it marks the key handled, the KeyDown handler
        /// here does not run, because it is added without handledEventsToo.
        /// </summary>
        internal JalroTra.DataGridView GrdCt;
        internal Infragistics.Windows.Controls.TabItemEx tabHDDT;
        internal JalroTra.GridLayout gridlayout00;
        internal JalroTra.GridLayout gridlayout10;
        internal TextBlock tblsd_hddt_yn;
        internal JalroTra.MaskedTextBox txtsd_hddt_yn;
        internal TextBlock tblsd_hd_des;
        internal TextBlock tblmau_hddt;
        internal TextBox txtmau_hddt;
        internal TextBlock tblso_seri_hddt;
        internal TextBox txtky_hieu;
        internal TextBlock tblso_ct_hddt;
        internal TextBox txtso_ct_hddt;
        internal TextBlock tblstatus_hddt;
        internal JalroTra.MaskedTextBox txtstatus;
        internal TextBlock tblstatus_des;
        internal TextBlock tblty_gia_hd;
        internal JalroTra.ExRateTextBox txtTy_gia_hd;
        internal TextBox txtTy_gia_hd1;
        internal TextBlock tblemail_hddt;
        internal TextBox txtemail_hddt;
        /// <summary>
        /// Click fires only when the user toggles the box; setting IsChecked from code does not
        /// raise it.
        /// </summary>
        internal CheckBox ChkIsRecieve_Mail;
        internal Button btnHuyHDDT3;
        internal TextBlock tblreason;
        internal TextBox txtreason;
        internal TextBlock tblxuly_hddt;
        internal JalroTra.MaskedTextBox txtxuly;
        internal TextBlock tblxuly_des;
        internal TextBlock tblghi_chu_hddt;
        internal TextBox txtghi_chu_hddt;
        internal Infragistics.Windows.Controls.TabItemEx tabItemTTgc;
        internal JalroTra.GridLayout gridlayout40;
        internal JalroTra.GridLayout gridlayout50;
        internal JalroTra.GridLayout Gridbs;
        internal TextBlock tblma_dv_mua;
        internal TextBox txtma_dv_mua;
        internal TextBlock tblso_cmnd;
        internal TextBox txtso_cmnd;
        internal TextBlock tblso_hc;
        internal TextBox txtso_hc;
        internal TextBlock tblso_bk;
        internal TextBox txtso_bk;
        internal TextBlock tblngay_bk;
        internal JalroTra.DateTextBox txtngay_bk;
        internal TextBlock lbNhom_hh;
        internal TextBox txtNhom_hh;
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
        /// <summary>
        /// Same Checked/Unchecked pairing as the other option boxes, so setting IsChecked from code
        /// also runs these handlers.
        /// </summary>
        internal CheckBox txtsua_kh_thue;
        internal GroupBox Grdgroup_gc;
        internal JalroTra.GridLayout GrdInfo_gc;
        internal TextBlock tblTen_kh_gc;
        internal TextBox txtTen_kh_gc;
        internal TextBlock tblDia_chi_gc;
        internal TextBox txtDia_chi_gc;
        internal TextBlock tblMa_so_thue_gc;
        internal TextBox txtMa_so_thue_gc;
        internal TextBlock tblemail_hddt_gc;
        internal TextBox txtemail_hddt_gc;
        internal StackPanel PanelSuaTruongTien;
        /// <summary>
        /// Both Checked and Unchecked need handlers, since Checked does not fire when the box is
        /// cleared. Unlike Click, both also fire when IsChecked is set from code.
        /// </summary>
        internal CheckBox Chksua_tien;
        internal TextBlock tblF4_F8;
        internal StackPanel panelSuaThue;
        internal CheckBox Chksua_tk_thue;
        internal GroupBox GroupTotal;
        internal JalroTra.GridLayout GrdLayour35;
        internal JalroTra.GridLayout GrdLayoutThue;
        internal TextBlock tblt_so_luong;
        internal JalroTra.AutoCompleteTextBox txtTk_du_voi_Tk_thue;
        internal TextBlock tblGc_thue;
        internal TextBox txtGc_thue;
        internal TextBlock tblHt_tt;
        /// <summary>
        /// PreviewLostKeyboardFocus runs before focus leaves and can keep focus here by marking the
        /// event handled. LostFocus runs only after focus has gone.
        /// </summary>
        internal TextBox txtHt_tt;
        internal JalroTra.AutoCompleteTextBox txtma_thck;
        internal JalroTra.GridLayout GrdLayoutHan_ck;
        internal Button btnSoHD;
        internal StackPanel pnlSo_ct_tt;
        internal TextBox lblSo_ct_tt;
        internal JalroTra.GridLayout GrdLayoutTong_NT;
        internal TextBlock tblt_tien_nt;
        internal JalroTra.NumericTextBox txtt_tien_nt;
        internal TextBlock tblt_thue_nt;
        internal JalroTra.NumericTextBox txtT_thue_nt;
        internal TextBlock tblt_tt_nt;
        internal JalroTra.NumericTextBox txtT_tt_nt;
        internal JalroTra.GridLayout GrdLayoutTong;
        internal JalroTra.NumericTextBox txtt_tien;
        internal JalroTra.NumericTextBox txtT_thue;
        internal JalroTra.NumericTextBox txtT_tt;

        /// <summary>
        /// Builds every control in code and subscribes its handlers, so each field stays null until
        /// this runs. Call it once per form: a second call makes new controls and subscribes the
        /// command, Loaded and key handlers on this form again, so each would then run twice.
        /// </summary>
        public void InitializeComponent()
        {
            FormMain = this;
            FormMain.Cm_Sua += new Execute(V_Sua);
            FormMain.Cm_Huy += new Execute(V_Huy);
            FormMain.Cm_HuyHD += new Execute(V_HuyHD);
            FormMain.Cm_Xoa += new Execute(V_Xoa);
            FormMain.Cm_Moi += new Execute(V_Moi);
            FormMain.Cm_Nhan += new Execute(V_Nhan);
            FormMain.Cm_Xem += new Execute(V_Xem);
            FormMain.Cm_Cuoi += new Execute(V_Cuoi);
            FormMain.Cm_Dau += new Execute(V_Dau);
            FormMain.Cm_Truoc += new Execute(V_Truoc);
            FormMain.Cm_Sau += new Execute(V_Sau);
            FormMain.Cm_Copy += new Execute(V_Copy);
            FormMain.Cm_Tim += new Execute(V_Tim);
            FormMain.Cm_In += new Execute(V_In);

            FormMain.Loaded += new RoutedEventHandler(FormMain_Loaded);
            FormMain.PreviewKeyDown += new KeyEventHandler(FormMain_PreviewKeyDown);
            FormMain.EditModeEnded += new FormTrans.OnEditMode(FormMain_EditModeEnded);

            GrdLayout00 = new JalroTra.GridLayout();
            GrdPh = new JalroTra.GridLayout();
            gbInfo = new GroupBox();
            GrdLayout10 = new JalroTra.GridLayout();
            tblma_kh = new TextBlock();

            txtMa_kh = new JalroTra.AutoCompleteTextBox();
            txtMa_kh.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(txtMa_kh_PreviewLostFocus);

            txtTen_kh = new TextBlock();
            tbldia_chi = new TextBlock();

            txtDia_chi = new TextBox();
            txtDia_chi.GotFocus += new RoutedEventHandler(txtDia_chi_GotFocus);

            tblma_so_thue = new TextBlock();
            txtma_so_thue = new TextBox();

            TextBlock tblMstUpdate = new TextBlock();
            tblMstUpdate.ToolTipOpening += new ToolTipEventHandler(btn_mst_update_ToolTipOpening);
            tblMstUpdate.MouseLeftButtonDown += new MouseButtonEventHandler(TextBlock_MouseLeftButtonDown);

            img_mst_info = new Image();
            tblong_ba = new TextBlock();
            txtOng_ba = new TextBox();
            tblSoDuKH = new TextBlock();
            txtSoDuKH = new JalroTra.NumericTextBox();
            tbldien_giai = new TextBlock();
            txtDien_giai = new TextBox();
            tblma_nx = new TextBlock();

            txtMa_nx = new JalroTra.AutoCompleteTextBox();
            txtMa_nx.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(txtMa_nx_PreviewLostFocus);

            txtTen_nx = new TextBlock();
            tblma_bp = new TextBlock();

            txtma_bp = new JalroTra.AutoCompleteTextBox();
            txtma_bp.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(txtma_bp_PreviewLostFocus);

            lblTenNVBH = new TextBlock();
            gbVoucher = new GroupBox();
            GrdVoucher = new JalroTra.GridLayout();
            tblngay_ct = new TextBlock();

            txtNgay_ct = new JalroTra.DateTextBox();
            txtNgay_ct.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(txtNgay_ct_LostFocus));

            tblngay_lhd = new TextBlock();

            txtNgay_lhd = new JalroTra.DateTextBox();
            txtNgay_lhd.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(txtNgay_lhd_LostFocus));
            txtNgay_lhd.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(txtNgay_lhd_GotFocus));

            tblma_qs = new TextBlock();

            txtMa_qs = new JalroTra.AutoCompleteTextBox();
            txtMa_qs.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(txtMa_qs_PreviewLostFocus);

            tblso_ct = new TextBlock();
            txtSo_ct = new TextBox();
            GrNT = new JalroTra.GridLayout();
            tblty_gia = new TextBlock();

            txtMa_nt = new JalroTra.AutoCompleteTextBox();
            txtMa_nt.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(txtMa_nt_PreviewLostFocus);

            txtTy_gia = new JalroTra.ExRateTextBox();
            txtTy_gia.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(txtTy_gia_LostFocus));
            txtTy_gia.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(txtTy_gia_GotFocus));

            GrStatus = new JalroTra.GridLayout();
            tblstatus = new TextBlock();
            txtStatus = new Infragistics.Windows.Editors.XamComboEditor();
            txtLan_In = new TextBox();
            GrdLayout37 = new JalroTra.GridLayout();

            TabInfo = new Infragistics.Windows.Controls.XamTabControl();
            TabInfo.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(TabInfo_SelectionChanged));

            tabItemHT = new Infragistics.Windows.Controls.TabItemEx();
            DragDropGrid = new JalroTra.DragDropBasicGridView();
            XamDataGridLayout = new Grid();

            GrdCt = new JalroTra.DataGridView();
            GrdCt.PreviewEditModeEnded += new JalroTra.DataGridView.PreEditModeEnded(GrdCt_PreviewEditModeEnded);
            GrdCt.AddHandler(UIElement.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(GrdCt_PreviewGotKeyboardFocus));
            GrdCt.AddNewRecord += new JalroTra.DataGridView.AddNewRecordHandle(GrdCt_AddNewRecord);
            GrdCt.RecordDelete += new JalroTra.DataGridView.RecordsDeleteHandle(GrdCt_RecordDelete);
            GrdCt.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(GrdCt_KeyDown));
            GrdCt.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(GrdCt_PreviewKeyDown));
            GrdCt.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(GrdCt_KeyUp));

            tabHDDT = new Infragistics.Windows.Controls.TabItemEx();
            gridlayout00 = new JalroTra.GridLayout();
            gridlayout10 = new JalroTra.GridLayout();
            tblsd_hddt_yn = new TextBlock();

            txtsd_hddt_yn = new JalroTra.MaskedTextBox();
            txtsd_hddt_yn.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(txtsd_hddt_yn_LostFocus));

            tblsd_hd_des = new TextBlock();
            tblmau_hddt = new TextBlock();
            txtmau_hddt = new TextBox();
            tblso_seri_hddt = new TextBlock();
            txtky_hieu = new TextBox();
            tblso_ct_hddt = new TextBlock();
            txtso_ct_hddt = new TextBox();
            tblstatus_hddt = new TextBlock();
            txtstatus = new JalroTra.MaskedTextBox();
            tblstatus_des = new TextBlock();
            tblty_gia_hd = new TextBlock();
            txtTy_gia_hd = new JalroTra.ExRateTextBox();
            txtTy_gia_hd1 = new TextBox();
            tblemail_hddt = new TextBlock();
            txtemail_hddt = new TextBox();

            ChkIsRecieve_Mail = new CheckBox();
            ChkIsRecieve_Mail.Click += new RoutedEventHandler(ChkIsRecieve_Mail_Click);

            btnHuyHDDT3 = new Button();
            btnHuyHDDT3.Click += new RoutedEventHandler(btnHuyHDDT3_Click);

            tblreason = new TextBlock();
            txtreason = new TextBox();
            tblxuly_hddt = new TextBlock();
            txtxuly = new JalroTra.MaskedTextBox();
            tblxuly_des = new TextBlock();
            tblghi_chu_hddt = new TextBlock();

            txtghi_chu_hddt = new TextBox();
            txtghi_chu_hddt.LostFocus += new RoutedEventHandler(txtghi_chu_hddt_LostFocus);

            tabItemTTgc = new Infragistics.Windows.Controls.TabItemEx();
            gridlayout40 = new JalroTra.GridLayout();
            gridlayout50 = new JalroTra.GridLayout();
            Gridbs = new JalroTra.GridLayout();
            tblma_dv_mua = new TextBlock();
            txtma_dv_mua = new TextBox();
            tblso_cmnd = new TextBlock();
            txtso_cmnd = new TextBox();
            tblso_hc = new TextBlock();
            txtso_hc = new TextBox();
            tblso_bk = new TextBlock();
            txtso_bk = new TextBox();
            tblngay_bk = new TextBlock();
            txtngay_bk = new JalroTra.DateTextBox();
            lbNhom_hh = new TextBlock();
            txtNhom_hh = new TextBox();
            tblGhi_chu = new TextBlock();
            txtghi_chu = new TextBox();
            tblgc_td4 = new TextBlock();
            txtgc_td4 = new TextBox();
            tblgc_td5 = new TextBlock();
            txtgc_td5 = new TextBox();
            tblgc_td6 = new TextBlock();
            txtgc_td6 = new TextBox();
            tblgc_td7 = new TextBlock();
            txtgc_td7 = new TextBox();
            tblgc_td8 = new TextBlock();
            txtgc_td8 = new TextBox();
            tblgc_td9 = new TextBlock();
            txtgc_td9 = new TextBox();

            btnKH_Thue = new Button();
            btnKH_Thue.Click += new RoutedEventHandler(btnKH_Thue_Click);

            btnCap_nhat = new Button();
            btnCap_nhat.Click += new RoutedEventHandler(btnCap_nhat_Click);

            txtkhong_post_thue_gc = new CheckBox();

            txtsua_kh_thue = new CheckBox();
            txtsua_kh_thue.Checked += new RoutedEventHandler(txtsua_kh_thue_Checked);
            txtsua_kh_thue.Unchecked += new RoutedEventHandler(txtsua_kh_thue_Unchecked);

            Grdgroup_gc = new GroupBox();
            GrdInfo_gc = new JalroTra.GridLayout();
            tblTen_kh_gc = new TextBlock();
            txtTen_kh_gc = new TextBox();
            tblDia_chi_gc = new TextBlock();
            txtDia_chi_gc = new TextBox();
            tblMa_so_thue_gc = new TextBlock();
            txtMa_so_thue_gc = new TextBox();
            tblemail_hddt_gc = new TextBlock();
            txtemail_hddt_gc = new TextBox();
            PanelSuaTruongTien = new StackPanel();

            Chksua_tien = new CheckBox();
            Chksua_tien.Checked += new RoutedEventHandler(Chksua_tien_Checked);
            Chksua_tien.Unchecked += new RoutedEventHandler(Chksua_tien_Unchecked);

            tblF4_F8 = new TextBlock();
            panelSuaThue = new StackPanel();

            Chksua_tk_thue = new CheckBox();
            Chksua_tk_thue.Checked += new RoutedEventHandler(Chksua_tk_thue_Checked);
            Chksua_tk_thue.Unchecked += new RoutedEventHandler(Chksua_tk_thue_Unchecked);

            GroupTotal = new GroupBox();
            GrdLayour35 = new JalroTra.GridLayout();
            GrdLayoutThue = new JalroTra.GridLayout();
            tblt_so_luong = new TextBlock();

            txtTk_du_voi_Tk_thue = new JalroTra.AutoCompleteTextBox();
            txtTk_du_voi_Tk_thue.PreviewGotFocus += new JalroTra.AutoCompleteTextBox.Got_Focus(txtTk_du_voi_Tk_thue_PreviewGotFocus);

            tblGc_thue = new TextBlock();

            txtGc_thue = new TextBox();
            txtGc_thue.PreviewKeyDown += new KeyEventHandler(txtGc_thue_PreviewKeyDown);

            tblHt_tt = new TextBlock();

            txtHt_tt = new TextBox();
            txtHt_tt.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(txtHt_tt_PreviewLostKeyboardFocus);
            txtHt_tt.LostFocus += new RoutedEventHandler(txtHt_tt_LostFocus);

            txtma_thck = new JalroTra.AutoCompleteTextBox();
            GrdLayoutHan_ck = new JalroTra.GridLayout();

            btnSoHD = new Button();
            btnSoHD.Click += new RoutedEventHandler(btnSoHD_Click);

            pnlSo_ct_tt = new StackPanel();
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(pnlSo_ct_tt_PreviewMouseLeftButtonUp);

            lblSo_ct_tt = new TextBox();
            lblSo_ct_tt.TextChanged += new TextChangedEventHandler(lblSo_ct_tt_TextChanged);

            GrdLayoutTong_NT = new JalroTra.GridLayout();
            tblt_tien_nt = new TextBlock();
            txtt_tien_nt = new JalroTra.NumericTextBox();
            tblt_thue_nt = new TextBlock();
            txtT_thue_nt = new JalroTra.NumericTextBox();
            tblt_tt_nt = new TextBlock();
            txtT_tt_nt = new JalroTra.NumericTextBox();
            GrdLayoutTong = new JalroTra.GridLayout();
            txtt_tien = new JalroTra.NumericTextBox();
            txtT_thue = new JalroTra.NumericTextBox();
            txtT_tt = new JalroTra.NumericTextBox();
        }
        #endregion
#endif
    }
}
