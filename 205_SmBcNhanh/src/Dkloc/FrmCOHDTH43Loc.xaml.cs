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
    /// Filter dialog with two date ranges, txtNgay_ct1/2 and txtNgay_px1/2, plus customer,
    /// department, item, warehouse, group, business unit and template fields. Every field is null
    /// until Connect assigns it during InitializeComponent.
    /// </summary>
    public partial class FrmCOHDTH43Loc : SmReport4.FormFilter
    {
#if PASTED_GENERATED_CODE // pasted code generated from FrmCOHDTH43Loc.xaml; the markup compiler generates it again
        internal ConfirmGridView grdMain;
        internal ExTabControl TabInfo;
        internal ExTabItem TabMain;
        internal GroupBox gbdk_loc;
        internal TextBlock lblHDTuNgay;
        internal DateTextBox txtNgay_ct1;
        internal TextBlock lblHDDenNgay;
        internal DateTextBox txtNgay_ct2;
        internal TextBlock lblMaQs;
        internal AutoCompleteTextBox txtMa_qs;
        internal TextBlock lblSohd;
        internal AutoCompleteTextBox txtSo_ct1;
        internal TextBlock lblSoCtkt;
        internal AutoCompleteTextBox txtSo_ct2;
        internal TextBlock lblHan_gd;
        internal DateTextBox TxtHan_gd;
        internal TextBlock tblLoai_hd;
        internal MaskedTextBox txtLoai_hd;
        internal TextBlock lblTenLoai_hd;
        internal TextBlock tblloai_dh;
        internal MaskedTextBox txtps_ck;
        internal TextBlock lblTenPs_ck;
        internal TextBlock lblCTTuNgay;
        internal DateTextBox txtNgay_px1;
        internal TextBlock lblCTDenNgay;
        internal DateTextBox txtNgay_px2;
        internal TextBlock lbNhom;
        internal AutoCompleteTextBox txtMa_kh;
        internal TextBlock lblTenKhach;
        internal TextBlock lblMa_bp;
        internal AutoCompleteTextBox txtMa_bp;
        internal TextBlock lblTen_bp;
        internal TextBlock tblps_ck;
        internal AutoCompleteTextBox txtMa_vt;
        internal TextBlock lblTenvt;
        internal TextBlock lblMaKho;
        internal AutoCompleteTextBox txtMa_kho;
        internal TextBlock lblTenKho;
        internal TextBlock lblNhom;
        internal CheckCombobox txtNhom;
        internal GridLayout grid0;
        internal GroupBox gb_dvcs;
        internal GridLayout grid00;
        internal TextBlock lblmDVCS;
        internal AutoCompleteTextBox txtMa_dvcs;
        internal GroupBox gbmau_bc;
        internal TextBlock lblKindReport;
        internal XamComboEditor cbMau_bc;
        internal SmReport4.ControlDetailFilter3 GridSearch;
        internal TextBlock tbltra_cuu;
        private bool _contentLoaded;

#endif
        public FrmCOHDTH43Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and this class never clears the flag, the OK
            // handler included.
            base.IsCancel = true;
            // This depends on grdMain, which Connect assigns for id 2, so it must stay after
            // InitializeComponent.
            this.grdMain.ButtonType = 1;
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtNgay_ct1.Value = this.txtNgay_ct1.Value;
            this.txtNgay_ct2.Value = this.txtNgay_ct2.Value;
            // TxtHan_gd starts at the end date of the first range. It is copied once at load, so
            // changing txtNgay_ct2 afterwards leaves it unchanged. Keep this line after the
            // txtNgay_ct2 line above so the copy sees that value.
            this.TxtHan_gd.Value = this.txtNgay_ct2.Value;
            // SearchInit must run for each lookup box before its RowResult is read a few lines
            // below. Otherwise the labels would be built from a row that was never looked up for
            // the current code.
            this.txtMa_kh.SearchInit();
            this.txtMa_kho.SearchInit();
            this.txtMa_vt.SearchInit();
            // A null RowResult clears the label. IsVie picks the name column: ten_kh, ten_kho or
            // ten_vt, or the same name ending in 2.
            this.lblTenKhach.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            this.lblTenKho.Text = (this.txtMa_kho.RowResult == null) ? "" : this.txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            this.lblTenvt.Text = (this.txtMa_vt.RowResult == null) ? "" : this.txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            // Focus opens on the first date so the range can be typed straight away.
            this.txtNgay_ct1.Focus();
            // GridSearch is made read-only on every load.
            this.GridSearch.SetReadonly(true);
        }

        /// <summary>
        /// Closes the window without touching IsCancel.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
#if PASTED_GENERATED_CODE // pasted code generated from FrmCOHDTH43Loc.xaml; the markup compiler generates it again

        /// <summary>
        /// The guard flag is set before LoadComponent, so calling this again, or during loading,
        /// never loads the XAML twice.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/SmBcNhanh;component/dkloc/frmcohdth43loc.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids follow the XAML element order from 1 to 0x33 (51). Decimal and hex labels share
            // the sequence: 0x31 is 49, then 50, then 0x33. Inserting an element in the XAML
            // shifts every later id, and a stale switch then fails on its cast.
            switch (connectionId)
            {
                // Id 1 is the window itself, and this is where frmLoc_Loaded is attached.
                case 1:
                    ((FrmCOHDTH43Loc)target).Loaded += new RoutedEventHandler(this.frmLoc_Loaded);
                    return;

                case 2:
                    this.grdMain = (ConfirmGridView)target;
                    // OK reaches this form only through this subscription.
                    this.grdMain.OnOk += new ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                    return;

                case 3:
                    this.TabInfo = (ExTabControl)target;
                    return;

                case 4:
                    this.TabMain = (ExTabItem)target;
                    return;

                case 5:
                    this.gbdk_loc = (GroupBox)target;
                    return;

                case 6:
                    this.lblHDTuNgay = (TextBlock)target;
                    return;

                case 7:
                    this.txtNgay_ct1 = (DateTextBox)target;
                    return;

                case 8:
                    this.lblHDDenNgay = (TextBlock)target;
                    return;

                case 9:
                    this.txtNgay_ct2 = (DateTextBox)target;
                    return;

                case 10:
                    this.lblMaQs = (TextBlock)target;
                    return;

                case 11:
                    this.txtMa_qs = (AutoCompleteTextBox)target;
                    return;

                case 12:
                    this.lblSohd = (TextBlock)target;
                    return;

                case 13:
                    this.txtSo_ct1 = (AutoCompleteTextBox)target;
                    return;

                case 14:
                    this.lblSoCtkt = (TextBlock)target;
                    return;

                case 15:
                    this.txtSo_ct2 = (AutoCompleteTextBox)target;
                    return;

                case 0x10:
                    this.lblHan_gd = (TextBlock)target;
                    return;

                case 0x11:
                    this.TxtHan_gd = (DateTextBox)target;
                    return;

                case 0x12:
                    this.tblLoai_hd = (TextBlock)target;
                    return;

                case 0x13:
                    this.txtLoai_hd = (MaskedTextBox)target;
                    return;

                case 20:
                    this.lblTenLoai_hd = (TextBlock)target;
                    return;

                case 0x15:
                    this.tblloai_dh = (TextBlock)target;
                    return;

                case 0x16:
                    this.txtps_ck = (MaskedTextBox)target;
                    return;

                case 0x17:
                    this.lblTenPs_ck = (TextBlock)target;
                    return;

                case 0x18:
                    this.lblCTTuNgay = (TextBlock)target;
                    return;

                case 0x19:
                    this.txtNgay_px1 = (DateTextBox)target;
                    return;

                case 0x1a:
                    this.lblCTDenNgay = (TextBlock)target;
                    return;

                case 0x1b:
                    this.txtNgay_px2 = (DateTextBox)target;
                    return;

                case 0x1c:
                    this.lbNhom = (TextBlock)target;
                    return;

                case 0x1d:
                    this.txtMa_kh = (AutoCompleteTextBox)target;
                    return;

                case 30:
                    this.lblTenKhach = (TextBlock)target;
                    return;

                case 0x1f:
                    this.lblMa_bp = (TextBlock)target;
                    return;

                case 0x20:
                    this.txtMa_bp = (AutoCompleteTextBox)target;
                    return;

                case 0x21:
                    this.lblTen_bp = (TextBlock)target;
                    return;

                case 0x22:
                    this.tblps_ck = (TextBlock)target;
                    return;

                case 0x23:
                    this.txtMa_vt = (AutoCompleteTextBox)target;
                    return;

                case 0x24:
                    this.lblTenvt = (TextBlock)target;
                    return;

                case 0x25:
                    this.lblMaKho = (TextBlock)target;
                    return;

                case 0x26:
                    this.txtMa_kho = (AutoCompleteTextBox)target;
                    return;

                case 0x27:
                    this.lblTenKho = (TextBlock)target;
                    return;

                case 40:
                    this.lblNhom = (TextBlock)target;
                    return;

                case 0x29:
                    this.txtNhom = (CheckCombobox)target;
                    return;

                case 0x2a:
                    this.grid0 = (GridLayout)target;
                    return;

                case 0x2b:
                    this.gb_dvcs = (GroupBox)target;
                    return;

                case 0x2c:
                    this.grid00 = (GridLayout)target;
                    return;

                case 0x2d:
                    this.lblmDVCS = (TextBlock)target;
                    return;

                case 0x2e:
                    this.txtMa_dvcs = (AutoCompleteTextBox)target;
                    return;

                case 0x2f:
                    this.gbmau_bc = (GroupBox)target;
                    return;

                case 0x30:
                    this.lblKindReport = (TextBlock)target;
                    return;

                case 0x31:
                    this.cbMau_bc = (XamComboEditor)target;
                    return;

                case 50:
                    this.GridSearch = (SmReport4.ControlDetailFilter3)target;
                    return;

                case 0x33:
                    this.tbltra_cuu = (TextBlock)target;
                    return;
            }
            // An id not listed above also sets the content-loaded flag.
            this._contentLoaded = true;
        }
#endif
    }
}
