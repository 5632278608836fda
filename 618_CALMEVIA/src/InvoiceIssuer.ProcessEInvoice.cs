/*
 * Sends one batch of vouchers to an e-invoice provider through FA11Einvoice.EInvoice and records
 * the outcome in the database. ProcessEInvoice checks the connection settings, builds InvData2
 * from DsTrans, then branches on st: 2 imports (EIImportAndPublish or EIImportInv, picked by
 * M_IMPORT_HDDT), 3 calls EIAdjustment, 4 calls EIReplace and 9 calls EIDestroy. Each provider
 * call returns a DataSet whose first table holds an error code and message on failure and whose
 * second table holds the issued invoice rows otherwise. The static field chekacc carries a
 * branch's success into a final pass that runs the Update_hddt stored procedure and follow-up
 * updates per voucher. Fields such as pattern, serial, VoucherCode, sttThayThe, phThayThe,
 * phDieuChinh and VoucherTable are read and written here and by other members of the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using System.Linq;
using SmErrorLib;
using FA11Einvoice;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        #region Đẩy hóa đơn điện tử*

        /// <summary>
        /// Runs one e-invoice action for the vouchers now held in DsTrans; st picks the action (2
        /// import, 3 adjustment, 4 replace, 9 cancel). chung_thuc is the X509 certificate handed to
        /// each provider call. isSuccess is set to true only when the chosen branch leaves chekacc
        /// true and the final bookkeeping loop is entered.
        /// </summary>
        private static void ProcessEInvoice(DataTable daFastSource, int st, X509Certificate2 chung_thuc, out bool isSuccess)
        {
            // Set first so that every early return and the outer catch leave the caller seeing
            // failure unless the final block is reached.
            isSuccess = false;
            SqlCommand sqlCmd;
            DataSet dsResult;
            DataTable dtResult;
            string stt_rec;
            int rc;
            int checkSum;
            string stt_rec0_DC;
            string stt_rec_hddt, so_ct_hddt;
            string so_ct_hddt0;
            // tinh_trang_hddt and status start from the first voucher row; the import branches
            // write them back through updateCho2 when the provider call fails. sl_in is always 1
            // by the time Update_hddt receives it.
            int sl_in, tinh_trang_hddt, current_tinh_trang_hddt;

            int status;
            string ngayhddt;
            try
            {
                // Empty placeholders; in the cancel branch dtResult is never replaced, so the
                // final block takes its row count from TablePH instead.
                dsResult = new DataSet();
                dtResult = new DataTable();
                // With no provider account data loaded, the lock is released and the method stops
                // without showing a message.
                if (EInfo.dsInfor.Tables.Count == 0)
                {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return;
                }
                // Both service URLs must be non-empty before any voucher data is prepared;
                // otherwise the user is told to check the e-invoice account declaration.
                if (EInfo.urlVNPT_Business == string.Empty || EInfo.urlFastService == string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4133, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // checkSum stays 0 and is passed unchanged to the import, adjustment and replace
                // calls.
                stt_rec = string.Empty;
                checkSum = 0;

                // PrepareData receives DsTrans.Copy(), a separate DataSet, so edits made while
                // shaping InvData2 do not reach DsTrans itself.
                InvData2.CreateStruct(st);
                InvData2.PrepareData(DsTrans.Copy(), st);
                // Stops when the cancel action is 1 and the CALMEVIA0 library reported an error.
                if (M_CANCEL_ACTION_HDDT.Equals(1) && isErrorLib0)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4699, "Có lỗi xảy ra trong thư viện phát hành CALMEVIA0.dll!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // For adjustments (st 3) the key comes from the sttDieuChinh field; for other
                // actions it is the first row of TablePH's default view, which follows that view's
                // sort and filter.
                stt_rec = st == 3 ? sttDieuChinh : InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                string so_ct_hddt_ref = string.Empty;
                string mau_hddt_ref = string.Empty;
                string so_seri_hddt_ref = string.Empty;
                // so_ct_hddt is the local voucher number and is passed as the last UpdateXML
                // argument in every branch.
                stt_rec_hddt = InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                so_ct_hddt = InvData2.TablePH.DefaultView[0]["so_ct"].ToString().Trim();
                rc = st;
                sl_in = 1;
                // int.Parse throws on an empty or non-numeric value; that lands in the outer
                // catch, which clears chekacc, releases the lock and logs the error.
                tinh_trang_hddt = int.Parse(InvData2.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                status = int.Parse(InvData2.TablePH.Rows[0]["status"].ToString().Trim());

                // Replaces InvData2.data with the partner-specific data set; all later provider
                // calls send this object.
                InvData2.data = GetDataFromPartner(EInfo.Partner, st, InvData2.data);

                // Only for ISSUE: an option table that has rows but a blank value in its first row
                // stops here, while an empty option table passes the check.
                if (Type_HD.Equals("ISSUE"))
                {
                    if (InvData2.data.Tables["option"].Rows.Count > 0)
                        if (string.IsNullOrEmpty(InvData2.data.Tables["option"].Rows[0]["value"].ToString().Trim()))
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(46952, "Khai báo loại hóa đơn trên portal không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                }

                // The branches share one result contract: Tables[0] with rows means the provider
                // reported an error (code in column 0, message in column 1); otherwise Tables[1]
                // lists the issued invoices, one row per voucher.
                switch (st)
                {
                    // insert inv
                    case 2:
                        // M_IMPORT_HDDT 0 imports and publishes in one call; 1 only imports
                        // through EIImportInv.
                        switch (M_IMPORT_HDDT)
                        {
                            case 0:
                                // Marks the vouchers with 1 before the call, so if the call throws
                                // they already hold that value; the branches below write the final
                                // value.
                                updateCho2(InvData2.TablePH, 1, status);
                                try
                                {
                                    int importAndPublishInv = 0;
                                    string keyInvoiceNoForImportExtTable = string.Empty;
                                    // Token use is on for any M_SD_TOKEN other than "0". Example:
                                    // "0" gives false, while "1" or "2" give true.
                                    dsResult = FA11Einvoice.EInvoice.EIImportAndPublish(EInfo.Partner, EInfo.proxyServer,
                                        EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password
                                        , pattern, serial, chung_thuc, InvData2.data, importAndPublishInv, checkSum,
                                        M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey,
                                        M_LAN, Type_HD);
                                }
                                catch (Exception ex)
                                {

                                    // A thrown call counts as failure: the vouchers are written
                                    // with 1, the lock is released and nothing further runs.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    tinh_trang_hddt = 1;
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, status);
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // Provider error reply: the message is shown; if no entry of
                                // errCodeNotInList satisfies IsErrorCode for the returned code,
                                // the vouchers are set to 1, otherwise the value read from the
                                // first TablePH row is written back unchanged.
                                if (dsResult.Tables[0].Rows.Count > 0)
                                {
                                    ErrorCodeTester errorCodeTester = new ErrorCodeTester();
                                    Msg.Show(dsResult.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    errorCodeTester.error_code = dsResult.Tables[0].Rows[0][0].ToString().Trim();
                                    if (!errCodeNotInList.Any(errorCodeTester.IsErrorCode))
                                    {
                                        tinh_trang_hddt = 1;
                                    }
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, status);
                                    chekacc = false;
                                }
                                else if (EInfo.IsPreview == 1)
                                {
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, status);
                                    chekacc = false;
                                }
                                else
                                {
                                    // Success path: the issued invoice rows; chekacc true hands
                                    // them to the final bookkeeping block.
                                    dtResult = dsResult.Tables[1];
                                    // The XML of the first result row is stored once with its
                                    // hash, under the invoice number padded left with spaces to
                                    // the so_ct column width. Example: width 12 and number "123"
                                    // give nine spaces followed by "123".
                                    if (dtResult.Columns.Contains("xml_inv"))
                                    {
                                        string hash2 = GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString());
                                        UpdateXML("", dtResult.Rows[0]["xml_inv"].ToString(), hash2, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                            dtResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                                    }

                                    // Row i of the result is paired with row i of TablePH, so both
                                    // must list the vouchers in the same order and TablePH needs
                                    // at least as many rows as the result.
                                    for (int i = 0; i < dtResult.Rows.Count; i++)
                                    {
                                        //Update bảng phieu banh
                                        if (dtResult.Columns.Contains("ma_hddt"))
                                        {
                                            // The table name comes from the row's m_phdbf column
                                            // and is formatted into the SQL text; only ma_hddt and
                                            // stt_rec are bound as parameters.
                                            string sqlscript = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec"
                                            , InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                            SqlCommand updateCmd = new SqlCommand(sqlscript);
                                            updateCmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtResult.Rows[i]["ma_hddt"].ToString().Trim();
                                            updateCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                            Sql.ExcuteNonQuery(updateCmd);
                                        }
                                        // Every voucher's log entry receives the hash of the first
                                        // result row's XML, whatever i is.
                                        UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString()));
                                    }
                                    chekacc = true;
                                }
                                break;
                            case 1:
                                // Both credential pairs passed to EIImportInv end up holding
                                // EInfo.serviceUser and EInfo.servicePass.
                                string serviceUser = string.Empty;
                                string servicePassword = string.Empty;
                                serviceUser = EInfo.serviceUser;
                                servicePassword = EInfo.servicePass;
                                try
                                {
                                    // Here token use is on only when M_SD_TOKEN is exactly "1", so
                                    // a value such as "2" gives true in the import-and-publish
                                    // call but false here.
                                    dsResult = FA11Einvoice.EInvoice.EIImportInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.serviceUser, EInfo.servicePass, serviceUser, servicePassword, InvData2.data, checkSum, M_SD_TOKEN.Equals("1") ? true : false, Type_HD);
                                }
                                catch (Exception ex)
                                {
                                    // Same failure handling as the import-and-publish call:
                                    // vouchers set to 1, lock released, method left.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    tinh_trang_hddt = 1;
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, status);
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                if (dsResult.Tables[0].Rows.Count > 0)
                                {
                                    // Any exception while showing or writing the error only clears
                                    // chekacc; the switch then ends and the final block is
                                    // skipped.
                                    try
                                    {
                                        ErrorCodeVerifier errorCodeVerifier = new ErrorCodeVerifier();
                                        Msg.Show(dsResult.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        errorCodeVerifier.error_code = dsResult.Tables[0].Rows[0][0].ToString().Trim();
                                        // Same rule as the other import path, tested with
                                        // IsSameErrorCode: a code matched by no entry of
                                        // errCodeNotInList sets the vouchers to 1.
                                        if (!errCodeNotInList.Any(errorCodeVerifier.IsSameErrorCode))
                                        {
                                            tinh_trang_hddt = 1;
                                        }
                                        updateCho2(InvData2.TablePH, tinh_trang_hddt, status);
                                        chekacc = false;
                                    }
                                    catch
                                    {
                                        chekacc = false;
                                    }
                                }
                                else
                                {
                                    // Success path for the plain import; it stores the XML and
                                    // ma_hddt the same way as the import-and-publish path.
                                    dtResult = dsResult.Tables[1];
                                    if (dtResult.Columns.Contains("xml_inv"))
                                    {
                                        string hash2 = GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString());
                                        UpdateXML("", dtResult.Rows[0]["xml_inv"].ToString(), hash2, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                            dtResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                                    }
                                    // Log entry first, then ma_hddt, per voucher; rows are again
                                    // paired with TablePH by index.
                                    for (int i = 0; i < dtResult.Rows.Count; i++)
                                    {
                                        UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString()));
                                        if (dtResult.Columns.Contains("ma_hddt"))
                                        {
                                            string sqlscript = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec"
                                            , InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                            SqlCommand updateCmd = new SqlCommand(sqlscript);
                                            updateCmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtResult.Rows[i]["ma_hddt"].ToString().Trim();
                                            updateCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                            Sql.ExcuteNonQuery(updateCmd);
                                        }
                                    }
                                    chekacc = true;
                                }
                                break;
                        }
                        break;

                    // Adjustment: the original invoice named by stt_rec_hdb is looked up so its
                    // pattern, serial, number and date can be passed to EIAdjustment. String1
                    // starts at 3 and is the mode passed to the provider.
                    case 3:
                        VoucherCode = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        int String1 = 3;
                        // ph21 is read for HD4, HD5 and HDR; every other code, HD3, PNF and HD8
                        // included, reads ph81.
                        sqlCmd = new SqlCommand(VoucherCode == "HD4" || VoucherCode == "HD5" || VoucherCode == "HDR" ? @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec"
                            : (VoucherCode == "HD3" || VoucherCode == "PNF" || VoucherCode == "HD8") ? @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec"
                            : @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec");
                        sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        // When the original is not found the table is empty, leaving pattern and
                        // serial as they were and the reference number and date empty.
                        DataTable dthddt = Sql.ExcuteReader(sqlCmd).Tables[0];
                        so_ct_hddt0 = string.Empty;
                        string ngay_ct_xdinh = string.Empty;

                        if (dthddt.Rows.Count > 0)
                        {
                            // pattern and serial are taken from the database only while the fields
                            // are still empty, so values already set elsewhere take priority. The
                            // date is parsed under the current culture and rewritten as
                            // yyyy-MM-dd.
                            pattern = pattern == string.Empty ? dthddt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dthddt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct_hddt0 = dthddt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_ct_xdinh = DateTime.Parse(dthddt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // Kiem tra hóa đơn điều chỉnh tổng thể

                        if (VoucherCode.Equals("HD7") || VoucherCode.Equals("PX7"))
                        {
                            // HD7 and PX7 use mode 4 and take their reference from VoucherTable.
                            // Because pattern and serial may already be filled from dthddt, in
                            // that case only the number, date, stt_rec and phDieuChinh change.
                            String1 = 4;

                            if (VoucherTable.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? VoucherTable.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? VoucherTable.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                so_ct_hddt0 = VoucherTable.Rows[0]["so_ct_hddt"].ToString().Trim();
                                ngay_ct_xdinh = DateTime.Parse(VoucherTable.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                stt_rec = sttDieuChinh;
                                // phDieuChinh set here names the table that the final block
                                // updates for HD7 and PX7.
                                phDieuChinh = VoucherTable.Rows[0]["ph"].ToString();
                            }
                        }

                        // Partners 2 and 6 receive the reference in four columns of the first
                        // Master row, which must already exist in InvData2.data.
                        if (EInfo.Partner.Equals(2) || EInfo.Partner.Equals(6))
                        {
                            InvData2.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData2.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData2.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_hddt0;
                            InvData2.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_ct_xdinh;
                        }

                        // Partner 4 receives the reference as option rows: originalInvoice from
                        // FInvoice.GetKeySearch(stt_rec), then an adjustmentType code.
                        if (EInfo.Partner == 4)
                        {
                            InvData2.TableOption.Rows.Add("originalInvoice", FA11Einvoice.FInvoice.GetKeySearch(stt_rec));
                            // HD3, HD4, PNF and HD5 map to "1"; HD8 and HDR to "2"; HD7 and PX7
                            // depend on the direction flags; any other code adds no adjustmentType
                            // row.
                            switch (VoucherCode)
                            {
                                case "HD3":
                                case "HD4":
                                case "PNF":
                                case "HD5":
                                    InvData2.TableOption.Rows.Add("adjustmentType", "1");
                                    break;
                                case "HD8":
                                case "HDR":
                                    InvData2.TableOption.Rows.Add("adjustmentType", "2");
                                    break;
                                case "HD7":
                                case "PX7":
                                    // Example: is_dc_tang "1" gives "2" even when is_dc_giam is
                                    // also "1"; neither flag "1", or either column missing, gives
                                    // "3".
                                    if (InvData2.TablePH.Columns.Contains("is_dc_tang") && InvData2.TablePH.Columns.Contains("is_dc_giam"))
                                    {
                                        if (InvData2.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                        {
                                            InvData2.TableOption.Rows.Add("adjustmentType", "2");
                                        }
                                        else if (InvData2.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                        {
                                            InvData2.TableOption.Rows.Add("adjustmentType", "1");
                                        }
                                        else
                                        {
                                            InvData2.TableOption.Rows.Add("adjustmentType", "3");
                                        }
                                    }
                                    else
                                    {
                                        InvData2.TableOption.Rows.Add("adjustmentType", "3");
                                    }
                                    break;
                            }
                        }
                        try
                        {
                            // String1 (3, or 4 for HD7/PX7) and stt_rec (sttDieuChinh, or the
                            // VoucherTable key) tell the provider what is being adjusted.
                            dsResult = FA11Einvoice.EInvoice.EIAdjustment(EInfo.Partner, EInfo.proxyServer,
                                        EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password
                                        , pattern, serial, so_ct_hddt0, chung_thuc, InvData2.data, String1, checkSum,
                                        M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey,
                                        M_LAN, stt_rec);
                        }
                        catch (Exception ex)
                        {
                            // A thrown adjustment call leaves the voucher rows untouched; only the
                            // lock is released.
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        // Provider error for an adjustment: the message is shown and the method
                        // stops; unlike the import paths, no voucher status is rewritten.
                        if (dsResult.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(dsResult.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        else if (EInfo.IsPreview == 1)
                        {
                            chekacc = false;
                            return;
                        }
                        else
                        {
                            // Success path for the adjustment: the XML, ma_hddt and log entries
                            // are stored as in the import paths.
                            dtResult = dsResult.Tables[1];

                            if (dtResult.Columns.Contains("xml_inv"))
                            {
                                string hash2 = GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString());
                                UpdateXML("", dtResult.Rows[0]["xml_inv"].ToString(), hash2, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                    dtResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                            }


                            // Result rows map to TablePH rows by index; the _ref values set here
                            // are read again from the result copy in the final block before
                            // Update_hddt uses them.
                            for (int i = 0; i < dtResult.Rows.Count; i++)
                            {
                                mau_hddt_ref = dtResult.Rows[i]["mau_hddt"].ToString().Trim();
                                so_seri_hddt_ref = dtResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt_ref = dtResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec_hddt = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                                rc = st;
                                sl_in = 1;
                                if (dtResult.Columns.Contains("ma_hddt"))
                                {
                                    string sqlscript = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec"
                                    , InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                    SqlCommand updateCmd = new SqlCommand(sqlscript);
                                    updateCmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtResult.Rows[i]["ma_hddt"].ToString().Trim();
                                    updateCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(updateCmd);
                                }
                                UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString()));
                            }
                            chekacc = true;
                        }
                        break;

                    // replace
                    case 4:
                        // Replace uses mode 1. The replacement link is read from dmpxtt for ISSUE
                        // and from dmhdtt otherwise, joined to dmct to get the replaced voucher's
                        // table names.
                        VoucherCode = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        String1 = 1;
                        stt_rec0_DC = string.Empty;
                        string type_inv_ref = string.Empty;
                        sqlCmd = new SqlCommand(@"SELECT stt_rec0,ngay_ct0, so_ct1,b.ma_ct,m_phdbf,m_ctdbf FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " a inner join dmct b on a.ma_ct=b.ma_ct WHERE stt_rec1=@stt_rec");
                        sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                        DataTable tbdmhddt = Sql.ExcuteReader(sqlCmd).Tables[0];
                        string dnp = string.Empty;
                        string fkey = "";
                        string ma_ct_thaythe = "";
                        // Only the first link row is used. With no row, sttThayThe and phThayThe
                        // are not reset here and keep the values they already held.
                        if (tbdmhddt.Rows.Count > 0)
                        {
                            sttThayThe = tbdmhddt.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = tbdmhddt.Rows[0]["m_phdbf"].ToString().Trim();
                            fkey = tbdmhddt.Rows[0]["m_ctdbf"].ToString().Trim();
                            ma_ct_thaythe = tbdmhddt.Rows[0]["ma_ct"].ToString().Trim();
                            type_inv_ref = tbdmhddt.Rows[0]["so_ct1"].ToString().Trim();
                            stt_rec0_DC = sttThayThe;
                        }

                        // CheckPhanBo returning 1 blocks the replace before any provider call is
                        // made.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(1124, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        string ngay_ct_xdinh1 = string.Empty;
                        // phThayThe, taken from dmct.m_phdbf, is concatenated into the SQL text as
                        // a table name; only the key is a parameter.
                        sqlCmd = new SqlCommand(@"select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        DataTable dthddt1 = Sql.ExcuteReader(sqlCmd).Tables[0];
                        so_ct_hddt0 = string.Empty;
                        // Unlike the adjustment branch, pattern and serial are overwritten
                        // whenever the replaced invoice is found.
                        if (dthddt1.Rows.Count > 0)
                        {
                            pattern = dthddt1.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dthddt1.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt0 = dthddt1.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_ct_xdinh1 = DateTime.Parse(dthddt1.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // Partner 4 points to the replaced voucher's key and uses adjustmentType
                        // "4".
                        if (EInfo.Partner == 4)
                        {
                            InvData2.TableOption.Rows.Add("originalInvoice", FA11Einvoice.FInvoice.GetKeySearch(stt_rec0_DC));
                            InvData2.TableOption.Rows.Add("adjustmentType", "4");
                        }
                        // Cleared before the call so that only the success path below can set it.
                        chekacc = false;
                        try
                        {
                            // so_ct_hddt0 is passed twice: once as the reference number and once
                            // after stt_rec0_DC.
                            dsResult = FA11Einvoice.EInvoice.EIReplace(EInfo.Partner, EInfo.proxyServer,
                                        EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password
                                        , pattern, serial, so_ct_hddt0, chung_thuc, InvData2.data, String1, checkSum,
                                        M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey,
                                        M_LAN, stt_rec0_DC, so_ct_hddt0, Type_HD);
                        }
                        catch (Exception ex)
                        {
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        // Provider error for a replace: the method stops before the replaced
                        // voucher's status is changed below.
                        if (dsResult.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(dsResult.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        else if (EInfo.IsPreview == 1)
                        {
                            chekacc = false;
                            return;
                        }
                        else
                        {
                            dtResult = dsResult.Tables[1];
                            if (dtResult.Columns.Contains("xml_inv"))
                            {
                                string hash2 = GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString());
                                UpdateXML("", dtResult.Rows[0]["xml_inv"].ToString(), hash2, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                    dtResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                            }

                            for (int i = 0; i < dtResult.Rows.Count; i++)
                            {
                                mau_hddt_ref = dtResult.Rows[i]["mau_hddt"].ToString().Trim();
                                so_seri_hddt_ref = dtResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt_ref = dtResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec_hddt = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                                rc = st;
                                sl_in = 1;
                                if (dtResult.Columns.Contains("ma_hddt"))
                                {
                                    string sqlscript = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec"
                                    , InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                    SqlCommand updateCmd = new SqlCommand(sqlscript);
                                    updateCmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtResult.Rows[i]["ma_hddt"].ToString().Trim();
                                    updateCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(updateCmd);
                                }
                                UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtResult.Rows[0]["xml_inv"].ToString()));
                            }
                            chekacc = true;

                        }
                        // Reached only after a successful replace, since the error and preview
                        // branches return: the replaced voucher's status is set to 3 in its own
                        // table.
                        sqlCmd = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                        sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        Sql.ExcuteNonQuery(sqlCmd);

                        // Posts each new invoice number against the replaced voucher; the final
                        // block posts it again against the new voucher.
                        for (int i = 0; i < dtResult.Rows.Count; i++)
                        {
                            Post2(dtResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), ma_ct_thaythe, sttThayThe);
                        }
                        break;


                    //step 9 huy hoa don

                    case 9:
                        // Cancel: isCancelEInvoice is set before any check, and err blocks the
                        // cancel when the book check fails.
                        bool err = false;
                        isCancelEInvoice = true;
                        // The book check runs only when CheckND51 accepts the first row's ma_qs.
                        if (CheckND51(InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData2.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData2.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                // yyyyMMdd strings sort in the same order as the dates they
                                // encode, so Min and Max over the strings give the earliest and
                                // latest voucher dates.
                                string ngay_ct_min = InvData2.TablePH.Rows.Cast<DataRow>().Min(x => DateTime.Parse(x["ngay_ct"].ToString()).ToString("yyyyMMdd"));
                                // CheckQS is called with the earliest date; if it returns neither
                                // 1 nor 2 and the batch spans more than one date, the latest date
                                // is checked and that result decides.
                                int check = CheckQS(InvData2.TablePH.Rows[0]["ma_qs"].ToString(),
                                    ngay_ct_min, Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                if (check != 1 && check != 2)
                                {
                                    string ngay_ct_max = InvData2.TablePH.Rows.Cast<DataRow>().Max(x => DateTime.Parse(x["ngay_ct"].ToString()).ToString("yyyyMMdd"));
                                    if (ngay_ct_min != ngay_ct_max)
                                        check = CheckQS(InvData2.TablePH.Rows[0]["ma_qs"].ToString(),
                                        ngay_ct_max, Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                }
                                // 1 and 2 are the two rejecting results, each with its own
                                // message; any other value lets the cancel go on.
                                if (check == 1)
                                {
                                    Msg.Show(460, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    err = true;
                                }
                                else if (check == 2)
                                {
                                    Msg.Show(465, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    err = true;
                                }
                            }
                        }
                        if (!err)
                        {
                            // Snapshot of each row's key, table, tinh_trang_hddt and status, taken
                            // before the local cancel writes. updateCho3 uses it to put the rows
                            // back if a later step fails or the provider rejects the cancel.
                            List<object[]> infoResult = InvData2.TablePH.AsEnumerable().Select(x => new object[] { x["stt_rec"], x["m_phdbf"], x["tinh_trang_hddt"], x["status"] }).ToList();
                            bool isSaved = false;
                            try
                            {
                                // isdelete_voucher is optional; when the column is absent, every
                                // row passes 3 to updateCho.
                                bool columnExist = false;
                                if (InvData2.TablePH.Columns.Contains("isdelete_voucher"))
                                    columnExist = true;

                                foreach (DataRow row in InvData2.TablePH.Rows)
                                {
                                    // Example: with isdelete_voucher false and status "5", 5 is
                                    // passed; with a blank status TryParse fails and passes 0;
                                    // with the column absent or the flag true, 3 is passed.
                                    current_tinh_trang_hddt = 3;
                                    if (columnExist && !(bool)row["isdelete_voucher"])
                                        int.TryParse(row["status"].ToString().Trim(), out current_tinh_trang_hddt);
                                    // Each row is updated with 8 and posted with mode 0 before the
                                    // provider is called; infoResult holds the values to restore
                                    // if the cancel does not go through.
                                    updateCho(row["stt_rec"].ToString().Trim(), row["m_phdbf"].ToString().Trim(), 8, current_tinh_trang_hddt);
                                    Post(0, row["ma_ct"].ToString().Trim(), row["stt_rec"].ToString().Trim());
                                    // Setting chekacc true inside the loop lets the detail save
                                    // and the provider call below run.
                                    chekacc = true;

                                    if (columnExist)
                                    {
                                        var getDelVoucherStatus = "0";
                                        if ((bool)row["isdelete_voucher"])
                                            getDelVoucherStatus = "1";
                                        // Records whether the voucher itself is to be deleted: "1"
                                        // when isdelete_voucher is true, "0" otherwise.
                                        InsertDelVoucher(row["stt_rec"].ToString().Trim(), getDelVoucherStatus);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the loop, such as an isdelete_voucher value that
                                // cannot be cast to bool, restores every row from infoResult,
                                // releases the lock and logs; the provider is then not called
                                // because chekacc is false.
                                chekacc = false;
                                updateCho3(infoResult);
                                Unlock_Released(getTagHDDT);
                                ErrorLog.CatchMessage(ex);
                            }
                            if (chekacc)
                            {
                                // A failed save of the cancellation details stops the cancel:
                                // the rows get their state back and the error is passed on.
                                try { UpdateDestroyInfoHL(InvData2.TablePH, true); }
                                catch { updateCho3(infoResult); throw; }
                            }
                            if (chekacc)
                            {
                                // destroyDetailReason stays empty and is what EIDestroy receives
                                // as the detail reason.
                                var destroyDetailReason = string.Empty;

                                try
                                {

                                    // EIDestroy receives 9 as its step value and the certificate
                                    // as its last argument.
                                    dsResult = FA11Einvoice.EInvoice.EIDestroy(EInfo.Partner, EInfo.proxyServer,
                                        EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password
                                        , InvData2.data, 9, M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey,
                                        M_LAN, destroyDetailReason, Type_HD, chung_thuc);
                                }
                                catch (Exception ex)
                                {
                                    // A thrown cancel call restores the rows, releases the lock
                                    // and saves the cancellation details again with false.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    updateCho3(infoResult);
                                    Unlock_Released(getTagHDDT);
                                    UpdateDestroyInfoHL(InvData2.TablePH, false);
                                    return;
                                }

                                // Provider rejected the cancel: for partner 4, a code matched by
                                // no entry of errCodeNotInList puts the rows back with 8 instead
                                // of their saved value; every other case restores the snapshot as
                                // saved.
                                if (dsResult.Tables[0].Rows.Count > 0)
                                {
                                    DestroyErrorInfo destroyErrorInfo = new DestroyErrorInfo();
                                    Msg.Show(dsResult.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    destroyErrorInfo.error_code = string.Empty;
                                    if (EInfo.Partner.Equals(4))
                                    {
                                        destroyErrorInfo.error_code = dsResult.Tables[0].Rows[0][0].ToString().Trim();
                                        if (!errCodeNotInList.Any(destroyErrorInfo.EqualsErrorCode))
                                        {
                                            tinh_trang_hddt = 8;
                                            updateCho3(infoResult, tinh_trang_hddt);
                                        }
                                        else
                                            updateCho3(infoResult);
                                    }
                                    else
                                        updateCho3(infoResult);
                                    chekacc = false;
                                    UpdateDestroyInfoHL(InvData2.TablePH, false);
                                    return;
                                }

                                // A cancel reply may carry XML per invoice; each is stored under
                                // its own key column, not under an empty key.
                                if (dsResult.Tables[1].Columns.Contains("xml_inv"))
                                {
                                    foreach (DataRow dr in dsResult.Tables[1].Rows)
                                    {
                                        UpdateXML(dr["key"].ToString(), dr["xml_inv"].ToString(), GetHashFromString(dr["xml_inv"].ToString()),
                                            InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                            dr["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                                    }
                                }
                                chekacc = true;
                                // rc becomes 9, which Update_hddt receives as tinh_trang_hddt for
                                // cancels.
                                rc = st;
                            }
                        }
                        else chekacc = false;
                        break;
                }
                // Final bookkeeping for any action that ended with chekacc true.
                if (chekacc)
                {
                    // For st 9 dtResult is still the empty table made at the start, so the count
                    // and the invoice references come from TablePH, whose pattern column is
                    // mau_hd.
                    DataTable infoInvoice = dtResult.Copy();
                    int count = infoInvoice.Rows.Count;
                    if (st == 9)
                        count = InvData2.TablePH.Rows.Count;

                    isSuccess = true;
                    for (int i = 0; i < count; i++)
                    {
                        if (st == 9)
                        {
                            mau_hddt_ref = InvData2.TablePH.Rows[i]["mau_hd"].ToString().Trim();
                            so_seri_hddt_ref = InvData2.TablePH.Rows[i]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt_ref = InvData2.TablePH.Rows[i]["so_ct_hddt"].ToString().Trim();
                            ngayhddt = InvData2.TablePH.Rows[i]["ngay_hddt"].ToString().Trim();
                        }
                        else
                        {
                            mau_hddt_ref = infoInvoice.Rows[i]["mau_hddt"].ToString().Trim();
                            so_seri_hddt_ref = infoInvoice.Rows[i]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt_ref = infoInvoice.Rows[i]["so_ct_hddt"].ToString().Trim();
                            ngayhddt = infoInvoice.Rows[i]["ngay_hddt"].ToString().Trim();
                        }

                        // One Update_hddt call per voucher, with the invoice's pattern, serial,
                        // padded number and date.
                        sqlCmd = new SqlCommand();
                        sqlCmd.CommandText = "Update_hddt";
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        // VoucherCode is reset from each row, so the switch below follows the
                        // current voucher's code.
                        VoucherCode = InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim();
                        sqlCmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = VoucherCode;
                        sqlCmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mau_hddt_ref;
                        sqlCmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri_hddt_ref;
                        sqlCmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt_ref.PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        // reUpdateNgayHT and M_DATE_PH_HDDT are class fields; the date is sent as
                        // yyyyMMdd text.
                        sqlCmd.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;

                        sqlCmd.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");

                        sqlCmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                        sqlCmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                        sqlCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                        // Worked values: st 2 gives rc 2; st 3 and st 4 are both forced to 2; st 9
                        // gives 9.
                        sqlCmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = (st == 3 || st == 4) ? 2 : rc;
                        sqlCmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
                        // Only partner 7 gets the extra @isUpdate_dmqs parameter, set to 0.
                        if (EInfo.Partner == 7)
                            sqlCmd.Parameters.Add("@isUpdate_dmqs", SqlDbType.Int).Value = 0;
                        sqlCmd.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = ngayhddt;
                        sqlCmd.Parameters.Add("@isNotSuccess", SqlDbType.Bit).Value = false;
                        // drd_hddt is optional; "1" sends true and any other text false. It is
                        // read from DefaultView while the other values use Rows, so the view and
                        // the rows need the same order.
                        if (InvData2.TablePH.Columns.Contains("drd_hddt"))
                            sqlCmd.Parameters.Add("@drd_hddt", SqlDbType.Bit).Value = ((InvData2.TablePH.DefaultView[i]["drd_hddt"].ToString().Trim() == "1" ? true : false));
                        Sql.ExcuteNonQuery(sqlCmd);
                        // Updates the source voucher of an adjustment or replace, and for partner
                        // 4 cancels passes the original invoice to Update_hdb.
                        switch (st)
                        {
                            case 3:
                                switch (VoucherCode)
                                {
                                    // HD7 and PX7 update the table named by phDieuChinh, set in
                                    // the adjustment branch from VoucherTable.
                                    case "HD7":
                                    case "PX7":
                                        // LTRIM(STR(rc)) turns the number into text without
                                        // padding: STR(3) gives a ten-character right-aligned
                                        // string and LTRIM leaves "3". rc and M_USER_ID are
                                        // written into the SQL text; only stt_rec is a parameter.
                                        sqlCmd = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + rc + "))," +
                                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    case "HD3":
                                    case "HD8":
                                    case "PNF":
                                        sqlCmd = new SqlCommand("UPDATE  " + "PH81" + " set tinh_trang_hddt = LTRIM(STR(" + rc + "))," +
                                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    case "HD4":
                                    case "HD5":
                                    case "HDR":
                                        sqlCmd = new SqlCommand("UPDATE  " + "PH21" + " set tinh_trang_hddt = LTRIM(STR(" + rc + "))," +
                                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    // Any other code updates PH21, the same table as HD4, HD5 and
                                    // HDR.
                                    default:
                                        sqlCmd = new SqlCommand("UPDATE  " + "PH21" + " set tinh_trang_hddt = LTRIM(STR(" + rc + "))," +
                                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                }
                                // The adjusted voucher is found by sttDieuChinh, not by the new
                                // voucher's key.
                                sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;

                                Sql.ExcuteNonQuery(sqlCmd);
                                break;
                            case 4:
                                // rc is 4 here, and the replaced voucher is found by sttThayThe in
                                // its own table.
                                sqlCmd = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + rc + "))," +
                                                           "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                Sql.ExcuteNonQuery(sqlCmd);
                                break;
                            case 9:
                                // Partner 4 only: finds the original invoice the cancelled voucher
                                // referred to and passes it to Update_hdb.
                                if (EInfo.Partner == 4)
                                {
                                    string stt_rec_hdb_org = string.Empty;
                                    string ma_ct_hd = string.Empty;
                                    string ph = string.Empty;
                                    switch (VoucherCode)
                                    {
                                        case "HD7":
                                        case "PX7":
                                            // HD7 and PX7 name the original through stt_rec_dc and
                                            // ma_ct_dc, and GetHdInfor returns its table in the ph
                                            // column; VoucherTable is reset to an empty table
                                            // here.
                                            stt_rec_hdb_org = InvData2.TablePH.Rows[i]["stt_rec_dc"].ToString().Trim();
                                            ma_ct_hd = InvData2.TablePH.Rows[i]["ma_ct_dc"].ToString().Trim();
                                            VoucherTable = new DataTable();
                                            sqlCmd = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                            sqlCmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct_hd;
                                            sqlCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb_org;
                                            DataSet dshdgoc = Sql.ExcuteReader(sqlCmd);
                                            if (dshdgoc.Tables[0].Rows.Count > 0)
                                                ph = dshdgoc.Tables[0].Rows[0]["ph"].ToString();
                                            break;
                                        case "HD3":
                                        case "HD8":
                                        case "PNF":
                                            // HD3, HD8 and PNF take the original key from the
                                            // first TableCT row, with voucher code HDA and table
                                            // ph81.
                                            stt_rec_hdb_org = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                            ma_ct_hd = "HDA";
                                            ph = "ph81";
                                            break;
                                        case "HD4":
                                        case "HDR":
                                        case "HD5":
                                            // HD4, HDR and HD5 take the original key the same way,
                                            // with voucher code HD1 and table ph21.
                                            stt_rec_hdb_org = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                            ma_ct_hd = "HD1";
                                            ph = "ph21";
                                            break;
                                    }
                                    // For any other voucher code all three values are still empty
                                    // strings when passed.
                                    Update_hdb(stt_rec_hdb_org, ma_ct_hd, ph);
                                }
                                break;
                        }

                        // Cancels post nothing here; other actions post the new invoice number
                        // against each voucher.
                        if (st != 9)
                        {
                            Post2(infoInvoice.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim(),
                                InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim());
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // Any unhandled error, including one in the final database loop, clears chekacc,
                // releases the lock and logs through ErrorLog.
                chekacc = false;
                Unlock_Released(getTagHDDT);
                ErrorLog.CatchMessage(ex);
            }

        }
        #endregion
    }
}
