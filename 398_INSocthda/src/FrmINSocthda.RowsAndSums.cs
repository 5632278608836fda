/*
 * Keeps the detail lines in StartUpTrans.DsTrans.Tables[1] and the totals on the header row
 * Tables[0].DefaultView[0] in step while the form is in edit mode. Grid key handlers add lines
 * through NewRowCt, insert or copy them, pull gia values from a dialog fed by StartUp.GetPN, and
 * delete lines, after which the header sums are rebuilt. SumFunction and SumEx do the summing, and
 * both pick lines by km_ck and ma_loai, with ma_loai "90" lines entering negatively in some modes.
 * UpdateTienKM_NT, UpdateTienKM and UpdateMoney_NT write derived header fields from those sums,
 * and every path expects the header view to hold a row at index 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using LorlaNor;
using JalroTra;

using JalroTra.ControlLib;
using static JalroTra.Sys;

using SmReport;

namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {
        //Hiển thị giá phiếu
        private void UpdateTienKM_NT()
        {

            // Nothing is recomputed outside edit mode, so header values loaded for viewing stay as
            // stored.
            if (!IsInEditMode.Value)
                return;

            // With km 1 the sum covers lines whose km_ck is not "0" and whose ma_loai is not "90".
            // The km 3 sum below covers only lines with km_ck "3" or "4".
            decimal t_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
            decimal thueSuatPt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);

            decimal t_tien_hang = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 3);

            // An M_HANG_BT of 0 stores the km 1 sum, and any other value stores the km_ck 3/4 sum.
            if (StartUp.M_HANG_BT == 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km_nt"] = t_tien_nt2;
            else
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km_nt"] = t_tien_hang;

            decimal tThueKm_nt = 0;
            // t_thue_km_nt stays 0 unless M_HANG_BT is 0 with M_THUE_KM_CK 1, or M_HANG_BT is 1.
            // Example: a base of 200 at thue_suat 10 gives 20, rounded to M_ROUND_NT digits.
            if (StartUp.M_THUE_KM_CK == 1 && StartUp.M_HANG_BT == 0)
                tThueKm_nt = SysFunc.Round((t_tien_nt2 * thueSuatPt) / 100, StartUpTrans.M_ROUND_NT);
            if (StartUp.M_HANG_BT == 1)
                tThueKm_nt = SysFunc.Round((t_tien_hang * thueSuatPt) / 100, StartUpTrans.M_ROUND_NT);

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km_nt"] = tThueKm_nt;

            decimal t_tt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"], 0);
            // tien_tc_nt adds the km 1 sum t_tien_nt2, whatever M_HANG_BT is, plus the value just
            // computed, to the stored t_tt_nt.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tien_tc_nt"] = t_tt + t_tien_nt2 + tThueKm_nt;
        }

        //Hiển thị giá phiếu
        private void UpdateTienKM()
        {

            // Runs the same steps as UpdateTienKM_NT on the base columns tien2, t_tien_km,
            // t_thue_km, t_tt and tien_tc, rounding with M_ROUND.
            if (!IsInEditMode.Value)
                return;
            decimal t_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);
            decimal thueSuatPt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);
            decimal t_tien_hang = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 3);

            if (StartUp.M_HANG_BT == 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km"] = t_tien2;
            else
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km"] = t_tien_hang;

            decimal tThueKm = 0;

            if (StartUp.M_THUE_KM_CK == 1 && StartUp.M_HANG_BT == 0)
                tThueKm = SysFunc.Round((t_tien2 * thueSuatPt) / 100, StartUpTrans.M_ROUND);
            if (StartUp.M_HANG_BT == 1)
                tThueKm = SysFunc.Round((t_tien_hang * thueSuatPt) / 100, StartUpTrans.M_ROUND);

            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_km"] = tThueKm;

            decimal t_tt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"], 0);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tien_tc"] = t_tt + t_tien2 + tThueKm;
        }

        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Returns true only when a line was actually added. With IsEInvoice set, nothing is
            // added and false comes back. F8 calls this with null arguments, which the body never
            // reads.
            if (!IsEInvoice) return NewRowCt();
            return false;

        }

        /// <summary>
        /// Ktra hóa đơn thường đăm mutileTax: kiểm tra dịch vụ phần mềm hóa đơn
        /// có được sử dụng tính năng nhập nhanh hay không?
        /// </summary>
        /// <param name="ma_dvcs">đơm vị cơ sở hiện tại</param>
        /// <returns></returns>
        private bool IsFastEinvoice(string ma_dvcs)
        {
            // SearchInit runs on every call, even when the option check below returns false at
            // once.
            gbInv.txtMa_qs.SearchInit();
            // The result is true only when M_SD_HDDT is "1", a tkhddt row exists for ma_dvcs, its
            // dich_vu_hddt is "4", and GetSd_hddt_yn of txtMa_qs.RowResult["is_hddt"] gives 1.
            // Every other path returns false.
            if (Option.M_SD_HDDT.Trim().Equals("1"))
            {
                string sql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs ?? string.Empty);
                // Only the first result row is read. An exception from the query propagates to the
                // caller, and NewRowCt turns it into false.
                var result = Sql.ExcuteReader(cmd).Tables[0];
                if (result.Rows.Count == 0) return false;
                if (result.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                {
                    if (GetSd_hddt_yn(gbInv.txtMa_qs.RowResult["is_hddt"]) == 1) return true;
                    return false;
                }
                else return false;
            }
            else
                return false;
        }

        private bool NewRowCt()
        {
            DataRow r;

            try
            {
                // The line-count limit applies only when IsFastEinvoice holds. Example: with
                // M_LIMIT_HDDT_CT 10 and 10 visible lines, rowCount is 11, so the add is refused
                // with a message.
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    var rowCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                    if (rowCount > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Asterisk);
                        return false;
                    }
                }

                // The row is filled while detached and added only at the end, so the counts and
                // views read below still exclude it.
                r = StartUpTrans.DsTrans.Tables[1].NewRow();
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                r["stt_rec"] = stt_rec;

                int no = 1;
                // Max compares stt_rec0 as strings across live lines of this stt_rec. No lines
                // gives null, so no stays 1. "003" parses to 3 and becomes 4. Text that does not
                // parse makes TryParse set 0, so no becomes 1.
                object obj = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b =>
                    b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Detached && b.Field<string>("stt_rec") == stt_rec).Max(x => x.Field<string>("stt_rec0"));
                if (obj != null)
                {
                    int.TryParse(obj.ToString(), out no);
                    no++;
                }

                r["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, no);
                r["ma_ct"] = StartUpTrans.Ma_ct;

                r["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                // The line date follows the header txtNgay_ct, falling back to today when that
                // editor is empty.
                r["ngay_ct"] = (gbInv.txtNgay_ct.Value == null ? DateTime.Now.Date : gbInv.txtNgay_ct.dValue.Date);
                r["so_luong"] = 0;
                r["gia_nt"] = 0;
                r["tien_nt"] = 0;
                r["gia"] = 0;
                r["tien"] = 0;
                r["tl_ck"] = 0;
                r["ck"] = 0;
                r["ck_nt"] = 0;
                r["gia_nt2"] = 0;
                r["tien_nt2"] = 0;
                r["gia2"] = 0;
                r["tien2"] = 0;
                r["ton13"] = DBNull.Value;
                r["ton13_dvt_hai"] = DBNull.Value;
                r["km_ck"] = 0;
                // ma_kho_i is carried over from the last visible line before LoadDmfixDmkho runs
                // on it. The first line of a voucher gets nothing here.
                int count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                if (count > 0)
                {
                    r["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[count - 1].Row["ma_kho_i"];
                }
                LoadDmfixDmkho(r, "ma_kho_i");
                // CarryFreeCodeFields sees the existing lines only, since r has not been added
                // yet.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, r, 1);

                StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and reported as false, so callers never see the
                // exception.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // After a delete, focus goes to txtTk_thue_no when M_MUTI_TAX_HDDT is "1", or else to
            // txtMa_thue with its text selected. The ma_gd_hd filter is then set again from the
            // current text.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
                txtTk_thue_no.IsFocus = true;
            else
            {
                txtMa_thue.SelectAllOnFocus = true;
                txtMa_thue.IsFocus = true;
            }

            SetDkloc_ma_gd_hd(GrdLayoutInv.txtMa_gd_hd.Text.Trim());
        }

        /// <summary>
        /// KeyDown Grd Chi Ti?t
        /// Bất cứ trường nào cũng nhảy về mã thuế
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike KeyUp, this handler is not blocked when IsEInvoice is set. Ctrl+N activates
            // the last record whether or not NewRowCt succeeded.
            if (!IsInEditMode.Value)
                return;
            if (Keyboard.IsKeyDown(Key.N) &&
                Keyboard.Modifiers == ModifierKeys.Control)
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
            if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                txtMa_thue.IsFocus = true;
            }
        }
        /// <summary>
        /// KeyUp Grd Chi Ti?t
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            // KeyUp acts only on F4, F5 and F8, only in edit mode, and never when IsEInvoice is
            // set.
            if (IsEInvoice) return;
            switch (e.Key)
            {
                #region F4 - Insert New Row

                case Key.F4:
                    var r = GrdCt.ActiveRecord as DataRecord;

                    //Nếu chưa chọn mã vật tư đầu tiên thì ko thể insert new record được
                    if (r == null || r.Cells["ma_vt"].Value == null || (r.Cells["ma_vt"].Value).ToString() == "")
                        return;

                    // Plain F4 appends one line and puts the cursor on its ma_vt cell. Ctrl+F4
                    // inserts an empty line through InsertRecord when nothing is selected, or
                    // copies the selected records. Any other modifier does nothing.
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];

                            break;
                        case ModifierKeys.Control:
                            DataRecord[] arr = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (arr.Length == 0)
                                InsertRecord(() =>
                                {
                                    NewRowCt();
                                }, GrdCt, "ma_vt");
                            else CopyMultiRecord(arr, GrdCt, "ma_vt");

                            break;
                    }
                    break;

                #endregion

                #region F5 - Load phiếu nhập gần nhất

                case Key.F5:
                    // F5 needs an active data record whose ma_vt editor holds text. Each missing
                    // piece ends the handler silently, except empty text, which shows a message.
                    if ((GrdCt.ActiveRecord == null) || GrdCt.ActiveRecord.RecordType != RecordType.DataRecord)
                        return;
                    var cell_press = CellValuePresenter.FromCell(((DataRecord)GrdCt.ActiveRecord).Cells["ma_vt"]);
                    if (cell_press == null) return;

                    ControlHostEditor ced = cell_press.Editor as ControlHostEditor;
                    if (ced == null) return;

                    AutoCompleteTextBox act = ControlFunction.GetAutoCompleteControl(ced);
                    if (act == null)
                        return;

                    if (string.IsNullOrEmpty(act.Text.Trim()))
                    {
                        ExMessageBox.Show(805, "Chưa nhập mã vật tư!",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                        break;
                    }


                    DataRecord dr = (GrdCt.ActiveRecord as DataRecord);
                    DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    // Cell values are read only when CheckLostFocus returns true. Otherwise the
                    // message below is shown and nothing changes.
                    if (act.CheckLostFocus())
                    {
                        string strMa = ((DataRecord)dr).Cells["ma_vt"].Value.ToString();
                        string strTen_vt;
                        // An M_LAN of "V" reads ten_vt, and any other value reads ten_vt2. lot_nbr
                        // is read only when the grid has that field; otherwise strSo_lo stays
                        // empty.
                        if (StartUpTrans.M_LAN.Equals("V"))
                            strTen_vt = ((DataRecord)dr).Cells["ten_vt"].Value.ToString();
                        else
                            strTen_vt = ((DataRecord)dr).Cells["ten_vt2"].Value.ToString();

                        string strKho = ((DataRecord)dr).Cells["ma_kho_i"].Value.ToString();
                        string strSo_lo = "";
                        if (((DataRecord)dr).DataPresenter.FieldLayouts[0].Fields.Any(x => x.Name == "lot_nbr"))
                            strSo_lo = ((DataRecord)dr).Cells["lot_nbr"].Value.ToString().Trim();
                        object ngay_ct = row["ngay_ct"];

                        // GetPN is queried with ma_vt, ma_kho_i, the header ngay_ct and the lot
                        // value. When it returns no rows, a message is shown and the line is left
                        // alone.
                        DataTable tb = StartUp.GetPN(strMa, strKho, ngay_ct, strSo_lo);
                        if (tb.Rows.Count > 0)
                        {
                            FrmINSocthda_Pn f = new FrmINSocthda_Pn(tb, strTen_vt);
                            f.ShowDialog();
                            int activeIndex = GrdCt.ActiveRecord.Index;
                            // The index is checked again after the modal dialog, before values are
                            // written into the active line.
                            if (activeIndex < 0 || activeIndex >= GrdCt.Records.Count) return;
                            DataRowView drFrmSOCTPNF_PN;
                            DataRowView drLatest = ((GrdCt.ActiveRecord as DataRecord).DataItem as DataRowView);
                            drFrmSOCTPNF_PN = f.drvFrmSOCTPNF_PN;
                            // A null selection from the dialog leaves the line untouched and also
                            // skips the lot_nbr step at the end of F5.
                            if (drFrmSOCTPNF_PN == null)
                                return;
                            //gan cho cac thuoc tinh
                            if (row["ma_nt"].ToString().Equals(Option.M_MA_NT0))
                                drLatest["gia_nt"] = drFrmSOCTPNF_PN["gia"];
                            else
                                drLatest["gia_nt"] = drFrmSOCTPNF_PN["gia_nt"];
                            // gia_nt comes from the chosen row's gia when the header ma_nt equals
                            // Option.M_MA_NT0, and from its gia_nt otherwise. gia always comes
                            // from the chosen row's gia.
                            drLatest["gia"] = drFrmSOCTPNF_PN["gia"];

                            // A gia_ton of 1 or 4 on the line sets px_gia_dd on the header to 1.
                            // Other values leave px_gia_dd as it was.
                            int gia_ton = ParseInt(drLatest["gia_ton"], 0);
                            if (gia_ton == 1 || gia_ton == 4)
                                row["px_gia_dd"] = 1;

                            decimal ty_gia = JalroTra.Sys.Data.ToDec(row["ty_gia"]);
                            int sua_tien = ParseInt(row["sua_tien"], 0);
                            decimal so_luong = JalroTra.Sys.Data.ToDec(drLatest["so_luong"]);
                            decimal gia_nt = JalroTra.Sys.Data.ToDec(drLatest["gia_nt"]);
                            decimal gia = JalroTra.Sys.Data.ToDec(drLatest["gia"]);

                            // Example: so_luong 3 and gia_nt 12.5 give 37.5, rounded to M_ROUND_NT
                            // digits. A zero result, such as when so_luong is 0, leaves the stored
                            // line amount and the header total unchanged.
                            decimal tien_nt = SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);

                            if (tien_nt != 0)
                            {
                                drLatest["tien_nt"] = tien_nt;
                                // The header total uses km -1, so every live line of this stt_rec
                                // counts. Lines with ma_loai "90" are not negated, because the
                                // column is neither tien_nt2 nor tien2.
                                row["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt", -1);
                            }
                            decimal tien = SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);
                            if (tien != 0)
                            {
                                drLatest["tien"] = tien;
                                row["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", -1);
                            }

                        }
                        else
                        {
                            ExMessageBox.Show(810,"Không có phiếu nhập cho vật tư này!",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk);
                            break;
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(815,"Không có phiếu nhập cho vật tư này!",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                        break;
                    }

                    // This step is reached only after values were applied. When the active cell is
                    // lot_nbr and the grid has han_sd_lot, han_sd_lot takes ngay_lot from the lot
                    // editor's RowResult, if one exists.
                    Cell pm = GrdCt.ActiveCell;

                    if (pm.Field.Name == "lot_nbr")
                    {
                        AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(
                                         CellValuePresenter.FromCell(pm).Editor as
                                        ControlHostEditor);
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "han_sd_lot"))
                            if (txt.RowResult != null)
                                ((DataRecord)GrdCt.ActiveRecord).Cells["han_sd_lot"].Value = txt.RowResult["ngay_lot"];




                    }


                    break;
                #endregion

                #region F8 - Delete row

                case Key.F8:

                    DataRowView rowmaingrid = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                    #region delete row
                    //nếu đã chạy ke thừa px thì không cho phép xóa
                    DataRecord dr_cxoa = GrdCt.ActiveRecord as DataRecord;
                    if (dr_cxoa != null)
                    {
                        // When ma_gd_hd is "3", an active line with a non-empty stt_rec_px is not
                        // deleted and no message appears. This check covers the active line only,
                        // not each selected line.
                        if (GrdLayoutInv.txtMa_gd_hd.Text.Trim() == "3")
                        {
                            if (dr_cxoa.Cells["stt_rec_px"].Value.ToString().Trim() != "")
                                return;
                        }
                    }

                    // With no selection, only the active line is deleted. With a selection, every
                    // selected line is deleted. Both confirmations default to No.
                    Record[] arrRecord = GrdCt.GetSelectedRecords();
                    if (arrRecord.Length == 0)
                    {
                        if (ExMessageBox.Show(820,"Có xoá dòng ghi hiện thời?",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (
                            ExMessageBox.Show(1073,"Có xoá những dòng ghi đã đánh dấu?",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }

                    // When there is no active record, the first selected one supplies the index
                    // used later to place the cursor.
                    if (dr_cxoa == null && arrRecord.Length != 0)
                        dr_cxoa = arrRecord[0] as DataRecord;

                    if (dr_cxoa == null)
                        return;
                    int columnIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                    int rowIndex = dr_cxoa.Index;
                    // Pending cell edits are discarded before the removal, and columnIndex was
                    // read before that happens.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);




                    if (columnIndex < 0) return;


                    // Rows.Remove takes rows out of the table rather than marking them Deleted.
                    // The AcceptChanges after it also sets every remaining row in Tables[1] to
                    // Unchanged.
                    if (arrRecord.Length == 0)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove((dr_cxoa.DataItem as DataRowView).Row);
                    else
                    {
                        foreach (DataRecord drDel in arrRecord)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((drDel.DataItem as DataRowView).Row);
                    }

                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();


                    // These totals use km 0: lines with km_ck "0" plus ma_loai "90" lines. The
                    // tien_nt2 and tien2 of "90" lines are subtracted, while their so_luong is
                    // added.
                    rowmaingrid["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 0);
                    rowmaingrid["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                    rowmaingrid["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                    UpdateTongThue();

                    // Deleting the only line leaves a fresh empty line in its place. The cursor
                    // stays at the old index, or moves to the new last line. Example: deleting
                    // index 4 of 5 lines activates index 3.
                    if (rowIndex == 0 && GrdCt.Records.Count == 0)
                        GrdCt_AddNewRecord(null, null);

                    if (GrdCt.Records.Count > 0)
                        GrdCt.ActiveRecord = GrdCt.Records[rowIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : rowIndex];


                    SetDkloc_ma_gd_hd(GrdLayoutInv.txtMa_gd_hd.Text.Trim());
                    break;

                    #endregion

                #endregion
            }
        }

        public static decimal SumFunction(DataTable datatable, string columnname, int km = -1)
        {
            // Whatever table is passed, only live rows whose stt_rec matches the current header
            // row count. columnname must be a decimal column for Field<decimal?> to read it.
            var currentme = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal tmpvalue = 0;
            // km -1 takes all lines. km 0 takes lines with km_ck "0" or ma_loai "90". km 1 takes
            // lines with km_ck not "0" and ma_loai not "90". Any other value takes lines with
            // km_ck "3" or "4". A null km_ck counts as "0".
            object _obj = (from _b in datatable.AsEnumerable()
                           where
                               _b.RowState != DataRowState.Deleted && _b.RowState != DataRowState.Detached &&
                               _b.Field<string>("stt_rec") == currentme["stt_rec"].ToString()
                           let ma_loai = _b["ma_loai"].ToString().Trim()
                           let km_ck = _b["km_ck"] == DBNull.Value ? "0" : _b["km_ck"].ToString().Trim()
                           where
                               (km == -1
                                    ? true
                                    : km == 0
                                          ? (km_ck == "0" || ma_loai == "90")
                                          : km == 1
                                                ? (km_ck != "0" && ma_loai != "90")
                                                : (km_ck == "3" || km_ck == "4"))
                           let value = ParseDecimal(_b.Field<decimal?>(columnname), 0)
                           select (columnname == "tien2" || columnname == "tien_nt2") && ma_loai == "90"
                                      ? -value
                                      : value).Sum();
            // Only for tien2 and tien_nt2 are ma_loai "90" values subtracted. Example with km 0:
            // lines of 1000 and a "90" line of 50 give 950. Null values count as 0, and no
            // matching line gives 0.
            if (_obj != null)
                tmpvalue = JalroTra.Sys.Data.ToDec(_obj);

            return tmpvalue;
        }

        /// <summary>
        /// Tính tổng giá trị theo cột
        /// </summary>
        /// <param name="datatable">Bảng dữ liệu</param>
        /// <param name="columns">Cột cần tính</param>
        /// <param name="flag">1:Chiết khấu,2:Thanh tien truoc ck,3:tong cuoi</param>
        /// <returns>DataRow</returns>
        public static DataRow SumEx(DataView datatable, string[] columns, int flag)
        {
            // A flag_km of 0 adds no km_ck filter for flag 2, and selects case 0 for flag 4.
            return SumEx(datatable, columns, flag, 0);
        }

        /// <summary>
        /// Tính tổng giá trị theo cột
        /// </summary>
        /// <param name="datatable">Bảng dữ liệu</param>
        /// <param name="columns">Cột cần tính</param>
        /// <param name="flag">1:Chiết khấu,2:Thanh tien truoc ck,3:tong cuoi</param>
        /// <param name="flag_km">Điều kiện lọc theo km_ck và ma_loai</param>
        /// <returns>DataRow</returns>
        public static DataRow SumEx(DataView datatable, string[] columns, int flag, int flag_km)
        {
            // The result is a detached row built on a schema copy, so the source table is not
            // touched. Each listed column starts at 0 and must be decimal, or the (decimal)
            // unboxing below throws.
            DataRow dr = datatable.Table.Clone().NewRow();
            foreach (string column in columns)
                dr[column] = 0;
            foreach (DataRowView row in datatable)
            {
                // Rows are taken as the view exposes them, with no stt_rec filter, unlike
                // SumFunction. An empty or null km_ck counts as "0". An unknown flag returns all
                // zeros.
                if (row.Row.RowState == DataRowState.Deleted || row.Row.RowState == DataRowState.Detached)
                    continue;
                #region Flag
                string ma_loai = row["ma_loai"].ToString().Trim();
                string km_ck = row["km_ck"].ToString().Trim();
                if (km_ck == "") km_ck = "0";
                switch (flag)
                {
                    case 1: //Cac cot chiet khau
                        foreach (string column in columns)
                            dr[column] = (decimal)dr[column] + ParseDecimal(row[column], 0);
                        break;
                    case 2://Thanh tien truoc chiet khau
                        // Flag 2 skips ma_loai "90" lines. A flag_km of 1 also skips lines whose
                        // km_ck is not "0", while 0 or 2 add every remaining line.
                        if (row["ma_loai"].ToString().Trim() == "90") continue;
                        switch (flag_km)
                        {
                            case 1:
                                if (km_ck != "0") continue;
                                break;
                            case 2: break;
                        }
                        foreach (string column in columns)
                            dr[column] = (decimal)dr[column] + ParseDecimal(row[column], 0);
                        break;
                    case 3://Tong ket cuoi
                        // Flag 3 subtracts ma_loai "90" lines and adds only the other lines with
                        // km_ck "0". Example: lines of 1000 (km_ck 0), 200 (km_ck 1) and a "90"
                        // line of 50 give 950.
                        if (row["ma_loai"].ToString().Trim() == "90")
                        {
                            foreach (string column in columns)
                                dr[column] = (decimal)dr[column] - ParseDecimal(row[column], 0);
                        }
                        else
                        {
                            if (km_ck != "0") continue;
                            foreach (string column in columns)
                                dr[column] = (decimal)dr[column] + ParseDecimal(row[column], 0);
                        }
                        break;
                    case 4://Các loại trừ , câu lệnh trên không xử lý chuẩn
                        // Flag 4 keeps all lines for -1. For 0 it keeps lines with km_ck not "0"
                        // or ma_loai "90", the reverse km_ck choice of SumFunction's km 0. For 1
                        // it keeps lines with km_ck not "0" and ma_loai not "90". Any other value
                        // keeps lines with km_ck "3" or "4".
                        switch (flag_km)
                        {
                            case -1:
                                break;
                            case 0:
                                if (km_ck == "0" && ma_loai != "90") continue;
                                break;
                            case 1:
                                if (km_ck == "0" || ma_loai == "90") continue;
                                break;
                            default:
                                if (km_ck != "3" && km_ck != "4") continue;
                                break;
                        }
                        foreach (string column in columns)
                            dr[column]= (decimal)dr[column] + ParseDecimal(row[column], 0);
                        break;
                }
                #endregion Flag
            }
            return dr;
        }

        public int ParseInt(object obj, int defaultvalue = 0)
        {
            // defaultvalue comes back only for null input. For text that fails to parse, such as
            // "" from DBNull, TryParse writes 0 into newvalue whatever the default is.
            int newvalue = defaultvalue;
            int.TryParse(obj == null ? defaultvalue.ToString() : obj.ToString(), out newvalue);
            return newvalue;
        }

        //----------------------------------------------------------------------------------------------s
        private void ChkSua_tkthue_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box moves focus to txtTk_thue_no, and IsCheckedSua_tkthue follows the
            // box either way.
            if (ChkSua_tkthue.IsChecked == true)
                txtTk_thue_no.IsFocus = true;

            IsCheckedSua_tkthue.Value = ChkSua_tkthue.IsChecked.Value;
        }

        private void ChkSua_thue_Click(object sender, RoutedEventArgs e)
        {
            if (ChkSua_thue.IsChecked == true)
                txtT_thue_nt.Focus();

            IsCheckedSua_Thue.Value = ChkSua_thue.IsChecked.Value;
        }

        private void ChkTinh_ck_Click(object sender, RoutedEventArgs e)
        {
            // This runs only in edit mode and not while IsInEInvoice is set. When M_MUTI_TAX_HDDT
            // is "1", UpdateTienThue runs for every grid record before UpdateTongThue.
            if (!IsEditMode) return;
            if (IsInEInvoice.Value) return;
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                foreach (DataRecord rc in GrdCt.Records)
                    UpdateTienThue(rc);
            }
            UpdateTongThue();
        }


        //Hiển thị tiền tạm tính
        private void txtt_tien_nt2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Recomputing only in edit mode keeps values loaded for viewing unchanged.
            if (IsInEditMode.Value) UpdateMoney_NT();
        }

        private void UpdateMoney_NT()
        {
            DataRowView rowmaingrid1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal thue_suat = ParseDecimal(rowmaingrid1["thue_suat"], 0);
            int tinh_ck = ParseInt(rowmaingrid1["tinh_ck"], 0);
            int sua_thue = ParseInt(rowmaingrid1["sua_thue"], 0);

            // The flag 2 row sums tien_nt2 and tien2 over all non-"90" lines. The flag 3 row sums
            // lines with km_ck "0" minus the "90" lines.
            DataRow dr = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);
            DataRow drTongCT = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 3);

            decimal t_tien_nt;
            t_tien_nt = (decimal)dr["tien_nt2"];

            decimal t_ck_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0);
            rowmaingrid1["t_ck_nt"] = t_ck_nt;
            // Example: lines of 1000 (km_ck 0, ck_nt 30), 200 (km_ck 1) and a "90" line of 50 give
            // a flag 3 sum of 950 and t_tien_sau_ck_nt of 920, while t_tien_nt is 1200.
            // t_ck_kem_km_nt gets the same km 0 ck_nt sum.
            decimal t_tien_sau_ck_nt = (decimal)drTongCT["tien_nt2"] - t_ck_nt;
            rowmaingrid1["t_tien_sau_ck_nt"] = t_tien_sau_ck_nt;
            rowmaingrid1["t_ck_kem_km_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0);

            decimal t_thue_nt = ParseDecimal(rowmaingrid1["t_thue_nt"], 0);

            // t_thue_nt is recomputed only when sua_thue is 0 and M_MUTI_TAX_HDDT is not "1";
            // otherwise the stored value is kept. At thue_suat 10, the example gives 120 from
            // t_tien_nt when tinh_ck is 1, or else 92 from t_tien_sau_ck_nt.
            if (sua_thue == 0)
            {
                if (tinh_ck == 1)
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                        t_thue_nt = SysFunc.Round((t_tien_nt * thue_suat) / 100, StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                        t_thue_nt = SysFunc.Round((t_tien_sau_ck_nt * thue_suat) / 100, StartUpTrans.M_ROUND_NT);
                }
                rowmaingrid1["t_thue_nt"] = t_thue_nt;
                // t_thue copies t_thue_nt only when the header ma_nt equals M_ma_nt0.
                if (rowmaingrid1["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) rowmaingrid1["t_thue"] = t_thue_nt;
            }

            // t_tt_nt is rewritten every time, including when sua_thue is not 0 and t_thue_nt was
            // kept as stored.
            rowmaingrid1["t_tt_nt"] = t_thue_nt + t_tien_sau_ck_nt;
        }
    }
}
