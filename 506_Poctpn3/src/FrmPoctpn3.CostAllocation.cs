/*
 * Spreads header-level purchase cost and tax totals over the line rows of the shared
 * StartUpTrans.DsTrans dataset, where the header is the first row of table 0's view, table 1 holds
 * the lines and table 2 holds rows carrying t_thue and t_thue_nt. PhanBo recomputes each line's
 * cp, price and amount from its cp_nt, and for loai_pb 1 or 2 pushes the rounding remainder onto
 * one line. PhanBoThueInCT distributes the tax total over the lines in proportion to a taxable
 * base. CanBangTien pushes the header/line difference in tien0 onto one line and rebuilds the
 * header totals. Text box and grid handlers keep cp in step with cp_nt and the exchange rate, and
 * ParseDecimal turns cell values into decimals, several methods committing their edits with
 * AcceptChanges.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using SmVoucherLib;
using JalroTra;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using System.Windows;
using ArapLib;
using Apttpb;

namespace Poctpn3
{
    public partial class FrmPoctpn3 : FormTrans
    {
        /// <summary>
        /// Phan bo thue vao grdct
        /// </summary>
        private void PhanBoThueInCT()
        {
            // With no visible lines there is nothing to spread, and this also guards the
            // DefaultView[0] reads below.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                return;

            decimal t_thue = 0;
            decimal t_thue_nt = 0;
            decimal sum_tthue_nt = 0;
            decimal sum_tthue = 0;
            decimal sum_thue_nt = 0;
            decimal sum_thue = 0;
            decimal tthue_nt = 0, tthue = 0;
            decimal thue_nt = 0, thue = 0;

            // stt_rec comes from the first visible line and ma_kh from the header row; both filter
            // the rows used below.
            string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim();
            decimal ty_gia = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
           
            // The working columns tien_tthue and tien_tthue_nt are added to table 1 on the first
            // call and reused afterwards.
            if (!StartUpTrans.DsTrans.Tables[1].Columns.Contains("tien_tthue"))
                StartUpTrans.DsTrans.Tables[1].Columns.Add("tien_tthue", typeof(decimal));
            if (!StartUpTrans.DsTrans.Tables[1].Columns.Contains("tien_tthue_nt"))
                StartUpTrans.DsTrans.Tables[1].Columns.Add("tien_tthue_nt", typeof(decimal));

            int cnt = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            DataView dv03 = StartUpTrans.DsTrans.Tables[1].DefaultView;

            //Hàng hóa xuất bán cho KH thì sẽ phân bổ CP thuế với TH
            for (int i = 0; i < cnt; i++)
            {
                // A line whose ma_kh_i matches the header customer has its cp folded into the tax
                // base; other lines use tien0 alone. Example: tien0 1,000 and cp 100 give a base
                // of 1,100 for a matching line and 1,000 otherwise.
                if (ma_kh.Equals(dv03[i]["ma_kh_i"].ToString().Trim()))
                {
                    dv03[i]["tien_tthue"] = ParseDecimal(dv03[i]["tien0"], 0) + ParseDecimal(dv03[i]["cp"], 0);
                    dv03[i]["tien_tthue_nt"] = ParseDecimal(dv03[i]["tien_nt0"], 0) + ParseDecimal(dv03[i]["cp_nt"], 0);

                }
                else
                {
                    dv03[i]["tien_tthue"] = ParseDecimal(dv03[i]["tien0"], 0);
                    dv03[i]["tien_tthue_nt"] = ParseDecimal(dv03[i]["tien_nt0"], 0);
                }
            }

            // kh_cp collects the ma_kh_i of this voucher's lines that belong to other customers;
            // repeated codes do not change the Contains test below.
            List<string> kh_cp = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                .Where(b => b["stt_rec"].ToString().Equals(stt_rec) && !b["ma_kh_i"].ToString().Trim().Equals(ma_kh))
                .Select(s => s.Field<string>("ma_kh_i").Trim()).ToList();

            // Keeps table 2 rows of this voucher whose ma_kh is not one of those other customers;
            // their tax totals are the amounts to distribute.
            var info = from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                       where b["stt_rec"].ToString().Equals(stt_rec)
                       && !kh_cp.Contains(b["ma_kh"].ToString().Trim())
                       select b;

            // Sum over no matching rows gives 0, so the lines then all receive zero tax.
            t_thue_nt = ParseDecimal(info.Sum(x => x.Field<decimal>("t_thue_nt")), 0);
            t_thue = ParseDecimal(info.Sum(x => x.Field<decimal>("t_thue")), 0);

            // Compute filters table 1 by stt_rec, ignoring the view's RowFilter; when no row
            // matches it returns DBNull, which TryParse turns into 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_tthue_nt)", "stt_rec= '" + stt_rec + "'").ToString(), out sum_tthue_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_tthue)", "stt_rec= '" + stt_rec + "'").ToString(), out sum_tthue);

            //phan bo cua tung mat hang (ko pb vao hach toan CP NH)
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_tthue_nt"].ToString(), out tthue_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_tthue"].ToString(), out tthue);
                // Both branches give each line base / total base * total tax, rounded to
                // M_ROUND_NT or M_ROUND, and 0 when the base or the total base is 0. Example:
                // bases 600 and 400 with tax 100 give 60 and 40.
                if (cbMa_nt.Text != StartUpTrans.M_ma_nt0)
                {
                    if (tthue_nt == 0)
                        thue_nt = 0;
                    else
                        thue_nt = sum_tthue_nt == 0 ? 0 : SysFunc.Round(tthue_nt / sum_tthue_nt * t_thue_nt, StartUpTrans.M_ROUND_NT);

                    if (tthue == 0)
                        thue = 0;
                    else
                        thue = sum_tthue == 0 ? 0 : SysFunc.Round(tthue / sum_tthue * t_thue, StartUpTrans.M_ROUND);
                }
                else
                {
                    thue_nt = sum_tthue_nt == 0 ? 0 : SysFunc.Round(tthue_nt / sum_tthue_nt * t_thue_nt, StartUpTrans.M_ROUND_NT);
                    thue = sum_tthue == 0 ? 0 : SysFunc.Round(tthue / sum_tthue * t_thue, StartUpTrans.M_ROUND);
                }
                // The rounded shares are written back and summed so the remainder can be found
                // after the loop.
                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue_nt"] = thue_nt;
                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue"] = thue;
                sum_thue_nt += thue_nt;
                sum_thue += thue;

            }

            // The first visible line absorbs the rounding remainder so the lines add up to the
            // total tax. Example: three equal bases, tax 100, M_ROUND 0 give 33 each, sum 99, and
            // the first line becomes 34.
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"].ToString()) + (t_thue_nt - sum_thue_nt);
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"].ToString()) + (t_thue - sum_thue);

            // All three tables are committed, clearing row states so these edits are no longer
            // marked as modified.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
        }

        /// <summary>
        /// Phân bổ CP mua hàng vào grdct
        /// </summary>
        private void PhanBo()
        {
            // With no visible lines there is nothing to allocate.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                return;

            decimal cp = 0;
            decimal cp_nt = 0;

            decimal sum_cp = 0;
            decimal sum_cp_nt = 0;
            decimal gt_cp = 0;
            decimal gt_cp_nt = 0;
            decimal ty_gia = 0;

            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            // Header totals t_cp and t_cp_nt, the rate and loai_pb are read from the header row;
            // any value that fails to parse becomes 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out cp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out cp_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            int loai_pb = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_pb"].ToString(), out loai_pb);
            decimal tien0 = 0;
            decimal tien0_nt = 0;
            decimal gia0 = 0;
            decimal gia0_nt = 0;
            decimal so_luong = 0;

            // Each line keeps its cp_nt as entered, and cp is rebuilt from it using the ratio of
            // the header totals.
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                DataRowView rowView = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                decimal.TryParse(rowView["cp"].ToString(), out gt_cp);
                decimal.TryParse(rowView["cp_nt"].ToString(), out gt_cp_nt);
                decimal.TryParse(rowView["tien0"].ToString(), out tien0);
                decimal.TryParse(rowView["tien_nt0"].ToString(), out tien0_nt);
                decimal.TryParse(rowView["gia0"].ToString(), out gia0);
                decimal.TryParse(rowView["gia_nt0"].ToString(), out gia0_nt);
                decimal.TryParse(rowView["so_luong"].ToString(), out so_luong);

                // Lines whose loai_vt makes StartUp.IsLoai7181 true carry no cost in either
                // currency.
                if (StartUp.IsLoai7181(rowView["loai_vt"].ToString().Trim()))
                {
                    gt_cp = gt_cp_nt = 0;
                }
                else
                {
                    // cp is the line's share of t_cp_nt applied to t_cp. Example: cp_nt 20 of 100
                    // with t_cp 2,300,000 gives cp 460,000. A zero t_cp_nt zeroes cp but leaves
                    // cp_nt.
                    if (cp_nt != 0) gt_cp = SysFunc.Round(gt_cp_nt / cp_nt * cp, StartUpTrans.M_ROUND);
                    else gt_cp = 0;
                }

                rowView["cp"] = gt_cp;
                rowView["cp_nt"] = gt_cp_nt;

                // Unit price is the rounded cost per unit plus the base price. Example: cp
                // 460,000, so_luong 4, gia0 100,000 give gia 215,000. With so_luong 0 the price is
                // just gia0.
                rowView["gia"] = (so_luong == 0 ? 0 : SysFunc.Round(gt_cp / so_luong, StartUpTrans.M_ROUND_GIA)) + gia0;
                rowView["gia_nt"] = (so_luong == 0 ? 0 : SysFunc.Round(gt_cp_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT)) + gia0_nt;

                // The line amount is cost plus base amount, with no further rounding.
                rowView["tien"] = gt_cp + tien0;
                rowView["tien_nt"] = gt_cp_nt + tien0_nt;

                sum_cp += gt_cp;
                sum_cp_nt += gt_cp_nt;
            }

            // Only loai_pb 1 or 2 balance the rounding remainder; other values leave the per-line
            // results as they are.
            if (loai_pb == 1 || loai_pb == 2)
            {
                // The first line not excluded by IsLoai7181 takes the gap between header and
                // summed cost, so line cp adds up to t_cp. If every line is excluded, nothing is
                // adjusted.
                var row = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().FirstOrDefault(x => !StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()));
                if (row != null)
                {
                    row["cp"] = decimal.Parse(row["cp"].ToString()) + (cp - sum_cp);
                    row["cp_nt"] = decimal.Parse(row["cp_nt"].ToString()) + (cp_nt - sum_cp_nt);
                    // tien and tien_nt are rebuilt from the adjusted cost.
                    row["tien"] = ParseDecimal(row["cp"], 0) + ParseDecimal(row["tien0"], 0);
                    row["tien_nt"] = ParseDecimal(row["cp_nt"], 0) + ParseDecimal(row["tien_nt0"], 0);
                }

                // Prices are recomputed on every line because one line's cost changed. Lines with
                // so_luong of 0 or less get gia and gia_nt of 0 here, not gia0. The cp and cp_nt
                // locals are reused, since the header totals are no longer needed.
                foreach (DataRowView rowView in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    decimal _gia = 0;
                    decimal _gia_nt = 0;
                    decimal _so_luong = 0;
                    decimal _gia_nt0 = 0;
                    decimal _gia0 = 0;
                    _so_luong = ParseDecimal(rowView["so_luong"], 0);
                    _gia_nt0 = ParseDecimal(rowView["gia_nt0"], 0);
                    _gia0 = ParseDecimal(rowView["gia0"], 0);
                    cp_nt = ParseDecimal(rowView["cp_nt"], 0);
                    cp = ParseDecimal(rowView["cp"], 0);

                    if (_so_luong > 0)
                    {
                        _gia_nt = _gia_nt0 + SysFunc.Round(cp_nt / _so_luong, StartUpTrans.M_ROUND_GIA_NT);
                        _gia = _gia0 + SysFunc.Round(cp / _so_luong, StartUpTrans.M_ROUND_GIA);
                    }

                    rowView["gia"] = _gia;
                    rowView["gia_nt"] = _gia_nt;
                }
            }
        }

        #region Cac su kien

        /// <summary>
        /// Su kien LostFocus TongCPNT
        /// </summary>
        private void txttong_cp_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing is recalculated while the current action is Save or Add.
            if (currActionTask == SmDefine.ActionTask.Save || currActionTask == SmDefine.ActionTask.Add)
                return;

            IsVisibilityFieldsXamDataGridBySua_Tien();

            // Recalculates when the amount changed or ChkSuaTien is unchecked. In local currency
            // t_cp equals t_cp_nt; otherwise it is t_cp_nt times the rate, unrounded (100 × 23,000
            // gives 2,300,000), and a zero product leaves t_cp as it was.
            if (txttong_cp_nt.OldValue != txttong_cp_nt.nValue || ChkSuaTien.IsChecked == false)
            {
                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                {
                    txttong_cp.nValue = txttong_cp_nt.nValue;
                }
                else
                {
                    if (txttong_cp_nt.nValue * txtTy_gia.nValue != 0)
                    {
                        txttong_cp.nValue = txttong_cp_nt.nValue * txtTy_gia.nValue;
                    }
                }

                // Sum_ALL runs after t_cp is set so it works from the new value.
                Sum_ALL();
            }
        }

        private void txttong_cp_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing is recalculated while the current action is Save or Add.
            if (currActionTask == SmDefine.ActionTask.Save || currActionTask == SmDefine.ActionTask.Add)
                return;

            decimal t_tien0 = 0;
            decimal t_cp = 0;
            decimal t_thue = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString(), out t_tien0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out t_cp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            // t_tt is rebuilt from the header row's stored totals, not from the text box. Example:
            // 1,000,000 + 50,000 + 105,000 gives 1,155,000.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien0 + t_cp + t_thue;
        }
        #endregion

        private void btnPhanBo_Click(object sender, RoutedEventArgs e)
        {
        }

        private bool GrdCp_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Sends Alt+3 through WinAPISenkey before moving focus to GrdCtgt.
            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D3);
            Cell tem = GrdCtgt.ActiveCell;
            // With no active cell, the first cell of the first record becomes active. If GrdCtgt
            // has no records and the form is in edit mode, a record is added through
            // GrdCtgt_AddNewRecord. The method returns false on every path.
            if (tem == null && GrdCtgt.Records.Count > 0)
            {
                Cell activeCell = (GrdCtgt.Records[0] as DataRecord).Cells[0];
                GrdCtgt.ActiveCell = activeCell;
            }
            else
            {
                if (GrdCtgt.Records.Count == 0 && IsInEditMode.Value)
                {
                    GrdCtgt_AddNewRecord(null, null);
                }
            }
            GrdCtgt.Focus();
            return false;
        }

        /// <summary>
        /// Su kien EditmodeEnd
        /// </summary>
        private void GrdCp_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Only edits to the cp_nt column are handled; other columns fall through.
                switch (e.Cell.Field.Name)
                {
                    case "cp_nt":
                        // A cleared cp_nt cell is stored as 0.
                        if (e.Editor.Value == DBNull.Value) e.Cell.Record.Cells["cp_nt"].Value = 0;
                        if (e.Cell.IsDataChanged)
                        {

                            decimal _ty_gia = 0, _cp = 0, _cp_nt = 0;
                            _ty_gia = txtTy_gia.nValue;
                            _cp_nt = (e.Editor as NumericTextBox).nValue;
                            // In local currency cp is taken directly from cp_nt.
                            if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                _cp = (decimal)e.Cell.Record.Cells["cp_nt"].Value;
                                e.Cell.Record.Cells["cp"].Value = _cp;
                            }
                            else
                            {
                                // A zero amount or rate keeps the previous cp, which then feeds the price.
                                // Otherwise cp is rounded to M_ROUND.
                                if (_cp_nt * _ty_gia != 0)
                                {
                                    _cp = SysFunc.Round(_cp_nt * _ty_gia, StartUpTrans.M_ROUND);
                                    e.Cell.Record.Cells["cp"].Value = _cp;
                                }
                                else _cp = ParseDecimal(e.Cell.Record.Cells["cp"].Value, 0);
                            }

                            decimal _gia0 = 0;
                            decimal _gia0_0 = 0;
                            decimal _so_luong = 0;
                            decimal _tien = 0, _tien_nt = 0;

                            decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out _so_luong);
                            decimal.TryParse(e.Cell.Record.Cells["gia_nt0"].Value.ToString(), out _gia0_0);
                            decimal.TryParse(e.Cell.Record.Cells["gia0"].Value.ToString(), out _gia0);

                            // Prices are base price plus rounded cost per unit. Example: cp_nt 20,
                            // so_luong 4, gia_nt0 5 give gia_nt 10. With so_luong 0 or less both
                            // stay 0, so gia and gia_nt are set to 0.
                            if (_so_luong > 0)
                            {
                                _tien_nt = _gia0_0 + SysFunc.Round(_cp_nt / _so_luong, StartUpTrans.M_ROUND_GIA_NT);
                                _tien = _gia0 + SysFunc.Round(_cp / _so_luong, StartUpTrans.M_ROUND_GIA);
                            }

                            e.Cell.Record.Cells["gia"].Value = _tien;
                            e.Cell.Record.Cells["gia_nt"].Value = _tien_nt;

                            // In local currency gia and gia0 are copied from the foreign-currency
                            // columns so both pairs match.
                            if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                e.Cell.Record.Cells["gia"].Value = e.Cell.Record.Cells["gia_nt"].Value;
                                e.Cell.Record.Cells["gia0"].Value = e.Cell.Record.Cells["gia_nt0"].Value;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged through ErrorLog.CatchMessage; cells already changed keep
                // their new values.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Lay index record co tien hang lon nhat
        /// </summary>
        /// <returns></returns>
        private int Lay_Record_Co_TienHangMax()
        {
            // Returns the view index of the first line with the largest tien0; ties keep the
            // earliest, because the comparison is strict. It returns 0 when no line has a positive
            // tien0 or the view is empty. double.Parse raises an exception for a cell that is not
            // a number.
            int index = 0;
            double tamtinh = 0;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (double.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString()) > tamtinh)
                {
                    tamtinh = double.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString());
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Lấy index record có tiền thuế lớn nhất
        /// </summary>
        /// <returns></returns>
        private int Lay_Index_Record_Co_TienThueMax()
        {
            // Same search over table 2's t_thue, but it returns -1 when no row has a positive
            // t_thue.
            int index = -1;
            double tamtinh = 0;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
            {
                if (double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString()) > tamtinh)
                {
                    tamtinh = double.Parse(StartUpTrans.DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString());
                    index = i;
                }
            }

            return index;
        }

        private void txtloai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank entry defaults to "1", which PhanBo treats as a mode that balances the
                // remainder.
                if (string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                {
                    txtloai_pb.Text = "1";
                }
            }
            catch (Exception f)
            {
                ErrorLog.CatchMessage(f);
            }
        }

        /// <summary>
        /// Load Dataof13
        /// </summary>
        private void loaddataDu13()
        {
            // Shows the value ArFuncLib.GetSdkh13 returns for the header's ma_kh and ma_nx and the
            // voucher's Ma_ct.
            txtso_du_kh.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Chuyển kiểu object thành decimal
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        public decimal ParseDecimal(object obj, decimal defaultvalue = 0)
        {
            decimal value = 0;
            // A null input parses the default's text, so the default comes back. DBNull or any
            // other unparsable value gives 0, not the default: ParseDecimal(DBNull.Value, 5)
            // returns 0.
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        public override string GetLanguageString(string code, string language)
        {
            // Passes the lookup to StartUp.GetLanguageString.
            return StartUp.GetLanguageString(code, language);
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter inserts a line break in place of the selection and leaves the caret after
            // it, while plain Enter moves focus to the toolbar's btnSave. Both mark the key
            // handled so the TextBox does not process it.
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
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
        /// Do số dư
        /// </summary>
        public void CanBangTien()
        {
            // _ty_gia starts at 1, but a failed TryParse below sets it to 0.
            decimal _t_tien_nt0 = 0, _t_tien0 = 0, _sum_tien_nt0 = 0, _sum_tien0 = 0, _ty_gia = 1;

            // Pending edits are committed before the totals are read.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();

            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString(), out _t_tien_nt0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString(), out _t_tien0);
            // The sums use the view's current RowFilter, so they cover the same rows the loop
            // visits; an empty filter covers every row.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out _sum_tien_nt0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out _sum_tien0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out _ty_gia);

            int len = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            for (int i = 0; i < len; i++)
            {
                if (ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"], 0) != 0)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"] = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"], 0) + (ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"], 0) - _sum_tien0);
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"], 0) + ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp"], 0);

                    break;
                }
            }

            decimal _t_tien_nt = 0, _t_tien = 0, _t_cp_nt = 0, _t_cp = 0, _t_thue_nt = 0, _t_thue = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString(), out _t_tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString(), out _t_tien);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out _t_cp_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out _t_cp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out _t_thue_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out _t_thue);

            // Header payment totals are rebuilt as base + cost + tax in each currency, reading
            // t_tien_nt0 and t_tien0 for the base.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"] = _t_tien_nt + _t_cp_nt + _t_thue_nt;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = _t_tien + _t_cp + _t_thue;

            // The rebuilt totals are committed so they are no longer marked as modified.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
        }
    }
}
