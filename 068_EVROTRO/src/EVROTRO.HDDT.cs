using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using FA11Einvoice;
using FastEInvoiceService;
using JalroTra;
using LorlaNor;
using System.Windows.Interop;
using SmErrorLib;
using Microsoft.Win32;
using SysLib;
using Sql = JalroTra.Sql;
namespace EVROTRO
{
    public partial class EVROTRO
    {
        #region HDDT
        

        /// <summary>
        /// ký số và truyền lên thuế hoá đơn của nhà cung cấp.
        /// </summary>
        /// <param name="stt_rec"></param>
        /// <param name="st">2: phát hành. 3: điều chỉnh. 4: thay thế. 9: xoá</param>
        private static void HDDT(string stt_rec, int st, X509Certificate2 cert_logo)
        {
           
            
            // These three are reused by all branches: sql is rebuilt for each query, ds holds a
            // service reply or query result, and dt holds the rows of a lookup query.
            SqlCommand sql;
            System.Data.DataSet ds;
            DataTable dt;
            try
            {
                
                
                // Start as empty objects; each branch replaces them with a service reply or query
                // result before reading them.
                ds = new DataSet();
                dt = new DataTable();
                // With no loaded account configuration nothing can be sent, so the run stops
                // before any invoice data is built and chekacc, the shared result flag, is set
                // false.
                if (EInfo.dsInfor.Tables.Count == 0) {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return; 
                }
                
                // Either URL being empty stops the run before any invoice data is prepared, with
                // message 4133.
                if (EInfo.urlVNPT_Business == string.Empty || EInfo.urlFastService == string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4133, "Kiểm tra lại khai báo tài khoản kết nối phiếu xuất điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // isCancelled is the operation-kind argument sent to the service: it stays 0 for
                // issue and import, is chosen per partner and document code for adjustment, and is
                // 1 for replacement.
                string refId;
                int isCancelled;
                refId = string.Empty;
                isCancelled = 0;

                //fill thông tin vào lớp InvData
                InvData.CreateStruct(st);
                // PrepareData runs after CreateStruct for the same st and works on a copy of
                // DsTrans, so whatever it does to its input stays off DsTrans itself.
                InvData.PrepareData(DsTrans.Copy(), stt_rec, st);
                // Only when M_CANCEL_ACTION_HDDT is 1 does an error recorded in isErrorLib0 abort
                // the run; with any other setting the run goes on despite that flag.
                if (M_CANCEL_ACTION_HDDT.Equals(1) && isErrorLib0)
                {
                    Unlock_Released(getTagHDDT);
                    Msg.Show(4699, "Có lỗi xảy ra trong thư viện phát hành EVROTRO0.dll!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }
                
                // For adjustments the service reference is the adjustment record key held in
                // sttDieuChinh; otherwise it is the current header's stt_rec. The replacement and
                // information-adjustment paths overwrite it later.
                refId = st == 3 ? sttDieuChinh : InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();

                // These locals feed the Update_hddt call at the end; each successful branch fills
                // them from the service reply or, for cancellation, from the stored header.
                string mau_hd, so_seri_hd, so_hd, ngay_hd, ngay_hd0, stt_rec_ph, ma_ct;
                int sl_in, tinh_trang_hddt, status;
                mau_hd = string.Empty;
                so_seri_hd = string.Empty;
                so_hd = string.Empty;
                ngay_hd = string.Empty;
                ngay_hd0 = string.Empty;
                // ma_ct here holds the header's so_ct value, and that is what every UpdateXML call
                // below receives as its last argument.
                stt_rec_ph = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                ma_ct = InvData.TablePH.DefaultView[0]["so_ct"].ToString().Trim();

                #region setvalue
                // sl_in is 1 on every path and is sent as @Sl_in.
                sl_in = 1;
                // The header's current state and status, kept so failure paths can write them back
                // through updateCho. Convert.ToInt32 throws FormatException on empty or
                // non-numeric text, which ends in the outer catch.
                tinh_trang_hddt = Convert.ToInt32(InvData.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                status = Convert.ToInt32(InvData.TablePH.Rows[0]["status"].ToString().Trim());
                #endregion

                // The partner-specific form of the invoice data replaces InvData.data; every
                // service call below sends this DataSet.
                InvData.data = GetDataFromPartner(EInfo.Partner, st, InvData.data);
                switch (st)
                {
                    #region phat_hanh
                    // Issue: M_IMPORT_HDDT 0 imports and publishes in one call, 1 only imports;
                    // any other value does nothing here.
                    case 2:
                        #region Phát hành
                        if (M_IMPORT_HDDT == 0)
                        {
                            // Before the call the header is marked through updateCho2 on
                            // InvData2.TablePH with state 1 for partner 4 when not previewing;
                            // partner 1 is marked with state 1 and the others keep their current
                            // state.
                            if (EInfo.Partner == 4 && EInfo.IsPreview != 1)
                                updateCho2(InvData2.TablePH, 1, status);
                            else
                            {
                                if (EInfo.Partner == 1)
                                {
                                    tinh_trang_hddt = 1;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                }
                                else
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                            }
                            // issueCode and isCancelled are both 0 for a plain issue.
                            try
                            {
                                int issueCode;
                                issueCode = 0;
                                string acq;
                                acq = string.Empty;

                                // The token flag is false only when M_SD_TOKEN is "0"; any other
                                // text, for example "2", sends true.
                                ds = EInvoice.EIImportAndPublish(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser,
                                            EInfo.servicePass, EInfo.username, EInfo.password, pattern, serial, cert_logo, InvData.data, issueCode, isCancelled,
                                                            M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, Type_HD);
                            }
                            catch (Exception ex)
                            {
                                // A thrown call leaves the header in state 1 rather than its
                                // original state, then stops.
                                Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                tinh_trang_hddt = 1;
                                updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                return;
                            }

                            // Any row in table 0 is a service error: its message in column 1 is
                            // shown and chekacc ends false.
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                Msg.Show(ds.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                string error_code = string.Empty;
                                // For partner 4 an error code found in error_list_fast and not in
                                // errCodeNotInList sets state 1; any other code keeps the header's
                                // original state. For example a code in both lists keeps the
                                // original state.
                                if (EInfo.Partner.Equals(4))
                                {
                                    error_code = ds.Tables[0].Rows[0][0].ToString().Trim();
                                    if (error_list_fast.Any(x => x.Equals(error_code)) && !errCodeNotInList.Any(x => x.Equals(error_code)))
                                    {
                                        tinh_trang_hddt = 1;
                                    }
                                }
                                // Writes the chosen state back to the header, whether or not it
                                // was changed above.
                                updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                chekacc = false;
                            }
                            else
                            {
                                // A preview restores the header's state and leaves chekacc false,
                                // so Update_hddt and Post are skipped.
                                if (EInfo.IsPreview == 1)
                                {
                                    #region In thử
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                    chekacc = false;
                                    #endregion
                                }
                                else
                                {
                                    // The returned XML is stored with its hash only if the reply
                                    // has an xml_inv column; the number is left-padded with spaces
                                    // to the so_ct field length, so with a length of 12 the text
                                    // 123 becomes nine spaces followed by 123.
                                    if (ds.Tables[1].Columns.Contains("xml_inv")) UpdateXML(stt_rec, ds.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), ma_ct);
                                    //số hoá đơn được phát hành
                                    mau_hd = EInfo.Partner == 7 ? InvData.data.Tables["generalInvoiceInfo"].Rows[0]["mau_hddt"].ToString().Trim() : ds.Tables[1].Rows[0]["mau_hddt"].ToString().Trim();
                                    // For partner 7 the pattern and serial come from the
                                    // generalInvoiceInfo table that was sent; other partners take
                                    // them from the reply.
                                    so_seri_hd = EInfo.Partner == 7 ? InvData.data.Tables["generalInvoiceInfo"].Rows[0]["so_seri_hddt"].ToString().Trim() : ds.Tables[1].Rows[0]["so_seri_hddt"].ToString().Trim();
                                    so_hd = ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    // ngay_hd stays empty when the reply has no ngay_hddt column,
                                    // and Update_hddt then receives an empty @ngay_hddt.
                                    if (ds.Tables[1].Columns.Contains("ngay_hddt")) ngay_hd = ds.Tables[1].Rows[0]["ngay_hddt"].ToString().Trim();

                                    stt_rec_ph = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                    // State 2 (st) is what Update_hddt receives for an issued
                                    // invoice.
                                    tinh_trang_hddt = st;
                                    sl_in = 1;
                                    // The header table name comes from m_phdbf and is formatted
                                    // into the SQL text, while the values go in as parameters.
                                    // Nothing is written when the reply has no ma_hddt column.
                                    if (ds.Tables[1].Columns.Contains("ma_hddt"))
                                    {
                                        SqlCommand sqlUpdate = new SqlCommand(string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim()));
                                        sqlUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = ds.Tables[1].Rows[0]["ma_hddt"].ToString().Trim();
                                        sqlUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                        Sql.ExcuteNonQuery(sqlUpdate);
                                    }

                                    // Setting chekacc true lets the shared tail after the switch
                                    // run.
                                    chekacc = true;
                                }

                            }
                        }
                        else if (M_IMPORT_HDDT == 1)
                        {
                            // Credentials for the import-only call.
                            string imUser, imPass;
                            imUser = string.Empty;
                            imPass = string.Empty;
                            if (EInfo.Partner.Equals(1))
                            {
                                // For partner 1 with M_SD_TOKEN "1" the account username and
                                // password are used; otherwise the service user is paired with
                                // servicePass run through EInvoiceService.DecryptString and then
                                // InvoiceFunc.Encrypt.
                                imUser = M_SD_TOKEN.Equals("1") ? EInfo.username : EInfo.serviceUser;
                                try
                                {
                                    imPass = M_SD_TOKEN.Equals("1") ? EInfo.password : InvoiceFunc.Encrypt(FastEInvoiceService.EInvoiceService.DecryptString(EInfo.servicePass));
                                }
                                catch (Exception)
                                {
                                    // If that decrypt or re-encrypt throws, the password falls
                                    // back to InvoiceFunc.Decrypt of the stored servicePass.
                                    imPass = InvoiceFunc.Decrypt(EInfo.servicePass);
                                }
                            }
                            else
                            {
                                // Other partners send the stored service user and password
                                // unchanged.
                                imUser = EInfo.serviceUser;
                                imPass = EInfo.servicePass;
                            }
                            try
                            {
                                // Both the stored service credentials and imUser and imPass are
                                // passed. Here the token flag is true only for "1", so M_SD_TOKEN
                                // "2" sends true when publishing but false when importing.
                                ds = EInvoice.EIImportInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.serviceUser,
                                            EInfo.servicePass, imUser, imPass, InvData.data, isCancelled,
                                                            M_SD_TOKEN.Equals("1") ? true : false, Type_HD);
                            }
                            catch (Exception ex)
                            {
                                // Unlike the publish path, a thrown import call restores the
                                // header's original state.
                                Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                return;
                            }
                            // The inner try ensures that even a malformed error table ends with
                            // chekacc false.
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                try
                                {
                                    Msg.Show(ds.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                    chekacc = false;
                                }
                                catch { chekacc = false; }
                            }
                            else
                            {
                                // Same storage as the publish path, without the partner 7 special
                                // case and without reading ngay_hddt.
                                if (ds.Tables[1].Columns.Contains("xml_inv")) UpdateXML(stt_rec, ds.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), ma_ct);
                                //số hoá đơn được phát hành
                                mau_hd = ds.Tables[1].Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hd = ds.Tables[1].Rows[0]["so_seri_hddt"].ToString().Trim();
                                // The number is not trimmed before padding, so spaces in the reply
                                // count toward the field width.
                                so_hd = ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec_ph = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                // Partner 1 records state 1 after an import; others record st,
                                // which is 2.
                                tinh_trang_hddt = EInfo.Partner.Equals(1) ? 1 : st;
                                sl_in = 1;
                                if (ds.Tables[1].Columns.Contains("ma_hddt"))
                                {
                                    SqlCommand sqlUpdate = new SqlCommand(string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim()));
                                    sqlUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = ds.Tables[1].Rows[0]["ma_hddt"].ToString().Trim();
                                    sqlUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(sqlUpdate);
                                }
                                chekacc = true;
                            }
                        }
                        #endregion
                        break;
                    #endregion
                    #region dieu_chinh
                    // Adjustment of an issued invoice.
                    case 3:
                        #region Điều chỉnh
                        string ma_ct_hdb;
                        // Default operation kind 3; the partner blocks below may change it.
                        isCancelled = 3;
                        #region Lấy tham chiếu
                        // Maps a document code to the header table of the original invoice it
                        // adjusts.
                        Dictionary<string, string> searchConfig = new Dictionary<string, string>();
                        searchConfig.Add("HD4", "PH24");
                        searchConfig.Add("HDR", "PH60");
                        searchConfig.Add("HD3", "PH23");
                        searchConfig.Add("HD8", "PH28");
                        searchConfig.Add("HDA", "PH81");
                        searchConfig.Add("HD1", "PH21");
                        searchConfig.Add("PXF", "PH86");
                        searchConfig.Add("PXD", "PH84");
                        searchConfig.Add("PXE", "PH85");
                        searchConfig.Add("PXV", "PH95");
                        ma_ct_hdb = string.Empty;
                        // The code is characters two to four of the trimmed stt_rec_hdb; a key
                        // shorter than four characters makes Substring throw into the outer catch,
                        // and a null or empty key leaves the code empty.
                        if (!string.IsNullOrEmpty(stt_rec_hdb)) ma_ct_hdb = stt_rec_hdb.Trim().Substring(1, 3);

                        // Keys are unique, so at most one entry matches and the loop keeps its
                        // table name.
                        var item = searchConfig.Where(i => i.Key == ma_ct_hdb);
                        string tableHD = string.Empty;
                        foreach (var key in item)
                        {
                            tableHD = key.Value;
                        }
                        // phieu xuat gia co bang ke
                        if (string.IsNullOrEmpty(tableHD))
                        {
                            // With no match, the current code chooses the table: HD4 or HDR use
                            // ph21, HD3 or HD8 use ph81.
                            if (M_MA_CT == "HD4" || M_MA_CT == "HDR") tableHD = "ph21";
                            if (M_MA_CT == "HD3" || M_MA_CT == "HD8") tableHD = "ph81";
                        }
                        // Anything still unresolved reads from ph81.
                        tableHD = string.IsNullOrEmpty(tableHD) ? "ph81" : tableHD;
                        // Loads the original invoice's pattern, serial, number and date.
                        sql = new SqlCommand(string.Format(@"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from {0} where stt_rec=@stt_rec", tableHD));
                        sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        dt = Sql.ExcuteReader(sql).Tables[0];
                        so_hd = string.Empty;
                        ngay_hd0 = string.Empty;
                        if (dt.Rows.Count > 0)
                        {
                            // pattern and serial are shared fields and are only filled here when
                            // still empty, so values set before this call win. The date becomes
                            // yyyy-MM-dd; DateTime.Parse throws on unparsable text into the outer
                            // catch.
                            pattern = pattern == string.Empty ? dt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_hd = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hd0 = DateTime.Parse(dt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        // Partners 2 and 6 carry the original invoice's reference in the Master
                        // row's columns ending in 00 or 0.
                        if (EInfo.Partner.Equals(2) || EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_hd;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hd0;
                        }

                        // HD7 and PX7 are information adjustments.
                        if (M_MA_CT.Equals("HD7") || M_MA_CT.Equals("PX7")) //thong tin dieu chinh
                        {
                            if (EInfo.Partner.Equals(2))
                            {
                                // Partner 2 rejects this; the partner's name for the message is
                                // read in Vietnamese when M_LAN is "V" and otherwise from
                                // ten_ncc2, and stays empty when dmncc has no row.
                                sql = new SqlCommand(string.Format("select ten_ncc,ten_ncc2 from dmncc where ma_ncc = {0}", EInfo.Partner));
                                string ten_ncc = string.Empty;
                                DataSet dsNcc = Sql.ExcuteReader(sql);
                                if (dsNcc.Tables.Count > 0 && dsNcc.Tables[0].Rows.Count > 0)
                                    ten_ncc = M_LAN.Equals("V") ? dsNcc.Tables[0].Rows[0]["ten_ncc"].ToString() : dsNcc.Tables[0].Rows[0]["ten_ncc2"].ToString();
                                Unlock_Released(getTagHDDT);
                                Msg.Show(3391, "[" + ten_ncc + "] không hỗ trợ chức năng điều chỉnh thông tin!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                chekacc = false;
                                return;
                            }
                            else
                            {
                                // Operation kind 4, with the reference taken from the first row of
                                // tbdctt. If tbdctt is empty, the values from the lookup above
                                // stay.
                                isCancelled = 4;
                                if (tbdctt.Rows.Count > 0)
                                {
                                    pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                    serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                    so_hd = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                    // Partner 6 gets the Master reference columns overwritten with
                                    // this invoice's number and date; partner 2 cannot reach this
                                    // line.
                                    if (EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_hd;
                                    ngay_hd0 = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                    if (EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hd0;
                                    // phDieuChinh keeps the adjusted record's header table for the
                                    // status update in the shared tail.
                                    refId = sttDieuChinh;
                                    phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                                }
                            }
                        }

                        // For partners 1 and 3, HD3 or HD4 send kind 3 and HD8 or HDR send kind 2;
                        // other codes keep the value set above, such as 4 for HD7 or PX7.
                        if (EInfo.Partner == 1 || EInfo.Partner == 3)
                        {
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    {
                                        isCancelled = 3;
                                        break;
                                    }
                                case "HD8":
                                case "HDR":
                                    {
                                        isCancelled = 2;
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                        //fast
                        if (EInfo.Partner == 4)
                        {
                            // Partner 4 receives its options as name and value rows: the original
                            // invoice's search key, then an adjustment type.
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(refId));
                            switch (M_MA_CT)
                            {
                                //tăng giảm bằng so voi ban đầu
                                case "HD3":
                                case "HD4":
                                    {
                                        // HD3 and HD4 send type 1, HD8 and HDR send type 2; codes
                                        // not listed add no adjustmentType row.
                                        InvData.TableOption.Rows.Add("adjustmentType", "1");
                                        break;
                                    }
                                case "HD8":
                                case "HDR":
                                    {
                                        InvData.TableOption.Rows.Add("adjustmentType", "2");
                                        break;
                                    }

                                //chính là dành cho điều chỉnh thông tin
                                case "HD7":
                                case "PX7":
                                    {
                                        // For information adjustments the header flags decide:
                                        // is_dc_tang "1" sends 2, otherwise is_dc_giam "1" sends
                                        // 1, otherwise or when either column is missing 3.
                                        if (InvData.TablePH.Columns.Contains("is_dc_tang") && InvData.TablePH.Columns.Contains("is_dc_giam"))
                                        {
                                            if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                            {
                                                InvData.TableOption.Rows.Add("adjustmentType", "2");
                                            }
                                            else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                            {
                                                InvData.TableOption.Rows.Add("adjustmentType", "1");
                                            }
                                            else
                                            {
                                                InvData.TableOption.Rows.Add("adjustmentType", "3");
                                            }
                                        }
                                        else
                                        {
                                            InvData.TableOption.Rows.Add("adjustmentType", "3");
                                        }
                                        break;
                                    }

                            }
                        }

                        //hda
                        if (EInfo.Partner == 5)
                        {
                            // Partner 5 uses numbers of its own: HD3 or HD4 send 2, HD8 or HDR
                            // send 1, and for HD7 or PX7 an increase flag sends 1, a decrease flag
                            // 2, otherwise 3. In both partner 4 and 5 an increase flag matches the
                            // HD8/HDR value and a decrease flag the HD3/HD4 value.
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    isCancelled = 2;
                                    break;
                                case "HD8":
                                case "HDR":
                                    isCancelled = 1;
                                    break;
                                case "HD7":
                                case "PX7":
                                    if (InvData.TablePH.Columns.Contains("is_dc_tang") && InvData.TablePH.Columns.Contains("is_dc_giam"))
                                    {
                                        if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1") isCancelled = 1;
                                        else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1") isCancelled = 2;
                                        else isCancelled = 3;
                                    }
                                    else
                                    {
                                        isCancelled = 3;
                                    }
                                    break;
                            }
                        }
                        #endregion
                        try
                        {
                            // so_hd is the original invoice's number from the lookup above,
                            // isCancelled the chosen kind and refId the reference.
                            ds = EInvoice.EIAdjustment(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService,
                                EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, pattern, serial, so_hd, cert_logo, InvData.data, isCancelled, 0,
                                (M_SD_TOKEN.Equals("0") ? false : true), EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, refId, Type_HD);
                        }
                        catch (Exception ex)
                        {
                            // No updateCho here, as this branch changes no header state before the
                            // call.
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }


                        // A service error shows its message, applies the partner 4 state rule and
                        // writes the state back.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            //hddt trả về lỗi.
                            Unlock_Released(getTagHDDT);
                            Msg.Show(ds.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            string error_code = string.Empty;
                            if (EInfo.Partner.Equals(4))
                            {
                                error_code = ds.Tables[0].Rows[0][0].ToString().Trim();
                                if (error_list_fast.Any(x => x.Equals(error_code)) && !errCodeNotInList.Any(x => x.Equals(error_code)))
                                {
                                    tinh_trang_hddt = 1;
                                }
                            }
                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                            chekacc = false;
                            return;
                        }
                        else
                        {
                            // A preview returns before anything is stored.
                            if (EInfo.IsPreview == 1)
                            {
                                #region In thử
                                chekacc = false;
                                return;
                                #endregion
                            }
                            else
                            {
                                // Storage matches the issue path: XML and hash, pattern, serial,
                                // padded number and ma_hddt.
                                if (ds.Tables[1].Columns.Contains("xml_inv")) UpdateXML(stt_rec, ds.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), ma_ct);
                                //số hoá đơn được phát hành
                                mau_hd = ds.Tables[1].Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hd = ds.Tables[1].Rows[0]["so_seri_hddt"].ToString().Trim();
                                so_hd = ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec_ph = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                // tinh_trang_hddt becomes 3 here, but Update_hddt receives 2 for
                                // the current record; the value 3 goes to the adjusted original in
                                // the shared tail.
                                tinh_trang_hddt = st;
                                sl_in = 1;
                                if (ds.Tables[1].Columns.Contains("ma_hddt"))
                                {
                                    SqlCommand sqlUpdate = new SqlCommand(string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim()));
                                    sqlUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = ds.Tables[1].Rows[0]["ma_hddt"].ToString().Trim();
                                    sqlUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(sqlUpdate);
                                }
                                chekacc = true;
                            }
                        }
                        #endregion
                        break;
                    #endregion
                    #region replace
                    // Replacement of an issued invoice by the current record.
                    case 4:
                        #region Thay thế
                        #region Hóa đơn thay thế
                        // Kind 1; refId is cleared so only a found link sets it.
                        isCancelled = 1;
                        refId = string.Empty;
                        string ma_ct_bl, phManyInvoice, so_ct_bl;
                        ma_ct_bl = string.Empty;
                        // The link table is dmpxtt when Type_HD is "ISSUE" and dmhdtt otherwise;
                        // stt_rec1 is the new record, stt_rec0 the replaced one, and dmct supplies
                        // the replaced document's header and detail table names.
                        sql = new SqlCommand("SELECT stt_rec0,ngay_ct0, so_ct1,b.ma_ct,m_phdbf,m_ctdbf FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " a inner join dmct b on a.ma_ct=b.ma_ct WHERE stt_rec1=@stt_rec");
                        sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

                        dt = Sql.ExcuteReader(sql).Tables[0];
                        ngay_hd0 = string.Empty;
                        phManyInvoice = "";
                        so_ct_bl = "";
                        if (dt.Rows.Count > 0)
                        {
                            // sttThayThe and phThayThe are shared fields read again in the shared
                            // tail; with no link row they keep whatever values they already held.
                            sttThayThe = dt.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = dt.Rows[0]["m_phdbf"].ToString().Trim();
                            phManyInvoice = dt.Rows[0]["m_ctdbf"].ToString().Trim();
                            ma_ct_bl = dt.Rows[0]["ma_ct"].ToString().Trim();
                            so_ct_bl = dt.Rows[0]["so_ct1"].ToString().Trim();
                            refId = sttThayThe;
                        }
                        // check phan bo 
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            // CheckPhanBo returning 1 blocks the replacement; the message says a
                            // payment voucher already exists for the invoice.
                            Unlock_Released(getTagHDDT);
                            Msg.Show(1124, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        // The replaced invoice's header table name is concatenated into the query
                        // text.
                        sql = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        dt = Sql.ExcuteReader(sql).Tables[0];
                        so_hd = string.Empty;
                        if (dt.Rows.Count > 0)
                        {
                            // Unlike the adjustment branch, pattern and serial are overwritten
                            // here whenever a row is found.
                            pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_hd = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hd0 = DateTime.Parse(dt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // Partners 2 and 6 carry the replaced invoice's reference in the Master
                        // row, as in adjustment.
                        if (EInfo.Partner.Equals(2) || EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_hd;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hd0;
                        }

                        #region Set Table options fast
                        if (EInfo.Partner == 4)
                        {
                            // Partner 4 marks a replacement with adjustmentType 4.
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(refId));
                            InvData.TableOption.Rows.Add("adjustmentType", "4");

                        }
                        #endregion

                        // chekacc is reset before the call so only success below can set it true.
                        chekacc = false;
                        try
                        {
                            // so_hd, the replaced invoice's number, is passed twice.
                            ds = EInvoice.EIReplace(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, pattern, serial, so_hd, cert_logo, InvData.data, isCancelled, 0,
                                                        (M_SD_TOKEN.Equals("0") ? false : true), EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, refId, so_hd, Type_HD);
                        }
                        catch (Exception ex)
                        {
                            Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }


                        // A service error restores state as in the other branches and stops.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            Msg.Show(ds.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            string error_code = string.Empty;
                            if (EInfo.Partner.Equals(4))
                            {
                                error_code = ds.Tables[0].Rows[0][0].ToString().Trim();
                                if (error_list_fast.Any(x => x.Equals(error_code)) && !errCodeNotInList.Any(x => x.Equals(error_code)))
                                {
                                    tinh_trang_hddt = 1;
                                }
                            }
                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                            chekacc = false;
                            return;
                        }
                        else
                        {
                            //neu la in thu thi ko can hien len thong bao
                            if (EInfo.IsPreview == 1)
                            {
                                #region In thử
                                chekacc = false;
                                return;
                                #endregion
                            }
                            else
                            {
                                // Storage matches the issue path.
                                if (ds.Tables[1].Columns.Contains("xml_inv")) UpdateXML(stt_rec, ds.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), ma_ct);
                                //số hoá đơn được phát hành
                                mau_hd = ds.Tables[1].Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hd = ds.Tables[1].Rows[0]["so_seri_hddt"].ToString().Trim();
                                so_hd = ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec_ph = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                // tinh_trang_hddt becomes 4 and is written to the replaced record
                                // in the shared tail; Update_hddt itself receives 2 for the new
                                // record.
                                tinh_trang_hddt = st;
                                sl_in = 1;
                                if (ds.Tables[1].Columns.Contains("ma_hddt"))
                                {
                                    SqlCommand sqlUpdate = new SqlCommand(string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim()));
                                    sqlUpdate.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = ds.Tables[1].Rows[0]["ma_hddt"].ToString().Trim();
                                    sqlUpdate.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                    Sql.ExcuteNonQuery(sqlUpdate);
                                }

                                // The replaced invoice gets status 3 and is passed to Post(0, ...)
                                // when isdelete_voucher is absent, or present and true; when it is
                                // false the replaced record keeps its status.
                                chekacc = true;
                                // Cập nhật hóa đơn đc bị thay thế
                                if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                {
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                    {
                                        // The cast throws if the value is DBNull or not a bool,
                                        // and the outer catch then sets chekacc false.
                                        if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                        {
                                            sql = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                                            sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                            Sql.ExcuteNonQuery(sql);
                                            Post(0, ma_ct_bl, sttThayThe);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without the column the replaced invoice is always marked and
                                    // posted.
                                    sql = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                                    sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                    Sql.ExcuteNonQuery(sql);
                                    Post(0, ma_ct_bl, sttThayThe);
                                }
                            }
                        }
                        #endregion
                        #endregion
                        break;
                    #endregion
                    #region delete_inv
                    // Cancellation of an issued invoice.
                    case 9:
                        #region Xoá hóa đơn
                        // blNd set true blocks the cancellation.
                        bool blNd = false;
                        // isHuyHDDT is set before any check and stays true even when the
                        // cancellation is blocked.
                        isHuyHDDT = true;
                        if (CheckND51(InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                // CheckQS result 1 means an invalid start date for the book, 2
                                // missing rights; other values pass. The user id goes through
                                // Convert.ToInt16, so an id above 32767 throws OverflowException
                                // into the outer catch.
                                int CheckValidDateBeforeUsingVolume = CheckQS(InvData.TablePH.Rows[0]["ma_qs"].ToString(), DateTime.Parse(InvData.TablePH.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                if (CheckValidDateBeforeUsingVolume == 1)
                                {
                                    Msg.Show(460, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    blNd = true;
                                }
                                else if (CheckValidDateBeforeUsingVolume == 2)
                                {
                                    Msg.Show(4658, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    blNd = true;
                                }
                            }
                        }
                        // The header is marked cancelled and posted before the service is asked.
                        if (!blNd)
                        {
                            bool bolCheckDeleteInfo = false;
                            try
                            {
                                // status3 is 3 when the voucher is deleted; when it is kept, the
                                // current status is kept, and a status that TryParse cannot read
                                // gives 0. For example a kept voucher with status 2 is written
                                // with state 8 and status 2.
                                if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                {
                                    int status3 = 3;
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                    {
                                        if (!(bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                            int.TryParse(InvData.TablePH.Rows[0]["status"].ToString().Trim(), out status3);
                                    }
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, status3);
                                    // Post runs between the two updateCho calls, and the second
                                    // call writes state 8 again only when the voucher is kept.
                                    Post(0, M_MA_CT, stt_rec);
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                    {
                                        if (!(bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                            updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, status3);
                                    }
                                    chekacc = true;
                                    string isdelete_voucher = "0";
                                    // Records the cancellation with isdelete_voucher as "1" or
                                    // "0"; the cast throws on DBNull into the inner catch.
                                    if ((Boolean)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                        isdelete_voucher = "1";
                                    InsertDelVoucher(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), isdelete_voucher);
                                }
                                else
                                {
                                    // Without the column the header gets state 8 and status 3.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, 3);
                                    Post(0, M_MA_CT, stt_rec);
                                    chekacc = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The inner catch logs and does not rethrow; chekacc false skips
                                // the service call and the shared tail.
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                ErrorLog.CatchMessage(ex);
                            }
                            if (chekacc)
                            {
                                // Reloads the published pattern, serial and number from the header
                                // table; pattern and serial are cleared first so earlier values
                                // cannot remain.
                                sql = new SqlCommand(string.Format(@"select mau_hddt, so_seri_hddt, so_ct_hddt from {0} where stt_rec=@stt_rec", InvData.TablePH.DefaultView[0]["m_phdbf"].ToString().Trim()));
                                sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.DefaultView[0]["stt_rec"].ToString();
                                dt = Sql.ExcuteReader(sql).Tables[0];
                                pattern = string.Empty;
                                serial = string.Empty;
                                so_hd = string.Empty;
                                if (dt.Rows.Count > 0)
                                {
                                    mau_hd = pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri_hd = serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    so_hd = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                }
                                else
                                {
                                    // No header row ends the run with chekacc false.
                                    Unlock_Released(getTagHDDT);
                                    chekacc = false;
                                    return;
                                }
                                // The cancellation details are saved before the service call.
                                if (chekacc)
                                {
                                    // A failed save of the cancellation details stops the cancel:
                                    // the header gets its state back and the error is passed on.
                                    try { UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]), true); }
                                    catch { updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status); throw; }
                                }
                                string desCode = string.Empty;
                                try
                                {
                                    // 9 is passed as the operation kind, with the record key as
                                    // reference.
                                    ds = EInvoice.EIDestroy(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser,
                                    EInfo.servicePass, EInfo.username, EInfo.password, InvData.data, 9,
                                                (M_SD_TOKEN.Equals("0") ? false : true), EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, stt_rec, Type_HD, cert_logo);
                                    
                                }
                                catch (Exception ex)
                                {
                                    // A thrown call restores the header and calls
                                    // UpdateDestroyInfo with false.
                                    Msg.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                    Unlock_Released(getTagHDDT);
                                    UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]), false);
                                    return;
                                }


                                // A service error restores state as elsewhere and also calls
                                // UpdateDestroyInfo with false.
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    //hddt trả về lỗi.
                                    Msg.Show(ds.Tables[0].Rows[0][1].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    string error_code = string.Empty;
                                    if (EInfo.Partner.Equals(4))
                                    {
                                        error_code = ds.Tables[0].Rows[0][0].ToString().Trim();
                                        if (error_list_fast.Any(x => x.Equals(error_code)) && !errCodeNotInList.Any(x => x.Equals(error_code)))
                                        {
                                            tinh_trang_hddt = 1;
                                        }
                                    }
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, status);
                                    UpdateDestroyInfo(stt_rec, (DateTime)InvData.TablePH.DefaultView[0]["ngay_ct"], Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]), false);
                                    chekacc = false;
                                    return;
                                }
                                else
                                {
                                    // Partner 3 replies are not stored with UpdateXML, even when
                                    // they carry XML.
                                    if (ds.Tables[1].Columns.Contains("xml_inv"))
                                    {
                                        if (EInfo.Partner != 3)
                                            UpdateXML(stt_rec, ds.Tables[1].Rows[0]["xml_inv"].ToString(), GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()), InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(), InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(), ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '), InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), ma_ct);
                                    }
                                    chekacc = true;
                                    // tinh_trang_hddt becomes 9, which Update_hddt receives
                                    // unchanged.
                                    tinh_trang_hddt = st;
                                }
                            }
                        }
                        else
                            chekacc = false;
                        #endregion
                        break;
                    #endregion
                }


                // Runs only after a successful non-preview branch.
                if (chekacc)
                {
                    sql = new SqlCommand();
                    sql.CommandText = "Update_hddt";
                    sql.CommandType = CommandType.StoredProcedure;

                    sql.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                    sql.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mau_hd;
                    sql.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri_hd;
                    // Padding again restores the field width for the cancellation path, whose
                    // number was trimmed when read.
                    sql.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_hd.PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');

                    // Trạng thái cập nhật ngày hóa đơn VNPT
                    if (EInfo.Partner == 1)
                    {
                        // reUpdateNgayHT is a shared field raised to 1 only here; otherwise
                        // Update_hddt gets whatever value it already holds.
                        string reUpdateNgayHTValue = StartupBase.SysObj.GetSysVar("M_UPDATE_NGAY_VNPT").ToString().Trim();
                        if (reUpdateNgayHTValue.Equals("1"))
                            reUpdateNgayHT = 1;
                    }

                    sql.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;
                    // M_DATE_PH_HDDT is sent as yyyyMMdd text.
                    sql.Parameters.Add("@ngay_ph_hddt", SqlDbType.VarChar).Value = M_DATE_PH_HDDT.ToString("yyyyMMdd");

                    sql.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                    sql.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                    sql.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                    // Issue sends tinh_trang_hddt (2, or 1 after a partner 1 import), adjustment
                    // and replacement always send 2, and cancellation sends 9.
                    sql.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st == 3 || st == 4 ? 2 : tinh_trang_hddt;
                    sql.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
                    // Cờ cập nhật DMQS
                    // Nếu bằng 0, không cập nhật thông số DMQS, nếu bằng 1 thì cập nhật thông số DMQS (Bắt dữ liệu nếu call store thuần)
                    if (EInfo.Partner == 7)
                    {
                        // Only partner 7 sends @isUpdate_dmqs, as 0; other partners leave it out.
                        sql.Parameters.Add("@isUpdate_dmqs", SqlDbType.Int).Value = 0;
                    }
                    // ngay_hd is filled only on the publish path when the reply has ngay_hddt.
                    sql.Parameters.Add("@ngay_hddt", SqlDbType.VarChar).Value = ngay_hd;
                    Sql.ExcuteNonQuery(sql);
                    // Follow-up updates of the record that the operation refers to.
                    switch (st)
                    {
                        #region dieu_chinh
                        case 3:
                            // The adjusted record's document code is characters two to four of
                            // sttDieuChinh; Substring throws into the outer catch on a key shorter
                            // than four characters.
                            string dcType = sttDieuChinh.Substring(1, 3);
                            switch (dcType)
                            {
                                case "HD7":
                                case "PX7":
                                case "PXD":
                                case "PXE":
                                // Information adjustments and PXD, PXE and PXV use phDieuChinh;
                                // the state and M_USER_ID are concatenated into the SQL, style 112
                                // gives yyyymmdd and 108 gives hh:mi:ss.
                                case "PXV": sql = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD3": sql = new SqlCommand("UPDATE  " + "PH23" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD8": sql = new SqlCommand("UPDATE  " + "PH28" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD4": sql = new SqlCommand("UPDATE  " + "PH24" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HDR": sql = new SqlCommand("UPDATE  " + "PH60" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HDA": sql = new SqlCommand("UPDATE  " + "PH81" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD1": sql = new SqlCommand("UPDATE  " + "PH21" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;

                                // Codes not listed update PH21.
                                default:
                                    sql = new SqlCommand("UPDATE  " + "PH21" + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                    ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                            }
                            // Only the key goes in as a parameter.
                            sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                            Sql.ExcuteNonQuery(sql);
                            break;
                        #endregion
                        #region thay_the
                        case 4:
                            // The replaced record gets state 4 (tinh_trang_hddt) with the current
                            // date, time and user.
                            sql = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + "))" +
                                                                ",[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                            sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            Sql.ExcuteNonQuery(sql);
                            break;
                        #endregion
                        #region Xoá Hóa đơn
                        case 9:
                            #region Fast
                            // For partner 4, a cancellation also updates the original invoice
                            // through Update_hdb.
                            if (EInfo.Partner == 4)
                            {
                                string stt_rec_dc, ma_ct_dc, ph_dc;
                                stt_rec_dc = "";
                                ma_ct_dc = "";
                                ph_dc = "";

                                switch (M_MA_CT)
                                {
                                    case "HD7":
                                    case "PX7":
                                        // Information adjustments read the original's key and code
                                        // from the header, and GetHdInfor gives its header table.
                                        stt_rec_dc = InvData.TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();
                                        ma_ct_dc = InvData.TablePH.Rows[0]["ma_ct_dc"].ToString().Trim();

                                        // tbdctt is replaced with a new empty table here.
                                        tbdctt = new DataTable();
                                        sql = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                        sql.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct_dc;
                                        sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_dc;
                                        ds = Sql.ExcuteReader(sql);
                                        if (ds.Tables[0].Rows.Count > 0)
                                            ph_dc = ds.Tables[0].Rows[0]["ph"].ToString();
                                        break;
                                    case "HD3":
                                    case "HD8":
                                        // HD3 and HD8 take the original from the first detail
                                        // row's stt_rec_hdb as HDA in ph81, HD4 and HDR as HD1 in
                                        // ph21.
                                        stt_rec_dc = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma_ct_dc = "HDA";
                                        ph_dc = "ph81";
                                        break;
                                    case "HD4":
                                    case "HDR":
                                        stt_rec_dc = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma_ct_dc = "HD1";
                                        ph_dc = "ph21";
                                        break;
                                }

                                // For codes not listed, all three arguments are empty strings.
                                Update_hdb(stt_rec_dc, ma_ct_dc, ph_dc);

                            }
                            #endregion

                            break;
                        #endregion
                    }
                    // Cancellation already called Post inside its branch, so only the other
                    // operations post here.
                    if (st != 9) Post(0, M_MA_CT, stt_rec);
                }
            }
            catch (Exception ex)
            {
                // Any uncaught error, including the one rethrown after a failed UpdateDestroyInfo,
                // ends with chekacc false, the unlock call and a logged message.
                chekacc = false;
                Unlock_Released(getTagHDDT);
                ErrorLog.CatchMessage(ex);
            }



        }
        #endregion
    }
}
