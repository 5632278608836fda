/*
 * Turns the tables returned by import validation into error listings for five import kinds and
 * reports whether the import may go on. Each method takes a DataSet, calls ShowError for every
 * failing check it recognises, and returns false if any of those checks had rows. AP08 and AR08
 * identify each table by the name of its first column. AR09, CO01 and CO02 identify tables by
 * their position, and some of those checks also test the first column name.
 * DalnoLio.StartupBase.M_LAN picks Vietnamese ("V") or English headings and titles throughout.
 * CO01 can also show an interactive list and, if the user continues, run procedure 2 of
 * Info.PostProc; CO02 combines ShowTrung and DmIsOverWrite with its own checks.
 */
using Infragistics.Documents.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        //
        // AP08
        //
        private static bool ShowError_AP08(DataSet ds)
        {
            // Only a matched case clears ok. A DataSet with no tables, with only empty tables, or
            // whose tables have first columns matching no case therefore returns true.
            bool ok = true;
            // Every table is visited and there is no early exit, so several failing checks each
            // get their own listing, shown in the DataSet's table order.
            foreach (DataTable t in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read, so a check that found
                // nothing produces no listing and leaves ok unchanged.
                if (t.Rows.Count > 0)
                {
                    // The first column's name identifies the check, so a table's position does not
                    // matter here. For example, a table whose first column is "kh0" gets the
                    // unknown-supplier listing wherever it sits in the DataSet.
                    switch (t.Columns[0].ColumnName)
                    {
                        case "trung": //Trùng mã số
                            // Any M_LAN value other than "V" gets English text. In each spec,
                            // entries are separated by semicolons. The part before ":H=" is a
                            // column name, the text after it is the heading, and some entries end
                            // with a format code such as N0, N1 or D.
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS", 
                                    "Danh sách số dư trùng từ dữ liệu Excel");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code",
                                    "Duplicate balance from Excel data");
                            // Clearing ok here is what makes the whole import fail for a duplicate
                            // key of year, account, customer and unit.
                            ok = false;
                            break;
                        // This case lists the book, number, date, account and customer of each
                        // purchase invoice reference. The date column carries the D format code.
                        case "ma_hdm0": //Số hđ mua không có trong ds hóa đơn mua
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_qs:H=Quyển đh;ma_hdm:H=Số đh mua;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã khách",
                                    "Danh sách số hđ mua không có trong danh sách hóa đơn mua");
                            else
                                ShowError(t, "ma_qs:H=Voucher book;ma_hdm:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Supp ID",
                                    "List purchase numbers are not included in the invoice list");
                            ok = false;
                            break;
                        // This case gets a single-column listing of supplier codes; only ma_kh is
                        // named in the spec.
                        case "kh0": //Mã ncc không có trong danh mục ncc
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_kh:H=Mã ncc", "Danh sách mã ncc không có trong danh mục ncc");
                            else
                                ShowError(t, "ma_kh:H=Supp ID", "List the Supp ID is not in the list of supplier");
                            ok = false;
                            break;
                        // Only the tk column is shown, under one title that covers both a missing
                        // account and a summary account.
                        case "tk0": //tk0 tài k không có trong danh mục tk hoặc tk tổng hợp
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                            else
                                ShowError(t, "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                            ok = false;
                            break;
                        // The column spec is identical to the ma_hdm0 case; only the title
                        // differs, so both checks show the same fields.
                        case "dmhdm0": //Đơn hàng mua không có trong ds hóa đơn mua
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_qs:H=Quyển đh;ma_hdm:H=Số đh mua;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã ncc",
                                    "Danh sách đơn hàng mua không có trong danh sách đơn hàng mua");
                            else
                                ShowError(t, "ma_qs:H=Voucher book;ma_hdm:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Supp ID",
                                    "List purchase order is not on the purchase order list");
                            ok = false;
                            break;
                        // Unlike the other cases, this label is a plain column name with no
                        // trailing 0. A table is matched only if its first column is literally
                        // "ma_dvcs".
                        case "ma_dvcs": //Mã ĐVCS không có trong danh mục ĐVCS
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                            else
                                ShowError(t, "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                            ok = false;
                            break;
                        // This case is matched when the table starts with the year column. It
                        // lists ten balance columns: local amounts use N0 and foreign-currency
                        // amounts use N1.
                        case "nam": //Nhập dư nợ và dư có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Không được phép nhập đồng thời dư nợ và dư có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1",
                                    "Not allowed to enter simultaneously and outstanding balances");
                            ok = false;
                            break;
                        // This case uses the same ten-column layout as the "nam" case; only the
                        // title differs.
                        case "no_co0":  //Nhập dư nợ và dư có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Danh sách hóa đơn có nhập nợ và có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1",
                                    "List invoice with debit and yes");
                            ok = false;
                            break;
                        // This case again uses the ten-column layout. The title states the rule
                        // that year-opening and period-opening balances must sit on the same side,
                        // debit or credit.
                        case "no_co_dk0":  //Dư đầu năm và dư đầu kỳ không cùng là nợ hoặc có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1",
                                    "Opening balance, beginning balance to the debt or is there");
                            ok = false;
                            break;
                        // Only the six period-opening columns are listed here, not the
                        // year-opening ones.
                        case "istk_nt0":  //Nhập số dư ngoại tệ không có tk ngoại tệ
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1",
                                    "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Dr. balance:N1",
                                    "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                            ok = false;
                            break;
                    }
                }
            }

            // Returns true only if no table with rows matched any case above.
            return ok;
        }

        //
        // AR08
        //
        private static bool ShowError_AR08(DataSet ds)
        {
            // Mirrors ShowError_AP08 for the customer side. The logic is the same: a failing table
            // is found by its first column name, and any matched table with rows clears ok.
            bool ok = true;
            foreach (DataTable t in ds.Tables)
            {
                if (t.Rows.Count > 0)
                {
                    // Tables whose first column matches none of these labels are ignored and do
                    // not affect the result.
                    switch (t.Columns[0].ColumnName)
                    {
                        case "trung": //Trùng mã số
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS",
                                    "Danh sách số dư trùng từ dữ liệu Excel");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;ma_kh:H=Cust ID;ma_dvcs:H=Unit code",
                                    "Duplicate balance from Excel data");
                            ok = false;
                            break;
                        // The customer-side counterpart of AP08's ma_hdm0 case. It lists the ma_hd
                        // column in place of ma_hdm.
                        case "ma_hd0": //Số hđ mua không có trong ds hóa đơn mua
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_qs:H=Quyển đh;ma_hd:H=Số đh bán;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã khách",
                                    "Danh sách số hđ mua không có trong danh sách hóa đơn mua");
                            else
                                ShowError(t, "ma_qs:H=Voucher book;ma_hd:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Cust ID",
                                    "List purchase numbers are not included in the invoice list");
                            ok = false;
                            break;
                        // This case uses the same kh0 label as AP08, but here the codes are
                        // reported against the customer list.
                        case "kh0": //Mã khách hàng không có trong danh mục khách hàng
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                            else
                                ShowError(t, "ma_kh:H=Cust ID", "List the Cust ID is not in the list of Customer");
                            ok = false;
                            break;
                        case "tk0": //tk0 tài k không có trong danh mục tk hoặc tk tổng hợp
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                            else
                                ShowError(t, "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                            ok = false;
                            break;
                        // This case uses the same columns as ma_hd0 and is matched on dmhd0, the
                        // customer-side label.
                        case "dmhd0": //Đơn hàng không có trong ds đơn hàng
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_qs:H=Quyển đh;ma_hd:H=Số đh bán;ngay_ct:H=Ngày đh:D;tk:H=Tài khoản;ma_kh:H=Mã khách",
                                    "Danh sách đơn hàng không có trong danh sách đơn hàng");
                            else
                                ShowError(t, "ma_qs:H=Voucher book;ma_hd:H=PO No.;ngay_ct:H=Voucher date:D;tk:H=Account;ma_kh:H=Cust ID",
                                    "List order is not in the order list");
                            ok = false;
                            break;
                        case "ma_dvcs": //Mã ĐVCS không có trong danh mục ĐVCS
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                            else
                                ShowError(t, "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                            ok = false;
                            break;
                        // The balance-column cases from here on have the same layouts as in
                        // ShowError_AP08.
                        case "nam": //Nhập dư nợ và dư có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Không được phép nhập đồng thời dư nợ và dư có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1",
                                    "Not allowed to enter simultaneously and outstanding balances");
                            ok = false;
                            break;
                        case "no_co0":  //Nhập dư nợ và dư có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Danh sách hóa đơn có nhập nợ và có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1",
                                    "List invoice with debit and yes");
                            ok = false;
                            break;
                        case "no_co_dk0":  //Dư đầu năm và dư đầu kỳ không cùng là nợ hoặc có
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;"
                                    + "du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1",
                                    "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;"
                                    + "du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=Year-opening Cr. balance:N1",
                                    "Opening balance, beginning balance to the debt or is there");
                            ok = false;
                            break;
                        // As in AP08, only the six period-opening columns are listed for the
                        // foreign-currency account check.
                        case "istk_nt0":  //Nhập số dư ngoại tệ không có tk ngoại tệ
                            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                                ShowError(t, "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;"
                                    + "du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1",
                                    "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                            else
                                ShowError(t, "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;"
                                    + "du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Dr. balance:N1",
                                    "Do not have a foreign currency account, not allowed to enter the foreign currency balances");
                            ok = false;
                            break;
                    }
                }
            }

            // False means at least one recognised table had rows.
            return ok;
        }

        //
        // AR09
        //
        private static bool ShowError_AR09(DataSet ds)
        {
            // Here tables are read by fixed position, and every index is guarded by a Tables.Count
            // check. A DataSet with, say, three tables runs only the first three checks and skips
            // the rest.
            bool ok = true;
            // Table 0 counts only if it has rows and its first column is "trung". If the first
            // column has any other name, the table is ignored even when it has rows.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_bp:H=Mã NVBH;ma_kh:H=Mã khách hàng;ma_dvcs:H=Mã ĐVCS",
                        "Danh sách số dư trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account ;ma_bp:H=Salesman code;ma_kh:H=Cust ID;ma_dvcs:H=Unit code",
                        "The duplicate balance from Excel data");
                ok = false;
            }
            // Table 1 lists salesman codes and must begin with ma_bp. Each check is independent,
            // so a failure here does not stop the later tables from being shown.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "ma_bp")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_bp:H=Mã NVBH", "Danh sách mã NVBH không có trong danh mục nvbh");
                else
                    ShowError(ds.Tables[1], "ma_bp:H=Salesman code", "List of salesman code is not in the list of salesman");
                ok = false;
            }
            // Table 2 must begin with ma_kh to be reported as unknown customer codes.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_kh")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else
                    ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                ok = false;
            }
            // Table 3 must begin with tk. Its Vietnamese title adds the case of accounts that are
            // not receivable or payable accounts.
            if (ds.Tables.Count>3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "tk")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tk không có trong dmtk hoặc  tk tổng hợp hoặc không phải tk c.nợ");
                else
                    ShowError(ds.Tables[3], "tk:H=Account", "List of invalid account");
                ok = false;
            }

            // From table 4 on, most checks test rows only, not the first column name. Any rows in
            // table 4 are reported as unknown unit codes.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[4], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                ok = false;
            }
            // Table 5 shows a single column, nam_ngay_ky1, under a Year heading. The Vietnamese
            // title says these years are earlier than the book-opening year.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[5], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                ok = false;
            }
            // Table 6 lists rows that have both debit and credit period-opening balances. It shows
            // year, account, salesman, customer and unit alongside the four amounts.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;ma_bp:H=Mã NVBH;ma_kh:H=Mã khách hàng;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;ma_dvcs:H=Mã ĐVCS",
                        "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;ma_bp:H=Salesman code;ma_kh:H=Cust ID;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;ma_dvcs:H=Unit code",
                        "Not allowed to enter simultaneously and outstanding balances");
                ok = false;
            }
            // Table 7 is one of the few positional checks with a name test again; it must begin
            // with ma_nt.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0 && ds.Tables[7].Columns[0].ColumnName == "ma_nt")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_nt:H=Mã n.tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                else
                    ShowError(ds.Tables[7], "ma_nt:H=FC ID", "List the FC code is not in the list of FC");
                ok = false;
            }
            // Table 8 is the counterpart of table 5. It uses nam_ngay_ky2, and the Vietnamese
            // title says the years are later than the book-opening year.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                else
                    ShowError(ds.Tables[8], "nam_ngay_ky2:H=Year", "List of open windows in bigger");
                ok = false;
            }
            // The result is true only when none of the nine positions had a failing table.
            return ok;
        }

        //
        // CO01
        //
        private static bool ShowError_CO01(DataSet ds)
        { 
            // Uses the same positional scheme as ShowError_AR09, for project-code imports. Tables
            // 0 to 10 are plain listings, and table 11 can end in running a database procedure.
            bool ok = true;
            // Table 0 is the only check in this method that also requires a specific first column
            // name besides table 2 (ma_kh).
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_vv:H=Mã dự án", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_vv:H=Project code", "The duplicate code from Excel data");
                ok = false;
            }
            // Table 1 pairs each project code with the code it nests under, ma_vv_long. Both
            // columns are shown.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án;ma_vv_long:H=Mã dự án lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_vv:HProject code;ma_vv_long:H=Duplicate project code", "The nested code");
                ok = false;
            }
            // Table 2 lists customer codes missing from the customer list and must begin with
            // ma_kh.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "ma_kh")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_kh:H=Mã khách hàng", "Danh sách mã khách hàng không có trong danh mục khách hàng");
                else
                    ShowError(ds.Tables[2], "ma_kh:H=Cust ID", "List the client code is not in the list of customers");
                ok = false;
            }
            // Tables 3 to 10 need only rows, not a column name, to count as failures.
            if (ds.Tables.Count > 3  && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách đơn vi cơ sở không có trong danh mục đơn vi cơ sở");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "List the unit code is not in the list of unit code");
                ok = false;
            }
            // Table 4 shows salesman codes through the ma_bpkd column.
            if (ds.Tables.Count > 4  && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_bpkd:H=Mã nvbh", "Danh sách nvbh không có trong danh mục nvbh");
                else
                    ShowError(ds.Tables[4], "ma_bpkd:H=Salesman code", "List the Salesman code is not in the list of Salesman code");
                ok = false;
            }
            // Table 5 shows department codes through the ma_bpth column.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "ma_bpth:H=Mã bpth", "Danh sách mã bpth không có trong danh mục bpth");
                else
                    ShowError(ds.Tables[5], "ma_bpth:H=Department code", "List the department code is not in the list of department code");
                ok = false;
            }
            // Table 6 shows each project code next to its parent code, ma_vv_me. The title says
            // the project code does not fit that parent.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_vv:H=Mã dự án;ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án không đúng mã dự án mẹ");
                else
                    ShowError(ds.Tables[6], "ma_vv:H=Project code;ma_vv_me:H=Parent project code", "List project code invalid parent project code");
                ok = false;
            }
            // Table 7 lists parent codes that are themselves invalid.
            if (ds.Tables.Count > 7  && ds.Tables[7].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ma_vv_me:H=Mã dự án mẹ", "Danh sách mã dự án mẹ không hợp lệ");
                else
                    ShowError(ds.Tables[7], "ma_vv_me:H=Parent project code", "List parent project code invalid");
                ok = false;
            }
            // Tables 8, 9 and 10 report project group codes 1, 2 and 3 through the nh_vv1, nh_vv2
            // and nh_vv3 columns.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "nh_vv1:H=Mã nhóm 1", "Danh sách mã nhóm 1 không có trong danh mục nhóm dự án");
                else
                    ShowError(ds.Tables[8], "nh_vv1:H=Group code 1", "List group code 1 is not in the list of group code");
                ok = false;
            }
            if (ds.Tables.Count > 9  && ds.Tables[9].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "nh_vv2:H=Mã nhóm 2", "Danh sách mã nhóm 2 không có trong danh mục nhóm dự án");
                else
                    ShowError(ds.Tables[9], "nh_vv2:H=Group code 2", "List group code 2 is not in the list of group code");
                ok = false;
            }
            if (ds.Tables.Count > 10  && ds.Tables[10].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "nh_vv3:H=Mã nhóm 3", "Danh sách mã nhóm 3 không có trong danh mục nhóm dự án");
                else
                    ShowError(ds.Tables[10], "nh_vv3:H=Group code 3", "List group code 3 is not in the list of group code");
                ok = false;
            }
            // Table 11 lists projects already in the project list. What happens next depends on
            // ChepDe.
            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                // These column specs add a width after the column name, as in "ma_vv:100:h=...",
                // and use a lowercase h for the heading.
                string cot="", gt="";
                // When the trimmed ChepDe equals "0", existing projects are simply a failure: they
                // are listed and ok becomes false, with no chance to continue.
                if(ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 11  && ds.Tables[11].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            // The Vietnamese layout shows ten_vv as the name column, while the
                            // English one shows ten_vv2.
                            cot = "ma_vv:100:h=Mã dự án;ten_vv:250:h=Tên dự án";
                            gt = "Danh sách dự án đã có trong danh mục dự án";
                        }
                        else
                        {
                            cot = "ma_vv:100:h=Project code;ten_vv2:250:h=Project name";
                            gt = "List the project code exists in the list of project";
                        }
                        // The same ShowError call is used as for the other checks, with the spec
                        // and title chosen just above.
                        ShowError(ds.Tables[11], cot, gt);
                        // This branch always fails the import when table 11 has rows.
                        ok = false;
                    }
                }
                else
                 {
                    // For any other ChepDe value, the listing gets a numbered stt column first. It
                    // opens in frmShow, which offers a way to continue.
                    if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    {
                        cot = "stt:45:h=Stt:N;ma_vv:100:h=Mã dự án;ten_vv:250:h=Tên dự án";
                        gt = "Danh sách dự án đã có trong danh mục dự án";
                    }
                    else
                    {
                        cot = "stt:45:h=No.:N;ma_vv:100:h=Project code;ten_vv2:250:h=Project name";
                        gt = "List the project code exists in the list of project";
                    }
                    // The waiting window's Topmost flag is cleared before the dialog opens, so
                    // that window does not stay above it.
                    StartUp.waiting.Topmost = false;
                    // frmShow takes the title before the column spec, which is the reverse of
                    // ShowError's argument order.
                    frmShow ff = new frmShow(ds.Tables[11], gt, cot);
                    // With isShowAllErr set, the dialog is never shown, so the decision below
                    // reads ff.isContinute without any user input.
                    if (!isShowAllErr)
                        ff.ShowDialog();
                    // Only when the checks above passed and the user chooses to continue is
                    // procedure 2 run, with the current user, ChepDe and the session's unit code.
                    // Declining, or an earlier failure, leaves ok false and runs nothing.
                    if (ok && ff.isContinute)
                    {
                        // A new connection is opened for this one command and closed after it. The
                        // argument passed to GetConnectionString is used as given.
                        SqlConnection SQLCon = new SqlConnection(GetConnectionString(500000));
                        SQLCon.Open();
                        SqlCommand SQLCom = new SqlCommand();
                        // The procedure name comes from Info.PostProc. It is trimmed, and every
                        // "]" is doubled so the name stays one bracketed identifier: "a]b" becomes
                        // [a]]b]. The ";2" suffix calls numbered procedure 2 of that name.
                        SQLCom.CommandText = "EXEC [" + Info.PostProc.Trim().Replace("]", "]]") + "];2 @user_id, @chep_de, @ma_dvcs";
                        // The user id, ChepDe and unit code are sent as parameters rather than
                        // pasted into the SQL text.
                        SQLCom.Parameters.AddWithValue("@user_id", StartUp._User_id);
                        SQLCom.Parameters.AddWithValue("@chep_de", ChepDe);
                        // The unit code is trimmed before it is sent, just as the procedure name
                        // was.
                        SQLCom.Parameters.AddWithValue("@ma_dvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
                        SQLCom.Connection = SQLCon;
                        // CommandTimeout is in seconds, and this value is passed as given.
                        SQLCom.CommandTimeout = 600000;
                        // ExecuteNonQuery runs the procedure and ignores any rows it returns. Only
                        // whether it completes matters here.
                        SQLCom.ExecuteNonQuery();
                        SQLCon.Close();
                        // Reaching this line means ok was already true. Setting it again marks the
                        // import as allowed to go on after the procedure has run.
                        ok = true;
                    }
                    else
                        ok = false;
                }
            }
            // In the ChepDe "0" path, or when table 11 is empty, ok reflects only the listings
            // above. Otherwise it also reflects the user's choice.
            return ok;

        }

        //
        // CO02
        //

        private static bool ShowError_CO02(DataSet ds)
        {
            // ok is assigned on both branches below before any check reads it.
            bool ok;
            // ShowTrung receives two column specs and the DataSet, and its result seeds ok. The
            // positional checks in this method start at table 2.
            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                ok = ShowTrung(ds, "ma_phi:H=Mã phí", "ma_phi_imex:H=Mã phí;ma_phi_long:H=Mã phí lồng");
            else
                ok = ShowTrung(ds, "ma_phi:H=Fee code", "ma_phi_imex:H=Fee code;ma_phi_long:H=Duplicate fee code");
            
            // Tables 2, 3 and 4 report fee codes whose group 1, 2 or 3 is not in its group list.
            // All three show the nh_phi column next to ma_phi.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // The English spec gives the same "Fee group" heading for all three groups; only
                // the title names the group number.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_phi:H=Mã phí;nh_phi:100:h=Nhóm phí 1", "Danh sách nhóm phí 1 không tồn tại trong danh mục nhóm khoản mục phí 1");
                else
                    ShowError(ds.Tables[2], "ma_phi:H=Fee code;nh_phi:100:h=Fee group", "Expense Item Group 1 does not exist in the Expense Item Group 1 master catalog");
                // Clearing ok here does not stop the later group checks, so every failing group
                // table is listed.
                ok = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_phi:H=Mã phí;nh_phi:100:h=Nhóm phí 2", "Danh sách nhóm phí 2 không tồn tại trong danh mục nhóm khoản mục phí 2");
                else
                    ShowError(ds.Tables[3], "ma_phi:H=Fee code;nh_phi:100:h=Fee group", "Expense Item Group 2 does not exist in the Expense Item Group 2 master catalog");
                ok = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_phi:H=Mã phí;nh_phi:100:h=Nhóm phí 3", "Danh sách nhóm phí 3 không tồn tại trong danh mục nhóm khoản mục phí 3");
                else
                    ShowError(ds.Tables[4], "ma_phi:H=Fee code;nh_phi:100:h=Fee group", "Expense Item Group 3 does not exist in the Expense Item Group 3 master catalog");
                ok = false;
            }
            // DmIsOverWrite comes first in the expression, so it is called even when ok is already
            // false. Reversing the operands would skip it whenever an earlier check had failed.
            ok = DmIsOverWrite(ds) && ok;
            // The result is true only when ShowTrung, all three group checks and DmIsOverWrite all
            // passed.
            return ok;
        }
    }
}
