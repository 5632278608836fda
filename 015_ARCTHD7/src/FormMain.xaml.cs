/*
 * Handles a few window events of the voucher form and fills per-rate tax totals into voucher rows
 * for electronic invoices. The UI handlers pick a tooltip by language, show details for the
 * entered tax code, move focus to the save button, enable two invoice fields only under one
 * provider setting, and resize the invoice number fields. The static methods CalTax, CalTax3 and
 * CalTax2 each call AddColumnTax first. Only when StartUp.M_MUTI_TAX_HDDT is "1" do they group
 * detail rows by stt_rec and sum tax, goods, discount and payable into buckets for 10, 5 and 8
 * percent, a zero-rate bucket and a bucket named free, in plain and _nt columns. CalTax and
 * CalTax3 write the totals to a separate header table found by stt_rec. CalTax2 takes its voucher
 * keys from StartUpTrans.DsTrans and writes the totals back onto every matching row of the one
 * table it is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmVoucherLib;
using SmWeb.Tracuu;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using System.Windows.Threading;
using System.Data;
using JalroTra;
using System.Linq;

namespace ARCTHD7
{
    public partial class FrmARCTHD7
    {
        /// <summary>
        /// Sets the tooltip text each time it is about to open, so a change of StartUpTrans.M_LAN
        /// is picked up on the next hover. The setting holds alternatives separated by ';'. The
        /// first part is used when M_LAN is "V" or when there is no second part; otherwise the
        /// second part is used. For "A;B" with M_LAN "E" the tooltip is "B"; for "A" alone it is
        /// "A" whatever the language.
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The sender is taken as a TextBlock, the element whose ToolTip is set below.
            var btn = sender as TextBlock;
            // The split has no limit, so any parts after the second are ignored.
            string[] toolmuti = StartUp.M_TOOLTIP_CHECK_MST.Split(new char[] { ';' });
            btn.ToolTip = StartUpTrans.M_LAN.Equals("V") || toolmuti.Length < 2 ? toolmuti[0] : toolmuti[1];
        }

        /// <summary>
        /// Shows details for the tax code typed in txtma_so_thue when the text block is clicked. A
        /// non-empty TaxInfo opens FrmMstInfo as a modal dialog at the mouse position; an empty one
        /// shows message 1835 instead.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The text is trimmed first, so a code made only of spaces counts as empty and the
            // click does nothing. The same trimmed value is passed to TaxInfo and shown in the
            // message.
            string maso = txtma_so_thue.Text.Trim();
            if (maso == "")
            {
                return;
            }
            // Whether anything was found is judged only by IsEmpty on the TaxInfo built from the
            // trimmed code.
            TaxInfo taxInfor = new TaxInfo(maso);

            if (!taxInfor.IsEmpty)
            {
                FrmMstInfo frmInfo = new FrmMstInfo(taxInfor, false);
                // The dialog is placed at SysFunc.GetMousePosition so it opens where the user
                // clicked; ShowDialog then blocks this handler until the dialog closes.
                frmInfo.SetLocation(SysFunc.GetMousePosition());
                frmInfo.ShowDialog();
            }
            else
            {
                // Message number 1835 is passed with a fallback text, and the entered code is
                // added inside square brackets so the user sees which value gave no result.
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + maso + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }



        /// <summary>
        /// When the invoice note box loses focus, focus moves to the toolbar's btnSave button. The
        /// move is queued with Dispatcher.BeginInvoke at Background priority, so it runs only after
        /// higher-priority dispatcher work, which includes the focus change now in progress. The
        /// button is looked up by name on each call, so it must be findable in Toolbar under
        /// "btnSave".
        /// </summary>
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { var bt = Toolbar.FindName("btnSave") as ToolBarButton; bt.Focus(); }));
        }

        /// <summary>
        /// The two e-invoice fields txtxuly and txtghi_chu_hddt stay enabled only when
        /// StartUp.NCC_DV_HDDT is exactly "4". Any other value, including an empty string, disables
        /// both. Equals is called on the setting itself, so it must not be null when the form
        /// loads.
        /// </summary>
        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            if (!StartUp.NCC_DV_HDDT.Equals("4"))
            {
                txtxuly.IsEnabled = false;
                txtghi_chu_hddt.IsEnabled = false;
            }
        }


        /// <summary>
        /// Keeps the three invoice fields sized to the window.
        /// </summary>
        private void FormMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When maximized, each field gets a fixed width of 140 and GrdLayout100 is aligned
            // left.
            if (this.WindowState == WindowState.Maximized)
            {
                this.txtNgayHd.Width = 140;
                this.txtKyHieuHd.Width = 140;
                this.txtSoHd.Width = 140;
                this.GrdLayout100.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                // Otherwise the width of txtDien_giai less 200 is split evenly, and the floor of 0
                // keeps a narrow box from giving a negative width. For example, an ActualWidth of
                // 800 gives 600, so each field is 200 wide; an ActualWidth of 150 gives 0 and all
                // three collapse.
                var rong_moi = txtDien_giai.ActualWidth;
                rong_moi = Math.Max(0, rong_moi - 200);// do rong cua cac trường HD
                txtNgayHd.Width = (rong_moi / 3);
                this.txtKyHieuHd.Width = (rong_moi / 3);
                this.txtSoHd.Width = (rong_moi / 3); ;
            }
        }

        /// <summary>
        /// Fills rate totals on header rows of tableph from the detail rows of tablect, matched by
        /// stt_rec. AddColumnTax runs before the setting check, so tableph gets that call even when
        /// no totals are written. The loop walks the details as one run per voucher. It sums into
        /// local buckets, and when stt_rec changes it writes the finished run to its header row and
        /// resets the sums. Unlike CalTax3 and CalTax2, discounts are not summed per bucket, only
        /// "KT" goes to the free bucket, and no ma_thue columns are written.
        /// </summary>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            AddColumnTax(tableph);
            // Returning here leaves tableph with only the effect of AddColumnTax and no totals.
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;

            // Values written later through cur_FindRow land in the rows of tableph that this view
            // wraps.
            DataView tableview = new DataView(tableph);
            DataView tableviewct = new DataView(tablect);

            // FindRows below needs the header view sorted on stt_rec, the key it searches by.
            // Sorting the details by stt_rec keeps each voucher's rows together, which the
            // change-of-key logic relies on. Without that sort, a voucher split into several runs
            // would be written more than once, and the later run would overwrite the earlier
            // totals. ma_thue_i as the second key decides which row is last within a voucher.
            tableview.Sort = "stt_rec";
            tableviewct.Sort = "stt_rec,ma_thue_i";

            // Running sums for the current voucher, one per rate bucket (10, 5, 8, zero and free)
            // for both the plain and the _nt column. t_ck holds only the current row's discount,
            // not a sum.
            decimal t_ck = 0,
                            t_ck_nt = 0,
                            t_thue10_nt = 0,
                            t_thue5_nt = 0,
                            t_thue8_nt = 0,
                            t_thue0_nt = 0,
                            t_thuefree_nt = 0,
                            t_thue10 = 0,
                            t_thue5 = 0,
                            t_thue8 = 0,
                            t_thue0 = 0,
                            t_thuefree = 0;

            decimal t_tien_hangfree = 0,
                        t_tien_hang0 = 0,
                        t_tien_hang5 = 0,
                        t_tien_hang8 = 0,
                        t_tien_hang10 = 0,
                        t_tien_hangfree_nt = 0,
                        t_tien_hang0_nt = 0,
                        t_tien_hang5_nt = 0,
                        t_tien_hang8_nt = 0,
                        t_tien_hang10_nt = 0;

            decimal t_thanh_toanfree = 0,
                        t_thanh_toan0 = 0,
                        t_thanh_toan5 = 0,
                        t_thanh_toan8 = 0,
                        t_thanh_toan10 = 0,
                        t_thanh_toanfree_nt = 0,
                        t_thanh_toan0_nt = 0,
                        t_thanh_toan5_nt = 0,
                        t_thanh_toan8_nt = 0,
                        t_thanh_toan10_nt = 0;



            // The start key "@" makes the first detail row enter the change-of-voucher branch and
            // look up its header, unless that row's stt_rec is literally "@". A null cur_FindRow
            // means there is nothing to flush yet.
            string curSTT_REC = "@";
            DataRowView cur_FindRow = null;

            foreach (DataRowView curr in tableviewct)
            {

                // The key is compared as text via ToString, so a DBNull stt_rec becomes an empty
                // string and all such rows form one run.
                string stt_rec = curr["stt_rec"].ToString();

                // On a new voucher the steps run in this order: flush the previous voucher's
                // totals into its header row, zero every bucket, remember the new key, then find
                // the header row for it.
                if (curSTT_REC != stt_rec)
                {
                    // This is null on the first row, or when the previous voucher had no header
                    // row; in that case its sums are dropped.
                    if (cur_FindRow != null)
                    {
                        cur_FindRow["t_thuefree"] = t_thuefree;
                        cur_FindRow["t_thue0"] = t_thue0;
                        cur_FindRow["t_thue5"] = t_thue5;
                        cur_FindRow["t_thue8"] = t_thue8;
                        cur_FindRow["t_thue10"] = t_thue10;
                        cur_FindRow["t_tien_hangfree"] = t_tien_hangfree;
                        cur_FindRow["t_tien_hang0"] = t_tien_hang0;
                        cur_FindRow["t_tien_hang5"] = t_tien_hang5;
                        cur_FindRow["t_tien_hang8"] = t_tien_hang8;
                        cur_FindRow["t_tien_hang10"] = t_tien_hang10;
                        cur_FindRow["t_thanh_toanfree"] = t_thanh_toanfree;
                        cur_FindRow["t_thanh_toan0"] = t_thanh_toan0;
                        cur_FindRow["t_thanh_toan5"] = t_thanh_toan5;
                        cur_FindRow["t_thanh_toan8"] = t_thanh_toan8;
                        cur_FindRow["t_thanh_toan10"] = t_thanh_toan10;
                        cur_FindRow["t_thuefree_nt"] = t_thuefree_nt;
                        cur_FindRow["t_thue0_nt"] = t_thue0_nt;
                        cur_FindRow["t_thue5_nt"] = t_thue5_nt;
                        cur_FindRow["t_thue8_nt"] = t_thue8_nt;
                        cur_FindRow["t_thue10_nt"] = t_thue10_nt;
                        cur_FindRow["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                        cur_FindRow["t_tien_hang0_nt"] = t_tien_hang0_nt;
                        cur_FindRow["t_tien_hang5_nt"] = t_tien_hang5_nt;
                        cur_FindRow["t_tien_hang8_nt"] = t_tien_hang8_nt;
                        cur_FindRow["t_tien_hang10_nt"] = t_tien_hang10_nt;
                        cur_FindRow["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                        cur_FindRow["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                        cur_FindRow["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                        cur_FindRow["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                        cur_FindRow["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
                    }

                    // Resetting after the flush keeps one voucher's amounts from leaking into the
                    // next. t_ck and t_ck_nt are not reset because each detail row overwrites
                    // them.
                    t_thue10_nt = 0;
                    t_thue5_nt = 0;
                    t_thue8_nt = 0;
                    t_thue0_nt = 0;
                    t_thuefree_nt = 0;
                    t_thue10 = 0;
                    t_thue5 = 0;
                    t_thue8 = 0;
                    t_thue0 = 0;
                    t_thuefree = 0;



                    t_tien_hangfree = 0;
                    t_tien_hang0 = 0;
                    t_tien_hang5 = 0;
                    t_tien_hang8 = 0;
                    t_tien_hang10 = 0;
                    t_tien_hangfree_nt = 0;
                    t_tien_hang0_nt = 0;
                    t_tien_hang5_nt = 0;
                    t_tien_hang8_nt = 0;
                    t_tien_hang10_nt = 0;

                    t_thanh_toanfree = 0;
                    t_thanh_toan0 = 0;
                    t_thanh_toan5 = 0;
                    t_thanh_toan8 = 0;
                    t_thanh_toan10 = 0;
                    t_thanh_toanfree_nt = 0;
                    t_thanh_toan0_nt = 0;
                    t_thanh_toan5_nt = 0;
                    t_thanh_toan8_nt = 0;
                    t_thanh_toan10_nt = 0;


                    // The key is set before the lookup so the voucher's remaining rows stay in
                    // this run even when the lookup below fails.
                    curSTT_REC = stt_rec;


                    // FindRows searches the stt_rec sort key of the header view. With no header,
                    // continue skips the current row. Because curSTT_REC is already updated, the
                    // voucher's later rows do not reenter this branch: they are summed but never
                    // written, since cur_FindRow is null.
                    DataRowView[] iFindRows = tableview.FindRows(stt_rec);
                    if (iFindRows.Length == 0)
                    {
                        cur_FindRow = null;
                        continue;
                    }
                    else
                    {
                        // When several headers share the key, only the first receives totals,
                        // either when the key next changes or after the loop.
                        cur_FindRow = iFindRows[0];
                    }
                }

                // Rows go to buckets by rate. A rate of exactly 10, 5 or 8 goes to its own bucket,
                // and every other value goes to the last branch. For example, a row with rate 10,
                // thue 100 and tien2 1000 adds 100 to t_thue10 and 1000 to t_tien_hang10; a row
                // with rate 6 lands in the zero bucket.
                decimal thueSuat = ParseDecimal(curr["thue_suati"], 0);

                if (thueSuat == 10)
                {
                    t_thue10 += ParseDecimal(curr["thue"], 0); ;
                    t_thue10_nt += ParseDecimal(curr["thue_nt"], 0); ;
                    t_tien_hang10 += ParseDecimal(curr["tien2"], 0);
                    t_tien_hang10_nt += ParseDecimal(curr["tien_nt2"], 0);
                }
                else if (thueSuat == 5)
                {
                    t_thue5 += ParseDecimal(curr["thue"], 0); ;
                    t_thue5_nt += ParseDecimal(curr["thue_nt"], 0); ;
                    t_tien_hang5 += ParseDecimal(curr["tien2"], 0);
                    t_tien_hang5_nt += ParseDecimal(curr["tien_nt2"], 0);
                }
                else if (thueSuat == 8)
                {
                    t_thue8 += ParseDecimal(curr["thue"], 0); ;
                    t_thue8_nt += ParseDecimal(curr["thue_nt"], 0); ;
                    t_tien_hang8 += ParseDecimal(curr["tien2"], 0);
                    t_tien_hang8_nt += ParseDecimal(curr["tien_nt2"], 0);
                }
                else // thue_suat = 0
                {
                    // Only the trimmed code "KT" selects the free bucket here; CalTax3 and CalTax2
                    // also accept "TH".
                    if (curr["ma_thue_i"].ToString().Trim() == "KT")
                    {
                        t_thuefree += ParseDecimal(curr["thue"], 0); ;
                        t_thuefree_nt += ParseDecimal(curr["thue_nt"], 0); ;
                        t_tien_hangfree += ParseDecimal(curr["tien2"], 0);
                        t_tien_hangfree_nt += ParseDecimal(curr["tien_nt2"], 0);
                    }
                    else
                    {
                        t_thue0 += ParseDecimal(curr["thue"], 0); ;
                        t_thue0_nt += ParseDecimal(curr["thue_nt"], 0); ;
                        t_tien_hang0 += ParseDecimal(curr["tien2"], 0);
                        t_tien_hang0_nt += ParseDecimal(curr["tien_nt2"], 0);
                    }
                }



                // ck and ck_nt are read from the current detail row, not added up, so the payable
                // totals use the discount of the voucher's last detail row in stt_rec,ma_thue_i
                // order, and that one figure is taken off every rate bucket whose goods plus tax
                // is not zero.
                t_ck = ParseDecimal(curr["ck"], 0);
                t_ck_nt = ParseDecimal(curr["ck_nt"], 0);

                // Each payable figure is recomputed from the running sums on every row, so only
                // the values after a voucher's last row reach the header. A bucket whose goods
                // plus tax is 0 stays 0 rather than going negative by the discount. Example: 10
                // percent goods 1000 and tax 100 with a last-row discount of 50 give
                // t_thanh_toan10 1050, while an unused 5 percent bucket stays 0.
                t_thanh_toanfree = t_tien_hangfree + t_thuefree != 0 ? t_tien_hangfree + t_thuefree - t_ck : 0;
                t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt != 0 ? t_tien_hangfree_nt + t_thuefree_nt - t_ck_nt : 0;

                t_thanh_toan0 = t_tien_hang0 + t_thue0 != 0 ? t_tien_hang0 + t_thue0 - t_ck : 0;
                t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt != 0 ? t_tien_hang0_nt + t_thue0_nt - t_ck_nt : 0;

                t_thanh_toan5 = t_tien_hang5 + t_thue5 != 0 ? t_tien_hang5 + t_thue5 - t_ck : 0;
                t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt != 0 ? t_tien_hang5_nt + t_thue5_nt - t_ck_nt : 0;

                t_thanh_toan8 = t_tien_hang8 + t_thue8 != 0 ? t_tien_hang8 + t_thue8 - t_ck : 0;
                t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt != 0 ? t_tien_hang8_nt + t_thue8_nt - t_ck_nt : 0;

                t_thanh_toan10 = t_tien_hang10 + t_thue10 != 0 ? t_tien_hang10 + t_thue10 - t_ck : 0;
                t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt != 0 ? t_tien_hang10_nt + t_thue10_nt - t_ck_nt : 0;


            }
            // The loop writes a voucher only when the next one starts, so the final voucher is
            // written here after the loop. If tablect has no rows, nothing is written.
            if (cur_FindRow != null)
            {
                cur_FindRow["t_thuefree"] = t_thuefree;
                cur_FindRow["t_thue0"] = t_thue0;
                cur_FindRow["t_thue5"] = t_thue5;
                cur_FindRow["t_thue8"] = t_thue8;
                cur_FindRow["t_thue10"] = t_thue10;
                cur_FindRow["t_tien_hangfree"] = t_tien_hangfree;
                cur_FindRow["t_tien_hang0"] = t_tien_hang0;
                cur_FindRow["t_tien_hang5"] = t_tien_hang5;
                cur_FindRow["t_tien_hang8"] = t_tien_hang8;
                cur_FindRow["t_tien_hang10"] = t_tien_hang10;
                cur_FindRow["t_thanh_toanfree"] = t_thanh_toanfree;
                cur_FindRow["t_thanh_toan0"] = t_thanh_toan0;
                cur_FindRow["t_thanh_toan5"] = t_thanh_toan5;
                cur_FindRow["t_thanh_toan8"] = t_thanh_toan8;
                cur_FindRow["t_thanh_toan10"] = t_thanh_toan10;
                cur_FindRow["t_thuefree_nt"] = t_thuefree_nt;
                cur_FindRow["t_thue0_nt"] = t_thue0_nt;
                cur_FindRow["t_thue5_nt"] = t_thue5_nt;
                cur_FindRow["t_thue8_nt"] = t_thue8_nt;
                cur_FindRow["t_thue10_nt"] = t_thue10_nt;
                cur_FindRow["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                cur_FindRow["t_tien_hang0_nt"] = t_tien_hang0_nt;
                cur_FindRow["t_tien_hang5_nt"] = t_tien_hang5_nt;
                cur_FindRow["t_tien_hang8_nt"] = t_tien_hang8_nt;
                cur_FindRow["t_tien_hang10_nt"] = t_tien_hang10_nt;
                cur_FindRow["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                cur_FindRow["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                cur_FindRow["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                cur_FindRow["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                cur_FindRow["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
            }

        }


        /// <summary>
        /// Runs the same one-run-per-voucher walk as CalTax, with changes to the sums. Detail rows
        /// whose ma_loai is "90" are left out. The discount is also summed per bucket, and the
        /// goods totals written to the header are net of that bucket's discount. Payable is still
        /// gross goods plus tax, less the current row's ck. Codes "KT" and "TH" both count as free,
        /// and each bucket that received a row gets a code in its ma_thue column.
        /// </summary>
        public static void CalTax3(DataTable tableph, DataTable tablect)
        {
            AddColumnTax(tableph);
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;

            DataView tableview = new DataView(tableph);
            DataView tableviewct = new DataView(tablect);

            tableview.Sort = "stt_rec";
            tableviewct.Sort = "stt_rec,ma_thue_i";

            decimal t_ck = 0,
                            t_ck_nt = 0,
                            t_thue10_nt = 0,
                            t_thue5_nt = 0,
                            t_thue8_nt = 0,
                            t_thue0_nt = 0,
                            t_thuefree_nt = 0,
                            t_thue10 = 0,
                            t_thue5 = 0,
                            t_thue8 = 0,
                            t_thue0 = 0,
                            t_thuefree = 0;

            // Per-bucket discount sums, used only to net the goods totals when a voucher is
            // written.
            decimal t_ckfree = 0,
                        t_ck0 = 0,
                        t_ck5 = 0,
                        t_ck8 = 0,
                        t_ck10 = 0,
                        t_ckfree_nt = 0,
                        t_ck0_nt = 0,
                        t_ck5_nt = 0,
                        t_ck8_nt = 0,
                        t_ck10_nt = 0;

            decimal t_tien_hangfree = 0,
                        t_tien_hang0 = 0,
                        t_tien_hang5 = 0,
                        t_tien_hang8 = 0,
                        t_tien_hang10 = 0,
                        t_tien_hangfree_nt = 0,
                        t_tien_hang0_nt = 0,
                        t_tien_hang5_nt = 0,
                        t_tien_hang8_nt = 0,
                        t_tien_hang10_nt = 0;

            decimal t_thanh_toanfree = 0,
                        t_thanh_toan0 = 0,
                        t_thanh_toan5 = 0,
                        t_thanh_toan8 = 0,
                        t_thanh_toan10 = 0,
                        t_thanh_toanfree_nt = 0,
                        t_thanh_toan0_nt = 0,
                        t_thanh_toan5_nt = 0,
                        t_thanh_toan8_nt = 0,
                        t_thanh_toan10_nt = 0;

            // Code strings for the buckets. They stay empty unless some row of the voucher falls
            // into that bucket, so an empty ma_thue column means that rate did not occur.
            string ma_thuefree = "",
                   ma_thue0 = "",
                   ma_thue5 = "",
                   ma_thue8 = "",
                   ma_thue10 = "";


            // As in CalTax, the "@" start key sends the first kept row into the change-of-voucher
            // branch.
            string curSTT_REC = "@";
            DataRowView cur_FindRow = null;

            foreach (DataRowView curr in tableviewct)
            {
                // The skip comes before the key check, so excluded rows neither add to any bucket
                // nor start a new voucher. A voucher whose rows all have ma_loai "90" never gets
                // its header row written.
                if (curr["ma_loai"].ToString().Trim().Equals("90"))
                {
                    continue;
                }
                // As in CalTax, the key is compared as text, so a DBNull stt_rec becomes an empty
                // string.
                var stt_rec = curr["stt_rec"].ToString();

                // Flush, reset and header lookup follow the same order as in CalTax; the discount
                // sums and ma_thue codes are included in both the flush and the reset.
                if (curSTT_REC != stt_rec)
                {
                    if (cur_FindRow != null)
                    {
                        cur_FindRow["t_thuefree"] = t_thuefree;
                        cur_FindRow["t_thue0"] = t_thue0;
                        cur_FindRow["t_thue5"] = t_thue5;
                        cur_FindRow["t_thue8"] = t_thue8;
                        cur_FindRow["t_thue10"] = t_thue10;
                        // Goods are written net of the bucket's summed discount. Example: two 10
                        // percent rows with tien2 600 and 400 and ck 30 and 20 give t_tien_hang10
                        // = 1000 - 50 = 950.
                        cur_FindRow["t_tien_hangfree"] = t_tien_hangfree - t_ckfree;
                        cur_FindRow["t_tien_hang0"] = t_tien_hang0 - t_ck0;
                        cur_FindRow["t_tien_hang5"] = t_tien_hang5 - t_ck5;
                        cur_FindRow["t_tien_hang8"] = t_tien_hang8 - t_ck8;
                        cur_FindRow["t_tien_hang10"] = t_tien_hang10 - t_ck10;
                        cur_FindRow["t_thanh_toanfree"] = t_thanh_toanfree;
                        cur_FindRow["t_thanh_toan0"] = t_thanh_toan0;
                        cur_FindRow["t_thanh_toan5"] = t_thanh_toan5;
                        cur_FindRow["t_thanh_toan8"] = t_thanh_toan8;
                        cur_FindRow["t_thanh_toan10"] = t_thanh_toan10;
                        cur_FindRow["t_thuefree_nt"] = t_thuefree_nt;
                        cur_FindRow["t_thue0_nt"] = t_thue0_nt;
                        cur_FindRow["t_thue5_nt"] = t_thue5_nt;
                        cur_FindRow["t_thue8_nt"] = t_thue8_nt;
                        cur_FindRow["t_thue10_nt"] = t_thue10_nt;
                        cur_FindRow["t_tien_hangfree_nt"] = t_tien_hangfree_nt - t_ckfree_nt;
                        cur_FindRow["t_tien_hang0_nt"] = t_tien_hang0_nt - t_ck0_nt;
                        cur_FindRow["t_tien_hang5_nt"] = t_tien_hang5_nt - t_ck5_nt;
                        cur_FindRow["t_tien_hang8_nt"] = t_tien_hang8_nt - t_ck8_nt;
                        cur_FindRow["t_tien_hang10_nt"] = t_tien_hang10_nt - t_ck10_nt;
                        cur_FindRow["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                        cur_FindRow["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                        cur_FindRow["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                        cur_FindRow["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                        cur_FindRow["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
                        cur_FindRow["ma_thuefree"] = ma_thuefree;
                        cur_FindRow["ma_thue0"] = ma_thue0;
                        cur_FindRow["ma_thue5"] = ma_thue5;
                        cur_FindRow["ma_thue8"] = ma_thue8;
                        cur_FindRow["ma_thue10"] = ma_thue10;
                    }

                    t_thue10_nt = 0;
                    t_thue5_nt = 0;
                    t_thue8_nt = 0;
                    t_thue0_nt = 0;
                    t_thuefree_nt = 0;
                    t_thue10 = 0;
                    t_thue5 = 0;
                    t_thue8 = 0;
                    t_thue0 = 0;
                    t_thuefree = 0;

                    t_ckfree = 0;
                    t_ck0 = 0;
                    t_ck5 = 0;
                    t_ck8 = 0;
                    t_ck10 = 0;
                    t_ckfree_nt = 0;
                    t_ck0_nt = 0;
                    t_ck5_nt = 0;
                    t_ck8_nt = 0;
                    t_ck10_nt = 0;

                    t_tien_hangfree = 0;
                    t_tien_hang0 = 0;
                    t_tien_hang5 = 0;
                    t_tien_hang8 = 0;
                    t_tien_hang10 = 0;
                    t_tien_hangfree_nt = 0;
                    t_tien_hang0_nt = 0;
                    t_tien_hang5_nt = 0;
                    t_tien_hang8_nt = 0;
                    t_tien_hang10_nt = 0;

                    t_thanh_toanfree = 0;
                    t_thanh_toan0 = 0;
                    t_thanh_toan5 = 0;
                    t_thanh_toan8 = 0;
                    t_thanh_toan10 = 0;
                    t_thanh_toanfree_nt = 0;
                    t_thanh_toan0_nt = 0;
                    t_thanh_toan5_nt = 0;
                    t_thanh_toan8_nt = 0;
                    t_thanh_toan10_nt = 0;

                    ma_thuefree = "";
                    ma_thue0 = "";
                    ma_thue5 = "";
                    ma_thue8 = "";
                    ma_thue10 = "";


                    // The key is updated before the lookup for the same reason as in CalTax: later
                    // rows of this voucher must not retrigger the branch.
                    curSTT_REC = stt_rec;


                    // The lookup uses the header view sorted by stt_rec. With no match the row is
                    // skipped, and the rest of that voucher is summed but not written, since
                    // cur_FindRow stays null until the next key.
                    DataRowView[] iFindRows = tableview.FindRows(stt_rec);
                    if (iFindRows.Length == 0)
                    {
                        cur_FindRow = null;
                        continue;
                    }
                    else
                    {
                        cur_FindRow = iFindRows[0];
                    }
                }

                // The rate and amounts are converted with JalroTra.Sys.Data.ToDec, while ck and
                // ck_nt below use ParseDecimal.
                var thueSuat = JalroTra.Sys.Data.ToDec(curr["thue_suati"]);

                if (thueSuat == 10)
                {
                    t_thue10 += JalroTra.Sys.Data.ToDec(curr["thue"]); ;
                    t_thue10_nt += JalroTra.Sys.Data.ToDec(curr["thue_nt"]); ;

                    t_ck10 += ParseDecimal(curr["ck"], 0); ;
                    t_ck10_nt += ParseDecimal(curr["ck_nt"], 0); ;

                    t_tien_hang10 += (JalroTra.Sys.Data.ToDec(curr["tien2"]));
                    t_tien_hang10_nt += (JalroTra.Sys.Data.ToDec(curr["tien_nt2"]));
                    // Codes are fixed per bucket: "10", "05", "08", "00" and "FR". The value
                    // depends only on which bucket was hit, not on the row's own ma_thue_i.
                    ma_thue10 = "10";
                }
                else if (thueSuat == 5)
                {
                    t_thue5 += JalroTra.Sys.Data.ToDec(curr["thue"]); ;
                    t_thue5_nt += JalroTra.Sys.Data.ToDec(curr["thue_nt"]); ;

                    t_ck5 += ParseDecimal(curr["ck"], 0); ;
                    t_ck5_nt += ParseDecimal(curr["ck_nt"], 0); ;

                    t_tien_hang5 += JalroTra.Sys.Data.ToDec(curr["tien2"]);
                    t_tien_hang5_nt += JalroTra.Sys.Data.ToDec(curr["tien_nt2"]);
                    ma_thue5 = "05";
                }
                else if (thueSuat == 8)
                {
                    t_thue8 += JalroTra.Sys.Data.ToDec(curr["thue"]); ;
                    t_thue8_nt += JalroTra.Sys.Data.ToDec(curr["thue_nt"]); ;

                    t_ck8 += ParseDecimal(curr["ck"], 0); ;
                    t_ck8_nt += ParseDecimal(curr["ck_nt"], 0); ;

                    t_tien_hang8 += JalroTra.Sys.Data.ToDec(curr["tien2"]);
                    t_tien_hang8_nt += JalroTra.Sys.Data.ToDec(curr["tien_nt2"]);
                    ma_thue8 = "08";
                }
                else // thue_suat = 0
                {
                    // Rows whose rate is not 10, 5 or 8 count as free when ma_thue_i trims to "KT"
                    // or "TH", and as zero rate otherwise.
                    if (curr["ma_thue_i"].ToString().Trim() == "KT" || curr["ma_thue_i"].ToString().Trim() == "TH")
                    {
                        t_thuefree += JalroTra.Sys.Data.ToDec(curr["thue"]);
                        t_thuefree_nt += JalroTra.Sys.Data.ToDec(curr["thue_nt"]);

                        t_ckfree += ParseDecimal(curr["ck"], 0); ;
                        t_ckfree_nt += ParseDecimal(curr["ck_nt"], 0); ;

                        t_tien_hangfree += (JalroTra.Sys.Data.ToDec(curr["tien2"]));
                        t_tien_hangfree_nt += (JalroTra.Sys.Data.ToDec(curr["tien_nt2"]));

                        ma_thuefree = "FR";
                    }
                    else
                    {
                        t_thue0 += JalroTra.Sys.Data.ToDec(curr["thue"]);
                        t_thue0_nt += JalroTra.Sys.Data.ToDec(curr["thue_nt"]);

                        t_ck0 += ParseDecimal(curr["ck"], 0); ;
                        t_ck0_nt += ParseDecimal(curr["ck_nt"], 0); ;

                        t_tien_hang0 += JalroTra.Sys.Data.ToDec(curr["tien2"]);
                        t_tien_hang0_nt += JalroTra.Sys.Data.ToDec(curr["tien_nt2"]);

                        ma_thue0 = "00";
                    }
                }


                // ck here is the current row's discount, not a sum. The payable figures therefore
                // subtract only the discount of the row read last, and the same figure is used in
                // every bucket.
                t_ck = JalroTra.Sys.Data.ToDec(curr["ck"]);
                t_ck_nt = JalroTra.Sys.Data.ToDec(curr["ck_nt"]);


                // Payable per bucket is gross goods plus tax, less the current row's ck, or 0 when
                // goods plus tax is 0. Continuing the earlier example, goods 1000 and tax 100 with
                // a last-read ck of 20 give t_thanh_toan10 1080, even though the goods written are
                // 950.
                t_thanh_toanfree = (t_tien_hangfree + t_thuefree);
                t_thanh_toanfree = t_thanh_toanfree != 0 ? t_thanh_toanfree = t_thanh_toanfree - t_ck : 0;
                t_thanh_toanfree_nt = (t_tien_hangfree_nt + t_thuefree_nt);
                t_thanh_toanfree_nt = t_thanh_toanfree_nt != 0 ? t_thanh_toanfree_nt = t_thanh_toanfree_nt - t_ck_nt : 0;

                t_thanh_toan0 = (t_tien_hang0 + t_thue0);
                t_thanh_toan0 = t_thanh_toan0 != 0 ? t_thanh_toan0 = t_thanh_toan0 - t_ck : 0;
                t_thanh_toan0_nt = (t_tien_hang0_nt + t_thue0_nt);
                t_thanh_toan0_nt = t_thanh_toan0_nt != 0 ? t_thanh_toan0_nt = t_thanh_toan0_nt - t_ck_nt : 0;

                t_thanh_toan5 = (t_tien_hang5 + t_thue5);
                t_thanh_toan5 = t_thanh_toan5 != 0 ? t_thanh_toan5 = t_thanh_toan5 - t_ck : 0;
                t_thanh_toan5_nt = (t_tien_hang5_nt + t_thue5_nt);
                t_thanh_toan5_nt = t_thanh_toan5_nt != 0 ? t_thanh_toan5_nt = t_thanh_toan5_nt - t_ck_nt : 0;

                t_thanh_toan8 = (t_tien_hang8 + t_thue8);
                t_thanh_toan8 = t_thanh_toan8 != 0 ? t_thanh_toan8 = t_thanh_toan8 - t_ck : 0;
                t_thanh_toan8_nt = (t_tien_hang8_nt + t_thue8_nt);
                t_thanh_toan8_nt = t_thanh_toan8_nt != 0 ? t_thanh_toan8_nt = t_thanh_toan8_nt - t_ck_nt : 0;

                t_thanh_toan10 = (t_tien_hang10 + t_thue10);
                t_thanh_toan10 = t_thanh_toan10 != 0 ? t_thanh_toan10 = t_thanh_toan10 - t_ck : 0;
                t_thanh_toan10_nt = (t_tien_hang10_nt + t_thue10_nt);
                t_thanh_toan10_nt = t_thanh_toan10_nt != 0 ? t_thanh_toan10_nt = t_thanh_toan10_nt - t_ck_nt : 0;

            }
            // The final voucher is flushed here after the loop, since a write otherwise happens
            // only on a change of key.
            if (cur_FindRow != null)
            {
                cur_FindRow["t_thuefree"] = t_thuefree;
                cur_FindRow["t_thue0"] = t_thue0;
                cur_FindRow["t_thue5"] = t_thue5;
                cur_FindRow["t_thue8"] = t_thue8;
                cur_FindRow["t_thue10"] = t_thue10;
                cur_FindRow["t_tien_hangfree"] = t_tien_hangfree - t_ckfree;
                cur_FindRow["t_tien_hang0"] = t_tien_hang0 - t_ck0;
                cur_FindRow["t_tien_hang5"] = t_tien_hang5 - t_ck5;
                cur_FindRow["t_tien_hang8"] = t_tien_hang8 - t_ck8;
                cur_FindRow["t_tien_hang10"] = t_tien_hang10 - t_ck10;
                cur_FindRow["t_thanh_toanfree"] = t_thanh_toanfree;
                cur_FindRow["t_thanh_toan0"] = t_thanh_toan0;
                cur_FindRow["t_thanh_toan5"] = t_thanh_toan5;
                cur_FindRow["t_thanh_toan8"] = t_thanh_toan8;
                cur_FindRow["t_thanh_toan10"] = t_thanh_toan10;
                cur_FindRow["t_thuefree_nt"] = t_thuefree_nt;
                cur_FindRow["t_thue0_nt"] = t_thue0_nt;
                cur_FindRow["t_thue5_nt"] = t_thue5_nt;
                cur_FindRow["t_thue8_nt"] = t_thue8_nt;
                cur_FindRow["t_thue10_nt"] = t_thue10_nt;
                cur_FindRow["t_tien_hangfree_nt"] = t_tien_hangfree_nt - t_ckfree_nt;
                cur_FindRow["t_tien_hang0_nt"] = t_tien_hang0_nt - t_ck0_nt;
                cur_FindRow["t_tien_hang5_nt"] = t_tien_hang5_nt - t_ck5_nt;
                cur_FindRow["t_tien_hang8_nt"] = t_tien_hang8_nt - t_ck8_nt;
                cur_FindRow["t_tien_hang10_nt"] = t_tien_hang10_nt - t_ck10_nt;
                cur_FindRow["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                cur_FindRow["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                cur_FindRow["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                cur_FindRow["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                cur_FindRow["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
                cur_FindRow["ma_thuefree"] = ma_thuefree;
                cur_FindRow["ma_thue0"] = ma_thue0;
                cur_FindRow["ma_thue5"] = ma_thue5;
                cur_FindRow["ma_thue8"] = ma_thue8;
                cur_FindRow["ma_thue10"] = ma_thue10;
            }
        }


        /// <summary>
        /// Works on one table. For each voucher key in StartUpTrans.DsTrans.Tables[0], it sums the
        /// rows of dt with that stt_rec and writes the totals onto every one of those rows, so each
        /// row of a voucher carries the whole voucher's totals. No sort is applied: rows are read
        /// in dt's own order, which decides whose ck the payable figures use. The bucket rules
        /// match CalTax3, except that ma_loai "90" rows are not skipped.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);

           if (StartUp.M_MUTI_TAX_HDDT != "1") return;
            // Keys come from the first table of StartUpTrans.DsTrans, not from dt, so rows of dt
            // whose stt_rec is not listed there are not touched here. Keys that are null or empty
            // are skipped. A key listed twice is summed and written twice with the same result.
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[0].Rows)
            {
                string stt_rec = dr["stt_rec"].ToString();

                if (!string.IsNullOrEmpty(stt_rec))
                {

                    // Field<string> reads stt_rec as a string, so that column in dt must be of
                    // string type. The query is lazy and runs again in each of the two loops
                    // below; both see the same rows because neither loop changes stt_rec.
                    var data = dt.AsEnumerable().Where(dr1 => dr1.Field<string>("stt_rec") == stt_rec);

                    // The sums are declared inside the key loop, so every voucher starts from zero
                    // without an explicit reset.
                    decimal t_ck_nt = 0,
                        t_ck = 0,
                        t_thue0_nt = 0,
                        t_thue0 = 0,
                        t_thue5_nt = 0,
                        t_thue5 = 0,
                        t_thue8_nt = 0,
                        t_thue8 = 0,
                        t_thue10_nt = 0,
                        t_thue10 = 0;


                    decimal t_thuefree_nt = 0,
                    t_thuefree = 0,
                     t_tien_hang0_nt = 0,
                        t_tien_hang5_nt = 0,
                        t_tien_hang8_nt = 0,
                        t_tien_hang10_nt = 0,
                        t_tien_hangfree_nt = 0,
                        t_tien_hang0 = 0,
                        t_tien_hang5 = 0,
                        t_tien_hang8 = 0,
                        t_tien_hang10 = 0,
                        t_tien_hangfree = 0;


                    decimal t_ckfree_nt = 0,
                        t_ckfree = 0,
                        t_ck0_nt = 0,
                        t_ck0 = 0,
                        t_ck5_nt = 0,
                        t_ck5 = 0,
                        t_ck8_nt = 0,
                        t_ck8 = 0,
                        t_ck10_nt = 0,
                        t_ck10 = 0;


                    decimal t_thanh_toanfree_nt = 0,
                        t_thanh_toanfree = 0,
                        t_thanh_toan0_nt = 0,
                        t_thanh_toan0 = 0,
                        t_thanh_toan5_nt = 0,
                        t_thanh_toan5 = 0,
                        t_thanh_toan8_nt = 0,
                        t_thanh_toan8 = 0,
                        t_thanh_toan10_nt = 0,
                        t_thanh_toan10 = 0;


                    string ma_thuefree = "", ma_thue0 = "", ma_thue5 = "", ma_thue8 = "", ma_thue10 = "";


                    // First pass: accumulate this voucher's sums over its rows in dt's table
                    // order.
                    foreach (DataRow d in data)
                    {
                        var drow = d;

                        // Rates of exactly 10, 5 or 8 get their own bucket; any other rate goes to
                        // free for "KT" or "TH" and to zero for the rest.
                        decimal thueSuat = ParseDecimal(drow["thue_suati"], 0);

                        if (thueSuat == 10)
                        {
                            t_thue10 += ParseDecimal(drow["thue"], 0); ;
                            t_thue10_nt += ParseDecimal(drow["thue_nt"], 0); ;

                            t_ck10 += ParseDecimal(drow["ck"], 0);
                            t_ck10_nt += ParseDecimal(drow["ck_nt"], 0);

                            t_tien_hang10 += ParseDecimal(drow["tien2"], 0);
                            t_tien_hang10_nt += ParseDecimal(drow["tien_nt2"], 0);

                            ma_thue10 = "10";

                        }
                        else if (thueSuat == 5)
                        {
                            t_thue5 += ParseDecimal(drow["thue"], 0); ;
                            t_thue5_nt += ParseDecimal(drow["thue_nt"], 0); ;

                            t_ck5 += ParseDecimal(drow["ck"], 0);
                            t_ck5_nt += ParseDecimal(drow["ck_nt"], 0);

                            t_tien_hang5 += ParseDecimal(drow["tien2"], 0);
                            t_tien_hang5_nt += ParseDecimal(drow["tien_nt2"], 0);

                            ma_thue5 = "05";
                        }
                        else if (thueSuat == 8)
                        {
                            // The 8 percent bucket converts its amounts with
                            // JalroTra.Sys.Data.ToDec, while the other buckets use ParseDecimal.
                            t_thue8 += JalroTra.Sys.Data.ToDec(drow["thue"]);
                            t_thue8_nt += JalroTra.Sys.Data.ToDec(drow["thue_nt"]);

                            t_ck8 += ParseDecimal(drow["ck"], 0);
                            t_ck8_nt += ParseDecimal(drow["ck_nt"], 0);

                            t_tien_hang8 += JalroTra.Sys.Data.ToDec(drow["tien2"]);
                            t_tien_hang8_nt += JalroTra.Sys.Data.ToDec(drow["tien_nt2"]);

                            ma_thue8 = "08";
                        }
                        else // thue_suat = 0
                        {
                            if (drow["ma_thue_i"].ToString().Trim() == "KT" || drow["ma_thue_i"].ToString().Trim() == "TH")
                            {
                                t_thuefree += ParseDecimal(drow["thue"], 0); ;
                                t_thuefree_nt += ParseDecimal(drow["thue_nt"], 0); ;

                                t_ckfree += ParseDecimal(drow["ck"], 0);
                                t_ckfree_nt += ParseDecimal(drow["ck_nt"], 0);

                                t_tien_hangfree += ParseDecimal(drow["tien2"], 0);
                                t_tien_hangfree_nt += ParseDecimal(drow["tien_nt2"], 0);

                                ma_thuefree = "FR";
                            }
                            else
                            {
                                t_thue0 += ParseDecimal(drow["thue"], 0); ;
                                t_thue0_nt += ParseDecimal(drow["thue_nt"], 0); ;

                                t_ck0 += ParseDecimal(drow["ck"], 0);
                                t_ck0_nt += ParseDecimal(drow["ck_nt"], 0);

                                t_tien_hang0 += ParseDecimal(drow["tien2"], 0);
                                t_tien_hang0_nt += ParseDecimal(drow["tien_nt2"], 0);

                                ma_thue0 = "00";
                            }
                        }


                        // As in the other methods, t_ck is only the current row's discount. After
                        // the loop it is the discount of the last matching row in dt's order, and
                        // that one figure is taken off every non-zero bucket's payable.
                        t_ck = ParseDecimal(drow["ck"], 0);
                        t_ck_nt = ParseDecimal(drow["ck_nt"], 0);

                        // Example: a voucher with a 5 percent row (tien2 200, thue 10, ck 0)
                        // followed by a 10 percent row (tien2 1000, thue 100, ck 40) ends with
                        // t_thanh_toan5 = 210 - 40 = 170 and t_thanh_toan10 = 1100 - 40 = 1060.
                        // The goods are written as 200 and 960.
                        t_thanh_toanfree = t_tien_hangfree + t_thuefree;
                        t_thanh_toanfree = t_thanh_toanfree != 0 ? t_thanh_toanfree - t_ck : 0;
                        t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt;
                        t_thanh_toanfree_nt = t_thanh_toanfree_nt != 0 ? t_thanh_toanfree_nt - t_ck_nt : 0;

                        t_thanh_toan0 = t_tien_hang0 + t_thue0;
                        t_thanh_toan0 = t_thanh_toan0 != 0 ? t_thanh_toan0 - t_ck : 0;
                        t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt;
                        t_thanh_toan0_nt = t_thanh_toan0_nt != 0 ? t_thanh_toan0_nt - t_ck_nt : 0;

                        t_thanh_toan5 = t_tien_hang5 + t_thue5;
                        t_thanh_toan5 = t_thanh_toan5 != 0 ? t_thanh_toan5 - t_ck : 0;
                        t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt;
                        t_thanh_toan5_nt = t_thanh_toan5_nt != 0 ? t_thanh_toan5_nt - t_ck_nt : 0;

                        t_thanh_toan8 = t_tien_hang8 + t_thue8;
                        t_thanh_toan8 = t_thanh_toan8 != 0 ? t_thanh_toan8 - t_ck : 0;
                        t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt;
                        t_thanh_toan8_nt = t_thanh_toan8_nt != 0 ? t_thanh_toan8_nt - t_ck_nt : 0;

                        t_thanh_toan10 = t_tien_hang10 + t_thue10;
                        t_thanh_toan10 = t_thanh_toan10 != 0 ? t_thanh_toan10 - t_ck : 0;
                        t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt;
                        t_thanh_toan10_nt = t_thanh_toan10_nt != 0 ? t_thanh_toan10_nt - t_ck_nt : 0;

                    }


                    // Second pass: write the same totals onto every row of the voucher. Goods are
                    // net of each bucket's summed discount, payable is as computed above, and
                    // unused buckets get empty ma_thue codes.
                    foreach (DataRow d in data)
                    {
                        var drow = d;

                        if (drow != null)
                        {
                            drow["t_thuefree"] = t_thuefree;
                            drow["t_thue0"] = t_thue0;
                            drow["t_thue5"] = t_thue5;
                            drow["t_thue8"] = t_thue8;
                            drow["t_thue10"] = t_thue10;
                            drow["t_tien_hangfree"] = (t_tien_hangfree - t_ckfree);
                            drow["t_tien_hang0"] = (t_tien_hang0 - t_ck0);
                            drow["t_tien_hang5"] = (t_tien_hang5 - t_ck5);
                            drow["t_tien_hang8"] = (t_tien_hang8 - t_ck8);
                            drow["t_tien_hang10"] = (t_tien_hang10 - t_ck10);
                            drow["t_thanh_toanfree"] = t_thanh_toanfree;
                            drow["t_thanh_toan0"] = t_thanh_toan0;
                            drow["t_thanh_toan5"] = t_thanh_toan5;
                            drow["t_thanh_toan8"] = t_thanh_toan8;
                            drow["t_thanh_toan10"] = t_thanh_toan10;
                            drow["t_thuefree_nt"] = t_thuefree_nt;
                            drow["t_thue0_nt"] = t_thue0_nt;
                            drow["t_thue5_nt"] = t_thue5_nt;
                            drow["t_thue8_nt"] = t_thue8_nt;
                            drow["t_thue10_nt"] = t_thue10_nt;
                            drow["t_tien_hangfree_nt"] = (t_tien_hangfree_nt - t_ckfree_nt);
                            drow["t_tien_hang0_nt"] = (t_tien_hang0_nt - t_ck0_nt);
                            drow["t_tien_hang5_nt"] = (t_tien_hang5_nt - t_ck5_nt);
                            drow["t_tien_hang8_nt"] = (t_tien_hang8_nt - t_ck8_nt);
                            drow["t_tien_hang10_nt"] = (t_tien_hang10_nt - t_ck10_nt);
                            drow["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                            drow["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                            drow["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                            drow["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                            drow["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
                            drow["ma_thuefree"] = ma_thuefree;
                            drow["ma_thue0"] = ma_thue0;
                            drow["ma_thue5"] = ma_thue5;
                            drow["ma_thue8"] = ma_thue8;
                            drow["ma_thue10"] = ma_thue10;

                        }


                    }

                }

            }
            // AcceptChanges marks every row of dt as unchanged, so the written totals become
            // current values with no pending edits for a later update or GetChanges call.
            dt.AcceptChanges();
        }
    }
}
