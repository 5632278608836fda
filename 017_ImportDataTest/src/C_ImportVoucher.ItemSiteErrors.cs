/*
 * Reports the results of validating imported data for several import kinds: GL02, IN01, IN02,
 * AR07, IN03 and IN04. Each ShowError_ method receives a DataSet in which every table holds the
 * rows that failed one check. Each non-empty table goes to ShowError with a column layout and
 * caption, in Vietnamese when DalnoLio.StartupBase.M_LAN is "V" and in English otherwise. A method
 * usually returns false as soon as any table is shown, and the last table of IN01 is the
 * exception. Most methods find a check by its table index, while ShowError_IN04 finds it by the
 * table's first column name; IN02, AR07 and IN03 also combine their result with DmIsOverWrite.
 */
using System;
using System.Data;

using System.Windows;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Collections;
using ItemCollection = System.Collections.IList;
using System.Windows.Controls;
using System.Windows.Threading;
using SmErrorLib;
using LorlaNor;
namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Checks the balance import against up to nine result tables, indexes 0 to 8. Each index
        /// is guarded by Tables.Count before it is read, so a DataSet with fewer tables just skips
        /// the later checks. Every non-empty table is shown, not only the first one. An empty
        /// DataSet returns true.
        /// </summary>
        private static bool ShowError_GL02(DataSet ds)
        {
            // Starts true and is only ever set to false in this method, so the result is the AND
            // of all nine checks.
            bool Ktra = true;
         
            // Table 0 counts as the duplicate list only when its first column is named trung. A
            // non-empty table 0 whose first column is, for example, nam shows nothing and leaves
            // Ktra true.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "trung")
            {
                // M_LAN must be exactly "V" for Vietnamese text. String.Equals is case-sensitive,
                // so "v" or any other value takes the English branch.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[0], "nam:H=Năm;tk:H=Tài khoản;ma_dvcs:H=Mã ĐVCS", "Danh sách số dư trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;tk:H=Account;ma_dvcs:H=Unit code", "The duplicate balance from Excel data");
                // Clearing Ktra does not stop the method, so later tables are still checked and
                // shown.
                Ktra = false;
            }   

            // Each later check has the same shape: the table exists and has rows, a layout and
            // caption are chosen by language, and then Ktra is cleared.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[1], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[1], "tk:H=Account", "List of no account in the chart of accounts or consolidated accounts");
                Ktra = false;
            }          
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk:H=Tài khoản", "Danh sách tài khoản là tài khoản công nợ");
                else
                    ShowError(ds.Tables[2], "tk:H=Account", "List the financial account liabilities");
                Ktra = false;
            }


            // Table 3 lists unit codes (ma_dvcs) that are not found in the unit list.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                Ktra = false;
            }
            // Tables 4 and 5 show the year from nam_ngay_ky1 and nam_ngay_ky2 respectively; by
            // their captions these are years below and above the opening year.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                Ktra = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[5], "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                else
                    ShowError(ds.Tables[5], "nam_ngay_ky2:H=Year", "List of open windows in bigger");
                Ktra = false;
            }
            // In the Vietnamese branch, tables 6, 7 and 8 pass the same layout string: year,
            // account and the debit and credit balances in both currencies. Only the caption tells
            // them apart. Table 6 covers rows that have both a debit and a credit balance entered.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[6], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không được phép nhập đồng thời dư nợ và dư có");
                else
                    ShowError(ds.Tables[6], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Not allowed to enter simultaneously and outstanding balances");
                Ktra = false;
            }

            // Per its caption, table 7 holds rows whose year-opening and period-opening balances
            // are not both debit or both credit.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[7], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Dư đầu năm, dư đầu kỳ phải cùng là nợ hoặc là có");
                else
                    ShowError(ds.Tables[7], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Year-opening Cr. balance:N0;du_no_nt1:H=FC Year-opening Dr. balance:N1;du_co_nt1:H=FC Year-opening Cr. balance:N1", "Opening balance, beginning balance to the debt or is there");
                Ktra = false;
            }
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[8], "nam:H=Năm;tk:H=Tài khoản;du_no00:H=Dư nợ đầu kỳ:N0;du_co00:H=Dư có đầu kỳ:N0;du_no_nt00:H=Dư nợ đầu kỳ n.tệ:N1;du_co_nt00:H=Dư có đầu kỳ n.tệ:N1;du_no1:H=Dư nợ đầu năm:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                else
                    ShowError(ds.Tables[8], "nam:H=Year;tk:H=Account;du_no00:H=Opening Dr. balance:N0;du_co00:H=Opening Cr. balance:N0;du_no_nt00:H=FC Opening Dr. balance:N1;du_co_nt00:H=FC Opening Cr. balance:N1;du_no1:H=Year-opening Dr. balance:N0;du_co1:H=Dư có đầu năm:N0;du_no_nt1:H=Dư nợ đầu năm n.tệ:N1;du_co_nt1:H=Dư có đầu năm n.tệ:N1", "Không phải tài khoản n.tệ, không được phép nhập số dư ngoại tệ");
                Ktra = false;
            }
            // True only when none of the nine tables had rows.
            return Ktra;
        }

        /// <summary>
        /// Checks the item import against up to 25 tables, indexes 0 to 24. Indexes 0 to 23 each
        /// report one kind of bad value and clear Ktra. Index 24 lists items that already exist in
        /// the item list. Depending on ChepDe, that table either fails the check or asks the user
        /// whether to continue and then writes through a stored procedure.
        /// </summary>
        private static bool ShowError_IN01(DataSet ds)
        {
            bool Ktra = true;
            // Unlike GL02, table 0 here is taken as the duplicate list on row count alone, without
            // looking at its first column name.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[0], "ma_vt:H=Mã vật tư", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_vt:H=Item code", "The duplicate code from Excel data");
                Ktra = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[1], "ma_vt_imex:H=Mã vật tư;ma_vt_long:H=Mã vật tư lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_vt_imex:H=Item code;ma_vt_long:H=Nested item code", "Nested code");
                Ktra = false;
            }
            // For the account tables 2 to 10, the English layout reads the ten_tk2 column and the
            // Vietnamese layout reads ten_tk. Each language therefore shows the name from a
            // different column of the same table. Tables 14 and 15 use ten_tk in both languages.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[2], "tk_vt:H=Tài khoản vật tư;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_vt:H=Item account e;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                Ktra = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[3], "tk_gv:H=Tài khoản giá vốn;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[3], "tk_gv:H=COGS account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[4], "tk_dt:H=Tài khoản doanh thu;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[4], "tk_dt:H=Revenue account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[5], "tk_tl:H=Tài khoản trả lại;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[5], "tk_tl:H=Sales return account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[6], "tk_spdd:H=Tài khoản spdd;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[6], "tk_spdd:H=WIP product account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[7], "tk_nvl:H=Tài khoản NVL;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[7], "tk_nvl:H=Material account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[8], "tk_ck:H=Tài khoản chiết khấu;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[8], "tk_ck:H=Discount account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[9], "tk_km:H=Tài khoản khuyến mại;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[9], "tk_km:H=Promotion account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[10], "tk_dtnb:H=Tài khoản doanh thu nội bộ;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[10], "tk_dtnb:H=Internal revenue account;ten_tk2:H=Account name", "List of no account in the accounts list");
                Ktra = false;
            }
            // Tables 11 to 13 report item group codes nh_vt1, nh_vt2 and nh_vt3 that are missing
            // from their own group lists.
            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[11], "nh_vt1:H=Nhóm vật tư 1", "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 1");
                else
                    ShowError(ds.Tables[11], "nh_vt1:H=Item group 1", "The group supplies not included in the list of material groups 1");
                Ktra = false;
            }

            if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[12], "nh_vt2:H=Nhóm vật tư 2", "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 2");
                else
                    ShowError(ds.Tables[12], "nh_vt2:H=Item group 2", "The group supplies not included in the list of material groups 2");
                Ktra = false;
            }
            if (ds.Tables.Count > 13 && ds.Tables[13].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[13], "nh_vt3:H=Nhóm vật tư 3", "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 3");
                else
                    ShowError(ds.Tables[13], "nh_vt3:H=Item group 3", "The group supplies not included in the list of material groups 3");
                Ktra = false;
            }
            if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[14], "tk_cl_vt:H=Tài khoản chênh lệch giá vật tư;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[14], "tk_cl_vt:H=Difference cost account;ten_tk:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                Ktra = false;
            }
            if (ds.Tables.Count > 15 && ds.Tables[15].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[15], "tk_gg:H=Tài khoản giảm giá;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[15], "tk_gg:H=Devaluation account;ten_tk:H=Account name", "List of no account in the chart of accounts");
                Ktra = false;
            }
            if (ds.Tables.Count > 16 && ds.Tables[16].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[16], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[16], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                Ktra = false;
            }
            // Table 17 pairs each item code with its hs_dvt_hai coefficient. By its caption, these
            // are coefficients with more than six integer digits.
            if (ds.Tables.Count > 17 && ds.Tables[17].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[17], "ma_vt_he_so:H=Mã vật tư;hs_dvt_hai:H=Hệ số", "Danh sách mã vật tư có hệ số lớn hơn 6 số nguyên");
                else
                    ShowError(ds.Tables[17], "ma_vt_he_so:H=Item code;hs_dvt_hai:H=Coefficient", "List of supplies codes with a coefficient greater than 6 integers");
                Ktra = false;
            }
            // Tables 18 to 23 each show a single column: an item type or one of the yes/no style
            // item settings that failed validation.
            if (ds.Tables.Count > 18 && ds.Tables[18].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[18], "loai_vt:H=Loại vật tư", "Danh sách loại vật tư không có trong danh mục loại vật tư");
                else
                    ShowError(ds.Tables[18], "loai_vt:H=Item type", "List of item type is not in the item type");
                Ktra = false;
            }
            if (ds.Tables.Count > 19 && ds.Tables[19].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[19], "vt_ton_kho:H=Theo dõi tồn kho", "Danh sách vật tư theo dõi tồn kho không hợp lệ");
                else
                    ShowError(ds.Tables[19], "vt_ton_kho:H=Stock item", "List Stock item is invalid");
                Ktra = false;
            }
            // Table 20 lists items with an empty field. As with the accounts, the English layout
            // reads ten_vt2 for the name and the Vietnamese layout reads ten_vt.
            if (ds.Tables.Count > 20 && ds.Tables[20].Rows.Count > 0)
            {      
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[20], "ma_vt_not_tk:H=Mã vật tư;ten_vt:H=Tên vật tư;tk_vt:H=Tk kho", "Danh sách cột bị bỏ trống");
                else
                    ShowError(ds.Tables[20], "ma_vt_not_tk:H=Item code;ten_vt2:H=Item name;tk_vt:H=Inventory account", "Empty field list");
                Ktra = false;
            }
            if (ds.Tables.Count > 21 && ds.Tables[21].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[21], "vt_ton_lot:H=Quản lý theo lô", "Danh sách vật tư quản lý theo lô không hợp lệ");
                else
                    ShowError(ds.Tables[21], "vt_ton_lot:H=Lot manager", "List lot manager is invalid");
                Ktra = false;
            }
            if (ds.Tables.Count > 22 && ds.Tables[22].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[22], "sua_ten_vt:H=Cho phép sửa tên v.tư", "Danh sách Cho phép sửa tên v.tư không hợp lệ");
                else
                    ShowError(ds.Tables[22], "sua_ten_vt:H=Allow edit item name", "List allow edit item name is invalid");
                Ktra = false;
            }
            if (ds.Tables.Count > 23 && ds.Tables[23].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[23], "luu_ps_ct70:H=Lưu ps vào sổ kho", "Danh sách lưu ps vào sổ kho không hợp lệ");
                else
                    ShowError(ds.Tables[23], "luu_ps_ct70:H=Post to stock card", "List post to stock card is invalid");
                Ktra = false;
            }
            // Table 24 holds items that already exist in the item list. What happens next depends
            // on ChepDe, compared with "0" after Trim.
            if (ds.Tables.Count > 24 && ds.Tables[24].Rows.Count > 0)
            {
                // These layouts add a column width between the column name and the header, as in
                // ma_vt:100:h=..., so they have a different shape from the strings used above.
                String Cols = "";
                String Capt = "";
               // When ChepDe is "0", the existing items are reported like any other error and the
               // method ends with false.
               if (ChepDe.Trim().Equals("0"))
                        {
                    if (ds.Tables.Count > 24 && ds.Tables[24].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            Cols = "ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư";
                            Capt = "Danh sách vật tư đã có trong danh mục vật tư";
                        }
                        else
                        {
                            Cols = "ma_vt:100:h=Item code;ten_vt2:250:h=Item name";
                            Capt = "List the item code exists in the list of items";
                        }
                        ShowError(ds.Tables[24], Cols, Capt);
                        Ktra = false;

                    }
             
                }
                
               else
               {
                   // For any other ChepDe value, the list gets a leading stt column and goes to
                   // frmShow instead of ShowError, and the form's isContinute flag decides the
                   // outcome.
                   if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                   {
                       Cols = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư";
                       Capt = "Danh sách vật tư đã có trong danh mục vật tư";
                   }
                   else
                   {
                       Cols = "stt:45:h=No.:N;ma_vt:100:h=Item code;ten_vt2:250:h=Item name";
                       Capt = "List the item code exists in the list of items";
                   }
                   // The waiting window stops being topmost before the dialog is created, so it
                   // does not stay above the dialog.
                   StartUp.waiting.Topmost = false;
                   frmShow ct = new frmShow(ds.Tables[24], Capt, Cols);
                  
                   // When isShowAllErr is set, the form is created but never shown, and
                   // isContinute keeps whatever value the form holds without any user input.
                   if (!isShowAllErr)
                   ct.ShowDialog();
                
                   // Continuing leads on to the stored procedure, and declining sets Ktra to
                   // false.
                   if (ct.isContinute)
                   {
                       // Any error from tables 0 to 23 ends the method here with false, so the
                       // procedure never runs on a batch that failed another check.
                       if (Ktra == false)
                           return Ktra;

                       SqlConnection con = new SqlConnection(GetConnectionString(500000));
                       con.Open();
                   SqlCommand cmd = new SqlCommand();
                   // The ;2 suffix calls SQL Server numbered procedure 2 of the ImportDataTestvt
                   // group. It gets the current user id, ChepDe as stored (untrimmed) and the
                   // trimmed unit code from SysObj.M_ma_dvcs.
                   cmd.CommandText = "EXEC [ImportDataTestvt];2 @user_id, @chep_de, @ma_dvcs";
                   cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                   cmd.Parameters.AddWithValue("@chep_de", ChepDe);
                   cmd.Parameters.AddWithValue("@ma_dvcs", DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim());
                     cmd.Connection = con;
                     // SqlCommand.CommandTimeout is in seconds, so this call may run for 600000
                     // seconds (about 6.9 days) before it times out.
                     cmd.CommandTimeout = 600000;
                     cmd.ExecuteNonQuery();
                     con.Close();
                     // After the procedure has run, the method reports success even though table
                     // 24 had rows.
                     Ktra = true;
                   }
                    
                   else
                       Ktra = false;
               }
            }

            // With table 24 present and ChepDe not "0", this is the user's decision together with
            // the earlier checks. Otherwise it is simply whether any table had rows.
            return Ktra;
        }

        /// <summary>
        /// Checks the site import against four indexed tables: duplicate site codes, nested codes,
        /// agent accounts that are unknown or are summary accounts, and unknown unit codes.
        /// </summary>
        private static bool ShowError_IN02(DataSet ds)
        {
            bool Ktra = true;
            // As in IN01, table 0 is read as the duplicate list without checking its first column
            // name.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[0], "ma_kho:H=Mã kho", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_kho:H=Site code", "The duplicate code from Excel data");
                Ktra = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[1], "ma_kho_imex:H=Mã kho;ma_kho_long:H=Mã kho lồng", "Danh sách mã lòng nhau");
                else
                    ShowError(ds.Tables[1], "ma_kho_imex:H=Site code;ma_kho_long:H=Nested site code", "Nested code");
                Ktra = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[2], "tk_dl:H=Tài khoản đại lý", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_dl:H=Consignment acct.", "List of no account in the chart of accounts or consolidated accounts");
                Ktra = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                Ktra = false;
            }
          
            // Unless an error was found above, the value returned is the one DmIsOverWrite gives.
            Ktra = DmIsOverWrite(ds) && Ktra;
   
            // DmIsOverWrite was called whatever Ktra held, because it is the left operand of &&.
            // With the operands swapped, it would be skipped once any of the four tables had rows.
            return Ktra;
        }

        /// <summary>
        /// Checks the salesman import: duplicate codes in table 0 and nested codes in table 1. The
        /// result is then combined with DmIsOverWrite the same way as in IN02.
        /// </summary>
        private static bool ShowError_AR07(DataSet ds)
        {
            bool Ktra = true;
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[0], "ma_bp:H=Mã NVBH", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_bp:H=Salesman code", "The duplicate code from Excel data");
                Ktra = false;
            }
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[1], "ma_bp_imex:H=Mã NVBH;ma_bp_long:H=Mã NVBH lồng", "Danh sách mã lòng nhau");
                else
                    ShowError(ds.Tables[1], "ma_bp_imex:H=Salesman code;ma_bp_long:H=Nested Salesman code", "Nested code");

                Ktra = false;
            }
   
            // DmIsOverWrite is evaluated first, so it always runs. The result is true only if it
            // returns true and neither table had rows.
            Ktra = DmIsOverWrite(ds) && Ktra;
           
            return Ktra;
        }

        /// <summary>
        /// Checks the item group import. Each of the two tables counts only when its first column
        /// is loai_nh, so a non-empty table led by any other column adds no error.
        /// </summary>
        private static bool ShowError_IN03(DataSet ds)
        {
            bool Ktra = true;
            // Table 0 shows the group type and group code of each duplicate found in the imported
            // data.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns[0].ColumnName == "loai_nh")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[0], "loai_nh:H=Loại nhóm;ma_nh:H=Mã nhóm", "Danh sách nhóm vật tư trùng số liệu trong Excel");
                else
                    ShowError(ds.Tables[0], "loai_nh:H=Group type;ma_nh:H=Group code", "The duplicate group of materials data in Excel");
                Ktra = false;

            }
            // Table 1 shows only loai_nh, the group type that failed validation.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "loai_nh")
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                    ShowError(ds.Tables[1], "loai_nh:H=Loại nhóm", "Loại nhóm vật tư không hợp lệ");
                else
                    ShowError(ds.Tables[1], "loai_nh:H=Group type", "Type materials group invalid");
                Ktra = false;
            }

            // Combined with DmIsOverWrite in the same order as in IN02 and AR07, so that call is
            // never skipped.
            Ktra = DmIsOverWrite(ds) && Ktra;
            return Ktra;
        }

        /// <summary>
        /// Checks the stock balance import by scanning every table instead of using fixed indexes.
        /// The result tables may therefore come in any order or number.
        /// </summary>
        private static bool ShowError_IN04(DataSet ds)
        {
            bool Ktra = true;
          
            // Each table's first column name picks its message. A name not listed below matches no
            // case, and that table is passed over without changing Ktra. Two tables with the same
            // first column name are both shown.
            foreach (DataTable dtTmp in ds.Tables)
            {
                // Empty tables are skipped before Columns[0] is read, so only tables with rows are
                // classified.
                if (dtTmp.Rows.Count == 0)
                    continue;

              
              
                // The match is exact and case-sensitive, so a first column named MA_VT would fall
                // through every case.
                switch (dtTmp.Columns[0].ColumnName)
                {
                    // The trung column only selects this case. The rows are shown by nam, ma_kho,
                    // ma_vt and dvt_hai.
                    case "trung":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(dtTmp, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM", "The duplicate balance from Excel data");
                        Ktra = false;
                        break;

                    // A table led by ma_vt is the unknown item list. The duplicate table has an
                    // ma_vt column too, so it must lead with trung to reach the case above.
                    case "ma_vt":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(dtTmp, "ma_vt:H=Item code", "List of items is not in the list of items");
                        Ktra = false;
                        break;

                    // Here the caption describes nam_ngay_ky1 as a year different from the opening
                    // year, not as a smaller one as in GL02.
                    case "nam_ngay_ky1":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(dtTmp, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        Ktra = false;
                        break;

                    case "nam_ngay_ky2":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                        else
                            ShowError(dtTmp, "nam_ngay_ky2:H=Year", "List of open windows is bigger");
                        Ktra = false;
                        break;

                    // Shows each site code with its unit code, for sites that are missing or do
                    // not belong to that unit.
                    case "ma_kho_not":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(dtTmp, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        Ktra = false;
                        break;

                    case "ma_kho_vv":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError(dtTmp, "ma_kho_vv:H=Site code", "List of sites detailed by project");
                        Ktra = false;
                        break;

                    case "ma_vt_ntxt":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(dtTmp, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        Ktra = false;
                        break;

                    // This case is selected by a dvt_hai first column, but its layout also shows
                    // ma_vt, so this table carries both columns.
                    case "dvt_hai":
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))

                            ShowError(dtTmp, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(dtTmp, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        Ktra = false;
                        break;

                }
            }

            // True when no table with rows matched any of the cases above.
            return Ktra;
        }
    }
}
