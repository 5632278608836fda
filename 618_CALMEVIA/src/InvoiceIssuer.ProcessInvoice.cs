/*
 * Sends one voucher to the configured e-invoice partner service and records the result in the
 * database. The header is first prepared into InvData and merged with partner data. The value of
 * st then picks an operation: 2 runs the ParseNew region, 3 Adjustment, 4 Replace and 9 Destroy.
 * Each branch calls an FA11Einvoice.EInvoice method and reads the returned DataSet. When table 0
 * has rows they are an error, with the code in column 0 and the text in column 1; otherwise table
 * 1 holds the issued invoice. A failure writes the old header state back through updateCho. A
 * success sets chekacc, which drives the Update_hddt procedure, the related voucher updates and
 * Post.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using FA11Einvoice;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using Microsoft.Win32;

namespace CALMEVIA
{
    public partial class CALMEVIA : JalroTra.StartupBase
    {
        /// <summary>
        /// Because the method is static, every unqualified name it uses besides its locals is
        /// static shared state. That includes pattern, serial, chekacc, sttThayThe, phThayThe,
        /// phDieuChinh, VoucherTable and reUpdateNgayHT, and branches read values that earlier
        /// steps or earlier calls left there. The certificate chung_thuc goes to the publish,
        /// adjust and replace calls. The cancel call gets it only for partner 4 with M_SD_TOKEN
        /// "1". isSuccess becomes true only once the Update_hddt procedure has run.
        /// </summary>
        private static void ProcessInvoice(string stt_rec, int st, System.Security.Cryptography.X509Certificates.X509Certificate2 chung_thuc, out bool isSuccess)
        {
            // The flag is cleared before anything else, so each early return and the outer catch
            // report failure to the caller.
            isSuccess = false;

            // One command variable is reused for every statement below, and each block assigns a
            // fresh SqlCommand before adding parameters.
            SqlCommand cmd;
            DataSet data = new DataSet();
            DataTable tb = new DataTable();
            string sttForUpdateData;
            int functionID;
            // The *_for_update values are filled from the service response in each success branch
            // and read by the final Update_hddt call. A branch that sets chekacc to true must fill
            // them first, or the procedure receives empty strings.
            string pattern_for_update,
                serial_for_update,
                stt_rec_for_update,
                so_ct_hddt_for_update,
                stt_rec_in_cur,
                so_ct_dc = string.Empty,
                ngay_hddt0 = string.Empty;
            // gw_type starts at 1 and is passed only to EIAdjustment and EIReplace. The Adjustment
            // region overrides it by partner and voucher code.
            int sl_in,
                inv_state_hddt,
                ma_hddt,
                gw_type = 1;
            // The value stays empty unless a publish response carries a ngay_hddt column, and it
            // is passed to @ngay_hddt as is.
            string inv_issued_date = string.Empty;

            try
            {
                data = new DataSet();
                tb = new DataTable();
                // With no tables in EInfo.dsInfor the method stops before preparing any data or
                // writing to the database. Like every early exit before a service call, it calls
                // Unlock_Released(getTagHDDT) and clears chekacc.
                if (FA11Einvoice.EInfo.dsInfor.Tables.Count == 0)
                {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return;
                }
                // Both URLs must be non-empty before any request is built. Message 4133 is shown
                // otherwise.
                if (FA11Einvoice.EInfo.urlVNPT_Business == string.Empty || FA11Einvoice.EInfo.urlFastService == string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4133, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
                    chekacc = false;
                    return;
                }

                sttForUpdateData = string.Empty;
                functionID = 0;
                // CreateStruct(st) runs before PrepareData. PrepareData receives DsTrans.Copy(), a
                // separate DataSet with the same rows, so any change it makes to that set does not
                // reach DsTrans itself.
                InvData.CreateStruct(st);
                InvData.PrepareData(DsTrans.Copy(), stt_rec, st);

                // This check runs only after the data is prepared. It stops when the cancel-action
                // setting is 1 and the CALMEVIA0 library reported an error.
                if (M_CANCEL_ACTION_HDDT.Equals(1) && isErrorLib0)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4699, "Có lỗi xảy ra trong thư viện phát hành CALMEVIA0.dll!", MessageBoxButton.OK, MessageBoxImage.Information);
                    chekacc = false;
                    return;
                }

                // Adjustments send the key held in sttDieuChinh. Every other value of st sends the
                // stt_rec of the first row in the header's DefaultView. The Replace region later
                // overwrites this value with the replaced voucher's key.
                sttForUpdateData = (st == 3) ? sttDieuChinh : InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                pattern_for_update = string.Empty;
                serial_for_update = string.Empty;
                so_ct_hddt_for_update = string.Empty;
                inv_issued_date = string.Empty;

                // These read DefaultView[0], which follows the view's sort and filter, while later
                // writes read Rows[0]. The two match only while the prepared header holds a single
                // row or the view keeps table order. stt_rec_in_cur holds the voucher's so_ct and
                // is handed to every UpdateXML call.
                stt_rec_for_update = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                stt_rec_in_cur = InvData.TablePH.DefaultView[0]["so_ct"].ToString().Trim();
                inv_state_hddt = st;
                sl_in = 1;
                // ma_hddt and oldStatus keep the header's state before any call, so failure paths
                // can write them back with updateCho. An empty or non-numeric value makes
                // Convert.ToInt32 throw, and the outer catch then ends the run before anything is
                // sent.
                ma_hddt = Convert.ToInt32(InvData.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                var oldStatus = Convert.ToInt32(InvData.TablePH.Rows[0]["status"].ToString().Trim());

                // The partner-specific result replaces InvData.data, and every service call below
                // sends this replaced data set.
                InvData.data = GetDataFromPartner(FA11Einvoice.EInfo.Partner, st, InvData.data);

                // For ISSUE requests, an option table whose first row has an empty value stops the
                // run with message 46952. A missing option table, or one with no rows, skips the
                // check.
                if (Type_HD.Equals("ISSUE"))
                {
                    if (InvData.data.Tables.Contains("option"))
                        if (InvData.data.Tables["option"].Rows.Count > 0)
                            if (string.IsNullOrEmpty(InvData.data.Tables["option"].Rows[0]["value"].ToString().Trim()))
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(46952, "Khai báo loại hóa đơn trên portal không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                chekacc = false;
                                return;
                            }
                }
                // Values of st other than 2, 3, 4 and 9 reach the default branch and make no call.
                // The final block then runs only if chekacc already holds true.
                switch (st)
                {
                    case 2:
                        #region ParseNew
                        // Setting 0 imports and publishes in one EIImportAndPublish call. Setting
                        // 1 calls EIImportInv when not previewing. Any other setting sends
                        // nothing.
                        switch (M_IMPORT_HDDT)
                        {
                            case 0:
                                // The header state is written before the call, so a run that stops
                                // mid-call leaves this state in the table. Partner 4 without
                                // preview writes state 1 through updateCho2 on InvData2.TablePH.
                                // Partner 1 without preview forces ma_hddt to 1, so the error
                                // paths below also write 1. For example, a header read with
                                // tinh_trang_hddt 0 is rewritten as 1 here.
                                if (FA11Einvoice.EInfo.Partner == 4 && FA11Einvoice.EInfo.IsPreview != 1)
                                {
                                    updateCho2(InvData2.TablePH, 1, oldStatus);
                                }
                                else if (FA11Einvoice.EInfo.Partner == 1)
                                {
                                    if (FA11Einvoice.EInfo.IsPreview != 1) ma_hddt = 1;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                }
                                else
                                {
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                }
                                try
                                {
                                    // The token flag passed below is true for any M_SD_TOKEN other
                                    // than "0".
                                    int mess_type = 0;
                                    string xml_invoice = string.Empty;
                                    data = FA11Einvoice.EInvoice.EIImportAndPublish(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, chung_thuc, InvData.data, mess_type, functionID, (M_SD_TOKEN.Equals("0") ? false : true), FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, Type_HD);
                                }
                                catch (Exception ex)
                                {
                                    // A thrown call writes state 1 with the old status and returns
                                    // directly, so neither the final block nor the outer catch
                                    // runs.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                                    ma_hddt = 1;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // A null result or a result with no tables falls through to the
                                // preview test and then to the success branch. The success branch
                                // reads Tables[1], so such a result ends in the outer catch.
                                if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                                {
                                    Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);

                                    // For partner 4, an error code found in errCodeNotInList keeps
                                    // the state read from the header, and any other code forces
                                    // state 1. For example, a code absent from the list writes
                                    // ma_hddt 1 with oldStatus.
                                    if (FA11Einvoice.EInfo.Partner.Equals(4))
                                    {
                                        if (!errCodeNotInList.Any(x => data.Tables[0].Rows[0][0].ToString().Trim().Equals(x)))
                                        {
                                            ma_hddt = 1;
                                        }
                                    }
                                    // This path does not return. It reaches break with chekacc
                                    // false, so the final block is skipped.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    chekacc = false;
                                }
                                else if (FA11Einvoice.EInfo.IsPreview == 1)
                                {
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    chekacc = false;
                                    return;
                                }
                                else
                                {
                                    // On success, the first row of table 1 carries the invoice
                                    // fields the service assigned.
                                    tb = data.Tables[1];
                                    // The response XML is stored together with the hash that
                                    // GetHashFromString computes over it, along with the header's
                                    // ma_ct, ma_qs and ngay_ct, the padded invoice number and the
                                    // voucher number.
                                    if (tb.Columns.Contains("xml_inv"))
                                        UpdateXML(stt_rec, tb.Rows[0]["xml_inv"].ToString(), GetHashFromString(tb.Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), stt_rec_in_cur);

                                    // Partner 7 takes the pattern and serial from the
                                    // generalInvoiceInfo table of the request that was sent, not
                                    // from the response.
                                    pattern_for_update = FA11Einvoice.EInfo.Partner != 7 ? tb.Rows[0]["mau_hddt"].ToString().Trim() : InvData.data.Tables["generalInvoiceInfo"].Rows[0]["mau_hddt"].ToString().Trim();
                                    serial_for_update = FA11Einvoice.EInfo.Partner != 7 ? tb.Rows[0]["so_seri_hddt"].ToString().Trim() : InvData.data.Tables["generalInvoiceInfo"].Rows[0]["so_seri_hddt"].ToString().Trim();
                                    // The number is left-padded with spaces to the database width
                                    // of so_ct. For example, with a width of 12, "123" becomes
                                    // nine spaces followed by "123".
                                    so_ct_hddt_for_update = tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    if (tb.Columns.Contains("ngay_hddt"))
                                        inv_issued_date = tb.Rows[0]["ngay_hddt"].ToString().Trim();
                                    stt_rec_for_update = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                    inv_state_hddt = st;
                                    sl_in = 1;

                                    // When the response carries ma_hddt, that value is written to
                                    // the header table named by the header's m_phdbf column,
                                    // matched on its stt_rec.
                                    if (tb.Columns.Contains("ma_hddt"))
                                    {
                                        string cmdmahd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                        cmd = new SqlCommand(cmdmahd);
                                        cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = tb.Rows[0]["ma_hddt"].ToString().Trim();
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                        JalroTra.Sql.ExcuteNonQuery(cmd);
                                    }

                                    // This flag makes the final block record the invoice through
                                    // Update_hddt and post the voucher.
                                    chekacc = true;
                                }
                                break;
                            case 1:
                                // Empty credentials are used only when not previewing. The preview
                                // path for partner 1 publishes with the stored EInfo credentials
                                // instead.
                                string username = string.Empty;
                                string password = string.Empty;
                                if (!(FA11Einvoice.EInfo.IsPreview == 1))
                                {
                                    if (FA11Einvoice.EInfo.Partner.Equals(1))
                                    {
                                        // For partner 1, token mode uses the portal username and
                                        // password. Otherwise it uses the service user together
                                        // with servicePass, which is decrypted by DecryptString
                                        // and then encrypted again by InvoiceFunc.Encrypt.
                                        username = M_SD_TOKEN.Equals("1") ? FA11Einvoice.EInfo.username : FA11Einvoice.EInfo.serviceUser;
                                        try
                                        {
                                            password = M_SD_TOKEN.Equals("1") ? FA11Einvoice.EInfo.password : FA11Einvoice.InvoiceFunc.Encrypt(FastEInvoiceService.EInvoiceService.DecryptString(FA11Einvoice.EInfo.servicePass));
                                        }
                                        catch (Exception)
                                        {
                                            // If that decrypt or encrypt step throws, the password
                                            // falls back to InvoiceFunc.Decrypt of servicePass.
                                            password = FA11Einvoice.InvoiceFunc.Decrypt(FA11Einvoice.EInfo.servicePass);
                                        }
                                    }
                                    else
                                    {
                                        username = FA11Einvoice.EInfo.serviceUser;
                                        password = FA11Einvoice.EInfo.servicePass;
                                    }


                                    try
                                    {
                                        // Here the token flag is true only for M_SD_TOKEN "1",
                                        // while the other calls treat any value but "0" as true. A
                                        // value such as "2" therefore means token mode there but
                                        // not here.
                                        data = FA11Einvoice.EInvoice.EIImportInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, username, password, InvData.data, functionID, (M_SD_TOKEN.Equals("1") ? true : false), Type_HD);

                                    }
                                    catch (Exception ex)
                                    {
                                        Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                        chekacc = false;
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    // Unlike the publish path, partner 4 error codes are not
                                    // checked here, so the state written back is the one read from
                                    // the header.
                                    if (data.Tables[0].Rows.Count > 0)
                                    {
                                        try
                                        {
                                            Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                            chekacc = false;
                                        }
                                        catch
                                        {
                                            // A failure while showing the error or writing the
                                            // header back is swallowed, and the run ends with
                                            // chekacc false.
                                            chekacc = false;
                                        }
                                    }
                                    else
                                    {
                                        tb = data.Tables[1];
                                        if (tb.Columns.Contains("xml_inv"))
                                            UpdateXML(stt_rec, tb.Rows[0]["xml_inv"].ToString(), GetHashFromString(tb.Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), stt_rec_in_cur);

                                        pattern_for_update = tb.Rows[0]["mau_hddt"].ToString().Trim();
                                        serial_for_update = tb.Rows[0]["so_seri_hddt"].ToString().Trim();
                                        // The number is padded without a prior Trim, so trailing
                                        // spaces in the response count toward the width.
                                        so_ct_hddt_for_update = tb.Rows[0]["so_ct_hddt"].ToString().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                        stt_rec_for_update = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                        // Partner 1 records state 1 after an import without
                                        // publishing, and other partners record st. For example,
                                        // partner 1 reaches Update_hddt with @tinh_trang_hddt 1
                                        // rather than 2.
                                        inv_state_hddt = FA11Einvoice.EInfo.Partner.Equals(1) ? 1 : st;
                                        sl_in = 1;

                                        if (tb.Columns.Contains("ma_hddt"))
                                        {
                                            string cmdmahd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                            cmd = new SqlCommand(cmdmahd);
                                            cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = tb.Rows[0]["ma_hddt"].ToString().Trim();
                                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                            JalroTra.Sql.ExcuteNonQuery(cmd);
                                        }

                                        chekacc = true;
                                    }
                                }
                                else if (FA11Einvoice.EInfo.Partner == 1)
                                {

                                    // A partner 1 preview goes through the publish call. Each
                                    // outcome writes the pre-call state back and leaves chekacc
                                    // false, so nothing is recorded.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    try
                                    {
                                        int mess_type = 0;
                                        string xml_invoice = string.Empty;
                                        data = FA11Einvoice.EInvoice.EIImportAndPublish(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, chung_thuc, InvData.data, mess_type, functionID, (M_SD_TOKEN.Equals("0") ? false : true), FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, Type_HD);

                                    }
                                    catch (Exception ex)
                                    {
                                        Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                                        ma_hddt = 1;
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                        chekacc = false;
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                                    {
                                        Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                        chekacc = false;
                                    }
                                    else
                                    {
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                        chekacc = false;
                                        return;
                                    }
                                }
                                break;
                        }
                        #endregion
                        break;
                    case 3:
                        #region Adjustment
                        // Adjustments default to gateway type 3 before the partner-specific
                        // mapping below.
                        gw_type = 3;

                        // The map links a three-letter voucher code to the header table that holds
                        // the original invoice, and is used to read that invoice's identifiers.
                        Dictionary<string, string> parFileKy = new Dictionary<string, string>() {
                            { "HD4", "PH24" },
                            { "HD5", "PH25" },
                            { "HDR", "PH60" },
                            { "HD3", "PH23" },
                            { "PNF", "PH76" },
                            { "HD8", "PH28" },
                            { "HDA", "PH81" },
                            { "HD1", "PH21" },
                            { "PXF", "PH86" },
                            { "PXD", "PH84" },
                            { "PXE", "PH85" },
                            { "PXV", "PH95" },
                        };
                        var MaCt = "";
                        // The code is taken from characters two to four of the trimmed
                        // stt_rec_hdb. A key whose second to fourth characters are HD4 selects
                        // PH24. An empty key leaves MaCt empty and finds no entry. A key shorter
                        // than four characters makes Substring throw into the outer catch.
                        if (!string.IsNullOrEmpty(stt_rec_hdb))
                            MaCt = stt_rec_hdb.Trim().Substring(1,3);
                        // Keys in the map are unique, so the loop assigns at most once and fileKy
                        // stays empty when nothing matches.
                        var kvp = parFileKy.Where(x => x.Key.Equals(MaCt));
                        var fileKy = "";
                        foreach (var item in kvp)
                            fileKy = item.Value;
                        // Without a map entry, the current VoucherCode picks ph21 or ph81, and any
                        // other code ends at ph81.
                        if (string.IsNullOrEmpty(fileKy))
                        {
                            if (VoucherCode == "HD4" || VoucherCode == "HD5" || VoucherCode == "HDR")
                                fileKy = "ph21";
                            if (VoucherCode == "HD3" || VoucherCode == "PNF" || VoucherCode == "HD8")
                                fileKy = "ph81";
                        }
                        fileKy = string.IsNullOrEmpty(fileKy) ? "ph81" : fileKy;

                        // The original invoice's pattern, serial, number and date are read from
                        // the chosen table by stt_rec_hdb.
                        cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from " +
                            fileKy + " where stt_rec=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        DataTable dataDC = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                        so_ct_dc = string.Empty;
                        ngay_hddt0 = string.Empty;
                        if (dataDC.Rows.Count > 0)
                        {
                            // Pattern and serial are filled from the original only when still
                            // empty, while the number and date are always replaced. The date is
                            // parsed with the current culture and rewritten as yyyy-MM-dd, so
                            // "03/15/2024" under a US culture becomes "2024-03-15". An empty date
                            // makes DateTime.Parse throw into the outer catch.
                            pattern = pattern == string.Empty ? dataDC.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dataDC.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct_dc = dataDC.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt0 = DateTime.Parse(dataDC.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        // Partners 2 and 6 carry the original invoice's identifiers inside the
                        // request's Master row, in the *00 columns and ngay_hddt0.
                        if (FA11Einvoice.EInfo.Partner.Equals(2) || FA11Einvoice.EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_dc;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;
                        }

                        // HD7 and PX7 adjustments take the original invoice from VoucherTable and
                        // use gateway type 4. Partner 2 is refused first.
                        if (VoucherCode.Equals("HD7") || VoucherCode.Equals("PX7"))
                        {
                            if (FA11Einvoice.EInfo.Partner.Equals(2))
                            {
                                // The refusal message names the supplier found in dmncc under the
                                // partner number. M_LAN "V" picks ten_ncc and any other value
                                // picks ten_ncc2, and the name is left empty when no row is found.
                                var cmdName = new SqlCommand(string.Format("select ten_ncc,ten_ncc2 from dmncc where ma_ncc = {0}", FA11Einvoice.EInfo.Partner));
                                var ncc = string.Empty;
                                var data1 = JalroTra.Sql.ExcuteReader(cmdName);
                                if (data1.Tables.Count > 0 && data1.Tables[0].Rows.Count > 0)
                                    ncc = M_LAN.Equals("V") ? data1.Tables[0].Rows[0]["ten_ncc"].ToString() : data1.Tables[0].Rows[0]["ten_ncc2"].ToString();
                                Unlock_Released(getTagHDDT);
                                Msg.Show(3391, "[" + ncc + "] không hỗ trợ chức năng điều chỉnh thông tin!", MessageBoxButton.OK, MessageBoxImage.Information);
                                chekacc = false;
                                return;
                            }

                            // The next three branches can still change this value. Partners 1 and
                            // 3 keep it for HD7 and PX7, while partner 5 replaces it.
                            gw_type = 4;

                            if (VoucherTable.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? VoucherTable.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? VoucherTable.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                so_ct_dc = VoucherTable.Rows[0]["so_ct_hddt"].ToString().Trim();
                                if (FA11Einvoice.EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_dc;
                                ngay_hddt0 = DateTime.Parse(VoucherTable.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                if (FA11Einvoice.EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;
                                // phDieuChinh names the table that the final block updates for
                                // HD7, PX7, PXD, PXE and PXV prefixes.
                                sttForUpdateData = sttDieuChinh;
                                phDieuChinh = VoucherTable.Rows[0]["ph"].ToString();
                            }
                        }

                        // Partners 1 and 3 use type 3 for HD3, HD4, PNF and HD5 and type 2 for HD8
                        // and HDR. Other codes keep the type already set.
                        if (FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 3)
                        {
                            switch (VoucherCode)
                            {
                                case "HD3":
                                case "HD4":
                                case "PNF":
                                case "HD5":
                                    gw_type = 3;
                                    break;
                                case "HD8":
                                case "HDR":
                                    gw_type = 2;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Partner 4 receives the original invoice through the option table, as the
                        // search key built from sttForUpdateData plus an adjustmentType value.
                        if (FA11Einvoice.EInfo.Partner == 4)
                        {
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(sttForUpdateData));
                            switch (VoucherCode)
                            {
                                case "HD3":
                                case "HD4":
                                case "PNF":
                                case "HD5":
                                    InvData.TableOption.Rows.Add("adjustmentType", "1");
                                    break;
                                case "HD8":
                                case "HDR":
                                    InvData.TableOption.Rows.Add("adjustmentType", "2");
                                    break;
                                case "HD7":
                                case "PX7":
                                    // Without both flag columns the type is 3. Otherwise
                                    // is_dc_tang is checked first, so a row with both flags at "1"
                                    // gives "2", and a row with only is_dc_giam at "1" gives "1".
                                    if (!InvData.TablePH.Columns.Contains("is_dc_tang") || !InvData.TablePH.Columns.Contains("is_dc_giam"))
                                        InvData.TableOption.Rows.Add("adjustmentType", "3");
                                    else
                                    {
                                        if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                            InvData.TableOption.Rows.Add("adjustmentType", "2");
                                        else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                            InvData.TableOption.Rows.Add("adjustmentType", "1");
                                        else
                                            InvData.TableOption.Rows.Add("adjustmentType", "3");
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Partner 5 maps the flags the other way round from partner 4. For
                        // example, is_dc_tang "1" gives adjustmentType "2" for partner 4 but
                        // gw_type 1 here.
                        if (FA11Einvoice.EInfo.Partner == 5)
                        {
                            switch (VoucherCode)
                            {
                                case "HD3":
                                case "HD4":
                                case "PNF":
                                case "HD5":
                                    gw_type = 2;
                                    break;
                                case "HD8":
                                case "HDR":
                                    gw_type = 1;
                                    break;
                                case "HD7":
                                case "PX7":
                                    if (!InvData.TablePH.Columns.Contains("is_dc_tang") || !InvData.TablePH.Columns.Contains("is_dc_giam"))
                                        gw_type = 3;
                                    else
                                    {
                                        if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                            gw_type = 1;
                                        else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                            gw_type = 2;
                                        else
                                            gw_type = 3;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        try
                        {
                            // Besides the request data, the call gets the original invoice's
                            // number in so_ct_dc and the adjusted voucher's key in
                            // sttForUpdateData.
                            data = FA11Einvoice.EInvoice.EIAdjustment(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, so_ct_dc, chung_thuc, InvData.data, gw_type, functionID, (M_SD_TOKEN.Equals("0") ? false : true), FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, sttForUpdateData, Type_HD);
                        }
                        catch (Exception ex)
                        {
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        // A reported error releases, shows the text and writes the header state
                        // back, with the same partner 4 code rule as publishing, then returns.
                        if (data.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);

                            if (FA11Einvoice.EInfo.Partner.Equals(4))
                            {
                                if (!errCodeNotInList.Any(x => data.Tables[0].Rows[0][0].ToString().Trim().Equals(x)))
                                {
                                    ma_hddt = 1;
                                }
                            }
                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                            chekacc = false;
                            return;
                        }
                        else
                        {

                            // A preview stops after the call and writes nothing, so the header
                            // keeps whatever was stored before the run.
                            if (FA11Einvoice.EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }

                            // A successful adjustment records the returned invoice the same way as
                            // a publish, then sets chekacc for the final block.
                            tb = data.Tables[1];
                            if (tb.Columns.Contains("xml_inv"))
                                UpdateXML(stt_rec, tb.Rows[0]["xml_inv"].ToString(), GetHashFromString(tb.Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), stt_rec_in_cur);

                            pattern_for_update = tb.Rows[0]["mau_hddt"].ToString().Trim();
                            serial_for_update = tb.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt_for_update = tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec_for_update = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                            inv_state_hddt = st;
                            sl_in = 1;

                            if (tb.Columns.Contains("ma_hddt"))
                            {
                                string cmdmahd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                cmd = new SqlCommand(cmdmahd);
                                cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = tb.Rows[0]["ma_hddt"].ToString().Trim();
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                JalroTra.Sql.ExcuteNonQuery(cmd);
                            }

                            chekacc = true;
                        }
                        #endregion
                        break;
                    case 4:
                        #region Replace
                        // A replacement always uses gateway type 1. The key of the voucher being
                        // replaced is found through the link table below.
                        gw_type = 1;
                        sttForUpdateData = string.Empty;

                        // ISSUE requests look up dmpxtt and other requests dmhdtt. The row whose
                        // stt_rec1 is this voucher gives the replaced voucher's key in stt_rec0,
                        // its voucher code and its header and detail table names.
                        string query = "SELECT stt_rec0,ngay_ct0, so_ct1,b.ma_ct,m_phdbf,m_ctdbf FROM " + (Type_HD == "ISSUE" ?  "dmpxtt" : "dmhdtt") + " a inner join dmct b on a.ma_ct=b.ma_ct WHERE stt_rec1=@stt_rec";
                        cmd = new SqlCommand(query);
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                        DataTable tbstrthe = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                        ngay_hddt0 = string.Empty;
                        string mactThaythe = "";
                        string mactdbf = "";
                        if (tbstrthe.Rows.Count > 0)
                        {
                            // sttThayThe and phThayThe are shared fields. They are read again in
                            // the final block, which updates the replaced voucher's state.
                            sttThayThe = tbstrthe.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = tbstrthe.Rows[0]["m_phdbf"].ToString().Trim();
                            mactdbf = tbstrthe.Rows[0]["m_ctdbf"].ToString().Trim();
                            mactThaythe = tbstrthe.Rows[0]["ma_ct"].ToString().Trim();
                            so_ct_dc = tbstrthe.Rows[0]["so_ct1"].ToString().Trim();
                            sttForUpdateData = sttThayThe;
                        }

                        // When CheckPhanBo returns 1 for the replaced voucher, message 1124 is
                        // shown and the replacement stops.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(1124, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Information);
                            chekacc = false;
                            return;
                        }

                        // Pattern, serial, number and date of the replaced invoice are read from
                        // its header table. Unlike the Adjustment region, pattern and serial are
                        // overwritten even when already set. so_ct_dc is cleared first, so the
                        // so_ct1 read above is kept only if this query finds a row.
                        cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        tb = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                        so_ct_dc = string.Empty;
                        if (tb.Rows.Count > 0)
                        {
                            pattern = tb.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = tb.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_dc = tb.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt0 = DateTime.Parse(tb.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        if (FA11Einvoice.EInfo.Partner.Equals(2) || FA11Einvoice.EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_dc;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;
                        }
                        // Partner 4 receives the replaced invoice's search key and adjustmentType
                        // "4".
                        if (FA11Einvoice.EInfo.Partner == 4)
                        {
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(sttForUpdateData));
                            InvData.TableOption.Rows.Add("adjustmentType", "4");
                        }

                        // chekacc is cleared before the call, so every failure below leaves it
                        // false.
                        chekacc = false;
                        try
                        {
                            // The book linked through ma_qs1 supplies the new invoice's pattern
                            // and serial, and they are passed as extra arguments. Without a match,
                            // the shorter overload runs. so_ct_dc is passed in two positions.
                            cmd = new SqlCommand("SELECT b.mau_hd, b.so_seri FROM " + (Type_HD == "ISSUE" ?  "dmpxtt" : "dmhdtt") + " a inner join dmqs b on a.ma_qs1 = b.ma_qs WHERE stt_rec1=@stt_rec");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                            DataTable tbms = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                            if (tbms.Rows.Count > 0)
                            {
                                string patternCur = tbms.Rows[0]["mau_hd"].ToString().Trim();
                                string serialCur = tbms.Rows[0]["so_seri"].ToString().Trim();
                                data = FA11Einvoice.EInvoice.EIReplace(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business,FA11Einvoice.EInfo.urlPortalService,
                                FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern,
                                serial, so_ct_dc, chung_thuc, InvData.data, gw_type, functionID, (M_SD_TOKEN.Equals("0") ? false : true),
                                FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, sttForUpdateData, so_ct_dc, Type_HD, patternCur, serialCur);
                            }
                            else
                                data = FA11Einvoice.EInvoice.EIReplace(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, so_ct_dc, chung_thuc, InvData.data, gw_type, functionID, (M_SD_TOKEN.Equals("0") ? false : true), FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, sttForUpdateData, so_ct_dc, Type_HD);
                        }
                        catch (Exception ex)
                        {
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        // Errors follow the same rule as adjustments: release, message, partner 4
                        // code check, header written back, return.
                        if (data.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                            if (FA11Einvoice.EInfo.Partner.Equals(4))
                            {
                                if (!errCodeNotInList.Any(x => data.Tables[0].Rows[0][0].ToString().Trim().Equals(x)))
                                {
                                    ma_hddt = 1;
                                }
                            }
                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                            chekacc = false;
                            return;
                        }
                        else
                        {

                            if (FA11Einvoice.EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }

                            // A successful replacement records the returned invoice first and only
                            // then changes the replaced voucher.
                            tb = data.Tables[1];
                            if (tb.Columns.Contains("xml_inv"))
                                UpdateXML(stt_rec, tb.Rows[0]["xml_inv"].ToString(), GetHashFromString(tb.Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), stt_rec_in_cur);

                            pattern_for_update = tb.Rows[0]["mau_hddt"].ToString().Trim();
                            serial_for_update = tb.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt_for_update = tb.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec_for_update = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                            inv_state_hddt = st;
                            sl_in = 1;

                            if (tb.Columns.Contains("ma_hddt"))
                            {
                                string cmdmahd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                cmd = new SqlCommand(cmdmahd);
                                cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = tb.Rows[0]["ma_hddt"].ToString().Trim();
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                JalroTra.Sql.ExcuteNonQuery(cmd);
                            }

                            chekacc = true;
                            // With the isdelete_voucher column present, the replaced voucher gets
                            // status 3 and is posted again only when the flag is true. Without the
                            // column, this happens every time. A DBNull flag makes the cast throw
                            // into the outer catch after the XML and ma_hddt writes have been
                            // made.
                            if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                            {
                                if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                {
                                    if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"] == true)
                                    {
                                        cmd = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                        JalroTra.Sql.ExcuteNonQuery(cmd);
                                        Post(0, mactThaythe, sttThayThe);
                                    }
                                }
                            }
                            else
                            {
                                cmd = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                JalroTra.Sql.ExcuteNonQuery(cmd);
                                Post(0, mactThaythe, sttThayThe);
                            }
                        }
                        #endregion
                        break;
                    case 9:
                        #region Destroy
                        // isCancelEInvoice is set at the start of every cancel, and nothing in
                        // this method clears it.
                        bool isSkip = false;
                        isCancelEInvoice = true;
                        // For books that pass CheckND51, CheckQS checks the book against the
                        // voucher date as yyyyMMdd and the user. Result 1 or 2 shows a message and
                        // skips the cancel, and any other result lets it go on. A user_id above
                        // 32767 makes Convert.ToInt16 throw into the outer catch.
                        if (CheckND51(InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                var res = CheckQS(InvData.TablePH.Rows[0]["ma_qs"].ToString(), DateTime.Parse(InvData.TablePH.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                if (res == 1)
                                {
                                    Msg.Show(460, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    isSkip = true;
                                }
                                else if (res == 2)
                                {
                                    Msg.Show(4658, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    isSkip = true;
                                }
                            }
                        }
                        // The voucher is cancelled locally, with state 8 and posting, before the
                        // service is called. Failures after this point write the old state back.
                        if (!isSkip)
                        {
                            try
                            {
                                if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                {
                                    // s starts at 3. When isdelete_voucher is false, s takes the
                                    // header's status, but a status that int.TryParse cannot read
                                    // sets s to 0, not 3. For example, an empty status writes
                                    // status 0.
                                    int s = 3;
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                    {
                                        if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"] == false)
                                            int.TryParse(InvData.TablePH.Rows[0]["status"].ToString().Trim(), out s);
                                    }

                                    // The header gets state 8 and status s before Post. When the
                                    // voucher is kept, the same write repeats after Post, so Post
                                    // cannot leave a different state or status.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, s);
                                    Post(0, VoucherCode, stt_rec);

                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                    {
                                        if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"] == false)
                                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, s);
                                    }

                                    // InsertDelVoucher records whether the voucher itself is
                                    // deleted, "1" when isdelete_voucher is true and "0"
                                    // otherwise.
                                    chekacc = true;
                                    var delVoucher = "0";
                                    if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"] == true)
                                        delVoucher = "1";
                                    InsertDelVoucher(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), delVoucher);
                                }
                                else
                                {
                                    // hủy chứng từ
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, 3);
                                    Post(0, VoucherCode, stt_rec);
                                    chekacc = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the local cancel is logged. With chekacc false,
                                // the service call and the final block are skipped.
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                ErrorLog.CatchMessage(ex);
                            }
                            if (chekacc)
                            {
                                // Pattern, serial and number are read again from the header table
                                // after the local cancel. Both the shared pattern and serial and
                                // the *_for_update values get them. The number is stored trimmed
                                // here and padded in the final block.
                                cmd = new SqlCommand(string.Format("select mau_hddt, so_seri_hddt, so_ct_hddt from {0} where stt_rec=@stt_rec", InvData.TablePH.DefaultView[0]["m_phdbf"].ToString().Trim()));
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.DefaultView[0]["stt_rec"].ToString();
                                tb = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                                pattern = string.Empty;
                                serial = string.Empty;
                                so_ct_dc = string.Empty;
                                if (tb.Rows.Count > 0)
                                {
                                    pattern_for_update = pattern = tb.Rows[0]["mau_hddt"].ToString().Trim();
                                    serial_for_update = serial = tb.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    so_ct_hddt_for_update = so_ct_dc = tb.Rows[0]["so_ct_hddt"].ToString().Trim();
                                }
                                else
                                {
                                    Unlock_Released(getTagHDDT);
                                    chekacc = false;
                                    return;
                                }

                                if (chekacc)
                                {
                                    // A failed save of the cancellation details stops the cancel:
                                    // the header gets its state back and the error is passed on.
                                    try { UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], (int)SysObj.UserInfo.Rows[0]["user_id"], true); }
                                    catch { updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus); throw; }
                                }

                                // Gửi hủy hoá đơn HDDT
                                string stt_rec_hdbe = string.Empty;
                                try
                                {
                                    functionID = 9;
                                    // functionID 9 is sent to the service. The certificate is
                                    // passed only for partner 4 in token mode, and null otherwise.
                                    data = FA11Einvoice.EInvoice.EIDestroy(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, InvData.data, functionID, (M_SD_TOKEN.Equals("0") ? false : true), FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, stt_rec, Type_HD, FA11Einvoice.EInfo.Partner == 4 && M_SD_TOKEN == "1" ? chung_thuc : null);
                                }
                                catch (Exception ex)
                                {
                                    // A thrown cancel writes back the state and status read at the
                                    // start and marks the cancel details as failed through
                                    // UpdateDestroyInfo with false.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Information);
                                    chekacc = false;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    Unlock_Released(getTagHDDT);
                                    UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], (int)SysObj.UserInfo.Rows[0]["user_id"], false);
                                    return;
                                }
                                // On a reported error, partner 4 keeps state 8 unless the code is
                                // in errCodeNotInList. For example, a code absent from the list
                                // writes 8 with oldStatus, while a listed code writes back the
                                // original state.
                                if (data.Tables[0].Rows.Count > 0)
                                {
                                    Msg.Show(data.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);

                                    if (FA11Einvoice.EInfo.Partner.Equals(4))
                                    {
                                        if (!errCodeNotInList.Any(x => data.Tables[0].Rows[0][0].ToString().Trim().Equals(x)))
                                        {
                                            ma_hddt = 8;
                                        }
                                    }
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), ma_hddt, oldStatus);
                                    UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], (int)SysObj.UserInfo.Rows[0]["user_id"], false);
                                    chekacc = false;
                                    return;
                                }
                                // The returned XML is stored only when table 1 has an xml_inv
                                // column. Partner 3 skips it.
                                if (data.Tables[1].Columns.Contains("xml_inv"))
                                {
                                    if (FA11Einvoice.EInfo.Partner != 3)
                                        UpdateXML(stt_rec, data.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(data.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), data.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), stt_rec_in_cur);
                                }
                                // Success records state 9 in the final block.
                                chekacc = true;
                                inv_state_hddt = st;
                            }
                        }
                        else
                            chekacc = false;
                        #endregion
                        break;
                    default:
                        break;
                }
                // Only branches that finished successfully reach this block, and each has set the
                // *_for_update values.
                if (chekacc)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Update_hddt";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = VoucherCode;
                    cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = pattern_for_update;
                    cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = serial_for_update;
                    // The number is padded again to the so_ct width. Values from the Destroy
                    // region were trimmed and gain their padding here. Values already at or past
                    // the width are left unchanged.
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt_for_update.PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    if (FA11Einvoice.EInfo.Partner == 1)
                    {
                        // For partner 1, the system variable M_UPDATE_NGAY_VNPT "1" sets the
                        // shared reUpdateNgayHT to 1. Nothing in this method sets it back.
                        string sysUpdate = ((object)JalroTra.StartupBase.SysObj.GetSysVar("M_UPDATE_NGAY_VNPT")).ToString().Trim();
                        if (sysUpdate.Equals("1"))
                            reUpdateNgayHT = 1;
                    }
                    cmd.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                    cmd.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");
                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                    cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                    // Adjustments and replacements are stored as state 2, and other operations as
                    // inv_state_hddt. For example, st 4 writes 2, a cancel writes 9, and a partner
                    // 1 import-only run writes 1.
                    cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st == 3 == true || st == 4 == true ? 2 : inv_state_hddt;
                    cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = FA11Einvoice.EInfo.Partner;
                    // Partner 7 receives an extra @isUpdate_dmqs of 0.
                    if (FA11Einvoice.EInfo.Partner == 7)
                        cmd.Parameters.Add("@isUpdate_dmqs", SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = inv_issued_date;
                    cmd.Parameters.Add("@isNotSuccess", SqlDbType.Bit).Value = false;
                    // @drd_hddt is sent only when the header has that column, as true when its
                    // value is "1".
                    if (InvData.TablePH.Columns.Contains("drd_hddt"))
                        cmd.Parameters.Add("@drd_hddt", SqlDbType.Bit).Value = InvData.TablePH.DefaultView[0]["drd_hddt"].ToString().Trim() == "1" ? true : false;
                    JalroTra.Sql.ExcuteNonQuery(cmd);
                    // isSuccess is set before the follow-up updates, so an exception in them still
                    // leaves it true.
                    isSuccess = true;

                    // After the invoice is recorded, the voucher that was adjusted, replaced or
                    // cancelled against gets its own state update.
                    switch (st)
                    {
                        case 3:
                            // Characters two to four of sttDieuChinh pick the table whose row gets
                            // the new state. LTRIM(STR(n)) writes the number as text, so 3 becomes
                            // "3". CONVERT styles 112 and 108 give the date as yyyymmdd and the
                            // time as hh:mi:ss.
                            string prefixHDDT = sttDieuChinh.Substring(1, 3);
                            switch (prefixHDDT)
                            {
                                case "HD7":
                                case "PX7":
                                case "PXD":
                                case "PXE":
                                case "PXV":
                                    // These prefixes update the table stored in phDieuChinh, which
                                    // the Adjustment region fills from VoucherTable for HD7 and
                                    // PX7.
                                    cmd = new SqlCommand("UPDATE  " + phDieuChinh + @" set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD3":
                                    cmd = new SqlCommand("UPDATE  PH23 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "PNF":
                                    cmd = new SqlCommand("UPDATE  PH76 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD8":
                                    cmd = new SqlCommand("UPDATE  PH28 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD4":
                                    cmd = new SqlCommand("UPDATE  PH24 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD5":
                                    cmd = new SqlCommand("UPDATE  PH25 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HDR":
                                    cmd = new SqlCommand("UPDATE  PH60 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HDA":
                                    cmd = new SqlCommand("UPDATE  PH81 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD1":
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                default:
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                            }
                            // The adjusted voucher is matched by sttDieuChinh in whichever table
                            // was chosen.
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                            JalroTra.Sql.ExcuteNonQuery(cmd);
                            break;
                        case 4:
                            // The replaced voucher's row in phThayThe receives inv_state_hddt,
                            // which is 4 after a successful replacement.
                            cmd = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + inv_state_hddt + "))," +
                                   "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            JalroTra.Sql.ExcuteNonQuery(cmd);
                            break;
                        case 9:
                            // For partner 4, a cancelled adjustment or replacement has its
                            // original invoice looked up and passed to Update_hdb.
                            if (FA11Einvoice.EInfo.Partner == 4)
                            {
                                string stt_recBe = "";
                                string magdActBe = "";
                                string mphThayTheActBe = "";
                                switch (VoucherCode)
                                {
                                    case "HD7":
                                    case "PX7":
                                        stt_recBe = InvData.TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();
                                        magdActBe = InvData.TablePH.Rows[0]["ma_ct_dc"].ToString().Trim();
                                        // VoucherTable is replaced by an empty table, so later
                                        // runs that read its rows find none until it is filled
                                        // again.
                                        VoucherTable = new DataTable();
                                        cmd = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                        cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = magdActBe;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_recBe;
                                        var dt = JalroTra.Sql.ExcuteReader(cmd);
                                        if (dt.Tables[0].Rows.Count > 0) mphThayTheActBe = dt.Tables[0].Rows[0]["ph"].ToString();
                                        break;
                                    case "HD3":
                                    case "HD8":
                                    case "PNF":
                                        // HD3, HD8 and PNF take the original key from the first
                                        // detail row and use voucher code HDA with table ph81.
                                        // HD4, HDR and HD5 use HD1 with ph21.
                                        stt_recBe = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        magdActBe = "HDA";
                                        mphThayTheActBe = "ph81";
                                        break;
                                    case "HD4":
                                    case "HDR":
                                    case "HD5":
                                        stt_recBe = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        magdActBe = "HD1";
                                        mphThayTheActBe = "ph21";
                                        break;
                                    default:
                                        break;
                                }

                                // Update_hdb is called even for voucher codes not listed above, in
                                // which case it gets three empty strings.
                                Update_hdb(stt_recBe, magdActBe, mphThayTheActBe);
                            }
                            break;
                        default:
                            break;
                    }
                    // Cancelled vouchers were already posted during the local cancel, so only the
                    // other operations post here.
                    if (st != 9) {
                        Post(0, VoucherCode, stt_rec);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled above is logged, the lock is released and isSuccess
                // stays as it was when the exception occurred.
                chekacc = false;
                Unlock_Released(getTagHDDT);
                ErrorLog.CatchMessage(ex);
                return;
            }
        }
    }
}
