namespace GLSD2A {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Resources;
    
    
    /// <summary>
    /// FrmLoc
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter, System.Windows.Markup.IComponentConnector {
        
        
        #line 43 "FrmLoc.xaml"
        internal GLSD2A.FrmLoc frmGLSD2;
        
        #line default
        #line hidden
        
        
        #line 78 "FrmLoc.xaml"
        internal JalroTra.ConfirmGridView grdMain;
        
        #line default
        #line hidden
        
        
        #line 80 "FrmLoc.xaml"
        internal JalroTra.ExTabControl TabInfor;
        
        #line default
        #line hidden
        
        
        #line 87 "FrmLoc.xaml"
        internal JalroTra.ExTabItem TabMain;
        
        #line default
        #line hidden
        
        
        #line 100 "FrmLoc.xaml"
        internal JalroTra.GridLayout grdLayout;
        
        #line default
        #line hidden
        
        
        #line 119 "FrmLoc.xaml"
        internal System.Windows.Controls.GroupBox gp2;
        
        #line default
        #line hidden
        
        
        #line 133 "FrmLoc.xaml"
        internal JalroTra.GridLayout grd2;
        
        #line default
        #line hidden
        
        
        #line 144 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblTuNgay;
        
        #line default
        #line hidden
        
        
        #line 154 "FrmLoc.xaml"
        internal JalroTra.DateTextBox TxtStartDateTime;
        
        #line default
        #line hidden
        
        
        #line 164 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblAccount;
        
        #line default
        #line hidden
        
        
        #line 173 "FrmLoc.xaml"
        internal JalroTra.AutoCompleteTextBox txtAccount;
        
        #line default
        #line hidden
        
        
        #line 188 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblNameAccount;
        
        #line default
        #line hidden
        
        
        #line 197 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblghi_no_co;
        
        #line default
        #line hidden
        
        
        #line 207 "FrmLoc.xaml"
        internal GLSD2A.CustomTextBox txtghi_no_co;
        
        #line default
        #line hidden
        
        
        #line 217 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock ghi_no_co;
        
        #line default
        #line hidden
        
        
        #line 232 "FrmLoc.xaml"
        internal System.Windows.Controls.GroupBox gb_dvcs;
        
        #line default
        #line hidden
        
        
        #line 246 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lbMADVCS;
        
        #line default
        #line hidden
        
        
        #line 256 "FrmLoc.xaml"
        internal JalroTra.AutoCompleteTextBox txtMaDVCS;
        
        #line default
        #line hidden
        
        
        #line 271 "FrmLoc.xaml"
        internal System.Windows.Controls.GroupBox gbmau_bc;
        
        #line default
        #line hidden
        
        
        #line 280 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblmau_bc;
        
        #line default
        #line hidden
        
        
        #line 288 "FrmLoc.xaml"
        internal Infragistics.Windows.Editors.XamComboEditor cbmau_bc;
        
        #line default
        #line hidden
        
        
        #line 296 "FrmLoc.xaml"
        internal SmReport.ControlDetailFilter3 GridSearch;
        
        #line default
        #line hidden
        
        
        #line 301 "FrmLoc.xaml"
        internal System.Windows.Controls.Canvas pnlSearch;
        
        #line default
        #line hidden
        
        
        #line 311 "FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblSearch;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GLSD2A;component/frmloc.xaml", System.UriKind.Relative);
            
            #line 1 "FrmLoc.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.frmGLSD2 = ((GLSD2A.FrmLoc)(target));
            
            #line 41 "FrmLoc.xaml"
            this.frmGLSD2.Loaded += new System.Windows.RoutedEventHandler(this.Form_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.grdMain = ((JalroTra.ConfirmGridView)(target));
            
            #line 78 "FrmLoc.xaml"
            this.grdMain.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
            
            #line default
            #line hidden
            return;
            case 3:
            this.TabInfor = ((JalroTra.ExTabControl)(target));
            return;
            case 4:
            this.TabMain = ((JalroTra.ExTabItem)(target));
            return;
            case 5:
            this.grdLayout = ((JalroTra.GridLayout)(target));
            return;
            case 6:
            this.gp2 = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 7:
            this.grd2 = ((JalroTra.GridLayout)(target));
            return;
            case 8:
            this.lblTuNgay = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.TxtStartDateTime = ((JalroTra.DateTextBox)(target));
            return;
            case 10:
            this.lblAccount = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.txtAccount = ((JalroTra.AutoCompleteTextBox)(target));
            
            #line 173 "FrmLoc.xaml"
            this.txtAccount.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtAccount_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 12:
            this.lblNameAccount = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 13:
            this.tblghi_no_co = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 14:
            this.txtghi_no_co = ((GLSD2A.CustomTextBox)(target));
            return;
            case 15:
            this.ghi_no_co = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.gb_dvcs = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 17:
            this.lbMADVCS = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.txtMaDVCS = ((JalroTra.AutoCompleteTextBox)(target));
            return;
            case 19:
            this.gbmau_bc = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 20:
            this.tblmau_bc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 21:
            this.cbmau_bc = ((Infragistics.Windows.Editors.XamComboEditor)(target));
            return;
            case 22:
            this.GridSearch = ((SmReport.ControlDetailFilter3)(target));
            return;
            case 23:
            this.pnlSearch = ((System.Windows.Controls.Canvas)(target));
            return;
            case 24:
            this.lblSearch = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
