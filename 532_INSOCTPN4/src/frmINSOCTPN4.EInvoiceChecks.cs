/*
 * Handles this voucher form's e-invoice fields, linking to a sales invoice, tab layout and merging
 * of detail lines for printing. Most handlers read and write the current header row, the first row
 * of the default view of table 0 in StartUpTrans.DsTrans, and the detail lines in table 1 of that
 * set. Choosing a series fills the e-invoice header fields and the document number; the invoice
 * dialog copies its choice onto every detail line before totals are recomputed. GopVt rewrites a
 * detail table in place and relies on IsGroup, whose static one-entry cache it clears before
 * grouping.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Input;
using INSOCTPN4.Components;
using DalnoLio;
using DalnoLio.ControlLib;
using SmErrorLib;
using LandeVia;
using SmReport4;
using SmVcLib4;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : SmVcLib4.FormTrans
    {
        /// <summary>
        /// Runs only in edit mode, with a series row chosen, and while tinh_trang_hddt is still
        /// "0". After that point the header's e-invoice fields are rewritten from the series row.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRowView drv = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow row = txtMa_qs.RowResult;
            if (!IsInEditMode.Value || row == null) return;
            if (drv["tinh_trang_hddt"].ToString().Trim() != "0") return;
            // A blank series serial leaves the header's so_seri unchanged.
            if (!string.IsNullOrEmpty(row["so_seri"].ToString())) drv["so_seri"] = row["so_seri"].ToString().Trim();

            drv["sd_hddt_yn"] = GetSd_hddt_yn(row["is_hddt"]);
            // When e-invoice use is off, the rate, handling flag and adjustment note are cleared
            // so no stale values are kept.
            if (drv["sd_hddt_yn"].ToString().Trim() == "0")
            {
                drv["ty_gia_hd"] = 0;
                drv["xu_ly_hddt"] = 0;
                drv["gc_dc_hddt"] = string.Empty;
            }
            if (DalnoLio.Sys.Data.ToInt(row["is_hddt"]) == 1)
            {
                drv["mau_hddt"] = row["mau_hd"].ToString();
                drv["so_seri_hddt"] = row["so_seri"].ToString();
                // The e-invoice number is the document number left-padded to StartUp.So_ct_length.
                drv["so_ct_hddt"] = StartUp.PadLeft(drv["so_ct"], StartUp.So_ct_length);
            }
            else
            {
                drv["mau_hddt"] = string.Empty;
                drv["so_seri_hddt"] = string.Empty;
                drv["so_ct_hddt"] = string.Empty;
            }
            // An empty series text stops here before the number logic. Otherwise a blank number or
            // a changed series gets a fresh number from Soct.GetNext, and an unchanged series
            // passes the existing number to Soct.GetUpdate.
            if (txtMa_qs.Text.Trim() == "") return;
            //Số hóa đơn
            if (txtSo_ct.Text.Trim() == "" || txtMa_qs.IsDataChanged)
                txtSo_ct.Text = Soct.GetNext(txtNgay_ct.dValue, txtMa_qs.RowResult);
            else
                txtSo_ct.Text = Soct.GetUpdate(txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);
        }

        /// <summary>
        /// Sử dụng Hóa đơn Điện tử
        /// </summary>
        /// <param name="is_hddt">Hóa đơn thường (0/1) </param>
        /// <returns></returns>
        public static int GetSd_hddt_yn(object is_hddt)
        {
            // Only the text "1" after trimming gives 1: " 1 " gives 1, while "0", "", DBNull or
            // any other value gives 0.
            if (is_hddt == null) return 0;
            if (is_hddt.ToString().Trim() == "1")
                return 1;
            else
                return 0;
        }


        /// <summary>
        /// Returns true only when three things hold: option M_SD_HDDT is "1", the unit's e-invoice
        /// config row has dich_vu_hddt equal to "4", and the chosen series has is_hddt 1.
        /// </summary>
        private bool IsFastEinvoice(string ma_dvcs)
        {
            // SearchInit is called first, before the series' RowResult is read below.
            txtMa_qs.SearchInit();

            if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
            {
                // The unit's config key ma_kn is found in tkhddtdv and used to look up tkhddt;
                // when that yields no row the method returns false.
                string mySql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(mySql);
                // A null unit code is sent as an empty string rather than as a null parameter.
                cmd.Parameters.AddWithValue("@ma_dvcs", (object)ma_dvcs ?? string.Empty);
                DataTable tb = Sql.ExcuteReader(cmd).Tables[0];
                if (tb.Rows.Count == 0)
                {
                    return false;
                }

                // Only the first returned row is checked.
                if (tb.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                {
                    if (Sys.Data.ToInt(txtMa_qs.RowResult["is_hddt"]) == 1)
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs the CheckKhHddt procedure for a customer and the current unit (M_ma_dvcs, trimmed)
        /// and returns the result set unchanged; a null customer code is sent as an empty string.
        /// </summary>
        private DataSet CheckKhHddt(string ma_kh)
        {
            string sqlQuery = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
            SqlCommand cmd = new SqlCommand(sqlQuery);
            cmd.Parameters.AddWithValue("@ma_kh", (object)ma_kh ?? string.Empty);
            cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
            DataSet ds = Sql.ExcuteReader(cmd);
            return ds;
        }

        /// <summary>
        /// True when ph76 already holds the current header's stt_rec with a non-zero
        /// tinh_trang_hddt; a null status counts as 0.
        /// </summary>
        private static bool DaPhHddt()
        {
            var drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            SqlCommand cmd = new SqlCommand("SELECT 1 FROM ph76 WHERE stt_rec = @stt_rec AND isnull(tinh_trang_hddt,0) != 0");
            cmd.Parameters.AddWithValue("@stt_rec", drv["stt_rec"].ToString());
            int i = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
            return i > 0;
        }


        /// <summary>
        /// Works only in edit mode. It opens the sales-invoice picker for the current series, then
        /// writes the picked invoice onto the voucher.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            try
            {
                FrmINSOCTPN4Hdb frm = new FrmINSOCTPN4Hdb();
                frm.txtMa_qs.Text = txtMa_qs.Text;
                frm.ShowDialog();

                if (frm.isOk)
                {
                    // The picked invoice is the first row of the dialog's dsHdm table 0. Its date,
                    // number and record id are copied onto every detail line.
                    object ngay_hdb = frm.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                    object so_hdb = frm.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                    object stt_rec_hdb = frm.dsHdm.Tables[0].DefaultView[0]["stt_rec"];

                    //kiểm tra có ghi nhận thông tin hóa đơn bán/hóa đơn bán dịch vụ hay không
                    if (!string.IsNullOrEmpty(stt_rec_hdb.ToString())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";

                    //gán số chứng từ, ngày chứng từ vào detail
                    foreach (DataRowView dtr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        dtr["ngay_hdb"] = ngay_hdb;
                        dtr["so_hdb"] = so_hdb;
                        dtr["stt_rec_hdb"] = stt_rec_hdb;
                    }

                    GrdCt.Focus();
                    // Queued at Background priority so it runs after the grid focus and pending
                    // work. For each grid record it refreshes the ma_vt lookup and copies that
                    // item's accounts into the row. Records without a cell presenter, editor or
                    // lookup control are skipped.
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                               {
                                   foreach (Record record in GrdCt.Records)
                                   {
                                       var dataRecord = record as DataRecord;
                                       if (dataRecord == null)
                                           continue;

                                       var cellPresenter = CellValuePresenter.FromCell(dataRecord.Cells["ma_vt"]);
                                       if (cellPresenter == null)
                                           continue;

                                       var autoTxt = ControlFunction.GetAutoCompleteControl(cellPresenter.Editor as ControlHostEditor);
                                       if (autoTxt == null)
                                           continue;

                                       autoTxt.SearchInit();
                                       if (autoTxt.RowResult != null)
                                       {
                                           dataRecord.Cells["tk_gv_dmvt"].Value = autoTxt.RowResult["tk_gv"].ToString();
                                           dataRecord.Cells["tk_km_dmvt"].Value = autoTxt.RowResult["tk_km"].ToString();
                                           dataRecord.Cells["tk_ck_dmvt"].Value = autoTxt.RowResult["tk_ck"].ToString();
                                           // tk_tl is taken from the item only when km_ck is "0";
                                           // other rows keep their own value.
                                           if (dataRecord.Cells["km_ck"].Value.ToString().Trim() == "0")
                                               dataRecord.Cells["tk_tl"].Value = autoTxt.RowResult["tk_tl"].ToString();
                                       }

                                   }
                               }),
                        DispatcherPriority.Background);


                    // Totals are recomputed at once, before the queued account fill above has run.
                    Sum_ALL();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or the copy is passed to ErrorLog.CatchMessage
                // instead of propagating.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Chuyển đổi từ string sang decimal, giá trị default là 0
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultvalue"></param>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            // A null obj parses the default's own text, so the default is what comes back in that
            // case.
            decimal tmp = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out tmp);
            return tmp;
        }



        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The merged-lines grid is rebound to the detail view only when its tab exists, is
            // visible and is selected. It is deferred so the tab switch completes first.
            Dispatcher.BeginInvoke(
                new Action(() =>
                       {
                           if (tabItemGopVt != null && tabItemGopVt.Visibility == Visibility.Visible)
                           {
                               if (TabInfo.SelectedItem == tabItemGopVt)
                                   grdctGopVt.UpdateDataSource(StartUpTrans.DsTrans.Tables[1].DefaultView);
                           }
                       }),
                DispatcherPriority.Background);

            // The note tab hides the totals panels and lets GrdLayout40 span three rows with a 12
            // bottom margin. Every other tab restores a span of one row and a zero bottom margin.
            if (TabInfo.SelectedItem == tabItemNote)
            {
                GrdLayout12.Visibility = Visibility.Collapsed;
                gbTotal.Visibility = Visibility.Collapsed;
                GrdLayout40.SetValue(Grid.RowSpanProperty, 3);
                GrdLayout40.Margin = new Thickness(12, 0, 12, 12);
            }
            else
            {
                GrdLayout12.Visibility = Visibility.Visible;
                gbTotal.Visibility = Visibility.Visible;
                GrdLayout40.SetValue(Grid.RowSpanProperty, 1);
                GrdLayout40.Margin = new Thickness(12, 0, 12, 0);
            }
        }

        /// <summary>
        /// kiểm tra stt_rec có trong bảng chứng từ hay không
        /// </summary>
        /// <param name="tableph"></param>
        /// <param name="stt_rec"></param>
        /// <returns></returns>
        private static bool IsGroup(DataTable tableph, string stt_rec)
        {
            // One-entry cache: a repeat of the last stt_rec returns the stored answer without
            // scanning tableph. GopVt clears it before each run.
            if (stt_rec == last_stt_rec) return last_group_result;

            last_stt_rec = stt_rec;
            last_group_result = tableph.Rows.Cast<DataRow>().Any(a => a["stt_rec"].ToString().Trim() == stt_rec);
            return last_group_result;
        }


        /// <summary>
        /// Runs only when option M_IN_GOP_VT is "1". Detail lines of a voucher found in tableph are
        /// merged when stock code, unit, both prices, tax code and discount rate match. Lines of
        /// other vouchers keep stt_rec0 in the key, so none of them merge.
        /// </summary>
        public static void GopVt(DataTable tableph, DataTable tblct)
        {
            if (((object)Sys.Option["M_IN_GOP_VT"]).ToString() != "1") return;
            last_stt_rec = "";
            // Example: two lines of a grouped voucher with the same item and prices, stt_rec0
            // "001" and "002", quantities 2 and 3, become one line with stt_rec0 "001" and
            // quantity 5. Amounts, discounts and taxes are summed, the tax rate takes the maximum,
            // and names and km_ck come from the first line.
            var group = tblct.Rows.Cast<DataRow>()
                .GroupBy(a =>
                    new
                    {
                        stt_rec = a["stt_rec"].ToString().Trim(),
                        stt_rec02 = IsGroup(tableph, a["stt_rec"].ToString().Trim()) ? "" : a["stt_rec0"].ToString(),
                        ma_vt = a["ma_vt"].ToString().Trim(),
                        dvt = a["dvt"].ToString().Trim(),
                        gia_nt2 = Sys.Data.ToDec(a["gia_nt2"]),
                        gia2 = Sys.Data.ToDec(a["gia2"]),
                        ma_thue_i = a["ma_thue_i"].ToString().Trim(),
                        tl_ck = Sys.Data.ToDec(a["tl_ck"])
                    })
                .Select(b => new
                {
                    stt_rec = b.Key.stt_rec,
                    stt_rec0 = b.Min(x => x["stt_rec0"].ToString()),
                    ma_vt = b.Key.ma_vt,
                    dvt = b.Key.dvt,
                    ten_vt = b.First()["ten_vt"].ToString(),
                    ten_vt2 = b.First()["ten_vt2"].ToString(),
                    gia_nt2 = b.Key.gia_nt2,
                    gia2 = b.Key.gia2,
                    so_luong = b.Sum(c => Sys.Data.ToDec(c["so_luong"])),
                    tien_nt = b.Sum(c => Sys.Data.ToDec(c["tien_nt"])),
                    tien = b.Sum(c => Sys.Data.ToDec(c["tien"])),
                    tien_nt2 = b.Sum(c => Sys.Data.ToDec(c["tien_nt2"])),
                    tien2 = b.Sum(c => Sys.Data.ToDec(c["tien2"])),
                    ma_thue_i = b.Key.ma_thue_i,
                    tl_ck = b.Key.tl_ck,
                    km_ck = b.First()["km_ck"].ToString(),
                    ck_nt = b.Sum(c => Sys.Data.ToDec(c["ck_nt"])),
                    ck = b.Sum(c => Sys.Data.ToDec(c["ck"])),
                    thue_suati = b.Max(c => Sys.Data.ToDec(c["thue_suati"])),
                    thue_nt = b.Sum(c => Sys.Data.ToDec(c["thue_nt"])),
                    thue = b.Sum(c => Sys.Data.ToDec(c["thue"]))
                });

            // The query is deferred and reads tblct while the loop below enumerates it, so tblct
            // must not be cleared until the loop ends.
            DataTable tableout = tblct.Clone();
            DataView dv = new DataView(tblct);

            // FindRows searches on the sort keys, so this sort order must match the stt_rec,
            // stt_rec0 pair passed below.
            dv.Sort = "stt_rec,stt_rec0";

            foreach (var record in group)
            {
                DataRow newrow = tableout.NewRow();

                var view = dv;
                // The source line with the smallest stt_rec0 supplies every column not overwritten
                // below. If it isn't found, those columns keep the new row's defaults.
                var result = view.FindRows(new object[] { record.stt_rec, record.stt_rec0});
                if (result.Any())
                    newrow.ItemArray = result[0].Row.ItemArray;

                newrow["stt_rec"] = record.stt_rec;
                newrow["stt_rec0"] = record.stt_rec0;
                newrow["ma_vt"] = record.ma_vt;
                newrow["dvt"] = record.dvt;
                newrow["ten_vt"] = record.ten_vt;
                newrow["ten_vt2"] = record.ten_vt2;

                newrow["so_luong"] = record.so_luong;
                newrow["tien_nt"] = record.tien_nt;
                newrow["tien"] = record.tien;
                newrow["gia_nt2"] = record.gia_nt2;
                newrow["gia2"] = record.gia2;
                newrow["tien_nt2"] = record.tien_nt2;
                newrow["tien2"] = record.tien2;

                newrow["ma_thue_i"] = record.ma_thue_i;

                newrow["tl_ck"] = record.tl_ck;
                newrow["km_ck"] = record.km_ck;
                newrow["ck_nt"] = record.ck_nt;
                newrow["ck"] = record.ck;

                newrow["thue_suati"] = record.thue_suati;
                newrow["thue_nt"] = record.thue_nt;
                newrow["thue"] = record.thue;

                tableout.Rows.Add(newrow);
            }

            // The detail table is replaced by the merged rows. AcceptChanges then marks them
            // unchanged, so they are not seen as edits.
            tblct.Clear();
            tblct.Merge(tableout, true);
            tblct.AcceptChanges();

        }




        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moves the caret back to the start before focus leaves.
            txtHt_tt.SelectionStart = 0;
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            //check hddt => chuyển tab
            if (
                ((DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0])["sd_hddt_yn"].ToString().Trim() == "1"
                && (!Sys.Option.M_MA_NT0.Contains("VND"))
                && ((DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0])["ma_nt"].ToString().Trim().ToUpper() == Sys.Option.M_MA_NT0
                )
            {
                TabInfo.SelectedItem = tabHDDT;
                // Focus is set after the tab switch has been processed, so it lands on the
                // now-visible rate box.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtTy_gia_hd.SelectAll(); txtTy_gia_hd.Focus(); }));
            }
        }
    }
}
