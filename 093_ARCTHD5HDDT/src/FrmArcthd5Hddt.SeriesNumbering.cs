/*
 * Fills the voucher number and the invoice fields of the header row from the chosen ma_qs row when
 * the ma_qs box loses focus. This only happens in edit mode, and only when focus is not moving to
 * a toolbar button. A number comes from GetNewSoct when so_ct is blank, or when IsNd51 is set and
 * the ma_qs text changed. Outside IsNd51, a number already cached in so_cttmp for the same ma_qs
 * is reused instead. The so_cttmp and ma_qstmp columns carry that cache between calls. Non-empty
 * fields of the ma_qs row are then copied onto the header.
 */
#pragma warning disable 1591

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : SmVoucherLib.FormTrans
    {
        private void ma_qs_ArapOption_Valid(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The voucher header and the chosen series row, as txtMa_qs_PreviewLostFocus reads them.
            System.Data.DataRowView ph = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            System.Data.DataRow qs = txtMa_qs.RowResult;
            // Focus moving to a JalroTra.ToolBarButton skips the whole fill. A null NewFocus still
            // runs it.
            if (IsInEditMode.Value && (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(JalroTra.ToolBarButton))))
            {
                if (ph["ma_qs"].ToString() != "")
                {
                    if (ph["so_ct"].ToString().Trim() == "" || (IsNd51 && txtMa_qs.IsDataChanged))
                    {
                        // Example: with IsNd51 false, so_cttmp set and ma_qstmp equal to ma_qs,
                        // the cached number is restored rather than asking GetNewSoct for another.
                        if (ph["so_cttmp"].ToString().Trim() == "" || ph["ma_qs"].ToString().Trim() != ph["ma_qstmp"].ToString().Trim() || IsNd51)
                        {
                            txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
                            ph["so_cttmp"] = txtSo_ct.Text;
                            ph["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else
                        {
                            txtSo_ct.Text = ph["so_cttmp"].ToString().Trim();
                        }
                    }
                    // This runs even when so_ct was already filled. A true result from
                    // CheckValidSoct replaces the number with a fresh one and refreshes the cache.
                    if (CheckValidSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, ph["stt_rec"].ToString()))
                    {
                        txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs.Text);
                        ph["so_cttmp"] = txtSo_ct.Text;
                        ph["ma_qstmp"] = txtMa_qs.Text;
                    }

                    // When is_hddt maps to 1, so_ct_hddt is ph["so_ct"] padded on the left to
                    // StartUp.So_ct_length. Otherwise all three invoice fields are blanked.
                    if ((int)GetSd_hddt_yn(qs["is_hddt"]) == 1)
                    {
                        ph["mau_hddt"] = qs["mau_hd"].ToString();
                        ph["so_seri_hddt"] = qs["so_seri"].ToString();
                        ph["so_ct_hddt"] = StartUp.PadLeft(ph["so_ct"],
                           StartUp.So_ct_length);
                    }
                    else
                    {
                        ph["mau_hddt"] = string.Empty;
                        ph["so_seri_hddt"] = string.Empty;
                        ph["so_ct_hddt"] = string.Empty;
                    }

                    // Empty values in the ma_qs row leave the header's current values in place, so
                    // picking another ma_qs never clears these fields.
                    if (qs["so_lien_hd"].ToString() != "")
                        ph["so_lien_hd"] = qs["so_lien_hd"];
                    if (qs["ten_dn_in"].ToString() != "")
                        ph["ten_dn_in"] = qs["ten_dn_in"].ToString();
                    if (qs["mst_dn_in"].ToString() != "")
                        ph["mst_dn_in"] = qs["mst_dn_in"].ToString();

                    if (qs["mau_hd"].ToString() != "")
                        ph["mau_hd"] = qs["mau_hd"].ToString();
                    if (qs["ten_lien1"].ToString() != "")
                        ph["ten_lien1"] = qs["ten_lien1"].ToString();
                    if (qs["ten_lien2"].ToString() != "")
                        ph["ten_lien2"] = qs["ten_lien2"].ToString();
                    if (qs["ten_lien3"].ToString() != "")
                        ph["ten_lien3"] = qs["ten_lien3"].ToString();
                    if (qs["ten_lien4"].ToString() != "")
                        ph["ten_lien4"] = qs["ten_lien4"].ToString();
                    if (qs["ten_lien5"].ToString() != "")
                        ph["ten_lien5"] = qs["ten_lien5"].ToString();
                    if (qs["ten_lien6"].ToString() != "")
                        ph["ten_lien6"] = qs["ten_lien6"].ToString();
                    if (qs["ten_lien7"].ToString() != "")
                        ph["ten_lien7"] = qs["ten_lien7"].ToString();
                    if (qs["ten_lien8"].ToString() != "")
                        ph["ten_lien8"] = qs["ten_lien8"].ToString();
                    if (qs["ten_lien9"].ToString() != "")
                        ph["ten_lien9"] = qs["ten_lien9"].ToString();
                    if (qs["ma_file"].ToString() != "")
                        ph["ma_file"] = qs["ma_file"].ToString();
                }
            }
        }
    }
}
