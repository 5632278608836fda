/*
 * Manages the item lines and tax-invoice lines of a voucher held in StartUpTrans.DsTrans. Table 0
 * holds the master row, table 1 the item lines shown in GrdCt, and table 2 the tax lines shown in
 * GrdCtgt. NewRowCt and NewRowCtGt append rows to tables 1 and 2, numbering stt_rec0 one above the
 * largest number in either table, so both tables share one sequence. When the first tax line is
 * created, or UpdateRowone_ctgt runs, master fields are copied into grid record 0.
 * Update_Info_from_soct0 then fills customer data, derives the line's amount and tax from the
 * master total, item costs and the other tax lines, and calls Sum_ALL. FormMain_EditModeEnded
 * refreshes the currency display and remembers a warehouse code for later new lines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SysLib;
using SmVoucherLib;
using Sm;
using SmErrorLib;
using System.Windows.Threading;
using System.Data;
using System.Linq;

namespace Poctpn3
{
        /// <summary>
        /// Interaction logic for FrmPoctpn3.xaml
        /// </summary>
        public partial class FrmPoctpn3 : FormTrans
        {
                /// <summary>
                /// Runs when edit mode ends; menuItemName is the button that ended it, and
                /// everything is read from the first row of each table's DefaultView.
                /// </summary>
                void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
                {
                        // Without a master row in view, the currency display and the tax-line
                        // reload are left untouched.
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                        {
                                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                                // Value is true only when the voucher's ma_nt equals
                                // StartUpTrans.M_ma_nt0.
                                this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                                // loaddataDu13 is skipped when the edit ended through btnSave.
                                if (!menuItemName.Equals("btnSave"))
                                        this.loaddataDu13();
                        }

                        // Old_ma_kho keeps the first line's ma_kho_i so NewRowCt can still default
                        // a warehouse when table 1's view is empty.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                                this.Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
                        }
                }

                /// <summary>
                /// Appends one item line to table 1 for the master row in DefaultView[0]; an
                /// exception is passed to ErrorLog.CatchMessage, and if it occurs before Rows.Add
                /// no line is added.
                /// </summary>
                void NewRowCt()
                {
                        try
                        {
                                DataRow row = StartUpTrans.DsTrans.Tables[1].NewRow();

                                // Links the line to its master by stt_rec; a missing master row
                                // throws here and ends in the catch block.
                                row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                                int i = 0, i_ct = 0, i_ctgt = 0;
                                if (GrdCt.Records.Count > 0)
                                {
                                        // Max compares stt_rec0 as strings, so it follows numeric
                                        // order only when the values share one fixed width;
                                        // deleted rows and rows of other masters are excluded.
                                        string max = (from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                                      where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                                      select b.Field<string>("stt_rec0")).Max();
                                        // Max yields null when no line qualifies; TryParse leaves
                                        // i_ct at 0 for a non-numeric value.
                                        if (max != null)
                                                int.TryParse(max.ToString(), out i_ct);
                                }

                                if (GrdCtgt.Records.Count > 0)
                                {
                                        string max2 = (from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                                       where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                                       select b.Field<string>("stt_rec0")).Max();
                                        if (max2 != null)
                                                int.TryParse(max2.ToString(), out i_ctgt);
                                }

                                // Example: the highest item number "3" and the highest tax number
                                // "5" give i = 5, then 6, which is formatted through the
                                // M_FORMAT_stt_rec0 system variable.
                                i = i_ct >= i_ctgt ? i_ct : i_ctgt;
                                i++;

                                row["stt_rec0"] = string.Format(SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i);
                                row["ma_ct"] = StartUpTrans.Ma_ct;
                                // Uses the document date in txtNgay_ct, or today when the field is
                                // empty.
                                row["ngay_ct"] = (this.txtNgay_ct.Value == null ? DateTime.Now.Date : this.txtNgay_ct.dValue.Date);

                                // The warehouse is copied from the last line in the view, so
                                // consecutive lines share a warehouse; with no lines it falls back
                                // to Old_ma_kho.
                                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                                {
                                        row["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1]["ma_kho_i"];
                                }
                                else
                                {
                                        row["ma_kho_i"] = Old_ma_kho;
                                }
                                // LoadDmfixDmkho receives the row and column name only after
                                // ma_kho_i is set.
                                this.LoadDmfixDmkho(row, "ma_kho_i");

                                // Quantities and amounts start at zero instead of DBNull.
                                row["so_luong"] = 0;
                                row["gia_nt0"] = 0;
                                row["tien_nt0"] = 0;
                                row["tien0"] = 0;
                                row["cp_nt"] = 0;
                                row["cp"] = 0;
                                row["ton13"] = 0;
                                row["ton13_dvt_hai"] = 0;

                                // Free-code fields are carried from the existing lines into the
                                // new row before it is added; 1 is passed for the item table, and
                                // NewRowCtGt passes 2.
                                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, row, 1);
                                StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
                        }
                        catch (Exception ex)
                        {
                                ErrorLog.CatchMessage(ex);
                        }
                }

                /// <summary>
                /// Appends one tax line to table 2 and returns true, or logs an exception and
                /// returns false. When the new row is the only tax line, master invoice fields are
                /// also copied into grid record 0.
                /// </summary>
                bool NewRowCtGt()
                {
                        try
                        {
                                DataRow row = StartUpTrans.DsTrans.Tables[2].NewRow();
                                row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                                int i = 0, i_ct = 0, i_ctgt = 0;
                                if (GrdCt.Records.Count > 0)
                                {
                                        if (row.RowState == DataRowState.Deleted) return false;

                                        string max = (from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                                      where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") ==
                                                      StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                                      select b.Field<string>("stt_rec0")).Max();
                                        if (max != null)
                                                int.TryParse(max.ToString(), out i_ct);
                                }

                                if (GrdCtgt.Records.Count > 0)
                                {
                                        string max2 = (from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                                       where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                                       select b.Field<string>("stt_rec0")).Max();
                                        if (max2 != null)
                                                int.TryParse(max2.ToString(), out i_ctgt);
                                        // With existing tax lines, tk_du repeats the last line's
                                        // value; otherwise it takes the master's ma_nx.
                                        row["tk_du"] = StartUpTrans.DsTrans.Tables[2].DefaultView[StartUpTrans.DsTrans.Tables[2].DefaultView.Count - 1]["tk_du"];
                                }
                                else
                                        row["tk_du"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];

                                // Same shared numbering as NewRowCt, so a tax line never reuses a
                                // number taken by an item line.
                                i = i_ct >= i_ctgt ? i_ct : i_ctgt;
                                i++;

                                row["stt_rec0"] = string.Format(SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i);
                                row["ma_ct"] = StartUpTrans.Ma_ct;
                                // ma_ms starts as StartUp.M_MA_MS and may be replaced from the
                                // master below.
                                row["ma_ms"] = Poctpn3.StartUp.M_MA_MS;
                                row["ngay_ct"] = this.txtNgay_ct.Value;
                                row["so_luong"] = 0;
                                row["gia_nt"] = 0;
                                row["gia"] = 0;
                                row["t_tien_nt"] = 0;
                                row["t_tien"] = 0;
                                row["thue_suat"] = 0;
                                row["t_thue_nt"] = 0;
                                row["t_thue"] = 0;
                                row["loai_tk_thue"] = 1;
                                // ma_vv and ma_phi come from the first item line, or an empty
                                // string when there are no item lines.
                                row["ma_vv"] = StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ?
                                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString() : "";
                                row["ma_phi"] = StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ?
                                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString() : "";
                                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[2].DefaultView, row, 2);
                                StartUpTrans.DsTrans.Tables[2].Rows.Add(row);

                                // Runs only after Rows.Add and only when this row is the sole tax
                                // line, so GrdCtgt.Records[0] is that row.
                                if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 1)
                                {
                                        // ma_ms flows in either direction: a non-blank master
                                        // value goes to the line; otherwise the line's default is
                                        // written back to the master.
                                        if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"].ToString().Trim()))
                                                ((DataRecord)GrdCtgt.Records[0]).Cells["ma_ms"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"];
                                        else StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"] = ((DataRecord)GrdCtgt.Records[0]).Cells["ma_ms"].Value;

                                        // ngay_ct0 is copied only when the txtNgay_ct0 box holds
                                        // text.
                                        if (!string.IsNullOrEmpty(this.txtNgay_ct0.Text.Trim()))
                                                ((DataRecord)GrdCtgt.Records[0]).Cells["ngay_ct0"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"];
                                        DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                                        txtMa_thue.Text = (string.IsNullOrEmpty(txtMa_thue.Text.Trim()) ? string.Empty : txtMa_thue.Text.Trim());
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["ma_thue"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"];
                                        // The rate box shows the rate from the txtMa_thue lookup
                                        // row, or blank when there is no code or no lookup result;
                                        // the line's thue_suat is taken from the master row.
                                        txtThue_suat.Text = (string.IsNullOrEmpty(txtMa_thue.Text.Trim()) || txtMa_thue.RowResult == null ? "" : txtMa_thue.RowResult["thue_suat"].ToString().Trim());
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["thue_suat"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"];
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["so_ct0"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"].ToString().Trim();
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["kh_mau_hd"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"];
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["so_seri0"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hd"];
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["ma_thck"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thck"];
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["han_tt"].Value = ParseDecimal(txtHan_tt.Text.Trim());
                                        // With an invoice number present, customer data and
                                        // amounts are filled in; ghi_chu is set afterwards in
                                        // either case.
                                        if (!string.IsNullOrEmpty(((DataRecord)GrdCtgt.Records[0]).Cells["so_ct0"].Value.ToString().Trim()))
                                                Update_Info_from_soct0(((DataRecord)GrdCtgt.Records[0]));
                                        ((DataRecord)GrdCtgt.Records[0]).Cells["ghi_chu"].Value = this.txtGc_thue.Text;
                                }

                                return true;
                        }
                        catch (Exception ex)
                        {
                                ErrorLog.CatchMessage(ex);
                                return false;
                        }
                }

                /// <summary>
                /// Re-syncs the first tax line from the master row, in edit mode only, and does
                /// nothing when there are no tax lines. Unlike NewRowCtGt, it reads han_tt and
                /// ghi_chu from master columns instead of text boxes, and a blank master ma_ms
                /// resets the line to M_MA_MS.
                /// </summary>
                void UpdateRowone_ctgt()
                {
                        if (IsInEditMode.Value)
                        {
                                if (GrdCtgt.Records.Count == 0) return;
                                DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                                DataRecord rec = GrdCtgt.Records[0] as DataRecord;
                                if (!string.IsNullOrEmpty(drvMaster["ma_ms"].ToString().Trim()))
                                {
                                        rec.Cells["ma_ms"].Value = drvMaster["ma_ms"];
                                }
                                else
                                {
                                        rec.Cells["ma_ms"].Value = Poctpn3.StartUp.M_MA_MS;
                                }

                                // A blank master ngay_ct0 leaves the line's date as it is.
                                if (!string.IsNullOrEmpty(drvMaster["ngay_ct0"].ToString().Trim()))
                                {
                                        rec.Cells["ngay_ct0"].Value = drvMaster["ngay_ct0"];
                                }
                                rec.Cells["so_ct0"].Value = drvMaster["so_ct0"].ToString().Trim();
                                rec.Cells["kh_mau_hd"].Value = drvMaster["mau_hd"];
                                rec.Cells["so_seri0"].Value = drvMaster["so_seri_hd"];
                                rec.Cells["ma_thck"].Value = drvMaster["ma_thck"];
                                rec.Cells["han_tt"].Value = ParseDecimal(drvMaster["han_tt"]);
                                // The recomputation in Update_Info_from_soct0 runs only when the
                                // line has an invoice number.
                                if (!string.IsNullOrEmpty(rec.Cells["so_ct0"].Value.ToString().Trim()))
                                {
                                        Update_Info_from_soct0(rec);
                                }
                                rec.Cells["ghi_chu"].Value = drvMaster["gc_thue"];
                        }
                }

                /// <summary>
                /// Works only in edit mode and only on record index 0; calls for any other tax line
                /// return at once.
                /// </summary>
                private void Update_Info_from_soct0(DataRecord rec)// ham update thong tin tu ct gt khi nhap so_ct0
                {
                        if (!IsInEditMode.Value) return;
                        if (rec.Index != 0) return;
                        DataRowView drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        // Customer data is copied only when ma_kh is DBNull or blank; a null cell
                        // value skips the whole block.
                        if (rec.Cells["ma_kh"].Value == DBNull.Value
                                || (rec.Cells["ma_kh"].Value != null && string.IsNullOrEmpty(rec.Cells["ma_kh"].Value.ToString().Trim())))
                        {
                                rec.Cells["ma_kh"].Value = drvMaster["ma_kh"];
                                // SearchInit is called to load the customer lookup row; if it is
                                // still null, the address and tax id columns are left unchanged.
                                if (txtMa_kh.RowResult == null)
                                {
                                        txtMa_kh.SearchInit();
                                }
                                if (txtMa_kh.RowResult != null)
                                {
                                        rec.Cells["dia_chi_dmkh"].Value = txtMa_kh.RowResult["dia_chi"];
                                        rec.Cells["ma_so_thue_dmkh"].Value = txtMa_kh.RowResult["ma_so_thue"];
                                        DataRowView drLine = rec.DataItem as DataRowView;
                                        // ma_thck and han_tt are filled from the customer only
                                        // when the line has none (blank, or han_tt 0), and are
                                        // written to both the line and the master.
                                        if (string.IsNullOrEmpty(drLine["ma_thck"].ToString().Trim()))
                                        {
                                                drLine["ma_thck"] = txtMa_kh.RowResult["ma_thck"];
                                                drvMaster["ma_thck"] = txtMa_kh.RowResult["ma_thck"];
                                        }
                                        if (Sys.Data.ToInt(drLine["han_tt"]) == 0)
                                        {
                                                drLine["han_tt"] = Sys.Data.ToInt(txtMa_kh.RowResult["han_tt"]);
                                                drvMaster["han_tt"] = Sys.Data.ToInt(txtMa_kh.RowResult["han_tt"]);
                                        }
                                }
                                rec.Cells["ten_kh"].Value = drvMaster["ten_kh"];
                                rec.Cells["ten_kh2"].Value = drvMaster["ten_kh2"];
                                // The address text box takes precedence over the master's dia_chi.
                                rec.Cells["dia_chi"].Value = string.IsNullOrEmpty(this.txtDia_chi.Text.Trim()) ? drvMaster["dia_chi"] : txtDia_chi.Text;
                                rec.Cells["ma_so_thue"].Value = drvMaster["ma_so_thue"];

                                // ten_vt, ma_vv and ma_phi come from the first item line;
                                // rec.Index is 0 here, so table 2's first view row is updated.
                                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                                {
                                        rec.Cells["ten_vt"].Value = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ten_vt"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[rec.Index]["ma_vv"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString();
                                        StartUpTrans.DsTrans.Tables[2].DefaultView[rec.Index]["ma_phi"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString();
                                }

                        }

                        // The amount and tax recomputation below runs whether or not the customer
                        // block ran.
                        decimal addOnCol_tien_nt = 0;
                        decimal addOnCol_tien_qd = 0;
                        decimal t_thue_nt_new_col = 0;
                        decimal t_thue_qd_new_col = 0;
                        decimal ty_gia = 0;
                        decimal.TryParse(this.txtTy_gia.nValue.ToString(), out ty_gia);
                        // The rate is forced to 1 when the currency box equals
                        // StartUpTrans.M_ma_nt0.
                        if (this.cbMa_nt.Text == StartUpTrans.M_ma_nt0) ty_gia = 1;
                        // Sums t_tien_nt and t_tien over all tax lines of this voucher;
                        // apostrophes are doubled so stt_rec is quoted correctly in the filter
                        // expression.
                        decimal.TryParse(StartUpTrans.DsTrans.Tables[2].Compute("sum(t_tien_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[2].DefaultView[0]["stt_rec"].ToString().Replace("'", "''") + "'").ToString(), out addOnCol_tien_nt);
                        decimal.TryParse(StartUpTrans.DsTrans.Tables[2].Compute("sum(t_tien)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[2].DefaultView[0]["stt_rec"].ToString().Replace("'", "''") + "'").ToString(), out addOnCol_tien_qd);
                        // Subtracting this line's own amount leaves the amount already taken by
                        // the other tax lines. Example: lines summing to 1000, with 300 on this
                        // line, leave 700; addOnCol_tien_qd becomes 700 times ty_gia, rounded to
                        // M_ROUND.
                        if (!rec.Cells["t_tien_nt"].Value.ToString().Equals(""))
                        {
                                addOnCol_tien_nt = LorlaNor.SysFunc.Round(addOnCol_tien_nt - decimal.Parse(rec.Cells["t_tien_nt"].Value.ToString()), StartUpTrans.M_ROUND_NT);
                                addOnCol_tien_qd = LorlaNor.SysFunc.Round(addOnCol_tien_nt * ty_gia, StartUpTrans.M_ROUND);
                        }

                        decimal t_tt_nt0 = Sys.Data.ToDec(drvMaster["t_tien_nt0"]);
                        string stt_rec_dhct = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Replace("'", "''");
                        string makhhd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
                        string ma_nx = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Replace("'", "''");
                        // Adds the cp_nt of item lines whose ma_kh_i equals the master customer
                        // and whose tk_i equals ma_nx to the master's t_tien_nt0, giving the
                        // taxable total; t_thue_nt_new_col is only a temporary holder here.
                        decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)", "stt_rec = '" + stt_rec_dhct + "' and ma_kh_i = '" + makhhd + "' and tk_i = '" + ma_nx + "'").ToString(), out t_thue_nt_new_col);
                        t_tt_nt0 = LorlaNor.SysFunc.Round(t_tt_nt0 + t_thue_nt_new_col, StartUpTrans.M_ROUND_NT);
                        decimal t_tt0 = LorlaNor.SysFunc.Round(t_tt_nt0 * ty_gia, StartUpTrans.M_ROUND);
                        // Amounts are filled only when they are zero, so values typed by the user
                        // are kept. Example: 1000 + 200 cost = 1200 minus 700 on other lines gives
                        // 500.
                        if (ParseDecimal(rec.Cells["t_tien_nt"].Value.ToString()) == 0)
                                rec.Cells["t_tien_nt"].Value = LorlaNor.SysFunc.Round(t_tt_nt0 - addOnCol_tien_nt, StartUpTrans.M_ROUND_NT);
                        if (ParseDecimal(rec.Cells["t_tien"].Value.ToString()) == 0)
                                rec.Cells["t_tien"].Value = LorlaNor.SysFunc.Round(t_tt0 - addOnCol_tien_qd, StartUpTrans.M_ROUND);

                        if (!string.IsNullOrEmpty(this.txtMa_thue.Text.Trim()))
                        {
                                rec.Cells["ma_thue"].Value = this.txtMa_thue.Text.Trim();
                        }
                        // SearchInit refreshes the tax-code lookup so that RowResult matches the
                        // current code.
                        this.txtMa_thue.SearchInit();

                        // The line's old rate is kept before the lookup overwrites it, so a rate
                        // change can be detected below.
                        decimal gt_thue_suat_cu_dmthue = ParseDecimal(rec.Cells["thue_suat"].Value);
                        if (this.txtMa_thue.RowResult != null)
                        {
                                rec.Cells["thue_suat"].Value = ParseDecimal(this.txtMa_thue.RowResult["thue_suat"]);
                        }

                        // A filled account box is pushed to the line; an empty box lets a
                        // non-blank line value flow back to the master, and the same holds for
                        // tk_du and tk_thue_co below.
                        if (!string.IsNullOrEmpty(this.txtTk_thue_no.Text.Trim()))
                        {
                                rec.Cells["tk_thue_no"].Value = this.txtTk_thue_no.Text;
                        }
                        else
                        {
                                if (!string.IsNullOrEmpty(rec.Cells["tk_thue_no"].Value.ToString().Trim()))
                                {
                                        drvMaster["tk_thue_no"] = rec.Cells["tk_thue_no"].Value;
                                }
                        }
                        if (!string.IsNullOrEmpty(this.txtTk_thue_co.Text.Trim()))
                        {
                                rec.Cells["tk_du"].Value = this.txtTk_thue_co.Text;
                        }
                        else
                        {
                                if (!string.IsNullOrEmpty(rec.Cells["tk_du"].Value.ToString().Trim()))
                                {
                                        drvMaster["tk_thue_co"] = rec.Cells["tk_du"].Value;
                                }
                        }

                        decimal convert = ParseDecimal(rec.Cells["thue_suat"].Value);

                        // Tax is recomputed unless ChkSuaTienThue is checked and the rate is
                        // unchanged, which preserves manually edited tax. Example: rate 10 on a
                        // base of 500 gives tax 50 and t_tt_nt 550.
                        if (this.ChkSuaTienThue.IsChecked == false || (this.ChkSuaTienThue.IsChecked == true && gt_thue_suat_cu_dmthue != convert))
                        {
                                t_thue_nt_new_col = LorlaNor.SysFunc.Round(convert * (t_tt_nt0 - addOnCol_tien_nt) / 100, StartUpTrans.M_ROUND_NT);
                                t_thue_qd_new_col = LorlaNor.SysFunc.Round(convert * (t_tt0 - addOnCol_tien_qd) / 100, StartUpTrans.M_ROUND);
                                rec.Cells["t_thue_nt"].Value = t_thue_nt_new_col;
                                rec.Cells["t_thue"].Value = t_thue_qd_new_col;
                                rec.Cells["t_tt_nt"].Value = t_thue_nt_new_col + (t_tt_nt0 - addOnCol_tien_nt);
                                rec.Cells["t_tt"].Value = t_thue_qd_new_col + (t_tt0 - addOnCol_tien_qd);
                        }
                        // Sum_ALL runs last so totals see the updated cells.
                        Sum_ALL();
                }

                /// <summary>
                /// Returns false in every case.
                /// </summary>
                bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
                {
                        return false;
                }
        }
}
