/*
 * Turns the error tables returned by import checks, held in a DataSet, into on-screen lists and a
 * pass/fail answer, with one static method per import kind. Each method walks the tables. For each
 * table that has rows, it picks Vietnamese or English column headers and a title by StartUp.M_LAN
 * and hands them to ShowError, to ShowTrung, or in one case to an frmShow dialog. In most branches
 * a reported table turns the result false. ShowError_AR08 identifies a table by its first column's
 * name, while the other methods go by table position, some also checking that name. ShowError_CO01
 * can run a stored procedure after the user confirms continuing past a list, and ShowError_CO02
 * and ShowError_GL01 also consult DmIsOverWrite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using Infragistics.Controls.Schedules;
using Infragistics.Documents.Excel;
using System.Windows.Documents;
using System.Windows.Controls;
using static SmReport4.Report;
using Infragistics.Controls.Menus;
using System.Windows.Threading;
using DalnoLio;
using SmErrorLib;

namespace ImportDataTest
{
    internal partial class C_ImportVoucher
    {
        /// <summary>
        /// Goes through every table in ds and chooses a message by the name of the table's first
        /// column, not by its position, so the tables can come in any order. Tables with no rows,
        /// and tables whose first column matches none of the cases, are skipped without touching
        /// the result. Example: tables led by kh0 (2 rows), tk0 (0 rows) and an unlisted column (1
        /// row) give one message, for kh0, and a false result.
        /// </summary>
        private static bool ShowError_AR08(DataSet ds)
        {
            // Starts true and is only ever set to false here, so it stays true for a data set with
            // no tables or with only empty tables.
            bool bResult = true;
            foreach (DataTable workTable in ds.Tables)
            {
                // An empty table means its check passed, so no list is shown for it, and
                // Columns[0] is read only for tables that have rows.
                if (workTable.Rows.Count > 0)
                {
                    // The first column name works as the tag for the kind of error. Most tags end
                    // in 0, but ma_dvcs and nam are plain column names, so a table led by those
                    // columns is taken as the unit-code list or the simultaneous debit/credit list
                    // respectively.
                    switch (workTable.Columns[0].ColumnName)
                    {
                        // Rows repeated within the Excel data, keyed by year, account, customer
                        // and unit code. Each ShowError layout is a semicolon-separated list of
                        // column:H=header entries, some with a further :D, :N0 or :N1 part passed
                        // along after the header.
                        case "trung":
                            // Any language code other than V falls through to the English layout
                            // and title.
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS", "Danh sách số dư trùng từ dữ liệu Excel");
                            else
                                ShowError(workTable, "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code", "Duplicate balance from Excel data");
                            // Setting false does not leave the loop, so every failing table gets
                            // its own message, in the order the tables appear in ds.
                            bResult = false;
                            break;
                        // Order numbers from the import that are not in the order list. This case
                        // and ma_hd0 below share the same five columns; only the title tells the
                        // user which list the numbers were missing from.
                        case "dmhd0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "ma_qs:H=Quyển đh;ma_hd:H=Số đh bán;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã khách", "Danh sách đơn hàng không có trong danh sách đơn hàng");
                            else
                                ShowError(workTable, "ma_qs:H=Voucher book;ma_hd:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Cust ID", "List order is not in the order list");
                            bResult = false;
                            break;
                        // Same columns as dmhd0, but the Vietnamese title speaks of purchase
                        // invoice numbers missing from the purchase invoice list.
                        case "ma_hd0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "ma_qs:H=Quyển đh;ma_hd:H=Số đh bán;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã khách", "Danh sách số hđ mua không có trong danh sách hóa đơn mua");
                            else
                                ShowError(workTable, "ma_qs:H=Voucher book;ma_hd:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Cust ID", "List purchase numbers are not included in the invoice list");
                            bResult = false;
                            break;
                        // Customer codes from the import that are not in the customer catalog;
                        // only the code column is shown.
                        case "kh0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                            else
                                ShowError(workTable, "ma_kh:H=Cust ID", "List the Cust ID is not in the list of Customer");
                            bResult = false;
                            break;
                        // Per the Vietnamese title, accounts that are either missing from the
                        // chart of accounts or are summary accounts, which cannot take balances
                        // here.
                        case "tk0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                            else
                                ShowError(workTable, "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                            bResult = false;
                            break;
                        // Unit codes not in the unit catalog; the tag is the unit-code column
                        // itself.
                        case "ma_dvcs":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                            else
                                ShowError(workTable, "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                            bResult = false;
                            break;
                        // Shows the full set of period-opening and year-opening balances, in both
                        // base and foreign currency, so the user can see which amounts are
                        // involved in each row.
                        case "no_co0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Danh sách hóa đơn có nhập nợ và có");
                            else
                                ShowError(workTable, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1", "List invoice with debit and yes");
                            bResult = false;
                            break;
                        // Per the Vietnamese title, rows where a debit and a credit balance were
                        // entered at the same time; the layout is the same ten balance columns as
                        // no_co0.
                        case "nam":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                            else
                                ShowError(workTable, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                            bResult = false;
                            break;
                        // Per the Vietnamese title, the year-opening and period-opening balances
                        // of a row must both be on the debit side or both on the credit side.
                        case "no_co_dk0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                            else
                                ShowError(workTable, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                            bResult = false;
                            break;
                        // Per the Vietnamese title, foreign-currency balances entered for an
                        // account that is not a foreign-currency account. Only the period-opening
                        // columns are listed, without the year-opening ones.
                        case "istk_nt0":
                            if (StartUp.M_LAN.Equals("V"))
                                ShowError(workTable, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                            else
                                ShowError(workTable, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1", "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                            bResult = false;
                            break;
                    }
                }
            }
            // False when at least one table with rows matched one of the cases above.
            return bResult;
        }

        /// <summary>
        /// Reads up to nine tables by position, and each Tables.Count guard lets the data set end
        /// early. For example, a set of three tables checks only tables 0 to 2 and skips the rest.
        /// Tables 0 and 2 are reported only when their first column has the expected name; the
        /// others are reported whenever they have rows. Table 8, projects already in the catalog,
        /// is handled last and may lead to a confirmation dialog and a stored procedure call.
        /// </summary>
        private static bool ShowError_CO01(DataSet ds)
        {
            bool bResult = true;
            // Each table index below is guarded by its own count check, because the data set may
            // hold fewer tables than the method knows about.
            if (ds.Tables.Count > 0) // Có bảng lỗi bảng 0
            {
                if (ds.Tables[0].Rows.Count > 0) // Có dòng lỗi bảng 0
                {
                    // A table 0 with rows but a different first column gives no message and leaves
                    // the result unchanged.
                    if (ds.Tables[0].Columns[0].ColumnName == "trung")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0],
                                "ma_vv:H=Mã dự án", "Danh sách mã trùng từ dữ liệu Excel");
                        else
                            ShowError(ds.Tables[0],
                                "ma_vv:H=Project code", 
                                "The duplicate code from Excel data");
                        bResult = false;
                    }
                }
            }

            // Project codes nested inside one another: each row pairs a code with the code found
            // nested in it.
            if (ds.Tables.Count > 1) // Có bảng lỗi bảng 1
            {
                if (ds.Tables[1].Rows.Count > 0) // Có dòng lỗi bảng 1
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "ma_vv:H=Mã dự án;ma_vv_long:H=Mã dự án lồng", "Danh sách mã lòng nhau");
                    else
                        ShowError(ds.Tables[1], "ma_vv:H=Project code;ma_vv_long:H=Duplicate project code", 
                            "The nested code");
                    bResult = false;
                }
            }

            if (ds.Tables.Count > 2) // Có bảng lỗi bảng 2
            {
                if (ds.Tables[2].Rows.Count > 0) // Có dòng lỗi bảng 2
                {
                    // Customer codes not in the customer catalog, reported only when the table is
                    // led by ma_kh.
                    if (ds.Tables[2].Columns[0].ColumnName == "ma_kh")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(
                                ds.Tables[2], 
                                "ma_kh:H=Mã khách hàng", 
                                "Danh sách mã khách hàng không có trong danh mục khách hàng");
                        else
                            ShowError(
                                ds.Tables[2], 
                                "ma_kh:H=Cust ID", 
                                "List the client code is not in the list of customers");
                        bResult = false;
                    }
                }
            }

            // Unit codes not in the unit catalog; unlike tables 0 and 2, no column name is
            // checked.
            if (ds.Tables.Count > 3) // Có bảng lỗi bảng 3
            {
                if (ds.Tables[3].Rows.Count > 0) // Có dòng lỗi bảng 3
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách đơn vi cơ sở không có trong danh mục đơn vi cơ sở");
                    else
                        ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                    bResult = false;
                }
            }

            // Salesperson codes, column ma_bpkd, that are not in the salesperson catalog.
            if (ds.Tables.Count > 4) // Có bảng lỗi bảng 4
            {
                if (ds.Tables[4].Rows.Count > 0) // Có dòng lỗi bảng 4
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "ma_bpkd:H=Mã nvbh", "Danh sách nvbh không có trong danh mục nvbh");
                    else
                        ShowError(ds.Tables[4], "ma_bpkd:H=Salesman code",
                            "List the Salesman code is not in the list of Salesman code");
                    bResult = false;
                }
            }

            // Department codes, column ma_bpth, that are not in the department catalog.
            if (ds.Tables.Count > 5) // Có bảng lỗi bảng 5
            {
                if (ds.Tables[5].Rows.Count > 0) // Có dòng lỗi bảng 5
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "ma_bpth:H=Mã bpth", "Danh sách mã bpth không có trong danh mục bpth");
                    else
                        ShowError(ds.Tables[5], "ma_bpth:H=Department code", "List the department code is not in the list of department code");
                    bResult = false;
                }
            }
            // Per the Vietnamese title, project codes that do not fit the parent project code
            // given for them; each row pairs the code with its parent.
            if (ds.Tables.Count > 6) // Có bảng lỗi bảng 6
            {
                if (ds.Tables[6].Rows.Count > 0) // Có dòng lỗi bảng 6
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6],
                            "ma_vv:H=Mã dự án;ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án không đúng mã dự án mẹ");
                    else
                        ShowError(ds.Tables[6], 
                            "ma_vv:H=Project code;ma_vv_me:H=Parent project code",
                            "List project code invalid parent project code");
                    bResult = false;
                }
            }
            // Parent project codes that are not valid on their own.
            if (ds.Tables.Count > 7) // Có bảng lỗi bảng 7
            {
                if (ds.Tables[7].Rows.Count > 0) // Có dòng lỗi bảng 7
                {
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7], "ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án mẹ không hợp lệ");
                    else
                        ShowError(ds.Tables[7], "ma_vv_me:H=Parent project code", "List parent project code invalid");
                    bResult = false;
                }
            }
            // Table 8 is handled after all the others because what happens to it depends on
            // whether tables 0 to 7 already set the result to false.
            if (ds.Tables.Count > 8) // Có bảng lỗi bảng 8
            {
                if (ds.Tables[8].Rows.Count > 0) // Có dòng lỗi bảng 8
                {
                    // Both layouts in this block add a column width, such as 100 or 250, in each
                    // column:width:h=header entry, unlike the tables above.
                    string strColumn = "", strDesc = "";
                    // With ChepDe equal to 0 after trimming, projects already in the catalog count
                    // as a plain error. Any other ChepDe value offers the user the choice to
                    // continue instead.
                    if (ChepDe.Trim().Equals("0"))
                    {
                        if (ds.Tables.Count > 8) // Có bảng lỗi bảng 8
                        {
                            if (ds.Tables[8].Rows.Count > 0) // Có dòng lỗi bảng 8
                            {
                                if (StartUp.M_LAN.Equals("V"))
                                {
                                    // The English layout reads ten_vv2 where the Vietnamese one
                                    // reads ten_vv, so which name column is shown depends on the
                                    // language.
                                    strColumn = "ma_vv:100:h=Mã dự án;ten_vv:250:h=Tên dự án";
                                    strDesc = "Danh sách dự án đã có trong danh mục dự án";

                                }
                                else
                                {
                                    strColumn = "ma_vv:100:h=Project code;ten_vv2:250:h=Project name";
                                    strDesc = "List the project code exists in the list of project";
                                }
                                // Same treatment as the earlier tables: a message list and a false
                                // result, with no dialog and no procedure call.
                                ShowError(ds.Tables[8],
                                    strColumn, strDesc);
                                bResult = false;
                            }
                        }

                    }
                    else
                    {
                        if (StartUp.M_LAN.Equals("V"))
                        {
                            // This layout adds a numbered stt column, 45 wide, before the code and
                            // name columns.
                            strColumn = "stt:45:h=Stt:N;ma_vv:100:h=Mã dự án;ten_vv:250:h=Tên dự án";
                            strDesc = "Danh sách dự án đã có trong danh mục dự án";
                        }
                        else
                        {
                            strColumn = "stt:45:h=No.:N;ma_vv:100:h=Project code;ten_vv2:250:h=Project name";
                            strDesc = "List the project code exists in the list of project";
                        }
                        ((Window)StartUp.waiting).Topmost=false;
                        // The waiting window's Topmost was switched off on the line before so it
                        // cannot sit above this dialog. The dialog receives table 8, the title and
                        // the layout, in that order.
                        frmShow _f = new frmShow(ds.Tables[8], strDesc, strColumn);
                        // When isShowAllErr is set, the dialog is created but not shown, so the
                        // decision below rests on whatever isContinute holds without user input.
                        if (!isShowAllErr)
                            _f.ShowDialog();
                        // bResult is tested first, so after an error in tables 0 to 7 the
                        // procedure is not run and the method returns false, even if the user
                        // chose to continue.
                        if (bResult && _f.isContinute)
                        {
                            // The connection exists only on this path and is closed right after
                            // the procedure returns.
                            SqlConnection _con = new SqlConnection(GetConnectionString(500000));
                            _con.Open();
                            SqlCommand _cmd = new SqlCommand();
                            // The ;2 suffix calls member number 2 of the numbered SQL Server
                            // procedure group ImportDataTestvv. Its inputs are the user id, the
                            // untrimmed ChepDe value and the trimmed unit code from the system
                            // object.
                            _cmd.CommandText = "EXEC [ImportDataTestvv];2 @user_id, @chep_de, @ma_dvcs";
                            _cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                            _cmd.Parameters.AddWithValue("@chep_de", ChepDe);
                            _cmd.Parameters.AddWithValue("@ma_dvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
                            _cmd.Connection = _con;
                            // CommandTimeout is counted in seconds.
                            _cmd.CommandTimeout = 600000;
                            _cmd.ExecuteNonQuery();
                            _con.Close();
                            // Once the overwrite procedure has run, the result is set to true; this
                            // is reached only when tables 0 to 7 reported no errors earlier in this
                            // method.
                            bResult = true;
                        }
                        else bResult = false;
                    }
                }
            }

            // True only when no table produced an error message, or when table 8 was accepted and
            // the procedure ran.
            return bResult;
        }
        /// <summary>
        /// Hands the whole data set to ShowTrung with two layouts, one with the fee code alone and
        /// one pairing the fee code with its nested fee code. It then combines ShowTrung's answer
        /// with DmIsOverWrite's.
        /// </summary>
        private static bool ShowError_CO02(DataSet ds)
        {
            bool bResult = true;

            // The result of ShowTrung is kept and combined later. DmIsOverWrite stands first in
            // that && expression, so it is called even when ShowTrung returned false; putting
            // bResult first would skip the call in that case.
            if (StartUp.M_LAN.Equals("V"))
                bResult = ShowTrung(ds, "ma_phi:H=Mã phí",
                      "ma_phi_imex:H=Mã phí;ma_phi_long:H=Mã phí lồng");
            else
                bResult = ShowTrung(ds, "ma_phi:H=Fee code",
                      "ma_phi_imex:H=Fee code;ma_phi_long:H=Duplicate fee code");
            // The method returns what DmIsOverWrite answers, unless ShowTrung found a problem.
            bResult = DmIsOverWrite(ds) && bResult;
            // True only when ShowTrung and DmIsOverWrite both answered true.
            return bResult;
        }

        /// <summary>
        /// Reads up to eleven tables by position. Tables 0, 1, 2, 3, 7, 9 and 10 are reported only
        /// when their first column carries the expected name, and tables 4, 5, 6 and 8 whenever
        /// they have rows. A shorter data set simply skips the later checks, so a set of five
        /// tables never looks at tables 5 to 10.
        /// </summary>
        private static bool ShowError_CO03(DataSet ds)
        {
            bool bResult = true;
            if (ds.Tables.Count > 0) // Có bảng lỗi
            {
                if (ds.Tables[0].Rows.Count > 0) // Có dòng lỗi bảng 0
                {
                    // Balance rows repeated within the Excel data, keyed by year, account,
                    // project, customer and unit code.
                    if (ds.Tables[0].Columns[0].ColumnName == "trung")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0],
                                "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS",
                                "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(ds.Tables[0],
                                "nam:H=Year;tk:H=Account ;ma_vv:H=Project code;ma_kh:H=Cust ID;ma_dvcs:H=Unit code", "The duplicate balance from Excel data");
                        bResult = false;
                    }
                }
            }

            if (ds.Tables.Count > 1) // Có bảng lỗi
            {
                if (ds.Tables[1].Rows.Count > 0) // Có dòng lỗi bảng 1
                {
                    // Project codes not in the project catalog.
                    if (ds.Tables[1].Columns[0].ColumnName == "ma_vv")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[1], "ma_vv:H=Mã dự án",
                                "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(ds.Tables[1], "ma_vv:H=Project code",
                                "List of project code is not in the list of projects");
                        bResult = false;
                    }
                }
            }

            if (ds.Tables.Count > 2) // Có bảng lỗi
            {
                if (ds.Tables[2].Rows.Count > 0) // Có dòng lỗi bảng 2
                {
                    // Customer codes not in the customer catalog; same message as in
                    // ShowError_CO01.
                    if (ds.Tables[2].Columns[0].ColumnName == "ma_kh")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng",
                                "Danh sách mã khách hàng không có trong danh mục khách hàng");
                        else
                            ShowError(ds.Tables[2], "ma_kh:H=Cust ID",
                                "List the client code is not in the list of customers");
                        bResult = false;
                    }
                }
            }

            if (ds.Tables.Count > 3) // Có bảng lỗi
            {
                if (ds.Tables[3].Rows.Count > 0) // Có dòng lỗi bảng 3
                {
                    // Per the Vietnamese title, accounts missing from the chart of accounts or
                    // that are summary accounts.
                    if (ds.Tables[3].Columns[0].ColumnName == "tk")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[3], "tk:H=Tài khoản",
                                "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                        else
                            ShowError(ds.Tables[3], "tk:H=Account",
                                "List of no account in the chart of accounts or consolidated accounts");
                        bResult = false;
                    }
                }
            }

            if (ds.Tables.Count > 4) // Có bảng lỗi
            {
                if (ds.Tables[4].Rows.Count > 0) // Có dòng lỗi bảng 4
                {
                    // Unit codes not in the unit catalog, reported without a column-name check.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[4], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                    bResult = false;
                }
            }

            if (ds.Tables.Count > 5) // Có bảng lỗi
            {
                if (ds.Tables[5].Rows.Count > 0) // Có dòng lỗi bảng 5
                {
                    // Per the Vietnamese title, rows whose year, shown from nam_ngay_ky1, is
                    // earlier than the year the books were opened. Table 8 below is the matching
                    // check for later years.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                    else
                        ShowError(ds.Tables[5], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                    bResult = false;
                }
            }

            if (ds.Tables.Count > 6) // Có bảng lỗi
            {
                if (ds.Tables[6].Rows.Count > 0) // Có dòng lỗi bảng 6
                {
                    // Per the Vietnamese title, rows that enter a debit and a credit balance at
                    // once. The layout includes the opening balances in base and foreign currency
                    // so the conflicting amounts are visible.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6],
                            "nam:H=Năm;tk:H=Tài khoản;ma_vv:H=Mã dự án;ma_kh:H=Mã khách hàng;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;ma_dvcs:H=Mã ĐVCS",
                            "Không được phép nhập đồng thời dư nợ và dư có");
                    else
                        ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;ma_vv:H=Project code;ma_kh:H=Cust ID;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;ma_dvcs:H=Unit code", "Not allowed to enter simultaneously and outstanding balances");
                    bResult = false;
                }
            }
            
            if (ds.Tables.Count > 7) // Có bảng lỗi
            {
                if (ds.Tables[7].Rows.Count > 0) // Có dòng lỗi bảng 7
                {
                    // Per the Vietnamese title, projects that track balances by customer but have
                    // no customer code; each row pairs the project code, read from ma_vv_kh, with
                    // the empty customer code.
                    if (ds.Tables[7].Columns[0].ColumnName == "ma_vv_kh")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[7], "ma_vv_kh:H=Mã dự án;ma_kh:H=Mã khách hàng",
                                "Không được bỏ trống mã khách hàng đối với mã dự án có theo dõi số dư theo khách hàng");
                        else
                            ShowError(ds.Tables[7], "ma_vv_kh:H=Project code;ma_kh:H=Cust ID", "No customer is vacant code for code tracking projects according to customer balances");
                        bResult = false;
                    }
                }
            }
            if (ds.Tables.Count > 8) // Có bảng lỗi
            {
                if (ds.Tables[8].Rows.Count > 0) // Có dòng lỗi bảng 8
                {
                    // Per the Vietnamese title, rows whose year, from nam_ngay_ky2, is later than
                    // the year the books were opened.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[8], "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                    else
                        ShowError(ds.Tables[8], "nam_ngay_ky2:H=Year", "List of open windows in bigger");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 9) // Có bảng lỗi
            {
                if (ds.Tables[9].Rows.Count > 0) // Có dòng lỗi bảng 9
                {
                    // Per the Vietnamese title, a customer code was entered for a project that
                    // does not track receivables and payables. The check needs the table to be led
                    // by ma_kh.
                    if (ds.Tables[9].Columns[0].ColumnName == "ma_kh")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[9], "ma_kh:H=Mã khách hàng;ma_vv:H=Mã dự án",
                                "Danh sách dự án không theo dõi công nợ mà có nhập mã khách hàng");
                        else
                            ShowError(ds.Tables[9], "ma_kh:H=Cust ID;ma_vv:H=Project code", "The list of projects does not track liabilities but the customer code is entered");
                        bResult = false;
                    }
                }
            }
            if (ds.Tables.Count > 10) // Có bảng lỗi
            {
                if (ds.Tables[10].Rows.Count > 0) // Có dòng lỗi bảng 10
                {
                    // Per the Vietnamese title, a customer code was entered on an account that is
                    // not a receivable or payable account. This is also led by ma_kh, but paired
                    // with the account rather than the project.
                    if (ds.Tables[10].Columns[0].ColumnName == "ma_kh")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[10], "ma_kh:H=Mã khách hàng;tk:H=Tài khoản",
                                "Danh sách tài khoản không phải tài khoản công nợ mà có nhập mã khách hàng");
                        else
                            ShowError(ds.Tables[10], "ma_kh:H=Cust ID;tk:H=Account", "List of accounts that are not debited accounts but have a customer code");
                        bResult = false;
                    }
                }
            }
            // False if any of the up to eleven tables produced a message.
            return bResult;
        }

        /// <summary>
        /// Reads up to five tables by position for project balances by phase. Tables 0 to 2 are
        /// reported only when their first column carries the expected name, and tables 3 and 4
        /// whenever they have rows.
        /// </summary>
        private static bool ShowError_CO04(DataSet ds)
        {
            bool bResult = true;
            if (ds.Tables.Count > 0) // Có bảng lỗi
            {
                if (ds.Tables[0].Rows.Count > 0) // Có dòng lỗi bảng 0
                {
                    // Balance rows repeated within the Excel data, keyed by year, project, phase
                    // and unit code.
                    if (ds.Tables[0].Columns[0].ColumnName == "trung")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[0],
                                "nam:H=Năm;;ma_vv:H=Mã dự án;ma_gd:H=Mã giai đoạn;ma_dvcs:H=Mã ĐVCS",
                                "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(ds.Tables[0],
                                "nam:H=Year;ma_vv:H=Project code;ma_gd:H=Phase Code;ma_dvcs:H=Unit code", "The duplicate balance from Excel data");
                        bResult = false;
                    }
                }
            }
            if (ds.Tables.Count > 1) // Có bảng lỗi
            {
                if (ds.Tables[1].Rows.Count > 0) // Có dòng lỗi bảng 1
                {
                    // Project codes not in the project catalog, as in ShowError_CO03.
                    if (ds.Tables[1].Columns[0].ColumnName == "ma_vv")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[1], "ma_vv:H=Mã dự án",
                                "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(ds.Tables[1], "ma_vv:H=Project code",
                                "List of project code is not in the list of projects");
                        bResult = false;
                    }
                }
            }
            if (ds.Tables.Count > 2) // Có bảng lỗi
            {
                if (ds.Tables[2].Rows.Count > 0) // Có dòng lỗi bảng 2
                {
                    // Phase codes, column ma_gd, that are not in the phase catalog.
                    if (ds.Tables[2].Columns[0].ColumnName == "ma_gd")
                    {
                        if (StartUp.M_LAN.Equals("V"))
                            ShowError(ds.Tables[2], "ma_gd:H=Mã giai đoạn",
                                "Danh sách mã giai đoạn không có trong danh mục giai đoạn");
                        else
                            ShowError(ds.Tables[2], "ma_gd:H=Phase Code",
                                "List the phase code is not in the list of phase");
                        bResult = false;
                    }
                }
            }
            if (ds.Tables.Count > 3) // Có bảng lỗi
            {
                if (ds.Tables[3].Rows.Count > 0) // Có dòng lỗi bảng 3
                {
                    // Unit codes not in the unit catalog, reported without a column-name check.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 4) // Có bảng lỗi
            {
                if (ds.Tables[4].Rows.Count > 0) // Có dòng lỗi bảng 4
                {
                    // Per the Vietnamese title, years earlier than the year the books were opened;
                    // unlike ShowError_CO03, there is no later-year check here.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                    else
                        ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                    bResult = false;
                }
            }

            // False if any of the up to five tables produced a message.
            return bResult;
        }

        /// <summary>
        /// Reads up to seven tables by position for the chart-of-accounts import. It checks no
        /// column names, so each table is reported whenever it has rows. It finishes by combining
        /// the result with DmIsOverWrite, which is called in every case.
        /// </summary>
        private static bool ShowError_GL01(DataSet ds)
        {
            bool bResult = true;
            if (ds.Tables.Count > 0) // Có bảng lỗi
            {
                if (ds.Tables[0].Rows.Count > 0) // Có dòng lỗi bảng 0
                {
                    // Accounts repeated within the Excel data, shown from column tk0.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "tk0:H=Tài khoản", "Danh sách tài khoản trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "tk0:H=Account", "The duplicate accounts from Excel data");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 1) // Có bảng lỗi
            {
                if (ds.Tables[1].Rows.Count > 0) // Có dòng lỗi bảng 1
                {
                    // Per the Vietnamese title, accounts that are nested in one another or do not
                    // match their parent account. Each row shows the account, the nested account
                    // and the parent.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1],
                            "tk0_imex:H=Tài khoản;tk0_long:H=Tài khoản lồng;tk_me:H=Tài khoản mẹ",
                            "Danh sách tài khoản lồng nhau hay không đúng tài khoản mẹ");
                    else
                        ShowError(ds.Tables[1], "tk0_imex:H=Account;tk0_long:H=Duplicate account;tk_me:H=Parent account",
                            "These accounts are not properly nested or parent account");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 2) // Có bảng lỗi
            {
                if (ds.Tables[2].Rows.Count > 0) // Có dòng lỗi bảng 2
                {
                    // Accounts whose account group is missing or not valid.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "tk0_imex:H=Tài khoản;nh_tk0:H=Nhóm tài khoản",
                            "Danh sách tài khoản chưa khai báo nhóm tài khoản hoặc nhóm tài khoản không đúng");
                    else
                        ShowError(ds.Tables[2], "tk0_imex:H=Account;nh_tk0:H=Account group", "The group declared no account or group of accounts not properly account");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 3) // Có bảng lỗi
            {
                if (ds.Tables[3].Rows.Count > 0) // Có dòng lỗi bảng 3
                {
                    // Accounts whose currency code is missing or not valid.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ",
                            "Danh sách tài khoản chưa khai báo mã n.tệ hoặc mã n.tệ không đúng");
                    else
                        ShowError(ds.Tables[3], "tk0_imex:H=Account;ma_nt:H=Currency", "These accounts have not declared or Currency code Currency code is not correct");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 4) // Có bảng lỗi
            {
                if (ds.Tables[4].Rows.Count > 0) // Có dòng lỗi bảng 4
                {
                    // Per the Vietnamese header, accounts whose method for the booked exchange
                    // rate on the debit side is missing or not valid. The currency column is shown
                    // alongside.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_no:H=PP tính tggs nợ",
                            "Danh sách tài khoản chưa khai báo PP tính tggs nợ hoặc PP tính tggs nợ không đúng");
                    else
                        ShowError(ds.Tables[4], "tk0_imex:H=Account;ma_nt:H=Currency;loai_cl_no:H=Dr. booked rate calc. option",
                            "These accounts have not declared the percentage method or book value method of calculating debt ratio is not correct book value of debt");
                    bResult = false;
                }
            }
            if (ds.Tables.Count > 5) // Có bảng lỗi
            {
                if (ds.Tables[5].Rows.Count > 0) // Có dòng lỗi bảng 5
                {
                    // The credit-side counterpart of table 4, checking loai_cl_co instead of
                    // loai_cl_no.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "tk0_imex:H=Tài khoản;ma_nt:H=Mã n.tệ;loai_cl_co:H=PP tính tggs có",
                            "Danh sách tài khoản chưa khai báo PP tính tggs có hoặc PP tính tggs có không đúng");
                    else
                        ShowError(ds.Tables[5], "tk0_imex:H=Account;ma_nt:H=Currency;loai_cl_co:H=Cr. booked rate calc. option",
                            "These accounts have not declared the percentage method or book value method of recording the rates have not right");
                    bResult = false; ;
                }
            }
            if (ds.Tables.Count > 6) // Có bảng lỗi
            {
                if (ds.Tables[6].Rows.Count > 0) // Có dòng lỗi bảng 6
                {
                    // Accounts whose ma_bpht code is not valid.
                    if (StartUp.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6], "tk0_imex:H=Tài khoản;ma_bpht:H=Mã bpht",
                            "Danh sách tài khoản có mã bpht không hợp lệ");
                    else
                        ShowError(ds.Tables[6], "tk0_imex:H=Account;ma_bpht:H=Dept. code", "These accounts have dept. code is not valid");
                    bResult = false;
                }
            }
            // DmIsOverWrite sees the whole data set after the messages above, and its answer
            // counts only when tables 0 to 6 reported no errors.
            bResult = DmIsOverWrite(ds) && bResult;
            // True only when tables 0 to 6 were all empty or absent and DmIsOverWrite answered
            // true.
            return bResult;
        }
    }
}
