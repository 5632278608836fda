/*
 * Prepares a voucher-entry form when it loads and moves between the vouchers held in
 * StartUpTrans.DsTrans.Tables[0]. On load it reads template options into StartUp flags for the
 * special-consumption tax, discount and environmental-tax features and picks the starting row
 * iRow. It then fetches shared CodeValueBindingObject resources from FormMain, binds the header
 * panels and detail grids to the dataset tables, and hides or shrinks fields and layout rows
 * according to system options. Each navigation method changes iRow, passes that row's stt_rec to
 * StartUp.DataFilter, refreshes the currency flag from the filtered view and finishes with
 * UpdateTonKho("2"), as loading does.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalnoLio;
using static DalnoLio.Sys;
using SmDefine;
using SmErrorLib;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Color = System.Windows.Media.Color;
using static System.IO.Path;
using SmcbnvLib.Components;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for Poctpnb.xaml
    /// </summary>
    public partial class FrmPoctpnb : FormTrans
    {
        //========================================== Start Up Class ===============================
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            // In the XAML designer the runtime data and options are not set up, so setup stops
            // here.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // Any exception in the steps below goes to ErrorLog.CatchMessage, and the steps after
            // the failing one do not run, so the form can be left only partly configured.
            try
            {
                img_mst_info.Source = new BitmapImage(new Uri(Combine(Env.AppPath, @"Images\MstInfo.png")));

                currActionTask = ActionTask.Edit;

                // An empty or missing option turns the special-consumption-tax feature on (1);
                // otherwise the text is converted with Data.TryToInt.
                string @m_sd_thue_db = GetTemplateOption("M_SD_THUE_DB");

                if (String.IsNullOrEmpty(@m_sd_thue_db))
                    StartUp.M_SD_THUE_DB = 1;
                else
                    StartUp.M_SD_THUE_DB = Data.TryToInt(@m_sd_thue_db);

                // The discount flag comes from the template option but is forced to 1 when
                // stt_mau_temlate is negative.
                StartUp.M_AP_CK = Data.TryToInt((GetTemplateOption("M_AP_CK")));
                
                if (stt_mau_temlate < 0)
                    StartUp.M_AP_CK = 1;

                // The environmental-tax flag is only switched on here, when both discount and
                // special-consumption tax are 1; it is never reset to 0 in this method.
                if (StartUp.M_AP_CK == 1 && StartUp.M_SD_THUE_DB == 1)
                    StartUp.M_SD_THUE_BVMT = 1;

                // iRow moves to the last header row only when there are at least two rows and one
                // of these holds: a record is being edited, there are exactly two rows, or
                // M_VIEW_CK is not "1". Otherwise iRow keeps its current value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    if (!string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) || StartUpTrans.DsTrans.Tables[0].Rows.Count == 2 || ((object) Option["M_VIEW_CK"]).ToString().Trim() != "1")
                        iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    
                // These resources are shared through FormMain. A missing key or a resource of
                // another type throws here and is caught below.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                ChkAllSuaGia = (CodeValueBindingObject)FormMain.FindResource("ChkAllSuaGia");
                
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedCo_ck = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_ck");

                SD_THUE_DB = (CodeValueBindingObject) FormMain.FindResource("SD_THUE_DB");
                Sd2Dvt = (CodeValueBindingObject) FormMain.FindResource("sd2dvt");

                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");
                SuaThongtinOngBa.Value = (StartUpTrans.M_ong_ba == "1");
                
                // With a one-way binding, IsEditModeProperty follows IsInEditMode.Value, but
                // setting the property does not write back to the shared resource.
                BindingBase bindingBase = new Binding("Value")
                    {
                        Source = IsInEditMode,
                        Mode = BindingMode.OneWay
                    };

                SetBinding(IsEditModeProperty, bindingBase);

                // Any nonzero M_SD_THUE_DB value counts as enabled.
                SD_THUE_DB.Value = ((StartUp.M_SD_THUE_DB == 0) ? false : true);

                if (StartupBase.M_LAN == @"E")
                    btnSoHD.Width = 100;

                // Hidden, not Collapsed, so the balance label and box keep their layout space.
                if (Sys.Option.M_CDKH13 == "0")
                    tblso_du_kh.Visibility = txtso_du_kh.Visibility = Visibility.Hidden;

                Sd2Dvt.Text = Sys.Option.M_2DVT_CK;
                Sd2Dvt.Value = Sys.Option.M_2DVT_CK == "1";

                // The last argument selects which free-code field group is set up: 1 for the
                // detail grid, 2 for the tax-invoice grid.
                FreeCodeFieldLib.InitFreeCodeField(GrdCt, StartupBase.Ma_ct, 1);
                FreeCodeFieldLib.InitFreeCodeField(GrdCtgt, StartupBase.Ma_ct, 2);
                
                DataRowView dr = null;
                string ma_nt = "";

                // With no header rows, nothing is bound and ma_nt stays empty for the currency
                // flags below.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // The filter is applied before LoadData and before DefaultView[0] is read, so
                    // the view's first row is read only after filtering by the chosen row's
                    // stt_rec.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    
                    LoadData();

                    dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    ma_nt = dr["ma_nt"].ToString();

                    IsVisibilityFieldsXamDataGrid(ma_nt);

                    IsCheckedSua_tien.Value = dr["sua_tien"].ToString() == "1";
                }

                Voucher_Ma_nt0.Text = ma_nt;
                Voucher_Ma_nt0.Value = ma_nt.Equals(Sys.Option.M_MA_NT0);

                Voucher_Lan0.Value = M_LAN.Equals(@"V");
                
                loaddataDu13();

                SetFocusToolbar();

                // With special-consumption tax off, the grid rows holding its three boxes get zero
                // height. The last row of GrdLayout00 then shrinks by 25, plus 22 more when
                // discount is on. For example, 200 becomes 175, then 153. A negative result makes
                // the GridLength constructor throw.
                if (StartUp.M_SD_THUE_DB == 0)
                {
                    var row = Grid.GetRow(txtt_db_nt);
                    ((Grid) txtt_db_nt.Parent).RowDefinitions[row].Height = new GridLength(0);

                    row = Grid.GetRow(txtT_db);
                    ((Grid) txtT_db.Parent).RowDefinitions[row].Height = new GridLength(0);

                    row = Grid.GetRow(txttk_thue_ttdb);
                    ((Grid) txttk_thue_ttdb.Parent).RowDefinitions[row].Height = new GridLength(0);

                    int rowIndex = GrdLayout00.RowDefinitions.Count - 1;
                    double heights = GrdLayout00.RowDefinitions[rowIndex].Height.Value - 25;

                    if (StartUp.M_AP_CK != 0)
                        heights = heights - 22;

                    GrdLayout00.RowDefinitions[rowIndex].Height = new GridLength(heights);

                    // Every GrdCtNK column whose name is listed in FieldTtdb is collapsed.
                    foreach (var field in GrdCtNK.FieldLayouts[0].Fields)
                        if (FieldTtdb.Any(x => x == field.Name))
                            field.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // With the tax on, only the discount setting shrinks the last layout row, here
                    // by 20.
                    if (StartUp.M_AP_CK != 0)
                    {
                        var rowIndex = GrdLayout00.RowDefinitions.Count - 1;
                        double heights = GrdLayout00.RowDefinitions[rowIndex].Height.Value - 20;

                        GrdLayout00.RowDefinitions[rowIndex].Height = new GridLength(heights);
                    }
                }

                // The customer name stays editable when M_ong_ba is "1" or the row has no
                // doi_tac_dmkh. Reading DefaultView[0] needs at least one row in the view, or the
                // rest of setup is skipped through the catch.
                CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1") || String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());

                var f = GrdCt.FieldLayouts[0].Fields;
                var f1 = GrdCtgt.FieldLayouts[0].Fields;
                // Each stock column is looked up with Any first because the grid layout may not
                // define it.
                if (Sys.Option.M_TON_KHO13 == "0")
                {
                    if (f.Any(x => x.Name == "ton13")) f["ton13"].Visibility = Visibility.Collapsed;
                    if (f.Any(x => x.Name == "ton13_dvt_hai")) f["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }

                // The second-unit stock column is shown only when M_TON_KHO13_2DVT is "3".
                if (Sys.Option.M_TON_KHO13_2DVT != "3")
                    if (f.Any(x => x.Name == "ton13_dvt_hai")) f["ton13_dvt_hai"].Visibility = Visibility.Collapsed;

                // Stock shown in one unit only: ton13 is widened to 80.
                if (Sys.Option.M_TON_KHO13 != "0")
                    if (Sys.Option.M_TON_KHO13_2DVT != "3")
                        if (f.Any(x => x.Name == "ton13")) f["ton13"].Width = new FieldLength(80);

                // Stock shown with the second unit: ton13 is relabeled by language, Vietnamese
                // when M_LAN is "V", otherwise English.
                if (Sys.Option.M_TON_KHO13 != "0")
                    if (Sys.Option.M_TON_KHO13_2DVT == "3")
                        if (f.Any(x => x.Name == "ton13")) f["ton13"].Label = StartupBase.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";

                // M_DC_THUE_CK "2" or "3" keeps ten_vt, and "1" or "3" keeps dia_chi. Any other
                // value hides both. Width 0 is set too because Hidden still reserves column space.
                var m_dc_thue_ck = ((object) Option["M_DC_THUE_CK"]).ToString();
                if (!m_dc_thue_ck.Equals("2") && !m_dc_thue_ck.Equals("3"))
                    if (f1.Any(x => x.Name == "ten_vt"))
                    {
                        f1["ten_vt"].Visibility = Visibility.Hidden;
                        f1["ten_vt"].Width = new FieldLength(0);
                    }

                if (!m_dc_thue_ck.Equals("1") && !m_dc_thue_ck.Equals("3"))
                    if (f1.Any(x => x.Name == "dia_chi"))
                    {
                        f1["dia_chi"].Visibility = Visibility.Hidden;
                        f1["dia_chi"].Width = new FieldLength(0);
                    }

                // The invoice form and serial columns stay only when M_MAU_THUE_CK is "1".
                var m_mau_thue_ck = ((object) StartupBase.SysObj.GetOption("M_MAU_THUE_CK")).ToString();

                if (!m_mau_thue_ck.Equals("1"))
                {
                    if (f1.Any(x => x.Name == "kh_mau_hd"))
                    {
                        f1["kh_mau_hd"].Visibility = Visibility.Collapsed;
                        f1["kh_mau_hd"].Width = new FieldLength(0);
                    }

                    if (f1.Any(x => x.Name == "so_seri0"))
                    {
                        f1["so_seri0"].Visibility = Visibility.Collapsed;
                        f1["so_seri0"].Width = new FieldLength(0);
                    }
                }

                // Unlike the columns above, link_tracuu and ma_tracuu are indexed without an Any
                // check, so GrdCtgt's layout must define both.
                if (!((object) DalnoLio.Sys.Option["M_LINK_TRACUU_HD"]).ToString().Equals("1"))
                {
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0);
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0);
                }

                // With discount off, the discount checkbox, the allocation button and the five
                // discount columns are removed. The three rows for sepnk, txtt_ck_nt and
                // txtt_tien_sau_ck_nt are all looked up in sepnk's parent Grid, so those controls
                // must share that grid.
                if (StartUp.M_AP_CK == 0)
                {
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    btnPbck.Visibility = Visibility.Collapsed;

                    var rowSepnk = Grid.GetRow(sepnk);
                    var parent = sepnk.Parent as Grid;
                    parent.RowDefinitions[rowSepnk].Height = new GridLength(0);

                    var rowt_ck_nt = Grid.GetRow(txtt_ck_nt);
                    parent.RowDefinitions[rowt_ck_nt].Height = new GridLength(0);

                    var rowt_tien_sau_ck_nt = Grid.GetRow(txtt_tien_sau_ck_nt);
                    parent.RowDefinitions[rowt_tien_sau_ck_nt].Height = new GridLength(0);

                    var f2 = GrdCt.FieldLayouts[0].Fields;

                    f2["tl_ck"].Visibility = Visibility.Collapsed;
                    f2["tl_ck"].Width = new FieldLength(0);

                    f2["ck_nt"].Visibility = Visibility.Collapsed;
                    f2["ck_nt"].Width = new FieldLength(0);

                    f2["tien_sau_ck_nt"].Visibility = Visibility.Collapsed;
                    f2["tien_sau_ck_nt"].Width = new FieldLength(0);

                    f2["ck"].Visibility = Visibility.Collapsed;
                    f2["ck"].Width = new FieldLength(0);

                    f2["tien_sau_ck"].Visibility = Visibility.Collapsed;
                    f2["tien_sau_ck"].Width = new FieldLength(0);
                    // This shrinks the fixed row index 4 by 50, whereas the tax branch above
                    // adjusts the last row.
                    var high = GrdLayout00.RowDefinitions[4].Height.Value;
                    GrdLayout00.RowDefinitions[4].Height = new GridLength(high - 50);
                }

                // With the environmental tax off, its two GrdCtNK columns are hidden with
                // CellMaxWidth 0, and the grid rows holding its two total boxes get zero height.
                if (StartUp.M_SD_THUE_BVMT == 0)
                {
                    GrdCtNK.FieldLayouts[0].Fields["thue_bvmt"].Visibility = Visibility.Collapsed;
                    GrdCtNK.FieldLayouts[0].Fields["thue_bvmt"].Settings.CellMaxWidth = 0;

                    GrdCtNK.FieldLayouts[0].Fields["tk_thue_bvmt"].Visibility = Visibility.Collapsed;
                    GrdCtNK.FieldLayouts[0].Fields["tk_thue_bvmt"].Settings.CellMaxWidth = 0;

                    txtT_thue_bvmt_nt.Visibility = Visibility.Collapsed;
                    txtT_thue_bvmt0.Visibility = Visibility.Collapsed;

                    var parent = txtT_thue_bvmt0.Parent as Grid;
                    var row = Grid.GetRow(txtT_thue_bvmt0);
                    parent.RowDefinitions[row].Height = new GridLength(0);

                    parent = txtT_thue_bvmt_nt.Parent as Grid;
                    row = Grid.GetRow(txtT_thue_bvmt_nt);
                    parent.RowDefinitions[row].Height = new GridLength(0);
                }

                // Uses the same mode "2" that every navigation method uses after changing record.
                UpdateTonKho("2");
            }
            catch (Exception err)
            {
                ErrorLog.CatchMessage(err);
            }
        }

        /// <summary>
        /// Called only after StartUp.DataFilter, so the views bound here are the dataset's default
        /// views as filtered.
        /// </summary>
        private void LoadData()
        {
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // When only one status is available, the status combo is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                txtStatus.IsEnabled = false;
            
            // Every header panel binds to one DataView, so filtering that view updates them all
            // together.
            var dv = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout00.DataContext = dv;
            
            comNhacviec.DataContext = dv;

            GrdLayout10.DataContext = dv;
            GrdLayout20.DataContext = dv;
            GrdLayout21.DataContext = dv;
            gridlayout50.DataContext = dv;
            GrdLayout22.DataContext = dv;
            GrdMoneyCP.DataContext = dv;
            
            // Four detail grids share Tables[1].DefaultView, so an edit made in one appears in the
            // others. The tax-invoice grid uses Tables[2].
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCtNK.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCp.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdPthq.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;
        }

        //========================================= Navigation button ============================
        //First record
        private void V_Dau()
        {
            // Starts from row 1, not row 0, whenever at least two header rows exist. Row 0 is used
            // only when it is the sole row.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2) iRow = 1;
            else iRow = 0;

            string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
            
            StartUp.DataFilter(stt_rec);

            // After filtering, the first row of the header view is the selected voucher, and its
            // currency sets Voucher_Ma_nt0. Its Value is true when that currency equals M_MA_NT0.
            string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(Sys.Option.M_MA_NT0);

            UpdateTonKho("2");
        }

        //Back record
        private void V_Truoc()
        {
            // Moving back stops at row 1, matching V_Dau. For example, from iRow 2 it goes to 1,
            // and from 1 nothing happens.
            if (iRow > 1)
            {
                iRow--;
                string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
                
                StartUp.DataFilter(stt_rec);

                string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Text = ma_nt;
                Voucher_Ma_nt0.Value = ma_nt.Equals(Sys.Option.M_MA_NT0);

                UpdateTonKho("2");
            }
        }

        //Next record
        private void V_Sau()
        {
            // Moves forward only while a later row exists. On the last row the call does nothing,
            // and the filter and stock refresh are not repeated.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
                
                StartUp.DataFilter(stt_rec);

                string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Text = ma_nt;
                Voucher_Ma_nt0.Value = ma_nt.Equals(Sys.Option.M_MA_NT0);

                UpdateTonKho("2");
            }
        }

        //Last record
        private void V_Cuoi()
        {
            // Expects at least one header row. With two rows, iRow becomes 1, the same row V_Dau
            // selects.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
            
            StartUp.DataFilter(stt_rec);

            string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(Sys.Option.M_MA_NT0);

            UpdateTonKho("2");
        }
    }
}
