/*
 * Turns the validation lists produced for Excel imports into on-screen error lists. The imports
 * covered are opening balances, project phases, indirect project allocations, project codes and
 * accounts. Each ShowError_ method takes a DataSet whose tables arrive in a fixed order, one table
 * per kind of fault. For every non-empty table it calls ShowError with a column-to-header spec and
 * a title, in Vietnamese when StartupBase.M_LAN is "V" and in English otherwise. The methods keep
 * going after a hit, so every failing list is shown in one pass, and they return false if any list
 * was shown; the project-code and account variants also pass the DataSet to DmIsOverWrite and fold
 * its result in.
 */
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        #region Error CustomReport CO03, CO04, CO06, CO07, GL01, GL02
        /// <summary>
        /// Checks the CO03 opening-balance result. Tables 0 to 10 each hold one kind of fault:
        /// duplicates, unknown project, customer, account and unit codes, and years outside the
        /// opened book year. The rest are rows with both debit and credit, missing customer codes,
        /// and customer codes where none is tracked. A DataSet with fewer tables simply skips the
        /// later checks. Example: if only table 3 has two rows and its first column is tk, the
        /// account list is shown once and the method returns false.
        /// </summary>
        static bool ShowError_CO03(DataSet ds)
        {
            // Starts as true and only ever flips to false, and no check sets it back. One failing
            // table is enough to fail the whole result, and a DataSet with no tables returns true.
            bool b = true;
            // Three guards run in order. The Tables.Count test keeps ds.Tables[0] from throwing
            // when the DataSet is shorter, and the row test skips an empty list. The first column
            // must be named exactly "trung" (the == comparison is case-sensitive), so a table of
            // another shape at this index is not reported.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                // The language check is repeated in every branch, and only the spec and title text
                // change between the two calls. Spec entries are separated by semicolons, each
                // pairing a column name with the header text after H=.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS",
                        "Danh sách số dư trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account ;ma_vv:H=Project code;ma_kh:H=Cust ID;ma_dvcs:H=Unit code",
                        "The duplicate balance from Excel data");
                // There is no return here, so later tables are still checked and every failing
                // list is shown, not just the first.
                b = false;
            }            
            // Tables 1 to 3 each list codes missing from a catalog. The first-column test makes
            // sure the table at that index is the project, customer or account list before its
            // title is shown.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_vv")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Project code", "List of project code is not in the list of projects");
                b = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else
                    ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                b = false;
            }
           
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "tk")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                b = false;
            }

            // Tables 4, 5, 6 and 8 are reported on row count alone, without the first-column test
            // the other positions use. Any non-empty table at these positions counts as a fault.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[4], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[4], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                b = false;
            }

            // Per its title, this table lists years below the opened book year, shown under
            // nam_ngay_ky1. Table 8 uses nam_ngay_ky2 for years above it.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[5], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[5], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                b = false;
            }

            // Lists rows with both debit and credit balances entered. The spec adds amount columns
            // whose entries carry a third part after the header: N0 on the base amounts and N1 on
            // the foreign-currency ones.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;ma_dvcs:H=Mã ĐVCS", 
                        "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;ma_vv:H=Project code;ma_kh:H=Cust ID;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;ma_dvcs:H=Unit code", 
                        "Not allowed to enter simultaneously and outstanding balances");
                b = false;
            }            
            // Lists project codes that track balances by customer but have no customer code. The
            // check expects ma_vv_kh as the first column.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0 && ds.Tables[7].Columns[0].ColumnName == "ma_vv_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[7], "ma_vv_kh:H=Mã dự án;ma_kh:H=Mã khách hàng", 
                        "Không được bỏ trống mã khách hàng đối với mã dự án có theo dõi số dư theo khách hàng");
                else
                    ShowError(ds.Tables[7], "ma_vv_kh:H=Project code;ma_kh:H=Cust ID", 
                        "No customer is vacant code for code tracking projects according to customer balances");
                b = false;
            }          
            // Lists years above the opened book year, paired with table 5, which lists years below
            // it.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[8], "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                else
                    ShowError(ds.Tables[8], "nam_ngay_ky2:H=Year", "List of open windows in bigger");
                b = false;
            }

            // Tables 9 and 10 both expect ma_kh first, so the column test alone cannot tell them
            // apart. Their position in the DataSet decides which title and second column are
            // shown.
            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0 && ds.Tables[9].Columns[0].ColumnName == "ma_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[9], "ma_kh:H=Mã khách hàng;ma_vv:H=Mã dự án", 
                        "Danh sách dự án không theo dõi công nợ mà có nhập mã khách hàng");
                else
                    ShowError(ds.Tables[9], "ma_kh:H=Cust ID;ma_vv:H=Project code", 
                        "The list of projects does not track liabilities but the customer code is entered");
                b = false;
            }

            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0 && ds.Tables[10].Columns[0].ColumnName == "ma_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[10], "ma_kh:H=Mã khách hàng;tk:H=Tài khoản", 
                        "Danh sách tài khoản không phải tài khoản công nợ mà có nhập mã khách hàng");
                else
                    ShowError(ds.Tables[10], "ma_kh:H=Cust ID;tk:H=Account", 
                        "List of accounts that are not debited accounts but have a customer code");
                b = false;
            }

            // True only when none of the eleven positions produced a list.
            return b;
        }

        /// <summary>
        /// Same pattern for CO04 project phase balances, with five positions. These are duplicates
        /// keyed by year, project, phase and unit, then unknown project, phase and unit codes, then
        /// years below the opened book year. The index order differs from CO03: table 3 here is the
        /// unit list, while in CO03 it is the account list. The producer of the DataSet and this
        /// method must agree on the order.
        /// </summary>
        static bool ShowError_CO04(DataSet ds)
        {
            bool b = true;
            // Requires the "trung" first column like CO03. The header spec keys duplicates by
            // project and phase instead of account and customer.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[0], "nam:H=Năm;;ma_vv:H=Mã dự án;ma_gd:H=Mã giai đoạn;ma_dvcs:H=Mã ĐVCS", 
                        "Danh sách số dư trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;ma_vv:H=Project code;ma_gd:H=Phase Code;ma_dvcs:H=Unit code", 
                        "The duplicate balance from Excel data");
                b = false;
            }            
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_vv")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Project code", "List of project code is not in the list of projects");
                b = false;
            }           
            // Requires ma_gd as the first column so that only the phase-code list is shown under
            // this title.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_gd")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[2], "ma_gd:H=Mã giai đoạn", "Danh sách mã giai đoạn không có trong danh mục giai đoạn");
                else
                    ShowError(ds.Tables[2], "ma_gd:H=Phase Code", "List the phase code is not in the list of phase");
                b = false;
            }
           
            // Unit codes and years are checked on rows only; no column name is tested at positions
            // 3 and 4.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                b = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                b = false;
            }

            return b;
        }

        /// <summary>
        /// Checks CO06 indirect project allocations across eight positions. These are duplicate
        /// allocations and unknown direct and indirect project codes. Also listed are
        /// effective-from dates that are not a period start, effective-to dates that are not a
        /// period end, and to-dates not after from-dates. The last two positions hold codes that
        /// are not of the expected direct or indirect kind. Every position here is guarded by a
        /// first-column name, so a table whose first column differs is ignored even if it has rows.
        /// </summary>
        static bool ShowError_CO06(DataSet ds)
        {
            bool b = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[0], "ma_vv_gt:H=Mã dự án gián tiếp;ma_vv:H=Mã dự án trực tiếp;ngay_hl1:H=Hiệu lực từ ngày", 
                        "Danh sách các phân bổ dự án gián tiếp trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_vv_gt:H=Indirect project code;ma_vv:H=Direct project code;ngay_hl1:H=Effective from date", 
                        "List of duplicate indirect project allocations from Excel data");
                b = false;
            }            
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_vv")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án trực tiếp", "Danh sách mã dự án trực tiếp không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Direct project code", "List of direct project code is not in the list of projects");
                b = false;
            }           
            // Table 2 expects ma_vv_gt while table 1 expects ma_vv. Each check looks only at its
            // own index, so a list placed at another position is not shown.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_vv_gt")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[2], "ma_vv_gt:H=Mã dự án gián tiếp", "Danh sách mã dự án gián tiếp không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[2], "ma_vv_gt:H=Indirect project code", "List the direct project code is not in the list of projects");
                b = false;
            }            
            // Tables 3 and 4 each show one date column, ngay_hl1_dt or ngay_hl2_dt. Table 5 shows
            // the to and from dates side by side for the rows failing the to-after-from rule.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "ngay_hl1_dt")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[3], "ngay_hl1_dt:H=Hiệu lực từ ngày", "Danh sách ngày bắt đầu hiệu lực không phải là ngày đầu kỳ");
                else
                    ShowError(ds.Tables[3], "ngay_hl1_dt:H=Effective from date", "List of effective start dates that are not the first day of the period");
                b = false;
            }
            
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0 && ds.Tables[4].Columns[0].ColumnName == "ngay_hl2_dt")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[4], "ngay_hl2_dt:H=Hiệu lực đến ngày", "Danh sách ngày kết thúc hiệu lực không phải là ngày cuối kỳ");
                else
                    ShowError(ds.Tables[4], "ngay_hl2_dt:H=Effective to date", "List of effective to dates that are not the end day of the period");
                b = false;
            }
            
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Columns[0].ColumnName == "ngay_hl2_ss")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[5], "ngay_hl2_ss:H=Hiệu lực đến ngày;ngay_hl1_ss:H=Hiệu lực từ ngày", 
                        "Hiệu lực đến ngày phải lớn hơn hiệu lực từ ngày");
                else
                    ShowError(ds.Tables[5], "ngay_hl2_ss:H=Effective to date;ngay_hl1_ss:H=Effective from date", 
                        "Effective to date must be greater than effective from date");
                b = false;
            }
            
            // Tables 6 and 7 list codes whose project kind does not match the role they were
            // given: ma_vv_tt in the direct role and ma_vv_gt_tt in the indirect role.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0 && ds.Tables[6].Columns[0].ColumnName == "ma_vv_tt")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[6], "ma_vv_tt:H=Mã dự án trực tiếp", "Mã dự án trực tiếp không phải là dự án trực tiếp");
                else
                    ShowError(ds.Tables[6], "ma_vv_tt:H=Direct project code", "The direct project code is not an actual direct project.");
                b = false;
            }
          
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0 && ds.Tables[7].Columns[0].ColumnName == "ma_vv_gt_tt")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[7], "ma_vv_gt_tt:H=Mã dự án gián tiếp", "Mã dự án gián tiếp không phải là dự án gián tiếp");
                else
                    ShowError(ds.Tables[7], "ma_vv_gt_tt:H=Indirect project code", "The indirect project code is not an actual indirect project.");
                b = false;
            }
            
            // Returns true only when all eight lists were absent, empty or of another first-column
            // shape.
            return b;
        }       
        /// <summary>
        /// Shows the error lists for CO07, project codes. Table 0 lists duplicate codes and table 1
        /// pairs each code with a code nested inside it. DmIsOverWrite then receives the same
        /// DataSet, and the method returns true only when both lists are empty and it passes.
        /// </summary>
        static bool ShowError_CO07(DataSet ds)
        {
            // Same flag pattern as the other methods; here it collects only the two list checks
            // before DmIsOverWrite is folded in.
            bool b = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[0], "ma_vv:H=Mã dự án", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_vv:H=Project code", "The duplicate code from Excel data");
                b = false;
            }            
            // Unlike table 0, no first-column test is made here, so any non-empty table at index 1
            // is shown as the nesting list.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án;ma_vv_long:H=Mã dự án lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Project code;ma_vv_long:H=Duplicate project code", "The nested code");
                b = false;
            }
            // DmIsOverWrite is called before b is read, so it runs on every call even when a list
            // above already failed. Written as b && DmIsOverWrite(ds), it would be skipped by
            // short-circuit evaluation. Example: b is false and DmIsOverWrite returns true, so the
            // result is false.
            b = DmIsOverWrite(ds) && b;
            return b;
        }
        /// <summary>
        /// Checks the GL01 account import across seven positions. These are duplicate accounts,
        /// nesting or wrong parent accounts, bad account group and bad currency code. The rest are
        /// bad debit and credit booked-rate options and invalid dept. codes. None of these checks
        /// tests a column name, so any non-empty table at positions 0 to 6 is reported. The result
        /// is combined with DmIsOverWrite as in ShowError_CO07.
        /// </summary>
        static bool ShowError_GL01(DataSet ds)
        {
            bool b = true;
            // Table 0 is accepted on rows alone; in the other methods, position 0 must start with
            // a "trung" column.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[0], "tk:H=Tài khoản", "Danh sách tài khoản trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "tk:H=Account", "The duplicate accounts from Excel data");
                b = false;
            }
            
            // Rows show the imported account tk_imex beside its nested account tk_long and its
            // parent tk_me.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "tk_imex:H=Tài khoản;tk_long:H=Tài khoản lồng;tk_me:H=Tài khoản mẹ", 
                        "Danh sách tài khoản lồng nhau hay không đúng tài khoản mẹ");
                else
                    ShowError(ds.Tables[1], "tk_imex:H=Account;tk_long:H=Duplicate account;tk_me:H=Parent account", 
                        "These accounts are not properly nested or parent account");
                b = false;
            }            
            // Each row pairs the account with its group nh_tk0, covering both an undeclared and a
            // wrong group under one title.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[2], "tk_imex:H=Tài khoản;nh_tk0:H=Nhóm tài khoản", 
                        "Danh sách tài khoản chưa khai báo nhóm tài khoản hoặc nhóm tài khoản không đúng");
                else
                    ShowError(ds.Tables[2], "tk_imex:H=Account;nh_tk0:H=Account group", 
                        "The group declared no account or group of accounts not properly account");
                b = false;
            }

            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[3], "tk_imex:H=Tài khoản;ma_nt:H=Mã n.tệ", "Danh sách tài khoản chưa khai báo mã n.tệ hoặc mã n.tệ không đúng");
                else
                    ShowError(ds.Tables[3], "tk_imex:H=Account;ma_nt:H=Currency", "These accounts have not declared or Currency code Currency code is not correct");
                b = false;
            }
            
            // Tables 4 and 5 mirror each other for the debit option loai_cl_no and the credit
            // option loai_cl_co. Both also list ma_nt next to the account.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[4], "tk_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_no:H=PP tính tggs nợ", 
                        "Danh sách tài khoản chưa khai báo PP tính tggs nợ hoặc PP tính tggs nợ không đúng");
                else
                    ShowError(ds.Tables[4],
                        "tk_imex:H=Account;ma_nt:H=Currency;loai_cl_no:H=Dr. booked rate calc. option", 
                        "These accounts have not declared the percentage method or book value method of calculating debt ratio is not correct book value of debt");
                b = false;
            }            
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[5], "tk_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_co:H=PP tính tggs có", 
                        "Danh sách tài khoản chưa khai báo PP tính tggs có hoặc PP tính tggs có không đúng");
                else
                    ShowError(ds.Tables[5],
                        "tk_imex:H=Account;ma_nt:H=Currency;loai_cl_co:H=Cr. booked rate calc. option", 
                        "These accounts have not declared the percentage method or book value method of recording the rates have not right");
                b = false;
            }
            
            // Last list before DmIsOverWrite; an invalid ma_bpht here fails the result like any
            // other table.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[6], "tk_imex:H=Tài khoản;ma_bpht:H=Mã bpht", "Danh sách tài khoản có mã bpht không hợp lệ");
                else
                    ShowError(ds.Tables[6], "tk_imex:H=Account;ma_bpht:H=Dept. code", "These accounts have dept. code is not valid");
                b = false;
            }
            
            // DmIsOverWrite receives the same DataSet, and its result also must pass.
            b = DmIsOverWrite(ds) && b;
            return b;
        }

        /// <summary>
        /// Checks GL02 account opening balances across nine positions. These are duplicates by
        /// year, account and unit, unknown or summary accounts, debt accounts, unknown unit codes,
        /// and years below and above the opened book year. Three balance checks follow. Only table
        /// 0 is tested for a column name; from table 1 on, a non-empty table is enough. Unlike CO07
        /// and GL01, no DmIsOverWrite call is made.
        /// </summary>
        static bool ShowError_GL02(DataSet ds)
        {
            bool b = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_dvcs:H=Mã ĐVCS", 
                        "Danh sách số dư trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_dvcs:H=Unit code", 
                        "The duplicate balance from Excel data");
                b = false;
            }            
            // The account list here is checked on rows only. Table 2 uses the same single tk
            // column but a different title.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[1], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[1], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                b = false;
            }            
            // Per the title, this lists accounts that are debt accounts. Table 1 separately lists
            // accounts that are unknown or summary accounts.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[2], "tk:H=Tài khoản", "Danh sách tài khoản là tài khoản công nợ");
                else
                    ShowError(ds.Tables[2], "tk:H=Account", "List the financial account liabilities");
                b = false;
            }
            
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                b = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                b = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[5], "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                else
                    ShowError(ds.Tables[5], "nam_ngay_ky2:H=Year", "List of open windows in bigger");
                b = false;
            }

            // Tables 6, 7 and 8 use the same ten balance columns: period-opening and year-opening
            // debit and credit, in base and foreign currency. Tables 6 and 7 differ only in title,
            // marking rows with both sides entered and rows whose year and period opening fall on
            // different sides.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", 
                        "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", 
                        "Not allowed to enter simultaneously and outstanding balances");
                b = false;
            }
            
            // Per the title, rows whose year-opening and period-opening balances are not both
            // debit or both credit.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[7], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", 
                        "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                else
                    ShowError(ds.Tables[7], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", 
                        "Opening balance, beginning balance to the debt or is there");
                b = false;
            }

            // The final check: per the Vietnamese title, rows carrying foreign-currency balances
            // on an account that is not a currency account.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) 
                    ShowError(ds.Tables[8], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", 
                        "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                else
                    ShowError(ds.Tables[8], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", 
                        "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                b = false;
            }
            // False if any of the nine lists had rows; an empty or shorter DataSet returns true.
            return b;
        }
        #endregion
    }
}
