/*
 * Spreads header totals of a transaction over its detail lines and keeps the dependent amounts in
 * step while the form is edited. StartUpTrans.DsTrans is the shared state: the first row of
 * Tables[0]'s default view is the header, Tables[1] holds the detail lines, and Tables[2] holds a
 * further set of rows. PhanBo spreads the header t_cp/t_cp_nt over the lines and PhanBoThueInCT
 * spreads t_thue/t_thue_nt; both then push the rounding remainder onto the first line. The
 * LostFocus and EditModeEnded handlers recompute per-line prices and header totals from gbRcpt's
 * currency code and exchange rate. CanBangTien rebalances the base-currency amount after
 * conversion, and the UpdateTonKho overloads hand the rows to InvtLib depending on an option
 * value.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static DalnoLio.Sys;
using LorlaNor;
using SmVcLib4;
using System.Linq.Expressions;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Menus;
using Infragistics.Windows.Controls;
using Inctpng.Components;

namespace Inctpng
{
    public partial class FrmInctpng
    {
        #region ---Parse---

        /// <summary>
        /// Parses obj's text, or defaultvalue's text when obj is null. The TryParse result is
        /// ignored, so text that fails to parse (for example DBNull) yields 0 rather than
        /// defaultvalue.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal tmp = 0;
            decimal.TryParse(obj == null ? defaultvalue.ToString() : obj.ToString(), out tmp);
            return tmp;
        }
        #endregion

        #region ---Phan bo thue---

        /// <summary>
        /// Splits the header tax over the detail rows in proportion to each row's amount plus cost.
        /// For example, with t_thue = 100 and rows whose tien0 + cp are 30 and 70 out of 100, the
        /// rows get 30 and 70.
        /// </summary>
        private void PhanBoThueInCT()
        {
            // Returns when there are no detail rows; this also guards the DefaultView[0] reads
            // below.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;

            decimal t_thue_nt = 0, t_thue = 0, t_tien_nt0 = 0, t_tien0 = 0, t_cp_nt = 0, t_cp = 0;
            decimal ct_tien_nt = 0, ct_tien = 0, ct_cp_nt = 0, ct_cp = 0, ct_thue_nt = 0, ct_thue = 0;

            decimal tong_thue_nt = 0, tong_thue = 0;
            decimal ck = 0;
            // The first detail row's stt_rec filters the Compute sums, so the totals cover only
            // rows of that record.
            String stt_rec0 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ck);

            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);

            // Compute sums over the whole table with this filter, not the view's filter. A DBNull
            // sum (no matching rows) fails to parse and leaves the total at 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt0)", "stt_rec= '" + stt_rec0 + "'").ToString(),out t_tien_nt0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", "stt_rec= '" + stt_rec0 + "'").ToString(), out t_tien0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)", "stt_rec= '" + stt_rec0 + "'").ToString(), out t_cp_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp)", "stt_rec= '" + stt_rec0 + "'").ToString(), out t_cp);

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"].ToString(), out ct_tien_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString(), out ct_tien);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp_nt"].ToString(), out ct_cp_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp"].ToString(), out ct_cp);

                // In a foreign currency, a row whose amount in that column is zero gets zero tax
                // even if it carries cost. In the base currency, every row gets a share of amount
                // plus cost.
                if (gbRcpt.cbMa_nt.Text != StartupBase.M_MA_NT0)
                {
                    if (ct_tien_nt == 0)
                    {
                        ct_thue_nt = 0;
                    }
                    else
                        ct_thue_nt = t_tien_nt0 == 0 ? 0 : SysFunc.Round((ct_tien_nt + ct_cp_nt) / (t_tien_nt0 + t_cp_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);
                    if (ct_tien == 0)
                    {
                        ct_thue = 0;
                    }
                    else
                        ct_thue = t_tien0 == 0 ? 0 : SysFunc.Round((ct_tien + ct_cp) / (t_tien0 + t_cp) * t_thue, StartUpTrans.M_ROUND);
                }
                else
                {
                    // The guard tests only the amount sum; when it is zero, the row's tax is 0.
                    ct_thue_nt = t_tien_nt0 == 0 ? 0 : SysFunc.Round((ct_tien_nt + ct_cp_nt) / (t_tien_nt0 + t_cp_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);
                    ct_thue = t_tien0 == 0 ? 0 : SysFunc.Round((ct_tien + ct_cp) / (t_tien0 + t_cp) * t_thue, StartUpTrans.M_ROUND);
                }


                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue_nt"] = ct_thue_nt;
                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue"] = ct_thue;

                tong_thue_nt += ct_thue_nt;
                tong_thue += ct_thue;
            }

            // Adds the rounding remainder to the first row so the column sums equal the header tax
            // exactly. For example, 100 split over three equal rows rounds to 33.33 each,
            // totalling 99.99, so the first row becomes 33.34.
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"].ToString()) + (t_thue_nt - tong_thue_nt);
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"].ToString()) + (t_thue - tong_thue);

            // Commits all pending edits in the three tables, so the rows changed here no longer
            // report a modified state.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
        }
        #endregion

        #region ---Phan bo---
        /// <summary>
        /// Spreads the header cost over the detail rows according to the header's loai_pb. A value
        /// of 1 splits by after-discount value, 2 splits by quantity, and any other value leaves
        /// the rows unchanged. Each row's cp, cp_nt, gia, gia_nt, tien and tien_nt are rewritten.
        /// </summary>
        private void PhanBo()
        {
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;
            decimal t_cp = 0, t_cp_nt = 0, ct_cp_nt = 0, ct_cp = 0, t_tien_nt0 = 0, t_tien0 = 0, ct_tien_nt = 0, ct_tien = 0, ct_ck_nt = 0, ct_ck = 0, so_luong = 0, ty_gia = 0, t_so_luong = 0;

            String stt_rec0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out t_cp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out t_cp_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            int loai_pb = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_pb"].ToString(), out loai_pb);
            switch (loai_pb)
            {
                case 1:
                    decimal gia_tri0 = 0, gia_tri_nt0 = 0,gia_sau_ck,gia_sau_ck_nt;
                    // Groups by stt_rec and uses only the first group's sums. If the view spans
                    // several records, the other groups' values are not part of the divisor.
                    var gia_tri = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(b => b["stt_rec"]).Select(c => new { gia_tri0 = c.Sum(d => ParseDecimal(d["tien_sau_ck"], 0)), gia_tri_nt0 = c.Sum(d => ParseDecimal(d["tien_sau_ck_nt"], 0)) }).ToArray();
                    if (gia_tri.Length > 0)
                    {
                        gia_tri0 = gia_tri[0].gia_tri0;
                        gia_tri_nt0 = gia_tri[0].gia_tri_nt0;
                    }
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        DataRowView rsck = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                        so_luong = rsck["so_luong"].ToDec(); ;
                        ct_tien_nt = rsck["tien_sau_ck_nt"].ToDec();
                        ct_tien = rsck["tien_sau_ck"].ToDec();
                        gia_sau_ck_nt = rsck["gia_sau_ck_nt"].ToDec();
                        gia_sau_ck = rsck["gia_sau_ck"].ToDec();
                        // In a foreign currency, a row with a zero foreign value takes its share
                        // of t_cp_nt by its base-value ratio instead.
                        if (gbRcpt.cbMa_nt.Text != StartupBase.M_MA_NT0)
                        {
                            if (ct_tien_nt == 0)
                            {
                                ct_cp_nt = gia_tri0 == 0 ? 0 : SysFunc.Round(ct_tien / gia_tri0 * t_cp_nt, StartUpTrans.M_ROUND_NT);
                            }
                            else
                                ct_cp_nt = gia_tri_nt0 == 0 ? 0 : SysFunc.Round(ct_tien_nt / gia_tri_nt0 * t_cp_nt, StartUpTrans.M_ROUND_NT);
                        }
                        else
                            ct_cp_nt = gia_tri_nt0 == 0 ? 0 : SysFunc.Round(ct_tien_nt / gia_tri_nt0 * t_cp_nt, StartUpTrans.M_ROUND_NT);

                        // Base cost follows from the foreign share times the rate; for example, 10
                        // × 25000 = 250000. When the foreign share is zero, the base share is
                        // taken directly from t_cp by the foreign ratio, then by the base ratio,
                        // else 0.
                        if (ct_cp_nt != 0)
                        {
                            ct_cp = SysFunc.Round(ct_cp_nt * ty_gia, StartUpTrans.M_ROUND);
                        }
                        else
                        {
                            if (gia_tri_nt0 != 0)
                            {
                                ct_cp = SysFunc.Round(ct_tien_nt / gia_tri_nt0 * t_cp, StartUpTrans.M_ROUND);
                            }
                            else if (gia_tri0 != 0)
                            {
                                ct_cp = SysFunc.Round(ct_tien / gia_tri0 * t_cp, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                ct_cp = 0;
                            }
                        }
                        rsck["cp"] = ct_cp;
                        rsck["cp_nt"] = ct_cp_nt;
                        // Unit price is the allocated cost per unit, rounded to M_ROUND_GIA, plus
                        // gia_sau_ck. With so_luong 0 it is just gia_sau_ck.
                        rsck["gia"] = (so_luong == 0 ? 0 : SysFunc.Round(ct_cp / so_luong, StartUpTrans.M_ROUND_GIA)) + gia_sau_ck;
                        rsck["gia_nt"] = (so_luong == 0 ? 0 : SysFunc.Round(ct_cp_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT)) + gia_sau_ck_nt;
                        rsck["tien"] = ct_cp + ct_tien;
                        rsck["tien_nt"] = ct_cp_nt + ct_tien_nt;
                        // t_tien0 and t_tien_nt0 serve here as running totals of allocated cost,
                        // compared with the header after the switch.
                        t_tien0 += ct_cp;
                        t_tien_nt0 += ct_cp_nt;
                    }
                    break;
                case 2:
                    // Quantity mode: the divisor is the summed so_luong of rows matching the
                    // header's stt_rec. For example, with t_so_luong 10, a row with 4 and t_cp_nt
                    // 50 gets 20.
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + stt_rec0 + "'").ToString(), out t_so_luong);
                    ct_ck_nt = 0;
                    ct_ck = 0;
                    gia_sau_ck = 0;
                    gia_sau_ck_nt = 0;
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        DataRowView rsck = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                        so_luong = rsck["so_luong"].ToDec();
                      
                        ct_ck_nt = rsck["tien_sau_ck_nt"].ToDec();
                       
                        ct_ck = rsck["tien_sau_ck"].ToDec();
                        
                        gia_sau_ck_nt = rsck["gia_sau_ck_nt"].ToDec();
                       
                        gia_sau_ck = rsck["gia_sau_ck"].ToDec();

                        ct_tien_nt = t_so_luong == 0 ? 0 : SysFunc.Round(so_luong / t_so_luong * t_cp_nt, StartUpTrans.M_ROUND_NT);
                        // In this mode the base cost is always the rounded foreign share times the
                        // rate, even in the base currency.
                        ct_tien = SysFunc.Round(ct_tien_nt * ty_gia, StartUpTrans.M_ROUND);
                        rsck["cp"] = ct_tien;
                        rsck["cp_nt"] = ct_tien_nt;
                        rsck["gia"] = (so_luong == 0 ? 0 : SysFunc.Round(ct_tien / so_luong, StartUpTrans.M_ROUND_GIA)) + gia_sau_ck;
                        rsck["gia_nt"] = (so_luong == 0 ? 0 : SysFunc.Round(ct_tien_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT)) + gia_sau_ck_nt;
                        rsck["tien"] = ct_tien + ct_ck;
                        rsck["tien_nt"] = ct_tien_nt + ct_ck_nt;
                        t_tien0 += ct_tien;
                        t_tien_nt0 += ct_tien_nt;
                    }
                    break;
            }
            // Only for modes 1 and 2: puts the rounding remainder of both cost columns on the
            // first row, then recomputes that row's price and total because its cp changed.
            if (loai_pb == 1 || loai_pb == 2)
            {
                // Every row's cp was written in the loop, so this Parse reads a numeric value.
                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["cp"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["cp"].ToString()) + (t_cp - t_tien0);
                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["cp_nt"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["cp_nt"].ToString()) + (t_cp_nt - t_tien_nt0);
                DataRowView first = StartUpTrans.DsTrans.Tables[1].DefaultView[0];
                so_luong = first["so_luong"].ToDec();
                first["gia"] = (so_luong == 0 ? 0 : SysFunc.Round(first["cp"].ToDec() / so_luong, StartUpTrans.M_ROUND_GIA)) + first["gia_sau_ck"].ToDec();
                first["gia_nt"] = (so_luong == 0 ? 0 : SysFunc.Round(first["cp_nt"].ToDec() / so_luong, StartUpTrans.M_ROUND_GIA_NT)) + first["gia_sau_ck_nt"].ToDec();
                first["tien"] = first["cp"].ToDec() + first["tien_sau_ck"].ToDec();
                first["tien_nt"] = first["cp_nt"].ToDec() + first["tien_sau_ck_nt"].ToDec();
            }
        }
        #endregion

        #region ---Tong---

        /// <summary>
        /// Ignored while deleting or printing. Converts the edited foreign cost total to the base
        /// total, then updates the header tax and grand totals or calls Sum_ALL.
        /// </summary>
        private void txttong_cp_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Print) return;
            IsVisibilityFieldsXamDataGridBySua_Tien();
            // Cleared on every pass; it is set true only on the single-GrdCtgt-record path below.
            IsTienChange.Value = false;
            // Runs when the value changed or ChkSuaTien is unchecked; an indeterminate (null)
            // checkbox does not count as unchecked.
            if (txttong_cp_nt.OldValue!=txttong_cp_nt.nValue || ChkSuaTien.IsChecked == false)
            {               
                if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                {
                    txttong_cp.nValue = txttong_cp_nt.nValue;
                }
                else
                {
                    // A zero amount or zero rate leaves txttong_cp at its previous value instead
                    // of setting it to 0.
                    if (txttong_cp_nt.nValue * gbRcpt.txtTy_gia.nValue != 0)
                    {
                        txttong_cp.nValue = txttong_cp_nt.nValue * gbRcpt.txtTy_gia.nValue;
                    }
                }
                if (ChkSuanhieu_hdthue.IsChecked == false)
                {
                    // With exactly one GrdCtgt record only the flag is raised; the header totals
                    // are left as they are.
                    if (GrdCtgt.Records.Count == 1)
                        IsTienChange.Value = true;
                    else
                    {
                        DataRowView rs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        decimal tong_tien_nt = ParseDecimal(rs["t_tien_sau_ck_nt"], 0) + ParseDecimal(rs["t_cp_nt"], 0);
                        decimal tong_tien = ParseDecimal(rs["t_tien_sau_ck"], 0) + ParseDecimal(rs["t_cp"], 0);
                        
                        tong_tien_nt = tong_tien_nt.Round(StartUpTrans.M_ROUND_NT);
                        tong_tien = tong_tien.Round(StartUpTrans.M_ROUND);

                        if (ChkSuaTienThue.IsChecked == false)
                        {
                            // Tax is recomputed as a percentage of after-discount value plus cost.
                            // For example, 1,000,000 at 10 gives 100,000 tax and a t_tt of
                            // 1,100,000.
                            decimal ty_le_thue = ParseDecimal(rs["thue_suathd"], 0);
                            decimal thue_nt_t_new = (ty_le_thue * tong_tien_nt / 100).Round(StartUpTrans.M_ROUND_NT);
                            decimal thue_t_new = (ty_le_thue * tong_tien / 100).Round(StartUpTrans.M_ROUND);
                            rs["t_thue"] = thue_t_new;
                            rs["t_thue_nt"] = thue_nt_t_new;
                            rs["t_tt"] = tong_tien + thue_t_new;
                            rs["t_tt_nt"] = tong_tien_nt + thue_nt_t_new;
                        }
                        else
                        {//sua tien thue
                            // When the tax is entered by hand, the stored tax is kept and only the
                            // grand totals are rebuilt from it.
                            decimal thue_nt = ParseDecimal(rs["t_thue_nt"], 0).Round(StartUpTrans.M_ROUND_NT);
                            decimal thue = ParseDecimal(rs["t_thue"], 0).Round(StartUpTrans.M_ROUND);
                            rs["t_tt"] = tong_tien + thue;
                            rs["t_tt_nt"] = tong_tien_nt + thue_nt;
                        }
                    }
                }
                else Sum_ALL();
            }
        }
        /// <summary>
        /// Rebuilds the header grand total from the stored header fields, not from the text box;
        /// any field that fails to parse counts as 0. Ignored while deleting or printing.
        /// </summary>
        private void txttong_cp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Print) return;
            decimal t_tien_sau_ck = 0, t_cp = 0, t_thue = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"].ToString(), out t_tien_sau_ck);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out t_cp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien_sau_ck + t_cp + t_thue;
        }
        #endregion

        #region ---Cac su kien---
        /// <summary>
        /// After allocating, shows message 785 and puts the caret in the first GrdCp row's cp_nt
        /// cell when rows exist.
        /// </summary>
        private void btnPhanBo_Click(object sender, RoutedEventArgs e)
        {
            PhanBo();
            ExMessageBox.Show(785, "Đã thực hiện xong phân bổ chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                GrdCp.Focus();
                GrdCp.ActiveCell = (GrdCp.Records[0] as DataRecord).Cells["cp_nt"];
            }
        }
        /// <summary>
        /// Always returns false. With ChkSuanhieu_hdthue checked, it sends Alt+3 and moves to
        /// GrdCtgt: it activates the first cell when no cell is active, or adds a row when the grid
        /// is empty in edit mode. Otherwise focus goes to txtMa_Tc.
        /// </summary>
        bool GrdCp_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            if (ChkSuanhieu_hdthue.IsChecked == true)
            {
                Win32.SendKey(ModifierKeys.Alt, Key.D3);
                Cell CurrCell = GrdCtgt.ActiveCell;
                if (CurrCell == null && GrdCtgt.Records.Count > 0)
                {
                    Cell newCell = (GrdCtgt.Records[0] as DataRecord).Cells[0];
                    GrdCtgt.ActiveCell = newCell;
                }
                else if (GrdCtgt.Records.Count == 0 && IsInEditMode.Value)//Nhap khi ko co dong ban
                {
                    GrdCtgt_AddNewRecord(null, null);
                }
                GrdCtgt.Focus();
            }
            else txtMa_Tc.IsFocus = true;
            return false;
        }

        #endregion

        #region ---Loaded & Lost focus events---
        /// <summary>
        /// Recomputes a GrdCp row after an edit to cp or cp_nt. Any exception is logged through
        /// ErrorLog.CatchMessage and not rethrown.
        /// </summary>
        private void GrdCp_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                switch (e.Cell.Field.Name)
                {
                    case "cp_nt":
                        break;
                    case "cp":
                        // A changed base cost sets gia to cost per unit plus gia_sau_ck, or just
                        // gia_sau_ck when so_luong is 0, and sets tien to cost plus after-discount
                        // value.
                        if (e.Cell.IsDataChanged)
                        {
                            DataRowView rs = e.Cell.Record.DataItem as DataRowView;
                            var so_luong = rs["so_luong"].ToDec();

                            var tien_sau_ck = rs["tien_sau_ck"].ToDec();
                            var gia_sau_ck = rs["gia_sau_ck"].ToDec();

                            var cp = rs["cp"].ToDec();
                            rs["gia"] = so_luong == 0 ? 0 + gia_sau_ck : SysFunc.Round(cp / so_luong, StartUpTrans.M_ROUND_GIA) + gia_sau_ck;
                            rs["tien"] = cp + tien_sau_ck;
                        }
                        break;
                }
                // cp_nt is handled here rather than in the switch, whose cp_nt case does nothing.
                if (e.Cell.Field.Name == "cp_nt")
                {
                    // A cleared cell is stored as 0 so the arithmetic below never sees DBNull.
                    if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["cp_nt"].Value = 0;
                    if (e.Cell.IsDataChanged)
                    {
                        decimal t_tien_sau_ck_nt = 0, ty_gia = 0;
                        ty_gia = gbRcpt.txtTy_gia.nValue;
                        // Despite its name, this holds the newly entered cp_nt from the editor.
                        t_tien_sau_ck_nt = (e.Editor as NumericTextBox).nValue;
                        if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                        {
                            e.Cell.Record.Cells["cp"].Value = e.Cell.Record.Cells["cp_nt"].Value;
                        }
                        else
                        {
                            // A zero product leaves cp unchanged rather than writing 0.
                            if (t_tien_sau_ck_nt * ty_gia != 0)
                            {
                                e.Cell.Record.Cells["cp"].Value = SysFunc.Round(t_tien_sau_ck_nt * ty_gia, StartUpTrans.M_ROUND);
                            }
                        }
                        decimal ct_ck_nt = 0, ct_ck = 0;
                        decimal so_luong = 0;
                        DataRowView rs = e.Cell.Record.DataItem as DataRowView;
                        so_luong = rs["so_luong"].ToDec();
                        ct_ck_nt = rs["tien_sau_ck_nt"].ToDec();
                        ct_ck = rs["tien_sau_ck"].ToDec();
                        var ct_gia_nt = rs["gia_sau_ck_nt"].ToDec();
                        var ct_gia = rs["gia_sau_ck"].ToDec();
                        // cp is read back from the row after the conversion above, so gia and tien
                        // use the base cost while gia_nt and tien_nt use the entered foreign cost.
                        var ct_cp = rs["cp"].ToDec();
                        rs["gia"] = so_luong == 0 ? 0 + ct_gia : SysFunc.Round(ct_cp / so_luong, StartUpTrans.M_ROUND_GIA) + ct_gia;
                        rs["gia_nt"] = so_luong == 0 ? 0 + ct_gia_nt : SysFunc.Round(t_tien_sau_ck_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT) + ct_gia_nt;
                        rs["tien"] = ct_cp + ct_ck;
                        rs["tien_nt"] = t_tien_sau_ck_nt + ct_ck_nt;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns the index of the first detail row with the largest tien0. The comparison is
        /// strict, so ties keep the earliest row; it returns 0 when no value is positive or the
        /// view is empty. double.Parse throws on text that is not numeric.
        /// </summary>
        private int Lay_Record_Co_TienHangMax()
        {
            int Indx = 0;
            double tienMax = 0;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (double.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString()) > tienMax)
                {
                    tienMax = double.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString());
                    Indx = i;
                }
            }
            return Indx;
        }
        /// <summary>
        /// Same scan over Tables[2] by t_thue, but it returns -1 when no row has a positive value.
        /// </summary>
        private int Lay_Index_Record_Co_TienThueMax()
        {
            int Indx = -1;
            double TienThueMax = 0;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
            {
                if (double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString()) > TienThueMax)
                {
                    TienThueMax = double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString());
                    Indx = i;
                }
            }
            return Indx;
        }
        #endregion
        #region select phan bo
        /// <summary>
        /// Sets the text to 1 when it is blank or whitespace, so the field is never left empty.
        /// </summary>
        private void txtloai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                {
                    txtloai_pb.Text = "1";
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region ---Methods---
        
        /// <summary>
        /// Delegates the lookup to StartUp.GetLanguageString.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }
        /// <summary>
        /// Sự kiện gõ Enter trong textbox
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret, and plain Enter moves focus to the
            // btnSave toolbar button. Both mark the key handled so the TextBox does not process it
            // too.
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                var tb = sender as TextBox;
                // Replaces any selected text with the line break; the caret is then placed just
                // after it with nothing selected.
                tb.SelectedText = Environment.NewLine;
                tb.SelectionStart = tb.SelectionStart + Environment.NewLine.Length;
                tb.SelectionLength = 0;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only in a foreign currency: recomputes header t_tien0 from t_tien_nt0 × rate and puts
        /// the difference from the detail rows' tien0 sum on the first row with a nonzero tien_nt0.
        /// For example, 100.5 × 23000 = 2,311,500 against a detail sum of 2,311,499 adds 1 to that
        /// row.
        /// </summary>
        public void CanBangTien()
        {
            if (gbRcpt.cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0) return;
            decimal tong_tien0_ct = 0, ty_gia = 1, t_cp_nt = 0, t_cp = 0, t_thue_nt = 0, t_thue = 0, t_ck_nt = 0, t_ck = 0;

            // Commits pending edits in all three tables before balancing.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();

            DataRowView rs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal t_tien_sau_ck_nt = 0, t_tien_sau_ck = 0, t_tien_nt0 = 0, t_tien0 = 0;
            ty_gia = rs["ty_gia"].ToDec();
            t_ck_nt = rs["t_ck_nt"].ToDec();
            t_ck = rs["t_ck"].ToDec();
            t_tien_sau_ck_nt = rs["t_tien_sau_ck_nt"].ToDec();
            t_tien_sau_ck = rs["t_tien_sau_ck"].ToDec();
            t_tien_nt0 = rs["t_tien_nt0"].ToDec();

            t_tien0 = SysFunc.Round(t_tien_nt0 * ty_gia, StartUpTrans.M_ROUND);
            rs["t_tien0"] = t_tien0;
            // After-discount base total is the recomputed amount minus the header discount.
            t_tien_sau_ck = t_tien0 - t_ck;
            rs["t_tien_sau_ck"] = t_tien_sau_ck;

            t_cp_nt = rs["t_cp_nt"].ToDec();
            t_cp = rs["t_cp"].ToDec();
            t_thue_nt = rs["t_thue_nt"].ToDec();
            t_thue = rs["t_thue"].ToDec();

            DataView dvCt = StartUpTrans.DsTrans.Tables[1].DefaultView;
            // The sum uses the view's RowFilter, so it covers the same rows the loop walks.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", dvCt.RowFilter).ToString(), out tong_tien0_ct);
            for (int i = 0; i < dvCt.Count; i++)
            {
                if (ParseDecimal(dvCt[i]["tien_nt0"], 0) != 0)
                {
                    // Only the first row with a nonzero foreign amount absorbs the difference; the
                    // loop stops there. If no such row exists, the detail rows are left
                    // unbalanced.
                    dvCt[i]["tien0"] = ParseDecimal(dvCt[i]["tien0"], 0) + (t_tien0 - tong_tien0_ct);
                    dvCt[i]["tien"] = ParseDecimal(dvCt[i]["tien0"], 0) + ParseDecimal(dvCt[i]["cp"], 0) - ParseDecimal(dvCt[i]["ck"], 0);
                    break;
                }
            }

            // Grand totals are after-discount value plus cost plus tax, for each currency.
            rs["t_tt_nt"] = t_tien_sau_ck_nt + t_cp_nt + t_thue_nt;
            rs["t_tt"] = t_tien_sau_ck + t_cp + t_thue;
        }
        #endregion

        #region ---Ton kho---
        /// <summary>
        /// Hands one record to the stock update together with the header row.
        /// </summary>
        private void UpdateTonKho(DataRecord rec)
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// Uses "1" as the argument, so the update runs when M_TON_KHO13 is "1" or "2".
        /// </summary>
        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }

        /// <summary>
        /// Runs the update for the whole detail view only when M_TON_KHO13 is "2" or equals the
        /// argument.
        /// </summary>
        private void UpdateTonKho(string is_updateall)
        {
            if (DalnoLio.Sys.Option.M_TON_KHO13 == "2" || DalnoLio.Sys.Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        #endregion
    }
}
