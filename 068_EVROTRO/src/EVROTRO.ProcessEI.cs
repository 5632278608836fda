/*
 * Runs the electronic-invoice action chosen by st on the tagged vouchers of dsSource. Going by the
 * prompts, st 2 releases, 3 adjusts, 4 replaces and 9 cancels, and IsPreview turns the same path
 * into a print preview. ProcessEI first reads limits and check switches from system options and
 * copies the tagged master rows. It then marks those vouchers as in use and runs a chain of checks
 * that end the method on failure, calling Unlock_Released first where the code does so. Next it
 * builds DsTrans, either the caller's DataSet or a reloaded copy, and normalises e-mails, dates
 * and customer fields. Each voucher then goes to HDDT, or the whole batch goes to HDDT2 for
 * partner 4. Class-level fields such as DsTrans, getTagHDDT, M_MA_CT, isWarringLT and chekacc
 * carry state between these steps and the helpers they call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Security.Cryptography.X509Certificates;
using FA11Einvoice;

namespace EVROTRO
{
    public partial class EVROTRO:StartupBase
    {
        /// <summary>
        /// st picks the action and is also stored in _getst for helpers. An empty _type_hd means
        /// INVOICES, and IsPreview is copied into EInfo.IsPreview. dsSource is expected to hold
        /// masters with a boolean tag column in table 0 and details keyed by stt_rec in table 1.
        /// When vouchers are reloaded, table 2 must hold one query row per voucher code.
        /// </summary>
        public static void ProcessEI(int st, System.Data.DataSet dsSource, string _type_hd, bool IsPreview) {
            // Each option is parsed as an integer, and a value of 1 switches the matching check
            // on. These parses sit outside the try block. A missing or non-numeric option
            // therefore throws to the caller before any voucher has been marked in use.
            int KT_DAPH = int.Parse(SysObj.GetOption("M_KT_DAPH").ToString().Trim());
            int KT_POST_SOCAI = int.Parse(SysObj.GetOption("M_KT_POST_SOCAI").ToString().Trim());
            int KT_SDHDDT = int.Parse(SysObj.GetOption("M_KT_SDHDDT").ToString().Trim());
            int KT_EDIT_DEL = int.Parse(SysObj.GetOption("M_KT_EDIT_DEL").ToString().Trim());
            int KT_DC_TT = int.Parse(SysObj.GetOption("M_KT_DC_TT").ToString().Trim());
            int RELOAD_VC = int.Parse(SysObj.GetOption("M_RELOAD_VOUCHER").ToString().Trim());
            // The total-voucher limit M_LIMIT_HDDT comes from GetSysVar, while the per-voucher
            // detail-line limit comes from GetOption. Both are kept in shared fields.
            M_LIMIT_HDDT = int.Parse(SysObj.GetSysVar("M_LIMIT_HDDT").ToString().Trim());
            M_LIMIT_HDDT_CT = int.Parse(SysObj.GetOption("M_LIMIT_HDDT_CT").ToString().Trim());            
            // Resets the shared state for this run. _getst lets helpers see the action, isHuyHDDT
            // is cleared, Run() is called, and daDmPostHDDT is reloaded through GetDmPostHDDT
            // before the selection is read.
            _getst = st; isHuyHDDT = false; Run(); getTagHDDT = new DataTable(); daDmPostHDDT = GetDmPostHDDT(); 
            // Only rows whose tag is true are copied, and they go into a clone of table 0. Because
            // of the clone, getTagHDDT keeps the full schema even when nothing is tagged.
            // Field<bool> needs tag to be a non-null boolean in every row. This is the table every
            // later Unlock_Released call receives.
            getTagHDDT = dsSource.Tables[0].Clone(); dsSource.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(getTagHDDT, LoadOption.PreserveChanges);
            // The count limit is checked before any voucher is marked, so this return needs no
            // unlock. For example, with a limit of 50, ticking 51 vouchers stops at this message.
            if (getTagHDDT.Rows.Count > M_LIMIT_HDDT) { Msg.Show(1269, "Số lượng phiếu xuất vượt quá số lượng phát hành cho phép!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
            // For partner 4, each tagged voucher's detail lines are counted against
            // M_LIMIT_HDDT_CT. All offending vouchers are collected and reported together in one
            // message, rather than stopping at the first one.
            if (EInfo.Partner == 4) {
                string infMax = string.Empty; DataTable dtHD = new DataTable(); dtHD = dsSource.Tables[1].Clone();
                foreach (DataRow drll in getTagHDDT.Rows){
                    // Table 1 is copied afresh for each voucher so that the RowFilter starts
                    // clean. DefaultView.Count is then the number of detail lines sharing that
                    // stt_rec. For example, with a limit of 20, a voucher with 25 lines adds its
                    // so_ct to the list.
                    dtHD = dsSource.Tables[1].Copy(); dtHD.DefaultView.RowFilter = string.Format("stt_rec = '{0}'", drll["stt_rec"].ToString().Trim());
                    if (dtHD.DefaultView.Count > M_LIMIT_HDDT_CT) { infMax += string.Format(";{0}", drll["so_ct"].ToString().Trim()); }
                }
                // Each offender was added with a leading semicolon, so dropping the first
                // character turns ';A;B' into 'A;B' for the message. The method then returns
                // without having marked anything.
                if (!string.IsNullOrEmpty(infMax)) { infMax = infMax.Substring(1, infMax.Length - 1); Msg.Show(1569, string.Format("Số dòng chi tiết của các phiếu xuất [{0}] vượt quá số lượng cho phép!", infMax), MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }                
            }
            // Everything from here to the end of the method runs inside this try block. The catch
            // calls Unlock_Released on getTagHDDT and logs the error. So an exception from any
            // helper, parse or missing column still releases the selection.
            try{
            // When nothing is tagged, the marking, the checks and the reload are all skipped, and
            // DsTrans becomes dsSource itself.
            if (getTagHDDT.Rows.Count > 0) {
                // isCheck is set when any tagged voucher is already held. It is only tested after
                // every row has been checked.
                bool isCheck = false; // kt lock
                // This runs only when KT_EDIT_DEL is 1. checkVoucher_Released, given st, is asked
                // about each tagged voucher. A single hit aborts the whole selection with
                // Mes_checkVoucher_Released.
                if (KT_EDIT_DEL == 1) foreach (DataRow drCheck in getTagHDDT.Rows) if (checkVoucher_Released(drCheck["ma_ct"].ToString().Trim(), drCheck["stt_rec"].ToString().Trim(), drCheck["so_ct"].ToString().Trim(), st)) isCheck = true;
                if (isCheck) { Unlock_Released(getTagHDDT); Mes_checkVoucher_Released(st); return; }
                // Marks each tagged voucher with 1 through UpdateInvReleased. Later processing
                // passes 0 for each voucher it finishes, or calls UpdateInvReleased2 for a batch.
                // Exits that call Unlock_Released(getTagHDDT) undo the marking for the whole
                // selection.
                if (KT_EDIT_DEL == 1) foreach (DataRow drCheck in getTagHDDT.Rows) UpdateInvReleased(drCheck["ma_ct"].ToString().Trim(), drCheck["stt_rec"].ToString().Trim(), 1); // kt lock
                // There is one flag per kind of check. The loop below only sets these flags; the
                // reports after the loop are tried in a fixed order, so the user sees only the
                // first kind of failure.
                MesCV_Released = string.Empty; bool blCvL = false; bool blVp = false; bool blCDSDHD = false; bool blPS = false; bool blEV = false; bool blDCTT = false;
                // The per-row checks run only when at least one of these five options is 1.
                if (KT_DAPH == 1 || KT_POST_SOCAI == 1 || KT_SDHDDT == 1 || KT_EDIT_DEL == 1 || KT_DC_TT == 1) {
                    foreach (DataRow dr in getTagHDDT.Rows) {
                        // The already-released test runs only when InvData.msbm is empty, KT_DAPH
                        // is 1 and st is not 9. Once blCvL is true, the guard below skips every
                        // remaining test for every later row.
                        if (InvData.msbm == string.Empty && KT_DAPH == 1 && st != 9 && checkVoucher_Released(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), dr["so_ct"].ToString().Trim()))
                            blCvL = true;// kt dap 680
                        if (blCvL == false) {
                            // The tests for one row form an else-if chain, so a row that fails the
                            // SDHDDT test is not tested further. The ledger and reference tests
                            // also require the earlier flag to be false, so once set they stop
                            // running for later rows. checkDC_TT is reached only when st is 2.
                            if (KT_SDHDDT == 1 && checkCT_SDHDDT(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), dr["so_ct"].ToString().Trim(), st)) blCDSDHD = true;
                            else if (KT_POST_SOCAI == 1 && blCDSDHD == false && checkPostCT00(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), dr["so_ct"].ToString().Trim(), st)) blPS = true;
                            else if (KT_EDIT_DEL == 1 && blPS == false && checkVoucherEdit(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), dr["so_ct"].ToString().Trim(), st)) blEV = true;
                            else if (st == 2) {
                                if (KT_DC_TT == 1 && blEV == false && checkDC_TT(dr["ma_ct"].ToString().Trim(), dr["stt_rec"].ToString().Trim(), dr["so_ct"].ToString().Trim())) blDCTT = true;
                            }
                        }
                    }
                    // Reports are tried in this order: already released, SDHDDT, posted to the
                    // ledger, referenced by other vouchers, payment adjustment. Each one calls
                    // Unlock_Released before its message, because the selection was marked above.
                    if (blCvL) { Unlock_Released(getTagHDDT); MesCheckVoucher_Released(); return; }// kt dap 680
                    if (blCDSDHD) { Unlock_Released(getTagHDDT); Mes_checkCT_SDHDDT(st); return; }
                    if (blPS) { Unlock_Released(getTagHDDT); Mes_checkPostCT00(st); return; }
                    if (blEV) { Unlock_Released(getTagHDDT); showListVoucherEdit(st); return; } // kiem tra phieu tham chieu
                    if (blDCTT) { Unlock_Released(getTagHDDT); Mes_checkDC_TT(); return; } // kiểm tra phiếu xuất bị điều chỉnh thanh toán
                }
                // dst collects the rebuilt master and detail tables when the selection is reloaded
                // below.
                DataSet dst = new DataSet();
                // With RELOAD_VC 0, or with RELOAD_VC 1 while InvData.msbm is set, DsTrans is the
                // very object passed in as dsSource. In that case, later edits to DsTrans change
                // the caller's tables too. Any other RELOAD_VC value leaves DsTrans as it was
                // before this call.
                if (RELOAD_VC == 0) DsTrans = dsSource;
                else if (RELOAD_VC == 1 && InvData.msbm != string.Empty) DsTrans = dsSource;
                else if (RELOAD_VC == 1 && InvData.msbm == string.Empty) { // them ham load lai danh sach chung tu khi chon
                    // Rebuilds the selection from table 2. Each of its rows belongs to one voucher
                    // code and supplies the command text in text, plus the PhFilter, CtFilter,
                    // GtFilter and isRep values for loading that code's vouchers.
                    DataTable dtRT = new DataTable(); dtRT = dsSource.Tables[2].Copy();
                    // Both work tables start as null. The first copy fills each one, and later
                    // sources are appended with MergeDataTable, so each table's schema comes from
                    // whichever source arrives first.
                    DataTable dtWorkDetail = null; DataTable dtWork = null;
                    foreach (DataRow dr in dtRT.Rows) {
                        DataTable dtWorkTemp = dsSource.Tables[0].Copy();
                        // Only tagged rows of the current voucher code are taken. The ma_ct value
                        // is placed between quotes inside the filter text.
                        string filterstrGetlist = "tag = 1 AND ma_ct = '" + dr["ma_ct"].ToString().Trim() + "'";
                        dtWorkTemp.DefaultView.RowFilter = "tag = 1 AND ma_ct = '" + dr["ma_ct"].ToString().Trim() + "'";
                        dtWorkTemp = dtWorkTemp.DefaultView.ToTable();
                        // iCount is the number of tagged vouchers of this code. Vouchers for which
                        // checkVoucher_Changes returns true, given the row's date and time
                        // columns, are collected for reloading from the database. The others are
                        // copied from dsSource as they are.
                        int iCount = dtWorkTemp.Rows.Count;
                        string strStt_recItemNotChange = string.Empty;
                        for (int i = 0; i < iCount; i++){
                            if (checkVoucher_Changes(dtWorkTemp.Rows[i]["ma_ct"].ToString(), dtWorkTemp.Rows[i]["stt_rec"].ToString(), dtWorkTemp.Rows[i]["date"].ToString(), dtWorkTemp.Rows[i]["time"].ToString()))  {
                                // This builds a quoted, comma-separated key list. For rows A, B
                                // and C where A and C return true, the text becomes 'A','C'. If
                                // only A and B return true, it becomes 'A','B', with a trailing
                                // comma that is stripped further down.
                                strStt_recItemNotChange += "'" + dtWorkTemp.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                if (i < iCount - 1) strStt_recItemNotChange += ",";
                            }
                            else {
                                // tao thanh phan datatable master
                                DataTable dwkMaster = new DataTable(); dwkMaster = dsSource.Tables[0].Copy();
                                dwkMaster.DefaultView.RowFilter = "stt_rec = '" + dtWorkTemp.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                dwkMaster = dwkMaster.DefaultView.ToTable();
                                // tao thanh phan datatable detail
                                DataTable dwkDetail = new DataTable(); dwkDetail = dsSource.Tables[1].Copy();
                                dwkDetail.DefaultView.RowFilter = "stt_rec = '" + dtWorkTemp.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                dwkDetail = dwkDetail.DefaultView.ToTable();
                                // The first voucher found seeds each work table with a copy; later
                                // ones are merged in.
                                if (dtWork == null) dtWork = dwkMaster.Copy();
                                else dtWork = MergeDataTable(dtWork, dwkMaster);
                                if (dtWorkDetail == null) dtWorkDetail = dwkDetail.Copy();
                                else dtWorkDetail = MergeDataTable(dtWorkDetail, dwkDetail);
                            }
                        }
                        // PhFilter is the stored filter for this code. The collected keys are
                        // appended as AND stt_rec IN (...), so the query returns only those
                        // vouchers.
                        string strfilter = dr["PhFilter"].ToString().Trim();
                        // Strips the comma that remains when the last key added was not from the
                        // last tagged row.
                        if (strStt_recItemNotChange.Length > 0 && strStt_recItemNotChange.LastIndexOf(",") == (strStt_recItemNotChange.Length - 1)) strStt_recItemNotChange = strStt_recItemNotChange.Substring(0, strStt_recItemNotChange.Length - 1);
                        // When no voucher of this code needs reloading, the query is skipped and
                        // the loop moves on to the next code.
                        if ((strStt_recItemNotChange != string.Empty) && (strStt_recItemNotChange != "")) strfilter = strfilter + " AND stt_rec IN (" + strStt_recItemNotChange + ")";
                        else continue;
                        // The row's text column becomes the command text. Parameters are bound by
                        // name: the three filters are NVarChar of up to 4000 characters, and isRep
                        // is parsed as an int, so a non-numeric isRep throws into the catch.
                        SqlCommand cmd = new SqlCommand(dr["text"].ToString().Trim());
                        cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = dr["ma_ct"].ToString().Trim();
                        cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = strfilter;
                        cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = int.Parse(dr["isRep"].ToString().Trim());
                        cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = dr["CtFilter"].ToString().Trim();
                        cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = dr["GtFilter"].ToString().Trim();
                        // Table 0 of the result is used as the master rows and table 1 as the
                        // detail rows. Each is then merged into its work table.
                        DataTable dtMasterAppend = Sql.ExcuteReader(cmd).Tables[0]; DataTable dtDetailAppend = Sql.ExcuteReader(cmd).Tables[1];
                        if (dtWork == null) dtWork = dtMasterAppend.Copy(); else dtWork = MergeDataTable(dtWork, dtMasterAppend);
                        if (dtWorkDetail == null) dtWorkDetail = dtDetailAppend.Copy(); else dtWorkDetail = MergeDataTable(dtWorkDetail, dtDetailAppend);
                    }
                    // Every rebuilt row is tagged again. It also gets isrecieve_mail_hddt and
                    // isdelete_voucher back from the source row with the same stt_rec, so the
                    // user's choices survive the reload. Rows[0] requires such a source row to
                    // exist.
                    foreach (DataRow drTag in dtWork.Rows) { 
                        drTag["tag"] = 1;
                        string item_ma_ct = drTag["stt_rec"].ToString().Trim();
                        DataTable dtWorkLoadTag = new DataTable(); dtWorkLoadTag = dsSource.Tables[0].Copy();
                        dtWorkLoadTag.DefaultView.RowFilter = "stt_rec = '" + drTag["stt_rec"].ToString().Trim() + "'";
                        dtWorkLoadTag = dtWorkLoadTag.DefaultView.ToTable();
                        if (dtWork.Columns.Contains("isrecieve_mail_hddt")) drTag["isrecieve_mail_hddt"] = dtWorkLoadTag.Rows[0]["isrecieve_mail_hddt"];
                        if (dtWork.Columns.Contains("isdelete_voucher")) drTag["isdelete_voucher"] = dtWorkLoadTag.Rows[0]["isdelete_voucher"];
                    }
                    // Sorting by ngay_ct and then so_ct fixes the order later used for the gap
                    // check and for releasing one by one. ToTable turns that order into the rows
                    // themselves.
                    dtWork.DefaultView.Sort = "ngay_ct, so_ct";
                    dtWork = dtWork.DefaultView.ToTable();
                    // The rebuilt tables are named tbMain and tbDetail.
                    dtWork.TableName = "tbMain";
                    dtWorkDetail.DefaultView.Sort = "ngay_ct, so_ct";
                    dtWorkDetail = dtWorkDetail.DefaultView.ToTable();
                    dtWorkDetail.TableName = "tbDetail";
                    dst.Tables.Add(dtWork); dst.Tables.Add(dtWorkDetail);
                    // DsTrans receives a copy of dst, so from here on edits to DsTrans do not
                    // reach dsSource. TableNTInfo, when dsSource has it, is copied in as a further
                    // table.
                    DsTrans = dst.Copy();
                    if (dsSource.Tables.Contains("TableNTInfo")) {
                        DataTable dtUser = new DataTable(); dtUser = dsSource.Tables["TableNTInfo"].Copy();
                        DsTrans.Tables.Add(dtUser);
                    }
                }
            }
            else DsTrans = dsSource;
            // dsSource0 keeps the caller's DataSet in a shared field. A null or empty _type_hd
            // falls back to INVOICES.
            dsSource0 = dsSource;
            Type_HD = _type_hd;
            if (string.IsNullOrEmpty(Type_HD)) Type_HD = "INVOICES";
            // For ISSUE, the signed-in user's e_mail is used if the user table has that column and
            // the value is non-empty. It then replaces e_mail on every row of DsTrans table 0, and
            // AcceptChanges clears the row states.
            if (Type_HD.Equals("ISSUE")) {
                string mailSale = "";
                if(SysObj.UserInfo.Columns.Contains("e_mail"))
                    mailSale = SysObj.UserInfo.Rows[0]["e_mail"].ToString().Trim();
                if (!string.IsNullOrEmpty(mailSale)) if (DsTrans.Tables[0].Columns.Contains("e_mail")) { //thêm e_mail sale vào ds mail hđ
                        for (int j = 0; j < DsTrans.Tables[0].Rows.Count; j++) {
                            DsTrans.Tables[0].Rows[j]["e_mail"] = mailSale;
                        }
                    }
                DsTrans.Tables[0].AcceptChanges();
            }
            // When e_mail_hddt exists, JoinMail combines it with e_mail for each row and the
            // result replaces e_mail. For ISSUE, this runs after the user's address has been
            // written in.
            if (DsTrans.Tables[0].Columns.Contains("e_mail_hddt")) {
                // kiem tra email 
                for (int j = 0; j < DsTrans.Tables[0].Rows.Count; j++) {
                    string str_mail = DsTrans.Tables[0].Rows[j]["e_mail"].ToString().Trim();
                    string str_mail_hddt = DsTrans.Tables[0].Rows[j]["e_mail_hddt"].ToString().Trim();
                    str_mail = JoinMail(str_mail, str_mail_hddt);                    
                    DsTrans.Tables[0].Rows[j]["e_mail"] = str_mail;
                }
                DsTrans.Tables[0].AcceptChanges();
            }
            // Customer checks run for every kind except ISSUE. They cover every row of DsTrans
            // table 0, tagged or not, and the first failing row unlocks the selection and ends the
            // method.
            if (!Type_HD.Equals("ISSUE")){
                for (int j = 0; j < DsTrans.Tables[0].Rows.Count; j++){
                    string objDKKH = DsTrans.Tables[0].Rows[j]["loai_kh"].ToString();
                    // When the isrecieve_mail_hddt column is absent, the buyer is treated as
                    // receiving mail.
                    bool isRecieveMail = true;
                    if (DsTrans.Tables[0].Columns.Contains("isrecieve_mail_hddt"))
                        isRecieveMail = (bool)DsTrans.Tables[0].Rows[j]["isrecieve_mail_hddt"];
                    // For loai_kh '1' with isrecieve_mail_hddt false, name, address and tax code
                    // are all required. For '1' otherwise, and for '0', only the name is required.
                    // Any other value is not checked.
                    switch (objDKKH) {
                        case "1":
                            if (!isRecieveMail) {
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[j]["ten_kh"].ToString())) { Unlock_Released(getTagHDDT); Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[j]["dia_chi"].ToString())) { Unlock_Released(getTagHDDT); Msg.Show(1467, "Địa chỉ khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[j]["ma_so_thue"].ToString())) { Unlock_Released(getTagHDDT); Msg.Show(1468, "Mã số thuế khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                                break;
                            }
                            if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[j]["ten_kh"].ToString())) { Unlock_Released(getTagHDDT); Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                            break;
                        case "0":
                            if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[j]["ten_kh"].ToString())) { Unlock_Released(getTagHDDT); Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                            break;
                    }
                }
            }
            // M_MA_CT takes the voucher code of the first tagged row, and the adjust and replace
            // branches switch on it. Field<bool>("tag") is read again here, so DsTrans table 0
            // must still carry a boolean tag column.
            DataRow Instance = DsTrans.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x.Field<bool>("tag"));
            if (Instance != null) M_MA_CT = (string)Instance["ma_ct"];
            // EInfo.IsPreview is shared state. The certificate steps below skip asking for a
            // certificate when it is 1.
            if (IsPreview) EInfo.IsPreview = 1; else EInfo.IsPreview = 0;
            // Preview goes on only for Partner 4 and 7. For every other partner it releases the
            // locks and returns before any row is touched.
            if (EInfo.IsPreview == 1 && EInfo.Partner != 4 && EInfo.Partner != 7) { Unlock_Released(getTagHDDT); return; }
                // dtGetTag is taken from DsTrans, so after a reload it holds the refreshed, sorted
                // rows. It is a separate table, so the date rewrites made to DsTrans further down
                // do not change it.
                DataTable dtGetTag = DsTrans.Tables[0].Clone();
                DsTrans.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(dtGetTag, LoadOption.PreserveChanges);
                // drG and Count_drG hold the tagged rows. Count_drG drives the empty-selection
                // messages and the one-voucher rule for adjust, replace and cancel.
                var drG = dtGetTag.Select(); int Count_drG = drG.Count();
                // An empty selection gets its own message here for preview, release and replace.
                // The other actions check for an empty selection later, in their own cases.
                if (EInfo.IsPreview == 1){
                    if (Count_drG == 0) { Msg.Show(30501, "Chọn phiếu xuất trước khi xem mẫu in!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                }
                else{
                    if (st == 2 && Count_drG == 0) { Msg.Show(3050, "Chọn phiếu xuất trước khi phát hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                    if (st == 4 && Count_drG == 0) { Msg.Show(4112, "Chọn phiếu xuất trước khi thay thế!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                }
                // For cancel, if CheckPhanBo returns 1 for any tagged voucher (the message says a
                // payment exists), the whole action stops before any confirmation.
                foreach (DataRow dr in drG) { 
                    if (st == 9 && CheckPhanBo(dr["stt_rec"].ToString()) == 1){
                        Unlock_Released(getTagHDDT); Msg.Show(1129, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }                    
                // sttFirst is the first tagged so_ct as an integer, and later serves as the
                // running previous number in the release gap check. It stays 0 when this block is
                // skipped, which happens for cancel or when InvData.msbm is set. A non-numeric
                // so_ct makes int.Parse throw into the catch.
                int sttFirst = 0;
                if (dtGetTag.Rows.Count > 0 && st != 9 && InvData.msbm == string.Empty) {
                    sttFirst = int.Parse(dtGetTag.Rows[0]["so_ct"].ToString());                        
                    // Reads the last number stored in dmscthddt for the current pattern and
                    // serial. A null pattern or serial is sent as empty text.
                    SqlCommand cmdUSC = new SqlCommand("SELECT so_ct_hddt from dmscthddt WHERE mau_hddt = @mau_hddt and so_seri_hddt = @so_seri_hddt");
                    cmdUSC.Parameters.Add("@mau_hddt", SqlDbType.NVarChar).Value = (object)pattern ?? string.Empty;
                    cmdUSC.Parameters.Add("@so_seri_hddt", SqlDbType.NVarChar).Value = (object)serial ?? string.Empty;
                    DataSet dsUSC = Sql.ExcuteReader(cmdUSC);
                    // When no stored number exists, the gap test against it is skipped.
                    if (dsUSC.Tables.Count > 0 && dsUSC.Tables[0].Rows.Count > 0){
                        int sttSC = int.Parse(dsUSC.Tables[0].Rows[0]["so_ct_hddt"].ToString());
                        // The first selected number must follow the stored last one. For example,
                        // with a last number of 105, a first voucher of 106 passes, while 107
                        // triggers the question. No unlocks and ends the method; Yes sets
                        // isWarringLT, which silences the gap question in the release branch.
                        if (sttFirst != (sttSC + 1)) {
                            if (Msg.Show(31, "Số chứng từ không liên tục, mẫu số [" + pattern + "], ký hiệu [" + serial + "] có số cuối cùng là [" + sttSC + "]. Có chắc chắn phát hành phiếu xuất?",
                                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                                Unlock_Released(getTagHDDT); return;
                            }
                            isWarringLT = true;
                        }
                    }
                }
                string getINVRec = string.Empty;
                // Except when cancelling, getInv_UnRecMail lists the tagged vouchers whose buyer
                // does not receive the invoice. A non-empty list asks for confirmation, with No as
                // the default answer.
                if (_getst != 9 && dtGetTag.Columns.Contains("isrecieve_mail_hddt")) getINVRec = getInv_UnRecMail(dtGetTag).Trim();
                if (getINVRec != string.Empty){
                    if (Msg.Show(7547, "Phiếu xuất [" + getINVRec + "] có khai báo người mua không nhận phiếu xuất, thông tin hđ sẽ không có địa chỉ, mst. Có chắc chắn phát hành phiếu xuất?",
                                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                        Unlock_Released(getTagHDDT); return;
                    }
                }
                // The workstation's date, with the time removed, is both the value vouchers are
                // compared with and the stored release date M_DATE_PH_HDDT.
                DateTime mayTram = DateTime.Now.Date; M_DATE_PH_HDDT = DateTime.Now.Date;
                bool isNgayHT = false;
                string strNgayKT = string.Empty;
                // Voucher dates are compared with today only for a real run that is not a cancel,
                // and only when M_TT_AD_HDDT is '2'.
                if (EInfo.IsPreview == 0 && st != 9)
                    if (M_TT_AD_HDDT.Equals("2")){
                        // With M_NGAY_KY_HD '1', the release goes ahead even if the user answers
                        // No, which is the default. Yes rewrites ngay_ct to today on every row of
                        // DsTrans table 0 and sets reUpdateNgayHT to 1.
                        if (M_NGAY_KY_HD.Equals("1")) {
                            // voucher collects the so_ct of each tagged row whose date differs,
                            // and ngay keeps each distinct date once. For example, two vouchers
                            // from the same earlier day give two numbers but one date in the
                            // message. The cast requires ngay_ct to be a non-null DateTime.
                            List<string> voucher = new List<string>(); List<string> ngay = new List<string>();
                            foreach (DataRow dr in dtGetTag.Rows) {
                                if (mayTram != (DateTime)dr["ngay_ct"]){
                                    voucher.Add(dr["so_ct"].ToString().Trim());
                                    string date = ((DateTime)dr["ngay_ct"]).ToString("dd-MM-yyyy");
                                    if (!ngay.Any(x => x == date)) ngay.Add(date);
                                    isNgayHT = true;
                                }
                            }
                            if (st != 9 && isNgayHT) {
                                string joinVoucher = string.Join(", ", voucher.ToArray());
                                string joinNgay = string.Join(", ", ngay.ToArray());
                                if (Msg.Show(33192, "Số chứng từ [" + joinVoucher + "] có ngày phiếu xuất [" + joinNgay + "] khác ngày máy trạm (máy đang làm việc) [" + mayTram.ToString("dd-MM-yyyy") + "]," +
                                    " chương trình sẽ vẫn phát hành phiếu xuất này. Bạn có muốn chương trình tự cập nhật ngày phiếu xuất bằng ngày máy trạm (máy đang làm việc) hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                                }
                                else {
                                    Msg.Show(3320, "Ngày phiếu xuất được phát hành sẽ là ngày [" + mayTram.ToString("dd-MM-yyyy") + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    reUpdateNgayHT = 1;
                                    // Every row of DsTrans table 0 is rewritten, not only the
                                    // differing ones. dtGetTag keeps the dates it had when it was
                                    // copied.
                                    foreach (DataRow dr in DsTrans.Tables[0].Rows){
                                        if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dr["ngay_ct"] = mayTram;
                                    }
                                    DsTrans.Tables[0].AcceptChanges();
                                }
                            }
                        }
                        else {
                            // For any other M_NGAY_KY_HD value, the default answer is Yes, and No
                            // unlocks the selection and ends the method instead of going ahead
                            // with the old dates.
                            List<string> voucher = new List<string>(); List<string> ngay = new List<string>();
                            foreach (DataRow dr in dtGetTag.Rows){
                                if (mayTram != (DateTime)dr["ngay_ct"]){
                                    voucher.Add(dr["so_ct"].ToString().Trim());
                                    string date = ((DateTime)dr["ngay_ct"]).ToString("dd-MM-yyyy");
                                    if (!ngay.Any(x => x == date)) ngay.Add(date);
                                    isNgayHT = true;
                                }
                            }
                            if (st != 9 && isNgayHT) {
                                string joinVoucher = string.Join(", ", voucher.ToArray());
                                string joinNgay = string.Join(", ", ngay.ToArray());
                                if (Msg.Show(3201, "Số chứng từ [" + joinVoucher + "] có ngày phiếu xuất  [" + joinNgay + "] khác ngày máy trạm (máy đang làm việc) [" + mayTram.ToString("dd-MM-yyyy") + "]," +
                                    " chương trình sẽ không phát hành phiếu xuất này. Bạn có muốn chương trình tự cập nhật ngày phiếu xuất bằng ngày máy trạm (máy đang làm việc) rồi phát hành hay không?"
                                    , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No) {
                                    Unlock_Released(getTagHDDT); return;
                                }
                                else {
                                    Msg.Show(3320, "Ngày phiếu xuất được phát hành sẽ là ngày [" + mayTram.ToString("dd-MM-yyyy") + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    reUpdateNgayHT = 1;
                                    foreach (DataRow dr in DsTrans.Tables[0].Rows){
                                        if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dr["ngay_ct"] = mayTram;
                                    }
                                    DsTrans.Tables[0].AcceptChanges();
                                }
                            }
                        }
                    }
                // In preview, with M_TT_AD_HDDT '2' and M_NGAY_KY_HD '0', ngay_ct is set to today
                // on every row without asking.
                if (EInfo.IsPreview == 1)
                    if (M_TT_AD_HDDT.Equals("2")){ //neu la xem mau in thi cap nhat ngay ad
                        if (M_NGAY_KY_HD.Equals("0")) {
                            foreach (DataRow dr in DsTrans.Tables[0].Rows){
                                if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dr["ngay_ct"] = mayTram;
                            }
                            DsTrans.Tables[0].AcceptChanges();
                        }
                    }
                // Only the values 2, 3, 4 and 9 of st have a branch. Any other value reaches the
                // end of the method without sending anything.
                switch (st) {
                    case 2:
                        // kt lien tuc
                        if (dtGetTag.Rows.Count > 0){
                            // Walks the tagged rows in table order, comparing each so_ct with the
                            // previous number held in sttFirst. For 101, 102, 104, the step to 104
                            // asks once, and isWarringLT keeps the question from repeating. When
                            // sttFirst was left at 0, the second row is compared with 1.
                            for (int i = 1; i < dtGetTag.Rows.Count; i++){
                                int so_ct = int.Parse(dtGetTag.Rows[i]["so_ct"].ToString());
                                if (so_ct != (sttFirst + 1))
                                    if (!isWarringLT) { 
                                        if (Msg.Show(30, "Các phiếu xuất đã chọn không liên tục, có chắc chắn phát hành phiếu xuất?",
                                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                                            Unlock_Released(getTagHDDT); return;
                                        }
                                        isWarringLT = true;
                                    }
                                sttFirst = so_ct;
                            }
                        }

                        // kt dieu chinh
                        bool isDieuChinhTing = false;
                        // In preview, each tagged voucher with code HD3, HD4, HD8 or HDR is
                        // handled on its own. The stt_rec_hdb of its first detail row names the
                        // invoice being adjusted. checkIsAdjust is asked about that invoice with
                        // code HD1 for HD4 and HDR, or HDA for HD3 and HD8.
                        if (EInfo.IsPreview == 1) {
                            for (int i = 0; i < dtGetTag.Rows.Count; i++) {
                                string maCt = dtGetTag.Rows[i]["ma_ct"].ToString().Trim();
                                if (maCt.Equals("HD3") || maCt.Equals("HD4") || maCt.Equals("HD8") || maCt.Equals("HDR")) {
                                DataTable dtTblAdjust = DsTrans.Tables[1].Copy();
                                // Detail rows come from DsTrans table 1, matched by the voucher's
                                // stt_rec. If there are none, this voucher is left untouched.
                                dtTblAdjust.DefaultView.RowFilter = "stt_rec='" + dtGetTag.Rows[i]["stt_rec"] + "'";
                                dtTblAdjust = dtTblAdjust.DefaultView.ToTable();
                                string strSo_ct_hddt = "";
                                if(dtTblAdjust.Rows.Count > 0){
                                    stt_rec_hdb = dtTblAdjust.DefaultView[0]["stt_rec_hdb"].ToString();
                                    bool bl = false;
                                    if (maCt.Equals("HD4") || maCt.Equals("HD3") || maCt.Equals("HD8") || maCt.Equals("HDR")) bl = true;
                                    if(bl){
                                        cmd = new SqlCommand("checkIsAdjust");
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                                        if (maCt == "HD4" || maCt == "HDR") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                        if (maCt == "HD3" || maCt == "HD8") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HDA";
                                        DataTable tbl = Sql.ExcuteReader(cmd).Tables[0];
                                        // An empty result from checkIsAdjust leaves this voucher
                                        // unhandled, and the loop moves on.
                                        if(tbl.Rows.Count > 0){ // kiem tra phieu dieu chinh co ma ct voi pnx nao ko (neu ko ---> HD4 ko dc chon)
                                            // Only a tinh_trang_hddt status of '2' or '3' lets the
                                            // adjustment continue. The adjusted invoice's key and
                                            // code are left in sttDieuChinh and ma_ctDieuChinh.
                                            // Cancel at the next question unlocks the selection
                                            // and ends the method.
                                            if(tbl.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || tbl.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3")){
                                                sttDieuChinh = tbl.DefaultView[0]["stt_rec"].ToString();
                                                ma_ctDieuChinh = tbl.DefaultView[0]["ma_ct"].ToString(); // 611
                                                if (Msg.Show(3012, "Hệ thống sẽ xác thực các phiếu xuất đang được chọn["
                                                + despattern + "], bạn có chắc chắn thực hiện không?",
                                                System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                                                    isDieuChinhTing = true;
                                                    // M_SD_TOKEN '0' runs HDDT without a certificate.
                                                    // '1' calls EInvoice.GetCertificate outside preview,
                                                    // and if no certificate is chosen it unlocks and
                                                    // ends the method. After HDDT, UpdateInvReleased
                                                    // with 0 clears this voucher's mark.
                                                    switch (M_SD_TOKEN) {
                                                        case "0":
                                                            // = "Không sử dụng USB Token";
                                                            // lay ds list
                                                            if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.Rows[i]["ma_ct"].ToString(), dtGetTag.Rows[i]["stt_rec"].ToString(), dtGetTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                            HDDT(dtGetTag.Rows[i]["stt_rec"].ToString(), st, null);
                                                            UpdateInvReleased(dtGetTag.Rows[i]["ma_ct"].ToString().Trim(), dtGetTag.Rows[i]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                            break;

                                                        case "1":
                                                            X509Certificate2 cert = null;
                                                            if (EInfo.IsPreview != 1) {
                                                                cert = EInvoice.GetCertificate();
                                                                if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                                            }
                                                            if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.Rows[i]["ma_ct"].ToString(), dtGetTag.Rows[i]["stt_rec"].ToString(), dtGetTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                            HDDT(dtGetTag.Rows[i]["stt_rec"].ToString(), st, cert);
                                                            UpdateInvReleased(dtGetTag.Rows[i]["ma_ct"].ToString().Trim(), dtGetTag.Rows[i]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                            break;
                                                    }
                                                    // chekacc is read after HDDT returns. When it is
                                                    // set, DropRowFromFrame removes the voucher from
                                                    // dsSource and the done message is shown.
                                                    if (chekacc) {
                                                        DropRowFromFrame(dsSource, dtGetTag.Rows[i]["stt_rec"].ToString());
                                                        Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }
                                                }
                                                else { Unlock_Released(getTagHDDT); return; }
                                            }
                                            else {
                                                // The invalid-process message names the adjusted
                                                // invoice by its so_ct_hddt, or by its so_ct when
                                                // so_ct_hddt is empty.
                                                string so_ct = tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? tbl.DefaultView[0]["so_ct"].ToString().Trim() : tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                Unlock_Released(getTagHDDT); Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                                            }
                                        }
                                    }
                                    else {
                                        string so_ct = dtGetTag.Rows[i]["so_ct"].ToString().Trim();
                                        Unlock_Released(getTagHDDT); Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                                    }
                                }
                                }
                            }
                        }
                        // This is the general path for release, and for preview of vouchers the
                        // loop above did not handle. Cancel at this question unlocks the selection
                        // and ends the method.
                        if (!isDieuChinhTing) {
                            if (Msg.Show(3112, "Hệ thống sẽ xác thực các phiếu xuất đang được chọn["
                        + despattern + "], bạn có chắc chắn thực hiện không?",
                        System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                            // Partner 4 in a real run releases the whole selection in one batch
                            // through HDDT2. Every other case releases one voucher at a time.
                            if (EInfo.Partner == 4 && EInfo.IsPreview != 1){
                                switch (M_SD_TOKEN){
                                    case "0":
                                        // = "Không sử dụng USB Token";
                                        string ngay = string.Empty;
                                        // With M_KT_NGAY_HDDT set to 1, isDateHDDT checks each
                                        // row's date against its serial and pattern before the
                                        // batch is sent. One failure stops the method with nothing
                                        // released.
                                        if (M_KT_NGAY_HDDT == 1) {
                                            for (int i = 0; i < dtGetTag.Rows.Count; i++) {
                                                string so_seri_u = dtGetTag.Rows[i]["so_seri"].ToString().Trim();
                                                string mau_hddt_u = dtGetTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                // ngay is the first ten characters of the date's
                                                // text form, which is its date part when the culture
                                                // writes a ten-character date before the time.
                                                ngay = dtGetTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri_u, ngay, mau_hddt_u)) {
                                                    Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    Unlock_Released(getTagHDDT); return;
                                                }
                                            }
                                        }
                                        // lay ds list
                                        if (dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail2(dtGetTag);
                                        HDDT2(dtGetTag, st, null);
                                        UpdateInvReleased2(dtGetTag, 0); // kt lock
                                        if (chekacc) {
                                            for (int i = 0; i < dtGetTag.Rows.Count; i++) DropRowFromFrame(dsSource, dtGetTag.Rows[i]["stt_rec"].ToString());
                                        }
                                        break;

                                    case "1":
                                        // Token mode '1' needs a certificate here. Without one,
                                        // the selection is unlocked and nothing is sent.
                                        X509Certificate2 cert = null;
                                        if (EInfo.IsPreview != 1) {
                                            cert = EInvoice.GetCertificate();
                                            if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                        }
                                        bool bl = true; string ngay1 = string.Empty;
                                        if (M_KT_NGAY_HDDT == 1) {
                                            for (int i = 0; i < dtGetTag.Rows.Count; i++) {
                                                string so_seri_u = dtGetTag.Rows[i]["so_seri"].ToString().Trim();
                                                string mau_hddt_u = dtGetTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                ngay1 = dtGetTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri_u, ngay1, mau_hddt_u)) {
                                                    Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    Unlock_Released(getTagHDDT); return;
                                                }
                                            }
                                        }
                                        // lay ds list
                                        if (dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail2(dtGetTag);
                                        HDDT2(dtGetTag, st, cert);
                                        UpdateInvReleased2(dtGetTag, 0); // kt lock
                                        if (chekacc) {
                                            for (int i = 0; i < dtGetTag.Rows.Count; i++) DropRowFromFrame(dsSource, dtGetTag.Rows[i]["stt_rec"].ToString());
                                        }
                                        if (bl == false) {
                                            Unlock_Released(getTagHDDT);
                                            Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            return;// them thong bao phat hanh ko thanh dorsarel
                                        }
                                        break;
                                }                                
                            }
                            else {
                                // On the one-by-one path, M_MA_CT is switched to each row's code
                                // before HDDT runs for that row.
                                switch (M_SD_TOKEN) {
                                    case "0":
                                        bool updateOk = true; string ngay = string.Empty;
                                        int indexRecord = 0;
                                        // The date check stops the loop at the first failing row.
                                        // Rows before it have already been sent and unmarked. For
                                        // example, with three rows where the second fails, only
                                        // the first is sent, and then the message and
                                        // Unlock_Released cover the whole selection.
                                        while (indexRecord < dtGetTag.Rows.Count) {
                                            M_MA_CT = dtGetTag.Rows[indexRecord]["ma_ct"].ToString().Trim();
                                            if (M_KT_NGAY_HDDT == 1) {
                                                string so_seri_u = dtGetTag.Rows[indexRecord]["so_seri"].ToString().Trim();
                                                string mau_hddt_u = dtGetTag.Rows[indexRecord]["mau_hddt"].ToString().Trim();
                                                ngay = dtGetTag.Rows[indexRecord]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri_u, ngay, mau_hddt_u)) {
                                                    updateOk = false; break;
                                                }                                                                                                                                                                            
                                            }
                                            if (dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.Rows[indexRecord]["ma_ct"].ToString(), dtGetTag.Rows[indexRecord]["stt_rec"].ToString(), dtGetTag.Rows[indexRecord]["isrecieve_mail_hddt"].ToString());
                                            HDDT(dtGetTag.Rows[indexRecord]["stt_rec"].ToString(), st, null);
                                            UpdateInvReleased(dtGetTag.Rows[indexRecord]["ma_ct"].ToString().Trim(), dtGetTag.Rows[indexRecord]["stt_rec"].ToString().Trim(), 0); // kt lock
                                            if (chekacc) DropRowFromFrame(dsSource, dtGetTag.Rows[indexRecord]["stt_rec"].ToString());
                                            indexRecord++;
                                        }
                                        if (!updateOk) {
                                            Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            Unlock_Released(getTagHDDT); return;
                                        }
                                        break;

                                    case "1":
                                        X509Certificate2 cert = null;
                                        // Partner 6 and preview skip the certificate, so HDDT can
                                        // receive null even in token mode '1'.
                                        if (EInfo.IsPreview != 1 && EInfo.Partner != 6){
                                            cert = EInvoice.GetCertificate();
                                            if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                        }
                                        bool updateOkN =  true; string ngay2 = string.Empty;
                                        int indexRecord2 = 0;
                                        while (indexRecord2 < dtGetTag.Rows.Count){
                                            M_MA_CT = dtGetTag.Rows[indexRecord2]["ma_ct"].ToString().Trim();
                                            if (M_KT_NGAY_HDDT == 1) {
                                                string so_seri_u = dtGetTag.Rows[indexRecord2]["so_seri"].ToString().Trim();
                                                string mau_hddt_u = dtGetTag.Rows[indexRecord2]["mau_hddt"].ToString().Trim();
                                                ngay2 = dtGetTag.Rows[indexRecord2]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri_u, ngay2, mau_hddt_u)) {
                                                    updateOkN =  false; break;
                                                }                                                
                                            }
                                            if (dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.Rows[indexRecord2]["ma_ct"].ToString(), dtGetTag.Rows[indexRecord2]["stt_rec"].ToString(), dtGetTag.Rows[indexRecord2]["isrecieve_mail_hddt"].ToString());
                                            HDDT(dtGetTag.Rows[indexRecord2]["stt_rec"].ToString(), st, cert);
                                            UpdateInvReleased(dtGetTag.Rows[indexRecord2]["ma_ct"].ToString().Trim(), dtGetTag.Rows[indexRecord2]["stt_rec"].ToString().Trim(), 0); // kt lock
                                            if (chekacc) DropRowFromFrame(dsSource, dtGetTag.Rows[indexRecord2]["stt_rec"].ToString());
                                            indexRecord2++;
                                        }

                                        if (!updateOkN){
                                            Unlock_Released(getTagHDDT);
                                            Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                            return;// them thong bao phat hanh ko thanh dorsarel
                                        }
                                        break;
                                }
                            }
                            // Whether the done message appears depends on chekacc as left by the
                            // last HDDT or HDDT2 call.
                            if(chekacc) {
                                Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        else {
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                        }
                        break;
                    case 3:
                        // Adjust handles exactly one voucher. An empty selection only shows a
                        // message, while more than one selected unlocks the selection and ends the
                        // method.
                        if (Count_drG == 0) { Msg.Show(3055, "Chọn phiếu xuất trước khi điều chỉnh!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (Count_drG > 1) { Unlock_Released(getTagHDDT); Msg.Show(3060, "Điều chỉnh phiếu xuất điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }                        
                        string so_sericD = string.Empty; string so_mauD = string.Empty; string ngayD = string.Empty;
                        // The adjustment path depends on the selected voucher's code. A code that
                        // matches no case leaves the switch without sending anything.
                        switch (M_MA_CT) {
                            case "HD7":
                            case "PX7":
                                // For HD7 and PX7, the adjusted voucher is identified by
                                // stt_rec_dc and ma_ct_dc on the selected row, and GetHdInfor
                                // returns its status. Only a status of '2' or '3' continues.
                                sttDieuChinh = dtGetTag.DefaultView[0]["stt_rec_dc"].ToString();
                                ma_ctDieuChinh = dtGetTag.DefaultView[0]["ma_ct_dc"].ToString(); // 611
                                tbdctt = new DataTable();
                                SqlCommand comDC611 = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                comDC611.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctDieuChinh;
                                comDC611.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                DataSet tblDC611 = Sql.ExcuteReader(comDC611);
                                if (tblDC611.Tables.Count > 0 && (tblDC611.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || tblDC611.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))) {
                                    tbdctt = tblDC611.Tables[0];
                                    // When M_EDIT_DC_TT is 0 and M_TT_AD_HDDT is '2', an existing
                                    // row whose stt_rec1 is the adjusted voucher makes the
                                    // adjustment invalid. The table is dmpxtt for ISSUE and dmhdtt
                                    // otherwise, and the key is passed as a parameter.
                                    if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2") {
                                            SqlCommand cmdTbt = new SqlCommand("SELECT * FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec1 = @stt_rec1");
                                            cmdTbt.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = sttDieuChinh;
                                            DataTable tblTbt = Sql.ExcuteReader(cmdTbt).Tables[0];
                                            if(tblTbt.Rows.Count > 0){
                                                Unlock_Released(getTagHDDT);
                                                Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + dtGetTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                return;
                                            }
                                        }
                                    if (Msg.Show(3012, "Hệ thống sẽ xác thực các phiếu xuất đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                                    System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                                        switch (M_SD_TOKEN) {
                                            case "0":
                                                // The selected voucher's date must pass isDateHDDT
                                                // for its serial and pattern before HDDT runs. A
                                                // failure unlocks the selection and ends the method.
                                                so_sericD = dtGetTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                so_mauD = dtGetTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                ngayD = dtGetTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0,10);
                                                if (!isDateHDDT(so_sericD, ngayD, so_mauD)) { Unlock_Released(getTagHDDT); Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation); return; }
                                                if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                break;

                                            case "1":
                                                X509Certificate2 cert = null;
                                                if (EInfo.Partner != 6 && EInfo.IsPreview != 1) {
                                                    cert = EInvoice.GetCertificate();
                                                    if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                                }
                                                so_sericD = dtGetTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                so_mauD = dtGetTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                ngayD = dtGetTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0,10);
                                                if (!isDateHDDT(so_sericD, ngayD, so_mauD)) { Unlock_Released(getTagHDDT); Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation); return; }
                                                if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, cert);
                                                UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                break;
                                        }
                                        if (chekacc) {
                                            DropRowFromFrame(dsSource, dtGetTag.DefaultView[0]["stt_rec"].ToString());
                                            Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                    }
                                    else { Unlock_Released(getTagHDDT); return; }
                                }
                                else {
                                    // tbdctt was set to an empty table above and is filled only on
                                    // the success path, so here it has no rows. The message
                                    // therefore shows the selected voucher's so_ct.
                                    string so_ct = tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dtGetTag.DefaultView[0]["so_ct"].ToString().Trim();
                                    Unlock_Released(getTagHDDT); Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                                }
                                break;

                            case "HD3":
                            case "HD4":
                            case "HD8":
                            case "HDR":
                                // For HD3, HD4, HD8 and HDR, the detail rows are searched for the
                                // first non-empty stt_rec_hdb. record stays 0 when no row has one,
                                // and the test below then rejects the voucher.
                                DataTable dtblTemp = DsTrans.Tables[1].Copy();
                                dtblTemp.DefaultView.RowFilter = "stt_rec='" + dtGetTag.DefaultView[0]["stt_rec"] + "'";
                                dtblTemp = dtblTemp.DefaultView.ToTable();
                                string strSo_ct_hddt = "";
                                if (dtblTemp.Rows.Count > 0) {
                                    int record = 0; // 1041
                                    for (int index = 0; index < dtblTemp.DefaultView.Count; index++) {
                                        if (!string.IsNullOrEmpty(dtblTemp.DefaultView[index]["stt_rec_hdb"].ToString().Trim())) {
                                            record = index; break;
                                        }
                                    }
                                    stt_rec_hdb = dtblTemp.DefaultView[record]["stt_rec_hdb"].ToString().Trim();                                    
                                    string ma_ct = "";
                                    // ma_ct is the three characters after the first character of
                                    // stt_rec_hdb; for a key written 'XHD1...', it is 'HD1'. It is
                                    // sent to checkIsAdjust in place of the HD1 or HDA fallback.
                                    if (!string.IsNullOrEmpty(dtblTemp.DefaultView[record]["stt_rec_hdb"].ToString().Trim()))
                                        ma_ct = dtblTemp.DefaultView[record]["stt_rec_hdb"].ToString().Trim().Substring(1, 3);
                                    // The source invoice's key, date and number must all be
                                    // present. Otherwise the voucher is rejected as an invalid
                                    // process, reported by its own so_ct.
                                    if (stt_rec_hdb != string.Empty && dtblTemp.DefaultView[record]["ngay_hdb"].ToString() != string.Empty && dtblTemp.DefaultView[record]["so_hdb"].ToString() != string.Empty) {
                                        cmd = new SqlCommand("checkIsAdjust");
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                                        if (M_MA_CT == "HD4" || M_MA_CT == "HDR") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct == "" ? "HD1" : ma_ct;
                                        if (M_MA_CT == "HD3" || M_MA_CT == "HD8") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct == "" ? "HDA" : ma_ct;
                                        DataTable tbl = Sql.ExcuteReader(cmd).Tables[0];
                                        if (tbl.Rows.Count > 0) {
                                            // With M_EDIT_DC_TT 0 and M_TT_AD_HDDT '2', an
                                            // existing dmpxtt or dmhdtt row whose stt_rec1 is the
                                            // source invoice makes the adjustment invalid. The
                                            // rejection is reported by the source's so_ct_hddt, or
                                            // its so_ct when that is empty.
                                            if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2") {
                                                SqlCommand cmdTbt = new SqlCommand("SELECT * FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec1 = @stt_rec1");
                                                cmdTbt.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = stt_rec_hdb;
                                                DataTable tblTbt = Sql.ExcuteReader(cmdTbt).Tables[0];
                                                if (tblTbt.Rows.Count > 0) {
                                                    string so_ct = tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? tbl.DefaultView[0]["so_ct"].ToString().Trim() : tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                    Unlock_Released(getTagHDDT);
                                                    Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    return;
                                                }
                                            }
                                            // A status of '2' or '3' continues, and the source's
                                            // key and code go to sttDieuChinh and ma_ctDieuChinh.
                                            // Any other status is rejected, reported by the
                                            // source's number.
                                            if (tbl.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || tbl.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3")) {
                                                sttDieuChinh = tbl.DefaultView[0]["stt_rec"].ToString();
                                                ma_ctDieuChinh = tbl.DefaultView[0]["ma_ct"].ToString(); // 611
                                                if (Msg.Show(3012, "Hệ thống sẽ xác thực các phiếu xuất đang được chọn["
                                                + despattern + "], bạn có chắc chắn thực hiện không?",
                                                System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                                                    switch (M_SD_TOKEN) {
                                                        case "0":
                                                            // = "Không sử dụng USB Token";
                                                            // lay ds list
                                                            so_sericD = dtGetTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                            so_mauD = dtGetTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                            ngayD = dtGetTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            if (!isDateHDDT(so_sericD, ngayD, so_mauD)) { Unlock_Released(getTagHDDT); Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation); return; }
                                                            if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                            UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                            break;

                                                        case "1":
                                                            X509Certificate2 cert = null;
                                                            if (EInfo.Partner != 6 && EInfo.IsPreview != 1) {
                                                                cert = EInvoice.GetCertificate();
                                                                if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                                            }
                                                            so_sericD = dtGetTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                            so_mauD = dtGetTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                            ngayD = dtGetTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            if (!isDateHDDT(so_sericD, ngayD, so_mauD)) { Unlock_Released(getTagHDDT); Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation); return; }
                                                            if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, cert);
                                                            UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                                            break;
                                                    }
                                                    if (chekacc) {
                                                        DropRowFromFrame(dsSource, dtGetTag.DefaultView[0]["stt_rec"].ToString());
                                                        Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }
                                                }
                                                else { Unlock_Released(getTagHDDT); return; }
                                            }
                                            else {
                                                string so_ct = tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? tbl.DefaultView[0]["so_ct"].ToString().Trim() : tbl.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                Unlock_Released(getTagHDDT); Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                                            }
                                        }
                                    }
                                    else {
                                        string so_ct = dtGetTag.DefaultView[0]["so_ct"].ToString().Trim();
                                        Unlock_Released(getTagHDDT); Msg.Show(3291, "Qui trình điều chỉnh của phiếu xuất số [" + so_ct + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                                    }
                                }
                                break;
                        }
                        break;
                    case 4:
                        // Replace handles one voucher. An HDS voucher must carry so_ct_dc;
                        // otherwise it is rejected and chekacc is cleared. This test reads the
                        // first row before the empty-selection check runs.
                        if (M_MA_CT == "HDS") {
                            if (string.IsNullOrEmpty(dtGetTag.DefaultView[0]["so_ct_dc"].ToString().Trim())) {
                                Unlock_Released(getTagHDDT);
                                chekacc = false;
                                Msg.Show(3299, "Qui trình thay thế của phiếu xuất số [" + dtGetTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
                            }
                        }
                        if (Count_drG == 0) { Msg.Show(4112, "Chọn phiếu xuất trước khi thay thế!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (Count_drG > 1) { Unlock_Released(getTagHDDT); Msg.Show(4113, "Thay thế đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }                        
                        // The selected voucher's date must pass isDateHDDT for its serial and
                        // pattern before anything else. A failure unlocks the selection and ends
                        // the method.
                        so_sericD = dtGetTag.DefaultView[0]["so_seri"].ToString().Trim();
                        so_mauD = dtGetTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                        ngayD = dtGetTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0,10);
                        if (!isDateHDDT(so_sericD, ngayD, so_mauD)) { Unlock_Released(getTagHDDT); Msg.Show(3154, "Không phát hành được, ngày của phiếu xuất nhỏ hơn ngày phiếu xuất đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation); return; }
                        bool isThayThe = false;
                        
                        // When M_EDIT_DC_TT is 0 and M_TT_AD_HDDT is '2', dicDC maps the voucher
                        // code to the table holding the replaced voucher. A code missing from the
                        // map leaves tbl_dvbh empty.
                        if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2") {
                            Dictionary<string, string> dicDC = new Dictionary<string, string> { 
                            {"HD4", "PH24"}, {"HDR", "PH60"}, {"HD3", "PH23"}, {"HD8", "PH28"}, {"HDA", "PH81"}, 
                            {"HD1", "PH21"},{"PXF", "PH86"},{"PXD", "PH84"},{"PXE", "PH85"},{"PXV", "PH95"}};
                            // Where scans the map for M_MA_CT, and the loop keeps the value it
                            // finds. Dictionary keys are unique, so at most one value is found.
                            var pair = dicDC.Where(x => x.Key == M_MA_CT);
                            string tbl_dvbh = "";
                            foreach (var x in pair) tbl_dvbh = x.Value;
                            // If the mapped table has a row with non-zero tinh_trang_hddt for
                            // stt_rec_tt0, then a dmpxtt or dmhdtt row with that key in stt_rec0
                            // must also exist. Otherwise the replacement is rejected.
                            SqlCommand cmdTbt = new SqlCommand("SELECT 1 FROM " + tbl_dvbh + " WHERE tinh_trang_hddt !=0 AND stt_rec = @stt_rec");
                            cmdTbt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = dtGetTag.DefaultView[0]["stt_rec_tt0"].ToString().Trim();
                            DataTable tblTbt = Sql.ExcuteReader(cmdTbt).Tables[0];
                            if (tblTbt.Rows.Count > 0){
                                cmdTbt = new SqlCommand("SELECT * FROM " + (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec0 = @stt_rec1");
                                cmdTbt.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = dtGetTag.DefaultView[0]["stt_rec_tt0"].ToString().Trim();
                                tblTbt = Sql.ExcuteReader(cmdTbt).Tables[0];
                                if (tblTbt.Rows.Count == 0) {
                                    Unlock_Released(getTagHDDT);
                                    Msg.Show(3299, "Qui trình thay thế của phiếu xuất số [" + dtGetTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                        }

                        // After confirmation, the single voucher goes to HDDT, with a certificate
                        // in token mode '1' unless the partner is 6 or this is a preview. It is
                        // then unmarked with UpdateInvReleased and 0.
                        if (Msg.Show(3012, "Hệ thống sẽ xác thực các phiếu xuất đang được chọn["
                        + despattern + "], bạn có chắc chắn thực hiện không?",
                        System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                            switch (M_SD_TOKEN) {
                                case "0":
                                    // = "Không sử dụng USB Token";
                                    // lay ds list
                                    if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                    HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                    UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                    break;

                                case "1":
                                    X509Certificate2 cert = null;
                                    if (EInfo.Partner != 6 && EInfo.IsPreview != 1) {
                                        cert = EInvoice.GetCertificate();
                                        if (cert == null) { Unlock_Released(getTagHDDT); return; }
                                    }
                                    if(dtGetTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtGetTag.DefaultView[0]["ma_ct"].ToString(), dtGetTag.DefaultView[0]["stt_rec"].ToString(), dtGetTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                    HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, cert);
                                    UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                                    break;
                            }
                            // When chekacc is set, the replaced voucher is dropped from dsSource
                            // and the done message is shown.
                            if (chekacc) {
                                DropRowFromFrame(dsSource, dtGetTag.DefaultView[0]["stt_rec"].ToString());
                                Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        else { Unlock_Released(getTagHDDT); return; }
                        break;
                    case 9:
                        // Cancel handles one voucher. CheckPhanBo is asked about it again, and
                        // then the user must confirm, with No as the default. Message id 1028 is
                        // used for INVOICES and 2028 for other kinds.
                        if (Count_drG == 0) { Msg.Show(4111, "Chọn phiếu xuất trước khi hủy!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (Count_drG > 1) { Unlock_Released(getTagHDDT); Msg.Show(4191, "Hủy phiếu xuất điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (CheckPhanBo(dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim()) == 1){
                            Unlock_Released(getTagHDDT); Msg.Show(3153, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        MessageBoxResult rms = MessageBoxResult.No;
                        if (Type_HD == "INVOICES")
                            rms = Msg.Show(1028, "Chứng từ hủy tại chức năng này sẽ không được lập chứng từ thay thế. Có chắn chắn hủy phiếu xuất?",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        else
                            rms = Msg.Show(2028, "Chứng từ hủy tại chức năng này sẽ không được lập chứng từ thay thế. Có chắn chắn hủy phiếu xuất?",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        if (rms == MessageBoxResult.No) { Unlock_Released(getTagHDDT); return; }
                        X509Certificate2 cert1 = null;
                        // Only token mode '1' with partner 4 asks for a certificate, after a
                        // further question. Answering No keeps cert1 null and the cancel still
                        // goes ahead. Dismissing the certificate choice unlocks the selection and
                        // breaks out of the switch, so nothing is sent.
                        if (M_SD_TOKEN == "1" && EInfo.Partner == 4) { // tu xy ly
                            if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn [" + despattern + "], bạn có chắc chắn thực hiện không?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes) {
                                cert1 = EInvoice.GetCertificate();
                                if (cert1 == null) { Unlock_Released(getTagHDDT); break; }
                            }
                        }
                        // HDDT receives the voucher key, st and cert1, which may be null.
                        if (EInfo.Partner == 4 && Count_drG > 1) HDDT2(dtGetTag, st, cert1); // Xử lý nhiều dòng        
                        else HDDT(dtGetTag.DefaultView[0]["stt_rec"].ToString(), st, cert1);
                        // Clears the mark on the cancelled voucher.
                        UpdateInvReleased(dtGetTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtGetTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0); // kt lock
                        // When chekacc is set, the cancelled voucher is dropped from dsSource and
                        // the done message is shown.
                        if (chekacc) {
                            if (EInfo.Partner == 4 && Count_drG > 1) {
                                foreach (DataRow dr in dtGetTag.Rows) DropRowFromFrame(dsSource, dr["stt_rec"].ToString());
                            }
                            else DropRowFromFrame(dsSource, dtGetTag.DefaultView[0]["stt_rec"].ToString());
                            Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        break;
                }
            }                
            catch (Exception ex) { Unlock_Released(getTagHDDT); SmErrorLib.ErrorLog.CatchMessage(ex); }
        }
    }
}
