/*
 * Handles keys and focus for the detail grid GrdCt, the header grid GrdHd and several header
 * inputs of the voucher form, and keeps the header totals in step with the detail lines. Table 1
 * of StartUpTrans.DsTrans holds the detail lines and table 0 the header. Detail amounts are summed
 * by SumFunction into header t_ fields, then UpdateTongThue derives tax from them and
 * UpdateTotalHT or UpdateMoney refresh the remaining totals, so these steps must run in that
 * order. The three grid key handlers do nothing unless IsInEditMode is true. Post runs a posting
 * stored procedure, and btnViewPT1_Click opens or unlinks the receipt voucher tied to the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Globalization;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : SmVoucherLib.FormTrans
    {
        #region ---- ROW GRID EVENTS ----

        /// <summary>
        /// Handles F4 (add a line) and F8 (delete the active line) on the detail grid. It does
        /// nothing outside edit mode or when IsEInvoice is set.
        /// </summary>
        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //  Chức năng insert, update, delete dữ liệu trên Grid Chi tiết
            if (!IsInEditMode.Value || IsEInvoice)
                return;

            switch (e.Key)
            {
                // Plain F4 appends a line at the end; Ctrl+F4 hands NewRowCt to InsertRecord with
                // "tk_dt" as its extra argument.
                case Key.F4:
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None: 
                            // No new line is added while any existing line has a blank ten_vt, so
                            // at most one empty line exists at a time.
                            for (int i = 0; i < GrdCt.Records.Count; i++)
                            {
                                if ((GrdCt.Records[i] as DataRecord).Cells["ten_vt"].Value.ToString().Trim() == string.Empty)
                                    return;
                            }
                            NewRowCt();
                            // Focuses the first cell of the appended last record so typing can
                            // start at once.
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (((GrdCt.ActiveRecord) as DataRecord).Cells[0]);
                            break;
                        case ModifierKeys.Control:
                            // Same blank-ten_vt guard as plain F4.
                            for (int i = 0; i < GrdCt.Records.Count; i++)
                            {
                                if ((GrdCt.Records[i] as DataRecord).Cells["ten_vt"].Value.ToString().Trim() == string.Empty)
                                    return;
                            }
                            InsertRecord(() => NewRowCt(), GrdCt, "tk_dt");
                            break;
                    }
                    break;

                case Key.F8:
                    // The prompt defaults to No, so pressing Enter on it keeps the line.
                    if (ExMessageBox.Show(445, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo,
                            MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    DataRecord record = GrdCt.ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        // rIndex is the record to activate after deletion. Deleting the last of
                        // three records (index 2) gives rIndex 1; deleting a middle record keeps
                        // the same index, which then points at the next line.
                        int rIndex = 0;
                        int columnIndex = 0;
                        Cell activeCell = GrdCt.ActiveCell;
                        rIndex = record.Index;
                        if (record.Index == 0)
                        {
                            // When the only line is deleted, a blank line is added first so the
                            // grid is never left empty.
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (record.Index == GrdCt.Records.Count - 1)
                        {
                            rIndex = record.Index - 1;
                        }
                        columnIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        // Header row that receives the recomputed line totals below.
                        DataRow drow = StartUpTrans.DsTrans.Tables[0].Rows[iRow];

                        // Drops any open cell edit instead of committing it to the row that is
                        // about to be removed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (columnIndex >= 0)
                        {
                            // The grid record index is used as the position in
                            // Tables[1].DefaultView, so grid order and view order must match.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(
                                StartUpTrans.DsTrans.Tables[1].DefaultView[record.Index].Row);
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // The clamp covers the case where rIndex has gone past the end after
                            // removal.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord =
                                    GrdCt.Records[rIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : rIndex];

                            #region Tính lại tiền trên Hd

                            // Header goods totals are re-summed from the remaining lines, both the
                            // _nt2 and the plain column.
                            drow["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                            drow["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);

                            // With per-line tax ("1"), each remaining line recomputes its own tax
                            // before the header tax is summed.
                            if (StartUp.M_MUTI_TAX_HDDT == "1")
                            {
                                foreach (DataRecord recordInGrdCt in GrdCt.Records)
                                    UpdateTienThue(recordInGrdCt);
                            }
                            #endregion

                            // Header tax must be refreshed before UpdateTotalHT, which works from
                            // the updated header values.
                            UpdateTongThue();
                            UpdateTotalHT();
                        }
                    }

                    break;
            }

            // Hai lệnh dưới để sửa lỗi nhấn ctrl+TAB lại rơi vào grd 
            if (Keyboard.IsKeyDown(Key.Tab) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
            }
        }

        /// <summary>
        /// Returns the tax on one amount. With tien_hang 1000, ck 100 and thue_suat 10, it gives
        /// 100 when tax is taken before discount and 90 after it. No rounding is applied here.
        /// </summary>
        private decimal TinhThue(decimal tien_hang, decimal ck, decimal thue_suat, bool TinhThueTruocCK)
        {
            decimal thue = 0;
            if (TinhThueTruocCK)
            {
                thue = tien_hang * thue_suat / 100;
            }
            else
            {
                thue = (tien_hang - ck) * thue_suat / 100;
            }
            return thue;
        }

        /// <summary>
        /// Recomputes the header tax totals. In per-line mode they are the sums of the line thue_nt
        /// and thue; otherwise the header thue_suat is applied to the header totals.
        /// </summary>
        private void UpdateTongThue()
        {
            DataRowView drow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Per-line mode also refreshes both money totals through UpdateMoney and
            // UpdateMoney_NT.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                decimal thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt", 0);
                decimal thue = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue", 0);
                drow["t_thue_nt"] = thue_nt;
                drow["t_thue"] = thue;
                UpdateMoney();
                UpdateMoney_NT();
            }
            else
            {
                // Missing or non-numeric header values fall back to 0 through the Parse helpers.
                decimal ThueSuat = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);
                int TinhThueTruocCK = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_ck"], 0);
                int sua_thue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
                decimal t_thue_nt = 0, t_thue = 0;
                // tinh_ck = 1 taxes the pre-discount totals t_tien_nt2/t_tien2; any other value
                // taxes the after-discount totals t_tien_sau_ck_nt/t_tien_sau_ck.
                if (TinhThueTruocCK == 1)
                {
                    decimal t_tien_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"], 0);
                    decimal t_tien = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"], 0);
                    // With t_tien2 2,000,000 and thue_suat 10, t_thue is 200,000 before rounding
                    // to M_ROUND digits. The _nt side uses M_ROUND_NT.
                    t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt*ThueSuat/100, StartUpTrans.M_ROUND_NT);
                    t_thue = LorlaNor.SysFunc.Round(t_tien*ThueSuat/100, StartUpTrans.M_ROUND);
                }
                else
                {
                    decimal t_tien_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"], 0);
                    decimal t_tien = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"], 0);
                    t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt*ThueSuat/100, StartUpTrans.M_ROUND_NT);
                    t_thue = LorlaNor.SysFunc.Round(t_tien*ThueSuat/100, StartUpTrans.M_ROUND);
                }
                // A non-zero sua_thue leaves any hand-entered header tax untouched; the computed
                // values are discarded.
                if (sua_thue == 0)
                {
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = t_thue_nt;
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue;
                }
            }
        }

        /// <summary>
        /// Fills columnname on each detail line from columnname_nt. When the header ma_nt equals
        /// M_ma_nt0 the value is copied unchanged. Otherwise it is multiplied by the header ty_gia
        /// and rounded with M_ROUND_GIA for prices or M_ROUND for amounts.
        /// </summary>
        private void UpdateTotal(string columnname, string columnname_nt, bool isPrice)
        {
            decimal txttyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                decimal valuenew = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i][columnname_nt], 0);

                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i][columnname] = valuenew;
                else
                {
                    decimal val = LorlaNor.SysFunc.Round(valuenew*txttyGia, isPrice ? StartUpTrans.M_ROUND_GIA : StartUpTrans.M_ROUND);
                    // A zero converted value does not overwrite what the line already holds.
                    if (val != 0)
                        StartUpTrans.DsTrans.Tables[1].DefaultView[i][columnname] = val;
                }
            }
        }



        /// <summary>
        /// A null object is parsed as the default's text. The result is whatever Int32.TryParse
        /// leaves in result.
        /// </summary>
        public int ParseInt( object obj,  int defaultvalue = 0)
        {
            int result = defaultvalue;
            Int32.TryParse((obj == null ? defaultvalue.ToString() : obj.ToString()), out result);
            return result;
        }

        /// <summary>
        /// The check-box handlers only mirror the box state into flags that other form logic reads.
        /// </summary>
        private void Chksua_tk_thue_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IsCheckedSua_HT_Thue.Value = true;
        }

        private void Chksua_tk_thue_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            IsCheckedSua_HT_Thue.Value = false;

        }

        private void Chksua_thue_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

            IsCheckedSua_Thue.Value = true;

        }

        private void Chksua_thue_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            IsCheckedSua_Thue.Value = false;
        }

        private void Chksua_tien_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = true;
        }

        /// <summary>
        /// Besides clearing the flag, unticking sua_tien recomputes the line amounts and rates.
        /// </summary>
        private void Chksua_tien_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = false;

            // Recomputation runs only when the event comes from a CheckBox, so a call with another
            // sender type only clears the flag.
            if ((Chksua_tien.IsChecked == false) && sender.GetType().Name.Equals("CheckBox"))
            {
                UpdateTotalChkSua_tien2();
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Rebuilds line amounts from quantity and unit prices, then re-sums the header totals.
        /// Lines with so_luong 0 are left as they are.
        /// </summary>
        private void UpdateTotalChkSua_tien2()
        {
            decimal total1 = 0, total2 = 0, total3 = 0, total4 = 0, iTyGia_nt = 0, tyle_ck = 0, iTyGia = 0;

            DataView dataview = StartUpTrans.DsTrans.Tables[1].DefaultView;

            int nRowCount = dataview.Count;
            if (nRowCount > 0)
            {
                // Header ty_gia is read once and used for every line's ck conversion.
                iTyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
                for (int i = 0; i < nRowCount; ++i)
                {
                    total1 = ParseDecimal(dataview[i]["so_luong"], 0);
                    total2 = ParseDecimal(dataview[i]["gia_nt2"], 0);
                    total3 = ParseDecimal(dataview[i]["gia_nt"], 0);
                    if (total1 != 0)
                    {
                        // Example: so_luong 3 and gia_nt2 12.5 give tien_nt2 37.5. With tl_ck 10,
                        // ck_nt is 3.75, and ck is 3.75 times ty_gia rounded to M_ROUND.
                        if (total2 != 0)
                        {
                            total4 = LorlaNor.SysFunc.Round(total1*total2, StartUpTrans.M_ROUND_NT);
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt2"] = total4;
                            tyle_ck = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tl_ck"], 0);
                            // A zero tl_ck leaves the line's ck_nt and ck unchanged rather than
                            // zeroing them.
                            if (tyle_ck != 0)
                            {
                                iTyGia_nt = LorlaNor.SysFunc.Round(total4*tyle_ck/100, StartUpTrans.M_ROUND_NT);
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ck_nt"] = iTyGia_nt;
                                decimal ck = LorlaNor.SysFunc.Round(iTyGia_nt*iTyGia, StartUpTrans.M_ROUND);
                                if (ck != 0)
                                {
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ck"] = ck;
                                }
                            }
                        }

                        // tien_nt is rebuilt from gia_nt independently of the gia_nt2 branch, and
                        // only when gia_nt is non-zero.
                        if (total3 != 0)
                        {
                            StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = LorlaNor.SysFunc.Round(total1*total3, StartUpTrans.M_ROUND_NT);
                        }
                    }
                }

                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
                // tien2 is summed as it stands; this method does not recompute it.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
            }
        }

        /// <summary>
        /// Resolves UI text through StartUp's language lookup.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        private void Chkthue_ck0_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void Chkthue_ck0_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {

        }


        /// <summary>
        /// After edit mode ends, reloads data through LoadDataDu13 unless the action was btnSave.
        /// It then shows the header currency and sets Voucher_Ma_nt0 true when that currency equals
        /// M_ma_nt0.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, System.Windows.RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                if (! menuItemName.Equals("btnSave"))
                    LoadDataDu13();
                
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        /// <summary>
        /// When the tax-account edit flag is off, an Enter key press is simulated as soon as the
        /// field receives focus.
        /// </summary>
        private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Sủa thiếu 2 TK nếu có giá trị hợp lệ TK_THUE
            if (!IsCheckedSua_HT_Thue.Value)
            {
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }

        }

        private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if ((FormTrans.currActionTask == SmDefine.ActionTask.Edit))
            {
            }
        }

        /// <summary>
        /// Selects the whole due-date text on focus so typing replaces it.
        /// </summary>
        private void txtHan_tt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtHan_tt.SelectAll();
        }

        /// <summary>
        /// With M_BP_BH "0", leaving the field simulates Enter. Otherwise the department name is
        /// cleared: ten_bp when M_LAN is "V" (any case), ten_bp2 for any other language.
        /// </summary>
        private void txtma_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StartUp.M_BP_BH.Equals("0"))
            {
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }

            else
            {
                if (M_LAN.ToUpper().Equals("V"))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                else
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
            }
        }

        private void txtHan_ck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Marks the voucher as posting, runs the posting procedure for stt_rec, then marks it
        /// posted. If the command throws, VoucherAction.Posted is not reached.
        /// </summary>
        internal void Post(int ispostck, string stt_rec)
        {
            VoucherAction.Posting();
            string cmd = "exec [dbo].{0} @stt_rec,@IsHasPT1"; //[ARCTHD7-Post]

            // Post_store needs at least three entries for its third one to name the procedure;
            // otherwise [ARCTHD7-Post] is used.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                cmd = string.Format(cmd, StartUpTrans.Post_store[2]);
            else
                cmd = string.Format(cmd, "[ARCTHD7-Post]");

            SqlCommand  sqlCommand = new SqlCommand(cmd);
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
            // ispostck is passed to the procedure as @IsHasPT1.
            sqlCommand.Parameters.Add("@IsHasPT1", SqlDbType.Int).Value = ispostck;
            Sql.ExcuteNonQuery(sqlCommand);
            VoucherAction.Posted();
        }

        /// <summary>
        /// Bấm vào nút xem thông tin của phiếu thu 
        /// </summary>
        private void btnViewPT1_Click(object sender, RoutedEventArgs e)
        {
            // Opens the receipt voucher linked to the header. If that voucher no longer exists, it
            // offers to clear the link in the database and on the form.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim()))
                return; // Nếu không có chứng từ sẽ không mở form chi tiết chứng từ 

            //  Mở phiếu thu cho xem hoặc sửa
            SqlCommand scTemp;
            // ma_ct_pt "PT1" is looked up in ph41 and opened as PT1; any other code is looked up
            // in ph51 and opened as BC1.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim().Equals("PT1"))
            {
                scTemp = new SqlCommand()
                {
                    CommandText = "Select count(1) from ph41 WHERE stt_Rec = @stt_rec_pt"
                };
                scTemp.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString();
                // Kiểm tra chứng từ phiếu thu có tồn tại hay không? 
                if ((int)Sql.ExcuteScalar(scTemp) == 0)
                {
                    if (ExMessageBox.Show(693, "Phiếu thu không tồn tại, có xóa thông tin phiếu thu trên hóa đơn không?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        // Both parameters carry the header's stt_rec. ph21 loses its receipt
                        // fields and cttt20 has tat_toan reset to 0 for the same voucher.
                        scTemp = new SqlCommand()
                        {
                            CommandText = "UPDATE ph21 Set stt_rec_pt = '', so_ct_pt = '', ma_ct_pt = '' WHERE stt_rec = @stt_rec_pt; "
                        };
                        scTemp.CommandText += "UPDATE cttt20 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        scTemp.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        scTemp.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        Sql.ExcuteNonQuery(scTemp);
                        // The in-memory header is cleared the same way so the form matches the
                        // database without a reload.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = "";
                    }
                }
                else LorlaNor.SysFunc.EditVoucherFromBrowse("PT1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString(), StartupBase.SysObj.M_ProcessName);

            }

            else
            {
                // Same check-and-clear sequence as the PT1 branch, against ph51.
                scTemp = new SqlCommand()
                {
                    CommandText = "Select count(1) from ph51 WHERE stt_Rec = @stt_rec_pt"
                };
                scTemp.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString();
                // Kiểm tra chứng từ phiếu thu có tồn tại hay không? 
                if ((int)Sql.ExcuteScalar(scTemp) == 0)
                {
                    if (ExMessageBox.Show(693, "Phiếu thu không tồn tại, có xóa thông tin phiếu thu trên hóa đơn không?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        scTemp = new SqlCommand()
                        {
                            CommandText = "UPDATE ph21 Set stt_rec_pt = '', so_ct_pt = '', ma_ct_pt = '' WHERE stt_rec = @stt_rec_pt; "
                        };
                        scTemp.CommandText += "UPDATE cttt20 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                        scTemp.Parameters.Add(new SqlParameter("@stt_rec_pt", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        scTemp.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        Sql.ExcuteNonQuery(scTemp);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = "";
                    }
                }
                else LorlaNor.SysFunc.EditVoucherFromBrowse("BC1", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString(), StartupBase.SysObj.M_ProcessName);

            }
        }

        /// <summary>
        /// Unless IsSequenceSave is set, every key press switches the input language to en-US, and
        /// Alt+Enter inserts a line break at the caret.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //  Đang sửa mới chạy xuống dòng
            if (!IsSequenceSave)
            {
                InputLanguageManager.Current.CurrentInputLanguage = new CultureInfo("en-US");
                // While Alt is held WPF reports e.Key as Key.System, so the keys are read from
                // Keyboard.IsKeyDown instead.
                if ((Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))))
                {
                    TextBox textbox = sender as TextBox;
                    textbox.SelectedText = Environment.NewLine;
                    // Moves the caret past the inserted break. Setting e.Handled keeps the key
                    // from reaching the text box's own handling.
                    textbox.SelectionStart = textbox.SelectionStart + Environment.NewLine.Length;
                    textbox.SelectionLength = 0;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Each time it gets focus, the invoice date is overwritten with the voucher date when one
        /// is set.
        /// </summary>
        private void txtNgay_lhd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value != DBNull.Value)
                txtNgay_lhd.Value = txtNgay_ct.Value; // ngay_ct;
 
        }

        /// <summary>
        /// In edit mode, an empty sd_hddt_yn is stored as "0" when the field loses focus.
        /// </summary>
        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            if (string.IsNullOrEmpty(txtsd_hddt_yn.Text)) txtsd_hddt_yn.Text ="0";
        }

        /// <summary>
        /// Ctrl+Up and Ctrl+Down move the active detail line up or down, handled at the preview
        /// stage. Other keys pass through.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //  Chức năng insert, update, delete dữ liệu trên Grid Chi tiết
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp(GrdCt.ActiveRecord as DataRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown(GrdCt.ActiveRecord as DataRecord);
                    break;
            }
        }

        /// <summary>
        /// F5 on the header grid calls Button_Click with null sender and arguments, so that handler
        /// must accept nulls. Like GrdCt_KeyUp, it does nothing when IsEInvoice is set.
        /// </summary>
        private void GrdHd_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //  Chức năng insert, update, delete dữ liệu trên Grid Chi tiết
            if (!IsInEditMode.Value || IsEInvoice)
                return;

            switch (e.Key)
            {
                case Key.F5:
                    Button_Click(null,null );
                   break;
            }
            // Hai lệnh dưới để sửa lỗi nhấn ctrl+TAB lại rơi vào grd 
            if (Keyboard.IsKeyDown(Key.Tab) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
            }
        }

        #endregion
    }
}
