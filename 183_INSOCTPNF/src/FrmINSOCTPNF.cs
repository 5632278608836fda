/*
 * Sets up a voucher form for viewing. On load it reads template and system options and looks up
 * shared binding objects from FormMain's resources. It then points the header panels and the GrdCt
 * grid at the current voucher, and hides or resizes columns, controls and grid rows according to
 * those options. The data lives in StartUpTrans.DsTrans: table 0 holds header rows and table 1 the
 * rows shown in GrdCt. Both default views are filtered by the stt_rec of header row iRow, so
 * DefaultView[0] of table 0 is the current voucher. iRow must therefore be set before LoadData or
 * V_Dau builds those filters.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmErrorLib;
using DalnoLio;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using SmVcLib4;
using System.Data.Common;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.Editors;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF : FormTrans
    {
        CodeValueBindingObject Sd2Dvt;
        /// <summary>
        /// Static, so every instance of the form shares this reference. Each Loaded reassigns it
        /// from the same resource key.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject IsCheckedPn_gia_tb;
        CodeValueBindingObject IsCheckedCo_km;
        CodeValueBindingObject IsCheckedCo_ck;
        CodeValueBindingObject IsCheckedSua_Thue;
        CodeValueBindingObject IsCheckedSua_tkthue;
        
        public string Old_ma_thue = string.Empty;
        public string Old_thue_suat = string.Empty;
        DataSet DsVitual, dsCheckData;
        CodeChecker dsdm = new CodeChecker();
        bool txtDiaChiFocusable = true;
        public string ma_so_thue_dmkh = string.Empty;
        DataTable tbltt = null;

        public FrmINSOCTPNF()
        {
            // The assignments below hand the quantity, date, number and currency controls to
            // FormTrans, which reads them through C_QS, C_NgayHT, C_So_ct and C_Ma_nt.
            InitializeComponent();
            img_mst_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"\Images\MstInfo.png"));

           //thiết lập các giá trị của hàm tạo FormTrans
            C_QS = this.txtMa_qs;
            C_NgayHT = this.txtNgay_ct;
            C_So_ct = this.txtSo_ct;
            C_Ma_nt = this.cbMa_nt;
        }
        // Hàm khởi tạo khi Load Form
        private void FrmINSOCTPNF_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt16 throws on a non-numeric option. The catch at the end of this
                // method then skips every later layout step.
                StartUp.M_KM_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_KM_CK"));
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
                StartUp.M_MUTI_TAX_HDDT = GetTemplateOption("M_MUTI_TAX_HDDT");
                // The form always opens in View mode. Editing state comes later through the
                // IsEditModeProperty binding.
                currActionTask = SmDefine.ActionTask.View;
                // With more than one header row, start on the last one. Otherwise iRow is reset
                // to 0, so no value held over from an earlier opening is used.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else
                    iRow = 0;

                // The option value "0" hides both balance controls. Hidden, unlike Collapsed,
                // keeps the space they take in the layout.
                if (Sys.Option.M_CDKH13 == "0")
                {
                    this.txtso_du_kh.Visibility = this.tblso_du_kh.Visibility = Visibility.Hidden;
                }
                // FindResource throws if a key is missing, and the cast throws if the resource is
                // not a CodeValueBindingObject. Either error is caught below.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedPn_gia_tb = (CodeValueBindingObject)FormMain.FindResource("IsCheckedPn_gia_tb");
                IsCheckedCo_km = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_km");
                IsCheckedCo_ck = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_ck");
                IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedSua_tkthue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
                Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");
                // Text keeps the raw option, while Value is true only for "1". For example, "0" or
                // "" gives false.
                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = StartUp.M_2DVT_CK == "1";
                SmVcLib4.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, this.GrdCt, StartupBase.Ma_ct, 1);
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // LoadData must run first. It applies the stt_rec filter that makes
                    // DefaultView[0] below refer to row iRow.
                    LoadData();
                    // The form's edit state follows IsInEditMode.Value one way. It is only bound
                    // when at least one header row exists.
                    var b = new Binding("Value");
                    b.Source = IsInEditMode;
                    b.Mode = BindingMode.OneWay;
                    this.SetBinding(FormTrans.IsEditModeProperty, b);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // Each flag is true only when the column text is exactly "1". "0", an empty
                    // value or DBNull all give false.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1" ? true : false;
                    IsCheckedSua_tkthue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString() == "1" ? true : false;
                    IsCheckedSua_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString() == "1" ? true : false;
                    IsCheckedPn_gia_tb.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_gia_tb"].ToString() == "1" ? true : false;
                    // Compares M_LAN after trimming, so "V " also counts as "V".
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                    SetFocusToolbar();
                }
                // This runs whenever the header view has a row. Value is true only when the voucher
                // currency equals the base currency M_MA_NT0.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                    loaddataDu13();
                }
    
                // Sys.Option["M_SD_MA_LOAI"] must exist. ToString on a null entry throws, and the
                // catch then skips the remaining setup.
                if (Sys.Option["M_SD_MA_LOAI"].ToString().Trim() == "0")
                    this.GrdCt.FieldLayouts[0].Fields["ma_loai"].Visibility = Visibility.Collapsed;
                
                // With M_KM_CK at 0, the checkbox is cleared and hidden. Every column named in
                // FieldKm is hidden in both GrdCt and GrdTT.
                if (StartUp.M_KM_CK == 0)
                {
                    ChkCo_km.IsChecked = false;
                    ChkCo_km.Visibility = Visibility.Collapsed;

                    foreach (Field f in this.GrdCt.FieldLayouts[0].Fields)
                        if (FieldKm.Any(x => x == f.Name)) f.Visibility = Visibility.Collapsed;
                    foreach (Field f in this.GrdTT.FieldLayouts[0].Fields)
                        if (FieldKm.Any(x => x == f.Name)) f.Visibility = Visibility.Collapsed;
                }

                // With M_AR_CK at 0, row 1 of GrdLayout20 and GrdLayout21 shrinks to zero. Row 5
                // of GrdLayout00 gets a fixed 114-pixel height. Only GrdTT loses its FieldCk
                // columns.
                if (StartUp.M_AR_CK == 0)
                {
                    ChkCo_ck.IsChecked = false;
                    ChkCo_ck.Visibility = Visibility.Collapsed;
                    this.GrdLayout20.RowDefinitions[1].Height = new GridLength(0d);
                    this.GrdLayout21.RowDefinitions[1].Height = new GridLength(0d);
                    this.GrdLayout00.RowDefinitions[5].Height = new GridLength(114d);

                    foreach (Field f in this.GrdTT.FieldLayouts[0].Fields)
                        if (FieldCk.Any(x => x == f.Name)) f.Visibility = Visibility.Collapsed;
                }
                // Kiem tra an hien field Ton13
                if (Sys.Option.M_TON_KHO13 == "0")
                {
                    // Each name is checked with Any before the Fields indexer is used, so the
                    // indexer only runs for a column that exists in the layout.
                    if (this.GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) this.GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (this.GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai")) this.GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                // Together with the checks below, ton13_dvt_hai stays visible only when
                // M_TON_KHO13 is not "0" and M_TON_KHO13_2DVT is "3". For example, TON_KHO13 "1"
                // with 2DVT "2" hides it and widens ton13 to 80.
                if (!(Sys.Option.M_TON_KHO13_2DVT.Equals("3")))
                {
                    if (this.GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        this.GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;

                }
                if (Sys.Option.M_TON_KHO13 != "0")
                    if (!(Sys.Option.M_TON_KHO13_2DVT.Equals("3")))
                        if (this.GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13")) this.GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);
                // When both stock columns show (2DVT "3"), ton13 is relabelled in the language
                // given by M_LAN.
                if (Sys.Option.M_TON_KHO13 != "0")
                    if (Sys.Option.M_TON_KHO13_2DVT.Equals("3"))
                        if (this.GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            this.GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartupBase.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";

                string M_DC_THUE_CK = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // Only the values "2" and "3" keep the goods-group row. For example, "1" collapses
                // row 0 of gridlayout50 to zero height.
                if (M_DC_THUE_CK != "2" && M_DC_THUE_CK != "3")
                {
                    this.lbNhom_hh.Visibility = Visibility.Collapsed;
                    this.txtNhom_hh.Visibility = Visibility.Collapsed;
                    this.gridlayout50.RowDefinitions[0].Height = new GridLength(0d);
                }

                string M_MAU_THUE_CK = StartupBase.SysObj.GetOption("M_MAU_THUE_CK").ToString();
                // Any value other than "1" hides both pairs of controls and collapses rows 1 and 2
                // of gridlayout50.
                if (M_MAU_THUE_CK != "1")
                {
                    this.tblkh_mau_hd.Visibility = Visibility.Collapsed;
                    this.txtkh_mau_hd.Visibility = Visibility.Collapsed;
                    this.gridlayout50.RowDefinitions[1].Height = new GridLength(0d);
                    this.tblSo_seri0.Visibility = Visibility.Collapsed;
                    this.txtSo_seri0.Visibility = Visibility.Collapsed;
                    this.gridlayout50.RowDefinitions[2].Height = new GridLength(0d);
                }

                // When the option is "1", the single tax code and rate controls are hidden and the
                // grid row holding GrdMaThue is collapsed.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    this.txtMa_thue.Visibility = Visibility.Collapsed;
                    this.txtThue_suat.Visibility = Visibility.Collapsed;
                    var ParentGridTaxAdd = GrdMaThue.Parent as Grid;
                    // If GrdMaThue's parent is not a Grid, the controls stay hidden but no row
                    // height is changed.
                    if(ParentGridTaxAdd != null)
                    {
                        int rowIndex = Grid.GetRow(this.GrdMaThue);
                        ParentGridTaxAdd.RowDefinitions[rowIndex].Height = new GridLength(0d);
                    }
                    this.tblPhan_cach.Visibility = Visibility.Collapsed;
                    this.txtTk_thue_no.Visibility = Visibility.Collapsed;
                    var ParentGridTaxAccAdd = (this.txtTk_thue_no.Parent) as Grid;
                    if(ParentGridTaxAccAdd != null)
                    {
                        int colIndex = Grid.GetColumn(this.txtTk_thue_no);
                        ParentGridTaxAccAdd.ColumnDefinitions[colIndex].Width = new GridLength(0d);
                        // The separator's column index is applied to txtTk_thue_no's parent grid.
                        // That is the same grid only if both controls share one parent.
                        colIndex = Grid.GetColumn(this.tblPhan_cach);
                        ParentGridTaxAccAdd.ColumnDefinitions[colIndex].Width = new GridLength(0d);
                    }


                    // The label text is chosen by M_LAN: "V" selects one text and any other value
                    // the other.
                    if (StartupBase.M_LAN == "V")
                        this.tblTk_thue.Text = "Tk đ.ứ thuế";
                    else
                        this.tblTk_thue.Text = "Tax ref. acct.";
                }

                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    // These two flags trim the column text before comparing with "1", unlike the
                    // flags set earlier.
                    IsCheckedCo_ck.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_ck"].ToString().Trim() == "1";
                    IsCheckedCo_km.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"].ToString().Trim() == "1";
                    // Runs only when the filtered header view has a row, after the co_ck and co_km
                    // flags are set.
                    UpdateTonKho("2");
                }
                if (BrowseHelper.DrillDownType == "1")
                {
                    // For DrillDownType "1", lblSo_ct_tt is hidden but still takes its space.
                    this.lblSo_ct_tt.Visibility = Visibility.Hidden;
                }
                

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        
        }//end _loaded
        
    #region Nap du lieu

        private void LoadData()
        {
            try
            {
                // With exactly one status in the list there is nothing to choose, so the combo is
                // disabled.
                txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                    txtStatus.IsEnabled = false;  

                // Both views are filtered by the same stt_rec, so the detail rows always belong to
                // the shown header. Rows[iRow] throws if iRow is outside table 0, and the catch
                // below reports it.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                // ----------  11
                this.GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  13.x
                this.gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  14
                this.GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  15
                this.GrdLayout11.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  16
                this.GrdLayout12.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  22
                this.GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  23
                this.GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ----------  24
                this.GrdLayout22.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // ---------- 25
                this.GrdLayout23.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

                // GrdCt shares the filtered detail view, so later changes to the RowFilter refresh
                // the grid without a new DataSource.
                this.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            }

            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    #endregion
       
        #region Di syvario

        private void V_Dau()
        {
            // With two or more header rows, iRow becomes 1; with one row it becomes 0. With zero
            // rows, Rows[0] below throws, and this method has no catch.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {              
                iRow = 1;
            }
            else
            {
                iRow = 0;
            }

            // The panels and GrdCt already hold these views from LoadData, so changing the filters
            // is enough to show the selected voucher.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            // DefaultView[0] requires the new filter to match a row. The currency flag is
            // recomputed because the selected voucher may use a different ma_nt.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
            UpdateTonKho("2");
        }     
#endregion
    }
}
