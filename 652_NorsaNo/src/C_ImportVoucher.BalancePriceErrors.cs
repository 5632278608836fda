/*
 * Reports validation results for spreadsheet imports: each method takes a DataSet whose tables
 * list rows that failed one check, and shows each non-empty table under a Vietnamese or English
 * caption chosen by StartupBase.M_LAN. AP03, AP04, CO01 and CO03 find tables by position, and some
 * slots also check the first column name. AP05, AP06, AR06 and AP07 find them by first column
 * name, in any order. None of them stops at the first problem, so one call can open several error
 * views. CO01 can also write to the database after asking the user, and CO02 passes all of its
 * work to ShowTrung.
 */
using Sm.Lib;
using Sm.Lib.Imex;
using Sm.Lib.Security;
using Sm.Report;
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        #region [Biến]

        
        #region [ShowError_AP03]
        /// <summary>
        /// Reads up to nine tables by position. Slots 0 to 2 count only when the table's first
        /// column has the expected name ("trung", "kh0", "tk0"), while slots 3 to 8 count whenever
        /// they have rows. An empty DataSet, or one whose tables are all empty, returns true.
        /// Example: three tables where only table 1 has two rows and its first column is "kh0"
        /// gives one ShowError call for the customer list and a result of false.
        /// </summary>
        private static bool ShowError_AP03(DataSet ds)
        {
            bool isContinute = true;
            // The column-name test means a non-empty table at slot 0 with some other first column
            // is skipped without a message and does not block the import.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                // ShowError gets the table, a semicolon-separated column layout and a caption.
                // Only the exact value "V" selects the Vietnamese texts, and any other language
                // code gets English.
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code;lan:H=Number of duplicate lines", "Duplicate balance from Excel data");
                // The flag is cleared but the method does not return, so the later slots are still
                // checked and shown in the same call.
                isContinute = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "kh0")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[1], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else ShowError(ds.Tables[1], "ma_kh:H=Cust ID", "List the Cust ID is not in the list of customers");
                isContinute = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "tk0")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[2], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải tài khoản công nợ");
                else ShowError(ds.Tables[2], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts or accounts not liabilities");
                isContinute = false;
            }
            // From this slot on, position alone decides which caption a table gets. The tables in
            // the DataSet must therefore come in exactly this order, or a table will be shown
            // under the wrong message.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                isContinute = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                isContinute = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                // Slots 5, 7 and 8 use the same list of balance columns in each language. A change
                // to the balance columns has to be made in all three places to keep the views
                // consistent.
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[5], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;" +
                    "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;" +
                    "du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                else ShowError(ds.Tables[5], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;" +
                    "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;" +
                    "du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                isContinute = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[6], "ma_nt:60:H=Mã n.tệ", "Mã ngoại tệ không tồn tại");
                else ShowError(ds.Tables[6], "ma_nt:60:H=Currency", "Currency is not exists");
                isContinute = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[7], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;" +
                    "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;" +
                    "du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                else ShowError(ds.Tables[7], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;" +
                    "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;" +
                    "du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                isContinute = false;
            }
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[8], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0" +
                    ";du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0" +
                    ";du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                else ShowError(ds.Tables[8], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0" +
                    ";du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Dr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0" +
                    ";du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                isContinute = false;
            }


            // True only when no slot had rows that passed its test, so the caller may go on with
            // the import.
            return isContinute;
        }
        #endregion
        #region [ShowError_AP04]
        /// <summary>
        /// Works by position like ShowError_AP03, but all four slots must also pass a column-name
        /// test. A non-empty table whose columns do not match is ignored and leaves the result
        /// true.
        /// </summary>
        private static bool ShowError_AP04(DataSet ds)
        {
            bool isContinute = true;
            // Slot 0 is recognised by the name of its fifth column, "lan", not its first. A table
            // at slot 0 that has rows must therefore have at least five columns, or the indexer
            // throws IndexOutOfRangeException before any message is shown.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[4].ColumnName == "lan")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[0], "ma_vt:H=Mã vật tư;ngay_ban:H=Ngày hiệu lực:D;dvt:H=Đvt;nh_kh3:H=Nhóm khách 3;lan:H=Số dòng bị trùng", "Những dòng dữ liệu bị trùng trong Excel");
                else ShowError(ds.Tables[0], "ma_vt:H=Item code;ngay_ban:H=Effective date:D;dvt:H=UOM;nh_kh3:H=Cust. group 3;lan:H=Number of duplicate lines", "Duplicate data from Excel file");
                isContinute = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_vt")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[1], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                else ShowError(ds.Tables[1], "ma_vt:H=Item code", "List the item code is not in the list of materials");
                isContinute = false;
            }
            // The UOM table is matched on its first column "dvt", yet the layout shows ma_vt
            // first. Only column names matter to this test, not the column order the view uses.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "dvt")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[2], "ma_vt:H=Mã vật tư;dvt:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                else ShowError(ds.Tables[2], "ma_vt:H=Item code;dvt:H=UOM", "List of UOM is not in the list of materials");
                isContinute = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "nh_kh3")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[3], "nh_kh3:H=Nhóm khách 3", "Danh sách mã nhóm khách 3 không có trong danh mục nhóm khách hàng 3");
                else ShowError(ds.Tables[3], "nh_kh3:H=Cust. group 3", "List of cust. group 3 not in list cust. group 3");
                isContinute = false;

            }
            // False if any of the four recognised tables had rows.
            return isContinute;
        }
        #endregion
        #region [ShowError_AP05]
        /// <summary>
        /// Dispatches on each table's first column name instead of its position, so the tables may
        /// come in any order. A table whose first column matches no case is skipped and does not
        /// change the result. Two tables with the same first column are both shown. Example: tables
        /// [ma_kh with 2 rows, xyz with 1 row, tk with 0 rows] show only the customer list and
        /// return false.
        /// </summary>
        private static bool ShowError_AP05(DataSet ds)
        {
            bool isContinute = true;
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read, so a table with no rows
                // needs no columns at all.
                if (tb.Rows.Count == 0)
                {
                    continue;
                }
                string tt = tb.Columns[0].ColumnName;
                // A C# string switch compares exactly and is case-sensitive, so "MA_KH" or a name
                // with trailing spaces falls through with no message.
                switch (tt)
                {
                    case "ma_dvcs":
                        // The == operator returns false for a null M_LAN and picks English. The
                        // positional methods call M_LAN.Equals instead, and that throws when M_LAN
                        // is null.
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        }
                        else
                        {
                            ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        }
                        isContinute = false;
                        break;
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                        }
                        else
                        {
                            ShowError(tb, "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                        }
                        isContinute = false;
                        break;
                    case "tk":
                        if (StartupBase.M_LAN == "V")
                        {
                            // The two languages name different columns for the account name
                            // (ten_tk here, ten_tk2 in English). A result table that has only one
                            // of them gives a different view depending on the language.
                            ShowError(tb, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        }
                        else
                        {
                            ShowError(tb, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        }
                        isContinute = false;
                        break;
                    case "ma_thck":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_thck:H=Mã đ/k tt", "Những mã đ/k tt không có trong danh mục đ/k tt");
                        }
                        else
                        {
                            ShowError(tb, "ma_thck:H=Payment Terms Code", "The payment terms code is not in the list of payment terms");
                        }
                        isContinute = false;
                        break;
                }
            }
            return isContinute;
        }

        #endregion
        #region [ShowError_AP06]
        /// <summary>
        /// Same dispatch as ShowError_AP05. The only difference is that the captions for the ma_kh
        /// table speak of suppliers instead of customers.
        /// </summary>
        private static bool ShowError_AP06(DataSet ds)
        {
            bool isContinute = true;
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0)
                {
                    continue;
                }
                string tt = tb.Columns[0].ColumnName;
                switch (tt)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        }
                        else
                        {
                            ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        }
                        isContinute = false;
                        break;
                    // The column is still ma_kh, so any code that builds this result set uses the
                    // same column name for supplier codes as for customer codes.
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_kh:H=Mã ncc", "Danh sách mã ncc không có trong danh mục ncc");
                        }
                        else
                        {
                            ShowError(tb, "ma_kh:H=Supplier code", "List the client code is not in the list of supplier");
                        }
                        isContinute = false;
                        break;
                    case "tk":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        }
                        else
                        {
                            ShowError(tb, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        }
                        isContinute = false;
                        break;
                    case "ma_thck":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_thck:H=Mã đ/k tt", "Những mã đ/k tt không có trong danh mục đ/k tt");
                        }
                        else
                        {
                            ShowError(tb, "ma_thck:H=Payment Terms Code", "The payment terms code is not in the list of payment terms");
                        }
                        isContinute = false;
                        break;
                }
            }
            return isContinute;
        }
        #endregion
        #region [ShowError_AR06]
        /// <summary>
        /// Same dispatch as ShowError_AP05 but with a fourth case, tk_i, instead of ma_thck. A
        /// result table whose first column is ma_thck is therefore ignored here.
        /// </summary>
        private static bool ShowError_AR06(DataSet ds)
        {
            bool isContinute = true;
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0)
                {
                    continue;
                }
                string tt = tb.Columns[0].ColumnName;
                switch (tt)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        }
                        else
                        {
                            ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        }
                        isContinute = false;
                        break;
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                        }
                        else
                        {
                            ShowError(tb, "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                        }
                        isContinute = false;
                        break;
                    case "tk":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        }
                        else
                        {
                            ShowError(tb, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        }
                        isContinute = false;
                        break;
                    // For tk_i the caption leaves out the receivable/payable condition used for
                    // tk. A tk_i row only has to exist in the chart of accounts and not be a
                    // consolidated account.
                    case "tk_i":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "tk_i:H=Tk đ.ư;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                        }
                        else
                        {
                            ShowError(tb, "tk_i:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                        }
                        isContinute = false;
                        break;
                }
            }
            return isContinute;
        }
        #endregion
        #region [ShowError_AP07]
        /// <summary>
        /// Same four first-column cases as ShowError_AR06, with supplier captions for ma_kh. The
        /// roles of the two account columns are reversed: here tk is captioned as the contra
        /// account and tk_i as the receivable/payable account.
        /// </summary>
        private static bool ShowError_AP07(DataSet ds)
        {
            bool isContinute = true;
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0)
                {
                    continue;
                }
                string tt = tb.Columns[0].ColumnName;
                switch (tt)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        }
                        else
                        {
                            ShowError(tb, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        }
                        isContinute = false;
                        break;
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "ma_kh:H=Mã ncc", "Danh sách mã ncc không có trong danh mục ncc");
                        }
                        else
                        {
                            ShowError(tb, "ma_kh:H=Supplier code", "List the client code is not in the list of supplier");
                        }
                        isContinute = false;
                        break;
                    // A maintainer who changes these captions should compare them with the tk_i
                    // case below, because the two cases differ only in which column carries which
                    // account role.
                    case "tk":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "tk:H=Tk đ.ư;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                        }
                        else
                        {
                            ShowError(tb, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                        }
                        isContinute = false;
                        break;
                    case "tk_i":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(tb, "tk_i:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        }
                        else
                        {
                            ShowError(tb, "tk_i:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        }
                        isContinute = false;
                        break;
                }
            }
            return isContinute;
        }
        #endregion
        #region [ShowError_CO01]
        /// <summary>
        /// Positional checks like ShowError_AP03, with slot 8 handled differently. Slot 8 lists
        /// project codes that already exist, and instead of blocking it asks the user whether to go
        /// on. If slot 8 is empty, the result reflects only slots 0 to 7. If it has rows, the
        /// result is true only when slots 0 to 7 were all clean and the user agreed, in which case
        /// the database command has also run.
        /// </summary>
        private static bool ShowError_CO01(DataSet ds)
        {
            bool isContinute = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[0], "ma_vv:H=Mã dự án;lan:H=Số dòng bị trùng", "Những mã trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "ma_vv:H=Project code;lan:H=Number of duplicate lines", "The duplicate code from Excel data");
                isContinute = false;
            }
            // Slot 1 (nested codes) and slots 3 to 8 have no column-name test, so their position
            // in the DataSet alone decides the caption.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[1], "ma_vv:H=Mã dự án;ma_vv_long:H=Mã dự án lồng", "Những mã lòng nhau");
                else ShowError(ds.Tables[1], "ma_vv:HProject code;ma_vv_long:H=Duplicate project code", "The nested code");
                isContinute = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                isContinute = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách đơn vi cơ sở không có trong danh mục đơn vi cơ sở");
                else ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                isContinute = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[4], "ma_bpkd:H=Mã nvbh", "Danh sách nvbh không có trong danh mục nvbh");
                else ShowError(ds.Tables[4], "ma_bpkd:H=Salesman code", "List the Salesman code is not in the list of Salesman code");
                isContinute = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[5], "ma_bpth:H=Mã bpth", "Danh sách mã bpth không có trong danh mục bpth");
                else ShowError(ds.Tables[5], "ma_bpth:H=Department code", "List the department code is not in the list of department code");
                isContinute = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[6], "ma_vv:H=Mã dự án;ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án không đúng mã dự án mẹ");
                else ShowError(ds.Tables[6], "ma_vv:H=Project code;ma_vv_me:H=Parent project code", "List project code invalid parent project code");
                isContinute = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[7], "ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án mẹ không hợp lệ");
                else ShowError(ds.Tables[7], "ma_vv_me:H=Parent project code", "List parent project code invalid");
                isContinute = false;
            }
            // Unlike the other slots, this one opens the frmShow dialog and may clear the flag or
            // set it back to true.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                // hh is the column layout and ff the caption passed to frmShow. The name column is
                // ten_vv in Vietnamese and ten_vv2 in English.
                string hh = "", ff = "";
                if (StartupBase.M_LAN.Equals("V"))
                {
                    hh = "stt:45:h=Stt:N;ma_vv:100:h=Mã dự án;ten_vv:250:h=Tên dự án";
                    ff = "Danh sách dự án đã có trong danh mục dự án";
                }
                else
                {
                    hh = "stt:45:h=No.:N;ma_vv:100:h=Project code;ten_vv2:250:h=Project name";
                    ff = "List the project code exists in the list of project";
                }

                // Topmost is cleared on StartUp.waiting so that window no longer stays in front of
                // the modal dialog. Nothing here sets it back to true.
                StartUp.waiting.Topmost = false;
                frmShow f = new frmShow(ds.Tables[8], ff, hh);
                // ShowDialog blocks until the dialog closes, so f.isContinute holds the user's
                // answer when it is read on the next line. The dialog opens even when earlier
                // slots have already failed.
                f.ShowDialog();
                // The overwrite runs only when no earlier table blocked the import and the user
                // agrees in this dialog.
                if (isContinute && f.isContinute)
                {
                    SqlConnection cn = new SqlConnection(GetConnectionString(500000));
                    cn.Open();
                    SqlCommand cm = new SqlCommand();
                    // Runs procedure number 2 of the numbered group norsanovv. That procedure
                    // applies the overwrite for the current user and unit.
                    cm.CommandText = "EXEC [norsanovv];2 @user_id, @chep_de, @ma_dvcs";
                    // The user id, copy option and unit code all come from shared application
                    // state, so this method must run after those values are set.
                    cm.Parameters.AddWithValue("@user_id", StartUp._User_id);
                    // A null ChepDe is sent as DBNull.Value. With a plain null, SqlClient treats
                    // the parameter as having no value instead of passing SQL NULL.
                    cm.Parameters.AddWithValue("@chep_de", (object)ChepDe ?? DBNull.Value);
                    // M_ma_dvcs is trimmed before it is sent, so padded unit codes match. A null
                    // value would make Trim throw before the command runs.
                    cm.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                    cm.Connection = cn;
                    cm.CommandTimeout = 600000;
                    cm.ExecuteNonQuery();
                    cn.Close();
                    // After the command succeeds, the existing-project warning no longer blocks
                    // the import. This is the only path where shown rows still lead to a true
                    // result.
                    isContinute = true;
                }
                else isContinute = false;

            }
            return isContinute;
        }
        #endregion
        #region [ShowError_CO02]
        /// <summary>
        /// Picks only the language. The duplicate check, the nested-code check and the return value
        /// all come from ShowTrung, which gets one layout for the duplicate table and one for the
        /// nested fee codes. The initial true is always overwritten by one of the two branches.
        /// </summary>
        private static bool ShowError_CO02(DataSet ds)
        {
            bool isContinute = true;
            if (StartupBase.M_LAN.Equals("V")) isContinute = ShowTrung(ds, "ma_phi:H=Mã phí", "ma_phi_imex:H=Mã phí;ma_phi_long:H=Mã phí lồng");
            else isContinute = ShowTrung(ds, "ma_phi:H=Fee code", "ma_phi_imex:H=Fee code;ma_phi_long:H=Duplicate fee code");

            return isContinute;
        }
        #endregion
        #region [ShowError_CO03]
        /// <summary>
        /// Positional checks over up to eight tables. Slots 0 to 3 and 7 also need a matching first
        /// column name, while slots 4 to 6 count whenever they have rows. The DataSet has to be
        /// built in exactly this order for the captions to match their tables. The result is false
        /// if any counted slot had rows.
        /// </summary>
        private static bool ShowError_CO03(DataSet ds)
        {
            bool isContinute = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;" +
                    "ma_dvcs:H=Mã ĐVCS;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account ;ma_vv:H=Project code;ma_kh:H=Cust ID;" +
                    "ma_dvcs:H=Unit code;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                isContinute = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_vv")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else ShowError(ds.Tables[1], "ma_vv:H=Project code", "List of project code is not in the list of projects");
                isContinute = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                isContinute = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "tk")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                isContinute = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[4], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[4], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                isContinute = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[5], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[5], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                isContinute = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                // This balance layout also includes ma_vv, ma_kh and ma_dvcs, so each balance row
                // names its project, customer and unit. Only opening-period amounts appear here,
                // not year-opening ones.
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;" +
                    "du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;"
                    + "ma_dvcs:H=Mã ĐVCS", "Không được phép nhập đồng thời dư nợ và dư có");
                else ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;ma_vv:H=Project code;" +
                    "ma_kh:H=Cust ID;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;" +
                    "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;ma_dvcs:H=Unit code", "Not allowed to enter simultaneously and outstanding balances");
                isContinute = false;
            }
            // Slot 7 lists projects whose balances are tracked by customer but whose rows have an
            // empty customer code. It is matched on its first column ma_vv_kh, so a table with the
            // plain ma_vv name at this slot is ignored.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0 && ds.Tables[7].Columns[0].ColumnName == "ma_vv_kh")
            {
                if (StartupBase.M_LAN.Equals("V")) ShowError(ds.Tables[7], "ma_vv_kh:H=Mã dự án;ma_kh:H=Mã khách hàng", "Không được bỏ trống mã khách hàng đối với mã dự án có theo dõi số dư theo khách hàng");
                else ShowError(ds.Tables[7], "ma_vv_kh:H=Project code;ma_kh:H=Cust ID", "No customer is vacant code for code tracking projects according to customer balances");
                isContinute = false;
            }
            // False when any counted slot from 0 to 7 had rows, and true otherwise.
            return isContinute;
        }
        #endregion
        #endregion
    }
}
