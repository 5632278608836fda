/*
 * Prepares a voucher-editing form when it loads, and checks its detail lines for special goods
 * types. The Loaded handler reads template options and picks which header row to show. It then
 * resolves shared binding objects from FormMain's resources, filters and loads that voucher, and
 * hides or resizes controls and grid columns according to system options. Each change to the
 * grid's visible records re-runs handleFieldsByGoodsTypeTT70, which shows only the extra columns
 * that the current goods types ("51", "52", "53") need. checkSpecialGoodsInfo enforces the same
 * columns as required input, and handleFreeFieldVisibility collapses unused free-text rows.
 */
#region

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;
using SmDefine;
using Smdmdoc;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

#endregion

namespace INSOCTPN4
{
    /// <summary>
    ///     Interaction logic for FrmINSOCTPN4.xaml
    /// </summary>
    public partial class FrmINSOCTPN4
    {
        #region Loaded - Close

        /// <summary>
        /// The whole body is wrapped in one try, so any exception is passed to
        /// ErrorLog.CatchMessage and every setup step after the failing one is skipped.
        /// </summary>
        private void FrmINSOCTPN4_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt16 throws on a non-numeric option value, which lands in the outer
                // catch.
                StartUp.M_KM_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_KM_CK"));
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));

                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT");

                currActionTask = ActionTask.Edit;

                // iRow moves to the last header row only when there is more than one row and the
                // test holds. Example: 3 rows, empty Editing_Stt_Rec and M_VIEW_CK "1" gives
                // !(true && true) || false = false, so iRow is unchanged. With 2 rows, !(true &&
                // false) is true, so iRow becomes 1. Otherwise iRow keeps whatever value it
                // already had.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    if (!(string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) && StartUpTrans.DsTrans.Tables[0].Rows.Count != 2) || Sys.Option["M_VIEW_CK"].ToString().Trim() != "1")
                        iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                // Hidden rather than Collapsed, so the balance box keeps its layout space.
                if (Sys.Option.M_CDKH13 == "0")
                    txtso_du_kh.Visibility = tblso_du_kh.Visibility = Visibility.Hidden;

                // FindResource throws when a key is missing, and each cast assumes a
                // CodeValueBindingObject. These objects must be resolved before Sd2Dvt is set and
                // before the SetBinding calls below use them.
                IsInEditMode = (CodeValueBindingObject) FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject) FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject) FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject) FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedPn_gia_tb = (CodeValueBindingObject) FormMain.FindResource("IsCheckedPn_gia_tb");
                IsCheckedCo_km = (CodeValueBindingObject) FormMain.FindResource("IsCheckedCo_km");
                IsCheckedCo_ck = (CodeValueBindingObject) FormMain.FindResource("IsCheckedCo_ck");
                IsCheckedSua_Thue = (CodeValueBindingObject) FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedSua_tkthue = (CodeValueBindingObject) FormMain.FindResource("IsCheckedSua_tkthue");
                IsInEInvoice = (CodeValueBindingObject) FormMain.FindResource("IsInEInvoice");
                Voucher_Ma_nt1 = (CodeValueBindingObject) FormMain.FindResource("Voucher_Ma_nt1");
                CustomerNameFieldEditable = (CodeValueBindingObject) FormMain.FindResource("CustomerNameFieldEditable");
                Sd2Dvt = (CodeValueBindingObject) FormMain.FindResource("sd2dvt");

                // Text keeps the raw option string, while Value is true only for "1".
                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = StartUp.M_2DVT_CK == "1";

                ((DataPresenterBase) GrdCt).ViewableRecords.CollectionChanged += NotifyCollectionChanged;

                // The e-invoice processing and note boxes stay editable only when NCC_DV_HDDT is
                // "4".
                if (!StartUp.NCC_DV_HDDT.Equals("4"))
                {
                    txtxuly.IsEnabled = false;
                    txtghi_chu_hddt.IsEnabled = false;
                }

                if (Sys.Option.M_SD_HDDT.Equals("1"))
                    tabHDDT.Visibility = Visibility.Visible;
                else
                    tabHDDT.Visibility = Visibility.Collapsed;

                UpdateTabHeaderIndex(TabInfo);

                FreeCodeFieldLib.InitFreeCodeField(GrdCt, StartupBase.Ma_ct, 1);

                // Data is loaded only when the header table has rows. DataFilter receives the
                // stt_rec of the row chosen by iRow, and the later reads use DefaultView[0] rather
                // than Rows[iRow].
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                    LoadData();

                    // Edit mode flows one way from the resource. IsEInvoice is TwoWay, so changes
                    // to the form property are written back to IsInEInvoice.Value.
                    SetBinding(IsEditModeProperty, new Binding {Source = IsInEditMode, Path = new PropertyPath("Value"), Mode = BindingMode.OneWay});
                    SetBinding(IsEInvoiceProperty, new Binding { Source = IsInEInvoice, Path = new PropertyPath("Value"), Mode = BindingMode.TwoWay });
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    // Each checkbox flag is true only when the stored column text is exactly "1".
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedSua_tkthue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString() == "1";
                    IsCheckedSua_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1";
                    IsCheckedPn_gia_tb.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1";
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                    SetFocusToolbar();
                }

                // This is checked separately from Rows.Count, because a DataView can be empty
                // while the table still has rows.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    // Value is true when the voucher currency equals the base currency M_MA_NT0.
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

                    loaddataDu13();
                    // The customer name is editable when M_ong_ba is "1" or the voucher has no
                    // blank-free doi_tac_dmkh value.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" ||
                                                      string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                }
                
                if (IsNotHiden90) GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;

                // When M_KM_CK is 0, the promotion checkbox is unchecked and collapsed, along with
                // every grid field whose name appears in FieldKm.
                if (StartUp.M_KM_CK == 0)
                {
                    this.ChkCo_km.IsChecked = false;
                    this.ChkCo_km.Visibility = Visibility.Collapsed;
                    foreach (Field f in GrdCt.FieldLayouts[0].Fields)
                    {
                        if (FieldKm.Any(x => x == f.Name)) f.Visibility = Visibility.Collapsed;
                    }
                }

                // When M_AR_CK is 0, the discount checkbox is cleared and hidden. Row 1 of two
                // layouts is zeroed, and row 5 of GrdLayout00 is fixed at 114 instead.
                if (StartUp.M_AR_CK == 0)
                {
                    ChkCo_ck.IsChecked = false;
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    GrdLayout20.RowDefinitions[1].Height = new GridLength(0);
                    GrdLayout21.RowDefinitions[1].Height = new GridLength(0);
                    GrdLayout00.RowDefinitions[5].Height = new GridLength(114);
                }

                // The stock columns follow two options. M_TON_KHO13 "0" hides both columns, and
                // any M_TON_KHO13_2DVT other than "3" hides the second-unit column. Each Any check
                // skips layouts that lack the column.
                if (Sys.Option.M_TON_KHO13 == "0")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }

                if (!Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;

                // Widens ton13 to 80 only when stock is shown and M_TON_KHO13_2DVT is not "3".
                if (!(Sys.Option.M_TON_KHO13 == "0" || Sys.Option.M_TON_KHO13_2DVT.Equals("3")))
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(70 + 10);

                // Relabels ton13 only when stock is shown and M_TON_KHO13_2DVT is "3", which is
                // exactly the case where the second-unit column stays visible beside it.
                if (!(Sys.Option.M_TON_KHO13 == "0" || !Sys.Option.M_TON_KHO13_2DVT.Equals("3")))
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartupBase.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";


                var mc_dc_thue = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // The goods-group field is kept only for M_DC_THUE_CK "2" or "3". Otherwise its
                // label and box collapse and their grid row height drops to 0.
                if (!(mc_dc_thue == "2" || mc_dc_thue == "3"))
                {
                    lbNhom_hh.Visibility = Visibility.Collapsed;
                    txtNhom_hh.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtNhom_hh)].Height = new GridLength(0);
                }

                var mc_mau_thue = StartupBase.SysObj.GetOption("M_MAU_THUE_CK").ToString();

                // The invoice template and serial fields are shown only when M_MAU_THUE_CK is "1";
                // their rows are zeroed otherwise.
                if (mc_mau_thue != "1")
                {
                    tblkh_mau_hd.Visibility = Visibility.Collapsed;
                    txtkh_mau_hd.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtkh_mau_hd)].Height = new GridLength(0);

                    tblSo_seri0.Visibility = Visibility.Collapsed;
                    txtSo_seri0.Visibility = Visibility.Collapsed;
                    gridlayout50.RowDefinitions[Grid.GetRow(txtSo_seri0)].Height = new GridLength(0);
                }

                // In multi-tax mode, the single tax code and rate are hidden, GrdMaThue's row in
                // its parent grid is zeroed, and the columns of the debit tax account and its
                // separator are set to width 0. The remaining tax account label is then reworded
                // by language.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    txtMa_thue.Visibility = Visibility.Collapsed;
                    txtThue_suat.Visibility = Visibility.Collapsed;

                    (GrdMaThue.Parent as Grid).RowDefinitions[Grid.GetRow(GrdMaThue)].Height = new GridLength(0);

                    tblPhan_cach.Visibility = Visibility.Collapsed;
                    txtTk_thue_no.Visibility = Visibility.Collapsed;
                    var g = txtTk_thue_no.Parent as Grid;
                    var c = Grid.GetColumn(txtTk_thue_no);
                    g.ColumnDefinitions[c].Width = new GridLength(0);
                    c = Grid.GetColumn(tblPhan_cach);
                    g.ColumnDefinitions[c].Width = new GridLength(0);

                    if (StartupBase.M_LAN == "V")
                        tblTk_thue.Text = "Tk đ.ứ thuế";
                    else
                        tblTk_thue.Text = "Tax ref. acct.";
                }

                // hasVoucher guards every DefaultView[0] read below. checkBefore keeps the initial
                // co_ck state next to the bound flag.
                bool hasVoucher = StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0;
                if (hasVoucher) checkBefore = IsCheckedCo_ck.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_ck"].ToString().Trim() == "1";
                if (hasVoucher) IsCheckedCo_km.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"].ToString().Trim() == "1";

                // Because of the TwoWay binding set above, this assignment also syncs the form's
                // IsEInvoice property with the resource.
                IsInEInvoice.Value = IsEInvoice;
                if (hasVoucher) LoadButtonPhatHanh();

                if (hasVoucher) UpdateTonKho("2");

                handleFreeFieldVisibility();

                // The payment voucher number label is hidden when the drill-down type is "1".
                if (BrowseHelper.DrillDownType == "1")
                    lblSo_ct_tt.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Treats the parent Grid of txtgc_td4 as the container for all six free-text boxes, and
        /// returns early if there is none. For each DmctInfo flag that is not "1", it collapses the
        /// matching box, zeroes its row and counts 25 units. The outer grid's row 0 is then reduced
        /// by that total. Example: two hidden fields with row 0 at 200 gives 200 - 50 = 150.
        /// </summary>
        private void handleFreeFieldVisibility()
        {
            var m_gc_td4 = txtgc_td4.Parent as Grid;
            if(m_gc_td4 == null) return;

            var freeFieldVisibility = new Dictionary<string, string> { { "m_gc_td4", "txtgc_td4" }, { "m_gc_td5", "txtgc_td5" }, { "m_gc_td6", "txtgc_td6" }, { "m_gc_td7", "txtgc_td7" }, { "m_gc_td8", "txtgc_td8" }, { "m_gc_td9", "txtgc_td9" } };
            var shrinkWalls = 0;
            foreach (var pair in freeFieldVisibility)
            {
                // Each key must exist in DmctInfo. FindName resolves the box by its XAML name, and
                // the row index comes from that box.
                if (StartUpTrans.DmctInfo[pair.Key].ToString().Trim() != "1")
                {
                    var uiE = FindName(pair.Value) as UIElement;
                    m_gc_td4.RowDefinitions[Grid.GetRow(uiE)].Height = new GridLength(0);
                    uiE.Visibility = Visibility.Collapsed;
                    shrinkWalls += 25;
                }
            }
            var gMain = m_gc_td4.Parent as Grid;
            if (gMain == null) return;
            gMain.RowDefinitions[0].Height = new GridLength(gMain.RowDefinitions[0].Height.Value - shrinkWalls);
        }

        /// <summary>
        /// Runs on every add, remove or reset of the grid's visible records, so column visibility
        /// tracks the current lines.
        /// </summary>
        private void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) 
        {
            handleFieldsByGoodsTypeTT70();
        }

        /// <summary>
        /// Collects the distinct trimmed ma_loai values from the detail view. With no rows it
        /// returns before touching any column, so earlier visibility stays. Example: lines "51",
        /// "51", "53" give {"51", "53"}, which shows frame, engine and the four sender columns and
        /// collapses the plate column.
        /// </summary>
        public void handleFieldsByGoodsTypeTT70()
        {
            var mahangs = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(x => x["ma_loai"].ToString().Trim()).Select(x => x.Key).ToArray();
            if (mahangs.Length == 0) return;
            GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility = GrdCt.FieldLayouts[0].Fields["so_may"].Visibility = mahangs.Any(x => x == "51") ? Visibility.Visible : Visibility.Collapsed;
            GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility = mahangs.Any(x => x == "52") ? Visibility.Visible : Visibility.Collapsed;
            GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility = GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"].Visibility = mahangs.Any(x => x == "53") ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Walks the grid records in display order, casting each to a DataRecord, and checks the
        /// fields required for its ma_loai. Codes other than "51", "52" and "53" need nothing. At
        /// the first blank field it shows a message, switches to the first tab, queues focus on
        /// that cell and returns false. It returns true only if every line passes.
        /// </summary>
        private bool checkSpecialGoodsInfo()
        {
            foreach (var rvRec in GrdCt.Records)
            {
                var record = rvRec as DataRecord;
                var rv = record.DataItem as DataRowView;

                // Values are trimmed before matching, so " 51" is treated like "51".
                switch (rv["ma_loai"].ToString().Trim())
                {
                    case "51":
                        if (string.IsNullOrEmpty(rv["so_khung"].ToString().Trim()))
                        {
                            ExMessageBox.Show(75, "Chưa vào số khung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            // Focus is queued at Background priority so it runs after the tab
                            // switch has been processed, letting the cell in the newly selected
                            // tab become active.
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["so_khung"]; GrdCt.Focus(); }));
                            return false;
                        }

                        // The frame number is checked before the engine number, so only the first
                        // missing value is reported per call.
                        if (string.IsNullOrEmpty(rv["so_may"].ToString().Trim()))
                        {
                            ExMessageBox.Show(125, "Chưa vào số máy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["so_may"]; GrdCt.Focus(); }));
                            return false;
                        }
                        break;
                    case "52":
                        // Goods type "52" requires only the vehicle plate.
                        if (string.IsNullOrEmpty(rv["bien_kiem_soat_ptvc"].ToString().Trim()))
                        {
                            ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["bien_kiem_soat_ptvc"]; GrdCt.Focus(); }));
                            return false;
                        }
                        break;
                    case "53":
                        // For goods type "53", checks run in order: name, address, tax code, then
                        // identification number. The first blank one stops validation.
                        if (string.IsNullOrEmpty(rv["ten_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["ten_nguoi_gui_hang"]; GrdCt.Focus(); }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(rv["dc_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["dc_nguoi_gui_hang"]; GrdCt.Focus(); }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(rv["mst_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["mst_nguoi_gui_hang"]; GrdCt.Focus(); }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(rv["sodd_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            if (TabInfo.SelectedIndex != 0)
                                TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.ActiveCell = record.Cells["sodd_nguoi_gui_hang"]; GrdCt.Focus(); }));
                            return false;
                        }
                        break;
                }
            }

            // Reached when no record has a blank required field, including an empty grid.
            return true;
        }
        #endregion
    }
}
