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

    /// <summary>
    /// Filter dialog for the sales-contract report. Its fields are assigned in
    /// IComponentConnector.Connect while InitializeComponent loads the XAML, and they are null
    /// before that.
    /// </summary>
    public partial class FrmSOHD11Loc : SmReport4.FormFilter
    {
#if PASTED_GENERATED_CODE // pasted code generated from FrmSOHD11Loc.xaml; the markup compiler generates it again
        internal ConfirmGridView grdMain;
        internal ExTabControl TabInfor;
        internal ExTabItem TabMain;
        internal GridLayout GrdLayOut;
        internal GroupBox gbDKLoc;
        internal TextBlock lblTuNgay;
        internal DateTextBox txtNgay_ct1;
        internal TextBlock lblDenNgay;
        internal DateTextBox txtNgay_ct2;
        internal TextBlock lblMaQs;
        internal AutoCompleteTextBox txtMa_qs;
        internal TextBlock lblSoCtBatDau;
        internal AutoCompleteTextBox txtSo_ct1;
        internal TextBlock lblSoCtkt;
        internal AutoCompleteTextBox txtSo_ct2;
        internal TextBlock lblHan_gd;
        internal DateTextBox TxtHan_gd;
        internal TextBlock tblLoai_hd;
        internal MaskedTextBox txtLoai_hd;
        internal TextBlock lblTenLoai_hd;
        internal TextBlock tblStatus;
        internal MaskedTextBox txtStatus;
        internal TextBlock lblTenStatus;
        internal TextBlock lblMaKhach;
        internal AutoCompleteTextBox txtMa_kh;
        internal TextBlock lblTenKhach;
        internal TextBlock lblMa_bp;
        internal AutoCompleteTextBox txtMa_bp;
        internal TextBlock lblTen_bp;
        internal TextBlock lblMaVatTu;
        internal AutoCompleteTextBox txtMa_vt;
        internal TextBlock lblTenVT;
        internal TextBlock lblMaKho;
        internal AutoCompleteTextBox txtMa_kho;
        internal TextBlock lblTenKho;
        internal GroupBox GroupDVCS;
        internal TextBlock lblMa_dvcs;
        internal AutoCompleteTextBox txtMa_dvcs;
        internal GroupBox gbMauBC;
        internal TextBlock lblKindReport;
        internal XamComboEditor cbMauBaoCao2;
        internal SmReport4.ControlDetailFilter3 GridSearch;
        internal TextBlock lblTraCuu;
        private bool _contentLoaded;

#endif
        public FrmSOHD11Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and nothing in this class clears the flag,
            // including the OK handler.
            base.IsCancel = true;
            // This comes after InitializeComponent because grdMain is assigned only when Connect
            // handles id 2.
            this.grdMain.ButtonType = 1;
        }

        /// <summary>
        /// Runs once the window raises Loaded, which is hooked through connection id 1.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Each lookup box has SearchInit called before its RowResult is read below. Reversing
            // that order would read the row before the search has been set up for the current
            // code.
            this.txtMa_kh.SearchInit();
            this.txtMa_kho.SearchInit();
            this.txtMa_vt.SearchInit();
            // A null RowResult gives an empty name instead of throwing. IsVie chooses between the
            // ten_kh, ten_kho and ten_vt columns and their "2" counterparts.
            this.lblTenKhach.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            this.lblTenKho.Text = (this.txtMa_kho.RowResult == null) ? "" : this.txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            this.lblTenVT.Text = (this.txtMa_vt.RowResult == null) ? "" : this.txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            // Focus starts on the first date of the range.
            this.txtNgay_ct1.Focus();
            this.GridSearch.SetReadonly(true);
        }

        /// <summary>
        /// Despite its name, this handles grdMain.OnOk, as wired in Connect, and not a button
        /// click. It only closes the window and leaves IsCancel as it was.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
#if PASTED_GENERATED_CODE // pasted code generated from FrmSOHD11Loc.xaml; the markup compiler generates it again

        /// <summary>
        /// _contentLoaded is set before LoadComponent, so repeated or re-entrant calls load the
        /// XAML only once.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/SmBcNhanh;component/dkloc/frmsohd11loc.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids run in XAML element order from 1 to 0x2c (44). Mixed labels such as 20, 30 and
            // 40 belong to the same sequence as the hex ones, so 0x13 (19) is followed by 20.
            // Reordering elements in the XAML changes every id after the moved one.
            switch (connectionId)
            {
                case 1:
                    ((FrmSOHD11Loc)target).Loaded += new RoutedEventHandler(this.TransactionFrm_Loaded);
                    return;

                // The only place OK is connected to this form.
                case 2:
                    this.grdMain = (ConfirmGridView)target;
                    this.grdMain.OnOk += new ConfirmGridView.OkHandler(this.btnNhan_Click);
                    return;

                case 3:
                    this.TabInfor = (ExTabControl)target;
                    return;

                case 4:
                    this.TabMain = (ExTabItem)target;
                    return;

                case 5:
                    this.GrdLayOut = (GridLayout)target;
                    return;

                case 6:
                    this.gbDKLoc = (GroupBox)target;
                    return;

                case 7:
                    this.lblTuNgay = (TextBlock)target;
                    return;

                case 8:
                    this.txtNgay_ct1 = (DateTextBox)target;
                    return;

                case 9:
                    this.lblDenNgay = (TextBlock)target;
                    return;

                case 10:
                    this.txtNgay_ct2 = (DateTextBox)target;
                    return;

                case 11:
                    this.lblMaQs = (TextBlock)target;
                    return;

                case 12:
                    this.txtMa_qs = (AutoCompleteTextBox)target;
                    return;

                case 13:
                    this.lblSoCtBatDau = (TextBlock)target;
                    return;

                case 14:
                    this.txtSo_ct1 = (AutoCompleteTextBox)target;
                    return;

                case 15:
                    this.lblSoCtkt = (TextBlock)target;
                    return;

                case 0x10:
                    this.txtSo_ct2 = (AutoCompleteTextBox)target;
                    return;

                case 0x11:
                    this.lblHan_gd = (TextBlock)target;
                    return;

                case 0x12:
                    this.TxtHan_gd = (DateTextBox)target;
                    return;

                case 0x13:
                    this.tblLoai_hd = (TextBlock)target;
                    return;

                case 20:
                    this.txtLoai_hd = (MaskedTextBox)target;
                    return;

                case 0x15:
                    this.lblTenLoai_hd = (TextBlock)target;
                    return;

                case 0x16:
                    this.tblStatus = (TextBlock)target;
                    return;

                case 0x17:
                    this.txtStatus = (MaskedTextBox)target;
                    return;

                case 0x18:
                    this.lblTenStatus = (TextBlock)target;
                    return;

                case 0x19:
                    this.lblMaKhach = (TextBlock)target;
                    return;

                case 0x1a:
                    this.txtMa_kh = (AutoCompleteTextBox)target;
                    return;

                case 0x1b:
                    this.lblTenKhach = (TextBlock)target;
                    return;

                case 0x1c:
                    this.lblMa_bp = (TextBlock)target;
                    return;

                case 0x1d:
                    this.txtMa_bp = (AutoCompleteTextBox)target;
                    return;

                case 30:
                    this.lblTen_bp = (TextBlock)target;
                    return;

                case 0x1f:
                    this.lblMaVatTu = (TextBlock)target;
                    return;

                case 0x20:
                    this.txtMa_vt = (AutoCompleteTextBox)target;
                    return;

                case 0x21:
                    this.lblTenVT = (TextBlock)target;
                    return;

                case 0x22:
                    this.lblMaKho = (TextBlock)target;
                    return;

                case 0x23:
                    this.txtMa_kho = (AutoCompleteTextBox)target;
                    return;

                case 0x24:
                    this.lblTenKho = (TextBlock)target;
                    return;

                case 0x25:
                    this.GroupDVCS = (GroupBox)target;
                    return;

                case 0x26:
                    this.lblMa_dvcs = (TextBlock)target;
                    return;

                case 0x27:
                    this.txtMa_dvcs = (AutoCompleteTextBox)target;
                    return;

                case 40:
                    this.gbMauBC = (GroupBox)target;
                    return;

                case 0x29:
                    this.lblKindReport = (TextBlock)target;
                    return;

                case 0x2a:
                    this.cbMauBaoCao2 = (XamComboEditor)target;
                    return;

                case 0x2b:
                    this.GridSearch = (SmReport4.ControlDetailFilter3)target;
                    return;

                case 0x2c:
                    this.lblTraCuu = (TextBlock)target;
                    return;
            }
            // An id not listed above also marks the content as loaded.
            this._contentLoaded = true;
        }
#endif
    }
}
