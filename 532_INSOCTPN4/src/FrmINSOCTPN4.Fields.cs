using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using Infragistics.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZalsaNex;
using SmVcLib4;
using INSOCTPN4.Components;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using System.Windows.Interop;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Linq.Expressions;
using SmcbnvLib.Components;

namespace INSOCTPN4
{
    /// <summary>
    /// FrmINSOCTPN4
    /// </summary>
    public partial class FrmINSOCTPN4 : FormTrans, global::System.Windows.Markup.IComponentConnector
    {
       
        /// <summary>
        /// Static and public, so one value is shared by every open instance of this form and by any
        /// outside code. Both start at 0 and are not reset per instance.
        /// </summary>
        public static int iRow = 0;
        public static int OldiRow = 0;

        /// <summary>
        /// Shared by all instances and not readonly. Replacing the array or an element changes the
        /// list for every open form. It holds 12 column names.
        /// </summary>
        public static string[] FieldKm = new string[]
                                             {
                                                 "km_ck", "tk_km", "tk_km_i", "t_sl_km", "t_tien_km_nt", "t_tien_km",
                                                 "t_thue_km_nt", "t_thue_km", "tien_tc_nt", "tien_tc", "t_tt_km_nt",
                                                 "t_tt_km"
                                             };

        /// <summary>
        /// Shared by all instances and not readonly, like FieldKm. It holds 8 column names.
        /// </summary>
        public static string[] FieldCk = new string[]
                                             {
                                                 "tk_ck", "tl_ck", "ck", "ck_nt", "t_ck_nt", "t_ck", "t_tien_sau_ck_nt",
                                                 "t_tien_sau_ck"
                                             };

        /// <summary>
        /// Static, so the value survives closing and reopening the form. One instance can see what
        /// another stored.
        /// </summary>
        static string last_stt_rec = "";
        static bool last_group_result = false;

#if PASTED_GENERATED_CODE // the markup compiler generates these fields, InitializeComponent and Connect again from FrmINSOCTPN4.xaml
        /// <summary>
        /// Set in case 1 of Connect to the root element, so it equals this once the markup has
        /// loaded, and null before.
        /// </summary>
        internal FrmINSOCTPN4 FormMain;
        
        
        #line 213 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout00;
        
        #line default
        #line hidden
        
        
        #line 218 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout10;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.GroupBox gbInfo;
        
        #line default
        #line hidden
        
        internal DalnoLio.GridLayout GrdLayout25;
        
        
        #line 259 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_kh;
        
        #line default
        #line hidden
        
        
        #line 262 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_kh;
        
        #line default
        #line hidden
        
        
        #line 280 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblTen_kh;
        
        #line default
        #line hidden
        
        
        #line 301 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tbldia_chi;
        
        #line default
        #line hidden
        
        
        #line 304 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtDia_chi;
        
        #line default
        #line hidden
        
        
        #line 324 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_so_thue;
        
        #line default
        #line hidden
        
        
        #line 327 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtMaSoThue;
        
        #line default
        #line hidden
        
        
        #line 343 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Image img_mst_info;
        
        #line default
        #line hidden
        
        
        #line 349 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblong_ba;
        
        #line default
        #line hidden
        
        
        #line 352 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtOng_ba;
        
        #line default
        #line hidden
        
        
        #line 369 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_du_kh;
        
        #line default
        #line hidden
        
        
        #line 372 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtso_du_kh;
        
        #line default
        #line hidden
        
        
        #line 390 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tbldien_giai;
        
        #line default
        #line hidden
        
        
        #line 393 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtDien_giai;
        
        #line default
        #line hidden
        
        
        #line 408 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_nx;
        
        #line default
        #line hidden
        
        
        #line 411 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_nx;
        
        #line default
        #line hidden
        
        
        #line 429 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblTenTK;
        
        #line default
        #line hidden
        
        
        #line 444 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblNVBH;
        
        #line default
        #line hidden
        
        
        #line 447 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_bp;
        
        #line default
        #line hidden
        
        
        #line 465 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// A TextBlock despite the txt prefix. It shows text and takes no input.
        /// </summary>
        internal System.Windows.Controls.TextBlock txtTen_bp;
        
        #line default
        #line hidden
        
        
        #line 533 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.GroupBox gbVoucher;
        
        #line default
        #line hidden
        
        
        #line 545 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdVoucher;
        
        #line default
        #line hidden
        
        
        #line 549 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblngay_ct_pnf;
        
        #line default
        #line hidden
        
        
        #line 552 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.DateTextBox txtNgay_ct_pnf;
        
        #line default
        #line hidden
        
        
        #line 558 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblngay_lct;
        
        #line default
        #line hidden
        
        
        #line 561 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.DateTextBox txtngay_lct;
        
        #line default
        #line hidden
        
        
        #line 577 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_qs_pnf;
        
        #line default
        #line hidden
        
        
        #line 580 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_qs_pnf;
        
        #line default
        #line hidden
        
        
        #line 611 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_ct_pnf;
        
        #line default
        #line hidden
        
        
        #line 614 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtSo_ct_pnf;
        
        #line default
        #line hidden
        
        
        #line 640 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayoutNT;
        
        #line default
        #line hidden
        
        
        #line 646 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblTy_gia;
        
        #line default
        #line hidden
        
        
        #line 649 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox cbMa_nt;
        
        #line default
        #line hidden
        
        
        #line 666 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.ExRateTextBox txtTy_gia;
        
        #line default
        #line hidden
        
        
        #line 704 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayoutStatus;
        
        #line default
        #line hidden
        
        
        #line 707 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblStatus;
        
        #line default
        #line hidden
        
        
        #line 710 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// txtStatus, a XamComboEditor, and txtstatus, a MaskedTextBox, differ only by case. C#
        /// treats them as two fields, so check the case when editing either one.
        /// </summary>
        internal Infragistics.Windows.Editors.XamComboEditor txtStatus;
        
        #line default
        #line hidden
        
        
        #line 732 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout11;
        
        #line default
        #line hidden
        
        
        #line 758 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.GroupBox gbTax;
        
        #line default
        #line hidden
        
        
        #line 768 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout27;
        
        #line default
        #line hidden
        
        
        #line 772 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblNgay_ct;
        
        #line default
        #line hidden
        
        
        #line 775 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.DateTextBox txtNgay_ct;
        
        #line default
        #line hidden
        
        
        #line 781 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_qs;
        
        #line default
        #line hidden
        
        
        #line 784 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_qs;
        
        #line default
        #line hidden
        
        
        #line 800 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_ct;
        
        #line default
        #line hidden
        
        
        #line 803 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtSo_ct;
        
        #line default
        #line hidden
        
        
        #line 856 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout40;
        
        #line default
        #line hidden
        
        
        #line 1780 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        
        #line default
        #line hidden
        
        
        #line 1781 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.TabItemEx tabItemHT;
        
        #line default
        #line hidden
        
        
        #line 1783 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayoutCT;
        
        #line default
        #line hidden
        
        
        #line 1785 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.DragDropBasicGridView DragDropGrid;
        
        #line default
        #line hidden
        
        
        #line 1788 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Grid XamDataGridLayout;
        
        #line default
        #line hidden
        
        
        #line 1790 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.DataGridView GrdCt;
        
        #line default
        #line hidden
        
        
        #line 1916 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.TabItemEx tabItemGopVt;
        
        #line default
        #line hidden
        
        
        #line 1919 "..\..\INSOCTPN4.xaml"
        internal INSOCTPN4.Components.CTGopVT grdctGopVt;
        
        #line default
        #line hidden
        
        
        #line 1982 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.TabItemEx tabHDDT;
        
        #line default
        #line hidden
        
        
        #line 1985 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout gridlayoutHDDT;
        
        #line default
        #line hidden
        
        
        #line 1986 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout gridlayoutHDDT10;
        
        #line default
        #line hidden
        
        
        #line 1987 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblsd_hddt_yn;
        
        #line default
        #line hidden
        
        
        #line 1990 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.MaskedTextBox txtsd_hddt_yn;
        
        #line default
        #line hidden
        
        
        #line 1996 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblsd_hd_des;
        
        #line default
        #line hidden
        
        
        #line 2000 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblmau_hddt;
        
        #line default
        #line hidden
        
        
        #line 2003 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtmau_hddt;
        
        #line default
        #line hidden
        
        
        #line 2015 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_seri_hddt;
        
        #line default
        #line hidden
        
        
        #line 2018 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtky_hieu;
        
        #line default
        #line hidden
        
        
        #line 2022 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_ct_hddt;
        
        #line default
        #line hidden
        
        
        #line 2025 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtso_ct_hddt;
        
        #line default
        #line hidden
        
        
        #line 2029 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblstatus_hddt;
        
        #line default
        #line hidden
        
        
        #line 2032 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// Differs from txtStatus only in case. This is the MaskedTextBox on the tabHDDT tab.
        /// </summary>
        internal DalnoLio.MaskedTextBox txtstatus;
        
        #line default
        #line hidden
        
        
        #line 2035 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblstatus_des;
        
        #line default
        #line hidden
        
        
        #line 2042 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblty_gia_hd;
        
        #line default
        #line hidden
        
        
        #line 2045 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.ExRateTextBox txtTy_gia_hd;
        
        #line default
        #line hidden
        
        
        #line 2047 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtTy_gia_hd1;
        
        #line default
        #line hidden
        
        
        #line 2053 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblemail_hddt;
        
        #line default
        #line hidden
        
        
        #line 2056 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtemail_hddt;
        
        #line default
        #line hidden
        
        
        #line 2059 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkIsRecieve_Mail;
        
        #line default
        #line hidden
        
        
        #line 2062 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Button btnHuyHDDT3;
        
        #line default
        #line hidden
        
        
        #line 2067 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td1;
        
        #line default
        #line hidden
        
        
        #line 2070 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td1;
        
        #line default
        #line hidden
        
        
        #line 2078 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td2;
        
        #line default
        #line hidden
        
        
        #line 2081 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td2;
        
        #line default
        #line hidden
        
        
        #line 2089 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblm_gc_hddt_td3;
        
        #line default
        #line hidden
        
        
        #line 2092 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtm_gc_hddt_td3;
        
        #line default
        #line hidden
        
        
        #line 2111 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblreason;
        
        #line default
        #line hidden
        
        
        #line 2114 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtreason;
        
        #line default
        #line hidden
        
        
        #line 2118 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblxuly_hddt;
        
        #line default
        #line hidden
        
        
        #line 2121 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.MaskedTextBox txtxuly;
        
        #line default
        #line hidden
        
        
        #line 2124 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblxuly_des;
        
        #line default
        #line hidden
        
        
        #line 2132 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblghi_chu_hddt;
        
        #line default
        #line hidden
        
        
        #line 2136 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtghi_chu_hddt;
        
        #line default
        #line hidden
        
        
        #line 2149 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.TabItemEx tabItemNote;
        
        #line default
        #line hidden
        
        
        #line 2152 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout gridlayout50;
        
        #line default
        #line hidden
        
        
        #line 2153 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout Gridbs;
        
        #line default
        #line hidden
        
        
        #line 2154 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblma_dv_mua;
        
        #line default
        #line hidden
        
        
        #line 2157 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtma_dv_mua;
        
        #line default
        #line hidden
        
        
        #line 2161 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_cmnd;
        
        #line default
        #line hidden
        
        
        #line 2164 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtso_cmnd;
        
        #line default
        #line hidden
        
        
        #line 2168 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblso_hc;
        
        #line default
        #line hidden
        
        
        #line 2171 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtso_hc;
        
        #line default
        #line hidden
        
        
        #line 2181 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock lbNhom_hh;
        
        #line default
        #line hidden
        
        
        #line 2184 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtNhom_hh;
        
        #line default
        #line hidden
        
        
        #line 2188 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblkh_mau_hd;
        
        #line default
        #line hidden
        
        
        #line 2191 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtkh_mau_hd;
        
        #line default
        #line hidden
        
        
        #line 2195 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblSo_seri0;
        
        #line default
        #line hidden
        
        
        #line 2198 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtSo_seri0;
        
        #line default
        #line hidden
        
        
        #line 2202 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblGhi_chu_thue;
        
        #line default
        #line hidden
        
        
        #line 2205 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtGc_thue;
        
        #line default
        #line hidden
        
        
        #line 2217 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblGhi_chu;
        
        #line default
        #line hidden
        
        
        #line 2220 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtghi_chu;
        
        #line default
        #line hidden
        
        
        #line 2224 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td4;
        
        #line default
        #line hidden
        
        
        #line 2227 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td4;
        
        #line default
        #line hidden
        
        
        #line 2231 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td5;
        
        #line default
        #line hidden
        
        
        #line 2234 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td5;
        
        #line default
        #line hidden
        
        
        #line 2238 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td6;
        
        #line default
        #line hidden
        
        
        #line 2241 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td6;
        
        #line default
        #line hidden
        
        
        #line 2245 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td7;
        
        #line default
        #line hidden
        
        
        #line 2248 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td7;
        
        #line default
        #line hidden
        
        
        #line 2256 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td8;
        
        #line default
        #line hidden
        
        
        #line 2259 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td8;
        
        #line default
        #line hidden
        
        
        #line 2267 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblgc_td9;
        
        #line default
        #line hidden
        
        
        #line 2270 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtgc_td9;
        
        #line default
        #line hidden
        
        
        #line 2274 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Button btnDinhkem;
        
        #line default
        #line hidden
        
        
        #line 2277 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Button btnKH_Thue;
        
        #line default
        #line hidden
        
        
        #line 2280 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Button btnCap_nhat;
        
        #line default
        #line hidden
        
        
        #line 2282 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// A CheckBox despite the txt prefix. Read IsChecked, not Text.
        /// </summary>
        internal System.Windows.Controls.CheckBox txtkhong_post_thue_gc;
        
        #line default
        #line hidden
        
        
        #line 2285 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// A CheckBox despite the txt prefix. Its Checked and Unchecked handlers are attached in
        /// Connect.
        /// </summary>
        internal System.Windows.Controls.CheckBox txtsua_kh_thue;
        
        #line default
        #line hidden
        
        
        #line 2292 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.GroupBox Grdgroup_gc;
        
        #line default
        #line hidden
        
        
        #line 2294 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdInfo_gc;
        
        #line default
        #line hidden
        
        
        #line 2297 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblTen_kh_gc;
        
        #line default
        #line hidden
        
        
        #line 2300 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtTen_kh_gc;
        
        #line default
        #line hidden
        
        
        #line 2304 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblDia_chi_gc;
        
        #line default
        #line hidden
        
        
        #line 2307 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtDia_chi_gc;
        
        #line default
        #line hidden
        
        
        #line 2311 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblMa_so_thue_gc;
        
        #line default
        #line hidden
        
        
        #line 2314 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtMa_so_thue_gc;
        
        #line default
        #line hidden
        
        
        #line 2318 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblemail_hddt_gc;
        
        #line default
        #line hidden
        
        
        #line 2321 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtemail_hddt_gc;
        
        #line default
        #line hidden
        
        
        #line 2325 "..\..\INSOCTPN4.xaml"
        internal Infragistics.Windows.Controls.TabItemEx tabNhacviec;
        
        #line default
        #line hidden
        
        
        #line 2327 "..\..\INSOCTPN4.xaml"
        internal SmcbnvLib.Components.VcNhacviec comNhacviec;
        
        #line default
        #line hidden
        
        
        #line 2332 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.StackPanel stackIsCheckedSuaTien;
        
        #line default
        #line hidden
        
        
        #line 2334 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkSuaTien;
        
        #line default
        #line hidden
        
        
        #line 2337 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkNhapGiaTB;
        
        #line default
        #line hidden
        
        
        #line 2340 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblCtrlTab;
        
        #line default
        #line hidden
        
        
        #line 2343 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout12;
        
        #line default
        #line hidden
        
        
        #line 2345 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.StackPanel stackIsCheckedSuaThue;
        
        #line default
        #line hidden
        
        
        #line 2347 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkSuaHtThue;
        
        #line default
        #line hidden
        
        
        #line 2350 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkSuaTienThue;
        
        #line default
        #line hidden
        
        
        #line 2353 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkTinhThueTruocCK;
        
        #line default
        #line hidden
        
        
        #line 2356 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkCo_km;
        
        #line default
        #line hidden
        
        
        #line 2359 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.CheckBox ChkCo_ck;
        
        #line default
        #line hidden
        
        
        #line 2362 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.GroupBox gbTotal;
        
        #line default
        #line hidden
        
        
        #line 2364 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout30;
        
        #line default
        #line hidden
        
        
        #line 2365 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout23;
        
        #line default
        #line hidden
        
        
        #line 2367 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdMaThue;
        
        #line default
        #line hidden
        
        
        #line 2368 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblMa_thue;
        
        #line default
        #line hidden
        
        
        #line 2371 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_thue;
        
        #line default
        #line hidden
        
        
        #line 2378 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblThue_suat;
        
        #line default
        #line hidden
        
        
        #line 2381 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtThue_suat;
        
        #line default
        #line hidden
        
        
        #line 2386 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblTk_thue;
        
        #line default
        #line hidden
        
        
        #line 2388 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdTkThue;
        
        #line default
        #line hidden
        
        
        #line 2390 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtTk_thue_no;
        
        #line default
        #line hidden
        
        
        #line 2393 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblPhan_cach;
        
        #line default
        #line hidden
        
        
        #line 2396 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.AutoCompleteTextBox txtTk_thue_co;
        
        #line default
        #line hidden
        
        
        #line 2401 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.Button btnSoHD;
        
        #line default
        #line hidden
        
        
        #line 2403 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.StackPanel pnlSo_ct_tt;
        
        #line default
        #line hidden
        
        
        #line 2406 "..\..\INSOCTPN4.xaml"
        /// <summary>
        /// A TextBox despite the lbl prefix, and TextChanged is attached to it in Connect.
        /// </summary>
        internal System.Windows.Controls.TextBox lblSo_ct_tt;
        
        #line default
        #line hidden
        
        
        #line 2411 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout22;
        
        #line default
        #line hidden
        
        
        #line 2414 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblHt_tt;
        
        #line default
        #line hidden
        
        
        #line 2417 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBox txtHt_tt;
        
        #line default
        #line hidden
        
        
        #line 2425 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout21;
        
        #line default
        #line hidden
        
        
        #line 2428 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblT_tien_nt2;
        
        #line default
        #line hidden
        
        
        #line 2431 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_Tien_nt2;
        
        #line default
        #line hidden
        
        
        #line 2434 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblT_thue_nt;
        
        #line default
        #line hidden
        
        
        #line 2437 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_thue_nt;
        
        #line default
        #line hidden
        
        
        #line 2441 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblT_ck_nt;
        
        #line default
        #line hidden
        
        
        #line 2444 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_ck_nt;
        
        #line default
        #line hidden
        
        
        #line 2448 "..\..\INSOCTPN4.xaml"
        internal System.Windows.Controls.TextBlock tblt_tt_nt;
        
        #line default
        #line hidden
        
        
        #line 2451 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_tt_nt;
        
        #line default
        #line hidden
        
        
        #line 2456 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.GridLayout GrdLayout20;
        
        #line default
        #line hidden
        
        
        #line 2458 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_Tien2;
        
        #line default
        #line hidden
        
        
        #line 2461 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_thue;
        
        #line default
        #line hidden
        
        
        #line 2464 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_ck;
        
        #line default
        #line hidden
        
        
        #line 2467 "..\..\INSOCTPN4.xaml"
        internal DalnoLio.NumericTextBox txtT_tt;
        
        #line default
        #line hidden
        
        /// <summary>
        /// Set the first time InitializeComponent runs, so repeated calls load the markup and
        /// connect fields and handlers once only.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/INSOCTPN4;component/insoctpn4.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\INSOCTPN4.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Implemented explicitly, so it can only be called through IComponentConnector, never as a
        /// member of the form. Loading the markup calls it once per connected element, after which
        /// each field holds its element.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Each connectionId stands for one named element or event hookup in INSOCTPN4.xaml,
            // and the number and element must stay paired. Every cast throws InvalidCastException
            // if the element type in the markup no longer matches the field type.
            switch (connectionId)
            {
            case 1:
            // The root element of INSOCTPN4.xaml is this form itself, so FormMain always refers to
            // this instance.
            this.FormMain = ((FrmINSOCTPN4)(target));
            
            #line 12 "..\..\INSOCTPN4.xaml"
            // The record commands all go to the root element of the form. Each Cm_ event is paired
            // with one V_ handler: first, previous, next, last, new, edit, copy, accept, cancel,
            // delete, view, search and print. Swapping two names here changes what a toolbar
            // command does without any compile error.
            this.FormMain.Cm_Dau += new SmVcLib4.FormTrans.Execute(this.V_Dau);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Truoc += new SmVcLib4.FormTrans.Execute(this.V_Truoc);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Sau += new SmVcLib4.FormTrans.Execute(this.V_Sau);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Cuoi += new SmVcLib4.FormTrans.Execute(this.V_Cuoi);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Moi += new SmVcLib4.FormTrans.Execute(this.V_Moi);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Sua += new SmVcLib4.FormTrans.Execute(this.V_Sua);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Copy += new SmVcLib4.FormTrans.Execute(this.V_Copy);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Nhan += new SmVcLib4.FormTrans.Execute(this.V_Nhan);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Huy += new SmVcLib4.FormTrans.Execute(this.V_Huy);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Xoa += new SmVcLib4.FormTrans.Execute(this.V_Xoa);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Xem += new SmVcLib4.FormTrans.Execute(this.V_Xem);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_Tim += new SmVcLib4.FormTrans.Execute(this.V_Tim);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Cm_In += new SmVcLib4.FormTrans.Execute(this.V_In);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            this.FormMain.Loaded += new System.Windows.RoutedEventHandler(this.FrmINSOCTPN4_Loaded);
            
            #line default
            #line hidden
            
            #line 12 "..\..\INSOCTPN4.xaml"
            // EditModeEnded here is the FormTrans event with the OnEditMode delegate, not the grid
            // event of a similar name wired in case 59.
            this.FormMain.EditModeEnded += new SmVcLib4.FormTrans.OnEditMode(this.FormMain_EditModeEnded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.GrdLayout00 = ((DalnoLio.GridLayout)(target));
            return;
            case 3:
            this.GrdLayout10 = ((DalnoLio.GridLayout)(target));
            return;
            case 4:
            this.gbInfo = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 5:
            this.GrdLayout25 = ((DalnoLio.GridLayout)(target));
            return;
            case 6:
            this.tblma_kh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            // PreviewLostFocus uses the AutoCompleteTextBox.Lost_Focus delegate, not a
            // RoutedEventHandler. A handler moved to the plain LostFocus event needs a different
            // signature.
            this.txtMa_kh = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 262 "..\..\INSOCTPN4.xaml"
            this.txtMa_kh.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_kh_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 8:
            this.tblTen_kh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.tbldia_chi = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.txtDia_chi = ((System.Windows.Controls.TextBox)(target));
            
            #line 304 "..\..\INSOCTPN4.xaml"
            this.txtDia_chi.GotFocus += new System.Windows.RoutedEventHandler(this.txtDia_chi_GotFocus);
            
            #line default
            #line hidden
            return;
            case 11:
            this.tblma_so_thue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.txtMaSoThue = ((System.Windows.Controls.TextBox)(target));
            return;
            // This TextBlock has no field. Its handlers are attached straight to the target, so
            // code-behind can reach it only through the event sender.
            case 13:
            
            #line 333 "..\..\INSOCTPN4.xaml"
            ((System.Windows.Controls.TextBlock)(target)).ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.btn_mst_update_ToolTipOpening);
            
            #line default
            #line hidden
            
            #line 334 "..\..\INSOCTPN4.xaml"
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TextBlock_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 14:
            this.img_mst_info = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.tblong_ba = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.txtOng_ba = ((System.Windows.Controls.TextBox)(target));
            return;
            case 17:
            this.tblso_du_kh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.txtso_du_kh = ((DalnoLio.NumericTextBox)(target));
            return;
            case 19:
            this.tbldien_giai = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.txtDien_giai = ((System.Windows.Controls.TextBox)(target));
            return;
            case 21:
            this.tblma_nx = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.txtMa_nx = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 411 "..\..\INSOCTPN4.xaml"
            this.txtMa_nx.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_nx_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 23:
            this.tblTenTK = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.tblNVBH = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            this.txtMa_bp = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 447 "..\..\INSOCTPN4.xaml"
            this.txtMa_bp.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_bp_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 26:
            this.txtTen_bp = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.gbVoucher = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 28:
            this.GrdVoucher = ((DalnoLio.GridLayout)(target));
            return;
            case 29:
            this.tblngay_ct_pnf = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 30:
            // The cast to UIElement subscribes to the routed LostFocus declared on UIElement, even
            // if DateTextBox declares a member of the same name. The same holds for the GotFocus
            // and LostFocus casts on the other DateTextBox, ExRateTextBox, MaskedTextBox and
            // NumericTextBox fields.
            this.txtNgay_ct_pnf = ((DalnoLio.DateTextBox)(target));
            
            #line 552 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtNgay_ct_pnf)).LostFocus += new System.Windows.RoutedEventHandler(this.txtNgay_ct_pnf_LostFocus);
            
            #line default
            #line hidden
            return;
            case 31:
            this.tblngay_lct = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 32:
            this.txtngay_lct = ((DalnoLio.DateTextBox)(target));
            
            #line 561 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtngay_lct)).GotFocus += new System.Windows.RoutedEventHandler(this.txtngay_lct_GotFocus);
            
            #line default
            #line hidden
            
            #line 561 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtngay_lct)).LostFocus += new System.Windows.RoutedEventHandler(this.txtngay_lct_LostFocus);
            
            #line default
            #line hidden
            return;
            case 33:
            this.tblma_qs_pnf = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.txtMa_qs_pnf = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 580 "..\..\INSOCTPN4.xaml"
            this.txtMa_qs_pnf.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_qs_pnf_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 35:
            this.tblso_ct_pnf = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 36:
            this.txtSo_ct_pnf = ((System.Windows.Controls.TextBox)(target));
            
            #line 614 "..\..\INSOCTPN4.xaml"
            this.txtSo_ct_pnf.GotFocus += new System.Windows.RoutedEventHandler(this.txtSo_ct_pnf_GotFocus);
            
            #line default
            #line hidden
            return;
            case 37:
            this.GrdLayoutNT = ((DalnoLio.GridLayout)(target));
            return;
            case 38:
            this.tblTy_gia = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 39:
            this.cbMa_nt = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 649 "..\..\INSOCTPN4.xaml"
            this.cbMa_nt.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.cbMa_nt_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 40:
            this.txtTy_gia = ((DalnoLio.ExRateTextBox)(target));
            
            #line 666 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtTy_gia)).GotFocus += new System.Windows.RoutedEventHandler(this.txtTy_gia_GotFocus);
            
            #line default
            #line hidden
            
            #line 666 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtTy_gia)).LostFocus += new System.Windows.RoutedEventHandler(this.txtTy_gia_LostFocus);
            
            #line default
            #line hidden
            return;
            case 41:
            this.GrdLayoutStatus = ((DalnoLio.GridLayout)(target));
            return;
            case 42:
            this.tblStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 43:
            this.txtStatus = ((Infragistics.Windows.Editors.XamComboEditor)(target));
            return;
            case 44:
            this.GrdLayout11 = ((DalnoLio.GridLayout)(target));
            return;
            case 45:
            this.gbTax = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 46:
            this.GrdLayout27 = ((DalnoLio.GridLayout)(target));
            return;
            case 47:
            this.tblNgay_ct = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 48:
            this.txtNgay_ct = ((DalnoLio.DateTextBox)(target));
            return;
            case 49:
            this.tblma_qs = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 50:
            this.txtMa_qs = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 784 "..\..\INSOCTPN4.xaml"
            this.txtMa_qs.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_qs_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 51:
            this.tblso_ct = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 52:
            this.txtSo_ct = ((System.Windows.Controls.TextBox)(target));
            return;
            case 53:
            this.GrdLayout40 = ((DalnoLio.GridLayout)(target));
            return;
            case 54:
            // SelectionChanged is a bubbling routed event. A combo box or list inside any tab also
            // raises it through TabInfo, so this handler runs for those selections as well as for
            // tab switches. Check the event source before treating it as a tab change.
            this.TabInfo = ((Infragistics.Windows.Controls.XamTabControl)(target));
            
            #line 1780 "..\..\INSOCTPN4.xaml"
            ((System.Windows.Controls.Primitives.Selector)(this.TabInfo)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabInfo_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 55:
            this.tabItemHT = ((Infragistics.Windows.Controls.TabItemEx)(target));
            return;
            case 56:
            this.GrdLayoutCT = ((DalnoLio.GridLayout)(target));
            return;
            case 57:
            this.DragDropGrid = ((DalnoLio.DragDropBasicGridView)(target));
            return;
            case 58:
            this.XamDataGridLayout = ((System.Windows.Controls.Grid)(target));
            return;
            case 59:
            // The handler named GrdCt_EditModeEnded is attached to PreviewEditModeEnded, not to an
            // EditModeEnded event. A rename or move must keep it on the preview event.
            this.GrdCt = ((DalnoLio.DataGridView)(target));
            
            #line 1791 "..\..\INSOCTPN4.xaml"
            this.GrdCt.PreviewEditModeEnded += new DalnoLio.DataGridView.PreEditModeEnded(this.GrdCt_EditModeEnded);
            
            #line default
            #line hidden
            
            #line 1792 "..\..\INSOCTPN4.xaml"
            ((Infragistics.Windows.DataPresenter.DataPresenterBase)(this.GrdCt)).EditModeStarting += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeStartingEventArgs>(this.GrdCt_EditModeStarting);
            
            #line default
            #line hidden
            
            #line 1793 "..\..\INSOCTPN4.xaml"
            ((Infragistics.Windows.DataPresenter.DataPresenterBase)(this.GrdCt)).CellDeactivating += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.CellDeactivatingEventArgs>(this.GrdCt_CellDeactivating);
            
            #line default
            #line hidden
            
            #line 1794 "..\..\INSOCTPN4.xaml"
            ((Infragistics.Windows.DataPresenter.DataPresenterBase)(this.GrdCt)).EditModeStarted += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs>(this.GrdCt_EditModeStarted);
            
            #line default
            #line hidden
            
            #line 1896 "..\..\INSOCTPN4.xaml"
            this.GrdCt.AddNewRecord += new DalnoLio.DataGridView.AddNewRecordHandle(this.GrdCt_AddNewRecord);
            
            #line default
            #line hidden
            
            #line 1903 "..\..\INSOCTPN4.xaml"
            // Keep PreviewKeyDown, KeyDown and KeyUp in mind together. PreviewKeyDown tunnels and
            // runs before the grid or its cell editor sees the key, while KeyDown only arrives for
            // keys nobody marked handled on the way.
            this.GrdCt.RecordDelete += new DalnoLio.DataGridView.RecordsDeleteHandle(this.GrdCt_RecordDelete);
            
            #line default
            #line hidden
            
            #line 1908 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.GrdCt)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_PreviewKeyDown);
            
            #line default
            #line hidden
            
            #line 1909 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.GrdCt)).KeyUp += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyUp);
            
            #line default
            #line hidden
            
            #line 1912 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.GrdCt)).KeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyDown);
            
            #line default
            #line hidden
            return;
            case 60:
            this.tabItemGopVt = ((Infragistics.Windows.Controls.TabItemEx)(target));
            return;
            case 61:
            // The field type is the CTGopVT component, so the cast fails if that tab holds any
            // other control.
            this.grdctGopVt = ((INSOCTPN4.Components.CTGopVT)(target));
            return;
            case 62:
            this.tabHDDT = ((Infragistics.Windows.Controls.TabItemEx)(target));
            return;
            case 63:
            this.gridlayoutHDDT = ((DalnoLio.GridLayout)(target));
            return;
            case 64:
            this.gridlayoutHDDT10 = ((DalnoLio.GridLayout)(target));
            return;
            case 65:
            this.tblsd_hddt_yn = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 66:
            this.txtsd_hddt_yn = ((DalnoLio.MaskedTextBox)(target));
            
            #line 1990 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtsd_hddt_yn)).LostFocus += new System.Windows.RoutedEventHandler(this.txtsd_hddt_yn_LostFocus);
            
            #line default
            #line hidden
            return;
            case 67:
            this.tblsd_hd_des = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 68:
            this.tblmau_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 69:
            this.txtmau_hddt = ((System.Windows.Controls.TextBox)(target));
            return;
            case 70:
            this.tblso_seri_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 71:
            this.txtky_hieu = ((System.Windows.Controls.TextBox)(target));
            return;
            case 72:
            this.tblso_ct_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 73:
            this.txtso_ct_hddt = ((System.Windows.Controls.TextBox)(target));
            return;
            case 74:
            this.tblstatus_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 75:
            this.txtstatus = ((DalnoLio.MaskedTextBox)(target));
            return;
            case 76:
            this.tblstatus_des = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 77:
            this.tblty_gia_hd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 78:
            this.txtTy_gia_hd = ((DalnoLio.ExRateTextBox)(target));
            return;
            case 79:
            this.txtTy_gia_hd1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 80:
            this.tblemail_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 81:
            this.txtemail_hddt = ((System.Windows.Controls.TextBox)(target));
            // Click is used rather than Checked or Unchecked, so setting IsChecked from code does
            // not run ChkIsRecieve_Mail_Click.
            return;
            case 82:
            this.ChkIsRecieve_Mail = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2059 "..\..\INSOCTPN4.xaml"
            this.ChkIsRecieve_Mail.Click += new System.Windows.RoutedEventHandler(this.ChkIsRecieve_Mail_Click);
            
            #line default
            #line hidden
            return;
            case 83:
            this.btnHuyHDDT3 = ((System.Windows.Controls.Button)(target));
            
            #line 2062 "..\..\INSOCTPN4.xaml"
            this.btnHuyHDDT3.Click += new System.Windows.RoutedEventHandler(this.btnHuyHDDT3_Click);
            
            #line default
            #line hidden
            return;
            case 84:
            this.tblm_gc_hddt_td1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 85:
            this.txtm_gc_hddt_td1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 86:
            this.tblm_gc_hddt_td2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 87:
            this.txtm_gc_hddt_td2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 88:
            this.tblm_gc_hddt_td3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 89:
            this.txtm_gc_hddt_td3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 90:
            this.tblreason = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 91:
            this.txtreason = ((System.Windows.Controls.TextBox)(target));
            return;
            case 92:
            this.tblxuly_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 93:
            this.txtxuly = ((DalnoLio.MaskedTextBox)(target));
            return;
            case 94:
            this.tblxuly_des = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 95:
            this.tblghi_chu_hddt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 96:
            this.txtghi_chu_hddt = ((System.Windows.Controls.TextBox)(target));
            
            #line 2143 "..\..\INSOCTPN4.xaml"
            this.txtghi_chu_hddt.LostFocus += new System.Windows.RoutedEventHandler(this.txtghi_chu_hddt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 97:
            this.tabItemNote = ((Infragistics.Windows.Controls.TabItemEx)(target));
            return;
            case 98:
            this.gridlayout50 = ((DalnoLio.GridLayout)(target));
            return;
            case 99:
            this.Gridbs = ((DalnoLio.GridLayout)(target));
            return;
            case 100:
            this.tblma_dv_mua = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 101:
            this.txtma_dv_mua = ((System.Windows.Controls.TextBox)(target));
            return;
            case 102:
            this.tblso_cmnd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 103:
            this.txtso_cmnd = ((System.Windows.Controls.TextBox)(target));
            return;
            case 104:
            this.tblso_hc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 105:
            this.txtso_hc = ((System.Windows.Controls.TextBox)(target));
            return;
            case 106:
            this.lbNhom_hh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 107:
            this.txtNhom_hh = ((System.Windows.Controls.TextBox)(target));
            return;
            case 108:
            this.tblkh_mau_hd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 109:
            this.txtkh_mau_hd = ((DalnoLio.AutoCompleteTextBox)(target));
            return;
            case 110:
            this.tblSo_seri0 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 111:
            this.txtSo_seri0 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 112:
            this.tblGhi_chu_thue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.txtGc_thue = ((System.Windows.Controls.TextBox)(target));
            return;
            case 114:
            this.tblGhi_chu = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 115:
            this.txtghi_chu = ((System.Windows.Controls.TextBox)(target));
            return;
            case 116:
            this.tblgc_td4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 117:
            this.txtgc_td4 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 118:
            this.tblgc_td5 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 119:
            this.txtgc_td5 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 120:
            this.tblgc_td6 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 121:
            this.txtgc_td6 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 122:
            this.tblgc_td7 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 123:
            this.txtgc_td7 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 124:
            this.tblgc_td8 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 125:
            this.txtgc_td8 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 126:
            this.tblgc_td9 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 127:
            this.txtgc_td9 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 128:
            this.btnDinhkem = ((System.Windows.Controls.Button)(target));
            
            #line 2274 "..\..\INSOCTPN4.xaml"
            this.btnDinhkem.Click += new System.Windows.RoutedEventHandler(this.btnDinhkem_Click);
            
            #line default
            #line hidden
            return;
            case 129:
            this.btnKH_Thue = ((System.Windows.Controls.Button)(target));
            
            #line 2277 "..\..\INSOCTPN4.xaml"
            this.btnKH_Thue.Click += new System.Windows.RoutedEventHandler(this.btnKH_Thue_Click);
            
            #line default
            #line hidden
            return;
            case 130:
            this.btnCap_nhat = ((System.Windows.Controls.Button)(target));
            
            #line 2280 "..\..\INSOCTPN4.xaml"
            this.btnCap_nhat.Click += new System.Windows.RoutedEventHandler(this.btnCap_nhat_Click);
            
            #line default
            #line hidden
            return;
            case 131:
            this.txtkhong_post_thue_gc = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 132:
            // Only Checked and Unchecked are attached, so these handlers also run when IsChecked
            // is set from code, for example while a record is loaded into the form.
            this.txtsua_kh_thue = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2285 "..\..\INSOCTPN4.xaml"
            this.txtsua_kh_thue.Checked += new System.Windows.RoutedEventHandler(this.txtsua_kh_thue_Checked);
            
            #line default
            #line hidden
            
            #line 2287 "..\..\INSOCTPN4.xaml"
            this.txtsua_kh_thue.Unchecked += new System.Windows.RoutedEventHandler(this.txtsua_kh_thue_Unchecked);
            
            #line default
            #line hidden
            return;
            case 133:
            this.Grdgroup_gc = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 134:
            this.GrdInfo_gc = ((DalnoLio.GridLayout)(target));
            return;
            case 135:
            this.tblTen_kh_gc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 136:
            this.txtTen_kh_gc = ((System.Windows.Controls.TextBox)(target));
            return;
            case 137:
            this.tblDia_chi_gc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 138:
            this.txtDia_chi_gc = ((System.Windows.Controls.TextBox)(target));
            return;
            case 139:
            this.tblMa_so_thue_gc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 140:
            this.txtMa_so_thue_gc = ((System.Windows.Controls.TextBox)(target));
            return;
            case 141:
            this.tblemail_hddt_gc = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 142:
            this.txtemail_hddt_gc = ((System.Windows.Controls.TextBox)(target));
            return;
            case 143:
            this.tabNhacviec = ((Infragistics.Windows.Controls.TabItemEx)(target));
            return;
            case 144:
            // The field type is VcNhacviec from SmcbnvLib.Components, so the tabNhacviec content
            // must be that control for the cast to succeed.
            this.comNhacviec = ((SmcbnvLib.Components.VcNhacviec)(target));
            return;
            case 145:
            this.stackIsCheckedSuaTien = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 146:
            // Only Click is attached. Setting IsChecked from code leaves ChkSuaTien_Click unrun.
            // The same holds for ChkNhapGiaTB, ChkSuaHtThue and ChkTinhThueTruocCK below.
            this.ChkSuaTien = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2336 "..\..\INSOCTPN4.xaml"
            this.ChkSuaTien.Click += new System.Windows.RoutedEventHandler(this.ChkSuaTien_Click);
            
            #line default
            #line hidden
            return;
            case 147:
            this.ChkNhapGiaTB = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2339 "..\..\INSOCTPN4.xaml"
            this.ChkNhapGiaTB.Click += new System.Windows.RoutedEventHandler(this.ChkNhapGiaTB_Click);
            
            #line default
            #line hidden
            return;
            case 148:
            this.tblCtrlTab = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 149:
            this.GrdLayout12 = ((DalnoLio.GridLayout)(target));
            return;
            case 150:
            this.stackIsCheckedSuaThue = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 151:
            this.ChkSuaHtThue = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2349 "..\..\INSOCTPN4.xaml"
            this.ChkSuaHtThue.Click += new System.Windows.RoutedEventHandler(this.ChkSuaHtThue_Click);
            
            #line default
            #line hidden
            return;
            case 152:
            // Click and Unchecked are both attached. Unchecking by hand runs
            // ChkSuaTienThue_Unchecked and then ChkSuaTienThue_Click. Clearing IsChecked from code
            // runs only the Unchecked handler.
            this.ChkSuaTienThue = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2352 "..\..\INSOCTPN4.xaml"
            this.ChkSuaTienThue.Click += new System.Windows.RoutedEventHandler(this.ChkSuaTienThue_Click);
            
            #line default
            #line hidden
            
            #line 2354 "..\..\INSOCTPN4.xaml"
            this.ChkSuaTienThue.Unchecked += new System.Windows.RoutedEventHandler(this.ChkSuaTienThue_Unchecked);
            
            #line default
            #line hidden
            return;
            case 153:
            this.ChkTinhThueTruocCK = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2355 "..\..\INSOCTPN4.xaml"
            this.ChkTinhThueTruocCK.Click += new System.Windows.RoutedEventHandler(this.ChkTinhThueTruocCK_Click);
            
            #line default
            #line hidden
            return;
            case 154:
            // A user click raises Checked or Unchecked first and Click after it, so all three
            // handlers run for one click. Setting IsChecked from code raises only Checked or
            // Unchecked, never Click. Work placed in the Click handler therefore runs only for
            // user actions.
            this.ChkCo_km = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2358 "..\..\INSOCTPN4.xaml"
            this.ChkCo_km.Checked += new System.Windows.RoutedEventHandler(this.ChkCo_km_Checked);
            
            #line default
            #line hidden
            
            #line 2359 "..\..\INSOCTPN4.xaml"
            this.ChkCo_km.Unchecked += new System.Windows.RoutedEventHandler(this.ChkCo_km_Unchecked);
            
            #line default
            #line hidden
            
            #line 2360 "..\..\INSOCTPN4.xaml"
            this.ChkCo_km.Click += new System.Windows.RoutedEventHandler(this.ChkCo_km_Click);
            
            #line default
            #line hidden
            return;
            case 155:
            // Wired the same way as ChkCo_km. One user click runs ChkCo_ck_Checked or
            // ChkCo_ck_Unchecked, then ChkCo_ck_Click. A change of IsChecked from code skips
            // ChkCo_ck_Click.
            this.ChkCo_ck = ((System.Windows.Controls.CheckBox)(target));
            
            #line 2361 "..\..\INSOCTPN4.xaml"
            this.ChkCo_ck.Checked += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Checked);
            
            #line default
            #line hidden
            
            #line 2362 "..\..\INSOCTPN4.xaml"
            this.ChkCo_ck.Unchecked += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Unchecked);
            
            #line default
            #line hidden
            
            #line 2363 "..\..\INSOCTPN4.xaml"
            this.ChkCo_ck.Click += new System.Windows.RoutedEventHandler(this.ChkCo_ck_Click);
            
            #line default
            #line hidden
            return;
            case 156:
            this.gbTotal = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 157:
            this.GrdLayout30 = ((DalnoLio.GridLayout)(target));
            return;
            case 158:
            this.GrdLayout23 = ((DalnoLio.GridLayout)(target));
            return;
            case 159:
            this.GrdMaThue = ((DalnoLio.GridLayout)(target));
            return;
            case 160:
            this.tblMa_thue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 161:
            this.txtMa_thue = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 2371 "..\..\INSOCTPN4.xaml"
            this.txtMa_thue.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_thue_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 162:
            this.tblThue_suat = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 163:
            this.txtThue_suat = ((DalnoLio.NumericTextBox)(target));
            return;
            case 164:
            this.tblTk_thue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 165:
            this.GrdTkThue = ((DalnoLio.GridLayout)(target));
            return;
            case 166:
            this.txtTk_thue_no = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 2391 "..\..\INSOCTPN4.xaml"
            this.txtTk_thue_no.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtTk_thue_no_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 167:
            this.tblPhan_cach = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 168:
            this.txtTk_thue_co = ((DalnoLio.AutoCompleteTextBox)(target));
            return;
            case 169:
            this.btnSoHD = ((System.Windows.Controls.Button)(target));
            
            #line 2401 "..\..\INSOCTPN4.xaml"
            this.btnSoHD.Click += new System.Windows.RoutedEventHandler(this.btnSoHD_Click);
            
            #line default
            #line hidden
            return;
            case 170:
            // Handled on the panel's PreviewMouseLeftButtonUp, so the handler runs before any
            // child inside pnlSo_ct_tt sees the button release.
            this.pnlSo_ct_tt = ((System.Windows.Controls.StackPanel)(target));
            
            #line 2403 "..\..\INSOCTPN4.xaml"
            this.pnlSo_ct_tt.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.pnlSo_ct_tt_PreviewMouseLeftButtonUp);
            
            #line default
            #line hidden
            return;
            case 171:
            // TextChanged fires on every change of Text, including assignments from code and
            // clearing the box, so this handler also runs while a record is shown or reset.
            this.lblSo_ct_tt = ((System.Windows.Controls.TextBox)(target));
            
            #line 2408 "..\..\INSOCTPN4.xaml"
            this.lblSo_ct_tt.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.lblSo_ct_tt_TextChanged);
            
            #line default
            #line hidden
            return;
            case 172:
            this.GrdLayout22 = ((DalnoLio.GridLayout)(target));
            return;
            case 173:
            this.tblHt_tt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 174:
            // PreviewLostKeyboardFocus comes before LostFocus. Marking it handled keeps keyboard
            // focus in txtHt_tt, and then LostFocus is not raised for that attempt.
            this.txtHt_tt = ((System.Windows.Controls.TextBox)(target));
            
            #line 2418 "..\..\INSOCTPN4.xaml"
            this.txtHt_tt.PreviewLostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.txtHt_tt_PreviewLostKeyboardFocus);
            
            #line default
            #line hidden
            
            #line 2419 "..\..\INSOCTPN4.xaml"
            this.txtHt_tt.LostFocus += new System.Windows.RoutedEventHandler(this.txtHt_tt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 175:
            this.GrdLayout21 = ((DalnoLio.GridLayout)(target));
            return;
            case 176:
            this.tblT_tien_nt2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 177:
            this.txtT_Tien_nt2 = ((DalnoLio.NumericTextBox)(target));
            return;
            case 178:
            this.tblT_thue_nt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 179:
            this.txtT_thue_nt = ((DalnoLio.NumericTextBox)(target));
            
            #line 2437 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtT_thue_nt)).LostFocus += new System.Windows.RoutedEventHandler(this.txtT_thue_nt_LostFocus);
            
            #line default
            #line hidden
            return;
            case 180:
            this.tblT_ck_nt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 181:
            this.txtT_ck_nt = ((DalnoLio.NumericTextBox)(target));
            return;
            case 182:
            this.tblt_tt_nt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 183:
            this.txtT_tt_nt = ((DalnoLio.NumericTextBox)(target));
            return;
            case 184:
            this.GrdLayout20 = ((DalnoLio.GridLayout)(target));
            return;
            case 185:
            this.txtT_Tien2 = ((DalnoLio.NumericTextBox)(target));
            return;
            case 186:
            this.txtT_thue = ((DalnoLio.NumericTextBox)(target));
            
            #line 2461 "..\..\INSOCTPN4.xaml"
            ((System.Windows.UIElement)(this.txtT_thue)).LostFocus += new System.Windows.RoutedEventHandler(this.txtT_thue_LostFocus);
            
            #line default
            #line hidden
            return;
            case 187:
            this.txtT_ck = ((DalnoLio.NumericTextBox)(target));
            return;
            case 188:
            this.txtT_tt = ((DalnoLio.NumericTextBox)(target));
            return;
            }
            // Reached only when connectionId matches no case, because every case returns. Setting
            // the flag here also makes a later InitializeComponent call return without loading the
            // markup.
            this._contentLoaded = true;
        }
#endif
    }
}
