/*
 * Switches the voucher form's detail grid (GrdCt) and totals grid (GrdTT) between a base-currency
 * and a foreign-currency column layout, then applies the discount, promotion and per-line tax
 * settings read from StartUp flags. A column is shown by making it Visible and setting its
 * CellMaxWidth from the field's declared Width, and hidden by making it Hidden with a CellMaxWidth
 * of 0. After the layout is set, IsVisibilityFieldsXamDataGrid syncs the base-currency indicator
 * through UpdateMa_nt0, records the current tax inputs and rebinds the form to the currency in the
 * first transaction row. It then refreshes the language text, including six free-field captions
 * that ChangeLanguageFreeField loads from dmctct and applies later on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SmVoucherLib;
using Infragistics.Windows.Editors;
using JalroTra;
using static JalroTra.Sys;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Threading;
using Infragistics;
using Infragistics.Windows.Controls;
using Infragistics.Controls.Menus;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter;
using System.Transactions;
using Infragistics.Collections;
using Infragistics.Windows.DataPresenter.Events;
namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        #region IsVisibilityFieldsXamDataGrid
        /// <summary>
        /// Later steps can undo earlier ones, so their order matters: the currency branch runs
        /// first and the StartUp flags then override it. For example, with a foreign currency and
        /// M_AR_CK of 0, ck is first made Visible and then hidden again. All grid lookups go
        /// through FieldLayouts[0] and field keys, so every named field must exist in both grids'
        /// first layout.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            // Compared with StartUpTrans.M_ma_nt0, so a match means the voucher is in the base
            // currency and the columns in this block are hidden.
            if (ma_nt == StartUpTrans.M_ma_nt0)
            {
                GrdCt.FieldLayouts[0].Fields["tien"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                // A Hidden field still keeps its place in the layout in WPF, so a width cap of 0
                // goes with each Hidden setting to shrink the column.
                GrdCt.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_tien2"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_tien2"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_ck"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_tien_sau_ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_tien_sau_ck"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Settings.CellMaxWidth = 0;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Visibility = System.Windows.Visibility.Hidden;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Settings.CellMaxWidth = 0;
                // The exchange rate cannot be edited in the base currency, whatever the edit mode.
                txtTy_gia.IsReadOnly = true;
            }
            else
            {
                // Restores each column's maximum width from its declared Width. The double .Value
                // unwraps the optional width and then its numeric value, so the field must have a
                // width set.
                GrdCt.FieldLayouts[0].Fields["tien"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tien2"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tien2"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tien2"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_thue"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tt"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tien_km"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["tien_tc"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tt_km"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_thue_km"].Width.Value.Value;
                // sua_tk_vt stays hidden in both currency branches.
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                // thue is only turned on here. In the base-currency branch it is left as it was,
                // and the M_MUTI_TAX_HDDT block below sets its final state.
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                // In a foreign currency the rate is editable only while the form is in edit mode,
                // so calling this again after the mode changes updates the lock.
                if (IsInEditMode.Value)
                {
                    txtTy_gia.IsReadOnly = false;
                }
                else
                {
                    txtTy_gia.IsReadOnly = true;
                }
            }
            // A value of 0 turns off line discounts: the tax-before-discount checkbox is disabled
            // and the four discount columns are hidden for any currency.
            if (StartUp.M_AR_CK == 0)
            {
                ChkTinhThueTruocCK.IsEnabled = false;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Settings.CellMaxWidth = 0;
            }
            else
            {
                // The checkbox is enabled only when the voucher is not an e-invoice and the form
                // is in edit mode. Every other case disables it.
                if (!IsEInvoice)
                {
                    if (IsInEditMode.Value)
                    {
                        ChkTinhThueTruocCK.IsEnabled = true;
                    }
                    else
                    {
                        ChkTinhThueTruocCK.IsEnabled = false;
                    }
                }
                else
                {
                    ChkTinhThueTruocCK.IsEnabled = false;
                }

                // ck, t_ck and t_tien_sau_ck were already hidden for the base currency, so they
                // are shown again only for a foreign currency.
                if (ma_nt != StartUpTrans.M_ma_nt0)
                {
                    GrdCt.FieldLayouts[0].Fields["ck"].Visibility = System.Windows.Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck"].Width.Value.Value;
                    GrdTT.FieldLayouts[0].Fields["t_ck"].Visibility = System.Windows.Visibility.Visible;
                    GrdTT.FieldLayouts[0].Fields["t_ck"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_ck"].Width.Value.Value;
                    GrdTT.FieldLayouts[0].Fields["t_tien_sau_ck"].Visibility = System.Windows.Visibility.Visible;
                    GrdTT.FieldLayouts[0].Fields["t_tien_sau_ck"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tien_sau_ck"].Width.Value.Value;
                }

                // tl_ck, ck_nt and tk_ck are shown for both currencies when discounts are on. Only
                // ck and its totals depend on the currency check above.
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Visibility = System.Windows.Visibility.Visible;

                GrdCt.FieldLayouts[0].Fields["tl_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tl_ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck_nt"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tk_ck"].Width.Value.Value;

            }
            // A value of 0 hides both promotion columns. Any other value shows them at their
            // declared widths.
            if (StartUp.M_KM_CK == 0)
            {
                GrdCt.FieldLayouts[0].Fields["km_ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["km_ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["km_ck"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["km_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["km_ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tk_km_i"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tk_km_i"].Width.Value.Value;
            }
            // With multi-tax set to "1", per-line tax columns stay in the layout and only thue
            // follows the currency. The base-currency branch hides it, and a foreign currency
            // shows it.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == StartUpTrans.M_ma_nt0)
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                }
            }
            else
            {
                // Collapsed, unlike Hidden, takes no layout space, so these five tax columns need
                // no CellMaxWidth change.
                GrdCt.FieldLayouts[0].Fields["ma_thue_i"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_suati"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_nt"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tk_thue_i"].Visibility = System.Windows.Visibility.Collapsed;
            }
            // UpdateMa_nt0 reads the currency from the data row, not from the ma_nt argument.
            UpdateMa_nt0();
            // Records the tax code and rate as they are now, so Old_ma_thue and Old_thue_suat hold
            // the values shown after the layout change.
            Old_ma_thue = txtMa_thue.Text.ToString();
            Old_thue_suat = txtThue_suat.Text.ToString();
            // IsChecked is a nullable bool, and .Value needs it to be non-null, so the checkbox
            // must not be in the indeterminate state here.
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            // Uses the trimmed ma_nt of the first row in the first table's default view, so that
            // view must contain at least one row.
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            #region Language
            // The language text is refreshed after the layout, and the free-field captions are
            // loaded last.
            ChangeLanguage();
            this.UpdateTabHeaderIndex(TabInfo);
            ChangeLanguageFreeField();
            #endregion
        }
        #endregion
        #region ChangeLanguageFreeField
        /// <summary>
        /// Loads six caption rows synchronously, then sets the labels in a callback queued on the
        /// dispatcher. The labels change only after the current UI work is done, not when the
        /// method returns.
        /// </summary>
        public void ChangeLanguageFreeField()
        {
            SqlCommand cmd = new SqlCommand();
            // Codes m_gc_td4 through m_gc_td9 sort as strings in digit order, so ORDER BY ma_dm
            // puts row 0 on td4 and row 5 on td9. The captions are trimmed on the right in SQL.
            cmd.CommandText = @"SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 
                                                FROM dbo.dmctct 
                                                WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', 
                                                                                    'm_gc_td7', 'm_gc_td8', 'm_gc_td9') 
                                                ORDER BY ma_dm";
            // A null Ma_ct is passed as an empty string, so the parameter always carries a string
            // value.
            cmd.Parameters.AddWithValue("@ma_ct", StartUpTrans.Ma_ct ?? string.Empty);
            DataSet ds = Sql.ExcuteReader(cmd);
            // The DataSet is captured by the lambda, which runs at Background priority on the UI
            // thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Only a null result is skipped. An empty or short table is not: all six rows must
                // exist, or the row indexer throws. If one code is missing, the captions after it
                // move up one label and the sixth lookup fails.
                if (ds != null)
                {
                    // IsVie selects the caption column. Otherwise caption2 is used for all six
                    // labels.
                    if (StartupBase.IsVie)
                    {
                        tblgc_td4.Text = ds.Tables[0].Rows[0]["caption"].ToString();
                        tblgc_td5.Text = ds.Tables[0].Rows[1]["caption"].ToString();
                        tblgc_td6.Text = ds.Tables[0].Rows[2]["caption"].ToString();
                        tblgc_td7.Text = ds.Tables[0].Rows[3]["caption"].ToString();
                        tblgc_td8.Text = ds.Tables[0].Rows[4]["caption"].ToString();
                        tblgc_td9.Text = ds.Tables[0].Rows[5]["caption"].ToString();
                    }
                    else
                    {
                        tblgc_td4.Text = ds.Tables[0].Rows[0]["caption2"].ToString();
                        tblgc_td5.Text = ds.Tables[0].Rows[1]["caption2"].ToString();
                        tblgc_td6.Text = ds.Tables[0].Rows[2]["caption2"].ToString();
                        tblgc_td7.Text = ds.Tables[0].Rows[3]["caption2"].ToString();
                        tblgc_td8.Text = ds.Tables[0].Rows[4]["caption2"].ToString();
                        tblgc_td9.Text = ds.Tables[0].Rows[5]["caption2"].ToString();
                    }
                }
            }));
        }
        /// <summary>
        /// Shows the voucher's currency in Voucher_Ma_nt0 and sets its Value to whether that
        /// currency is the base currency.
        /// </summary>
        internal void UpdateMa_nt0()
        {
            // The method does nothing when the control is null.
            if (Voucher_Ma_nt0 == null)
                return;
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Compared with Option.M_MA_NT0 without trimming and case-sensitively. For example,
            // "USD " with a trailing space does not equal "USD", although binding_ma_nt1 above
            // receives the trimmed value.
            this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Option.M_MA_NT0);
        }
        #endregion
    }
}
