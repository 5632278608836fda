/*
 * Saves the voucher being edited on this form. It normalises a few header fields, validates the
 * header and every detail line, writes the header and detail rows to their tables, runs the final
 * check from StartUp.CheckData, then posts on a background thread and moves the saved header row
 * to its place. All state goes through the shared StartUpTrans.DsTrans dataset: Tables[0] holds
 * the header, read through DefaultView[0], and Tables[1] holds the detail lines. One errByValid
 * flag gates each phase, so once it is set the later phases are skipped and the method returns
 * before posting. When IsSequenceSave is true, the UI checks, the detail checks, the line
 * renumbering, the final check and the row move are all skipped.
 */
using ArapLib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using InvtLib;
using DalnoLio;
using static DalnoLio.Sys;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for Window.xaml
    /// </summary>
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// Save handler, with phases in this order: normalise, validate header, validate detail,
        /// write, final check, post, reposition. Returning early from any phase leaves the form in
        /// edit mode, because only the last block clears IsInEditMode and currActionTask.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // Saving is only meaningful while the form is editing or adding, so outside edit
                // mode the call does nothing.
                if (!IsInEditMode.Value) return;

                // Every header read and write below goes through this view row. Before validation,
                // ngay_ct0 is cut to its date part and so_ct0 is trimmed, then left-padded with
                // spaces to the database field width; for example, "123" with a width of 12
                // becomes nine spaces followed by "123".
                DataRowView currentDr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // True once any check fails. Later phases test it rather than returning, so
                // several checks can run in one pass, but only the first failing header check is
                // reported.
                bool errByValid = false;

                #region Encode Field

                // Cau hinh chi su dung ngay trong ngay_ct; q14.2013
                if (!string.IsNullOrEmpty(currentDr["ngay_ct0"].ToString().Trim()))
                    currentDr["ngay_ct0"] = Convert.ToDateTime(currentDr["ngay_ct0"]).Date;
                // Bo sung phan chuan hoa phan encode theo doi tuong; q8.2013 
                if (!string.IsNullOrEmpty(currentDr["so_ct0"].ToString().Trim()))
                    currentDr["so_ct0"] = currentDr["so_ct0"].ToString().Trim()
                                          .PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"), ' ');
                #region update mã thuế/thuế suất/tk nợ theo từng vật tư, q4.2017
                // In multi-tax mode, the header tax code, rate and debit tax account are filled
                // from the lines rather than entered on the header.
                if (StartUp.M_MUTI_TAX_HDDT=="1")
                {
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count>0)
                    {
                        currentDr["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                        currentDr["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                        currentDr["tk_thue_no"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"]; 
                    } 
                }
                #endregion
                #endregion
                // Reset so that only the checks below decide whether the save goes on.
                errByValid = false;
                // A sequence save comes without user interaction, so grid commits, focus checks
                // and message boxes are skipped for it.
                if (!IsSequenceSave)
                {
                    // Commits the cell being edited in the detail grid so that its value is in
                    // Tables[1] before the lines are validated below.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // If the focused lookup box rejects its current text, the save stops quietly
                    // with errByValid still false. The lookup's own handling is left to report the
                    // problem.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete keyTxt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (keyTxt.ParentControl != null)
                        {
                            if (!keyTxt.ParentControl.CheckLostFocus())
                                return;
                        }
                    }

                    #region valid control

                    decimal t_tien = 0;
                    // The total is read as text, so a DBNull or empty value parses as 0, and a
                    // failed parse also leaves 0. Either case leads to the zero-amount prompt.
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_tien);
                    // A zero total is allowed only if the user confirms. The prompt defaults to
                    // No, and answering No returns at once.
                    if (t_tien == 0)
                    {
                        if (
                            ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo,
                                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            errByValid = true;
                            return;
                        }
                    }

                    // This else-if chain stops at the first missing header field, shows one
                    // message, and moves focus to that field.
                    if (string.IsNullOrEmpty(currentDr["ma_kh"].ToString()))
                    {
                        ExMessageBox.Show(1370, "Chưa vào mã khách hàng!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        txtMa_kh.IsFocus = true;
                        errByValid = true;
                    }
                    else if (string.IsNullOrEmpty(currentDr["ma_nx"].ToString()))
                    {
                        ExMessageBox.Show(1375, "Chưa vào mã nx (tk có)!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_nx.IsFocus = true;
                        errByValid = true;
                    }
                    else if (string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
                    {
                        ExMessageBox.Show(1380, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        errByValid = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null && !txtNgay_ct.IsValueValid ||
                             (StartUp.M_NGAY_BAT_DAU != null && txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                              || (StartUp.M_NGAY_BAT_DAU != null && txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                    {
                        // Reached when a fiscal start date is set and the posting date is
                        // unreadable, before M_NGAY_BAT_DAU, or after M_NGAY_KET_THUC. If
                        // M_NGAY_BAT_DAU is null, none of the three tests apply, including the
                        // end-date one.
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        errByValid = true;
                        txtNgay_ct.Focus();
                    }
                    else if ((StartUpTrans.M_ngay_lct.Equals("1") && (txtngay_lct.Value == null ||
                              txtngay_lct.Value == DBNull.Value || txtngay_lct.dValue == new DateTime())))
                    {
                        // Only enforced when M_ngay_lct is "1". A null, a DBNull or a default
                        // DateTime all count as a missing document date.
                        ExMessageBox.Show(1026, "Chưa vào ngày lập phiếu nhập!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        txtngay_lct.Focus();
                        errByValid = true;
                    }
                    else if (string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                    {
                        ExMessageBox.Show(1888, "Chưa vào quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_qs.IsFocus = true;
                        errByValid = true;
                    }
                    else if (string.IsNullOrEmpty(currentDr["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1385, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtSo_ct.Focus();
                        errByValid = true;
                    }

                    // Runs only if the required-field chain passed. The invoice-group check and
                    // the out-of-date check both run, so both can set the flag.
                    if (!errByValid)
                    {
                        if (ChkThueDauVao.IsChecked == true && string.IsNullOrEmpty(txtMa_Tc.Text))
                        {
                            ExMessageBox.Show(1061, "Chưa vào nhóm hóa đơn!", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                            txtMa_Tc.IsFocus = true;
                            errByValid = true;
                        }

                        // CheckVoucherOutofDate returns false to block the save and is expected to
                        // give its own message.
                        if (!CheckVoucherOutofDate())
                            errByValid = true;
                    }
                    #endregion
                }

                // Detail validation. Apart from the empty-grid case, each failing line check
                // returns at once, so errByValid stays false on those paths.
                if (!errByValid)
                {
                    #region valid chi tiet

                    if (!IsSequenceSave)
                    {
                        // A voucher without lines cannot be saved.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                        {
                            ExMessageBox.Show(1390, "Chưa vào chi tiết vật tư, không lưu được!",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.Focus();
                            return;
                        }
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            // Lines are checked in view order, and GrdCt.Records[j] is taken as
                            // the same line, so the view and the grid must list the lines in the
                            // same order for the focused cell to match.
                            for (int j = 0; j < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; j++)
                            {
                                DataRowView drct = StartUpTrans.DsTrans.Tables[1].DefaultView[j];
                                var loai_vt = drct["loai_vt"].ToString().Trim();
                                if (string.IsNullOrEmpty(drct["ma_vt"].ToString()))
                                {
                                    ExMessageBox.Show(1390, "Chưa vào chi tiết vật tư, không lưu được!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["ma_vt"];
                                    GrdCt.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(drct["ma_kho_i"].ToString()))
                                {
                                    // Each account or warehouse field is required only when
                                    // IsReadOnlyByType reports it as editable for this line's
                                    // loai_vt, so fields the line type locks may stay empty.
                                    if (!StartUp.IsReadOnlyByType("ma_kho_i", loai_vt))
                                    {
                                        ExMessageBox.Show(1395, "Chưa vào chi tiết vật tư, không lưu được!",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["ma_kho_i"];
                                        GrdCt.Focus();
                                        return;
                                    }
                                }
                                // The stock account and, further down, the cost-of-goods account
                                // are required only for items that are tracked in stock
                                // (vt_ton_kho "1").
                                if ((string.IsNullOrEmpty(drct["tk_vt"].ToString().Trim()) &&
                                    drct["vt_ton_kho"].ToString().Equals("1")))
                                {
                                    if (!StartUp.IsReadOnlyByType("tk_vt", loai_vt))
                                    {
                                        ExMessageBox.Show(1400, "Chưa vào tk kho!", MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["tk_vt"];
                                        GrdCt.Focus();
                                        return;
                                    }
                                }
                                // The account named tk_tl is required only when IsHtDt accepts the
                                // line's km_ck value.
                                if ((IsHtDt(drct["km_ck"].ToString().Trim())
                                    && string.IsNullOrEmpty(drct["tk_tl"].ToString().Trim())))
                                {
                                    if (!StartUp.IsReadOnlyByType("tk_tl", loai_vt))
                                    {
                                        ExMessageBox.Show(1410, "Chưa vào tk hbtl!", MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["tk_tl"];
                                        GrdCt.Focus();
                                        return;
                                    }
                                }
                                if ((string.IsNullOrEmpty(drct["tk_gv"].ToString().Trim()) &&
                                    drct["vt_ton_kho"].ToString().Equals("1")))
                                {
                                    if (!StartUp.IsReadOnlyByType("tk_gv", loai_vt))
                                    {
                                        ExMessageBox.Show(1420, "Chưa vào tk giá vốn!", MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["tk_gv"];
                                        GrdCt.Focus();
                                        return;
                                    }
                                }
                                //07/06/2012; q7.2013; kiem tra lai tk ck, km ; tk ck; doi he so qdoi; tinh lai sl;bo dich pos Tables[1].Rows[j].descr
                                UpdateCkInfo(drct);
                                // Checked after UpdateCkInfo, so any account or quantity it
                                // recalculates on the line is already in place for this and the
                                // later checks.
                                if (string.IsNullOrEmpty(drct["tk_km_i"].ToString().Trim()))
                                {
                                    if (!StartUp.IsReadOnlyByType("tk_km_i", loai_vt))
                                    {
                                        // The tk_km_i account is required only when M_KM_CK is 1
                                        // and IsHtKm accepts the line's km_ck.
                                        if (StartUp.M_KM_CK == 1 && IsHtKm(drct["km_ck"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(1440, "Chưa vào tk cp km!", MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                                            GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["tk_km_i"];
                                            GrdCt.Focus();
                                            return;
                                        }
                                    }
                                }
                                // so_luong must hold parsable number text. Otherwise Parse
                                // throws and the outer catch ends the save after logging.
                                if (drct["gia_ton"] != DBNull.Value && ParseInt(drct["gia_ton"], 0) == 3)
                                {
                                    // For lines with gia_ton 3, a quantity of zero is rejected.
                                    if (decimal.Parse(drct["so_luong"].ToString()) == 0)
                                    {
                                        ExMessageBox.Show(1445, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["so_luong"];
                                        //04/08/2011; fix tự động mở cửa sổ edit so_luong ,comment GrdCt.ActiveCell.IsInEditMode = true
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                                        {
                                            // Focus is queued at Background priority so that it
                                            // runs after the work already waiting on the
                                            // dispatcher, once ActiveCell has been set.
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    }
                                }
                                #region compatible with old-version, so they don't do update ma_thue_i/thue_suati;q4.2017
                                // In multi-tax mode each line must carry its own tax code and tax
                                // account, except lines whose ma_loai is "90".
                                if (StartUp.M_MUTI_TAX_HDDT=="1")
                                {
                                    if (!StartUp.IsReadOnlyByType("ma_thue_i", loai_vt))
                                    {
                                        if (string.IsNullOrEmpty(drct["ma_thue_i"].ToString().Trim())
                                           && drct["ma_loai"].ToString().Trim() != "90")
                                        {
                                            ExMessageBox.Show(784, "Chưa vào mã thuế suất!",
                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["ma_thue_i"];
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                                            {
                                                GrdCt.Focus();
                                            }));
                                            return;
                                        }

                                        if (string.IsNullOrEmpty(drct["tk_thue_i"].ToString().Trim())
                                            && drct["ma_loai"].ToString().Trim() != "90")
                                        {
                                            ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                                            GrdCt.ActiveCell = (GrdCt.Records[j] as DataRecord).Cells["tk_thue_i"];
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                                            {
                                                GrdCt.Focus();
                                            }));
                                            return;
                                        }
                                    }
                                }
                                #endregion compatible
                            }
                        }

                        // The customer tax-info check runs unless M_MST_CHECK is "0".
                        if (!StartUpTrans.M_MST_CHECK.Equals("0"))
                        {
                            // Loads the customer lookup row if the box has none yet, so that the
                            // tests below can read its master data.
                            if (txtMa_kh.RowResult == null)
                                txtMa_kh.SearchInit();
                            // The check applies only when the customer's master record lacks a tax
                            // id, an address or a name. If the lookup still finds no row, the
                            // check is skipped.
                            if (txtMa_kh.RowResult != null && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()) ||
                                                               string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()) ||
                                                               string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())))
                            {
                                // The customer-info form is shown only when the voucher's own copy
                                // of those fields is also incomplete, and never when editing or
                                // when sua_kh_thue is "1".
                                bool bShowkHInfo = false;
                                if (string.IsNullOrEmpty(currentDr["ma_so_thue"].ToString().Trim()) ||
                                    string.IsNullOrEmpty(currentDr["dia_chi"].ToString().Trim()) ||
                                    string.IsNullOrEmpty(currentDr["ten_kh_thue"].ToString().Trim()))
                                    bShowkHInfo = true;
                                //dung cho import OL
                                if (currActionTask == ActionTask.Edit ||
                                    currentDr["sua_kh_thue"].ToString().Trim() == "1")
                                    bShowkHInfo = false;
                                // If the customer-info form returns false, the save is blocked.
                                // Unlike the line checks, this path does not return, so the
                                // tax-account checks below are skipped because of the flag.
                                if (bShowkHInfo)
                                    errByValid = !ShowFrmKHInfo();
                            }
                        }

                        #region Check Hoá đơn đầu vào đã tồn tại; q10.2013
                        // These stay empty when the input-invoice check is off.
                        string so_ct = "";
                        string so_seri = "";
                        string ngay_ct = "";
                        string ma_so_thue = "";
                        // The duplicate input-invoice check runs only for vouchers marked as input
                        // tax (thue_dau_vao "1") when M_CHK_HD_VAO is not 0.
                        if (currentDr.Row["thue_dau_vao"].ToString().Trim().Equals("1") &&
                            StartUpTrans.M_CHK_HD_VAO != 0)
                        {
                            so_ct = currentDr.Row["so_ct0"].ToString().Trim();
                            so_seri = currentDr.Row["so_seri0"].ToString().Trim();
                            // Formats ngay_ct0 with the current culture's short date, cut to at
                            // most 10 characters and trimmed. An empty ngay_ct0 gives an empty
                            // string.
                            ngay_ct = !string.IsNullOrEmpty(currentDr.Row["ngay_ct0"].ToString().Trim())
                                ? Convert.ToDateTime(currentDr.Row["ngay_ct0"].ToString().Trim()).Date.
                                    ToShortDateString()
                                    .PadRight(10).Substring(0, 10).Trim()
                                : "";
                            ma_so_thue = currentDr.Row["ma_so_thue_dmkh"].ToString().Trim();
                            // The voucher's own stt_rec is passed, presumably so that it is not
                            // reported as its own duplicate. The warning appears only when the
                            // invoice date is set.
                            if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), so_ct, so_seri, ngay_ct, ma_so_thue))
                                if (!string.IsNullOrEmpty(ngay_ct))
                                {
                                    ExMessageBox.Show(440,
                                        string.Format(
                                            "Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", so_ct,
                                            so_seri, ngay_ct, ma_so_thue), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    // M_CHK_HD_VAO 2 blocks the save after the warning; any other
                                    // non-zero value only warns.
                                    if (StartUpTrans.M_CHK_HD_VAO == 2)
                                    {
                                        errByValid = true;
                                        return;
                                    }
                                }
                        }
                        #endregion

                        // Runs before the tax-account checks below, so those checks see the values
                        // it sets.
                        UpdateVAT2Post();

                        // In single-tax mode the header debit tax account must be filled and must
                        // pass its own lookup check. In multi-tax mode the lines carry it instead.
                        if (StartUp.M_MUTI_TAX_HDDT != "1")
                        {
                            if (!errByValid && txtTk_thue_no.Text == "")
                            {
                                ExMessageBox.Show(725, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                errByValid = true;
                                txtTk_thue_no.IsFocus = true;
                            }

                            if (!errByValid && !txtTk_thue_no.CheckLostFocus())
                            {
                                ExMessageBox.Show(730, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                errByValid = true;
                                txtTk_thue_no.IsFocus = true;
                            }
                        }
                        // The credit tax account is checked in both tax modes: first for being
                        // empty, then for a valid lookup.
                        if(!errByValid && txtTk_thue_co.Text=="")
                        {
                            ExMessageBox.Show(735, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            errByValid = true;
                            txtMa_thue.IsFocus = true;
                        }
                        if (!errByValid && !txtTk_thue_co.CheckLostFocus())
                        {
                            ExMessageBox.Show(740, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            errByValid = true;
                            txtTk_thue_co.IsFocus = true;
                        }
                    }
                    #endregion
                }

                // Write phase, reached only when every check passed.
                if (!errByValid)
                {
                    #region update
                    if (!IsSequenceSave)
                    {
                        // Fills the transaction type from the voucher definition when the header
                        // has none.
                        if (string.IsNullOrEmpty(currentDr["ma_gd"].ToString()))
                            currentDr["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                        //update
                        var vct_0 = new DataView(StartUpTrans.DsTrans.Tables[1])
                        .Cast<DataRowView>()
                        .Where(x =>
                                   {
                                       // A new DataView ignores the form's filter. Detached and
                                       // deleted rows are dropped here so that they are not
                                       // numbered.
                                       if (x.Row.RowState == DataRowState.Detached ||
                                           x.Row.RowState == DataRowState.Deleted)
                                           return false;
                                       // Keeps only the lines that belong to the header being
                                       // saved.
                                       return x["stt_rec"].ToString().Trim() ==
                                              StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                                   })
                        .OrderBy(x => x["stt_rec0"].ToString()).ToArray();

                        // Each line gets the header's date, number and voucher code. Lines are
                        // then renumbered 1, 2, 3 and so on in their sorted stt_rec0 order, so
                        // gaps left by deleted lines close up.
                        if (vct_0.Length > 0)
                        {
                            for (int i = 0; i < vct_0.Length; i++)
                            {
                                DataRowView drct = vct_0[i];
                                var loai_vt = drct["loai_vt"].ToString().Trim();

                                drct["ngay_ct"] = currentDr["ngay_ct"];
                                drct["so_ct"] = currentDr["so_ct"];
                                drct["ma_ct"] = StartupBase.Ma_ct;
                                // When the voucher currency is the base currency, the
                                // base-currency price is set equal to the foreign-currency price.
                                if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                                    drct["gia2"] = drct["gia_nt2"];
                                // The sort is on the old stt_rec0 text, so the relative order of
                                // lines is kept. For example, old values "003" and "001" become 2
                                // and 1, formatted with M_FORMAT_STT_REC0.
                                drct["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i + 1);
                            }
                        }

                        //tinh chenh lech                        
                        var ty_gia_ct = Data.ToDec(currentDr["ty_gia"]);
                        // Rounding balance runs only when the amounts were not edited by hand
                        // (sua_tien not "1") and the exchange rate is non-zero.
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1" &&
                            ty_gia_ct != 0)
                            CanBangTien();
                        // Spreads the tax over the lines before both tables are marked unchanged.
                        PhanBoThueInCT();
                        //d07.2013
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        // After this, both tables report no pending changes. The writes below
                        // build their own copies and do not rely on row states.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    }
                    //post no km, end 02/06/2012

                    UpdateKM(); //07/06/2012 bo sung update quan he km
                    // The header is written from a one-row copy, so the name substitutions below
                    // change only what is stored, not the form's row.
                    DataTable dttemp = StartUpTrans.DsTrans.Tables[0].Clone();
                    // The row is added from its values, so the copy is an Added row with the same
                    // columns.
                    dttemp.Rows.Add(currentDr.Row.ItemArray);
                    if (!IsSequenceSave)
                        dttemp.Rows[0]["status"] = 0;
                    //update ten_kh_ph as ten_kh
                    dttemp.Rows[0]["ten_kh_ph"] = dttemp.Rows[0]["ten_kh"];
                    //update ten_kh_thue as ten_kh; q3.2011
                    if (dttemp.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                        dttemp.Rows[0]["ten_kh"] = dttemp.Rows[0]["ten_kh_thue"];
                    // Writes the header to the table named in m_phdbf, keyed on stt_rec. A false
                    // result stops the save with a message, before anything is posted.
                    if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dttemp, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // Lines are copied from the default view, so rows hidden by its filter are not
                    // written.
                    DataTable dtct = StartUpTrans.DsTrans.Tables[1].Clone();
                    foreach (DataRowView drview in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        // The number is written onto the live row, not only onto the copy, so the
                        // form also shows the saved number.
                        if(!IsSequenceSave)
                            drview.Row["so_ct"] = txtSo_ct.Text;
                        dtct.Rows.Add(drview.Row.ItemArray);
                    }
                    // Writes the lines to the m_ctdbf table for this stt_rec. A failure returns
                    // with the header write already done.
                    if (
                        !DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtct,
                            currentDr["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    //q2.2011=> update offline
                    var sht_ct = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                    // If an "Ex" table exists next to the header table, the header copy is also
                    // written there through the same line-table update.
                    if (Sql.Schema.IsExist(sht_ct))
                    {
                        if (!DataProvider.UpdateCtTable(sht_ct, dttemp, dttemp.DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1465, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                    #endregion                    
                }

                //kiem tra lan cuoi truoc khi Luu 
                if (!IsSequenceSave)
                {
                    if (!IsSequenceSave)
                    {
                        if (!errByValid)
                        {
                            // StartUp.CheckData runs after the rows above were written. Each row
                            // it returns is one problem, identified by a code in column 0.
                            dsCheckData = StartUp.CheckData();
                            if (dsCheckData.Tables.Count > 0)
                            {
                                foreach (DataRowView drErr in dsCheckData.Tables[0].DefaultView)
                                {
                                    // Only the first problem that blocks the save is reported. A
                                    // PH01 answered Yes, or one ignored by M_trung_so, lets the
                                    // loop go on.
                                    if (errByValid) break;

                                    #region xu ly cac truong hop loi
                                    // PH codes refer to the header; CT codes refer to a line,
                                    // whose grid index is in column 1.
                                    string sMsg = drErr[0].ToString();
                                    switch (sMsg)
                                    {
                                        case "PH01":
                                            // For a duplicate voucher number, M_trung_so "1" asks
                                            // and shows the last number of this book, "2" refuses,
                                            // and any other value accepts the number silently.
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(1470, "Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    errByValid = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                ExMessageBox.Show(1475, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                errByValid = true;
                                            }
                                            break;
                                        case "PH02":
                                            ExMessageBox.Show(1480, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            txtMa_nx.IsFocus = true;
                                            break;

                                        case "PH03":
                                            ExMessageBox.Show(3480, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            txtMa_nx.IsFocus = true;
                                            break;
                                        case "CT01":
                                            // Column 1 is used directly as an index into
                                            // GrdCt.Records, so it must match the grid's line
                                            // order.
                                            int stt2 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(1485, "Tk kho là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt2] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT02":
                                            int stt3 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(1490, "Tk hbtl là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt3] as DataRecord).Cells["tk_tl"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT03":
                                            int stt4 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(1495, "Tk giá vốn là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt4] as DataRecord).Cells["tk_gv"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT04":
                                            // The discount-account errors (CT04 and CT10) are
                                            // acted on only when M_AR_CK is 1 and are otherwise
                                            // ignored.
                                            if (StartUp.M_AR_CK == 1)
                                            {
                                                int stt5 = Convert.ToInt16(drErr[1]);
                                                ExMessageBox.Show(1500, "Tk ck là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                errByValid = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[stt5] as DataRecord).Cells["tk_ck"];
                                                GrdCt.Focus();
                                            }
                                            break;
                                        case "CT05":
                                            int stt6 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(1505, "Tk cp km là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt6] as DataRecord).Cells["tk_km_i"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT06":
                                            int stt1 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(3485, "Tk kho không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt1] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT07":
                                            int stt7 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(3490, "Tk hbtl không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt7] as DataRecord).Cells["tk_tl"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT08":
                                            int stt8 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(3495, "Tk giá vốn không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt8] as DataRecord).Cells["tk_gv"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT09":
                                            int stt9 = Convert.ToInt16(drErr[1]);
                                            ExMessageBox.Show(3505, "Tk cp km không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            errByValid = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[stt9] as DataRecord).Cells["tk_km_i"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT10":
                                            if (StartUp.M_AR_CK == 1)
                                            {
                                                int stt10 = Convert.ToInt16(drErr[1]);
                                                ExMessageBox.Show(3500, "Tk ck không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                errByValid = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[stt10] as DataRecord).Cells["tk_ck"];
                                                GrdCt.Focus();
                                            }
                                            break;
                                    } 
                                    #endregion
                                    // Each handled problem row is removed from the returned table.
                                    dsCheckData.Tables[0].Rows.Remove(drErr.Row);
                                }
                            }
                        }
                    }
                }

                // A problem from the final check stops here. The rows written above stay written,
                // but posting does not run and the form stays in edit mode.
                if (errByValid)
                {
                    return;
                }

                #region post
                // The key is captured in a local, so the posting thread uses this voucher even if
                // the form moves on to another one.
                string _stt_rec = currentDr["stt_rec"].ToString();
                // Posting runs off the UI thread, so the save returns without waiting for Post to
                // finish.
                ThreadStart thread = delegate ()
                {
                    //4/2021; thread posting v4
                    postStt_rec = _stt_rec;
                    // postStt_rec is set right before Post, which is expected to read it.
                    Post();

                    // The refresh is sent back to the UI thread because it touches the dataset and
                    // the controls.
                    if (!IsSequenceSave)
                    {
                        //12/2020; fix update du13
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            // The balance reload and stock update run only if the form still shows
                            // the voucher that was just posted.
                            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 &&
                                _stt_rec.Equals(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString()))
                            {
                                loaddataDu13();
                                UpdateTonKho("2");
                            }
                        }));
                    }
                };
                // A plain foreground thread is used, so a posting in progress keeps running until
                // Post returns.
                var resultThread = new Thread(thread);
                resultThread.Start();
                #endregion

                // Logs the action and the method name. This runs right after the posting thread
                // starts, not after posting ends.
                WritePhLog(currActionTask, MethodBase.GetCurrentMethod().Name);

                #region Phat sinh chung nhieu dong thoi
                if (!IsSequenceSave)
                {
                    //q12.2012; thay doi stt dong
                    int iRowThuc = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                    // When the saved voucher's correct position in the header table (iRowThuc)
                    // differs from iRow, the row is moved by inserting a copy and removing the old
                    // row.
                    if (iRow != iRowThuc)
                    {
                        DataRow findRowPre = currentDr.Row;
                        DataRow findRowNew = StartUpTrans.DsTrans.Tables[0].NewRow();
                        findRowNew.ItemArray = findRowPre.ItemArray;
                        // With the old row at iRow, inserting at iRowThuc+1 when the old row comes
                        // first leaves the copy at iRowThuc after removal. For example, with iRow
                        // 2 and iRowThuc 5, the copy is inserted at 6, the row at 2 is removed,
                        // and the copy ends up at 5.
                        if (iRow > iRowThuc)
                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(findRowNew, iRowThuc);
                        else
                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(findRowNew, iRowThuc + 1);
                        // The inserted copy is marked unchanged, and so is the state after the old
                        // row is removed, so the move leaves no pending change.
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[0].Rows.Remove(findRowPre);
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        iRow = iRowThuc;
                    }

                    // Ends the edit session only after a full save. Every early return above
                    // leaves these unchanged.
                    currActionTask = ActionTask.None;
                    IsInEditMode.Value = false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the phases above is logged and ends the save at that point.
                // Writes that were already made are not undone here.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
