/*
 * Builds invoice totals, looks up tax codes, imports invoices into the voucher being added, and
 * manages currency, exchange rate and e-invoice state for the voucher form. The static CalTax
 * groups detail rows by voucher key and writes totals for each tax rate (10, 8, 5, 0 and a
 * tax-free bucket) onto the matching header rows, for later XML export. The instance handlers read
 * and write the first row of StartUpTrans.DsTrans tables 0 (header) and 1 (details), and some of
 * them also query or update the database directly. LoadImportFromXML depends on btnChonInv_Click
 * having first started a new voucher in Add mode. LoadButtonPhatHanh decides, from release status
 * and tax-invoice state, whether the delete-voucher button for a cancelled invoice is enabled.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using Sm;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Helpers;
using System.Windows.Markup;
using SmVoucherLib;
using TordaZo;
using LordeVik;
using System.Windows.Threading;
using LorlaNor;
using SmWeb.Tracuu;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using SmWeb;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans 
    {
        /// <summary>
        /// Fills the per-rate total columns on every header row from its detail rows. Columns are
        /// always added, but totals are only calculated when option M_MUTI_TAX_HDDT is "1". The
        /// loop is a control break: totals build up while stt_rec stays the same and are written to
        /// the header row when stt_rec changes, with one more write after the loop for the last
        /// voucher.
        /// </summary>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            // Runs before the option check, so the header table always has the 35 columns even
            // when the totals are not calculated; rows then keep the columns' empty default.
            AddColumnTax(tableph);
            // co cau hinh tinh theo kiểu mới mới tinh ở đây
            if (!StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1"))
            {
                return;
            }
            DataView dvph = new DataView(tableph);
            DataView dvct = new DataView(tablect);
            // FindRows below searches on the sort key, so the header view must be sorted by
            // stt_rec.
            dvph.Sort = "stt_rec";
            // Sorting the details by stt_rec keeps all rows of one voucher together; the
            // flush-on-change logic depends on this, and would write partial totals several times
            // if the rows were interleaved.
            dvct.Sort = "stt_rec,ma_thue_i";
            decimal tFRee = 0, t0 = 0, t5 = 0, t8 = 0, t10 = 0;
            decimal tFRee_tt = 0, t0_tt = 0, t5_tt = 0, t8_tt = 0, t10_tt = 0;
            decimal tFRee_hb = 0, t0_hb = 0, t5_hb = 0, t8_hb = 0, t10_hb = 0;
            decimal tFRee_nt = 0, t0_nt = 0, t5_nt = 0, t8_nt = 0, t10_nt = 0;
            decimal tFRee_hb_nt = 0, t0_hb_nt = 0, t5_hb_nt = 0, t8_hb_nt = 0, t10_hb_nt = 0;
            decimal tFRee_tt_nt = 0, t0_tt_nt = 0, t5_tt_nt = 0, t8_tt_nt = 0, t10_tt_nt = 0;
            // Discount sums for each bucket; they are never written out themselves, only
            // subtracted when each payment total is derived.
            decimal tFRee_ck = 0, t0_ck = 0, t5_ck = 0, t8_ck = 0, t10_ck = 0;
            decimal tFRee_ck_nt = 0, t0_ck_nt = 0, t5_ck_nt = 0, t8_ck_nt = 0, t10_ck_nt = 0;
            string maThue10 = "", maThue8 = "", maThue5 = "", maThue0 = "", maThueFree = "";
            // Starts as "@" so the first counted detail row, whose stt_rec differs, enters the
            // new-voucher branch while rowPH is still null and nothing is flushed.
            string maCT = "@";
            DataRowView rowPH = null;
            foreach (DataRowView rowCT in dvct)// lưu ý bảng chu tiết phải được order by stt_rec trước
            {
                // bỏ qua thuế ở loại 90 (dấu cộng trừ)
                if (rowCT["ma_loai"].ToString().Trim().Equals("90"))
                {
                    // Type-90 rows are skipped before the voucher-change test, so a voucher whose
                    // rows are all type 90 never becomes current and its header row is left
                    // untouched.
                    continue;
                }
                // nếu thay đổi mã chứng từ => có nghĩa là sang chứng từ khác => thì update giá trị thuế cho mã chứng từ đang có
                if (!maCT.Equals(rowCT["stt_rec"].ToString()))
                {
                    // rowPH is null on the first voucher and after a voucher that had no header
                    // row; in both cases there is nothing to write.
                    if (rowPH != null)
                    {
                        rowPH["t_thuefree"] = tFRee;
                        rowPH["t_thue0"] = t0;
                        rowPH["t_thue5"] = t5;
                        rowPH["t_thue8"] = t8;
                        rowPH["t_thue10"] = t10;

                        rowPH["t_tien_hangfree"] = tFRee_hb;
                        rowPH["t_tien_hang0"] = t0_hb;
                        rowPH["t_tien_hang5"] = t5_hb;
                        rowPH["t_tien_hang8"] = t8_hb;
                        rowPH["t_tien_hang10"] = t10_hb;

                        rowPH["t_thanh_toanfree"] = tFRee_tt;
                        rowPH["t_thanh_toan0"] = t0_tt;
                        rowPH["t_thanh_toan5"] = t5_tt;
                        rowPH["t_thanh_toan8"] = t8_tt;
                        rowPH["t_thanh_toan10"] = t10_tt;

                        rowPH["t_thuefree_nt"] = tFRee_nt;
                        rowPH["t_thue0_nt"] = t0_nt;
                        rowPH["t_thue5_nt"] = t5_nt;
                        rowPH["t_thue8_nt"] = t8_nt;
                        rowPH["t_thue10_nt"] = t10_nt;

                        rowPH["t_tien_hangfree_nt"] = tFRee_hb_nt;
                        rowPH["t_tien_hang0_nt"] = t0_hb_nt;
                        rowPH["t_tien_hang5_nt"] = t5_hb_nt;
                        rowPH["t_tien_hang8_nt"] = t8_hb_nt;
                        rowPH["t_tien_hang10_nt"] = t10_hb_nt;

                        rowPH["t_thanh_toanfree_nt"] = tFRee_tt_nt;
                        rowPH["t_thanh_toan0_nt"] = t0_tt_nt;
                        rowPH["t_thanh_toan5_nt"] = t5_tt_nt;
                        rowPH["t_thanh_toan8_nt"] = t8_tt_nt;
                        rowPH["t_thanh_toan10_nt"] = t10_tt_nt;

                        rowPH["ma_thuefree"] = maThueFree;
                        rowPH["ma_thue0"] = maThue0;
                        rowPH["ma_thue5"] = maThue5;
                        rowPH["ma_thue8"] = maThue8;
                        rowPH["ma_thue10"] = maThue10;
                    }
                    //clear lại cho chứng từ mới
                    tFRee = t0 = t5 = t8 = t10 = 0;
                    tFRee_hb = t0_hb = t5_hb = t8_hb = t10_hb = 0;
                    tFRee_tt = t0_tt = t5_tt = t8_tt = t10_tt = 0;
                    tFRee_nt = t0_nt = t5_nt = t8_nt = t10_nt = 0;
                    tFRee_hb_nt = t0_hb_nt = t5_hb_nt = t8_hb_nt = t10_hb_nt = 0;
                    tFRee_tt_nt = t0_tt_nt = t5_tt_nt = t8_tt_nt = t10_tt_nt = 0;
                    tFRee_ck = t0_ck = t5_ck = t8_ck = t10_ck = 0;
                    tFRee_ck_nt = t0_ck_nt = t5_ck_nt = t8_ck_nt = t10_ck_nt = 0;
                    maThueFree = maThue0 = maThue5 = maThue8 = maThue10 = "";
                    //tìm lại Row ở đơn hàng
                    maCT = rowCT["stt_rec"].ToString();
                    // Only the first detail row of a voucher with no header row is skipped by the
                    // continue. Its later rows still add to the totals, but those totals are never
                    // written because rowPH stays null, and they are reset at the next change.
                    DataRowView[] rows = dvph.FindRows(maCT);
                    if (rows.Length == 0)
                    {
                        rowPH = null;
                        continue;
                    }
                    else
                    {
                        // If several header rows share the stt_rec, only the first receives
                        // totals.
                        rowPH = rows[0];
                    }
                }
                //lấy loại thuế %
                decimal thue_suati = ParseDecimal(rowCT["thue_suati"], 0);
                decimal ck = ParseDecimal(rowCT["ck"],0);
                decimal ck_nt = ParseDecimal(rowCT["ck_nt"],0);
                // thue 10%
                if (thue_suati == 10)
                {
                    // In each bucket the tax (thue), goods amount (tien2) and discount (ck) are
                    // summed, each in base currency and in foreign currency (_nt).
                    t10 += ParseDecimal(rowCT["thue"],0);
                    t10_nt += ParseDecimal(rowCT["thue_nt"],0);

                    t10_hb += ParseDecimal(rowCT["tien2"],0);
                    t10_hb_nt += ParseDecimal(rowCT["tien_nt2"],0);
                    // The code strings are set only when a bucket receives at least one row, so an
                    // unused bucket keeps "" on the header row.
                    maThue10 = "10";
                    t10_ck += ck;
                    t10_ck_nt += ck_nt;
                }
                /// thue 5%
                else if (thue_suati == 5)
                {
                    t5 += ParseDecimal(rowCT["thue"],0);
                    t5_nt += ParseDecimal(rowCT["thue_nt"],0);

                    t5_hb += ParseDecimal(rowCT["tien2"],0);
                    t5_hb_nt += ParseDecimal(rowCT["tien_nt2"],0);
                    maThue5 = "05";
                    t5_ck += ck;
                    t5_ck_nt += ck_nt;
                }
                /// thue 8%
                else if (thue_suati == 8)
                {
                    t8 += ParseDecimal(rowCT["thue"],0);
                    t8_nt += ParseDecimal(rowCT["thue_nt"],0);

                    t8_hb += ParseDecimal(rowCT["tien2"],0);
                    t8_hb_nt += ParseDecimal(rowCT["tien_nt2"],0);
                    maThue8 = "08";
                    t8_ck += ck;
                    t8_ck_nt += ck_nt;
                }
                //KCT (hàng hóa kê khai, tính thuế và không chiu thuế gtgt)
                // HKCT (Hàng hóa chịu thuế GTGT)
                else if (rowCT["ma_thue_i"].ToString().Trim() == "KT" || rowCT["ma_thue_i"].ToString().Trim() == "TH")
                {
                    // Only rates other than 10, 5 and 8 reach this point. Code KT or TH then
                    // selects the tax-free bucket whatever the rate value is.
                    tFRee += ParseDecimal(rowCT["thue"],0);
                    tFRee_nt += ParseDecimal(rowCT["thue_nt"],0);

                    tFRee_hb += ParseDecimal(rowCT["tien2"],0);
                    tFRee_hb_nt += ParseDecimal(rowCT["tien_nt2"],0);
                    maThueFree = "FR";
                    tFRee_ck += ck;
                    tFRee_ck_nt += ck_nt;
                }
                else
                {
                    // Every other row ends up in the 0% bucket, including any rate not listed
                    // above, such as 7.
                    t0 += ParseDecimal(rowCT["thue"],0);
                    t0_nt += ParseDecimal(rowCT["thue_nt"],0);

                    t0_hb += ParseDecimal(rowCT["tien2"],0);
                    t0_hb_nt += ParseDecimal(rowCT["tien_nt2"],0);
                    maThue0 = "00";
                    t0_ck += ck;
                    t0_ck_nt += ck_nt;
                }

                // Payment totals are recomputed for all buckets after every row, so they always
                // match the current sums. Example: tien2 1000, thue 100 and ck 50 at 10% give
                // t10_tt = 1000 + 100 - 50 = 1050.
                tFRee_tt = tFRee_hb + tFRee - tFRee_ck;
                tFRee_tt_nt = tFRee_hb_nt + tFRee_nt - tFRee_ck_nt;

                t0_tt = t0_hb + t0 - t0_ck;
                t0_tt_nt = t0_hb_nt + t0_nt - t0_ck_nt;

                t5_tt = t5_hb + t5 - t5_ck;
                t5_tt_nt = t5_hb_nt + t5_nt - t5_ck_nt;

                t8_tt = t8_hb + t8 - t8_ck;
                t8_tt_nt = t8_hb_nt + t8_nt - t8_ck_nt;

                t10_tt = t10_hb + t10 - t10_ck;
                t10_tt_nt = t10_hb_nt + t10_nt - t10_ck_nt;
            }
            // update lần cuối cho row cuối cùng => row cuối cùng nằm ngoài vòng forech=> phải xử lý lần cuối(tuơng tự đoạn code bên trên)
            if (rowPH != null)
            {
                // Writes the last voucher's totals, since no change of stt_rec follows it inside
                // the loop.
                rowPH["t_thuefree"] = tFRee;
                rowPH["t_thue0"] = t0;
                rowPH["t_thue5"] = t5;
                rowPH["t_thue8"] = t8;
                rowPH["t_thue10"] = t10;

                rowPH["t_tien_hangfree"] = tFRee_hb;
                rowPH["t_tien_hang0"] = t0_hb;
                rowPH["t_tien_hang5"] = t5_hb;
                rowPH["t_tien_hang8"] = t8_hb;
                rowPH["t_tien_hang10"] = t10_hb;

                rowPH["t_thanh_toanfree"] = tFRee_tt;
                rowPH["t_thanh_toan0"] = t0_tt;
                rowPH["t_thanh_toan5"] = t5_tt;
                rowPH["t_thanh_toan8"] = t8_tt;
                rowPH["t_thanh_toan10"] = t10_tt;

                rowPH["t_thuefree_nt"] = tFRee_nt;
                rowPH["t_thue0_nt"] = t0_nt;
                rowPH["t_thue5_nt"] = t5_nt;
                rowPH["t_thue8_nt"] = t8_nt;
                rowPH["t_thue10_nt"] = t10_nt;

                rowPH["t_tien_hangfree_nt"] = tFRee_hb_nt;
                rowPH["t_tien_hang0_nt"] = t0_hb_nt;
                rowPH["t_tien_hang5_nt"] = t5_hb_nt;
                rowPH["t_tien_hang8_nt"] = t8_hb_nt;
                rowPH["t_tien_hang10_nt"] = t10_hb_nt;

                rowPH["t_thanh_toanfree_nt"] = tFRee_tt_nt;
                rowPH["t_thanh_toan0_nt"] = t0_tt_nt;
                rowPH["t_thanh_toan5_nt"] = t5_tt_nt;
                rowPH["t_thanh_toan8_nt"] = t8_tt_nt;
                rowPH["t_thanh_toan10_nt"] = t10_tt_nt;

                rowPH["ma_thuefree"] = maThueFree;
                rowPH["ma_thue0"] = maThue0;
                rowPH["ma_thue5"] = maThue5;
                rowPH["ma_thue8"] = maThue8;
                rowPH["ma_thue10"] = maThue10;
            }
        }
        /// <summary>
        /// Adds 30 decimal total columns and 5 string code columns. Each one is added only if
        /// missing, so repeated calls do nothing. The names must match the ones CalTax writes.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            // thêm các trường tổng hợp thua mới để chuẩn bị chét file XML
            if (!tableph.Columns.Contains("t_thuefree")) tableph.Columns.Add("t_thuefree",typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0")) tableph.Columns.Add("t_thue0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5")) tableph.Columns.Add("t_thue5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8")) tableph.Columns.Add("t_thue8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10")) tableph.Columns.Add("t_thue10", typeof(decimal));

            if (!tableph.Columns.Contains("t_tien_hangfree")) tableph.Columns.Add("t_tien_hangfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0")) tableph.Columns.Add("t_tien_hang0", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5")) tableph.Columns.Add("t_tien_hang5", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8")) tableph.Columns.Add("t_tien_hang8", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10")) tableph.Columns.Add("t_tien_hang10", typeof(decimal));

            if (!tableph.Columns.Contains("t_thanh_toanfree")) tableph.Columns.Add("t_thanh_toanfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0")) tableph.Columns.Add("t_thanh_toan0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8")) tableph.Columns.Add("t_thanh_toan8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10")) tableph.Columns.Add("t_thanh_toan10", typeof(decimal));

            if (!tableph.Columns.Contains("t_thuefree_nt")) tableph.Columns.Add("t_thuefree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0_nt")) tableph.Columns.Add("t_thue0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5_nt")) tableph.Columns.Add("t_thue5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8_nt")) tableph.Columns.Add("t_thue8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10_nt")) tableph.Columns.Add("t_thue10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_tien_hangfree_nt")) tableph.Columns.Add("t_tien_hangfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0_nt")) tableph.Columns.Add("t_tien_hang0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5_nt")) tableph.Columns.Add("t_tien_hang5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8_nt")) tableph.Columns.Add("t_tien_hang8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10_nt")) tableph.Columns.Add("t_tien_hang10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_thanh_toanfree_nt")) tableph.Columns.Add("t_thanh_toanfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0_nt")) tableph.Columns.Add("t_thanh_toan0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5_nt")) tableph.Columns.Add("t_thanh_toan5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8_nt")) tableph.Columns.Add("t_thanh_toan8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10_nt")) tableph.Columns.Add("t_thanh_toan10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("ma_thuefree")) tableph.Columns.Add("ma_thuefree", typeof(string));
            if (!tableph.Columns.Contains("ma_thue0")) tableph.Columns.Add("ma_thue0", typeof(string));
            if (!tableph.Columns.Contains("ma_thue5")) tableph.Columns.Add("ma_thue5", typeof(string));
            if (!tableph.Columns.Contains("ma_thue8")) tableph.Columns.Add("ma_thue8", typeof(string));
            if (!tableph.Columns.Contains("ma_thue10")) tableph.Columns.Add("ma_thue10", typeof(string));
        }

        /// <summary>
        /// The tooltip is rebuilt every time it opens, so a change to the language or the setting
        /// shows on the next hover.
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock btn = sender as TextBlock;
            // The setting holds the Vietnamese and English texts separated by ';'. A text without
            // ';' is shown for both languages.
            string[] listToolTip = StartUp.M_TOOLTIP_CHECK_MST.Split(new[] { ';' });
            btn.ToolTip = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") || listToolTip.Length < 2 ? listToolTip[0] : listToolTip[1];
        }

        void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // An empty tax code does nothing; otherwise the code is passed to TaxInfo and the
            // result decides between a detail dialog and a not-found message.
            string ma_so_thue = txtMaSoThue.Text.Trim();
            if (ma_so_thue == "")
            {
                return;
            }
            TaxInfo taxInfo = new TaxInfo(ma_so_thue);
            if (!taxInfo.IsEmpty)
            {
                // The dialog is placed at the current mouse position and shown modally.
                FrmMstInfo take_tax = new FrmMstInfo(taxInfo, false);
                take_tax.SetLocation(SysFunc.GetMousePosition());
                take_tax.ShowDialog();
                return;
            }
            else
            {
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + ma_so_thue + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        /// các mã hàng là phí vận chuyển, dịch vụ, phí lưu kho thì lọc đi ko cho tính thuế nhập khẩu và XNK
        /// vì thuế xuất nhập khẩu, thuế nhập khẩu, thuế này được tính trong giá vốn
        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            // Rows of types other than those accepted by StartUp.IsLoai7181 are left unchanged,
            // and so is a record with no bound data row.
            if (!StartUp.IsLoai7181(loai_vt))
            {
                return;
            }
            if (rec == null || rec.DataItem == null)
            {
                return;
            }
            CellCollection cells = rec.Cells;
            DataRowView row = (rec.DataItem as DataRowView);
            string la_loai_vt = loai_vt;
            // Type 71 is left unchanged. Type 81 has quantity, prices, amounts, tax and discount
            // set to 0 in both base and foreign currency, and its tax code, tax account and rate
            // cleared, so it adds no tax to any total.
            switch (la_loai_vt)
            {
                //  chỉ xét loại 71 và 81
                case "71":// chi phí
                    break;
                case "81":
                    row["so_luong"] = 0;
                    row["gia_nt2"] = row["gia2"] = 0;
                    row["tien_nt2"] = row["tien2"] = 0;
                    row["gia_nt"] = row["gia"] = 0;
                    row["tien_nt"] = row["tien"] = 0;
                    row["thue_nt"] = row["thue"] = 0;
                    row["tl_ck"] = 0;
                    row["ck_nt"] = row["ck"] = 0;
                    row["ma_thue_i"] = "";
                    row["tk_thue_i"] = "";
                    row["thue_suati"] = 0;
                    break;
                default:
                    break;
            }
        }
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            // V_Moi starts a new voucher. The import goes on only if the form is then in Add mode,
            // because the imported data overwrites the current header and details.
            V_Moi();
            if (currActionTask != SmDefine.ActionTask.Add)
            {
                return;
            }
            DataRowView rowPH = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = rowPH["stt_rec"].ToString();
            // The import is keyed by the new voucher's stt_rec. If nothing comes back, or the
            // header table is empty, V_Huy abandons the new voucher.
            DataSet dsImport = Imex.ImportInv(stt_rec, StartUpTrans.Ma_ct, StartUpTrans.DsTrans);
            if (dsImport == null || dsImport.Tables[0].Rows.Count == 0)
            {
                V_Huy();
                return;
            }
            LoadImportFromXML(dsImport);
        }

        /// <summary>
        /// Copies the first imported header row onto the current header row, replaces all detail
        /// rows with the imported ones, then refreshes lookups, currency, exchange rate and totals
        /// in that order.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            DataRowView rowPH = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            string stt_rec = rowPH["stt_rec"].ToString();
            DataRow rowPH76 = ds.Tables[0].Rows[0];
            // Unit code and ma_ms come from system options, not from the import, and thue_dau_vao
            // is always set to 1.
            rowPH["ma_dvcs"] = JalroTra.StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
            rowPH["hash_inv"] = rowPH76["hash_inv"];
            rowPH["ma_kh"] = rowPH76["ma_kh"];
            rowPH["ten_kh"] = rowPH76["ten_kh"];
            rowPH["ten_kh2"] = rowPH76["ten_kh2"];
            rowPH["ma_so_thue"] = rowPH76["ma_so_thue"];
            rowPH["dia_chi"] = rowPH76["dia_chi"];
            rowPH["ngay_ct_pnf"] = rowPH76["ngay_ct_pnf"];
            rowPH["ngay_lct"] = rowPH76["ngay_lct"];
            rowPH["so_ct_pnf"] = rowPH76["so_ct_pnf"];
            rowPH["ngay_ct0"] = rowPH76["ngay_ct0"];
            rowPH["so_seri0"] = rowPH76["so_seri0"];
            rowPH["so_ct0"] = rowPH76["so_ct0"];
            rowPH["sua_tien"] = rowPH76["sua_tien"];
            rowPH["sua_thue"] = rowPH76["sua_thue"];
            rowPH["thue_dau_vao"] = 1;
            rowPH["ma_ms"] = JalroTra.Sys.Option["M_MA_MS"].ToString().Trim();
            rowPH["co_ck"] = rowPH76["co_ck"];
            rowPH["t_thue_nt"] = rowPH76["t_thue"];
            rowPH["t_tt_nt"] = rowPH76["t_tt"];
            rowPH["t_thue"] = rowPH76["t_thue_nt"];
            rowPH["t_tt"] = rowPH76["t_tt_nt"];


            // An empty imported currency falls back to the system base currency.
            string ma_nt = rowPH76["ma_nt"].ToString();
            if (ma_nt == "")
            {
                ma_nt = StartupBase.M_MA_NT0;
            }
            // Xóa chi tiết
            DataRowView[] rowsCT_ToDEL = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<System.Data.DataRowView>().ToArray();
            foreach (DataRowView item in rowsCT_ToDEL)
            {
                // Delete marks each row as removed in table 1, so the detail table starts empty
                // before the imported rows are merged.
                item.Delete();
            }
            // Bind data
            StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);

            // The lookup controls are re-initialised and their lost-focus handlers called with
            // null arguments after the header fields are set, so linked fields are filled from the
            // imported codes.
            txtMa_qs_pnf.SearchInit();
            txtMa_kh.SearchInit();
            txtMa_qs_pnf_PreviewLostFocus(null, null);
            txtMa_kh_PreviewLostFocus(null, null);
            txtMa_nx.SearchInit();
            txtMa_nx_PreviewLostFocus(null, null);
            // The currency is set on the row and the controls before SetRound and
            // IsVisibilityFieldsXamDataGrid run, so rounding and visible grid columns follow the
            // imported currency.
            rowPH["ma_nt"] = ma_nt;
            cbMa_nt.Text = ma_nt;
            cbMa_nt.SearchInit();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartUpTrans.M_ma_nt0);
            SetRound();
            IsVisibilityFieldsXamDataGrid(ma_nt);
            // Rate type and exchange rate are applied only when the currency combo resolved a row.
            // Base currency gets rate 1 in both the textbox and the row; any other currency gets
            // the imported rate in the textbox only.
            if (cbMa_nt.RowResult != null)
            {
                rowPH["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (ma_nt.Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    rowPH["ty_gia"] = 1;

                }
                else
                {
                    txtTy_gia.Value = rowPH76["ty_gia"];
                }

            }
            TyGiaValueChange();
            // The header tax code, rate and account come from the first detail row in the view, so
            // with mixed rates only that row's values reach the header.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                rowPH["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                rowPH["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                rowPH["tk_thue_no"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
            }
            // Totals are recomputed last, after the details and exchange rate are in place.
            Sum_ALL();

        }
        //Kiểu ngoại tệ hiển thị theo qui định trong hóa đơn phát spinh
        //Kiểu ngoại tệ hiển thị các trường tiền nào
        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                {
                    Voucher_Ma_nt1.Value = true;
                }
                else
                {
                    Voucher_Ma_nt1.Value = false;
                }
            }
            else
            {
                if (StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                {
                    Voucher_Ma_nt1.Value = true;
                }
                else if (!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                {
                    Voucher_Ma_nt1.Value = true;
                }
                else
                {
                    Voucher_Ma_nt1.Value = false;
                }
            }
        }

        //khi ma_nt hóa đơn VND và tcgi hóa đơn khác 1 thì set tỷ giá hóa đơn =1
        private void setTy_gia_hd(string ma_nt)
        {
            // Changes nothing on an e-invoice.
            if (!IsEInvoice)
            {
                // With base currency VND, a VND voucher gets invoice rate 1 and any other currency
                // copies ty_giaf. With another base currency, only a VND voucher under
                // M_RELEASED_FC "1" is set, to 1; otherwise ty_gia_hd is left as it is.
                if (StartupBase.M_MA_NT0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                    {

                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;

                    }
                    else
                    {

                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];

                    }
                }
                else if (StartUp.M_RELEASED_FC.Equals("1") && ma_nt.Equals("VND"))
                {

                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;

                }
            }
        }

        /// <summary>
        /// When M_RELEASED_FC is "0" and the base currency is not VND, the label shows the base
        /// currency, for example "Ex. rate (USD/VND)"; otherwise it shows the voucher's own
        /// currency. Vietnamese or English text is chosen from M_LAN.
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartupBase.M_MA_NT0.Equals("VND"))
            {
                this.tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartupBase.M_MA_NT0) : string.Format("Ex. rate ({0}/VND)", StartupBase.M_MA_NT0);
            }
            else
            {
                this.tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            }
        }

        //Hóa đơn đã phát hành (sd_hddt_yn =1 và status=2)thì bật nút Hủy hợp lệ và xóa chứng từ
        public void LoadButtonPhatHanh()
        {
            // The button is disabled first and enabled again only when the conditions below hold,
            // so it never keeps an earlier state.
            SetLabelTyGiaHD();
            btnHuyHDDT3.IsEnabled = false;
            // Only a saved voucher (not in edit mode) with sd_hddt_yn other than "0" and status
            // "2" can enable the button.
            if (!IsInEditMode.Value && !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                string tinh_trang_hddt = "";
                tinh_trang_hddt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                // State "9" enables deleting the voucher directly.
                if (tinh_trang_hddt.Equals("9") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    btnHuyHDDT3.IsEnabled = true;
                    btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled"; ;
                }
                // Bị hủy thay thế
                // déput: Là hóa đơn đã bị hủy và BH kiểu HDTT  hoặc HDDOI
                bool isDD = false;
                // c.từ bị hđích thay thế == HDTT thì cho hủy C.từ hiện hành
                // gọi xuống Database kiểm tra trong đơn hàng HDTT chỉ định thay thế. Nếu toàn bộ mã <> HDSYSTEM thì không cho hiệu chỉnh và ngược lại 
                if (tinh_trang_hddt.Equals("4") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))//
                {
                    // For state "4", the query looks for rows in dmhdtt that point to this voucher
                    // through stt_rec0. It keeps only those whose stt_rec1 has characters 2 to 4
                    // not equal to 'HDS'; for example, "AHDS1" is excluded.
                    SqlCommand cmdHdtt = new SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec AND right(left(stt_rec1,4),3) != 'HDS'");
                    cmdHdtt.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    int record_count = JalroTra.Sql.ExcuteReader(cmdHdtt).Tables[0].Rows.Count;
                    if (record_count > 0)
                    {
                        isDD = true;
                    }
                }
                if (isDD)// bị thay thế: Mã HĐƠn hiện hành bị thay thế bởi HĐơn khác. Cho phép xóa chứng từ HD này nếu hóa đơn có trong dmhdtt
                {
                    btnHuyHDDT3.IsEnabled = true;
                    btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled"; ;
                }
            }
        }

        // Đánh dấu có gửi hóa đơn hay không ?
        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // In edit mode, an emptied flag is reset to "0", so the field is never left blank.
            if (IsEditMode)
            {
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text))
                {
                    txtsd_hddt_yn.Text = "0";
                }

            }
        }

        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            // The new checked state is captured before anything can overwrite the checkbox.
            bool is_recieve_mail = Boolean.Parse(ChkIsRecieve_Mail.IsChecked.ToString());
            // For a voucher that isReleased reports as nonzero, the checkbox is reset from the
            // stored ph76 value, so the click is undone, and a message is shown.
            if (SmVoucherLib.FormTrans.isReleased("PNF", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                SqlCommand sqlCommand = new SqlCommand("SELECT isrecieve_mail FROM ph76 WHERE stt_rec = @stt_rec");
                sqlCommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                ChkIsRecieve_Mail.IsChecked = int.Parse(JalroTra.Sql.ExcuteScalar(sqlCommand).ToString()).Equals(1) ? true : false;
                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // After refreshData, a nonzero status marks the form as an e-invoice and again shows
            // the stored value instead of the click.
            refreshData();
            //kiểm tra hóa đơn phát hành. Nếu có phát hành thì đặt select lại từ hóa đơn
            if (int.Parse(txtstatus.Text) != 0)
            {
                IsEInvoice = true;
                SqlCommand sqlCommand = new SqlCommand("SELECT isrecieve_mail FROM ph76 WHERE stt_rec = @stt_rec");
                sqlCommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                ChkIsRecieve_Mail.IsChecked = int.Parse(JalroTra.Sql.ExcuteScalar(sqlCommand).ToString()).Equals(1) ? true : false;
            }
            else
            {
                // Only in the status-0 case is the click kept and saved, as 1 or 0, through
                // Update_RecieveMail.
                ChkIsRecieve_Mail.IsChecked = is_recieve_mail;
                int recieve = 0;
                if (ChkIsRecieve_Mail.IsChecked == true)
                    recieve = 1;
                string ExcProc = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @recieve";
                SqlCommand spUpdate = new SqlCommand(ExcProc);
                spUpdate.Parameters.Add("@ma_ct", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                spUpdate.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                spUpdate.Parameters.Add("@recieve", System.Data.SqlDbType.Int).Value = recieve;
                JalroTra.Sql.ExcuteNonQuery(spUpdate);
            }
        }

        // Xóa chứng từ cũ bị hủy hóa đơn
        private void btnHuyHDDT3_Click(object sender, RoutedEventArgs e)
        {
            // 1. Update lại tình trạng [status]=3 
            SqlCommand spDel = new SqlCommand(string.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", StartUpTrans.DmctInfo["m_phdbf"].ToString()));
            // The header table name comes from DmctInfo m_phdbf. Status 3 is written to the
            // database before Post runs.
            spDel.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(spDel);
            // 2.Thực hiện hủy chứng từ
            Post();
            // 3. Reload form
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            // 4. Khởi tạo lại kiểm tra button phát hành
            LoadButtonPhatHanh();
        }
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moves to the toolbar's Save button at Background priority, so the move runs
            // after the current lost-focus handling finishes, not inside it.
            Dispatcher.BeginInvoke(
             DispatcherPriority.Background,
            new Action(() =>
            ((this.Toolbar.FindName("btnSave") as ToolBarButton)).Focus()));
        }


    }
}
