/*
 * Reports the rows that failed import validation back to the user and decides whether the import
 * may go on. Each method receives a DataSet in which every table holds rows that broke one rule.
 * It hands each non-empty table to ShowError, or to ShowTrung in the loan case, together with a
 * column spec and a window title. The text is Vietnamese when StartupBase.M_LAN is "V" and English
 * otherwise. ShowError_CDSPDDCK identifies a table by the name of its first column, while
 * ShowError_CA01 and ShowError_FX01 identify it by its position. Each method returns false as soon
 * as any table had rows, and the two positional methods also fold in DmIsOverWrite(ds).
 */
using System;
using System.Data;
using System.Windows;
using SmErrorLib;
using DalnoLio;
using LorlaNor;
using Infragistics.Documents.Excel;
using System.Linq;

namespace ImportDataTest
{
    internal partial class C_ImportVoucher
    {
        /// <summary>
        /// Checks a cost-related import result set and returns true only if no recognised error
        /// table has rows. The tables can arrive in any order and any number, because each is
        /// matched by the name of its first column rather than by its index. For example, a set
        /// with an empty "trung" table and a "loai_yt" table of 3 rows shows only the loai_yt grid
        /// and returns false.
        /// </summary>
        static private bool ShowError_CDSPDDCK(DataSet ds)
        {
            // Starts as true and is only ever set to false. The loop never breaks early, so every
            // failing table is shown in one pass instead of stopping at the first.
            var IsNhapOK = true;
            foreach (DataTable dt in ds.Tables)
            {
                // Empty tables are skipped before dt.Columns[0] is read. A result table with no
                // rows may also have no columns, and indexing it would throw; an empty table also
                // means the rule passed.
                if (dt.Rows.Count == 0)
                {
                    continue;
                }
                // The first column's name is what tells the tables apart, so a query that reorders
                // its columns changes which case runs. A table whose first column matches no case
                // falls through the switch unreported and leaves IsNhapOK unchanged. Two tables
                // starting with the same column name are each shown.
                switch (dt.Columns[0].ColumnName)
                {
                    // "trung" leads the duplicate-rows table, which is shown with eight key
                    // columns so the user can see which unit, period, product, order, department,
                    // factor type and run repeat.
                    case "trung":
                        // The column spec is a semicolon-separated list of "column:H=Header"
                        // entries, and the same columns are named in both languages; only the
                        // header texts and title differ.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;loai_yt:H=Mã loại cp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;loai_yt:H=Factors type;lan:H=Times", "List data duplicate");
                        IsNhapOK = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(dt, "ma_sp:H=Product code", "List the product not in list product");
                        IsNhapOK = false;
                        break;
                    // Several cases show a second or third column besides the product code, so the
                    // user sees the order number or department that conflicts with how the product
                    // is costed.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        IsNhapOK = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        IsNhapOK = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        IsNhapOK = false;
                        break;
                    case "ma_sp_not_bpht":

                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        IsNhapOK = false;
                        break;

                    case "ma_sp_not_bpht1":

                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        IsNhapOK = false;
                        break;

                    case "loai_yt":

                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "loai_yt:H=Mã loại cp", "Danh sách loại cp không hợp lệ");
                        else
                            ShowError(dt, "loai_yt:H=Factors type", "List group of factors type is not valid");
                        IsNhapOK = false;
                        break;

                    case "ma_sp_not_sl_qd":

                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_sl_qd:H=Mã sản phẩm", "Danh sách mã sản phẩm không có số lượng quy đổi");
                        else
                            ShowError(dt, "ma_sp_not_sl_qd:H=Product code", "List cost of product has no convertible quantity");
                        IsNhapOK = false;
                        break;
                    // This case uses Equals, unlike the == used by the cases above, so a null
                    // StartupBase.M_LAN throws here, whereas == would simply pick the English
                    // branch.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        IsNhapOK = false;
                        break;
                }
            }
            // True means no recognised error table had rows.
            return IsNhapOK;
        }

        /// <summary>
        /// Checks a loan-contract import result set. Duplicates are handled through ShowTrung, and
        /// the tables at indexes 2 to 12 are each tied to one rule. A table that is present and
        /// non-empty is shown and makes the result false. The result also depends on
        /// DmIsOverWrite(ds), so the method can return false even when no error table has rows.
        /// </summary>
        static private bool ShowError_CA01(DataSet ds)
        {
            var Isgiong = true;
            // ShowTrung's result replaces the initial true rather than being ANDed with it; the
            // later checks can only lower it to false. It gets two specs: the first lists the loan
            // code, and the second pairs a code with the code nested in it.
            if (StartupBase.M_LAN.Equals("V"))
                Isgiong = ShowTrung(ds, "ma_ku:H=Mã Khế ước", "ma_ku_imex:H=Mã Khế ước;ma_ku_long:H=Mã Khế ước lồng");
            else
                Isgiong = ShowTrung(ds, "ma_ku:H=Loan contract code", "ma_ku_imex:H=Loan contract code;ma_ku_long:H=Duplicate loan contract code");

            // Each positional check first tests ds.Tables.Count, so a result set with fewer tables
            // raises no index error and simply treats the missing rules as passing. For example,
            // with Count = 5 only indexes 2 to 4 are read, and the checks for indexes 5 to 12 are
            // skipped.
            if ((ds.Tables.Count > 2) && (ds.Tables[2].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk:H=Tài khoản ngầm định", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[2], "tk:H=Account default", "These accounts are not included in the list of accounts");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 3) && (ds.Tables[3].Rows.Count > 0))
            {
                // Contracts whose repayment-date setting is invalid are shown with that setting
                // beside the contract code.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_ku:H=Mã Khế ước;tinh_tra:h=Tính ngày trả", "Danh sách khế ước khai báo không đúng tính ngày trả");
                else
                    ShowError(ds.Tables[3], "ma_ku:H=Loan contract code;tinh_tra:h=As of the date of payment", "List contractual right not to declare the return date");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 4) && (ds.Tables[4].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_ku:H=Mã Khế ước;ngay_ku1:h=Ngày vay", "Danh sách khế ước khai báo không đúng ngày vay");
                else
                    ShowError(ds.Tables[4], "ma_ku:H=Loan contract code;ngay_ku1:h=Loan date", "List contractual right not to declare the loan date");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 5) && (ds.Tables[5].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "ma_ku:H=Mã Khế ước;status:h=Trạng thái", "Danh sách khế ước khai báo không đúng trạng thái");
                else
                    ShowError(ds.Tables[5], "ma_ku:H=Loan contract code;status:h=Status", "List contractual right not to declare state");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 6) && (ds.Tables[6].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_ku:H=Mã Khế ước;status1:h=Trạng thái sử dụng", "Danh sách khế ước khai báo không đúng trạng thái sử dụng");
                else
                    ShowError(ds.Tables[6], "ma_ku:H=Loan contract code;status1:h=Status using", "List contractual status report improper use");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 7) && (ds.Tables[7].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_ku:H=Mã Khế ước;ma_kh:h=Mã khách", "Danh sách khế ước khai báo không đúng mã khách cho vay");
                else
                    ShowError(ds.Tables[7], "ma_ku:H=Loan contract code;ma_kh:h=Customer ID", "List Escrow guests declared incorrect code lender");
                Isgiong = false;
            }

            // Contracts whose currency code is wrong are shown with the code found on each
            // contract.
            if ((ds.Tables.Count > 8) && (ds.Tables[8].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "ma_ku:H=Mã Khế ước;ma_nt:H=Mã n.tệ", "Danh sách khế ước khai báo mã n.tệ không đúng");
                else
                    ShowError(ds.Tables[8], "ma_ku:H=Loan contract code;ma_nt:H=Currency", "List Escrow have not declared or Currency code Currency code is not correct");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 9) && (ds.Tables[9].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "ma_ku:H=Mã Khế ước;ma_hdm:H=Số đhm", "Danh sách số hđ mua không có trong danh sách hóa đơn mua");
                else
                    ShowError(ds.Tables[9], "ma_ku:H=Loan contract code;ma_hdm:H=PO No.", "List purchase numbers are not included in the invoice list");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 10) && (ds.Tables[10].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "ma_ku:H=Mã Khế ước;ma_hd:H=Số đhb", "Danh sách đơn hàng không có trong danh sách đơn hàng");
                else
                    ShowError(ds.Tables[10], "ma_ku:H=Loan contract code;ma_hd:H=PO No.", "List order is not in the order list");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 11) && (ds.Tables[11].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[11], "ma_ku:H=Mã Khế ước;ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[11], "ma_ku:H=Loan contract code;ma_vv:H=Project code", "List of project code is not in the list of projects");
                Isgiong = false;
            }

            // Contracts whose parent contract is not in the contract list are shown with that
            // parent code.
            if ((ds.Tables.Count > 12) && (ds.Tables[12].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "ma_ku:H=Mã Khế ước;ma_ku_me:H=Mã khế ước mẹ", "Danh sách khế ước mẹ không có trong danh mục khế ước");
                else
                    ShowError(ds.Tables[12], "ma_ku:H=Loan contract code;ma_ku_me:H=Parent contract code", "List of parent contracts is not in the list of contracts");
                Isgiong = false;
            }

            // DmIsOverWrite is placed on the left of && so it always runs. If Isgiong came first,
            // the short-circuit would skip DmIsOverWrite whenever an earlier check had failed. The
            // result is true only if both are true.
            Isgiong = DmIsOverWrite(ds) && Isgiong;

            // False if ShowTrung reported a problem, any checked table had rows, or DmIsOverWrite
            // returned false.
            return Isgiong;
        }

        /// <summary>
        /// Checks a tools-and-supplies import result set. Positions 0 to 20 are each tied to one
        /// rule: duplicate codes, nested codes, accounts, groups, types, departments, units,
        /// allocation types, fees and projects. Every present, non-empty table is shown, each one
        /// making the result false, and DmIsOverWrite(ds) is ANDed in at the end.
        /// </summary>
        static private bool ShowError_FX01(DataSet ds)
        {
            var Isgiong = true;

            // Unlike the loan method, checks start at index 0. The first two tables list codes
            // that appear more than once in the Excel data, one keyed by the tool code and one by
            // the parent tool code.
            if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_cc:H=Số thẻ", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_cc:H=T&S", "The same code from Excel data");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 1) && (ds.Tables[1].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_cc_me:H=Công cụ", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[1], "ma_cc_me:H=T&S", "The same code from Excel data");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 2) && (ds.Tables[2].Rows.Count > 0))
            {
                // Pairs of codes where one tool code is nested in another are shown in two
                // columns.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_cc_imex:H=Công cụ;ma_cc_long:H=Công cụ lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[2], "ma_cc_imex:H=T&S;ma_cc_long:H=Duplicate T&S", "Duplicate code");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 3) && (ds.Tables[3].Rows.Count > 0))
            {
                // The account entries carry an extra numeric field between the column name and
                // "H=". The Vietnamese spec names ten_tk while the English one names ten_tk2, so
                // each language reads a different name column from the same table.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk_cc:H=Tài khoản công cụ;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[3], "tk_cc:H=T&S account;ten_tk2:250:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 4) && (ds.Tables[4].Rows.Count > 0))
            {
                // The depreciation, expense and PH expense account tables at indexes 4 to 6 follow
                // the same pattern as the tool account table, each keyed by its own account
                // column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "tk_kh:H=Tài khoản khấu hao;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[4], "tk_kh:H=Depreciation account;ten_tk2:250:H=Account name", "List of no account in the accounts list");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 5) && (ds.Tables[5].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "tk_cp:H=Tài khoản chi phí;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[5], "tk_cp:H=Fee account;ten_tk2:250:H=Account name", "List of no account in the accounts list");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 6) && (ds.Tables[6].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "tk_cp_ph:H=Tài khoản chi phí;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[6], "tk_cp_ph:H=Fee account;ten_tk2:250:H=Account name", "List of no account in the accounts list");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 7) && (ds.Tables[7].Rows.Count > 0))
            {
                // Indexes 7 to 9 check the three tool-group levels in turn, each against its own
                // group list.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "nh_cc1:H=Nhóm Công cụ 1", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 1");
                else
                    ShowError(ds.Tables[7], "nh_cc1:H=T&S group 1", "The Tools Group is not in the list of Group 1");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 8) && (ds.Tables[8].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "nh_cc2:H=Nhóm Công cụ 2", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 2");
                else
                    ShowError(ds.Tables[8], "nh_cc2:H==T&S group 2", "The Tools Group is not in the list of Group 2");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 9) && (ds.Tables[9].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "nh_cc3:H=Nhóm Công cụ 3", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 3");
                else
                    ShowError(ds.Tables[9], "nh_cc3:H==T&S group 3", "The Tools Group is not in the list of Group 3");
                Isgiong = false;
            }

            if ((ds.Tables.Count > 10) && (ds.Tables[10].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "loai_cc:H=Loại công cụ", "Danh sách phân loại công cụ không có trong danh mục loại Công cụ");
                else
                    ShowError(ds.Tables[10], "loai_cc:H=tool type", "Tool type not exist in list");

                Isgiong = false;
            }


            // Tool increase/decrease codes not found in their list.
            if ((ds.Tables.Count > 11) && (ds.Tables[11].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[11], "ma_tg_cc:H=Mã tăng giảm công cụ", "Danh sách phân loại công cụ không có trong danh mục");
                else
                    ShowError(ds.Tables[11], "ma_tg_cc:H=Tool increase type", "Tool increase type not exist in list");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 12) && (ds.Tables[12].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "ma_bpcc:H=Bộ phân sử dụng", "Danh sách bộ phận sử dụng công cụ không có trong danh mục");
                else
                    ShowError(ds.Tables[12], "ma_bpcc:H=Using dept. ID", "Tool increase type not exist in list");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 13) && (ds.Tables[13].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[13], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                else
                    ShowError(ds.Tables[13], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name", "Unit code list is not in the list of Unit code");

                Isgiong = false;
            }

            // Index 14 checks the single tool-group column nh_cc, which is separate from the three
            // leveled group columns checked at indexes 7 to 9.
            if ((ds.Tables.Count > 14) && (ds.Tables[14].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[14], "nh_cc:H=Nhóm công cụ", "Danh sách nhóm công cụ không có trong danh mục nhóm công cụ");
                else
                    ShowError(ds.Tables[14], "nh_cc:H=T&S Group", "List of tool group is not in the list of tools");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 15) && (ds.Tables[15].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[15], "kieu_kh:H=Kiểu phân bổ", "Danh sách kiểu phân bổ không có trong danh mục kiểu phân bổ");
                else
                    ShowError(ds.Tables[15], "kieu_kh:H=Allocation type", "List of allocation type is not in the list of allocation type");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 16) && (ds.Tables[16].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[16], "ma_phi:H=Mã phí", "Danh sách mã phí không có trong danh mục mã phí");
                else
                    ShowError(ds.Tables[16], "ma_phi:H=Fee code", "List of fee code is not in the list of fee code");

                Isgiong = false;
            }

            // The PH variants (ma_bpht_ph at 17, ma_vv_ph at 19) are checked as their own tables,
            // separate from the plain department and project columns at 18 and 20.
            if ((ds.Tables.Count > 17) && (ds.Tables[17].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[17], "ma_bpht_ph:H=Bộ phận hạch toán", "Danh sách bộ phận hạch toán(PH) không có trong danh mục bộ phận hạch toán");
                else
                    ShowError(ds.Tables[17], "ma_bpht_ph:H=Accounting dept", "List of accounting dept(PH) is not in the list of accounting dept");

                Isgiong = false;
            }


            if ((ds.Tables.Count > 18) && (ds.Tables[18].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[18], "ma_bpht:H=Bộ phận hạch toán", "Danh sách bộ phận hạch toán không có trong danh mục bộ phận hạch toán");
                else
                    ShowError(ds.Tables[18], "ma_bpht:H=Accounting dept", "Danh sách bộ phận hạch toán không có trong danh mục bộ phận hạch toán");

                Isgiong = false;
            }

            if ((ds.Tables.Count > 19) && (ds.Tables[19].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[19], "ma_vv_ph:H=Mã dự án", "Danh sách mã dự án(PH) không có trong danh mục mã dự án");
                else
                    ShowError(ds.Tables[19], "ma_vv_ph:H=Project code", "List of project code(PH) is not in the list of project code");

                Isgiong = false;
            }


            if ((ds.Tables.Count > 20) && (ds.Tables[20].Rows.Count > 0))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[20], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục mã dự án");
                else
                    ShowError(ds.Tables[20], "ma_vv:H=Project code", "List of project code is not in the list of project code");

                Isgiong = false;
            }

            // As in the loan method, DmIsOverWrite sits left of && so it is evaluated even after
            // earlier failures.
            Isgiong = DmIsOverWrite(ds) && Isgiong;

            // True only if no checked table had rows and DmIsOverWrite(ds) returned true.
            return Isgiong;
        }


    }
}
