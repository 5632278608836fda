#pragma warning disable 1591

using System;

namespace Zccovvkcgv {
    
    
    /// <summary>
    /// FrmLoc
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter, System.Windows.Markup.IComponentConnector {
        
        
        #line 13 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal Zccovvkcgv.FrmLoc FrmFrmLoc;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.ConfirmGridView GrdOkCancel;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.GridLayout gridLayout;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblnam;
        
        #line default
        #line hidden
        
        
        #line 30 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.NumericTextBox txtYear;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblky1;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.NumericTextBox txtPeriod1;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblNgay_ct1;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblky2;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.NumericTextBox txtPeriod2;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblNgay_ct2;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblmDVCS;
        
        #line default
        #line hidden
        
        
        #line 61 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal JalroTra.AutoCompleteTextBox txtMDVCS;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblTen_dvcs;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.CheckBox chkCopy;

        #line default
        #line hidden
        
        
        #line 138 "..\..\..\Zccovvkcgv\frmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblF5TraCuu;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        public bool IsOK = false;
        /// <summary>
        /// FrmLoc Constructor
        /// </summary>
        public FrmLoc() {
            this.InitializeComponent();
            this.txtYear.Value = DateTime.Today.Year;
            
        }
        private void FrmFrmLoc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.txtMDVCS.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            if (!string.IsNullOrEmpty(this.txtMDVCS.Text.Trim())){
                this.txtMDVCS.SearchInit();
                txtMDVCS_PreviewLostFocus(this.txtMDVCS, null);
            }
            this.txtYear.Focus();
        }

        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            this.txtMDVCS.SearchInit();
            this.lblTen_dvcs.Text = this.txtMDVCS.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtMDVCS.RowResult["ten_dvcs"].ToString() : this.txtMDVCS.RowResult["ten_dvcs2"].ToString();
        }


        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.txtMDVCS.CheckLostFocus() == false)
	        {
                JalroTra.ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
	        }
            IsOK = true;
            StartUp.Ma_dvcs = this.txtMDVCS.Text.Trim();
            StartUp.IsCopy = this.chkCopy.IsChecked == true;
            StartUp.tbinfo.TableName = "tbInfo";
            StartUp.tbinfo.Columns.Add("ngay_ct1", typeof(DateTime));
            StartUp.tbinfo.Columns.Add("ngay_ct2", typeof(DateTime));
            StartUp.tbinfo.Rows.Add(StartUp.Ngay_ct1, StartUp.Ngay_ct2);
            this.Hide();
        }

        
        private void txtGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        private void txt_LostFocus(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            DateChanged();
        }
        private void DateChanged()
        {
            int ky1 = (int)this.txtPeriod1.nValue;
            int ky2 = (int)this.txtPeriod2.nValue;
            int nam = (int)this.txtYear.nValue;
            if (ky1 <= 0 || ky1 > 12 || nam < 1900) return;
            if (ky2 <= 0 || ky2 > 12 || nam < 1900) return;
            try
            {
                StartUp.Ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam, ky1);
                StartUp.Ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam, ky2);
            }
            catch (Exception) 
            {
                return;
            }
            StartUp.Nam = nam;
            StartUp.Ky1 = ky1;
            StartUp.Ky2 = ky2;            
            this.lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            this.lblNgay_ct2.Text = StartUp.Ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            
        }       
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Zccovvkcgv;component/frmloc.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.FrmFrmLoc = ((Zccovvkcgv.FrmLoc)(target));
            
            #line 19 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.FrmFrmLoc.Loaded += new System.Windows.RoutedEventHandler(this.FrmFrmLoc_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.GrdOkCancel = ((JalroTra.ConfirmGridView)(target));
            
            #line 25 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.GrdOkCancel.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
            
            #line default
            #line hidden
            return;
            case 3:
            this.gridLayout = ((JalroTra.GridLayout)(target));
            return;
            case 4:
            this.lblnam = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.txtYear = ((JalroTra.NumericTextBox)(target));
            
            #line 30 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtYear.GotFocus += new System.Windows.RoutedEventHandler(this.txtGotFocus);
            
            #line default
            #line hidden
            
            #line 31 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtYear.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 6:
            this.lblky1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.txtPeriod1 = ((JalroTra.NumericTextBox)(target));
            
            #line 37 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtPeriod1.GotFocus += new System.Windows.RoutedEventHandler(this.txtGotFocus);
            
            #line default
            #line hidden
            
            #line 38 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtPeriod1.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 8:
            this.lblNgay_ct1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.lblky2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.txtPeriod2 = ((JalroTra.NumericTextBox)(target));
            
            #line 48 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtPeriod2.GotFocus += new System.Windows.RoutedEventHandler(this.txtGotFocus);
            
            #line default
            #line hidden
            
            #line 49 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtPeriod2.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 11:
            this.lblNgay_ct2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.lblmDVCS = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 13:
            this.txtMDVCS = ((JalroTra.AutoCompleteTextBox)(target));
            
            #line 61 "..\..\..\Zccovvkcgv\frmLoc.xaml"
            this.txtMDVCS.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMDVCS_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 14:
            this.lblTen_dvcs = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.chkCopy = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 16:
            this.lblF5TraCuu = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
