#region ReSharper Directives
// ReSharper disable UseIndexedProperty
// ReSharper disable PossibleInvalidOperationException
#endregion

#region Using Directives

using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using JalroTra;
using JalroTra.ControlLib;

using SmErrorLib;
using LorlaNor;
using SmDefine;

using SmVoucherLib;

#endregion

namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : FormTrans
    {
        #region Private Methods
        /// <summary>
        /// Xóa chứng từ
        /// </summary>
        /// <param name="luu_tbl_xoa">luu vao tbl vc_tbltmp: 0 -> khong ; 1 -> co</param>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            // Nothing happens when the displayed voucher header has an empty or whitespace
            // stt_rec, as on a blank form, and the action task is then left unchanged.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // Only None or View is replaced by Delete. Any other task in progress is passed as is
            // to DeleteVoucher.
            if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
                currActionTask = ActionTask.Delete;

            // Any exception from the delete steps is logged through ErrorLog.CatchMessage and not
            // rethrown. The action task is reset to None afterwards either way.
            try
            {
                // The key is read before any row is removed because it is still needed later,
                // after the header row is gone, to find the matching detail rows.
                string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                StartUpTrans.UpdateTkSd13(1, 0);

                // The key, the text of txtMa_qs, the current action task, IsNd51 and the
                // luu_tbl_xoa flag are passed unchanged to StartUp.DeleteVoucher.
                StartUp.DeleteVoucher(sttRec, this.txtMa_qs.Text, currActionTask, IsNd51, luu_tbl_xoa);

                // Both the header and detail views are filtered on the stt_rec of the first row in
                // table 0, read before RemoveAt runs.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" +
                                                                      StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] +
                                                                      "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" +
                                                                      StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] +
                                                                      "'";
                // The header row is removed by the form's position iRow, not looked up by the
                // sttRec key.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                // Select returns a separate array, so detail rows with the deleted key can be
                // removed from table 1 inside the loop without disturbing the enumeration.
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] foundRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttRec + "'");
                    foreach (DataRow t in foundRows) { StartUpTrans.DsTrans.Tables[1].Rows.Remove(t); }
                }

                // When headers remain, iRow moves back one only if it now points past the end.
                // Deleting the last of 5 rows at iRow 4 leaves 4 rows and iRow becomes 3.
                // Otherwise the following row has slid into the same index.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    //Chổ này thì chưa kiểu tra điều kiện co record nào không, mà cứ phải xóa và số lượng record còn lại lớn hơn 0, rồi mới kiểm tra điều kiện còn record
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
					
					// DataFilter is asked to show the voucher at the adjusted position. When no
					// header is left, this step is skipped.
					StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    
                }

                // LoadGiaPX runs whether or not any voucher remains after the delete.
                LoadGiaPX();
                
                //Cập nhật lại TableStatus cho table Voucher được chỉnh sửa
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                // AcceptChanges sets the remaining rows of both tables back to Unchanged once the
                // delete has been applied.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // This reset also covers the Delete task set above and the path through the catch
            // block.
            currActionTask = ActionTask.None;
        }

   
        #endregion
        
        #region IsVisibility of XamDataGrid

        /// <summary>
        /// The two flags are set before LoadCtGridField runs, and the rate label is refreshed last.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsVisibilityFieldsXamDataGridBySua_Gia();
            LoadCtGridField();
            SetLabelTyGiaHD();
        }

        /// <summary>
        /// Đặt label cho Tỷ giá HD
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            // The base currency M_MA_NT0 is used only when M_RELEASED_FC is "0" and the base is
            // not VND. Otherwise the header's ma_nt is used. For example, M_LAN "V" with ma_nt
            // "USD" gives "Tỷ giá (USD/VND)". Any M_LAN other than "V" gives the English text.
            if (StartUp.M_RELEASED_FC.Equals("0") && !JalroTra.StartupBase.M_MA_NT0.Equals("VND"))
            {
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V")
                    ? string.Format("Tỷ giá ({0}/VND)", JalroTra.StartupBase.M_MA_NT0)
                    : string.Format("Ex. rate ({0}/VND)", JalroTra.StartupBase.M_MA_NT0);
            }
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V")
                    ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim())
                    : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        /// <summary>
        /// Xử ẩn hiện grdCt theo mã ngoại tệ
        /// </summary>
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // The ma_nt argument is not read here. Only base.ChangeLanguage runs.
            base.ChangeLanguage();
        }


        /// <summary>
        /// Xử ẩn hiện sửa tiền
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // Only a trimmed value of exactly "1" sets the flag. "0", blank or any other value
            // clears it.
            IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() == "1";

        }


        /// <summary>
        /// Xử ẩn hiện sửa giá
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Gia()
        {
            // The grid-side flag follows the checkbox, so this must run again whenever ChkSuaGia
            // changes.
            IsCheckedSua_gia.Value = ChkSuaGia.IsChecked.Value;
        }

        #endregion IsVisibility of XamDataGrid
        
        #region XamDataGrid Events

        /// <summary>
        /// Runs only in edit mode. Unlike the receiving-warehouse handler, it does not check
        /// IsDataChanged, so the lookup and the account fill-in repeat each time focus leaves.
        /// </summary>
        private void txtMa_kho_x_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // SearchInit refreshes RowResult from the current text before its columns are read
            // below.
            txtMa_kho_x.SearchInit();

            // When the text is blank or the lookup found no row, the method stops here. Name,
            // address, stock and account cells stay as they were.
            if (txtMa_kho_x.RowResult == null || string.IsNullOrEmpty(txtMa_kho_x.Text.Trim())) return;

            // The name comes from ten_kho when M_LAN is "V" and from ten_kho2 otherwise.
            txtTen_kho.Text = StartUpTrans.M_LAN.Equals("V")
                ? txtMa_kho_x.RowResult["ten_kho"].ToString().Trim()
                : txtMa_kho_x.RowResult["ten_kho2"].ToString().Trim();

            // The address is copied only when the lookup result has a dia_chi column, so lookups
            // without it leave dia_chi_kho_x untouched.
            if (txtMa_kho_x.RowResult != null && txtMa_kho_x.RowResult.Table.Columns.Contains("dia_chi"))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_kho_x"] = txtMa_kho_x.RowResult["dia_chi"];

            // UpdateTonKho runs before the account loop, using the newly chosen warehouse.
            UpdateTonKho();

            #region Cập nhật tk_vt chi tiết hóa đơn theo ma_kho_x
            // Only detail rows whose tk_vt is empty are filled, so accounts already entered are
            // kept. The warehouse's tk_dl wins when it is non-empty. Otherwise the item's own
            // tk_vt is used.
            for (int i = 0; i < GrdCt.Records.Count; i++)
            {
                DataRecord dr = GrdCt.Records[i] as DataRecord;
                if (dr.Cells["ma_vt"].Value == System.DBNull.Value && string.IsNullOrEmpty(dr.Cells["ma_vt"].Value.ToString().Trim()))
                {
                    continue;
                }
                if (dr.Cells["tk_vt"].Value == System.DBNull.Value || string.IsNullOrEmpty(dr.Cells["tk_vt"].Value.ToString().Trim()))
                {
                    // The item's lookup control is reached through the cell presenter's hosted
                    // editor. SearchInit is called only when that control has no RowResult yet.
                    CellValuePresenter cvp = CellValuePresenter.FromCell(dr.Cells["ma_vt"]);
                    AutoCompleteTextBox ma_vt = (cvp.Editor as ControlHostEditor).GetAutoCompleteControl();
                    if (ma_vt != null)
                    {
                        if (ma_vt.RowResult == null)
                            ma_vt.SearchInit();
                        if (ma_vt.RowResult != null)
                        {
                            if (txtMa_kho_x.RowResult["tk_dl"] != System.DBNull.Value && !String.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                dr.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                            else
                                dr.Cells["tk_vt"].Value = ma_vt.RowResult["tk_vt"];
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs only in edit mode and only when the code actually changed. Errors are logged
        /// instead of propagating out of the focus event.
        /// </summary>
        private void txtMa_kho_n_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value) return;

                if (!this.txtMa_kho_n.IsDataChanged) return;

                if (txtMa_kho_n.RowResult == null || string.IsNullOrEmpty(txtMa_kho_n.Text.Trim())) return;

                txtTen_kho_N.Text = StartUpTrans.M_LAN.Equals("V")
                 ? txtMa_kho_n.RowResult["ten_kho"].ToString().Trim()
                 : txtMa_kho_n.RowResult["ten_kho2"].ToString().Trim();

                if (txtMa_kho_n.RowResult != null && txtMa_kho_n.RowResult.Table.Columns.Contains("dia_chi"))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_kho_n"] = txtMa_kho_n.RowResult["dia_chi"];
                #region Cập nhật ma_nx_i chi tiết hóa đơn theo ma_kho_n
                // Unlike tk_vt in the issuing handler, ma_nx_i is overwritten on every row that
                // has an item, even when it already holds a value. The warehouse's tk_dl is used
                // when it is non-empty, otherwise the item's tk_vt.
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    DataRecord dr = GrdCt.Records[i] as DataRecord;
                    if (dr.Cells["ma_vt"].Value == System.DBNull.Value && string.IsNullOrEmpty(dr.Cells["ma_vt"].Value.ToString().Trim()))
                    {
                        continue;
                    }
                    // Rows whose ma_vt is DBNull or blank are skipped before the item lookup
                    // control is touched.
                    if (dr.Cells["ma_vt"].Value == System.DBNull.Value || string.IsNullOrEmpty(dr.Cells["ma_vt"].Value.ToString().Trim()))
                    {
                        continue;
                    }
                    CellValuePresenter cvp = CellValuePresenter.FromCell(dr.Cells["ma_vt"]);
                    AutoCompleteTextBox ma_vt = (cvp.Editor as ControlHostEditor).GetAutoCompleteControl();
                    if (ma_vt != null)
                    {
                        if (ma_vt.RowResult == null)
                            ma_vt.SearchInit();
                        if (ma_vt.RowResult != null)
                        {
                            if (txtMa_kho_n.RowResult["tk_dl"] != System.DBNull.Value && !String.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                dr.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
                            else
                                dr.Cells["ma_nx_i"].Value = ma_vt.RowResult["tk_vt"];
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #region Ty gia

        /// <summary>
        /// Voucher_Ma_nt1 is true whenever the base currency is VND and M_RELEASED_FC is "1". With
        /// a non-VND base and the flag "1", it is true only when ma_nt_ph is "VND". With a base of
        /// USD, "VND" gives true and "EUR" gives false. An empty ma_nt_ph can satisfy only the
        /// first rule.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (JalroTra.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (JalroTra.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else if (!JalroTra.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")
                    && ma_nt_ph.Equals(@"VND"))
                    Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
        }

        /// <summary>
        /// Does nothing until Voucher_Ma_nt0 exists. It reacts only to a changed currency code that
        /// matched a lookup row.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;

            if (this.txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                IsVisibilityFieldsXamDataGrid(txtma_nt.Text.Trim());
                // The header's loai_tg is taken from the chosen currency's lookup row.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtma_nt.RowResult["loai_tg"];
                // Voucher_Ma_nt0 is true when the chosen currency equals the base currency
                // M_MA_NT0.
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == JalroTra.StartupBase.M_MA_NT0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());

                // For the base currency, the rate is forced to 1 in both the textbox and the
                // header row. For any other currency, GetRates is asked for the voucher date's
                // rate, and only the textbox is set.
                if (txtma_nt.Text == JalroTra.StartupBase.M_MA_NT0.Trim())
                {
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }

                else
                {
                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult["ma_nt"].ToString().Trim(),
                                            Convert.ToDateTime(this.txtNgay_ct.Value).Date);
                }

                //Update lại ty gia trên group, nếu dùng ngoại tệ thứ 2
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

                // ty_gia_hd is cleared on every currency change before CalculateTyGia recalculates
                // the grid amounts with the new rate.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = System.DBNull.Value;
                this.CalculateTyGia();

            }
        }

        /// <summary>
        /// The rate label refresh comes before the task check, so it happens even during Delete or
        /// View.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            //Bắt buộc update lại label tỷ giá
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            // The rate label is refreshed even while deleting or viewing, but amounts are
            // recalculated only outside those tasks.
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;

            // A DBNull rate becomes 0, which CalculateTyGia treats as a signal to leave all
            // amounts untouched.
            if (txtTy_gia.Value == System.DBNull.Value)
            {
                txtTy_gia.Value = 0;
            }
            // Amounts are recalculated only when the rate differs from OldValue.
            // Ty_Gia_ValueChange is then inverted, so each real change flips it and anything bound
            // to it sees a change.
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }

        /// <summary>
        /// Tinh lại số tiền hạch toán, hai, số tiền hóa đơn trên grid ct và hóa đơn
        /// </summary>
        private void CalculateTyGia()
        {
            // A zero rate skips the whole pass.
            decimal ty_gia;
            ty_gia = 0;
            ty_gia = txtTy_gia.nValue;

            if (ty_gia != 0)
            {
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    DataRecord dr = GrdCt.Records[i] as DataRecord;
                    DataRowView rowView = dr.DataItem as DataRowView;

                    decimal t_gia_nt;
                    decimal t_gia2_nt;
                    decimal t_tien_nt;
                    decimal t_tien2_nt;
                    decimal sl;
                    t_gia_nt = 0;
                    t_tien_nt = 0;
                    t_gia2_nt = 0;
                    t_tien2_nt = 0;
                    sl = 0;
                    // Each value that is blank or does not parse becomes 0. A product is written
                    // back only when it is positive, so zero or negative inputs leave the stored
                    // value as it was.
                    decimal.TryParse(((GrdCt.Records[i] as DataRecord).Cells["so_luong"].Value).ToString(), out sl);
                    decimal.TryParse(rowView["gia_nt"].ToString(), out t_gia_nt);
                    decimal.TryParse(rowView["tien_nt"].ToString(), out t_tien_nt);
                    decimal.TryParse(rowView["gia_nt2"].ToString(), out t_gia2_nt);
                    decimal.TryParse(rowView["tien_nt2"].ToString(), out t_tien2_nt);
                    // With so_luong 3 and gia_nt 12.5, tien_nt becomes 37.5, rounded to
                    // M_ROUND_NT. The converted amounts below still use the tien_nt read before
                    // this write.
                    if (sl * t_gia_nt > 0)
                        rowView["tien_nt"] = SysFunc.Round((sl * t_gia_nt), StartUpTrans.M_ROUND_NT);
                    // With a rate of 23000 and tien_nt 37.5, tien becomes 862500, rounded to
                    // M_ROUND. Unit prices are rounded to M_ROUND_GIA instead.
                    if (t_tien_nt * ty_gia > 0)
                        rowView["tien"] = SysFunc.Round((t_tien_nt * ty_gia), StartUpTrans.M_ROUND);
                    if (t_gia_nt * ty_gia > 0)
                        rowView["gia"] = SysFunc.Round((t_gia_nt * ty_gia), StartUpTrans.M_ROUND_GIA);
                    if (t_tien2_nt * ty_gia > 0)
                        rowView["tien2"] = SysFunc.Round((t_tien2_nt * ty_gia), StartUpTrans.M_ROUND);
                    if (t_gia2_nt * ty_gia > 0)
                        rowView["gia2"] = SysFunc.Round((t_gia2_nt * ty_gia), StartUpTrans.M_ROUND_GIA);
                }
                // Totals are recalculated once, after every detail row has been converted.
                UpdateTotal();
            }
        }

        /// <summary>
        /// t_tt_nt is the sum of the displayed header's t_tien_nt and t_thue_nt, with blanks
        /// counted as 0. The result is written to Rows[iRow] rather than to the view row.
        /// </summary>
        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;

            decimal t_tien_nt;
            decimal t_thue_nt;
            t_tien_nt = 0;
            t_thue_nt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out t_tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_tien_nt + t_thue_nt;
        }

        /// <summary>
        /// Same as the foreign-currency handler, but it sums t_tien and t_thue into t_tt.
        /// </summary>
        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            decimal t_tien;
            decimal t_thue;
            t_tien = 0;
            t_thue = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out t_tien);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// A tax-rate change recalculates totals through UpdateTotal, except while deleting or
        /// viewing.
        /// </summary>
        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == ActionTask.Delete || currActionTask == ActionTask.View) return;
            UpdateTotal();
        }

        /// <summary>
        /// Sự kiện Check Sửa giá trên ChiTiet Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChkSuaGia_Click(object sender, RoutedEventArgs e)
        {
            // Keeps IsCheckedSua_gia in step with the checkbox on each click.
            IsVisibilityFieldsXamDataGridBySua_Gia();
        }
        #endregion Ty gia
        #endregion XamDataGrid Events
    }
}
