using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LordeVik;
using System.ComponentModel;
using SmVoucherLib;
using static JalroTra.Sys;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using System.Linq;

namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Static, so every instance shares it and it keeps its value between openings of the form.
        /// It indexes DsTrans.Tables[0].Rows. With two or more rows, navigation never goes below 1.
        /// For example, with 5 rows: load starts at 4, V_Previous stops at 1, and V_Top jumps to 1.
        /// </summary>
        public static int iRow;
        private int iOldRow = 0;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt1;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject Sd2Dvt;
        private CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject IsInEInvoice;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsSua_tk_no;
        private CodeValueBindingObject IsCheckedSua_gia;
        private CodeValueBindingObject Ty_Gia_ValueChange;
        private DataSet dsCheckData;
        SmVoucherLib.CodeChecker dsdm = new SmVoucherLib.CodeChecker();
        private string so_ct_loc_pn = string.Empty;

#if PASTED_GENERATED_CODE // pasted code generated from FrmINSOCTPXE.xaml; the markup compiler generates it again
        internal FrmINSOCTPXE FormMain;
        internal JalroTra.GridLayout GrdLayout00;
        internal JalroTra.GridLayout GridLayoutInfo;
        internal JalroTra.GridLayout gridInfo;
        internal System.Windows.Controls.GroupBox gbInfo;
        internal JalroTra.GridLayout GrdLayout10;
        internal System.Windows.Controls.TextBlock tblma_gd;
        internal JalroTra.AutoCompleteTextBox txtma_gd;
        internal System.Windows.Controls.TextBlock txtten_gd;
        internal System.Windows.Controls.TextBlock tblma_kho_x;
        internal JalroTra.AutoCompleteTextBox txtMa_kho_x;
        internal System.Windows.Controls.TextBlock txtTen_kho;
        internal System.Windows.Controls.TextBlock tblma_kho_n;
        internal JalroTra.AutoCompleteTextBox txtMa_kho_n;
        internal System.Windows.Controls.TextBlock txtTen_kho_N;
        internal System.Windows.Controls.TextBlock tblong_ba;
        internal System.Windows.Controls.TextBox txtOng_ba;
        internal System.Windows.Controls.TextBlock tbldien_giai;
        internal System.Windows.Controls.TextBox txtDien_giai;
        internal System.Windows.Controls.GroupBox gbPNDC;
        internal JalroTra.GridLayout GrdLayout_pndc;
        internal System.Windows.Controls.TextBlock tblma_qs_pn;
        internal JalroTra.AutoCompleteTextBox txtMa_qs_pn;
        internal System.Windows.Controls.TextBlock tblso_ct_pn;
        internal System.Windows.Controls.TextBox txtSo_ct_pn;
        internal System.Windows.Controls.GroupBox gbVoucher;
        internal JalroTra.GridLayout GrdVoucher;
        internal System.Windows.Controls.TextBlock tblngay_ct;
        internal JalroTra.DateTextBox txtNgay_ct;
        internal System.Windows.Controls.TextBlock tblngay_lct;
        internal JalroTra.DateTextBox txtngay_lct;
        internal System.Windows.Controls.TextBlock tblma_qs;
        internal JalroTra.AutoCompleteTextBox txtMa_qs;
        internal System.Windows.Controls.TextBlock tblso_ct;
        internal System.Windows.Controls.TextBox txtSo_ct;
        internal JalroTra.GridLayout GrNT;
        internal System.Windows.Controls.TextBlock tblTy_gia;
        internal JalroTra.AutoCompleteTextBox txtma_nt;
        internal JalroTra.ExRateTextBox txtTy_gia;
        internal JalroTra.GridLayout GrStatus;
        internal System.Windows.Controls.TextBlock tblstatus;
        internal Infragistics.Windows.Editors.XamComboEditor txtStatus;
        internal JalroTra.NumericTextBox txtsl_in;
        internal JalroTra.GridLayout GrdLayout15;
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        internal Infragistics.Windows.Controls.TabItemEx tabItemHT;
        internal JalroTra.GridLayout GrdLayoutCT;
        internal JalroTra.DragDropBasicGridView DragDropGrid;
        internal System.Windows.Controls.Grid XamDataGridLayout;
        internal JalroTra.DataGridView GrdCt;
        internal Infragistics.Windows.Controls.TabItemEx tabPHInfo;
        internal JalroTra.GridLayout gridlayout40;
        internal System.Windows.Controls.TextBlock tblso_lenhdd;
        internal System.Windows.Controls.TextBox txtso_lenhdd;
        internal System.Windows.Controls.TextBlock tblngay_lenhdd;
        internal JalroTra.DateTextBox txtngay_lenhdd;
        internal System.Windows.Controls.TextBlock tblcua_lenhdd;
        internal System.Windows.Controls.TextBox txtcua_lenhdd;
        internal System.Windows.Controls.TextBlock tblviec_lenhdd;
        internal System.Windows.Controls.TextBox txtviec_lenhdd;
        internal System.Windows.Controls.TextBlock tblmst_lenhdd;
        internal System.Windows.Controls.TextBox txtmst_lenhdd;
        internal System.Windows.Controls.TextBlock tblnvc_lenhdd;
        internal System.Windows.Controls.TextBox txtnvc_lenhdd;
        internal System.Windows.Controls.TextBlock tblhd_lenhdd;
        internal System.Windows.Controls.TextBox txthd_lenhdd;
        internal System.Windows.Controls.TextBlock tblphuong_tien_lenhdd;
        internal System.Windows.Controls.TextBox txtphuong_tien_lenhdd;
        internal System.Windows.Controls.TextBlock tblhd_tenkhoxuat;
        internal System.Windows.Controls.TextBox txthd_tenkhoxuat;
        internal System.Windows.Controls.TextBlock tblhd_tenkhonhap;
        internal System.Windows.Controls.TextBox txthd_tenkhonhap;
        internal Infragistics.Windows.Controls.TabItemEx tabPHInfoTT68;
        internal JalroTra.GridLayout gridlayout40TT68;
        internal System.Windows.Controls.TextBlock tblten_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBox txtten_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBlock tblmst_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBox txtmst_nguoi_xuat_hang;
        internal System.Windows.Controls.TextBlock tblso_lenhddTT68;
        internal System.Windows.Controls.TextBox txtso_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblngay_lenhddTT68;
        internal JalroTra.DateTextBox txtngay_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblcua_lenhddTT68;
        internal System.Windows.Controls.TextBox txtcua_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblviec_lenhddTT68;
        internal System.Windows.Controls.TextBox txtviec_lenhddTT68;
        internal System.Windows.Controls.TextBlock tbldia_chi_kho_xuatTT68;
        internal System.Windows.Controls.TextBox txtdia_chi_kho_xuatTT68;
        internal System.Windows.Controls.TextBlock tblnvc_lenhddTT68;
        internal System.Windows.Controls.TextBox txtnvc_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblphuong_tien_lenhddTT68;
        internal System.Windows.Controls.TextBox txtphuong_tien_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblhd_lenhddTT68;
        internal System.Windows.Controls.TextBox txthd_lenhddTT68;
        internal System.Windows.Controls.TextBlock tblten_nguoi_nhan_hangTT68;
        internal System.Windows.Controls.TextBox txttblten_nguoi_nhan_hangTT68;
        internal System.Windows.Controls.TextBlock tbldia_chi_kho_nhapTT68;
        internal System.Windows.Controls.TextBox txtdia_chi_kho_nhapTT68;
        internal System.Windows.Controls.TextBlock tblmst_nguoi_xuat_hangTT8;
        internal System.Windows.Controls.TextBox txttblmst_nguoi_xuat_hangTT8;
        internal Infragistics.Windows.Controls.TabItemEx tabHDDT;
        internal JalroTra.GridLayout gridlayoutHDDT;
        internal JalroTra.GridLayout gridlayoutHDDT10;
        internal System.Windows.Controls.TextBlock tblsd_hddt_yn;
        internal JalroTra.MaskedTextBox txtsd_hddt_yn;
        internal System.Windows.Controls.TextBlock tblsd_hd_des;
        internal System.Windows.Controls.Button btnPhatHanh;
        internal System.Windows.Controls.Button btnHuyHDDT;
        internal System.Windows.Controls.TextBlock tblmau_hddt;
        internal System.Windows.Controls.TextBox txtmau_hddt;
        internal System.Windows.Controls.TextBlock tblso_seri_hddt;
        internal System.Windows.Controls.TextBox txtky_hieu;
        internal System.Windows.Controls.TextBlock tblso_ct_hddt;
        internal System.Windows.Controls.TextBox txtso_ct_hddt;
        internal System.Windows.Controls.TextBlock tblstatus_hddt;
        internal JalroTra.MaskedTextBox txtstatus;
        internal System.Windows.Controls.TextBlock tblstatus_des;
        internal System.Windows.Controls.TextBlock tblty_gia_hd;
        internal JalroTra.ExRateTextBox txtTy_gia_hd;
        internal System.Windows.Controls.TextBox txtTy_gia_hd1;
        internal Infragistics.Windows.Controls.TabItemEx tabItemNote;
        internal JalroTra.GridLayout gridlayout50;
        internal System.Windows.Controls.TextBlock tblGhi_chu;
        internal System.Windows.Controls.TextBox txtghi_chu;
        internal System.Windows.Controls.Button btnDinhkem;
        internal System.Windows.Controls.StackPanel GrdIsChecked;
        internal System.Windows.Controls.CheckBox ChkSuaGia;
        internal System.Windows.Controls.TextBlock textBlock2;
        internal System.Windows.Controls.Button BtnChonPn;
#endif

        #region ==========  CONTRUCTOR  ==========
        public DataSet DsVitual;
        /// <summary>
        /// Set to 1 only when the current voucher's series is flagged is_hddt in dmqs. Any other
        /// count hides all four e-invoice price columns.
        /// </summary>
        public int qs_hddt = 0;
        public FrmINSOCTPXE()
        {
            InitializeComponent();
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtma_nt;
            // Row 5 of the e-invoice layout is collapsed to zero height when the base currency is
            // VND. The index must follow the row order declared for gridlayoutHDDT10.
            if (StartupBase.M_MA_NT0.Equals("VND")) gridlayoutHDDT10.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
        }
        #endregion  ==========  CONTRUCTOR  ==========
        #region ==========  START UP  ==========

        private void FrmINSOCTPXE_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;
                // With one row or none, iRow is reset to 0 so that no value held over from an
                // earlier opening is used.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else
                    iRow = 0;
                IsInEditMode = FormMain.FindResource("IsInEditMode") as CodeValueBindingObject;
                IsInEInvoice = FormMain.FindResource("IsInEInvoice") as CodeValueBindingObject;
                Voucher_Ma_nt0 = FormMain.FindResource("Voucher_Ma_nt0") as CodeValueBindingObject;
                Voucher_Ma_nt1 = FormMain.FindResource("Voucher_Ma_nt1") as CodeValueBindingObject;
                Voucher_Lan0 = FormMain.FindResource("Voucher_Lan0") as CodeValueBindingObject;
                IsCheckedSua_tien = FormMain.FindResource("IsCheckedSua_tien") as CodeValueBindingObject;
                IsSua_tk_no = FormMain.FindResource("IsSua_tk_no") as CodeValueBindingObject;
                IsCheckedSua_gia = FormMain.FindResource("IsCheckedSua_gia") as CodeValueBindingObject;
                Ty_Gia_ValueChange = FormMain.FindResource("Ty_Gia_ValueChange") as CodeValueBindingObject;
                Sd2Dvt = FormMain.FindResource("sd2dvt") as CodeValueBindingObject;
                SetBinding(IsEditModeProperty, new Binding("Value") { Source = IsInEditMode, Mode = BindingMode.OneWay });
                SetBinding(IsEInvoiceProperty, new Binding("Value") { Source = IsInEInvoice, Mode = BindingMode.TwoWay });
                Sd2Dvt.Text = Option.M_2DVT_CK;
                // Text keeps the raw option; Value is true only for "1".
                Sd2Dvt.Value = Option.M_2DVT_CK == "1";
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // DataFilter must run before any DefaultView[0] read, because after filtering,
                    // index 0 is the voucher at iRow.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    // Any non-blank tk_dl turns the flag on; "1" is the only value that sets the
                    // other two flags.
                    IsSua_tk_no.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_dl"].ToString().Trim() != "";
                    IsCheckedSua_gia.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = true;
                }
                // Option "2" removes the receipt block. The info group then spans both rows to
                // fill the space, and tab stops are cleared so focus skips the hidden boxes. For
                // any other value, the receipt series is required.
                if (StartUp.M_CT_PN_DC.Equals("2"))
                {
                    gbPNDC.Visibility = System.Windows.Visibility.Collapsed;
                    txtMa_qs_pn.IsTabStop = txtSo_ct_pn.IsTabStop = false;
                    Grid.SetRowSpan(gbInfo, 2);
                }
                else txtMa_qs_pn.AllowEmty = false;

                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    if (StartUp.M_SD_HDDT.Equals("1"))
                        tabHDDT.Visibility = Visibility.Visible;
                    else tabHDDT.Visibility = Visibility.Collapsed;
                }

                // Queued at Background priority so it runs after the current loading work.
                // Numbering depends on the e-invoice tab: with it, Note is 4; without it, Note is
                // 3. The leading underscore marks the access key.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (StartUp.M_SD_HDDT.Equals("1"))
                    {
                        tabHDDT.Header = StartUpTrans.M_LAN.Equals("V") ? "_3. Px điện tử" : "_3. Electronic issue";
                        tabItemNote.Header = StartUpTrans.M_LAN.Equals("V") ? "_4. Ghi chú" : "_4. Note";
                    }
                    else
                    {
                        tabHDDT.Header = StartUpTrans.M_LAN.Equals("V") ? "_2. Px điện tử" : "_2. Electronic issue";
                        tabItemNote.Header = StartUpTrans.M_LAN.Equals("V") ? "_3. Ghi chú" : "_3. Note";
                    }
                }));

                tabPHInfo.Visibility = Visibility.Visible;
                IsInEInvoice.Value = IsEInvoice;
                Voucher_Lan0.Value = M_LAN.Equals("V");
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                TabInfo.SelectedIndex = 0;
                SetFocusToolbar();
                // The Any() checks tolerate layouts where a stock column is absent; the indexer
                // alone would throw.
                if (Option.M_TON_KHO13 == "0")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (!Option.M_TON_KHO13_2DVT.Equals("3")) {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                // With a single stock column shown, it gets a fixed width of 80.
                if (Option.M_TON_KHO13 != "0")
                    if (!Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Width = new Infragistics.Windows.DataPresenter.FieldLength(80);
                // With both stock columns shown, the first is relabelled to say it is in the stock
                // unit.
                if (Option.M_TON_KHO13 != "0")
                    if (Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";
                LoadGiaPX();
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            try
            {
                // Reading a column of a deleted row throws, so the refresh is skipped. Any
                // exception here, including an empty view, is swallowed.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.RowState == DataRowState.Deleted)
                    return;

                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            catch (Exception)
            {
            }
        }

        #endregion  ==========  START UP  ==========
        #region ==========  METHOD  ==========

        public void LoadGiaPX()
        {
            // Cleared before the queued query so that, until it runs, the voucher counts as not an
            // e-invoice series.
            qs_hddt = 0;
            // Deferred to Background priority so the query and column layout run after the
            // caller's filter and bindings have been applied.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                string ma_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
                // Parameterised so the series code is never spliced into the SQL text.
                SqlCommand sqlQuery = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
                sqlQuery.Parameters.AddWithValue("@ma_qs", ma_qs);
                qs_hddt = (int)JalroTra.Sql.ExcuteScalar(sqlQuery);
                LoadCtGridField();
            }));
        }

        /// <summary>
        /// Does nothing unless the e-invoice option M_SD_HDDT is "1"; otherwise column visibility
        /// is left as it was. It re-queries qs_hddt itself, so it can be called without LoadGiaPX.
        /// </summary>
        public void LoadCtGridField()
        {
            string ma_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
            SqlCommand sqlQuery = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
            sqlQuery.Parameters.AddWithValue("@ma_qs", ma_qs);
            qs_hddt = (int)JalroTra.Sql.ExcuteScalar(sqlQuery);
            if (StartUp.M_SD_HDDT.Equals("1"))
            {
                // The count is exactly 1 only for one flagged series row. A count of 0, or of more
                // than 1, takes the hide branch.
                if (qs_hddt == 1)
                {
                    // string.Equals(object) is true only when the ma_nt cell holds a string with
                    // the same characters. Trailing spaces or a null cell count as foreign
                    // currency.
                    if (StartupBase.M_MA_NT0.Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"]))
                    {
                        // Hidden still reserves layout space, so CellMaxWidth is also set to 0 to
                        // shrink the column.
                        GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;

                        GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                    }
                    else
                    {
                        GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;

                        // Restores the width removed by the hide branch. This requires gia2 and
                        // tien2 to have an explicit Width; Width.Value.Value throws when it is
                        // unset.
                        GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                    }
                    // The _nt2 pair is shown for every flagged series, whatever the currency.
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Visible;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Hidden;

                    GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Settings.CellMaxWidth = 0;
                }
            }
        }

        /// <summary>
        /// Hàm load và new dữ liệu
        /// </summary>
        private void LoadData()
        {

            // With M_VIEW_CK "1", more than two header rows and no voucher being edited, the
            // filter "1=0" hides every detail row.
            if (Option["M_VIEW_CK"].ToString().Trim() == "1")
                if (Tables.Count > 0 && TablePh.Rows.Count > 2 && string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec))
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "1=0";

            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView; //DataSource master gird
            gridlayout40.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            // Header panels and the detail grid bind to the DefaultViews, so later DataFilter
            // calls refresh them without rebinding.
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView; //DataSource detailgird
        }
        /// <summary>
        /// Chuyển đến bản ghi tiếp
        /// </summary>
        private void V_Next()
        {
            // At the last row, iRow stays put; the same voucher is re-filtered and refreshed.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
                iRow = iRow + 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            // Value comes from the currency box and Text from the filtered row. The box must
            // already reflect the new voucher for the two to agree.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Re-run on every move because the series, and so the e-invoice columns, can differ
            // per voucher.
            LoadGiaPX();
            UpdateTonKho("2");
        }
        /// <summary>
        /// Chuyển đến bản ghi trước đó
        /// </summary>
        private void V_Previous()
        {
            // Stops at 1, so row 0 is never reached by stepping back.
            if (iRow > 1)
                iRow = iRow - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            UpdateTonKho("2");
        }
        /// <summary>
        /// Chuyển đến bản ghi đầu tiên
        /// </summary>
        private void V_Top()
        {
            // Index 1 is treated as the first voucher whenever there are at least two rows. With
            // one row it is 0; with no rows, Rows[0] throws.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            UpdateTonKho("2");
        }
        #endregion  ==========  METHOD  ==========

    }
}
