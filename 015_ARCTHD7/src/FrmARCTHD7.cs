/*
 * Sets up a voucher entry form: the constructor wires the Loaded handler, points inherited C_
 * fields at this form's controls, and hides the exchange-rate row when the base currency is VND.
 * When the form loads, it reads template options and fetches shared CodeValueBindingObject flags
 * from FormMain resources. It binds the form's edit-mode and e-invoice properties two-way to two
 * of those flags, filters the transaction DataSet to the chosen header row and hands it to
 * LoadData. It then collapses tax, discount and balance controls according to options. LoadData
 * binds header table 0 to the layout grids, table 1 to GrdCt and table 2 to GrdHd, and sets
 * IsEInvoice from the header's tinh_trang_hddt.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Events;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Themes;
using SmVoucherLib;
using JalroTra;
using System.Windows.Media.Imaging;
using SmErrorLib;
using System.Windows.Threading;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>
        /// Static, so every instance shares it; each Loaded run replaces it with the FormMain
        /// resource.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        /// <summary>
        /// These flags stay null until FrmSocthda_Loaded assigns them from FormMain resources.
        /// </summary>
        CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject IsCanEditHTTT;
        CodeValueBindingObject IsCanEditEldeLor;
        CodeValueBindingObject IsCanEditNgayBK;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Ma_nt1;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject IsCheckedSua_HT_Thue;
        CodeValueBindingObject IsCheckedSua_Thue;
        CodeValueBindingObject Ty_Gia_ValueChange;
        CodeValueBindingObject M_Ngay_lct;
        CodeValueBindingObject M_BP_BH;
        CodeValueBindingObject IsUseCK;
        CodeValueBindingObject IsDiaChiFocusable;
        CodeValueBindingObject IsCheckedSua_tkthue;
        CodeValueBindingObject IsInMauNhieuTS;
        CodeValueBindingObject IsLoaiThue9;
        CodeValueBindingObject CustomerNameFieldEditable;
        CodeValueBindingObject SuaThongtinOngBa;

        /// <summary>
        /// True only when StartUp.M_MUTI_TAX_HDDT is "1", which Loaded sets whenever
        /// stt_mau_temlate is zero or more.
        /// </summary>
        public bool IsInMauNhieuThue
        {
            get
            {
                return StartUp.M_MUTI_TAX_HDDT == "1";
            }
        }

        /// <summary>
        /// Queries the database on every read: any non-null scalar from v_dmloai3 gives false, and
        /// a null result gives true; Loaded uses true to collapse the ma_loai column.
        /// </summary>
        public bool IsNotHiden90
        {
            get
            {
                object r = JalroTra.Sql.ExcuteScalar(new SqlCommand {CommandText = "SELECT 1 FROM dbo.v_dmloai3"});
                if (r != null) return false;
                return true;
            }
        }

        public DataSet DsVitual;

        DataSet dsCheckData;
        int iRow_old = 0;
        private bool txtDiaChiFocusable = true;
        public bool isCopy = true;

        public FrmARCTHD7()
        {
            InitializeComponent();

            img_mst_info.Source = new BitmapImage(new Uri(System.AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));

            this.Loaded += new RoutedEventHandler(FrmSocthda_Loaded);
            // These assignments run in the constructor, so the inherited C_ fields already point
            // at this form's controls when Loaded fires.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;

             // The row holding txtTy_gia_hd gets zero pixel height, so the control stays in the
             // tree but takes no space.
             if (StartUpTrans.M_ma_nt0.Equals("VND")) gridlayout10.RowDefinitions[Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0, GridUnitType.Pixel);
        }


      
        void FrmSocthda_Loaded(object sender, RoutedEventArgs e)
        {
           
            // Any exception in the setup below is logged by ErrorLog.CatchMessage, and the
            // remaining steps are skipped; the MaxLength line after the catch still runs.
            try
            {
                // Convert.ToInt16 turns a null option into 0, and a non-numeric value throws into
                // the catch.
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
                StartUp.M_AR_TT = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_TT"));
                // With several header rows, iRow points at the last one, for example 3 rows give
                // iRow = 2; with exactly one row, iRow keeps its earlier value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                }
                // A negative template number turns multi-tax mode off, while 0 or any positive
                // number turns it on.
                if (stt_mau_temlate < 0)
                {
                    StartUp.M_MUTI_TAX_HDDT = "0";
                }
                else
                {
                    StartUp.M_MUTI_TAX_HDDT = "1";
                }


                // A missing resource makes the cast or the later Value access fail, and the catch
                // ends setup there.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                IsCanEditHTTT = (CodeValueBindingObject)FormMain.FindResource("IsCanEditHTTT");
                IsCanEditEldeLor = (CodeValueBindingObject)FormMain.FindResource("IsCanEditEldeLor");
                IsCanEditNgayBK = (CodeValueBindingObject)FormMain.FindResource("IsCanEditNgayBK");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_BP_BH = (CodeValueBindingObject)FormMain.FindResource("M_BP_BH");
                IsDiaChiFocusable = (CodeValueBindingObject)FormMain.FindResource("IsDiaChiFocusable");
                IsCheckedSua_tkthue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
                IsInMauNhieuTS = (CodeValueBindingObject) FormMain.FindResource("IsInMauNhieuTS");
                IsLoaiThue9 = (CodeValueBindingObject) FormMain.FindResource("IsLoaiThue9");
                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");
                SuaThongtinOngBa.Value = StartUpTrans.M_ong_ba == "1";
               

                IsInMauNhieuTS.Value = StartUp.M_MUTI_TAX_HDDT.Equals("1");

                M_Ngay_lct.Value = StartUp.M_Ngay_lct.Equals("1");
                M_BP_BH.Value = StartUp.M_BP_BH.Equals("1");
                IsUseCK = (CodeValueBindingObject)FormMain.FindResource("IsUseCK");
                // Only M_AR_CK equal to 1 enables the flag; 0, 2 or any other value leaves it
                // false.
                IsUseCK.Value = StartUp.M_AR_CK == 1 ? true : false;

                // Two-way, so changes to the form's IsEditMode property and to the shared
                // IsInEditMode.Value flow in both directions.
                var myIsEditModeBinding = new Binding("Value");
                myIsEditModeBinding.Source = IsInEditMode;
                myIsEditModeBinding.Mode = BindingMode.TwoWay;
                SetBinding(IsEditModeProperty, myIsEditModeBinding);

                var myIsEInvoice = new Binding("Value");
                myIsEInvoice.Source = IsInEInvoice;
                myIsEInvoice.Mode = BindingMode.TwoWay;
                SetBinding(IsEInvoiceProperty, myIsEInvoice);

                //M_CDKH13
                string M_CDKH13 = SysO.GetOption("M_CDKH13").ToString().Trim();
                // Any value other than "1" hides the box and its label; Hidden keeps their layout
                // space, unlike Collapsed.
                if (M_CDKH13 != "1")
                {
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;
                }

                GrdCt.Lan = StartUpTrans.M_LAN;
                GrdHd.Lan = StartUpTrans.M_LAN;

                //Custom language
                M_LAN = StartUpTrans.M_LAN;
                //Free fields
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);

                // LoadData and the lines below index DefaultView[0], so they run only when the
                // header table has rows.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Filters by the stt_rec of row iRow before LoadData binds the views.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);
                    // DefaultView[0] is the first row left visible after the filter, and its ma_nt
                    // decides which grid fields show.
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;

                    // True only when the trimmed M_LAN is "V".
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V") ? true : false;
                }
                TabInfo.SelectedIndex = 0;

                ExSetFocusToolBar();

                GrdCt.FieldLayouts[0].Settings.RecordSelectorExtent = 350;

                if (IsNotHiden90)
                    GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;
                

                #region[Thuế GTGT suất và Tài khoản thuế đối ứng thuế suất khác 0%]
                // In multi-tax mode, the tax code and rate rows get zero height. The tax account
                // grid is moved to column 1 spanning three columns, and the columns holding
                // txtTk_thue_co and tbl01 are given zero width.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    txtMa_thue30.Visibility = Visibility.Collapsed;
                    txtThue_suat.Visibility = Visibility.Collapsed;
                    var grdThue = txtThue_suat.Parent as Grid;
                    var row = Grid.GetRow(txtMa_thue);
                    grdThue.RowDefinitions[row].Height = new GridLength(0);
                    row = Grid.GetRow(txtThue_suat);
                    grdThue.RowDefinitions[row].Height = new GridLength(0);

                    //Tk đối ứng
                    tbl01.Visibility = Visibility.Collapsed;
                    txtTk_thue_co.Visibility = Visibility.Collapsed;

                    var grdTkThue = txtTk_thue_co.Parent as Grid;
                    var col = Grid.GetColumn(grdTkThue);
                    Grid.SetColumn(grdTkThue, 1);
                    Grid.SetColumnSpan(grdTkThue, 3);
                    col = Grid.GetColumn(txtTk_thue_co);
                    grdTkThue.ColumnDefinitions[col].Width = new GridLength(0);
                    col = Grid.GetColumn(tbl01);
                    grdTkThue.ColumnDefinitions[col].Width = new GridLength(0);

                    // Background priority runs after queued higher-priority work such as data
                    // binding, so the shorter label text is set after that work.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (StartUpTrans.M_LAN == "V")
                            tblTk_thue.Text = "Tk đ.ứ thuế";
                        else
                            tblTk_thue.Text = "Tax ref. acct.";
                    }), DispatcherPriority.Background);
                    
                }
                #endregion

                // Calls the handler directly with null sender and args to apply its logic once at
                // load, so the handler must tolerate nulls.
                txtHan_ck_PreviewLostFocus(null, null);

                SetLabelTyGiaHD();

                #region [Lỗi trắng giao diện khi sử dụng cặp hóa đơn là cộng trừ mà không sử dụng chiết khấu]
                // Without discount, row 4 is fixed at 114 pixels, and every field in either grid
                // whose name appears in FieldCk is collapsed.
                if (StartUp.M_AR_CK == 0)
                {
                    GrdLayout00.RowDefinitions[4].Height = new GridLength(114);
                    foreach (Field f in GrdCt.FieldLayouts[0].Fields)
                    {
                        if (FieldCk.Any(t => t == f.Name))
                            f.Visibility = Visibility.Collapsed;
                    }

                    foreach (Field f in GrdHd.FieldLayouts[0].Fields)
                    {
                        if (FieldCk.Any(t => t == f.Name))
                            f.Visibility = Visibility.Collapsed;
                    }
                }
                #endregion

                // Takes the value LoadData derived from tinh_trang_hddt; with no header rows,
                // IsEInvoice keeps whatever it held before.
                IsInEInvoice.Value = IsEInvoice;

                handleFreeFieldVisibility();

                // The || short-circuits: when the view count is 0 the expression is already true,
                // so DefaultView[0] is never read on an empty view.
                CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0 || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            //Them kho ghi chú voucher
            txtghi_chu_hddt.MaxLength = 512;
        }

        /// <summary>
        /// Expects at least one row in the header view, because it reads DefaultView[0] directly.
        /// </summary>
        void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayoutKhac.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdHd.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;

            // Only "0" marks the voucher as not an e-invoice; a blank or any other value sets
            // IsEInvoice to true.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                IsEInvoice = false;
            else IsEInvoice = true;

            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;

            // With a single status option there is nothing to choose, so the combo is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                txtStatus.IsEnabled = false;
            }

            // Each call adds another handler to ViewableRecords.CollectionChanged.
            GrdCt.ViewableRecords.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(NotifyCollectionChanged);
        }
    }
}
