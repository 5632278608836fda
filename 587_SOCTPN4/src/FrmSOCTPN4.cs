using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using static SmVoucherLib.StartUpTrans;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        #region Declaration
        /// <summary>
        /// Static, so the value is shared by every open instance of this form, not kept per window.
        /// </summary>
        public static string
            hinhthuc_tt;
        #endregion
        public string Old_ma_thue = string.Empty;
        public string Old_thue_suat = string.Empty;
        public string ma_so_thue_dmkh = string.Empty;
        #region Get variable
        CodeValueBindingObject Sd2Dvt = new CodeValueBindingObject();
        /// <summary>
        /// Static like hinhthuc_tt, so all open instances of the form read and write the same
        /// edit-mode object.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode = new CodeValueBindingObject();
        CodeValueBindingObject Voucher_Ma_nt0 = new CodeValueBindingObject();
        CodeValueBindingObject Voucher_Lan0 = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedSua_tien = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedPn_gia_tb = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedCo_km = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedCo_ck = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedSua_Thue = new CodeValueBindingObject();
        CodeValueBindingObject IsCheckedSua_tkthue = new CodeValueBindingObject();
        CodeValueBindingObject IsInEInvoice = new CodeValueBindingObject();
        CodeValueBindingObject IsCanEditHTTT = new CodeValueBindingObject();
        CodeValueBindingObject Voucher_Ma_nt1 = new CodeValueBindingObject();
        CodeValueBindingObject CustomerNameFieldEditable = new CodeValueBindingObject();
        CodeValueBindingObject SuaThongtinOngBa = new CodeValueBindingObject();

        private DataSet DsVitual;
        private DataSet dsCheckData;
        private bool sua_ma_kh;
        private string _filterNgayQsPn;

        /// <summary>
        /// Changing this property rewrites the series filter on txtMa_qs_pnf through
        /// StrFilterQsPnPropertyChanged. The default is empty, so the callback does not run until
        /// the first non-empty value is set.
        /// </summary>
#if PASTED_GENERATED_CODE // declared again in FrmSOCTPN4.InitializeComponent.cs, beside the InitializeComponent that builds the window
        public static readonly DependencyProperty StrFilterQsPnProperty = DependencyProperty.Register("StrFilterQsPn", typeof(string), typeof(FrmSOCTPN4),
            new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(StrFilterQsPnPropertyChanged)));
#endif

        public string StrFilterQsPn
        {
            get { return (string)GetValue(StrFilterQsPnProperty); }
            set { SetValue(StrFilterQsPnProperty, value); }
        }

        /// <summary>
        /// Runs only when StrFilterQsPn actually changes, because WPF skips the callback when the
        /// new value equals the old one. Assigning the same filter twice therefore leaves
        /// txtMa_qs_pnf.Filter as it was.
        /// </summary>
        private static void StrFilterQsPnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = d as FrmSOCTPN4;
            if (f != null)
                f.txtMa_qs_pnf.Filter = "ma_cts like '%PNF%' and status = 1 and is_hddt = 0 AND (" + f.StrFilterQsPn + ")";
        }

        /// <summary>
        /// Setting this chain-updates StrFilterQsPn, which in turn updates txtMa_qs_pnf.Filter.
        /// Writing _filterNgayQsPn directly would skip both steps.
        /// </summary>
        private string FilterNgayQnPn
        {
            get { return _filterNgayQsPn; }
            set
            {
                _filterNgayQsPn = value;
                // Visible series are those granted to the current user in dmuserqs, plus any
                // series with no dmuserqs rows at all, which is open to everyone. The extra clause
                // is joined with " AND " only when it is non-empty, so a null or empty value
                // leaves just the access test.
                StrFilterQsPn =
                    "((EXISTS (SELECT * FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs AND [user_id] = " + Sys.User.M_User_Id + ")) OR NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = ma_qs))" +
                    (string.IsNullOrEmpty(_filterNgayQsPn) ? "" : " AND ") + _filterNgayQsPn;
            }
        }

        private FrmCopy _formcopy;
        private DataTable tbltt;
        #endregion

        #region Controls
#if PASTED_GENERATED_CODE // the control fields are declared in FrmSOCTPN4.InitializeComponent.cs, whose InitializeComponent assigns them
        internal FrmSOCTPN4 FormMain;
        internal GridLayout GrdLayout00;
        internal GridLayout GrdLayout10;
        internal System.Windows.Controls.GroupBox gbInfo;
        internal GridLayout GrdLayout25;
        internal System.Windows.Controls.TextBlock tblma_kh;
        internal AutoCompleteTextBox txtMa_kh;
        internal System.Windows.Controls.TextBlock tblTen_kh;
        internal System.Windows.Controls.TextBlock tbldia_chi;
        internal System.Windows.Controls.TextBox txtDia_chi;
        internal System.Windows.Controls.TextBlock tblma_so_thue;
        internal System.Windows.Controls.TextBox txtMaSoThue;
        internal System.Windows.Controls.Image img_mst_info;
        internal System.Windows.Controls.TextBlock tblong_ba;
        internal System.Windows.Controls.TextBox txtOng_ba;
        internal System.Windows.Controls.TextBlock tblso_du_kh;
        internal NumericTextBox txtso_du_kh;
        internal System.Windows.Controls.TextBlock tbldien_giai;
        internal System.Windows.Controls.TextBox txtDien_giai;
        internal System.Windows.Controls.TextBlock tblma_nx;
        internal AutoCompleteTextBox txtMa_nx;
        internal System.Windows.Controls.TextBlock tblTenTK;
        internal System.Windows.Controls.TextBlock tblNVBH;
        internal AutoCompleteTextBox txtMa_bp;
        internal System.Windows.Controls.TextBlock txtTen_bp;
        internal System.Windows.Controls.GroupBox gbVoucher;
        internal GridLayout GrdVoucher;
        internal System.Windows.Controls.TextBlock tblngay_ct_pnf;
        internal DateTextBox txtNgay_ct_pnf;
        internal System.Windows.Controls.TextBlock tblngay_lct;
        internal DateTextBox txtngay_lct;
        internal System.Windows.Controls.TextBlock tblma_qs_pnf;
        internal AutoCompleteTextBox txtMa_qs_pnf;
        internal System.Windows.Controls.TextBlock tblso_ct_pnf;
        internal System.Windows.Controls.TextBox txtSo_ct_pnf;
        internal GridLayout GrdLayoutNT;
        internal System.Windows.Controls.TextBlock tblTy_gia;
        internal AutoCompleteTextBox cbMa_nt;
        internal ExRateTextBox txtTy_gia;
        internal GridLayout GrdLayoutStatus;
        internal System.Windows.Controls.TextBlock tblStatus;
        internal Infragistics.Windows.Editors.XamComboEditor txtStatus;
        internal GridLayout GrdLayout11;
        internal System.Windows.Controls.GroupBox gbTax;
        internal GridLayout GrdLayout27;
        internal System.Windows.Controls.TextBlock tblNgay_ct;
        internal DateTextBox txtNgay_ct;
        internal System.Windows.Controls.TextBlock tblma_qs;
        internal AutoCompleteTextBox txtMa_qs;
        internal System.Windows.Controls.TextBlock tblso_ct;
        internal System.Windows.Controls.TextBox txtSo_ct;
        internal GridLayout GrdLayout40;
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        internal Infragistics.Windows.Controls.TabItemEx tabItemHT;
        internal GridLayout GrdLayoutCT;
        internal DragDropBasicGridView DragDropGrid;
        internal System.Windows.Controls.Grid XamDataGridLayout;
        internal DataGridView GrdCt;
        internal Infragistics.Windows.Controls.TabItemEx tabHDDT;
        internal GridLayout gridlayoutHDDT;
        internal GridLayout gridlayoutHDDT10;
        internal System.Windows.Controls.TextBlock tblsd_hddt_yn;
        internal MaskedTextBox txtsd_hddt_yn;
        internal System.Windows.Controls.TextBlock tblsd_hd_des;
        internal System.Windows.Controls.TextBlock tblmau_hddt;
        internal System.Windows.Controls.TextBox txtmau_hddt;
        internal System.Windows.Controls.TextBlock tblso_seri_hddt;
        internal System.Windows.Controls.TextBox txtky_hieu;
        internal System.Windows.Controls.TextBlock tblso_ct_hddt;
        internal System.Windows.Controls.TextBox txtso_ct_hddt;
        internal System.Windows.Controls.TextBlock tblstatus_hddt;
        internal MaskedTextBox txtstatus;
        internal System.Windows.Controls.TextBlock tblstatus_des;
        internal System.Windows.Controls.TextBlock tblty_gia_hd;
        internal ExRateTextBox txtTy_gia_hd;
        internal System.Windows.Controls.TextBox txtTy_gia_hd1;
        internal System.Windows.Controls.TextBlock tblemail_hddt;
        internal System.Windows.Controls.TextBox txtemail_hddt;
        internal System.Windows.Controls.CheckBox ChkIsRecieve_Mail;
        internal System.Windows.Controls.Button btnHuyHDDT3;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td1;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td1;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td2;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td2;
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td3;
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td3;
        internal System.Windows.Controls.TextBlock tblreason;
        internal System.Windows.Controls.TextBox txtreason;
        internal System.Windows.Controls.TextBlock tblxuly_hddt;
        internal MaskedTextBox txtxuly;
        internal System.Windows.Controls.TextBlock tblxuly_des;
        internal System.Windows.Controls.TextBlock tblghi_chu_hddt;
        internal System.Windows.Controls.TextBox txtghi_chu_hddt;
        internal Infragistics.Windows.Controls.TabItemEx tabItemNote;
        internal GridLayout gridlayout50;
        internal GridLayout Gridbs;
        internal System.Windows.Controls.TextBlock tblma_dv_mua;
        internal System.Windows.Controls.TextBox txtma_dv_mua;
        internal System.Windows.Controls.TextBlock tblso_cmnd;
        internal System.Windows.Controls.TextBox txtso_cmnd;
        internal System.Windows.Controls.TextBlock tblso_hc;
        internal System.Windows.Controls.TextBox txtso_hc;
        internal System.Windows.Controls.TextBlock lbNhom_hh;
        internal System.Windows.Controls.TextBox txtNhom_hh;
        internal System.Windows.Controls.TextBlock tblkh_mau_hd;
        internal AutoCompleteTextBox txtkh_mau_hd;
        internal System.Windows.Controls.TextBlock tblSo_seri0;
        internal System.Windows.Controls.TextBox txtSo_seri0;
        internal System.Windows.Controls.TextBlock tblGhi_chu_thue;
        internal System.Windows.Controls.TextBox txtGc_thue;
        internal System.Windows.Controls.TextBlock tblGhi_chu;
        internal System.Windows.Controls.TextBox txtghi_chu;
        internal System.Windows.Controls.TextBlock tblgc_td4;
        internal System.Windows.Controls.TextBox txtgc_td4;
        internal System.Windows.Controls.TextBlock tblgc_td5;
        internal System.Windows.Controls.TextBox txtgc_td5;
        internal System.Windows.Controls.TextBlock tblgc_td6;
        internal System.Windows.Controls.TextBox txtgc_td6;
        internal System.Windows.Controls.TextBlock tblgc_td7;
        internal System.Windows.Controls.TextBox txtgc_td7;
        internal System.Windows.Controls.TextBlock tblgc_td8;
        internal System.Windows.Controls.TextBox txtgc_td8;
        internal System.Windows.Controls.TextBlock tblgc_td9;
        internal System.Windows.Controls.TextBox txtgc_td9;
        internal System.Windows.Controls.Button btnKH_Thue;
        internal System.Windows.Controls.Button btnCap_nhat;
        internal System.Windows.Controls.CheckBox txtkhong_post_thue_gc;
        internal System.Windows.Controls.CheckBox txtsua_kh_thue;
        internal System.Windows.Controls.GroupBox Grdgroup_gc;
        internal GridLayout GrdInfo_gc;
        internal System.Windows.Controls.TextBlock tblTen_kh_gc;
        internal System.Windows.Controls.TextBox txtTen_kh_gc;
        internal System.Windows.Controls.TextBlock tblDia_chi_gc;
        internal System.Windows.Controls.TextBox txtDia_chi_gc;
        internal System.Windows.Controls.TextBlock tblMa_so_thue_gc;
        internal System.Windows.Controls.TextBox txtMa_so_thue_gc;
        internal System.Windows.Controls.TextBlock tblemail_hddt_gc;
        internal System.Windows.Controls.TextBox txtemail_hddt_gc;
        internal Infragistics.Windows.Controls.TabItemEx tabItemTT;
        internal DragDropBasicGridView DragDropGridTT;
        internal System.Windows.Controls.Grid XamDataGridLayoutTT;
        internal DataGridView GrdTT;
        internal System.Windows.Controls.StackPanel stackIsCheckedSuaTien;
        internal System.Windows.Controls.CheckBox ChkSuaTien;
        internal System.Windows.Controls.CheckBox ChkNhapGiaTB;
        internal System.Windows.Controls.TextBlock tblCtrlTab;
        internal GridLayout GrdLayout12;
        internal System.Windows.Controls.StackPanel stackIsCheckedSuaThue;
        internal System.Windows.Controls.CheckBox ChkSuaHtThue;
        internal System.Windows.Controls.CheckBox ChkSuaTienThue;
        internal System.Windows.Controls.CheckBox ChkTinhThueTruocCK;
        internal System.Windows.Controls.CheckBox ChkThueDauVao;
        internal System.Windows.Controls.CheckBox ChkCo_km;
        internal System.Windows.Controls.CheckBox ChkCo_ck;
        internal System.Windows.Controls.GroupBox gbTotal;
        internal GridLayout GrdLayout30;
        internal GridLayout GrdLayout23;
        internal GridLayout GrdMaThue;
        internal System.Windows.Controls.TextBlock tblMa_thue;
        internal AutoCompleteTextBox txtMa_thue;
        internal System.Windows.Controls.TextBlock tblThue_suat;
        internal NumericTextBox txtThue_suat;
        internal System.Windows.Controls.TextBlock tblTk_thue;
        internal GridLayout GrdTkThue;
        internal AutoCompleteTextBox txtTk_thue_no;
        internal System.Windows.Controls.TextBlock tblPhan_cach;
        internal AutoCompleteTextBox txtTk_thue_co;
        internal System.Windows.Controls.Button btnSoHD;
        internal System.Windows.Controls.StackPanel pnlSo_ct_tt;
        internal System.Windows.Controls.TextBox lblSo_ct_tt;
        internal GridLayout GrdLayout22;
        internal System.Windows.Controls.TextBlock tblHt_tt;
        internal System.Windows.Controls.TextBox txtHt_tt;
        internal System.Windows.Controls.Button btnThongTin;
        internal GridLayout GrdLayout21;
        internal System.Windows.Controls.TextBlock tblT_tien_nt2;
        internal NumericTextBox txtT_Tien_nt2;
        internal System.Windows.Controls.TextBlock tblT_thue_nt;
        internal NumericTextBox txtT_thue_nt;
        internal System.Windows.Controls.TextBlock tblT_ck_nt;
        internal NumericTextBox txtT_ck_nt;
        internal System.Windows.Controls.TextBlock tblt_tt_nt;
        internal NumericTextBox txtT_tt_nt;
        internal GridLayout GrdLayout20;
        internal NumericTextBox txtT_Tien2;
        internal NumericTextBox txtT_thue;
        internal NumericTextBox txtT_ck;
        internal NumericTextBox txtT_tt;
#endif
        #endregion

        /// <summary>
        /// Every read of this property runs a query against dbo.v_dmloai3, so reading it in a loop
        /// or binding costs one round trip per read. It is false whenever the scalar result is
        /// non-null, that is, when the view yields a first row.
        /// </summary>
        public bool IsNotHiden90
        {
            get
            {
                object valueHiden90;
                var cmdHiden90 = new SqlCommand
                {
                    CommandText =
        @"SELECT 1 FROM dbo.v_dmloai3"
                };
                valueHiden90 = Sql.ExcuteScalar(cmdHiden90);

                if (valueHiden90 != null)
                {
                    return false;
                }
                else
                    return true;

            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrmSOCTPN4"/> class.
        /// </summary>
        #region Constructor
        public FrmSOCTPN4()
        {
            // Must run first, because the control fields used below are only assigned by
            // InitializeComponent.
            InitializeComponent();

            // The path is built from the application base directory, so the image must ship in an
            // Images folder next to the executable.
            img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"\Images\MstInfo.png"));
            Loaded += FrmSOCTPN4_Loaded;

            // Hands the series, posting-date, number and currency controls to FormTrans, which
            // works with them through these C_ members. These assignments depend on the controls
            // already existing.
            base.C_QS = txtMa_qs;
            base.C_NgayHT = txtNgay_ct;
            base.C_So_ct = txtSo_ct;
            base.C_Ma_nt = cbMa_nt;
            // For a VND base currency, the row holding txtTy_gia_hd is collapsed to zero height.
            // The row is found with Grid.GetRow, so moving that control to another row in XAML
            // changes which row is hidden.
            if (StartupBase.M_MA_NT0.Equals("VND"))
            {
                gridlayoutHDDT10.RowDefinitions[System.Windows.Controls.Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0, GridUnitType.Pixel);
            }

            if (M_LAN != "V")
            {
                // Non-"V" interface languages get this wider column set. It lists 13 widths, so it
                // must be kept in step with the number of columns GrdLayout27 defines.
                GrdLayout27.SetValue(GridLayout.ColumnWidthsProperty, "70,100,12,80,100,12,70,100,12,75,43,140,*");
            }

            // All four Cm_ events are routed to SetKHThueValue, so the tax-customer values are
            // reapplied after each of them. The handlers are never detached in this constructor.
            Cm_Truoc += SetKHThueValue;
            Cm_Sau += SetKHThueValue;
            Cm_Dau += SetKHThueValue;
            Cm_Cuoi += SetKHThueValue;
        }
        #endregion
    }
}
