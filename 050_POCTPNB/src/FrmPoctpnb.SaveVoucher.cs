/*
 * Validates and saves the voucher held in StartUpTrans.DsTrans, where table 0 holds the header
 * row, table 1 the item lines and table 2 the tax-invoice lines, edited through the GrdCt and
 * GrdCtgt grids. V_Nhan first checks header fields, then each item line, then each tax line. It
 * then recomputes derived prices and totals and copies header values down into the lines. Next it
 * writes header, item, tax and inventory rows through DataProvider and asks the database, via
 * StartUp.CheckData, for further errors. Only when the shared fail flag is still false does it
 * record the voucher number, save reminder data, run Post on a background thread and leave edit
 * mode. When IsSequenceSave is true, the validation, recalculation and CheckData stages are
 * skipped and the rows are written as they stand.
 */
using ArapLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Themes;
using Infragistics.Windows.Controls;
using SmcbnvLib;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using SeldaVia;
using LorlaNor;
using LandeVia;
using SmVcLib4;
using SmWeb;
using SysLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using Keyboard = System.Windows.Input.Keyboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Label = System.Windows.Controls.Label;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using System.Windows.Markup;
using Sql = DalnoLio.Sql;

namespace POCTPNB
{
    public partial class FrmPoctpnb : FormTrans, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// The method returns nothing; success shows only through the end-save steps running and
        /// edit mode ending. Every early stop leaves the form in edit mode with focus on the field
        /// that needs correcting.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // All header reads and writes below go through this first row of the header view,
                // so the voucher saved is whichever row that view exposes first.
                var voucher = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // fail carries failure across stages. Checks that let the method continue set it,
                // and each later stage tests it before running.
                bool @fail;
                @fail = false;
                // Sequence saves bypass this whole block of checks, as well as the later
                // recalculation and CheckData blocks.
                if (!IsSequenceSave)
                {
                    #region Check valid
                    decimal oldTTien = Sys.Data.ToDec(voucher["t_tien_nt0"]);
                    decimal oldTTien_Nt = Sys.Data.ToDec(voucher["t_tien0"]);
                    object oldThue_Nt = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[2].Compute("sum(tien_cn_nt)", "stt_rec= '" + voucher["stt_rec"] + "'"), 0m);
                    object oldThue = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[2].Compute("sum(tien_cn)", "loai_hd='1'"), 0m);
                    decimal Ty_Gia = Sys.Data.ToDec(voucher["ty_gia"], 0m);
                    decimal t_Nk, t_Nk_Nt;
                    t_Nk_Nt = 0;
                    t_Nk = 0;
                    // TryParse sets the out value to 0 when the text does not parse, so a DBNull
                    // column, whose text is empty, counts as a zero amount. These four values
                    // decide whether the tax-account checks below apply.
                    decimal.TryParse(voucher["t_nk_nt"].ToString(), out t_Nk_Nt);
                    decimal.TryParse(voucher["t_nk"].ToString(), out t_Nk);
                    decimal t_Db, t_Db_Nt;
                    t_Db_Nt = 0;
                    t_Db = 0;
                    decimal.TryParse(voucher["t_db_nt"].ToString(), out t_Db_Nt);
                    decimal.TryParse(voucher["t_db"].ToString(), out t_Db);

                    // Commits any cell still being edited on both grids, so the DataRows read
                    // below hold what the user last typed.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // If focus sits in an auto-complete box that has a parent control, that
                    // control's lost-focus validation is forced now. When it fails, the save stops
                    // here without a message of its own.
                    if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        var txtAuto = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txtAuto.ParentControl != null)
                        {
                            if (!txtAuto.ParentControl.CheckLostFocus()) return;
                        }
                    }
                    // Limits the invalid ma_so_thue message to one showing per save, however many
                    // tax lines carry a bad value.
                    var nkMstErrorFlag = false;

                    // The header checks form one else-if chain, so only the first missing or
                    // invalid field is reported and focused. Each one sets fail instead of
                    // returning, so the zero-total prompt further down still runs.
                    if (string.IsNullOrEmpty(voucher["ma_kh"].ToString()))
                    {
                        ExMessageBox.Show(595, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_kh.IsFocus = true;
                        fail = true;
                    }
                    else if (string.IsNullOrEmpty(voucher["ma_nx"].ToString()))
                    {
                        ExMessageBox.Show(600, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_nx.IsFocus = true;
                        fail = true;
                    }
                    else if (string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                    {
                        ExMessageBox.Show(605, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        fail = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null
                             && (!txtNgay_ct.IsValueValid
                                 || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                                 || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        fail = true;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(voucher["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        fail = true;
                        txtMa_qs.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(voucher["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(630, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtSo_ct.Focus();
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                        fail = true;
                    }
                    else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0
                             || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vt"].ToString()))
                    {
                        ExMessageBox.Show(610, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();
                        fail = true;
                    }
                    else if ((t_Nk_Nt != 0 || t_Nk != 0) && string.IsNullOrEmpty(voucher["tk_thue_nk"].ToString()))
                    {
                        ExMessageBox.Show(615, "Chưa vào tài khoản thuế nk!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txttk_thue_nk.IsFocus = true;
                        fail = true;
                    }
                    else if (StartUp.M_SD_THUE_DB == 1 && (t_Db_Nt != 0 || t_Db != 0) &&
                             string.IsNullOrEmpty(voucher["tk_thue_db"].ToString()))
                    {
                        ExMessageBox.Show(620, "Chưa vào tài khoản thuế ttđb!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txttk_thue_ttdb.IsFocus = true;
                        fail = true;
                    }

                    decimal t_Tien_Nt;
                    t_Tien_Nt = 0;
                    decimal.TryParse(voucher["t_tt_nt"].ToString(), out t_Tien_Nt);
                    // A zero t_tt_nt asks for confirmation with No as the default button, and
                    // answering No abandons the save. The prompt appears even when a header check
                    // above has already failed.
                    if (t_Tien_Nt == 0)
                    {
                        if (ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            fail = true;
                            return;
                        }
                    }

                    // t_cp_nt is reset before the line loop. The three running sums collect
                    // pthq_nt, pthq and cp from the lines, for comparison with the header totals
                    // afterwards.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = 0;
                    var fSum__Cp_Pthq_Nt = 0m;
                    var fSum__Cp_Pthq = 0m;
                    var fSum__Cp_Cp = 0m;

                    #region Check detail
                    // Line and tax checks run only when every header check passed. A header
                    // failure falls through to the later fail tests and ends the method without
                    // writing anything.
                    if (!fail)
                    {
                        // Collects the live lines of this voucher: not deleted or detached, and
                        // with the same trimmed stt_rec as the header. They are ordered by their
                        // current stt_rec0, compared as strings.
                        var details = (from DataRowView x in new DataView(StartUpTrans.DsTrans.Tables[1])
                                       where
                                           x.Row.RowState != DataRowState.Detached
                                           &&
                                           x.Row.RowState != DataRowState.Deleted
                                           &&
                                           x["stt_rec"].ToString().Trim() ==
                                           StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                       orderby x["stt_rec0"].ToString()
                                       select x).ToArray();
                        for (int index = 0; index < details.Length; index++)
                        {
                            var item = details[index];
                            // Renumbers stt_rec0 consecutively from 1 in the collected order,
                            // through the Sys.Var.M_FORMAT_STT_REC0 format, which closes gaps left
                            // by deleted lines. For example, the third line gets 3 formatted that
                            // way.
                            item["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, index + 1);

                            string loai_vt = item["loai_vt"].ToString().Trim();
                            // The grid record at the same index is used to place focus on the
                            // offending cell when a check below fails.
                            DataRecord dataRecord = GrdCt.Records[index] as DataRecord;

                            // An empty ma_vt on any line stops the save at once, with focus on
                            // that line's cell.
                            if (string.IsNullOrEmpty(item["ma_vt"].ToString().Trim()))
                            {
                                ExMessageBox.Show(655, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                GrdCt.ActiveCell = dataRecord.Cells["ma_vt"];
                                GrdCt.Focus();
                                return;
                            }

                            // A missing warehouse or stock account blocks the save only when
                            // StartUp.IsReadOnlyByType reports the field as editable for this
                            // line's loai_vt. For read-only types an empty value is accepted.
                            if (string.IsNullOrEmpty(item["ma_kho_i"].ToString().Trim()))
                            {
                                if (!StartUp.IsReadOnlyByType("ma_kho_i", loai_vt))
                                {
                                    ExMessageBox.Show(660, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = dataRecord.Cells["ma_kho_i"];
                                    GrdCt.Focus();
                                    return;
                                }
                            }

                            if (string.IsNullOrEmpty(item["tk_vt"].ToString().Trim()))
                            {
                                if (!StartUp.IsReadOnlyByType("tk_vt", loai_vt))
                                {
                                    ExMessageBox.Show(665, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = dataRecord.Cells["tk_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                            }

                            // drv is the data item behind the grid record; the currency copies
                            // below are written through it.
                            DataRowView drv = dataRecord.DataItem as DataRowView;
                            var num = Sys.Data.ToDec(item["so_luong"]);
                            var num2 = Sys.Data.ToDec(item["tien_sau_ck_nt"]);
                            var num3 = Sys.Data.ToDec(item["tien_sau_ck"]);
                            fSum__Cp_Pthq_Nt += Sys.Data.ToDec(item["pthq_nt"]);
                            fSum__Cp_Pthq += Sys.Data.ToDec(item["pthq"]);
                            fSum__Cp_Cp += Sys.Data.ToDec(item["cp"]);
                            // The unit price after discount is amount divided by quantity, rounded
                            // with M_ROUND_GIA_NT or M_ROUND_GIA; for example, an amount of 1,000
                            // over a quantity of 4 gives 250 before rounding. A zero quantity
                            // copies the amount itself into the price, so no division by zero
                            // occurs.
                            if (num == 0m)
                            {
                                item["gia_sau_ck_nt"] = num2;
                                item["gia_sau_ck"] = num3;
                            }
                            else
                            {
                                item["gia_sau_ck_nt"] = SysFunc.Round(num2 / num, StartUpTrans.M_ROUND_GIA_NT);
                                item["gia_sau_ck"] = SysFunc.Round(num3 / num, StartUpTrans.M_ROUND_GIA);
                            }

                            // cp_nt is cleared on every line. When the selected currency equals
                            // Sys.Option.M_MA_NT0, the nk, db and cp amounts are also copied into
                            // their _nt columns, so both columns hold the same values.
                            drv["cp_nt"] = 0;
                            if (cbMa_nt.Text.Equals(Sys.Option.M_MA_NT0))
                            {
                                drv["nk_nt"] = drv["nk"];
                                drv["db_nt"] = drv["db"];
                                drv["cp_nt"] = drv["cp"];
                            }

                        }

                        decimal pthq_nt = Sys.Data.ToDec(voucher["t_pthq_nt"]);
                        decimal pthq = Sys.Data.ToDec(voucher["t_pthq"]);
                        decimal cp = Sys.Data.ToDec(voucher["t_cp"]);
                        // The header allocation totals must equal the line sums exactly. With
                        // t_pthq 500 and lines of 200 and 250, the sum of 450 differs, so the save
                        // stops on the matching tab. Focus goes to the base or foreign total box
                        // depending on the currency.
                        if (pthq_nt != fSum__Cp_Pthq_Nt || pthq != fSum__Cp_Pthq)
                        {
                            ExMessageBox.Show(365, "Tổng chi phí trước hải quan khác với chi phí trước hải quan tổng cộng của các vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedItem = tiPTHQ;
                            if (cbMa_nt.Text.Equals(Sys.Option.M_MA_NT0))
                                txttong_pthq.Focus();
                            else
                                txttong_pthq_nt.Focus();
                            return;
                        }

                        // The cp total is compared the same way and, on a mismatch, focuses the
                        // cost tab.
                        if (cp != fSum__Cp_Cp)
                        {
                            ExMessageBox.Show(645, "Tổng chi phí khác với chi phí tổng cộng của các vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedItem = tiCP;
                            txttong_cp.Focus();
                            return;
                        }

                        // PhanBo runs only after both cost totals agree with the lines.
                        PhanBo();

                        // Tax-line validation happens only when table 2 has rows, so
                        // CheckVoucherOutofDate at the end of this block is also skipped for
                        // vouchers without tax lines.
                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            #region Xoa row rong (trong grid thue)
                            // A tax line with empty loai_hd, so_ct0, ngay_ct0 and ma_thue is
                            // treated as a blank grid row and dropped. AcceptChanges then removes
                            // the deleted rows from the table, so they are neither validated nor
                            // copied for saving.
                            var data = ((IEnumerable)StartUpTrans.DsTrans.Tables[2].DefaultView)
                                      .Cast<DataRowView>()
                                      .Where(x =>
                                      {
                                          var loaiHd = x["loai_hd"].ToString().Trim();
                                          if (loaiHd == "" && string.IsNullOrEmpty(x["so_ct0"].ToString().Trim()) && string.IsNullOrEmpty(x["ngay_ct0"].ToString().Trim())
                                          && string.IsNullOrEmpty(x["ma_thue"].ToString().Trim()))
                                              return true;
                                          return false;
                                      }).ToArray();
                            if (data.Any())
                            {
                                foreach (var item in data)
                                    item.Delete();
                                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            }
                            #endregion

                            // indexThue tracks position in the tax view and reaches the matching
                            // GrdCtgt record for focus. existsHD limits the duplicate-invoice
                            // message to one showing.
                            int indexThue = 0;
                            var existsHD = false;
                            var strSo_Ct0 = "";
                            var strSoSeri0 = "";
                            var strMa_SoThue = "";
                            string strNgay_Ct0;
                            foreach (DataRowView item in StartUpTrans.DsTrans.Tables[2].DefaultView)
                            {
                                var loaiHd = item["loai_hd"].ToString().Trim();
                                // Every remaining tax line needs an invoice date and an invoice
                                // number. The first line missing either stops the save on the tax
                                // tab.
                                if (string.IsNullOrEmpty(item.Row["ngay_ct0"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    fail = true;
                                    TabInfo.SelectedItem = tiThue;
                                    GrdCtgt.ActiveCell =
                                        (GrdCtgt.Records[indexThue] as DataRecord).Cells["ngay_ct0"];
                                    GrdCtgt.Focus();
                                    return;
                                }
                                else if (string.IsNullOrEmpty(item.Row["so_ct0"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(3105, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    fail = true;
                                    TabInfo.SelectedItem = tiThue;
                                    GrdCtgt.ActiveCell = (GrdCtgt.Records[indexThue] as DataRecord).Cells["so_ct0"];
                                    GrdCtgt.Focus();
                                    return;
                                }

                                // These reads use indexThue, which points at the same view row as
                                // item.
                                string scTkTkThueNo = StartUpTrans.DsTrans.Tables[2].DefaultView[indexThue]["tk_thue_no"].ToString().Trim();
                                string scTkTkThueCo = StartUpTrans.DsTrans.Tables[2].DefaultView[indexThue]["tk_du"].ToString().Trim();
                                string scMa_Kh = StartUpTrans.DsTrans.Tables[2].DefaultView[indexThue]["ma_kh"].ToString().Trim();
                                string result = "0";
                                var cmdExcu = new SqlCommand();
                                // CheckValidTk_Cn is asked about the tk_du account. A first cell
                                // of "1" marks an account that needs a supplier code, so an empty
                                // ma_kh on such a line stops the save. With no rows returned,
                                // result stays "0" and the check passes.
                                cmdExcu.CommandText = "EXEC [CheckValidTk_Cn] @tk";
                                cmdExcu.Parameters.Add("@tk", SqlDbType.Char, 16).Value = scTkTkThueCo;
                                DataSet dsTkValid = Sql.ExcuteReader(cmdExcu);
                                if (dsTkValid.Tables.Count > 0)
                                {
                                    if (dsTkValid.Tables[0].Rows.Count > 0)
                                        result = dsTkValid.Tables[0].Rows[0][0].ToString().Trim();
                                    if (result.Equals("1") && string.IsNullOrEmpty(scMa_Kh))
                                    {
                                        ExMessageBox.Show(4999, "Tk đ.ứng thuế là tk công nợ nhưng chưa nhập mã ncc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        tiThue.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[indexThue] as DataRecord).Cells["ma_kh"];
                                        GrdCtgt.Focus();
                                        return;
                                    }

                                }
                                // M_MST_CHECK controls the ma_so_thue checksum test: "0" skips it,
                                // "2" makes a bad value stop the save, and any other value shows
                                // one warning and continues. Empty values are never flagged.
                                if (!StartUpTrans.M_MST_CHECK.Equals("0"))
                                {
                                    if (!SysFunc.CheckSumMaSoThue(item.Row["ma_so_thue"].ToString().Trim())
                                        && (!string.IsNullOrEmpty(item.Row["ma_so_thue"].ToString().Trim())) && (nkMstErrorFlag == false))
                                    {
                                        ExMessageBox.Show(675, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        nkMstErrorFlag = true;
                                        if (StartUpTrans.M_MST_CHECK.Equals("2"))
                                            return;
                                    }
                                }
                                // M_CHK_HD_VAO works the same way for already-existing invoices: 0
                                // skips the lookup, 2 stops on a hit, and any other value warns
                                // once and continues. The lookup receives this voucher's stt_rec
                                // together with the invoice number, series, date text and tax ID.
                                if (StartUpTrans.M_CHK_HD_VAO != 0)
                                {
                                    strSo_Ct0 = item.Row["so_ct0"].ToString().Trim();
                                    strSoSeri0 = item.Row["so_seri0"].ToString().Trim();
                                    // The invoice date is passed as the short-date text of the
                                    // current culture, cut to at most 10 characters.
                                    strNgay_Ct0 = string.IsNullOrEmpty(item.Row["ngay_ct0"].ToString().Trim())
                                        ? ""
                                        : new string(Convert.ToDateTime(item.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().Take(10).ToArray());
                                    strMa_SoThue = item.Row["ma_so_thue"].ToString().Trim();
                                    if (StartUp.CheckExistHDVao(voucher["stt_rec"].ToString(), strSo_Ct0, strSoSeri0, strNgay_Ct0, strMa_SoThue) && !existsHD)
                                    {
                                        ExMessageBox.Show(680, $"Hoá đơn số [{strSo_Ct0}], ký hiệu [{strSoSeri0}], ngày [{strNgay_Ct0}], MST [{strMa_SoThue}] đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        existsHD = true;
                                        if (StartUpTrans.M_CHK_HD_VAO == 2)
                                            return;
                                    }
                                }
                                // For loai_hd "2" lines in a currency other than M_MA_NT0,
                                // t_tien_nt is zeroed.
                                if (loaiHd == "2" && !cbMa_nt.Text.Equals(Sys.Option.M_MA_NT0))
                                    item["t_tien_nt"] = 0;
                                // Lines with loai_hd "2" or ma_ms "3" must carry a tk_du. That
                                // account must also not be one that Sys.Data.Dmtk.IsTkMe reports
                                // as a summary account.
                                if ((loaiHd == "2" || item["ma_ms"].ToString().Trim() == "3"))
                                {
                                    string tkCo = item["tk_du"].ToString().Trim();
                                    if (tkCo == "")
                                    {
                                        ExMessageBox.Show(1900, "Chưa vào tk đ.ứng thuế có, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        tiThue.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[indexThue] as DataRecord).Cells["tk_du"];
                                        GrdCtgt.Focus();
                                        return;
                                    }
                                    else if (Sys.Data.Dmtk.IsTkMe(tkCo))
                                    {
                                        ExMessageBox.Show(72125, "Tk đ.ứng thuế có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        tiThue.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[indexThue] as DataRecord).Cells["tk_du"];
                                        GrdCtgt.Focus();
                                        return;
                                    }
                                }
                                // Each tax line takes the header posting date.
                                item["ngay_ct"] = txtNgay_ct.dValue;
                                // Except for lines whose grid loai_hd is "1", ma_thue must be
                                // non-empty and found in dmthue30. A null scalar result is treated
                                // as invalid and stops the save.
                                if (((object)(GrdCtgt.Records[indexThue] as
                                              DataRecord).Cells["loai_hd"].Value).ToString().Trim() != "1")
                                {
                                    SqlCommand checkMaThue = new SqlCommand("SELECT * FROM dbo.dmthue30 WHERE ma_thue = @ma_thue");
                                    checkMaThue.Parameters.AddWithValue("@ma_thue",
                                                      ((object)((GrdCtgt.Records[indexThue] as DataRecord)
                                                                .Cells["ma_thue"].Value)).ToString().Trim());
                                    var resultMaThue = Sql.ExcuteScalar(checkMaThue);
                                    if (string.IsNullOrEmpty((((object)((GrdCtgt.Records[indexThue] as DataRecord)
                                        .Cells["ma_thue"].Value)).ToString().Trim())) || resultMaThue == null)
                                    {
                                        ExMessageBox.Show(784, "Mã thuế suất không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        fail = true;
                                        GrdCtgt.Focus();
                                        GrdCtgt.ActiveCell = (GrdCtgt.Records[indexThue] as DataRecord).Cells["ma_thue"];
                                        return;
                                    }
                                }

                                indexThue += 1;
                            }

                            // Once every tax line has passed, rows missing so_ct0 or ngay_ct0 are
                            // removed, and Sum_ALL recomputes the totals from the rows that
                            // remain.
                            if (!fail)
                            {
                                if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                                {
                                    var data2 = ((IEnumerable)(StartUpTrans.DsTrans.Tables[2].DefaultView))
                                      .Cast<DataRowView>()
                                      .Where(x => {
                                          if (string.IsNullOrEmpty(x["so_ct0"].ToString().Trim()) || string.IsNullOrEmpty(x["ngay_ct0"].ToString().Trim()))
                                              return true;
                                          return false;
                                      }).ToArray();

                                    if (data2.Any())
                                    {
                                        foreach (var item in data2)
                                            item.Delete();
                                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                    }

                                    Sum_ALL();
                                }
                            }


                            // CheckVoucherOutofDate returning false sets fail and ends the save
                            // before anything is written.
                            if (!CheckVoucherOutofDate())
                            {
                                fail = true;
                                return;
                            }
                        }

                        if (GrdCtgt.Records.Count > 0)
                        {
                            decimal t_Tien = Convert.ToDecimal(oldTTien.Equals(System.DBNull.Value) ? 0 : oldTTien);
                            decimal t_Tien_Nt2 = Convert.ToDecimal(oldTTien_Nt.Equals(System.DBNull.Value) ? 0 : oldTTien_Nt);
                            decimal t_Thue = Convert.ToDecimal(oldThue_Nt.Equals(System.DBNull.Value) ? 0 : oldThue_Nt);
                            decimal t_Thue_Nt = Convert.ToDecimal(oldThue.Equals(System.DBNull.Value) ? 0 : oldThue);
                            if (cbMa_nt.Text == Sys.Option.M_MA_NT0)
                            {
                                t_Tien = SysFunc.Round(t_Tien, StartUpTrans.M_ROUND);
                                t_Tien_Nt2 = t_Tien;
                                t_Thue = SysFunc.Round(t_Thue, StartUpTrans.M_ROUND);
                                t_Thue_Nt = t_Thue;
                            }
                            else
                            {
                                t_Tien = SysFunc.Round(t_Tien, StartUpTrans.M_ROUND_NT);
                                t_Tien_Nt2 = SysFunc.Round(t_Tien_Nt2, StartUpTrans.M_ROUND);
                                t_Thue = SysFunc.Round(t_Thue, StartUpTrans.M_ROUND_NT);
                                t_Thue_Nt = SysFunc.Round(t_Thue_Nt, StartUpTrans.M_ROUND);
                            }
                        }

                    }
                    #endregion
                    #endregion
                }

                #region Sua loi ghi doi tuong isValid
                // The reminder control validates even in sequence saves. A failure ends the method
                // without a message from here.
                if (!fail)
                {
                    if (!comNhacviec.CheckValid()) return;
                }
                #endregion
                if (!fail)
                {
                    if (!IsSequenceSave)
                    {
                        // The transaction code is taken from DmctInfo on every save, overwriting
                        // any value already on the header row.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];

                        var TyGia = Sys.Data.ToDec(voucher["ty_gia"], 0m);
                        // A zero ty_gia skips the rebalancing even when the box is unchecked.
                        if (ChkSuaTien.IsChecked == false && TyGia != 0) //neu checkbox khộng đuợc checked thi luôn chạy hàm này để update lại tien, tien_nt.
                            CanBangTien();
                        // Each item line receives the header date, number and ma_ct. In the
                        // M_MA_NT0 currency, tien_nt0 is rounded with M_ROUND and gia0 mirrors
                        // gia_nt0.
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                        {
                            DataRowView currRow = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                            currRow["ngay_ct"] = voucher["ngay_ct"];
                            currRow["so_ct"] = voucher["so_ct"];
                            currRow["ma_ct"] = StartupBase.Ma_ct;
                            decimal t_Tien_Nt;
                            t_Tien_Nt = 0;
                            decimal t_Tien;
                            t_Tien_Nt = Sys.Data.ToDec(currRow["tien_nt0"], 0m);
                            t_Tien = Sys.Data.ToDec(currRow["tien0"], 0m);
                            if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                            {
                                t_Tien_Nt = SysFunc.Round(t_Tien_Nt, StartUpTrans.M_ROUND);
                            }

                            currRow["tien0"] = t_Tien;
                            currRow["tien_nt0"] = t_Tien_Nt;
                            if (cbMa_nt.Text == Sys.Option.M_MA_NT0)
                                currRow["gia0"] = currRow["gia_nt0"];

                        }

                        // Totals are recomputed after the line changes above and before the header
                        // values are copied into the tax lines.
                        Sum_ALL();

                        // Every tax line takes the header's ma_nt, ty_gia, ty_giaf and ma_gd.
                        for (int j = 0; j < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; j++)
                        {
                            StartUpTrans.DsTrans.Tables[2].DefaultView[j]["ma_nt"] = voucher["ma_nt"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[j]["ty_gia"] = voucher["ty_gia"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[j]["ty_giaf"] = voucher["ty_giaf"];
                            StartUpTrans.DsTrans.Tables[2].DefaultView[j]["ma_gd"] = voucher["ma_gd"];
                        }

                        if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            #region lay dong co thue > 0
                            // Lay_Index_Record_Co_TienThueMax picks one tax line, with -1 meaning
                            // none. The chosen line's payment term, invoice number, date and
                            // series are copied onto the header.
                            var idxThue = Lay_Index_Record_Co_TienThueMax();
                            if (idxThue != -1)
                            {
                                voucher["han_tt"] = StartUpTrans.DsTrans.Tables[2].DefaultView[idxThue]["han_tt"];
                                voucher["so_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[idxThue]["so_ct0"];
                                voucher["ngay_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[idxThue]["ngay_ct0"];
                                voucher["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[idxThue]["so_seri0"];
                            }



                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                                if (StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ngay_ct0"] == voucher["ngay_ct0"] &&
                                    StartUpTrans.DsTrans.Tables[2].DefaultView[i]["so_ct0"] == voucher["so_ct0"])
                                {
                                    voucher["han_tt"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["han_tt"];
                                    voucher["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_seri0"];
                                    break;
                                }
                            #endregion
                        }
                        else
                        {
                            // With no tax lines, the header's invoice fields are cleared, and the
                            // date is set to DBNull.
                            voucher["so_ct0"] = "";
                            voucher["ngay_ct0"] = System.DBNull.Value;
                            voucher["so_seri0"] = "";
                        }

                        // After PhanBoThueInCT, header t_tien_nt and t_tien are summed from table
                        // 1 under the view's current RowFilter, so they cover the same lines the
                        // view shows.
                        PhanBoThueInCT();
                        voucher["t_tien_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)",
                                                                                      StartUpTrans.DsTrans.Tables[1]
                                                                                                  .DefaultView.RowFilter);
                        voucher["t_tien"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)",
                                                                                  StartUpTrans.DsTrans.Tables[1].DefaultView.
                                                                                               RowFilter);

                    }


                    #region Update
                    #region Update table Ph
                    // Clone copies the header schema without rows, and only this voucher's row is
                    // placed in it. Normal saves reset its status to 0. It goes to
                    // DataProvider.UpdateDataTable for the table named in DmctInfo["m_phdbf"],
                    // keyed on stt_rec.
                    var dtPh = StartUpTrans.DsTrans.Tables[0].Clone();
                    dtPh.Rows.Add(voucher.Row.ItemArray);
                    if (!IsSequenceSave)
                        dtPh.Rows[0]["status"] = 0;
                    if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtPh,
                                                      "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(705, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    #endregion
                    #region Update table ct
                    // The item and tax lines are copied the same way into schema-only clones.
                    // Normal saves stamp the typed so_ct on both the live rows and the copies.
                    var dtCt = StartUpTrans.DsTrans.Tables[1].Clone();
                    var dtCtgt = StartUpTrans.DsTrans.Tables[2].Clone();
                    foreach (DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if(!IsSequenceSave)
                            item.Row["so_ct"] = txtSo_ct.Text;
                        dtCt.Rows.Add(item.Row.ItemArray);
                    }
                    foreach (DataRowView item2 in StartUpTrans.DsTrans.Tables[2].DefaultView)
                    {
                        if (!IsSequenceSave)
                            item2["so_ct"] = txtSo_ct.Text;
                        // tien_cn_nt and tien_cn are the line amount plus tax; for example, t_tien
                        // 1,000 and t_thue 100 give 1,100. They are set on the live row before
                        // copying, so the copy carries them.
                        item2["tien_cn_nt"] = Sys.Data.ToDec(item2["t_tien_nt"]) + Sys.Data.ToDec(item2["t_thue_nt"]);
                        item2["tien_cn"] = Sys.Data.ToDec(item2["t_tien"]) + Sys.Data.ToDec(item2["t_thue"]);
                        dtCtgt.Rows.Add(item2.Row.ItemArray);
                    }
                    // Writes run in the order header, items, tax lines, inventory. Each failure
                    // shows a message and returns, and this method undoes none of the earlier
                    // writes.
                    if (
                        !DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCt,
                                                    voucher["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(705, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (
                        !DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), dtCtgt,
                                                    voucher["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(710, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    #endregion
                    // DmvtInv.GetInvToSave derives rows from the item copy. When it returns any,
                    // they are written to ct72inv under the header's stt_rec and then passed to
                    // DmvtInv.Update.
                    var dtInvSave = DmvtInv.GetInvToSave(dtCt);
                    if (dtInvSave != null && dtInvSave.Rows.Count > 0)
                    {
                        if (!DataProvider.UpdateCtTable("ct72inv", dtInvSave, dtPh.DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(710, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        DmvtInv.Update(dtInvSave);
                    }
                    #endregion
                    // StartUp.CheckData runs after the writes. Each returned row holds a code in
                    // its first column and, for CT and GT codes, a grid row index in its second. A
                    // code that sets fail stops the loop at the next row and skips every end-save
                    // step, so the form stays in edit mode for correction.
                    if (!IsSequenceSave)
                    {
                        #region Check Data
                        if (!fail)
                        {
                            dsCheckData = StartUp.CheckData();
                            if (dsCheckData.Tables.Count > 0)
                                foreach (DataRowView item in dsCheckData.Tables[0].DefaultView)
                                {
                                    if (fail) break;
                                    string ma = item[0].ToString();
                                    switch (ma)
                                    {
                                        #region PH
                                        // PH01 reports a voucher number already in use. With
                                        // M_trung_so "1" the user may keep it, default No, after
                                        // being shown the last number of the book; with "2" it is
                                        // refused; any other setting lets it pass.
                                        case "PH01":
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(715, "Có chứng từ trùng số. Số cuối cùng là: [" + Soct.GetLastSoct(txtMa_qs.Text) +
                                                    "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                                                MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    fail = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                ExMessageBox.Show(720, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                fail = true;
                                            }
                                            break;
                                        // PH02 to PH05 concern header accounts; each one fails the
                                        // save and focuses the related account box.
                                        case "PH02":
                                            ExMessageBox.Show(725, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            txtMa_nx.IsFocus = true;
                                            break;
                                        case "PH03":
                                            ExMessageBox.Show(7225, "Tk thuế nhập khẩu có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            txttk_thue_nk.IsFocus = true;
                                            break;
                                        case "PH04":
                                            ExMessageBox.Show(72255, "Tk thuế TTĐB có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            txttk_thue_ttdb.IsFocus = true;
                                            break;
                                        case "PH05":
                                            ExMessageBox.Show(1725, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            txtMa_nx.IsFocus = true;
                                            break;
                                        #endregion

                                        #region CT
                                        // CT01 and CT02 focus tk_vt on the item row whose index
                                        // comes from the second column.
                                        case "CT01":
                                            int i_rowTkvt = Convert.ToInt32(item[1]);
                                            ExMessageBox.Show(730, "Tk vật tư là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            tiHT.Focus();
                                            GrdCt.ActiveCell = (GrdCt.Records[i_rowTkvt] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT02":
                                            int i_rowTkvtor = Convert.ToInt32(item[1]);
                                            ExMessageBox.Show(1730, "Tk vật tư không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            tiHT.Focus();
                                            GrdCt.ActiveCell = (GrdCt.Records[i_rowTkvtor] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;

                                        #endregion

                                        #region GT
                                        // GT01 and GT03 focus the related cell on the tax row
                                        // given by the second column. GT04 only shows its message
                                        // and fails.
                                        case "GT01":
                                            int i_RowTkThueNo = Convert.ToInt32(item[1]);
                                            ExMessageBox.Show(735, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            tiThue.Focus();
                                            GrdCtgt.ActiveCell = (GrdCtgt.Records[i_RowTkThueNo] as DataRecord)
                                                .Cells["tk_thue_no"];
                                            GrdCtgt.Focus();
                                            break;
                                        case "GT03":
                                            int i_RowKh_Mau_Hd = Convert.ToInt32(item[1]);
                                            ExMessageBox.Show(489, "Mẫu hđ không có trong danh mục, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            tiThue.Focus();
                                            GrdCtgt.ActiveCell =
                                                (GrdCtgt.Records[i_RowKh_Mau_Hd] as DataRecord).Cells["kh_mau_hd"];
                                            GrdCtgt.Focus();
                                            break;
                                        case "GT04":
                                            int i_row_MS = Convert.ToInt16(item[1]);
                                            ExMessageBox.Show(491, "Tài khoản ht thuế không tồn tại, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            fail = true;
                                            break;

                                            #endregion
                                    }

                                    dsCheckData.Tables[0].Rows.Remove(item.Row);
                                }
                        }
                        #endregion

                    }

                    #region End save
                    // The end-save steps run only when nothing above failed. The record key is
                    // taken from the first item line.
                    if (!fail)
                    {
                        // lấy ra string strSttRec từ dữ liệu mà ta đã insert ở trên và không thể biến đổi giá trị qua lại .
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // Soct.Save records the used number against the book chosen in txtMa_qs.
                        // The reminder data is then saved under the same key.
                        Soct.Save(_stt_rec1, StartupBase.Ma_ct, txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);
                        // luu thong tin nhac viec
                        comNhacviec.Save(_stt_rec1, StartupBase.Ma_ct);

                        // Post runs on a new thread and takes its input from the form field
                        // postStt_rec, which is set inside the thread just before the call.
                        ThreadStart threat = () =>
                        {

                            postStt_rec = _stt_rec1;
                            Post();
                            if (!IsSequenceSave)
                            {
                                // For normal saves, the refresh is sent back to the UI thread. It
                                // happens only if the form still shows the same voucher, since the
                                // user may have moved to another one by then.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                    {
                                        loaddataDu13();
                                        UpdateTonKho("2");
                                    }
                                }));
                            }
                        };
                        new Thread(threat).Start();


                        #region Write log
                        // The log is written right away, without waiting for Post to finish.
                        WritePhLog(currActionTask, "V_Nhan");
                        #endregion

                        #region EditMode
                        // GetiRow finds where the saved voucher's stt_rec sits in the header
                        // table. If that position differs from iRow, a copy of the row is inserted
                        // there and the old row is removed. Moving down inserts at iRow2 + 1,
                        // because the removal shifts rows up: with iRow 2 and iRow2 5, the copy
                        // goes to 6, the row at 2 is removed, and the copy ends at 5.
                        if (!IsSequenceSave)
                        {
                            int iRow2 = GetiRow(StartUpTrans.DsTrans.Tables[0],
                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            // Chuyển đến vị trí của chứng từ đã gọi savePost
                            if (iRow != iRow2)
                            {
                                var oldRow = voucher.Row;
                                var odRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                odRow.ItemArray = oldRow.ItemArray;
                                if (iRow > iRow2)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(odRow, iRow2);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(odRow, iRow2 + 1);
                                // AcceptChanges after the insert and again after the removal
                                // leaves the table with no pending changes from this move.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(oldRow);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = iRow2;
                            }
                            // Clearing the action and edit flags ends edit mode; this point is
                            // reached only after a fully successful normal save.
                            currActionTask = ActionTask.None;
                            IsInEditMode.Value = false;
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown. Writes already made stay in place, and
                // the form keeps its current mode.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
