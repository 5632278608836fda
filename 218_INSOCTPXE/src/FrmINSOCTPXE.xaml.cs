/*
 * V_Nhan saves the voucher held in StartUpTrans.DsTrans, where table 0 holds the master rows with
 * the current one as DefaultView row 0, and table 1 holds that voucher's detail lines. Before the
 * try block it fills the e-invoice fields from the series picked in txtMa_qs and can stop early on
 * the detail-line limit. It then refreshes prices, writes master and details through
 * SmVoucherLib.DataProvider, and runs the StartUp.CheckData results and duplicate-number checks,
 * which can set checkUpdate and block what follows. Only when nothing blocked does it renumber,
 * run Post on a worker thread and move the saved master row into the order given by GetiRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Menus;
using JalroTra;
using Microsoft.Win32;
using System.Data.SqlClient;
using static JalroTra.Sys;
using System.Windows.Threading;
using SmErrorLib;
using SmReport;
using LordeVik;
using LorlaNor;
using SmVoucherLib;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using SmDefine;


namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Runs on the UI thread, since it reads and focuses WPF controls. Unless IsSequenceSave is
        /// true, it ends by setting currActionTask to View and IsInEditMode to false.
        /// </summary>
        private void V_Nhan()
        {
            // SearchInit is called before RowResult is read so the lookup reflects the current
            // text. RowResult stays null when no series row matches, and value then stays null for
            // GetSd_hddt_yn.
            txtMa_qs.SearchInit();
            object value = null;
            if (txtMa_qs.RowResult != null)
            {
                value = txtMa_qs.RowResult["is_hddt"];
            }

            // StartUp.qsResult is shared state that the invoice fields below read from. When the
            // lookup control has no row, it is loaded by series code through StartUp.GetDmqsInfo
            // instead.
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null)
            {
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text);
            }

            // When the series is an e-invoice series (flag 1), the invoice template and serial
            // come from the series row and the invoice number is copied from txtSo_ct. Otherwise
            // all three fields are blanked, so values left from an earlier series are not saved.
            if ((int)GetSd_hddt_yn(value) == 1)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
            }
            //Nếu là hóa đơn điện tử thì kiểm tra số dòng không vượt quá M_LIMIT_HDDT_CT
            string[] check = { "0", "1", "8", "9" };
            // The line limit applies only when tinh_trang_hddt is one of the four listed states
            // and IsFastEinvoice is true for the unit in ma_dvcs. For example, with
            // M_LIMIT_HDDT_CT = 3, a voucher with 4 visible detail lines shows message 8015 and
            // returns before anything is written.
            if (check.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString()))
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    // Only lines visible in DefaultView are counted, so a filtered-out line does
                    // not count toward the limit.
                    int cnt = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    if (cnt > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!");
                        return;
                    }
                }
            }


            // The invoice exchange rate is set from the trimmed currency code before CheckValue
            // runs, because the ty_gia_hd check further down reads the value that was set here.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            try
            {
                // Everything that writes data sits behind CheckValue. When it returns false, the
                // method ends with no save and no message from this code.
                if (CheckValue())
                {
                    // In a sequence save, the price refresh, the checks and the numbering are all
                    // skipped, and the rows are written as they are.
                    if (!IsSequenceSave)
                    {
                        DateTime ngay_ct = (DateTime)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        object px_gia_dd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"];
                        string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        string ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString();
                        SqlCommand cmd;
                        string ma_vt; decimal so_luong;
                        // When the document currency is the base currency M_MA_NT0, the base price
                        // and amount columns are copied from the foreign-currency columns, so both
                        // sets hold the same figures.
                        foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (StartupBase.M_MA_NT0 == ma_nt)
                            {
                                r["gia"] = r["gia_nt"];
                                r["tien"] = r["tien_nt"];
                            }
                        }
                        // Prices are looked up again from the stored procedure only for vouchers
                        // dated on or after StartUp.ngay_gia_px, and only when px_gia_dd is not
                        // "1". For earlier vouchers, the prices entered by the user stay.
                        if (ngay_ct >= StartUp.ngay_gia_px && px_gia_dd.ToString() != "1")
                        {
                            DataSet dsT;
                            // One command object is built with blank placeholder parameters. Its
                            // @Ma_kho, @Ma_vt and @So_luong values are overwritten for each detail
                            // line inside the loop.
                            cmd = new SqlCommand("Talbemex_px");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime)
                              .Value = ngay_ct;
                            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar)
                              .Value = "";
                            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar)
                              .Value = "";
                            cmd.Parameters.Add("@So_luong", SqlDbType.Decimal)
                              .Value = 0;
                            // Lines are read by index through DefaultView, so index i points to
                            // the same visible line for both the read and the write-back.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                string gia_ton = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_ton"].ToString().Trim();
                                // Only lines whose gia_ton is "1", "3" or "4" are priced by the
                                // procedure. Lines with any other value keep their current gia and
                                // tien.
                                if ((gia_ton.Equals("1") || gia_ton.Equals("3") || gia_ton.Equals("4")))
                                {
                                    ma_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString();
                                    so_luong = 0;
                                    // A null quantity is sent as 0 rather than DBNull.
                                    if (StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"] != DBNull.Value)
                                        so_luong = (decimal)StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"];
                                    cmd.Parameters["@Ma_kho"].Value = ma_kho;
                                    cmd.Parameters["@Ma_vt"].Value = ma_vt;
                                    cmd.Parameters["@So_luong"].Value = so_luong;
                                    dsT = Sql.ExcuteReader(cmd, true);
                                    // When the procedure returns no table or no row, the line
                                    // keeps its old prices.
                                    if (dsT != null && dsT.Tables.Count > 0 && dsT.Tables[0].Rows.Count > 0)
                                    {
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = dsT.Tables[0].Rows[0]["gia"];
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = dsT.Tables[0].Rows[0]["tien"];
                                        // For a base-currency voucher, the foreign columns get the
                                        // same gia and tien the procedure returned. Otherwise they
                                        // take the procedure's separate gia_nt and tien_nt
                                        // columns.
                                        if (StartupBase.M_MA_NT0 == ma_nt)
                                        {
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = dsT.Tables[0].Rows[0]["gia"];
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = dsT.Tables[0].Rows[0]["tien"];
                                        }
                                        else
                                        {
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = dsT.Tables[0].Rows[0]["gia_nt"];
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = dsT.Tables[0].Rows[0]["tien_nt"];
                                        }
                                    }
                                }
                            }
                        }
                        // The totals are recomputed after the prices change, so the master row
                        // written below carries the refreshed sums.
                        UpdateTotal();
                    }

                    DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    // When the series lookup is still empty at this point, SearchInit is retried,
                    // and sd_hddt_yn is set from the series only if a row is found. Otherwise the
                    // field keeps its earlier value.
                    if (txtMa_qs.RowResult == null)
                    {
                        txtMa_qs.SearchInit();
                        DataRow r = txtMa_qs.RowResult;
                        if (r != null)
                        {
                            dr["sd_hddt_yn"] = GetSd_hddt_yn(r["is_hddt"]);
                        }
                    }

                    //Xu ly luoi ct
                    DataTable ct = StartUpTrans.DsTrans.Tables[1].Clone();
                    // Each visible detail row is stamped with the voucher type, number and date
                    // through v.Row, so the change lands in DsTrans itself as well as in the copy.
                    // ct takes the schema of table 1 and receives copies of the rows only.
                    foreach (DataRowView v in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            v.Row["ma_ct"] = StartUpTrans.Ma_ct;
                            v.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            v.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        }
                        // ItemArray copies values into a new row of ct, so the rows passed to
                        // UpdateCtTable are separate from the rows that stay bound to the grid.
                        ct.Rows.Add(v.Row.ItemArray);
                    }

                    //Xu ly luoi master
                    DataTable master = StartUpTrans.DsTrans.Tables[0].Clone();
                    // Only the current master row is sent. Its status is forced to 0 in the copy
                    // only, so the row in DsTrans keeps its own status.
                    master.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    if (!IsSequenceSave)
                    {
                        master.Rows[0]["status"] = 0;
                    }

                    // The master is written to the table named by m_phdbf, keyed on stt_rec. Each
                    // write that fails shows message 1170 and returns, so the later writes, the
                    // checks and Post are not reached.
                    if (!(SmVoucherLib.DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", master, "stt_rec;row_id")))
                    {
                        ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!");
                        return;
                    }

                    // The details go to the table named by m_ctdbf, under the voucher's stt_rec.
                    if (!(SmVoucherLib.DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), ct, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())))
                    {
                        ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!");
                        return;
                    }

                    // When a table named m_phdbf plus "Ex" exists in the schema, the same master
                    // copy is also written there.
                    string dbfExName = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                    if (Sql.Schema.IsExist(dbfExName))
                    {
                        if (!(SmVoucherLib.DataProvider.UpdateCtTable(dbfExName, master, master.DefaultView[0]["stt_rec"].ToString())))
                        {
                            ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!");
                            return;
                        }
                    }

                    // checkUpdate is set by any check that must stop the save. It gates the
                    // numbering below and the call to Post. The rows written above are not rolled
                    // back when it is set.
                    bool checkUpdate = false;
                    if (!IsSequenceSave)
                    {
                        // This condition holds only when the base currency M_MA_NT0 is not "VND"
                        // and sd_hddt_yn is "1", and then either M_RELEASED_FC is "0", or
                        // M_RELEASED_FC is "1" and the document currency is not "VND". In those
                        // cases an invoice exchange rate is required.
                        if (!(JalroTra.StartupBase.M_MA_NT0.Equals("VND") || !StartUp.M_RELEASED_FC.Equals("1") || !(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1") || StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND"))
                            || !(JalroTra.StartupBase.M_MA_NT0.Equals("VND") || !StartUp.M_RELEASED_FC.Equals("0") || !(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1")))
                        {
                            decimal ty_gia_hd = 0;
                            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
                            // A rate that does not parse becomes 0, so text in the rate field is
                            // treated the same as a missing rate.
                            if (ty_gia_hd <= 0)
                            {
                                ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!");
                                TabInfo.SelectedItem = tabHDDT;
                                // Focus is queued at Background priority so that it runs after the
                                // tab switch to tabHDDT has taken effect.
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    txtTy_gia_hd.SelectAll();
                                    txtTy_gia_hd.Focus();
                                }));
                                checkUpdate = true;
                            }
                        }

                        if (!checkUpdate)
                        {
                            //Kiem tra loi
                            dsCheckData = StartUp.CheckData(currActionTask == ActionTask.Edit ? 0 : 1);
                            // Each row of the CheckData result carries a code in column 0, and for
                            // detail-line codes a grid row index in column 1. The argument passed
                            // to CheckData is 0 for Edit and 1 for any other action.
                            if (dsCheckData.Tables.Count > 0)
                            {
                                // These four strings collect material codes for the stock
                                // warnings, written as "code, " pieces. The trailing ", " is cut
                                // off with Substring when a message is built, so "VT1, VT2, " is
                                // shown as "VT1, VT2".
                                string kpt = "";
                                string cpx = "";
                                string titxnt = "";
                                string titxamt = "";
                                foreach (DataRowView r in dsCheckData.Tables[0].DefaultView)
                                {
                                    // Once one code has blocked the save, the loop stops, so only
                                    // the first blocking problem is reported and focused.
                                    if (checkUpdate) break;
                                    var sign = r[0].ToString();
                                    switch (sign)
                                    {
                                        case "PH01":
                                            // When M_trung_so is "1", a duplicate number only asks
                                            // the user, with No as the default, and answering Yes
                                            // lets the save go on. When it is "2", the duplicate
                                            // always blocks, and the message depends on whether
                                            // this is an e-invoice. With any other value, PH01 is
                                            // ignored.
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(1175, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    checkUpdate = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("1"))
                                                {
                                                    string okLocalS = "có";
                                                    ExMessageBox.Show(5069, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + okLocalS + "]!");
                                                    txtSo_ct.Focus();
                                                    checkUpdate = true;
                                                }
                                                else
                                                {
                                                    ExMessageBox.Show(11802, "Số chứng từ đã tồn tại!");
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    checkUpdate = true;
                                                }
                                            }
                                            break;
                                        case "CT01":
                                            // The index in column 1 selects both the grid record
                                            // and the visible detail row, so the grid and
                                            // DefaultView are assumed to be in the same order.
                                            int row = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(1205, "Tk nợ là tk tổng hợp, không lưu được!");
                                            checkUpdate = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT02":
                                            int row2 = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(1210, "Tk có là tk tổng hợp, không lưu được!");
                                            checkUpdate = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[row2] as DataRecord).Cells["ma_nx_i"];
                                            GrdCt.Focus();
                                            break;

                                        case "CT03":
                                            int row3 = Convert.ToInt16(r[1]);
                                            // CT03 refreshes stock on that grid record as well as
                                            // listing the material. CT04 only lists it.
                                            UpdateTonKho(GrdCt.Records[row3] as DataRecord);
                                            // A material already listed is not added again, so
                                            // several lines of one material give a single entry in
                                            // the message.
                                            if (!kpt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim()))
                                                kpt += StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT04":
                                            if (!kpt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim()))
                                                kpt += StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT05":
                                            // CT05 collects materials that go below minimum stock.
                                            // CT06 and CT07 are the per-lot versions of the
                                            // over-stock and minimum-stock cases.
                                            if (!cpx.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim()))
                                                cpx += StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT06":
                                            if (!titxnt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim()))
                                                titxnt += StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT07":
                                            if (!titxamt.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim()))
                                                titxamt += StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt16(r[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT10":
                                            int row5 = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(1515, "Tk có không có trong dmtk hoặc tk không còn sử dụng!");
                                            checkUpdate = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[row5] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT11":
                                            int row6 = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(1510, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!");
                                            checkUpdate = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[row6] as DataRecord).Cells["ma_nx_i"];
                                            GrdCt.Focus();
                                            break;
                                        case "PH0SD001":
                                            int row7 = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(31001, "Mã kho xuất không có trong dmkho hoặc mã kho xuất không còn sử dụng!");
                                            checkUpdate = true;
                                            // The warehouse codes move focus to the issuing or
                                            // receiving warehouse field instead of a grid cell.
                                            txtMa_kho_x.IsFocus = true;
                                            break;
                                        case "PH0SD002":
                                            int row8 = Convert.ToInt16(r[1]);
                                            ExMessageBox.Show(31002, "Mã kho nhập không có trong dmkho hoặc mã kho nhập không còn sử dụng!");
                                            checkUpdate = true;
                                            txtMa_kho_n.IsFocus = true;
                                            break;
                                    }
                                    // Each check row is removed from dsCheckData after it is
                                    // handled. The row that triggered the break above is not
                                    // reached, so it stays.
                                    dsCheckData.Tables[0].Rows.Remove(r.Row);
                                }
                                if (!string.IsNullOrEmpty(kpt))
                                {
                                    // M_CHK_TON_VT decides how over-stock is treated: "2" shows
                                    // the message and blocks the save, "1" only warns, and any
                                    // other value shows nothing.
                                    if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("2"))
                                    {
                                        ExMessageBox.Show(7520201, "Có vật tư [" + kpt.Substring(0, kpt.Length - 2) + "] xuất quá số tồn kho, không lưu được!");
                                        checkUpdate = true;
                                    }
                                    else if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("1"))
                                        ExMessageBox.Show(7520202, "Có vật tư [" + kpt.Substring(0, kpt.Length - 2) + "] xuất quá số tồn kho!");
                                }
                                // Below-minimum stock only ever warns, and only when M_CHK_TON_MIN
                                // is "1". It never sets checkUpdate.
                                if (!string.IsNullOrEmpty(cpx))
                                {
                                    if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                        ExMessageBox.Show(1503, "Có vật tư [" + cpx.Substring(0, cpx.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiểu!");
                                }
                                // The per-lot lists are reported only when lot tracking
                                // M_QL_LOT_CK is "1". Otherwise they are collected but never
                                // shown.
                                if (!string.IsNullOrEmpty(titxnt) && StartUpTrans.M_QL_LOT_CK == "1")
                                {
                                    if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("2"))
                                    {
                                        ExMessageBox.Show(7520203, "Có vật tư [" + titxnt.Substring(0, titxnt.Length - 2) + "] xuất quá số tồn kho theo lô, không lưu được!");
                                        checkUpdate = true;
                                    }
                                    else if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("1"))
                                        ExMessageBox.Show(7520204, "Có vật tư [" + titxnt.Substring(0, titxnt.Length - 2) + "] xuất quá số tồn kho theo lô!");
                                }

                                if (!string.IsNullOrEmpty(titxamt) && StartUpTrans.M_QL_LOT_CK == "1")
                                {
                                    if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                        ExMessageBox.Show(1523, "Có vật tư [" + titxamt.Substring(0, titxamt.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiểu theo lô!");
                                }
                            }
                            // The receipt number is checked as well. A duplicate found by
                            // CheckQsPN matters only when so_ct_pn differs from so_ct_pntmp, and
                            // it is then handled with the same M_trung_so rules as the voucher
                            // number.
                            if (StartUp.CheckQsPN(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                            {
                                if ((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim() != StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString().Trim()))
                                {
                                    if (StartUpTrans.M_trung_so.Equals("1"))
                                    {
                                        if (ExMessageBox.Show(2020111271, "Có phiếu nhập trùng số. Số cuối cùng là: [" + GetLastSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pn.Text).Trim() + "]. Có lưu chứng từ này không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                                        {
                                            txtSo_ct_pn.SelectAll();
                                            txtSo_ct_pn.Focus();
                                            checkUpdate = true;
                                        }
                                    }
                                    else if (StartUpTrans.M_trung_so.Equals("2"))
                                    {
                                        ExMessageBox.Show(2020111272, "Số phiếu nhập đã tồn tại!");
                                        txtSo_ct_pn.SelectAll();
                                        txtSo_ct_pn.Focus();
                                        checkUpdate = true;
                                    }
                                }
                            }
                        }

                        if (!checkUpdate)
                        {
                            // Numbering and date updates run only after every check has passed.
                            // The date is updated only on Edit, and only when a series row exists.
                            if (IsNd51)
                            {
                                // The series row is reloaded if it is missing, so that the Edit
                                // branch below can read its transform column.
                                if (txtMa_qs.RowResult == null)
                                    txtMa_qs.SearchInit();
                                UpdateNewSoCt(SysO, txtMa_qs.Text);
                                if (currActionTask == ActionTask.Edit && txtMa_qs.RowResult != null)
                                {
                                    UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                                }
                            }
                        }
                    }

                    // Posting runs only when no check blocked. In a sequence save checkUpdate
                    // stays false, so Post always runs there.
                    if (!checkUpdate)
                    {
                        // This reads detail row 0 of the view, so at least one visible detail line
                        // is needed. With none, the indexer throws and the exception is handled by
                        // the catch below.
                        var _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // Post runs off the UI thread. The stock refresh afterwards is sent back
                        // to the UI thread through the Dispatcher, and it runs only if the first
                        // detail line still belongs to the voucher that was posted, so that a
                        // voucher the user has moved to in the meantime is not refreshed.
                        Thread thr = new Thread((m) =>
                        {
                            ActionTask action = (ActionTask)m;
                            postStt_rec = _stt_rec1;
                            Post(action);
                            if (!IsSequenceSave)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    //check xem có lưu xong rồi hay chưa
                                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                        UpdateTonKho("2");
                                }));
                            }
                        });
                        // currActionTask is passed as the thread argument, so Post gets the action
                        // that was current at this moment. Reading the field inside the thread
                        // could see View, which is set a few lines below while the thread may
                        // still be running.
                        thr.Start(currActionTask);
                        // The log is written right after the thread starts, without waiting for
                        // Post to finish.
                        WritePhLog(currActionTask, "V_Nhan");

                        if (!IsSequenceSave)
                        {
                            // GetiRow gives the position the saved voucher should have among the
                            // master rows. When that differs from iRow, the row is moved by
                            // inserting a copy and removing the original.
                            int _iRow = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != _iRow)
                            {
                                DataRow d = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow dnew = StartUpTrans.DsTrans.Tables[0].NewRow();
                                dnew.ItemArray = d.ItemArray;
                                // Moving down needs +1 because the original row is still above the
                                // target. For example, with iRow 2 and _iRow 5, the copy is
                                // inserted at 6 and becomes 5 once row 2 is removed. With iRow 5
                                // and _iRow 2, the copy goes in at 2, and the original, now at 6,
                                // is removed.
                                if (iRow > _iRow)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dnew, _iRow);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dnew, _iRow + 1);
                                // AcceptChanges before the Remove makes the copy an unchanged row,
                                // and the one after it drops the removed row instead of keeping it
                                // as Deleted, so the moved row shows no pending change.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(d);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = _iRow;
                            }
                            //Reset tinh trang
                            so_ct_loc_pn = string.Empty;
                            // Leaving edit mode and returning to View happens right after Post is
                            // started, so the form's state does not depend on whether posting has
                            // finished.
                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.View;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere inside the try is logged and swallowed. Writes already
                // done stay in place, and the form keeps its current edit state.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
