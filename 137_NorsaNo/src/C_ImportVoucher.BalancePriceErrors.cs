/*
 * Turns a DataSet of validation result tables into on-screen error lists by calling ShowError once
 * for each non-empty table, and returns false when at least one list was shown. Each method serves
 * one import kind. The AP03 and AR10 methods read tables at fixed positions. AP04 reads fixed
 * positions, stops early when tables run out and ends with DmIsOverWrite. The AP05, AP06, AR06 and
 * AP07 methods loop over every table and pick the message from the name of its first column.
 * Headers and titles are Vietnamese when StartupBase.M_LAN is "V" and English otherwise, and no
 * state is shared between the methods.
 */
using System;
using System.Data;
using DalnoLio;

namespace NorsaNo
{
    internal partial class C_ImportVoucher
    {
        #region AP03
        /// <summary>
        /// Reports up to ten kinds of balance errors, each held in its own table at a fixed index
        /// of ds: duplicates, unknown customers, unknown or unsuitable accounts, unknown unit
        /// codes, two year checks, debit and credit both entered, unknown currency, mismatched
        /// opening sides, and foreign-currency amounts on a non-foreign-currency account. Any table
        /// that is absent or empty is silently passed over.
        /// </summary>
        private static bool ShowError_AP03(DataSet ds)
        {
            // isOk only ever moves from true to false and no check returns early, so every error
            // category present is shown in one pass before the caller gets the combined result.
            bool isOk = true;
            // The Count guard stops an index-out-of-range read when fewer tables come back. The
            // first-column name check means a non-empty table 0 is treated as the duplicate list
            // only if its first column is named trung. For example, a table 0 whose first column
            // is tk is ignored here.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                // The Equals call needs M_LAN to be set. In each column string, entries are
                // separated by semicolons, and every entry starts with a column name of the table
                // followed by H= and the header text for that column.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS", "Danh sách số dư trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code", "Duplicate balance from Excel data");
                isOk = false;
            }
            // Table 1 counts as the unknown-customer list only when its first column is kh0. The
            // list shows only ma_kh, so the table must also carry a ma_kh column.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "kh0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else ShowError(ds.Tables[1], "ma_kh:H=Cust ID", "List the Cust ID is not in the list of customers");
                isOk = false;
            }
            // Same pattern for accounts: the table is used only when its first column is tk0, and
            // only the tk column is listed.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "tk0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải tài khoản công nợ");
                else 
                    ShowError(ds.Tables[2], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts or accounts not liabilities");
                isOk = false;
            }
            // From index 3 onward, tables are recognised by position alone, with no column-name
            // check. The producer of ds must therefore emit them in exactly this order; one table
            // missing or added before this point would put every later table under the wrong
            // title.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                isOk = false;
            }
            // Tables 4 and 5 share the same title but show different year columns, nam_ngay_ky1
            // and nam_ngay_ky2, so each needs its own index.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                isOk = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nam_ngay_ky2:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[5], "nam_ngay_ky2:H=Year", "List of open windows in smaller");
                isOk = false;
            }
            // This table is listed with the year, the account and all eight opening amounts, so
            // the user sees the whole offending row. Most amount entries end in N0, and the
            // foreign-currency ones end in N1.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                isOk = false;
            }
            // The currency entry carries an extra 60 segment between the column name and H=, which
            // the other column strings here do not have.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_nt:60:H=Mã n.tệ", "Mã ngoại tệ không tồn tại");
                else ShowError(ds.Tables[7], "ma_nt:60:H=Currency", "Currency is not exists");
                isOk = false;
            }
            // Uses the same ten-column layout as table 6, so any change to the amount columns has
            // to be repeated in tables 6, 8 and 9 of this method and in the matching tables of
            // ShowError_AR10.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                else
                    ShowError(ds.Tables[8], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                isOk = false;
            }
            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                else
                    ShowError(ds.Tables[9], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Dr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                isOk = false;
            }
            // True only when none of the ten indexed tables existed with rows, or when the first
            // three existed but their first column names did not match.
            return isOk;
        }
        #endregion AP03
        #region AR10
        // hien thi cac loi
        private static bool ShowError_AR10(DataSet ds)
        {
            // Follows the same plan as ShowError_AP03, but a salesman table whose first column is
            // bp0 sits at index 1. Every later table is therefore one index higher than in AP03:
            // customers at 2, accounts at 3, and so on up to foreign-currency amounts at 10.
            bool isOk = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS", "Danh sách số dư trùng từ dữ liệu Excel");
                else ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code", "Duplicate balance from Excel data");
                isOk = false;
            }
            // Lists only ma_bp. A table at index 1 whose first column is anything other than bp0
            // is skipped, even if it has rows.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "bp0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_bp:H=Mã nvbh", "Danh sách mã nvbh không có trong danh mục nvbh");
                else ShowError(ds.Tables[1], "ma_bp:H=Salesman code", "List the Salesman code is not in the list of Salesman");
                isOk = false;
            }
            // This is the customer check that sits at index 1 in AP03, moved here because of the
            // salesman table.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "kh0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the Cust ID is not in the list of customers");
                isOk = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "tk0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải tài khoản công nợ");
                else ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts or accounts not liabilities");
                isOk = false;
            }
            // Like AP03's index 3, this and every later table in AR10 is taken by position only.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else ShowError(ds.Tables[4], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                isOk = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[5], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                isOk = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nam_ngay_ky2:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else ShowError(ds.Tables[6], "nam_ngay_ky2:H=Year", "List of open windows in smaller");
                isOk = false;
            }
            // Same debit-and-credit check and column layout as AP03's table 6, one position later.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[7], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                isOk = false;
            }
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "ma_nt:60:H=Mã n.tệ", "Mã ngoại tệ không tồn tại");
                else ShowError(ds.Tables[8], "ma_nt:60:H=Currency", "Currency is not exists");
                isOk = false;
            }
            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                else
                    ShowError(ds.Tables[9], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                isOk = false;
            }
            // Index 10 is the last table read. Any tables after it are ignored, and ds with eleven
            // or more tables still reaches the return below.
            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                else
                    ShowError(ds.Tables[10], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Dr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                isOk = false;
            }
            // As in AP03, every present category has already been shown by the time this value is
            // returned.
            return isOk;
        }
        #endregion AR10
        #region AP04
        /// <summary>
        /// Reports errors for an item price import. Tables 0 to 3 are duplicate rows, unknown
        /// items, invalid units of measure and unknown customer group 3 codes. When all four tables
        /// are present, the result of DmIsOverWrite is folded in as well.
        /// </summary>
        private static bool ShowError_AP04(DataSet ds)
        {
            // With no tables there is nothing to show, so the method returns true without calling
            // DmIsOverWrite.
            if (ds.Tables.Count < 1)
                return true;
            // From here on each table is read only after a Count guard, and the method returns as
            // soon as the tables run out.
            bool isOk = true;
            DataTable dt = ds.Tables[0];
            
            // Table 0 is recognised by holding a column named lan anywhere, not by its first
            // column. Its listed columns show the date column with a D suffix.
            if (dt.Rows.Count > 0 && dt.Columns.Contains("lan"))
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(dt, "ma_vt:H=Mã vật tư;ngay_ban:H=Ngày hiệu lực:D;dvt:H=Đvt;nh_kh3:H=Nhóm khách 3", "Danh sách dòng dữ liệu bị trùng trong Excel");
                else ShowError(dt, "ma_vt:H=Item code;ngay_ban:H=Effective date:D;dvt:H=UOM;nh_kh3:H=Cust. group 3", "Duplicate data from Excel file");
                isOk = false;
            }
            // Example: a DataSet of exactly two tables can show the duplicate and item lists, then
            // returns at the next guard without reaching DmIsOverWrite.
            if (ds.Tables.Count < 2)
                return isOk;
            dt = ds.Tables[1];
            // Table 1 is used only when its first column is ma_vt, and only that column is listed.
            if (dt.Rows.Count > 0 && dt.Columns[0].ColumnName == "ma_vt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                else ShowError(dt, "ma_vt:H=Item code", "List the item code is not in the list of materials");
                isOk = false;
            }
            if (ds.Tables.Count < 3)
                return isOk;
            dt = ds.Tables[2];
            // Here the first column must be dvt, yet the list shows ma_vt before dvt, so the table
            // must hold both columns.
            if (dt.Rows.Count > 0 && dt.Columns[0].ColumnName == "dvt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(dt, "ma_vt:H=Mã vật tư;dvt:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                else ShowError(dt, "ma_vt:H=Item code;dvt:H=UOM", "List of UOM is not in the list of materials");
                isOk = false;
            }
            if (ds.Tables.Count < 4)
                return isOk;
            dt = ds.Tables[3];
            // This is the last fixed-position check, and it is reached only when ds has at least
            // four tables.
            if (dt.Rows.Count > 0 && dt.Columns[0].ColumnName == "nh_kh3")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(dt, "nh_kh3:H=Nhóm khách 3", "Danh sách mã nhóm khách 3 không có trong danh mục nhóm khách hàng 3");
                else ShowError(dt, "nh_kh3:H=Cust. group 3", "List of cust. group 3 not in list cust. group 3");
                isOk = false;
            }
            // DmIsOverWrite is on the left of &&, so it is called even when an earlier list has
            // already set isOk to false. Putting isOk first would skip the call in that case.
            // Either side being false makes the method return false.
            isOk = DmIsOverWrite(ds) && isOk;
            return isOk;
        }
        #endregion AP04
        #region AP05
        // hien thi cac loi
        private static bool ShowError_AP05(DataSet ds)
        {

            // Reports errors for an import in which each table is identified by the name of its
            // first column. The recognised names are ma_dvcs, ma_kh, tk and ma_thck.
            bool isOk = true;
            // Tables are matched by content, so their order and count do not matter. A table whose
            // first column matches no case is ignored, and two tables with the same first column
            // each produce their own list.
            foreach (DataTable dt in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read, so a table with no rows
                // never leads to a message, whatever its columns are.
                if (dt.Rows.Count == 0)
                    continue;
                // The switch uses exact, case-sensitive string comparison. A first column named
                // Ma_kh, for example, falls through every case and is not reported.
                switch (dt.Columns[0].ColumnName)
                {
                    case "ma_dvcs":
                        // Unlike the Equals calls above, string == compares by value and accepts
                        // null, so any M_LAN other than exactly "V", null included, gets the
                        // English text.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        isOk = false;
                        break;

                    // Here ma_kh is labelled as a customer code. ShowError_AP06 uses the same
                    // column but labels it as a supplier.
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");

                        else ShowError(dt, "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                        isOk = false;
                        break;
                    // tk not exists
                    case "tk":
                        // The account list also shows the account name next to the account code.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        else ShowError(dt, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        isOk = false;
                        break;
                    // ma_thck not exists
                    case "ma_thck":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_thck:H=Mã đ/k tt", "Danh sách mã đ/k tt không có trong danh mục đ/k tt");
                        else ShowError(dt, "ma_thck:H=Payment Terms Code", "The payment terms code is not in the list of payment terms");
                        isOk = false;
                        break;
                }
            }
            // Returns true when every table was empty or none had a recognised first column.
            return isOk;
        }
        #endregion AP05
        #region AP06 AR06
        // hien thi cac loi
        private static bool ShowError_AP06(DataSet ds)
        {

            // Same table-by-first-column scheme as ShowError_AP05, and the same four recognised
            // names. The customer column is shown as a supplier code.
            bool isOk = true;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                    continue;
                // Any first column not named in the cases below leaves isOk unchanged, so such
                // tables can never make this method return false.
                switch (dt.Columns[0].ColumnName)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        isOk = false;
                        break;

                    // The same ma_kh column that ShowError_AP05 and ShowError_AR06 label as
                    // customers is labelled here as supplier codes.
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kh:H=Mã ncc", "Danh sách mã ncc không có trong danh mục ncc");
                        else ShowError(dt, "ma_kh:H=Supplier code", "List the client code is not in the list of supplier");
                        isOk = false;
                        break;
                    // tk not exists
                    case "tk":
                        // The tk check here carries the title about accounts that are also not
                        // receivable or payable accounts, matching ShowError_AP05.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        else ShowError(dt, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        isOk = false;
                        break;
                    // ma_thck not exists
                    case "ma_thck":
                        // The payment terms case appears in the AP05 and AP06 methods but not in
                        // AR06 or AP07. A ma_thck table passed to those two is ignored.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_thck:H=Mã đ/k tt", "Danh sách mã đ/k tt không có trong danh mục đ/k tt");
                        else ShowError(dt, "ma_thck:H=Payment Terms Code", "The payment terms code is not in the list of payment terms");
                        isOk = false;
                        break;
                }
            }
            return isOk;
        }

        // hien thi cac loi
        private static bool ShowError_AR06(DataSet ds)
        {

            // Same scheme as ShowError_AP06, but with customers instead of suppliers, and with a
            // tk_i case in place of the payment terms case.
            bool isOk = true;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                    continue;
                switch (dt.Columns[0].ColumnName)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        isOk = false;
                        break;

                    // Labels ma_kh as a customer code, like ShowError_AP05.
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                        else ShowError(dt, "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                        isOk = false;
                        break;
                    // tk not exists
                    case "tk":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        else ShowError(dt, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        isOk = false;
                        break;
                    // tk_i not exists
                    case "tk_i":
                        // tk_i is listed under the shorter title that leaves out the receivable or
                        // payable condition. The tk case above carries the longer title.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk_i:H=Tk đ.ư;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                        else ShowError(dt, "tk_i:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                        isOk = false;
                        break;
                }
            }
            return isOk;
        }
        #endregion AP06 AR06
        #region AP07 AR07
        // hien thi cac loi
        private static bool ShowError_AP07(DataSet ds)
        {

            // Same scheme as ShowError_AR06 with suppliers instead of customers. The titles on tk
            // and tk_i are the reverse of AR06: here tk gets the shorter title and tk_i the one
            // with the receivable or payable condition.
            bool isOk = true;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                    continue;
                switch (dt.Columns[0].ColumnName)
                {
                    case "ma_dvcs":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách ĐVCS không có trong danh mục ĐVCS");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                        isOk = false;
                        break;

                    // Labels ma_kh as a supplier code, like ShowError_AP06.
                    case "ma_kh":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kh:H=Mã ncc", "Danh sách mã ncc không có trong danh mục ncc");
                        else ShowError(dt, "ma_kh:H=Supplier code", "List the client code is not in the list of supplier");
                        isOk = false;
                        break;
                    // tk not exists
                    case "tk":
                        // tk is headed and titled here as the counter account, the role tk_i has
                        // in ShowError_AR06.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk:H=Tk đ.ư;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                        else ShowError(dt, "tk:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                        isOk = false;
                        break;
                    // tk_i not exists
                    case "tk_i":
                        // tk_i takes the title with the extra receivable or payable condition,
                        // which tk carries in ShowError_AR06.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "tk_i:H=Tk c.nợ;ten_tk:H=Tên tk", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp hoặc không phải là tài khoản công nợ");
                        else ShowError(dt, "tk_i:H=Account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts or no AR/AP account");
                        isOk = false;
                        break;
                }
            }
            // As in the other loop-based methods, every recognised non-empty table has been shown
            // before this single combined result is returned.
            return isOk;
        }
        #endregion AP07 AR07
    }
}
