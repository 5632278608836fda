/*
 * Handles edits to a voucher form's header fields and pushes their effects into the detail grid
 * GrdCt and the header row of StartUpTrans.DsTrans. The two warehouse lookups fill the warehouse
 * name in the current language. They also reset an account column on each line, preferring the
 * warehouse's tk_dl and otherwise the item's tk_vt read through GetTkvt. Currency and rate changes
 * flow through CalculateTyGia, which recomputes line amounts and then calls UpdateTotal. Most
 * handlers return early while saving or resetting defaults, so values written by code do not
 * trigger recalculation.
 */
#region Using


#region Using

using System;
using System.Data;
using System.Data.SqlClient;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

using System.Linq;

using LorlaNor;
using LordeVik;

using SmErrorLib;
using JalroTra;

using SmVoucherLib;
using SmReport;
using InvtLib;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;

#endregion

#endregion
namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXE : FormTrans
    {
        #region GetTkvt
        //lay tk_vt
        public string GetTkvt(string ma_vt)
        {
            // Returns the trimmed tk_vt of the first dmvt row whose ma_vt matches, or an empty
            // string when no row matches.
            string tk_vt = "";
            string aa = "select tk_vt from dmvt where ma_vt=@ma_vt";
            SqlCommand cmd = new SqlCommand(aa);
            // A null item code is sent as an empty string, so the parameter always carries a
            // value.
            cmd.Parameters.AddWithValue("@ma_vt", ma_vt ?? "");
            DataTable rsTemp = new DataTable();
            rsTemp = Sql.ExcuteReader(cmd).Tables[0];

            if (rsTemp.Rows.Count > 0)
            {
                tk_vt = rsTemp.Rows[0]["tk_vt"].ToString().Trim();

            }
            return tk_vt;
        }
        #endregion

        #region Event control KIEM TRA DEL TEN_KHO KHI TEXT NULL
        private void txtMa_kho_x_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only in edit mode and only when the lookup text actually changed, so tabbing
            // through the field does not overwrite line accounts.
            if (IsInEditMode.Value && txtMa_kho_x.IsDataChanged)
            {
                // An unmatched or cleared lookup leaves both the name and the grid untouched.
                if (txtMa_kho_x.RowResult == null || String.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                    return;
                // M_LAN "V" selects ten_kho; any other language selects ten_kho2.
                txtTen_kho.Text = StartUpTrans.M_LAN.Equals("V") ? txtMa_kho_x.RowResult["ten_kho"].ToString().Trim() : txtMa_kho_x.RowResult["ten_kho2"].ToString().Trim();

                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    DataRecord dataRecord = GrdCt.Records[i] as DataRecord;
                    DataRowView dataRowView = dataRecord.DataItem as DataRowView;

                    if (dataRowView["ma_vt"] != DBNull.Value || !String.IsNullOrEmpty(dataRowView["ma_vt"].ToString().Trim()) )
                    {
                        // A non-empty tk_dl on the warehouse is written to every qualifying line.
                        // Otherwise each line gets its own item account from GetTkvt, which runs
                        // one query per line.
                        if (txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty (txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                        {
                            dataRecord.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                        }
                        else
                        {
                            dataRecord.Cells["tk_vt"].Value = GetTkvt(dataRowView["ma_vt"].ToString().Trim()); ;
                        }
                    }
                   
                }
            }
           
        }
        private void txtMa_kho_n_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same flow as the other warehouse handler, but it writes ma_nx_i. Any exception is
            // swallowed, so a failure part-way leaves the remaining lines unchanged without
            // notice.
            try
            {
                if (IsInEditMode.Value && txtMa_kho_n.IsDataChanged)
                {
                    if (txtMa_kho_n.RowResult == null || String.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                        return;
                    txtTen_kho_N.Text = StartUpTrans.M_LAN.Equals("V") ? txtMa_kho_n.RowResult["ten_kho"].ToString().Trim() : txtMa_kho_n.RowResult["ten_kho2"].ToString().Trim();

                    for (int i = 0; i < GrdCt.Records.Count; i++)
                    {
                        DataRecord dataRecord = GrdCt.Records[i] as DataRecord;
                        DataRowView dataRowView = dataRecord.DataItem as DataRowView;

                        if (dataRowView["ma_vt"] != DBNull.Value || !String.IsNullOrEmpty(dataRowView["ma_vt"].ToString().Trim()))
                        {
                            if (txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                            {
                                dataRecord.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
                            }
                            else
                            {
                                dataRecord.Cells["ma_nx_i"].Value = GetTkvt(dataRowView["ma_vt"].ToString().Trim());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Without the Voucher_Ma_nt0 flag object, a currency change is ignored entirely.
            if (Voucher_Ma_nt0 == null) return;
            if (this.txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                // loai_tg from the chosen currency is copied into the header row before the rate
                // is recalculated.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = this.txtma_nt.RowResult["loai_tg"];
                // The flag is true only when the chosen currency equals the base currency
                // M_ma_nt0.
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());
                IsVisibilityFieldsXamDataGrid(txtma_nt.Text.Trim());
                // The base currency always gets rate 1. Any other currency's rate is fetched for
                // the voucher date with its time part dropped.
                if (txtma_nt.Text == StartUpTrans.M_ma_nt0.Trim())
                {
                    txtTy_gia.Value = 1;
                }
                else
                {
                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult["ma_nt"].ToString().Trim(),Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()); 
                // ty_gia_hd is cleared after binding_ma_nt1, and the lines are then recomputed
                // with the new rate.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"]=DBNull.Value;
                CalculateTyGia();
            }
        }
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped during save or reset, so rate values written by code do not recompute the
            // lines.
            if ((currActionTask == ActionTask.Save || currActionTask == ActionTask.ResetDefault)) return;
            if (txtTy_gia.Value == DBNull.Value)
            {
                // An empty rate becomes 0, and CalculateTyGia then does nothing because it skips a
                // zero rate.
                txtTy_gia.Value =0;
            }
            // Recalculation happens only when the rate differs from OldValue. Ty_Gia_ValueChange
            // is flipped rather than set, so each change is a visible transition. setTy_gia_hd
            // runs either way.
            if (this.txtTy_gia.OldValue != this.txtTy_gia.nValue)
            {
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        private void CalculateTyGia()
        {
            // With a zero rate nothing is recomputed, not even totals. Unparsable so_luong or
            // gia_nt count as 0. Example: quantity 3, gia_nt 2.5 and rate 24000 give tien_nt 7.5,
            // tien 180000 and gia 60000, each rounded with M_ROUND_NT, M_ROUND and M_ROUND_GIA.
            decimal ty_gia = 0;
            ty_gia = this.txtTy_gia.nValue;
            if (ty_gia != 0)
            {
                for (int i = 0; i < GrdCt.Records.Count; i++)
                {
                    decimal Gia_nt = 0;
                    decimal Tien = 0;
                    decimal So_luong = 0;

                    Decimal.TryParse(((DataRecord)GrdCt.Records[i]).Cells["so_luong"].Value.ToString(), out So_luong);
                    Decimal.TryParse(((DataRecord)GrdCt.Records[i]).Cells["gia_nt"].Value.ToString(), out  Gia_nt);
                    // Cells are overwritten only when the product is positive. A zero or negative
                    // line keeps its typed tien_nt, and Tien stays 0, so its tien is kept too.
                    if (So_luong * Gia_nt > 0) ((DataRecord)GrdCt.Records[i]).Cells["tien_nt"].Value = Tien = SysFunc.Round(So_luong * Gia_nt, StartUpTrans.M_ROUND_NT);
                    if (Tien * ty_gia > 0)
                        ((DataRecord)GrdCt.Records[i]).Cells["tien"].Value = SysFunc.Round(Tien * ty_gia, StartUpTrans.M_ROUND);
                    // gia depends only on the foreign price and the rate, so it updates even when
                    // the quantity is zero.
                    if (Gia_nt * ty_gia > 0)
                        ((DataRecord)GrdCt.Records[i]).Cells["gia"].Value = SysFunc.Round(Gia_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
                }

                UpdateTotal();
            }
        }

        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((currActionTask == ActionTask.Save || currActionTask == ActionTask.ResetDefault)) return;
            decimal t_tien_nt = 0;
            decimal t_thue_nt = 0;
            // Blank header totals count as 0. The sum is read from the first view row but written
            // to row iRow.
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out t_tien_nt);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_tien_nt + t_thue_nt;
        }

        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((currActionTask == ActionTask.Save || currActionTask == ActionTask.ResetDefault)) return;
            decimal t_tien = 0;
            decimal t_thue = 0;
            // Same sum as the foreign-currency handler, in base-currency columns t_tien, t_thue
            // and t_tt.
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out t_tien);
            Decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_tien + t_thue;
        }

        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((currActionTask == ActionTask.Save || currActionTask == ActionTask.ResetDefault)) return;
            // A tax rate change only refreshes the totals.
            UpdateTotal();
        }
        private void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            // Unchecking recomputes amounts from prices only when the sender's type name is
            // exactly CheckBox. Other callers only refresh column visibility.
            if (Chksua_tien.IsChecked == false)
            {
                if (sender.GetType().Name.Equals("CheckBox"))
                {
                    CalculateTyGia();
                }
            }
        }
        private void ChkSuaGia_Click(object sender, RoutedEventArgs e)
        {
            // Toggling price editing changes only which grid columns are visible; no amounts are
            // recomputed.
            IsVisibilityFieldsXamDataGridBySua_Gia();
        }
        #endregion
    }
}
