/*
 * Runs one electronic-invoice action for the vouchers loaded into InvData2 and records the outcome
 * in the database and in the shared chekacc flag. The st argument picks the action: 2 sends new
 * invoices through EIImportAndPublish or EIImportInv, 3 calls EIAdjustment, 4 calls EIReplace and
 * 9 calls EIDestroy. Each partner call returns a DataSet. When the first table has rows, column 0
 * holds an error code and column 1 a message; otherwise the second table lists the issued
 * invoices, one row per voucher. After a success, a shared tail writes the invoice numbers through
 * the Update_hddt stored procedure, updates the voucher that was adjusted, replaced or cancelled,
 * and posts the vouchers. Most failure paths clear chekacc and call Unlock_Released(getTagHDDT)
 * before leaving.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using SmErrorLib;
using JalroTra;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace EVROTRO
{
    public partial class EVROTRO : StartupBase
    {
         /// <summary>
         /// st selects the action. A value other than 2, 3, 4 or 9 matches no case and leaves
         /// chekacc unchanged, so whether the tail below runs then depends on its earlier value.
         /// chung_thuc is passed to the publish, adjustment and replace calls, but not to
         /// EIImportInv or EIDestroy.
         /// </summary>
         static void HDDT2(DataTable daFastSource, int st, X509Certificate2 chung_thuc)
        {
            try
            {
                // One command variable is reused for every statement, and each use assigns a new
                // SqlCommand to it.
                SqlCommand sqlCommand;

                // Both start empty. On a cancel, dtbResult is never replaced, and the tail uses
                // that to take its row count from TablePH instead.
                DataSet ds_results = new DataSet();
                DataTable dtbResult = new DataTable();

                // An empty dsInfor ends the run before any data is prepared or any partner service
                // is called.
                if (FA11Einvoice.EInfo.dsInfor.Tables.Count == 0)
                {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return;
                }

                // Both the urlVNPT_Business and urlFastService settings must be filled in. If
                // either is empty, message 4133 is shown and the run stops.
                if (FA11Einvoice.EInfo.urlVNPT_Business == string.Empty || FA11Einvoice.EInfo.urlFastService == string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4133, "Kiểm tra lại khai báo tài khoản kết nối phiếu xuất điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                //default values
                string _sttRecAdjust = string.Empty;
                // issueType is the mode number handed to the partner call: 0 for publish, 3 for an
                // adjustment (4 for HD7/PX7) and 1 for a replacement. The cancel call passes 9
                // directly.
                int issueType = 0;

                // InvData2 is set up for action st and then filled from a DataSet copy of DsTrans,
                // not from DsTrans itself.
                InvData2.CreateStruct(st);
                InvData2.PrepareData(DsTrans.Copy(), st);
                // When M_CANCEL_ACTION_HDDT is 1, a set isErrorLib0 flag aborts the run with
                // message 4699 before any partner call is made.
                if (M_CANCEL_ACTION_HDDT.Equals(1) && isErrorLib0)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4699, "Có lỗi xảy ra trong thư viện phát hành EVROTRO0.dll!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // For an adjustment, the reference key comes from the shared sttDieuChinh.
                // Otherwise it starts as the first row of the default view, which follows the
                // view's sort and filter and so may differ from Rows[0]. Case 4 later sets it
                // again.
                _sttRecAdjust = st == 3 ? sttDieuChinh : InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                string _mauOld = string.Empty;
                string _seriOld = string.Empty;
                string _noOld = string.Empty;
                string _stt_rec = InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                // _so_ct, the voucher number of the first view row, is passed to every UpdateXML
                // call below, whichever row the XML belongs to.
                string _so_ct = InvData2.TablePH.DefaultView[0]["so_ct"].ToString().Trim();
                int _tinhTrang = st;
                int _intSl_In = 1;
                // These two values are read from Rows[0], not from the view. The publish branch
                // uses the saved tinh_trang_hddt to put back the state from before the call.
                // Convert.ToInt32 throws on blank or non-numeric text, which sends control to the
                // outer catch.
                int _tinh_trang_hddt = Convert.ToInt32(InvData2.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                int _status = Convert.ToInt32(InvData2.TablePH.Rows[0]["status"].ToString().Trim());

                // InvData2.data is reshaped for the configured partner. This must happen before
                // any branch writes to the Master table or sends the data.
                InvData2.data = GetDataFromPartner(FA11Einvoice.EInfo.Partner, st, InvData2.data);

                switch (st)
                {
                    // New invoices: the form of the call depends on M_IMPORT_HDDT.
                    case 2:
                        // 0 selects EIImportAndPublish and 1 selects EIImportInv. Any other value
                        // runs neither call and leaves chekacc as it was.
                        switch (M_IMPORT_HDDT)
                        {
                            case 0:
                                // updateCho2 receives tinh_trang_hddt 1 before the partner call.
                                // Each outcome below then either keeps 1 or writes back the saved
                                // value.
                                updateCho2(InvData2.TablePH, 1, _status);

                                try
                                {
                                    issueType = 0;

                                    // pattern and serial are shared fields. The boolean flag is
                                    // true for any M_SD_TOKEN other than "0". The 0 after
                                    // issueType and the trailing M_LAN and Type_HD are passed
                                    // through unchanged.
                                    ds_results = FA11Einvoice.EInvoice.EIImportAndPublish(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, chung_thuc, InvData2.data, issueType, 0, M_SD_TOKEN.Equals("0") ? false : true, FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, Type_HD);
                                }
                                catch (Exception ex1)
                                {
                                    Msg.Show(ex1.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    // On an exception, the rows keep value 1, the user sees the
                                    // exception text, and the run ends without reaching the tail.
                                    _tinh_trang_hddt = 1;
                                    updateCho2(InvData2.TablePH, _tinh_trang_hddt, _status);

                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                //check error for publishing and importing invoice.
                                if (ds_results.Tables[0].Rows.Count > 0)
                                {
                                    // A non-empty first table means the partner rejected the
                                    // request. The message in column 1 is shown and the code in
                                    // column 0 is tested.
                                    ErrorCodeObject errorCodeObject = new ErrorCodeObject();

                                    Msg.Show(ds_results.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    errorCodeObject.error_code = ds_results.Tables[0].Rows[0][0].ToString().Trim();

                                    // Value 1 is kept only when the code matches an entry of
                                    // error_list_fast and matches none of errCodeNotInList.
                                    // Otherwise _tinh_trang_hddt still holds the value read from
                                    // Rows[0], so the next line restores the state from before the
                                    // call. Example: a code found in both lists restores the
                                    // original value.
                                    if (error_list_fast.Any(errorCodeObject.IsErrorCode) && !errCodeNotInList.Any(errorCodeObject.IsExcludedCode))
                                        _tinh_trang_hddt = 1;

                                    updateCho2(InvData2.TablePH, _tinh_trang_hddt, _status);

                                    // chekacc stays false after a partner error, so the tail is
                                    // skipped. Unlock_Released is not called on this path.
                                    chekacc = false;
                                }
                                else
                                {
                                    // Preview mode records nothing as issued. The saved state is
                                    // written back and chekacc stays false, so the tail is
                                    // skipped, and this return does not call Unlock_Released.
                                    if (FA11Einvoice.EInfo.IsPreview == 1)
                                    {
                                        updateCho2(InvData2.TablePH, _tinh_trang_hddt, _status);

                                        chekacc = false;
                                        return;
                                    }

                                    //HĐĐT Ok
                                    dtbResult = ds_results.Tables[1];
                                    // Only the first result row's XML is stored. UpdateXML gets
                                    // its hash, the first PH row's ma_ct, ma_qs and ngay_ct, and
                                    // the returned number left-padded with spaces to the so_ct
                                    // column width. For example, a width of 12 turns "123" into
                                    // nine spaces followed by "123".
                                    if (dtbResult.Columns.Contains("xml_inv"))
                                    {
                                        string _hexaHask = GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString());
                                        UpdateXML("", dtbResult.Rows[0]["xml_inv"].ToString(), _hexaHask, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                            dtbResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), _so_ct);
                                    }

                                    // Result row i is paired with PH row i. The partner must
                                    // return rows in the same order as TablePH, and no more rows
                                    // than TablePH holds.
                                    for (int i = 0; i < dtbResult.Rows.Count; i++)
                                    {
                                        if (dtbResult.Columns.Contains("ma_hddt"))
                                        {
                                            // m_phdbf names the header table of each voucher. It
                                            // is placed into the SQL text because a table name
                                            // cannot be a parameter, while ma_hddt and stt_rec are
                                            // sent as parameters.
                                            string strUd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                            sqlCommand = new SqlCommand(strUd);
                                            sqlCommand.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtbResult.Rows[i]["ma_hddt"].ToString().Trim();
                                            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                            Sql.ExcuteNonQuery(sqlCommand);
                                        }

                                        //write log
                                        UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString()));
                                    }

                                    // Setting chekacc to true is what lets the shared tail after
                                    // the switch write the numbers and post the vouchers.
                                    chekacc = true;
                                }
                                break;
                            // Import-only path. Here the status is not set to 1 before the call,
                            // and there is no preview check.
                            case 1:
                                //M_IMPORT_HDDT == 1
                                string username = string.Empty;
                                string password = string.Empty;
                                // Both the service account and the user login passed to
                                // EIImportInv are the service credentials, so the same pair
                                // appears twice in the call.
                                username = FA11Einvoice.EInfo.serviceUser;
                                password = FA11Einvoice.EInfo.servicePass;
                                try
                                {
                                    // Unlike the other calls, the token flag here is true only
                                    // when M_SD_TOKEN is exactly "1". No certificate, pattern or
                                    // serial is passed.
                                    ds_results = FA11Einvoice.EInvoice.EIImportInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, username, password, InvData2.data, 0, M_SD_TOKEN.Equals("1") ? true : false, Type_HD);
                                }
                                catch (Exception ex1)
                                {
                                    Msg.Show(ex1.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    // Because the status was not set beforehand, the failure path
                                    // writes value 1 itself.
                                    _tinh_trang_hddt = 1;
                                    updateCho2(InvData2.TablePH, _tinh_trang_hddt, _status);

                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                if (ds_results.Tables[0].Rows.Count > 0)
                                {
                                    // The error handling is wrapped so that a failure while
                                    // reading the error row or writing the status still leaves
                                    // chekacc false and does not reach the outer catch.
                                    try
                                    {
                                        ErrorCodeObject errorCodeObject = new ErrorCodeObject();

                                        Msg.Show(ds_results.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        errorCodeObject.error_code = ds_results.Tables[0].Rows[0][0].ToString().Trim();

                                        if (error_list_fast.Any(errorCodeObject.IsErrorCode) && !errCodeNotInList.Any(errorCodeObject.IsExcludedCode))
                                            _tinh_trang_hddt = 1;

                                        updateCho2(InvData2.TablePH, _tinh_trang_hddt, _status);

                                        chekacc = false;
                                    }
                                    catch
                                    {
                                        chekacc = false;
                                    }
                                }
                                else
                                {
                                    //HĐĐT Ok
                                    dtbResult = ds_results.Tables[1];
                                    if (dtbResult.Columns.Contains("xml_inv"))
                                    {
                                        string _hexaHask = GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString());
                                        UpdateXML("", dtbResult.Rows[0]["xml_inv"].ToString(), _hexaHask, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                            dtbResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), _so_ct);
                                    }

                                    // As in the publish branch, result row i writes ma_hddt to
                                    // PH row i.
                                    for (int i = 0; i < dtbResult.Rows.Count; i++)
                                    {
                                        // In this branch the log entry is written before ma_hddt.
                                        // Each PH row is logged with the hash of the first result
                                        // row's XML.
                                        UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString()));

                                        if (dtbResult.Columns.Contains("ma_hddt"))
                                        {
                                            string strUd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                            sqlCommand = new SqlCommand(strUd);
                                            sqlCommand.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtbResult.Rows[i]["ma_hddt"].ToString().Trim();
                                            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                            Sql.ExcuteNonQuery(sqlCommand);
                                        }
                                    }

                                    chekacc = true;
                                }
                                break;
                        }
                        break;
                    // Adjustment of an issued invoice. The original invoice's identifiers are
                    // collected first and then sent with the new data.
                    case 3:
                        // M_MA_CT, a shared field, is set from the first PH row. It selects the
                        // table of the original invoice and, for partner 4, the adjustment type.
                        M_MA_CT = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        issueType = 3;
                        // ph81 is the default. HD4 and HDR switch to ph21, and HD3 and HD8 select
                        // ph81 again. The lookup key is the shared stt_rec_hdb, not this voucher's
                        // own key.
                        string sql = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD4" || M_MA_CT == "HDR") sql = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD3" || M_MA_CT == "HD8") sql = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";

                        sqlCommand = new SqlCommand(sql);
                        sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        DataTable dtsql = Sql.ExcuteReader(sqlCommand).Tables[0];
                        string _sttInvoice_Adjust = string.Empty;
                        string _ngayInvoice_Adjust = string.Empty;

                        if (dtsql.Rows.Count > 0)
                        {
                            // pattern and serial are taken from the original invoice only when
                            // they are still empty, so values already held in the shared fields
                            // take precedence.
                            pattern = pattern == string.Empty ? dtsql.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dtsql.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            _sttInvoice_Adjust = dtsql.Rows[0]["so_ct_hddt"].ToString().Trim();
                            // DateTime.Parse follows the current culture and throws on unreadable
                            // text, which reaches the outer catch. The date is then rewritten as a
                            // four-digit year, month and day joined by hyphens.
                            _ngayInvoice_Adjust = DateTime.Parse(dtsql.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // For HD7 and PX7, the issue type becomes 4 and the original invoice comes
                        // from the shared tbdctt table, overriding the query above. phDieuChinh
                        // records which table the tail updates later. If tbdctt is empty, the
                        // query values stay in place.
                        if (M_MA_CT.Equals("HD7") || M_MA_CT.Equals("PX7"))
                        {
                            issueType = 4;
                            if (tbdctt.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                _sttInvoice_Adjust = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                _ngayInvoice_Adjust = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                _sttRecAdjust = sttDieuChinh;
                                phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                            }
                        }

                        // Partners 2 and 6 receive the original invoice's serial, pattern, number
                        // and date inside the first Master row.
                        if (FA11Einvoice.EInfo.Partner.Equals(2) || FA11Einvoice.EInfo.Partner.Equals(6))
                        {
                            InvData2.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData2.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData2.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = _sttInvoice_Adjust;
                            InvData2.data.Tables["Master"].Rows[0]["ngay_hddt0"] = _ngayInvoice_Adjust;
                        }

                        // Partner 4 instead receives option rows: the search key of the original
                        // record and an adjustmentType code.
                        if (FA11Einvoice.EInfo.Partner == 4)
                        {
                            InvData2.TableOption.Rows.Add("originalInvoice", FA11Einvoice.FInvoice.GetKeySearch(_sttRecAdjust));

                            // HD3 and HD4 send 1, and HD8 and HDR send 2. HD7 and PX7 send 2 when
                            // is_dc_tang is "1", 1 when only is_dc_giam is "1", and 3 otherwise or
                            // when either column is missing. Any other code adds no adjustmentType
                            // row.
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    InvData2.TableOption.Rows.Add("adjustmentType", "1");
                                    break;
                                case "HD8":
                                case "HDR":
                                    InvData2.TableOption.Rows.Add("adjustmentType", "2");
                                    break;
                                case "HD7":
                                case "PX7":
                                    if (InvData2.TablePH.Columns.Contains("is_dc_tang") && InvData2.TablePH.Columns.Contains("is_dc_giam"))
                                    {
                                        if (InvData2.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                            InvData2.TableOption.Rows.Add("adjustmentType", "2");
                                        else if (InvData2.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                            InvData2.TableOption.Rows.Add("adjustmentType", "1");
                                        else
                                            InvData2.TableOption.Rows.Add("adjustmentType", "3");
                                    }
                                    else
                                        InvData2.TableOption.Rows.Add("adjustmentType", "3");
                                    break;
                            }
                        }

                        try
                        {
                            // The original invoice number and _sttRecAdjust tell the partner which
                            // invoice is being adjusted.
                            ds_results = FA11Einvoice.EInvoice.EIAdjustment(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, _sttInvoice_Adjust, chung_thuc, InvData2.data, issueType, 0, M_SD_TOKEN.Equals("0") ? false : true, FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, _sttRecAdjust);
                        }
                        catch (Exception ex1)
                        {
                            // Unlike the publish branch, no status is written on failure here.
                            // Only the message, the flag and the unlock happen.
                            Msg.Show(ex1.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }

                        // On a partner error, the lock is released before the message is shown,
                        // and chekacc stays false.
                        if (ds_results.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(ds_results.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                        }
                        else
                        {
                            // Preview leaves without recording anything and without calling
                            // Unlock_Released.
                            if (FA11Einvoice.EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }


                            //HĐĐT Ok
                            dtbResult = ds_results.Tables[1];
                            if (dtbResult.Columns.Contains("xml_inv"))
                            {
                                string _hexaHask = GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString());
                                UpdateXML("", dtbResult.Rows[0]["xml_inv"].ToString(), _hexaHask, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                    dtbResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), _so_ct);
                            }

                            // As in the publish branch, each result row writes ma_hddt to the PH
                            // row with the same index and logs the hash of the first row's XML.
                            for (int i = 0; i < dtbResult.Rows.Count; i++)
                            {
                                _mauOld = dtbResult.Rows[i]["mau_hddt"].ToString().Trim();
                                _seriOld = dtbResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                                _noOld = dtbResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                _stt_rec = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                                _tinhTrang = st;
                                _intSl_In = 1;

                                if (dtbResult.Columns.Contains("ma_hddt"))
                                {
                                    string strUd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                    sqlCommand = new SqlCommand(strUd);
                                    sqlCommand.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtbResult.Rows[i]["ma_hddt"].ToString().Trim();
                                    sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(sqlCommand);
                                }

                                UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString()));
                            }

                            chekacc = true;
                        }
                        break;
                    // Replacement of an issued invoice. The link table identifies which voucher
                    // the current one replaces.
                    case 4:
                        M_MA_CT = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        // _sttRecAdjust is cleared so that it is set only from a link row found
                        // below.
                        issueType = 1;
                        _sttRecAdjust = string.Empty;
                        string invMa_ct_Rep = string.Empty;
                        // The link table is dmpxtt when Type_HD is "ISSUE" and dmhdtt otherwise.
                        // The row whose stt_rec1 equals this voucher's key gives the replaced
                        // voucher's key (stt_rec0), its header and detail tables, its code and
                        // so_ct1.
                        sql = "SELECT stt_rec0,ngay_ct0, so_ct1,b.ma_ct,m_phdbf,m_ctdbf FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " a inner join dmct b on a.ma_ct=b.ma_ct WHERE stt_rec1=@stt_rec";
                        sqlCommand = new SqlCommand(sql);
                        sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                        dtsql = Sql.ExcuteReader(sqlCommand).Tables[0];
                        _ngayInvoice_Adjust = string.Empty;
                        string _phThayThe = ""; 
                        string _soctThayThe = "";
                        // sttThayThe and phThayThe are shared fields. When no link row exists,
                        // they keep their earlier values, and the queries that follow use those
                        // values.
                        if (dtsql.Rows.Count > 0)
                        {
                            sttThayThe = dtsql.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = dtsql.Rows[0]["m_phdbf"].ToString().Trim();
                            _phThayThe = dtsql.Rows[0]["m_ctdbf"].ToString().Trim();
                            invMa_ct_Rep = dtsql.Rows[0]["ma_ct"].ToString().Trim();
                            _soctThayThe = dtsql.Rows[0]["so_ct1"].ToString().Trim();
                            _sttRecAdjust = sttThayThe;
                        }
                        // If CheckPhanBo returns 1 for the replaced voucher, the replacement is
                        // blocked with message 1124 before any partner call.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(1124, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        // phThayThe names the header table holding the replaced invoice. Unlike
                        // the adjustment case, pattern and serial are overwritten whenever a row
                        // is found.
                        sql = "select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec";
                        sqlCommand = new SqlCommand(sql);
                        sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        dtsql = Sql.ExcuteReader(sqlCommand).Tables[0];
                        _sttInvoice_Adjust = string.Empty;
                        if (dtsql.Rows.Count > 0)
                        {
                            pattern = dtsql.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dtsql.Rows[0]["so_seri_hddt"].ToString().Trim();
                            _sttInvoice_Adjust = dtsql.Rows[0]["so_ct_hddt"].ToString().Trim();
                            _ngayInvoice_Adjust = DateTime.Parse(dtsql.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // Partner 4 marks the request with adjustmentType 4 and the search key of
                        // the replaced record.
                        if (FA11Einvoice.EInfo.Partner == 4)
                        {
                            InvData2.TableOption.Rows.Add("originalInvoice", FA11Einvoice.FInvoice.GetKeySearch(_sttRecAdjust));
                            InvData2.TableOption.Rows.Add("adjustmentType", "4");
                        }
                        // chekacc is cleared before the call, so only the success path below can
                        // set it.
                        chekacc = false;

                        try
                        {
                            // _sttRecAdjust and _sttInvoice_Adjust are passed twice: once among
                            // the common arguments and once at the end, before Type_HD.
                            ds_results = FA11Einvoice.EInvoice.EIReplace(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, pattern, serial, _sttInvoice_Adjust, chung_thuc, InvData2.data, issueType, 0, M_SD_TOKEN.Equals("0") ? false : true, FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, _sttRecAdjust, _sttInvoice_Adjust, Type_HD);
                        }
                        catch (Exception ex1)
                        {
                            Msg.Show(ex1.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        if (ds_results.Tables[0].Rows.Count > 0)
                        {
                            // On a partner error, the lock is released and the message shown. No
                            // status is written and the replaced voucher is left as it was.
                            Unlock_Released(getTagHDDT);
                            Msg.Show(ds_results.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                        }
                        else
                        {
                            if (FA11Einvoice.EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }

                            //HĐĐT Ok
                            dtbResult = ds_results.Tables[1];
                            if (dtbResult.Columns.Contains("xml_inv"))
                            {
                                string _hexaHask = GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString());
                                UpdateXML("", dtbResult.Rows[0]["xml_inv"].ToString(), _hexaHask, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                    dtbResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), _so_ct);
                            }

                            for (int i = 0; i < dtbResult.Rows.Count; i++)
                            {
                                _mauOld = dtbResult.Rows[i]["mau_hddt"].ToString().Trim();
                                _seriOld = dtbResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                                _noOld = dtbResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                _stt_rec = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                                _tinhTrang = st;
                                _intSl_In = 1;

                                if (dtbResult.Columns.Contains("ma_hddt"))
                                {
                                    sql = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());
                                    sqlCommand = new SqlCommand(sql);
                                    sqlCommand.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = dtbResult.Rows[i]["ma_hddt"].ToString().Trim();
                                    sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(sqlCommand);
                                }

                                UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), GetHashFromString(dtbResult.Rows[0]["xml_inv"].ToString()));
                            }

                            chekacc = true;

                            // Once the new invoices are recorded, the replaced voucher's header
                            // row gets status 3 in its own table.
                            sqlCommand = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            Sql.ExcuteNonQuery(sqlCommand);

                            // Post2 runs once per result row with the replaced voucher's code and
                            // key and the new padded invoice number. The tail later posts the new
                            // vouchers under their own keys.
                            for (int i = 0; i < dtbResult.Rows.Count; i++)
                            {
                                Post2(dtbResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), invMa_ct_Rep, sttThayThe);
                            }
                        }
                        break;
                    // Cancellation. Local records are changed first and rolled back if the partner
                    // call fails.
                    case 9:
                        bool _chekQS = false;

                        // isHuyHDDT is a shared flag. It is set as soon as a cancel starts, before
                        // any check, and is not reset in this method.
                        isHuyHDDT = true;
                        // The CheckND51 result for the first row's ma_qs decides whether CheckQS
                        // runs at all.
                        if (CheckND51(InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData2.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData2.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                // Dates are compared as yyyyMMdd strings. Every part has a fixed
                                // width, so text order matches date order. An ngay_ct that cannot
                                // be parsed throws into the outer catch.
                                string minDateVoucherInMasterOfSeri = InvData2.TablePH.Rows.Cast<DataRow>().Min(x => DateTime.Parse(x["ngay_ct"].ToString()).ToString("yyyyMMdd"));
                                int resultCheckQS = CheckQS(InvData2.TablePH.Rows[0]["ma_qs"].ToString(), minDateVoucherInMasterOfSeri, Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));

                                // The earliest date is checked first. Only when it passes and the
                                // latest date differs is CheckQS called again with the latest
                                // date. For example, equal minimum and maximum dates mean a single
                                // call.
                                if (resultCheckQS != 1 && resultCheckQS != 2)
                                {
                                    string maxDateVocherInMasterOfSeri = InvData2.TablePH.Rows.Cast<DataRow>().Max(x => DateTime.Parse(x["ngay_ct"].ToString()).ToString("yyyyMMdd"));

                                    if (minDateVoucherInMasterOfSeri != maxDateVocherInMasterOfSeri)
                                        resultCheckQS = CheckQS(InvData2.TablePH.Rows[0]["ma_qs"].ToString(), maxDateVocherInMasterOfSeri, Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                }

                                // A result of 1 or 2 shows its message and sets _chekQS, which
                                // skips the whole cancel. Any other result lets it go ahead.
                                switch (resultCheckQS)
                                {
                                    case 1:
                                        Msg.Show(460, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        _chekQS = true;
                                        break;
                                    case 2:
                                        Msg.Show(465, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        _chekQS = true;
                                        break;
                                }
                            }
                        }

                        if (!_chekQS)
                        {
                            // Each PH row's key, table, tinh_trang_hddt and status are saved
                            // first. updateCho3 can then put them back if the local update, the
                            // partner call or a partner error fails.
                            List<object[]> lstRSPrivious = InvData2.TablePH.Rows.Cast<DataRow>().Select(x => new object[] { x["stt_rec"], x["m_phdbf"], x["tinh_trang_hddt"], x["status"] }).ToList();
                            try
                            {
                                bool isHasDeletedVoucher = false;
                                if (InvData2.TablePH.Columns.Contains("isdelete_voucher")) isHasDeletedVoucher = true;

                                foreach (DataRow item in InvData2.TablePH.Rows)
                                {
                                    // statusDel stays 3 unless the isdelete_voucher column exists
                                    // and is false for the row. In that case the row's own status
                                    // is kept, and if the status text is not an integer, TryParse
                                    // leaves 0.
                                    int statusDel = 3;
                                    // A DBNull or non-boolean isdelete_voucher throws on the cast.
                                    // That sends control to the rollback catch below.
                                    if (isHasDeletedVoucher && !(bool)item["isdelete_voucher"])
                                        int.TryParse(item["status"].ToString().Trim(), out statusDel);

                                    // Each row gets value 8 and statusDel through updateCho and is
                                    // posted through Post with mode 0. All of this happens before
                                    // the partner is asked to cancel.
                                    updateCho(item["stt_rec"].ToString().Trim(), item["m_phdbf"].ToString().Trim(), 8, statusDel);
                                    Post(0, item["ma_ct"].ToString().Trim(), item["stt_rec"].ToString().Trim());
                                    chekacc = true;

                                    if (isHasDeletedVoucher)
                                    {
                                        var statusDeletedVoucher = "0";
                                        if ((bool)item["isdelete_voucher"]) statusDeletedVoucher = "1";

                                        // InsertDelVoucher gets "1" for rows flagged
                                        // isdelete_voucher and "0" for the rest.
                                        InsertDelVoucher(item["stt_rec"].ToString().Trim(), statusDeletedVoucher);
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                // The catch does not return. Because chekacc is false, the partner
                                // call and the tail are skipped after the rollback.
                                chekacc = false;
                                updateCho3(lstRSPrivious);
                                Unlock_Released(getTagHDDT);
                                ErrorLog.CatchMessage(ex1);
                            }

                            if (chekacc)
                            {
                                string _xml_returns = string.Empty;
                                try
                                {
                                    // EIDestroy receives the prepared data with issue type 9 and
                                    // an empty string in the reference position. No certificate,
                                    // pattern or serial is sent.
                                    ds_results = FA11Einvoice.EInvoice.EIDestroy(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService, FA11Einvoice.EInfo.urlVNPT_Business, FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, InvData2.data, 9, M_SD_TOKEN.Equals("0") ? false : true, FA11Einvoice.EInfo.urlFastService, FA11Einvoice.EInfo.CustomerID, FA11Einvoice.EInfo.networkKey, M_LAN, "", Type_HD);
                                }
                                catch (Exception ex1)
                                {
                                    Msg.Show(ex1.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    updateCho3(lstRSPrivious);
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                if (ds_results.Tables[0].Rows.Count > 0)
                                {
                                    // A partner error restores the saved rows and ends the run.
                                    // Unlock_Released is not called on this path.
                                    Msg.Show(ds_results.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho3(lstRSPrivious);
                                    chekacc = false;
                                    return;
                                }
                                else
                                {
                                    // Cancellation XML may come back for several rows. Each is
                                    // stored under its own key, while ma_ct, ma_qs, ngay_ct and
                                    // _so_ct still come from the first PH row.
                                    if (ds_results.Tables[1].Columns.Contains("xml_inv"))
                                    {
                                        foreach (DataRow item in ds_results.Tables[1].Rows)
                                        {
                                            UpdateXML(item["key"].ToString(), item["xml_inv"].ToString(), GetHashFromString(item["xml_inv"].ToString()), InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                              item["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), _so_ct);
                                        }
                                    }

                                    chekacc = true;
                                    // _tinhTrang becomes 9, which the tail passes to Update_hddt
                                    // as tinh_trang_hddt.
                                    _tinhTrang = st;
                                }
                            }
                        }
                        else
                            chekacc = false;
                        break;
                }

                // The shared tail runs only after a success has set chekacc. For each voucher it
                // writes the invoice fields through Update_hddt and then updates the record
                // related to the action.
                if (chekacc)
                {
                    try
                    {
                        // When st is 9, dtbResult is still the empty table created at the top. The
                        // loop count therefore comes from TablePH, and the invoice fields are read
                        // from the PH rows.
                        DataTable daFastTemp = dtbResult.Copy();

                        int count = daFastTemp.Rows.Count;

                        if (st == 9)
                            count = InvData2.TablePH.Rows.Count;

                        for (int i = 0; i < count; i++)
                        {
                            string mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct;

                            if (st == 9)
                            {
                                mau_hddt = InvData2.TablePH.Rows[i]["mau_hddt"].ToString().Trim();
                                so_seri_hddt = InvData2.TablePH.Rows[i]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt = InvData2.TablePH.Rows[i]["so_ct_hddt"].ToString().Trim();
                                // In both sources the date handed on is ngay_hddt, not ngay_ct.
                                ngay_ct = InvData2.TablePH.Rows[i]["ngay_hddt"].ToString().Trim();
                            }
                            else
                            {
                                mau_hddt = daFastTemp.Rows[i]["mau_hddt"].ToString().Trim();
                                so_seri_hddt = daFastTemp.Rows[i]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt = daFastTemp.Rows[i]["so_ct_hddt"].ToString().Trim();
                                ngay_ct = daFastTemp.Rows[i]["ngay_hddt"].ToString().Trim();
                            }

                            sqlCommand = new SqlCommand();

                            sqlCommand.CommandText = "Update_hddt";
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            // M_MA_CT is overwritten with row i's code, so the per-action updates
                            // below branch on the current row's code, not on the first row's.
                            M_MA_CT = InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim();
                            sqlCommand.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                            sqlCommand.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mau_hddt;
                            sqlCommand.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri_hddt;
                            // The number is padded again to the so_ct column width, so a number
                            // that already has that width passes through unchanged.
                            sqlCommand.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt.PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            sqlCommand.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                            sqlCommand.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");
                            sqlCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                            sqlCommand.Parameters.Add("@Sl_in", SqlDbType.Int).Value = _intSl_In;
                            sqlCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                            // Trace: an adjustment or replacement sends 2. A publish also sends 2,
                            // because _tinhTrang still equals st. A cancel sends 9, set by the
                            // cancel branch.
                            sqlCommand.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = (st == 3 || st == 4 ? 2 : _tinhTrang);
                            sqlCommand.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = FA11Einvoice.EInfo.Partner;
                            // @isUpdate_dmqs is added only for partner 7, so Update_hddt must work
                            // without it for every other partner.
                            if (FA11Einvoice.EInfo.Partner == 7)
                                sqlCommand.Parameters.Add("@isUpdate_dmqs", SqlDbType.Int).Value = 0;
                            sqlCommand.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = ngay_ct;
                            Sql.ExcuteNonQuery(sqlCommand);

                            switch (st)
                            {
                                case 3:

                                    // The adjusted voucher's table depends on the current row's
                                    // code: phDieuChinh for HD7 and PX7, PH81 for HD3 and HD8, and
                                    // PH21 for HD4, HDR and any other code.
                                    switch (M_MA_CT)
                                    {
                                        case "HD7":
                                        case "PX7":
                                            // LTRIM(STR(n)) turns the number into plain text; for
                                            // example, 3 becomes '3' instead of a right-aligned
                                            // ten-character field. Date and time are stamped in
                                            // styles 112 (yyyymmdd) and 108 (hh:mi:ss), together
                                            // with the current user id.
                                            sqlCommand = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + _tinhTrang + "))," +
                                         "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                            break;
                                        case "HD3":
                                        case "HD8":
                                            sqlCommand = new SqlCommand("UPDATE  PH81 set tinh_trang_hddt = LTRIM(STR(" + _tinhTrang + "))," +
                                        "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                            break;
                                        case "HD4":
                                        case "HDR":
                                            sqlCommand = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + _tinhTrang + "))," +
                                           "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                            break;
                                        default:
                                            sqlCommand = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + _tinhTrang + "))," +
                                         "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                            break;
                                    }
                                    // The key is sttDieuChinh for every code, so with several
                                    // result rows the same record is updated once per row, each
                                    // time with tinh_trang_hddt 3.
                                    sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                    Sql.ExcuteNonQuery(sqlCommand);
                                    break;
                                case 4:
                                    //Update tình trạng replace
                                    sqlCommand = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + _tinhTrang + "))," +
                                        "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    // The replaced voucher receives tinh_trang_hddt 4 in its
                                    // header table, keyed by sttThayThe. This update repeats once
                                    // per result row.
                                    sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                    Sql.ExcuteNonQuery(sqlCommand);
                                    break;
                                case 9:
                                    // After a cancel, only partner 4 updates the original invoice:
                                    // Update_hdb receives its key, its code and its header table.
                                    if (FA11Einvoice.EInfo.Partner == 4)
                                    {
                                        string strSttRec = "";
                                        string strMaCt = "";
                                        string phhdb = "";
                                        switch (M_MA_CT)
                                        {
                                            case "HD7":
                                            case "PX7":
                                                // HD7 and PX7 read the linked record from the row's
                                                // stt_rec_dc and ma_ct_dc and ask GetHdInfor for its
                                                // header table. As a side effect, tbdctt is replaced
                                                // with a new empty table.
                                                strSttRec = InvData2.TablePH.Rows[i]["stt_rec_dc"].ToString().Trim();
                                                strMaCt = InvData2.TablePH.Rows[i]["ma_ct_dc"].ToString().Trim();

                                                tbdctt = new DataTable();

                                                sqlCommand = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                                sqlCommand.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = strMaCt;
                                                sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = strSttRec;

                                                DataSet ds = Sql.ExcuteReader(sqlCommand);

                                                if (ds.Tables[0].Rows.Count > 0)
                                                    phhdb = ds.Tables[0].Rows[0]["ph"].ToString();
                                                break;
                                            case "HD3":
                                            case "HD8":
                                                // HD3/HD8 and HD4/HDR take the original key from the
                                                // first detail row, with the fixed code and table
                                                // pairs HDA/ph81 and HD1/ph21.
                                                strSttRec = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                                strMaCt = "HDA";
                                                phhdb = "ph81";
                                                break;
                                            case "HD4":
                                            case "HDR":
                                                strSttRec = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                                strMaCt = "HD1";
                                                phhdb = "ph21";
                                                break;
                                            // Any other code leaves all three values empty, and
                                            // Update_hdb is still called with them.
                                            default:
                                                break;
                                        }

                                        Update_hdb(strSttRec, strMaCt, phhdb);
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Cancelled vouchers were already posted through Post in the cancel
                            // branch. Only the other actions post here, using the new number and
                            // the row's code and key.
                            if (!(st == 9))
                            {
                                Post2(daFastTemp.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim());
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // A failure in the tail clears chekacc and logs the error. Writes already
                        // made for earlier rows are not undone here.
                        chekacc = false;
                        Unlock_Released(getTagHDDT);
                        ErrorLog.CatchMessage(ex1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the inner handlers ends here with chekacc false, the
                // lock released and the error logged. Examples are a missing column, a failed
                // conversion, or a result row with no matching PH row.
                chekacc = false;

                Unlock_Released(getTagHDDT);
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
