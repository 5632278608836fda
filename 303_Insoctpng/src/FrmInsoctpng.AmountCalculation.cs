/*
 * Recomputes the amounts held in StartUpTrans.DsTrans. The first row of table 0 holds header
 * totals, table 1 holds detail lines and table 2 holds tax rows. TyGiaValueChange multiplies each
 * line's *_nt0 figures by the txtTy_gia value into the matching columns without that suffix,
 * recomputes the tax rows, may call PhanBo, then calls Sum_ALL to roll tables 1 and 2 into the
 * header. Post runs a stored procedure for postStt_rec, and UpdateStatusHdm then runs a
 * recalculation procedure over the distinct ma_hdm_i codes. The remaining methods set grid and
 * text box editability from header flags, and spread header tax over the detail lines.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using SmDefine;
using JalroTra;
using LorlaNor;
using static JalroTra.Sys;
using SmErrorLib;
using static DalnoLio.DataExtensions;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans, IComponentConnector
    {
        #region Hàm Tính Tiền

        /// <summary>
        /// Multiplies detail and tax rows by the txtTy_gia value f. Example: so_luong 10, gia_nt0
        /// 2.5 and f 23000 give tien_nt0 25, gia0 57500 and tien0 575000, each rounded to its
        /// configured digits.
        /// </summary>
        public void TyGiaValueChange()
        {
            // When the selected code equals M_ma_nt0, the multiplier is forced to 1, so both
            // amount columns come out equal; otherwise the current value is kept. This runs before
            // the try block, so an exception here is not caught by the handler below.
            if (gbRcpt.cbMa_nt.RowResult != null) gbRcpt.txtTy_gia.Value =
                (gbRcpt.cbMa_nt.RowResult["ma_nt"].ToString().Trim() == StartUpTrans.M_ma_nt0 ? 1 : gbRcpt.txtTy_gia.Value);
            // An empty text box becomes 0, and the nonzero check below then skips the whole
            // recalculation.
            if (string.IsNullOrEmpty(gbRcpt.txtTy_gia.Text.ToString())) gbRcpt.txtTy_gia.Value = 0;
            try
            {
                // While printing, the method returns without touching any row.
                if (currActionTask == ActionTask.Print) return;
                if (IsInEditMode.Value)
                {
                    // Null, DBNull and zero all skip the work; a zero multiplier would otherwise
                    // wipe every computed base amount.
                    if (gbRcpt.txtTy_gia.Value != null && gbRcpt.txtTy_gia.Value != DBNull.Value &&
                        gbRcpt.txtTy_gia.nValue != 0)
                    {
                        decimal
                            f = 0
                            , g = 0
                            , p = 0
                            , r = 0
                            , t = 0
                            , x = 0
                            , y = 0
                            , z = 0
                            , so_luong = 0
                            , ck = 0, ck_nt = 0;
                        f = gbRcpt.txtTy_gia.nValue;
                        t = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value
                            ? 0
                            : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"]);
                        x = txttong_cp_nt.Value == DBNull.Value
                            ? 0
                            : Convert.ToDecimal(txttong_cp_nt.Value);
                        // Everything below, including the tax rows and Sum_ALL, runs only when the
                        // grid has records and the first row of the detail view has a ma_vt.
                        if (GrdCt.Records.Count > 0 && ((GrdCt.DataSource as DataView).Table.DefaultView[0]["ma_vt"] != DBNull.Value))
                        {
                            for (int i = 0; i < GrdCt.Records.Count; i++)
                            {
                                DataRecord aDataRecord = GrdCt.Records[i] as DataRecord;
                                DataRowView aDataRowView = aDataRecord.DataItem as DataRowView;
                                // Lines with no tien_nt0 are left exactly as they are.
                                if (aDataRowView["tien_nt0"] == DBNull.Value) continue;
                                so_luong = aDataRowView["so_luong"].ToDec();
                                r = aDataRowView["gia_nt0"].ToDec();
                                g = aDataRowView["tien_nt0"].ToDec();
                                p = aDataRowView["tien0"].ToDec();
                                ck_nt = aDataRowView["ck_nt"].ToDec();
                                ck = aDataRowView["ck"].ToDec();
                                // Each product guard keeps the stored cell when the product is
                                // zero, and g and p then keep the values read from the row.
                                // Example: so_luong 0 leaves a typed tien_nt0 in place.
                                if (so_luong * r != 0) aDataRowView["tien_nt0"] =
                                    g = SysFunc.Round(so_luong * r, StartUpTrans.M_ROUND_NT);
                                if (f * r != 0) aDataRowView["gia0"] = SysFunc.Round(f * r, StartUpTrans.M_ROUND_GIA);
                                // This uses g after the step above may have refreshed it, so
                                // tien_nt0 must be recomputed before tien0.
                                if (f * g != 0) aDataRowView["tien0"] =
                                    p = SysFunc.Round(f * g, StartUpTrans.M_ROUND);
                                if (f * ck_nt != 0) aDataRowView["ck"] =
                                    ck = SysFunc.Round(f * ck_nt, StartUpTrans.M_ROUND);
                                // This is not rounded again, because both operands are already
                                // rounded to M_ROUND. Example: tien0 575000 minus ck 23000 gives
                                // 552000.
                                aDataRowView["tien_sau_ck"] = p - ck;
                            }

                            x = txttong_cp_nt.Value == DBNull.Value
                                ? 0
                                : Convert.ToDecimal(txttong_cp_nt.Value.ToString());
                            if (GrdCp.Records.Count > 0)
                            {
                                // The header t_cp is rebuilt only when GrdCp has records, and the
                                // allocation runs only when txtloai_pb is not blank.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] =
                                    SysFunc.Round(
                                        x *
                                        f,
                                        StartUpTrans.M_ROUND);
                                //nếu kiểu phân bổ có dữ thì gọi hàm tính lại
                                if (!string.IsNullOrEmpty(txtloai_pb.Text.Trim().ToString()))
                                    PhanBo();
                            }

                            // For each tax row, t_tien and t_thue are converted separately. t_tt
                            // is then their rounded sum, recomputed whenever both values are
                            // present, including old values kept from rows whose _nt field is
                            // DBNull.
                            for (int i = 0; i < GrdCtgt.Records.Count; i++)
                            {
                                DataRecord aDataRecord = GrdCtgt.Records[i] as DataRecord;
                                DataRowView aDataRowView = aDataRecord.DataItem as DataRowView;
                                if (aDataRowView["t_tien_nt"] != DBNull.Value)
                                {
                                    z = Convert.ToDecimal(aDataRowView["t_tien_nt"]);
                                    aDataRowView["t_tien"] = SysFunc.Round(f * z, StartUpTrans.M_ROUND);
                                }

                                if (aDataRowView["t_thue_nt"] != DBNull.Value)
                                {
                                    y = Convert.ToDecimal(aDataRowView["t_thue_nt"]);
                                    aDataRowView["t_thue"] = SysFunc.Round(f * y, StartUpTrans.M_ROUND);
                                }
                                if (aDataRowView["t_tien"] != DBNull.Value &&
                                    aDataRowView["t_thue"] != DBNull.Value)
                                {
                                    p = Convert.ToDecimal(aDataRowView["t_tien"]);
                                    z = Convert.ToDecimal(aDataRowView["t_thue"]);
                                    aDataRowView["t_tt"] = SysFunc.Round(p + z, StartUpTrans.M_ROUND);
                                }
                            }

                            // Totals are refreshed last, so the header reflects the updated lines.
                            Sum_ALL();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and rows changed before the failure keep
                // their new values.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// ThreadStatic gives each thread its own copy, so the value must be set on the same thread
        /// that later calls Post.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// The order is VoucherAction.Posting, the stored procedure, UpdateStatusHdm, then
        /// VoucherAction.Posted.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();
            string sql = "exec [dbo].{0} @stt_rec";
            // The procedure name comes from the third entry of Post_store when that array has at
            // least three entries, and otherwise defaults to [Inctpng-Post]. The name is formatted
            // into the SQL text, while stt_rec is passed as a parameter.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2) sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else sql = string.Format(sql, "[Inctpng-Post]");
            SqlCommand com = new SqlCommand(sql);
            com.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = postStt_rec;
            JalroTra.Sql.ExcuteNonQuery(com);
            UpdateStatusHdm();
            VoucherAction.Posted();
        }

        /// <summary>
        /// Calls the recalculation procedure once with every code joined together, and does nothing
        /// when no detail row carries a ma_hdm_i.
        /// </summary>
        private void UpdateStatusHdm()
        {
            //2.Lấy giá trị 1 loạt phiếu để update lại
            string ma_hdm = Getma_hdm(StartUpTrans.DsTrans);
            if (ma_hdm == "") return;
            SqlCommand command =
                new SqlCommand("exec [dbo].[POHDKB1_AutoRecal] @ma_hdm");
            command.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = Getma_hdm(StartUpTrans.DsTrans);

            Sql.ExcuteNonQuery(command);
        }

        private string Getma_hdm(DataSet ds)
        {
            // ToTable on the DefaultView reads only the rows the view currently exposes. Values
            // are trimmed, blanks are dropped and duplicates are removed in first-seen order.
            // Example: "A ", "B", "A", "" gives "A,B".
            var temp = ds.Tables[1].DefaultView.ToTable().Rows.Cast<DataRow>()
                .Select(x => x["ma_hdm_i"].ToString().Trim())
                .Where(x => x != "").Distinct();
            // An empty string tells the caller there is nothing to recalculate.
            if (temp.Count() == 0) return "";
            return string.Join(",", temp.ToArray());
        }

        /// <summary>
        /// Rebuilds the header totals in the first row of table 0. Goods and discount totals come
        /// from table 1; tax comes from table 2, from the header itself, or from a percentage.
        /// </summary>
        internal void Sum_ALL()
        {
            decimal a = 0, t_ck_nt = 0,
                t_tien_sau_ck_nt = 0,
                t_ck = 0,
                t_tien_sau_ck = 0;
            decimal tien0 = 0, tien_nt0 = 0, cp = 0, cp_nt = 0, thue = 0, thue_nt = 0, tongc = 0, tongc_nt = 0;
            // AcceptChanges commits pending edits in all three tables before the totals are
            // written, so only the totals below remain as new changes on table 0.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = r["stt_rec"].ToString().Trim();

            // Cost totals come from the text boxes rather than from the tables, and ParseDecimal
            // falls back to 0.
            cp = SysFunc.Round(ParseDecimal(txttong_cp.nValue.ToString(), 0), StartUpTrans.M_ROUND);
            cp_nt = SysFunc.Round(ParseDecimal(txttong_cp_nt.nValue.ToString(), 0), StartUpTrans.M_ROUND_NT);
            // Dòng 1

            var query = from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == stt_rec)
                        group b by b.Field<string>("stt_rec") into u
                        select new
                        {
                            so_luong = u.Sum(d => d["so_luong"].ToDec()),

                            tien_nt0 = u.Sum(d => d["tien_nt0"].ToDec()),
                            tien0 = u.Sum(d => d["tien0"].ToDec()),
                            ck_nt = u.Sum(d => d["ck_nt"].ToDec()),

                            tien_sau_ck_nt = u.Sum(d => d["tien_sau_ck_nt"].ToDec()),
                            ck = u.Sum(d => d["ck"].ToDec()),
                            tien_sau_ck = u.Sum(d => d["tien_sau_ck"].ToDec())
                        };
            // Rows are already filtered to this stt_rec, so grouping by stt_rec yields at most one
            // group and dr[0] holds every sum. With no matching lines, all totals stay 0.
            var dr = query.ToArray();
            if (query.Any())
            {
                // tien0 and tien_nt0 are rounded, while the discount totals are written unrounded.
                a = dr[0].so_luong;

                tien0 = SysFunc.Round(dr[0].tien0, StartUpTrans.M_ROUND);
                tien_nt0 = SysFunc.Round(dr[0].tien_nt0, StartUpTrans.M_ROUND_NT);
                r["t_ck_nt"] = t_ck_nt = dr[0].ck_nt;
                r["t_tien_sau_ck_nt"] = t_tien_sau_ck_nt = dr[0].tien_sau_ck_nt;
                r["t_ck"] = t_ck = dr[0].ck;
                r["t_tien_sau_ck"] = t_tien_sau_ck = dr[0].tien_sau_ck;
            }
            // tongc is the after-discount goods total plus costs, and it is the base for the
            // percentage tax below.
            tongc_nt = SysFunc.Round(t_tien_sau_ck_nt + cp_nt, StartUpTrans.M_ROUND_NT);
            tongc = SysFunc.Round(t_tien_sau_ck + cp, StartUpTrans.M_ROUND);
            // Dòng 2
            if (ChkSuanhieu_hdthue.IsChecked.Value)
            {
                // When ChkSuanhieu_hdthue is checked, tax is the sum of this voucher's rows in
                // table 2.
                var query1 = from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b.Field<string>("stt_rec") == stt_rec)
                             group b by b.Field<string>("stt_rec") into u
                             select new
                             {
                                 t_thue_nt = u.Sum(d => d["t_thue_nt"].ToDec()),
                                 t_thue = u.Sum(d => d["t_thue"].ToDec())
                             };
                var dr1 = query1.ToArray();
                if (query1.Any())
                {
                    thue = SysFunc.Round(dr1[0].t_thue, StartUpTrans.M_ROUND);
                    thue_nt = SysFunc.Round(dr1[0].t_thue_nt, StartUpTrans.M_ROUND_NT);
                }
            }
            else
            {
                if (ChkSuaTienThue.IsChecked.Value)
                {
                    // When ChkSuaTienThue is checked, the tax already in the header is kept and
                    // only rounded.
                    thue = SysFunc.Round(r["t_thue"].ToDec(), StartUpTrans.M_ROUND);
                    thue_nt = SysFunc.Round(r["t_thue_nt"].ToDec(), StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    // Otherwise tax is thue_suathd percent of tongc. Example: thue_suathd 10 and
                    // tongc_nt 1250 give thue_nt 125.
                    decimal thue_suathd = ParseDecimal(r["thue_suathd"], 0);
                    thue_nt = SysFunc.Round(thue_suathd * tongc_nt / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(thue_suathd * tongc / 100, StartUpTrans.M_ROUND);
                }
            }
            // For the base code, the base figures are replaced by the _nt ones, so both columns
            // match even though their rounding digits differ. This check compares the combo text,
            // not RowResult.
            if (gbRcpt.cbMa_nt.Text.Equals(StartUpTrans.M_ma_nt0))
            {
                tien0 = tien_nt0;
                cp = cp_nt;
                thue = thue_nt;
                tongc = tongc_nt;
            }
            r["t_tien0"] = tien0;
            r["t_tien_nt0"] = tien_nt0;
            r["t_cp"] = cp;
            r["t_cp_nt"] = cp_nt;
            r["t_thue"] = thue;
            r["t_thue_nt"] = thue_nt;
            // t_tt is not rounded again here. Example: t_tien_sau_ck 552000, cp 46000 and thue
            // 59800 give 657800.
            r["t_tt"] = t_tien_sau_ck + cp + thue;
            r["t_tt_nt"] = t_tien_sau_ck_nt + cp_nt + thue_nt;

            r["t_so_luong"] = a;
        }

        /// <summary>
        /// Voucher_Ma_nt0 gets the code and a flag that is true when the code equals M_ma_nt0.
        /// sua_tk_vt is hidden either way, so only txtTy_gia's editability differs: it is editable
        /// only for other codes while in edit mode.
        /// </summary>
        internal void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt == StartUpTrans.M_ma_nt0;
            if (ma_nt == StartUpTrans.M_ma_nt0)
            {
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;

                gbRcpt.txtTy_gia.IsReadOnly = true;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;

                if (IsInEditMode.Value)
                {
                    gbRcpt.txtTy_gia.IsReadOnly = false;
                }
                else
                {
                    gbRcpt.txtTy_gia.IsReadOnly = true;
                }
            }
            IsVisibilityFieldsXamDataGridBySua_Tien();
            base.ChangeLanguage();
        }

        /// <summary>
        /// sua_tien is parsed as an integer, and a failed parse gives 0. Value 1 makes txttong_cp
        /// editable only in edit mode. Value 0 makes it editable whenever the header t_cp_nt is 0,
        /// regardless of mode. Any other value leaves the box unchanged.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            int tmp = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out tmp);
            switch (tmp)
            {
                case 1:
                    if (IsInEditMode.Value)
                    {
                        txttong_cp.IsReadOnly = false;
                        txttong_cp.IsTabStop = true;
                    }
                    else
                    {//Khi có Hóa đơn hoặc xk nhập khẩu
                        txttong_cp.IsReadOnly = true;
                        txttong_cp.IsTabStop = false;
                    }
                    break;
                case 0:
                    decimal t_cp_nt = 0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out t_cp_nt);

                    if (t_cp_nt == 0)
                    {
                        txttong_cp.IsReadOnly = false;
                        txttong_cp.IsTabStop = true;
                    }
                    else//Khi có Hóa đơn hoặc xk nhập khẩu
                    {
                        txttong_cp.IsReadOnly = true;
                        txttong_cp.IsTabStop = false;
                    }

                    break;
            }
            // The flag is true only when the trimmed text is exactly "1".
            IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() == "1";
        }

        /// <summary>
        /// Spreads the header t_thue_nt and t_thue over the detail rows in proportion to line
        /// amount plus cp, and returns at once when the detail view is empty.
        /// </summary>
        private void PhanBoThueInCT()
        {
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;
            decimal t_thue_nt = 0;
            decimal t_thue = 0;
            decimal t_tien_nt0 = 0;
            decimal t_tien0 = 0;
            decimal t_cp_nt = 0;
            decimal t_cp = 0;
            decimal thue_nt = 0;
            decimal thue = 0;
            decimal t_rthue_nt = 0;
            decimal t_rthue = 0;
            decimal tien_nt0=0;
            decimal tien0=0;
            decimal cp_nt=0;
            decimal cp=0;
            decimal ty_gia=0;
            string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);//Thue đầu vào
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            // Compute filters on the first row's stt_rec. When nothing matches it yields DBNull,
            // whose empty text fails TryParse and leaves the total at 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt0)", "stt_rec= '" + stt_rec + "'").ToString(), out t_tien_nt0);//Thành tiền cty
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", "stt_rec= '" + stt_rec + "'").ToString(), out t_tien0);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)", "stt_rec= '" + stt_rec + "'").ToString(), out t_cp_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp)", "stt_rec= '" + stt_rec + "'").ToString(), out t_cp);
            // This loop walks every row of the view; unlike the totals above, it does not filter
            // by stt_rec.
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"].ToString(), out tien_nt0);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"].ToString(), out tien0);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp_nt"].ToString(), out cp_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp"].ToString(), out cp);
                // For codes other than M_ma_nt0, a line with zero amount gets zero tax; for the
                // base code, such a line still receives a share through its cp. Example: t_thue_nt
                // 100 over lines of 60 and 40 with no cp gives 60 and 40.
                if (gbRcpt.cbMa_nt.Text != StartUpTrans.M_ma_nt0)
                {
                    if (tien_nt0 == 0)
                        thue_nt = 0;
                    else
                        thue_nt = t_tien_nt0 == 0 ? 0 : SysFunc.Round((tien_nt0 + cp_nt) / (t_tien_nt0 + t_cp_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);
                    if (tien0 == 0)
                        thue = 0;
                    else
                        thue = t_tien0 == 0 ? 0 : SysFunc.Round((tien0 + cp) / (t_tien0 + t_cp) * t_thue, StartUpTrans.M_ROUND);
                }
                else
                {
                    thue_nt = t_tien_nt0 == 0 ? 0 : SysFunc.Round((tien_nt0 + cp_nt) / (t_tien_nt0 + t_cp_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);
                    thue = t_tien0 == 0 ? 0 : SysFunc.Round((tien0 + cp) / (t_tien0 + t_cp) * t_thue, StartUpTrans.M_ROUND);
                }

                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue_nt"] = thue_nt;
                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["thue"] = thue;
                t_rthue_nt = t_rthue_nt + thue_nt;
                t_rthue = t_rthue + thue;
            }
            // The rounding remainder goes onto the first row, so the line taxes add up exactly to
            // the header. Example: 100 split over three equal lines at 0 digits gives 33, 33 and
            // 33, and the first becomes 34.
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"].ToString())
                + (t_thue_nt - t_rthue_nt);
            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"].ToString())
                + (t_thue - t_rthue);
            // Commits the new per-line tax values along with the other tables.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
        }
    }
}
