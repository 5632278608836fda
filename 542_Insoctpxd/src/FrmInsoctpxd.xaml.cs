/*
 * Displays and browses stock-issue vouchers held in StartUpTrans.DsTrans, with header rows in
 * Tables[0] and detail rows in Tables[1] shown in GrdCt. The constructor hands the series, date,
 * currency and number controls to FormTrans and adjusts the layout by Para and options. Loaded
 * picks a starting header index in the static iRow, fetches shared binding resources from
 * FormMain, filters and binds the data, then sets grid columns from options. Each navigation
 * method moves iRow, calls StartUp.DataFilter, reads the current voucher from DefaultView[0], then
 * refreshes columns through LoadGiaPX and stock through UpdateTonKho("2").
 */
namespace Insoctpxd
{
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.DataPresenter;
    using SmErrorLib;
    using SmVoucherLib;
    using JalroTra;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Threading;

    public partial class FrmInsoctpxd : FormTrans
    {
        #region Khai báo biến
        /// <summary>
        /// Index into Tables[0].Rows of the voucher on screen, shared by all instances; the
        /// navigation methods here keep it in 1..Count-1 when there are two or more header rows and
        /// at 0 with one.
        /// </summary>
        public static int iRow;
        /// <summary>Warehouse lookup filter: the warehouses of the current unit.</summary>
        private string DK_MA_DVCS { get { return "ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'"; } }
        private int iRow_old = 0;
        /// <summary>
        /// These binding objects are fetched from FormMain resources in Loaded and stay null until
        /// Loaded has run.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt1;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject Sd2Dvt;
        private CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject IsInEInvoice;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsCheckedPx_gia_dd;
        private CodeValueBindingObject Ty_Gia_ValueChange;
        /// <summary>
        /// Static, so every instance reads the same flag; Loaded sets IsPxban true only when the
        /// voucher's ma_gd is "1".
        /// </summary>
        public static CodeValueBindingObject IsPxcl;
        public static CodeValueBindingObject IsPxban;
        private CodeValueBindingObject M_Ngay_lct;
        private CodeChecker dsdm = new CodeChecker();
        private FrmCopy _formcopy = null;
        private DataSet dsCheckData;
        public DataSet DsVitual;
        public static string allowChange;
        public static bool isDanhSoCtbyFail = false;
        public static bool isCancelVoucher = false;
        private bool txtDiaChiFocusable = true;
        /// <summary>
        /// Number of dmqs rows for the current voucher's ma_qs with is_hddt = 1; LoadCtGridField
        /// treats exactly 1 as an e-invoice series.
        /// </summary>
        public int qs_hddt = 0;
        #endregion
        #region Form
        public FrmInsoctpxd()
        {
            InitializeComponent();
            base.C_QS = this.txtMa_qs;
            base.C_NgayHT = this.txtNgay_ct;
            base.C_Ma_nt = this.txtMa_nt;
            base.C_So_ct = this.txtSo_ct;
            // With base currency VND, row 5 of gridlayoutHDDT10 is shrunk to zero height.
            if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND"))
                gridlayoutHDDT10.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
            // Under Para "XB" the transaction code lookup only offers codes whose ma_ct contains
            // PXD, with ma_gd '1' and status 1.
            if (StartUp.Para == "XB")
            {
                txtma_gd.Filter = "ma_ct like '%PXD%' and ma_gd = '1' and status = 1";
                txtma_gd.dmfix = 1;
            }
            // The department label and boxes are shown only when Para is "XB" and M_BP_BH is 1
            // together.
            if (StartUp.Para == "XB" && StartUp.M_BP_BH == 1)
            {
                tblma_bp.Visibility = Visibility.Visible;
                txtma_bp.Visibility = Visibility.Visible;
                txtTen_bp.Visibility = Visibility.Visible;
            }
        }
        private void FrmInsoctpxd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With two or more header rows, browsing treats index 1 as the first voucher, so
                // loading starts on the last index and never on row 0; with a single row, iRow
                // is set to 0.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else iRow = 0;
                // A resource of a different type makes the cast throw; the outer catch then logs
                // it and the rest of loading is skipped.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsPxcl = (CodeValueBindingObject)FormMain.FindResource("IsPxcl");
                IsPxban = (CodeValueBindingObject)FormMain.FindResource("IsPxban");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedPx_gia_dd = (CodeValueBindingObject)FormMain.FindResource("IsCheckedPx_gia_dd");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_Ngay_lct.Value = SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1");
                // Edit mode flows one way from the shared resource into the form, while the
                // e-invoice flag is two-way so changes made by the form reach IsInEInvoice.
                Binding _bindingmode = new Binding("Value") { Source = IsInEditMode, Mode = BindingMode.OneWay };
                base.SetBinding(SmVoucherLib.FormTrans.IsEditModeProperty, _bindingmode);
                _bindingmode = new Binding("Value") { Source = IsInEInvoice, Mode = BindingMode.TwoWay };
                base.SetBinding(SmVoucherLib.FormTrans.IsEInvoiceProperty, _bindingmode);

                // Sd2Dvt carries both the raw option text and a bool that is true only for "1".
                Sd2Dvt.Text = JalroTra.Sys.Option.M_2DVT_CK;
                Sd2Dvt.Value = JalroTra.Sys.Option.M_2DVT_CK == "1";
                txtMa_kho.Filter = DK_MA_DVCS;

                // Template option "0" hides GrdLayout11, zeroes row 2 of its parent grid, and
                // hides btnChonDMNVL and the sl_sp column.
                if (GetTemplateOption("M_DM_VT_CK") == "0")
                {
                    Grid parent = (Grid)GrdLayout11.Parent;
                    if (parent != null)
                        parent.RowDefinitions[2].Height = new GridLength(0);
                    GrdLayout11.Visibility = Visibility.Collapsed;
                    btnChonDMNVL.Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["sl_sp"].Visibility = Visibility.Collapsed;
                }

                // Free code fields are set up on GrdCt before any data is bound to it.
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, this.GrdCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // The filter keys on the stt_rec of row iRow, and the lines below read the
                    // voucher from DefaultView[0] of the filtered header view.
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // Each flag is true only when the column's text is exactly "1"; a DBNull gives
                    // "" and so false.
                    IsCheckedSua_tien.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1" ? true : false;
                    IsCheckedPx_gia_dd.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1" ? true : false;
                    Ty_Gia_ValueChange.Value = false;
                    IsPxban.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() == "1" ? true : false;
                }
                // In the designer the options are not read and the tab keeps its markup
                // visibility.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
                        tabHDDT.Visibility = System.Windows.Visibility.Visible;
                    else
                        tabHDDT.Visibility = System.Windows.Visibility.Collapsed;
                }
                IsInEInvoice.Value = IsEInvoice;

                Voucher_Lan0.Value = M_LAN.Equals("V");
                TabInfo.SelectedIndex = 0;
                base.SetFocusToolbar();
                FieldCollection fields = GrdCt.FieldLayouts[0].Fields;

                // Stock columns: with M_TON_KHO13 "1" and M_TON_KHO13_2DVT "2", ton13 stays at
                // width 80 and ton13_dvt_hai is hidden; with "3" both show and ton13 gets the unit
                // label. The Any checks keep the field indexer from being used on a missing name.
                if (JalroTra.Sys.Option.M_TON_KHO13 == "0")
                {
                    if (fields.Any(x => x.Name == "ton13"))
                        fields["ton13"].Visibility = Visibility.Collapsed;
                    if (fields.Any(x => x.Name == "ton13_dvt_hai"))
                        fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (!JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (fields.Any(x => x.Name == "ton13_dvt_hai"))
                        fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (JalroTra.Sys.Option.M_TON_KHO13 != "0" && !JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                    if (fields.Any(x => x.Name == "ton13"))
                        fields["ton13"].Width = new FieldLength(80.0);
                if (JalroTra.Sys.Option.M_TON_KHO13 != "0" && JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                    if (fields.Any(x => x.Name == "ton13"))
                        fields["ton13"].Label = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";

                // Option "1" hides GrdLayout11 and zeroes whatever grid row it sits in; any other
                // value hides the button and sl_sp instead.
                if (StartUp.M_PX_CHON_DM_NVL == "1")
                {
                    GrdLayout11.Visibility = Visibility.Collapsed;
                    int row = Grid.GetRow(GrdLayout11);
                    Grid g = GrdLayout11.Parent as Grid;
                    if (g != null) g.RowDefinitions[row].Height = new GridLength(0);
                }
                else
                {
                    btnChonDMNVL.Visibility = Visibility.Collapsed;
                    fields["sl_sp"].Visibility = Visibility.Collapsed;
                }

                LoadGiaPX();

                // The sales-order pick button stays visible only when M_PX_FROM_DHB is "1".
                if (JalroTra.Sys.Var["M_PX_FROM_DHB"].ToString() != "1")
                    btnChondhb.Visibility = Visibility.Collapsed;

                UpdateTonKho("2");

                // Queued at ApplicationIdle so it runs after loading and layout; each pending
                // flag's state is set to 2, and for the price flag the view is reopened and the
                // toolbar language reapplied.
                base.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (App.IS_CAL_FROM_CL_KK == "1") StartupBase.SysObj.SetState("IS_CAL_FROM_CL_KK", 2);
                    if (App.IS_CAL_FROM_CL_GIA == "1")
                    {
                        StartupBase.SysObj.SetState("IS_CAL_FROM_CL_GIA", 2);
                        var value = StartupBase.SysObj.GetOption("M_VIEW_CK").ToString().Trim();
                        V_Xem();
                        base.ChangeLanguage(SmVoucherLib.StartUpTrans.M_LAN, Toolbar);
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                // Any failure above is logged here, leaving the form loaded only up to the failing
                // step.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        public void LoadGiaPX()
        {
            // qs_hddt reads 0 from here until the queued Background work has run.
            qs_hddt = 0;
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, 
                    new System.Action(() => 
            {
                string ma_qs = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
                SqlCommand cmd = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
                cmd.Parameters.AddWithValue("@ma_qs", ma_qs);
                // COUNT(*) returns an int, so the unboxing cast matches the scalar's type.
                qs_hddt = (int)JalroTra.Sql.ExcuteScalar(cmd);
                LoadCtGridField();
            }));
        }
        /// <summary>
        /// Shows or hides the second price and amount columns for the voucher in DefaultView[0].
        /// With M_SD_HDDT "1" and a count of 1, a voucher in base currency hides gia2 and tien2
        /// with a max cell width of 0 and shows gia_nt2 and tien_nt2. A foreign-currency voucher
        /// shows all four and restores the base pair's max width from their field widths. A count
        /// other than 1 hides all four, and with M_SD_HDDT not "1" the columns are left unchanged.
        /// </summary>
        public void LoadCtGridField()
        {
            var fields = this.GrdCt.FieldLayouts[0].Fields;
            string ma_qs = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
            SqlCommand cmd = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
            cmd.Parameters.AddWithValue("@ma_qs", ma_qs);
            qs_hddt = (int)JalroTra.Sql.ExcuteScalar(cmd);
            if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
                if (qs_hddt == 1)
                {
                    // String.Equals(object) is true only when the cell holds an equal string, so a
                    // DBNull ma_nt takes the else branch.
                    if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"]))
                    {
                        fields["gia2"].Visibility = Visibility.Hidden;
                        fields["tien2"].Visibility = Visibility.Hidden;
                        fields["gia2"].Settings.CellMaxWidth = 0;
                        fields["tien2"].Settings.CellMaxWidth = 0;
                    }
                    else
                    {
                        fields["gia2"].Visibility = Visibility.Visible;
                        fields["tien2"].Visibility = Visibility.Visible;
                        fields["gia2"].Settings.CellMaxWidth = fields["gia2"].Width.Value.Value;
                        fields["tien2"].Settings.CellMaxWidth = fields["tien2"].Width.Value.Value;
                    }
                    fields["gia_nt2"].Visibility = Visibility.Visible;
                    fields["tien_nt2"].Visibility = Visibility.Visible;
                }
                else
                {
                    fields["gia2"].Visibility = Visibility.Hidden;
                    fields["tien2"].Visibility = Visibility.Hidden;
                    fields["gia_nt2"].Visibility = Visibility.Hidden;
                    fields["tien_nt2"].Visibility = Visibility.Hidden;
                    fields["gia2"].Settings.CellMaxWidth = 0;
                    fields["tien2"].Settings.CellMaxWidth = 0;
                    fields["gia_nt2"].Settings.CellMaxWidth = 0;
                    fields["tien_nt2"].Settings.CellMaxWidth = 0;
                }
        }
        /// <summary>
        /// Binds the status list, header panels and detail grid to the views of DsTrans;
        /// StartUp.DataFilter changes what those views show, so navigation does not rebind them.
        /// </summary>
        private void LoadData()
        {
            txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
            // With a single status there is nothing to choose, so the list is disabled.
            if (SmVoucherLib.StartUpTrans.tbStatus.DefaultView.Count == 1) txtStatus.IsEnabled = false;
            var value = JalroTra.Sys.Option["M_VIEW_CK"].ToString().Trim();
            // With M_VIEW_CK "1", more than two header rows and no voucher being edited, the
            // detail view is filtered to "1=0" and shows no rows.
            if (value == "1"  && Tables.Count > 0 && TablePh.Rows.Count > 2 && string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.Editing_Stt_Rec)) SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "1=0";
            GrdLayout00.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayout50.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout27.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;
        }
        
        private void V_Sau()
        {
            // At the last row iRow stays put and the same voucher is filtered and refreshed again.
            if (iRow < SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow++;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            LoadGiaPX();
            UpdateTonKho("2");
        }
        private void V_Truoc()
        {
            // Stops at 1, so going back never reaches row 0 when there are several rows; with one
            // row iRow stays 0.
            if (iRow > 1) iRow--;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            LoadGiaPX();
            UpdateTonKho("2");
        }
        private void V_Dau()
        {
            // With more than one header row the first voucher is index 1, otherwise 0.
            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? 1 : 0;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            LoadGiaPX();
            UpdateTonKho("2");
        }
        private void V_Cuoi()
        {
            // With an empty Tables[0] this gives -1.
            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            LoadGiaPX();
            UpdateTonKho("2");
        }
    }
}
