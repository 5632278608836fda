/*
 * Runs one electronic-invoice action, chosen by st, over the rows the user tagged in dsSource. It
 * copies the tagged header rows into getTagHDDT, checks count limits, marks each voucher with
 * UpdateInvReleased and runs a chain of voucher checks. It then builds the working set DsTrans,
 * either by reusing dsSource or by reloading vouchers that checkVoucher_Changes reports as
 * changed. After it confirms customer fields, number continuity and posting dates with the user,
 * it dispatches on st and M_SD_TOKEN to HDDT or HDDT2 and passes flag 0 back to UpdateInvReleased
 * for each invoice handled. Shared static fields such as DsTrans, getTagHDDT, M_MA_CT and chekacc
 * carry state between these steps and their helpers, and most exits after marking call
 * Unlock_Released.
 */
using System;
using System.Linq;
using System.Data;
using Sm;
using System.Windows;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Security.Cryptography;
using LorlaNor;
using FA11Einvoice;
using FastEInvoiceService;
using JalroTra;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        /// <param name="st">2: Phát hành hoá đơn, 3: Điều chỉnh hoá đơn, 4: Thay thế hoá đơn, 9: Hủy hoá đơn.</param>
        public static void ProcessEI(int st, DataSet dsSource, string _type_hd, bool IsPreview)
        {
            // The overall cap on tagged invoices comes from a system variable through int.Parse. A
            // non-numeric value throws here, before the try block and before anything is marked,
            // so nothing needs unlocking.
            M_LIMIT_HDDT = int.Parse(SysObj.GetSysVar("M_LIMIT_HDDT").ToString().Trim());
            // This is the cap on detail lines per invoice, read from an option. It is applied only
            // in the partner 4 check below.
            M_LIMIT_HDDT_CT = int.Parse(SysObj.GetOption("M_LIMIT_HDDT_CT").ToString().Trim());

            // Every switch is fixed at 1, so each guarded check below runs. With reloadMode at 1,
            // InvData.msbm alone decides whether dsSource is reused or vouchers are reloaded.
            int chkReleased = 1, chkPost = 1, chkInUse = 1, chkEdit = 1, chkAdjust = 1, reloadMode = 1;
            // The action code is kept in a shared field so helpers, and the mail check further
            // down, can read it without taking it as a parameter.
            _getst = st;
            // Reset on each entry so a value left by an earlier call does not carry into this run.
            isHuyHDDT = false;

            Run();

            // Each log call passes a format text holding a {0:hh\:mm\:ss} placeholder rather than
            // a formatted time; the colons are escaped because they are literal in a custom time
            // format.
            FInvoice.WriteLog("\n\nBắt đầu phát hành: {0:hh\\:mm\\:ss}");
            getTagHDDT = new DataTable();
            // The post-configuration table is reloaded on every call, so a settings change takes
            // effect on the next run without a restart.
            daDmPostHDDT = GetDmPostHDDT();
            // Clone copies only the schema. The next line fills it with the rows whose tag is
            // true, so getTagHDDT holds just the user's selection and may be empty. Field<bool>
            // throws if a tag cell is DBNull.
            getTagHDDT = dsSource.Tables[0].Clone();
            dsSource.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(getTagHDDT, LoadOption.PreserveChanges);

            // Example: with a limit of 50 and 51 tagged rows, message 1269 is shown and the method
            // returns. No voucher has been marked yet, so no unlock is needed.
            if (getTagHDDT.Rows.Count > M_LIMIT_HDDT)
            {
                ExMessageBox.Show(1269, SysObj, "Số lượng hóa đơn vượt quá số lượng phát hành cho phép!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // For partner 4 only, every tagged invoice is measured against the detail-line cap
            // before anything is marked.
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                string so_ct = string.Empty;
                DataTable dtCT = new DataTable();
                dtCT = dsSource.Tables[1].Clone();
                foreach (DataRow row in getTagHDDT.Rows)
                {
                    // The whole detail table is copied on each pass and then filtered to one
                    // stt_rec. DefaultView.Count then gives that invoice's line count, while the
                    // source table keeps no filter.
                    dtCT = dsSource.Tables[1].Copy();
                    dtCT.DefaultView.RowFilter = string.Format("stt_rec = '{0}'", row["stt_rec"].ToString().Trim());

                    // Example: with a cap of 100, an invoice that has 120 detail rows adds its
                    // so_ct to the list. An invoice with exactly 100 passes.
                    if (dtCT.DefaultView.Count > M_LIMIT_HDDT_CT)
                    {
                        // Each number is added with a leading semicolon. For example, two
                        // offenders build ";12;15", and the Substring below drops the first
                        // character to give "12;15".
                        so_ct += string.Format(";{0}", row["so_ct"].ToString().Trim());
                    }
                }

                if (!string.IsNullOrEmpty(so_ct))
                {
                    so_ct = so_ct.Substring(1, so_ct.Length - 1);
                    ExMessageBox.Show(1569, SysObj, string.Format("Số dòng chi tiết của các hóa đơn [{0}] vượt quá số lượng cho phép!", so_ct), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            // Everything from here on runs inside this try. Any exception unlocks the tagged rows
            // and is logged instead of being rethrown.
            try
            {
            // With no tagged rows, marking, checking and reloading are all skipped and DsTrans
            // becomes dsSource as it stands.
            if (getTagHDDT.Rows.Count > 0)
            {
                bool isLocked = false;
                // The four-argument overload, which takes st, is called for every tagged row, with
                // no early break. isLocked stays true once any row reports a hit.
                if (chkEdit == 1)
                {
                    foreach (DataRow Row in getTagHDDT.Rows)
                    {
                        if (checkVoucher_Released(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim(), st)) isLocked = true;
                    }
                }

                if (isLocked)
                {
                    // Marks are cleared before the message appears, so the user can act on the
                    // same rows again after closing it.
                    Unlock_Released(getTagHDDT);
                    Mes_checkVoucher_Released(st);
                    return;
                }

                FInvoice.WriteLog("\nInsert vào r_invoices: {0:hh\\:mm\\:ss}");

                // Each tagged voucher is marked with flag 1; the surrounding log text calls this
                // the insert into r_invoices. Later code passes flag 0 for the same ma_ct and
                // stt_rec after that voucher is handled.
                if (chkEdit == 1)
                    foreach (DataRow Row in getTagHDDT.Rows)
                        UpdateInvReleased(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), 1);

                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");

                //Kiểm tra ràng buộc

                MesCV_Released = string.Empty;
                // One flag per check category. Each flag is set by the first row that hits its
                // check, and stays set.
                bool isReleased = false;
                bool isPosted = false;
                bool isUsed = false;
                bool isAdjusted = false;
                bool isEdited = false;
                FInvoice.WriteLog("\nKiểm tra ràng buộc: {0:hh\\:mm\\:ss}");

                // All switches are 1, so this block always runs. It collects flags across rows
                // first and reports at most one category afterward.
                if (chkReleased == 1 || chkPost == 1 || chkInUse == 1 || chkEdit == 1 || chkAdjust == 1)
                {
                    foreach (DataRow Row in getTagHDDT.Rows)
                    {
                        // The release check uses the three-argument overload and is skipped for
                        // cancellation (st 9) and when InvData.msbm is set. Once isReleased is
                        // true, later rows skip every other check.
                        if (InvData.msbm == string.Empty && chkReleased == 1 && st != 9 && checkVoucher_Released(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim())) isReleased = true;
                        if (!isReleased)
                        {
                            // Within a row, only the first check that matches sets its flag. The
                            // !isUsed and !isPosted guards also stop later rows from setting a
                            // lower category once a higher one has been found.
                            if (chkInUse == 1 && checkCT_SDHDDT(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim(), st)) isUsed = true;
                            else if (chkPost == 1 && !isUsed && checkPostCT00(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim(), st)) isPosted = true;
                            else if (chkEdit == 1 && !isPosted && checkVoucherEdit(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim(), st)) isEdited = true;
                            else if (st == 2)
                            {
                                // The adjustment check runs only when releasing (st 2), and only
                                // when no edited voucher has been found so far.
                                if (chkAdjust == 1 && !isEdited && checkDC_TT(Row["ma_ct"].ToString().Trim(), Row["stt_rec"].ToString().Trim(), Row["so_ct"].ToString().Trim())) isAdjusted = true;
                            }
                        }
                    }
                    FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");
                    // Categories are reported in a fixed priority: released, in use, posted,
                    // edited, adjusted. Only the first flag that is set produces a message, and
                    // each path unlocks first.
                    if (isReleased)
                    {
                        Unlock_Released(getTagHDDT);
                        MesCheckVoucher_Released();
                        return;
                    }
                    if (isUsed)
                    {
                        Unlock_Released(getTagHDDT);
                        Mes_checkCT_SDHDDT(st);
                        return;
                    }
                    if (isPosted)
                    {
                        Unlock_Released(getTagHDDT);
                        Mes_checkPostCT00(st);
                        return;
                    }

                    if (isEdited)
                    {
                        Unlock_Released(getTagHDDT);
                        showListVoucherEdit(st);
                        return;
                    }
                    if (isAdjusted)
                    {
                        Unlock_Released(getTagHDDT);
                        Mes_checkDC_TT();
                        return;
                    }
                }

                // This DataSet is filled only in the reload branch below. It collects the rebuilt
                // header and detail tables before being copied into DsTrans.
                DataSet ds = new DataSet();
                if (reloadMode == 0) DsTrans = dsSource; //Main Form
                else if (reloadMode == 1 && InvData.msbm != string.Empty) DsTrans = dsSource; //Đồng bộ và chọn hóa đơn trên đồng bộ
                else if (reloadMode == 1 && InvData.msbm == string.Empty) //Đồng bộ và chọn lại danh sách trên Pm
                {
                    // Table 2 of dsSource lists one row per voucher type. Each row carries the
                    // query text and the filter columns (PhFilter, CtFilter, GtFilter, isRep) used
                    // to reload that type.
                    DataTable lsVoucher = new DataTable();
                    lsVoucher = dsSource.Tables[2].Copy();

                    // These two tables build up the header and detail rows across all voucher
                    // types. Each new batch is appended through MergeDataTable.
                    DataTable dtMain = null, dtDetail = null;
                    FInvoice.WriteLog("\nLoad lại voucher: {0:hh\\:mm\\:ss}");
                    foreach (DataRow Row in lsVoucher.Rows)
                    {
                        DataTable dtVoucher = new DataTable();
                        dtVoucher = dsSource.Tables[0].Copy();
                        // This keeps only the tagged rows of the current voucher type. ma_ct is
                        // placed into the filter expression between single quotes.
                        dtVoucher.DefaultView.RowFilter = "tag = 1 AND ma_ct = '" + Row["ma_ct"].ToString().Trim() + "'";
                        dtVoucher = dtVoucher.DefaultView.ToTable();

                        int count = dtVoucher.Rows.Count;
                        string changedRecs = string.Empty;

                        // This loop splits the rows. Rows that checkVoucher_Changes flags go into
                        // a quoted stt_rec list to be read again from the database, and all other
                        // rows are copied from dsSource.
                        for (int j = 0; j < count; j++)
                        {
                            if (checkVoucher_Changes(dtVoucher.Rows[j]["ma_ct"].ToString(), dtVoucher.Rows[j]["stt_rec"].ToString(), dtVoucher.Rows[j]["date"].ToString(), dtVoucher.Rows[j]["time"].ToString()))
                            {
                                // Example: rows A, B and C, where A and C are flagged. The trace
                                // is "'A'" then "'A'," and finally "'A','C'"; the comma after C is
                                // left out because C is the last index.
                                changedRecs += "'" + dtVoucher.Rows[j]["stt_rec"].ToString().Trim() + "'";
                                if (j < count - 1) changedRecs += ",";
                            }
                            else
                            {
                                // An unflagged row's header and detail rows are taken from
                                // dsSource unchanged, each filtered to its stt_rec, and then
                                // appended to the running tables.
                                DataTable dtPh = new DataTable();
                                dtPh = dsSource.Tables[0].Copy();
                                dtPh.DefaultView.RowFilter = "stt_rec = '" + dtVoucher.Rows[j]["stt_rec"].ToString().Trim() + "'";
                                dtPh = dtPh.DefaultView.ToTable();
                                DataTable dtCtRows = new DataTable();
                                dtCtRows = dsSource.Tables[1].Copy();
                                dtCtRows.DefaultView.RowFilter = "stt_rec = '" + dtVoucher.Rows[j]["stt_rec"].ToString().Trim() + "'";
                                dtCtRows = dtCtRows.DefaultView.ToTable();
                                if (dtMain == null) dtMain = dtPh.Copy(); else dtMain = MergeDataTable(dtMain, dtPh);
                                if (dtDetail == null) dtDetail = dtCtRows.Copy(); else dtDetail = MergeDataTable(dtDetail, dtCtRows);
                            }
                        }

                        string phFilter = Row["PhFilter"].ToString().Trim();

                        // If the last row was unflagged, the list ends with a comma, as in "'A',".
                        // This strips it so the IN clause stays valid.
                        if (changedRecs.Length > 0 && changedRecs.LastIndexOf(",") == changedRecs.Length - 1) changedRecs = changedRecs.Substring(0, changedRecs.Length - 1);
                        // The changed stt_rec values narrow the header filter. A voucher type with
                        // no flagged rows skips its database query entirely.
                        if (changedRecs != string.Empty && changedRecs != "") phFilter = phFilter + " AND stt_rec IN (" + changedRecs + ")";
                        else continue;

                        // The SQL text itself comes from the voucher-type row. Parameters bind the
                        // type, the widened header filter, isRep and the two other filters.
                        SqlCommand cmd = new SqlCommand(Row["text"].ToString().Trim());
                        cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Row["ma_ct"].ToString().Trim();
                        cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = phFilter;
                        // isRep is parsed as an integer. A blank or non-numeric cell throws and
                        // falls through to the catch, which unlocks the rows.
                        cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = int.Parse(Row["isRep"].ToString().Trim());
                        cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = Row["CtFilter"].ToString().Trim();
                        cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = Row["GtFilter"].ToString().Trim();

                        // Header rows come from the first result table and detail rows from the
                        // second.
                        DataTable dtHd = SysObj.ExcuteReader(cmd).Tables[0];
                        DataTable dtCt = SysObj.ExcuteReader(cmd).Tables[1];

                        if (dtMain == null) dtMain = dtHd.Copy(); else dtMain = MergeDataTable(dtMain, dtHd);
                        if (dtDetail == null) dtDetail = dtCt.Copy(); else dtDetail = MergeDataTable(dtDetail, dtCt);
                    }

                    // Reloaded rows get their tag set to 1 so the later tag filters still select
                    // them. The matching dsSource row supplies the user's current mail choice,
                    // which a fresh database read would not carry.
                    foreach (DataRow Row in dtMain.Rows)
                    {
                        Row["tag"] = 1;
                        DataTable dtSrc = new DataTable();
                        dtSrc = dsSource.Tables[0].Copy();
                        dtSrc.DefaultView.RowFilter = "stt_rec = '" + Row["stt_rec"].ToString().Trim() + "'";
                        // dtSrc.Rows[0] expects the stt_rec to exist in dsSource table 0; an
                        // absent row throws.
                        dtSrc = dtSrc.DefaultView.ToTable();

                        if (isUpdate591)
                        {
                            if (dtMain.Columns.Contains("isrecieve_mail_hddt"))
                                Row["isrecieve_mail_hddt"] = dtSrc.Rows[0]["isrecieve_mail_hddt"];
                        }
                    }

                    // Sorting by ngay_ct and then so_ct, followed by ToTable, fixes the row order.
                    // The continuity check in case 2 compares neighbouring rows in this order.
                    dtMain.DefaultView.Sort = "ngay_ct, so_ct";
                    dtMain = dtMain.DefaultView.ToTable();
                    // The rebuilt tables are named tbMain and tbDetail.
                    dtMain.TableName = "tbMain";

                    dtDetail.DefaultView.Sort = "ngay_ct, so_ct";
                    dtDetail = dtDetail.DefaultView.ToTable();
                    dtDetail.TableName = "tbDetail";

                    ds.Tables.Add(dtMain);
                    ds.Tables.Add(dtDetail);

                    // DsTrans becomes a copy, so changes made to DsTrans later do not reach ds.
                    DsTrans = ds.Copy();

                    // A TableNTInfo table in the input is carried over unchanged, because the
                    // rebuilt set holds only header and detail tables.
                    if (dsSource.Tables.Contains("TableNTInfo"))
                    {
                        DataTable dtNTInfo = new DataTable();
                        dtNTInfo = dsSource.Tables["TableNTInfo"].Copy();
                        DsTrans.Tables.Add(dtNTInfo);
                    }
                }
                FInvoice.WriteLog("\t Kết thúc: {0:hh\\:mm\\:ss}");
            }
            else DsTrans = dsSource;

            // The untouched input is kept in dsSource0, and the invoice kind defaults to INVOICES
            // when none is given.
            dsSource0 = dsSource;
            Type_HD = _type_hd;
            if (string.IsNullOrEmpty(Type_HD)) Type_HD = "INVOICES";

            // For ISSUE, a non-empty e_mail from the current user overwrites e_mail on every
            // header row of DsTrans.
            if (Type_HD.Equals("ISSUE"))
            {
                string mailNhap = "";
                if (SysObj.UserInfo.Columns.Contains("e_mail"))
                    mailNhap = SysObj.UserInfo.Rows[0]["e_mail"].ToString().Trim();

                if (!string.IsNullOrEmpty(mailNhap))
                    if (DsTrans.Tables[0].Columns.Contains("e_mail"))
                        for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                        {
                            DsTrans.Tables[0].Rows[i]["e_mail"] = mailNhap;
                        }

                // AcceptChanges commits the edited rows, so they no longer count as modified in
                // DsTrans.
                DsTrans.Tables[0].AcceptChanges();
            }
            // When e_mail_hddt exists, JoinMail combines it with e_mail into e_mail. This step
            // expects an e_mail column on the same table.
            if (DsTrans.Tables[0].Columns.Contains("e_mail_hddt"))
            {
                for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                {
                    string mail = DsTrans.Tables[0].Rows[i]["e_mail"].ToString().Trim();
                    string mailHddt = DsTrans.Tables[0].Rows[i]["e_mail_hddt"].ToString().Trim();
                    mail = JoinMail(mail, mailHddt);
                    DsTrans.Tables[0].Rows[i]["e_mail"] = mail;
                }
                DsTrans.Tables[0].AcceptChanges();
            };

            // Every row of DsTrans table 0 is checked, which includes untagged rows when DsTrans
            // is dsSource itself. The bool cast throws if isrecieve_mail_hddt is missing or
            // DBNull.
            if (!Type_HD.Equals("ISSUE"))
            {
                for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                {
                    string loaiKh = DsTrans.Tables[0].Rows[i]["loai_kh"].ToString();
                    bool recieve_mail_hddt = (bool)DsTrans.Tables[0].Rows[i]["isrecieve_mail_hddt"];
                    switch (loaiKh)
                    {
                        // For loai_kh "1", a true isrecieve_mail_hddt requires only the name. A
                        // false value also requires the address and the tax code, and the first
                        // empty field stops the run after unlocking.
                        case "1":
                            if (recieve_mail_hddt)
                            {
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                                {
                                    Unlock_Released(getTagHDDT);
                                    ExMessageBox.Show(1466, SysObj, "Tên khách hàng không được để trống!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                                {
                                    Unlock_Released(getTagHDDT);
                                    ExMessageBox.Show(1466, SysObj, "Tên khách hàng không được để trống!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }

                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["dia_chi"].ToString()))
                                {
                                    Unlock_Released(getTagHDDT);
                                    ExMessageBox.Show(1467, SysObj, "Địa chỉ khách hàng không được để trống!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }

                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ma_so_thue"].ToString()))
                                {
                                    Unlock_Released(getTagHDDT);
                                    ExMessageBox.Show(1468, SysObj, "Mã số thuế khách hàng không được để trống!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                            break;
                        // For loai_kh "0", only the customer name is required. Any other value is
                        // not checked.
                        case "0":
                            if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                            {
                                Unlock_Released(getTagHDDT);
                                ExMessageBox.Show(1466, SysObj, "Tên khách hàng không được để trống!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // M_MA_CT comes from the first tagged row. The case 3 dispatch reads it, and the
            // per-row loops in case 2 overwrite it. The string cast throws on DBNull.
            DataRow drmp = DsTrans.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x.Field<bool>("tag"));
            if (drmp != null) M_MA_CT = (string)drmp["ma_ct"];
            // From here on, code reads EInfo.IsPreview rather than the IsPreview parameter; the
            // date section below is the one exception.
            if (IsPreview) FA11Einvoice.EInfo.IsPreview = 1;
            else FA11Einvoice.EInfo.IsPreview = 0;

            // Preview is only supported for partner 4. For any other partner the method releases
            // the marks and returns here.
            if (FA11Einvoice.EInfo.IsPreview == 1 && FA11Einvoice.EInfo.Partner != 4) { Unlock_Released(getTagHDDT); return; }

                // dtdt holds only the tagged rows of DsTrans, in DsTrans order. It is a separate
                // copy, so later edits to DsTrans table 0 do not change it.
                DataTable dtdt = DsTrans.Tables[0].Clone();
                DsTrans.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(dtdt, LoadOption.PreserveChanges);
                DataRow[] drarr = dtdt.Select();
                int sl = drarr.Count();
                // In preview, an empty selection ends with message 30501 before any release path
                // runs.
                if (FA11Einvoice.EInfo.IsPreview == 1)
                {
                    if (sl == 0)
                    {
                        ExMessageBox.Show(30501, SysObj, "Chọn hóa đơn trước khi xem mẫu in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                else
                {
                    // Only release (2) and replace (4) reject an empty selection here. Adjustment
                    // and cancellation test sl in their own cases.
                    if (st == 2 && sl == 0)
                    {
                        ExMessageBox.Show(3050, SysObj, "Chọn hóa đơn trước khi phát hành!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else if (st == 4 && sl == 0)
                    {
                        ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                // For cancellation, any selected invoice for which CheckPhanBo returns 1 blocks
                // the whole run. Case 9 repeats this check on its single row.
                foreach (DataRow item in drarr)
                {
                    if (st == 9)
                    {
                        if (CheckPhanBo(item["stt_rec"].ToString()) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(1129, SysObj, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
                // SoCTtruoc starts as the first selected so_ct and is advanced by the continuity
                // loop in case 2. chekact records that the user already accepted a number gap, so
                // the later gap prompt is skipped.
                int SoCTtruoc = 0; bool chekact = false;
                if (dtdt.Rows.Count > 0 && st != 9 && InvData.msbm == string.Empty)
                {
                    // so_ct must parse as an integer; for example "0000125" parses to 125. Any
                    // other text throws into the catch.
                    SoCTtruoc = int.Parse(dtdt.Rows[0]["so_ct"].ToString());
                    // This reads the last number stored for the current pattern and serial. A null
                    // pattern or serial is sent as an empty string.
                    SqlCommand cmdSo = new SqlCommand("SELECT so_ct_hddt from dmscthddt WHERE mau_hddt = @mau_hddt and so_seri_hddt = @so_seri_hddt");
                    cmdSo.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = pattern ?? string.Empty;
                    cmdSo.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = serial ?? string.Empty;
                    DataSet ds = SysObj.ExcuteReader(cmdSo);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        int sct = int.Parse(ds.Tables[0].Rows[0]["so_ct_hddt"].ToString());
                        // Example: a stored last number of 120 expects 121. A first selection of
                        // 125 shows message 31 with the stored value padded to "0000120", and the
                        // default button is No.
                        if (SoCTtruoc != sct + 1)
                        {
                            if (ExMessageBox.Show(31, SysObj,
                                "Số hóa đơn không liên tục, mẫu số [" + pattern + "], ký hiệu [" + serial + "] có số cuối cùng là [" + sct.ToString().PadLeft(7, '0') + "]. Có chắc chắn phát hành hóa đơn?",
                                "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            {
                                Unlock_Released(getTagHDDT);
                                return;

                            }
                            // Set only after the user accepts the gap, so that case 2 does not ask
                            // a second time about the numbers.
                            chekact = true;
                        }
                    }
                }
                // The mail-preference features all depend on isUpdate591. Here they warn about
                // invoices whose buyer does not receive them, except when cancelling.
                if (isUpdate591)
                {
                    string unRecMail = string.Empty;
                    if (_getst != 9 && dtdt.Columns.Contains("isrecieve_mail_hddt"))
                        unRecMail = getInv_UnRecMail(dtdt).Trim();
                    if (unRecMail != string.Empty)
                    {
                        if (ExMessageBox.Show(7547, SysObj,
                            "Hóa đơn [" + unRecMail + "] có khai báo người mua không nhận hóa đơn, thông tin hđ sẽ không có địa chỉ, mst. Có chắc chắn phát hành hóa đơn?",
                            "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                    }
                }

                #region xử lý ngày phát hành hddt
                // Today's date at midnight is compared against each selected row's ngay_ct.
                DateTime dtngaht = DateTime.Now.Date;
                bool isngay = false;
                string sctngay = string.Empty;

                // This block uses the IsPreview parameter. M_TT_AD_HDDT "2" turns on posting-date
                // checks, and M_NGAY_KY_HD selects between the two variants below.
                if (IsPreview == false)
                    if (M_TT_AD_HDDT.Equals("2"))
                    {
                        if (M_NGAY_KY_HD.Equals("1"))
                        {
                            foreach (DataRow row in dtdt.Rows)
                            {
                                // The comparison uses the full DateTime, so an ngay_ct that
                                // carries a time of day counts as different even on the same day.
                                // Each differing row adds ",so_ct" to the list.
                                if (dtngaht != (DateTime)row["ngay_ct"])
                                {
                                    sctngay += string.Format(",{0}", row["so_ct"].ToString().Trim());
                                    isngay = true;
                                }
                            }

                            if (isngay)
                            {
                                // Substring(1, ...) drops the leading comma. Example: ",12,15" is
                                // shown as "12,15".
                                if (ExMessageBox.Show(319, SysObj, "Số hóa đơn [" + sctngay.Substring(1, sctngay.Length - 1) + "] có ngày ht khác ngày hệ thống, chương trình sẽ gán lại ngày hạch toán bằng ngày ký sau khi phát hành. Có tiếp tục phát hành hóa đơn?",
                                "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                //cập nhật ngày ht cho hđ
                                reUpdateNgayHT = 1;
                                // Every row of DsTrans table 0 gets today's date, tagged or not.
                                // dtdt was copied earlier and keeps the original ngay_ct values
                                // used by the isDateHDDT checks below.
                                foreach (DataRow row in DsTrans.Tables[0].Rows)
                                {
                                    if (DsTrans.Tables[0].Columns.Contains("ngay_ct"))
                                        row["ngay_ct"] = dtngaht;
                                }
                                DsTrans.Tables[0].AcceptChanges();
                            }
                        }
                        else
                        {
                            // Without M_NGAY_KY_HD "1", differing dates only raise a warning. That
                            // warning appears only for release or replace, and no dates are
                            // changed.
                            foreach (DataRow row in dtdt.Rows)
                            {
                                if (dtngaht != (DateTime)row["ngay_ct"])
                                {
                                    sctngay += string.Format(",{0}", row["so_ct"].ToString().Trim());
                                    isngay = true;
                                }
                            }

                            if (isngay && (st == 2 || st == 4))
                            {
                                if (ExMessageBox.Show(320, SysObj, "Số hóa đơn [" + sctngay.Substring(1, sctngay.Length - 1) + "] có ngày ht khác ngày hệ thống. Có tiếp tục phát hành hóa đơn?",
                                "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                            }
                        }
                    }
                #endregion
                // In preview with both settings active, dates in DsTrans are set to today without
                // any prompt, and reUpdateNgayHT is left unchanged.
                if (FA11Einvoice.EInfo.IsPreview == 1)
                    if (M_TT_AD_HDDT.Equals("2"))
                    {
                        if (M_NGAY_KY_HD.Equals("1"))
                        {
                            foreach (DataRow row in DsTrans.Tables[0].Rows)
                            {
                                if (DsTrans.Tables[0].Columns.Contains("ngay_ct"))
                                    row["ngay_ct"] = dtngaht;
                            }
                            DsTrans.Tables[0].AcceptChanges();
                        }
                    }

                // Branches by action: 2 release, 3 adjust, 4 replace, 9 cancel. Any other value
                // does nothing further, and the marks set at the start remain.
                switch (st)
                {
                    case 2:
                        #region xử lý hđ đã chọn
                        // Neighbouring selected numbers must rise by one. Example: 101, 102, 104
                        // passes at 102 but fails at 104, which expects 103. The prompt appears
                        // unless chekact is set.
                        if (dtdt.Rows.Count > 0)
                        {
                            for (int i = 1; i < dtdt.Rows.Count; i++)
                            {
                                int SoCTtruoc1 = int.Parse(dtdt.Rows[i]["so_ct"].ToString());
                                if (SoCTtruoc1 != SoCTtruoc + 1)
                                {
                                    if (!chekact)
                                        if (ExMessageBox.Show(30, SysObj, "Các hóa đơn đã chọn không liên tục, có chắc chắn phát hành hóa đơn?",
                                        "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                        {
                                            Unlock_Released(getTagHDDT);
                                            return;

                                        }
                                }
                                // The loop keeps going after the user says Yes, so each further
                                // gap asks again.
                                SoCTtruoc = SoCTtruoc1;
                            }
                        }
                        #endregion
                        // This is set when the preview adjustment path below has processed an
                        // invoice. It suppresses the general confirmation and release that follow.
                        bool check_hddt_dieuchinhngay = false;
                        // In preview, adjustment types HD3, HD4, HD8 and HDR are sent on their own
                        // path and then skip the general confirmation below.
                        if (FA11Einvoice.EInfo.IsPreview == 1)
                        {
                            for (int i = 0; i < dtdt.Rows.Count; i++)
                            {
                                // tungay_dc holds the row's ma_ct. Only the four adjustment types
                                // enter the special preview handling.
                                string tungay_dc = dtdt.Rows[i]["ma_ct"].ToString().Trim();
                                if (tungay_dc.Equals("HD3") || tungay_dc.Equals("HD4") || tungay_dc.Equals("HD8") || tungay_dc.Equals("HDR"))
                                {
                                    DataTable dtctdc = DsTrans.Tables[1].Copy();
                                    // The invoice's detail rows are found by stt_rec. The first
                                    // one supplies stt_rec_hdb, which the checkIsAdjust lookup
                                    // needs.
                                    dtctdc.DefaultView.RowFilter = "stt_rec='" + dtdt.Rows[i]["stt_rec"] + "'";
                                    dtctdc = dtctdc.DefaultView.ToTable();
                                    if (dtctdc.Rows.Count > 0)
                                    {
                                        stt_rec_hdb = dtctdc.DefaultView[0]["stt_rec_hdb"].ToString();
                                        bool adddieuchinh = false;
                                        if (tungay_dc.Equals("HD4") || tungay_dc.Equals("HD3") || tungay_dc.Equals("HD8") || tungay_dc.Equals("HDR"))
                                            adddieuchinh = true;
                                        if (adddieuchinh == true)
                                        {
                                            //Lay thong tin hden can dieu chinh tu phan tra lai
                                            cmd = new SqlCommand("checkIsAdjust");
                                            // cmd is a shared field, not a local variable. It is
                                            // replaced here with a stored-procedure call.
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;

                                            // The adjusted invoice's type is derived from tungay_dc:
                                            // HD4 and HDR map to HD1, and HD3 and HD8 map to HDA.
                                            // Any other type adds no @ma_ct parameter.
                                            if (tungay_dc == "HD4" || tungay_dc == "HDR")
                                                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                            if (tungay_dc == "HD3" || tungay_dc == "HD8")
                                                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HDA";

                                            // Only tinh_trang_hddt "2" or "3" allows the
                                            // adjustment. Any other status reports the invoice
                                            // number and stops.
                                            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                                            if (dt.Rows.Count > 0)
                                            {
                                                if (dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                                {
                                                    // sttDieuChinh and ma_ctDieuChinh are shared fields,
                                                    // set before HDDT runs for this row.
                                                    sttDieuChinh = dt.DefaultView[0]["stt_rec"].ToString();
                                                    ma_ctDieuChinh = dt.DefaultView[0]["ma_ct"].ToString();

                                                    // Confirmation 3012 is asked for each adjustment
                                                    // row. Cancel unlocks and returns, but rows already
                                                    // handled earlier in this loop stay processed.
                                                    if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                                                                "LedgerPro", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                                    {
                                                        check_hddt_dieuchinhngay = true;
                                                        // M_SD_TOKEN "0" calls HDDT with no certificate and
                                                        // "1" fetches one. Any other value skips HDDT and
                                                        // the flag-0 update, but still sets
                                                        // check_hddt_dieuchinhngay.
                                                        switch (M_SD_TOKEN)
                                                        {
                                                            case "0":
                                                                if (isUpdate591)
                                                                {
                                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                                        update_recieve_mail(dtdt.Rows[i]["ma_ct"].ToString(), dtdt.Rows[i]["stt_rec"].ToString(), dtdt.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                                }
                                                                HDDT(dtdt.Rows[i]["stt_rec"].ToString(), st, null);

                                                                // Flag 0 is passed for this voucher right after
                                                                // HDDT, matching the flag 1 set at the start.
                                                                UpdateInvReleased(dtdt.Rows[i]["ma_ct"].ToString().Trim(), dtdt.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                                break;
                                                            case "1":
                                                                // Lấy chứng thư số để ký PM
                                                                X509Certificate2 cert = null;
                                                                // The certificate is requested only outside preview.
                                                                // A null result, for example when no certificate is
                                                                // chosen, unlocks and ends the run.
                                                                if (FA11Einvoice.EInfo.IsPreview != 1)
                                                                {
                                                                    cert = FA11Einvoice.EInvoice.GetCertificate();
                                                                    if (cert == null)
                                                                    {
                                                                        Unlock_Released(getTagHDDT);
                                                                        return;
                                                                    }
                                                                }

                                                                if (isUpdate591)
                                                                {
                                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                                        update_recieve_mail(dtdt.Rows[i]["ma_ct"].ToString(), dtdt.Rows[i]["stt_rec"].ToString(), dtdt.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                                }
                                                                    
                                                                HDDT(dtdt.Rows[i]["stt_rec"].ToString(), st, cert);

                                                                UpdateInvReleased(dtdt.Rows[i]["ma_ct"].ToString().Trim(), dtdt.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                        // When chekacc is set, the handled row is removed
                                                        // from dsSource and a done message is shown after
                                                        // each such row.
                                                        if (chekacc)
                                                        {
                                                            dropRow(dsSource, dtdt.Rows[i]["stt_rec"].ToString());
                                                            ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!",
                                                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    // The reported number is so_ct_hddt, or so_ct when
                                                    // so_ct_hddt is empty. For example, an empty
                                                    // so_ct_hddt with so_ct "12" reports "12".
                                                    string soHd = dt.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? dt.DefaultView[0]["so_ct"].ToString().Trim() : dt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                    Unlock_Released(getTagHDDT);
                                                    ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + soHd + "] không hợp lệ!",
                                                        "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An adjustment invoice with no detail rows cannot be
                                            // traced to its original, so it is reported as
                                            // invalid.
                                            string soHd = dtdt.Rows[i]["so_ct"].ToString().Trim();
                                            Unlock_Released(getTagHDDT);
                                            ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + soHd + "] không hợp lệ!",
                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // This is the general release path. It runs unless the preview adjustment
                        // path above already processed an invoice.
                        if (check_hddt_dieuchinhngay == false)
                        {
                            if (ExMessageBox.Show(3112, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                        "LedgerPro", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {
                                // Partner 4 outside preview sends the whole selection at once
                                // through HDDT2 and UpdateInvReleased2. Every other partner, and
                                // any preview, goes through HDDT one row at a time.
                                if (FA11Einvoice.EInfo.Partner == 4 && FA11Einvoice.EInfo.IsPreview != 1)
                                {
                                    switch (M_SD_TOKEN)
                                    {
                                        case "0":
                                            string ngayCt = string.Empty;
                                            // M_KT_NGAY_HDDT 1 checks every row before anything is
                                            // sent, so one failing date stops the whole batch.
                                            // ngay_ct is cut to its first ten characters, which
                                            // depends on the culture's date format.
                                            if (M_KT_NGAY_HDDT == 1)
                                                for (int i = 0; i < dtdt.Rows.Count; i++)
                                                {
                                                    string soSeri = dtdt.Rows[i]["so_seri"].ToString().Trim();
                                                    ngayCt = dtdt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                    if (!isDateHDDT(soSeri, ngayCt))
                                                    {
                                                        ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                        "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }

                                            if (isUpdate591)
                                            {
                                                if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                    update_recieve_mail2(dtdt);
                                            }

                                            FInvoice.WriteLog("\t finish : {0:hh\\:mm\\:ss}");
                                            FInvoice.WriteLog("\nĐiều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");

                                            // HDDT2 gets the whole selection and a null
                                            // certificate. UpdateInvReleased2 then passes flag 0
                                            // for every row in one call.
                                            HDDT2(dtdt, st, null);

                                            FInvoice.WriteLog("\nKết thúc điều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");

                                            UpdateInvReleased2(dtdt, 0);

                                            // When chekacc is set, every sent row is removed from
                                            // dsSource.
                                            if (chekacc)
                                                for (int i = 0; i < dtdt.Rows.Count; i++)
                                                    dropRow(dsSource, dtdt.Rows[i]["stt_rec"].ToString());

                                            break;
                                        case "1":
                                            // Lấy chứng thư số để ký PM
                                            X509Certificate2 cert = null;
                                            if (FA11Einvoice.EInfo.IsPreview != 1)
                                            {
                                                // A certificate is required here because this branch
                                                // runs only outside preview. A null result unlocks
                                                // and ends the run before any date check.
                                                cert = FA11Einvoice.EInvoice.GetCertificate();
                                                if (cert == null)
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    return;
                                                }
                                            }

                                            bool validCrt = true; string ngayCtCrt = string.Empty;
                                            if (M_KT_NGAY_HDDT == 1)
                                                for (int i = 0; i < dtdt.Rows.Count; i++)
                                                {
                                                    string soSeri = dtdt.Rows[i]["so_seri"].ToString().Trim();
                                                    ngayCtCrt = dtdt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                    if (!isDateHDDT(soSeri, ngayCtCrt))
                                                    {
                                                        ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                        "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }

                                            if (isUpdate591)
                                            {
                                                if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                    update_recieve_mail2(dtdt);
                                            }

                                            HDDT2(dtdt, st, cert);

                                            UpdateInvReleased2(dtdt, 0);

                                            if (chekacc)
                                                for (int i = 0; i < dtdt.Rows.Count; i++)
                                                    dropRow(dsSource, dtdt.Rows[i]["stt_rec"].ToString());

                                            if (!validCrt)
                                            {
                                                Unlock_Released(getTagHDDT);
                                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                return;
                                            }
                                            break;
                                        case "2":
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // Rows are handled one at a time. An invalid date breaks the
                                    // loop after earlier rows have already been sent, and the
                                    // message comes only after the loop.
                                    switch (M_SD_TOKEN)
                                    {
                                        case "0":
                                            bool valid = true;
                                            string ngayCt = string.Empty;
                                            for (int i = 0; i < dtdt.Rows.Count; i++)
                                            {
                                                // M_MA_CT is updated to the current row's type
                                                // before HDDT, so helpers that read it see the
                                                // invoice being sent.
                                                M_MA_CT = dtdt.Rows[i]["ma_ct"].ToString().Trim();
                                                if (M_KT_NGAY_HDDT == 1)
                                                {
                                                    string soSeri = dtdt.Rows[i]["so_seri"].ToString().Trim();
                                                    ngayCt = dtdt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                    if (!isDateHDDT(soSeri, ngayCt))
                                                    {
                                                        valid = false;
                                                        break;
                                                    }
                                                }

                                                FInvoice.WriteLog("\n--------------------------------------------");
                                                FInvoice.WriteLog("\n\nUpdate nut check mail vào ph stt_rec = " + dtdt.Rows[i]["stt_rec"].ToString() + ", so_ct = " + dtdt.Rows[i]["so_ct"].ToString() + " : {0:hh\\:mm\\:ss}");
                                                if (isUpdate591)
                                                {
                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                        update_recieve_mail(dtdt.Rows[i]["ma_ct"].ToString(), dtdt.Rows[i]["stt_rec"].ToString(), dtdt.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                }

                                                FInvoice.WriteLog("\t finish : {0:hh\\:mm\\:ss}");
                                                FInvoice.WriteLog("\nĐiều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");

                                                // Each row's send is bracketed by the mail update
                                                // and the flag-0 update for the same stt_rec.
                                                HDDT(dtdt.Rows[i]["stt_rec"].ToString(), st, null);

                                                FInvoice.WriteLog("\nKết thúc điều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");
                                                FInvoice.WriteLog("\nXóa R_invoices  stt_rec - " + dtdt.Rows[i]["stt_rec"].ToString() + " , so_ct = " + dtdt.Rows[i]["so_ct"].ToString() + ": {0:hh\\:mm\\:ss}");
                                                UpdateInvReleased(dtdt.Rows[i]["ma_ct"].ToString().Trim(), dtdt.Rows[i]["stt_rec"].ToString().Trim(), 0);

                                                FInvoice.WriteLog("\t finish : {0:hh\\:mm\\:ss}");

                                                // When chekacc is set, each sent row is removed from
                                                // dsSource as soon as it has been handled.
                                                if (chekacc)
                                                    dropRow(dsSource, dtdt.Rows[i]["stt_rec"].ToString());
                                            }

                                            // The date failure is reported only after the loop.
                                            // Invoices before the failing row have already been
                                            // sent.
                                            if (!valid)
                                            {
                                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                Unlock_Released(getTagHDDT);
                                                return;
                                            }
                                            break;
                                        case "1":
                                            // Lấy chứng thư số để ký PM
                                            X509Certificate2 cert = null;
                                            if (FA11Einvoice.EInfo.IsPreview != 1)
                                            {
                                                // Partner 6 skips the certificate lookup, so HDDT
                                                // receives a null certificate even on the token
                                                // path.
                                                if (FA11Einvoice.EInfo.Partner != 6)
                                                {
                                                    cert = FA11Einvoice.EInvoice.GetCertificate();
                                                    if (cert == null)
                                                    {
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }
                                            }
                                            bool validCrt = true; string ngayCtCrt = string.Empty;
                                            for (int i = 0; i < dtdt.Rows.Count; i++)
                                            {
                                                M_MA_CT = dtdt.Rows[i]["ma_ct"].ToString().Trim();
                                                if (M_KT_NGAY_HDDT == 1)
                                                {
                                                    string soSeri = dtdt.Rows[i]["so_seri"].ToString().Trim();
                                                    ngayCtCrt = dtdt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                    // As in the token-less loop, the first row with an
                                                    // invalid date stops further rows. The message
                                                    // follows after the loop.
                                                    if (!isDateHDDT(soSeri, ngayCtCrt))
                                                    {
                                                        validCrt = false;
                                                        break;
                                                    }
                                                }

                                                FInvoice.WriteLog("\n--------------------------------------------");

                                                FInvoice.WriteLog("\n\nUpdate nut check mail vào ph stt_rec = " + dtdt.Rows[i]["stt_rec"].ToString() + ", so_ct = " + dtdt.Rows[i]["so_ct"].ToString() + " : {0:hh\\:mm\\:ss}");
                                                if (isUpdate591)
                                                {
                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                        update_recieve_mail(dtdt.Rows[i]["ma_ct"].ToString(), dtdt.Rows[i]["stt_rec"].ToString(), dtdt.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                }

                                                FInvoice.WriteLog("\t finish : {0:hh\\:mm\\:ss}");
                                                FInvoice.WriteLog("\nĐiều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");

                                                HDDT(dtdt.Rows[i]["stt_rec"].ToString(), st, cert);

                                                FInvoice.WriteLog("\nKết thúc điều chỉnh dữ liệu và phát hành: {0:hh\\:mm\\:ss}");
                                                FInvoice.WriteLog("\nXóa R_invoices  stt_rec - " + dtdt.Rows[i]["stt_rec"].ToString() + " , so_ct = " + dtdt.Rows[i]["so_ct"].ToString() + ": {0:hh\\:mm\\:ss}");
                                                UpdateInvReleased(dtdt.Rows[i]["ma_ct"].ToString().Trim(), dtdt.Rows[i]["stt_rec"].ToString().Trim(), 0);

                                                FInvoice.WriteLog("\t finish : {0:hh\\:mm\\:ss}");

                                                if (chekacc)
                                                    dropRow(dsSource, dtdt.Rows[i]["stt_rec"].ToString());
                                            }

                                            if (!validCrt)
                                            {
                                                Unlock_Released(getTagHDDT);
                                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                return;
                                            }
                                            break;
                                        case "2":
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                // chekacc triggers a one-second pause and then a single done
                                // message for the whole batch.
                                if (chekacc)
                                {
                                    Thread.Sleep(1000);
                                    ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!",
                                        "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            else
                            {
                                // Declining the general confirmation clears the marks without
                                // sending anything.
                                Unlock_Released(getTagHDDT);
                                return;
                            }
                        }
                        break;
                    case 3:
                        // Adjustment needs exactly one selected invoice. An empty selection
                        // returns without a message-free unlock, and a selection of two or more
                        // unlocks and refuses.
                        if (sl == 0)
                        {
                            ExMessageBox.Show(3055, SysObj, "Chọn hóa đơn trước khi điều chỉnh!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        else if (sl > 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(3060, SysObj, "Điều chỉnh hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        string soSeriHd = string.Empty, ngayCtHd = string.Empty;

                        // The path is chosen by the ma_ct of the first tagged row, set earlier in
                        // M_MA_CT.
                        switch (M_MA_CT)
                        {
                            case "HD7":
                                #region dieu chinh tien
                                #region check hoá đơn thay thế, điều chỉnh
                                // For HD7, the invoice to adjust comes from the selected row's
                                // stt_rec_dc and ma_ct_dc columns, not from a detail-row lookup.
                                sttDieuChinh = dtdt.DefaultView[0]["stt_rec_dc"].ToString();
                                ma_ctDieuChinh = dtdt.DefaultView[0]["ma_ct_dc"].ToString();
                                tbdctt = new DataTable();
                                // GetHdInfor is run as exec text with two bound parameters.
                                SqlCommand cmdInfo = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                cmdInfo.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctDieuChinh;
                                cmdInfo.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;

                                DataSet dsInfo = SysObj.ExcuteReader(cmdInfo);

                                // The lookup must return a first row with tinh_trang_hddt "2" or
                                // "3". An empty first table makes DefaultView[0] throw into the
                                // catch.
                                if (dsInfo.Tables.Count > 0 && (dsInfo.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || dsInfo.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3")))
                                {
                                    // tbdctt is a shared field. It is set to the lookup result
                                    // only on this path.
                                    tbdctt = dsInfo.Tables[0];
                                    if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                                                    "LedgerPro", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                    {
                                        switch (M_SD_TOKEN)
                                        {
                                            case "0":
                                                soSeriHd = dtdt.DefaultView[0]["so_seri"].ToString().Trim();
                                                ngayCtHd = dtdt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                // The single invoice's serial and date must pass
                                                // isDateHDDT before HDDT is called. A failure
                                                // unlocks and shows message 3154.
                                                if (!isDateHDDT(soSeriHd, ngayCtHd))
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    return;
                                                }

                                                if (isUpdate591)
                                                {
                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                        update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                }

                                                HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, null);

                                                UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                break;
                                            case "1":
                                                // Lấy chứng thư số để ký PM
                                                X509Certificate2 cert = null;
                                                // Partner 6 and preview both leave the certificate
                                                // null. Otherwise a null certificate from the lookup
                                                // ends the run.
                                                if (FA11Einvoice.EInfo.Partner != 6)
                                                {
                                                    if (FA11Einvoice.EInfo.IsPreview != 1)
                                                    {
                                                        cert = FA11Einvoice.EInvoice.GetCertificate();
                                                        if (cert == null)
                                                        {
                                                            Unlock_Released(getTagHDDT);
                                                            return;
                                                        }
                                                    }
                                                }
                                                soSeriHd = dtdt.DefaultView[0]["so_seri"].ToString().Trim();
                                                ngayCtHd = dtdt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(soSeriHd, ngayCtHd))
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    return;
                                                }
                                                if (isUpdate591)
                                                {
                                                    if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                        update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                }
                                                    
                                                HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, cert);

                                                UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                break;
                                            default:
                                                break;
                                        }
                                        // When chekacc is set, the row is dropped from dsSource
                                        // and message 3090 is shown.
                                        if (chekacc)
                                        {
                                            dropRow(dsSource, dtdt.DefaultView[0]["stt_rec"].ToString());
                                            ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!",
                                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                    }
                                    else
                                    {
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    // This break leaves the inner switch, so the shared exit after
                                    // the HD3 group is not reached.
                                    break;
                                }
                                else
                                {
                                    // Here tbdctt is still the empty table created above, so the
                                    // number shown is the selected row's so_ct.
                                    string soHd = tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty
                                        ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dtdt.DefaultView[0]["so_ct"].ToString().Trim();
                                    Unlock_Released(getTagHDDT);
                                    ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + soHd + "] không hợp lệ!",
                                        "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                                #endregion
                                #endregion
                            // These four types adjust invoice information. They find the original
                            // invoice through the first detail row's stt_rec_hdb, ngay_hdb and
                            // so_hdb, which must all be non-empty.
                            case "HD3":
                            case "HD4":
                            case "HD8":
                            case "HDR":
                                #region dieu chinh thong tin
                                //Lưu lai điều chỉnh và cho phép phát hành
                                DataTable dtctdc = DsTrans.Tables[1].Copy();
                                // The filter matches rows in DsTrans table 1 by the selected row's
                                // stt_rec.
                                dtctdc.DefaultView.RowFilter = "stt_rec='" + dtdt.DefaultView[0]["stt_rec"] + "'";
                                dtctdc = dtctdc.DefaultView.ToTable();
                                if (dtctdc.Rows.Count > 0)
                                {
                                    stt_rec_hdb = dtctdc.DefaultView[0]["stt_rec_hdb"].ToString();
                                    if (stt_rec_hdb != string.Empty && dtctdc.DefaultView[0]["ngay_hdb"].ToString() != string.Empty && dtctdc.DefaultView[0]["so_hdb"].ToString() != string.Empty)
                                    {
                                        //Lay thong tin hden can dieu chinh qua stt_rec_hdb
                                        cmd = new SqlCommand("checkIsAdjust");
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;

                                        // As in the preview path, HD4 and HDR look up an HD1
                                        // original and HD3 and HD8 an HDA original.
                                        if (M_MA_CT == "HD4" || M_MA_CT == "HDR")
                                            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                        if (M_MA_CT == "HD3" || M_MA_CT == "HD8")
                                            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HDA";

                                        DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                                        if (dt.Rows.Count > 0)
                                        {
                                            // Only status "2" or "3" lets the process continue.
                                            // Otherwise the reported number falls back from
                                            // so_ct_hddt to so_ct.
                                            if (dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                            {
                                                sttDieuChinh = dt.DefaultView[0]["stt_rec"].ToString();
                                                ma_ctDieuChinh = dt.DefaultView[0]["ma_ct"].ToString();
                                                // Confirmation 3012 is asked once. Cancel unlocks
                                                // and returns without sending.
                                                if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                                                    "LedgerPro", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                                {
                                                    switch (M_SD_TOKEN)
                                                    {
                                                        case "0":
                                                            soSeriHd = dtdt.DefaultView[0]["so_seri"].ToString().Trim();
                                                            ngayCtHd = dtdt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            // The date check runs after the confirmation, so the
                                                            // user may agree and still be stopped by message
                                                            // 3154.
                                                            if (!isDateHDDT(soSeriHd, ngayCtHd))
                                                            {
                                                                Unlock_Released(getTagHDDT);
                                                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                return;
                                                            }
                                                            if (isUpdate591)
                                                            {
                                                                if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                                    update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            }
                                                                
                                                            HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                            UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                            break;
                                                        case "1":
                                                            // Lấy chứng thư số để ký PM
                                                            X509Certificate2 cert = null;
                                                            // Partner 6 and preview both skip the certificate.
                                                            // Otherwise a missing certificate ends the run after
                                                            // unlocking.
                                                            if (FA11Einvoice.EInfo.Partner != 6)
                                                            {
                                                                if (FA11Einvoice.EInfo.IsPreview != 1)
                                                                {
                                                                    cert = FA11Einvoice.EInvoice.GetCertificate();
                                                                    if (cert == null)
                                                                    {
                                                                        Unlock_Released(getTagHDDT);
                                                                        return;
                                                                    }
                                                                }
                                                            }
                                                            soSeriHd = dtdt.DefaultView[0]["so_seri"].ToString().Trim();
                                                            ngayCtHd = dtdt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            if (!isDateHDDT(soSeriHd, ngayCtHd))
                                                            {
                                                                Unlock_Released(getTagHDDT);
                                                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                return;
                                                            }
                                                            if (isUpdate591)
                                                            {
                                                                if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                                    update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            }
                                                                
                                                            HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, cert);
                                                            UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                    // When chekacc is set, the row is dropped from
                                                    // dsSource and message 3090 is shown.
                                                    if (chekacc)
                                                    {
                                                        dropRow(dsSource, dtdt.DefaultView[0]["stt_rec"].ToString());
                                                        ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!",
                                                                "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }
                                                }
                                                else
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    return;
                                                }
                                                // This break leaves the inner switch, so the
                                                // invalid-process message after it is not shown on
                                                // success.
                                                break;
                                            }
                                            else
                                            {
                                                string soHd = dt.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? dt.DefaultView[0]["so_ct"].ToString().Trim() : dt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                Unlock_Released(getTagHDDT);
                                                ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + soHd + "] không hợp lệ!",
                                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string soHd = dtdt.DefaultView[0]["so_ct"].ToString().Trim();
                                        Unlock_Released(getTagHDDT);
                                        ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + soHd + "] không hợp lệ!",
                                            "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                }
                                // Reached only when the detail rows or the checkIsAdjust lookup
                                // came back empty.
                                Unlock_Released(getTagHDDT);
                                ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + dtdt.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!",
                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                                #endregion
                            // Any other voucher type leaves case 3 without calling HDDT.
                            default:
                                break;
                        }
                        break;
                    case 4:
                        // An HDS replacement must name the invoice it replaces in so_ct_dc.
                        // Otherwise the run unlocks, resets chekacc and reports message 3299.
                        if (M_MA_CT == "HDS")
                        {
                            if (string.IsNullOrEmpty(dtdt.DefaultView[0]["so_ct_dc"].ToString().Trim()))
                            {
                                Unlock_Released(getTagHDDT);
                                chekacc = false;
                                ExMessageBox.Show(3299, SysObj, "Qui trình thay thế của hóa đơn số [" + dtdt.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!",
                                    "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;

                            }
                        }

                        if (FA11Einvoice.EInfo.IsPreview == 0)
                        {
                            // isdelete_voucher tells whether the replaced invoice was cancelled
                            // with or without replacement. Declining clears the marks of all
                            // selected rows.
                            if (dtdt.Columns.Contains("isdelete_voucher"))
                                if ((bool)dtdt.DefaultView[0]["isdelete_voucher"])
                                {
                                    if (ExMessageBox.Show(3654, SysObj, "Hóa đơn này hủy, có thay thế. Có chắc chắn thay thế hóa đơn?",
                                                     "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    {
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                }
                                else
                                {
                                    if (ExMessageBox.Show(3655, SysObj, "Hóa đơn này hủy, không thay thế. Có chắc chắn thay thế hóa đơn?",
                                                    "LedgerPro", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    {
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                }
                        }

                        if (sl == 0)
                        {
                            ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        else if (sl > 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4113, SysObj, "Thay thế đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        soSeriHd = dtdt.DefaultView[0]["so_seri"].ToString().Trim();
                        // The first ten characters of ngay_ct's string form are passed with the
                        // serial to isDateHDDT. A failure unlocks and shows message 3154.
                        ngayCtHd = dtdt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                        if (!isDateHDDT(soSeriHd, ngayCtHd))
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!",
                            "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        else
                        {
                            // Confirmation 3012 is asked once before sending. Cancel unlocks and
                            // returns.
                            if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?",
                                                "LedgerPro", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {
                                switch (M_SD_TOKEN)
                                {
                                    case "0":
                                        if (isUpdate591)
                                        {
                                            if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                        }
                                        HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                        UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                        break;
                                    case "1":
                                        // Lấy chứng thư số để ký PM
                                        X509Certificate2 cert = null;
                                        // Partner 6 and preview skip the certificate. Otherwise a
                                        // missing certificate unlocks and ends the run.
                                        if (FA11Einvoice.EInfo.Partner != 6)
                                        {
                                            if (FA11Einvoice.EInfo.IsPreview != 1)
                                            {
                                                cert = FA11Einvoice.EInvoice.GetCertificate();
                                                if (cert == null)
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    return;
                                                }
                                            }
                                        }
                                        if (isUpdate591)
                                        {
                                            if (dtdt.Columns.Contains("isrecieve_mail_hddt"))
                                                update_recieve_mail(dtdt.DefaultView[0]["ma_ct"].ToString(), dtdt.DefaultView[0]["stt_rec"].ToString(), dtdt.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                        }
                                        HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, cert);
                                        UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                        break;
                                    default:
                                        break;
                                }
                                // When chekacc is set, the replaced row is dropped from dsSource
                                // and message 3070 is shown.
                                if (chekacc)
                                {
                                    dropRow(dsSource, dtdt.DefaultView[0]["stt_rec"].ToString());
                                    ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!",
                                                   "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            else
                            {
                                Unlock_Released(getTagHDDT);
                                return;
                            }
                        }
                        break;
                    case 9:
                        // Cancellation handles one invoice at a time. It asks no confirmation, and
                        // HDDT always receives a null certificate here, whatever M_SD_TOKEN holds.
                        if (sl == 0)
                        {
                            ExMessageBox.Show(4111, SysObj, "Chọn hóa đơn trước khi hủy!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        else if (sl > 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(4191, SysObj, "Hủy hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!",
                             "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // The check is repeated on the single selected row. A return value of 1
                        // unlocks and refuses the cancellation with message 3153.
                        if (CheckPhanBo(dtdt.DefaultView[0]["stt_rec"].ToString().Trim()) == 1)
                        {
                            Unlock_Released(getTagHDDT);
                            ExMessageBox.Show(3153, SysObj, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        else
                        {
                            HDDT(dtdt.DefaultView[0]["stt_rec"].ToString(), st, null);
                            UpdateInvReleased(dtdt.DefaultView[0]["ma_ct"].ToString().Trim(), dtdt.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                            // When chekacc is set, the cancelled row is dropped from dsSource and
                            // message 3070 is shown.
                            if (chekacc)
                            {
                                dropRow(dsSource, dtdt.DefaultView[0]["stt_rec"].ToString());
                                ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!",
                                               "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Marks are cleared before the exception is logged. The exception is then
                // swallowed, so callers get no error signal.
                Unlock_Released(getTagHDDT);
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
