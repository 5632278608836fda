namespace Database
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// FrmMain
    /// </summary>
    public partial class FrmMain : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        
        #line 30 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Grid gridMain;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Grid gridlogin;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtServerName;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton radioWindow;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton radioSqlServer;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtUserName;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.PasswordBox txtPassword;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btLogin;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.ComboBox cbbDataName;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock tblTrangThai;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabControl tabcontrolmain;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemThongTinChung;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Grid gridthongtincoban;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.ListView listviewname;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemBackUp;
        
        #line default
        #line hidden
        
        
        #line 70 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Grid gridbackup;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtSaveBackup;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btSaveBackup;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btBackup;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemRestore;
        
        #line default
        #line hidden
        
        
        #line 88 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtTenBoSolieuRestore;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btRestore;
        
        #line default
        #line hidden
        
        
        #line 90 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtFilePathRestore;
        
        #line default
        #line hidden
        
        
        #line 91 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtFilePathSave;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btchonfile;
        
        #line default
        #line hidden
        
        
        #line 93 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btSavefile;
        
        #line default
        #line hidden
        
        
        #line 97 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemAttack;
        
        #line default
        #line hidden
        
        
        #line 107 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtSaveAttack;
        
        #line default
        #line hidden
        
        
        #line 108 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btOpenAttack;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtSaveAttackLDF;
        
        #line default
        #line hidden
        
        
        #line 110 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btOpenAttackLDF;
        
        #line default
        #line hidden
        
        
        #line 111 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtTenBoSolieuAttack;
        
        #line default
        #line hidden
        
        
        #line 113 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btAttack;
        
        #line default
        #line hidden
        
        
        #line 115 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemDelete;
        
        #line default
        #line hidden
        
        
        #line 118 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lbdata_delete;
        
        #line default
        #line hidden
        
        
        #line 120 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btDelete;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemDetach;
        
        #line default
        #line hidden
        
        
        #line 126 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lbdata_detach;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btDetach;
        
        #line default
        #line hidden
        
        
        #line 133 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemSetAddmin;
        
        #line default
        #line hidden
        
        
        #line 135 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtUseSetAddmin;
        
        #line default
        #line hidden
        
        
        #line 136 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.PasswordBox passwlogin;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btCreateUse;
        
        #line default
        #line hidden
        
        
        #line 138 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton radioAdmin;
        
        #line default
        #line hidden
        
        
        #line 139 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton radiogioihan;
        
        #line default
        #line hidden
        
        
        #line 143 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemQuery;
        
        #line default
        #line hidden
        
        
        #line 146 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RichTextBox rtxtQuery;
        
        #line default
        #line hidden
        
        
        #line 148 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btQuery;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabitemKhac;
        
        #line default
        #line hidden
        
        
        #line 158 "..\..\..\frmMain.xaml"
        internal System.Windows.Documents.Hyperlink hyperlink1;
        
        #line default
        #line hidden
        
        
        #line 174 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TabItem tabZapData;
        
        #line default
        #line hidden
        
        
        #line 177 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lblOptionXoa;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton rdoXoaNam;
        
        #line default
        #line hidden
        
        
        #line 179 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.RadioButton rdoXoaDvcs;
        
        #line default
        #line hidden
        
        
        #line 180 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtNamXoaSL;
        
        #line default
        #line hidden
        
        
        #line 181 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBox txtDvcsXoaSL;
        
        #line default
        #line hidden
        
        
        #line 183 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lblPhienBanDesFK;
        
        #line default
        #line hidden
        
        
        #line 184 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lblPhienBanDesFA;
        
        #line default
        #line hidden
        
        
        #line 185 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.TextBlock lblPheiBan;
        
        #line default
        #line hidden
        
        
        #line 186 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.ComboBox cbbPhienBan;
        
        #line default
        #line hidden
        
        
        #line 187 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.CheckBox chkXoaCT;
        
        #line default
        #line hidden
        
        
        #line 188 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.CheckBox chkXoaSD;
        
        #line default
        #line hidden
        
        
        #line 189 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.CheckBox chkXoaDM;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\frmMain.xaml"
        internal System.Windows.Controls.Button btnXoaSL;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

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
            System.Uri resourceLocater = new System.Uri("/Database;component/frmmain.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\frmMain.xaml"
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
            this.gridMain = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.gridlogin = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.txtServerName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.radioWindow = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 5:
            this.radioSqlServer = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 6:
            this.txtUserName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 7:
            this.txtPassword = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 8:
            this.btLogin = ((System.Windows.Controls.Button)(target));
            
            #line 45 "..\..\..\frmMain.xaml"
            this.btLogin.Click += new System.Windows.RoutedEventHandler(this.btLogin_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.cbbDataName = ((System.Windows.Controls.ComboBox)(target));
            
            #line 47 "..\..\..\frmMain.xaml"
            this.cbbDataName.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbbDataName_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 10:
            this.tblTrangThai = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.tabcontrolmain = ((System.Windows.Controls.TabControl)(target));
            return;
            case 12:
            this.tabitemThongTinChung = ((System.Windows.Controls.TabItem)(target));
            return;
            case 13:
            this.gridthongtincoban = ((System.Windows.Controls.Grid)(target));
            return;
            case 14:
            this.listviewname = ((System.Windows.Controls.ListView)(target));
            return;
            case 16:
            this.tabitemBackUp = ((System.Windows.Controls.TabItem)(target));
            return;
            case 17:
            this.gridbackup = ((System.Windows.Controls.Grid)(target));
            return;
            case 18:
            this.txtSaveBackup = ((System.Windows.Controls.TextBox)(target));
            return;
            case 19:
            this.btSaveBackup = ((System.Windows.Controls.Button)(target));
            
            #line 74 "..\..\..\frmMain.xaml"
            this.btSaveBackup.Click += new System.Windows.RoutedEventHandler(this.btSaveBackup_Click);
            
            #line default
            #line hidden
            return;
            case 20:
            this.btBackup = ((System.Windows.Controls.Button)(target));
            
            #line 75 "..\..\..\frmMain.xaml"
            this.btBackup.Click += new System.Windows.RoutedEventHandler(this.btBackup_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            this.tabitemRestore = ((System.Windows.Controls.TabItem)(target));
            return;
            case 22:
            this.txtTenBoSolieuRestore = ((System.Windows.Controls.TextBox)(target));
            return;
            case 23:
            this.btRestore = ((System.Windows.Controls.Button)(target));
            
            #line 89 "..\..\..\frmMain.xaml"
            this.btRestore.Click += new System.Windows.RoutedEventHandler(this.btRestore_Click);
            
            #line default
            #line hidden
            return;
            case 24:
            this.txtFilePathRestore = ((System.Windows.Controls.TextBox)(target));
            return;
            case 25:
            this.txtFilePathSave = ((System.Windows.Controls.TextBox)(target));
            return;
            case 26:
            this.btchonfile = ((System.Windows.Controls.Button)(target));
            
            #line 92 "..\..\..\frmMain.xaml"
            this.btchonfile.Click += new System.Windows.RoutedEventHandler(this.btchonfile_Click);
            
            #line default
            #line hidden
            return;
            case 27:
            this.btSavefile = ((System.Windows.Controls.Button)(target));
            
            #line 93 "..\..\..\frmMain.xaml"
            this.btSavefile.Click += new System.Windows.RoutedEventHandler(this.btSavefile_Click);
            
            #line default
            #line hidden
            return;
            case 28:
            this.tabitemAttack = ((System.Windows.Controls.TabItem)(target));
            return;
            case 29:
            this.txtSaveAttack = ((System.Windows.Controls.TextBox)(target));
            return;
            case 30:
            this.btOpenAttack = ((System.Windows.Controls.Button)(target));
            
            #line 108 "..\..\..\frmMain.xaml"
            this.btOpenAttack.Click += new System.Windows.RoutedEventHandler(this.btOpenAttack_Click);
            
            #line default
            #line hidden
            return;
            case 31:
            this.txtSaveAttackLDF = ((System.Windows.Controls.TextBox)(target));
            return;
            case 32:
            this.btOpenAttackLDF = ((System.Windows.Controls.Button)(target));
            
            #line 110 "..\..\..\frmMain.xaml"
            this.btOpenAttackLDF.Click += new System.Windows.RoutedEventHandler(this.btOpenAttackLDF_Click);
            
            #line default
            #line hidden
            return;
            case 33:
            this.txtTenBoSolieuAttack = ((System.Windows.Controls.TextBox)(target));
            return;
            case 34:
            this.btAttack = ((System.Windows.Controls.Button)(target));
            
            #line 113 "..\..\..\frmMain.xaml"
            this.btAttack.Click += new System.Windows.RoutedEventHandler(this.btAttack_Click);
            
            #line default
            #line hidden
            return;
            case 35:
            this.tabitemDelete = ((System.Windows.Controls.TabItem)(target));
            return;
            case 36:
            this.lbdata_delete = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 37:
            this.btDelete = ((System.Windows.Controls.Button)(target));
            
            #line 120 "..\..\..\frmMain.xaml"
            this.btDelete.Click += new System.Windows.RoutedEventHandler(this.btDelete_Click);
            
            #line default
            #line hidden
            return;
            case 38:
            this.tabitemDetach = ((System.Windows.Controls.TabItem)(target));
            return;
            case 39:
            this.lbdata_detach = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 40:
            this.btDetach = ((System.Windows.Controls.Button)(target));
            
            #line 128 "..\..\..\frmMain.xaml"
            this.btDetach.Click += new System.Windows.RoutedEventHandler(this.btDetach_Click);
            
            #line default
            #line hidden
            return;
            case 41:
            this.tabitemSetAddmin = ((System.Windows.Controls.TabItem)(target));
            return;
            case 42:
            this.txtUseSetAddmin = ((System.Windows.Controls.TextBox)(target));
            return;
            case 43:
            this.passwlogin = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 44:
            this.btCreateUse = ((System.Windows.Controls.Button)(target));
            
            #line 137 "..\..\..\frmMain.xaml"
            this.btCreateUse.Click += new System.Windows.RoutedEventHandler(this.btCreateUse_Click);
            
            #line default
            #line hidden
            return;
            case 45:
            this.radioAdmin = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 46:
            this.radiogioihan = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 47:
            this.tabitemQuery = ((System.Windows.Controls.TabItem)(target));
            return;
            case 48:
            this.rtxtQuery = ((System.Windows.Controls.RichTextBox)(target));
            return;
            case 49:
            this.btQuery = ((System.Windows.Controls.Button)(target));
            
            #line 148 "..\..\..\frmMain.xaml"
            this.btQuery.Click += new System.Windows.RoutedEventHandler(this.btQuery_Click);
            
            #line default
            #line hidden
            return;
            case 50:
            this.tabitemKhac = ((System.Windows.Controls.TabItem)(target));
            return;
            case 51:
            this.hyperlink1 = ((System.Windows.Documents.Hyperlink)(target));
            
            #line 158 "..\..\..\frmMain.xaml"
            this.hyperlink1.Click += new System.Windows.RoutedEventHandler(this.Hyperlink_Click_ChangeSize);
            
            #line default
            #line hidden
            return;
            case 52:
            
            #line 166 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.EditViewProc);
            
            #line default
            #line hidden
            return;
            case 53:
            
            #line 167 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.CreateUserAdmin);
            
            #line default
            #line hidden
            return;
            case 54:
            
            #line 168 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.AnHienMenu);
            
            #line default
            #line hidden
            return;
            case 55:
            
            #line 169 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.SetDmtk_15_48);
            
            #line default
            #line hidden
            return;
            case 56:
            
            #line 170 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.TableToScript);
            
            #line default
            #line hidden
            return;
            case 57:
            
            #line 171 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.RunScript);
            
            #line default
            #line hidden
            return;
            case 58:
            
            #line 172 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.ReplaceTextReport);
            
            #line default
            #line hidden
            return;
            case 59:
            
            #line 173 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.IncreasePerformance);
            
            #line default
            #line hidden
            return;
            case 60:
            
            #line 174 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.ChangeWsId);
            
            #line default
            #line hidden
            return;
            case 61:
            this.tabZapData = ((System.Windows.Controls.TabItem)(target));
            return;
            case 62:
            this.lblOptionXoa = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 63:
            this.rdoXoaNam = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 64:
            this.rdoXoaDvcs = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 65:
            this.txtNamXoaSL = ((System.Windows.Controls.TextBox)(target));
            return;
            case 66:
            this.txtDvcsXoaSL = ((System.Windows.Controls.TextBox)(target));
            return;
            case 67:
            this.lblPhienBanDesFK = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 68:
            this.lblPhienBanDesFA = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 69:
            this.lblPheiBan = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 70:
            this.cbbPhienBan = ((System.Windows.Controls.ComboBox)(target));
            
            #line 186 "..\..\..\frmMain.xaml"
            this.cbbPhienBan.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbbPhienBan_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 71:
            this.chkXoaCT = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 72:
            this.chkXoaSD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 73:
            this.chkXoaDM = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 74:
            this.btnXoaSL = ((System.Windows.Controls.Button)(target));
            
            #line 190 "..\..\..\frmMain.xaml"
            this.btnXoaSL.Click += new System.Windows.RoutedEventHandler(this.btnXoaSL_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 15:
            
            #line 147 "..\..\..\frmMain.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.Hyperlink_Click);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}
