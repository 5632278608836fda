/*
 * Code-behind for a voucher entry form built on FormTrans. The constructor hands key input
 * controls to the base class. The Loaded handler reads options, binds shared resource flags from
 * FormMain, loads the current voucher and hides fields the options turn off. Two handlers stay
 * subscribed after loading: one on the header view's ListChanged and one on the detail grid's
 * viewable records, which re-evaluates detail columns from the goods-type codes. Exceptions in
 * loading are logged, and the steps after the try block still run.
 */
using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data.SqlClient;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using JalroTra;
using SmErrorLib;
using SmVoucherLib;
using SmReport;
using Infragistics.Windows.DataPresenter;

namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for FormMain.xaml
    /// </summary>
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// Static, so every instance of this form shares it. The Loaded handler fills it from
        /// FormMain and binds it two-way to the base IsEditMode property.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject IsCanEditHTTT;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Ma_nt1;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject IsCheckedSua_HT_Thue;
        CodeValueBindingObject IsCheckedSua_Thue;
        CodeValueBindingObject Ty_Gia_ValueChange;
        CodeValueBindingObject M_Ngay_lct;
        CodeValueBindingObject M_BP_BH;
        CodeValueBindingObject Sd2Dvt;
        CodeValueBindingObject CustomerNameFieldEditable;
        CodeValueBindingObject SuaThongtinOngBa;

        public DataSet DsVitual;
        DataSet dsCheckData;
        public static string hinhthuc_tt;
        /// <summary>
        /// Runs a query against v_dmloai3 on every read, so each access is a database round trip.
        /// </summary>
        public bool IsNotHiden90 // mới 2017-08-04 check có bản ghi trong v_dmloai3
        {
            get
            {
                object result = Sql.ExcuteScalar(new SqlCommand
                {
                    CommandText = @"SELECT 1 FROM dbo.v_dmloai3"
                });

                // A non-null scalar means the query found a row, which makes the property false; a
                // null result makes it true.
                if (result != null)
                    return false;
                else
                    return true;
            }
        }
        int iRow_old = 0;
        private CellCollection cellCollectionF5;
        private Cell selectedCellF5;
        bool sua_ma_kh = false;

        bool txtDiaChiFocusable = true;
        DataTable tbltt = null;

        public FrmArcthd1()
        {
            InitializeComponent();

            // The image path is built from the application base directory, so the Images folder
            // must sit beside the executable.
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));

            this.Loaded += new RoutedEventHandler(FrmARCTHD8_Loaded);

            // new 2017-04-24
            // Đoạn code này giống kiểu như trong tt200, nếu ko bổ sung, nếu cột theo dõi có cấu hình đường link thì ko cho nhập số chứng từ. 2017-04-24
            C_QS = txtMa_qs;
            // Gives the base class FormTrans references to the voucher-number, posting-date,
            // number and currency controls.
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;

            // Nếu đồng tiền hạch toán là VND thì xoá thông tin về tỷ giá.2017-04-28
            if (StartUpTrans.M_ma_nt0.Equals("VND"))
                (gridlayoutHDDT10).RowDefinitions[Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0, GridUnitType.Pixel);
        }


        #region Hàm Load Form

        private void FrmARCTHD8_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read first because the multi-tax layout change further down tests this option.
                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT");

                // With more than one header row, the cursor moves to the last one: 3 rows gives
                // iRow 2. With one row, iRow keeps its existing value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                // Each cast throws if the resource is missing or of another type. The catch below
                // then logs it and skips the rest of this block.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                IsCanEditHTTT = (CodeValueBindingObject)FormMain.FindResource("IsCanEditHTTT");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_BP_BH = (CodeValueBindingObject)FormMain.FindResource("M_BP_BH");
                // Option strings become booleans: only "1" gives true.
                M_Ngay_lct.Value = StartUp.M_Ngay_lct.Equals("1") ? true : false;
                M_BP_BH.Value = StartUp.M_BP_BH.Equals("1") ? true : false;
                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");
                SuaThongtinOngBa.Value = SmVoucherLib.StartUpTrans.M_ong_ba == "1";

                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = StartUp.M_2DVT_CK == "1" ? true : false;

                // Two-way bindings keep the form's IsEditMode and IsEInvoice dependency properties
                // in step with the shared resource objects in both directions.
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.TwoWay;
                this.SetBinding(FormTrans.IsEditModeProperty, binding);

                binding = new System.Windows.Data.Binding("Value");
                binding.Source = IsInEInvoice;
                binding.Mode = BindingMode.TwoWay;
                this.SetBinding(FormTrans.IsEInvoiceProperty, binding);

                // Any value other than "1" hides the customer-balance text. Hidden, unlike
                // Collapsed, keeps its layout space.
                String m_cd_kh13 = SysO.GetOption("M_CDKH13").ToString().Trim();
                if (m_cd_kh13 != "1")
                {
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;
                }
                // The e-invoice tab shows only when M_SD_HDDT is "1". Otherwise it is collapsed
                // and the notes tab header is relabelled for language "V" or for any other
                // language.
                if (StartUp.M_SD_HDDT.Equals("1"))
                    tabHDDT.Visibility = Visibility.Visible;
                else
                {
                    tabHDDT.Visibility = Visibility.Collapsed;
                    if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                        tabItemTTgc.Header = "_3. Ghi chú";
                    else
                        tabItemTTgc.Header = "_3. Note";
                }
                GrdCt.Lan = SmVoucherLib.StartUpTrans.M_LAN;
                base.M_LAN = SmVoucherLib.StartUpTrans.M_LAN;

                // Phải đặt chổ này để load tiêu đề của collum mã phí vè tiền chiết khấu theo đúng ngôn ngữ
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);

                // Data work runs only when the header table has rows. It filters to the stt_rec of
                // row iRow, loads the voucher, then subscribes to ListChanged.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += DefaultView_ListChanged;

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // The three edit flags come from the first row of the default view; only the
                    // text "1" sets each to true.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedSua_HT_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString() == "1";
                    IsCheckedSua_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;
                    Voucher_Lan0.Value = base.M_LAN.Trim().Equals("V");
                }
                TabInfo.SelectedIndex = 0;
                ExSetFocusToolBar();

                // Unless M_DC_THUE_CK is "2" or "3", the goods-group label and box are collapsed
                // and their row is set to zero height so no gap remains.
                String m_dc_thue_ck = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                if (m_dc_thue_ck != "2" && m_dc_thue_ck != "3") //Nếu ko là đợt chiết khấu ghi nhận HHTSCĐ
                {
                    lbNhom_hh.Visibility = Visibility.Collapsed;
                    txtNhom_hh.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtNhom_hh)].Height = new GridLength(0, GridUnitType.Pixel);
                }

                if (IsNotHiden90) // mới 2017-08-04
                {
                    GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;
                }

                handleFreeFieldVisibility();

                // Mới 2019-09-20
                GrdCt.ViewableRecords.CollectionChanged += NotifyCollectionChanged;

                // mới 2018-11-01
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    // In multi-tax mode the header tax code and rate are collapsed and their row
                    // set to zero height. The columns holding the tax-account box and tbl01 are
                    // then set to zero width.
                    txtMa_thue.Visibility = Visibility.Collapsed;
                    txtThue_suat.Visibility = Visibility.Collapsed;
                    var parent = (txtThue_suat.Parent as Grid);
                    int index = Grid.GetRow(txtThue_suat);
                    parent.RowDefinitions[index].Height = new GridLength(0);

                    tbl01.Visibility = Visibility.Collapsed;
                    txtTk_thue_co.Visibility = Visibility.Collapsed;
                    parent = txtTk_thue_co.Parent as Grid;
                    index = Grid.GetColumn(txtTk_thue_co);
                    parent.ColumnDefinitions[index].Width = new GridLength(0);

                    index = Grid.GetColumn(tbl01);
                    parent.ColumnDefinitions[index].Width = new GridLength(0);

                    // The label text is queued at Background priority, so it runs after dispatcher
                    // work of higher priority already pending in loading.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                            tblTk_thue.Text = "Tk đ.ứ thuế";
                        else
                            tblTk_thue.Text = "Tax ref. acct.";
                    }), DispatcherPriority.Background);
                }

                // mới 2019-10-04
                IsInEInvoice.Value = base.IsEInvoice;

                // The customer name is editable when M_ong_ba is "1", or when the first header row
                // has an empty doi_tac_dmkh. The count check stops the indexer from reading an
                // empty view.
                CustomerNameFieldEditable.Value = SmVoucherLib.StartUpTrans.M_ong_ba == "1" || (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0 && String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()));

                // mới 2019-10-04
                if (LorlaNor.BrowseHelper.DrillDownType == "1")
                    lblSo_ct_tt.Visibility = Visibility.Hidden;

                // mới 2019-10-06
                var fexecute = new FormTrans.Execute(SetKHThueValue);
                // The same delegate is attached to all four navigation hooks of the base class, so
                // SetKHThueValue runs for each of them.
                base.Cm_Truoc += fexecute;
                base.Cm_Sau += fexecute;
                base.Cm_Dau += fexecute;
                base.Cm_Cuoi += fexecute;
            }
            catch (Exception ex)
            {
                // Only logged. The max length and LoadButtonPhatHanh below still run after a
                // failure.
                ErrorLog.CatchMessage(ex);
            }

            // mới 2019-10-29
            txtghi_chu_hddt.MaxLength = 512;
            LoadButtonPhatHanh();
        }

        #endregion Hàm Load Form

        private void handleFreeFieldVisibility()
        {
            // Nothing is hidden unless the note boxes sit directly in a Grid.
            var parent = txtgc_td4.Parent as Grid;
            if (parent == null)
                return;

            // Maps each DmctInfo option key to the name of the box it controls.
            Dictionary<string, string> toBeHide = new Dictionary<string, string>
            {
                {"m_gc_td4", "txtgc_td4"},
                {"m_gc_td5", "txtgc_td5"},
                {"m_gc_td6", "txtgc_td6"},
                {"m_gc_td7", "txtgc_td7"},
                {"m_gc_td8", "txtgc_td8"},
                {"m_gc_td9", "txtgc_td9"},
            };

            bool isHidingRowFound = false;
            int exceptHeight = 0;

            foreach (var item in toBeHide)
            {
                // Every option not set to "1" collapses its box, zeroes its row and adds 25 pixels
                // to the height to remove.
                if (SmVoucherLib.StartUpTrans.DmctInfo[item.Key].ToString().Trim() != "1")
                {
                    UIElement hideElement = this.FindName(item.Value) as UIElement;
                    parent.RowDefinitions[Grid.GetRow(hideElement)].Height = new GridLength(0);
                    hideElement.Visibility = Visibility.Collapsed;

                    exceptHeight += 25;
                }
            }

            // The removed height is then subtracted from the row holding the inner grid in its
            // parent grid. For example, three hidden boxes remove 75, so a 200-pixel row becomes
            // 125.
            var parent2 = parent.Parent as Grid;
            if (parent2 == null)
                return;

            // Star rows are skipped because their Value is a proportion, not pixels. The count
            // check guards the row indexer when the outer grid defines no rows.
            if (parent2.RowDefinitions.Count > 0 && parent2.RowDefinitions[Grid.GetRow(parent)].Height.IsStar == false)
                parent2.RowDefinitions[Grid.GetRow(parent)].Height = new GridLength(parent2.RowDefinitions[Grid.GetRow(parent)].Height.Value - exceptHeight);
        }

        // code copy từ phieu nhap - gear 230
        private void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-runs the goods-type column logic each time the grid's viewable records change.
            handleFieldsByGoodsTypeTT70();
        }

        public void handleFieldsByGoodsTypeTT70()
        {
            // Collects the distinct trimmed ma_loai codes from the detail view. When there are
            // none, the column visibility stays as it was.
            var codes = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(x => x["ma_loai"].ToString().Trim()).Select(x => x.Key).ToArray();
            if (codes.Count() != 0)
            {
                // ô so_khung và so_may
                GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility = GrdCt.FieldLayouts[0].Fields["so_may"].Visibility = codes.Any(x => x == "51") ? Visibility.Visible : Visibility.Collapsed;
                // ô Biển số ở mode read only
                GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility = codes.Any(x => x == "52") ? Visibility.Visible : Visibility.Collapsed;

                var t1 = GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"];
                var t2 = GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"];
                var t3 = GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"];
                // t4 holds the visibility chosen for the sodd column, and the next line copies it
                // to the other three sender columns. Codes {"51","53"} show frame, engine and all
                // four sender columns, and collapse the plate column.
                var t4 = GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility = codes.Any(x => x == "53") ? Visibility.Visible : Visibility.Collapsed;

                t1.Visibility = t2.Visibility = t3.Visibility = t4;
            }
        }
    }
}
