/*
 * Sets up a WPF voucher form built on FormTrans. The constructor wires base-class control slots
 * and the Loaded handler. On load it fetches shared CodeValueBindingObject flags from FormMain
 * resources and binds the edit-mode and e-invoice properties two-way to them. It then reads system
 * options to show or hide controls, filters data to one header row and loads it, and subscribes to
 * list and grid changes. Detail grid columns are shown or hidden according to the distinct ma_loai
 * codes in the detail table, and unused free-text rows are collapsed.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using ComboFieldEditor = Infragistics.Windows.Editors.ComboFieldEditor;
using NumericEditor = Infragistics.Windows.Editors.NumericEditor;
using Record = Infragistics.Windows.DataPresenter.Record;
using RecordCollection = Infragistics.Windows.DataPresenter.RecordCollection;
using TextBox = System.Windows.Controls.TextBox;

#endregion 'System'

namespace ARCTHD4
{
    /// <summary>
    ///     Interaction logic for FrmArcthd1.xaml
    /// </summary>
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        ///     Biến lưu trạng thái Form: View, AddNew, Update
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;

        /// <summary>
        /// Assigned in FrmSocthda_Loaded, set from IsEInvoice there, and bound two-way to
        /// IsEInvoiceProperty.
        /// </summary>
        private CodeValueBindingObject IsInEInvoice;

        /// <summary>
        /// These flags stay null until FrmSocthda_Loaded assigns them from FormMain resources, so
        /// reading Value before Loaded throws.
        /// </summary>
        private CodeValueBindingObject IsCanEditHTTT;
        private CodeValueBindingObject IsCanEditEldeLor;
        private CodeValueBindingObject IsCanEditNgayBK;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt1;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsCheckedSua_HT_Thue;
        private CodeValueBindingObject Ty_Gia_ValueChange;
        private CodeValueBindingObject M_Ngay_lct;
        private CodeValueBindingObject M_BP_BH;
        private CodeValueBindingObject CustomerNameFieldEditable;

        /// <summary>
        /// Runs a database query on every read and is true when the scalar result is null.
        /// </summary>
        public bool IsNotHiden90
        {
            get
            {
                return Sql.ExcuteScalar(new SqlCommand() { CommandText = "SELECT 1 FROM dbo.v_dmloai3" }) == null;
            }
        }

        public DataSet DsVitual;
        private DataSet dsCheckData;
        private string M_SD_HDDT;
        public static string hinhthuc_tt;

        private int iRow_old = 0;

        private bool sua_ma_kh = false;
        private bool txtDiaChiFocusable = true;
        private DataTable tbltt = null;

        /// <summary>
        /// Points the base-class slots C_QS, C_NgayHT, C_So_ct and C_Ma_nt at this form's text
        /// boxes. The icon path is built from the application base directory.
        /// </summary>
        public FrmArcthd1()
        {
            InitializeComponent();
            img_mst_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            Loaded += FrmSocthda_Loaded;
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
            // string.Equals is ordinal and case-sensitive, so only "VND" exactly collapses the row
            // holding txtTy_gia_hd to zero height.
            if (StartUpTrans.M_ma_nt0.Equals("VND"))
                gridlayout10.RowDefinitions[Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0, System.Windows.GridUnitType.Pixel);
        }

        private void FrmSocthda_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With more than one header row, iRow moves to the last index, so 3 rows gives
                // iRow 2. With one or zero rows, iRow keeps its existing value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                }
                // A missing resource or a failed cast throws into the catch below, which leaves
                // the later fields unassigned.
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
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_BP_BH = (CodeValueBindingObject)FormMain.FindResource("M_BP_BH");
                // Both options are stored as strings, and only "1" becomes true.
                M_Ngay_lct.Value = StartUp.M_Ngay_lct.Equals("1");
                M_BP_BH.Value = StartUp.M_BP_BH.Equals("1");
                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                // Because the binding is TwoWay, setting IsEditMode writes back into IsInEditMode,
                // which is static and shared by every instance.
                SetBinding(IsEditModeProperty, new System.Windows.Data.Binding("Value")
                {
                    Source = IsInEditMode,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
                SetBinding(IsEInvoiceProperty, new System.Windows.Data.Binding("Value")
                {
                    Source = IsInEInvoice,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });

                var iLow = SysO.GetOption("M_CDKH13").ToString().Trim();

                // Hidden keeps the layout space of the balance controls, unlike Collapsed.
                if (iLow != "1")
                {
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;
                }

                M_SD_HDDT = StartupBase.SysObj.GetOption("M_SD_HDDT").ToString();
                // When the option is not "1", the tab is collapsed and the notes tab is renamed.
                // The header is in Vietnamese when M_LAN is "V" and in English otherwise, and the
                // leading underscore marks "2" as the WPF access key.
                if (M_SD_HDDT != "1")
                {
                    tabHDDT.Visibility = Visibility.Collapsed;
                    tabItemTTgc.Header = "_2. Ghi chú";
                    if (StartUpTrans.M_LAN != "V")
                        tabItemTTgc.Header = "_2. Note";
                }
                else
                {
                    tabHDDT.Visibility = Visibility.Visible;
                }
                GrdCt.Lan = StartUpTrans.M_LAN;
                M_LAN = StartUpTrans.M_LAN;
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                // The load steps run only when header rows exist. The filter on the chosen row's
                // stt_rec comes first, so the later DefaultView[0] reads of ma_nt and sua_tien see
                // that voucher.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += DefaultView_ListChanged;
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // A sua_tien value of "1" turns the shared IsCheckedSua_tien flag on.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                }
                TabInfo.SelectedIndex = 0;
                ExSetFocusToolBar();
                // Any change to the grid's viewable records reruns handleFieldsByGoodsTypeTT70.
                GrdCt.ViewableRecords.CollectionChanged += NotifyCollectionChanged;
                if (IsNotHiden90) GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;
                string m_DC_THUE_CK = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // The Nhom_hh label, box and row are shown only when M_DC_THUE_CK is "2" or "3".
                if (m_DC_THUE_CK != "2" && m_DC_THUE_CK != "3")
                {
                    lbNhom_hh.Visibility = txtNhom_hh.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtNhom_hh)].Height = new GridLength(0);
                }
                IsInEInvoice.Value = IsEInvoice;
                if (BrowseHelper.DrillDownType == "1") lblSo_ct_tt.Visibility = Visibility.Hidden;

                handleFreeFieldVisibility();

                // The customer name is editable when M_ong_ba is "1" or the current voucher has no
                // doi_tac_dmkh value. This reads DefaultView[0] only when the view has rows.
                CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0 || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());

                // The same delegate is added to all four handlers, so SetKHThueValue runs whenever
                // any of them is invoked.
                Execute p = SetKHThueValue;
                Cm_Truoc += p;
                Cm_Sau += p;
                Cm_Dau += p;
                Cm_Cuoi += p;

            }
            catch (Exception ex)
            {
                // Any failure is logged and the rest of the try block is skipped, but the two
                // lines after the catch still run.
                ErrorLog.CatchMessage(ex);
            }
            txtghi_chu_hddt.MaxLength = 512;
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Checks six flags, m_gc_td4 to m_gc_td9, in DmctInfo. Each flag that is not "1" collapses
        /// its text box and grid row and adds 25 to nScrollHeight. The row holding the free-field
        /// grid in its parent grid is then shrunk by that total, so two hidden fields reduce a 150
        /// pixel row to 100.
        /// </summary>
        void handleFreeFieldVisibility()
        {
            var ugTD = txtgc_td4.Parent as Grid;
            // Stops if txtgc_td4 is not directly inside a Grid, so nothing is collapsed.
            if (ugTD == null) return;

            var ugFreeFieldsVisibility = new Dictionary<string, string>() { { "m_gc_td4", "txtgc_td4" }, { "m_gc_td5", "txtgc_td5" }, { "m_gc_td6", "txtgc_td6" }, { "m_gc_td7", "txtgc_td7" }, { "m_gc_td8", "txtgc_td8" }, { "m_gc_td9", "txtgc_td9" } };

            int nScrollHeight = 0;
            foreach (var key in ugFreeFieldsVisibility)
            {
                if (StartUpTrans.DmctInfo[key.Key].ToString().Trim() != "1")
                {
                    UIElement elem = FindName(key.Value) as UIElement;
                    ugTD.RowDefinitions[Grid.GetRow(elem)].Height = new GridLength(0);
                    elem.Visibility = Visibility.Collapsed;
                    nScrollHeight += 25;
                }
            }
            var grouTDetail = ugTD.Parent as Grid;
            if (grouTDetail == null) return;
            // The parent row is resized only when the parent defines rows and that row has a fixed
            // (non-star) height.
            if (grouTDetail.RowDefinitions.Count != 0)
                if (!grouTDetail.RowDefinitions[Grid.GetRow(ugTD)].Height.IsStar)
                    // ReSharper disable PossibleLossOfFraction
                    grouTDetail.RowDefinitions[Grid.GetRow(ugTD)].Height = new GridLength(grouTDetail.RowDefinitions[Grid.GetRow(ugTD)].Height.Value - nScrollHeight);
            // ReSharper restore PossibleLossOfFraction
        }

        #region GrdCt_AutocompleteTextBoxTextChanged event and Function

        /// <summary>
        /// Handler for CollectionChanged on the grid's ViewableRecords, attached in
        /// FrmSocthda_Loaded.
        /// </summary>
        private void NotifyCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            handleFieldsByGoodsTypeTT70();
        }

        public void handleFieldsByGoodsTypeTT70()
        {
                      // Reads the detail table's default view rather than the grid records, and
                      // reduces the rows to the distinct trimmed ma_loai values.
                      var mapp =  StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(x => x["ma_loai"].ToString().Trim()).Select(x => x.Key).ToArray();
                      // With no detail rows the method returns early and every column keeps its
                      // previous visibility.
                      if (mapp.Length == 0) return;
                      // Each code independently controls its own columns. For example, codes
                      // {"51","53"} show so_khung, so_may and the four nguoi_gui_hang columns,
                      // while bien_kiem_soat_ptvc stays collapsed.
                      GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility = GrdCt.FieldLayouts[0].Fields["so_may"].Visibility = mapp.Any(x => x == "51") ? Visibility.Visible : Visibility.Collapsed;
                      GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility = mapp.Any(x => x == "52") ? Visibility.Visible : Visibility.Collapsed;
                      GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility = mapp.Any(x => x == "53") ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion 'GrdCtCellValueChange event and Function'
    }
}
