/*
 * Event handlers and helpers for a voucher form whose data lives in DsTrans: Tables[0] is the
 * header row, Tables[1] the detail lines, and Tables[2] a further detail table carrying t_thue.
 * PhanBo spreads the header totals t_cp and t_cp_nt over the detail lines, either by amount after
 * discount or by quantity, and pushes any rounding remainder onto the first line. CanBangTien
 * aligns base-currency goods amounts between header and details for foreign-currency vouchers. The
 * LostFocus handlers rebuild header totals after the cost fields are edited. Other handlers move
 * keyboard focus between grids, tabs and the Save button and fill accounts and names from lookups,
 * and small helpers read or write header values at iRow.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using static JalroTra.Sys;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using SysLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using static DalnoLio.DataExtensions;
using static SmVoucherLib.StartUpTrans;
using static JalroTra.StartupBase;
using ControlLib = JalroTra.ControlLib;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        void PhanBo()
        {
            // Nothing is allocated when the detail view is empty. This return also guards the
            // remainder step below, which indexes DefaultView[0].
            if (DsTrans.Tables[1].DefaultView.Count == 0) return;
            decimal tt_cp_total = 0, tt_cp_nt_total = 0, t_tien_sau_ck_total = 0, t_tien_sau_ck_nt_total = 0, tt_cp = 0, tt_cp_nt = 0, t_tien_sau_ck = 0, t_tien_sau_ck_nt = 0, gia_sau_ck_nt = 0, gia_sau_ck = 0, so_luong = 0, ty_gia = 0;
            decimal sum_cp = 0, sum_cp_nt = 0;
            // _stt_rec is used only by the quantity mode, to limit the quantity total to this
            // voucher's rows.
            string _stt_rec = DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out tt_cp_total);
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out tt_cp_nt_total);
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            int loai_pb = 0;
            // loai_pb picks the allocation key: 1 is by amount after discount, and 2 is by
            // quantity. Any other value, including an unparsable one that TryParse turns into 0,
            // leaves every row as it is.
            int.TryParse(DsTrans.Tables[0].DefaultView[0]["loai_pb"].ToString(), out loai_pb);
            switch (loai_pb)
            {
                case 1:
                    // Lines are grouped by stt_rec and only the first group's sums are used as the
                    // denominators. For example, rows with tien_sau_ck_nt of 300 and 700 give a
                    // total of 1,000.
                    var result0 = DsTrans.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(b => b["stt_rec"])
                        .Select(c => new
                        {
                            t_tien_sau_ck = c.Sum(d => ParseDecimal(d["tien_sau_ck"], 0)),
                            t_tien_sau_ck_nt = c.Sum(d => ParseDecimal(d["tien_sau_ck_nt"], 0))
                        }).ToArray();
                    if (result0.Length > 0)
                    {
                        t_tien_sau_ck_total = result0[0].t_tien_sau_ck;
                        t_tien_sau_ck_nt_total = result0[0].t_tien_sau_ck_nt;
                    }

                    for (int i = 0; i < DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        DataRowView view = DsTrans.Tables[1].DefaultView[i];
                        so_luong = view["so_luong"].ToDec();
                        t_tien_sau_ck_nt = view["tien_sau_ck_nt"].ToDec();
                        t_tien_sau_ck = view["tien_sau_ck"].ToDec();
                        gia_sau_ck = view["gia_sau_ck"].ToDec();
                        gia_sau_ck_nt = view["gia_sau_ck_nt"].ToDec();
                        // When the currency is not the base currency and a row has no foreign
                        // amount, that row's share comes from its base amount instead. For
                        // example, with a base share of 300 / 1,000 and t_cp_nt of 100, cp_nt is
                        // 30.
                        if (gbRcpt.cbMa_nt.Text != M_ma_nt0)
                        {
                            if (t_tien_sau_ck_nt == 0)
                            {
                                tt_cp_nt = t_tien_sau_ck_total != 0 ? LorlaNor.SysFunc.Round(((t_tien_sau_ck / t_tien_sau_ck_total) * tt_cp_nt_total), M_ROUND_NT) : 0;
                            }
                            else
                                tt_cp_nt = t_tien_sau_ck_nt_total != 0 ? LorlaNor.SysFunc.Round(((t_tien_sau_ck_nt / t_tien_sau_ck_nt_total) * tt_cp_nt_total), M_ROUND_NT) : 0;
                        }
                        else
                            tt_cp_nt = t_tien_sau_ck_nt_total != 0 ? LorlaNor.SysFunc.Round(((t_tien_sau_ck_nt / t_tien_sau_ck_nt_total) * tt_cp_nt_total), M_ROUND_NT) : 0;

                        // The base cost comes from the foreign cost times the rate when one was
                        // found. Otherwise the header base total is split by the foreign ratio,
                        // falling back to the base ratio, and is 0 when both denominators are
                        // zero.
                        if (tt_cp_nt != 0)
                        {
                            tt_cp = LorlaNor.SysFunc.Round(tt_cp_nt * ty_gia, M_ROUND);
                        }
                        else
                            tt_cp = t_tien_sau_ck_nt_total != 0 ? LorlaNor.SysFunc.Round((t_tien_sau_ck_nt / t_tien_sau_ck_nt_total) * tt_cp_total, M_ROUND) :
                                    (t_tien_sau_ck_total != 0 ? LorlaNor.SysFunc.Round((t_tien_sau_ck / t_tien_sau_ck_total) * tt_cp_total, M_ROUND) : 0);
                        view["cp"] = tt_cp;
                        view["cp_nt"] = tt_cp_nt;
                        // Unit price is the cost per unit added to the discounted price, and it is
                        // 0 extra when so_luong is 0. Line amount is cost plus the amount after
                        // discount. For example, cp 30 over 3 units adds 10 to gia_sau_ck.
                        view["gia"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((tt_cp / so_luong), M_ROUND_GIA)) + gia_sau_ck;
                        view["gia_nt"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((tt_cp_nt / so_luong), M_ROUND_GIA_NT)) + gia_sau_ck_nt;
                        view["tien"] = tt_cp + t_tien_sau_ck;
                        view["tien_nt"] = tt_cp_nt + t_tien_sau_ck_nt;

                        // The running sums let the remainder step below measure how far the
                        // rounded shares drift from the header totals.
                        sum_cp += tt_cp;
                        sum_cp_nt += tt_cp_nt;
                    }
                    break;

                case 2:
                    decimal SL_All = 0;
                    // The quantity total is computed over the whole table filtered by stt_rec, not
                    // over the view's current filter.
                    decimal.TryParse(DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + _stt_rec + "'").ToString(), out SL_All);

                    for (int i = 0; i < DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        DataRowView view = DsTrans.Tables[1].DefaultView[i];
                        so_luong = view["so_luong"].ToDec();
                        t_tien_sau_ck_nt = view["tien_sau_ck_nt"].ToDec();
                        t_tien_sau_ck = view["tien_sau_ck"].ToDec();
                        gia_sau_ck_nt = view["gia_sau_ck_nt"].ToDec();
                        gia_sau_ck = view["gia_sau_ck"].ToDec();

                        // Each share is proportional to quantity. For example, quantities 1 and 2
                        // with t_cp_nt 90 give 30 and 60. The base cost is always the foreign cost
                        // times the rate here, so the header t_cp does not enter the per-row
                        // values.
                        tt_cp_nt = SL_All != 0 ? LorlaNor.SysFunc.Round(((so_luong / SL_All) * tt_cp_nt_total), M_ROUND_NT) : 0;
                        tt_cp = LorlaNor.SysFunc.Round(tt_cp_nt * ty_gia, M_ROUND);
                        view["cp"] = tt_cp;
                        view["cp_nt"] = tt_cp_nt;
                        view["gia"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((tt_cp / so_luong), M_ROUND_GIA)) + gia_sau_ck;
                        view["gia_nt"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((tt_cp_nt / so_luong), M_ROUND_GIA_NT)) + gia_sau_ck_nt;
                        view["tien"] = tt_cp + t_tien_sau_ck;
                        view["tien_nt"] = tt_cp_nt + t_tien_sau_ck_nt;

                        sum_cp += tt_cp;
                        sum_cp_nt += tt_cp_nt;
                    }
                    break;
            }

            // The rounding remainder goes to the first view row so that row totals add up exactly
            // to the header. For example, 100 spread over three equal rows rounded to two places
            // gives 33.33 each, and the first row gets 33.34. The row's price and amount are then
            // recomputed from its adjusted cost.
            if (loai_pb == 1 || loai_pb == 2)
            {
                DsTrans.Tables[1].DefaultView[0]["cp"] = decimal.Parse(DsTrans.Tables[1].DefaultView[0]["cp"].ToString()) + (tt_cp_total - sum_cp);
                DsTrans.Tables[1].DefaultView[0]["cp_nt"] = decimal.Parse(DsTrans.Tables[1].DefaultView[0]["cp_nt"].ToString()) + (tt_cp_nt_total - sum_cp_nt);
                DataRowView first = DsTrans.Tables[1].DefaultView[0];
                so_luong = first["so_luong"].ToDec();
                first["gia"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((first["cp"].ToDec() / so_luong), M_ROUND_GIA)) + first["gia_sau_ck"].ToDec();
                first["gia_nt"] = (so_luong == 0 ? 0 : LorlaNor.SysFunc.Round((first["cp_nt"].ToDec() / so_luong), M_ROUND_GIA_NT)) + first["gia_sau_ck_nt"].ToDec();
                first["tien"] = first["cp"].ToDec() + first["tien_sau_ck"].ToDec();
                first["tien_nt"] = first["cp_nt"].ToDec() + first["tien_sau_ck_nt"].ToDec();
            }
        }

        private void txttong_cp_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Delete and view modes never recompute totals.
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsTienChange.Value = false;
            // Recalculation runs when the foreign cost changed, or on every exit when the header's
            // sua_tien is not "1".
            if (txttong_cp_nt.OldValue != txttong_cp_nt.nValue || DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
            {
                if (gbRcpt.cbMa_nt.Text == M_ma_nt0)
                {
                    txttong_cp.nValue = txttong_cp_nt.nValue;
                }
                else
                {
                    // For a foreign currency the base cost is foreign cost times rate. When that
                    // product is zero, txttong_cp keeps its previous value.
                    if ((txttong_cp_nt.nValue * gbRcpt.txtTy_gia.nValue) != 0)
                    {
                        txttong_cp.nValue = txttong_cp_nt.nValue * gbRcpt.txtTy_gia.nValue;
                    }
                }
                if (!ChkSuanhieu_hdthue.IsChecked.Value)
                {
                    // With exactly one tax record, the handler only raises IsTienChange and leaves
                    // the header totals as they are.
                    if (GrdCtgt.Records.Count == 1)
                        IsTienChange.Value = true;
                    else
                    {
                        // The header total is rebuilt from the header's own t_tien_sau_ck and t_cp
                        // columns, rounded per currency.
                        var row = DsTrans.Tables[0].DefaultView[0];
                        decimal t_tien_nt = row["t_tien_sau_ck_nt"].ToDec() + row["t_cp_nt"].ToDec();
                        decimal t_tien = row["t_tien_sau_ck"].ToDec() + row["t_cp"].ToDec();

                        t_tien_nt = LorlaNor.SysFunc.Round(t_tien_nt, M_ROUND_NT);
                        t_tien = LorlaNor.SysFunc.Round(t_tien, M_ROUND);
                        if (!ChkSuaTienThue.IsChecked.Value)
                        {
                            // When tax editing is off, tax is thue_suathd percent of the amount.
                            // For example, 1,000,000 plus 50,000 cost at 10 gives a tax of 105,000
                            // and t_tt of 1,155,000.
                            decimal thueSuaHd = ParseDecimal(row["thue_suathd"], 0);
                            decimal thue_nt = LorlaNor.SysFunc.Round(thueSuaHd * t_tien_nt / 100, M_ROUND_NT);
                            decimal thue = LorlaNor.SysFunc.Round(thueSuaHd * t_tien / 100, M_ROUND);
                            row["t_thue"] = thue;
                            row["t_thue_nt"] = thue_nt;
                            row["t_tt"] = t_tien + thue;
                            row["t_tt_nt"] = t_tien_nt + thue_nt;
                        }
                        else
                        {
                            // When tax editing is on, the entered t_thue and t_thue_nt are kept
                            // and only rounded before being added.
                            decimal thue_nt = LorlaNor.SysFunc.Round(ParseDecimal(row["t_thue_nt"], 0), M_ROUND_NT);
                            decimal thue = LorlaNor.SysFunc.Round(ParseDecimal(row["t_thue"], 0), M_ROUND);
                            row["t_tt"] = t_tien + thue;
                            row["t_tt_nt"] = t_tien_nt + thue_nt;
                        }
                    }
                }
                else
                    Sum_ALL();
            }
        }

        private void txttong_cp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            decimal t_tien_sau_ck = 0;
            decimal tt_cp = 0;
            decimal t_thue = 0;
            // Any value that fails to parse counts as 0, so t_tt is still set from whatever the
            // remaining parts are.
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"].ToString(), out t_tien_sau_ck);
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out tt_cp);
            decimal.TryParse(DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien_sau_ck + tt_cp + t_thue;
        }

        private void btnPhanBo_Click(object sender, RoutedEventArgs e)
        {
        }

        private bool GrdCp_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // When ChkSuanhieu_hdthue is checked, focus moves on to the tax grid GrdCtgt. Its
            // first cell is activated if none is active, or a new record is started if the grid is
            // empty and the form is editing. When it is unchecked, focus goes to txtMa_Tc. The
            // method returns false on every path.
            if (ChkSuanhieu_hdthue.IsChecked.Value)
            {
                Win32.SendKey(ModifierKeys.Alt, Key.D3);
                var activecell = GrdCtgt.ActiveCell;
                if (activecell == null && GrdCtgt.Records.Count > 0)
                {
                    var cell = (GrdCtgt.Records[0] as DataRecord).Cells[0];
                    GrdCtgt.ActiveCell = cell;
                }
                else if (GrdCtgt.Records.Count == 0 && IsInEditMode.Value)
                    GrdCtgt_AddNewRecord(null, null);
                GrdCtgt.Focus();
            }
            else
                txtMa_Tc.IsFocus = true;
            return false;
        }

        private void GrdCp_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the view index of the detail row with the largest tien0. It returns 0 when the
        /// view is empty or no value is positive, and keeps the first row on ties because the
        /// comparison is strict.
        /// </summary>
        private int Lay_Record_Co_TienHangMax()
        {
            int iIndex = 0;
            double dMax = 0;
            for (int i = 0; i < DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (double.Parse(DsTrans.Tables[1].DefaultView[i]["tien0"].ToString()) > dMax)
                {
                    dMax = double.Parse(DsTrans.Tables[1].DefaultView[i]["tien0"].ToString());
                    iIndex = i;
                }
            }
            return iIndex;
        }

        /// <summary>
        /// Works like the method above but on Tables[2] and t_thue, and returns -1 when no row has
        /// a positive value, so callers must check before indexing.
        /// </summary>
        private int Lay_Index_Record_Co_TienThueMax()
        {
            int iIndex = -1;
            double dMax = 0;
            for (int i = 0; i < DsTrans.Tables[2].DefaultView.Count; i++)
            {
                if (double.Parse(DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString()) > dMax)
                {
                    dMax = double.Parse(DsTrans.Tables[2].DefaultView[i]["t_thue"].ToString());
                    iIndex = i;
                }
            }
            return iIndex;
        }

        private void txtloai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank entry is replaced with "1", the amount-based mode in PhanBo's switch.
                if (string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                {
                    txtloai_pb.Text = "1";
                }
            }
            catch (Exception ec)
            {
                ErrorLog.CatchMessage(ec);
            }
        }

        /// <summary>
        /// defaultvalue is parsed only when obj is null. A non-null value that does not parse, such
        /// as DBNull, which prints as an empty string, gives 0 rather than defaultvalue.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal ret = 0;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out ret);
            return ret;
        }

        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter puts a line break at the caret, replacing any selection, and leaves the
            // caret after it. A plain Enter moves focus to the toolbar's Save button. Both mark
            // the key handled so the text box does not process it again.
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                TextBox textbox = sender as TextBox;
                textbox.SelectedText = Environment.NewLine;
                textbox.SelectionStart = textbox.SelectionStart + Environment.NewLine.Length;
                textbox.SelectionLength = 0;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                var ButtonSave = Toolbar.FindName("btnSave") as ToolBarButton;
                ButtonSave.Focus();
                e.Handled = true;
            }
        }

        public void CanBangTien()
        {
            // Balancing applies only to foreign-currency vouchers, and base-currency ones return
            // at once.
            if (gbRcpt.cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0) return;
            decimal tien0 = 0, ty_gia = 1, t_cp_nt = 0, t_cp = 0, t_thue_nt = 0, t_thue = 0, t_ck = 0, t_ck_nt = 0;
            // Pending edits in all three tables are committed first, so every row is Unchanged
            // after this call.
            DsTrans.Tables[0].AcceptChanges();
            DsTrans.Tables[1].AcceptChanges();
            DsTrans.Tables[2].AcceptChanges();
            var row = DsTrans.Tables[0].DefaultView[0];
            decimal t_tien_sau_ck_nt;
            decimal t_tien_sau_ck;
            decimal t_tien_nt0;
            decimal t_tien0;
            ty_gia = row["ty_gia"].ToDec();
            t_ck = row["t_ck_nt"].ToDec();
            t_ck_nt = row["t_ck"].ToDec();
            t_tien_sau_ck_nt = row["t_tien_sau_ck_nt"].ToDec();
            t_tien_sau_ck = row["t_tien_sau_ck"].ToDec();
            t_tien_nt0 = row["t_tien_nt0"].ToDec();
            // The header base amount is recomputed as foreign amount times rate. The
            // after-discount base amount is that value minus the header t_ck column, which is held
            // in the variable t_ck_nt.
            row["t_tien0"] = t_tien0 = LorlaNor.SysFunc.Round(t_tien_nt0 * ty_gia, M_ROUND);
            row["t_tien_sau_ck"] = t_tien_sau_ck = t_tien0 - t_ck_nt;


            t_cp_nt = row["t_cp_nt"].ToDec();
            t_cp = row["t_cp"].ToDec();
            t_thue_nt = row["t_thue_nt"].ToDec();
            t_thue = row["t_thue"].ToDec();


            // The difference between the header t_tien0 and the detail tien0 total, summed over
            // the view's filter, is added to the first detail row that has a nonzero tien_nt0.
            // Only that one row is changed. For example, a header of 1,000,000 against details
            // summing to 999,998 adds 2 to that row, whose tien is then rebuilt as tien0 + cp -
            // ck.
            decimal.TryParse(DsTrans.Tables[1].Compute("sum(tien0)", DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out tien0);
            for (int j = 0; j < DsTrans.Tables[1].DefaultView.Count; j++)
            {
                if (ParseDecimal(DsTrans.Tables[1].DefaultView[j]["tien_nt0"], 0) != 0)
                {
                    DsTrans.Tables[1].DefaultView[j]["tien0"] = ParseDecimal(DsTrans.Tables[1].DefaultView[j]["tien0"], 0) + (t_tien0 - tien0);
                    DsTrans.Tables[1].DefaultView[j]["tien"] = ParseDecimal(DsTrans.Tables[1].DefaultView[j]["tien0"], 0)
                                                                + ParseDecimal(DsTrans.Tables[1].DefaultView[j]["cp"], 0) - ParseDecimal(DsTrans.Tables[1].DefaultView[j]["ck"], 0);
                    break;
                }
            }

            // Header grand totals are amount after discount plus cost plus tax in each currency.
            row["t_tt_nt"] = t_tien_sau_ck_nt + t_cp_nt + t_thue_nt;
            row["t_tt"] = t_tien_sau_ck + t_cp + t_thue;
        }

        private void UpdateTonKho(DataRecord rec)
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(Ma_ct, rec, DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// Passes "1" as the source flag, so the stock update runs when the M_TON_KHO13 option is
        /// "1" or "2".
        /// </summary>
        private void UpdateTonKho()
        {
            UpdateTonKho("1"); //Cap nhat tu Voucher 
        }

        /// <summary>
        /// Ma_ct and DsTrans are used from a static method here, so they must be static members.
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            //string is_updateall : neu  Table cap nhat ton.
            if (Option.M_TON_KHO13 == "2" || Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(Ma_ct, DsTrans.Tables[1].DefaultView, DsTrans.Tables[0].DefaultView[0]);
        }

        public string[] getDVT_dmvt(string ma_vt)
        {
            // Returns { dvt, dvt_hai } for the item. Both entries stay null when no dmvt row
            // matches, and a null code is sent as an empty string.
            string[] rs = new string[2];
            string sql = "SELECT * FROM dmvt WHERE ma_vt = @ma_vt";
            var cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.AddWithValue("@ma_vt", (object)ma_vt ?? "");
            DataTable dt = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                rs[0] = dt.Rows[0]["dvt"].ToString();
                rs[1] = dt.Rows[0]["dvt_hai"].ToString();
            }
            return rs;
        }

        private void CopyRowHdm(DataRow f, DataRow t)
        {
            DataColumnCollection fc = f.Table.Columns;
            DataColumnCollection tc = t.Table.Columns;
            try
            {
                // Copies every source column that also exists in the target by name. Any exception
                // stops the loop silently, and the columns copied before it stay copied.
                foreach (DataColumn c in fc)
                {
                    if (!tc.Contains(c.ColumnName))
                    {
                        continue; // if not the same kind
                    }
                    t[c.ColumnName] = f[c.ColumnName];
                }
            }
            catch (Exception) { }
        }

        private void txttong_cp_nt_GostFocus(object sender, RoutedEventArgs e)
        {
            // The sender is cast to NumericTextBox, so this handler fits only that control type.
            var temp_txt = sender as NumericTextBox;
            temp_txt.SelectAll();
        }

        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            // Runs only while editing and only when leaving the item code cell. SearchInit makes
            // the lookup resolve the typed code before its RowResult is read.
            if (!IsInEditMode.Value) return;
            if (e.Cell.Field.Name != "ma_vt") return;
            var cellItemHost = CellValuePresenter.FromCell(e.Cell);
            if (cellItemHost == null || cellItemHost.Editor == null) return;
            var txt = ControlLib.ControlFunction.GetAutoCompleteControl(cellItemHost.Editor as ControlHostEditor);
            if (txt == null) return;
            var dvGrdCt = e.Cell.Record.DataItem as DataRowView;
            txt.SearchInit();
            if (txt.RowResult != null)//KT xem có tìm thấy hàng space
            {
                dvGrdCt["sua_tk_vt"] = txt.RowResult["sua_tk_vt"];
                // The item's account is written only when the item's sua_tk_vt is not "1" and the
                // item has a non-empty tk_vt.
                if (dvGrdCt["sua_tk_vt"].ToString() != "1" && txt.RowResult["tk_vt"].ToString() != "")
                    e.Cell.Record.Cells["tk_vt"].Value = txt.RowResult["tk_vt"].ToString();
            }
            // TK Ton
            var cellItemHost_Kho = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
            var txt_Kho = cellItemHost_Kho == null ? null : ControlLib.ControlFunction.GetAutoCompleteControl(cellItemHost_Kho.Editor as ControlHostEditor);
            if (txt_Kho != null)
            {

                txt_Kho.SearchInit();
                if (txt_Kho.RowResult != null)
                {
                    if (txt_Kho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txt_Kho.RowResult["tk_dl"].ToString().Trim()))
                    {
                        e.Cell.Record.Cells["tk_vt"].Value = txt_Kho.RowResult["tk_dl"].ToString();
                    }
                }
            }
            if (ChkSuanhieu_hdthue.IsChecked == false)
            {
                // A Detached row is one not yet added to the table. The tab switch and refocus are
                // queued at ApplicationIdle so they run after the grid finishes leaving the cell.
                if (e.Cell.Field.Name == "ma_vt" && (e.Cell.Record.DataItem as DataRowView).Row.RowState == DataRowState.Detached)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        TabInfo.SelectedIndex = 0;
                        txtMa_Tc.IsFocus = true;
                    }));
                }
            }
        }

        private void txtMa_kh_i_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // With no lookup match, both name fields are cleared. Otherwise they are filled from
            // the trimmed ten_kh and ten_kh2.
            if (txtMa_kh_i.RowResult == null)
            {
                DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = "";
                DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = "";
            }
            else
            {
                DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = txtMa_kh_i.RowResult["ten_kh"].ToString().Trim();
                DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = txtMa_kh_i.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        private void txttong_cp_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp_nt.SelectAll();
        }

        private void txttong_cp_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp.SelectAll();
        }

        private void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // Focus on Save is queued at Background priority so it runs after the grid has
            // finished the delete.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                var ButtonSave = Toolbar.FindName("btnSave") as ToolBarButton;
                ButtonSave.Focus();
            }));
        }

        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabInfo.SelectedIndex == 1)
                txttk_i.IsFocus = true;
        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up:
                    // Only a plain Control modifier reorders the record. Ctrl+Shift+Up does not
                    // match, and the key is not marked handled.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp(GrdCt.ActiveRecord as DataRecord);
                    break;

                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown(GrdCt.ActiveRecord as DataRecord);
                    break;
            }
        }

        private string format_Data(string input, string chuandata, bool trc)
        {
            // Spaces are removed from input. The padding count stays 0 unless chuandata itself
            // contains a space, and then input is padded to chuandata's length, on the left when
            // trc is true and on the right otherwise. For example, a six-character chuandata with
            // a space and input "X Y" gives "XY" plus 4 spaces. Input already that long or longer
            // is not padded.
            input = input.Replace(" ", "");
            int dodai = chuandata.Length - chuandata.Length;
            if (!(chuandata.Replace(" ", "").Length == chuandata.Length))
                dodai = chuandata.Length - input.Length;
            for (int i = 0; i < dodai; i++)
            {
                if (trc)
                {
                    input = " " + input;
                }
                else
                {
                    input += " ";
                }
            }
            return input;
        }

        System.Data.DataTable PhData { get { return DsTrans.Tables[0]; } }
        public SysObject SysObj { get { return JalroTra.StartupBase.SysObj; } }

        public string Stt_rec
        {
            get { return GetPhValue("stt_rec").ToString(); }
            set
            {
                SetPhValue("stt_rec", value);
            }
        }

        /// <summary>
        /// Reads the header at iRow. On any exception it returns "" for string columns, today's
        /// date for DateTime columns and null otherwise. The fallback looks up the column's type,
        /// so it relies on the column existing.
        /// </summary>
        public object GetPhValue(string columnName)
        {
            try
            {
                return PhData.Rows[iRow][columnName];
            }
            catch (Exception)
            {
                System.Type type = PhData.Columns[columnName].DataType;
                if (type.Equals(typeof(string))) return "";
                if (type.Equals(typeof(DateTime))) return DateTime.Now.Date;
                return null;
            }
        }

        public void SetPhValue(string columnName, object value)
        {
            try
            {
                // Any failure, such as an out-of-range iRow or a value the column rejects, is
                // swallowed and the write is dropped.
                PhData.Rows[iRow][columnName] = value;
            }
            catch (Exception)
            {

            }
        }

        DataTable TablePB
        {
            get
            {
                // The result is cached in tblpb after the first read, so later changes to Stt_rec
                // are not reflected unless tblpb is cleared.
                if (tblpb != null)
                    return tblpb;
                // Finds cttt30 rows whose stt_rec_tt points at a cttt30 row whose stt_rec_pn
                // equals this voucher's stt_rec.
                string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 "
                          + "FROM cttt30 a "
                          + "JOIN cttt30 b ON a.stt_rec_tt = b.stt_rec "
                          + "WHERE b.stt_rec_pn = @stt_rec";
                var cmd = new System.Data.SqlClient.SqlCommand(sql);
                cmd.Parameters.AddWithValue("@stt_rec", (object)Stt_rec ?? "");
                tblpb = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                return tblpb;
            }
        }
    }
}
