/*
 * Validates and saves a voucher made of one header row, material detail lines and VAT invoice
 * lines, held in tables 0, 1 and 2 of StartUpTrans.DsTrans, which V_Nhan reads and rewrites in
 * place. Unless IsSequenceSave is set, it first runs field checks, database lookups for tax
 * accounts and duplicate invoices, and total comparisons, and it stops at the first error that
 * blocks the save. It then fills derived amounts, prices and header fields, and writes the header,
 * detail, invoice and optional extension tables through DataProvider in that order. After that it
 * runs the server-side CheckData checks and back-fills the linked records named in stt_rec_pn.
 * Last, it starts Post on a background thread, which later refreshes stock on the UI thread if the
 * same voucher is still shown.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;
using static SmReport.Report;
using SmVoucherLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Poctpn3
{
    /// <summary>
    /// Interaction logic for FrmPoctpn3.xaml
    /// </summary>
    public partial class FrmPoctpn3 : FormTrans
    {
        #region Ghi dữ liệu

        /// <summary>
        /// Saves the current voucher. The isErr flag carries the outcome from the validation stage
        /// to the save stage. A return inside a check aborts before anything is written. Once the
        /// header write has started, each failing write returns and leaves the tables already
        /// written in place.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // Commits pending edits in all three tables so their rows are Unchanged before
                // Sum_ALL recomputes the header totals from them.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                Sum_ALL();
                // Set by any blocking check below. It stays false for sequence saves, so those go
                // straight to the write stage without validation.
                bool isErr = false;

                // All validation runs only for an interactive save. With IsSequenceSave set, this
                // whole block is skipped.
                if (IsSequenceSave == false)
                {

                    // Cộng lại hai mảng (CT & CTGT)
                    object oSumNT = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_tien_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                    // Goods total in foreign currency, taken from the header's t_tien_nt0. The
                    // next lines add the cost column, so for example 1,000,000 plus t_cp_nt 50,000
                    // gives 1,050,000, which is later compared with the sum of the invoice lines.
                    decimal t_tien_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"], 0);
                    // Tổng tiền vnd
                    object oSum = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_tien)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                    // Same total in base currency, from t_tien0. It gets t_cp added below and is
                    // compared with oSum.
                    decimal t_tien = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"], 0);
                    // Cộng chi phí
                    t_tien_nt = t_tien_nt + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"], 0);
                    t_tien = t_tien + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"], 0);

                    decimal sum, sumNT;
                    sumNT = 0;
                    sum = 0;
                    decimal cpNT, cp;
                    cpNT = 0;
                    cp = 0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").ToString(), out sumNT);
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(cp)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").ToString(), out sum);
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out cpNT);
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString(), out cp);
                    decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);

                    // Ends edit mode in both grids so that a cell still being typed into is pushed
                    // into its DataRow before the checks below read the tables.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // If focus sits in an autocomplete box whose parent control rejects its
                    // current entry, the save stops silently and leaves the user in that box.
                    if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete txtKeyBoad = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txtKeyBoad.ParentControl != null)
                        {
                            if (txtKeyBoad.ParentControl.CheckLostFocus() == false)
                                return;
                        }
                    }

                    
                    // The else-if chain reports only the first missing or invalid header field,
                    // moves focus to it and sets isErr. The number passed to ExMessageBox.Show
                    // comes before the fallback text.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString()) == true)
                    {
                        ExMessageBox.Show(370, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_kh.IsFocus = true;
                        isErr = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString()) == true
                        || txtMa_nx.CheckLostFocus() == false)
                    {
                        // Also fails when ma_nx is filled but txtMa_nx.CheckLostFocus returns
                        // false.
                        ExMessageBox.Show(375, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_nx.IsFocus = true;
                        isErr = true;
                    }
                    else if (string.IsNullOrEmpty(txtNgay_ct.Text.ToString()) == true)
                    {
                        ExMessageBox.Show(380, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNgay_ct.Focus();
                        isErr = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null
                                && (txtNgay_ct.IsValueValid == true
                                        && (txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                                            || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)
                                    || txtNgay_ct.IsValueValid == false)
                            )
                    {
                        // Reached when a start date is set and the entered date is either
                        // unreadable or outside the range M_NGAY_BAT_DAU to M_NGAY_KET_THUC. A
                        // valid date equal to either bound passes.
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isErr = true;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()) == true)
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isErr = true;
                        txtMa_qs.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) == true)
                    {
                        ExMessageBox.Show(1025, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Trims the text box as well, because a number made only of spaces counts
                        // as empty here.
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                        txtSo_ct.Focus();
                        isErr = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"].ToString().Trim()) == true)
                    {
                        ExMessageBox.Show(1030, "Chưa vào nhóm hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_Tc.Text = txtMa_Tc.Text.Trim();
                        txtMa_Tc.IsFocus = true;
                        isErr = true;
                    }
                    else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0 || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vt"].ToString()) == true)
                    {
                        // Also covers a first detail row that has no ma_vt. The check switches to
                        // the first tab and puts the cursor in the grid's first cell.
                        ExMessageBox.Show(385, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();
                        isErr = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()) == true)
                    {
                        ExMessageBox.Show(395, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct.Focus();
                        isErr = true;
                    }
                    else if (string.IsNullOrEmpty(txtMa_thue.Text.ToString().Trim()))
                    {
                        ExMessageBox.Show(1046, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_thue.IsFocus = true;
                        isErr = true;
                    }

                decimal t_tt_nt = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_tt_nt);
                if (isErr == false)
                {
                    // XOA DONG NEU MS RONG
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        // Removes invoice rows whose ma_ms is blank and commits after each
                        // removal, so the later checks and totals do not see those rows.
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[2].DefaultView)
                        {
                            if (string.IsNullOrEmpty(dr.Row["ma_ms"].ToString().Trim()))
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(dr.Row);
                                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            }
                        }
                    }
                    // dorsarel no thue
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        // For each invoice line, the stored procedure CheckValidTk_Cn returns a
                        // flag for its tax debit account. A flag of "1" means the account needs a
                        // customer code. If ma_kh is then blank, the save aborts at once and the
                        // cursor goes to that row's ma_kh cell. An empty result keeps cn as "0",
                        // so the line passes.
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                        {
                            string tk_thue_no = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["tk_thue_no"].ToString().Trim();
                            string ma_kh = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_kh"].ToString().Trim();
                            string cn = "0";

                            SqlCommand cmd = new SqlCommand();
                            cmd.CommandText = "EXEC [CheckValidTk_Cn] @tk";
                            // Sends the account as a fixed-length char(16) parameter, so the value
                            // is padded to that width.
                            cmd.Parameters.Add("@tk", SqlDbType.Char, 16).Value = tk_thue_no;
                            DataSet ds = Sql.ExcuteReader(cmd);

                            if (ds.Tables.Count > 0)
                            {
                                if (ds.Tables[0].Rows.Count > 0)
                                    cn = ds.Tables[0].Rows[0][0].ToString().Trim();

                                if (cn.Equals("1"))
                                {  //tk thue dorsarel no
                                    if (string.IsNullOrEmpty(ma_kh))
                                    {
                                        ExMessageBox.Show(4559, "Tk thuế là tk công nợ nhưng chưa nhập mã ncc!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        tiThue.Focus();
                                        GrdCtgt.ActiveCell =
                                            (GrdCtgt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_kh"];
                                        GrdCtgt.Focus();
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // KIEM TRA MST
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        // ktMST and ktHD make each warning appear at most once per save, however
                        // many rows fail. i follows the row position so the grid record at the
                        // same index can be focused.
                        bool ktMST = false;
                        bool ktHD = false;
                        int i = 0;
                        string so_ct_0, so_seri_0, ngay_ct_0, ma_so_thue;
                        so_ct_0 = "";
                        so_seri_0 = "";
                        ngay_ct_0 = "";
                        ma_so_thue = "";
                        foreach (DataRowView item in StartUpTrans.DsTrans.Tables[2].DefaultView)
                        {
                            // M_MST_CHECK "0" turns the tax-code checksum off. With "2", an
                            // invalid code aborts the save. Any other value only warns and lets
                            // the save continue. Blank tax codes are never checked.
                            if (StartUpTrans.M_MST_CHECK.Equals("0") == false)
                            {
                                if (!SysFunc.CheckSumMaSoThue(item.Row["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(item.Row["ma_so_thue"].ToString().Trim()) && ktMST == false)
                                {
                                    ExMessageBox.Show(435, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ktMST = true;
                                    if (StartUpTrans.M_MST_CHECK.Equals("2"))
                                        return;
                                }
                            }
                            // KIEM TRA TRUNG HOA DON
                            if (StartUpTrans.M_CHK_HD_VAO != 0)
                            {
                                so_ct_0 = item.Row["so_ct0"].ToString().Trim();
                                so_seri_0 = item.Row["so_seri0"].ToString().Trim();
                                // The date is shown as a short date string cut to at most 10
                                // characters, so its form follows the current culture. An empty
                                // ngay_ct0 gives an empty string, which turns the lookup off for
                                // that row.
                                ngay_ct_0 = !string.IsNullOrEmpty(item.Row["ngay_ct0"].ToString().Trim()) ? Convert.ToDateTime(item.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().PadRight(10).Substring(0, 10).Trim() : "";
                                ma_so_thue = item.Row["ma_so_thue"].ToString().Trim();


                                if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(),
                                                            so_ct_0, so_seri_0, ngay_ct_0, ma_so_thue)
                                    && ktHD == false
                                    && !string.IsNullOrEmpty(ngay_ct_0)
                                    )
                                {
                                    ExMessageBox.Show(440, string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", so_ct_0, so_seri_0, ngay_ct_0, ma_so_thue), MessageBoxButton.OK, MessageBoxImage.Information);
                                    ktHD = true;
                                    if (StartUpTrans.M_CHK_HD_VAO == 2)
                                        return;
                                }
                            }

                            // A row with only one of invoice number or invoice date filled is an
                            // error. Both messages can fire for the same row, and each one moves
                            // focus to the missing cell.
                            if (!string.IsNullOrEmpty(item.Row["so_ct0"].ToString().Trim()) ||
                                !string.IsNullOrEmpty(item.Row["ngay_ct0"].ToString().Trim()))
                            {
                                if (string.IsNullOrEmpty(item.Row["ngay_ct0"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    isErr = true;
                                    TabInfo.Focus();
                                    GrdCtgt.ActiveCell =
                                        (GrdCtgt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ngay_ct0"];
                                    GrdCtgt.Focus();
                                }
                                if (string.IsNullOrEmpty(item.Row["so_ct0"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(3005, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    isErr = true;
                                    TabInfo.Focus();
                                    GrdCtgt.ActiveCell =
                                        (GrdCtgt.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells["so_ct0"];
                                    GrdCtgt.Focus();
                                }
                            }
                            i++;
                        }
                       
                        // XOA DONG NEU SO_CT, NGAY_CT RONG
                        if (isErr == false)
                        {
                            if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                            {
                                foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[2].DefaultView)
                                {
                                    if (string.IsNullOrEmpty(dr.Row["so_ct0"].ToString().Trim()) ||
                                        string.IsNullOrEmpty(dr.Row["ngay_ct0"].ToString().Trim()))
                                    {
                                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(dr.Row);
                                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                    }
                                }

                                Sum_ALL();
                            }
                        }


                        // kiem tra phieu nhap nhieu hoa don
                        if (((int)StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["nhieu_pn"]) != 1)
                        {
                            var dt = from x in StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>()
                                     select String.Format("[{0}]_[{1}]_[{2}]_[{3}]",
                                        x["so_ct0"].ToString().Trim(), x["ngay_ct0"].ToString().Trim(), x["ma_so_thue"].ToString().Trim(), x["so_seri0"].ToString().Trim());
                            if (dt.Distinct().Count() > 1)
                            {
                                ExMessageBox.Show(1050, "Chỉ được cập nhật 1 hóa đơn cho nhiều phiếu nhập.", MessageBoxButton.OK, MessageBoxImage.Information);
                                isErr = true;
                            }
                        }

                        // A false result from CheckVoucherOutofDate aborts the save before
                        // anything is written.
                        if (!CheckVoucherOutofDate())
                        {
                            isErr = true;
                            return;
                        }

                    }


                    // Compares the header totals with the invoice sums after rounding. In base
                    // currency both sides use M_ROUND and the base amount is set equal to the
                    // foreign one. Otherwise foreign amounts use M_ROUND_NT and base amounts
                    // M_ROUND. A mismatch only shows a warning, and the save continues.
                    if (GrdCtgt.Records.Count > 0)
                    {
                        decimal sum_ = Convert.ToDecimal(oSumNT.Equals(DBNull.Value) ? 0 : oSumNT), t_tien_nt1 = Convert.ToDecimal(t_tien_nt.Equals(DBNull.Value) ? 0 : t_tien_nt);
                        decimal sum1 = Convert.ToDecimal(oSum.Equals(DBNull.Value) ? 0 : oSum), t_tien1 = Convert.ToDecimal(t_tien.Equals(DBNull.Value) ? 0 : t_tien);
                        if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                        {
                            sum_ = SysFunc.Round(sum_, StartUpTrans.M_ROUND);
                            sum1 = sum_;
                            t_tien_nt1 = SysFunc.Round(t_tien_nt1, StartUpTrans.M_ROUND);
                            t_tien1 = t_tien_nt1;
                        }
                        else
                        {
                            sum_ = SysFunc.Round(sum_, StartUpTrans.M_ROUND_NT);
                            sum1 = SysFunc.Round(sum1, StartUpTrans.M_ROUND);
                            t_tien_nt1 = SysFunc.Round(t_tien_nt1, StartUpTrans.M_ROUND_NT);
                            t_tien1 = SysFunc.Round(t_tien1, StartUpTrans.M_ROUND);
                        }

                        if (t_tien_nt1 != sum_ || t_tien1 != sum1)
                            ExMessageBox.Show(460, "Tổng tiền/ tiền ngoại tệ khác với tổng tiền/ tiền ngoại tệ trong các hóa đơn giá trị gia tăng!", MessageBoxButton.OK, MessageBoxImage.Information);

                    }

                    string stt_rec0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                    // At least one invoice line must remain after the removals above, or the save
                    // is blocked.
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 0)
                    {
                        ExMessageBox.Show(1040, "Chưa khai báo thông tin hoá đơn thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_Tc.IsFocus = true;
                        isErr = true;
                    }
                }
                }
                #region luu du lieu xuong CSDL
                // Save stage. Sequence saves enter it directly, and interactive saves enter it
                // only after every check above has passed.
                if (isErr == false)
                {
                    // CAP NHAT HOA DON
                    if (IsSequenceSave == false)
                    {
                        // neu chua co ma GD thi lay mac dinh cua ct
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString().Trim()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];

                        // Stamps each detail line with the header's date, number and voucher type.
                        // It then rebuilds amounts as the goods amount plus allocated cost, for
                        // example tien0 100 plus cp 5 gives tien 105 after rounding with M_ROUND.
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                        {
                            // GIU LAI NGAY_CT, SO_CT, MA_CT va TIEN_NTxxx KHI CLICK HOP THU
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_ct"] = StartUpTrans.Ma_ct;
                            decimal tien = 0, tien_nt = 0, tien0 = 0, tien_nt0 = 0;
                            tien_nt0 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"], 0);
                            tien_nt = SysFunc.Round(tien_nt0 + ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp_nt"], 0), StartUpTrans.M_ROUND_NT);
                            tien0 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"], 0);
                            tien = SysFunc.Round(tien0 + ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp"], 0), StartUpTrans.M_ROUND);
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = tien;
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = tien_nt;
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"] = tien0;
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"] = tien_nt0;

                            decimal gia, gia_nt, so_luong, gia0, gia_nt0, cp, cp_nt;
                            gia = 0; gia_nt = 0; so_luong = 0; gia0 = 0; gia_nt0 = 0; cp = 0; cp_nt = 0;
                            so_luong = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"], 0);
                            gia_nt0 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt0"], 0);
                            gia0 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia0"], 0);
                            cp_nt= ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp_nt"], 0);
                            cp = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["cp"], 0);
                            // The unit price adds cost per unit. With gia0 10, cp 5 and so_luong
                            // 2, gia is 10 + 2.5, rounded by M_ROUND_GIA. If so_luong is zero or
                            // negative, gia and gia_nt stay 0 and no division happens.
                            if (so_luong > 0)
                            {
                                gia_nt = gia_nt0 + SysFunc.Round(cp_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT);
                                gia = gia0 + SysFunc.Round(cp / so_luong, StartUpTrans.M_ROUND_GIA);
                            }
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = gia;
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = gia_nt;
                            // In base currency the base-currency prices are overwritten with the
                            // foreign-currency ones, so both columns hold the same numbers.
                            if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia0"] = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt0"];
                            }

                        }

                        // CAP NHAT THONG TIN CHO MANG CON CTGT
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                        {
                            // GIU LAI MA_NT, TY_GIAxxx, STATUS
                            StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_nt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_gia"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_giaf"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[i]["status"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_gd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"];
                        }


                        // Copies the invoice number, date and series of the first invoice line
                        // into the header. When there are no invoice lines, the header fields are
                        // cleared, with the date set to DBNull.
                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            int currentRow = 0;
                            if (currentRow != -1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[currentRow]["so_ct0"];
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[currentRow]["ngay_ct0"];
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[currentRow]["so_seri0"];
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_ct0"];
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["ngay_ct0"];
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_seri0"];
                            }
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                                if (StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ngay_ct0"] == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] && StartUpTrans.DsTrans.Tables[2].DefaultView[i]["so_ct0"] == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"])
                                {
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_seri0"];
                                    break;
                                }


                        }
                        else
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = "";
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = DBNull.Value;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = "";
                        }

                        // A blank payment term is filled from the han_tt column of the customer
                        // row the lookup box returned. If the lookup returned no row, the header
                        // is left unchanged.
                        if (txtMa_kh.RowResult != null)
                        {
                            // HAN_TT
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] == DBNull.Value ||
                                string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"].ToString()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = txtMa_kh.RowResult["han_tt"].ToString().Trim();
                        }

                        decimal ty_gia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                        // Amount balancing runs only when manual amount editing is off and a
                        // nonzero exchange rate is set. Tax allocation to the detail lines runs on
                        // every interactive save.
                        if (ChkSuaTien.IsChecked == false && ty_gia != 0)
                        {
                            CanBangTien();
                        }
                        PhanBoThueInCT();

                        // The header totals are rebuilt as t_tien_nt = t_tien_nt0 + t_cp_nt,
                        // rounded with M_ROUND_NT, and t_tien = t_tien_nt × ty_gia, rounded with
                        // M_ROUND. For example, 1,050 at a rate of 2 gives 2,100.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = SysFunc.Round(ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"], 0)
                                                                                                    + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"], 0), StartUpTrans.M_ROUND_NT);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SysFunc.Round(ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"], 0)
                                                                                                * ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0), StartUpTrans.M_ROUND);
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                    }

                    // KHAI BAO MANG PHU CHO PH IN XONG XOA
                    DataTable dt_ph = StartUpTrans.DsTrans.Tables[0].Clone();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_ct"] = StartUpTrans.DmctInfo["ct_nxt"];
                    dt_ph.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    if (IsSequenceSave == false)
                    {
                        // Only the copy sent to the database gets this status. The in-memory
                        // header keeps its own value.
                        dt_ph.Rows[0]["status"] = 0; // khong doi thanh tien hay ko doi tien
                    }

                    // dung khi sua so cu
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] =
                       StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');

                    // Writes the header row to the table named by m_phdbf. The arguments name
                    // stt_rec as the key and pass "stt_rec;row_id". A failure returns before any
                    // detail or invoice table is touched.
                    if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt_ph, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Builds detached copies of the visible detail and invoice rows for the
                    // writes. For interactive saves it first stamps each row with the number
                    // currently in txtSo_ct.
                    DataTable dtCT = StartUpTrans.DsTrans.Tables[1].Clone(), dtCTGT = StartUpTrans.DsTrans.Tables[2].Clone();
                    foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (IsSequenceSave == false)
                        {
                            dr.Row["so_ct"] = txtSo_ct.Text;
                        }
                        dtCT.Rows.Add(dr.Row.ItemArray);
                    }
                    foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[2].DefaultView)
                    {
                        if (IsSequenceSave == false)
                        {
                            dr.Row["so_ct"] = txtSo_ct.Text;
                        }
                        dtCTGT.Rows.Add(dr.Row.ItemArray);
                    }


                    // UPDATE CHI TIET KHO PH11
                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCT, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), dtCTGT, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // CAP NHAT THEM CHO PH11EX
                    string pmphd = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                    if (Sql.Schema.IsExist(pmphd))
                    {
                        if (!DataProvider.UpdateCtTable(pmphd, dt_ph, dt_ph.DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(460, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }

                    // KIEM TRA XEM CO BI TRUNG SO CT HAY KO
                    if (IsSequenceSave == false)
                    {
                        if (isErr == false)
                        {
                            // CheckData runs after the writes, so any problem it reports leaves
                            // the rows stored. Setting isErr here only keeps the form in edit mode
                            // and skips the follow-up updates below. Each result row gives a check
                            // code in column 0 and, for line checks, a grid index in column 1.
                            dsCheckData = StartUp.CheckData();
                            dsCheckData.Tables[0].AcceptChanges();

                            if (dsCheckData.Tables.Count > 0)
                            {
                                foreach (DataRowView dr in dsCheckData.Tables[0].DefaultView)
                                {
                                    if (isErr == true)
                                        break;
                                    string editGroup = dr[0].ToString();
                                    switch (editGroup)
                                    {
                                        case "PH01":
                                            // M_trung_so "1" asks whether to keep a duplicate
                                            // voucher number and shows the last number used in the
                                            // book. "2" refuses it. Any other value accepts the
                                            // duplicate without a message.
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(475, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    isErr = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                ExMessageBox.Show(480, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                isErr = true;
                                            }
                                            break;
                                        case "PH02":
                                            ExMessageBox.Show(485, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isErr = true;
                                            txtMa_nx.IsFocus = true;

                                            break;
                                        case "CT01":
                                            // The grid row to focus comes from the second column
                                            // of the check result. It is converted through Int16,
                                            // so indexes above 32767 would overflow.
                                            int iRow = Convert.ToInt16(dr[1]);
                                            ExMessageBox.Show(490, "Tk vật tư là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isErr = true;
                                            tiHT.Focus();
                                            GrdCt.ActiveCell =
                                                (GrdCt.Records[iRow] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "GT01":
                                            int iRow1 = Convert.ToInt16(dr[1]);
                                            ExMessageBox.Show(495, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            isErr = true;
                                            tiThue.Focus();
                                            GrdCtgt.ActiveCell =
                                                (GrdCtgt.Records[iRow1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_thue_no"];
                                            GrdCtgt.Focus();
                                            break;
                                        default:
                                            break;
                                    }
                                    // Each result row is removed after it is handled. The loop
                                    // stops at the first one that sets isErr.
                                    dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                }
                            }
                        }
                    }




                    if (isErr == false)
                    {


                        // CAP NHAT LAI CAC PHIEU TLDT
                        string[] StrAry = new string[] { "stt_rec", "so_ct", "stt_rec_pn" };
                        // Takes the distinct voucher, number and stt_rec_pn combinations from the
                        // detail lines. For each one it writes this voucher's stt_rec and number
                        // into the record named by stt_rec_pn.
                        DataView dvVoucher = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable(true, StrAry).DefaultView;
                        foreach (DataRowView drRowVoucher in dvVoucher)
                        {
                            string table_pn = "PH77";
                            // Characters 2 to 4 of stt_rec_pn pick the table: "PNA" selects PH71,
                            // and any other value selects PH77. The value must be at least 4
                            // characters long, or Substring throws.
                            string c2_pn = drRowVoucher["stt_rec_pn"].ToString().Substring(1, 3);
                            if (c2_pn.Equals("PNA"))
                            {
                                table_pn = "PH71";
                            }
                            // The table name is joined into the SQL text, while the three values
                            // are sent as parameters.
                            string strUpdate = "UPDATE " + table_pn + " SET stt_rec_vc33 = @stt_rec, so_ct_vc33 = @so_ct WHERE stt_rec = @stt_rec_pn";
                            SqlCommand cmd = new SqlCommand(strUpdate);
                            cmd.Parameters.AddWithValue("@stt_rec", drRowVoucher["stt_rec"].ToString().Trim());
                            cmd.Parameters.AddWithValue("@so_ct", drRowVoucher["so_ct"].ToString());
                            cmd.Parameters.AddWithValue("@stt_rec_pn", drRowVoucher["stt_rec_pn"].ToString());
                            Sql.ExcuteNonQuery(cmd);
                        }
                        #region UPDATE KHO

                        // CAP NHAT TON KHO
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        ThreadStart thrUpd = () =>
                        {
                            postStt_rec = _stt_rec1;
                            Post();
                            if (IsSequenceSave == false)
                            {
                                // The stock refresh is sent back to the UI thread and runs only if
                                // the header view still shows the same voucher. This lets the user
                                // move to another voucher while Post is still running.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                    {
                                        if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                        {
                                            UpdateTonKho();
                                            loaddataDu13();
                                        }
                                    }));
                            }
                        };

                        new Thread(thrUpd).Start();
                        #endregion

                        if (IsSequenceSave == false)
                        {
                            // GetiRow finds where this voucher now sits in the header table. If
                            // that differs from iRow, a copy of the row is inserted at the new
                            // place and the old row is removed. With iRow 5 and curRow 2, the copy
                            // goes in at 2. With iRow 2 and curRow 5, it goes in at 6, because the
                            // old row still fills an earlier slot, and it ends up at 5 once the
                            // old row is removed.
                            int curRow = GetiRow(StartUpTrans.DsTrans.Tables[0],
                                            StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != curRow)
                            {
                                DataRow rMovedDown = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow rInserted = StartUpTrans.DsTrans.Tables[0].NewRow();

                                rInserted.ItemArray = rMovedDown.ItemArray;
                                if (iRow > curRow)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(rInserted, curRow);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(rInserted, curRow + 1);

                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(rMovedDown);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                iRow = curRow;
                            }

                            // A successful interactive save switches the form back to view mode.
                            currActionTask = ActionTask.View;
                            IsInEditMode.Value = false;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is only logged. Rows already written to the database are not
                // undone here.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
    }
}
