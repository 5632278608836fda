/*
 * Runs one electronic-invoice operation for a voucher: it checks the connection settings, builds
 * the invoice dataset through InvData, sends it with the EInvoice call chosen by st and writes the
 * answer back to the database. Every partner call returns a DataSet: a row in its first table
 * means the partner refused, and when there is no such row (and the run is not a preview) the
 * second table's first row carries the issued form, serial, number, XML and, when present,
 * ma_hddt. The outcome travels in the shared flag chekacc. Failures set it false, usually after a
 * message box and Unlock_Released(getTagHDDT), and success sets it true so the closing block runs
 * Update_hddt, marks the linked original invoice and posts to accounting. Class fields such as
 * pattern, serial, sttDieuChinh, sttThayThe, phThayThe, phDieuChinh and tbdctt are read and
 * overwritten along the way, so they hold this run's values after it returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using FA11Einvoice;
using JalroTra;
using SmErrorLib;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        #region methods

        #region hddt
        /// <summary>
        /// Handles one voucher for the operation code st, signing with chung_thuc where the partner
        /// call uses it. Nothing is returned; callers read chekacc, which is true only when the
        /// partner accepted the request and the local updates ran without throwing. Any exception
        /// not caught by an inner handler reaches the outer catch, which sets chekacc to false,
        /// calls Unlock_Released and logs through ErrorLog.CatchMessage.
        /// </summary>
        private static void HDDT(string stt_rec, int st, X509Certificate2 chung_thuc)
        {
            // One command variable is reused for every SQL statement below, and each use builds a
            // fresh SqlCommand before adding parameters, so no parameters are carried over from an
            // earlier statement.
            SqlCommand cmd;
            // st: 1 - preview, 2 - phát hành, 3 - điều chỉnh, 4 - thay thế, 9 - Xóa bỏ

            int stcheck = 0;

            // This try wraps the whole operation, so errors in data preparation (for example a
            // header row missing a column) also end with chekacc false instead of escaping to the
            // caller.
            try
            {
                // Replaced by the partner call's result; the code below relies on Tables[0] being
                // present and, on success, on Tables[1] having at least one row.
                DataSet ds = new DataSet();
                // Holds Tables[1] of a successful partner answer, the row that carries the issued
                // invoice identifiers.
                DataTable stick = new DataTable();

                // These WriteLog calls bracket each phase (structure, data preparation, partner
                // call, final status update) so the log shows where time is spent.
                FInvoice.WriteLog("\nKhai báo tt kết nối và tạo cấu trúc dataset: {0:hh\\:mm\\:ss}");

                // With no connection-information tables loaded, the run stops at once with chekacc
                // false and, unlike the check below, shows no message.
                if (EInfo.dsInfor.Tables.Count == 0)
                {
                    Unlock_Released(getTagHDDT);
                    chekacc = false;
                    return;
                }

                // Both endpoints are compared with string.Empty, so an empty value stops the run
                // here with a message, while a null value passes this check.
                if (EInfo.urlVNPT_Business == string.Empty || EInfo.urlFastService == string.Empty)
                {
                    Unlock_Released(getTagHDDT);
                    ExMessageBox.Show(4133, StartupBase.SysObj, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", "Thong bao",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }

                // Key of the invoice the partner should treat as the original; first set from the
                // header, then replaced for an adjustment (sttDieuChinh or the HD7 branch) or a
                // replacement (the dmhdtt lookup).
                string stt_rec0 = string.Empty;
                // Passed unchanged as 0 to every partner call in this method.
                int tt_hddt = 0;

                // Original-invoice date, filled as yyyy-MM-dd in the adjust and replace cases and
                // copied into the Master row for partners 2 and 6.
                string ngay_hddt0 = null;

                #region PrepareDate
                // The structure must be created for this st before PrepareData fills it, because
                // the tables that are filled depend on the operation code.
                InvData.CreateStruct(st);

                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");

                FInvoice.WriteLog("\nChèn dữ liệu vào dataset: {0:hh\\:mm\\:ss}");

                // mod prepare data for each partners
                InvData.PrepareData(DsTrans.Copy(), stt_rec, st);

                // From here on InvData.TablePH, InvData.TableCT, InvData.TableOption and
                // InvData.data describe this single voucher, and every later step reads row 0 of
                // them.
                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");

                #region Declare info
                // An adjustment (st 3) starts from sttDieuChinh; every other operation starts from
                // the first row of the header's DefaultView, which follows any sort or filter on
                // that view, whereas most later reads use Rows[0].
                stt_rec0 = st == 3 ? sttDieuChinh : InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                string mau_hddt = string.Empty;
                string so_seri_hddt = string.Empty;
                string so_ct_hddt = string.Empty;
                // The voucher's own number; it is passed as the last argument to every UpdateXML
                // call.
                string so_ct = InvData.TablePH.DefaultView[0]["so_ct"].ToString().Trim();
                // Starts equal to st. It is sent to EIDestroy and, for st 2 and 9, becomes the
                // @tinh_trang_hddt value of Update_hddt.
                int msg_type = st;
                // Always 1; passed as @Sl_in to Update_hddt.
                int sl_in = 1;
                // Convert.ToInt32 on the trimmed text, so an empty or non-numeric tinh_trang_hddt
                // throws and ends the run through the outer catch. This value is later written
                // back by updateCho in several failure paths.
                int tinh_trang_hddt = Convert.ToInt32(InvData.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim());
                // Current status of the voucher, read as an integer in the same way; it is handed
                // to updateCho together with tinh_trang_hddt.
                int tt = Convert.ToInt32(InvData.TablePH.Rows[0]["status"].ToString().Trim());
                #endregion

                //Update lại tag theo đối tác
                InvData.data = GetDataFromPartner(EInfo.Partner, st, InvData.data);

                // Only for Type_HD "ISSUE": if an "option" table exists and has a row, an empty
                // value in that row aborts the run with a message. A missing table or an empty
                // table lets the run continue.
                if (Type_HD.Equals("ISSUE"))
                {
                    if (InvData.data.Tables.Contains("option"))
                        if (InvData.data.Tables["option"].Rows.Count > 0)
                            if (string.IsNullOrEmpty(InvData.data.Tables["option"].Rows[0]["value"].ToString().Trim()))
                            {
                                // Each early exit in this method sets chekacc to false so that the
                                // closing Update_hddt and Post block is skipped.
                                Unlock_Released(getTagHDDT);
                                ExMessageBox.Show(46952, StartupBase.SysObj, "Khai báo loại hóa đơn trên portal không hợp lệ!", "Thong bao",
                                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                chekacc = false;
                                return;
                            }
                }

                #region Process Inv
                // st 2, 3, 4 and 9 have cases. Any other value, such as 1, makes no partner call
                // here, and the closing block then depends on whatever value chekacc already
                // holds.
                switch (st)
                {
                    #region Case 2 Phat hanh
                    // Issue: M_IMPORT_HDDT picks between one import-and-publish call (0) and an
                    // import-only call (1).
                    case 2:
                        // A value other than 0 or 1 matches neither inner case, so nothing is sent
                        // and chekacc keeps its existing value.
                        switch (M_IMPORT_HDDT)
                        {
                            // Before calling the partner, the local header is marked: partner 4
                            // outside preview goes through updateCho2 on InvData2, partner 1
                            // forces tinh_trang_hddt to 1, and the other partners and partner 4 in
                            // preview write back the values read from the header.
                            case 0:
                                // updateCho2 works on InvData2.TablePH, not on InvData.TablePH, so
                                // it relies on InvData2 having been prepared for this voucher.
                                if (EInfo.Partner == 4 && EInfo.IsPreview != 1)
                                { 
                                    // Update status - status = 1 is issued but not import
                                    updateCho2(InvData2.TablePH, 1, tt); 
                                }
                                else
                                if (EInfo.Partner == 1)
                                {
                                    // Partner 1 changes the local variable as well, so the later
                                    // updateCho calls in this branch also write 1.
                                    tinh_trang_hddt = 1;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); // 1 ky khong thanh dorsarel , chua ky
                                }
                                else

                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); // 1 ky khong thanh dorsarel , chua ky

                                // The partner call is wrapped in its own try so that a transport
                                // or service exception marks the header with tinh_trang_hddt 1
                                // before the run is abandoned.
                                try
                                {
                                    // Passed as the action argument of EIImportAndPublish and
                                    // always 0 here.
                                    int action_ph = 0;

                                    // The token flag is false only when M_SD_TOKEN is "0", so any
                                    // other value, including an empty string, selects token
                                    // signing.
                                    FInvoice.WriteLog("\nGọi hàm EIImportAndPublish: {0:hh\\:mm\\:ss}");

                                    //import for preview
                                    ds = EInvoice.EIImportAndPublish(
                                                                        EInfo.Partner,
                                                                        EInfo.proxyServer,
                                                                        EInfo.urlService,
                                                                        EInfo.urlVNPT_Business, 
                                                                        EInfo.urlPortalService,
                                                                        EInfo.serviceUser,
                                                                        EInfo.servicePass,
                                                                        EInfo.username,
                                                                        EInfo.password,
                                                                        pattern,
                                                                        serial,
                                                                        chung_thuc,
                                                                        InvData.data,
                                                                        action_ph,
                                                                        tt_hddt,
                                                                        M_SD_TOKEN.Equals("0") ? false : true,
                                                                        EInfo.urlFastService,
                                                                        EInfo.CustomerID, EInfo.networkKey,
                                                                        StartupBase.M_LAN, Type_HD
                                                                    );

                                    FInvoice.WriteLog("\nKết thúc gọi hàm EIImportAndPublish: {0:hh\\:mm\\:ss}");
                                }
                                catch (Exception err)
                                {
                                    // Shows the exception text in brackets, then writes
                                    // tinh_trang_hddt 1 through updateCho, so a failed call leaves
                                    // the header in the same state the partner-1 branch sets
                                    // before calling.
                                    ExMessageBox.Show(4695, StartupBase.SysObj, "[" + err.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    tinh_trang_hddt = 1;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // A row in Tables[0] is the partner's error report: column 1 holds
                                // the text shown to the user and column 0 the error code.
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    ExMessageBox.Show(4194, StartupBase.SysObj, "[" + ds.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    // For partner 4 the code is tested against error_list_fast by
                                    // substring, so a code counts when any listed entry appears
                                    // anywhere inside it. In that case tinh_trang_hddt becomes 1
                                    // before being written; otherwise the value from the header
                                    // (or 1 already set for partner 1) is written.
                                    if (EInfo.Partner.Equals(4))
                                    {
                                        var error_code = ds.Tables[0].Rows[0][0].ToString().Trim();

                                        if(error_list_fast.Any(x => error_code.Contains(x)))
                                        {
                                            tinh_trang_hddt = 1;
                                        }
                                    }

                                    // The error path records the header state and leaves chekacc
                                    // false, so neither Update_hddt nor Post runs for a refused
                                    // issue.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                    chekacc = false;
                                }
                                else
                                    if (EInfo.IsPreview == 1)
                                    {
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                        chekacc = false;
                                    }
                                    else
                                    {
                                        // Success: row 0 of Tables[1] holds the issued invoice. It
                                        // is read without checking the row count, so an empty
                                        // second table throws into the outer catch.
                                        stick = ds.Tables[1];

                                        // The XML is stored only when the partner returned an
                                        // xml_inv column, together with its hash from
                                        // GetHashFromString. The invoice number is left-padded
                                        // with spaces to the length of the so_ct database field;
                                        // with a length of 12, "123" becomes nine spaces followed
                                        // by "123".
                                        if (stick.Columns.Contains("xml_inv"))
                                            UpdateXML(stt_rec,
                                                      stick.Rows[0]["xml_inv"].ToString(),
                                                      GetHashFromString(stick.Rows[0]["xml_inv"].ToString()),
                                                      InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                                      InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                                      stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),
                                                                                                            ' '),
                                                      InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct);

                                        // These three values feed Update_hddt in the closing
                                        // block; so_ct_hddt gets the same padding as the value
                                        // given to UpdateXML.
                                        mau_hddt = stick.Rows[0]["mau_hddt"].ToString().Trim();
                                        so_seri_hddt = stick.Rows[0]["so_seri_hddt"].ToString().Trim();
                                        so_ct_hddt = stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                        msg_type = st;
                                        sl_in = 1;

                                        // ma_hddt is optional in the answer and, when present, is
                                        // written to the header table whose name comes from the
                                        // m_phdbf column, keyed by the voucher's stt_rec.
                                        if (stick.Columns.Contains("ma_hddt"))
                                        {
                                            string sqlUpd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                            cmd = new SqlCommand(sqlUpd);
                                            cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = stick.Rows[0]["ma_hddt"].ToString().Trim();
                                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                            StartupBase.SysObj.ExcuteNonQuery(cmd);
                                        }
                                        // Only this path of the import-and-publish branch sets
                                        // chekacc to true, which unlocks the Update_hddt and Post
                                        // step after the switch.
                                        chekacc = true;
                                    }
                                break;
                            // Import only: the credentials depend on the partner and on
                            // M_SD_TOKEN.
                            case 1:
                                // Declared in the case block, so these names are local to the
                                // import-only path.
                                string username = string.Empty, password = string.Empty;
                                // Partner 1 with M_SD_TOKEN "1" sends the user's own login.
                                // Otherwise partner 1 sends serviceUser with servicePass decrypted
                                // by FastEInvoiceService and encrypted again with
                                // InvoiceFunc.Encrypt. Every other partner sends serviceUser and
                                // servicePass as stored.
                                if (EInfo.Partner.Equals(1))
                                {
                                    username = M_SD_TOKEN.Equals("1") ? EInfo.username : EInfo.serviceUser;
                                    password = M_SD_TOKEN.Equals("1") ? EInfo.password : InvoiceFunc.Encrypt(FastEInvoiceService.EInvoiceService.DecryptString(EInfo.servicePass));
                                }
                                else
                                {
                                    username = EInfo.serviceUser;
                                    password = EInfo.servicePass;
                                }

                                try
                                {
                                    // Here the token flag is true only when M_SD_TOKEN equals "1",
                                    // while the other partner calls in this method treat any value
                                    // except "0" as true.
                                    ds = EInvoice.EIImportInv(
                                                              EInfo.Partner,
                                                              EInfo.proxyServer,
                                                              EInfo.urlService,
                                                              username,
                                                              password,
                                                              InvData.data,
                                                              tt_hddt,
                                                              M_SD_TOKEN.Equals("1") ? true : false, Type_HD
                                                            );
                                }
                                catch (Exception err)
                                {
                                    // Unlike the import-and-publish branch, this handler does not
                                    // force tinh_trang_hddt to 1; it writes back the value read
                                    // from the header (or 1 for partner 1 set earlier is not
                                    // applied here since that assignment is in the other branch).
                                    ExMessageBox.Show(4195, StartupBase.SysObj, "[" + err.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                    chekacc = false;
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // On a refusal the message and the header update sit in their own
                                // try, so a failure in either is swallowed and only chekacc false
                                // remains.
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    try
                                    {
                                        ExMessageBox.Show(4194, StartupBase.SysObj, "[" + ds.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                        chekacc = false;
                                    }
                                    catch
                                    {
                                        chekacc = false;
                                    }
                                }
                                else
                                {
                                    // The success handling matches the import-and-publish branch:
                                    // optional XML storage, then form, serial and padded number
                                    // for Update_hddt, then the optional ma_hddt update.
                                    stick = ds.Tables[1];

                                    if (stick.Columns.Contains("xml_inv"))
                                        UpdateXML(stt_rec,
                                                  stick.Rows[0]["xml_inv"].ToString(),
                                                  GetHashFromString(stick.Rows[0]["xml_inv"].ToString()),
                                                  InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                                  InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                                  stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),
                                                                                                        ' '),
                                                  InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct);

                                    mau_hddt = stick.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri_hddt = stick.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    // Unlike the other branches, this number is not trimmed before
                                    // padding, so spaces returned by the partner stay in the
                                    // padded value.
                                    so_ct_hddt = stick.Rows[0]["so_ct_hddt"].ToString().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    msg_type = st;
                                    sl_in = 1;

                                    if (stick.Columns.Contains("ma_hddt"))
                                    {
                                        string sqlUpd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                        cmd = new SqlCommand(sqlUpd);
                                        cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = stick.Rows[0]["ma_hddt"].ToString().Trim();
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                        StartupBase.SysObj.ExcuteNonQuery(cmd);
                                    }
                                    // Marks the import as accepted so the closing block runs.
                                    chekacc = true;
                                }
                                break;
                        }
                        // Ends case 2 after the inner switch on M_IMPORT_HDDT.
                        break;
                    #endregion

                    #region Case 3 Dieu chinh
                    // Adjustment. The default action is 3; the HD7 branch and partner 5 override
                    // it, and partner 4 instead describes the adjustment through option rows.
                    case 3:
                        // Value sent as the action argument of EIAdjustment.
                        int action_dc = 3;
                        // The adjusted invoice's form, serial, number and date are read from ph81
                        // by default, from ph21 for HD4 and HDR, and from ph81 again for HD3 and
                        // HD8.
                        string select_sql_dc = @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD4" || M_MA_CT == "HDR")
                            select_sql_dc = @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD3" || M_MA_CT == "HD8")
                            select_sql_dc = @"select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";

                        cmd = new SqlCommand(select_sql_dc);
                        // The key is the class field stt_rec_hdb, not the stt_rec parameter, so it
                        // has to hold the adjusted invoice's key before this run.
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        DataTable dttt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                        // Both values are cleared first, so when the lookup finds no row the
                        // partner receives an empty original number and date.
                        so_ct_hddt = string.Empty;
                        ngay_hddt0 = string.Empty;
                        if (dttt.Rows.Count > 0)
                        {
                            // pattern and serial are filled from the lookup only when they are
                            // empty, so values already set on the class win; the number and date
                            // are always taken from the lookup. DateTime.Parse throws on an
                            // unreadable ngay_ct, which ends the run in the outer catch.
                            pattern = pattern == string.Empty ? dttt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dttt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct_hddt = dttt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt0 = DateTime.Parse(dttt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        // Partners 2 and 6 receive the original invoice's identifiers inside the
                        // Master row, in the columns with the 00 suffix and in ngay_hddt0.
                        if (EInfo.Partner.Equals(2) || EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_hddt;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;
                        }

                        // HD7 adjusts information rather than amounts: partner 2 refuses it, and
                        // any other partner switches to action 4 and takes the original invoice's
                        // values from tbdctt.
                        if (M_MA_CT.Equals("HD7"))
                        {
                            if (EInfo.Partner.Equals(2))
                            {
                                // The supplier name for the refusal message is looked up in dmncc
                                // with ma_ncc equal to the partner number.
                                SqlCommand cmmd = new SqlCommand(string.Format("select ten_ncc,ten_ncc2 from dmncc where ma_ncc = {0}", EInfo.Partner));
                                string tongcc = string.Empty;
                                DataSet dsc = StartupBase.SysObj.ExcuteReader(cmmd);
                                // When M_LAN is "V" the ten_ncc column is shown, otherwise
                                // ten_ncc2; with no matching row the brackets in the message are
                                // empty.
                                if (dsc.Tables.Count > 0 && dsc.Tables[0].Rows.Count > 0)
                                    tongcc = M_LAN.Equals("V") ? dsc.Tables[0].Rows[0]["ten_ncc"].ToString() : dsc.Tables[0].Rows[0]["ten_ncc2"].ToString();

                                Unlock_Released(getTagHDDT);
                                ExMessageBox.Show(3391, StartupBase.SysObj, "[" + tongcc + "] không hỗ trợ chức năng điều chỉnh thông tin!", "Thong bao",
                                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                chekacc = false;
                                return;
                            }
                            else
                            {
                                // Partner 5 recomputes action_dc in its own switch below, so this
                                // 4 reaches EIAdjustment for every HD7 partner except 2 and 5.
                                action_dc = 4;
                                // As in the lookup above, pattern and serial are filled only when
                                // empty; partner 6 also receives the number and date in the Master
                                // row.
                                if (tbdctt.Rows.Count > 0)
                                {
                                    pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                    serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                    so_ct_hddt = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                    if (EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_hddt;
                                    ngay_hddt0 = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                    if (EInfo.Partner.Equals(6)) InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;

                                    // The original key becomes sttDieuChinh and phDieuChinh names
                                    // its header table; the closing block uses phDieuChinh for HD7
                                    // to stamp that invoice.
                                    stt_rec0 = sttDieuChinh;
                                    phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                                }
                            }
                        }

                        // Partner 4 takes the original invoice and the adjustment kind as option
                        // rows: the key from FInvoice.GetKeySearch(stt_rec0), then adjustmentType
                        // "1" for HD3 and HD4 and "2" for HD8 and HDR.
                        if (EInfo.Partner == 4)
                        {
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(stt_rec0));

                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    InvData.TableOption.Rows.Add("adjustmentType", "1");
                                    break;
                                case "HD8":
                                case "HDR":
                                    InvData.TableOption.Rows.Add("adjustmentType", "2");
                                    break;
                                // For HD7 the flags decide: is_dc_tang "1" gives "2", otherwise
                                // is_dc_giam "1" gives "1", and anything else, including missing
                                // flag columns, gives "3". Example: is_dc_tang "0" and is_dc_giam
                                // "1" adds adjustmentType "1".
                                case "HD7":
                                    {
                                        if (InvData.TablePH.Columns.Contains("is_dc_tang") && InvData.TablePH.Columns.Contains("is_dc_giam"))
                                        {
                                            if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                                InvData.TableOption.Rows.Add("adjustmentType", "2");
                                            else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                                InvData.TableOption.Rows.Add("adjustmentType", "1");
                                            else InvData.TableOption.Rows.Add("adjustmentType", "3");
                                        }
                                        else
                                        {
                                            InvData.TableOption.Rows.Add("adjustmentType", "3");
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Partner 5 encodes the same kinds in action_dc with the opposite
                        // numbering for the document codes: HD3 and HD4 become 2, HD8 and HDR
                        // become 1.
                        if (EInfo.Partner == 5)
                        {
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    action_dc = 2;
                                    break;
                                case "HD8":
                                case "HDR":
                                    action_dc = 1;
                                    break;
                                // For HD7, is_dc_tang "1" gives 1, is_dc_giam "1" gives 2, and
                                // anything else gives 3. Example: is_dc_tang "1" gives action 1
                                // here, while partner 4 sends adjustmentType "2" for the same
                                // voucher.
                                case "HD7":
                                    {
                                        if (InvData.TablePH.Columns.Contains("is_dc_tang") && InvData.TablePH.Columns.Contains("is_dc_giam"))
                                        {
                                            if (InvData.TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                                action_dc = 1;
                                            else if (InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                                action_dc = 2;
                                            else action_dc = 3;
                                        }
                                        else
                                        {
                                            action_dc = 3;
                                        }
                                    }
                                    break;
                                // Other document codes keep the action chosen earlier: 3, or 4
                                // after the HD7 branch.
                                default:
                                    break;
                            }
                        }


                        // The adjustment call receives the original number in so_ct_hddt and the
                        // original key in stt_rec0 as its last argument.
                        try
                        {
                            ds = EInvoice.EIAdjustment(
                                                        EInfo.Partner,
                                                        EInfo.proxyServer,
                                                        EInfo.urlService,
                                                        EInfo.urlVNPT_Business,
                                                        EInfo.urlPortalService,
                                                        EInfo.serviceUser,
                                                        EInfo.servicePass,
                                                        EInfo.username,
                                                        EInfo.password,
                                                        pattern,
                                                        serial,
                                                        so_ct_hddt,
                                                        chung_thuc,
                                                        InvData.data,
                                                        action_dc,
                                                        tt_hddt,
                                                        M_SD_TOKEN.Equals("0") ? false : true,
                                                        EInfo.urlFastService,
                                                        EInfo.CustomerID, EInfo.networkKey,
                                                        StartupBase.M_LAN, stt_rec0
                                                      );
                        }
                        catch (Exception err)
                        {
                            // A failed adjustment call leaves the header untouched (no updateCho)
                            // and ends the run with chekacc false.
                            ExMessageBox.Show(4695, StartupBase.SysObj, "[" + err.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        
                        // A refusal returns from the method directly, so the closing log line is
                        // not written for this path.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4193, StartupBase.SysObj, "[" + ds.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        else
                            if (EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }
                            else
                            {
                                // Success stores the adjusting invoice's XML and identifiers
                                // exactly as the issue path does, keyed by the current voucher's
                                // stt_rec.
                                stick = ds.Tables[1];

                                if (stick.Columns.Contains("xml_inv"))
                                    UpdateXML(stt_rec,
                                              stick.Rows[0]["xml_inv"].ToString(),
                                              GetHashFromString(stick.Rows[0]["xml_inv"].ToString()),
                                              InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                              InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                              stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),
                                                                                                    ' '),
                                              InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct);

                                mau_hddt = stick.Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hddt = stick.Rows[0]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt = stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                msg_type = st;
                                sl_in = 1;

                                if (stick.Columns.Contains("ma_hddt"))
                                {
                                    string sqlUpd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                    cmd = new SqlCommand(sqlUpd);
                                    cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = stick.Rows[0]["ma_hddt"].ToString().Trim();
                                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                                }
                                chekacc = true;
                            }
                        // With chekacc true the closing block stamps the adjusted invoice with
                        // status 3 in its own header table.
                        break;
                    #endregion

                    #region Case 4 thay the
                    // Replacement: the invoice being replaced is found through dmhdtt, checked for
                    // payments, read for its identifiers and, after success, marked with status 3
                    // and reposted.
                    case 4:
                        int action = 1;
                        // Reset here so that, if dmhdtt has no row for this voucher, the partner
                        // receives an empty original key.
                        stt_rec0 = string.Empty; // so phat hanh hoa don dc dieu chinh

                        string ma_ct_dc = string.Empty;

                        // dmhdtt links the new voucher (stt_rec1) to the one it replaces
                        // (stt_rec0); the join with dmct supplies that voucher's document code and
                        // header table name.
                        cmd = new SqlCommand("SELECT stt_rec0,ngay_ct0, so_ct1,dmct.ma_ct,m_phdbf,m_ctdbf FROM dmhdtt inner join dmct on dmhdtt.ma_ct=dmct.ma_ct WHERE stt_rec1=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                        DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                        ngay_hddt0 = string.Empty;

                        // The class fields sttThayThe and phThayThe are updated only when a row is
                        // found; with no row they keep whatever values they held before.
                        if (dt.Rows.Count > 0)
                        {
                            sttThayThe = dt.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = dt.Rows[0]["m_phdbf"].ToString().Trim();
                            ma_ct_dc = dt.Rows[0]["ma_ct"].ToString().Trim();

                            stt_rec0 = sttThayThe;
                        }

                        // When CheckPhanBo returns 1 for the replaced invoice the replacement is
                        // refused with a message, before anything is sent to the partner.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(1124, StartupBase.SysObj, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", "",
                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        // The header table name from dmhdtt is placed directly in the statement
                        // text, while the key is a parameter.
                        string select_sql = "select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec";

                        cmd = new SqlCommand(select_sql);
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                        so_ct_hddt = string.Empty;
                        if (dt.Rows.Count > 0)
                        {
                            // Unlike the adjustment case, pattern and serial are overwritten here
                            // whenever the row exists, so the replacement always uses the replaced
                            // invoice's form and serial.
                            pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_hddt0 = DateTime.Parse(dt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        // Partners 2 and 6 again receive the original identifiers inside the
                        // Master row.
                        if (EInfo.Partner.Equals(2) || EInfo.Partner.Equals(6))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_hddt;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_hddt0;
                        }

                        // Partner 4 gets the original key and adjustmentType "4" as option rows.
                        if (EInfo.Partner == 4)
                        {
                            InvData.TableOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(stt_rec0));
                            InvData.TableOption.Rows.Add("adjustmentType", "4");
                        }

                        // Set false before the call so that every path below, except explicit
                        // success, leaves it false.
                        chekacc = false;
                        try
                        {
                            // The original invoice number is passed twice, once in the position
                            // used by the other calls and again as the final argument after
                            // stt_rec0.
                            ds = EInvoice.EIReplace(
                                                    EInfo.Partner,
                                                    EInfo.proxyServer,
                                                    EInfo.urlService,
                                                    EInfo.urlVNPT_Business,
                                                    EInfo.urlPortalService,
                                                    EInfo.serviceUser,
                                                    EInfo.servicePass,
                                                    EInfo.username,
                                                    EInfo.password,
                                                    pattern,
                                                    serial,
                                                    so_ct_hddt,
                                                    chung_thuc,
                                                    InvData.data,
                                                    action,
                                                    tt_hddt,
                                                    M_SD_TOKEN.Equals("0") ? false : true, 
                                                    EInfo.urlFastService, EInfo.CustomerID,
                                                    EInfo.networkKey, StartupBase.M_LAN, stt_rec0, so_ct_hddt
                                                   );
                        }
                        catch (Exception err)
                        {
                            // A failed call shows the exception text and ends the run with chekacc
                            // false and no header update.
                            ExMessageBox.Show(4695, StartupBase.SysObj, "[" + err.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        
                        // A refusal shows the partner's text and returns with chekacc false.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4193, StartupBase.SysObj, "[" + ds.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        else
                            if (EInfo.IsPreview == 1)
                            {
                                chekacc = false;
                                return;
                            }
                            else
                            {
                                // Success stores the new invoice's XML and identifiers just as the
                                // issue path does.
                                stick = ds.Tables[1];

                                if (stick.Columns.Contains("xml_inv"))
                                    UpdateXML(stt_rec,
                                              stick.Rows[0]["xml_inv"].ToString(),
                                              GetHashFromString(stick.Rows[0]["xml_inv"].ToString()),
                                              InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                              InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                              stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),
                                                                                                    ' '),
                                              InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct);

                                mau_hddt = stick.Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hddt = stick.Rows[0]["so_seri_hddt"].ToString().Trim();
                                so_ct_hddt = stick.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                msg_type = st;
                                sl_in = 1;

                                if (stick.Columns.Contains("ma_hddt"))
                                {
                                    string sqlUpd = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                    cmd = new SqlCommand(sqlUpd);
                                    cmd.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = stick.Rows[0]["ma_hddt"].ToString().Trim();
                                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                                }
                                // The code after this block runs only on success, because every
                                // other path above has already returned.
                                chekacc = true;
                            }

                        // Update stick PH hoa don thay the
                        if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                        {
                            // This assignment is not read again in the replacement case.
                            stcheck = 3;
                            // When the column exists, the replaced invoice gets status 3 and is
                            // reposted only when isdelete_voucher is true. The cast to bool throws
                            // if the cell is DBNull, which ends in the outer catch.
                            if (InvData.TablePH.Columns.Contains("isdelete_voucher") && (bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                            {
                                var sqlstick = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                                sqlstick.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                                StartupBase.SysObj.ExcuteNonQuery(sqlstick);
                                // Post receives the replaced voucher's own document code from
                                // dmct, not M_MA_CT.
                                Post(0, ma_ct_dc, sttThayThe);
                            }
                        }
                        else
                        {
                            // Without the isdelete_voucher column, the replaced invoice is always
                            // set to status 3 and reposted.
                            var sqlstick = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                            sqlstick.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            StartupBase.SysObj.ExcuteNonQuery(sqlstick);
                            Post(0, ma_ct_dc, sttThayThe);
                        }

                        // With chekacc true the closing block also stamps the replaced invoice's
                        // header with tinh_trang_hddt 4.
                        break;
                    #endregion

                    #region Case 9 Huy bo hoa don dien tu
                    // Cancel: local records are changed and posted first, and only then is
                    // EIDestroy called at the partner.
                    case 9:
                        // Becomes true when the book check below rejects the cancel, which skips
                        // everything else in this case.
                        bool checkQS_nd51 = false;

                        // The flag is raised before the checks below, even if the cancel is then
                        // refused by the book checks; ProcessEI lowers it at the start of each run.
                        isHuyHDDT = true;

                        // The CheckQS check runs only when CheckND51 returns true for the
                        // voucher's book code.
                        if (CheckND51(InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                // CheckQS gets the book code, the voucher date as yyyyMMdd and the
                                // user id converted to Int16; a user id outside the Int16 range
                                // throws into the outer catch.
                                int check = CheckQS(InvData.TablePH.Rows[0]["ma_qs"].ToString(), DateTime.Parse(InvData.TablePH.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));

                                // Result 1 and 2 each show their own message and block the cancel;
                                // any other result lets it continue.
                                if (check == 1)
                                {
                                    ExMessageBox.Show(460, StartupBase.SysObj, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", "",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    checkQS_nd51 = true;
                                }
                                else if (check == 2)
                                {
                                    ExMessageBox.Show(4658, StartupBase.SysObj, "Quyền sử dụng quyển sổ không hợp lệ!", "",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    checkQS_nd51 = true;
                                }
                            }
                        }

                        if (!checkQS_nd51)
                        {
                            // The local updates have their own try so that a failure here is
                            // logged and the partner call is skipped without leaving the method
                            // through the outer catch.
                            try
                            {
                                // Update stick PH hoa don huy bo
                                if (InvData.TablePH.Columns.Contains("isdelete_voucher"))
                                {
                                    // stcheck is the status written with tinh_trang_hddt 8: 3 when
                                    // the voucher itself is to be deleted, otherwise the current
                                    // status. TryParse leaves 0 when the status text is not a
                                    // number, so "5" keeps 5 and an empty value gives 0.
                                    stcheck = 3;
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher") && !(bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                        Int32.TryParse(InvData.TablePH.Rows[0]["status"].ToString().Trim(), out stcheck);

                                    // When isdelete_voucher is false, updateCho runs both before
                                    // and after Post with the same values.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, stcheck); //HD del
                                    Post(0, M_MA_CT, stt_rec);
                                    if (InvData.TablePH.Columns.Contains("isdelete_voucher") && !(bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, stcheck); //HD del

                                    // Set before InsertDelVoucher so that, if the cast below or
                                    // the insert throws, the catch resets it to false.
                                    chekacc = true;
                                    
                                    // Records whether the voucher was deleted as "1" or "0"
                                    // through InsertDelVoucher.
                                    string delVoucher = "0";
                                    if ((bool)InvData.TablePH.Rows[0]["isdelete_voucher"])
                                        delVoucher = "1";
                                    InsertDelVoucher(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), delVoucher);
                                }
                                else
                                {
                                    // Without the isdelete_voucher column the voucher always gets
                                    // tinh_trang_hddt 8 and status 3 before posting.
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 8, 3); //HD del
                                    Post(0, M_MA_CT, stt_rec);
                                    chekacc = true;
                                }
                            }
                            catch (Exception err)
                            {
                                // A failure in the local updates is logged through
                                // ErrorLog.CatchMessage; with chekacc false the partner call below
                                // is skipped.
                                chekacc = false;
                                Unlock_Released(getTagHDDT);
                                SmErrorLib.ErrorLog.CatchMessage(err);
                            }

                            // The form, serial and number are read back from the header table
                            // named in m_phdbf before the partner call.
                            if (chekacc)
                            {
                                select_sql = "select mau_hddt, so_seri_hddt, so_ct_hddt from " + InvData.TablePH.DefaultView[0]["m_phdbf"].ToString().Trim() + " where stt_rec=@stt_rec";

                                cmd = new SqlCommand(select_sql);
                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.DefaultView[0]["stt_rec"].ToString();
                                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                                // pattern and serial are cleared first, so when the row exists
                                // they hold this voucher's values, also copied into mau_hddt and
                                // so_seri_hddt for Update_hddt.
                                pattern = string.Empty;
                                serial = string.Empty;
                                so_ct_hddt = string.Empty;
                                if (dt.Rows.Count > 0)
                                {
                                    mau_hddt = pattern = dt.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri_hddt = serial = dt.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    so_ct_hddt = dt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                }
                                else
                                {
                                    // No header row means there is nothing to cancel at the
                                    // partner, so the run ends with chekacc false.
                                    Unlock_Released(getTagHDDT);
                                    chekacc = false;
                                    return;
                                }

                                try
                                {
                                    // msg_type still equals st here, so EIDestroy receives 9 as
                                    // its message type.
                                    ds = EInvoice.EIDestroy(
                                                       EInfo.Partner,
                                                       EInfo.proxyServer,
                                                       EInfo.urlService,
                                                       EInfo.urlVNPT_Business,
                                                       EInfo.urlPortalService,
                                                       EInfo.serviceUser,
                                                       EInfo.servicePass,
                                                       EInfo.username,
                                                       EInfo.password,
                                                       InvData.data,
                                                       msg_type,
                                                       M_SD_TOKEN.Equals("0") ? false : true, 
                                                       EInfo.urlFastService,
                                                       EInfo.CustomerID, EInfo.networkKey,
                                                       StartupBase.M_LAN, stt_rec, Type_HD);
                                }
                                catch (Exception err)
                                {
                                    // On an exception the header gets back the tinh_trang_hddt and
                                    // status read at the start of the method, replacing the 8
                                    // written above; the earlier Post is not reversed.
                                    ExMessageBox.Show(4695, StartupBase.SysObj, "[" + err.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang_hddt, tt); //1 : ky khong thanh dorsarel 
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }

                                // A refusal shows the partner's text and returns with chekacc
                                // false; the values written above stay in the header.
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    ExMessageBox.Show(4193, StartupBase.SysObj, "[" + ds.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    return;
                                }
                                else
                                {
                                    // The cancellation XML is stored only when the answer has an
                                    // xml_inv column and the partner is not 3.
                                    if (ds.Tables[1].Columns.Contains("xml_inv"))
                                    {
                                        if (EInfo.Partner != 3)
                                            UpdateXML(stt_rec,
                                                    ds.Tables[1].Rows[0]["xml_inv"].ToString(),
                                                    GetHashFromString(ds.Tables[1].Rows[0]["xml_inv"].ToString()),
                                                    InvData.TablePH.Rows[0]["ma_ct"].ToString().Trim(),
                                                    InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim(),
                                                    ds.Tables[1].Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"),
                                                                                                                    ' '),
                                                    InvData.TablePH.Rows[0]["ngay_ct"].ToString().Trim(), so_ct);
                                    }

                                    // Success lets the closing block run Update_hddt with
                                    // tinh_trang_hddt 9 and, for partner 4, update the base
                                    // invoice.
                                    chekacc = true;
                                    msg_type = st;
                                }
                            }
                        }
                        else
                            chekacc = false;
                        // Post is not repeated in the closing block for a cancel, because this
                        // case already posted the voucher before the partner call.
                        break;
                    #endregion
                }
                #endregion

                #endregion

                //xu ly tra ket qua cho FA
                FInvoice.WriteLog("\nPH xong cập nhật lại trạng thái FA: {0:hh\\:mm\\:ss}");

                // Reached with chekacc true only after a successful partner answer, or after a
                // cancel that has passed its local and partner steps.
                if (chekacc)
                {
                    // reUpdateNgayHT is kept only for issue and replace; for adjust and cancel it
                    // is forced to 0 before being sent as @update_ngay_ht.
                    reUpdateNgayHT = (st == 2 || st == 4) ? reUpdateNgayHT : 0;

                    // Update_hddt records the returned form, serial, padded number, user and
                    // partner against the current voucher.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Update_hddt";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                    cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mau_hddt;
                    cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri_hddt;
                    // so_ct_hddt is padded again with PadLeft, which adds nothing when it already
                    // has the field length, so values padded earlier are unchanged.
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt.PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    cmd.Parameters.Add("@update_ngay_ht", SqlDbType.Int).Value = reUpdateNgayHT;

                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                    cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                    // Adjust and replace are recorded as 2, and issue and cancel as their own code
                    // (2 or 9); for example st 3 sends 2 and st 9 sends 9.
                    cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st == 3 || st == 4 ? 2 : msg_type;
                    cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    // After Update_hddt, the original invoice linked to an adjustment or
                    // replacement is stamped with the operation code, the current date (style 112,
                    // yyyymmdd), time (style 108, hh:mi:ss) and user id.
                    switch (st)
                    {
                        case 3:
                            // HD7 uses phDieuChinh from the adjustment case, HD3 and HD8 use PH81,
                            // and HD4, HDR and any other code use PH21; the row is found by
                            // sttDieuChinh.
                            switch (M_MA_CT)
                            {
                                case "HD7":
                                    // st and M_USER_ID are placed into the statement text as
                                    // numbers, so tinh_trang_hddt is stored as the text "3"
                                    // through LTRIM(STR(...)).
                                    cmd = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD3":
                                case "HD8":
                                    cmd = new SqlCommand("UPDATE  PH81 set tinh_trang_hddt = LTRIM(STR(" + st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD4":
                                case "HDR":
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                default:
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                            }
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                            StartupBase.SysObj.ExcuteNonQuery(cmd);
                            break;
                        case 4:
                            // The replaced invoice's header gets tinh_trang_hddt "4" and the same
                            // date, time and user stamp, keyed by sttThayThe.
                            cmd = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            StartupBase.SysObj.ExcuteNonQuery(cmd);
                            break;
                        case 9:
                            // For partner 4 a cancel also updates the base sales invoice through
                            // Update_hdb, whose key, document code and header table depend on
                            // M_MA_CT.
                            if (EInfo.Partner == 4)
                            {
                                    // These locals are declared inside the if block and are
                                    // independent of the stt_rec_hdb field read in the adjustment
                                    // case.
                                    string stt_rec_hdb = "";
                                    string ma_ct_hddt = "";
                                    string m_phdbf = "";

                                switch (M_MA_CT)
                                {
                                    // HD7 takes the base invoice from stt_rec_dc and ma_ct_dc and
                                    // asks GetHdInfor for its header table name; when that
                                    // procedure returns no row, m_phdbf stays empty.
                                    case "HD7":
                                        stt_rec_hdb = InvData.TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();
                                        ma_ct_hddt = InvData.TablePH.Rows[0]["ma_ct_dc"].ToString().Trim();

                                        // tbdctt, the class table read by the HD7 adjustment path,
                                        // is replaced here with an empty table.
                                        tbdctt = new DataTable();
                                        cmd = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                        cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct_hddt;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;

                                        DataSet dtctt = StartupBase.SysObj.ExcuteReader(cmd);
                                        if (dtctt.Tables[0].Rows.Count > 0)
                                            m_phdbf = dtctt.Tables[0].Rows[0]["ph"].ToString();
                                        break;
                                    case "HD3":
                                    case "HD8":
                                        // HD3 and HD8 take the base key from the first detail row
                                        // and always use HDA with ph81; HD4 and HDR use HD1 with
                                        // ph21.
                                        stt_rec_hdb = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma_ct_hddt = "HDA";
                                        m_phdbf = "ph81";
                                        break;
                                    case "HD4":
                                    case "HDR":
                                        stt_rec_hdb = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma_ct_hddt = "HD1";
                                        m_phdbf = "ph21";
                                        break;
                                    // Any other document code leaves all three values empty, and
                                    // Update_hdb is still called with them.
                                    default:
                                        break;
                                }
                                Update_hdb(stt_rec_hdb, ma_ct_hddt, m_phdbf);
                            }
                            break;
                    }

                    //Post to accounting
                    if (st != 9)
                    {
                        // Issue, adjust and replace post the current voucher here; a cancel posted
                        // earlier inside its case.
                        Post(0, M_MA_CT, stt_rec);
                    }
                }
                // Early returns inside the switch skip this line, so a missing closing entry in
                // the log marks a run that stopped there.
                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");
            }
            catch (Exception err)
            {
                // Any exception not handled above, including errors from the closing SQL or Post,
                // leaves chekacc false even if the partner already accepted the invoice.
                chekacc = false;
                Unlock_Released(getTagHDDT);
                SmErrorLib.ErrorLog.CatchMessage(err);
            }
        }

        #endregion
        #endregion
    }
}
