/*
 * Turns the result tables of an Excel import check into error dialogs, with one static method per
 * import code (CO04, GL01, GL02, IN01, IN02, AR07, IN03). Each method gets a DataSet whose tables
 * sit at fixed positions, one kind of problem per position. It hands each non-empty table to
 * ShowError with a column spec and a title, choosing Vietnamese or English text by
 * StartupBase.M_LAN. The return value is true only when nothing was reported, so the caller can
 * decide whether to go on. IN01 alone ends differently: it lists items already in the catalog in a
 * frmShow dialog and, if the user continues and no earlier table failed, runs a stored procedure
 * before returning true.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using JalroTra;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        #region Static Method
            
        #region Bao loi danh muc
        /// <summary>
        /// Reports the CO04 tables and returns true only if none was reported. Tables 0 to 2 are
        /// reported only when their first column has the expected name (trung, ma_vv, ma_gd). A
        /// table with rows but another first column is passed over and leaves the result true.
        /// Tables 3 and 4 are reported on rows alone. Example: rows in tables 1 and 4 give two
        /// dialogs, in that order, and a result of false.
        /// </summary>
        private static bool ShowError_CO04(DataSet ds)
        {
            // Starts true and is only ever cleared. One failing table is enough to return false,
            // yet every later table is still checked and shown.
            var f = true;

            // Each block checks Tables.Count first, so a DataSet with fewer tables skips the
            // missing positions instead of throwing. With three tables, blocks 3 and 4 do nothing,
            // and an empty DataSet returns true.
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                    if (ds.Tables[0].Columns[0].ColumnName == "trung")
                    {
                        // Equals is called on M_LAN, so it must be set before this runs. "V" picks
                        // the Vietnamese spec and title and any other value picks the English
                        // ones. The spec is a semicolon list of column:H=caption entries naming
                        // the columns of the table to show.
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0], "nam:H=Năm;;ma_vv:H=Mã dự án;ma_gd:H=Mã giai đoạn;ma_dvcs:H=Mã ĐVCS;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(ds.Tables[0], "nam:H=Year;ma_vv:H=Project code;ma_gd:H=Phase Code;ma_dvcs:H=Unit code;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                        f = false;
                    }
                    
            // Going by its title, table 1 lists project codes (ma_vv) missing from the project
            // catalog.
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                    if (ds.Tables[1].Columns[0].ColumnName == "ma_vv")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(ds.Tables[1], "ma_vv:H=Project code", "List of project code is not in the list of projects");
                       f= false;
                    }

            // Table 2 is the phase-code counterpart of table 1 and is gated on ma_gd being its
            // first column.
            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                    if (ds.Tables[2].Columns[0].ColumnName == "ma_gd")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[2],"ma_gd:H=Mã giai đoạn", "Danh sách mã giai đoạn không có trong danh mục giai đoạn");
                        else
                            ShowError(ds.Tables[2], "ma_gd:H=Phase Code", "List the phase code is not in the list of phase");
                        f = false;
                    }
                    
            // Unlike tables 0 to 2, tables 3 and 4 have no column-name check, so any row at all
            // counts as an error.
            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3],"ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                    f = false;
                }

            // Table 4 shows the year column nam_ngay_ky1. Going by its title, it holds years
            // earlier than the year the books were opened.
            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                    else
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                    f = false;
                }

            return f;
        }
        
        /// <summary>
        /// Reports the GL01 tables, going by their titles: duplicate accounts (0), badly nested
        /// accounts or wrong parents (1), a missing or wrong account group (2), a missing or wrong
        /// currency (3), and the debit (4) and credit (5) booked-rate option. Returns true only if
        /// all six are empty or absent. No table here is gated on its first column name, so rows
        /// alone decide.
        /// </summary>
        private static bool ShowError_GL01(DataSet ds)
        {
            var f = true;

            // Table 0 shows each duplicated account tk0 next to lan, the number of duplicate
            // lines.
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "tk0:H=Tài khoản;lan:H=Số dòng bị trùng", "Những tài khoản trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "tk0:H=Account;lan:H=Number of duplicate lines", "The duplicate accounts from Excel data");
                    f = false;
                }

            // The spec for table 1 names three columns side by side: the imported account, the
            // nested account and the parent account.
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1],"tk0_imex:H=Tài khoản;tk0_long:H=Tài khoản lồng;tk_me:H=Tài khoản mẹ", "Những tài khoản lồng nhau hay không đúng tài khoản mẹ");
                    else
                        ShowError(ds.Tables[1], "tk0_imex:H=Account;tk0_long:H=Duplicate account;tk_me:H=Parent account", "These accounts are not properly nested or parent account");
                    f = false;
                }

            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "tk0_imex:H=Tài khoản;nh_tk0:H=Nhóm tài khoản", "Những tài khoản chưa khai báo nhóm tài khoản hoặc nhóm tài khoản không đúng");
                    else
                        ShowError(ds.Tables[2], "tk0_imex:H=Account;nh_tk0:H=Account group", "The group declared no account or group of accounts not properly account");
                    f = false;
                }

            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3],"tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ", "Những tài khoản chưa khai báo mã n.tệ hoặc mã n.tệ không đúng");
                    else
                        ShowError(ds.Tables[3], "tk0_imex:H=Account;ma_nt:H=Currency", "These accounts have not declared or Currency code Currency code is not correct");
                    f = false;
                }

            // Tables 4 and 5 differ only in which option column they show: loai_cl_no for the
            // debit side and loai_cl_co for the credit side. Both also list ma_nt.
            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4],"tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_no:H=PP tính tggs nợ", "Những tài khoản chưa khai báo PP tính tggs nợ hoặc PP tính tggs nợ không đúng");
                    else
                        ShowError(ds.Tables[4], "tk0_imex:H=Account;ma_nt:H=Currency;loai_cl_no:H=Dr. booked rate calc. option", "These accounts have not declared the percentage method or book value method of calculating debt ratio is not correct book value of debt");
                    f = false;
                }

            if (ds.Tables.Count > 5)
                if (ds.Tables[5].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_co:H=PP tính tggs có", "Những tài khoản chưa khai báo PP tính tggs có hoặc PP tính tggs có không đúng");
                    else
                        ShowError(ds.Tables[5], "tk0_imex:H=Account;ma_nt:H=Currency;loai_cl_co:H=Cr. booked rate calc. option", "These accounts have not declared the percentage method or book value method of recording the rates have not right");
                    f = false;
                }
                    
            return f;
        }
        
        /// <summary>
        /// Reports the GL02 opening-balance tables at positions 0 to 7 and returns true only if
        /// none was reported. Only table 0 is gated on its first column (trung); the others count
        /// on rows alone. Example: a DataSet holding only tables 0 to 4, with rows in table 3,
        /// shows one dialog and returns false, and blocks 5 to 7 are skipped by their Count checks.
        /// </summary>
        private static bool ShowError_GL02(DataSet ds)
        {
            var f = true;

            // Table 0 lists duplicate balances keyed by year, account and unit code, with the
            // count in lan.
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                    if (ds.Tables[0].Columns[0].ColumnName == "trung")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_dvcs:H=Mã ĐVCS;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_dvcs:H=Unit code;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                        f = false;
                    }

            // Tables 1 and 2 both show only tk but hold different cases. Going by the titles,
            // table 1 has accounts missing from the chart or that are summary accounts, and table
            // 2 has accounts that are receivable or payable accounts.
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1],"tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[1], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                    f = false;
                }

            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2],"tk:H=Tài khoản", "Danh sách tài khoản là tài khoản công nợ");
                    else
                        ShowError(ds.Tables[2], "tk:H=Account", "List the financial account liabilities");
                    f = false;
                }
                    
            // Table 3 lists unit codes (ma_dvcs) missing from the unit catalog, as in the other
            // methods.
            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3],"ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                    f = false;
                }

            // Table 4 is the same year check as CO04's table 4, on nam_ngay_ky1.
            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                    else
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year","List of open windows in smaller");
                    f = false;
                }

            if (ds.Tables.Count > 5)
                if (ds.Tables[5].Rows.Count > 0)
                {
                    // Tables 5 to 7 share one ten-column spec of opening-period and year-opening
                    // debit and credit balances, in base and foreign currency. Entries may carry a
                    // third part such as N0 or N1 after the caption. Going by its title, table 5
                    // holds rows where both a debit and a credit balance were entered.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5],"nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                    else
                        ShowError(ds.Tables[5], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                    f = false;
                }

            // Going by its title, table 6 holds rows whose year-opening and period-opening
            // balances are not on the same side, debit or credit.
            if (ds.Tables.Count > 6)
                if (ds.Tables[6].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6],"nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                    else
                        ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Dr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                    f = false;
                }

            // Going by its title, table 7 holds rows with foreign-currency balances on an account
            // that is not a foreign-currency account. The title text is the same in both language
            // branches.
            if (ds.Tables.Count > 7)
                if (ds.Tables[7].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7],"nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                    else
                        ShowError(ds.Tables[7], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                    f = false;
                }
                    
            return f;
        }
        
        /// <summary>
        /// Reports the IN01 item-import tables at positions 0 to 18, and unlike the other methods
        /// it may write to the database. Tables 0 to 17 are reported on rows alone. Table 18, items
        /// already in the item catalog, asks the user whether to go on. The result is false if any
        /// of tables 0 to 17 had rows or if the user declines at table 18. It is true if tables 0
        /// to 17 were empty and table 18 was empty or the user continued.
        /// </summary>
        private static bool ShowError_IN01(DataSet ds)
        {
            var f = true;

            // Table 0 shows each duplicated item code with its count of duplicate lines in lan.
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "ma_vt:H=Mã vật tư;lan:H=Số dòng bị trùng", "Những mã trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "ma_vt:H=Item code;lan:H=Number of duplicate lines", "The duplicate code from Excel data");
                    f = false;
                }

            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "ma_vt_imex:H=Mã vật tư;ma_vt_long:H=Mã vật tư lồng", "Những mã lồng nhau");
                    else
                        ShowError(ds.Tables[1], "ma_vt_imex:H=Item code;ma_vt_long:H=Nested item code", "Nested code");
                    f = false;
                }

            // Tables 2 to 10, 14 and 15 each check one item account column (tk_vt, tk_gv, tk_dt
            // and so on) against the chart of accounts. Going by their titles, tables 2 and 14
            // also flag summary accounts.
            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    // For tables 2 to 10, the Vietnamese spec asks for ten_tk as the name column
                    // and the English spec asks for ten_tk2, so which name column is requested
                    // depends on M_LAN. Tables 14 and 15 use ten_tk in both branches.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2],"tk_vt:H=Tài khoản vật tư;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[2], "tk_vt:H=Item account e;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                    f = false;
                }

            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3],"tk_gv:H=Tài khoản giá vốn;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[3], "tk_gv:H=COGS account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4],"tk_dt:H=Tài khoản doanh thu;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[4], "tk_dt:H=Revenue account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 5)
                if (ds.Tables[5].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5],"tk_tl:H=Tài khoản trả lại;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[5], "tk_tl:H=Sales return account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 6)
                if (ds.Tables[6].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6],"tk_spdd:H=Tài khoản spdd;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[6], "tk_spdd:H=WIP product account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }
                    
            if (ds.Tables.Count > 7)
                if (ds.Tables[7].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7],"tk_nvl:H=Tài khoản NVL;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[7], "tk_nvl:H=Material account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 8)
                if (ds.Tables[8].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[8],"tk_ck:H=Tài khoản chiết khấu;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[8], "tk_ck:H=Discount account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 9)
                if (ds.Tables[9].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[9], "tk_km:H=Tài khoản khuyến mại;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[9], "tk_km:H=Promotion account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            if (ds.Tables.Count > 10)
                if (ds.Tables[10].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[10],"tk_dtnb:H=Tài khoản doanh thu nội bộ;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[10], "tk_dtnb:H=Internal revenue account;ten_tk2:H=Account name", "List of no account in the accounts list");
                    f = false;
                }

            // Tables 11 to 13 list values of nh_vt1, nh_vt2 and nh_vt3 that are missing from the
            // matching item group catalog 1, 2 or 3.
            if (ds.Tables.Count > 11)
                if (ds.Tables[11].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11],"nh_vt1:H=Nhóm vật tư 1", "Những nhóm vật tư không có trong danh mục nhóm vật tư 1");
                    else
                        ShowError(ds.Tables[11], "nh_vt1:H=Item group 1", "The group supplies not included in the list of material groups 1");
                    f = false;
                }

            if (ds.Tables.Count > 12)
                if (ds.Tables[12].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[12],"nh_vt2:H=Nhóm vật tư 2", "Những nhóm vật tư không có trong danh mục nhóm vật tư 2");
                    else
                        ShowError(ds.Tables[12], "nh_vt2:H=Item group 2", "The group supplies not included in the list of material groups 2");
                    f = false;
                }

            if (ds.Tables.Count > 13)
                if (ds.Tables[13].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[13],"nh_vt3:H=Nhóm vật tư 3", "Những nhóm vật tư không có trong danh mục nhóm vật tư 3");
                    else
                        ShowError(ds.Tables[13], "nh_vt3:H=Item group 3", "The group supplies not included in the list of material groups 3");
                    f = false;
                }

            if (ds.Tables.Count > 14)
                if (ds.Tables[14].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[14],"tk_cl_vt:H=Tài khoản chênh lệch giá vật tư;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[14], "tk_cl_vt:H=Difference cost account;ten_tk:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                    f = false;
                }
                    
            if (ds.Tables.Count > 15)
                if (ds.Tables[15].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[15],"tk_gg:H=Tài khoản giảm giá;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[15], "tk_gg:H=Devaluation account;ten_tk:H=Account name", "List of no account in the chart of accounts");
                    f = false;
                }

            // Table 16 is the unit-code check shared with the other imports.
            if (ds.Tables.Count > 16)
                if (ds.Tables[16].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[16],"ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[16], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                    f = false;
                }
                    
            // Going by its title, table 17 lists items whose hs_dvt_hai factor has more than six
            // integer digits.
            if (ds.Tables.Count > 17)
                if (ds.Tables[17].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[17],"ma_vt_he_so:H=Mã vật tư;hs_dvt_hai:H=Hệ số", "Danh sách mã vật tư có hệ số lớn hơn 6 số nguyên");
                    else
                        ShowError(ds.Tables[17], "ma_vt_he_so:H=Item code;hs_dvt_hai:H=Coefficient", "List of supplies codes with a coefficient greater than 6 integers");
                    f = false;
                }

            // Table 18 comes last, so when the continue branch reads f it already tells whether
            // any of tables 0 to 17 failed.
            if (ds.Tables.Count > 18)
                if (ds.Tables[18].Rows.Count > 0)
                {
                    // These two strings go to frmShow instead of ShowError. The spec here uses
                    // another form, column:width:h=caption, with an optional trailing N part.
                    var s = "";
                    var s1 = "";

                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        s = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư";
                        s1 = "Danh sách vật tư đã có trong danh mục vật tư";
                    }
                    else
                    {
                        s = "stt:45:h=No.:N;ma_vt:100:h=Item code;ten_vt2:250:h=Item name";
                        s1 = "List the item code exists in the list of items";
                    }

                    // The waiting window's Topmost is turned off before the modal dialog opens, so
                    // that window is no longer forced above other windows, including the dialog
                    // that follows.
                    StartUp.waiting.Topmost = false;
                    
                    // ShowDialog blocks until the user closes the form. Its isContinute flag then
                    // tells whether the user chose to go on although the items already exist in
                    // the catalog.
                    var frmAdo = new frmShow(ds.Tables[18], s1, s);
                    frmAdo.ShowDialog();
                    if (frmAdo.isContinute)
                    {
                        // Continuing is refused when any of tables 0 to 17 failed. The method
                        // returns false at once, the procedure is not run and nothing is written.
                        if (f == false) return false;

                        // The connection string comes from GetConnectionString with the argument
                        // shown. The connection is opened here and closed right after
                        // ExecuteNonQuery.
                        var cn = new SqlConnection(GetConnectionString(500000));
                        cn.Open();
                        // [norsanovt];2 calls procedure number 2 of the SQL Server numbered
                        // procedure group norsanovt. CommandTimeout is counted in seconds, as
                        // SqlCommand defines it.
                        var cm = new SqlCommand { CommandText = "EXEC [norsanovt];2 @user_id, @chep_de, @ma_dvcs", Connection = cn, CommandTimeout = 600000 };
                        cm.Parameters.AddWithValue("@user_id", StartUp._User_id);
                        cm.Parameters.AddWithValue("@chep_de", ChepDe);
                        // The unit code from SysObj is trimmed of surrounding spaces before it is
                        // sent as @ma_dvcs.
                        cm.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                        cm.ExecuteNonQuery();
                        cn.Close();

                        // Reached only when f was still true, so this keeps the result true once
                        // the procedure has run.
                        f = true;
                    }
                    else f = false;
                }
                    
            return f;
        }
        
        /// <summary>
        /// Reports the IN02 warehouse tables, going by their titles: duplicate site codes (0),
        /// nested site codes (1), consignment accounts tk_dl that are missing from the chart or are
        /// summary accounts (2), and unknown unit codes (3). Returns true only if all four are
        /// empty or absent.
        /// </summary>
        private static bool ShowError_IN02(DataSet ds)
        {
            var f = true;

            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "ma_kho:H=Mã kho;lan:H=Số dòng bị trùng", "Những mã trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "ma_kho:H=Site code;lan:H=Number of duplicate lines", "The duplicate code from Excel data");
                    f = false;
                }

            // Table 1 shows each imported site code next to its nested site code (ma_kho_long).
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "ma_kho_imex:H=Mã kho;ma_kho_long:H=Mã kho lồng", "Những mã lòng nhau");
                    else
                        ShowError(ds.Tables[1], "ma_kho_imex:H=Site code;ma_kho_long:H=Nested site code", "Nested code");
                    f = false;
                }

            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "tk_dl:H=Tài khoản đại lý", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[2], "tk_dl:H=Consignment acct.", "List of no account in the chart of accounts or consolidated accounts");
                    f = false;
                }

            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3],"ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                    f = false;
                }
                    
            return f;
        }
        
        /// <summary>
        /// Reports the AR07 salesman-code tables: codes duplicated in the Excel data (0) and nested
        /// codes (1). Returns true only if both are empty or absent.
        /// </summary>
        private static bool ShowError_AR07(DataSet ds)
        {
            var f = true;
                    
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0],"ma_pb:H=Mã NVBH;lan:H=Số dòng bị trùng", "Những mã trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "ma_pb:H=Salesman code;lan:H=Number of duplicate lines", "The duplicate code from Excel data");
                    f = false;
                }

            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1],"ma_pb_imex:H=Mã NVBH;ma_pb_long:H=Mã NVBH lồng", "Những mã lòng nhau");
                    else
                        ShowError(ds.Tables[1], "ma_pb_imex:H=Salesman code;ma_pb_long:H=Nested Salesman code", "Nested code");
                    f = false;
                }
                    
            return f;
        }
        
        /// <summary>
        /// Reports the IN03 item-group tables: duplicate pairs of group type and group code (0) and
        /// invalid group types (1). Both tables are reported only when their first column is
        /// loai_nh, so rows under another first column leave the result true.
        /// </summary>
        private static bool ShowError_IN03(DataSet ds)
        {
            var f = true;
                    
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                    if (ds.Tables[0].Columns[0].ColumnName == "loai_nh")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0], "loai_nh:H=Loại nhóm;ma_nh:H=Mã nhóm;lan:H=Số dòng bị trùng", "Những nhóm vật tư trùng số liệu trong Excel");
                        else
                            ShowError(ds.Tables[0], "loai_nh:H=Group type;ma_nh:H=Group code;lan:H=Number of duplicate lines", "The duplicate group of materials data in Excel");
                        f = false;
                    }

            // Table 1 shows only loai_nh, the group types that were not accepted.
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                    if (ds.Tables[1].Columns[0].ColumnName == "loai_nh")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[1],"loai_nh:H=Loại nhóm", "Loại nhóm vật tư không hợp lệ");
                        else
                            ShowError(ds.Tables[1], "loai_nh:H=Group type", "Type materials group invalid");
                        f = false;
                    }
                    
            return f;
        }
        #endregion
            
        #endregion 
    }
}
