namespace INSocthda {
    
    
    /// <summary>
    /// FrmINSocthda
    /// </summary>
    public partial class FrmINSocthda : global::SmVoucherLib.FormTrans, global::System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// iRow Field
        /// </summary>
        public static int iRow = 0;
        
        public static string[] FieldKm = new string[] {
                "km_ck",
                "tk_km",
                "tk_km_i",
                "t_sl_km",
                "t_tien_km_nt",
                "t_tien_km",
                "t_thue_km_nt",
                "t_thue_km",
                "tien_tc_nt",
                "tien_tc",
                "t_tt_km_nt",
                "t_tt_km"};
        
        public static string[] FieldCk = new string[] {
                "tk_ck",
                "tl_ck",
                "ck",
                "ck_nt",
                "t_ck_nt",
                "t_ck",
                "t_tien_sau_ck_nt",
                "t_tien_sau_ck"};
        
        public static string[] Ma_gd_hd_not_cogs = new string[] {
                "3",
                "4",
                "5"};
        
        public static System.Data.DataSet dsPhatHanh = null;
        
        /// <summary>
        /// Dkloc_ma_vt Dependency Property
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty Dkloc_ma_vtProperty = global::System.Windows.DependencyProperty.Register("Dkloc_ma_vt", typeof(string), typeof(FrmINSocthda), new global::System.Windows.UIPropertyMetadata(""));
        
        /// <summary>
        /// Dkloc_ma_gd_hd Dependency Property
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty Dkloc_ma_gd_hdProperty = global::System.Windows.DependencyProperty.Register("Dkloc_ma_gd_hd", typeof(string), typeof(FrmINSocthda), new global::System.Windows.UIPropertyMetadata("ma_ct like \'%HDA%\' and status = 1"));
        
        private static string[] ma_gd_groups = new string[] {
                "1",
                "2",
                "3"};
        
        private static string last_stt_rec = "";
        
        private static bool last_group_result = false;
        
// The Connect below is pasted generated code; FrmINSocthda.xaml now generates it.
#if PASTED_GENERATED
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.FormMain = ((INSocthda.FrmINSocthda)(target));
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Truoc += new SmVoucherLib.FormTrans.Execute(this.V_Truoc);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Sau += new SmVoucherLib.FormTrans.Execute(this.V_Sau);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Dau += new SmVoucherLib.FormTrans.Execute(this.V_Dau);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Cuoi += new SmVoucherLib.FormTrans.Execute(this.V_Cuoi);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Moi += new SmVoucherLib.FormTrans.Execute(this.V_Moi);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Sua += new SmVoucherLib.FormTrans.Execute(this.V_Sua);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Xoa += new SmVoucherLib.FormTrans.Execute(this.V_Xoa);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Huy += new SmVoucherLib.FormTrans.Execute(this.V_Huy);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_HuyHD += new SmVoucherLib.FormTrans.Execute(this.V_HuyHD);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Nhan += new SmVoucherLib.FormTrans.Execute(this.V_Nhan);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Copy += new SmVoucherLib.FormTrans.Execute(this.V_Copy);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Xem += new SmVoucherLib.FormTrans.Execute(this.V_Xem);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_Tim += new SmVoucherLib.FormTrans.Execute(this.V_Tim);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Cm_In += new SmVoucherLib.FormTrans.Execute(this.V_In);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.FormMain_PreviewKeyDown);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.EditModeEnded += new SmVoucherLib.FormTrans.OnEditMode(this.FormMain_EditModeEnded);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Loaded += new System.Windows.RoutedEventHandler(this.FrmINSocthda_Loaded);
                
                #line default
                #line hidden
                
                #line 8 "..\..\FrmINSocthda.xaml"
                this.FormMain.Closed += new System.EventHandler(this.FormMain_Closed);
                
                #line default
                #line hidden
                return;
            case 2:
                this.GrdLayout00 = ((JalroTra.GridLayout)(target));
                return;
            case 3:
                this.GrdLayout30 = ((JalroTra.GridLayout)(target));
                return;
            case 4:
                this.tabctrlMain = ((Infragistics.Windows.Controls.XamTabControl)(target));
                
                #line 71 "..\..\FrmINSocthda.xaml"
                ((System.Windows.Controls.Primitives.Selector)(this.tabctrlMain)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.tabcontrlMain_SelectionChanged);
                
                #line default
                #line hidden
                return;
            case 5:
                this.tabInv = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 6:
                this.GrdLayoutInv = ((INSocthda.Components.InvoiceVoucherLayout)(target));
                return;
            case 7:
                this.tabIssue = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 8:
                this.GrdLayoutpx = ((INSocthda.Components.IssueVoucherLayout)(target));
                return;
            case 9:
                this.grdBox = ((JalroTra.GridLayout)(target));
                return;
            case 10:
                this.gbInv = ((INSocthda.Components.InvoiceVoucherBox)(target));
                return;
            case 11:
                this.gbPx = ((INSocthda.Components.IssueVoucherBox)(target));
                return;
            case 12:
                this.gbPN = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 13:
                this.GrdLayoutPN = ((JalroTra.GridLayout)(target));
                return;
            case 14:
                this.btnChonHDB = ((System.Windows.Controls.Button)(target));
                
                #line 80 "..\..\FrmINSocthda.xaml"
                this.btnChonHDB.Click += new System.Windows.RoutedEventHandler(this.btnKt_dhb_Click);
                
                #line default
                #line hidden
                return;
            case 15:
                this.txtSo_ct_kt_info = ((System.Windows.Controls.TextBox)(target));
                
                #line 81 "..\..\FrmINSocthda.xaml"
                this.txtSo_ct_kt_info.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.lblSo_ct_kt_info_TextChanged);
                
                #line default
                #line hidden
                return;
            case 16:
                this.pnlSo_ct_kt = ((System.Windows.Controls.StackPanel)(target));
                
                #line 82 "..\..\FrmINSocthda.xaml"
                this.pnlSo_ct_kt.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.pnlSo_ct_kt_PreviewMouseLeftButtonUp);
                
                #line default
                #line hidden
                return;
            case 17:
                this.GrdLayout35 = ((JalroTra.GridLayout)(target));
                return;
            case 18:
                this.TabInfo = ((Infragistics.Windows.Controls.XamTabControl)(target));
                
                #line 91 "..\..\FrmINSocthda.xaml"
                ((System.Windows.Controls.Primitives.Selector)(this.TabInfo)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabInfo_SelectionChanged);
                
                #line default
                #line hidden
                return;
            case 19:
                this.tabItemHT = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 20:
                this.DragDropGrid = ((JalroTra.DragDropBasicGridView)(target));
                return;
            case 21:
                this.XamDataGridLayout = ((JalroTra.GridLayout)(target));
                return;
            case 22:
                this.GrdCt = ((JalroTra.DataGridView)(target));
                
                #line 103 "..\..\FrmINSocthda.xaml"
                ((JalroTra.DataGridView)(this.GrdCt)).PreviewEditModeEnded += new JalroTra.DataGridView.PreEditModeEnded(this.GrdCt_PreviewEditModeEnded);
                
                #line default
                #line hidden
                
                #line 103 "..\..\FrmINSocthda.xaml"
                ((JalroTra.DataGridView)(this.GrdCt)).AddNewRecord += new JalroTra.DataGridView.AddNewRecordHandle(this.GrdCt_AddNewRecord);
                
                #line default
                #line hidden
                
                #line 103 "..\..\FrmINSocthda.xaml"
                ((JalroTra.DataGridView)(this.GrdCt)).RecordDelete += new JalroTra.DataGridView.RecordsDeleteHandle(this.GrdCt_RecordDelete);
                
                #line default
                #line hidden
                
                #line 104 "..\..\FrmINSocthda.xaml"
                ((Infragistics.Windows.DataPresenter.DataPresenterBase)(this.GrdCt)).CellDeactivating += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs>(this.GrdCt_CellDeactivating);
                
                #line default
                #line hidden
                
                #line 105 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.GrdCt)).KeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyDown);
                
                #line default
                #line hidden
                
                #line 105 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.GrdCt)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_PreviewKeyDown);
                
                #line default
                #line hidden
                
                #line 105 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.GrdCt)).KeyUp += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyUp);
                
                #line default
                #line hidden
                return;
            case 23:
                this.tabItemGopVt = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 24:
                this.grdctGopVt = ((INSocthda.Components.CTGopVT)(target));
                return;
            case 25:
                this.tabItemThongKe = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 26:
                this.grdctThongKe = ((INSocthda.Components.CTThongKe)(target));
                return;
            case 27:
                this.tabItemTTvc = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 28:
                this.gridlayout00 = ((JalroTra.GridLayout)(target));
                return;
            case 29:
                this.gridlayout10 = ((JalroTra.GridLayout)(target));
                return;
            case 30:
                this.tblso_hdg = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 31:
                this.txtso_hd = ((System.Windows.Controls.TextBox)(target));
                return;
            case 32:
                this.tblngay_hdg = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 33:
                this.txtngay_hdg = ((JalroTra.DateTextBox)(target));
                return;
            case 34:
                this.tbldia_chi_gh = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 35:
                this.txtdia_chi_gh = ((System.Windows.Controls.TextBox)(target));
                return;
            case 36:
                this.tblso_vd = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 37:
                this.txtso_vd = ((System.Windows.Controls.TextBox)(target));
                return;
            case 38:
                this.tblso_con = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 39:
                this.txtso_con = ((System.Windows.Controls.TextBox)(target));
                return;
            case 40:
                this.tbldia_chi_nh = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 41:
                this.txtdia_chi_nh = ((System.Windows.Controls.TextBox)(target));
                return;
            case 42:
                this.tblten_dv_vc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 43:
                this.txtten_dv_vc = ((System.Windows.Controls.TextBox)(target));
                return;
            case 44:
                this.tabHDDT = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 45:
                this.gridlayoutHDDT = ((JalroTra.GridLayout)(target));
                return;
            case 46:
                this.gridlayoutHDDT10 = ((JalroTra.GridLayout)(target));
                return;
            case 47:
                this.tblsd_hddt_yn = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 48:
                this.txtsd_hddt_yn = ((JalroTra.MaskedTextBox)(target));
                
                #line 292 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtsd_hddt_yn)).LostFocus += new System.Windows.RoutedEventHandler(this.txtsd_hddt_yn_LostFocus);
                
                #line default
                #line hidden
                return;
            case 49:
                this.tblty_gia_hd = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 50:
                this.txtTy_gia_hd = ((JalroTra.ExRateTextBox)(target));
                return;
            case 51:
                this.txtTy_gia_hd1 = ((System.Windows.Controls.TextBox)(target));
                return;
            case 52:
                this.tblemail_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 53:
                this.txtemail_hddt = ((System.Windows.Controls.TextBox)(target));
                return;
            case 54:
                this.ChkIsRecieve_Mail = ((System.Windows.Controls.CheckBox)(target));
                
                #line 307 "..\..\FrmINSocthda.xaml"
                this.ChkIsRecieve_Mail.Click += new System.Windows.RoutedEventHandler(this.ChkIsRecieve_Mail_Click);
                
                #line default
                #line hidden
                return;
            case 55:
                this.btnPhatHanh = ((System.Windows.Controls.Button)(target));
                
                #line 310 "..\..\FrmINSocthda.xaml"
                this.btnPhatHanh.Click += new System.Windows.RoutedEventHandler(this.btnPhatHanh_Click);
                
                #line default
                #line hidden
                return;
            case 56:
                this.btnHuyHDDT1 = ((System.Windows.Controls.Button)(target));
                
                #line 311 "..\..\FrmINSocthda.xaml"
                this.btnHuyHDDT1.Click += new System.Windows.RoutedEventHandler(this.btnHuyHDDT1_Click);
                
                #line default
                #line hidden
                return;
            case 57:
                this.btnHuyHDDT2 = ((System.Windows.Controls.Button)(target));
                
                #line 314 "..\..\FrmINSocthda.xaml"
                this.btnHuyHDDT2.Click += new System.Windows.RoutedEventHandler(this.btnHuyHDDT_Click);
                
                #line default
                #line hidden
                return;
            case 58:
                this.btnHuyHDDT3 = ((System.Windows.Controls.Button)(target));
                
                #line 317 "..\..\FrmINSocthda.xaml"
                this.btnHuyHDDT3.Click += new System.Windows.RoutedEventHandler(this.btnHuyHDDT3_Click);
                
                #line default
                #line hidden
                return;
            case 59:
                this.tblmau_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 60:
                this.txtmau_hddt = ((System.Windows.Controls.TextBox)(target));
                return;
            case 61:
                this.tblso_seri_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 62:
                this.txtky_hieu = ((System.Windows.Controls.TextBox)(target));
                return;
            case 63:
                this.tblso_ct_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 64:
                this.txtso_ct_hddt = ((System.Windows.Controls.TextBox)(target));
                return;
            case 65:
                this.tblstatus_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 66:
                this.txtstatus = ((JalroTra.MaskedTextBox)(target));
                return;
            case 67:
                this.tblstatus_des = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 68:
                this.tblxuly_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 69:
                this.txtxuly = ((JalroTra.MaskedTextBox)(target));
                return;
            case 70:
                this.tblxuly_des = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 71:
                this.tblghi_chu_hddt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 72:
                this.txtghi_chu_hddt = ((System.Windows.Controls.TextBox)(target));
                
                #line 393 "..\..\FrmINSocthda.xaml"
                this.txtghi_chu_hddt.LostFocus += new System.Windows.RoutedEventHandler(this.txtghi_chu_hddt_LostFocus);
                
                #line default
                #line hidden
                return;
            case 73:
                this.tabItemTTgc = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 74:
                this.gridlayout40 = ((JalroTra.GridLayout)(target));
                return;
            case 75:
                this.gridlayout50 = ((JalroTra.GridLayout)(target));
                return;
            case 76:
                this.lbNhom_hh = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 77:
                this.txtNhom_hh = ((System.Windows.Controls.TextBox)(target));
                return;
            case 78:
                this.tblghi_chu = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 79:
                this.txtGc_thue = ((System.Windows.Controls.TextBox)(target));
                return;
            case 80:
                this.tblGhi_chu = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 81:
                this.txtghi_chu = ((System.Windows.Controls.TextBox)(target));
                return;
            case 82:
                this.btnDinhkem = ((System.Windows.Controls.Button)(target));
                
                #line 527 "..\..\FrmINSocthda.xaml"
                this.btnDinhkem.Click += new System.Windows.RoutedEventHandler(this.btnDinhkem_Click);
                
                #line default
                #line hidden
                return;
            case 83:
                this.btnKH_Thue = ((System.Windows.Controls.Button)(target));
                
                #line 530 "..\..\FrmINSocthda.xaml"
                this.btnKH_Thue.Click += new System.Windows.RoutedEventHandler(this.btnKH_Thue_Click);
                
                #line default
                #line hidden
                return;
            case 84:
                this.txtkhong_post_thue_gc = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 85:
                this.txtsua_kh_thue = ((System.Windows.Controls.CheckBox)(target));
                
                #line 532 "..\..\FrmINSocthda.xaml"
                this.txtsua_kh_thue.Checked += new System.Windows.RoutedEventHandler(this.txtsua_kh_thue_Checked);
                
                #line default
                #line hidden
                
                #line 533 "..\..\FrmINSocthda.xaml"
                this.txtsua_kh_thue.Unchecked += new System.Windows.RoutedEventHandler(this.txtsua_kh_thue_Unchecked);
                
                #line default
                #line hidden
                return;
            case 86:
                this.btnCap_nhat = ((System.Windows.Controls.Button)(target));
                
                #line 536 "..\..\FrmINSocthda.xaml"
                this.btnCap_nhat.Click += new System.Windows.RoutedEventHandler(this.btnCap_nhat_Click);
                
                #line default
                #line hidden
                return;
            case 87:
                this.Grdgroup_gc = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 88:
                this.GrdInfo_gc = ((JalroTra.GridLayout)(target));
                return;
            case 89:
                this.tblTen_kh_gc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 90:
                this.txtTen_kh_gc = ((System.Windows.Controls.TextBox)(target));
                return;
            case 91:
                this.tblDia_chi_gc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 92:
                this.txtDia_chi_gc = ((System.Windows.Controls.TextBox)(target));
                return;
            case 93:
                this.tblMa_so_thue_gc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 94:
                this.txtMa_so_thue_gc = ((System.Windows.Controls.TextBox)(target));
                return;
            case 95:
                this.tblemail_hddt_gc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 96:
                this.txtemail_hddt_gc = ((System.Windows.Controls.TextBox)(target));
                return;
            case 97:
                this.tabItemTT = ((Infragistics.Windows.Controls.TabItemEx)(target));
                return;
            case 98:
                this.DragDropGridTT = ((JalroTra.DragDropBasicGridView)(target));
                return;
            case 99:
                this.XamDataGridLayoutTT = ((System.Windows.Controls.Grid)(target));
                return;
            case 100:
                this.GrdTT = ((JalroTra.DataGridView)(target));
                return;
            case 101:
                this.panelSuaTruongTien = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 102:
                this.ChkSua_tien = ((System.Windows.Controls.CheckBox)(target));
                
                #line 481 "..\..\FrmINSocthda.xaml"
                this.ChkSua_tien.Click += new System.Windows.RoutedEventHandler(this.ChkSua_tien_Click);
                
                #line default
                #line hidden
                return;
            case 103:
                this.panel40 = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 104:
                this.ChkSua_tkthue = ((System.Windows.Controls.CheckBox)(target));
                
                #line 482 "..\..\FrmINSocthda.xaml"
                this.ChkSua_tkthue.Click += new System.Windows.RoutedEventHandler(this.ChkSua_tkthue_Click);
                
                #line default
                #line hidden
                return;
            case 105:
                this.ChkSua_thue = ((System.Windows.Controls.CheckBox)(target));
                
                #line 483 "..\..\FrmINSocthda.xaml"
                this.ChkSua_thue.Unchecked += new System.Windows.RoutedEventHandler(this.ChkSua_thue_Unchecked);
                
                #line default
                #line hidden
                
                #line 483 "..\..\FrmINSocthda.xaml"
                this.ChkSua_thue.Click += new System.Windows.RoutedEventHandler(this.ChkSua_thue_Click);
                
                #line default
                #line hidden
                return;
            case 106:
                this.ChkTinh_ck = ((System.Windows.Controls.CheckBox)(target));
                
                #line 487 "..\..\FrmINSocthda.xaml"
                this.ChkTinh_ck.Click += new System.Windows.RoutedEventHandler(this.ChkTinh_ck_Click);
                
                #line default
                #line hidden
                return;
            case 107:
                this.ChkCo_km = ((System.Windows.Controls.CheckBox)(target));
                
                #line 489 "..\..\FrmINSocthda.xaml"
                this.ChkCo_km.Checked += new System.Windows.RoutedEventHandler(this.ChkCo_km_Checked);
                
                #line default
                #line hidden
                
                #line 489 "..\..\FrmINSocthda.xaml"
                this.ChkCo_km.Unchecked += new System.Windows.RoutedEventHandler(this.ChkCo_km_Unchecked);
                
                #line default
                #line hidden
                
                #line 489 "..\..\FrmINSocthda.xaml"
                this.ChkCo_km.Click += new System.Windows.RoutedEventHandler(this.ChkCo_km_Click);
                
                #line default
                #line hidden
                return;
            case 108:
                this.ChkCo_ck = ((System.Windows.Controls.CheckBox)(target));
                
                #line 490 "..\..\FrmINSocthda.xaml"
                this.ChkCo_ck.Checked += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Checked);
                
                #line default
                #line hidden
                
                #line 490 "..\..\FrmINSocthda.xaml"
                this.ChkCo_ck.Unchecked += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Unchecked);
                
                #line default
                #line hidden
                
                #line 491 "..\..\FrmINSocthda.xaml"
                this.ChkCo_ck.Click += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Click);
                
                #line default
                #line hidden
                return;
            case 109:
                this.tblF5 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 110:
                this.btnLapPT = ((System.Windows.Controls.Button)(target));
                
                #line 498 "..\..\FrmINSocthda.xaml"
                this.btnLapPT.Click += new System.Windows.RoutedEventHandler(this.btnLapPT_Click);
                
                #line default
                #line hidden
                return;
            case 111:
                this.btnViewPT1 = ((System.Windows.Controls.Button)(target));
                
                #line 501 "..\..\FrmINSocthda.xaml"
                this.btnViewPT1.Click += new System.Windows.RoutedEventHandler(this.btnViewPT1_Click);
                
                #line default
                #line hidden
                return;
            case 112:
                this.lblstt_rec_pt = ((System.Windows.Controls.TextBlock)(target));
                
                #line 503 "..\..\FrmINSocthda.xaml"
                this.lblstt_rec_pt.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.lblstt_rec_pt_MouseDown);
                
                #line default
                #line hidden
                return;
            case 113:
                this.GroupTotal = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 114:
                this.GridLayout45 = ((JalroTra.GridLayout)(target));
                return;
            case 115:
                this.Grd_c1 = ((JalroTra.GridLayout)(target));
                return;
            case 116:
                this.tblma_thue = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 117:
                this.txtMa_thue = ((JalroTra.AutoCompleteTextBox)(target));
                
                #line 545 "..\..\FrmINSocthda.xaml"
                this.txtMa_thue.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMa_thue_PreviewLostFocus);
                
                #line default
                #line hidden
                
                #line 546 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtMa_thue)).PreviewLostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.txtMa_thue_PreviewLostKeyboardFocus);
                
                #line default
                #line hidden
                return;
            case 118:
                this.tblThue_suat = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 119:
                this.txtThue_suat = ((JalroTra.NumericTextBox)(target));
                return;
            case 120:
                this.tblTk_thue = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 121:
                this.PanelThue = ((JalroTra.GridLayout)(target));
                return;
            case 122:
                this.txtTk_thue_co = ((JalroTra.AutoCompleteTextBox)(target));
                
                #line 553 "..\..\FrmINSocthda.xaml"
                this.txtTk_thue_co.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtTk_thue_co_PreviewLostFocus);
                
                #line default
                #line hidden
                
                #line 554 "..\..\FrmINSocthda.xaml"
                this.txtTk_thue_co.PreviewGotFocus += new JalroTra.AutoCompleteTextBox.Got_Focus(this.txtTk_thue_co_PreviewGotFocus);
                
                #line default
                #line hidden
                return;
            case 123:
                this.tbl01 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 124:
                this.txtTk_thue_no = ((JalroTra.AutoCompleteTextBox)(target));
                
                #line 559 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtTk_thue_no)).GotFocus += new System.Windows.RoutedEventHandler(this.txtTk_thue_no_GotFocus);
                
                #line default
                #line hidden
                return;
            case 125:
                this.tblt_sl_km = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 126:
                this.txtt_sl_km = ((JalroTra.NumericTextBox)(target));
                return;
            case 127:
                this.btnPbck = ((System.Windows.Controls.Button)(target));
                
                #line 563 "..\..\FrmINSocthda.xaml"
                this.btnPbck.Click += new System.Windows.RoutedEventHandler(this.btnPbck_Click);
                
                #line default
                #line hidden
                return;
            case 128:
                this.tblHan_tt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 129:
                this.txtHan_tt = ((JalroTra.NumericTextBox)(target));
                
                #line 567 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtHan_tt)).LostFocus += new System.Windows.RoutedEventHandler(this.txtHan_tt_LostFocus);
                
                #line default
                #line hidden
                
                #line 567 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtHan_tt)).GotFocus += new System.Windows.RoutedEventHandler(this.txtHan_tt_GotFocus);
                
                #line default
                #line hidden
                return;
            case 130:
                this.tblHt_tt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 131:
                this.txtHt_tt = ((System.Windows.Controls.TextBox)(target));
                
                #line 569 "..\..\FrmINSocthda.xaml"
                this.txtHt_tt.PreviewLostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.txtHt_tt_PreviewLostKeyboardFocus);
                
                #line default
                #line hidden
                
                #line 570 "..\..\FrmINSocthda.xaml"
                this.txtHt_tt.LostFocus += new System.Windows.RoutedEventHandler(this.txtHt_tt_LostFocus);
                
                #line default
                #line hidden
                return;
            case 132:
                this.tblHan_ck = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 133:
                this.txtma_thck = ((JalroTra.AutoCompleteTextBox)(target));
                
                #line 571 "..\..\FrmINSocthda.xaml"
                this.txtma_thck.TextChanged += new JalroTra.AutoCompleteTextBox.Text_Changed(this.txtma_thck_TextChanged);
                
                #line default
                #line hidden
                
                #line 572 "..\..\FrmINSocthda.xaml"
                this.txtma_thck.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtma_thck_PreviewLostFocus);
                
                #line default
                #line hidden
                return;
            case 134:
                this.Grd_pb = ((JalroTra.GridLayout)(target));
                return;
            case 135:
                this.btnSoHD = ((System.Windows.Controls.Button)(target));
                
                #line 580 "..\..\FrmINSocthda.xaml"
                this.btnSoHD.Click += new System.Windows.RoutedEventHandler(this.btnSoHD_Click);
                
                #line default
                #line hidden
                return;
            case 136:
                this.pnlSo_ct_pb = ((System.Windows.Controls.StackPanel)(target));
                
                #line 581 "..\..\FrmINSocthda.xaml"
                this.pnlSo_ct_pb.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.pnlSo_ct_pb_PreviewMouseLeftButtonUp);
                
                #line default
                #line hidden
                return;
            case 137:
                this.lblSo_ct_pb = ((System.Windows.Controls.TextBox)(target));
                
                #line 582 "..\..\FrmINSocthda.xaml"
                this.lblSo_ct_pb.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.lblSo_ct_pb_TextChanged);
                
                #line default
                #line hidden
                return;
            case 138:
                this.GrdLayoutTong_NT = ((JalroTra.GridLayout)(target));
                return;
            case 139:
                this.tblt_tien_nt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 140:
                this.txtt_tien_nt2 = ((JalroTra.NumericTextBox)(target));
                
                #line 589 "..\..\FrmINSocthda.xaml"
                ((Infragistics.Windows.Editors.ValueEditor)(this.txtt_tien_nt2)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txtt_tien_nt2_ValueChanged);
                
                #line default
                #line hidden
                return;
            case 141:
                this.tblt_ck_nt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 142:
                this.txtt_ck_nt = ((JalroTra.NumericTextBox)(target));
                
                #line 591 "..\..\FrmINSocthda.xaml"
                ((Infragistics.Windows.Editors.ValueEditor)(this.txtt_ck_nt)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txtt_ck_nt_ValueChanged);
                
                #line default
                #line hidden
                return;
            case 143:
                this.tblt_tien_sau_ck_nt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 144:
                this.txtt_tien_sau_ck_nt = ((JalroTra.NumericTextBox)(target));
                return;
            case 145:
                this.tblt_thue_nt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 146:
                this.txtT_thue_nt = ((JalroTra.NumericTextBox)(target));
                
                #line 597 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtT_thue_nt)).LostFocus += new System.Windows.RoutedEventHandler(this.txtT_thue_nt_LostFocus);
                
                #line default
                #line hidden
                return;
            case 147:
                this.tblt_tt_nt = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 148:
                this.txtT_tt_nt = ((JalroTra.NumericTextBox)(target));
                return;
            case 149:
                this.GrdLayoutTong = ((JalroTra.GridLayout)(target));
                return;
            case 150:
                this.txtt_tien2 = ((JalroTra.NumericTextBox)(target));
                
                #line 603 "..\..\FrmINSocthda.xaml"
                ((Infragistics.Windows.Editors.ValueEditor)(this.txtt_tien2)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txtt_tien2_ValueChanged);
                
                #line default
                #line hidden
                return;
            case 151:
                this.txtt_ck = ((JalroTra.NumericTextBox)(target));
                
                #line 605 "..\..\FrmINSocthda.xaml"
                ((Infragistics.Windows.Editors.ValueEditor)(this.txtt_ck)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txtt_ck_ValueChanged);
                
                #line default
                #line hidden
                return;
            case 152:
                this.txtt_tien_sau_ck = ((JalroTra.NumericTextBox)(target));
                return;
            case 153:
                this.txtT_thue = ((JalroTra.NumericTextBox)(target));
                
                #line 607 "..\..\FrmINSocthda.xaml"
                ((System.Windows.UIElement)(this.txtT_thue)).LostFocus += new System.Windows.RoutedEventHandler(this.txtT_thue_LostFocus);
                
                #line default
                #line hidden
                return;
            case 154:
                this.txtT_tt = ((JalroTra.NumericTextBox)(target));
                return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
