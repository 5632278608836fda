namespace SmBcNhanh.Dkloc
{
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using System;
#if PASTED_GENERATED_CODE // usings of the pasted generated code below
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
#endif
    using System.Windows;
    using System.Windows.Controls;
#if PASTED_GENERATED_CODE // usings of the pasted generated code below
    using System.Windows.Markup;
#endif
    using System.Windows.Media.Animation;

    /// <summary>
    /// Filter dialog for the receivables payment statement. Its fields are created from XAML and
    /// assigned in IComponentConnector.Connect, so none of them exist before InitializeComponent
    /// returns.
    /// </summary>
    public partial class FrmARTTBK2Loc : SmReport4.FormFilter
    {
        public bool isFirstLoad = true;
#if PASTED_GENERATED_CODE // pasted code generated from FrmARTTBK2Loc.xaml; the markup compiler generates it again
        internal ConfirmGridView grdMain;
        internal ExTabControl TabInfor;
        internal ExTabItem TabMain;
        internal GridLayout grid0;
        internal GroupBox grid1;
        internal TextBlock lblKieuXem;
        internal MaskedTextBox txtKieuXem;
        internal TextBlock lblKieuXem2;
        internal TextBlock lblNgayDuocTT;
        internal DateTextBox txtNgay_bc;
        internal TextBlock lblTuNgay;
        internal DateTextBox txtNgay_ct1;
        internal TextBlock lblDenNgay;
        internal DateTextBox txtNgay_ct2;
        internal TextBlock lblPS;
        internal TextBlock lblDetailPS;
        internal TextBlock lblTk;
        internal MaskedTextBox txtInHDdatattoan;
        internal AutoCompleteTextBox txtTK;
        internal TextBlock lblTenTk;
        internal TextBlock lblCustomer;
        internal AutoCompleteTextBox txtMa_kh;
        internal TextBlock lblNameCustomer;
        internal GridLayout Grid02;
        internal GroupBox gb_dvcs;
        internal GridLayout gridDVCS;
        internal TextBlock lblMa_dvcs;
        internal AutoCompleteTextBox txtMa_dvcs;
        internal GroupBox grid3;
        internal GridLayout grid4;
        internal TextBlock lblKindReport;
        internal XamComboEditor cbMauBaoCao2;
        internal SmReport4.ControlDetailFilter3 GridSearch;
        internal TextBlock lblTraCuu;
        private bool _contentLoaded;
#endif

        public FrmARTTBK2Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and nothing in this class clears the flag,
            // not even the OK handler.
            base.IsCancel = true;
            // This has to follow InitializeComponent, because grdMain stays null until Connect
            // assigns it for connection id 2.
            this.grdMain.ButtonType = 1;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before RowResult is read, so the label shows the row for the code
            // already in the box. A null RowResult sets the label to empty instead of keeping old
            // text. IsVie picks ten_kh or ten_kh2.
            this.txtMa_kh.SearchInit();
            this.lblNameCustomer.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            // Reset to "0" on every load, so whatever this box held before is not kept.
            this.txtInHDdatattoan.Value = "0";
            // The report date starts equal to the end of the date range. It is copied only here,
            // so later edits to the end date do not move it.
            this.txtNgay_bc.Value = this.txtNgay_ct2.dValue;
            this.txtKieuXem.Focus();
            this.GridSearch.SetReadonly(true);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
#if PASTED_GENERATED_CODE // pasted code generated from FrmARTTBK2Loc.xaml; the markup compiler generates it again

        /// <summary>
        /// The flag is set before LoadComponent, so a second call, even one made during loading,
        /// returns without loading the XAML again.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/SmBcNhanh;component/dkloc/frmarttbk2loc.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids follow element order in the XAML. Hex and decimal labels are one sequence: 0x10
            // is 16, right after 15, and 0x23 (35) is the last. If the XAML changes without this
            // switch being regenerated, the casts throw InvalidCastException.
            switch (connectionId)
            {
                // Id 1 is the window itself, which is how Form_Loaded gets attached.
                case 1:
                    ((FrmARTTBK2Loc)target).Loaded += new RoutedEventHandler(this.Form_Loaded);
                    return;

                case 2:
                    this.grdMain = (ConfirmGridView)target;
                    // OK is reached only through this subscription.
                    this.grdMain.OnOk += new ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                    return;

                case 3:
                    this.TabInfor = (ExTabControl)target;
                    return;

                case 4:
                    this.TabMain = (ExTabItem)target;
                    return;

                case 5:
                    this.grid0 = (GridLayout)target;
                    return;

                case 6:
                    this.grid1 = (GroupBox)target;
                    return;

                case 7:
                    this.lblKieuXem = (TextBlock)target;
                    return;

                case 8:
                    this.txtKieuXem = (MaskedTextBox)target;
                    return;

                case 9:
                    this.lblKieuXem2 = (TextBlock)target;
                    return;

                case 10:
                    this.lblNgayDuocTT = (TextBlock)target;
                    return;

                case 11:
                    this.txtNgay_bc = (DateTextBox)target;
                    return;

                case 12:
                    this.lblTuNgay = (TextBlock)target;
                    return;

                case 13:
                    this.txtNgay_ct1 = (DateTextBox)target;
                    return;

                case 14:
                    this.lblDenNgay = (TextBlock)target;
                    return;

                case 15:
                    this.txtNgay_ct2 = (DateTextBox)target;
                    return;

                case 0x10:
                    this.lblPS = (TextBlock)target;
                    return;

                case 0x11:
                    this.lblDetailPS = (TextBlock)target;
                    return;

                case 0x12:
                    this.lblTk = (TextBlock)target;
                    return;

                case 0x13:
                    this.txtInHDdatattoan = (MaskedTextBox)target;
                    return;

                case 20:
                    this.txtTK = (AutoCompleteTextBox)target;
                    return;

                case 0x15:
                    this.lblTenTk = (TextBlock)target;
                    return;

                case 0x16:
                    this.lblCustomer = (TextBlock)target;
                    return;

                case 0x17:
                    this.txtMa_kh = (AutoCompleteTextBox)target;
                    return;

                case 0x18:
                    this.lblNameCustomer = (TextBlock)target;
                    return;

                case 0x19:
                    this.Grid02 = (GridLayout)target;
                    return;

                case 0x1a:
                    this.gb_dvcs = (GroupBox)target;
                    return;

                case 0x1b:
                    this.gridDVCS = (GridLayout)target;
                    return;

                case 0x1c:
                    this.lblMa_dvcs = (TextBlock)target;
                    return;

                case 0x1d:
                    this.txtMa_dvcs = (AutoCompleteTextBox)target;
                    return;

                case 30:
                    this.grid3 = (GroupBox)target;
                    return;

                case 0x1f:
                    this.grid4 = (GridLayout)target;
                    return;

                case 0x20:
                    this.lblKindReport = (TextBlock)target;
                    return;

                case 0x21:
                    this.cbMauBaoCao2 = (XamComboEditor)target;
                    return;

                case 0x22:
                    this.GridSearch = (SmReport4.ControlDetailFilter3)target;
                    return;

                case 0x23:
                    this.lblTraCuu = (TextBlock)target;
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
