/*
 * Connects a voucher entry window to the shared transaction DataSet in SmVoucherLib.StartUpTrans.
 * Header rows in Tables[0] feed the header panels through their DefaultView, and detail rows in
 * Tables[1] feed the GrdCt grid. The constructor wires controls and layout. The Loaded handler
 * then reads options, fetches shared binding objects from FormMain's resources and binds the edit
 * and e-invoice flags. If header rows exist, it filters to one record and loads it. After that, a
 * ListChanged handler re-evaluates grid columns whenever the header view changes, and leaving
 * txtMa_kh in edit mode copies lookup values into the header row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmDefine;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.Input;
using ArapLib;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data.SqlClient;
using SmVoucherLib;
using CALMEVIA;
using Sm;

namespace ARCTHDS
{
    /// <summary>
    /// Interaction logic for FrmARCTHDS.xaml
    /// </summary>
    public partial class FrmARCTHDS : FormTrans
    {
        /// <summary>
        /// Static and shared by every instance of this form; it stays null until Loaded fetches it,
        /// so txtMa_kh_PreviewLostFocus depends on Loaded having completed first.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode; 
        private CodeValueBindingObject IsInEInvoice;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Ma_nt1;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsCheckedSua_HT_Thue;
        private CodeValueBindingObject IsCheckedSua_Thue;
        private CodeValueBindingObject Ty_Gia_ValueChange;
        private CodeValueBindingObject M_Ngay_lct;
        private CodeValueBindingObject M_BP_BH;
        private CodeValueBindingObject IsUseCK;

        private CodeValueBindingObject IsKm_ck;
        private CodeValueBindingObject IsEdit_ck;
        int iRow_old = 0;
        public DataSet DsVitual; //20130816 bo sung de check chung tu tuong tu
        /// <summary>
        /// Set by txtMa_kh_PreviewLostFocus: false when the looked-up row carries a non-empty
        /// dia_chi, which makes txtDia_chi_GotFocus move focus past the address box.
        /// </summary>
        private bool txtDiaChiFocusable = true;
        public bool isCopy = true;
        private DataSet dsCheckData;//20130816 bo sung de check chung tu tuong tu

        #region Var
        string pattern = "";
        string serial = "";
        string qshdddt = "";
        string despattern = "";
        #endregion
        public FrmARCTHDS()
        {
            InitializeComponent();
            // The image path is built from the application's base directory, not the current
            // working directory.
            this.img_mst_info.Source = (ImageSource)new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            Loaded += FrmSocthda_Loaded;
            // Point the FormTrans base fields at this form's own inputs.
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
           
            // When the base currency is VND, row 5 of gridlayout10 collapses to zero pixels, which
            // hides whatever that row holds.
            if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND"))
            {
                gridlayout10.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }

        private void FrmSocthda_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both options are read for the current stt_mau_temlate; a non-numeric value makes
                // Convert.ToInt16 throw, and the catch below then skips the rest of Loaded.
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(),"M_AR_CK"));
                StartUp.M_AR_TT = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(),"M_AR_TT"));
                // With several header rows, iRow moves to the last index (3 rows give iRow 2);
                // with exactly one row, iRow keeps its earlier value.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                // FindResource throws when a key is missing, so each of these keys must exist in
                // FormMain's resources.
                IsKm_ck = (CodeValueBindingObject)FormMain.FindResource("IsKm_ck");
                IsEdit_ck = (CodeValueBindingObject)FormMain.FindResource("IsEdit_ck");
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
                Voucher_Ma_nt0 = (CodeValueBindingObject) FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                M_Ngay_lct = (CodeValueBindingObject)FormMain.FindResource("M_Ngay_lct");
                M_BP_BH = (CodeValueBindingObject)FormMain.FindResource("M_BP_BH");
                // String options become booleans here: only "1" counts as true.
                M_Ngay_lct.Value = StartUp.M_Ngay_lct.Equals("1");
                M_BP_BH.Value = StartUp.M_BP_BH.Equals("1");
                IsUseCK = (CodeValueBindingObject)FormMain.FindResource("IsUseCK");
                // Only M_AR_CK equal to 1 enables IsUseCK; 0 or any other value disables it.
                IsUseCK.Value = StartUp.M_AR_CK == 1 ? true : false;
                // Two-way bindings keep the base form's IsEditMode and IsEInvoice in step with the
                // shared binding objects in both directions.
                var b = new System.Windows.Data.Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                SetBinding(FormTrans.IsEditModeProperty, b);


                b = new System.Windows.Data.Binding("Value");
                b.Source = IsInEInvoice;
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
                SetBinding(FormTrans.IsEInvoiceProperty, b);

                // The balance label and box stay Hidden, still taking layout space, unless
                // M_CDKH13 is exactly "1".
                string m_cdkh13 = FormTrans.SysO.GetOption("M_CDKH13").ToString().Trim();
                if (m_cdkh13 != "1")
                {
                    tblSoDuKH.Visibility = Visibility.Hidden;
                    txtSoDuKH.Visibility = Visibility.Hidden;
                }

                if (StartUp.M_SD_HDDT.Equals("1"))
                    tabHDDT.Visibility = Visibility.Visible;
                else
                    tabHDDT.Visibility = Visibility.Hidden;

                // Free code fields are set up on GrdCt before any data source is assigned.
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, SmVoucherLib.StartUpTrans.Ma_ct, 1);
                // Data loading and the ListChanged subscription happen only when header rows
                // exist; with none, column visibility is never re-evaluated later.
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // The filter must run before LoadData, because LoadData and the lines after it
                    // read DefaultView[0] as the current record.
                    StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();//so du khach hang
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += new System.ComponentModel.ListChangedEventHandler(DefaultView_ListChanged);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;

                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                }
                TabInfo.SelectedIndex = 0;
                ExSetFocusToolBar();
                // Runs the han_ck lost-focus logic with null arguments so it also applies at load
                // time.
                txtHan_ck_PreviewLostFocus(null, null);

                // When M_AR_CK is 0, row 4 of GrdLayout00 is fixed at 114 pixels and every GrdCt
                // field whose name appears in FieldCk is collapsed.
                if (StartUp.M_AR_CK == 0)
                {
                    GrdLayout00.RowDefinitions[4].Height = new GridLength(114);
                    foreach (Infragistics.Windows.DataPresenter.Field fie in GrdCt.FieldLayouts[0].Fields)
                    {
                        foreach (string temp in FieldCk)
                        {
                            if (fie.Name == temp)
                                fie.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                
                // IsEInvoice was set by LoadData; copying it here pushes the value out to the
                // shared IsInEInvoice object.
                IsInEInvoice.Value = IsEInvoice;
                txtghi_chu_hddt.MaxLength = 512;

                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region AddFucntion
        /// <summary>
        /// Both header panels share the same header view, so a change in one panel shows up in the
        /// other.
        /// </summary>
        private void LoadData()
        {
            GrdLayout00.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayoutKhac.DataContext = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView;

            GrdCt.DataSource = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView;

            // Only a trimmed tinh_trang_hddt of "0" clears IsEInvoice; any other value, including
            // empty, sets it.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                IsEInvoice = false;
            else
                IsEInvoice = true;
            txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
            // With exactly one status available there is nothing to choose, so the status box is
            // disabled.
            if (SmVoucherLib.StartUpTrans.tbStatus.DefaultView.Count == 1)
                txtStatus.IsEnabled = false;
        }

        public void ExSetFocusToolBar()
        {
            try
            {
                // If btnNew is not found, btnMoi is null and the resulting exception is caught and
                // logged below.
                ToolBarButton btnMoi = Toolbar.FindName("btnNew") as ToolBarButton;
                Action focusDelegate = delegate { btnMoi.Focus(); };
                // The focus call is queued at Background priority so it runs after pending layout
                // and rendering rather than during Loaded.
                btnMoi.Dispatcher.BeginInvoke(DispatcherPriority.Background, focusDelegate);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // The ListChanged event can fire when the view becomes empty, and DefaultView[0] would
            // then throw.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0)
                return;
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // When the voucher currency equals the base currency, ck, gia2, tien2 and thue are
            // hidden and their CellMaxWidth is set to 0. Otherwise they are shown again and their
            // CellMaxWidth is restored from each field's Width.
            if (ma_nt == StartUpTrans.M_ma_nt0)
            {
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;



                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                
                

            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;

                // Width.Value.Value requires each of these fields to have an explicit Width; a
                // null Width throws here.
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;

               
            }
            // These lines take ma_nt from the header row itself rather than from the parameter.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0));
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            ChangeLanguage();
        }
        private void binding_ma_nt1(string ma_nt_ph)
        {
            // Voucher_Ma_nt1 is true whenever the base currency is VND and M_RELEASED_FC is "1".
            // With a non-empty ma_nt_ph it is also true when the base currency is not VND, the
            // option is "1" and ma_nt_ph is VND. For example, base USD with ma_nt_ph "VND" gives
            // true, while "EUR" gives false.
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // The cast throws if Chksua_tien is in the indeterminate (null) state.
            IsCheckedSua_tien.Value = (bool) Chksua_tien.IsChecked;
        }

        public decimal ParseDecimal(object obj, decimal defaultvalue = 0)
        {
            decimal f = defaultvalue;
            // A null obj falls back to parsing the default's own text; parsing uses the current
            // culture.
            Decimal.TryParse(obj == null ? defaultvalue.ToString() : obj.ToString(), out f);
            return f;
        }

        private void LoadDataDu13()
        {
            // The balance is computed from the header row's ma_kh and ma_nx, so it must be
            // reloaded whenever either changes.
            txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString());
        }

        #endregion

        #region Control Event

        #region Info

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Works only in edit mode and only when the lookup returned a row for a non-empty
            // code.
            if (IsInEditMode.Value)
            {
                DataRowView dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                DataRow dr3 = txtMa_kh.RowResult;

                if (dr3 == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                    return;

                dr.BeginEdit();

                bool copyCurrentMst = false;

                // Address and tax code stay editable only when the looked-up row lacks either one;
                // when it has both, the two boxes become read-only.
                if (string.IsNullOrEmpty(dr3["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(dr3["dia_chi"].ToString().Trim())) copyCurrentMst = true;
                if (copyCurrentMst)
                {
                    txtDia_chi.IsReadOnly = false;
                    txtma_so_thue.IsReadOnly = false;
                }
                else
                {
                    txtDia_chi.IsReadOnly = true;
                    txtma_so_thue.IsReadOnly = true;
                }

                // The block below overwrites header fields only when the code actually changed, so
                // revisiting the same code keeps any manual edits.
                if (txtMa_kh.IsDataChanged)
                {
                        dr["loai_kh"] = dr3["loai_kh"].ToString().Trim();
                        dr["isrecieve_mail"] = 0;
                        dr["ten_kh_thue"] = dr3["ten_kh"].ToString().Trim();
                        dr["ten_kh"] = dr3["ten_kh"].ToString().Trim();
                        dr["ten_kh"] = dr3["ten_kh"].ToString().Trim();
                        dr["ten_kh2"] = dr3["ten_kh2"].ToString().Trim();

                        // A null e marks a programmatic call, and in that case ma_so_thue is left
                        // as is.
                        if (e != null)
                            dr["ma_so_thue"] = dr3["ma_so_thue"].ToString().Trim();

                        // ong_ba is filled from doi_tac only when it is still empty, so an
                        // existing entry survives a change of code.
                        if (string.IsNullOrEmpty(dr["ong_ba"].ToString().Trim()))
                        {
                            dr["ong_ba"] = dr3["doi_tac"].ToString().Trim();
                        }

                        // An empty tk leaves the current ma_nx in place.
                        if (dr3["tk"].ToString().Trim() != "") dr["ma_nx"] = dr3["tk"].ToString().Trim();

                        dr["ten_kh_dc"] = dr3["ten_kh"].ToString().Trim();
                        dr["dia_chi_dc"] = dr3["dia_chi"].ToString().Trim();
                        dr["ma_so_thue_dc"] = dr3["ma_so_thue"].ToString().Trim();

                        txtHan_ck_PreviewLostFocus(null, null);//20140421_ gan lai han_ck
                        LoadDataDu13();
                }

                // From here on, ma_thck, han_tt, dia_chi and tk_nh refresh on every exit from the
                // field, not only when the code changed; a han_tt that cannot be parsed becomes 0.
                dr["ma_thck"] = dr3["ma_thck"];
                dr["han_tt"] = ParseInt(dr3["han_tt"], 0);
                if (string.IsNullOrEmpty(dr3["dia_chi"].ToString().Trim()))
                {
                    txtDiaChiFocusable = true;
                }
                else
                {
                    dr["dia_chi"] = dr3["dia_chi"].ToString().Trim();
                    txtDiaChiFocusable = false;
                }
                dr["tk_nh"] = dr3["tk_nh"].ToString().Trim();
                // sd_hddt_yn is recalculated only when adding a voucher, with M_SD_HDDT set to "1"
                // and a changed code.
                if (SmVoucherLib.FormTrans.currActionTask == ActionTask.Add)
                    if (StartUp.M_SD_HDDT.Equals("1"))
                        if (txtMa_kh.IsDataChanged) dr["sd_hddt_yn"] = SysFunc.suDungHDDT(dr["ma_kh"].ToString());
                // EndEdit commits all the assignments made since BeginEdit as one row edit.
                dr.EndEdit();
            }
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // When the address was filled from the lookup, entering the box sends a synthetic Tab.
            // If Shift+Tab is held, it sends Shift+Tab instead, so focus keeps moving in the
            // direction the user was navigating.
            if (!txtDiaChiFocusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    LorlaNor.WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                else LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }


        #endregion
        #endregion

        #region DataGridCt
        #endregion

    }
}
