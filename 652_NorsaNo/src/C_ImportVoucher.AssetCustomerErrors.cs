/*
 * Reports the validation results of spreadsheet imports for loan contracts (CA01), tools (FX01),
 * fixed assets (FA01), customers (AP01) and customer groups (AP02), with one static method per
 * import type. Each method receives a DataSet whose tables hold, by position, the rows that failed
 * one kind of check. Every non-empty table is shown through ShowError or ShowTrung with a column
 * spec and a title, in Vietnamese when StartupBase.M_LAN is "V" and in English for any other
 * value. A method returns true only when none of its error tables had rows. AP01 can also end with
 * a dialog and a stored procedure call when the user chooses to continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.SqlClient;
using JalroTra;


namespace NorsaNo
{
    internal partial class C_ImportVoucher
    {
        /// <summary>
        /// Checks the loan-contract import result. ShowTrung reports the duplicate and nested codes
        /// and sets the starting result. Tables 2 to 7 then each hold one failed check: unknown
        /// default accounts, wrong payment-date rule, loan date, status, usage status and lender
        /// customer code. Every table is checked even after a failure, so the user sees all error
        /// lists in one pass, and the result is false if any of them had rows.
        /// </summary>
        private static bool ShowError_CA01(DataSet ds)
        {
            // This true is replaced by the ShowTrung result straight away; it only marks the "no
            // errors" default.
            bool
                e = true;

            // Both branches pass the same column names, ma_ku, ma_ku_imex and ma_ku_long, and
            // differ only in header text, so ShowTrung reads the same table shape in either
            // language.
            if (StartupBase.M_LAN.Equals("V"))
                e = ShowTrung(ds, "ma_ku:H=Mã Khế ước",
                    "ma_ku_imex:H=Mã Khế ước;ma_ku_long:H=Mã Khế ước lồng");
            else
                e = ShowTrung(ds, "ma_ku:H=Loan contract code",
                    "ma_ku_imex:H=Loan contract code;ma_ku_long:H=Duplicate loan contract code");

            // The Count guard lets a shorter DataSet skip this check instead of throwing, and an
            // empty table means the check passed. Example: with 3 tables, where table 2 has 4
            // rows, one list of 4 accounts is shown, the result becomes false, and the checks for
            // tables 3 to 7 are skipped by their own guards.
            if (ds.Tables.Count > 2
                && ds.Tables[2].Rows.Count > 0)
            {
                // The spec string is a semicolon-separated list of entries, each a column name
                // followed by its header after H=; here only tk is listed.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2],
                        "tk:H=Tài khoản ngầm định",
                        "Những tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[2],
                        "tk:H=Account default",
                        "These accounts are not included in the list of accounts");
                // The result is cleared, but the method goes on, so the later error tables are
                // still shown.
                e = false;
            }

            if (ds.Tables.Count > 3
                && ds.Tables[3].Rows.Count > 0)
            {
                // Two columns are listed, so each row shows both the contract code and the
                // tinh_tra value that failed the check.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3],
                        "ma_ku:H=Mã Khế ước;tinh_tra:h=Tính ngày trả",
                        "Danh sách khế ước khai báo không đúng tính ngày trả");
                else
                    ShowError(ds.Tables[3],
                        "ma_ku:H=Loan contract code;tinh_tra:h=As of the date of payment",
                        "List contractual right not to declare the return date");
                e = false;
            }

            // Same pattern for the loan date, with ngay_ku1 shown next to the contract code.
            if (ds.Tables.Count > 4
                && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_ku:H=Mã Khế ước;ngay_ku1:h=Ngày vay",
                        "Danh sách khế ước khai báo không đúng ngày vay");
                else
                    ShowError(ds.Tables[4], "ma_ku:H=Loan contract code;ngay_ku1:h=Loan date",
                        "List contractual right not to declare the loan date");
                e = false;
            }

            // Same pattern for the contract status column.
            if (ds.Tables.Count > 5
                && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "ma_ku:H=Mã Khế ước;status:h=Trạng thái",
                        "Danh sách khế ước khai báo không đúng trạng thái");
                else
                    ShowError(ds.Tables[5], "ma_ku:H=Loan contract code;status:h=Status",
                        "List contractual right not to declare state");
                e = false;
            }

            // Same pattern for the usage status, which is a separate column, status1.
            if (ds.Tables.Count > 6
                && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6],"ma_ku:H=Mã Khế ước;status1:h=Trạng thái sử dụng",
                        "Danh sách khế ước khai báo không đúng trạng thái sử dụng");
                else
                    ShowError(ds.Tables[6], "ma_ku:H=Loan contract code;status1:h=Status using",
                        "List contractual status report improper use");
                e = false;
            }

            // Same pattern for the customer code stored on the contract.
            if (ds.Tables.Count > 7
                && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_ku:H=Mã Khế ước;ma_kh:h=Mã khách",
                        "Danh sách khế ước khai báo không đúng mã khách cho vay");
                else
                    ShowError(ds.Tables[7], "ma_ku:H=Loan contract code;ma_kh:h=Customer ID",
                        "List Escrow guests declared incorrect code lender");
                e = false;
            }

            // True only if ShowTrung returned true and tables 2 to 7 were absent or empty.
            return e;
        }

        /// <summary>
        /// Checks the tool import result without ShowTrung. Tables 0 and 1 hold codes repeated in
        /// the spreadsheet data, table 2 nested codes, and tables 3 to 5 tool, depreciation and
        /// expense accounts that failed the chart check. Tables 6 to 8 hold the three group
        /// catalogs, 9 the tool type, 10 the increase/decrease code, 11 the using department, 12
        /// the unit code and 13 the tool group. Each non-empty table is shown and clears the
        /// result.
        /// </summary>
        private static bool ShowError_FX01(DataSet ds)
        {
            bool
                e = true;

            // Table 0 lists each repeated ma_cc together with lan, whose header names it as the
            // repeated line numbers.
            if (ds.Tables.Count > 0
                && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_cc:H=Số thẻ;lan:H=Số dòng bị trùng", 
                        "Những mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_cc:H=T&S;lan:H=Duplicate line numbers",
                        "The same code from Excel data");
                e = false;
            }

            // Table 1 has the same shape as table 0 but keys on ma_cc_me.
            if (ds.Tables.Count > 1
                && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_cc_me:H=Công cụ;lan:H=Số dòng bị trùng", 
                        "Những mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[1], "ma_cc_me:H=T&S;lan:H=Duplicate line numbers", 
                        "The same code from Excel data");
                e = false;
            }

            // Each row pairs the imported code, ma_cc_imex, with the code it nests with,
            // ma_cc_long.
            if (ds.Tables.Count > 2
                && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_cc_imex:H=Công cụ;ma_cc_long:H=Công cụ lồng", 
                        "Những mã lồng nhau");
                else
                    ShowError(ds.Tables[2], "ma_cc_imex:H=T&S;ma_cc_long:H=Duplicate T&S",
                        "Duplicate code");
                e = false;
            }

            if (ds.Tables.Count > 3
                && ds.Tables[3].Rows.Count > 0)
            {
                // The Vietnamese spec shows ten_tk, while the English one shows ten_tk2, so the
                // error table is expected to carry both name columns for either language to show a
                // name.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk_cc:H=Tài khoản công cụ;ten_tk:250:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[3], "tk_cc:H=T&S account;ten_tk2:250:H=Account name",
                        "List of no account in the chart of accounts or consolidated accounts");
                e = false;
            }

            if (ds.Tables.Count > 4
                && ds.Tables[4].Rows.Count > 0)
            {
                // The depreciation-account check has the same two-name-column shape as the
                // tool-account check above.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "tk_kh:H=Tài khoản khấu hao;ten_tk:250:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[4], "tk_kh:H=Depreciation account;ten_tk2:250:H=Account name",
                        "List of no account in the accounts list");
                e = false;
            }

            if (ds.Tables.Count > 5
                && ds.Tables[5].Rows.Count > 0)
            {
                // The expense-account check has the same two-name-column shape as the two account
                // checks above.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "tk_cp:H=Tài khoản chi phí;ten_tk:250:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[5], "tk_cp:H=Fee account;ten_tk2:250:H=Account name",
                        "List of no account in the accounts list");
                e = false;
            }

            if (ds.Tables.Count > 6
                && ds.Tables[6].Rows.Count > 0)
            {
                // Tables 6, 7 and 8 are the same check against group catalogs 1, 2 and 3, each
                // reporting a single column, nh_cc1, nh_cc2 or nh_cc3.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nh_cc1:H=Nhóm Công cụ 1", 
                        "Những Nhóm Công cụ không có trong danh mục Nhóm Công cụ 1");
                else
                    ShowError(ds.Tables[6], "nh_cc1:H=T&S group 1",
                        "The Tools Group is not in the list of Group 1");
                e = false;
            }

            if (ds.Tables.Count > 7
                && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "nh_cc2:H=Nhóm Công cụ 2", 
                        "Những Nhóm Công cụ không có trong danh mục Nhóm Công cụ 2");
                else
                    ShowError(ds.Tables[7], "nh_cc2:H==T&S group 2",
                        "The Tools Group is not in the list of Group 2");
                e = false;
            }

            if (ds.Tables.Count > 8
                && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "nh_cc3:H=Nhóm Công cụ 3", 
                        "Những Nhóm Công cụ không có trong danh mục Nhóm Công cụ 3");
                else
                    ShowError(ds.Tables[8], "nh_cc3:H==T&S group 3",
                        "The Tools Group is not in the list of Group 3");
                e = false;
            }

            if (ds.Tables.Count > 9
                && ds.Tables[9].Rows.Count > 0)
            {
                // Unknown tool types, one loai_cc column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "loai_cc:H=Loại công cụ", 
                        "Những phân loại công cụ không có trong danh mục loại Công cụ");
                else
                    ShowError(ds.Tables[9], "loai_cc:H=tool type",
                        "Tool type not exist in list");
                e = false;
            }

            if (ds.Tables.Count > 10
                && ds.Tables[10].Rows.Count > 0)
            {
                // Unknown increase/decrease codes, in the ma_tg_cc column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "ma_tg_cc:H=Mã tăng giảm công cụ", 
                        "Những phân loại công cụ không có trong danh mục");
                else
                    ShowError(ds.Tables[10], "ma_tg_cc:H=Tool increase type",
                        "Tool increase type not exist in list");
                e = false;
            }

            if (ds.Tables.Count > 11
                && ds.Tables[11].Rows.Count > 0)
            {
                // Unknown using-department codes, in the ma_bpcc column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[11], "ma_bpcc:H=Bộ phân sử dụng", 
                        "Những bộ phận sử dụng công cụ không có trong danh mục");
                else
                    ShowError(ds.Tables[11], "ma_bpcc:H=Using dept. ID",
                        "Tool increase type not exist in list");
                e = false;
            }

            if (ds.Tables.Count > 12
                && ds.Tables[12].Rows.Count > 0)
            {
                // Unknown unit codes, with code and name columns that are the same in both
                // languages.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", 
                        "Danh sách mã đvcs không có trong danh mục đvcs");
                else
                    ShowError(ds.Tables[12], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name",
                        "Unit code list is not in the list of Unit code");
                e = false;
            }

            if (ds.Tables.Count > 13
                && ds.Tables[13].Rows.Count > 0)
            {
                // Unknown tool groups, in the nh_cc column, which is separate from the three
                // numbered group columns above.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[13], "nh_cc:H=Nhóm công cụ", 
                        "Danh sách nhóm công cụ không có trong danh mục nhóm công cụ");
                else
                    ShowError(ds.Tables[13], "nh_cc:H=T&S Group",
                        "List of tool group is not in the list of tools");
                e = false;
            }

            // True only if tables 0 to 13 were all absent or empty.
            return e;
        }

        /// <summary>
        /// Checks the fixed-asset import result over up to 17 tables. Table 0 holds card numbers
        /// repeated in the spreadsheet data and table 1 nested card numbers. Tables 2 to 4 hold
        /// asset, depreciation and expense accounts missing from the chart or consolidated, and 5
        /// to 7 the three asset group catalogs. Then come 8 unit code, 9 asset type, 10 increase
        /// reason, 11 using department, 12 capital source, 13 asset group, 14 project code, 15 the
        /// bpht code and 16 fee code.
        /// </summary>
        private static bool ShowError_FA01(DataSet ds)
        {
            bool
                e = true;

            if (ds.Tables.Count > 0
                && ds.Tables[0].Rows.Count > 0)
            {
                // Each row gives the repeated so_the_ts and lan, whose header names it as the
                // repeated line numbers.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "so_the_ts:H=Số thẻ tài sản;lan:H=Số dòng bị trùng", 
                        "Những mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "so_the_ts:H=FA card no.;lan:H=Number of duplicate lines",
                        "The duplicate code from Excel data");
                e = false;
            }

            if (ds.Tables.Count > 1
                && ds.Tables[1].Rows.Count > 0)
            {
                // Each row pairs the imported card number with the card number it nests with.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "so_the_ts_imex:H=Số thẻ tài sản;so_the_ts_long:H=Số thẻ tài sản lồng", 
                        "Những mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "so_the_ts_imex:H=FA card no.;so_the_ts_long:H=Duplicate FA card no.",
                    "Duplicate code");
                e = false;
            }

            if (ds.Tables.Count > 2
                && ds.Tables[2].Rows.Count > 0)
            {
                // As in the tool checks, English reads ten_tk2 and Vietnamese reads ten_tk, so
                // tables 2 to 4 are expected to carry both name columns.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk_ts:H=Tài khoản tài sản;ten_tk:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_ts:H=Asset account;ten_tk2:H=Account name",
                        "List of no account in the chart of accounts or consolidated accounts");
                e = false;
            }

            if (ds.Tables.Count > 3
                && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk_kh:H=Tài khoản khấu hao;ten_tk:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[3], "tk_kh:H=Depreciation account;ten_tk2:H=Account name",
                        "List of no account in the chart of accounts or consolidated accounts");
                e = false;
            }

            if (ds.Tables.Count > 4
                && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "tk_cp:H=Tài khoản chi phí;ten_tk:H=Tên tài khoản", 
                        "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[4], "tk_cp:H=Fee account;ten_tk2:H=Account name",
                        "List of no account in the chart of accounts or consolidated accounts");
                e = false;
            }

            if (ds.Tables.Count > 5
                && ds.Tables[5].Rows.Count > 0)
            {
                // These group specs put ":150" after the header text, unlike the other specs; it
                // is kept the same in both languages.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nh_ts1:H=Phân nhóm tài sản 1:150", 
                        "Những phân nhóm tài sản không có trong danh mục phân nhóm tài sản 1");
                else
                    ShowError(ds.Tables[5], "nh_ts1:H=Asset group 1:150",
                        "The Group has no assets in the portfolio Group of assets 1");
                e = false;
            }

            if (ds.Tables.Count > 6
                && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nh_ts2:H=Phân nhóm tài sản 2:150", 
                        "Những phân nhóm tài sản không có trong danh mục phân nhóm tài sản 2");
                else
                    ShowError(ds.Tables[6], "nh_ts2:H=Asset group 2:150",
                        "The Group has no assets in the portfolio Group of assets 2");
                e = false;
            }

            if (ds.Tables.Count > 7
                && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "nh_ts3:H=Phân nhóm tài sản 3:150", 
                        "Những phân nhóm tài sản không có trong danh mục phân nhóm tài sản 3");
                else
                    ShowError(ds.Tables[7], "nh_ts3:H=Asset group 3:150",
                        "The Group has no assets in the portfolio Group of assets 3");
                e = false;
            }

            if (ds.Tables.Count > 8
                && ds.Tables[8].Rows.Count > 0)
            {
                // The unit-code check uses the same spec and titles as the tool import's unit-code
                // check.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", 
                        "Danh sách mã đvcs không có trong danh mục đvcs");
                else
                    ShowError(ds.Tables[8], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name",
                        "Unit code list is not in the list of Unit code");
                e = false;
            }

            if (ds.Tables.Count > 9
                && ds.Tables[9].Rows.Count > 0)
            {
                // Unknown asset types, in the loai_ts column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "loai_ts:H=Loại tài sản", 
                        "Danh sách loại tài sản không có trong danh mục phân loại tài sản");
                else
                    ShowError(ds.Tables[9], "loai_ts:H=Asset type",
                        "List of assets not in the catalog asset");
                e = false;
            }

            if (ds.Tables.Count > 10
                && ds.Tables[10].Rows.Count > 0)
            {
                // Unknown increase reasons, in the ma_tg_ts column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "ma_tg_ts:H=Lý do tăng", 
                        "Danh sách lý do tăng không có trong danh mục lý do tăng giảm tài sản");
                else
                    ShowError(ds.Tables[10], "ma_tg_ts:H=Increasing reason",
                        "Increasing list of reasons not included in the list of reasons for increasing or decreasing asset");
                e = false;
            }

            if (ds.Tables.Count > 11
                && ds.Tables[11].Rows.Count > 0)
            {
                // Unknown using departments, in the ma_bpts column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[11], "ma_bpts:H=Bộ phận sử dụng", 
                        "Danh sách bộ phận sử dụng không có trong danh mục bộ phận sử dụng tài sản");
                else
                    ShowError(ds.Tables[11], "ma_bpts:H=Using department",
                        "List of no use in the parts catalog uses assets");
                e = false;
            }

            if (ds.Tables.Count > 12
                && ds.Tables[12].Rows.Count > 0)
            {
                // Unknown capital source codes, in the ma_nv column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "ma_nv:H=Nguồn vốn", 
                        "Danh sách nguồn vốn không có trong danh mục nguồn vốn");
                else
                    ShowError(ds.Tables[12], "ma_nv:H=Capital",
                        "List of categories which are not included in capital");
                e = false;
            }

            if (ds.Tables.Count > 13
                && ds.Tables[13].Rows.Count > 0)
            {
                // Unknown asset groups, in the nh_ts column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[13], "nh_ts:H=Nhóm tài sản", 
                        "Danh sách nhóm tài sản không có trong danh mục nhóm tài sản");
                else
                    ShowError(ds.Tables[13], "nh_ts:H=FA Group",
                        "List of asset group is not in the list of group assets");
                e = false;
            }

            if (ds.Tables.Count > 14
                && ds.Tables[14].Rows.Count > 0)
            {
                // Unknown project codes, in the ma_vv column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[14], "ma_vv:H=Mã dự án", 
                        "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[14], "ma_vv:H=Project code",
                        "List of project code is not in the list of project");
                e = false;
            }

            if (ds.Tables.Count > 15
                && ds.Tables[15].Rows.Count > 0)
            {
                // Unknown bpht codes; the English header text differs from the Vietnamese one, but
                // both read the same ma_bpht column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[15], "ma_bpht:H=Mã bpht", 
                        "Danh sách mã bpht không có trong danh mục bpht");
                else
                    ShowError(ds.Tables[15], "ma_bpht:H=Dept. ID",
                        "List code of Department doesn't exist in the list of Department");
                e = false;
            }

            if (ds.Tables.Count > 16
                && ds.Tables[16].Rows.Count > 0)
            {
                // Unknown fee codes, in the ma_phi column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[16], "ma_phi:H=Mã phí", 
                        "Danh sách mã phí không có trong danh mục phí");
                else
                    ShowError(ds.Tables[16], "ma_phi:H=Fee code",
                        "List of fee code is not in the list of fee");
                e = false;
            }

            // True only if tables 0 to 16 were all absent or empty.
            return e;
        }

        /// <summary>
        /// Checks the customer import result. The specs and titles come from GetImexMessage, keyed
        /// by language, "AP01" and a three-digit code; index 0 fills the spec position of ShowError
        /// and index 1 the title. Table 9 holds customers already in the catalog and is not a plain
        /// error. The user decides in a dialog, and choosing to continue runs a stored procedure.
        /// </summary>
        private static bool ShowError_AP01(DataSet ds)
        {
            bool
                e = true;

            // ShowTrung reports tables 0 and 1 itself. Its result is the starting value here, so
            // the initial true is overwritten at once. The later tables can only turn the result
            // false.
            e = ShowTrung(ds, GetImexMessage(StartupBase.M_LAN, "AP01", "001", 0),
                GetImexMessage(StartupBase.M_LAN, "AP01", "001", 1));
            // Tables 2 to 8 repeat this pattern, and each code matches its table index; for
            // example, table 5 uses code "005".
            if (ds.Tables.Count > 2
                && ds.Tables[2].Rows.Count > 0)
            {
                ShowError(ds.Tables[2], GetImexMessage(StartupBase.M_LAN, "AP01", "002", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "002", 1));
                e = false;
            }

            if (ds.Tables.Count > 3
                && ds.Tables[3].Rows.Count > 0)
            {
                ShowError(ds.Tables[3], GetImexMessage(StartupBase.M_LAN, "AP01", "003", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "003", 1));
                e = false;
            }

            if (ds.Tables.Count > 4
                && ds.Tables[4].Rows.Count > 0)
            {
                ShowError(ds.Tables[4], GetImexMessage(StartupBase.M_LAN, "AP01", "004", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "004", 1));
                e = false;
            }

            if (ds.Tables.Count > 5
                && ds.Tables[5].Rows.Count > 0)
            {
                ShowError(ds.Tables[5], GetImexMessage(StartupBase.M_LAN, "AP01", "005", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "005", 1));
                e = false;
            }

            if (ds.Tables.Count > 6
                && ds.Tables[6].Rows.Count > 0)
            {
                ShowError(ds.Tables[6], GetImexMessage(StartupBase.M_LAN, "AP01", "006", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "006", 1));
                e = false;
            }

            if (ds.Tables.Count > 7
                && ds.Tables[7].Rows.Count > 0)
            {
                ShowError(ds.Tables[7], GetImexMessage(StartupBase.M_LAN, "AP01", "007", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "007", 1));
                e = false;
            }

            if (ds.Tables.Count > 8
                && ds.Tables[8].Rows.Count > 0)
            {
                ShowError(ds.Tables[8], GetImexMessage(StartupBase.M_LAN, "AP01", "008", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "008", 1));
                e = false;
            }

            // Table 9 is checked last, so e already reflects every other check when the user's
            // answer is weighed below.
            if (ds.Tables.Count > 9
                && ds.Tables[9].Rows.Count > 0)
            {

                // ss is the column spec and st the title; the English spec reads ten_kh2 instead
                // of ten_kh, so the table is expected to carry both name columns.
                string
                    ss = "", st = "";
                if (StartupBase.M_LAN.Equals("V"))
                {
                    ss = "stt:45:h=Stt:N;ma_kh:100:h=Mã khách;ten_kh:250:h=Tên khách";
                    st = "Danh sách khách hàng đã có trong danh mục khách hàng";
                }
                else
                {
                    ss = "stt:45:h=No.:N;ma_kh:100:h=Customer code;ten_kh2:250:h=Customer name";
                    st = "List the cust ID exists in the list of customers";
                }
                (StartUp.waiting as Window).Topmost = false;
                // The waiting window was made non-topmost just above, so it cannot stay in front
                // of this modal dialog. frmShow takes the table, then the title, then the spec,
                // which is a different order from ShowError's table, spec and title.
                frmShow
                    frm = new frmShow(ds.Tables[9], st, ss);
                (frm as Window).ShowDialog();
                // The existing customers are kept, and the result becomes true, only when no
                // earlier table blocked the import and the user chooses to continue.
                if (e && frm.isContinute)
                {
                    //thực hiện giữ nguyên khách cũ
                    SqlConnection

                        sqlCon = new SqlConnection(GetConnectionString(500000));
                    // A connection is opened only on the continue path, so the procedure runs at
                    // most once per call.
                    sqlCon.Open();
                    SqlCommand cmd = new SqlCommand();
                    // The ";2" suffix selects numbered procedure 2 of the norsanokh group in SQL
                    // Server; it receives the user, ChepDe and the current unit code.
                    cmd.CommandText = "EXEC [norsanokh];2 @user_id, @chep_de, @ma_dvcs";
                    // A null user id or ChepDe is sent as DBNull, because a parameter whose Value
                    // is null counts as not supplied, and the procedure call would then fail.
                    cmd.Parameters.AddWithValue("@user_id", (object)StartUp._User_id ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@chep_de", (object)ChepDe ?? DBNull.Value);
                    // The unit code is trimmed before it is sent, and it has no null fallback,
                    // unlike the two values above.
                    cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                    cmd.Connection = sqlCon;
                    // CommandTimeout is measured in seconds.
                    cmd.CommandTimeout = 600000;
                    cmd.ExecuteNonQuery();
                    sqlCon.Close();

                    // This only confirms the current value, since the branch is entered only when
                    // e is already true. Declining, or any earlier failure, makes the result
                    // false, even though the dialog was still shown.
                    e = true;
                }
                else
                    e = false;
            }
            // Without a non-empty table 9, this is the result of tables 0 to 8; with one, true
            // means there were no earlier errors and the user continued.
            return e;
        }
        /// <summary>
        /// Checks the customer-group import result. Tables 0 and 1 count as errors only when their
        /// first column is loai_nh. A result set of another shape is not reported, even if it has
        /// rows.
        /// </summary>
        private static bool ShowError_AP02(DataSet ds)
        {
            bool
                e = true;

            // Example: if table 0 has 3 rows but its first column is not loai_nh, nothing is shown
            // and the result stays true.
            if (ds.Tables.Count > 0
                && ds.Tables[0].Rows.Count > 0
                && (ds.Tables[0].Columns[0] as DataColumn).ColumnName == "loai_nh")
            {
                // Only the spec comes from GetImexMessage, with code "000"; the title is fixed
                // English text in both languages.
                ShowError(ds.Tables[0], GetImexMessage(StartupBase.M_LAN, "AP02", "000", 0),
                    "Duplicate customer group data in Excel");
                e = false;
            }

            if (ds.Tables.Count > 1
                && ds.Tables[1].Rows.Count > 0
                && (ds.Tables[1].Columns[0] as DataColumn).ColumnName == "loai_nh")
            {
                // Table 1 lists group types that failed validation, in the single loai_nh column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "loai_nh:H=Loại nhóm", "Loại nhóm khách hàng không hợp lệ");
                else
                    ShowError(ds.Tables[1], "loai_nh:H=Group type",
                        "Type an invalid customer group");
                e = false;
            }

            // True unless table 0 or table 1 passed both its loai_nh test and its row test.
            return e;
        }
    }
}
