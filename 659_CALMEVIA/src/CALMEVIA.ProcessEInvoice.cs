/*
 * Sends one prepared sales document to the configured invoice partner for the action chosen by st,
 * then records what the partner returns. HDDT2 first checks the connection settings and builds
 * InvData2 from a copy of DsTrans plus partner-specific data. It then branches:
 * import-and-publish, import-only, adjustment and replacement each call the matching EInvoice
 * method, while delete makes no service call and records the delete state through updateCho2 after
 * a book check. The outcome is reported through the shared chekacc field rather than a return
 * value, and many failure paths call Unlock_Released(getTagHDDT) before leaving. When chekacc ends
 * true, each returned row is written back through the Update_hddt stored procedure, the referenced
 * original document is stamped, and Post2 is called for the new number.
 */
using System;
using System.Windows;
using SmErrorLib;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using FA11Einvoice;
using System.Security.Cryptography.X509Certificates;

namespace CALMEVIA
{ 
    public partial class CALMEVIA: StartupBase
    {
        /// <summary>
        /// st selects the action by comparison with TYPE_HD_TEXT values. chung_thuc is the
        /// certificate handed to the publish, adjustment and replacement calls; the import-only
        /// call does not receive it. The method returns nothing: callers must read chekacc, which
        /// every path sets before leaving.
        /// </summary>
        private static void HDDT2(DataTable daFastSource, int st, X509Certificate2 chung_thuc)
        {
            // Reused for the stored procedure and status UPDATE commands built after the switch,
            // and for the status update on the replaced document.
            SqlCommand sql;

            // Starts as an empty DataSet and is replaced by the service result in the publish,
            // import, adjustment and replacement branches. By convention Tables[0] carries errors
            // and Tables[1] carries the issued invoice rows.
            DataSet data = new DataSet();
            // Receives Tables[1] of the service result. Its rows are matched to InvData2.TablePH
            // rows by position, so row i of this table belongs to header row i.
            DataTable daResult = new DataTable();

            try
            {
                FInvoice.WriteLog("\nKhai báo tt kết nối và tạo cấu trúc dataset: {0:hh\\:mm\\:ss}");
                // With no account information loaded, the method unlocks the tag and quits
                // silently with chekacc false, before any data is built or any service is
                // contacted.
                if (EInfo.dsInfor.Tables.Count == 0)
                {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return;
                }
                // Both the business URL and the FAST service URL must be set for every partner.
                // When either is empty, the user is told to check the account declaration and
                // nothing further runs.
                if(EInfo.urlVNPT_Business == string.Empty || EInfo.urlFastService ==string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    ExMessageBox.Show(4133, SysObj, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // p carries the key of the document the partner call should refer to. For ADJUST
                // it starts as sttDieuChinh, otherwise as the first header row's stt_rec. The HD7
                // and replacement branches overwrite it later.
                string p = string.Empty;
                // Stays 0 and is passed unchanged as the x argument to every EInvoice call below.
                int x = 0;
                // CreateStruct is called before PrepareData for the same st. PrepareData receives
                // DsTrans.Copy(), a full DataSet copy, so the prepared tables are built from a
                // copy of the transaction set rather than from the set itself.
                InvData2.CreateStruct(st);
                InvData2.PrepareData(DsTrans.Copy(), st);
                // Example: when st is ADJUST, p = sttDieuChinh. For any other action, p is the
                // trimmed stt_rec of the first row in TablePH's default view.
                p = st == (int)TYPE_HD_TEXT.ADJUST ? sttDieuChinh : InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();

                string mau_hddt = string.Empty;
                string seri_hddt = string.Empty;
                string so_hddt = string.Empty;
                // stt_rec and so_ct come from the default view's first row. so_ct_hddt keeps the
                // document's own number and is passed as the last argument to every UpdateXML
                // call.
                string stt_rec = InvData2.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                string so_ct_hddt = InvData2.TablePH.DefaultView[0]["so_ct"].ToString().Trim();
                int status = st;
                int sl_in = 1;
                // These two values are parsed from the trimmed text of header row 0. A blank or
                // non-numeric value throws, and the outer catch then unlocks the tag and sets
                // chekacc false.
                int tinh_trang_hddt = Convert.ToInt32(InvData2.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                // The status before processing. It is kept only to pass to updateCho2 in the
                // import-and-publish branch.
                int oldStatus = Convert.ToInt32(InvData2.TablePH.Rows[0]["status"].ToString().Trim());

                // The partner-specific data replaces InvData2.data wholesale. Every service call
                // below sends this returned set, not the one PrepareData built.
                InvData2.data = GetDataFromPartner(EInfo.Partner, st, InvData2.data);

                // Applies only when Type_HD is "ISSUE". If the option table has rows and the first
                // row's value is blank, the document is refused. If the option table has no rows,
                // the check is skipped entirely.
                if (Type_HD.Equals("ISSUE"))
                    if (InvData2.data.Tables["option"].Rows.Count > 0)
                        if (string.IsNullOrEmpty(InvData2.data.Tables["option"].Rows[0]["value"].ToString().Trim()))
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(46952, SysObj, "Khai báo loại hóa đơn trên portal không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                // The tinh_trang_hddt value written back when publishing fails by exception or
                // with a listed error code. Example: the call throws, so tinh_trang_hddt becomes 1
                // and updateCho2 stores it.
                int mChuaSinhSo = 1;
                // Column name that is concatenated into the dynamic UPDATE statements in the
                // closing loop.
                string mtTinhTrang = "tinh_trang_hddt";

                switch (st)
                {
                    // The publish action is split by M_IMPORT_HDDT. Value 0 runs the full
                    // import-and-publish call; value 1 runs the import-only call. Any other value
                    // leaves this switch without calling a service.
                    case ((int)TYPE_HD_TEXT.IMPORT_PUBLISH):
                        //--Phat hanh hoa don to FAST    
                        switch (M_IMPORT_HDDT)
                        {
                            case 0:     // phat hanh va cap so
                                // The header is marked with mChuaSinhSo before the service is
                                // contacted, so the stored state already shows a pending number if
                                // the call never comes back.
                                updateCho2(InvData2.TablePH, mChuaSinhSo, oldStatus);

                                try
                                {
                                    // formatFast is passed as the format argument. The adjustment
                                    // branch passes 3 or 4 and the replacement branch passes 1
                                    // instead.
                                    int formatFast = 0;
                                    // The token flag is false only when M_SD_TOKEN is exactly "0".
                                    // The import-only branch instead requires exactly "1".
                                    // Example: a value of "2" gives true here but false there.
                                    data = EInvoice.EIImportAndPublish(EInfo.Partner, EInfo.proxyServer,
                                        EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass,
                                        EInfo.username, EInfo.password, pattern, serial, chung_thuc, InvData2.data, formatFast, x, M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, StartupBase.M_LAN, Type_HD);
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from the service is shown to the user. The
                                    // status is reset to mChuaSinhSo and written, then the tag is
                                    // unlocked and the method returns with chekacc false.
                                    ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    tinh_trang_hddt = mChuaSinhSo;
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, oldStatus);
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // A non-empty Tables[0] means the partner rejected the request.
                                // Column 1 holds the message shown to the user and column 0 holds
                                // the code checked against error_list_fast.
                                if (data.Tables[0].Rows.Count > 0)
                                {
                                    //Thong bao loi code
                                    string error_code;

                                    ExMessageBox.Show(4194, SysObj, "[" + data.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); ;
                                    error_code = data.Tables[0].Rows[0][0].ToString().Trim();

                                    // A listed code resets the status to mChuaSinhSo. Any other
                                    // code keeps the value read from the header earlier. Either
                                    // way the status is written and chekacc stays false.
                                    if (error_list_fast.Any(c => c == error_code))
                                    {
                                        //doi trang thai de tu cap so chung tu sau.
                                        tinh_trang_hddt = mChuaSinhSo;
                                    }

                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, oldStatus);
                                    chekacc = false;
                                }
                                else
                                {
                                    // In preview mode, the current status is written back but no
                                    // returned number, XML or hash is stored. chekacc false also
                                    // skips the closing write-back loop.
                                    if (EInfo.IsPreview == 1)
                                    {
                                        updateCho2(InvData2.TablePH, tinh_trang_hddt, oldStatus);
                                        chekacc = false;
                                    }
                                    else
                                    {
                                        // Only the first result row's xml_inv feeds UpdateXML. The
                                        // returned so_ct_hddt is left-padded with spaces to the
                                        // database length of so_ct. Example: with a length of 12,
                                        // "123" becomes nine spaces followed by "123".
                                        daResult = data.Tables[1];
                                        if (daResult.Columns.Contains("xml_inv"))
                                        {
                                            string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                                            UpdateXML("", daResult.Rows[0]["xml_inv"].ToString(), hashValue, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                                    InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(), daResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                                        }
                                        // For each returned row, the UPDATE targets the header
                                        // table named in m_phdbf of the same-index TablePH row.
                                        // Only ma_hddt is changed, keyed by that row's stt_rec.
                                        for (int i = 0; i < daResult.Rows.Count; i++)
                                        {
                                            if (daResult.Columns.Contains("ma_hddt"))
                                            {
                                                string sql2 = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());

                                                SqlCommand cmdUpdate = new SqlCommand(sql2);
                                                cmdUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = daResult.Rows[i]["ma_hddt"].ToString().Trim();
                                                cmdUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                                SysObj.ExcuteNonQuery(cmdUpdate);
                                            }

                                            if (daResult.Columns.Contains("xml_inv"))
                                            {
                                                // The hash is computed from row 0's xml_inv on every
                                                // iteration, so each header row logs the same hash.
                                                string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                                                UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), hashValue);
                                            }
                                        }
                                        // Marks success so the closing loop writes the numbers
                                        // back and calls Post2.
                                        chekacc = true;
                                    }
                                }

                                break;
                            case 1:     //phat hanh va khong cap so
                                // Import-only uses the service account copied from EInfo, and
                                // sends no certificate, pattern or serial.
                                string serviceUser1 = string.Empty, servicePass1 = string.Empty;

                                serviceUser1 = EInfo.serviceUser;
                                servicePass1 = EInfo.servicePass;

                                try
                                {
                                    // Unlike the publish call, the token flag here is true only
                                    // when M_SD_TOKEN is exactly "1".
                                    data = EInvoice.EIImportInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, serviceUser1, servicePass1, InvData2.data, x, M_SD_TOKEN.Equals("1") ? true : false, Type_HD);
                                }
                                catch (Exception ex)
                                {
                                    // Same recovery as in the publish branch: show the message,
                                    // reset the status to mChuaSinhSo, unlock the tag and return.
                                    ExMessageBox.Show(4195, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); ;
                                    tinh_trang_hddt = mChuaSinhSo;
                                    updateCho2(InvData2.TablePH, tinh_trang_hddt, oldStatus);
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                if (data.Tables[0].Rows.Count > 0)
                                {
                                    // Any failure while reporting or saving the error state is
                                    // swallowed, leaving only chekacc false.
                                    try
                                    {
                                        //Thong bao loi code
                                        string error_code;

                                        ExMessageBox.Show(4194, SysObj, "[" + data.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); ;
                                        error_code = data.Tables[0].Rows[0][0].ToString().Trim();

                                        if (error_list_fast.Any(c => c == error_code))
                                        {
                                            //doi trang thai de tu cap so chung tu sau.
                                            tinh_trang_hddt = mChuaSinhSo;
                                        }

                                        updateCho2(InvData2.TablePH, tinh_trang_hddt, oldStatus);
                                        chekacc = false;
                                    }
                                    catch
                                    {
                                        chekacc = false;
                                    }

                                }
                                else
                                {
                                    // Unlike the publish branch, there is no preview check here: a
                                    // clean result is always stored.
                                    daResult = data.Tables[1];
                                    if (daResult.Columns.Contains("xml_inv"))
                                    {
                                        string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                                        UpdateXML("", daResult.Rows[0]["xml_inv"].ToString(), hashValue, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                                  InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(), daResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                                    }
                                    // Each row first logs the hash of row 0's xml_inv against its
                                    // header's stt_rec, then writes ma_hddt into the header table
                                    // named by m_phdbf when the result carries that column.
                                    for (int i = 0; i < daResult.Rows.Count; i++)
                                    {
                                        string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                                        UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), hashValue);

                                        if (daResult.Columns.Contains("ma_hddt"))
                                        {
                                            string sql2 = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());

                                            SqlCommand cmdUpdate = new SqlCommand(sql2);
                                            cmdUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = daResult.Rows[i]["ma_hddt"].ToString().Trim();
                                            cmdUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                            SysObj.ExcuteNonQuery(cmdUpdate);
                                        }
                                    }
                                    chekacc = true;
                                }

                                break;
                        }
                        break;
                    case (int)TYPE_HD_TEXT.ADJUST:
                        //--Dieu chinh hoa don to FAST    
                        M_MA_CT = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        // The format sent to EIAdjustment is 3 by default and becomes 4 for HD7.
                        int formatAdjust = 3;
                        // The original invoice is looked up by stt_rec_hdb. HD4 and HDR read ph21,
                        // while HD3, HD8 and every other code read ph81.
                        string sqlHD = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD4" || M_MA_CT == "HDR") sqlHD = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD3" || M_MA_CT == "HD8") sqlHD = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";

                        SqlCommand cmd = new SqlCommand(sqlHD);
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;

                        DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];

                        string so_ct_hddt0 = string.Empty;
                        string ngay_hddt = string.Empty;

                        if (dt.Rows.Count > 0)
                        {
                            // pattern and serial are filled from the original only when they are
                            // still empty. The original number and date are always overwritten.
                            // The date is parsed with the current culture and reformatted as
                            // yyyy-MM-dd.
                            pattern = pattern == string.Empty ? dt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct_hddt0 = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt = DateTime.Parse(dt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        //Dieu chinh bien ban dieu chinh

                        if (M_MA_CT.Equals("HD7"))
                        {
                            // For HD7, the original comes from tbdctt instead. p switches to
                            // sttDieuChinh, and phDieuChinh keeps the table that is updated in the
                            // closing loop.
                            formatAdjust = 4;

                            if (tbdctt.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                so_ct_hddt0 = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                ngay_hddt = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                p = sttDieuChinh;
                                phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                            }
                        }

                        // Only for the FAST partner or partner 6, the original's serial, pattern,
                        // number and date are written into Master row 0 of the data being sent.
                        if ((EInfo.Partner).Equals((int)EInfo.PARTNER.FAST) || EInfo.Partner.Equals(6))
                        {
                            InvData2.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData2.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData2.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_hddt0;
                            InvData2.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt;
                        }

                        if (EInfo.Partner == (int)EInfo.PARTNER.BKAV)
                        {
                            // For BKAV, the request carries the original's search key built from
                            // p, plus an adjustmentType option chosen by document code below.
                            InvData2.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(p));

                            // HD3 and HD4 send 1, and HD8 and HDR send 2. HD7 sends 2 when
                            // is_dc_tang is "1", otherwise 1 when is_dc_giam is "1", otherwise 3.
                            // Because is_dc_tang is tested first, a row with both set to "1" sends
                            // 2. Other codes send no adjustmentType.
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
                                    {
                                        InvData2.TableOption.Rows.Add("adjustmentType", "3");
                                    }
                                    break;
                                default:
                                    break;

                            }
                        }


                        try
                        {
                            // The original's number so_ct_hddt0 and the referenced key p are
                            // passed along with the adjusted data.
                            data = EInvoice.EIAdjustment(EInfo.Partner, EInfo.proxyServer, EInfo.urlService,
                                EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, pattern, serial, so_ct_hddt0,
                                 chung_thuc,
                                InvData2.data, formatAdjust, x, M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, StartupBase.M_LAN, p);
                        }
                        catch (Exception ex)
                        {
                            ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }



                        // A partner error unlocks the tag before showing the message, then leaves
                        // with chekacc false.
                        if (data.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4193, SysObj, "[" + data.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        // Preview mode stops before anything returned by the service is stored.
                        if (EInfo.IsPreview == 1) //xem hoa don
                        {
                            chekacc = false;
                            return;
                        }

                        daResult = data.Tables[1];
                        if (daResult.Columns.Contains("xml_inv"))
                        {
                            string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                            UpdateXML("", daResult.Rows[0]["xml_inv"].ToString(), hashValue, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                   InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(), daResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                        }
                        // Each result row writes ma_hddt into its header table and logs the hash
                        // of row 0's xml_inv against that header's stt_rec.
                        for (int i = 0; i < daResult.Rows.Count; i++)
                        {
                            mau_hddt = daResult.Rows[i]["mau_hddt"].ToString().Trim();
                            seri_hddt = daResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                            so_hddt = daResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                            status = st; ;
                            sl_in = 1;

                            if (daResult.Columns.Contains("ma_hddt"))
                            {
                                string sql2 = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());

                                SqlCommand cmdUpdate = new SqlCommand(sql2);
                                cmdUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = daResult.Rows[i]["ma_hddt"].ToString().Trim();
                                cmdUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                SysObj.ExcuteNonQuery(cmdUpdate);
                            }

                            string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                            UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), hashValue);

                        }

                        chekacc = true;
                        break;
                    case (int)TYPE_HD_TEXT.REPLACEMENT:
                        //--Thay the hoa don to FAST    
                        M_MA_CT = InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim();
                        // p is cleared so it holds a key only when the replacement link below is
                        // found.
                        int formatReplace = 1;
                        p = string.Empty;
                        string ma_hddt0 = string.Empty;

                        //Tim lai trang thai moi so chung tu bi thay the

                        cmd = new SqlCommand("SELECT stt_rec0,ngay_ct0, so_ct1,dmct.ma_ct,m_phdbf,m_ctdbf FROM dmhdtt inner join dmct on dmhdtt.ma_ct=dmct.ma_ct WHERE stt_rec1=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                        dt = SysObj.ExcuteReader(cmd).Tables[0];

                        ngay_hddt = string.Empty;
                        string ctHDCD = "";
                        string sct0 = "";
                        if (dt.Rows.Count > 0)
                        {
                            // Only the first link row is used. sttThayThe and phThayThe are shared
                            // fields and are read again in the closing loop.
                            sttThayThe = dt.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = dt.Rows[0]["m_phdbf"].ToString().Trim();
                            ctHDCD = dt.Rows[0]["m_ctdbf"].ToString().Trim();
                            ma_hddt0 = dt.Rows[0]["ma_ct"].ToString().Trim();
                            sct0 = dt.Rows[0]["so_ct1"].ToString().Trim();
                            p = sttThayThe;
                        }

                        // A replacement is refused when CheckPhanBo reports 1 for the replaced
                        // document; the message refers to an existing payment for it.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(1124, SysObj, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        // The replaced document's header table name comes from dmct.m_phdbf. Here
                        // pattern and serial are always overwritten, unlike in the adjustment
                        // branch.
                        cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        dt = SysObj.ExcuteReader(cmd).Tables[0];

                        so_ct_hddt0 = string.Empty;
                        if (dt.Rows.Count > 0)
                        {
                            pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt0 = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt = DateTime.Parse(dt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        if (EInfo.Partner == (int)EInfo.PARTNER.BKAV)
                        {
                            // For BKAV, a replacement is sent as adjustmentType "4", together with
                            // the replaced document's search key.
                            InvData2.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(p));
                            //Loại điều chỉnh là thay thế
                            InvData2.TableOption.Rows.Add("adjustmentType", "4");

                        }

                        // Set false before the call so any early exit below leaves a failed
                        // result.
                        chekacc = false;

                        try
                        {
                            // so_ct_hddt0, the replaced document's number, is passed twice, and p
                            // carries its stt_rec.
                            data = EInvoice.EIReplace(EInfo.Partner, EInfo.proxyServer,
                                    EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, pattern, serial, so_ct_hddt0,
                                     chung_thuc,
                                    InvData2.data, formatReplace, x, M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, StartupBase.M_LAN, p, so_ct_hddt0);
                        }
                        catch (Exception ex)
                        {
                            ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }


                        // As in the adjustment branch, a partner error unlocks the tag, shows the
                        // message and returns.
                        if (data.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4193, SysObj, "[" + data.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        if (EInfo.IsPreview == 1) //xem hoa don
                        {
                            chekacc = false;
                            return;
                        }

                        daResult = data.Tables[1];
                        if (daResult.Columns.Contains("xml_inv"))
                        {
                            string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                            UpdateXML("", daResult.Rows[0]["xml_inv"].ToString(), hashValue, InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                   InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(), daResult.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);
                        }

                        // The locals assigned here are not read after the loop; the work done is
                        // the ma_hddt update and the hash log for each returned row.
                        for (int i = 0; i < daResult.Rows.Count; i++)
                        {
                            mau_hddt = daResult.Rows[i]["mau_hddt"].ToString().Trim();
                            seri_hddt = daResult.Rows[i]["so_seri_hddt"].ToString().Trim();
                            so_hddt = daResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec = InvData2.TablePH.DefaultView[i]["stt_rec"].ToString().Trim();
                            status = st; ;
                            sl_in = 1;

                            if (daResult.Columns.Contains("ma_hddt"))
                            {
                                string sql2 = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                InvData2.TablePH.Rows[i]["m_phdbf"].ToString().Trim());

                                SqlCommand cmdUpdate = new SqlCommand(sql2);
                                cmdUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = daResult.Rows[i]["ma_hddt"].ToString().Trim();
                                cmdUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                                SysObj.ExcuteNonQuery(cmdUpdate);
                            }

                            string hashValue = GetHashFromString(daResult.Rows[0]["xml_inv"].ToString());
                            UpdateDmDataLogs(InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim(), hashValue);


                        }

                        chekacc = true;

                        // After a successful replacement, the replaced document's status is set to
                        // 3 in its own header table. The closing loop later stamps its
                        // tinh_trang_hddt as well.
                        sql = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                        sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        SysObj.ExcuteNonQuery(sql);

                        // Post2 runs here once per returned number, with the replaced document's
                        // ma_ct and stt_rec. The closing loop runs Post2 again for the new
                        // document's own code and key.
                        for (int i = 0; i < daResult.Rows.Count; i++)
                        {
                            Post2(daResult.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), ma_hddt0, sttThayThe);
                        }

                        break;
                    case (int)TYPE_HD_TEXT.DELETE:
                        // blnIsSave set true means the book check failed and the delete is
                        // skipped.
                        bool blnIsSave = false;

                        // isHuyHDDT is set before any check, so it stays true even when the delete
                        // is refused.
                        isHuyHDDT = true;

                        // The book check runs only when CheckND51 accepts the book code. CheckQS
                        // receives the document date as yyyyMMdd and the user id as Int16; an id
                        // above 32767 throws and is handled by the outer catch.
                        if (CheckND51(InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData2.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData2.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                int checkQS = CheckQS(InvData2.TablePH.Rows[0]["ma_qs"].ToString(), DateTime.Parse(InvData2.TablePH.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                // A result of 1 reports an invalid book start date and 2 reports
                                // missing permission on the book. Any other result lets the delete
                                // proceed.
                                if (checkQS == 1)
                                {
                                    ExMessageBox.Show(460, SysObj, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    blnIsSave = true;
                                }
                                else if (checkQS == 2)
                                {
                                    ExMessageBox.Show(465, SysObj, "Quyền sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    blnIsSave = true;
                                }
                            }
                        }

                        if (!blnIsSave)
                        {
                            try
                            {
                                // No service is called for a delete. The header is marked as
                                // waiting to send a recall notice, with a cancelled state.
                                updateCho2(InvData2.TablePH, ((int)TYPE_HD.MessageProcessTBao_BangKe_HuyHoaDon.CHO_GUI_THONGBAO_THU_HOI), (int)TYPE_HD.isTinhTrang.HUY_HOA_DON);

                                chekacc = true;
                            }
                            catch (Exception ex)
                            {
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                ErrorLog.CatchMessage(ex);
                            }

                            if (chekacc)
                            {
                                // The pattern, serial and number are re-read from the document's
                                // own header table. If the row is missing, the tag is unlocked and
                                // the method fails.
                                cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt from " + InvData2.TablePH.DefaultView[0]["m_phdbf"].ToString().Trim() + " where stt_rec=@stt_rec");
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.DefaultView[0]["stt_rec"].ToString();
                                dt = SysObj.ExcuteReader(cmd).Tables[0];

                                pattern = string.Empty;
                                serial = string.Empty;
                                so_ct_hddt0 = string.Empty;
                                if (dt.Rows.Count > 0)
                                {
                                    pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                                    serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    so_ct_hddt0 = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                }
                                else
                                {
                                    Unlock_Released(getTagHDDT);
                                    chekacc = false;
                                    return;
                                }

                                // Both guards check the table count before indexing, so an empty
                                // result set skips the error report and the XML update.
                                if (data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                                {
                                    ExMessageBox.Show(4193, SysObj, "[" + data.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    return;
                                }

                                if (data.Tables.Count > 1 && data.Tables[1].Columns.Contains("xml_inv")) UpdateXML("", data.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(data.Tables[1].Rows[0]["xml_inv"].ToString()), InvData2.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[0]["ma_qs"].ToString().Trim(), data.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct_hddt);

                                chekacc = true;
                                status = st;
                            }
                        }
                        else chekacc = false;
                        break;

                }

                FInvoice.WriteLog("\nPH xong cập nhật lại trạng thái FA: {0:hh\\:mm\\:ss}");
                // The write-back runs only on success. Preview and every error path leave chekacc
                // false and skip it.
                if (chekacc)
                {
                    //Xử lý một lúc nhiều hóa đơn
                    DataTable daResult2 = daResult.Copy();

                    for (int i = 0; i < daResult2.Rows.Count; i++)
                    {
                        sql = new SqlCommand();
                        // Update_hddt stores the pattern, serial and padded number on the
                        // document, together with the print count, user, partner and state.
                        sql.CommandText = "Update_hddt";
                        sql.CommandType = CommandType.StoredProcedure;

                        M_MA_CT = InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim();
                        sql.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim();
                        sql.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = daResult2.Rows[i]["mau_hddt"].ToString().Trim();
                        sql.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = daResult2.Rows[i]["so_seri_hddt"].ToString().Trim();
                        sql.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = daResult2.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        sql.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                        sql.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim();
                        sql.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                        sql.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                        // When st equals 3 or 4, the state is SINH_SO. Otherwise it is status,
                        // which every branch leaves equal to st. Example: st = 3 always stores
                        // SINH_SO.
                        sql.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st.Equals(3) || st.Equals(4) ? (int)TYPE_HD.isTinhTrang.SINH_SO : status;
                        sql.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;

                        SysObj.ExcuteNonQuery(sql);

                        // After the main record, the document referred to by this action is
                        // stamped as well.
                        switch (st)
                        {
                            case ((int)TYPE_HD_TEXT.ADJUST):
                                // HD7 updates phDieuChinh, HD3 and HD8 update PH81, and HD4, HDR
                                // and any other code update PH21. All of them are keyed by
                                // sttDieuChinh.
                                switch (M_MA_CT)
                                {
                                    case "HD7":
                                        // Each statement stores the status as text via
                                        // LTRIM(STR()), the date as yyyymmdd (style 112), the time
                                        // as hh:mi:ss (style 108) and the user id as varchar(10).
                                        sql = new SqlCommand("UPDATE  " + phDieuChinh + " set " + mtTinhTrang + " = LTRIM(STR(" + status + "))," +
                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    case "HD3":
                                    case "HD8":
                                        sql = new SqlCommand("UPDATE  PH81 set " + mtTinhTrang + " = LTRIM(STR(" + status + "))," +
                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    case "HD4":
                                    case "HDR":
                                        sql = new SqlCommand("UPDATE  PH21 set " + mtTinhTrang + " = LTRIM(STR(" + status + "))," +
                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;
                                    default:
                                        sql = new SqlCommand("UPDATE  PH21 set " + mtTinhTrang + " = LTRIM(STR(" + status + "))," +
                                            "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                        break;

                                }

                                sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                SysObj.ExcuteNonQuery(sql);
                                break;
                            case ((int)TYPE_HD_TEXT.REPLACEMENT):
                                // The replaced document's header table is keyed by sttThayThe,
                                // both taken from the dmhdtt link found earlier.
                                sql = new SqlCommand("UPDATE  " + phThayThe + " set " + mtTinhTrang + " = LTRIM(STR(" + status + "))," +
                                    "[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                SysObj.ExcuteNonQuery(sql);
                                break;
                            case ((int)TYPE_HD_TEXT.DELETE):
                                // Only for BKAV, the original document behind an adjustment is
                                // located and passed to Update_hdb.
                                if (EInfo.Partner == (int)EInfo.PARTNER.BKAV)
                                {
                                    string stt_rec_hddc = "";
                                    string ma_ct_hoa_don_dc = "";
                                    string m_phdbf = "";
                                    switch (M_MA_CT)
                                    {
                                        case "HD7":
                                            // For HD7, the original's code and key come from this
                                            // header row, and its header table is resolved through
                                            // the GetHdInfor procedure. tbdctt is also reset to an
                                            // empty table here.
                                            stt_rec_hddc = InvData2.TablePH.Rows[i]["stt_rec_dc"].ToString().Trim();
                                            ma_ct_hoa_don_dc = InvData2.TablePH.Rows[i]["ma_ct_dc"].ToString().Trim();
                                            tbdctt = new DataTable();

                                            SqlCommand d_sql1 = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                            d_sql1.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct_hoa_don_dc;
                                            d_sql1.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hddc;

                                            DataSet dsk = SysObj.ExcuteReader(d_sql1);

                                            if (dsk.Tables[0].Rows.Count > 0) m_phdbf = dsk.Tables[0].Rows[0]["ph"].ToString();
                                            break;
                                        case "HD3":
                                        case "HD8":
                                            // HD3 and HD8 point to an HDA document in ph81, and
                                            // HD4 and HDR point to an HD1 document in ph21. The
                                            // key is taken from detail row 0's stt_rec_hdb.
                                            stt_rec_hddc = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                            ma_ct_hoa_don_dc = "HDA";
                                            m_phdbf = "ph81";
                                            break;
                                        case "HD4":
                                        case "HDR":
                                            stt_rec_hddc = InvData2.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                            ma_ct_hoa_don_dc = "HD1";
                                            m_phdbf = "ph21";
                                            break;
                                        // Any other code passes empty strings to Update_hdb.
                                        default:
                                            break;
                                    }

                                    Update_hdb(stt_rec_hddc, ma_ct_hoa_don_dc, m_phdbf);
                                }

                                break;
                        }

                        // Every action except delete posts the new number under the document's own
                        // code and key.
                        if (st != (int)TYPE_HD_TEXT.DELETE)
                        {
                           
                            Post2(daResult2.Rows[i]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData2.TablePH.Rows[i]["ma_ct"].ToString().Trim(), InvData2.TablePH.Rows[i]["stt_rec"].ToString().Trim());
                        }
                    }
                }
                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");
            }
            catch (Exception ex)
            {
                // Any exception thrown along the way, including parse and database errors, ends
                // with chekacc false, the tag unlocked and the exception logged.
                chekacc = false;
                Unlock_Released(getTagHDDT);
                ErrorLog.CatchMessage(ex);
            }
        }

    }
}
