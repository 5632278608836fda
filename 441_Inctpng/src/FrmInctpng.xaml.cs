/*
 * Code-behind for a voucher form built on FormTrans that keeps the tax-invoice grid (GrdCtgt) in
 * step with the voucher header when only one tax row is used. A dependency-property callback fires
 * on change and, when the grid holds exactly one record, hands that record to UpdateTTThue1hd.
 * That method reads the header row from StartUpTrans.DsTrans table 0, copies invoice fields and
 * customer data into the row, and recomputes its amount, tax and total from header totals minus
 * the other tax rows in table 2, then calls Sum_ALL. The constructor wires images, drill-down
 * styling and header controls; the shared state is the static IsInEditMode and the StartUpTrans
 * dataset.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using SmVcLib4;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Inctpng.Components;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region Passing_Arguments

        // -- >> Thuế
        private static void OnTTT1HdChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Ignores senders of any other type; the pattern variable gives typed access to the
            // form's grid.
            if (!(sender is FrmInctpng frm))
            {
                return;
            }

            // Recalculation runs only with a single tax row; with zero or several rows nothing is
            // copied or recomputed.
            if (frm.GrdCtgt.Records.Count == 1)
            {
                UpdateTTThue1hd(frm, frm.GrdCtgt.Records[0] as DataRecord);
            }
        }

        private static void UpdateTTThue1hd(FrmInctpng frm, DataRecord rd)
        {
            // The header is always row 0 of table 0's default view, so the view must already hold
            // the current voucher.
            DataTable dt = StartUpTrans.DsTrans.Tables[0];
            DataRowView dr = dt.DefaultView[0];

            string stt_rec = dr["stt_rec"].ToString().Trim();
            int nhieu_hdthue = Sys.Data.ToInt(dr["nhieu_hdthue"]);

            // Works only while editing, when nhieu_hdthue is not 1, and only on the first grid
            // record; otherwise the row is left untouched.
            if ((IsInEditMode.Value) && (nhieu_hdthue != 1) && (rd.Index == 0))
            {
                // Defaults tk_thue_cohd to ma_nx on the header before copying, so tk_du below gets
                // a value even when no tax credit account was entered.
                if (string.IsNullOrEmpty(dr["tk_thue_cohd"].ToString().Trim())) dr["tk_thue_cohd"] = dr["ma_nx"];
                // Each header field is copied only when non-empty, so blank header values never
                // erase what the user typed in the row.
                if (!string.IsNullOrEmpty(dr["ma_ms"].ToString().Trim())) rd.Cells["ma_ms"].Value = dr["ma_ms"];
                if (!string.IsNullOrEmpty(dr["ngay_cthd"].ToString().Trim())) rd.Cells["ngay_ct0"].Value = dr["ngay_cthd"];
                if (!string.IsNullOrEmpty(dr["so_cthd"].ToString().Trim())) rd.Cells["so_ct0"].Value = dr["so_cthd"];
                if (!string.IsNullOrEmpty(dr["mau_hd"].ToString().Trim())) rd.Cells["kh_mau_hd"].Value = dr["mau_hd"];
                if (!string.IsNullOrEmpty(dr["so_seri_hd"].ToString().Trim())) rd.Cells["so_seri0"].Value = dr["so_seri_hd"];
                if (!string.IsNullOrEmpty(dr["ma_thuehd"].ToString().Trim())) rd.Cells["ma_thue"].Value = dr["ma_thuehd"];
                if (!string.IsNullOrEmpty(dr["thue_suathd"].ToString().Trim())) rd.Cells["thue_suat"].Value = dr["thue_suathd"];
                if (!string.IsNullOrEmpty(dr["tk_thue_nohd"].ToString().Trim())) rd.Cells["tk_thue_no"].Value = dr["tk_thue_nohd"];
                if (!string.IsNullOrEmpty(dr["tk_thue_cohd"].ToString().Trim())) rd.Cells["tk_du"].Value = dr["tk_thue_cohd"];
                if (!string.IsNullOrEmpty(dr["gc_thue"].ToString().Trim())) rd.Cells["ghi_chu"].Value = dr["gc_thue"];
                if (!string.IsNullOrEmpty(dr["ma_thckhd"].ToString().Trim())) rd.Cells["ma_thck"].Value = dr["ma_thckhd"];
                if (!string.IsNullOrEmpty(dr["han_tthd"].ToString().Trim())) rd.Cells["han_tt"].Value = dr["han_tthd"];
                
                // Customer filling and amount recalculation need both ma_ms and so_ct0 set in the
                // row.
                if (!string.IsNullOrEmpty(rd.Cells["ma_ms"].Value.ToString().Trim()) && !string.IsNullOrEmpty(rd.Cells["so_ct0"].Value.ToString().Trim()))
                {
                    // Treats DBNull, or a non-null value that trims to empty, as a missing
                    // customer; only then are customer fields overwritten.
                    if (rd.Cells["ma_kh"].Value == DBNull.Value || (rd.Cells["ma_kh"].Value != null && string.IsNullOrEmpty(rd.Cells["ma_kh"].Value.ToString().Trim())))
                    {
                        rd.Cells["ma_kh"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"];
                        if (frm.GrdRcpt.txtMa_kh.RowResult == null)
                        {
                            // Runs the lookup on demand when txtMa_kh has not resolved its row
                            // yet, so the address, tax code and terms below can be read.
                            frm.GrdRcpt.txtMa_kh.SearchInit();
                        }
                        if (frm.GrdRcpt.txtMa_kh.RowResult != null)
                        {
                            rd.Cells["dia_chi_dmkh"].Value = frm.GrdRcpt.txtMa_kh.RowResult["dia_chi"];
                            rd.Cells["ma_so_thue_dmkh"].Value = frm.GrdRcpt.txtMa_kh.RowResult["ma_so_thue"];

                            DataRowView drv = rd.DataItem as DataRowView;
                            // ma_thck and han_tt from the customer are used only when the row has
                            // none (blank, or a han_tt that parses to 0), and are then written
                            // back to the header fields they were copied from.
                            if (string.IsNullOrEmpty(drv["ma_thck"].ToString().Trim()))
                            {
                                drv["ma_thck"] = frm.GrdRcpt.txtMa_kh.RowResult["ma_thck"];
                                dr["ma_thckhd"] = drv["ma_thck"];
                            }
                            if (frm.ParseInt(drv["han_tt"].ToString(), 0) == 0)
                            {
                                drv["han_tt"] = frm.ParseInt(frm.GrdRcpt.txtMa_kh.RowResult["han_tt"], 0);
                                dr["han_tthd"] = drv["han_tt"];
                            }
                        }
                        // Picks ten_kh for language "V" and ten_kh2 otherwise.
                        rd.Cells["ten_kh"].Value = StartupBase.M_LAN.Equals("V") ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"] : StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh2"];
                        // A typed address in the header text box wins over the stored header
                        // address.
                        rd.Cells["dia_chi"].Value = string.IsNullOrEmpty(frm.GrdRcpt.txtDia_chi.Text.Trim()) ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] : frm.GrdRcpt.txtDia_chi.Text;
                        rd.Cells["ma_so_thue"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"];

                        #region V6.5 : Update [ten_vt] (Issue #94564)
                        // When detail table 1 has rows, its first row supplies ten_vt, and ma_vv_i
                        // and ma_phi_i go into the table 2 row at the grid record's index.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            rd.Cells["ten_vt"].Value = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ten_vt"].ToString();
                            StartUpTrans.DsTrans.Tables[2].DefaultView[rd.Index]["ma_vv"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString();
                            StartUpTrans.DsTrans.Tables[2].DefaultView[rd.Index]["ma_phi"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString();
                        }
                        #endregion
                    }

                    decimal ptien_nt = 0, ptien = 0;
                    // Sums t_tien_nt and t_tien over table 2 rows of this voucher; grouping by the
                    // same stt_rec yields at most one group, so gr has zero or one element.
                    var gr = (from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                        where b.Field<string>("stt_rec") == stt_rec
                        group b by b["stt_rec"].ToString().Trim()
                        into x
                        select new
                        {
                            t_tien_nt = x.Sum(d => d["t_tien_nt"].ToDec()),
                            t_tien = x.Sum(d => d["t_tien"].ToDec())
                        }).ToArray();

                    if (gr.Any())
                    {
                        ptien = gr[0].t_tien.Round(StartUpTrans.M_ROUND);
                        ptien_nt = gr[0].t_tien_nt.Round(StartUpTrans.M_ROUND_NT);
                    }
                    // Removes this row's own amounts, leaving the total held by the other tax
                    // rows; with no group both totals stay 0 and go negative by the row's values.
                    ptien_nt = (ptien_nt - frm.ParseDecimal(rd.Cells["t_tien_nt"].Value, 0))
                        .Round(StartUpTrans.M_ROUND_NT);
                    ptien = (ptien - frm.ParseDecimal(rd.Cells["t_tien"].Value, 0))
                        .Round(StartUpTrans.M_ROUND);

                    // The base to split is the header total after discount plus costs, for foreign
                    // and base currency.
                    decimal vluong1 = dr["t_tien_sau_ck_nt"].ToDec();
                    decimal vluong2 = dr["t_tien_sau_ck"].ToDec();
                    vluong1 = (vluong1 + dr["t_cp_nt"].ToDec());
                    vluong2 = (vluong2 + dr["t_cp"].ToDec());
                    // In base currency the foreign figure is used for both, so the two columns
                    // cannot drift apart.
                    if (frm.gbRcpt.cbMa_nt.Text.Equals(StartupBase.M_MA_NT0)) vluong2 = vluong1;

                    // Example: t_tien_sau_ck_nt 1000 and t_cp_nt 100 give 1100; if table 2 sums
                    // 300 and this row holds 200, other rows hold 100, so this row gets 1000.
                    rd.Cells["t_tien_nt"].Value = (vluong1 - ptien_nt).Round(StartUpTrans.M_ROUND_NT);
                    rd.Cells["t_tien"].Value = (vluong2 - ptien).Round(StartUpTrans.M_ROUND);
                    decimal ptien_thue_nt = frm.ParseDecimal(rd.Cells["t_thue_nt"].Value, 0)
                        .Round(StartUpTrans.M_ROUND_NT);
                    decimal ptien_thue = frm.ParseDecimal(rd.Cells["t_thue"].Value, 0)
                        .Round(StartUpTrans.M_ROUND);
                    // When ChkSuaTienThue is ticked the user's tax amounts are kept; otherwise tax
                    // is rate times amount over 100, e.g. rate 10 on 1000 gives 100.
                    if (!frm.ChkSuaTienThue.IsChecked.Value)
                    {
                        var t_thue_suat = frm.ParseDecimal(rd.Cells["thue_suat"].Value, 0);
                        ptien_thue_nt = (t_thue_suat * (vluong1 - ptien_nt) /
                                         100)
                            .Round(StartUpTrans.M_ROUND_NT);
                        ptien_thue = (t_thue_suat * (vluong2 - ptien) /
                                      100)
                            .Round(StartUpTrans.M_ROUND);
                        rd.Cells["t_thue_nt"].Value = ptien_thue_nt;
                        rd.Cells["t_thue"].Value = ptien_thue;
                    }

                    // Row total is tax plus amount, 100 + 1000 = 1100 in the example, set whether
                    // the tax was computed or kept.
                    rd.Cells["t_tt_nt"].Value = ptien_thue_nt + (vluong1 - ptien_nt);
                    rd.Cells["t_tt"].Value = ptien_thue + (vluong2 - ptien);

                    // Refreshes form-level totals after the row changes.
                    frm.Sum_ALL();
                }
            }
        }

        #endregion

        #region Khai bao bien
        /// <summary>
        /// Binding object holding the tien change flag; its value is read elsewhere in the form.
        /// </summary>
        private DalnoLio.CodeValueBindingObject IsTienChange = new DalnoLio.CodeValueBindingObject();
        private CodeChecker dsdm = new CodeChecker();
        private DataTable tblpb = null;
        private DataTable tbltt = null;
        private string _nhap_tt_px = "";
        public string Old_ma_kho = string.Empty;
        #endregion

        /// <summary>
        /// Builds the form: loads controls, then, outside the designer, sets images, header
        /// controls, field length and label styling.
        /// </summary>
        public FrmInctpng()
        {
            this.InitializeComponent();

            // Stops at design time, before touching application paths, database metadata or
            // StartupBase settings.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            Image txt = GrdRcpt.img_mst_info;
            Image txt2 = Grdpx.img_mst_info;

            // The same MstInfo.png under the application path feeds the info icon in both GrdRcpt
            // and Grdpx.
            BitmapImage source = new BitmapImage(new Uri(Path.Combine(DalnoLio.Sys.Env.AppPath, @"Images\MstInfo.png")));
            ImageSource bitmap = source;
            txt2.Source = source;
            txt.Source = bitmap;

            // Maps the header's txtMa_qs, txtNgay_ct, cbMa_nt and txtSo_ct controls to the C_
            // members used by the base form.
            C_QS = gbRcpt.txtMa_qs;
            C_NgayHT = gbRcpt.txtNgay_ct;
            C_Ma_nt = gbRcpt.cbMa_nt;
            C_So_ct = gbRcpt.txtSo_ct;

            // Limits txtky_hieu to the database length of so_seri0 so longer entries cannot be
            // typed.
            txtky_hieu.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_seri0");
            
            #region V6.5 : DrillDown For SO_CT_PB and SO_CT_VC33 (Issue #92675)
            // With drill-down type "1" the two reference labels are styled as blue underlined
            // hand-cursor links.
            if (LorlaNor.BrowseHelper.DrillDownType == "1")
            {
                lblstt_rec_pc.Foreground = Brushes.Blue;
                lblstt_rec_pc.Cursor = Cursors.Hand;
                lblstt_rec_pc.TextDecorations = TextDecorations.Underline;

                GrdRcpt.lblso_ct_vc33.Foreground = Brushes.Blue;
                GrdRcpt.lblso_ct_vc33.Cursor = Cursors.Hand;
                GrdRcpt.lblso_ct_vc33.TextDecorations = TextDecorations.Underline;
            }
            #endregion

            #region Correct button size when switching to English interface
            // Widens btnPbck for the non-Vietnamese interface so its caption fits.
            if (!IsVie)
                btnPbck.Width = 135;
            #endregion 
        }
       
        #region Neu co tham so thi di syvario tu Tab Grid (Có phần xử lý riêng)
        internal DalnoLio.CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        public CodeValueBindingObject InvHash;
        private CodeValueBindingObject Sd2Dvt;
        /// <summary>
        /// Static, so one edit-mode flag is shared by every instance and read by the static
        /// UpdateTTThue1hd.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject IsCheckedSua_tien;
        internal CodeValueBindingObject istrungTT;
        private CodeValueBindingObject IsCheckedNhieu_hdThue;
        private CodeValueBindingObject IsCheckedSua_tkthue;
        private CodeValueBindingObject IsCheckedSua_Thue;
        private CodeValueBindingObject IsCheckedCo_ck;
        #endregion

        #region Các phương thức Khởi tạo cho TABLE_COLUMN trong file XML
        /// <summary>
        /// Datasets built from the XML table and column definitions named by this region.
        /// </summary>
        private DataSet DsVitual;
        private DataSet dsCheckData;

        #endregion
    }
}
