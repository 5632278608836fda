/*
 * Drives a stock-issue voucher form. It binds the voucher header view and the detail view to the
 * screen and sets many controls and grid columns visible or hidden from system options. It also
 * steps through the header rows with a shared row index. The Loaded handler must run first: it
 * fetches the shared binding objects from FormMain resources, chooses the starting row and wires
 * up the bindings. LoadData and the four V_ navigation methods then re-filter the data through
 * StartUp.DataFilter and refresh the currency flags from the first row of the header view.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Infragistics.Windows.DataPresenter;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// These binding objects are null until FrmInsoctpxf_Loaded fetches them from FormMain
        /// resources by key, so any navigation method called before Loaded would fail on
        /// Voucher_Ma_nt0.
        /// </summary>
        private JalroTra.CodeValueBindingObject Voucher_Ma_nt0;
        private JalroTra.CodeValueBindingObject Voucher_Ma_nt1;
        private JalroTra.CodeValueBindingObject IsInEditMode;
        private JalroTra.CodeValueBindingObject IsInEInvoice;
        private JalroTra.CodeValueBindingObject IsCheckedSua_tien;
        private JalroTra.CodeValueBindingObject Ty_Gia_ValueChange;
        private JalroTra.CodeValueBindingObject Voucher_Lan0;
        private JalroTra.CodeValueBindingObject IsCheckedPx_gia_dd;
        private JalroTra.CodeValueBindingObject IsCheckedSua_Thue;
        private JalroTra.CodeValueBindingObject IsCheckedSua_tkthue;
        private JalroTra.CodeValueBindingObject Sd2Dvt;

        /// <summary>
        /// Index into DsTrans.Tables[0].Rows of the header row on screen. Because it is static,
        /// every instance shares it and it keeps its value between openings of the form.
        /// </summary>
        public static int iRow = 0;
        private int iOldRow = 0;
        private SmVoucherLib.CodeChecker dsdm = new SmVoucherLib.CodeChecker();
        private bool sua_ma_kh = false;
        private bool txtDiaChiFocusable = true;
        public System.Data.DataSet DsVitual;
        private System.Data.DataSet dsCheckData;
        public static System.Data.DataSet dsPhatHanh;
        private DataTable tbltt = null;

        string pattern = "";
        string serial = "";
        string qshdddt = "";
        string despattern = "";

        public FrmInsoctpxf()
        {
            InitializeComponent();
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            // Points the base form's C_ members at this form's own text boxes for voucher book,
            // posting date, currency and voucher number.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_Ma_nt = txtma_nt;
            C_So_ct = txtSo_ct;
            // When the base currency is VND, row 5 of the header layout gets zero height, which
            // hides that row.
            if (JalroTra.Sys.Option.M_MA_NT0.Equals("VND"))
                gridlayout00.RowDefinitions[5].Height = new GridLength(0);
        }

        #region -- sự kiện --

        private void FrmInsoctpxf_Loaded(object sender, RoutedEventArgs e) {
            try {
                // The template option is stored first because the multi-tax branch further down
                // reads it.
                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT");
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Load;
                // With more than one header row the form opens on the last one; otherwise iRow
                // is reset to 0, so no value held over from an earlier opening is used.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else iRow = 0;
                IsInEditMode = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                IsInEInvoice = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                Voucher_Ma_nt0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                IsCheckedSua_tien = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                Ty_Gia_ValueChange = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                Voucher_Lan0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedPx_gia_dd = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedPx_gia_dd");
                IsCheckedSua_Thue = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedSua_tkthue = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
                Sd2Dvt = (JalroTra.CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = StartUp.M_2DVT_CK == "1";

                // IsEditModeProperty follows IsInEditMode.Value one way only. IsEInvoiceProperty
                // is bound two-way, so IsInEInvoice.Value and the form property update each other.
                Binding OperationsBind = new Binding("Value");

                OperationsBind.Source = IsInEditMode;
                OperationsBind.Mode = BindingMode.OneWay;

                SetBinding(SmVoucherLib.FormTrans.IsEditModeProperty, OperationsBind);
                OperationsBind = new Binding("Value");

                OperationsBind.Source = IsInEInvoice;
                OperationsBind.Mode = BindingMode.TwoWay;

                SetBinding(SmVoucherLib.FormTrans.IsEInvoiceProperty, OperationsBind);
                if (StartUp.M_SD_HDDT.Equals("1")) tabHDDT.Visibility = System.Windows.Visibility.Visible;
                else tabHDDT.Visibility = System.Windows.Visibility.Hidden;
                // When option M_CDKH13 is "0", the customer balance and its label are hidden.
                if (JalroTra.StartupBase.SysObj.GetOption("M_CDKH13").ToString().Trim() == "0")
                    this.txtSoDuKH.Visibility = this.tblSoDuKH.Visibility = System.Windows.Visibility.Hidden;
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, GrdCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                // The voucher is filtered and loaded only when header rows exist. The checkbox
                // flags come from the first row of the header view, where a column value of "1"
                // means checked.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0) {
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
                    this.LoadData();
                    IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedPx_gia_dd.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1";
                    IsCheckedSua_Thue.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1";
                    // The tax-account edit flag always starts equal to the tax edit flag.
                    IsCheckedSua_tkthue.Value = IsCheckedSua_Thue.Value;
                    Ty_Gia_ValueChange.Value = true;
                    Voucher_Lan0.Value = M_LAN.Equals("V");
                    // Each change to the detail view reruns the field-visibility check against the
                    // header currency.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.ListChanged += DefaultView_ListChanged;
                }

                // Value is true when the voucher currency equals the base currency. Text holds the
                // currency code itself.
                Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
                Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                this.LoadDataDu13();
                TabInfo.SelectedIndex = 0;
                this.SetFocusToolbar();
                // Stock columns are found by name before they are changed, so only fields present
                // in the layout are touched.
                if (JalroTra.Sys.Option.M_TON_KHO13 == "0") {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = System.Windows.Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = System.Windows.Visibility.Collapsed;
                }
                if (!JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3")) {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // When stock is shown, mode "3" keeps both units: the ton13 column gets a
                // unit-specific label in Vietnamese or English. Any other mode narrows ton13 to
                // width 80.
                if (JalroTra.Sys.Option.M_TON_KHO13 != "0")
                    if (!JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            GrdCt.FieldLayouts[0].Fields["ton13"].Width = new Infragistics.Windows.DataPresenter.FieldLength(80);
                if (JalroTra.Sys.Option.M_TON_KHO13 != "0")
                    if (JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            GrdCt.FieldLayouts[0].Fields["ton13"].Label = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";
                string M_DC_THUE_CK = JalroTra.StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // The goods-group field shows only when M_DC_THUE_CK is "2" or "3".
                if (M_DC_THUE_CK != "2" && M_DC_THUE_CK != "3") {
                    lbNhom_hh.Visibility = System.Windows.Visibility.Collapsed;
                    txtNhom_hh.Visibility = System.Windows.Visibility.Collapsed;
                }
                string M_DD_NTXT_CK = JalroTra.StartupBase.SysObj.GetSysVar("M_DD_NTXT_CK").ToString();
                // When system variable M_DD_NTXT_CK is not "1", the checkbox for issuing at a set
                // price and the receipt-number column are hidden.
                if (M_DD_NTXT_CK != "1") {
                    ChkPx_gia_dd.Visibility = System.Windows.Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["so_ct_pn"].Visibility = Visibility.Collapsed;
                }
                string M_MAU_THUE_CK = JalroTra.StartupBase.SysObj.GetOption("M_MAU_THUE_CK").ToString();
                // Without the invoice-pattern option, the pattern and serial boxes are hidden and
                // rows 0 and 1 of their layout grid drop to zero height, so no empty space is
                // left.
                if (M_MAU_THUE_CK != "1") {
                    tblkh_mau_hd.Visibility = System.Windows.Visibility.Collapsed;
                    this.txtkh_mau_hd.Visibility = System.Windows.Visibility.Collapsed;
                    this.gridlayout50.RowDefinitions[0].Height = new System.Windows.GridLength(0);
                    this.tblSo_seri0.Visibility = System.Windows.Visibility.Collapsed;
                    this.txtSo_seri0.Visibility = System.Windows.Visibility.Collapsed;
                    this.gridlayout50.RowDefinitions[1].Height = new System.Windows.GridLength(0);
                }
                // IsEInvoice was set in LoadData. Copying it into the shared binding object hands
                // it to the resource-bound controls.
                IsInEInvoice.Value = IsEInvoice;
                // In multi-tax mode, the tax code and rate are hidden and their grid row
                // collapses. The payment-method label and box then move into the columns and tab
                // position of the hidden tax account.
                if (StartUp.M_MUTI_TAX_HDDT == "1") {
                    this.txtMa_thue.Visibility = Visibility.Collapsed;
                    this.txtThue_suat.Visibility = Visibility.Collapsed;
                    var parentGrid = this.txtThue_suat.Parent as Grid;
                    int thueSuatRow = Grid.GetRow(this.txtThue_suat);
                    parentGrid.RowDefinitions[thueSuatRow].Height = new GridLength(0);

                    this.txtTk_thue_co.Visibility = Visibility.Collapsed;
                    this.tblTk_thue.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(this.tblHt_tt, Grid.GetColumn(this.tblTk_thue));
                    Grid.SetColumn(this.txtHt_tt, Grid.GetColumn(this.txtTk_thue_co));
                    this.txtHt_tt.TabIndex = this.txtTk_thue_co.TabIndex;

                }
                // When BrowseHelper.DrillDownType is "1", the label lblSo_ct_tt is hidden.
                if (LorlaNor.BrowseHelper.DrillDownType == "1")
                    this.lblSo_ct_tt.Visibility = Visibility.Hidden;
                this.txtghi_chu_hddt.MaxLength = 512;
                LoadButtonPhatHanh();
                UpdateTonKho("2");
            } catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Runs on every add, delete or edit in the detail view. It reads the currency from the
        /// first row of the header view.
        /// </summary>
        void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e) {
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// The header controls bind to the header view and the grid binds to the detail view.
        /// IsEInvoice is false only when tinh_trang_hddt, trimmed, is "0"; any other value, even an
        /// empty one, counts as an e-invoice.
        /// </summary>
        private void LoadData() {
            GrdLayout00.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;

            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                this.IsEInvoice = false;
            else this.IsEInvoice = true;
        }

        /// <summary>
        /// Moves forward only while iRow is below the last index, so on the last row the same
        /// voucher is filtered again. Example: with 3 rows, iRow = 2 stays 2.
        /// </summary>
        private void V_Next() {
            if (iRow < SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow++;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            reload_infoKhThue();
            LoadButtonPhatHanh();
        }
        private void V_Previous() {
            // The guard is iRow > 1, so going back stops at row 1. For example, with 3 rows, iRow
            // = 2 becomes 1, and 1 stays 1. Row 0 is shown only when the table holds one row.
            if (iRow > 1) iRow--;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            reload_infoKhThue();
            LoadButtonPhatHanh();
        }
        private void V_Top() {
            // The first navigable row is 1 when there are two or more rows, matching the lower
            // limit in V_Previous. A single-row table uses 0.
            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            reload_infoKhThue();
            LoadButtonPhatHanh();
        }
        private void V_Bottom() {
            // Jumps to the last index. For example, with 4 rows iRow becomes 3.
            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // As in the other navigation methods, the customer tax info and the issue button are
            // refreshed after the filter, so they reflect the new voucher.
            reload_infoKhThue();
            LoadButtonPhatHanh();
        }
        #endregion

    }
}
