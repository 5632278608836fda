using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmErrorLib;
using SmVoucherLib;

namespace Poctpn3
{
    /// <summary>
    /// The members of the voucher window that its other pieces call and no part holds: the totals
    /// (Sum_ALL), the currency and rate handling, the VAT grid's new-row and edit handlers and the
    /// header fields' focus handlers InitializeComponent wires. Written in the pattern of the
    /// family's voucher windows (303_Insoctpng on the v3 libraries, 050_POCTPNB), with this
    /// window's fields.
    /// </summary>
    public partial class FrmPoctpn3
    {
        /// <summary>
        /// Set while the VAT invoice lines are kept apart from the header's tax fields; BindingText
        /// then writes neither source. No control of this window sets it.
        /// </summary>
        public static CodeValueBindingObject IsCheckedNhieu_hdThue = new CodeValueBindingObject();

        #region Totals
        /// <summary>
        /// Header totals of the voucher shown: goods (t_tien_nt0/t_tien0) and quantity from the
        /// detail lines, cost (t_cp_nt/t_cp) from the cost boxes, VAT from the VAT lines (or as
        /// entered when ChkSuaTienThue is checked), and t_tt = goods + cost + VAT, as CanBangTien
        /// computes it.
        /// </summary>
        internal void Sum_ALL()
        {
            decimal so_luong = 0, tien0 = 0, tien_nt0 = 0, cp = 0, cp_nt = 0, thue = 0, thue_nt = 0;
            // Committing first removes rows marked Deleted, so the sums never read one.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = r["stt_rec"].ToString().Trim();

            cp = SysFunc.Round(ParseDecimal(txttong_cp.nValue), StartUpTrans.M_ROUND);
            cp_nt = SysFunc.Round(ParseDecimal(txttong_cp_nt.nValue), StartUpTrans.M_ROUND_NT);

            var lines = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b["stt_rec"].ToString().Trim() == stt_rec).ToArray();
            so_luong = lines.Sum(d => ParseDecimal(d["so_luong"]));
            tien0 = SysFunc.Round(lines.Sum(d => ParseDecimal(d["tien0"])), StartUpTrans.M_ROUND);
            tien_nt0 = SysFunc.Round(lines.Sum(d => ParseDecimal(d["tien_nt0"])), StartUpTrans.M_ROUND_NT);

            if (ChkSuaTienThue.IsChecked == true)
            {
                // VAT edited by hand: the header keeps what was entered.
                thue = SysFunc.Round(ParseDecimal(r["t_thue"]), StartUpTrans.M_ROUND);
                thue_nt = SysFunc.Round(ParseDecimal(r["t_thue_nt"]), StartUpTrans.M_ROUND_NT);
            }
            else
            {
                var vat = StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b["stt_rec"].ToString().Trim() == stt_rec).ToArray();
                thue = SysFunc.Round(vat.Sum(d => ParseDecimal(d["t_thue"])), StartUpTrans.M_ROUND);
                thue_nt = SysFunc.Round(vat.Sum(d => ParseDecimal(d["t_thue_nt"])), StartUpTrans.M_ROUND_NT);
            }

            // In the base currency the local totals are the foreign ones.
            if (cbMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0))
            {
                tien0 = tien_nt0;
                cp = cp_nt;
                thue = thue_nt;
            }
            r["t_so_luong"] = so_luong;
            r["t_tien0"] = tien0;
            r["t_tien_nt0"] = tien_nt0;
            r["t_cp"] = cp;
            r["t_cp_nt"] = cp_nt;
            r["t_thue"] = thue;
            r["t_thue_nt"] = thue_nt;
            r["t_tt"] = tien0 + cp + thue;
            r["t_tt_nt"] = tien_nt0 + cp_nt + thue_nt;
        }
        #endregion

        #region Currency and rate
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            Voucher_Ma_nt0.Text = ma_nt;
            // The flag is true only for the base currency.
            Voucher_Ma_nt0.Value = ma_nt == StartUpTrans.M_ma_nt0;
            // The rate is read-only in the base currency, and editable in a foreign one only while
            // editing.
            txtTy_gia.IsReadOnly = ma_nt == StartUpTrans.M_ma_nt0 || !IsInEditMode.Value;
            IsVisibilityFieldsXamDataGridBySua_Tien();
            base.ChangeLanguage();
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = ChkSuaTien.IsChecked == true;
        }

        /// <summary>
        /// Recalculates every local amount from the foreign one at the voucher's rate: the goods
        /// lines (gia0, tien0 unless amounts are edited by hand), the cost total (then allocated
        /// again when an allocation type is set), the VAT lines, and the totals.
        /// </summary>
        public void TyGiaValueChange()
        {
            // The base currency always has a rate of 1; an empty rate becomes 0 and stops the
            // recalculation.
            if (cbMa_nt.Text.Trim() == StartUpTrans.M_ma_nt0) txtTy_gia.Value = 1;
            if (string.IsNullOrEmpty(txtTy_gia.Text.ToString())) txtTy_gia.Value = 0;
            try
            {
                if (currActionTask == SmDefine.ActionTask.Print) return;
                if (!IsInEditMode.Value) return;
                decimal f = txtTy_gia.nValue;
                if (f == 0) return;

                foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    if (row["tien_nt0"] == DBNull.Value) continue;
                    decimal gia_nt0 = ParseDecimal(row["gia_nt0"]);
                    decimal tien_nt0 = ParseDecimal(row["tien_nt0"]);
                    if (f * gia_nt0 != 0) row["gia0"] = SysFunc.Round(f * gia_nt0, StartUpTrans.M_ROUND_GIA);
                    if (ChkSuaTien.IsChecked != true && f * tien_nt0 != 0) row["tien0"] = SysFunc.Round(f * tien_nt0, StartUpTrans.M_ROUND);
                }

                if (GrdCp.Records.Count > 0)
                {
                    txttong_cp.nValue = SysFunc.Round(txttong_cp_nt.nValue * f, StartUpTrans.M_ROUND);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = txttong_cp.nValue;
                    if (!string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                        PhanBo();
                }

                foreach (DataRowView row in StartUpTrans.DsTrans.Tables[2].DefaultView)
                {
                    if (row["t_tien_nt"] != DBNull.Value)
                        row["t_tien"] = SysFunc.Round(f * ParseDecimal(row["t_tien_nt"]), StartUpTrans.M_ROUND);
                    if (row["t_thue_nt"] != DBNull.Value)
                        row["t_thue"] = SysFunc.Round(f * ParseDecimal(row["t_thue_nt"]), StartUpTrans.M_ROUND);
                    row["t_tt"] = SysFunc.Round(ParseDecimal(row["t_tien"]) + ParseDecimal(row["t_thue"]), StartUpTrans.M_ROUND);
                }
                Sum_ALL();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (!cbMa_nt.IsDataChanged) return;
            IsVisibilityFieldsXamDataGrid(cbMa_nt.Text.Trim());
            if (cbMa_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (cbMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = StartUp.GetRates(cbMa_nt.Text.Trim(), txtNgay_ct.dValue.Date);
            }
            TyGiaValueChange();
        }

        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // In the base currency the rate is fixed at 1, so focus moves on.
            if (Voucher_Ma_nt0 != null && Voucher_Ma_nt0.Value)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currActionTask == SmDefine.ActionTask.View || currActionTask == SmDefine.ActionTask.None) return;
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
                TyGiaValueChange();
        }
        #endregion

        #region Header fields
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (txtMa_kh.RowResult == null) return;
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            ph["ten_kh"] = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ph["ten_kh2"] = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
            ph["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
            if (txtMa_kh.IsDataChanged)
            {
                // When M_ong_ba is "0" the contact is always replaced, otherwise only when blank.
                if (StartUpTrans.M_ong_ba == "0" || string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                // An address on the customer replaces the voucher's; without one the field is
                // cleared for entry.
                if (!string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                    ph["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                else
                    txtDia_chi.Clear();
            }
            // A typed account is kept; the customer's is used only when the field is empty.
            if (string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
                ph["ma_nx"] = txtMa_kh.RowResult["tk"].ToString().Trim();
            loaddataDu13();
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // An address taken from the customer list is skipped: focus moves on.
            if (txtMa_kh.RowResult != null && !string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_nx.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_tk"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_tk2"].ToString();
            }
            loaddataDu13();
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty posting date becomes today.
            if (txtNgay_ct.Value == null || txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now.Date;
            if (!txtNgay_ct.IsFocusWithin)
            {
                if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Copy || currActionTask == SmDefine.ActionTask.Edit)
                    if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            }
        }

        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            else if (string.IsNullOrEmpty(txtngay_lct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
        }

        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtngay_lct.IsFocusWithin)
            {
                if (currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Copy)
                    if (!txtNgay_ct.dValue.Date.Equals(txtngay_lct.dValue.Date))
                        ExMessageBox.Show(745, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (string.IsNullOrEmpty(ph["ma_qs"].ToString().Trim())) return;
            // A number is drawn only while so_ct is empty; so_cttmp remembers it, as V_Moi does.
            if (string.IsNullOrEmpty(ph["so_ct"].ToString().Trim()))
            {
                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                ph["so_cttmp"] = txtSo_ct.Text;
            }
            // A number already used in the series is replaced by a fresh one.
            if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, ph["stt_rec"].ToString()))
            {
                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                ph["so_cttmp"] = txtSo_ct.Text;
            }
        }

        private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
        {
            // The length limit follows the so_ct column of the voucher's header view.
            DataTable tbl = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.tableList.Split(';')[0]);
            txtSo_ct.MaxLength = ListFunc.GetLengthColumn(tbl, "so_ct");
        }
        #endregion

        #region VAT lines
        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return NewRowCtGt();
        }

        /// <summary>
        /// A changed tax code re-reads the rate and recomputes the line (Update_thue_rc); a changed
        /// amount converts it at the voucher's rate; a changed rate or tax amount recomputes the
        /// line's VAT and total. The voucher totals follow.
        /// </summary>
        private void GrdCtgt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value) return;
                DataRecord rec = e.Cell.Record;
                DataRowView row = rec.DataItem as DataRowView;
                if (row == null || row.Row.RowState == DataRowState.Deleted) return;
                bool baseCurrency = cbMa_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                decimal ty_gia = txtTy_gia.nValue;
                switch (e.Cell.Field.Name)
                {
                    case "ma_thue":
                        if (e.Cell.IsDataChanged) Update_thue_rc(rec);
                        return;
                    case "t_tien_nt":
                        if (baseCurrency) rec.Cells["t_tien"].Value = rec.Cells["t_tien_nt"].Value;
                        else if (ty_gia != 0) rec.Cells["t_tien"].Value = SysFunc.Round(ParseDecimal(rec.Cells["t_tien_nt"].Value) * ty_gia, StartUpTrans.M_ROUND);
                        UpdateThueLine(rec, baseCurrency, true);
                        break;
                    case "t_tien":
                    case "thue_suat":
                        UpdateThueLine(rec, baseCurrency, true);
                        break;
                    case "t_thue_nt":
                        if (baseCurrency) rec.Cells["t_thue"].Value = rec.Cells["t_thue_nt"].Value;
                        else if (ty_gia != 0) rec.Cells["t_thue"].Value = SysFunc.Round(ParseDecimal(rec.Cells["t_thue_nt"].Value) * ty_gia, StartUpTrans.M_ROUND);
                        UpdateThueLine(rec, baseCurrency, false);
                        break;
                    case "t_thue":
                        UpdateThueLine(rec, baseCurrency, false);
                        break;
                    default:
                        return;
                }
                Sum_ALL();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The line's VAT from its amount and rate (unless tax is edited by hand, or withTax is
        /// false), and its total t_tt = amount + VAT, with the same rounding as Update_thue_rc.
        /// </summary>
        private void UpdateThueLine(DataRecord rec, bool baseCurrency, bool withTax)
        {
            decimal t_tien_nt = ParseDecimal(rec.Cells["t_tien_nt"].Value);
            decimal t_tien = baseCurrency ? t_tien_nt : ParseDecimal(rec.Cells["t_tien"].Value);
            decimal thue_suat = ParseDecimal(rec.Cells["thue_suat"].Value);
            if (withTax && ChkSuaTienThue.IsChecked != true)
            {
                rec.Cells["t_thue_nt"].Value = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                rec.Cells["t_thue"].Value = baseCurrency ? rec.Cells["t_thue_nt"].Value : SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND);
            }
            rec.Cells["t_tt_nt"].Value = SysFunc.Round(t_tien_nt + ParseDecimal(rec.Cells["t_thue_nt"].Value), StartUpTrans.M_ROUND_NT);
            rec.Cells["t_tt"].Value = baseCurrency ? rec.Cells["t_tt_nt"].Value : SysFunc.Round(t_tien + ParseDecimal(rec.Cells["t_thue"].Value), StartUpTrans.M_ROUND);
        }
        #endregion
    }
}
