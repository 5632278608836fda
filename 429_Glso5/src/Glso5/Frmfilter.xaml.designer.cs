#pragma warning disable 1591

namespace Glso5 {
    
    
    /// <summary>
    /// FrmFilter
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter, System.Windows.Markup.IComponentConnector {
        
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowseF3;

        internal Glso5.FrmFilter frmGlso5;
        
        internal JalroTra.ConfirmGridView gridMain;
        
        internal JalroTra.ExTabControl TabInfo;
        
        internal JalroTra.ExTabItem TabMain;
        
        internal JalroTra.GridLayout grdMain;
        
        internal System.Windows.Controls.GroupBox gbdk_loc;
        
        internal JalroTra.GridLayout grd2;
        
        internal System.Windows.Controls.TextBlock tblngay_ct1;
        
        internal JalroTra.DateTextBox txtngay_ct1;
        
        internal System.Windows.Controls.TextBlock tblngay_ct2;
        
        internal JalroTra.DateTextBox txtngay_ct2;
        
        internal System.Windows.Controls.TextBlock tbltk_no;
        
        internal System.Windows.Controls.TextBox txttk_no;

        internal System.Windows.Controls.Button btndstk_no;
        
        internal System.Windows.Controls.TextBlock lblNgayMoSo;
        
        internal JalroTra.DateTextBox txtNgayMoSo;
        
        internal System.Windows.Controls.GroupBox gb_dvcs;
        
        internal System.Windows.Controls.TextBlock lbMADVCS;
        
        internal JalroTra.AutoCompleteTextBox txtma_dvcs;
        
        internal System.Windows.Controls.GroupBox gbmau_bc;
        
        internal System.Windows.Controls.TextBlock tblmau_bc;
        
        internal Infragistics.Windows.Editors.XamComboEditor cbmau_bc;
        
        internal SmReport.ControlDetailFilter3 GridSearch;
        
        internal System.Windows.Controls.Canvas pnlSearch;
        
        internal System.Windows.Controls.TextBlock tbltra_cuu;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Glso5;component/frmfilter.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.frmGlso5 = ((Glso5.FrmFilter)(target));
                
                #line 241 "..\..\Frmfilter.xaml"
                this.frmGlso5.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(this.frmGlso5_PreviewKeyUp);
                
                #line default
                #line hidden
                
                #line 267 "..\..\Frmfilter.xaml"
                this.frmGlso5.Loaded += new System.Windows.RoutedEventHandler(this.FrmFilter_Loaded);
                
                #line default
                #line hidden
                return;
            case 2:
                this.gridMain = ((JalroTra.ConfirmGridView)(target));
                
                #line 278 "..\..\Frmfilter.xaml"
                this.gridMain.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                
                #line default
                #line hidden
                return;
            case 3:
                this.TabInfo = ((JalroTra.ExTabControl)(target));
                return;
            case 4:
                this.TabMain = ((JalroTra.ExTabItem)(target));
                return;
            case 5:
                this.grdMain = ((JalroTra.GridLayout)(target));
                return;
            case 6:
                this.gbdk_loc = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 7:
                this.grd2 = ((JalroTra.GridLayout)(target));
                return;
            case 8:
                this.tblngay_ct1 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 9:
                this.txtngay_ct1 = ((JalroTra.DateTextBox)(target));
                
                #line 327 "..\..\Frmfilter.xaml"
                this.txtngay_ct1.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txtngay_ct1_ValueChanged);
                
                #line default
                #line hidden
                
                #line 331 "..\..\Frmfilter.xaml"
                this.txtngay_ct1.PreviewLostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.txtngay_ct1_PreviewLostKeyboardFocus);
                
                #line default
                #line hidden
                return;
            case 10:
                this.tblngay_ct2 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 11:
                this.txtngay_ct2 = ((JalroTra.DateTextBox)(target));
                return;
            case 12:
                this.tbltk_no = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 13:
                this.txttk_no = ((System.Windows.Controls.TextBox)(target));
                return;
            case 14:
                this.btndstk_no = ((System.Windows.Controls.Button)(target));
                
                #line 375 "..\..\Frmfilter.xaml"
                this.btndstk_no.Click += new System.Windows.RoutedEventHandler(this.btndstk_no_Click);
                
                #line default
                #line hidden
                return;
            case 15:
                this.lblNgayMoSo = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 16:
                this.txtNgayMoSo = ((JalroTra.DateTextBox)(target));
                return;
            case 17:
                this.gb_dvcs = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 18:
                this.lbMADVCS = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 19:
                this.txtma_dvcs = ((JalroTra.AutoCompleteTextBox)(target));
                return;
            case 20:
                this.gbmau_bc = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 21:
                this.tblmau_bc = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 22:
                this.cbmau_bc = ((Infragistics.Windows.Editors.XamComboEditor)(target));
                return;
            case 23:
                this.GridSearch = ((SmReport.ControlDetailFilter3)(target));
                return;
            case 24:
                this.pnlSearch = ((System.Windows.Controls.Canvas)(target));
                return;
            case 25:
                this.tbltra_cuu = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
