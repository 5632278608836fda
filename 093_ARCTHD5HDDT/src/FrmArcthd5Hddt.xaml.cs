/*
 * Runs a WPF voucher-entry form: it builds the SQL-style filter for the txtMa_qs_ndvf lookup,
 * adjusts layout from system options, and loads the current voucher when the form appears. The
 * constructor sets layout and registers FrmSocthda_Loaded and the navigation handlers. That Loaded
 * handler reads the shared CodeValueBindingObject resources from FormMain, binds the edit and
 * e-invoice dependency properties two-way to them, sets control visibility from options, and loads
 * the selected row of StartUpTrans.DsTrans. State is shared through static members of StartUp and
 * StartUpTrans and the FormMain resources, so these must be filled before Loaded fires.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using LordeVik;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media.Imaging;

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : FormTrans
    {
        /// <summary>
        /// Dependency-property wrapper. The setter of FilterNgayQnPn is what writes this value.
        /// </summary>
        public string StrFilterQsPn
        {
            get { return (string)GetValue(StrFilterQsPnProperty); }
            set { SetValue(StrFilterQsPnProperty, value); }
        }

        /// <summary>
        /// Rebuilds txtMa_qs_ndvf.Filter from fixed conditions (ma_cts containing HD5, status 1,
        /// is_hddt 0) ANDed with the current StrFilterQsPn in parentheses. It does nothing when d
        /// is not this form type.
        /// </summary>
        private static void StrFilterQsPnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrmArcthd5Hddt obj = d as FrmArcthd5Hddt;
            if (obj != null)
                obj.txtMa_qs_ndvf.Filter = "ma_cts like '%HD5%' and status = 1 and is_hddt = 0 AND (" + obj.StrFilterQsPn + ")";
        }

        private string _filterNgayQsPn;

        /// <summary>
        /// Setting this stores the extra condition and rebuilds StrFilterQsPn. A row passes when
        /// the current user is listed in dmuserqs for its ma_qs, or when no user is listed for it.
        /// A non-empty value is appended after " AND ", so "x" gives "((EXISTS ...) OR NOT
        /// EXISTS(...)) AND x". An empty or null value adds nothing.
        /// </summary>
        private string FilterNgayQnPn
        {
            get { return _filterNgayQsPn; }
            set
            {
                _filterNgayQsPn = value;
                StrFilterQsPn = "((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = " +
                                Sys.User.M_User_Id + ")) OR " +
                                "NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = ma_qs))" +
                                (string.IsNullOrEmpty(_filterNgayQsPn) ? "" : " AND ") + _filterNgayQsPn;
            }
        }

        /// <summary>
        /// Queries the database on every read. It returns false when the scalar query on v_dmloai3
        /// yields a non-null value and true otherwise. Loaded uses true to hide the ma_loai column.
        /// </summary>
        public bool IsNotHiden90
        {
            get
            {
                object objExists =
                    JalroTra.Sql.ExcuteScalar(new SqlCommand { CommandText = @"SELECT 1 FROM dbo.v_dmloai3" });

                if (objExists != null) return false;
                else
                    return true;
            }
        }

        private int iRow_old = 0;
        public System.Data.DataSet DsVitual;
        private System.Data.DataSet dsCheckData;

        /// <summary>
        /// Static, so it is shared by all instances of the form. It is assigned in Loaded from the
        /// FormMain resource of the same name.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0, Voucher_Lan0, IsCheckedSua_tien, IsCheckedSua_HT_Thue, Ty_Gia_ValueChange, M_Ngay_lct, M_BP_BH, IsUseCK;
        public static DataTable dtRegInfo;
        private bool sua_ma_kh = false;
        CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject IsCanEditHTTT;
        CodeValueBindingObject Voucher_Ma_nt1;
        private bool txtDiaChiFocusable = true;
        CodeValueBindingObject CustomerNameFieldEditable;

        CodeValueBindingObject SuaThongtinOngBa;

        public string ma_so_thue_dmkh = string.Empty;
        private FrmArcthd5HddtCopy _formcopy = null;
        private DataTable tbltt = null;

        public FrmArcthd5Hddt()
        {
            InitializeComponent();
            // The image path is built from the application base directory, not from the current
            // working directory.
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            this.Loaded += new RoutedEventHandler(FrmSocthda_Loaded);
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
            // With VND as base currency, the exchange-rate row gets zero height and is hidden.
            if (StartupBase.M_MA_NT0.Equals("VND"))
                gridlayoutHDDT10.RowDefinitions[Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0);
            // Languages other than "V" get wider column widths for this layout.
            if (StartUpTrans.M_LAN != "V")
                GrdLayout27.SetValue(GridLayout.ColumnWidthsProperty, "70,100,12,80,100,12,70,100,12,75,43,140,*");
            // When the product code is FK, or content in row index 18 of StartUp.dtRegInfo is FK,
            // the allocation button and its label are collapsed. A non-null dtRegInfo must then
            // have at least 19 rows.
            if (StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FK") ||
                (StartUp.dtRegInfo != null && StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
            {
                btnPhanbo.Visibility = Visibility.Collapsed;
                lblSo_ct_tt.Visibility = Visibility.Collapsed;
            }
            handleFreeFieldVisibility();
            // Each of the four navigation commands reruns SetKHThueValue after moving to another
            // record.
            Cm_Truoc += new Execute(SetKHThueValue);
            Cm_Sau += new Execute(SetKHThueValue);
            Cm_Dau += new Execute(SetKHThueValue);
            Cm_Cuoi += new Execute(SetKHThueValue);
        }

        /// <summary>
        /// For each of the six free-field options whose DmctInfo value is not "1", it collapses the
        /// text box, zeroes its grid row and counts 25 units. The enclosing grid's row is then
        /// shrunk by the total unless it is star-sized. For example, two hidden fields take 50 off
        /// a fixed row height.
        /// </summary>
        private void handleFreeFieldVisibility()
        {
            Grid grid = txtgc_td4.Parent as Grid;
            if (grid == null) return;
            Dictionary<string, string> freeFields = new Dictionary<string, string>
            {
                { "m_gc_td4", "txtgc_td4" },
                { "m_gc_td5", "txtgc_td5" },
                { "m_gc_td6", "txtgc_td6" },
                { "m_gc_td7", "txtgc_td7" },
                { "m_gc_td8", "txtgc_td8" },
                { "m_gc_td9", "txtgc_td9" }
            };
            int hiddenHeight = 0;
            foreach (KeyValuePair<string, string> item in freeFields)
            {
                if (StartUpTrans.DmctInfo[item.Key].ToString().Trim() != "1")
                {
                    UIElement element = FindName(item.Value) as UIElement;
                    grid.RowDefinitions[Grid.GetRow(element)].Height = new GridLength(0);
                    element.Visibility = Visibility.Collapsed;
                    hiddenHeight += 25;
                }
            }
            Grid parentGrid = grid.Parent as Grid;
            if (parentGrid == null) return;
            if (parentGrid.RowDefinitions.Count != 0 && !parentGrid.RowDefinitions[Grid.GetRow(grid)].Height.IsStar)
                parentGrid.RowDefinitions[Grid.GetRow(grid)].Height = new GridLength(parentGrid.RowDefinitions[Grid.GetRow(grid)].Height.Value - hiddenHeight);
        }

        #region Form's Event
        /// <summary>
        /// Setup runs here rather than in the constructor because it depends on FormMain resources
        /// and the loaded dataset.
        /// </summary>
        private void FrmSocthda_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The option key is the template number, so each template can enable discount use
                // separately.
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));

                // With more than one voucher loaded, iRow moves to the last row. With one row it
                // is left unchanged.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                //
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_BP_BH = (CodeValueBindingObject)FormMain.FindResource("M_BP_BH");
                IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                IsCanEditHTTT = (CodeValueBindingObject)FormMain.FindResource("IsCanEditHTTT");

                Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");

                // The shared flags are set from StartUp/StartUpTrans option strings, where only
                // "1" counts as on.
                SuaThongtinOngBa.Value = (StartUpTrans.M_ong_ba == "1");

                M_Ngay_lct.Value = StartUp.M_Ngay_lct.Equals("1");
                M_BP_BH.Value = StartUp.M_BP_BH.Equals("1");

                //USE CK
                IsUseCK = (CodeValueBindingObject)FormMain.FindResource(("IsUseCK"));
                IsUseCK.Value = StartUp.M_AR_CK == 1 ? true : false;

                // The binding is TwoWay, so changes to IsEditModeProperty on the form are written
                // back to the shared IsInEditMode resource, and the reverse.
                Binding binding = new Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.TwoWay;
                SetBinding(IsEditModeProperty, binding);

                Binding bindingIsEInvoice = new Binding("Value");
                bindingIsEInvoice.Source = IsInEInvoice;
                bindingIsEInvoice.Mode = BindingMode.TwoWay;
                SetBinding(IsEInvoiceProperty, bindingIsEInvoice);

                // The customer balance fields stay hidden unless option M_CDKH13 is "1".
                string sm_cdkh13 = SysO.GetOption("M_CDKH13").ToString().Trim();
                if (sm_cdkh13 != "1")
                {
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;
                }
                // The processing and note fields stay editable only for e-invoice provider "4".
                if (!StartUp.NCC_DV_HDDT.Equals("4"))
                {
                    txtxuly.IsEnabled = false;
                    txtghi_chu_hddt.IsEnabled = false;
                }

                // When the e-invoice tab is hidden, the note tab is renamed so the visible tabs
                // stay numbered in order.
                if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1")) tabHDDT.Visibility = Visibility.Visible;
                else
                {
                    tabHDDT.Visibility = Visibility.Collapsed;
                    tabItemNote.Header = "_2. Khác";
                    if (StartUpTrans.M_LAN != "V") tabItemNote.Header = "_2. Different";
                }

                GrdCt.Lan = StartUpTrans.M_LAN;
                M_LAN = StartUpTrans.M_LAN;
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                // Loading runs only when vouchers exist. DataFilter is called with the selected
                // stt_rec before LoadData, and ListChanged is then watched on the header view.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += new System.ComponentModel.ListChangedEventHandler(DefaultView_ListChanged);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // sua_tien of "1" on the first filtered header row turns on manual amount
                    // editing.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1" ? true : false;
                    Ty_Gia_ValueChange.Value = false;
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                }

                TabInfo.SelectedIndex = 0;
                ExSetFocusToolBar();

                // Any change to the grid's viewable records reruns handleFieldsByGoodsTypeTT70.
                GrdCt.ViewableRecords.CollectionChanged += NotifyCollectionChanged;
                if (IsNotHiden90)
                    GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;

                string sm_dc_thue_ck = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // The goods-group row is kept only when M_DC_THUE_CK is "2" or "3".
                if (sm_dc_thue_ck != "2" && sm_dc_thue_ck != "3")
                {
                    lbNhom_hh.Visibility = Visibility.Collapsed;
                    txtNhom_hh.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtNhom_hh)].Height = new GridLength(0);
                }
                string smMauThueCk = StartupBase.SysObj.GetOption("M_MAU_THUE_CK").ToString();
                // Unless M_MAU_THUE_CK is "1", the template and serial fields are collapsed and
                // their rows zeroed.
                if (smMauThueCk != "1")
                {
                    tblkh_mau_hd.Visibility = Visibility.Collapsed;
                    txtkh_mau_hd.Visibility = Visibility.Collapsed;
                    txtSo_seri0.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtkh_mau_hd)].Height = new GridLength(0);
                    gridlayout50.RowDefinitions[Grid.GetRow(txtSo_seri0)].Height = new GridLength(0);
                }
                // Copies the form's IsEInvoice into the shared resource before LoadButtonPhatHanh
                // runs.
                IsInEInvoice.Value = IsEInvoice;
                LoadButtonPhatHanh();

                // The customer name is editable when M_ong_ba is "1", when no header row is
                // visible, or when doi_tac_dmkh is blank. The count check comes before the index,
                // so an empty view never reaches DefaultView[0].
                CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1") ||
                    StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0 ||
                    string.IsNullOrEmpty(
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()
                        );

                // Drill-down type "1" hides the payment-document label.
                if (BrowseHelper.DrillDownType == "1")
                    lblSo_ct_tt.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // Any failure is passed to ErrorLog.CatchMessage, and the steps after the failing
                // line are skipped.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// The event arguments are ignored. Every add, remove or reset of viewable records triggers
        /// the same refresh.
        /// </summary>
        private void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            handleFieldsByGoodsTypeTT70();
        }
    }
}
