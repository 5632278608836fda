/*
 * Builds and drives the read-only view of a voucher form. The Loaded handler switches the form to
 * view mode and picks a starting row. It then wires shared binding objects from the main window
 * and shows or hides columns and panels according to system and template options. LoadData and the
 * V_ navigation methods show one voucher at a time. They point the row filters of the header view
 * (Tables[0]), the detail view (Tables[1]) and the tax view (Tables[2]) at the stt_rec of row
 * iRow. The controls stay bound to those same DefaultViews, so changing the filters alone switches
 * the displayed record.
 */
using DalnoLio;
using SmVcLib4;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using FieldLength = Infragistics.Windows.DataPresenter.FieldLength;
namespace Inctpng
{
    /// <summary>
    /// Interaction logic for FrmInctpng.xaml
    /// </summary>
    public partial class FrmInctpng : SmVcLib4.FormTrans
    {
        #region 1.Tudong

        /// <summary>
        /// Runs once when the form loads. It fixes the view mode, option-driven layout and first
        /// displayed record before the user can act.
        /// </summary>
        void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips all setup in the designer, where the data set and option tables are not
            // available.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            try
            {                
                SmVcLib4.FormTrans.currActionTask = SmDefine.ActionTask.View;
                // With more than one header row, the start is moved to the last row when a record
                // is being edited, when there are exactly two rows, or when M_VIEW_CK is not "1".
                // For example, 5 rows with M_VIEW_CK "0" gives iRow 4. Otherwise iRow keeps the
                // value it already had.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) 
                    if ((!string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) || StartUpTrans.DsTrans.Tables[0].Rows.Count==2) || Sys.Option["M_VIEW_CK"].ToString().Trim() != "1")
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                StartUp.M_AP_CK = DalnoLio.Sys.Data.TryToInt(GetTemplateOption("M_AP_CK"));
                // A negative template index forces M_AP_CK to 1, so the discount controls hidden
                // further down stay visible.
                if (stt_mau_temlate < 0) StartUp.M_AP_CK = 1;

                // These binding objects are shared resources of the main window, so values set
                // here are seen by every binding that uses the same resource.
                InvHash = (CodeValueBindingObject)FormMain.FindResource("InvHash");
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                istrungTT = (CodeValueBindingObject)FormMain.FindResource("istrungTT");
                Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                IsCheckedNhieu_hdThue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedNhieu_hdThue");
                IsCheckedSua_tkthue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
                IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedCo_ck = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_ck");
                // Saves the current value before the MultiBinding below replaces whatever drives
                // IsUpdateTTT1hdProperty.
                StartUp.OldUpdatehdStatus = (bool)GetValue(IsUpdateTTT1hdProperty);


                // IsEditModeProperty follows IsInEditMode one way. Setting the property directly
                // does not change the shared resource.
                Binding b = new Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = BindingMode.OneWay;
                SetBinding(IsEditModeProperty, b);

                // ReadonlyBinding is re-evaluated whenever any of the four sources changes. Its
                // result, together with the "GT;check1Thue" parameter, decides
                // IsUpdateTTT1hdProperty.
                MultiBinding multib = new MultiBinding();
                multib.Converter = new ReadonlyBinding();
                multib.ConverterParameter = "GT;check1Thue";
                multib.Bindings.Add(new Binding("Value") { Source = IsInEditMode });
                multib.Bindings.Add(new Binding("Value") { Source = IsCheckedNhieu_hdThue });
                multib.Bindings.Add(new Binding("Value") { Source = CtgtRecordCount });
                multib.Bindings.Add(new Binding("Value") { Source = IsTienChange });
                SetBinding(IsUpdateTTT1hdProperty, multib);

                // Under the English language setting, several buttons and grid columns are widened
                // and the note label is set to English text.
                if (M_LAN == "E")
                {
                    btnSoHD.Width = 100;
                    btnTaoPc.SetValue(WidthProperty, 100.0);
                    btn_pb.SetValue(GridLayout.ColumnWidthsProperty, "112,*");
                    grd_TaoPc.SetValue(GridLayout.ColumnWidthsProperty, "112,*");
                    GrdRcpt.tbnphieu_vc33.Width = 94;
                    GrdRcpt.grd_vc33.SetValue(GridLayout.ColumnWidthsProperty, "100,*");
                    tblghi_chu.Text = "Tax notes";
                }
                // The tax note box takes four fifths of its container's height, for example 100
                // gives 80.
                txtGC_thue.Height = grdHdThue.Height - grdHdThue.Height / 5;
                // The input length is capped at the database length of ghi_chu, so typed text
                // cannot exceed the column.
                txtGC_thue.MaxLength = DalnoLio.StartupBase.SysObj.GetDatabaseFieldLength("ghi_chu");
                // The same option is stored twice: as raw text, and as a boolean that is true only
                // for "1".
                Sd2Dvt.Text = Sys.Option.M_2DVT_CK;
                Sd2Dvt.Value = Sys.Option.M_2DVT_CK == "1";
                if (Sys.Option.M_CDKH13 == "0")
                    GrdRcpt.txtso_du_kh.Visibility = GrdRcpt.tblso_du_kh.Visibility = Visibility.Hidden;
                FreeCodeFieldLib.InitFreeCodeField(DalnoLio.StartupBase.SysObj, GrdCt, StartupBase.Ma_ct, 1);
                FreeCodeFieldLib.InitFreeCodeField(DalnoLio.StartupBase.SysObj, GrdCtgt, StartupBase.Ma_ct, 2);
                // LoadData reads Rows[iRow], so it runs only when the header table has rows. After
                // it filters the view, DefaultView[0] is the record on screen.
                if(StartUpTrans.DsTrans.Tables[0].Rows.Count>0)
                {
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                }
                UpdateMa_nt0();
                Voucher_Lan0.Value = DalnoLio.StartupBase.M_LAN.Equals("V");
                GrdRcpt.loaddataDu13();

                // Remembers the warehouse of the first detail line of the shown voucher. This is
                // read after LoadData so that the detail filter is already applied.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();

                SetFocusToolbar();

                // The three checks below combine into three cases. M_TON_KHO13 "0" hides both
                // stock columns. Otherwise, M_TON_KHO13_2DVT not "3" hides the second-unit column
                // and sets ton13 to width 80. Otherwise only the ton13 label changes. Each field
                // is looked up with Any first, so a layout without it is skipped.
                if (Sys.Option.M_TON_KHO13 == "0")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (!Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (Sys.Option.M_TON_KHO13 != "0")
                    if (!Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);

                if (Sys.Option.M_TON_KHO13 != "0")
                    if (Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) GrdCt.FieldLayouts[0].Fields["ton13"].Label = (DalnoLio.StartupBase.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit");
                // For M_DC_THUE_CK, "1" shows only dia_chi, "2" only ten_vt, "3" both, and any
                // other value neither. A hidden column is also given zero width so it takes no
                // space.
                string ck = ((object)StartupBase.SysObj.GetOption("M_DC_THUE_CK")).ToString();
                if (!(ck == "2" || ck == "3"))
                { if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt")) { GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Visibility = Visibility.Hidden; GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0); } }
                if (!(ck == "1" || ck == "3"))
                { if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi")) { GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Visibility = Visibility.Hidden; GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0); } }

                string ckm = ((object)StartupBase.SysObj.GetOption("M_MAU_THUE_CK")).ToString();
                // When M_MAU_THUE_CK is not "1", the invoice template and serial fields are
                // removed from both the grid and the header. The emptied row is collapsed and the
                // outer row heights are reset, which makes the last row 190.
                if (ckm != "1")
                {
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "kh_mau_hd")) { GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = Visibility.Collapsed; GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0); }
                    if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "so_seri0")) { GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Visibility = Visibility.Collapsed; GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0); }
                    tblmau_hd.Visibility = Visibility.Collapsed;
                    txtmau_hd.Visibility = Visibility.Collapsed;
                    tblso_seri_hd.Visibility = Visibility.Collapsed;
                    txtky_hieu.Visibility = Visibility.Collapsed;
                    grdHdThue.RowDefinitions[1].Height = new GridLength(0);
                    GrdLayout00.SetValue(GridLayout.RowHeightsProperty, "35,208,65*,25,190");
                }
                // Unlike the checks above, these two fields are indexed directly, without testing
                // that they exist first.
                if( Sys.Option["M_LINK_TRACUU_HD"].ToString() != "1")
                {
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0);
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0);
                }
                // With M_AP_CK 0, every discount control is hidden. Each row that holds one is
                // given zero height, for both the foreign-currency and the base-currency totals.
                if (StartUp.M_AP_CK == 0)
                {
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    btnPbck.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_ck_nt.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_ck0.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_tien_sau_ck_nt.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_tien_sau_ck0.Visibility = System.Windows.Visibility.Collapsed;
                    Grid gr = txtt_ck_nt.Parent as Grid;
                    int row = Grid.GetRow(txtt_ck_nt);
                    gr.RowDefinitions[row].Height = new GridLength(0);
                    row = Grid.GetRow(txtt_tien_sau_ck_nt);
                    gr.RowDefinitions[row].Height = new GridLength(0);
                    gr = txtt_ck0.Parent as Grid;
                    row = Grid.GetRow(txtt_ck0);
                    gr.RowDefinitions[row].Height = new GridLength(0);
                    row = Grid.GetRow(txtt_tien_sau_ck0);
                    gr.RowDefinitions[row].Height = new GridLength(0);

                    // The outer last row shrinks by the height the hidden rows took up. When the
                    // template fields were removed above, that row was just set to 190, so it
                    // becomes 140. Otherwise it loses 25 from its current height.
                    row = GrdLayout00.RowDefinitions.Count - 1;
                    double height = GrdLayout00.RowDefinitions[row].Height.Value;
                    if (ckm != "1")
                        GrdLayout00.RowDefinitions[row].Height = new GridLength(height - 50);
                    else
                        GrdLayout00.RowDefinitions[row].Height = new GridLength(height - 25);
                    GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["tl_ck"].Width = new FieldLength(0);
                    GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["ck_nt"].Width = new FieldLength(0);
                    GrdCt.FieldLayouts[0].Fields["tien_sau_ck_nt"].Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["tien_sau_ck_nt"].Width = new FieldLength(0);
                    GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["ck"].Width = new FieldLength(0);
                    GrdCt.FieldLayouts[0].Fields["tien_sau_ck"].Visibility = Visibility.Collapsed;
                    GrdCt.FieldLayouts[0].Fields["tien_sau_ck"].Width = new FieldLength(0);
                }
                UpdateTonKho("2");
                // Queued at Background priority so it runs after loading and binding have settled.
                // By then the text boxes and check boxes hold the values of the shown voucher, and
                // these are copied into the shared flags.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
                        IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
                        IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
                        IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
                    }
                        ));

            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown. Setup steps after the failing one are
                // skipped, but the form still opens.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        #region 2.Hienthi

        /// <summary>
        /// Binds every panel and grid to the DefaultViews of the three tables, filtered to the
        /// voucher at iRow. iRow must be a valid index in the header table.
        /// </summary>
        private void LoadData()
        {
            gbPx.txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            gbRcpt.txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // With a single status to choose from, the receipt status box is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1) gbRcpt.txtStatus.IsEnabled = false;

            // The stt_rec value is concatenated into the filter expression between single quotes.
            // All three tables are filtered by the same header key, so header, detail lines and
            // tax lines stay in step.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdTongChiPhi.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            // GrdCt and GrdCp share one view of the detail table, so a filter change or row edit
            // shows in both grids.
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCp.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;
        }
        #endregion
        #region 3.Dieuhuongdulieu
        /// <summary>
        /// Moves to the first record. With two or more header rows that is index 1, not 0, matching
        /// V_Truoc, which never goes below 1. With a single row it is index 0.
        /// </summary>
        private void V_Dau()
        {
            // Each navigation method keeps the previous index so it can clear lblSo_ct_pb only
            // when the record actually changes.
            int rowtruoc = iRow;
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2) iRow = 0; else iRow = 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            // After the filters change, the currency state and the stock figures are recomputed
            // for the newly shown voucher.
            UpdateMa_nt0();
            UpdateTonKho("2");
            if (rowtruoc != iRow) lblSo_ct_pb.Text = "";
        }
        /// <summary>
        /// Steps back one record but stops at index 1. For example, from iRow 2 it moves to 1, and
        /// from 1 it stays put without refiltering.
        /// </summary>
        private void V_Truoc()
        {
            int rowtruoc = iRow;
            if (iRow > 1)
            {
                iRow = iRow - 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                UpdateMa_nt0();
                UpdateTonKho("2");
            }
            if (rowtruoc != iRow) lblSo_ct_pb.Text = "";
        }

        /// <summary>
        /// Steps forward one record, up to the last index Count - 1. At the end, nothing is
        /// refiltered and the label is left unchanged.
        /// </summary>
        private void V_Sau()
        {
            int rowtruoc = iRow;
            if (iRow < (StartUpTrans.DsTrans.Tables[0].Rows.Count - 1))
            {
                iRow = iRow + 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                UpdateMa_nt0();
                UpdateTonKho("2");
            }
            if (rowtruoc != iRow) lblSo_ct_pb.Text = "";
        }

        /// <summary>
        /// Jumps to the last header row, the same row the Loaded handler usually starts on. Like
        /// V_Dau, it refilters even when iRow does not change.
        /// </summary>
        private void V_Cuoi()
        {
            int rowtruoc = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            UpdateMa_nt0();
            UpdateTonKho("2");
            if (rowtruoc != iRow) lblSo_ct_pb.Text = "";
        }
        #endregion
    }
}
