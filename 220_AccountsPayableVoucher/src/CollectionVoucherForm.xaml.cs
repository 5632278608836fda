/*
 * Shows one voucher from the shared StartUpTrans.DsTrans dataset: the header table goes to the
 * form layout, and the two detail tables go to GoodsGrid and VatGrid. On load it chooses which
 * header row to show and filters all three tables on that row's stt_rec. It then takes binding
 * flags from FormMain's resources and hides grid columns that the system options switch off. Two
 * steps are queued on the dispatcher so they run after loading: tab selection handling, and, when
 * import data is present, starting a new voucher and filling it from that data.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LandeVia;
using SmVcLib4;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using SeldaVia;
using SmWeb;
using Infragistics.Collections;
using SmReport4;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// Interaction logic for CollectionVoucherForm.xaml
    /// </summary>
    public partial class CollectionVoucherForm : FormTrans
    {

        public int iOldRow = 0;
        /// <summary>
        /// Index into Tables[0].Rows of the voucher to display. Because it is static it keeps its
        /// value between form instances, and FormTrans_Loaded only reassigns it under its row-count
        /// conditions.
        /// </summary>
        public static int iRow;
        SmVcLib4.CodeChecker codeChecker = new CodeChecker();
        public static CodeValueBindingObject IsInEditModeThue;
        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject Ty_Gia_ValueChange;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject CustomerNameFieldEditable;
        CodeValueBindingObject SuaThongtinOngBa;
        /// <summary>
        /// Stays -1 until FormTrans_Loaded runs. Loading sets it to 1, or to 0 when the
        /// m_dvt_sl_gia free-code entry is disabled and the unit, quantity and price columns are
        /// hidden.
        /// </summary>
        int IsUseDvtSlGia = -1;

        DataSet DsVitual;
        DataSet dsCheckData;
        bool IsImexInv = false;

        /// <summary>
        /// Points the base class's control slots (C_QS, C_NgayHT, C_So_ct, C_Ma_nt) at this form's
        /// own text boxes so shared FormTrans logic works on them.
        /// </summary>
        public CollectionVoucherForm()
        {
            InitializeComponent();
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = CurrencyCodeBox;
            // The invoice-number button is 75 wide when M_LAN is "V" and 100 otherwise.
            btnSoHD.Width = StartupBase.M_LAN == "V" ? 75 : 100;
            // Any button click that bubbles up from inside GoodsGrid ends the grid's edit mode and
            // accepts the pending cell change, so the edited value is committed to the row.
            GoodsGrid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) => GoodsGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges)));
        }

        bool txtDiaChiFocusable = true;
        DataTable pbTable = null;
        /// <summary>
        /// Runs once the form is loaded. Every step sits in one try block, so the first exception
        /// stops the remaining setup and is only logged.
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FormTrans.currActionTask = ActionTask.Edit;
                // iRow moves to the last row only when there is more than one row and at least one
                // holds: a record is being edited, there are exactly two rows, or M_VIEW_CK is not
                // "1". Example: three rows, no Editing_Stt_Rec and M_VIEW_CK "1" leaves iRow
                // unchanged.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                {
                    if (!string.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec) || StartUpTrans.DsTrans.Tables[0].Rows.Count == 2 || Func.Trim(Sys.Option["M_VIEW_CK"]) != "1")
                    {
                        iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    }
                }
                // FindResource throws when a key is missing, and a wrong type fails the cast;
                // either error lands in the catch below.
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsInEditModeThue = (CodeValueBindingObject)FormMain.FindResource("IsInEditModeThue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                CustomerNameFieldEditable = (CodeValueBindingObject)FormMain.FindResource("CustomerNameFieldEditable");
                SuaThongtinOngBa = (CodeValueBindingObject)FormMain.FindResource("SuaThongtinOngBa");
                SuaThongtinOngBa.Value = StartUpTrans.M_ong_ba == "1";


                // One-way binding, so the form's IsEditMode follows IsInEditMode.Value and never
                // writes back to it.
                Binding b = new Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = BindingMode.OneWay;
                this.SetBinding(IsEditModeProperty, b);

                // When M_CDKH13 is "0" the customer balance and its label become Hidden, which
                // keeps their layout space.
                if (Func.Trim(Sys.Option["M_CDKH13"]) == "0")
                {

                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;
                }

                txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                // With only one status choice the combo box is disabled, since there is nothing to
                // pick.
                if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                    txtStatus.IsEnabled = false;
                FreeCodeFieldLib.InitFreeCodeField(GoodsGrid, StartupBase.Ma_ct, 1);
                FreeCodeFieldLib.InitFreeCodeField(VatGrid, StartupBase.Ma_ct, 2);
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // All three views use the same stt_rec filter so the header and both grids
                    // show one voucher. The filter string is built by concatenating the key inside
                    // quotes.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                    GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                    comNhacviec.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;


                    GoodsGrid.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
                    VatGrid.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;
                    // The ListChanged subscription is made after the view is assigned to
                    // GoodsGrid. It is only made when the header table has rows.
                    StartUpTrans.DsTrans.Tables[1].DefaultView.ListChanged += DefaultView_ListChanged;
                    // The sua_tien flag is true only when the column holds the string "1".
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = true;

                }
                // This subscription is outside the row-count check, so it is made even for an
                // empty dataset.
                GoodsGrid.ViewableRecords.CollectionChanged += NotifyCollectionChanged;

                // This sits outside the row-count check above, so the view is checked here before
                // DefaultView[0] is read.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    // True when the voucher's currency equals the base currency M_MA_NT0.
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                }
                Voucher_Lan0.Value = base.M_LAN.Equals("V");
                SetStatusVisibleField();
                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                    LoadDataDu13();


                SetFocusToolbar();
                // Background priority defers the tab handler until pending higher-priority work
                // has run. It is called with a null event argument.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    TabInfo_SelectionChanged(TabInfo, null);
                }));

                // The first field layout of GoodsGrid, reused by every column-hiding step below.
                var fieldCollection = GoodsGrid.FieldLayouts[0].Fields;
                var ct90 = StartupBase.SysObj.GetOption("M_DC_THUE_CK").ToString();
                // Item-name columns stay visible only when M_DC_THUE_CK is "2" or "3", and address
                // columns only when it is "1" or "3". For example, "3" shows both and "1" shows
                // only the address. Each column is checked with Any before it is indexed.
                if (ct90 != "2" && ct90 != "3")
                {
                    if (fieldCollection.Any(x => x.Name == "ten_vt_t"))
                    {
                        fieldCollection["ten_vt_t"].Visibility = System.Windows.Visibility.Hidden;
                        // Hiding a column takes both Hidden visibility and zero width so that it
                        // leaves no gap in the grid.
                        fieldCollection["ten_vt_t"].Width = new FieldLength(0.0);
                    }
                    if (VatGrid.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt"))
                    {
                        VatGrid.FieldLayouts[0].Fields["ten_vt"].Visibility = System.Windows.Visibility.Hidden;
                        VatGrid.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0.0);
                    }
                }
                // Unlike the checks above, these lookup columns are indexed directly, so the
                // fields must exist in both layouts or an exception ends the load.
                if(Sys.Option["M_LINK_TRACUU_HD"].ToString() != "1")
                {
                    VatGrid.FieldLayouts[0].Fields["link_tracuu"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0.0);
                    VatGrid.FieldLayouts[0].Fields["ma_tracuu"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0.0);

                    GoodsGrid.FieldLayouts[0].Fields["link_tracuu"].Visibility = System.Windows.Visibility.Hidden;
                    GoodsGrid.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0.0);
                    GoodsGrid.FieldLayouts[0].Fields["ma_tracuu"].Visibility = System.Windows.Visibility.Hidden;
                    GoodsGrid.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0.0);
                }
                if (ct90 != "1" && ct90 != "3")
                {
                    if (fieldCollection.Any(x => x.Name == "dia_chi_t"))
                    {
                        fieldCollection["dia_chi_t"].Visibility = System.Windows.Visibility.Hidden;
                        fieldCollection["dia_chi_t"].Width = new FieldLength(0.0);
                    }
                    if (VatGrid.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                    {
                        VatGrid.FieldLayouts[0].Fields["dia_chi"].Visibility = System.Windows.Visibility.Hidden;
                        VatGrid.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0.0);
                    }
                }
                var CtHd04Mau90 = StartupBase.SysObj.GetOption("M_MAU_THUE_CK").ToString();
                // The template-symbol and serial columns are hidden in both grids unless
                // M_MAU_THUE_CK is "1".
                if (CtHd04Mau90 != "1")
                {
                    fieldCollection["kh_mau_hd"].Visibility = System.Windows.Visibility.Hidden;
                    fieldCollection["kh_mau_hd"].Width = new FieldLength(0.0);

                    fieldCollection["so_seri0"].Visibility = System.Windows.Visibility.Hidden;
                    fieldCollection["so_seri0"].Width = new FieldLength(0.0);

                    VatGrid.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0.0);

                    VatGrid.FieldLayouts[0].Fields["so_seri0"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0.0);
                }
                // Defaults to showing unit, quantity and prices. Only the first m_dvt_sl_gia
                // free-code row is checked, and only a false status hides them. No free-code data,
                // or no matching row, keeps the default of 1.
                IsUseDvtSlGia = 1;
                var freeCodeData = SmVcLib4.FreeCodeFieldLib.GetFreeCodeInfo(DalnoLio.StartupBase.Ma_ct);
                if (freeCodeData != null)
                {
                    var dataRowis = freeCodeData.Rows.Cast<DataRow>().Where(r => r["ma_dm"].ToString().Trim() == "m_dvt_sl_gia").ToArray();
                    if (dataRowis.Length > 0 && !Convert.ToBoolean(dataRowis[0]["status"]))
                    {
                        IsUseDvtSlGia = 0;
                        fieldCollection["dvt"].Visibility = System.Windows.Visibility.Hidden;
                        fieldCollection["dvt"].Width = new FieldLength(0.0);

                        fieldCollection["so_luong"].Visibility = System.Windows.Visibility.Hidden;
                        fieldCollection["so_luong"].Width = new FieldLength(0.0);

                        fieldCollection["gia_nt"].Visibility = System.Windows.Visibility.Hidden;
                        fieldCollection["gia_nt"].Width = new FieldLength(0.0);

                        fieldCollection["gia"].Visibility = System.Windows.Visibility.Hidden;
                        fieldCollection["gia"].Width = new FieldLength(0.0);
                    }
                }
                // Collection-on-behalf columns are removed unless M_THU_HO_NCT is "1".
                if (StartUp.M_THU_HO_NCT != "1")
                {

                    fieldCollection["is_tlphi"].Visibility = System.Windows.Visibility.Hidden;
                    fieldCollection["is_tlphi"].Width = new FieldLength(0.0);

                    VatGrid.FieldLayouts[0].Fields["thu_ho"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["thu_ho"].Width = new FieldLength(0.0);

                    VatGrid.FieldLayouts[0].Fields["thu_ho_nt"].Visibility = System.Windows.Visibility.Hidden;
                    VatGrid.FieldLayouts[0].Fields["thu_ho_nt"].Width = new FieldLength(0.0);


                }
                // Called after IsUseDvtSlGia has its final value for this load.
                SetVisibleDvtSlGia();
                if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                // Queued at background priority so it runs after loading finishes. It runs only
                // when DsImpInv's first table has rows: V_Moi starts a new voucher first, then
                // LoadImportFromXML fills it from that dataset.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0)
                    {
                        V_Moi();
                        LoadImportFromXML(StartUp.DsImpInv);
                    }
                }
                    ), DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so the form stays open with whatever
                // setup completed.
                ErrorLog.CatchMessage(ex);
            }

        }

    }

}
