/*
 * Computes the tax totals of the current voucher and adapts the detail grid GrdCt and the totals
 * grid GrdTT to the chosen currency and to the StartUp switches. Both methods share form state
 * rather than calling each other. TinhThue reads the header row, which is the first row of the
 * default view of table 0 in StartUpTrans.DsTrans. It also sums the detail lines in table 1, then
 * writes t_thue_nt and t_thue back to the header row. IsVisibilityFieldsXamDataGrid uses a
 * currency code, the edit-mode flag and the StartUp switches to show or hide columns and enable
 * controls, then copies the current tax inputs into form fields.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DalnoLio;
using LorlaNor;
using SmVcLib4;
using static System.Windows.Application;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// Recalculates the header tax from the summed detail lines unless manual tax editing is
        /// on. Any exception, such as a missing column or an empty view, is logged through
        /// ErrorLog.CatchMessage instead of being rethrown.
        /// </summary>
        public void TinhThue()
        {
            try
            {
                // Both flags start at 0, and int.TryParse also yields 0 for empty or non-numeric
                // text. So an unset sua_thue or thue_ck0 means automatic tax, computed after
                // discount.
                int CK_truoc_thue = 0;
                int isCheckSua_thue = 0;
                decimal tien_nt2, tien, ck_nt, ck, thue_suat;
                tien_nt2 = 0;
                tien = 0;
                thue_suat = 0;
                ck_nt = 0;
                ck = 0;

                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out isCheckSua_thue);
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out CK_truoc_thue);
                // A rate that does not parse becomes 0, so the automatic branch then writes zero
                // tax.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
                // SumEx totals the four named columns over the detail view and returns a row keyed
                // by the same names, which are read back below.
                DataRow r = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2;ck_nt;ck".Split(';'), 2);

                // These are unboxing casts, so each summed value must be a decimal. Otherwise an
                // InvalidCastException reaches the catch before any header field is written.
                tien_nt2 = (decimal)r["tien_nt2"];
                tien = (decimal)r["tien2"];
                ck_nt = (decimal)r["ck_nt"];
                ck = (decimal)r["ck"];

                // A sua_thue of 0 means tax is computed here. Any other value means the tax
                // already on the form is kept.
                if (isCheckSua_thue == 0)
                {
                    // Worked example: with tien_nt2 = 1000, ck_nt = 100 and thue_suat = 10, this
                    // branch gives 1000 * 10 / 100 = 100, and the after-discount branch gives
                    // (1000 - 100) * 10 / 100 = 90. The _nt totals are rounded with M_ROUND_NT and
                    // the others with M_ROUND.
                    if (CK_truoc_thue == 1)
                    {
                        //nếu tính thuế trên giá trước CK
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round((tien_nt2) * thue_suat / 100, StartUpTrans.M_ROUND_NT);

                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round((tien) * thue_suat / 100, StartUpTrans.M_ROUND);
                    }
                    else
                    {
                        //Nếu tính thuế trên giá sau CK
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round((tien_nt2 - ck_nt) * thue_suat / 100, StartUpTrans.M_ROUND_NT);

                        // The discount is subtracted before the rate is applied. Nothing clamps
                        // the result, so a discount larger than the amount gives a negative tax.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round((tien - ck) * thue_suat / 100, StartUpTrans.M_ROUND);
                    }
                }
                else
                {
                    // In manual mode a value is written only when cbMa_nt equals M_MA_NT0. The
                    // typed tax is rounded and copied into both columns, so they stay equal. For
                    // any other currency, neither header field is changed here.
                    if (cbMa_nt.Text == StartupBase.M_MA_NT0)
                    { 
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round(txtT_thue_nt.nValue, StartUpTrans.M_ROUND_NT);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"];

                    }
                }   
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The blocks run in a fixed order and a later block can override an earlier one, as the
        /// tax block at the end does for the thue column. After the layout is set, the current tax
        /// code, tax rate and manual-tax state are copied into fields.
        /// </summary>
        void IsVisibilityFieldsXamDataGrid(String ma_nt)
        {
            // Hiding pairs Visibility.Hidden with CellMaxWidth = 0 so the column also gives up its
            // width. Showing restores CellMaxWidth from the field's own Width.
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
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
                // For this currency the exchange rate is read-only whatever the edit mode.
                txtTy_gia.IsReadOnly = true;
            }
            else
            {
                // The ck column is not restored in this branch. It is shown later, in the discount
                // block, and only when M_AR_CK is on.
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = System.Windows.Visibility.Visible;

                GrdTT.FieldLayouts[0].Fields["t_tien2"].Visibility = System.Windows.Visibility.Visible;
                // Width.Value.Value unwraps a nullable width, so every field shown this way needs
                // an explicit Width in its layout. Otherwise this throws, and this method has no
                // catch.
                GrdTT.FieldLayouts[0].Fields["t_tien2"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tien2"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_thue"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tt"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_thue"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tien_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tien_km"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["tien_tc"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["tien_tc"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_tt_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_tt_km"].Width.Value.Value;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Visibility = System.Windows.Visibility.Visible;
                GrdTT.FieldLayouts[0].Fields["t_thue_km"].Settings.CellMaxWidth = GrdTT.FieldLayouts[0].Fields["t_thue_km"].Width.Value.Value;

                // sua_tk_vt is hidden with zero width in both currency branches.
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Visibility = System.Windows.Visibility.Hidden;

                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                // The exchange rate is editable only while the form is in edit mode.
                if (IsInEditMode.Value)
                {
                    txtTy_gia.IsReadOnly = false;
                }
                else
                {
                    txtTy_gia.IsReadOnly = true;
                }
            }
            // With M_AR_CK at 0, the tax-before-discount checkbox is disabled and the tl_ck, ck,
            // ck_nt and tk_ck columns are hidden, whatever the currency.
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
                // When discount is on, the checkbox follows the edit mode, like the exchange rate
                // above.
                if (IsInEditMode.Value)
                {
                    ChkTinhThueTruocCK.IsEnabled = true;
                }
                else
                {
                    ChkTinhThueTruocCK.IsEnabled = false;
                }
                // ck is shown only outside M_MA_NT0, which matches the earlier hiding. For that
                // currency it stays hidden even when discount is on.
                if (ma_nt != StartupBase.M_MA_NT0)
                {
                    GrdCt.FieldLayouts[0].Fields["ck"].Visibility = System.Windows.Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck"].Width.Value.Value;
                }
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Visibility = System.Windows.Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tl_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tl_ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["ck_nt"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck_nt"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tk_ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tk_ck"].Width.Value.Value;
            }
            // M_KM_CK alone controls the km_ck and tk_km_i columns, independent of currency.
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

            // This block runs after the currency block, so it decides the thue column last. With
            // "1", thue follows the currency. With any other value, thue and the other per-line
            // tax columns are collapsed even if shown above, and their widths are left unchanged.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                //Thuế
                if (ma_nt == StartupBase.M_MA_NT0)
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
                GrdCt.FieldLayouts[0].Fields["ma_thue_i"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_suati"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_nt"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue"].Visibility = System.Windows.Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tk_thue_i"].Visibility = System.Windows.Visibility.Collapsed;
            }
            // The snapshot is taken after the layout is set. ChkSuaTienThue.IsChecked is a
            // nullable bool, so .Value needs the checkbox to hold true or false, not null.
            Old_ma_thue = txtMa_thue.Text.ToString();
            Old_thue_suat = txtThue_suat.Text.ToString();
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            // The base ChangeLanguage call comes last, after every visibility and enablement
            // change above.
            base.ChangeLanguage();
        }
    }
}
