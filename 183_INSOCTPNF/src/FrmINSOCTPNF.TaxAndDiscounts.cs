/*
 * Distributes header tax and rounding differences onto the detail lines of a sales voucher and
 * handles the voucher's tax, discount, promotion and VAT-customer controls. The first DefaultView
 * row of StartUpTrans.DsTrans.Tables[0] serves as the voucher header, and Tables[1] holds its
 * detail lines, with iRow indexing the header row in some methods. PhanBoThueInCT writes per-line
 * tax so that the lines add up to the header totals, and CanBangTien does the same for converted
 * amounts in foreign-currency vouchers. Event handlers copy lookup results into header fields, set
 * per-line accounts by promotion code, reset discounts, post through a stored procedure and turn
 * linked payment voucher numbers into clickable links. tbltt caches the linked-voucher table
 * between clicks.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using DalnoLio;
using System.Data;
using System.Data.SqlClient;
using SmVcLib4;
using InvtLib;
using ArapLib;
using static DalnoLio.Sys.Data;
using SmErrorLib;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LorlaNor;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using PbInfo = ARCTHD4.PbInfo;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF : FormTrans
    {
        #region Phụ trợ
        /// <summary>
        /// Sets thue_nt/thue on each detail line from the header rate or the header tax totals,
        /// then adds whatever the lines miss to one line so that the line sum equals the header
        /// t_thue_nt/t_thue. Any exception is logged through ErrorLog and not rethrown, so a
        /// partial result can remain in the rows.
        /// </summary>
        private void PhanBoThueInCT()
        {
            try
            {
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    return;
                }

                // With no detail rows there is nothing to allocate, and the later index [0] on
                // Tables[1] would fail.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;
                decimal tongCT, tongNT, tongChietKhauNT, tongChietKhauQD, tongThueQD, tongThueNT;
                tongCT = tongNT = tongChietKhauNT = tongChietKhauQD = tongThueNT = tongThueQD = 0;
                int sua_thue = 0, ck0 = 0;
                decimal thueSuatHd = 0;

                // The stt_rec of the first visible line restricts the Compute sums below to this
                // voucher's rows.
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                // TryParse leaves 0 on a blank or non-numeric value, so sua_thue and ck0 default
                // to 0, which means computing from the rate and deducting line discounts.
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out sua_thue);
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out ck0);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thueSuatHd);

                decimal tienNT, tienQD, chietkhauNT, chietkhauQD, thueNT, thueQD, ty_gia, km_ck;
                tienNT = tienQD = chietkhauNT = chietkhauQD = thueNT = thueQD = ty_gia = km_ck = 0;

                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);

                int iRowTemp = 0;
                bool chot = false;

                // These sums cover only rows with km_ck = 1 and are used just as a zero or
                // non-zero test for whether promotion lines get tax.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tongChietKhauNT);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tongChietKhauQD);

                // tongCT receives the foreign-currency total (tien_nt2) and tongNT the converted
                // total (tien2) of the visible lines.
                DataRow result = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);

                tongCT = Convert.ToDecimal(result["tien_nt2"]);
                tongNT = Convert.ToDecimal(result["tien2"]);

                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    DataRowView tabRow = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                    string ma_loai = tabRow["ma_loai"].ToString().Trim();
                    // Rows of type "90" have their quantity, price, discount and tax fields
                    // cleared and take no part in the tax totals or the remainder.
                    if (ma_loai == "90")
                    {
                        tabRow["dvt"] = "";
                        tabRow["so_luong"] = 0;
                        tabRow["gia_nt2"] = 0;
                        tabRow["gia2"] = 0;
                        tabRow["tl_ck"] = 0;
                        tabRow["ck_nt"] = 0;
                        tabRow["ck"] = 0;
                        tabRow["thue_suati"] = 0;
                        tabRow["thue_nt"] = 0;
                        tabRow["thue"] = 0;
                        tabRow["ma_thue_i"] = "";
                        tabRow["tk_thue_i"] = "";
                    }
                    else
                    {
                        decimal.TryParse(tabRow["tien_nt2"].ToString(), out tienNT);
                        decimal.TryParse(tabRow["tien2"].ToString(), out tienQD);
                        decimal.TryParse(tabRow["ck_nt"].ToString(), out chietkhauNT);
                        decimal.TryParse(tabRow["ck"].ToString(), out chietkhauQD);
                        decimal.TryParse(tabRow["km_ck"].ToString(), out km_ck);
                        // Only km_ck = 0 counts as a normal line; codes 1 to 4 all go to the else
                        // branch.
                        if (km_ck == 0)
                        {
                            // The first normal line is remembered so the rounding remainder can be
                            // added to it after the loop.
                            if (chot == false)
                            {
                                iRowTemp = i;
                                chot = true;
                            }

                            if (tienNT != 0)
                            {
                                // Unless thue_ck0 is 1, the tax base is the line amount net of its
                                // discount, and the total used for proportional shares is the
                                // header sum less the header discount txtT_ck_nt.
                                if (ck0 != 1)
                                {
                                    tienNT = tienNT - chietkhauNT;
                                    tongCT = Convert.ToDecimal(result["tien_nt2"]) - txtT_ck_nt.nValue;
                                }
                                // With sua_thue = 0 the tax is the net amount times the header
                                // rate, for example 400 at 10% gives 40. Otherwise it is the
                                // line's share of the header tax, for example 400 / 1000 * 100 =
                                // 40, rounded to M_ROUND_NT.
                                thueNT = sua_thue == 0 ? (tongCT == 0 ? 0 : SysFunc.Round(tienNT * thueSuatHd / 100, StartUpTrans.M_ROUND_NT)) : SysFunc.Round(tienNT / tongCT * txtT_thue_nt.nValue, StartUpTrans.M_ROUND_NT);
                            }
                            else
                            {
                                thueNT = 0;
                            }

                            if (tienQD != 0)
                            {
                                if (ck0 != 1)
                                {
                                    tienQD = tienQD - chietkhauQD;
                                    tongNT = Convert.ToDecimal(result["tien2"]) - txtT_ck.nValue;
                                }
                                // This mirrors the foreign-currency step for the converted amount,
                                // using txtT_ck, txtT_thue and the M_ROUND precision.
                                thueQD = sua_thue == 0 ? (tongNT == 0 ? 0 : SysFunc.Round(tienQD * thueSuatHd / 100, StartUpTrans.M_ROUND)) : SysFunc.Round(tienQD / tongNT * txtT_thue.nValue, StartUpTrans.M_ROUND);

                            }
                            else
                            {
                                thueQD = 0;
                            }

                            tabRow["thue_nt"] = thueNT;
                            tabRow["thue"] = thueQD;
                            tongThueNT = tongThueNT + thueNT;
                            tongThueQD = tongThueQD + thueQD;
                        }
                        else
                        {

                            // Lines with a non-zero km_ck are taxed only when M_THUE_KM_CK is
                            // non-zero. They always use the header rate, even when sua_thue is
                            // set, and are left out of tongThueNT/tongThueQD, so they do not
                            // change the remainder.
                            if (tienNT != 0 && StartUp.M_THUE_KM_CK != 0)
                            {
                                if (ck0 != 1)
                                {
                                    tienNT = tienNT - chietkhauNT;
                                }

                                // tongChietKhauNT counts only km_ck = 1 rows, so if there are
                                // none, lines with codes 2 to 4 get zero tax as well.
                                thueNT = tongChietKhauNT == 0 ? 0 : SysFunc.Round(tienNT * thueSuatHd / 100, StartUpTrans.M_ROUND_NT);
                            }
                            else
                            {
                                thueNT = 0;
                            }

                            if (tienQD != 0 && StartUp.M_THUE_KM_CK != 0)
                            {
                                if (ck0 != 1)
                                {
                                    tienQD = tienQD - chietkhauQD;
                                }
                                thueQD = tongChietKhauQD == 0 ? 0 : SysFunc.Round(tienQD * thueSuatHd / 100, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                thueQD = 0;
                            }

                            tabRow["thue_nt"] = thueNT;
                            tabRow["thue"] = thueQD;
                        }

                        // Every line except type "90" takes the header tax account, tax code and
                        // rate, overwriting its own values.
                        tabRow["tk_thue_i"] = txtTk_thue_no.Text;
                        tabRow["ma_thue_i"] = txtMa_thue.Text;

                        tabRow["thue_suati"] = txtThue_suat.nValue;

                    }

                }

                decimal t_thue_nt, t_thue;
                t_thue_nt = t_thue = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);

                // The remainder is the header total minus the sum of the computed normal-line
                // taxes. For example, a header tax of 100 against lines of 33.33 each sums to
                // 99.99, so 0.01 goes to row iRowTemp. If no normal line exists, iRowTemp stays 0.
                StartUpTrans.DsTrans.Tables[1].DefaultView[iRowTemp]["thue_nt"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[iRowTemp]["thue_nt"].ToString()) + (t_thue_nt - tongThueNT);
                StartUpTrans.DsTrans.Tables[1].DefaultView[iRowTemp]["thue"] = decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[iRowTemp]["thue"].ToString()) + (t_thue - tongThueQD);

                // AcceptChanges commits the edits, so the rows no longer show as modified
                // afterwards.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void loaddataDu13()
        {
            // Loads a value from ArFuncLib.GetSdkh13 for the header customer, ma_nx and voucher
            // code into txtso_du_kh.
            txtso_du_kh.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartupBase.Ma_ct);
        }

        /// <summary>
        /// A null obj returns defaultvalue. A non-numeric string returns 0, because a failed
        /// int.TryParse overwrites result with 0.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int result = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        /// <summary>
        /// For a foreign-currency voucher, sets header t_tien2 to t_tien_nt2 × ty_gia and puts the
        /// difference from the summed line tien2 on the first line with a non-zero tien_nt2. For
        /// example, 10.5 at 23000 gives 241500; if the lines sum to 241499, that line gains 1.
        /// </summary>
        public void CanBangTien()
        {
            // Vouchers in the base currency M_MA_NT0 need no conversion balancing.
            if (cbMa_nt.Text == StartupBase.M_MA_NT0) return;
            decimal t_tien_nt2, t_tien2, t_tien_nt2_temp, t_tien2_temp, tyGia;
            t_tien_nt2 = t_tien2 = t_tien_nt2_temp = t_tien2_temp = 0;
            // The later TryParse replaces this 1, giving 0 when ty_gia is not numeric.
            tyGia = 1;

            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            // When M_KM_CK is 1, the view is limited to non-promotion lines of the current
            // voucher. Because Compute below reuses the same RowFilter, both the sums and the loop
            // skip promotion lines.
            if (StartUp.M_KM_CK == 1) StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "km_ck = 0 AND stt_rec = '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"].ToString(), out t_tien_nt2);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"].ToString(), out t_tien2);
            // When M_KM_CK is not 1, the sum uses whatever filter the view already has.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out t_tien_nt2_temp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out t_tien2_temp);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia);

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = SysFunc.Round(t_tien_nt2 * tyGia, StartUpTrans.M_ROUND);

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt2"]) != 0)
                {
                    // Only the first line with a non-zero foreign amount takes the whole
                    // difference; the loop breaks right after.
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien2"] = SysFunc.Round(ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien2"]) +
                          (ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"]) - t_tien2_temp) //chênh lệch do cộng dồn sẽ cộng vào chi tiết đầu tiên
                          , StartUpTrans.M_ROUND);
                    break;
                }
            }

            // Sum_ALL runs after the adjustment and while the promotion filter is still in place.
            Sum_ALL();

            // Restores the filter to all lines of the voucher, promotion lines included.
            if (StartUp.M_KM_CK == 1) StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

        }

        #endregion

        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void txtTk_thue_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only in edit mode, and only when the lookup resolved a non-blank account, is the
            // account's tk_cn flag copied into the header. A blank entry keeps the previous flag.
            if (IsInEditMode.Value)
            {
                if (txtTk_thue_no.RowResult == null || string.IsNullOrEmpty(txtTk_thue_no.Text.Trim())) return;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] = txtTk_thue_no.RowResult["tk_cn"];
            }
        }

        private void txtMa_kh2_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the tax account's tk_cn flag is "0", focus skips this field and goes to the
            // save button.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"].ToString() == "0")
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }
        }

        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Both the base edit flag and IsInEditMode must be set. Without a lookup result, both
            // department names are cleared.
            if (!base.IsEditMode) return;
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
        /// Being ThreadStatic, each thread has its own copy, so a value set on another thread is
        /// not seen by Post, which then reads null.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// Runs the posting stored procedure for postStt_rec, wrapped between VoucherAction.Posting
        /// and VoucherAction.Posted.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();
            string strCommand = "exec [dbo].{0} @stt_rec";
            // The third Post_store entry, when present, is inserted verbatim after [dbo].;
            // otherwise the default procedure name is used.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                strCommand = string.Format(strCommand, StartUpTrans.Post_store[2]);
            else
                strCommand = string.Format(strCommand, "[SOCTPNF-Post]");
            SqlCommand cmd = new SqlCommand(strCommand);
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = postStt_rec;
            Sql.ExcuteNonQuery(cmd);
            VoucherAction.Posted();
        }

        private void btnSoHD_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Allocation to invoices requires a saved voucher (not in edit mode) whose status is
            // "2"; otherwise only a message is shown.
            if (IsEditMode)
            {
                ExMessageBox.Show(960, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    ExMessageBox.Show(965, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    var ngay_ct = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                    // The voucher date is passed as both the start and the end of the allocation
                    // period.
                    PbInfo pbinfo = new PbInfo(ngay_ct, ngay_ct, "", "", "");
                    pbinfo.TitleView = "Phan bo";

                    string[] para = StartUpTrans.CommandInfo["parameter"].ToString().Split(new char[] { ';' });
                    // The procedure list is set on the static Arttpb.StartUp.Procedure before an
                    // instance is created and Pb_tt runs.
                    Arttpb.StartUp.Procedure = para;

                    Arttpb.StartUp arttbp = new Arttpb.StartUp();
                    arttbp.Pb_tt(stt_rec, pbinfo);

                    // Cập nhật lại so_ct_tt
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // After allocation, so_ct_tt is read back from the header table named in
                        // DmctInfo["m_phdbf"] at Background priority. The table name is
                        // concatenated into the SQL, and stt_rec is passed as a parameter.
                        SqlCommand sqlCommand = new SqlCommand("SELECT so_ct_tt FROM " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @Stt_rec");
                        sqlCommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = stt_rec;
                        DataSet ds = Sql.ExcuteReader(sqlCommand);

                        // With no row returned, the label is cleared.
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            lblSo_ct_tt.Text = ds.Tables[0].Rows[0][0].ToString();
                        else
                            lblSo_ct_tt.Text = "";

                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        private void GrdCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+Up and Ctrl+Down move the active grid record. The modifier test is an equality
            // check, so Ctrl combined with another modifier does nothing.
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control) base.MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control) base.MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }

        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds the link panel only when drill-down type is "1". Clearing tbltt makes
            // TableTT query again on the next click.
            if (pnlSo_ct_tt == null) return;
            if (BrowseHelper.DrillDownType != "1") return;

            pnlSo_ct_tt.Children.Clear();
            tbltt = null;

            TextBox lbl = sender as TextBox;
            if (lbl.Text.Trim() == "") return;

            // Each comma-separated number becomes an underlined blue TextBlock. Blank pieces are
            // skipped, and every piece except the one at the last index keeps a trailing comma, so
            // "A,B," yields "A," and "B,".
            var lines = lbl.Text.Trim().Split(new char[] { ',' });

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "")
                    continue;
                if (i < lines.Length - 1)
                    line += ",";
                TextBlock blk = new TextBlock();
                blk.Text = line;
                blk.Foreground = System.Windows.Media.Brushes.Blue;
                blk.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                blk.Cursor = System.Windows.Input.Cursors.Hand;
                blk.TextDecorations = System.Windows.TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(blk);
            }
        }

        /// <summary>
        /// Lazily loads and caches the linked vouchers for the current header stt_rec by joining
        /// cttt20 to itself through stt_rec_tt. The result holds stt_rec, ma_ct and so_ct, and the
        /// cache lasts until the text handler resets tbltt.
        /// </summary>
        private DataTable TableTT
        {
            get
            {
                if (tbltt != null)
                    return tbltt;
                string sql = "SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a " +
                             "JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec " +
                             "WHERE a.stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                tbltt = Sql.ExcuteReader(cmd).Tables[0];
                return tbltt;
            }

        }

        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock lbl = e.Source as TextBlock;
            // Commas are trimmed so the link text matches so_ct. The first matching row opens that
            // voucher; with no match, nothing happens.
            string so_ct_tt = lbl.Text.Trim(new char[] { ',' });
            DataRow row = TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == so_ct_tt);
            if (row == null) return;
            string ma_ct = row["ma_ct"].ToString();
            string stt_rec = row["stt_rec"].ToString();
            SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        private void ChkCo_km_Checked(object sender, RoutedEventArgs e)
        {
            // These three handlers only mirror the checkbox state into IsCheckedCo_km.
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        private void ChkCo_km_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        private void ChkCo_km_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        /// <summary>
        /// In edit mode, sets a line's revenue, cost and promotion accounts by km_ck, with blank
        /// treated as "0". Code 0 uses the item's tk_tl/tk_gv when non-blank; 1 and 3 take tk_gv
        /// from tk_km_dmvt even when it is blank; 2 and 4 keep the item's cost account; 3 and 4
        /// also fill tk_km_i. Other codes change no accounts, and UpdateCkInfo then runs for every
        /// code.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView r)
        {
            if (!IsInEditMode.Value) return;
            if (r == null) return;

            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";

            string tk_tl_dmvt = r["tk_tl_dmvt"].ToString().Trim();
            string tk_gv_dmvt = r["tk_gv_dmvt"].ToString().Trim();
            string tk_km_dmvt = r["tk_km_dmvt"].ToString().Trim();
            string tk_ck_dmvt = r["tk_ck_dmvt"].ToString().Trim();

            switch (km_ck)
            {
                case "0":
                    if (tk_tl_dmvt != "") r["tk_tl"] = tk_tl_dmvt;
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "1":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "2":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "3":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    if (tk_km_dmvt != "") r["tk_km_i"] = tk_km_dmvt;
                    break;
                case "4":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    if (tk_gv_dmvt != "") r["tk_km_i"] = tk_gv_dmvt;
                    break;
            }

            UpdateCkInfo(r);
        }

        /// <summary>
        /// Returns true only for codes "3" and "4"; anything else, including blank, returns false.
        /// </summary>
        private bool IsHtKm(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                case "1":
                case "2":
                    return false;
                case "3":
                case "4":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true only for "0". Unlike UpdatePromotionInfo, a blank code returns false here.
        /// </summary>
        private bool IsHtDt(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                    return true;
                case "1":
                case "2":
                case "3":
                case "4":
                    return false;
                default:
                    return false;
            }
        }

        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked mirror the state and, while editing, reapply discount accounts
            // to all lines. Click only mirrors the state.
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }

        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }

        private void ChkCo_ck_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }

        private void UpdateAllTk_ck()
        {
            // When checked, only lines with a blank tk_ck and a non-zero tl_ck take the item's
            // discount account. The cast unboxes, so tl_ck must hold a decimal.
            if (!IsInEditMode.Value) return;
            if (IsCheckedCo_ck.Value)
            {
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    if (r["tk_ck"].ToString().Trim() == "" && r["tl_ck"] != DBNull.Value && (decimal)r["tl_ck"] != 0)
                        r["tk_ck"] = r["tk_ck_dmvt"];
                }
            }
            else
            {
                // When unchecked, every visible line and the header totals lose their discount,
                // and the handler for tax-before-discount is then invoked directly with null
                // arguments to recompute.
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    r["tk_ck"] = "";
                    r["tl_ck"] = 0;
                    r["ck_nt"] = 0;
                    r["ck"] = 0;
                }

                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = 0;
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = 0;
                ChkTinhThueTruocCK_Click(null, null);
            }
        }

        /// <summary>
        /// Promotion codes 1 to 4 zero the line's discount rate, amounts and account. Code 0, blank
        /// and unknown codes leave the line unchanged.
        /// </summary>
        private void UpdateCkInfo(DataRowView r)
        {
            if (r == null) return;

            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";

            switch (km_ck)
            {
                case "0":
                    return;
                case "1":
                    break;
                case "2":
                    break;
                case "3":
                    break;
                case "4":
                    break;
                default:
                    return;
            }

            r["tl_ck"] = 0;
            r["ck_nt"] = 0;
            r["ck"] = 0;
            r["tk_ck"] = "";
        }

        /// <summary>
        /// Drops any invoice-customer override (flags reset, override name, address and tax code
        /// blanked) and shows the catalogue customer's details in the header fields.
        /// </summary>
        private void CopyVATInfoInPh()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            r["sua_kh_thue"] = 0;
            r["khong_post_thue"] = 0;
            r["ten_kh_thue"] = "";
            r["dia_chi"] = "";
            r["ma_so_thue"] = "";
            r["ten_kh"] = r["ten_kh_dmkh"];
            r["ten_kh2"] = r["ten_kh2_dmkh"];
            r["dia_chi_ph"] = r["dia_chi_dmkh"];
            r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
        }

        /// <summary>
        /// Stores the selected customer's catalogue details in the *_dmkh fields. Only a non-null
        /// sender also resets the header via CopyVATInfoInPh, so a null sender refreshes the
        /// catalogue copies alone.
        /// </summary>
        private void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            r["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            r["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();

            if (sender != null) CopyVATInfoInPh();
        }

        /// <summary>
        /// Fills only the blank invoice name, address and tax code from the catalogue values;
        /// entered values are kept.
        /// </summary>
        private void UpdateVAT2Post()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (r["ten_kh_thue"].ToString().Trim() == "")
                r["ten_kh_thue"] = r["ten_kh_dmkh"].ToString();
            if (r["dia_chi"].ToString().Trim() == "")
                r["dia_chi"] = r["dia_chi_dmkh"].ToString();
            if (r["ma_so_thue"].ToString().Trim() == "")
                r["ma_so_thue"] = r["ma_so_thue_dmkh"].ToString();
        }

        /// <summary>
        /// Returns true at once when the catalogue tax code is blank and is_show_vat is "1".
        /// Otherwise it shows the customer dialog and returns false only when the entered tax code
        /// fails the checksum and M_MST_CHECK is not "1"; with "1" it only warns.
        /// </summary>
        private bool ShowFrmKHInfo()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            if (r["ma_so_thue_dmkh"].ToString().Trim() == "" && r["is_show_vat"].ToString().Trim() == "1")
                return true;

            FrmKHInfo frmKHInfo = null;
            frmKHInfo = new FrmKHInfo();
            frmKHInfo.ShowDialog();
            string ma_so_thue = r["ma_so_thue"].ToString().Trim();

            if (frmKHInfo.isError && ma_so_thue != "" && !SysFunc.CheckSumMaSoThue(ma_so_thue))
            {
                if (!StartUpTrans.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    txtMaSoThue.Focus();
                    return false;
                }
                else ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            // The name column follows the UI language: "V" reads ten_kh, and any other value reads
            // ten_kh2.
            string ten_kh = r[(StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2")].ToString().Trim();

            //Nếu tên khách hàng chưa có, cho con trỏ nhảy đến txtMa_kh để lọc lại và nhập liệu lại
            if (ten_kh == "")
            {
                // The customer lookup is reinitialised and its lost-focus handler is invoked
                // directly with null arguments so the name can be reloaded.
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            }

            return true;
        }

        private void btnKH_Thue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // In edit mode, confirming the dialog in ShowMode 1 marks the header as overridden
                // (sua_kh_thue = 1) and mirrors the override values into the display boxes.
                FrmKHInfo frmKHInfo = new FrmKHInfo();
                frmKHInfo.ShowMode = 1;
                if ((bool)frmKHInfo.ShowDialog())
                {
                    r["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
                }
            }
        }

        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Shows the stored override values when the flag is checked.
            txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
        }

        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking clears only the display boxes; the header row keeps its values.
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
        }
    }
}
