/*
 * Splits the voucher's header tax over its detail lines and pushes rounding leftovers onto the
 * largest line. It also fills in stock-on-hand for grid rows, rebalances base-currency amounts,
 * and posts the voucher through a stored procedure. It also links the saved, posted voucher to
 * invoices and shows the linked document numbers. Every method works on StartUpTrans.DsTrans:
 * Tables[0] holds the header, whose DefaultView[0] is the current voucher, and Tables[1] holds the
 * detail lines, whose DefaultView decides which lines are touched. Several methods end with
 * AcceptChanges, so the edited rows report Unchanged afterwards. State shared across calls is the
 * tbltt cache behind TableTT and the per-thread postStt_rec.
 */
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data.SqlClient;
using Arttpb;
using System.Windows.Controls;
using PbInfo = ARCTHD4.PbInfo;


namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        #region Thuế
        /// <summary>
        /// Tính thuế cho phần mềm có nhập ở chi tiết và/hoặc khuyến mại có thuế
        /// <para>Áp mã thuế vào chi tiết và tính thuế</para>
        /// </summary>
        private void PhanBoThueInCT()
        {
            // Each tax figure is computed twice: the _nt variables hold foreign-currency amounts
            // and the plain ones hold base-currency amounts, rounded with M_ROUND_NT and M_ROUND
            // respectively. Any exception is logged and swallowed, so the tables can be left
            // partly updated.
            try
            {
                // When this option is "1", the method changes nothing, not even the per-line tax
                // account.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    return;
                }
                // Every visible detail line gets the header tax account before the e-invoice
                // check, so e-invoices still receive it even though their tax is not reallocated.
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tk_thue_i"] = txtTk_thue_no.Text;
                }
                if (IsEInvoice)
                {
                    return;
                }
                // Reading DefaultView[0] below needs at least one visible detail line.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) { return; }
                UpdateKM();

                decimal t_tien_nt0 = 0, t_tien0 = 0;
                decimal thue_nt0 = 0, thue0 = 0;

                decimal t_thue_nt0 = 0, t_thue0 = 0;
                int sua_thue0 = 0, thue_ck0 = 0;
                decimal thue_suat0 = 0;
                // The voucher key is taken from the first visible line and later restricts the
                // residual search to this voucher's lines.
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();

                Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out sua_thue0);
                Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out thue_ck0);
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat0);
                decimal tien_nt0 = 0, tien0 = 0;
                decimal ck_nt1 = 0, ck1 = 0;
                decimal thue_nt1 = 0, thue1 = 0;
                decimal tien_hang_nt = 0, tien_hang = 0, km_ck = 0,
                    t_ck_ctkm_nt = 0, t_ck_ctkm = 0, t_thue_nt = 0, t_thue = 0, ty_gia = 0;
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tien_nt0);
                Decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tien0);
                // These header totals are the amounts the normal lines' tax must add up to after
                // allocation.
                t_thue_nt = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"]);
                t_thue = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"]);
                string list = "tien_nt2;tien2";
                // The SumEx result gives the default allocation base: the sum of the line amounts
                // before discount.
                DataRow drsum = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, list.Split(';'), 2);
                tien_hang_nt = (decimal)drsum["tien_nt2"];
                tien_hang = (decimal)drsum["tien2"];
                decimal y_t_tien_sau_ck = tien_hang;
                decimal y_t_tien_sau_ck_nt = tien_hang_nt;
                // Unless thue_ck0 is 1, the base switches to the header after-discount totals,
                // matching the per-line base tt, which is amount minus discount in that case.
                if (thue_ck0 != 1)
                {
                    y_t_tien_sau_ck = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"]);
                    y_t_tien_sau_ck_nt = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"]);
                }
                // These totals cover every row of Tables[1], not only the filtered view, and are
                // the denominators for sharing out promotion tax.
                t_tien_nt0 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2);
                t_tien0 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);
                // The header promotion tax totals are shared over km_ck 3/4 lines in the same way
                // that t_thue is shared over normal lines.
                t_ck_ctkm_nt = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km_nt"]);
                t_ck_ctkm = JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km"]);
                // orderfield is a temporary column that records each line's allocation base, so
                // the largest line can be found later. It is removed before the method ends.
                if (!StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                {
                    StartUpTrans.DsTrans.Tables[1].Columns.Add(new DataColumn("orderfield", typeof(Decimal)));
                }
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    DataRowView drct = StartUpTrans.DsTrans.Tables[1].DefaultView[i];

                    string ma_loai = drct["ma_loai"].ToString().Trim();
                    // A type "90" line carries no quantity, price, discount or tax, and gets no
                    // tax code or account.
                    if (ma_loai == "90")
                    {
                        drct["dvt"] = "";
                        drct["so_luong"] = 0;
                        drct["gia_nt2"] = 0;
                        drct["gia2"] = 0;
                        drct["tl_ck"] = 0;
                        drct["ck_nt"] = 0;
                        drct["ck"] = 0;
                        drct["thue_suati"] = 0;
                        drct["thue_nt"] = 0;
                        drct["thue"] = 0;
                        drct["ma_thue_i"] = "";
                        drct["tk_thue_i"] = "";
                    }
                    else
                    {
                        Decimal.TryParse(drct["tien_nt2"].ToString(), out tien_nt0);
                        Decimal.TryParse(drct["tien2"].ToString(), out tien0);
                        decimal.TryParse(drct["ck_nt"].ToString(), out ck_nt1);
                        decimal.TryParse(drct["ck"].ToString(), out ck1);
                        Decimal.TryParse(drct["km_ck"].ToString(), out km_ck);
                        // km_ck 0 marks a normal line, which takes a share of the header tax in
                        // proportion to its base.
                        if (km_ck == 0)
                        {

                            decimal tt_nt = 0, tt = 0;
                            if (thue_ck0 == 1)
                            {
                                tt_nt = tien_nt0;
                                tt = tien0;
                            }
                            else
                            {
                                tt_nt = tien_nt0 - JalroTra.Sys.Data.ToDec(drct["ck_nt"]);
                                tt = tien0 - JalroTra.Sys.Data.ToDec(drct["ck"]);
                            }
                            // For a foreign-currency voucher, a zero base or a zero total gives
                            // zero tax, so there is no division by zero.
                            if (cbMa_nt.Text != JalroTra.Sys.Option.M_MA_NT0)
                            {
                                if (tt_nt == 0)
                                {
                                    thue_nt0 = 0;
                                }
                                else if (y_t_tien_sau_ck_nt == 0)
                                {
                                    thue_nt0 = 0;
                                }
                                else
                                {
                                    // For example, t_thue_nt = 100, y_t_tien_sau_ck_nt = 300, and
                                    // three lines each with tt_nt = 100 at 0 decimals give
                                    // round(33.33) = 33 each. The total is 99, and the remaining 1
                                    // is added to one line later.
                                    thue_nt0 = LorlaNor.SysFunc.Round(tt_nt * t_thue_nt / y_t_tien_sau_ck_nt, StartUpTrans.M_ROUND_NT);
                                }

                                if (tt == 0)
                                {
                                    thue0 = 0;
                                }
                                else if (y_t_tien_sau_ck == 0)
                                {
                                    thue0 = 0;
                                }
                                else
                                {
                                    thue0 = LorlaNor.SysFunc.Round(tt * t_thue / y_t_tien_sau_ck, StartUpTrans.M_ROUND);
                                }
                            }
                            else
                            {
                                // In the base currency only a zero denominator is guarded; a zero
                                // tt already gives 0.
                                thue_nt0 = y_t_tien_sau_ck_nt == 0 ? 0 : LorlaNor.SysFunc.Round(tt_nt * t_thue_nt / y_t_tien_sau_ck_nt, StartUpTrans.M_ROUND_NT);
                                thue0 = y_t_tien_sau_ck == 0 ? 0 : LorlaNor.SysFunc.Round(tt * t_thue / y_t_tien_sau_ck, StartUpTrans.M_ROUND);
                            }

                            drct["thue_nt"] = thue_nt0;
                            drct["thue"] = thue0;

                            // These running totals are compared with the header totals afterwards
                            // to find the rounding residual.
                            t_thue0 += thue0;
                            t_thue_nt0 += thue_nt0;

                            drct["orderfield"] = tt_nt;
                        }
                        else if (km_ck == 3 || km_ck == 4)
                        {
                            if (cbMa_nt.Text != JalroTra.Sys.Option.M_MA_NT0)
                            {
                                // In a foreign currency, M_THUE_KM_CK = 0 zeroes promotion tax on
                                // these lines; the base-currency branch does not check this
                                // option.
                                if (tien_nt0 == 0 || StartUp.M_THUE_KM_CK == 0)
                                {
                                    thue_nt0 = 0;
                                }
                                else
                                {
                                    thue_nt0 = t_tien_nt0 == 0 ? 0 : LorlaNor.SysFunc.Round(tien_nt0 * t_ck_ctkm_nt / t_tien_nt0, StartUpTrans.M_ROUND_NT);
                                }

                                if (tien0 == 0 || StartUp.M_THUE_KM_CK == 0)
                                {
                                    thue0 = 0;
                                }
                                else
                                {
                                    thue0 = t_tien0 == 0 ? 0 : LorlaNor.SysFunc.Round(tien0 * t_ck_ctkm / t_tien0, StartUpTrans.M_ROUND);
                                }
                            }
                            else
                            {
                                thue_nt0 = t_tien_nt0 == 0 ? 0 : LorlaNor.SysFunc.Round(tien_nt0 * t_ck_ctkm_nt / t_tien_nt0, StartUpTrans.M_ROUND_NT);
                                thue0 = t_tien0 == 0 ? 0 : LorlaNor.SysFunc.Round(tien0 * t_ck_ctkm / t_tien0, StartUpTrans.M_ROUND);
                            }


                            drct["thue_nt"] = thue_nt0;
                            drct["thue"] = thue0;

                            thue1 += thue0;
                            thue_nt1 += thue_nt0;

                            drct["orderfield"] = tien_nt0;
                        }
                        else
                        {
                            drct["thue_nt"] = 0;
                            drct["thue"] = 0;
                        }
                        // Every non-"90" line, whatever its km_ck, receives the header tax code,
                        // rate and account.
                        drct["tk_thue_i"] = txtTk_thue_no.Text;
                        drct["ma_thue_i"] = txtMa_thue.Text;
                        drct["thue_suati"] = txtThue_suat.nValue;
                    }
                }

                // For this voucher's live lines that are not loai_vt "81", this takes normal lines
                // (km_ck "0" or blank) as group "0" and promotion lines (3/4) as group "1". From
                // each group it keeps the line with the largest orderfield, so there is at most
                // one line per group.
                IEnumerable<DataRow> querygr = from x in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                               where x.RowState != DataRowState.Deleted
                                                   && x.RowState != DataRowState.Detached
                                                   && x["stt_rec"].ToString().Trim() == stt_rec
                                                   && x["loai_vt"].ToString().Trim() != "81"
                                                   && (x["km_ck"].ToString().Trim() == "0"
                                                   || x["km_ck"].ToString().Trim() == ""
                                               || x["km_ck"].ToString().Trim() == "3"
                                               || x["km_ck"].ToString().Trim() == "4")
                                               group x by (x["km_ck"].ToString().Trim() == "0"
                                           || x["km_ck"].ToString().Trim() == "") ? "0" : "1" into grp
                                               select grp.OrderByDescending(ord => ParseDecimal(ord["orderfield"], 0)).FirstOrDefault();
                DataRow[] rows = querygr == null ? null : querygr.ToArray();
                DataRow drtc = null;
                DataRow drkm = null;
                // The chosen normal line is drtc and the chosen promotion line is drkm.
                foreach (DataRow r in rows)
                {
                    if ((drtc == null && r["km_ck"].ToString().Trim() == "0")
                        || r["km_ck"].ToString().Trim() == "")
                    {
                        drtc = r;
                    }
                    else if ((drkm == null && r["km_ck"].ToString().Trim() == "3")
                        || r["km_ck"].ToString().Trim() == "4")
                    {
                        drkm = r;
                    }
                }
                // The rounding residual goes to the largest normal line, so the line taxes add up
                // exactly to the header totals. In the 33+33+33 example, that line becomes 34.
                if (drtc != null)
                {
                    if (t_thue != t_thue0)
                        drtc["thue"] = JalroTra.Sys.Data.ToDec(drtc["thue"]) + (t_thue - t_thue0);
                    if (t_thue_nt != t_thue_nt0)
                        drtc["thue_nt"] = JalroTra.Sys.Data.ToDec(drtc["thue_nt"]) + (t_thue_nt - t_thue_nt0);
                    drtc.AcceptChanges();
                }
                if (drkm != null)
                {
                    // The promotion line absorbs its own residual. When there is no normal line to
                    // take it, the line also takes the normal-line residual, so no difference is
                    // lost.
                    if (t_ck_ctkm != thue1 || (drtc == null && t_thue != t_thue0))
                        drkm["thue"] = JalroTra.Sys.Data.ToDec(drkm["thue"]) + (t_ck_ctkm - thue1) + (drtc == null ? t_thue - t_thue0 : 0);
                    if (t_ck_ctkm_nt != thue_nt1 || (drtc == null && t_thue_nt != t_thue_nt0))
                        drkm["thue_nt"] = JalroTra.Sys.Data.ToDec(drkm["thue_nt"]) + (t_ck_ctkm_nt - thue_nt1) + (drtc == null ? t_thue_nt - t_thue_nt0 : 0);
                    drkm.AcceptChanges();
                }
                // The helper column is dropped so it does not remain in the detail table after
                // this call.
                if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                {
                    StartUpTrans.DsTrans.Tables[1].Columns.Remove("orderfield");
                }
                // Committing both tables leaves every row in the Unchanged state after the tax
                // edits.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorLog and the method returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        private void loaddataDu13()
        {
            // Shows the customer balance for the header's customer code and ma_nx value.
            txtso_du_kh.Value = ArapLib.ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(),
              StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString());
        }

        /// <summary>
        /// A null obj parses the default's own text, so it returns defaultvalue. A non-null value
        /// that does not parse leaves TryParse's 0, not defaultvalue.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int intresult = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out intresult);
            return intresult;
        }

        /// <summary>
        /// Cập nhật lại tồn kho
        /// </summary>
        internal static void UpdateTonKho()
        {
            // Recalculates stock figures for the whole voucher from the detail table and header
            // table, keyed by the voucher type code.
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1], StartUpTrans.DsTrans.Tables[0]);
        }
        /// <summary>
        /// Cập nhật lại tồn kho
        /// </summary>
        private void UpdateTonKho(Infragistics.Windows.DataPresenter.DataRecord rec)
        {
            // Fills the ton13 cell of one grid record. It clears the cell when the line's item is
            // not stock-tracked, so ton13 is DBNull exactly when vt_ton_kho is not 1.
            Infragistics.Windows.DataPresenter.CellCollection cellColl = rec.Cells;
            DataRowView dbData = rec.DataItem as DataRowView;
            if (ParseInt(dbData["vt_ton_kho"], 0) == 1)
            {
                InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                // With lot checking on, the value from UpdateTon13 stands and no unit-based lookup
                // follows.
                if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") { return; }
                // Both options must be "1" for the two-unit path; otherwise the single-unit lookup
                // in the else branch is used.
                if (JalroTra.Sys.Option.M_TON_KHO13.Equals("1") &&
                    JalroTra.Sys.Option.M_2DVT_CK.Equals("1"))
                {
                    Infragistics.Windows.DataPresenter.CellValuePresenter datacell = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(cellColl["ma_vt"]);
                    // The item lookup control in the ma_vt cell supplies the item's primary and
                    // secondary unit; each one stays empty when the control or its row is missing,
                    // or when the value is blank.
                    AutoCompleteTextBox mav = ControlFunction.GetAutoCompleteControl(datacell.Editor as ControlHostEditor);
                    string dvt = string.Empty, dvt_hai = string.Empty;
                    if (mav != null)
                    {
                        mav.SearchInit();
                        if (mav.RowResult != null)
                        {
                            if (mav.RowResult["dvt"] != System.DBNull.Value && !string.IsNullOrEmpty(mav.RowResult["dvt"].ToString().Trim()))
                                dvt = mav.RowResult["dvt"].ToString().Trim();
                            if (mav.RowResult["dvt_hai"] != System.DBNull.Value && !string.IsNullOrEmpty(mav.RowResult["dvt_hai"].ToString().Trim()))
                                dvt_hai = mav.RowResult["dvt_hai"].ToString().Trim();
                        }
                    }
                    DataTable dt = (DataTable)InvtLib.InFuncLib.GetTon13_2DVT(StartupBase.SysObj, cellColl["ma_kho_i"].Value.ToString(), cellColl["ma_vt"].Value.ToString(), dbData["ma_vv_i"].ToString(), dvt, dvt_hai);
                    // M_TON_KHO13_2DVT chooses how stock is shown: "2" looks it up in the line's
                    // own unit, "1" picks the column for whichever unit the line uses, and "3"
                    // fills both unit columns. Any other value leaves ton13 unchanged.
                    switch (JalroTra.Sys.Option.M_TON_KHO13_2DVT)
                    {
                        case "2":
                            if (string.IsNullOrEmpty(cellColl["ma_vt"].Value.ToString()) || string.IsNullOrEmpty(cellColl["ma_kho_i"].Value.ToString()))
                                return;
                            cellColl["ton13"].Value = InvtLib.InFuncLib.GetTon13(StartupBase.SysObj, cellColl["ma_kho_i"].Value.ToString(), cellColl["ma_vt"].Value.ToString(), dbData["ma_vv_i"].ToString(), cellColl["dvt"].Value.ToString());
                            return;
                        case "1":
                            // If the line's unit matches neither unit, or the lookup returned no
                            // rows, ton13 keeps its previous value.
                            if (dt.Rows.Count > 0)
                            {
                                string dvt_rec = cellColl["dvt"].Value.ToString().Trim();
                                if (dvt_rec.Equals(dvt))
                                {
                                    cellColl["ton13"].Value = dt.Rows[0]["ton00"];
                                    return;
                                }
                                else if (dvt_rec.Equals(dvt_hai))
                                {
                                    cellColl["ton13"].Value = dt.Rows[0]["ton00_dvt_hai"];
                                    return;
                                }
                            }
                            break;
                        case "3":
                            if (dt.Rows.Count > 0)
                            {
                                cellColl["ton13"].Value = dt.Rows[0]["ton00"];
                                cellColl["ton13_dvt_hai"].Value = dt.Rows[0]["ton00_dvt_hai"];
                                return;
                            }
                            break;
                    }
                }
                else
                {
                    // Stock is only looked up once both item and warehouse are filled in.
                    if (!(string.IsNullOrEmpty(cellColl["ma_vt"].Value.ToString()) || string.IsNullOrEmpty(cellColl["ma_kho_i"].Value.ToString())))
                        cellColl["ton13"].Value = InvtLib.InFuncLib.GetTon13(StartupBase.SysObj, cellColl["ma_kho_i"].Value.ToString(), cellColl["ma_vt"].Value.ToString(), dbData["ma_vv_i"].ToString(), cellColl["dvt"].Value.ToString());
                }
            }
            else
            {
                cellColl["ton13"].Value = DBNull.Value;
            }
        }

        /// <summary>
        /// Returns { dvt, dvt_hai } from the first matching item row. Both elements stay null when
        /// the item code is not found, and a null code is searched as an empty string.
        /// </summary>
        public string[] getDVT_dmvt(string ma_vt)
        {
            string[] dmvt = new string[2];
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmvt WHERE ma_vt = @ma_vt");
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt ?? string.Empty;
            DataTable dt_tam = Sql.ExcuteReader(cmd).Tables[0];
            if (dt_tam.Rows.Count > 0)
            {
                dmvt[0] = dt_tam.Rows[0]["dvt"].ToString();
                dmvt[1] = dt_tam.Rows[0]["dvt_hai"].ToString();
            }
            return dmvt;
        }
        /// <summary>
        /// Điều chỉnh cân bằng chứng từ
        /// </summary>
        public void CanBangTien()
        {
            // Vouchers with a type "90" line are left unbalanced.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Any(x => (string)x["ma_loai"].ToString().Trim() == "90")) return;
            decimal t_tien_nt = 0, t_tien = 0;
            decimal ct_tien_nt2 = 0, ct_tien2 = 0;
            decimal ty_gia = 1;
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // With M_KM_CK on, the view is narrowed to the current voucher's normal lines (km_ck =
            // 0), so promotion lines are excluded from the sum and from the adjustment. iRow
            // selects the header row.
            if (StartUp.M_KM_CK == 1) StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "km_ck = 0 AND stt_rec = '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"].ToString(), out t_tien_nt);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"].ToString(), out t_tien);
            // The sum reuses the view's own RowFilter string, so it covers exactly the lines that
            // the loop below walks.
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out ct_tien_nt2);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out ct_tien2);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            // The base-currency total is recomputed from the foreign total and the rate, e.g.
            // 10.00 × 23,456 = 234,560.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, StartUpTrans.M_ROUND);
            // Only the first visible line with a non-zero foreign amount absorbs the difference.
            // If the lines' base amounts sum to 234,558, that line gets +2, so the lines match the
            // header total.
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt2"], 0) != 0)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien2"] = LorlaNor.SysFunc.Round(ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien2"], 0) + (ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"], 0) - ct_tien2), StartUpTrans.M_ROUND);
                    break;
                }
            }
            Sum_ALL();
            // The filter is reset to all lines of the current voucher, not to whatever it was
            // before the call.
            if (StartUp.M_KM_CK == 1) StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '"
            + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }
        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        private void txtTk_thue_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The account's tk_cn flag is copied to the header only when the lookup found a row
            // for a non-empty account.
            if (IsInEditMode.Value)
            {
                if (txtTk_thue_no.RowResult != null && !string.IsNullOrEmpty(txtTk_thue_no.Text.Trim()))
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] = txtTk_thue_no.RowResult["tk_cn"];
                }
            }
        }

        private void txtMa_kh2_GotFocus(object sender, RoutedEventArgs e)
        {
            // When the header flag is "0", focus jumps straight to the toolbar Save button instead
            // of staying on this field.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"].ToString() == "0")
            {
                JalroTra.ToolBarButton btnfocus = (((FrameworkElement)Toolbar).FindName("btnSave") as JalroTra.ToolBarButton);
                btnfocus.Focus();
            }

        }

        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (txtMa_bp.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = txtMa_bp.RowResult["ten_bp"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = txtMa_bp.RowResult["ten_bp2"].ToString();

                }
                else
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
                }
            }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own value. Wherever it is null, Post falls back to
        /// the current header's stt_rec.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// The posting procedure name comes from the third entry of Post_store when that array has
        /// more than two entries, otherwise a fixed default is used. The name is placed into the
        /// SQL text and stt_rec is passed as a parameter. Posting and Posted notify VoucherAction
        /// before and after the call.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();
            string strSQL = "exec [dbo].{0} @stt_rec";

            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                strSQL = String.Format(strSQL, StartUpTrans.Post_store[2]);
            else
                strSQL = String.Format(strSQL, "[SOCTPNF-Post]");
            SqlCommand sql1 = new SqlCommand(strSQL);
            sql1.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(sql1);
            VoucherAction.Posted();
        }
        private void txtNhom_hang_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void txtMa_kh2_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on this field moves focus to Save and marks the key handled, so the grid or
            // form does not act on it.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                JalroTra.ToolBarButton btnfocus = (((FrameworkElement)Toolbar).FindName("btnSave") as JalroTra.ToolBarButton);
                btnfocus.Focus();
                e.Handled = true;
            }
        }

        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            // Allocation needs a saved voucher with status "2". Each failed check shows a message
            // and stops.
            if (IsEditMode)
            {
                JalroTra.ExMessageBox.Show(960, JalroTra.StartupBase.SysObj, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                JalroTra.ExMessageBox.Show(965, JalroTra.StartupBase.SysObj, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            object ngay_ct0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct_pnf"];
            // The ngay_ct_pnf date is used as both the start and the end date of the allocation.
            PbInfo ngayHT = new PbInfo(ngay_ct0, ngay_ct0, "", "", "");
            ngayHT.TitleView = "Phan bo";
            // The procedure list comes from the command's parameter string split on ';'. It is set
            // on the static Arttpb.StartUp.Procedure before Pb_tt runs, which reads it.
            string[] procedures = StartUpTrans.CommandInfo["parameter"].ToString().Split(';');
            Arttpb.StartUp.Procedure = procedures;
            new Arttpb.StartUp().Pb_tt(stt_rec, ngayHT);
            // After Pb_tt, the linked document numbers are reloaded at background priority from
            // the table named by m_phdbf, and the label is cleared when no row is found. Changing
            // the label text triggers lblSo_ct_tt_TextChanged.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SqlCommand cm = new SqlCommand("SELECT so_ct_tt FROM " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @Stt_rec");
                cm.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
                DataSet ds = Sql.ExcuteReader(cm);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    lblSo_ct_tt.Text = ds.Tables[0].Rows[0][0].ToString();
                else
                    lblSo_ct_tt.Text = "";
            }), DispatcherPriority.Background);

        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            // Only Ctrl alone with Up or Down reorders the active grid record; Ctrl+Shift or plain
            // arrows keep their normal grid behaviour.
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        MoveUp((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.ActiveRecord);
                    }
                    break;

                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        MoveDown((Infragistics.Windows.DataPresenter.DataRecord)GrdCt.ActiveRecord);
                    }
                    break;
            }
        }

        private void lblSo_ct_tt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Links are only built when the panel exists and drill-down type is "1".
            if (pnlSo_ct_tt == null)
                return;
            if (BrowseHelper.DrillDownType != "1")
                return;
            pnlSo_ct_tt.Children.Clear();
            // Clearing tbltt forces TableTT to query again for the new document list.
            tbltt = null;
            TextBox TxtBox = sender as TextBox;
            if (TxtBox.Text.Trim() == "")
                return;
            // The label text is split on commas into one link per number. For example, "HD01,
            // HD02" gives "HD01," and "HD02", and blank entries are skipped.
            string[] arSo_CT = TxtBox.Text.Trim().Split(',');

            for (int i = 0; i < arSo_CT.Length; i++)
            {
                string strSO_CT = arSo_CT[i].Trim();
                if (strSO_CT == "")
                    continue;
                // The comma is kept on every entry except the one at the last array index, even if
                // that last entry is blank and skipped.
                if (i < arSo_CT.Length - 1)
                    strSO_CT = strSO_CT + ",";
                var ttblock = new TextBlock();
                ttblock.Text = strSO_CT;

                ttblock.Foreground = System.Windows.Media.Brushes.Blue;
                ttblock.Margin = new Thickness(0, 0, 5, 0);
                ttblock.Cursor = System.Windows.Input.Cursors.Hand;
                ttblock.TextDecorations = System.Windows.TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(ttblock);
            }
        }

        private DataTable TableTT
        {
            get
            {
                // The result is cached in tbltt until lblSo_ct_tt_TextChanged clears it.
                if (tbltt != null) return tbltt;
                string strstt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // The self-join on cttt20 takes the current voucher's rows and returns the
                // stt_rec, ma_ct and so_ct of each row that their stt_rec_tt points to.
                SqlCommand cmd = new SqlCommand("SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec WHERE a.stt_rec = @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = strstt_rec;
                tbltt = Sql.ExcuteReader(cmd).Tables[0];
                return tbltt;
            }
        }
    }
}
