using System;
using System.Linq;
using System.IO;
using LorlaNor;
using SmVoucherLib;
using SysLib;
using System.Data;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using JalroTra;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static DalnoLio.DataExtensions;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans, System.Windows.Markup.IComponentConnector
    {
        public string Old_ma_kho = string.Empty;
        /// <summary>
        /// Static, so it is shared by every instance of the form and can be read from the static
        /// change handlers.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        private JalroTra.CodeValueBindingObject IsTienChange = new JalroTra.CodeValueBindingObject();
        internal JalroTra.CodeValueBindingObject Voucher_Ma_nt0;

        JalroTra.CodeValueBindingObject Voucher_Lan0;
        public JalroTra.CodeValueBindingObject InvHash;
        JalroTra.CodeValueBindingObject Sd2Dvt;
        private JalroTra.CodeValueBindingObject IsCheckedSua_tien;
        internal JalroTra.CodeValueBindingObject istrungTT;
        private JalroTra.CodeValueBindingObject IsCheckedNhieu_hdThue;
        private JalroTra.CodeValueBindingObject IsCheckedSua_tkthue;
        private JalroTra.CodeValueBindingObject IsCheckedSua_Thue;
        private JalroTra.CodeValueBindingObject IsCheckedCo_ck;

        private System.Data.DataSet DsVitual;
        private SmVoucherLib.CodeChecker dsdm = new SmVoucherLib.CodeChecker();
        private DataSet dsCheckData;
        private DataTable tblpb = null;
        private DataTable tbltt = null;

        private string _nhap_tt_px = "";

#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        internal FrmInsoctpng FormMain;
#endif

        public FrmInsoctpng()
        {
            InitializeComponent();

            // In the designer, the runtime setup is skipped because it depends on the application
            // path and database settings.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            Image img2 = GrdRcpt.img_mst_info;
            Image image = Grdpx.img_mst_info;
            // Both layouts share one BitmapImage loaded from the application's Images folder.
            ImageSource source = image.Source = new BitmapImage(new Uri(System.IO.Path.Combine(JalroTra.Sys.Env.AppPath, @"Images\MstInfo.png"))); img2.Source = source;

            //Chỗ này để set info thông tin
            C_QS = this.gbRcpt.txtMa_qs;
            C_NgayHT = this.gbRcpt.txtNgay_ct;
            C_Ma_nt = this.gbRcpt.cbMa_nt;
            C_So_ct = this.gbRcpt.txtSo_ct;

            // Keeps the series box no longer than the database field so_seri0.
            this.txtky_hieu.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_seri0");
            // With drill-down type "1" the document number label is styled as a link: blue, hand
            // cursor and underline.
            if (LorlaNor.BrowseHelper.DrillDownType == "1")
            {
                GrdRcpt.lblso_ct_vc33.Foreground = System.Windows.Media.Brushes.Blue;
                GrdRcpt.lblso_ct_vc33.Cursor = System.Windows.Input.Cursors.Hand;
                GrdRcpt.lblso_ct_vc33.TextDecorations = System.Windows.TextDecorations.Underline;
            }
        }
#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        internal JalroTra.GridLayout GrdLayout00, GrdLayout10;
        internal Infragistics.Windows.Controls.XamTabControl tabctrlMain;
        internal Infragistics.Windows.Controls.TabItemEx tabRcpt;
        internal Insoctpng.Components.ReceiptVoucherLayout GrdRcpt;
        internal Infragistics.Windows.Controls.TabItemEx tabIssue;
        internal Insoctpng.Components.IssueVoucherLayout Grdpx;

        internal JalroTra.GridLayout grdBox;
        internal Insoctpng.Components.ReceiptVoucherBox gbRcpt;
        internal Insoctpng.Components.IssueVoucherBox gbPx;
        internal JalroTra.GridLayout GrdLayout30;

        internal GroupBox gbDhm;
        internal JalroTra.GridLayout GrdLayoutDhm;
        internal Button btnChonHDB;
        internal TextBox txtSo_ct_kt_info;
        internal StackPanel pnlSo_ct_kt;
        internal Infragistics.Windows.Controls.XamTabControl TabInfo;
        internal Infragistics.Windows.Controls.TabItemEx tiHT;
        internal JalroTra.GridLayout GrdLayoutCT;
        internal JalroTra.DragDropBasicGridView DragDropGrid;
        internal Grid XamDataGridLayout;
        internal JalroTra.DataGridView GrdCt;
        internal Infragistics.Windows.Controls.TabItemEx tiCP;
        internal JalroTra.GridLayout GrdTongChiPhi;
        internal StackPanel stkCP;
        internal JalroTra.GridLayout GrdMoneyCP;
        internal JalroTra.GridLayout GrdInfoCP;
        internal TextBlock tbltk_i;
        internal JalroTra.AutoCompleteTextBox txttk_i;
        internal TextBlock tblma_kh_i;
        internal JalroTra.AutoCompleteTextBox txtMa_kh_i;
        internal TextBlock tblTen_kh_cp;
        internal TextBlock tbltong_cp;
        internal JalroTra.NumericTextBox txttong_cp_nt;
        internal JalroTra.NumericTextBox txttong_cp;
        internal TextBlock tblloai_pb;
        internal JalroTra.MaskedTextBox txtloai_pb;
        internal Button btnPhanBo;
        internal JalroTra.DataGridView GrdCp;
        internal Infragistics.Windows.Controls.TabItemEx tiThue;
        internal JalroTra.GridLayout GrdLayoutThue;
        internal JalroTra.DragDropBasicGridView DragDropGridGT;
        internal Grid XamDataGridLayoutGT;
        internal JalroTra.DataGridView GrdCtgt;
        internal Infragistics.Windows.Controls.TabItemEx tabItemNote;
        internal JalroTra.GridLayout gridlayout50;
        internal TextBlock tblGhi_chu;
        internal TextBox txtghi_chu;
        internal Button btnDinhkem;
        internal StackPanel stackIsChecked;
        internal Button btnChonInv;
        internal CheckBox ChkXuat_ban_thang;
        internal CheckBox ChkGopCTTT30;
        internal JalroTra.GridLayout GrdLayout40;
        internal StackPanel GrdthueCheck;
        internal CheckBox ChkSuanhieu_hdthue;
        internal CheckBox ChkSuaHtThue;
        internal CheckBox ChkSuaTienThue;
        internal CheckBox ChkCo_ck;
        internal GroupBox gbHDThue;
        internal JalroTra.GridLayout GrdLayoutHdThue;
        internal JalroTra.GridLayout grdHdThue;
        internal TextBlock tblMa_TC;
        internal JalroTra.AutoCompleteTextBox txtMa_Tc;
        internal TextBlock tblNgay_ct0;
        internal JalroTra.DateTextBox txtngay_cthd;
        internal TextBlock tblso_ct0;
        internal TextBox txtSo_cthd;
        internal TextBlock tblmau_hd;
        internal JalroTra.AutoCompleteTextBox txtmau_hd;
        internal TextBlock tblso_seri_hd;
        internal TextBox txtky_hieu;
        internal TextBlock tblma_thue;
        internal JalroTra.AutoCompleteTextBox txtMa_thuehd;
        internal TextBlock tblThue_suat;
        internal JalroTra.NumericTextBox txtThue_suathd;
        internal TextBlock tblTk_thue;
        internal JalroTra.GridLayout GrdTkThue;
        internal JalroTra.AutoCompleteTextBox txtTk_thue_nohd;
        internal TextBlock tblPhan_cach;
        internal JalroTra.AutoCompleteTextBox txtTk_thue_cohd;
        internal JalroTra.ExTextBox tblghi_chu;
        internal TextBox txtGC_thue;
        internal TextBlock tblHan_ck;
        internal JalroTra.AutoCompleteTextBox txtma_thckhd;
        internal TextBlock tblHan_tt;
        internal JalroTra.NumericTextBox txtHan_tthd;
        private bool _contentLoaded;
#endif

        private static void OnTTT1HdChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FrmInsoctpng ctrl = sender as FrmInsoctpng;
            if (ctrl == null) return;
            // The header-to-tax sync applies only with exactly one tax line. With none or several,
            // the rows are left untouched.
            if (ctrl.GrdCtgt.Records.Count != 1) return;
            //chi cap nhat tt bang record dau
            UpdateTTThue1hd(ctrl, ctrl.GrdCtgt.Records[0] as DataRecord);
        }

        private static void UpdateTTThue1hd(FrmInsoctpng frm, DataRecord rd)
        {
            // Assumes the header view holds at least one row; the first row is the voucher being
            // edited.
            var rdt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var rdi = rd.DataItem as DataRowView;
            string stt_rec = rdt["stt_rec"].ToString().Trim();
            int nhieu_hdThue = JalroTra.Sys.Data.ToInt(rdt["nhieu_hdthue"]);
            if (IsInEditMode.Value && nhieu_hdThue != 1 && rd.Index == 0)// truong hop via nhieu thue thi ko cap nhat thue tu cha xuong rcd 0 nua
            {
                //cap nhat du lieu chung tu cha xuong thue record dau tien
                if (string.IsNullOrEmpty(rdt["tk_thue_cohd"].ToString().Trim())) rdt["tk_thue_cohd"] = rdt["ma_nx"];



                // Each header field is copied only when it is non-blank, so a blank header field
                // never clears a value already on the tax row.
                if (!string.IsNullOrEmpty(rdt["ma_ms"].ToString().Trim())) rd.Cells["ma_ms"].Value = rdt["ma_ms"];
                if (!string.IsNullOrEmpty(rdt["ngay_cthd"].ToString().Trim())) rd.Cells["ngay_ct0"].Value = rdt["ngay_cthd"];
                if (!string.IsNullOrEmpty(rdt["so_cthd"].ToString().Trim())) rd.Cells["so_ct0"].Value = rdt["so_cthd"];
                if (!string.IsNullOrEmpty(rdt["mau_hd"].ToString().Trim())) rd.Cells["kh_mau_hd"].Value = rdt["mau_hd"];
                if (!string.IsNullOrEmpty(rdt["so_seri_hd"].ToString().Trim())) rd.Cells["so_seri0"].Value = rdt["so_seri_hd"];
                if (!string.IsNullOrEmpty(rdt["ma_thuehd"].ToString().Trim())) rd.Cells["ma_thue"].Value = rdt["ma_thuehd"];
                if (!string.IsNullOrEmpty(rdt["thue_suathd"].ToString().Trim())) rd.Cells["thue_suat"].Value = rdt["thue_suathd"];
                if (!string.IsNullOrEmpty(rdt["tk_thue_nohd"].ToString().Trim())) rd.Cells["tk_thue_no"].Value = rdt["tk_thue_nohd"];
                if (!string.IsNullOrEmpty(rdt["tk_thue_cohd"].ToString().Trim())) rd.Cells["tk_du"].Value = rdt["tk_thue_cohd"];
                if (!string.IsNullOrEmpty(rdt["gc_thue"].ToString().Trim())) rd.Cells["ghi_chu"].Value = rdt["gc_thue"];
                if (!string.IsNullOrEmpty(rdt["ma_thckhd"].ToString().Trim())) rd.Cells["ma_thck"].Value = rdt["ma_thckhd"];
                if (!string.IsNullOrEmpty(rdt["han_tthd"].ToString().Trim())) rd.Cells["han_tt"].Value = rdt["han_tthd"];


                // Amounts are recalculated only once the row has both ma_ms and an invoice number.
                if (!string.IsNullOrEmpty(rd.Cells["ma_ms"].Value.ToString().Trim()) && !string.IsNullOrEmpty(rd.Cells["so_ct0"].Value.ToString().Trim()))
                {
                    decimal tienHh_ck_nt = 0m, tienHh_ck = 0m;

                    // Customer data is filled only when the row's ma_kh is DBNull or blank, so a
                    // customer already entered on the tax row is left as it is.
                    if (rd.Cells["ma_kh"].Value == DBNull.Value || rd.Cells["ma_kh"].Value != null && string.IsNullOrEmpty(rd.Cells["ma_kh"].Value.ToString().Trim()))
                    {
                        rd.Cells["ma_kh"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"];

                        // The lookup result may not be loaded yet, so a search is run first. If it
                        // still returns nothing, address, tax code, payment term and due days are
                        // not taken from the lookup.
                        if (frm.GrdRcpt.txtMa_kh.RowResult == null)
                        {
                            frm.GrdRcpt.txtMa_kh.SearchInit();
                        }
                        if (frm.GrdRcpt.txtMa_kh.RowResult != null)
                        {
                            rd.Cells["dia_chi_dmkh"].Value = frm.GrdRcpt.txtMa_kh.RowResult["dia_chi"];
                            rd.Cells["ma_so_thue_dmkh"].Value = frm.GrdRcpt.txtMa_kh.RowResult["ma_so_thue"];

                            DataRowView rdv1 = rd.DataItem as DataRowView;
                            // ma_thck and han_tt are taken from the customer only when the row has
                            // none. They are written back to the header so the next copy from the
                            // header keeps the same values.
                            if (string.IsNullOrEmpty(rdv1["ma_thck"].ToString().Trim()))
                            {
                                rdv1["ma_thck"] = frm.GrdRcpt.txtMa_kh.RowResult["ma_thck"];
                                rdt["ma_thckhd"] = rdv1["ma_thck"];
                            }

                            // ParseInt falls back to 0, so a blank or unparsable han_tt counts as
                            // missing and is replaced.
                            if (frm.ParseInt(rdv1["han_tt"].ToString(), 0) == 0)
                            {
                                rdv1["han_tt"] = frm.ParseInt(frm.GrdRcpt.txtMa_kh.RowResult["han_tt"], 0);
                                rdt["han_tthd"] = rdv1["han_tt"];
                            }
                        }
                        // M_LAN "V" selects ten_kh; any other language takes ten_kh2.
                        rd.Cells["ten_kh"].Value = StartUpTrans.M_LAN == "V" ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"] : StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh2"];
                        // An address typed in the receipt box wins over the header's stored
                        // address.
                        rd.Cells["dia_chi"].Value = string.IsNullOrEmpty(frm.GrdRcpt.txtDia_chi.Text.Trim()) ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] : frm.GrdRcpt.txtDia_chi.Text;
                        rd.Cells["ma_so_thue"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"];

                        // Uses the first detail line's ten_vt, ma_vv_i and ma_phi_i. The tax table
                        // row is addressed by rd.Index, so the grid order must match the table
                        // view.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            rd.Cells["ten_vt"].Value = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ten_vt"].ToString();
                            StartUpTrans.DsTrans.Tables[2].DefaultView[rd.Index]["ma_vv"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString();
                            StartUpTrans.DsTrans.Tables[2].DefaultView[rd.Index]["ma_phi"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString();
                        }
                    }

                    tienHh_ck_nt = 0m;
                    tienHh_ck = 0m;

                    // Sum of t_tien_nt and t_tien over every tax row of this voucher (same
                    // stt_rec). Subtracting the current row's own amounts below leaves the total
                    // of the other tax rows, so this row gets the remainder.
                    var sumx = (from x in StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec)
                                group x by x["stt_rec"].ToString().Trim() into g
                                select new
                                {
                                    SumValue1 = g.Sum(d => d["t_tien_nt"].ToDec()),
                                    SumValue0 = g.Sum(d => d["t_tien"].ToDec())
                                }).ToArray();
                    if (sumx.Any())
                    {
                        tienHh_ck = LorlaNor.SysFunc.Round(sumx[0].SumValue0, StartUpTrans.M_ROUND);
                        tienHh_ck_nt = LorlaNor.SysFunc.Round(sumx[0].SumValue1, StartUpTrans.M_ROUND_NT);
                    }

                    tienHh_ck_nt = LorlaNor.SysFunc.Round(tienHh_ck_nt - Decimal.Parse(rdi["t_tien_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                    tienHh_ck = LorlaNor.SysFunc.Round(tienHh_ck - Decimal.Parse(rdi["t_tien"].ToString()), StartUpTrans.M_ROUND);

                    // The row's base is the header's t_tien_sau_ck plus t_cp, less the other rows.
                    // Example: 1,000,000 + 50,000 with no other rows gives t_tien 1,050,000; at
                    // 10% tax that is t_thue 105,000 and t_tt 1,155,000. If another row already
                    // holds 300,000, this row gets 750,000.
                    decimal vt_tien_nt_Total = rdt["t_tien_sau_ck_nt"].ToDec();
                    decimal vt_tien_Total = rdt["t_tien_sau_ck"].ToDec();

                    vt_tien_nt_Total += rdt["t_cp_nt"].ToDec();
                    vt_tien_Total += rdt["t_cp"].ToDec();
                    // When the voucher currency is the base currency, the base amount is forced
                    // equal to the foreign amount, so both columns match.
                    if (frm.gbRcpt.cbMa_nt.Text.Equals(StartUpTrans.M_ma_nt0)) vt_tien_Total = vt_tien_nt_Total;

                    rdi["t_tien_nt"] = LorlaNor.SysFunc.Round(vt_tien_nt_Total - tienHh_ck_nt, StartUpTrans.M_ROUND_NT);
                    rdi["t_tien"] = LorlaNor.SysFunc.Round(vt_tien_Total - tienHh_ck, StartUpTrans.M_ROUND);
                    decimal a_thue_nt = LorlaNor.SysFunc.Round(frm.ParseDecimal(rdi["t_thue_nt"], 0), StartUpTrans.M_ROUND_NT);
                    decimal a_thue = LorlaNor.SysFunc.Round(frm.ParseDecimal(rdi["t_thue"], 0), StartUpTrans.M_ROUND);

                    // Tax is recomputed from thue_suat only when manual tax editing is off.
                    // Otherwise the existing t_thue values are kept, rounded, and only go into the
                    // totals below.
                    if (!frm.ChkSuaTienThue.IsChecked.Value)
                    {
                        decimal thue_suat = frm.ParseDecimal(rd.Cells["thue_suat"].Value, 0);
                        a_thue_nt = LorlaNor.SysFunc.Round(thue_suat * (vt_tien_nt_Total - tienHh_ck_nt) / 100m, StartUpTrans.M_ROUND_NT);
                        a_thue = LorlaNor.SysFunc.Round(thue_suat * (vt_tien_Total - tienHh_ck) / 100m, StartUpTrans.M_ROUND);

                        rdi["t_thue_nt"] = a_thue_nt;
                        rdi["t_thue"] = a_thue;
                    }
                    rdi["t_tt_nt"] = a_thue_nt + (vt_tien_nt_Total - tienHh_ck_nt);
                    rdi["t_tt"] = a_thue + (vt_tien_Total - tienHh_ck);

                    // Called after the row values are written so the totals include the new
                    // amount, tax and total.
                    frm.Sum_ALL();
                }
            }
        }
    }
}
