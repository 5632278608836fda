/*
 * Validates, recomputes and saves one voucher held in the three tables of StartUpTrans.DsTrans:
 * table 0 is the header, whose first view row is the voucher, table 1 holds the detail lines and
 * table 2 the VAT lines. V_Nhan acts only in edit mode. It first runs checks on the screen and on
 * the data, then rewrites derived columns and writes the header, detail and VAT copies through
 * DataProvider. After that it asks the server for further checks, reserves document numbers and
 * starts posting on a background thread. The local flag fl carries a blocking result from one
 * stage to the next, and each stage is skipped once fl is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmDefine;
using Smdmdoc;
using SmErrorLib;
using SeldaVia;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using System.Windows.Markup;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Saves the voucher now being edited. A check that fails shows a coded message box and
        /// moves focus to the field at fault. It then either returns at once or sets fl, so that
        /// the later `if (!fl)` stages are skipped. Any exception thrown anywhere in the method
        /// goes to ErrorLog.CatchMessage, and the form stays in edit mode.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // Commits pending edits on all three tables before anything is read. Rows deleted
                // in the grids are removed for good, so the sums and view counts below see only
                // live rows.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                // The voucher is the first row of the header's default view. The method assumes
                // that view has at least one row.
                DataRowView drvMain = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string stt_rec = drvMain["stt_rec"].ToString().Trim();
                decimal decT_tt_nt;
                decimal decT_tt;
                // Each header amount is read through ParseDecimal with 0 as the fallback argument.
                decimal decTy_gia = ParseDecimal(drvMain["ty_gia"], 0);
                decimal decT_cp_nt = ParseDecimal(drvMain["t_cp_nt"], 0);
                decimal decT_cp = ParseDecimal(drvMain["t_cp"], 0);
                // The header total used for the VAT comparison further down is the amount after
                // discount plus cost. For example, t_tien_sau_ck_nt 1,000 plus t_cp_nt 50 gives
                // decT_tt_nt 1,050.
                decT_tt_nt = ParseDecimal(drvMain["t_tien_sau_ck_nt"], 0);
                decT_tt = ParseDecimal(drvMain["t_tien_sau_ck"], 0);
                decT_tt_nt += decT_cp_nt;
                decT_tt += decT_cp;

                // These stay 0 when no detail or VAT row matches the voucher, so a header with a
                // non-zero cost or total then fails the matching checks.
                decimal decT_tien_nt = 0;
                decimal decT_tien = 0;
                decimal decT_ck_nt = 0;
                decimal decT_ck = 0;

                // Sums cp_nt and cp over the detail rows whose stt_rec exactly equals the trimmed
                // header key. Every selected row has the same key, so there is at most one group,
                // and element [0] holds the totals.
                var temp2detail = (from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                   where b.Field<string>("stt_rec") == stt_rec
                                   group b by b["stt_rec"].ToString().Trim() into x
                                   select new { new_cp_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["cp_nt"])), new_cp = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["cp"])) }).ToArray();
                // With details carrying cp 60 and 30, decT_ck becomes 90. A header t_cp of 100
                // then fails the cost check at the end of the header checks.
                if (temp2detail.Any())
                {
                    decT_ck_nt = temp2detail[0].new_cp_nt;
                    decT_ck = temp2detail[0].new_cp;
                }
                // Does the same grouping on the VAT table, but sums t_tien_nt and t_tien. The
                // result is kept in the same anonymous member names new_cp_nt and new_cp.
                var temp2VAT = (from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                   where b.Field<string>("stt_rec") == stt_rec
                                   group b by b["stt_rec"].ToString().Trim() into x
                                   select new { new_cp_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["t_tien_nt"])), new_cp = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["t_tien"])) }).ToArray();
                if (temp2VAT.Any())
                {
                    decT_tien_nt = temp2VAT[0].new_cp_nt;
                    decT_tien = temp2VAT[0].new_cp;
                }
                // Outside edit mode the method does nothing apart from the commits and sums above.
                if (IsInEditMode.Value)
                {
                    bool fl = false;
                    // Ends any cell edit in the detail and VAT grids. Values still being typed are
                    // then written into the rows before they are checked.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // If the focused element is a TextBoxAutoComplete with a ParentControl, the
                    // save depends on CheckLostFocus. When it returns false, the method leaves
                    // without showing a message of its own.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        var tmpTxt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (tmpTxt.ParentControl != null)
                        {
                            if (!tmpTxt.ParentControl.CheckLostFocus()) return;
                        }
                    }
                    // Header checks form one else-if chain, so only the first missing or invalid
                    // field is reported. Each branch sets fl rather than returning, so the
                    // zero-total prompt below still runs.
                    if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                    {
                        ExMessageBox.Show(640, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdRcpt.txtMa_kh.IsFocus = true;
                        fl = true;
                    }
                    else if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim()))
                    {
                        ExMessageBox.Show(645, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdRcpt.txtMa_nx.IsFocus = true;
                        fl = true;
                    }
                    else if (String.IsNullOrEmpty(gbRcpt.txtNgay_ct.Text.ToString()))
                    {
                        ExMessageBox.Show(650, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbRcpt.txtNgay_ct.Focus();
                        fl = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null && (!gbRcpt.txtNgay_ct.IsValueValid || gbRcpt.txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || gbRcpt.txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        fl = true;
                        gbRcpt.txtNgay_ct.Focus();
                    }
                    else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0 || String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vt"].ToString()))
                    {
                        ExMessageBox.Show(655, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();
                        fl = true;
                    }
                    else if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        fl = true;
                        gbRcpt.txtMa_qs.IsFocus = true;
                    }
                    else if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(665, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbRcpt.txtSo_ct.Focus();
                        gbRcpt.txtSo_ct.Text = gbRcpt.txtSo_ct.Text.Trim();
                        fl = true;
                    }
                    else if (!IsCopyPx && String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_px"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1640, "Chưa vào mã khách nhận!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        tabctrlMain.SelectedIndex = 1;
                        Grdpx.txtMa_kh_px.IsFocus = true;
                        fl = true;
                    }
                    else if (!IsCopyPx && String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_px"].ToString()))
                    {
                        ExMessageBox.Show(16101, "Chưa nhập quyển chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        fl = true;
                        tabctrlMain.SelectedIndex = 1;
                        gbPx.txtMa_qs_px.IsFocus = true;
                    }
                    else if (!IsCopyPx && String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1665, "Chưa vào số chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        tabctrlMain.SelectedIndex = 1;
                        gbPx.txtSo_ct_px.Focus();
                        gbPx.txtSo_ct_px.Text = gbPx.txtSo_ct_px.Text.Trim();
                        fl = true;
                    }
                    else if(decT_ck_nt != decT_cp_nt || decT_ck != decT_cp)
                    {
                        ExMessageBox.Show(680, "Tổng chi phí khác với chi phí tổng cộng của các vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Win32.SendKey(ModifierKeys.Alt, Key.D2);
                        GrdCp.ActiveCell = (GrdCp.Records[0] as DataRecord).Cells["cp_nt"];
                        GrdCp.Focus();
                        fl = true;
                    }
                    // This prompt runs whether or not a header check above has already set fl.
                    // When t_tt_nt is empty or cannot be parsed, TryParse leaves 0, so the prompt
                    // appears in that case too. The default answer is No, and No returns at once.
                    decimal decCheckTongTien=0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(),out decCheckTongTien);
                    if(decCheckTongTien==0)
                    {
                        if(ExMessageBox.Show(4454,"Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo,MessageBoxImage.Question,MessageBoxResult.No)==MessageBoxResult.No)
                        {
                            fl = true;
                            return;
                        }
                    }

                    // All later stages, including every write to the database, run only when no
                    // header check failed.
                    if (!fl)
                    {
                        // UpdateAllGiaSauck and Sum_ALL run before the detail rows are renumbered
                        // and read. The values they leave in the tables are the ones checked and
                        // saved from here on.
                        UpdateAllGiaSauck();
                        Sum_ALL();
                                                    // Picks this voucher's detail rows, leaving out
                                                    // detached or deleted ones, and sorts them by the
                                                    // current stt_rec0 taken as text. The loop below
                                                    // then renumbers them in that order.
                                                    DataRowView[] selectRows11 = (from x in new DataView(StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>().Where(x => { if (x.Row.RowState == DataRowState.Detached || x.Row.RowState == DataRowState.Deleted) return false; else return x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(); }) orderby x["stt_rec0"].ToString() select x).ToArray();
                        if (selectRows11.Length > 0)
                        {
                            for (int i = 0; i < selectRows11.Length; i++)
                            {
                                var rv = selectRows11[i];
                                // Line numbers are rewritten from 1 upward using
                                // M_FORMAT_STT_REC0. Three rows receive the formatted values of 1,
                                // 2 and 3, whatever gaps the old numbers had.
                                rv["stt_rec0"] = string.Format(DalnoLio.Sys.Var.M_FORMAT_STT_REC0, (i + 1));
                                // The first row missing ma_vt, ma_kho_i, tk_vt or tk_nvl stops the
                                // save. Rows before it keep their new stt_rec0. The position i in
                                // the sorted array is used as the grid record index when the cell
                                // is focused.
                                if (String.IsNullOrEmpty(rv["ma_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(685, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (String.IsNullOrEmpty(rv["ma_kho_i"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(690, "Chưa vào mã kho, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_kho_i"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (String.IsNullOrEmpty(rv["tk_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(695, "Chưa vào tài khoản nợ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (String.IsNullOrEmpty(rv["tk_nvl"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(700, "Chưa vào tài khoản tài khoản nợ 2, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_nvl"];
                                    GrdCt.Focus();
                                    return;
                                }
                            }
                            // Commits the new line numbers before the VAT stage.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        }
                        // For each VAT row, the CheckValidTk_Cn procedure is run with tk_thue_no
                        // passed as a 16-character Char parameter. One query is made per row.
                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                            {
                                string tk_thue_no = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["tk_thue_no"].ToString().Trim();
                                string ma_kh = StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_kh"].ToString().Trim();
                                string isChk_Tk_Cn =  "0";
                                SqlCommand cmdChkTkCn = new SqlCommand();
                                cmdChkTkCn.CommandText = "EXEC [CheckValidTk_Cn] @tk";
                                cmdChkTkCn.Parameters.Add("@tk", SqlDbType.Char, 16).Value = tk_thue_no;
                                DataSet dsObjCheckTkCn = DalnoLio.Sql.ExcuteReader(cmdChkTkCn);
                                if (dsObjCheckTkCn.Tables.Count > 0)
                                {
                                    // The flag stays "0" when the procedure returns no table or no
                                    // rows. Only the exact value "1" in the first cell of the
                                    // first row, together with an empty ma_kh, blocks the save and
                                    // focuses that row's ma_kh cell.
                                    if (dsObjCheckTkCn.Tables[0].Rows.Count > 0) isChk_Tk_Cn = dsObjCheckTkCn.Tables[0].Rows[0][0].ToString().Trim();
                                    if (isChk_Tk_Cn.Equals("1") && string.IsNullOrEmpty(ma_kh))
                                    {
                                        ExMessageBox.Show(4559, "Tk thuế là tk công nợ nhưng chưa nhập mã ncc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        tiThue.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[i] as DataRecord).Cells["ma_kh"];
                                        GrdCtgt.Focus();
                                        return;
                                    }
                                }
                            }
                        }
                        // VAT rows with an empty ma_ms are deleted and the deletion is committed,
                        // so they are neither checked nor saved.
                        var tmp11 = (from x in StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().Where(x => 
                        {
                            if (String.IsNullOrEmpty(x["ma_ms"].ToString().Trim())) return true;
                            else return false;
                        } )
                        select x).ToArray();
                        if (tmp11.Any())
                        {
                            foreach (var drv in tmp11)
                                drv.Delete();
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                        }
                        // This whole VAT block, including the CheckVoucherOutofDate call at its
                        // end, runs only when VAT rows remain after that cleanup.
                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            // blnAlMst and flagSOHDKYHIEU make the tax-code warning and the
                            // duplicate-invoice warning show at most once per save. The counter i
                            // follows the foreach position so that grid records can be focused.
                            bool blnAlMst = false;
                            int i = 0;
                            bool flagSOHDKYHIEU = false;
                            string strSCT = "";
                            string strKHMS = "";
                            string strMSTHUE = "";
                            string strNGAYHD = "";
                            foreach (DataRowView drDToKhaiVATout in StartUpTrans.DsTrans.Tables[2].DefaultView)
                            {
                                // When M_MST_CHECK is "0", no check is made. Any other value
                                // checks ma_so_thue with SysFunc.CheckSumMaSoThue and skips empty
                                // codes. Only "2" stops the save; other values just warn once and
                                // go on.
                                if (!StartUpTrans.M_MST_CHECK.Equals("0"))
                                {
                                    if (!SysFunc.CheckSumMaSoThue(drDToKhaiVATout.Row["ma_so_thue"].ToString().Trim()) && !String.IsNullOrEmpty(drDToKhaiVATout.Row["ma_so_thue"].ToString().Trim()) && !blnAlMst)
                                    {
                                        ExMessageBox.Show(710, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        blnAlMst = true;
                                        if (StartUpTrans.M_MST_CHECK.Equals("2"))
                                        {
                                            return;
                                        }
                                    }
                                }
                                //kiem tra trung hoa don
                                if (StartUpTrans.M_CHK_HD_VAO != 0)
                                {
                                    // The duplicate-invoice lookup runs when M_CHK_HD_VAO is
                                    // non-zero. It passes the voucher key, so_ct0, so_seri0, the
                                    // date as text and ma_so_thue to StartUp.CheckExistHDVao.
                                    strSCT = drDToKhaiVATout.Row["so_ct0"].ToString().Trim();
                                    strKHMS = drDToKhaiVATout.Row["so_seri0"].ToString().Trim();
                                    // ngay_ct0 is turned into a short date string in the current
                                    // culture, padded to 10 characters, cut to 10 and trimmed. An
                                    // empty value stays "".
                                    strNGAYHD = !String.IsNullOrEmpty(drDToKhaiVATout.Row["ngay_ct0"].ToString().Trim()) ? Convert.ToDateTime(drDToKhaiVATout.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().PadRight(10).Substring(0, 10).Trim() : "";
                                    strMSTHUE = drDToKhaiVATout.Row["ma_so_thue"].ToString().Trim();
                                    // A match warns once. Only an M_CHK_HD_VAO of 2 returns; any
                                    // other non-zero value lets the save continue.
                                    if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), strSCT, strKHMS, strNGAYHD, strMSTHUE) && !flagSOHDKYHIEU)
                                    {
                                        ExMessageBox.Show(715, String.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", strSCT, strKHMS, strNGAYHD, strMSTHUE), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagSOHDKYHIEU = true;
                                        if (StartUpTrans.M_CHK_HD_VAO == 2)
                                        {
                                            return;
                                        }
                                    }
                                }
                                //kiem tra nhap so can thiet
                                if (ChkSuanhieu_hdthue.IsChecked == true)
                                {
                                    // With ChkSuanhieu_hdthue checked, a row missing both so_ct0
                                    // and ngay_ct0 brings up a question. Yes keeps the user
                                    // editing by setting fl. No lets the save go on, and that row
                                    // is then deleted after the loop.
                                    if (String.IsNullOrEmpty(drDToKhaiVATout.Row["so_ct0"].ToString().Trim()) && String.IsNullOrEmpty(drDToKhaiVATout.Row["ngay_ct0"].ToString().Trim()))
                                    {
                                        if (ExMessageBox.Show(3010, "Có nhập tiếp không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                        {
                                            fl = true;
                                            TabInfo.Focus();
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[i] as DataRecord).Cells["so_ct0"];
                                            GrdCtgt.Focus();
                                        }
                                    }
                                    else
                                    {
                                        // A row missing only one of the two fields is blocking.
                                        // Both messages can appear for the same row, because these
                                        // branches set fl instead of returning, so every row is
                                        // still visited.
                                        if (String.IsNullOrEmpty(drDToKhaiVATout.Row["ngay_ct0"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fl = true;
                                            TabInfo.Focus();
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[i] as DataRecord).Cells["ngay_ct0"];
                                            GrdCtgt.Focus();
                                        }
                                        if (String.IsNullOrEmpty(drDToKhaiVATout.Row["so_ct0"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(3005, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fl = true;
                                            TabInfo.Focus();
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[i] as DataRecord).Cells["so_ct0"];
                                            GrdCtgt.Focus();
                                        }
                                    }
                                    // Under the same checkbox, an empty ma_thue is blocking for
                                    // every VAT row.
                                    if (String.IsNullOrEmpty(drDToKhaiVATout.Row["ma_thue"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        fl = true;
                                        TabInfo.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[i] as DataRecord).Cells["ma_thue"];
                                        GrdCtgt.Focus();
                                    }
                                }
                                // Moves the grid record index forward in step with the foreach.
                                i++;
                            }
                            // When nothing blocked, VAT rows still missing so_ct0 or ngay_ct0 are
                            // dropped and totals are rebuilt with Sum_ALL. With the checkbox
                            // unchecked, such rows are removed here without any message.
                            if (!fl)
                            {
                                if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                                {
                                    DataRowView[] selectRows1 = (from x in StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().Where(x => {
                                        if (String.IsNullOrEmpty(x["so_ct0"].ToString().Trim()) || String.IsNullOrEmpty(x["ngay_ct0"].ToString().Trim())) return true;
                                        else return false;
                                    } )
                                    select x).ToArray();
                                    if (selectRows1.Any())
                                    {
                                        foreach (var drv in selectRows1)
                                            drv.Delete();
                                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                        Sum_ALL();
                                    } 
                                }
                            }
                            // A false result from CheckVoucherOutofDate ends the save. This call
                            // is reached even when fl was set in the loop above.
                            if (!CheckVoucherOutofDate())
                            {
                                fl = true;
                                return;
                            }
                        }
                        // Header-level invoice fields follow the same rule as the VAT rows. The
                        // check applies only when ChkSuanhieu_hdthue is unchecked and txtMa_Tc has
                        // text: both empty asks whether to keep editing, and one empty blocks.
                        if (ChkSuanhieu_hdthue.IsChecked == false && !String.IsNullOrEmpty(txtMa_Tc.Text.Trim()))
                        {
                            if (String.IsNullOrEmpty(txtSo_cthd.Text.Trim()) && String.IsNullOrEmpty(txtngay_cthd.Text.Trim()))
                            {
                                if (ExMessageBox.Show(3010, "Có nhập tiếp không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                {
                                    fl = true;
                                    txtSo_cthd.Focus();
                                }
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(txtngay_cthd.Text.Trim()))
                                {
                                    ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    fl = true;
                                    txtngay_cthd.Focus();
                                }
                                if (String.IsNullOrEmpty(txtSo_cthd.Text.Trim()))
                                {
                                    ExMessageBox.Show(3005, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    fl = true;
                                    txtSo_cthd.Focus();
                                }
                            }
                        }
                        // With no VAT rows and the checkbox unchecked, the header's invoice and
                        // tax columns are cleared. Text columns become empty, dates and the rate
                        // become DBNull, and t_thue_nt and t_thue become 0.
                        if (!fl && StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 0 && ChkSuanhieu_hdthue.IsChecked == false)
                        {
                            drvMain["so_cthd"] = string.Empty;
                            drvMain["ma_ms"] = string.Empty;
                            drvMain["mau_hd"] = string.Empty;
                            drvMain["so_seri_hd"] = string.Empty;
                            drvMain["thue_suathd"] = DBNull.Value;
                            drvMain["ma_thuehd"] = string.Empty;
                            drvMain["tk_thue_nohd"] = string.Empty;
                            drvMain["tk_thue_cohd"] = string.Empty;
                            drvMain["gc_thue"] = string.Empty;
                            drvMain["ma_thckhd"] = string.Empty;
                            drvMain["han_tthd"] = DBNull.Value;
                            drvMain["ngay_cthd"] = DBNull.Value;
                            drvMain["t_thue_nt"] = 0;
                            drvMain["t_thue"] = 0;
                        }

                        if (GrdCtgt.Records.Count > 0)
                        {
                            // In the base currency, the foreign figure is rounded with M_ROUND and
                            // copied into the base figure. Otherwise each figure is rounded with
                            // its own setting, M_ROUND_NT or M_ROUND.
                            if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                            {
                                decT_tien_nt = SysFunc.Round(decT_tien_nt, StartUpTrans.M_ROUND);
                                decT_tien = decT_tien_nt;
                                decT_tt_nt = SysFunc.Round(decT_tt_nt, StartUpTrans.M_ROUND);
                                decT_tt = decT_tt_nt;
                            }
                            else
                            {
                                decT_tien_nt = SysFunc.Round(decT_tien_nt, StartUpTrans.M_ROUND_NT);
                                decT_tien = SysFunc.Round(decT_tien, StartUpTrans.M_ROUND);
                                decT_tt_nt = SysFunc.Round(decT_tt_nt, StartUpTrans.M_ROUND_NT);
                                decT_tt = SysFunc.Round(decT_tt, StartUpTrans.M_ROUND);
                            }
                            // A mismatch here only shows a message and does not set fl. For
                            // example, a header total of 1,050 against VAT lines summing to 1,000
                            // warns, and the save continues.
                            if (decT_tt_nt != decT_tien_nt || decT_tt != decT_tien)
                                ExMessageBox.Show(735, "Tổng tiền/ tiền ngoại tệ khác với tổng tiền/ tiền ngoại tệ trong các hóa đơn giá trị gia tăng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        if (!fl)
                        {
                            // An empty ma_gd takes the default from DmctInfo.
                            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString().Trim()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                            // so_cthd is trimmed and left-padded with spaces to the database
                            // length of so_ct0. With a length of 12, "123" is stored as nine
                            // spaces followed by "123".
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"), ' ');
                            // Each detail row takes ngay_ct and so_ct from the header and ma_ct
                            // from StartupBase before its amounts are rebuilt.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                DataRowView drDtl = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                                drDtl["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                drDtl["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                drDtl["ma_ct"] = StartupBase.Ma_ct;

                                decimal decT_tien_nt0;
                                decimal decT_tien0;
                                decimal dect_tien_nt;
                                decimal dect_tien;
                                dect_tien_nt = 0;
                                dect_tien = 0;
                                decT_tien_nt0 = 0;
                                decT_tien0 = 0;
                                decT_tien_nt0 = ParseDecimal(drDtl["tien_nt0"], 0);
                                // The line amount is base amount plus cost minus discount, rounded
                                // per currency. For example, tien_nt0 500, cp_nt 20 and ck_nt 5
                                // give tien_nt 515.
                                dect_tien_nt = SysFunc.Round(decT_tien_nt0 + ParseDecimal(drDtl["cp_nt"], 0) - ParseDecimal(drDtl["ck_nt"], 0), StartUpTrans.M_ROUND_NT);
                                decT_tien0 = ParseDecimal(drDtl["tien0"], 0);
                                dect_tien = SysFunc.Round(decT_tien0 + ParseDecimal(drDtl["cp"], 0) - ParseDecimal(drDtl["ck"], 0), StartUpTrans.M_ROUND);
                                drDtl["tien"] = dect_tien;
                                drDtl["tien_nt"] = dect_tien_nt;
                                drDtl["tien0"] = decT_tien0;
                                drDtl["tien_nt0"] = decT_tien_nt0;
                                decimal _gia=0,_gia_nt=0,_so_luong=0,_gia_sau_ck_nt=0,_gia_sau_ck=0,_cp_nt=0,_cp=0;
                                _so_luong = ParseDecimal(drDtl["so_luong"], 0);
                                _gia_sau_ck_nt = ParseDecimal(drDtl["gia_sau_ck_nt"], 0);
                                _gia_sau_ck = ParseDecimal(drDtl["gia_sau_ck"], 0);
                                _cp_nt = ParseDecimal(drDtl["cp_nt"], 0);
                                _cp = ParseDecimal(drDtl["cp"], 0);
                                // The unit price adds the cost per unit to the price after
                                // discount. gia_sau_ck 10 with cp 30 over so_luong 4 adds 7.5
                                // before rounding with M_ROUND_GIA. A quantity of zero or less
                                // sets both prices to 0 and avoids dividing by zero.
                                if (_so_luong > 0)
                                {
                                    _gia_nt = _gia_sau_ck_nt + SysFunc.Round((_cp_nt / _so_luong), StartUpTrans.M_ROUND_GIA_NT);
                                    _gia = _gia_sau_ck + SysFunc.Round(_cp / _so_luong, StartUpTrans.M_ROUND_GIA);
                                }
                                else
                                    _gia = _gia_nt = 0;
                                drDtl["gia"] = _gia;
                                drDtl["gia_nt"] = _gia_nt;
                                // In the base currency, gia and gia0 are overwritten with their
                                // foreign-currency counterparts, so the two sets of prices match.
                                if (gbRcpt.cbMa_nt.Text == StartupBase.M_MA_NT0)
                                {
                                    drDtl["gia"] = drDtl["gia_nt"];
                                    drDtl["gia0"] = drDtl["gia_nt0"];
                                }
                            }
                            // Every VAT row takes ma_nt, ty_gia, ty_giaf, status and ma_gd from
                            // the header, so the lines carry the header's currency and state when
                            // saved.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                            {
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_nt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_gia"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_giaf"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["status"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_gd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"];

                            }
                            if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                            {
                                // The header's han_tt, so_ct0, ngay_ct0 and so_seri0 are copied
                                // from the VAT row at the index returned by
                                // Lay_Index_Record_Co_TienThueMax. A return of -1 leaves them
                                // unchanged.
                                int rcdindex = Lay_Index_Record_Co_TienThueMax();
                                if (rcdindex != -1)
                                {
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = StartUpTrans.DsTrans.Tables[2].DefaultView[rcdindex]["han_tt"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[rcdindex]["so_ct0"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[rcdindex]["ngay_ct0"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[rcdindex]["so_seri0"];
                                }
                            }
                            else
                            {
                                // Without VAT rows, the header's invoice number, series and date
                                // are cleared.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = "";
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = DBNull.Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = "";
                            }
                            // CanBangTien runs only when ChkSuaTien is unchecked and the rate read
                            // at the start is non-zero. PhanBoThueInCT runs in every case.
                            if (ChkSuaTien.IsChecked==false &&  decTy_gia != 0)
                            {
                                CanBangTien();
                            }
                            PhanBoThueInCT();
                            // These totals are set after CanBangTien and PhanBoThueInCT. The
                            // converted total is base amount plus cost minus discount, e.g.
                            // 2,000 + 100 − 40 = 2,060.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"], 0) + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"], 0) - ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"], 0);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"], 0) + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"], 0) - ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"], 0); 

                            // loai_ct comes from DmctInfo["ct_nxt"]. so_ct_pc and so_ct_px are
                            // right-aligned with spaces to their database field lengths, in the
                            // same way as so_cthd.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_ct"] = StartUpTrans.DmctInfo["ct_nxt"];
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct_px"), ' ');
                            // Commits all derived values so that the row copies made below hold
                            // them.
                            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            DataTable dt1, dt2, dt3;
                            // dt1 is a one-row copy of the header in the same schema. Status 0 is
                            // set in the copy only; the row in DsTrans keeps its own status.
                            dt1 = StartUpTrans.DsTrans.Tables[0].Clone();
                            dt1.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                            dt1.Rows[0]["status"] = 0;
                            // The header is written first. A failure here returns before the
                            // detail or VAT rows are touched.
                            if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt1, "stt_rec;row_id"))
                            {
                                ExMessageBox.Show(740, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            dt2 = StartUpTrans.DsTrans.Tables[1].Clone();
                            dt3 = StartUpTrans.DsTrans.Tables[2].Clone();

                            foreach (DataRowView rowView in StartUpTrans.DsTrans.Tables[1].DefaultView)
                            {
                                // so_ct is set from the raw text of txtSo_ct, without trimming, on
                                // the live detail and VAT rows before they are copied.
                                rowView.Row["so_ct"] = gbRcpt.txtSo_ct.Text;
                                dt2.Rows.Add(rowView.Row.ItemArray);
                            }
                            foreach (DataRowView rowView in StartUpTrans.DsTrans.Tables[2].DefaultView)
                            {
                                rowView.Row["so_ct"] = gbRcpt.txtSo_ct.Text;
                                dt3.Rows.Add(rowView.Row.ItemArray);
                            }
                            // Detail and VAT rows are written in separate calls keyed by stt_rec.
                            // If the second call fails, the method returns after the header and
                            // details have already been written.
                            if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                            {
                                ExMessageBox.Show(740, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), dt3, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                            {
                                ExMessageBox.Show(745, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // When a table named m_phdbf plus "Ex" exists, the same one-row header
                            // copy is also written there.
                            string tableHosoH = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                            if (Sql.Schema.IsExist(tableHosoH))
                            {
                                if (!DataProvider.UpdateCtTable(tableHosoH, dt1, dt1.DefaultView[0]["stt_rec"].ToString()))
                                {
                                    ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }

                            string tableH = "ct77inv";
                            if (Sql.Schema.IsExist(tableH))
                            {
                                // When ct77inv exists, DmvtInv.GetInvToSave builds its rows from
                                // the detail copy. They are written only if there are any, and
                                // DmvtInv.Update runs only after that write succeeds.
                                var dtSaveInv = DmvtInv.GetInvToSave(dt2);
                                if (dtSaveInv != null && dtSaveInv.Rows.Count > 0)
                                {
                                    if (!DataProvider.UpdateCtTable(tableH, dtSaveInv, dt1.DefaultView[0]["stt_rec"].ToString()))
                                    {
                                        ExMessageBox.Show(745, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    } 
                                    DmvtInv.Update(dtSaveInv);
                                }
                            }
                            if (!fl)
                            {
                                // StartUp.CheckData runs after the rows are saved. If one of its
                                // results sets fl, the saved rows stay in place, and only
                                // numbering, posting and the return to view mode are skipped.
                                dsCheckData = StartUp.CheckData();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    // Each result row holds a key in column 0 and, for some keys,
                                    // a grid record index in column 1. The loop stops at the row
                                    // after the first one that sets fl, and every handled row is
                                    // removed from dsCheckData.
                                    foreach (DataRowView drError in dsCheckData.Tables[0].DefaultView)
                                    {
                                        if (fl)
                                            break;
                                        string key = drError[0].ToString();
                                        switch (key)
                                        {
                                            case "PH01":
                                                // For PH01, an M_trung_so of "1" asks the user and
                                                // shows the last number in the ma_qs book, and No
                                                // blocks. A value of "2" always blocks. Any other
                                                // value lets the save continue.
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(750, "Có chứng từ trùng số. Số cuối cùng là: [" + base.GetLastSoct(StartupBase.SysObj, gbRcpt.txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        gbRcpt.txtSo_ct.SelectAll();
                                                        gbRcpt.txtSo_ct.Focus();
                                                        fl = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(755, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    gbRcpt.txtSo_ct.SelectAll();
                                                    gbRcpt.txtSo_ct.Focus();
                                                    fl = true;
                                                }
                                                break;
                                            case "PH02":
                                                ExMessageBox.Show(760, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                GrdRcpt.txtMa_nx.IsFocus = true;
                                                break;
                                            // PH03 reads column 1 as a number through
                                            // Convert.ToInt16, which throws on a value that cannot
                                            // be converted. The exception goes to the outer catch.
                                            case "PH03":
                                                int giatrihh = Convert.ToInt16(drError[1]);
                                                ExMessageBox.Show(1510, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                GrdRcpt.txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH04":
                                                string strctrl = "0";
                                                // For PH04, the px book row is loaded with
                                                // SearchInit when it has not been loaded yet. Its
                                                // chkso_ct value then selects the same ask-or-block
                                                // rule as PH01; "0" or any other value lets the save
                                                // continue.
                                                if (gbPx.txtMa_qs_px.RowResult == null) gbPx.txtMa_qs_px.SearchInit();
                                                if (gbPx.txtMa_qs_px.RowResult != null) strctrl = gbPx.txtMa_qs_px.RowResult["chkso_ct"].ToString();
                                                if (strctrl.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(750, "Có chứng từ trùng số. Số cuối cùng là: [" + base.GetLastSoct(StartupBase.SysObj, gbPx.txtMa_qs_px.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        gbPx.txtSo_ct_px.SelectAll();
                                                        gbPx.txtSo_ct_px.Focus();
                                                        fl = true;
                                                    }
                                                }
                                                else if (strctrl.Equals("2"))
                                                {
                                                    ExMessageBox.Show(755, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    gbPx.txtSo_ct_px.SelectAll();
                                                    gbPx.txtSo_ct_px.Focus();
                                                    fl = true;
                                                }
                                                break;
                                            // CT01 and CT02 use column 1 as the detail grid record
                                            // index whose tk_vt cell gets focus.
                                            case "CT01":
                                                int gthh = Convert.ToInt16(drError[1]);
                                                ExMessageBox.Show(765, "Tk vật tư là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                tiHT.Focus();
                                                GrdCt.ActiveCell = (GrdCt.Records[gthh] as DataRecord).Cells["tk_vt"];
                                                GrdCt.Focus();
                                                break;
                                            case "CT02":
                                                int vt02 = Convert.ToInt16(drError[1]);
                                                ExMessageBox.Show(1512, "Tk vật tư không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[vt02] as DataRecord).Cells["tk_vt"];
                                                GrdCt.Focus();
                                                break;
                                            // CT03 is accepted without any action.
                                            case "CT03":
                                                break;
                                            // GT01 and GT03 use column 1 as the VAT grid record
                                            // index and focus tk_thue_no or kh_mau_hd.
                                            case "GT01":
                                                int vt1 = Convert.ToInt16(drError[1]);
                                                ExMessageBox.Show(770, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                tiThue.Focus();
                                                GrdCtgt.ActiveCell = (GrdCtgt.Records[vt1] as DataRecord).Cells["tk_thue_no"];
                                                GrdCtgt.Focus();
                                                break;
                                            case "GT03":
                                                int vt3 = Convert.ToInt16(drError[1]);
                                                ExMessageBox.Show(489, "Mẫu hđ không có trong danh mục, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                fl = true;
                                                tiThue.Focus();
                                                GrdCtgt.ActiveCell = (GrdCtgt.Records[vt3] as DataRecord).Cells["kh_mau_hd"];
                                                GrdCtgt.Focus();
                                                break;
                                        }
                                        // Removes the handled result row so that it is not met
                                        // again.
                                        dsCheckData.Tables[0].Rows.Remove(drError.Row);
                                    }
                                }
                            }
                            if (!fl)
                            {
                                // The key passed to posting is read from the first detail row. At
                                // least one detail row exists because the check near the start
                                // required one.
                                string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                                // Numbering runs only for new or copied vouchers. The same
                                // procedure is run twice, first with the main book and number,
                                // then with the ma_qs_px and so_ct_px pair.
                                if (FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Copy)
                                {
                                    // The procedure name is Process_Store[2] when that array has
                                    // more than two entries, and "SetSoct" otherwise. Only the
                                    // name is formatted into the text; the book and the number go
                                    // in as parameters.
                                    string stTempt = "EXEC  {0} @ma_qs, @so_ct";
                                    if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                        stTempt = String.Format(stTempt, StartUpTrans.Process_Store[2]);
                                    else
                                        stTempt = String.Format(stTempt, "SetSoct");
                                    SqlCommand cmdSetSoct = new SqlCommand(stTempt);
                                    cmdSetSoct.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = gbRcpt.txtMa_qs.Text.Trim();
                                    cmdSetSoct.Parameters.Add("@so_ct", SqlDbType.NVarChar).Value = gbRcpt.txtSo_ct.Text.Trim();
                                    Sql.ExcuteNonQuery(cmdSetSoct);
                                    stTempt = "EXEC  {0} @ma_qs, @so_ct";
                                    if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                        stTempt = String.Format(stTempt, StartUpTrans.Process_Store[2]);
                                    else
                                        stTempt = String.Format(stTempt, "SetSoct");
                                    SqlCommand cmdSetSoctPx = new SqlCommand(stTempt);
                                    cmdSetSoctPx.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = gbPx.txtMa_qs_px.Text.Trim();
                                    cmdSetSoctPx.Parameters.Add("@so_ct", SqlDbType.NVarChar).Value = gbPx.txtSo_ct_px.Text.Trim();
                                    Sql.ExcuteNonQuery(cmdSetSoctPx);
                                }
                                // Post runs on a new thread after the field postStt_rec is set to
                                // the saved key. The grid reload and UpdateTonKho("2") are sent
                                // back to the dispatcher. They run only if the first detail row
                                // still belongs to the saved voucher, so a voucher the user has
                                // moved to in the meantime is not refreshed.
                                ThreadStart Threads = new ThreadStart(delegate()
                                {
                                    postStt_rec = _stt_rec1;
                                    Post();
                                    if (!IsSequenceSave)
                                    {
                                        this.Dispatcher.BeginInvoke(
                                        System.Windows.Threading.DispatcherPriority.Normal,
              new Action(
                  () =>
                  {
                      if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                      {
                          GrdRcpt.loaddataDu13();
                          UpdateTonKho("2");
                      }
                  }));
                                    }
                                });
                                new Thread(Threads).Start();
                                // The log entry is written right away, without waiting for the
                                // posting thread.
                                base.WritePhLog(FormTrans.currActionTask, "V_Nhan");
                                if (!IsSequenceSave)
                                {
                                    // When the saved voucher's position in table 0 differs from
                                    // iRow, a copy of its row is inserted and the old row is
                                    // removed. With iRow 5 and iRowTemp 1, the copy goes in at 1
                                    // and the old row, now at 6, is removed.
                                    int iRowTemp = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                    if (iRow != iRowTemp)
                                    {
                                        DataRow currentCurrow = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                        DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                        newRow.ItemArray = currentCurrow.ItemArray;
                                        // When moving down, the copy is inserted one place further
                                        // because the old row still sits above it. With iRow 2 and
                                        // iRowTemp 5, the copy goes in at 6 and ends at 5 once row
                                        // 2 is removed.
                                        if (iRow > iRowTemp)
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, iRowTemp);
                                        else
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, iRowTemp + 1);
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                        StartUpTrans.DsTrans.Tables[0].Rows.Remove(currentCurrow);
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                        iRow = iRowTemp;
                                    }
                                    // Sequence saves skip this step, so the form stays in edit
                                    // mode for the next voucher; otherwise it returns to view
                                    // mode.
                                    FormTrans.currActionTask = ActionTask.View;
                                    IsInEditMode.Value = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
    }
}
