/*
 * Computes a voucher's VAT totals, spreads them over its detail lines, and sets the detail grids'
 * columns for the chosen currency and options. The header is row 0 of table 0 in the shared
 * StartUpTrans.DsTrans dataset, and the detail lines are table 1. TinhThue writes the header
 * totals t_thue_nt and t_thue. PhanBoThueInCT reads those totals back to fill each line's thue_nt
 * and thue, so TinhThue has to run first. IsVisibilityFieldsXamDataGrid shows or hides columns on
 * the main grid and the grouped grid, then refreshes the currency flags, remembered tax values and
 * free-field captions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using INSOCTPN4.Components;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using System.Windows.Threading;
using Infragistics.Windows.Editors;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPN4.xaml
    /// </summary>
    public partial class FrmINSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Writes the header tax totals, in foreign currency (t_thue_nt) and in base currency
        /// (t_thue), from the detail sums and the header tax rate, unless the user has chosen to
        /// edit the tax by hand.
        /// </summary>
        public void TinhThue()
        {

            try
            {
                // Where TryParse fails, these locals end up 0, so an empty sua_thue counts as "tax
                // computed" and an empty thue_suat gives zero tax.
                var thue_ck0 = 0;
                var sua_thue = 0;
                decimal tongtien_nt = 0, tongtien = 0, thue_suat = 0, tongck_nt = 0, tongck = 0;
                int.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out sua_thue);
                int.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out thue_ck0);
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
                // Discount and amount totals are taken over every detail line in the current view,
                // including promotional lines. Flag 4 adds the type "90" lines; flags 1 and 3 differ by
                // twice their amounts, so taking that off subtracts them as Sum_ALL does.
                var rowHHSum = SumEx(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, new[] { "ck_nt", "ck" }, 2);
                // Flag 4 gives the sum of the two amount columns that the next lines correct,
                // using the flag 1 and flag 3 sums.
                var rowSum = SumEx(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, new[] { "tien_nt2", "tien2" }, 4);
                var rowAll = SumEx(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, new[] { "tien_nt2", "tien2" }, 1);
                var rowNet = SumEx(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, new[] { "tien_nt2", "tien2" }, 3);
                tongtien_nt = (decimal)rowSum["tien_nt2"] - (decimal)rowAll["tien_nt2"] + (decimal)rowNet["tien_nt2"];
                tongtien = (decimal)rowSum["tien2"] - (decimal)rowAll["tien2"] + (decimal)rowNet["tien2"];
                tongck_nt = (decimal)rowHHSum["ck_nt"];
                tongck = (decimal)rowHHSum["ck"];

                // When sua_thue is 0, tax is rate times the taxable base. With thue_ck0 equal to 1
                // the base is the gross amount; otherwise the discount is taken off first.
                // Example: tongtien 1,000,000, tongck 100,000 and thue_suat 10 give 100,000 in the
                // first case and 90,000 in the second.
                if (sua_thue == 0)
                {
                    if (thue_ck0 == 1)
                    {
                        // Each currency rounds with its own precision setting, M_ROUND_NT for the
                        // foreign amount and M_ROUND for the base amount.
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round((tongtien_nt) * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round((tongtien) * thue_suat / 100, StartUpTrans.M_ROUND);
                    }
                    else
                    {
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round((tongtien_nt - tongck_nt) * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round((tongtien - tongck) * thue_suat / 100, StartUpTrans.M_ROUND);
                    }
                }
                else
                {
                    // With hand-edited tax on a base-currency voucher, the typed foreign total is
                    // rounded and copied unchanged into the base total, since both are in the same
                    // currency. For any other currency, neither header field is touched here.
                    if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                    {
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round(txtT_thue_nt.nValue, StartUpTrans.M_ROUND_NT);
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"];
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is passed to ErrorLog.CatchMessage and not rethrown, so fields
                // written before the failure keep their new values.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sets the visibility of the detail columns on two grids: GrdCt and the grouped grid
        /// grdctGopVt.GrdCt. A hidden column also gets CellMaxWidth 0, and a shown column gets its
        /// CellMaxWidth put back to its own Width.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            // fields belongs to the grouped grid; the GrdCt lines below act on the main grid.
            var fields = grdctGopVt.GrdCt.FieldLayouts[0].Fields;
            // For a base-currency voucher, the base-amount columns (gia2, tien2, ck) are hidden on
            // both grids and the exchange rate is locked.
            if (ma_nt == Sys.Option.M_MA_NT0)
            {

                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Hidden;//Chiết khấu VND
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;


                fields["gia2"].Visibility = Visibility.Hidden;
                fields["tien2"].Visibility = Visibility.Hidden;
                fields["ck"].Visibility = Visibility.Hidden;
                fields["gia2"].Settings.CellMaxWidth = 0;
                fields["tien2"].Settings.CellMaxWidth = 0;
                fields["ck"].Settings.CellMaxWidth = 0;
                txtTy_gia.IsReadOnly = true;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = Visibility.Hidden;
                // Width.Value.Value reads the column's declared width as a double, so these
                // columns must have a Width set in the layout.
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;

                if (StartUp.M_AR_CK != 0)
                {
                    fields["ck"].Visibility = Visibility.Visible;
                    fields["ck"].Settings.CellMaxWidth = fields["ck"].Width.Value.Value;
                }
                fields["gia2"].Visibility = Visibility.Visible;
                fields["tien2"].Visibility = Visibility.Visible;
                fields["gia2"].Settings.CellMaxWidth = fields["gia2"].Width.Value.Value;
                fields["tien2"].Settings.CellMaxWidth = fields["tien2"].Width.Value.Value;
                // The exchange rate can only be edited while the form is in edit mode.
                if (IsInEditMode.Value)
                {
                    txtTy_gia.IsReadOnly = false;
                }
                else
                {
                    txtTy_gia.IsReadOnly = true;
                }
            }

            // With M_AR_CK at 0, all discount columns are hidden and the tax-before-discount
            // checkbox is disabled. This overrides the ck column shown above for foreign currency.
            if (StartUp.M_AR_CK == 0)
            {
                ChkTinhThueTruocCK.IsEnabled = false;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Settings.CellMaxWidth = 0;
            }
            else
            {
                if (IsInEditMode.Value)
                {
                    ChkTinhThueTruocCK.IsEnabled = true;
                }
                else
                    ChkTinhThueTruocCK.IsEnabled = false;

                // The base-currency discount column ck is shown only for foreign-currency
                // vouchers, which matches the currency block above.
                if (ma_nt != StartupBase.M_MA_NT0)
                {
                    GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck"].Width.Value.Value;
                }

                GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tl_ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck_nt"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tk_ck"].Width.Value.Value;

            }

            // The km_ck and tk_km_i columns follow the M_KM_CK setting alone.
            if (StartUp.M_KM_CK == 0)
            {
                GrdCt.FieldLayouts[0].Fields["km_ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["km_ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["km_ck"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["km_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["km_ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tk_km_i"].Width.Value.Value;
            }

            // When M_MUTI_TAX_HDDT is "1", only the base-currency tax column thue depends on the
            // currency. In any other mode, all per-line tax columns are collapsed, so they take no
            // layout space.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                }
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["ma_thue_i"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_suati"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_nt"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tk_thue_i"].Visibility = Visibility.Collapsed;
            }

            // Repeats the tax-column rule for the grouped grid. That grid has no tk_thue_i column
            // to collapse.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == Sys.Option.M_MA_NT0)
                {
                    fields["thue"].Visibility = Visibility.Hidden;
                    fields["thue"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    fields["thue"].Visibility = Visibility.Visible;
                    fields["thue"].Settings.CellMaxWidth = fields["thue"].Width.Value.Value;
                }
            }
            else
            {
                fields["ma_thue_i"].Visibility = Visibility.Collapsed;
                fields["thue_suati"].Visibility = Visibility.Collapsed;
                fields["thue_nt"].Visibility = Visibility.Collapsed;
                fields["thue"].Visibility = Visibility.Collapsed;
            }
            // After the columns are set, the currency flag is refreshed. The current tax code, tax
            // rate and the manual-tax checkbox state are stored for later comparison. Then
            // bindings and captions are reapplied for the header's trimmed ma_nt.
            UpdateMa_nt0();
            Old_ma_thue = txtMa_thue.Text.ToString();
            Old_thue_suat = txtThue_suat.Text.ToString();
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            binding_ma_nt1(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            base.ChangeLanguage();
            ChangeLanguageFreeField();
        }

        /// <summary>
        /// Loads the captions for free fields m_gc_td4 to m_gc_td9 of the current voucher type from
        /// dmctct, and applies them to the six tbl labels.
        /// </summary>
        public void ChangeLanguageFreeField()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText =
                "SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 \r\n" +
                "                                        FROM dbo.dmctct \r\n" +
                "                                        WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', \r\n" +
                "                                                                            'm_gc_td7', 'm_gc_td8', 'm_gc_td9') \r\n" +
                "                                        ORDER BY ma_dm";
            // A null voucher code is passed as an empty string, so the parameter always has a
            // value.
            cmd.Parameters.AddWithValue("@ma_ct", StartupBase.Ma_ct ?? string.Empty);
            DataSet ds = Sql.ExcuteReader(cmd);
            // The labels are set through the dispatcher at Background priority, so the update runs
            // on the UI thread after the pending work there.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // The rows are read by position, and ORDER BY ma_dm makes row 0 to row 5 line up
                // with td4 to td9. IsVie picks the caption column and otherwise caption2 is used.
                if (ds != null)
                {
                    if (StartupBase.IsVie)
                    {
                        tblgc_td4.Text = ds.Tables[0].Rows[0]["caption"].ToString();
                        tblgc_td5.Text = ds.Tables[0].Rows[1]["caption"].ToString();
                        tblgc_td6.Text = ds.Tables[0].Rows[2]["caption"].ToString();
                        tblgc_td7.Text = ds.Tables[0].Rows[3]["caption"].ToString();
                        tblgc_td8.Text = ds.Tables[0].Rows[4]["caption"].ToString();
                        tblgc_td9.Text = ds.Tables[0].Rows[5]["caption"].ToString();
                    }
                    else
                    {
                        tblgc_td4.Text = ds.Tables[0].Rows[0]["caption2"].ToString();
                        tblgc_td5.Text = ds.Tables[0].Rows[1]["caption2"].ToString();
                        tblgc_td6.Text = ds.Tables[0].Rows[2]["caption2"].ToString();
                        tblgc_td7.Text = ds.Tables[0].Rows[3]["caption2"].ToString();
                        tblgc_td8.Text = ds.Tables[0].Rows[4]["caption2"].ToString();
                        tblgc_td9.Text = ds.Tables[0].Rows[5]["caption2"].ToString();
                    }
                }
            }));
        }

        /// <summary>
        /// Copies the header's ma_nt into the Voucher_Ma_nt0 control and sets its Value to whether
        /// that code equals the base currency, then mirrors both onto the grouped grid's control
        /// when it exists.
        /// </summary>
        internal void UpdateMa_nt0()
        {
            if (Voucher_Ma_nt0 == null) return;
            Voucher_Ma_nt0.Text = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0);
            if (grdctGopVt != null && grdctGopVt.Voucher_Ma_nt0 != null)
            {
                grdctGopVt.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                grdctGopVt.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
        }

        /// <summary>
        /// Spreads the header tax over the detail lines' thue_nt and thue, and stamps each line
        /// with the header tax account, tax code and tax rate. This only runs in single-tax mode
        /// and when there is at least one detail line.
        /// </summary>
        private void PhanBoThueInCT()
        {
            try
            {
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                    return;
                if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    return;
                decimal tongtien_nt = 0, tongtien = 0, thue = 0, thue_nt = 0, tongck_nt = 0, tongck = 0, thue_suat = 0;
                int thue_ck0 = 0, sua_thue = 0;
                // The stt_rec of the first line in the view scopes the promotion sums below.
                string stt_rec = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                int.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out sua_thue);
                int.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out thue_ck0);
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
                decimal gtgt, gtgt_nt, ck, ck_nt, km_ck, ty_gia;
                gtgt = gtgt_nt = ck = ck_nt = km_ck = ty_gia = 0;
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                int flag = 0;
                bool flag_index = false;

                // DataTable.Compute covers the whole table, not the view, filtered by stt_rec and
                // km_ck = 1. If no rows match, the result is DBNull, whose text does not parse, so
                // the total stays 0.
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tongck_nt);
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + stt_rec + "' and km_ck = 1").ToString(), out tongck);

                var rowSum = SumEx(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, new[] { "tien_nt2", "tien2" }, 2);
                tongtien_nt = (decimal)rowSum["tien_nt2"];
                tongtien = (decimal)rowSum["tien2"];
                // When tax is figured after discount, the header discount totals are taken off the
                // line total, which makes it the taxable base used below.
                if (thue_ck0 != 1)
                {
                    tongtien_nt = tongtien_nt - txtT_ck_nt.nValue;
                    tongtien = tongtien - txtT_ck.nValue;
                }

                for (int row = 0; row < SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; row++)
                {
                    DataRowView dr = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[row];
                    string ma_loai = dr["ma_loai"].ToString().Trim();
                    // Lines of type "90" have their quantity, price, discount and tax fields
                    // cleared, and they get no tax account or code.
                    if (ma_loai == "90")
                    {
                        dr["dvt"] = "";
                        dr["so_luong"] = 0;
                        dr["gia_nt2"] = 0;
                        dr["gia2"] = 0;
                        dr["tl_ck"] = 0;
                        dr["ck_nt"] = 0;
                        dr["ck"] = 0;
                        dr["thue_suati"] = 0;
                        dr["thue_nt"] =0;
                        dr["thue"] = 0;
                        dr["ma_thue_i"] = "";
                        dr["tk_thue_i"] = "";


                        continue;
                    }
                    decimal.TryParse(dr["tien_nt2"].ToString(), out gtgt_nt);
                    decimal.TryParse(dr["tien2"].ToString(), out gtgt);
                    decimal.TryParse(dr["ck_nt"].ToString(), out ck_nt);
                    decimal.TryParse(dr["ck"].ToString(), out ck);
                    decimal.TryParse(dr["km_ck"].ToString(), out km_ck);

                    // Only lines with km_ck 0 add to the running totals thue_nt and thue, and the
                    // first such line is kept in flag to take the rounding remainder.
                    if (km_ck == 0)
                    {
                        if (!flag_index)
                        {
                            flag = row;
                            flag_index = true;
                        }

                        if (gtgt_nt == 0) gtgt_nt = 0;
                        else
                        {
                            if (thue_ck0 != 1)
                            {
                                gtgt_nt = gtgt_nt - ck_nt;
                            }


                            // For computed tax, each line is taxed as net times rate over 100. For
                            // hand-edited tax, the typed total is shared in proportion to the net
                            // amounts. Example: nets of 600 and 400, with a total of 1000 and a
                            // typed tax of 95, give 57 and 38.
                            if (sua_thue == 0)
                            {
                                gtgt_nt = (tongtien_nt == 0) ? 0 : SysFunc.Round(gtgt_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                            }
                            else
                            {
                                gtgt_nt = SysFunc.Round((gtgt_nt) / tongtien_nt * txtT_thue_nt.nValue, StartUpTrans.M_ROUND_NT);
                            }
                        }

                        if (gtgt == 0) gtgt = 0;
                        else
                        {
                            if (thue_ck0 != 1)
                            {
                                gtgt = gtgt - ck;
                            }

                            if (sua_thue == 0)
                            {
                                gtgt = (tongtien == 0) ? 0 : SysFunc.Round(gtgt * thue_suat / 100, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                gtgt = SysFunc.Round((gtgt) / tongtien * txtT_thue.nValue, StartUpTrans.M_ROUND);
                            }
                        }

                        dr["thue_nt"] = gtgt_nt;
                        dr["thue"] = gtgt;

                        thue_nt = thue_nt + gtgt_nt;
                        thue = thue + gtgt;
                    }
                    else if (StartUp.M_THUE_KM_CK != 0)
                    {
                        if (gtgt_nt == 0) gtgt_nt = 0;
                        else
                        {
                            if (thue_ck0 != 1)
                                gtgt_nt = gtgt_nt - ck_nt;
                            gtgt_nt = (tongck_nt == 0) ? 0 : SysFunc.Round(gtgt_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                        }

                        if (gtgt == 0) gtgt = 0;
                        else
                        {
                            if (thue_ck0 != 1)
                                gtgt = gtgt - ck;
                            gtgt = (tongck == 0) ? 0 : SysFunc.Round(gtgt * thue_suat / 100, StartUpTrans.M_ROUND);
                        }
                        dr["thue_nt"] = gtgt_nt;
                        dr["thue"] = gtgt;
                    }
                    else
                    {
                        dr["thue_nt"] = 0;
                        dr["thue"] = 0;
                    }
                    // Every line other than type "90" takes the header tax account, tax code and
                    // rate, whichever branch it went through.
                    dr["tk_thue_i"] = txtTk_thue_no.Text;
                    dr["ma_thue_i"] = txtMa_thue.Text;
                    dr["thue_suati"] = txtThue_suat.nValue;
                }

                decimal t_thue_nt, t_thue;
                t_thue_nt = t_thue = 0;
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
                // The gap between the header total and the sum of the rounded taxes on the km_ck 0
                // lines goes onto line flag, so those lines add up to the header exactly. Example
                // with rounding to two decimals: three lines of 333.33 at 10% get 33.33 each, for
                // 99.99; the header has 100.00, so line flag gets 33.34. If no line has km_ck 0,
                // flag stays 0 and the first line takes the gap.
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[flag]["thue_nt"] = decimal.Parse(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[flag]["thue_nt"].ToString()) + (t_thue_nt - thue_nt);
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[flag]["thue"] = decimal.Parse(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[flag]["thue"].ToString()) + (t_thue - thue);
                // AcceptChanges commits the edits on both tables, so every row's RowState becomes
                // Unchanged after this point.
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Fills txtso_du_kh with the value ArFuncLib.GetSdkh13 returns for the header's ma_kh and
        /// ma_nx and the current voucher code.
        /// </summary>
        private void loaddataDu13()
        {
            txtso_du_kh.Value = ArapLib.ArFuncLib.GetSdkh13(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartupBase.Ma_ct);
        }

        /// <summary>
        /// A null obj parses the default's own text, so it returns defaultvalue.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int i = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out i);
            return i;
        }

    }
}
