/*
 * Turns the result sets of import validation into on-screen error lists. Each checker takes a
 * DataSet whose tables hold the rows that failed one check, and passes every non-empty table to
 * ShowError with a column layout and a title: Vietnamese when StartupBase.M_LAN is "V", English
 * otherwise. ShowError_FX02 and ShowError_FA02 pick the message by each table's first column name,
 * while ShowError_FA01, ShowError_AP01 and ShowError_AP02 rely on each table's position. Every
 * checker returns false once any list was shown. ShowError_FA01 and ShowError_AP02 end by handing
 * the whole DataSet to DmIsOverWrite, and ShowError_AP01 can run a stored procedure after the user
 * chooses to continue past a list of existing customers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using DalnoLio;
using SmReport4;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Checks a tool-code import result by matching each table on the name of its first column,
        /// not its position, so tables may arrive in any order and any subset. A table whose first
        /// column matches no case is skipped with no message. Two tables with the same first column
        /// name are both shown.
        /// </summary>
        static bool ShowError_FX02(System.Data.DataSet ds)
        {
            // Starts true, so an empty DataSet, or one whose tables all have no rows, reports
            // success.
            bool rs = true;
            // Every table is visited, so several failing checks lead to several ShowError calls in
            // turn before the method returns.
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                // An empty table means that check found nothing, so nothing is shown for it and rs
                // is left alone.
                if (tb.Rows.Count == 0)
                    continue;

                // The layout passed to ShowError names the columns to display, and these need not
                // include the column that chose the case. For example, a table whose first column
                // is trung falls into the first case and is displayed through its ma_cc_me column.
                switch (tb.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_cc_me:H=Mã CCDC", "Danh sách mã trùng từ dữ liệu Excel");
                        else
                            ShowError(tb, "ma_cc_me:H=T&S", "The same code from Excel data");
                        // Any shown table marks the import as failed, but the loop carries on, so
                        // all failing checks are listed in one run instead of one per attempt.
                        rs = false;
                        break;
                    case "ma_cc_me":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_cc_me:H=Mã CCDC", "Danh sách CCDC không tồn tại");
                        else
                            ShowError(tb, "ma_cc_me:H=T&S", "Tool and Supply code(s) are blank");
                        rs = false;
                        break;
                    // Two columns are displayed so the user can see which tool code each rejected
                    // ma_bpcc was paired with.
                    case "ma_bpcc":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_cc_me:H=Mã CCDC;ma_bpcc:H=Mã bpsd", "Danh sách mã bpsd không tồn tại hoặc không được khai báo với mã công cụ");
                        else
                            ShowError(tb, "ma_cc_me:H=T&S code;ma_bpcc:H=Dept code", "Blank Dept code list");
                        rs = false;
                        break;
                    // Rows here carry a he_so equal to zero, as the title of the list states.
                    case "he_so":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "he_so:H=Hệ số", "Danh sách các hệ số bằng 0");
                        else
                            ShowError(tb, "he_so:H=Coefficient", "List of 0 Coefficient");
                        rs = false;
                        break;
                    case "tk_cp":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "tk_cp:H=Tài khoản chi phí", "Danh sách tài khoản chi phí không nằm trong danh mục tài khoản");
                        else
                            ShowError(tb, "tk_cp:H=Account", "List of blank account");
                        rs = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List of invalid product codes");
                        rs = false;
                        break;
                    case "so_lsx":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "so_lsx:H=Số lsx", "Danh sách số lsx không tồn tại hoặc không còn sử dụng");
                        else
                            ShowError(tb, "so_lsx:H=Mnfg order", "List of invalid Mnfg orders");
                        rs = false;
                        break;
                    case "ma_bpht":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không tồn tại hoặc không còn sử dụng");
                        else
                            ShowError(tb, "ma_bpht:H=Mã bpht", "The list of dept codes does not exist or is no longer in use");
                        rs = false;
                        break;
                    case "ma_vv":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_vv:H=Mã dự án", "Danh sách mã dự án không tồn lại");
                        else
                            ShowError(tb, "ma_vv:H=Project code", "The list of project codes does not exist or is no longer in use");
                        rs = false;
                        break;
                    // Rows whose ngay_hl1 start date is missing or not valid; only that date
                    // column is displayed.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_hl1:H=Hiệu lực từ ngày", "Danh sách dòng chưa vào hiệu lực từ ngày hoặc hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(tb, "ngay_hl1:H=Effective start date", "List item of code has no started date or not valid");
                        rs = false;
                        break;
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_hl2:H=Hiệu lực đến ngày", "Danh sách dòng có hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(tb, "ngay_hl2:H=Effective end date", "List item of code has no end date or not valid");
                        rs = false;
                        break;
                    // Overlapping effective periods are displayed with every key column in the
                    // layout plus both ngay_hl1 and ngay_hl2, so the user can find the rows whose
                    // ranges clash.
                    case "ma_sp_trung_ky":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_cc_me:H=Mã CCDC;ma_bpht:H=Mã bpht;ma_vv:H=Mã dự án;tk_cp:H=Tài khoản chi phí;ma_bpcc:H=Mã bpsd;ngay_hl1:H=Hiệu lực từ ngày;ngay_hl2:H=Hiệu lực đến ngày", "Danh sách dòng trùng ngày hiệu lực");
                        else
                            ShowError(tb, "ma_cc_me:H=T&S code;ma_bpht:H=Dept;ma_vv:H=Proj code;tk_cp:H=Account;ma_bpcc:H=TS Dept;ngay_hl1:H=Effective start date;ngay_hl2:H=Effective end date", "List item of code has no end date or not valid");
                        rs = false;
                        break;

                }
            }
            // False when at least one recognised table had rows. The result does not say which
            // check failed, because the lists have already been shown.
            return rs;
        }

        /// <summary>
        /// Checks a fixed-asset import by table position. Table 0 holds duplicate card numbers and
        /// table 1 nested card numbers. Tables 2 to 4 hold the asset, depreciation and cost
        /// accounts, and tables 5 to 7 the three asset groupings. Then come unit, asset type,
        /// increase reason, department of use, asset group, project, department, fee code,
        /// depreciation method and, at 17, the start-month rule. Each index is guarded by a Count
        /// test, so a DataSet with fewer tables just skips the later checks.
        /// </summary>
        private static bool ShowError_FA01(DataSet ds)
        {
            // Starts true; each check below can only turn it false.
            bool rs = true;
            // An outer test on table count and an inner test on row count make up the pattern that
            // every check below repeats. Only the index, the layout and the titles change.
            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "so_the_ts:H=Số thẻ tài sản", "Danh sách mã trùng từ dữ liệu Excel");
                    else
                        ShowError(ds.Tables[0], "so_the_ts:H=FA card no.", "The duplicate code from Excel data");
                    rs = false;
                }
            // Table 1 pairs each imported card number with the card number it is nested in, so
            // both columns are displayed.
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "so_the_ts_imex:H=Số thẻ tài sản;so_the_ts_long:H=Số thẻ tài sản lồng", "Danh sách mã lồng nhau");
                    else
                        ShowError(ds.Tables[1], "so_the_ts_imex:H=FA card no.;so_the_ts_long:H=Duplicate FA card no.", "Duplicate code");
                    rs = false;
                }
            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    // Tables 2, 3 and 4 share one title and differ only in which account column is
                    // displayed beside the account name.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "tk_ts:H=Tài khoản tài sản;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[2], "tk_ts:H=Asset account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                    rs = false;
                }
            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "tk_kh:H=Tài khoản khấu hao;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[3], "tk_kh:H=Depreciation account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                    rs = false;
                }
            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "tk_cp:H=Tài khoản chi phí;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                    else
                        ShowError(ds.Tables[4], "tk_cp:H=Fee account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                    rs = false;
                }
            if (ds.Tables.Count > 5)
                if (ds.Tables[5].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "nh_ts1:H=Phân nhóm tài sản 1:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 1");
                    else
                        ShowError(ds.Tables[5], "nh_ts1:H=Asset group 1:150", "The Group has no assets in the portfolio Group of assets 1");
                    rs = false;
                }
            if (ds.Tables.Count > 6)
                if (ds.Tables[6].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6], "nh_ts2:H=Phân nhóm tài sản 2:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 2");
                    else
                        ShowError(ds.Tables[6], "nh_ts2:H=Asset group 2:150", "The Group has no assets in the portfolio Group of assets 2");
                    rs = false;
                }
            if (ds.Tables.Count > 7)
                if (ds.Tables[7].Rows.Count > 0)
                {
                  
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7], "nh_ts3:H=Phân nhóm tài sản 3:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 3");
                    else
                        ShowError(ds.Tables[7], "nh_ts3:H=Asset group 3:150", "The Group has no assets in the portfolio Group of assets 3");
                    rs = false;
                }
            if (ds.Tables.Count > 8)
                if (ds.Tables[8].Rows.Count > 0)
                {
                    // Unit errors display both the unit code and its name.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[8], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                    else
                        ShowError(ds.Tables[8], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name", "Unit code list is not in the list of Unit code");
                    rs = false;
                }
            if (ds.Tables.Count > 9)
                if (ds.Tables[9].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[9], "loai_ts:H=Loại tài sản", "Danh sách loại tài sản không có trong danh mục phân loại tài sản");
                    else
                        ShowError(ds.Tables[9], "loai_ts:H=Asset type", "List of assets not in the catalog asset");
                    rs = false;
                }
            if (ds.Tables.Count > 10)
                if (ds.Tables[10].Rows.Count > 0)
                {

                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[10], "ma_tg_ts:H=Lý do tăng", "Danh sách lý do tăng không có trong danh mục lý do tăng giảm tài sản");
                    else
                        ShowError(ds.Tables[10], "ma_tg_ts:H=Increasing reason", "Increasing list of reasons not included in the list of reasons for increasing or decreasing asset");
                    rs = false;
                }
            if (ds.Tables.Count > 11)
                if (ds.Tables[11].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "ma_bpts:H=Bộ phận sử dụng", "Danh sách bộ phận sử dụng không có trong danh mục bộ phận sử dụng tài sản");
                    else
                        ShowError(ds.Tables[11], "ma_bpts:H=Using department", "List of no use in the parts catalog uses assets");
                    rs = false;
                }
            if (ds.Tables.Count > 12)
                if (ds.Tables[12].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[12], "nh_ts:H=Nhóm tài sản", "Danh sách nhóm tài sản không có trong danh mục nhóm tài sản");
                    else
                        ShowError(ds.Tables[12], "nh_ts:H=FA Group", "List of asset group is not in the list of group assets");
                    rs = false;
                }
            if (ds.Tables.Count > 13)
                if (ds.Tables[13].Rows.Count > 0)
                {
                    
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[13], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                    else
                        ShowError(ds.Tables[13], "ma_vv:H=Project code", "List of project code is not in the list of project");
                    rs = false;
                }
            if (ds.Tables.Count > 14)
                if (ds.Tables[14].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[14], "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht");
                    else
                        ShowError(ds.Tables[14], "ma_bpht:H=Dept. ID", "List code of Department doesn't exist in the list of Department");
                    rs = false;
                }
            if (ds.Tables.Count > 15)
                if (ds.Tables[15].Rows.Count > 0)
                {
                    
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[15], "ma_phi:H=Mã phí", "Danh sách mã phí không có trong danh mục phí");
                    else
                        ShowError(ds.Tables[15], "ma_phi:H=Fee code", "List of fee code is not in the list of fee");
                    rs = false;
                }
            if (ds.Tables.Count > 16)
                if (ds.Tables[16].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[16], "kieu_kh:H=Kiểu k.hao", "Danh sách kiểu khấu hao không hợp lệ");
                    else
                        ShowError(ds.Tables[16], "kieu_kh:H=Depreciation method", "List of depreciation method invalid");
                    rs = false;
                }

            // Table 17 compares two month values, so its layout displays ngay_kh0 and ngay_mua
            // side by side.
            if (ds.Tables.Count > 17)
                if (ds.Tables[17].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[17], "ngay_kh0:H=Tháng bắt đầu k.hao;ngay_mua:H=Tháng tăng ts", "Tháng tính khấu hao không được nhỏ hơn tháng tăng tài sản!");
                    else
                        ShowError(ds.Tables[17], "ngay_kh0:H=Start depreciation month;ngay_mua:H=Increase month", "The depreciation start month must not be earlier than the increase month!");
                    rs = false;
                }

            //2020/03/01 thông báo lý do của mã exel có điều chỉnh
            rs = DmIsOverWrite(ds) && rs;

            // rs here already includes the result of DmIsOverWrite. Because that call sits on the
            // left of &&, it runs with the whole DataSet even when an earlier check failed;
            // swapping the operands would skip it in that case.
            return rs;
        }

        /// <summary>
        /// Applies the ShowError_FX02 scheme to asset codes: tables are matched by their first
        /// column name, so their order and subset do not matter, and a table with an unknown first
        /// column is skipped.
        /// </summary>
        private static bool ShowError_FA02(DataSet ds)
        {
            bool rs = true;
            // Each non-empty, recognised table adds its own ShowError call, so one run can show
            // several lists.
            foreach (System.Data.DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0)
                    continue;

                switch (tb.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "so_the_ts:H=Mã tài sản", "Danh sách mã trùng từ dữ liệu Excel");
                        else
                            ShowError(tb, "so_the_ts:H=Asset", "The same code from Excel data");
                        rs = false;
                        break;
                    // A first column of so_the_ts lists asset codes rejected by this check. The
                    // trung case above also displays so_the_ts, but it is reached only when the
                    // first column is trung.
                    case "so_the_ts":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "so_the_ts:H=Mã tài sản", "Danh sách mã tài sản không tồn tại");
                        else
                            ShowError(tb, "so_the_ts:H=Asset", "Asset code(s) are blank");
                        rs = false;
                        break;
                    // The asset code is displayed next to each rejected ma_bpts so the pair can be
                    // traced back to its Excel row.
                    case "ma_bpts":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "so_the_ts:H=Mã tài sản;ma_bpts:H=Mã bpsd", "Danh sách mã bpsd không tồn tại hoặc không đúng khai báo của mã tài sản");
                        else
                            ShowError(tb, "so_the_ts:H=FA code;ma_bpts:H=Dept code", "Blank Dept code list");
                        rs = false;
                        break;
                    case "he_so":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "he_so:H=Hệ số", "Danh sách các hệ số bằng 0");
                        else
                            ShowError(tb, "he_so:H=Coefficient", "List of 0 Coefficient");
                        rs = false;
                        break;
                    case "tk_cp":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "tk_cp:H=Tài khoản chi phí", "Danh sách tài khoản chi phí không nằm trong danh mục tài khoản");
                        else
                            ShowError(tb, "tk_cp:H=Account", "List of blank account");
                        rs = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List of invalid product codes");
                        rs = false;
                        break;
                    case "so_lsx":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "so_lsx:H=Số lsx", "Danh sách số lsx không tồn tại hoặc không còn sử dụng");
                        else
                            ShowError(tb, "so_lsx:H=Mnfg order", "List of invalid Mnfg orders");
                        rs = false;
                        break;
                    case "ma_bpht":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không tồn tại hoặc không còn sử dụng");
                        else
                            ShowError(tb, "ma_bpht:H=Mã bpht", "The list of dept codes does not exist or is no longer in use");
                        rs = false;
                        break;
                    case "ma_vv":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_vv:H=Mã dự án", "Danh sách mã dự án không tồn lại");
                        else
                            ShowError(tb, "ma_vv:H=Project code", "The list of project codes does not exist or is no longer in use");
                        rs = false;
                        break;
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_hl1:H=Hiệu lực từ ngày", "Danh sách dòng chưa vào hiệu lực từ ngày hoặc hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(tb, "ngay_hl1:H=Effective start date", "List item of code has no started date or not valid");
                        rs = false;
                        break;
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_hl2:H=Hiệu lực đến ngày", "Danh sách dòng có hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(tb, "ngay_hl2:H=Effective end date", "List item of code has no end date or not valid");
                        rs = false;
                        break;
                    // Uses the same key columns as the matching case in ShowError_FX02, with
                    // so_the_ts and ma_bpts in place of the tool code and its department code.
                    case "ma_sp_trung_ky":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "so_the_ts:H=Mã tài sản;ma_bpht:H=Mã bpht;ma_vv:H=Mã dự án;tk_cp:H=Tài khoản chi phí;ma_bpts:H=Mã bpsd;ngay_hl1:H=Hiệu lực từ ngày;ngay_hl2:H=Hiệu lực đến ngày", "Danh sách dòng trùng ngày hiệu lực");
                        else
                            ShowError(tb, "so_the_ts:H=Asset code;ma_bpht:H=Dept;ma_vv:H=Proj code;tk_cp:H=Account;ma_bpts:H=TS Dept;ngay_hl1:H=Effective start date;ngay_hl2:H=Effective end date", "List item of code has no end date or not valid");
                        rs = false;
                        break;

                }
            }
            // False when any recognised table had rows. Unlike ShowError_FA01, this method does
            // not call DmIsOverWrite.
            return rs;
        }
        
        /// <summary>
        /// Checks a customer import. Texts for tables 2 to 8 come from GetImexMessage with form
        /// code AP01 and a three-digit check number; its last argument 0 gives the column layout
        /// and 1 the title, as their places in ShowError show. Tables 9 to 11 use inline texts.
        /// Table 12 decides whether customers already in the list may be updated.
        /// </summary>
        private static bool ShowError_AP01(DataSet ds)
        {
            // ShowTrung sets the starting result. The checks below can only turn it false; the
            // confirmed overwrite at table 12 keeps it true only when it was still true. The
            // positional checks here start at table 2.
            bool rs = true;

            //1.
            rs = ShowTrung(ds, 
                    GetImexMessage(StartupBase.M_LAN, "AP01", "001", 0),
                    GetImexMessage(StartupBase.M_LAN, "AP01", "001", 1));
            //2.
            if (ds.Tables.Count > 2)
                if (ds.Tables[2].Rows.Count > 0)
                {
                    // Check number 002 goes with table 2, and the same pairing of check number and
                    // table index holds through 008 and table 8.
                    ShowError(ds.Tables[2],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "002", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "002", 1));
                    rs = false;
                }
            //3.
            if (ds.Tables.Count > 3)
                if (ds.Tables[3].Rows.Count > 0)
                {
                    ShowError(ds.Tables[3],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "003", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "003", 1));
                    rs = false;
                }
            if (ds.Tables.Count > 4)
                if (ds.Tables[4].Rows.Count > 0)
                {
                    ShowError(ds.Tables[4],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "004", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "004", 1));
                    rs = false;
                }
            //5.
            if (ds.Tables.Count > 5)
                if (ds.Tables[5].Rows.Count > 0)
                {
                    ShowError(ds.Tables[5],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "005", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "005", 1));
                    rs = false;
                }
            //6.
            if (ds.Tables.Count > 6)
                if (ds.Tables[6].Rows.Count > 0)
                {
                    ShowError(ds.Tables[6],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "006", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "006", 1));
                    rs = false;
                }
            //7.
            if (ds.Tables.Count > 7)
                if (ds.Tables[7].Rows.Count > 0)
                {
                    ShowError(ds.Tables[7],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "007", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "007", 1));
                    rs = false;
                }
            //8.
            if (ds.Tables.Count > 8)
                if (ds.Tables[8].Rows.Count > 0)
                {
                    ShowError(ds.Tables[8],
                        GetImexMessage(StartupBase.M_LAN, "AP01", "008", 0),
                        GetImexMessage(StartupBase.M_LAN, "AP01", "008", 1));
                    rs = false;
                }
            // From table 9 onward the texts are written inline rather than read through
            // GetImexMessage, with the Vietnamese or English pair chosen by M_LAN.
            if (ds.Tables.Count > 9)
                if (ds.Tables[9].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[9], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                    else
                        ShowError(ds.Tables[9], "ma_dvcs:H=Unit code", "Unit code list is not in the list of Unit code");
                    rs = false;
                }
            if (ds.Tables.Count > 10)
                if (ds.Tables[10].Rows.Count > 0)
                {
                    // Table 10 lists customers that have a tax code but no address. All three
                    // columns are displayed so the missing field stands out.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[10], "ma_kh:H=Mã khách hàng;ma_so_thue:H=Mã số thuế;dia_chi:H=Địa chỉ", "Danh sách khách hàng có mã số thuế nhưng chưa nhập địa chỉ");
                    else
                        ShowError(ds.Tables[10], "ma_kh:H=Cust ID;ma_so_thue:H=Tax code;dia_chi:H=Address", "List of customers with tax codes but have not entered their addresses");
                    rs = false;
                }
            if (ds.Tables.Count > 11)
                if (ds.Tables[11].Rows.Count > 0)
                {
                    // Table 11 lists identification numbers that were rejected, each displayed
                    // beside its customer code.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "ma_kh:H=Mã khách hàng;so_cmnd:H=Số định danh/CCCD", "Mã định danh/CCCD không hợp lệ");
                    else
                        ShowError(ds.Tables[11], "ma_kh:H=Cust ID;so_cmnd:H=Identification number/CID", "Invalid identification number/CID");
                    rs = false;
                }

            // Table 12 lists customers whose codes are already in the customer list. When ChepDe,
            // trimmed, is "0", they count as errors. Any other ChepDe value asks the user whether
            // to carry on, and that answer decides the result.
            if (ds.Tables.Count > 12)
                if (ds.Tables[12].Rows.Count > 0)
                {
                    // Layout and title start empty and are filled for the chosen language before
                    // they are used.
                    string co_show = "";
                    string tt_show = "";
                    if (ChepDe.Trim().Equals("0"))
                    {
                        if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
                        {
                            if (StartupBase.M_LAN.Equals("V"))
                            {
                                co_show = "ma_kh:100:h=Mã khách;ten_kh:250:h=Tên khách";
                                tt_show = "Danh sách khách hàng đã có trong danh mục khách hàng";
                            }
                            else
                            {
                                co_show = "ma_kh:100:h=Customer code;ten_kh2:250:h=Customer name";
                                tt_show = "List the cust ID exists in the list of customers";
                            }

                            ShowError(ds.Tables[12], co_show, tt_show);
                            // With ChepDe "0", existing customers are a hard error: rs becomes
                            // false and no update procedure is run.
                            rs = false;

                        }
                    }
                    else
                    {

                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            // This layout adds an stt column, marked :N, ahead of the code and
                            // name columns.
                            co_show = "stt:45:h=Stt:N;ma_kh:100:h=Mã khách;ten_kh:250:h=Tên khách";
                            tt_show = "Danh sách khách hàng đã có trong danh mục khách hàng";
                        }
                        else
                        {
                            co_show = "stt:45:h=No.:N;ma_kh:100:h=Customer code;ten_kh2:250:h=Customer name";
                            tt_show = "List the cust ID exists in the list of customers";
                        }

                        // Clearing Topmost on the waiting window keeps it from staying above the
                        // frmShow dialog opened next.
                        StartUp.waiting.Topmost = false;
                        frmShow f = new frmShow(ds.Tables[12], tt_show, co_show);
                        // The dialog is shown only when isShowAllErr is false; the decision below
                        // is read from f.isContinute in either case.
                        if (!isShowAllErr)
                            f.ShowDialog();

                        // Continuing, when no check above failed, runs the update of the customers
                        // already in the list and makes this method return true. Declining returns
                        // false.
                        if (rs && f.isContinute)
                        {
                            // The connection is opened just for this one command and closed
                            // straight after it runs.
                            SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
                            cnn.Open();
                            SqlCommand sqlCmd = new SqlCommand();

                            // Calls procedure number 2 of the numbered procedure named by
                            // Info.PostProc. The name is trimmed and each ] is doubled so it stays
                            // inside the square brackets. The user, ChepDe and the current unit
                            // are passed as parameters, not spliced into the text.
                            sqlCmd.CommandText = "EXEC [" + Info.PostProc.Trim().Replace("]", "]]") + "];2 @user_id, @chep_de, @ma_dvcs";
                            sqlCmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                            sqlCmd.Parameters.AddWithValue("@chep_de", ChepDe);
                            // The unit code is trimmed before sending, so surrounding spaces do
                            // not reach the procedure.
                            sqlCmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                            sqlCmd.Connection = cnn;
                            // CommandTimeout is in seconds, so the procedure may run far longer
                            // than the 30-second default.
                            sqlCmd.CommandTimeout = 600000;
                            sqlCmd.ExecuteNonQuery();
                            cnn.Close();
                            rs = true;
                        }
                        else
                            rs = false;



                    }
                    

                }
            // Worked case: ShowTrung returns true, tables 2 to 11 are empty, table 12 has rows and
            // ChepDe is "1". If the user continues, the procedure runs and the method returns
            // true; if the user declines, it returns false. With ChepDe "0", the same input
            // returns false and no procedure is called.
            return rs;
        }

        /// <summary>
        /// Checks a customer-group import. Tables 0 and 1 are read by position, but each is
        /// reported only when its first column is loai_nh, so a table in that position with another
        /// first column passes without a message.
        /// </summary>
        private static bool ShowError_AP02(DataSet ds)
        {
            // Starts true; only the two loai_nh checks and DmIsOverWrite can make it false.
            bool rs = true;

            if (ds.Tables.Count > 0)
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (ds.Tables[0].Columns[0].ColumnName == "loai_nh")
                    {
                        // The column layout comes from GetImexMessage for form AP02, check 000,
                        // while the title is written inline for each language.
                        ShowError(ds.Tables[0],
                            GetImexMessage(StartupBase.M_LAN, "AP02", "000", 0),
                            StartupBase.M_LAN.Equals("V") ? "Những nhóm khách hàng trùng số liệu trong Excel" : "Duplicate customer group data in Excel");
                        rs = false;
                    }
                }
            if (ds.Tables.Count > 1)
                if (ds.Tables[1].Rows.Count > 0)
                {
                    // Table 1 lists loai_nh values that are not valid group types.
                    if (ds.Tables[1].Columns[0].ColumnName == "loai_nh")
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(ds.Tables[1], "loai_nh:H=Loại nhóm", "Loại nhóm khách hàng không hợp lệ");
                        else
                            ShowError(ds.Tables[1], "loai_nh:H=Group type", "Type an invalid customer group");
                        rs = false;
                    }
                }


            //2020/03/01 thông báo lý do của mã exel có điều chỉnh
            rs = DmIsOverWrite(ds) && rs;

            // DmIsOverWrite runs before rs is read, even when table 0 or 1 already failed, and a
            // failure from either source makes the result false.
            return rs;
        }


    }
}
