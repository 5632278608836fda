/*
 * Runs one electronic-invoice action over the rows ticked in dsSource. The action is chosen by st:
 * 2, 3, 4 or 9, whose prompts speak of issuing, adjusting, replacing and cancelling. It copies the
 * tagged master rows and runs a chain of checks, any of which can stop the action. It then builds
 * the shared DsTrans, either from dsSource or by re-querying changed vouchers, and sends invoices
 * one at a time through SendElectronicInvoice or together through HDDT2. Many early returns pass
 * the tagged rows to Unlock_Released, and the finally block passes unreleased rows of
 * Invoices_Released to UpdateInvReleased with 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using SmErrorLib;
using FA11Einvoice;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        /// <summary>
        /// Static entry point for one action. st picks the branch in the final switch and also
        /// changes several checks: 9 skips the already-issued, continuity and date checks, and 2
        /// adds checkDC_TT. dsSource is expected to hold master rows with a non-null bool "tag"
        /// column in Tables[0] and detail rows keyed by stt_rec in Tables[1]. When reloading is on,
        /// it also needs script rows in Tables[2]. IsPreview is copied into EInfo.IsPreview and
        /// decides which certificates are requested and whether dates are reset without asking.
        /// Nothing is returned; results go to shared fields, the grid and the database.
        /// </summary>
        public static void ProcessEI(int st, System.Data.DataSet dsSource, string _type_hd, bool IsPreview)
        {
            // The outer try has no catch. An exception thrown before the inner try, such as
            // int.Parse on a non-numeric option, leaves the method once the finally block has run;
            // only the inner try logs errors.
            try
            {
                // Each option is read as text, trimmed and parsed, so a missing or non-numeric
                // value throws here before any voucher is touched. A value of 1 switches the
                // matching check on; any other number leaves it off.
                var kt_daph = int.Parse(SysObj.GetOption("M_KT_DAPH").ToString().Trim());
                var kt_post_socai = int.Parse(SysObj.GetOption("M_KT_POST_SOCAI").ToString().Trim());
                var kt_sdhddt = int.Parse(SysObj.GetOption("M_KT_SDHDDT").ToString().Trim());
                var kt_edit_del = int.Parse(SysObj.GetOption("M_KT_EDIT_DEL").ToString().Trim());
                var kt_dc_tt = int.Parse(SysObj.GetOption("M_KT_DC_TT").ToString().Trim());
                var reload_voucher = int.Parse(SysObj.GetOption("M_RELOAD_VOUCHER").ToString().Trim());
                // M_LIMIT_HDDT comes from the system variables and M_LIMIT_HDDT_CT from the
                // options. Both are shared fields, so the values read on this call are the ones
                // the rest of the class sees afterwards.
                M_LIMIT_HDDT = int.Parse(SysObj.GetSysVar("M_LIMIT_HDDT").ToString().Trim());
                M_LIMIT_HDDT_CT = int.Parse(SysObj.GetOption("M_LIMIT_HDDT_CT").ToString().Trim());
                // _getst keeps st in a shared field; the buyer-mail check further down reads
                // _getst rather than the parameter.
                _getst = st;
                Run();
                getTagHDDT = new System.Data.DataTable();
                daDmPostHDDT = GetDmPostHDDT();
                // getTagHDDT starts as an empty clone of the master schema and then receives only
                // the rows whose tag is true. Field<bool> throws on a null tag, so every master
                // row needs a value. This table, not DsTrans, is what Unlock_Released receives on
                // each bail-out, so it is filled before the first check that can return.
                getTagHDDT = dsSource.Tables[0].Clone();
                (from x in dsSource.Tables[0].AsEnumerable() where x.Field<bool>("tag") == true select x).CopyToDataTable(getTagHDDT, LoadOption.PreserveChanges);
                // The count is compared with the system limit before any row has gone to
                // UpdateInvReleased, and this return does not call Unlock_Released. Example: with
                // M_LIMIT_HDDT at 50, ticking 51 rows stops here with message 1269.
                if (getTagHDDT.Rows.Count > M_LIMIT_HDDT)
                {
                    Msg.Show(1269, "Số lượng hóa đơn vượt quá số lượng phát hành cho phép!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Only for partner 4, each tagged voucher's detail lines are counted against
                // M_LIMIT_HDDT_CT. Every voucher is checked before the message is shown, so the
                // user sees all offending numbers at once.
                if (FA11Einvoice.EInfo.Partner == 4)
                {
                var ctl = string.Empty;
                System.Data.DataTable tbCT = new System.Data.DataTable();
                tbCT = dsSource.Tables[1].Clone();
                    // For each tagged voucher, tbCT becomes a fresh copy of all detail rows, and
                    // its view is filtered on the trimmed stt_rec. The filter therefore never
                    // touches dsSource. When the view count exceeds the limit, the voucher's so_ct
                    // is appended with a leading semicolon.
                    foreach (DataRow dr in getTagHDDT.Rows)
                    {
                    tbCT = dsSource.Tables[1].Copy();
                    tbCT.DefaultView.RowFilter = string.Format("stt_rec = '{0}'", dr["stt_rec"].ToString().Trim());
                    if (tbCT.DefaultView.Count > M_LIMIT_HDDT_CT) ctl += string.Format(";{0}",dr["so_ct"].ToString().Trim());
                    }
                if (!string.IsNullOrEmpty(ctl))
                {
                    // Drops the leading separator. For example, two offending vouchers A and B
                    // build ";A;B", which is shown as "A;B".
                    ctl = ctl.Substring(1, ctl.Length - 1);
                    Msg.Show(1569, string.Format("Số dòng chi tiết của các hóa đơn [{0}] vượt quá số lượng cho phép!", ctl), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                }
                // Everything up to the data-set build runs only when at least one row is tagged.
                // With none, DsTrans is simply dsSource, and the selection counts further down
                // show the "choose an invoice" messages.
                if (getTagHDDT.Rows.Count > 0)
                {
                    // Kiểm tra chứng từ đã bị người khác sử dụng
                    var kt_edit = false;
                    // With M_KT_EDIT_DEL on, every tagged row goes to the four-argument
                    // checkVoucher_Released, which also receives st. The loop does not stop at the
                    // first hit; any true result aborts through Unlock_Released and
                    // Mes_checkVoucher_Released(st).
                    if (kt_edit_del == 1)
                        foreach (DataRow r1 in getTagHDDT.Rows)
                            if (checkVoucher_Released(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim(), st)) kt_edit = true;
                    if (kt_edit)
                    {
                        Unlock_Released(getTagHDDT);
                        Mes_checkVoucher_Released(st);
                        return;
                    }
                    #region Kiểm tra điều kiện ràng buộc
                    // UpdateInvReleased receives 1 for each tagged row only after the check above
                    // has passed. The later calls with 0 in the sending branches and in the
                    // finally block take the same ma_ct and stt_rec pairs.
                    if (kt_edit_del == 1)
                        foreach (DataRow r1 in getTagHDDT.Rows)
                            UpdateInvReleased(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), 1);

                    // MesCV_Released is a shared field, emptied before the checks below run on
                    // this call.
                    MesCV_Released = string.Empty;
                    var kt_voucher = false;
                    var kt_post = false;
                    var kt_sd_hddt = false;
                    var kt_ed = false;
                    var kt_dc_tt1 = false;
					// The whole check block is skipped unless at least one of the five options is
					// 1. Inside it, each tagged row is tested, and the flags are sticky: once any
					// row sets one, it stays true for the rest of the loop.
					if (kt_daph == 1 || kt_post_socai == 1 || kt_sdhddt == 1 || kt_edit_del == 1 || kt_dc_tt == 1)
                    {
                        foreach (DataRow r1 in getTagHDDT.Rows)
                        {
                            // The three-argument checkVoucher_Released test runs only when
                            // InvData.InvoiceKey is empty, M_KT_DAPH is 1 and st is not 9. Once
                            // any row sets kt_voucher, the !kt_voucher guard below skips every
                            // further check for the remaining rows.
                            if (InvData.InvoiceKey == string.Empty)
                                if (kt_daph == 1 && st != 9 && checkVoucher_Released(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim())) kt_voucher = true;
                            if (!kt_voucher)
                            {
                                // The else-if chain gives each row at most one new flag, tried in
                                // the order sd_hddt, post, edit, dc_tt. Guards such as !kt_post
                                // read flags left by earlier rows. Example: row 1 sets kt_post;
                                // row 2 then fails checkPostCT00, but its checkVoucherEdit is
                                // never called because kt_post is already true. checkDC_TT is
                                // reached only when st is 2.
                                if (kt_sdhddt == 1 && checkCT_SDHDDT(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim(), st)) kt_sd_hddt = true;
                                else if (kt_post_socai == 1 && !kt_sd_hddt && checkPostCT00(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim(), st)) kt_post = true;
                                else if (kt_edit_del == 1 && !kt_post && checkVoucherEdit(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim(), st)) kt_ed = true;
                                else if (st == 2)
                                {
                                    if (kt_dc_tt == 1 && !kt_ed && checkDC_TT(r1["ma_ct"].ToString().Trim(), r1["stt_rec"].ToString().Trim(), r1["so_ct"].ToString().Trim())) kt_dc_tt1 = true;
                                }
                            }
                        }

                        // The flags are handled in a fixed priority: kt_voucher, then sd_hddt,
                        // post, edit and dc_tt. Only the first true flag shows its message, and
                        // each of these paths calls Unlock_Released before returning.
                        if (kt_voucher)
                        {
                            Unlock_Released(getTagHDDT);
                            MesCheckVoucher_Released();
                            return;
                        }
                        if (kt_sd_hddt)
                        {
                            Unlock_Released(getTagHDDT);
                            Mes_checkCT_SDHDDT(st);
                            return;
                        }
                        if (kt_post)
                        {
                            Unlock_Released(getTagHDDT);
                            Mes_checkPostCT00(st);
                            return;
                        }
                        if (kt_ed)
                        {
                            Unlock_Released(getTagHDDT);
                            showListVoucherEdit(st);
                            return;
                        }

                        if (kt_dc_tt1)
                        {
                            Unlock_Released(getTagHDDT);
                            Mes_checkDC_TT();
                            return;
                        }
					}
					#endregion
					
                    // dts is filled only on the reload path. The other paths point DsTrans at
                    // dsSource itself, so later writes to DsTrans.Tables[0] (e-mail, dates) change
                    // the caller's table as well.
                    System.Data.DataSet dts = new System.Data.DataSet();
                    // With M_RELOAD_VOUCHER at 0, or with InvData.InvoiceKey set, the grid data is
                    // used as it stands. Only the value 1 combined with an empty key rebuilds the
                    // data from the database.
                    if (reload_voucher == 0)
                    {
                        DsTrans = dsSource;
                    }
                    else if (reload_voucher == 1 && InvData.InvoiceKey != string.Empty)
                    {
                        DsTrans = dsSource;
                    }
                    else if (reload_voucher == 1 && InvData.InvoiceKey == string.Empty)
                    {
                        // Tables[2] supplies one script row per voucher code, with the columns
                        // ma_ct, text, PhFilter, isRep, CtFilter and GtFilter. The master and
                        // detail results for all codes are gathered in dtResultMaster and
                        // dtResultCT, which stay null until the first table is added.
                        System.Data.DataTable dtScript = new System.Data.DataTable();
                        dtScript = dsSource.Tables[2].Copy();
                        System.Data.DataTable dtResultCT = null;
                        System.Data.DataTable dtResultMaster = null;

                        foreach (DataRow rScript in dtScript.Rows)
                        {
                            // For this script's code, the tagged grid rows are selected. Each row
                            // is passed to checkVoucher_Changes together with its date and time
                            // columns. Rows reported as changed are queued to be read again from
                            // the database; the others are taken from dsSource as they are.
                            System.Data.DataTable dt1 = dsSource.Tables[0].Copy();
                            string filter = "tag = 1 AND ma_ct = '" + rScript["ma_ct"].ToString().Trim() + "'";
                            dt1.DefaultView.RowFilter = "tag = 1 AND ma_ct = '" + rScript["ma_ct"].ToString().Trim() + "'";
                            // ToTable turns the filtered view into a separate table, so the
                            // indexes in the loop walk only the tagged rows of this code.
                            dt1 = dt1.DefaultView.ToTable();
                            int nrows = dt1.Rows.Count;
                            string sttRecAr = string.Empty;
                            for (int i = 0; i < nrows; i++)
                            {
                                // Queued rows append their quoted stt_rec, with a comma after
                                // every row except the last index. Example: rows X, Y and Z with
                                // only X and Z changed give "'X','Z'". If only X and Y changed,
                                // the text ends "'X','Y',", and the trim further down removes that
                                // last comma.
                                if (checkVoucher_Changes(dt1.Rows[i]["ma_ct"].ToString(), dt1.Rows[i]["stt_rec"].ToString(), dt1.Rows[i]["date"].ToString(), dt1.Rows[i]["time"].ToString()))
                                {
                                    sttRecAr += "'" + dt1.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                    if (i < nrows - 1) sttRecAr += ",";
                                }
                                else
                                {
                                    // For an unchanged voucher, its master row and all of its
                                    // detail rows are copied out of dsSource by stt_rec. The
                                    // rebuilt set can therefore mix grid rows with freshly queried
                                    // rows.
                                    System.Data.DataTable dtMasterData = new System.Data.DataTable();
                                    dtMasterData = dsSource.Tables[0].Copy();
                                    dtMasterData.DefaultView.RowFilter = "stt_rec = '" + dt1.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                    dtMasterData = dtMasterData.DefaultView.ToTable();
                                    System.Data.DataTable dtDetailData = new System.Data.DataTable();
                                    dtDetailData = dsSource.Tables[1].Copy();
                                    dtDetailData.DefaultView.RowFilter = "stt_rec = '" + dt1.Rows[i]["stt_rec"].ToString().Trim() + "'";
                                    dtDetailData = dtDetailData.DefaultView.ToTable();
                                    // The first table found becomes the result through Copy; every
                                    // later one is combined with it through MergeDataTable. The
                                    // same pattern applies to the query results below.
                                    if (dtResultMaster == null) dtResultMaster = dtMasterData.Copy();
                                    else
                                        dtResultMaster = MergeDataTable(dtResultMaster, dtMasterData);
                                    if (dtResultCT == null) dtResultCT = dtDetailData.Copy();
                                    else
                                        dtResultCT = MergeDataTable(dtResultCT, dtDetailData);
                                }
                            }

                            // If no row of this code changed, continue skips the query, so a
                            // script runs only for codes with at least one changed voucher.
                            // Otherwise PhFilter is narrowed to those ids, for example "<PhFilter>
                            // AND stt_rec IN ('X','Z')".
                            string sPhFilter = rScript["PhFilter"].ToString().Trim();
                            if (sttRecAr.Length > 0 && sttRecAr.LastIndexOf(",") == sttRecAr.Length - 1) sttRecAr = sttRecAr.Substring(0, sttRecAr.Length - 1);
                            if (sttRecAr != string.Empty && sttRecAr != "") sPhFilter = sPhFilter + " AND stt_rec IN (" + sttRecAr + ")"; else continue;

                            // The script text from Tables[2] runs as the command text with five
                            // parameters. The filters are passed as parameter values, and isRep is
                            // parsed from text, so a non-numeric isRep throws. The first result
                            // table is taken as master rows and the second as detail rows.
                            SqlCommand cmClone = new SqlCommand(rScript["text"].ToString().Trim());
                            cmClone.Parameters.Add("@ma_ct", SqlDbType.Char).Value = rScript["ma_ct"].ToString().Trim();
                            cmClone.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = sPhFilter;
                            cmClone.Parameters.Add("@isRep", SqlDbType.Int).Value = int.Parse(rScript["isRep"].ToString().Trim());
                            cmClone.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = rScript["CtFilter"].ToString().Trim();
                            cmClone.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = rScript["GtFilter"].ToString().Trim();

                            System.Data.DataTable DtMasterTemp = JalroTra.Sql.ExcuteReader(cmClone).Tables[0];
                            System.Data.DataTable DtDetailTemp = JalroTra.Sql.ExcuteReader(cmClone).Tables[1];

                            if (dtResultMaster == null) dtResultMaster = DtMasterTemp.Copy();
                            else
                                dtResultMaster = MergeDataTable(dtResultMaster, DtMasterTemp);
                            if (dtResultCT == null) dtResultCT = DtDetailTemp.Copy();
                            else
                                dtResultCT = MergeDataTable(dtResultCT, DtDetailTemp);
                        }
                        //update tag
                        foreach (DataRow r1 in dtResultMaster.Rows)
                        {
                            // Every rebuilt master row is tagged again so that the later tag
                            // filters pick it up. When the columns exist, isrecieve_mail_hddt and
                            // isdelete_voucher are copied back from the grid row with the same
                            // stt_rec. The lookup reads Rows[0], so each rebuilt stt_rec must also
                            // be present in dsSource.Tables[0].
                            r1["tag"] = 1;
                            string sttRecd = r1["stt_rec"].ToString().Trim();
                            
                            System.Data.DataTable dtMasterHdd = new System.Data.DataTable();
                            dtMasterHdd = dsSource.Tables[0].Copy();
                            dtMasterHdd.DefaultView.RowFilter = "stt_rec = '" + r1["stt_rec"].ToString().Trim() + "'";
                            dtMasterHdd = dtMasterHdd.DefaultView.ToTable();
                            if (dtResultMaster.Columns.Contains("isrecieve_mail_hddt")) r1["isrecieve_mail_hddt"] = dtMasterHdd.Rows[0]["isrecieve_mail_hddt"];
                            if (dtResultMaster.Columns.Contains("isdelete_voucher")) r1["isdelete_voucher"] = dtMasterHdd.Rows[0]["isdelete_voucher"];
                        }

                        // Both rebuilt tables are sorted by ngay_ct, then so_ct, and renamed
                        // tbMain and tbDetail. dtTag later receives the vouchers in this order,
                        // and the continuity check in case 2 compares neighbouring so_ct values in
                        // it.
                        dtResultMaster.DefaultView.Sort = "ngay_ct, so_ct";
                        dtResultMaster = dtResultMaster.DefaultView.ToTable();
                        dtResultMaster.TableName = "tbMain";

                        dtResultCT.DefaultView.Sort = "ngay_ct, so_ct";
                        dtResultCT = dtResultCT.DefaultView.ToTable();
                        dtResultCT.TableName = "tbDetail";
                        dts.Tables.Add(dtResultMaster);
                        dts.Tables.Add(dtResultCT);
                        // DsTrans receives a copy of dts. When dsSource has a TableNTInfo table, a
                        // copy of it is added as a third table.
                        DsTrans = dts.Copy();
                        if (dsSource.Tables.Contains("TableNTInfo"))
                        {
                            DataTable dtNT = new DataTable();
                            dtNT = dsSource.Tables["TableNTInfo"].Copy();
                            DsTrans.Tables.Add(dtNT);
                        }
                    }
                }
                else DsTrans = dsSource;
                // dsSource0 keeps a reference to the caller's data set. Type_HD falls back to
                // "INVOICES" when empty. The value "ISSUE" changes the e-mail handling, skips the
                // customer-field checks and selects dmpxtt instead of dmhdtt in the adjustment and
                // replacement checks.
                dsSource0 = dsSource;
                Type_HD = _type_hd;
                if (string.IsNullOrEmpty(Type_HD))
                    Type_HD = "INVOICES";

                //neu la phieu xuat thi cai email cua nguoi tao phieu
                if (Type_HD.Equals("ISSUE"))
                {
                    // For "ISSUE", every row's e_mail in DsTrans.Tables[0] is overwritten with the
                    // e_mail of the first row of SysObj.UserInfo. This happens only when both
                    // columns exist and the value is not empty. AcceptChanges runs even when
                    // nothing was written.
                    string user_email = string.Empty;
                    if (SysObj.UserInfo.Columns.Contains("e_mail")) user_email = SysObj.UserInfo.Rows[0]["e_mail"].ToString().Trim();
                    if (!string.IsNullOrEmpty(user_email))
                        if (DsTrans.Tables[0].Columns.Contains("e_mail"))
                            for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                            {
                                DsTrans.Tables[0].Rows[i]["e_mail"] = user_email;
                            }
                    DsTrans.Tables[0].AcceptChanges();
                }

                // When an e_mail_hddt column exists, each row's e_mail becomes JoinMail of its
                // current e_mail and e_mail_hddt, so the e_mail column must exist too. For ISSUE
                // this runs after the overwrite above, so the first operand is the user's address.
                if (DsTrans.Tables[0].Columns.Contains("e_mail_hddt"))
                {
                    for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                    {
                        string i_email = DsTrans.Tables[0].Rows[i]["e_mail"].ToString().Trim();
                        string mail = DsTrans.Tables[0].Rows[i]["e_mail_hddt"].ToString().Trim();
                        i_email = JoinMail(i_email, mail);
                        DsTrans.Tables[0].Rows[i]["e_mail"] = i_email;
                    }
                    DsTrans.Tables[0].AcceptChanges();
                }
                // For types other than ISSUE, every row of DsTrans.Tables[0] is checked by
                // loai_kh, tagged or not when DsTrans is the grid data. Type "1" with
                // isrecieve_mail_hddt true, or with no such column, needs only ten_kh. Type "1"
                // with false also needs dia_chi and ma_so_thue. Type "0" needs ten_kh, and any
                // other value, including null read as "", passes. The first missing field stops
                // the run after Unlock_Released.
                if (!Type_HD.Equals("ISSUE"))
                {
                    for (int i = 0; i < DsTrans.Tables[0].Rows.Count; i++)
                    {
                        string loai_kh = DsTrans.Tables[0].Rows[i]["loai_kh"].ToString();
                        bool t_yn = true;
                        // The cast to bool throws for a null isrecieve_mail_hddt. The inner catch
                        // does not cover this point, so such an exception leaves only through the
                        // finally block.
                        if (DsTrans.Tables[0].Columns.Contains("isrecieve_mail_hddt")) t_yn = (bool)DsTrans.Tables[0].Rows[i]["isrecieve_mail_hddt"];
                        switch (loai_kh)
                        {
                            case "1":
                                if (t_yn)
                                {
                                    if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                                    {
                                        Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    break;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                                    {
                                        Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["dia_chi"].ToString()))
                                    {
                                        Msg.Show(1467, "Địa chỉ khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ma_so_thue"].ToString()))
                                    {
                                        Msg.Show(1468, "Mã số thuế khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    break;
                                }
                            case "0":
                                if (string.IsNullOrEmpty(DsTrans.Tables[0].Rows[i]["ten_kh"].ToString()))
                                {
                                    Msg.Show(1466, "Tên khách hàng không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // VoucherCode is taken from the first tagged row of DsTrans.Tables[0], and the
                // adjustment and replacement cases switch on this single code. The cast needs a
                // non-null ma_ct. With no tagged row, VoucherCode keeps its previous shared value.
                DataRow pattern_pref = (DataRow)(from DataRow r in DsTrans.Tables[0].Rows where (bool)r["tag"] select r).FirstOrDefault();
                if (pattern_pref != null) VoucherCode = (string)pattern_pref["ma_ct"];
                // The preview flag lives in EInfo and is shared with the sending code. A preview
                // for any partner other than 1, 4 or 7 ends here, with nothing checked further and
                // nothing sent.
                if (IsPreview) FA11Einvoice.EInfo.IsPreview = 1; else FA11Einvoice.EInfo.IsPreview = 0;
                //Kiểm tra điều kiện ngày máy trạm và ngày hóa đơn đã phát hành
                if ( FA11Einvoice.EInfo.IsPreview == 1 && FA11Einvoice.EInfo.Partner != 4 && FA11Einvoice.EInfo.Partner != 7 && FA11Einvoice.EInfo.Partner != 1) return;
                // From here on, an exception is caught, the tagged grid rows are passed to
                // Unlock_Released, and the exception is logged through ErrorLog.CatchMessage
                // without being rethrown.
                try
                {
                    // dtTag is a separate copy of the rows tagged in DsTrans.Tables[0] at this
                    // moment. The date rewrites further down change DsTrans.Tables[0] but not
                    // dtTag, so isDateHDDT is fed the ngay_ct values copied here.
                    System.Data.DataTable dtTag = DsTrans.Tables[0].Clone();
                    (from x in DsTrans.Tables[0].AsEnumerable() where x.Field<bool>("tag") == true select x).CopyToDataTable(dtTag, LoadOption.PreserveChanges);
                    // Select() with no arguments returns every row of dtTag, so nr equals the
                    // tagged count and serves as the selection size in every branch.
                    DataRow[] dataR = dtTag.Select();
                    int nr = dataR.Count();
                    // With nothing tagged, a preview stops here, and so do st 2 and st 4; st 3 and
                    // st 9 check nr in their own cases. These returns do not call Unlock_Released.
                    if (FA11Einvoice.EInfo.IsPreview == 1)
                    {
                        if (nr == 0)
                        {
                            Msg.Show(30501, "Chọn hóa đơn trước khi xem mẫu in!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                    else
                    {
                        if (st == 2 && nr == 0)
                        {
                            Msg.Show(3050, "Chọn hóa đơn trước khi phát hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (st == 4 && nr == 0)
                        {
                            Msg.Show(4112, "Chọn hóa đơn trước khi thay thế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                    // For st 9, each tagged voucher goes to CheckPhanBo. A result of 1 for any of
                    // them stops the run before the mail and date checks.
                    foreach (DataRow r in dataR)
                    {
                        if (st == 9)
                        {
                            if (CheckPhanBo(r["stt_rec"].ToString()) == 1)
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(1129, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                    }
                    //kiem tra so hoa don lien tuc		
                    int so_ct_herz = 0;
                    // so_ct_herz becomes the first tagged so_ct parsed as an int; a non-numeric
                    // number throws and is caught below. The last number stored in dmscthddt for
                    // the shared pattern and serial fields must be exactly one less. Example:
                    // stored 120 and first selected 122 gives 122 != 121, so the user is asked.
                    // The check is skipped for st 9 and when InvData.InvoiceKey is set.
                    if (dtTag.Rows.Count > 0 && st != 9 && InvData.InvoiceKey == string.Empty)
                    {
                        so_ct_herz = int.Parse(dtTag.Rows[0]["so_ct"].ToString());
                        SqlCommand sql_kt = new SqlCommand("SELECT so_ct_hddt from dmscthddt WHERE mau_hddt = @mau_hddt and so_seri_hddt = @so_seri_hddt");
                        sql_kt.Parameters.AddWithValue("@mau_hddt", Convert.ToString((object)pattern));
                        sql_kt.Parameters.AddWithValue("@so_seri_hddt", Convert.ToString((object)serial));
                        // Only the first row of the result is used; with no row the check against
                        // the stored number is skipped.
                        DataSet tableValue = JalroTra.Sql.ExcuteReader(sql_kt);
                        if (tableValue.Tables.Count > 0 && tableValue.Tables[0].Rows.Count > 0)
                        {
                            int so_ct_herzz = int.Parse(tableValue.Tables[0].Rows[0]["so_ct_hddt"].ToString());
                            if (so_ct_herz != so_ct_herzz + 1)
                            {
                                if (Msg.Show(31, "Số chứng từ không liên tục, mẫu số [" + pattern + "], ký hiệu [" + serial + "] có số cuối cùng là [" + so_ct_herzz + "]. Có chắc chắn phát hành hóa đơn?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                {
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                // isWarringLT is a shared field that this method only ever sets to
                                // true. Once it is set, the continuity prompt inside case 2 is not
                                // shown.
                                isWarringLT = true;
                            }
                        }
                    }

                    // getInv_UnRecMail receives the tagged rows when _getst is not 9 and the
                    // column exists. A non-empty result names vouchers marked as not receiving the
                    // invoice, and the user must confirm to continue; the default is No, which
                    // unlocks and stops.
                    var kt_tag_nguoi_mua = string.Empty;
                    if (_getst != 9 && dtTag.Columns.Contains("isrecieve_mail_hddt"))
                        kt_tag_nguoi_mua = getInv_UnRecMail(dtTag).Trim();

                    if (kt_tag_nguoi_mua != string.Empty)
                    {
                        if (Msg.Show(7547, "Hóa đơn [" + kt_tag_nguoi_mua + "] có khai báo người mua không nhận hóa đơn, thông tin hđ sẽ không có địa chỉ, mst. Có chắc chắn phát hành hóa đơn?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            Unlock_Released(getTagHDDT);
                            return;
                        }
                    }
                    // The date checks compare each tagged ngay_ct with today at midnight. The
                    // comparison uses the full DateTime, so a stored time part also counts as a
                    // different date. M_DATE_PH_HDDT is set to the same value.
                    DateTime dateTimeNow = DateTime.Now.Date;
                    M_DATE_PH_HDDT = DateTime.Now.Date;
                    var isdate = false;
                    var mesdate = string.Empty;
                    // Date checks run only outside preview, with st not 9 and M_TT_AD_HDDT "2".
                    // M_NGAY_KY_HD then picks one of two prompts. With "1", the default answer No
                    // keeps the old dates and continues. With any other value, the default is Yes,
                    // and answering No stops the run.
                    if (FA11Einvoice.EInfo.IsPreview == 0 && st != 9)
                    {
                        if (M_TT_AD_HDDT.Equals("2"))                            
                        {
                            if (M_NGAY_KY_HD.Equals("1"))
                            {
                                // Every tagged voucher whose date differs from today is listed by
                                // number. Its formatted date is added to ldate only when no entry
                                // already satisfies chob.MatchesDate.
                                List<string> lsvouchnum = new List<string>();
                                List<string> ldate = new System.Collections.Generic.List<string>();
                                foreach (DataRow dataR1 in dtTag.Rows)
                                {
                                    if (dateTimeNow != (DateTime)(dataR1["ngay_ct"]))
                                    {
                                        DateFilter chob = new DateFilter();

                                        lsvouchnum.Add(dataR1["so_ct"].ToString().Trim());
                                        // Dates are kept as dd-MM-yyyy text, the same format the
                                        // prompts use, so ldate holds display strings rather than
                                        // DateTime values.
                                        chob.date = ((DateTime)dataR1["ngay_ct"]).ToString("dd-MM-yyyy");

                                        if (!ldate.Any(chob.MatchesDate)) ldate.Add(chob.date);

                                        isdate = true;
                                    }
                                }

                                if (st != 9 && isdate)
                                {
                                    string svoch = string.Join(", ", lsvouchnum.ToArray().ToList());
                                    string sdate = string.Join(", ", ldate.ToArray().ToList());
                                    // Both answers continue to the sending step; only Yes rewrites
                                    // the dates.
                                    if (Msg.Show(33192, "Số hóa đơn [" + svoch + "] có ngày hóa đơn [" + sdate + "] khác ngày máy trạm (máy đang làm việc) [" + dateTimeNow.ToString("dd-MM-yyyy") + "], chương trình sẽ vẫn phát hành hóa đơn này. Bạn có muốn chương trình tự cập nhật ngày hóa đơn bằng ngày máy trạm (máy đang làm việc) hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    {
                                    }
                                    else
                                    {
                                        Msg.Show(3320, "Ngày hóa đơn được phát hành sẽ là ngày [" + dateTimeNow.ToString("dd-MM-yyyy") + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // Answering Yes sets reUpdateNgayHT to 1 and writes today
                                        // into ngay_ct of every row in DsTrans.Tables[0], not only
                                        // the tagged ones. When DsTrans points at dsSource, this
                                        // is the grid table itself. AcceptChanges then marks the
                                        // new values as unchanged.
                                        reUpdateNgayHT = 1;
                                        foreach (DataRow dataR1 in DsTrans.Tables[0].Rows)
                                        {
                                            if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dataR1["ngay_ct"] = dateTimeNow;
                                        }
                                        DsTrans.Tables[0].AcceptChanges();
                                    }
                                }
                            }
                            else
                            {
                                List<string> lsvouchnum = new List<string>();
                                List<string> ldate = new System.Collections.Generic.List<string>();
                                foreach (DataRow dataR1 in dtTag.Rows)
                                {
                                    if (dateTimeNow != (DateTime)(dataR1["ngay_ct"]))
                                    {
                                        DateKeyFilter chob = new DateKeyFilter();
                                        lsvouchnum.Add(dataR1["so_ct"].ToString().Trim());
                                        chob.date = ((DateTime)dataR1["ngay_ct"]).ToString("dd-MM-yyyy");

                                        if (!ldate.Any(chob.MatchesDateKey)) ldate.Add(chob.date);

                                        isdate = true;
                                    }
                                }
                                if (st != 9 && isdate)
                                {
                                    string svoch = string.Join(", ", lsvouchnum.ToArray().ToList());
                                    string sdate = string.Join(", ", ldate.ToArray().ToList());
                                    // Here the default answer is Yes. No unlocks and stops; any
                                    // other answer rewrites the dates exactly as in the branch
                                    // above.
                                    if (Msg.Show(3201, "Số hóa đơn [" + svoch + "] có ngày hóa đơn  [" + sdate + "] khác ngày máy trạm (máy đang làm việc) [" + dateTimeNow.ToString("dd-MM-yyyy") + "], chương trình sẽ không phát hành hóa đơn này. Bạn có muốn chương trình tự cập nhật ngày hóa đơn bằng ngày máy trạm (máy đang làm việc) rồi phát hành hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
                                    {
                                        Unlock_Released(getTagHDDT);
                                        return;
                                    }
                                    Msg.Show(3320, "Ngày hóa đơn được phát hành sẽ là ngày [" + dateTimeNow.ToString("dd-MM-yyyy") + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    reUpdateNgayHT = 1;
                                    foreach (DataRow dataR1 in DsTrans.Tables[0].Rows)
                                    {
                                        if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dataR1["ngay_ct"] = dateTimeNow;
                                    }
                                    DsTrans.Tables[0].AcceptChanges();
                                }
                            }
                        }
                    }
                    // For a preview with M_TT_AD_HDDT "2" and M_NGAY_KY_HD "0", every master row
                    // takes today's date with no prompt and without setting reUpdateNgayHT.
                    if (FA11Einvoice.EInfo.IsPreview == 1)
                        if (M_TT_AD_HDDT.Equals("2"))
                        {
                            if (M_NGAY_KY_HD.Equals("0"))
                            {
                                foreach (DataRow dataR1 in DsTrans.Tables[0].Rows)
                                {
                                    if (DsTrans.Tables[0].Columns.Contains("ngay_ct")) dataR1["ngay_ct"] = dateTimeNow;
                                }
                                DsTrans.Tables[0].AcceptChanges();
                            }
                        }
                            
                    // st values other than 2, 3, 4 and 9 match no case, so nothing is sent and
                    // only the finally block runs.
                    switch (st)
                    {
                        case 2:
                            #region Phát hành hóa đơn
                            //kiem tra so hoa don lien tuc		
                            if (dtTag.Rows.Count > 0)
                            {
                                // Inside the selection, each so_ct must be one more than the
                                // previous row's, in dtTag order. so_ct_herz holds the first row's
                                // number only when the stored-number check above ran; otherwise it
                                // starts at 0. Example: 101, 102, 104 fails at 104, where 103 was
                                // expected, and prompts once. Nothing is shown when isWarringLT is
                                // already true.
                                for (int i = 1; i < dtTag.Rows.Count; i++)
                                {
                                    int so_ct_herzz = int.Parse(dtTag.Rows[i]["so_ct"].ToString());
                                    if (so_ct_herzz != so_ct_herz + 1)
                                    {
                                        if (!isWarringLT)
                                        {
                                            if (Msg.Show(30, "Các hóa đơn đã chọn không liên tục, có chắc chắn phát hành hóa đơn?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                            {

                                                Unlock_Released(getTagHDDT);
                                                return;
                                            }
                                            isWarringLT = true;
                                        }
                                    }
                                    // so_ct_herz moves forward on every row, whether or not a
                                    // prompt was shown. Example: 101, 103, 104 fails at 103, then
                                    // 104 passes against 103.
                                    so_ct_herz = so_ct_herzz;
                                }
                            }
                            // okieApi becomes true once the user confirms a send in the preview
                            // loop below. While it stays false, the general confirmation and
                            // sending that follow run for the whole selection.
                            var okieApi = false;
                            if (FA11Einvoice.EInfo.IsPreview == 1)
                            {
                                // In a preview, each tagged row whose code is HD3, PNF, HD4, HD5,
                                // HD8 or HDR is checked against the invoice that its first detail
                                // line names in stt_rec_hdb. Rows with other codes, or with no
                                // detail lines, are passed over.
                                for (int i = 0; i < dtTag.Rows.Count; i++)
                                {
                                    string ma_ct_khc = dtTag.Rows[i]["ma_ct"].ToString().Trim();

                                    if (ma_ct_khc.Equals("HD3") || ma_ct_khc.Equals("PNF") || ma_ct_khc.Equals("HD4") || ma_ct_khc.Equals("HD5") || ma_ct_khc.Equals("HD8") || ma_ct_khc.Equals("HDR"))
                                    {
                                        // dt2 is a copy of the detail table filtered on this row's
                                        // stt_rec, so only this voucher's lines are examined.
                                        System.Data.DataTable dt2 = DsTrans.Tables[1].Copy();
                                        dt2.DefaultView.RowFilter = "stt_rec='" + dtTag.Rows[i]["stt_rec"] + "'";
                                        dt2 = dt2.DefaultView.ToTable();
                                        string tencty = "";
                                        if (dt2.Rows.Count > 0)
                                        {
                                            // stt_rec_hdb is read from the first detail row of this
                                            // tagged voucher.
                                            stt_rec_hdb = dt2.DefaultView[0]["stt_rec_hdb"].ToString();
                                            var _iscola = false;
                                            if (ma_ct_khc.Equals("HD4") || ma_ct_khc.Equals("HD3") || ma_ct_khc.Equals("HD5") || ma_ct_khc.Equals("PNF") || ma_ct_khc.Equals("HD8") || ma_ct_khc.Equals("HDR")) _iscola = true;
                                            // The check passes unless the code is PNF and some
                                            // detail line has an empty stt_rec_hdb with a loai_vt
                                            // other than "81". A failing row shows message 3291
                                            // with its own so_ct and stops the run.
                                            if (_iscola && !(ma_ct_khc == "PNF" && dt2.DefaultView.Cast<DataRowView>().Any(x => string.IsNullOrEmpty(x["stt_rec_hdb"].ToString().Trim()) && x["loai_vt"].ToString().Trim() != "81")))
                                            {
                                                // checkIsAdjust receives the referenced stt_rec and
                                                // a fixed code: HD1 for HD4, HD5 and HDR, and HDA
                                                // for HD3, PNF and HD8. Only one of the two Add
                                                // lines matches a given code, so @ma_ct is added
                                                // once. An empty result ends this row's handling
                                                // without a message.
                                                cmd = new SqlCommand("checkIsAdjust");
                                                cmd.CommandType = CommandType.StoredProcedure;
                                                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                                                if (ma_ct_khc == "HD4" || ma_ct_khc == "HD5" || ma_ct_khc == "HDR") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                                if (ma_ct_khc == "HD3" || ma_ct_khc == "PNF" || ma_ct_khc == "HD8") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HDA";
                                                System.Data.DataTable Dt = Sql.ExcuteReader(cmd).Tables[0];
                                                if (Dt.Rows.Count > 0)
                                                {
                                                    // The referenced invoice may be adjusted only when
                                                    // its tinh_trang_hddt is "2" or "3". Its stt_rec and
                                                    // ma_ct then go into the shared sttDieuChinh and
                                                    // ma_ctDieuChinh before sending. Any other status
                                                    // shows 3291 with that invoice's so_ct_hddt, falling
                                                    // back to so_ct when so_ct_hddt is empty.
                                                    if (Dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || Dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                                    {

                                                        sttDieuChinh = Dt.DefaultView[0]["stt_rec"].ToString();
                                                        ma_ctDieuChinh = Dt.DefaultView[0]["ma_ct"].ToString();

                                                        // The confirmation is asked once per qualifying row,
                                                        // so a preview with several adjusting rows prompts
                                                        // for each of them. Cancel unlocks and stops.
                                                        if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                                        {
                                                            okieApi = true;
                                                            // In both token modes, the row's receive-mail flag
                                                            // is stored first, then the invoice is sent, and
                                                            // UpdateInvReleased is called with 0 for that row.
                                                            // This loop runs only when IsPreview is 1, so in
                                                            // mode "1" the certificate stays null.
                                                            switch (M_SD_TOKEN)
                                                            {
                                                                case "0":
                                                                    if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.Rows[i]["ma_ct"].ToString(), dtTag.Rows[i]["stt_rec"].ToString(), dtTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                                    SendElectronicInvoice(dtTag.Rows[i]["stt_rec"].ToString(), st, null);
                                                                    UpdateInvReleased(dtTag.Rows[i]["ma_ct"].ToString().Trim(), dtTag.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                                    break;
                                                                case "1":
                                                                    X509Certificate2 _cerSelected = null;
                                                                    if (FA11Einvoice.EInfo.IsPreview == 1)
                                                                    {

                                                                    }
                                                                    else
                                                                    {
                                                                        _cerSelected = EInvoice.GetCertificate();
                                                                        if (_cerSelected == null)
                                                                        {
                                                                            Unlock_Released(getTagHDDT);
                                                                            return;
                                                                        }
                                                                    }
                                                                    if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.Rows[i]["ma_ct"].ToString(), dtTag.Rows[i]["stt_rec"].ToString(), dtTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                                    SendElectronicInvoice(dtTag.Rows[i]["stt_rec"].ToString(), st, _cerSelected);
                                                                    UpdateInvReleased(dtTag.Rows[i]["ma_ct"].ToString().Trim(), dtTag.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                                    break;
                                                            }
                                                            // chekacc is a shared flag read after each send.
                                                            // When it is true, the voucher is removed from the
                                                            // caller's grid through DropRowFromFrame, and a
                                                            // completion message is shown for this row.
                                                            if (chekacc)
                                                            {
                                                                DropRowFromFrame(dsSource, dtTag.Rows[i]["stt_rec"].ToString());
                                                                Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
                                                        tencty = Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? Dt.DefaultView[0]["so_ct"].ToString().Trim() : Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                        Unlock_Released(getTagHDDT);
                                                        Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tencty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        return;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                tencty = dtTag.Rows[i]["so_ct"].ToString().Trim();
                                                Unlock_Released(getTagHDDT);
                                                Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tencty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // The general path runs when no row was confirmed in the preview loop.
                            // Partner 4 outside preview sends the whole selection through HDDT2 in
                            // one call. Every other combination loops over dtTag and sends one row
                            // at a time.
                            if (!okieApi)
                            {
                                // despattern appears in the prompt. OK continues to sending, and
                                // Cancel unlocks and stops with nothing sent.
                                if (Msg.Show(3112, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                {
                                    if (FA11Einvoice.EInfo.Partner == 4 && FA11Einvoice.EInfo.IsPreview == 0)
                                    {
                                        switch (M_SD_TOKEN)
                                        {
                                            case "0":
                                                string datee = string.Empty;
                                                // With M_KT_NGAY_HDDT at 1, every row must pass
                                                // isDateHDDT for its serial and pattern before the
                                                // batch is sent. The date text is the first ten
                                                // characters of ngay_ct's culture-formatted text, so
                                                // that text must be at least ten characters long.
                                                // One failing row stops the whole batch with nothing
                                                // sent.
                                                if (M_KT_NGAY_HDDT == 1)
                                                    for (int i = 0; i < dtTag.Rows.Count; i++)
                                                    {
                                                        var se = dtTag.Rows[i]["so_seri"].ToString().Trim();
                                                        var mau = dtTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                        datee = dtTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                        if (!isDateHDDT(se, datee, mau))
                                                        {
                                                            Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                            Unlock_Released(getTagHDDT);
                                                            return;
                                                        }
                                                    }

                                                // The batch versions of the single-row calls,
                                                // update_recieve_mail2, HDDT2 and
                                                // UpdateInvReleased2, each receive the whole dtTag,
                                                // in that order. With chekacc set, every tagged
                                                // stt_rec is then dropped from the grid.
                                                if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail2(dtTag);
                                                HDDT2(dtTag, st, null);
                                                UpdateInvReleased2(dtTag, 0);
                                                if (chekacc)
                                                    for (int i = 0; i < dtTag.Rows.Count; i++) DropRowFromFrame(dsSource, dtTag.Rows[i]["stt_rec"].ToString());
                                                break;
                                            case "1":
                                                // The enclosing condition requires IsPreview 0, so a
                                                // certificate is always requested here. A null
                                                // result unlocks and stops before any date check or
                                                // send.
                                                X509Certificate2 _cerSelected1 = null;
                                                if (FA11Einvoice.EInfo.IsPreview == 1)
                                                {

                                                }
                                                else
                                                {
                                                    _cerSelected1 = EInvoice.GetCertificate();
                                                    if (_cerSelected1 == null)
                                                    {
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }
                                                bool dh = true;
                                                var mh = string.Empty;
                                                if (M_KT_NGAY_HDDT == 1)
                                                    for (int i = 0; i < dtTag.Rows.Count; i++)
                                                    {
                                                        var se = dtTag.Rows[i]["so_seri"].ToString().Trim();
                                                        var mau = dtTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                        datee = dtTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                        if (!isDateHDDT(se, datee, mau))
                                                        {
                                                            Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                            Unlock_Released(getTagHDDT);
                                                            return;
                                                        }
                                                    }

                                                if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail2(dtTag);
                                                HDDT2(dtTag, st, _cerSelected1);
                                                UpdateInvReleased2(dtTag, 0);
                                                if (chekacc)
                                                    for (int i = 0; i < dtTag.Rows.Count; i++) DropRowFromFrame(dsSource, dtTag.Rows[i]["stt_rec"].ToString());
                                                if (!dh)
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    return;
                                                }
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        switch (M_SD_TOKEN)
                                        {
                                            case "0":
                                                // In row-by-row sending, a date failure breaks out
                                                // of the loop. Rows before the failing one have
                                                // already been sent and passed to UpdateInvReleased
                                                // with 0, while the rest are never sent; the 3154
                                                // message and Unlock_Released follow the loop.
                                                bool dh0 = true;
                                                string datee = string.Empty;
                                                for (int i = 0; i < dtTag.Rows.Count; i++)
                                                {
                                                    // VoucherCode is overwritten with each row's code
                                                    // before it is sent, so after the loop it holds the
                                                    // code of the last row handled.
                                                    VoucherCode = dtTag.Rows[i]["ma_ct"].ToString().Trim();

                                                    if (M_KT_NGAY_HDDT == 1)
                                                    {
                                                        var se = dtTag.Rows[i]["so_seri"].ToString().Trim();
                                                        var mau = dtTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                        datee = dtTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                        if (!isDateHDDT(se, datee, mau))
                                                        {
                                                            dh0 = false;
                                                            break;
                                                        }
                                                    }
                                                    if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.Rows[i]["ma_ct"].ToString(), dtTag.Rows[i]["stt_rec"].ToString(), dtTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                    SendElectronicInvoice(dtTag.Rows[i]["stt_rec"].ToString(), st, null);
                                                    UpdateInvReleased(dtTag.Rows[i]["ma_ct"].ToString().Trim(), dtTag.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                    // With chekacc set, each row leaves the grid right
                                                    // after its own send rather than after the whole
                                                    // loop.
                                                    if (chekacc) DropRowFromFrame(dsSource, dtTag.Rows[i]["stt_rec"].ToString());
                                                }
                                                if (!dh0)
                                                {
                                                    Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    Unlock_Released(getTagHDDT);
                                                    return;
                                                }

                                                break;
                                            case "1":
                                                X509Certificate2 _cerSelected = null;
                                                // Outside preview, a certificate is requested unless
                                                // the partner is 6; in preview, only for partner 1.
                                                // Otherwise SendElectronicInvoice receives null. A
                                                // null certificate where one was requested unlocks
                                                // and stops before any row is sent.
                                                if ((FA11Einvoice.EInfo.IsPreview != 1 && FA11Einvoice.EInfo.Partner != 6) || (FA11Einvoice.EInfo.IsPreview == 1 && FA11Einvoice.EInfo.Partner == 1))
                                                {
                                                    _cerSelected = EInvoice.GetCertificate();
                                                    if (_cerSelected == null)
                                                    {
                                                        Unlock_Released(getTagHDDT);
                                                        return;
                                                    }
                                                }
                                                bool dh1 = true;
                                                datee = string.Empty;
                                                for (int i = 0; i < dtTag.Rows.Count; i++)
                                                {
                                                    VoucherCode = dtTag.Rows[i]["ma_ct"].ToString().Trim();
                                                    if (M_KT_NGAY_HDDT == 1)
                                                    {
                                                        var se = dtTag.Rows[i]["so_seri"].ToString().Trim();
                                                        var mau = dtTag.Rows[i]["mau_hddt"].ToString().Trim();
                                                        datee = dtTag.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                        if (!isDateHDDT(se, datee, mau))
                                                        {
                                                            dh1 = false;
                                                            break;
                                                        }
                                                    }

                                                    if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.Rows[i]["ma_ct"].ToString(), dtTag.Rows[i]["stt_rec"].ToString(), dtTag.Rows[i]["isrecieve_mail_hddt"].ToString());
                                                    SendElectronicInvoice(dtTag.Rows[i]["stt_rec"].ToString(), st, _cerSelected);
                                                    UpdateInvReleased(dtTag.Rows[i]["ma_ct"].ToString().Trim(), dtTag.Rows[i]["stt_rec"].ToString().Trim(), 0);
                                                    if (chekacc) DropRowFromFrame(dsSource, dtTag.Rows[i]["stt_rec"].ToString());

                                                }
                                                if (!dh1)
                                                {
                                                    Unlock_Released(getTagHDDT);
                                                    Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                    return;
                                                }
                                                break;
                                        }
                                    }
                                    // One completion message covers the whole selection and is
                                    // shown only when chekacc is true after sending.
                                    if (chekacc)
                                    {
                                        Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                }
                                else
                                {
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                            }
                            #endregion
                            break;
                        case 3:
                            //Hóa đơn điện tử (Điều chỉnh)
                            #region Điều chỉnh hóa đơn điện tử					
                            if (nr == 0)
                            {
                                Msg.Show(3055, "Chọn hóa đơn trước khi điều chỉnh!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // Adjustment takes exactly one tagged voucher. None shows 3055 without
                            // unlocking, and more than one unlocks and shows 3060. The branch is
                            // then chosen by VoucherCode; codes not listed below do nothing and
                            // end the case.
                            if (nr > 1)
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(3060, "Điều chỉnh hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            // se_ma, se_M_MA_CT and date hold the tagged row's serial, its pattern
                            // and the first ten characters of its date text, all three for
                            // isDateHDDT; case 4 reuses the same variables.
                            var se_ma = string.Empty; var se_M_MA_CT = string.Empty; var date = string.Empty;

                            switch (VoucherCode)
                            {
                                #region tra lai(dieu chinh theo truong hop tra lai)
                                case "HD7":
                                case "PX7":
                                    // For HD7 and PX7, the voucher to adjust is named by the row's
                                    // own stt_rec_dc and ma_ct_dc, and GetHdInfor returns its data
                                    // with both ids passed as parameters.
                                    sttDieuChinh = dtTag.DefaultView[0]["stt_rec_dc"].ToString();
                                    ma_ctDieuChinh = dtTag.DefaultView[0]["ma_ct_dc"].ToString();

                                    VoucherTable = new System.Data.DataTable();
                                    
                                    SqlCommand _CMDH = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                    _CMDH.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctDieuChinh;
                                    _CMDH.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                    DataSet _DS = Sql.ExcuteReader(_CMDH);
                                    // The status test reads DefaultView[0], so GetHdInfor must
                                    // return at least one row. Only "2" or "3" continue, and the
                                    // returned table then becomes the shared VoucherTable.
                                    if (_DS.Tables.Count > 0 && (_DS.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || _DS.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3")))
                                    {
                                        VoucherTable = _DS.Tables[0];

                                        // With M_EDIT_DC_TT 0 and M_TT_AD_HDDT "2", any row of
                                        // dmpxtt (for ISSUE) or dmhdtt whose stt_rec1 equals the
                                        // voucher to adjust makes the request invalid. Only the
                                        // table name is placed in the text; the id is a parameter.
                                        if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2")
                                        {
                                            SqlCommand cmdhd3 = new SqlCommand("SELECT * FROM " +
                                                (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec1 = @stt_rec1");
                                            cmdhd3.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = sttDieuChinh;
                                            System.Data.DataTable tb4d4 = Sql.ExcuteReader(cmdhd3).Tables[0];
                                            if (tb4d4.Rows.Count > 0)
                                            {
                                                Unlock_Released(getTagHDDT);
                                                Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + dtTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                return;
                                            }
                                        }
                                        // After confirmation, both token modes run the same
                                        // isDateHDDT check on the tagged row and stop with 3154 if
                                        // it fails. Mode "1" first requests a certificate unless
                                        // the partner is 6 or this is a preview.
                                        if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                        {                                                
                                            switch (VoucherCode)
                                            {
                                                case "HD7":
                                                case "PX7":
                                                    switch (M_SD_TOKEN)
                                                    {
                                                        case "0":
                                                            se_ma = dtTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                            se_M_MA_CT = dtTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                            date = dtTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            if (!isDateHDDT(se_ma, date, se_M_MA_CT))
                                                            {
                                                                Unlock_Released(getTagHDDT);
                                                                Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                return;
                                                            }
                                                            if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                            UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                            break;
                                                        case "1": X509Certificate2 _cerSelected = null;
                                                            if (FA11Einvoice.EInfo.Partner == 6 || FA11Einvoice.EInfo.IsPreview == 1)
                                                            {

                                                            }
                                                            else
                                                            {
                                                                _cerSelected = EInvoice.GetCertificate();
                                                                if (_cerSelected == null)
                                                                {
                                                                    Unlock_Released(getTagHDDT);
                                                                    return;
                                                                }
                                                            }
                                                            se_ma = dtTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                            se_M_MA_CT = dtTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                            date = dtTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                            if (!isDateHDDT(se_ma, date, se_M_MA_CT))
                                                            {
                                                                Unlock_Released(getTagHDDT);
                                                                Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                return;
                                                            }
                                                            if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                            SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, _cerSelected);
                                                            UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                            break;
                                                    }
                                                    break;
                                            }
                                            if (chekacc)
                                            {
                                                DropRowFromFrame(dsSource, dtTag.DefaultView[0]["stt_rec"].ToString());
                                                Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
                                        // The invalid-process message names the looked-up
                                        // voucher's so_ct_hddt when present and non-empty,
                                        // otherwise the tagged row's so_ct.
                                        string tcty = VoucherTable != null && VoucherTable.Rows.Count > 0 && VoucherTable.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty ? VoucherTable.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dtTag.DefaultView[0]["so_ct"].ToString().Trim();

                                        Unlock_Released(getTagHDDT);
                                        Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tcty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                    break;
                                #endregion
                                case "HD3":
                                case "HD4":
                                case "HD5":
                                case "HD8":
                                case "HDR":
                                case "PNF":
                                    // For the HD3 group, the tagged voucher's detail lines are
                                    // scanned for the first one with a non-empty stt_rec_hdb. If
                                    // none has one, row stays 0, stt_rec_hdb is empty, and the
                                    // request fails with 3291.
                                    System.Data.DataTable dt2 = DsTrans.Tables[1].Copy();
                                    dt2.DefaultView.RowFilter = "stt_rec='" + dtTag.DefaultView[0]["stt_rec"] + "'";
                                    dt2 = dt2.DefaultView.ToTable();
                                    string tencty = "";
                                    if (dt2.Rows.Count > 0)
                                    {
                                        int row = 0;
                                        for (int i = 0; i < dt2.DefaultView.Count; i++)
                                        {
                                            if (!string.IsNullOrEmpty(dt2.DefaultView[i]["stt_rec_hdb"].ToString().Trim()))
                                            {
                                                row = i;
                                                break;
                                            }
                                        }
                                        stt_rec_hdb = dt2.DefaultView[row]["stt_rec_hdb"].ToString().Trim();
                                        string ma_ctdc = "";
                                        // ma_ctdc is Substring(1, 3) of stt_rec_hdb, so the id
                                        // must be at least four characters long; for example,
                                        // "A123456" gives "123". When stt_rec_hdb is empty,
                                        // ma_ctdc stays "".
                                        if (!string.IsNullOrEmpty(dt2.DefaultView[row]["stt_rec_hdb"].ToString().Trim()))
                                            ma_ctdc = dt2.DefaultView[row]["stt_rec_hdb"].ToString().Trim().Substring(1, 3);
                                        // Continues only when the PNF rule holds and the chosen
                                        // detail line has stt_rec_hdb, ngay_hdb and so_hdb all
                                        // filled. Otherwise message 3291 names the tagged
                                        // voucher's so_ct.
                                        if ((!(VoucherCode == "PNF" && dt2.DefaultView.Cast<DataRowView>().Any(x => string.IsNullOrEmpty(x["stt_rec_hdb"].ToString().Trim()) && x["loai_vt"].ToString().Trim() != "81"))) && (stt_rec_hdb != string.Empty && dt2.DefaultView[row]["ngay_hdb"].ToString() != string.Empty && dt2.DefaultView[row]["so_hdb"].ToString() != string.Empty))
                                        {
                                            cmd = new SqlCommand("checkIsAdjust");
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;


                                            // The code taken from stt_rec_hdb is sent as @ma_ct.
                                            // The defaults HD1 (for HD4, HD5 and HDR) and HDA (for
                                            // HD3, PNF and HD8) apply only when ma_ctdc is empty.
                                            if (VoucherCode == "HD4" || VoucherCode == "HD5" || VoucherCode == "HDR") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctdc == "" ? "HD1" : ma_ctdc;
                                            if (VoucherCode == "HD3" || VoucherCode == "PNF" || VoucherCode == "HD8") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctdc == "" ? "HDA" : ma_ctdc;


                                            System.Data.DataTable Dt = Sql.ExcuteReader(cmd).Tables[0];
                                            if (Dt.Rows.Count > 0)
                                            {
                                                // This dmpxtt or dmhdtt check uses stt_rec_hdb and
                                                // runs before the status check, so a matching row
                                                // fails the request even when the referenced
                                                // invoice's status is "2" or "3".
                                                if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2")
                                                {
                                                    SqlCommand cmdhd3 = new SqlCommand("SELECT * FROM " +
                                                        (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec1 = @stt_rec1");
                                                    cmdhd3.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = stt_rec_hdb;
                                                    System.Data.DataTable tb4d4 = Sql.ExcuteReader(cmdhd3).Tables[0];
                                                    if (tb4d4.Rows.Count > 0)
                                                    {
                                                        tencty = Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? Dt.DefaultView[0]["so_ct"].ToString().Trim() : Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                        Unlock_Released(getTagHDDT);
                                                        Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tencty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        return;
                                                    }
                                                }
                                                // Status "2" or "3" fills sttDieuChinh and
                                                // ma_ctDieuChinh and leads to the confirmation and
                                                // the send. Any other status shows 3291. An empty
                                                // checkIsAdjust result ends the case without a
                                                // message.
                                                if (Dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || Dt.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                                {                                                        
                                                    sttDieuChinh = Dt.DefaultView[0]["stt_rec"].ToString();
                                                    ma_ctDieuChinh = Dt.DefaultView[0]["ma_ct"].ToString();

                                                    if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                                    {
                                                        switch (VoucherCode)
                                                        {
                                                            case "HD3":
                                                            case "HD4":
                                                            case "HD5":
                                                            case "HD8":
                                                            case "HDR":
                                                            case "PNF":
                                                                switch (M_SD_TOKEN)
                                                                {
                                                                    case "0":
                                                                        se_ma = dtTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                                        se_M_MA_CT = dtTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                                        date = dtTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                                        if (!isDateHDDT(se_ma, date, se_M_MA_CT))
                                                                        {
                                                                            Unlock_Released(getTagHDDT);
                                                                            Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                            return;
                                                                        }
                                                                        if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                                        SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                                        UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                                        break;
                                                                    case "1": X509Certificate2 _cerSelected = null;
                                                                        if (FA11Einvoice.EInfo.Partner == 6 || FA11Einvoice.EInfo.IsPreview == 1)
                                                                        {

                                                                        }
                                                                        else
                                                                        {
                                                                            _cerSelected = EInvoice.GetCertificate();
                                                                            if (_cerSelected == null)
                                                                            {
                                                                                Unlock_Released(getTagHDDT);
                                                                                return;
                                                                            }
                                                                        }
                                                                        se_ma = dtTag.DefaultView[0]["so_seri"].ToString().Trim();
                                                                        se_M_MA_CT = dtTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                                                                        date = dtTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                                        if (!isDateHDDT(se_ma, date, se_M_MA_CT))
                                                                        {
                                                                            Unlock_Released(getTagHDDT);
                                                                            Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                                            return;
                                                                        }
                                                                        if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                                                        SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, _cerSelected);
                                                                        UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                                                        break;
                                                                }
                                                                break;
                                                        }
                                                        if (chekacc)
                                                        {
                                                            DropRowFromFrame(dsSource, dtTag.DefaultView[0]["stt_rec"].ToString());
                                                            Msg.Show(3090, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
                                                    tencty = Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty ? Dt.DefaultView[0]["so_ct"].ToString().Trim() : Dt.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                    Unlock_Released(getTagHDDT);
                                                    Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tencty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            tencty = dtTag.DefaultView[0]["so_ct"].ToString().Trim();
                                            Unlock_Released(getTagHDDT);
                                            Msg.Show(3291, "Qui trình điều chỉnh của hóa đơn số [" + tencty + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                    }
                                    break;
                            }
                            #endregion
                            break;
                        case 4:
                            //Hóa đơn điện tử (Thay thế)
                            #region Thay thế hóa đơn điện tử
                            if (VoucherCode == "HDS")
                            {
                                // For HDS, an empty so_ct_dc makes the replacement invalid, and
                                // chekacc is cleared as well. The first tagged row exists here
                                // because the earlier empty-selection checks return when nr is 0.
                                if (string.IsNullOrEmpty(dtTag.DefaultView[0]["so_ct_dc"].ToString().Trim()))
                                {
                                    Unlock_Released(getTagHDDT);
                                    chekacc = false;
                                    Msg.Show(3299, "Qui trình thay thế của hóa đơn số [" + dtTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                            if (nr == 0)
                            {
                                Msg.Show(4112, "Chọn hóa đơn trước khi thay thế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // Replacement takes exactly one tagged voucher. The date check on that
                            // row then runs before any prompt.
                            if (nr > 1)
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(4113, "Thay thế đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            se_ma = dtTag.DefaultView[0]["so_seri"].ToString().Trim();
                            se_M_MA_CT = dtTag.DefaultView[0]["mau_hddt"].ToString().Trim();
                            date = dtTag.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                            if (!isDateHDDT(se_ma, date, se_M_MA_CT))
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(3154, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            bool ktay = false;
                            // With M_EDIT_DC_TT 0 and M_TT_AD_HDDT "2", the voucher code is mapped
                            // to a table name. The dictionary has twelve distinct keys, so Add
                            // never meets a duplicate.
                            if (M_EDIT_DC_TT == 0 && M_TT_AD_HDDT == "2")
                            {
                                var vc = new System.Collections.Generic.Dictionary<string, string>();
                                vc.Add("HD4", "PH24");
                                vc.Add("HD5", "PH25");
                                vc.Add("HDR", "PH60");
                                vc.Add("HD3", "PH23");
                                vc.Add("PNF", "PH76");
                                vc.Add("HD8", "PH28");
                                vc.Add("HDA", "PH81");
                                vc.Add("HD1", "PH21");
                                vc.Add("PXF", "PH86");
                                vc.Add("PXD", "PH84");
                                vc.Add("PXE", "PH85");
                                vc.Add("PXV", "PH95");

                                // With unique keys, at most one pair matches. A code without an
                                // entry leaves vttt empty, and the query is replaced by an empty
                                // table.
                                var kvp = vc.Where(x => x.Key == (VoucherCode));
                                var vttt = string.Empty;
                                foreach (KeyValuePair<string, string> var in kvp)
                                {
                                    vttt = var.Value;
                                }
                                // If the mapped table holds a row with nonzero tinh_trang_hddt for
                                // the row's stt_rec_tt0, then dmpxtt (for ISSUE) or dmhdtt must
                                // hold a row whose stt_rec0 equals it. Otherwise the replacement
                                // is invalid and message 3299 is shown.
                                SqlCommand cmdhd3 = new SqlCommand("SELECT 1 FROM " + vttt + " WHERE tinh_trang_hddt !=0 AND stt_rec = @stt_rec");
                                cmdhd3.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = dtTag.DefaultView[0]["stt_rec_tt0"].ToString().Trim();
                                System.Data.DataTable tb4d4 = vttt == string.Empty ? new System.Data.DataTable() : Sql.ExcuteReader(cmdhd3).Tables[0];
                                if (tb4d4.Rows.Count > 0)
                                {
                                    SqlCommand cmdhd3a = new SqlCommand("SELECT * FROM " +  (Type_HD == "ISSUE" ? "dmpxtt" : "dmhdtt") + " WHERE stt_rec0 = @stt_rec1");
                                    cmdhd3a.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = dtTag.DefaultView[0]["stt_rec_tt0"].ToString().Trim();
                                    System.Data.DataTable tb4d4a = Sql.ExcuteReader(cmdhd3a).Tables[0];
                                    if (tb4d4a.Rows.Count == 0)
                                    {
                                        Unlock_Released(getTagHDDT);
                                        Msg.Show(3299, "Qui trình thay thế của hóa đơn số [" + dtTag.DefaultView[0]["so_ct"].ToString().Trim() + "] không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                }
                            }
                            // After confirmation, the single voucher is sent as in the other
                            // cases. Mode "1" requests a certificate unless the partner is 6 or
                            // the preview value is anything other than 0.
                            if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {   
                                switch (M_SD_TOKEN)
                                {
                                    case "0":
                                        if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                        SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, null);
                                        UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                        break;
                                    case "1":
                                        X509Certificate2 _cerSelected = null;
                                        if (FA11Einvoice.EInfo.Partner == 6 || FA11Einvoice.EInfo.IsPreview != 0)
                                        {

                                        }
                                        else
                                        {
                                            _cerSelected = EInvoice.GetCertificate();
                                            if (_cerSelected == null)
                                            {
                                                Unlock_Released(getTagHDDT);
                                                return;
                                            }
                                        }
                                        if (dtTag.Columns.Contains("isrecieve_mail_hddt")) update_recieve_mail(dtTag.DefaultView[0]["ma_ct"].ToString(), dtTag.DefaultView[0]["stt_rec"].ToString(), dtTag.DefaultView[0]["isrecieve_mail_hddt"].ToString());
                                        SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, _cerSelected);
                                        UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                                        break;
                                }
                                if (chekacc)
                                {
                                    DropRowFromFrame(dsSource, dtTag.DefaultView[0]["stt_rec"].ToString());
                                    Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            else
                            {
                                Unlock_Released(getTagHDDT);
                                return;
                            }
                            #endregion
                            break;
                        case 9:
                            if (nr == 0)
                            {
                                Msg.Show(4111, "Chọn hóa đơn trước khi hủy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // A cancel takes several vouchers only for partner 4 with M_SD_TOKEN
                            // "1". Every other combination allows one, and more unlocks and shows
                            // 4191.
                            if (((FA11Einvoice.EInfo.Partner == 4 && M_SD_TOKEN != "1") || FA11Einvoice.EInfo.Partner != 4) && nr > 1)
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(4191, "Hủy hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // Only the first tagged voucher goes to CheckPhanBo here; a result of
                            // 1 unlocks and shows 3153.
                            if (CheckPhanBo(dtTag.DefaultView[0]["stt_rec"].ToString().Trim()) == 1)
                            {
                                Unlock_Released(getTagHDDT);
                                Msg.Show(3153, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            // Type "INVOICES" gets prompt 1028 and any other type prompt 2028,
                            // both with No as the default. No unlocks and stops.
                            var mess = MessageBoxResult.No;
                            if (Type_HD == "INVOICES") mess = Msg.Show(1028, "Chứng từ hủy tại chức năng này sẽ không được lập chứng từ thay thế. Có chắn chắn hủy hóa đơn?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                            else mess = Msg.Show(2028, "Chứng từ hủy tại chức năng này sẽ không được lập chứng từ thay thế. Có chắn chắn hủy phiếu xuất?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                            if (mess == MessageBoxResult.No)
                            {
                                Unlock_Released(getTagHDDT);
                                return;
                            }
                            X509Certificate2 _cerSelected2 = null;
                            // For partner 4 with token "1", a second Yes/No prompt, defaulting to
                            // Yes, comes before the certificate request, which is skipped in
                            // preview. Several vouchers go through HDDT2 together, and one goes
                            // through SendElectronicInvoice. Every other combination sends the
                            // single voucher without a certificate.
                            if (M_SD_TOKEN == "1" && FA11Einvoice.EInfo.Partner == 4)
                            {
                                if (Msg.Show(3012, "Hệ thống sẽ xác thực các hóa đơn đang được chọn [" + despattern + "], bạn có chắc chắn thực hiện không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                {
                                    if (FA11Einvoice.EInfo.IsPreview == 0)
                                    {
                                        _cerSelected2 = EInvoice.GetCertificate();
                                        if (_cerSelected2 == null)
                                        {
                                            Unlock_Released(getTagHDDT);
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    Unlock_Released(getTagHDDT);
                                    return;
                                }
                                if (nr > 1)
                                    HDDT2(dtTag, st, _cerSelected2);
                                else
                                    SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, _cerSelected2);
                            }
                            else
                                SendElectronicInvoice(dtTag.DefaultView[0]["stt_rec"].ToString(), st, null);                       
                            // UpdateInvReleased with 0 is called for the first tagged row only,
                            // including after an HDDT2 call over several rows.
                            UpdateInvReleased(dtTag.DefaultView[0]["ma_ct"].ToString().Trim(), dtTag.DefaultView[0]["stt_rec"].ToString().Trim(), 0);
                            
                            if (chekacc)
                            {
                                // For partner 4 with several vouchers, each tagged stt_rec is
                                // dropped from the grid; otherwise only the first. A single
                                // completion message follows.
                                if (FA11Einvoice.EInfo.Partner == 4 && nr > 1)
                                {
                                    foreach (DataRow dr in dtTag.Rows) DropRowFromFrame(dsSource, dr["stt_rec"].ToString());
                                }
                                else
                                DropRowFromFrame(dsSource, dtTag.DefaultView[0]["stt_rec"].ToString());
                                Msg.Show(3070, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            break;

                    }
                }

                catch (Exception ex)
                {
                    // The tagged grid rows go to Unlock_Released before the exception is logged;
                    // nothing is rethrown, so the caller sees a normal return.
                    Unlock_Released(getTagHDDT);
                    ErrorLog.CatchMessage(ex);
                }
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions the inner catch does
                // not handle. Rows of the shared Invoices_Released table whose is_released is
                // false are passed to UpdateInvReleased with 0, and the table is then emptied.
                // Field<bool> needs is_released to be non-null in every row.
                Invoices_Released.AsEnumerable().Where(r => !r.Field<bool>("is_released")).ToList().ForEach(r => UpdateInvReleased(r["ma_ct"].ToString().Trim(), r["stt_rec"].ToString().Trim(), 0));
                Invoices_Released.Clear();
            }
        }
    }
}
