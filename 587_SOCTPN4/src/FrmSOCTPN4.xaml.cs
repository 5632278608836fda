/*
 * Code-behind for a voucher form: when the form loads it reads system and template options,
 * fetches shared binding objects from the main window's resources, loads the current voucher and
 * then hides, relabels or resizes controls, grid columns and layout rows to match those options.
 * Voucher data sits in StartUpTrans.DsTrans, with the header in table 0 and the detail lines in
 * table 1. Most option checks and bindings read the first row of the header's default view. The
 * load handler subscribes to changes in the detail grid's viewable records, so the columns tied to
 * goods types are recomputed whenever the visible lines change. Any exception during loading is
 * logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SmVoucherLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using static JalroTra.Sys;
using SmErrorLib;
using SmReport;

namespace SOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmSOCTPN4.xaml
    /// </summary>
	public partial class FrmSOCTPN4 : SmVoucherLib.FormTrans
    {
		#region Loaded

		/// <summary>
		/// Runs once the form is loaded. The binding objects must be resolved before anything sets
		/// their Value, and LoadData must run before the header fields are read.
		/// </summary>
		private void FrmSOCTPN4_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
		// These flags are read per template number. Convert.ToInt16 throws on text that is not
		// numeric, and the catch below turns that into a logged error.
		StartUp.M_KM_CK = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_KM_CK"));
                StartUp.M_AR_CK = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT");

                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.None;

                // When the header table holds more than one row, iRow points at the last one, so
                // three rows give iRow = 2. With a single row iRow keeps its current value.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
				{
                    iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
				}

                // Hidden, unlike Collapsed, still reserves the balance box's layout space when
                // M_CDKH13 is not "1".
                string CDKH13 = (SmVoucherLib.FormTrans.SysO.GetOption("M_CDKH13")).ToString().Trim();
                if (CDKH13 != "1")
				{
                    txtso_du_kh.Visibility = tblso_du_kh.Visibility = System.Windows.Visibility.Hidden;
				}
                // These objects come from FormMain's resources, so XAML bindings and this code
                // share the same instances.
                IsInEditMode = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedPn_gia_tb = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedPn_gia_tb");
                IsCheckedCo_km = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_km");
                IsCheckedCo_ck = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_ck");
                IsCheckedSua_Thue = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedSua_tkthue = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
                IsInEInvoice = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                IsCanEditHTTT = (JalroTra.CodeValueBindingObject)FormMain.FindResource("IsCanEditHTTT");
                Voucher_Ma_nt1 = (JalroTra.CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                CustomerNameFieldEditable = (JalroTra.CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (JalroTra.CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");
                SuaThongtinOngBa.Value = (SmVoucherLib.StartUpTrans.M_ong_ba == "1");

                Sd2Dvt = (JalroTra.CodeValueBindingObject)FormMain.FindResource("sd2dvt");

                base.M_LAN = SmVoucherLib.StartUpTrans.M_LAN;
                GrdCt.Lan = SmVoucherLib.StartUpTrans.M_LAN;
                LanguageProvider.Language = SmVoucherLib.StartUpTrans.M_LAN;
                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = (StartUp.M_2DVT_CK == "1");
                // The processing and note fields stay editable only when NCC_DV_HDDT is "4".
                if (!StartUp.NCC_DV_HDDT.Equals("4"))
                {
                    txtxuly.IsEnabled = false;
                    txtghi_chu_hddt.IsEnabled = false;
                }

                // The underscore in the tab header marks the access key. The English header
                // replaces the Vietnamese one unless the language is "V".
                if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
                {
                    tabHDDT.Visibility = Visibility.Visible;
                }
                else
                {
                    tabHDDT.Visibility = Visibility.Collapsed;
                    tabItemNote.Header = "_2. Ghi chú";
                    if (SmVoucherLib.StartUpTrans.M_LAN != "V") tabItemNote.Header = "_2. Note";
                }

                //Xử lý fieldfree trên lưới chi tiết
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, GrdCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                
                // LoadData and the bindings run only when at least one header row exists.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
				{
                    LoadData();

                    // Edit mode flows one way into the form's IsEditModeProperty. E-invoice state
                    // is two-way, so changes on the form are written back to IsInEInvoice.
                    Binding binding = new Binding("Value");
                    binding.Source = IsInEditMode;
                    binding.Mode = BindingMode.OneWay;
                    base.SetBinding(SmVoucherLib.FormTrans.IsEditModeProperty, binding);

                    binding = new Binding("Value");
                    binding.Source = IsInEInvoice;
                    binding.Mode = BindingMode.TwoWay;
                    base.SetBinding(SmVoucherLib.FormTrans.IsEInvoiceProperty, binding);

                    IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    // Each flag counts as checked only for the exact string "1" in the first
                    // header row.
                    IsCheckedSua_tien.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedSua_tkthue.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString() == "1";
                    IsCheckedSua_Thue.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1";
                    IsCheckedPn_gia_tb.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1";
                    Voucher_Lan0.Value = (base.M_LAN.Trim().Equals("V"));

                    SetFocusToolbar();
                }
                
                Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value is true when the voucher currency equals the base currency in M_ma_nt0.
                Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0);

                loaddataDu13();

                // When M_KM_CK is 0, the checkbox is unchecked and hidden, and every field named
                // in FieldKm is collapsed in both the detail grid and GrdTT.
                if (StartUp.M_KM_CK == 0)
                {
                    ChkCo_km.IsChecked = false;
                    ChkCo_km.Visibility = Visibility.Collapsed;
                    foreach (var f in GrdCt.FieldLayouts[0].Fields)
                    {
                        if (FieldKm.Any(x => x == f.Name))
                        {
                            f.Visibility = Visibility.Collapsed;
                        }
                    }

                    foreach (var f in GrdTT.FieldLayouts[0].Fields)
                    {
                        if (FieldKm.Any(x => x == f.Name))
                        {
                            f.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // When M_AR_CK is 0, the second layout row of GrdLayout20 and GrdLayout21 shrinks
                // to zero and row 5 of GrdLayout00 is fixed at 114, and the FieldCk fields in
                // GrdTT are collapsed.
                if (StartUp.M_AR_CK == 0)
                {
                    ChkCo_ck.IsChecked = false;
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    ((Grid)GrdLayout20).RowDefinitions[1].Height = new GridLength(0);
                    ((Grid)GrdLayout21).RowDefinitions[1].Height = new GridLength(0);
                    ((Grid)GrdLayout00).RowDefinitions[5].Height = new GridLength(114);


                    foreach (var f in GrdTT.FieldLayouts[0].Fields)
                    {
                        if (FieldCk.Any(x => x == f.Name))
                        {
                            f.Visibility = Visibility.Collapsed;
                        }
                    }
                    ///ẩn dòng tổng tiền chiết khấu
                }

                if (JalroTra.Sys.Option.M_TON_KHO13 != "1")
                {
                    // The Any checks guard the name lookups, so a layout that lacks the field is
                    // simply skipped.
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                    { GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed; }

                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                    { GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed; }
                }

                //Hiển thị tồn kho đvt2 k cần quy đổi
                if (!JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    // The second-unit stock column is kept only when M_TON_KHO13_2DVT is "3".
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                    { GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed; }
                }

                //Hiển thị có 2 tồn kho có quy đổi và k quy đổi
                if (JalroTra.Sys.Option.M_TON_KHO13 == "1" && !JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    // With stock shown and the two-unit mode not "3", ton13 is widened to 80. With
                    // mode "3" it is relabeled in the current language instead.
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                    {
                        GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);
                    }
                }

                if (JalroTra.Sys.Option.M_TON_KHO13 == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    //change tên label tồn
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                    {
                        GrdCt.FieldLayouts[0].Fields["ton13"].Label = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";
                    }
                }



                ///Ẩn hiển mát và seri hóa đơn
                string mDcThueCkVal = (JalroTra.StartupBase.SysObj.GetOption("M_DC_THUE_CK")).ToString();
                // The goods group row is kept only for M_DC_THUE_CK "2" or "3". Its row, found
                // through txtNhom_hh, is set to zero height so no gap remains.
                if (mDcThueCkVal != "2" && mDcThueCkVal != "3")
                {
                    lbNhom_hh.Visibility = Visibility.Collapsed;
                    txtNhom_hh.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtNhom_hh)].Height = new GridLength(0);
                }

                string mMauThueCkVal = (JalroTra.StartupBase.SysObj.GetOption("M_MAU_THUE_CK")).ToString();
                // Unless M_MAU_THUE_CK is "1", the rows holding the form symbol and the serial are
                // collapsed in gridlayout50.
                if (mMauThueCkVal != "1")
                {
                    tblkh_mau_hd.Visibility = Visibility.Collapsed;
                    txtkh_mau_hd.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtkh_mau_hd)].Height =  new GridLength(0);

                    tblSo_seri0.Visibility = Visibility.Collapsed;
                    txtSo_seri0.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtSo_seri0)].Height = new GridLength(0);
                }

                if (IsNotHiden90)
                {
                    GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;
                }

				/// handle CollectionChanged
				GrdCt.ViewableRecords.CollectionChanged += NotifyCollectionChanged;

                //Xử lý fieldfree trên lưới chi tiết (hiển thị trường free khi dòng hiện tại có giá trị trong trường free)
                handleFreeFieldVisibility();

                // With multi-tax e-invoices, the single tax code and rate boxes are hidden and
                // GrdMaThue's row in its parent grid is set to zero height.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
				{
                    txtMa_thue.Visibility = Visibility.Collapsed;
                    txtThue_suat.Visibility = Visibility.Collapsed;

                    Grid gm = GrdMaThue.Parent as Grid;
                    int ir = Grid.GetRow(GrdMaThue);
                    gm.RowDefinitions[ir].Height = new GridLength(0);

                    tblPhan_cach.Visibility = System.Windows.Visibility.Collapsed;
                    txtTk_thue_no.Visibility = System.Windows.Visibility.Collapsed;
                    gm = txtTk_thue_no.Parent as Grid;
					// Both column indexes are applied to the grid that holds txtTk_thue_no, so the
					// separator and the debit tax account columns collapse together.
					ir = Grid.GetColumn(txtTk_thue_no);
					gm.ColumnDefinitions[ir].Width = new GridLength(0);

					ir = Grid.GetColumn(tblPhan_cach);
					gm.ColumnDefinitions[ir].Width = new GridLength(0);

                    // The label is renamed because only one tax account box stays visible.
                    if (SmVoucherLib.StartUpTrans.M_LAN == "V")
					{
                        tblTk_thue.Text = "Tk đ.ứ thuế";
                    } else
                    {
                        tblTk_thue.Text = "Tax ref. acct.";
                    }
                }

                // These flags are read after the option blocks above and depend only on the header
                // row values.
                IsCheckedCo_ck.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_ck"].ToString().Trim() == "1";
                IsCheckedCo_km.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"].ToString().Trim() == "1";
                IsInEInvoice.Value = IsEInvoice;
                LoadButtonPhatHanh();
                // The customer name is editable when M_ong_ba is "1" or when doi_tac_dmkh in the
                // header row is blank after trimming.
                CustomerNameFieldEditable.Value = (SmVoucherLib.StartUpTrans.M_ong_ba=="1" || String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()));

                if (LorlaNor.BrowseHelper.DrillDownType == "1") lblSo_ct_tt.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // A failure at any step skips the rest of the load and is only logged.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

		#endregion

        /// <summary>
        /// Fires on every change to the detail grid's viewable records and reapplies the goods-type
        /// column rules.
        /// </summary>
        private void NotifyCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            handleFieldsByGoodsTypeTT70();
        }
        /// <summary>
        /// Collapses each free text field that is not enabled in DmctInfo. It then shrinks the
        /// outer container's first row by 25 for each field removed.
        /// </summary>
        private void handleFreeFieldVisibility()
        {
            var g = txtgc_td4.Parent as Grid;
            // Returns early if txtgc_td4 has no Grid parent. In that case no row can be collapsed.
            if (g == null)
                return;

            // Keys are DmctInfo flag names and values are the XAML element names looked up with
            // FindName.
            var freeFields = new Dictionary<string, string>
            {
                {"m_gc_td4", "txtgc_td4"},
                {"m_gc_td5", "txtgc_td5"},
                {"m_gc_td6", "txtgc_td6"},
                {"m_gc_td7", "txtgc_td7"},
                {"m_gc_td8", "txtgc_td8"},
                {"m_gc_td9", "txtgc_td9"}
            };

            int collapsedHeight = 0;
            UIElement field;
            foreach (var kv in freeFields)
            {
                // A field stays visible only when its flag is "1" after trimming.
                if (SmVoucherLib.StartUpTrans.DmctInfo[kv.Key].ToString().Trim() != "1")
                {
                    field = this.FindName(kv.Value) as UIElement;
                    g.RowDefinitions[Grid.GetRow(field)].Height = new GridLength(0);
                    field.Visibility = Visibility.Collapsed;

                    // Each collapsed field removes 25 from the total, so two disabled fields give
                    // 50.
                    collapsedHeight += 25;
                }
            }

            Grid g2 = g.Parent as Grid;
            if (g2 == null)
                return;

            // With row 0 at 200 and two fields collapsed, the new height is 200 - 50 = 150.
            g2.RowDefinitions[0].Height = new GridLength(g2.RowDefinitions[0].Height.Value - collapsedHeight);
        }

        /// <summary>
        /// Shows or hides detail grid columns according to which ma_loai codes appear among the
        /// current detail lines.
        /// </summary>
        public void handleFieldsByGoodsTypeTT70()
		{
			// Groups the detail rows by trimmed ma_loai and keeps one key per group. For example,
			// lines with "51", "51" and "53 " give ["51", "53"].
			var checkedGoodsTypes = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(x => x["ma_loai"].ToString().Trim()).Select(x => x.Key).ToArray();
            // With no detail lines the method returns at once, and the columns keep their current
            // visibility.
            if (checkedGoodsTypes.Length == 0 )
				return;

			// The chained assignment sets both columns to the same result. They are visible only
			// when some line has code "51".
			GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility = GrdCt.FieldLayouts[0].Fields["so_may"].Visibility
				= checkedGoodsTypes.Any(x => x == "51") ? Visibility.Visible : Visibility.Collapsed;

			// The bien_kiem_soat_ptvc column is visible only when some line has code "52".
			GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility
				= checkedGoodsTypes.Any(x => x == "52") ? Visibility.Visible : Visibility.Collapsed;

			// All four sender columns follow code "53". With ["51", "53"] they become visible, the
			// "52" column collapses, and so_khung and so_may show.
			GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"].Visibility 
				= GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility 
				= checkedGoodsTypes.Any(x => x == "53") ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
