/*
 * Turns DataSets of validation results into on-screen error lists and a single pass/fail answer.
 * Each table holds the rows that failed one check. A non-empty table goes to ShowError with a
 * column-header spec and a title, and the method's flag turns false. The three costing methods
 * (ShowError_GTDD, ShowError_SPDD, ShowError_CDSPDDCK) find which check a table belongs to by its
 * first column's name, so table order does not matter to them. ShowError_CA01 and ShowError_FX01
 * depend on fixed table positions, skip any positions the DataSet lacks, and also fold in the
 * results of ShowTrung or DmIsOverWrite.
 */
using SmErrorLib;
using LorlaNor;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using DalnoLio;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {

        /// <summary>
        /// Goes through every table in ds and shows each non-empty one whose first column name
        /// matches a case below. It returns true only when nothing was shown. For example, take
        /// tables [a "trung" table with 0 rows, a "ma_sp" table with 2 rows, a table whose first
        /// column is "xyz" with 5 rows]. The first is skipped, the second is shown and clears the
        /// flag, and the third matches no case and is ignored, so the result is false.
        /// </summary>
        private static bool ShowError_GTDD(DataSet ds)
        {
            // Starts true and is only ever set to false, so once any table has been shown no later
            // table can turn the result back to true.
            var flagShowMessage = true;
            // Tables are visited in DataSet order, so when several checks fail, their lists are
            // shown one ShowError call each, in that order.
            foreach (DataTable dt in ds.Tables)
            {
                // A table with no rows means its check found nothing. Skipping it leaves the flag
                // alone, and Columns[0] is never read for it.
                if (dt.Rows.Count == 0) continue;
                // The first column name is the only dispatch key. A non-empty table whose first
                // column matches no case is passed over and does not clear the flag. Two tables
                // with the same first column name are both shown, each by the same case.
                switch (dt.Columns[0].ColumnName)
                {
                    // This is the only case whose spec does not list its own key column. It shows
                    // the composite key ma_dvcs, nam, thang, ma_sp, so_lsx, ma_bpht, ma_ytcp, lan,
                    // and in this method ma_ytcp is the cost column in that key.
                    case "trung":
                        // Only the exact string "V" selects the Vietnamese spec and title; any
                        // other value, including lowercase "v", falls to the English branch. Each
                        // spec is semicolon-separated "column:H=header" pairs, and its first pair
                        // names the table's key column.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_ytcp:H=Tk thpbcp;lan:H=Lần",
                                "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_ytcp:H=Cost factor code;lan:H=Times",
                                "List data duplicate");
                        // Clearing the flag here, and in every case below, is the only way this
                        // method reports that at least one list was put on screen.
                        flagShowMessage = false;
                        break;
                    // Table of product codes that are not in the product list; only the ma_sp
                    // column is shown.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm",
                                "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(dt, "ma_sp:H=Product code",
                                "List the product not in list product");
                        flagShowMessage = false;
                        break;
                    // Products with a missing or invalid manufacturing order; the product code is
                    // shown beside the so_lsx value that failed.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List code of product has no manufacturing order no. or not valid");
                        flagShowMessage = false;
                        break;
                    // Products whose cost object is the product itself, yet which declare an order
                    // number or a department code. Both so_lsx and ma_bpht are shown so either
                    // offending value is visible.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        flagShowMessage = false;
                        break;
                    // Products whose cost object is order plus product, yet which carry a
                    // department code; ma_bpht is shown next to the code.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code",
                                "List product of cost object calculation is: MO - product which declared department code");
                        flagShowMessage = false;
                        break;
                    // Products with a missing or invalid department code; the failing ma_bpht is
                    // shown beside each product.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code",
                                "List code of product has no department code or not valid");
                        flagShowMessage = false;
                        break;
                    // Products whose cost object is department plus product, yet which declare an
                    // order number; so_lsx is shown as the offending value.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Department code",
                                "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        flagShowMessage = false;
                        break;
                    // Products with no cost column (ma_ytcp) or one that did not validate. This
                    // case exists only in this method, matching the ma_ytcp key used above.
                    case "ma_sp_not_ytcp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp",
                                "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code",
                                "List code of product has no cost factor code or not valid");
                        flagShowMessage = false;
                        break;
                    // Unit codes that are not in the unit list. Here the language test calls
                    // Equals on M_LAN instead of using ==. For strings both compare the text the
                    // same way, but Equals needs M_LAN to be non-null.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code",
                                "The list of unit code not in unit list");
                        flagShowMessage = false;
                        break;
                }
            }
            // True means no recognised table had rows. An unrecognised non-empty table still
            // leaves this true.
            return flagShowMessage;
        }


        /// <summary>
        /// Uses the same first-column dispatch, flag and empty-table skip as ShowError_GTDD. The
        /// differences are that the duplicate key uses loai_yt in place of ma_ytcp, there is no
        /// ma_sp_not_ytcp case, and there are loai_yt and ma_sp_not_sl_qd cases. Each table matches
        /// at most one label, so the order of the cases does not change which spec a table gets.
        /// </summary>
        private static bool ShowError_SPDD(DataSet ds)
        {
            // As in ShowError_GTDD, this only goes from true to false.
            var flagShowMessage = true;
            foreach (DataTable dt in ds.Tables)
            {
                // Empty tables are checks that passed and are skipped before their first column is
                // read.
                if (dt.Rows.Count == 0) continue;
                // Dispatch is again by the first column name; non-empty tables with any other name
                // are ignored.
                switch (dt.Columns[0].ColumnName)
                {
                    // Duplicate rows are shown by the key ma_dvcs, nam, thang, ma_sp, so_lsx,
                    // ma_bpht, loai_yt, lan, so the cost-type column loai_yt replaces ma_ytcp in
                    // this key.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;loai_yt:H=Mã loại cp;lan:H=Lần",
                                "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;loai_yt:H=Factors type;lan:H=Times",
                                "List data duplicate");
                        flagShowMessage = false;
                        break;
                    // Product codes missing from the product list, shown alone.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm",
                                "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(dt, "ma_sp:H=Product code",
                                "List the product not in list product");
                        flagShowMessage = false;
                        break;
                    // Product-level cost objects that also declare an order or department code;
                    // both fields are shown.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        flagShowMessage = false;
                        break;
                    // Missing or invalid order number per product.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List code of product has no manufacturing order no. or not valid");
                        flagShowMessage = false;
                        break;
                    // Order-plus-product cost objects that carry a department code.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code",
                                "List product of cost object calculation is: MO - product which declared department code");
                        flagShowMessage = false;
                        break;
                    // Missing or invalid department code per product.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code",
                                "List code of product has no department code or not valid");
                        flagShowMessage = false;
                        break;
                    // Department-plus-product cost objects that declare an order number.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        flagShowMessage = false;
                        break;
                    // Cost-type values (loai_yt) that did not validate. This case does not exist
                    // in ShowError_GTDD, which keys on ma_ytcp instead.
                    case "loai_yt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "loai_yt:H=Mã loại cp",
                                "Danh sách loại cp không hợp lệ");
                        else
                            ShowError(dt, "loai_yt:H=Factors type",
                                "List group of factors type is not valid");
                        flagShowMessage = false;
                        break;
                    // Products with no converted quantity. Only the product code is shown, because
                    // the table's rows are the products lacking that value.
                    case "ma_sp_not_sl_qd":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_sl_qd:H=Mã sản phẩm",
                                "Danh sách mã sản phẩm không có số lượng quy đổi");
                        else
                            ShowError(dt, "ma_sp_not_sl_qd:H=Product code",
                                "List cost of product has no convertible quantity");
                        flagShowMessage = false;
                        break;
                    // Unit codes that are not in the unit list, with the same Equals-based
                    // language test as in ShowError_GTDD.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code",
                                "The list of unit code not in unit list");
                        flagShowMessage = false;
                        break;
                }
            }
            // False as soon as any recognised non-empty table was shown.
            return flagShowMessage;
        }


        /// <summary>
        /// Handles exactly the same cases, specs and flag rules as ShowError_SPDD, plus one extra
        /// check_ks case for the closing-period rule. A DataSet built for either method gives the
        /// same lists here, except that a non-empty check_ks table is shown only by this method.
        /// </summary>
        private static bool ShowError_CDSPDDCK(DataSet ds)
        {
            // As in the other dispatch methods, this only goes from true to false.
            var flagShowMessage = true;
            foreach (DataTable dt in ds.Tables)
            {
                // Skips checks that found no rows.
                if (dt.Rows.Count == 0) continue;
                // First column name selects the case; unknown names are ignored even when they
                // have rows.
                switch (dt.Columns[0].ColumnName)
                {
                    // Same composite key as ShowError_SPDD, including loai_yt.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;loai_yt:H=Mã loại cp;lan:H=Lần",
                                "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;loai_yt:H=Factors type;lan:H=Times",
                                "List data duplicate");
                        flagShowMessage = false;
                        break;
                    // Products not in the product list.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm",
                                "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(dt, "ma_sp:H=Product code",
                                "List the product not in list product");
                        flagShowMessage = false;
                        break;
                    // Product-level cost objects that also declare an order number or a department
                    // code.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        flagShowMessage = false;
                        break;
                    // Missing or invalid order number.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List code of product has no manufacturing order no. or not valid");
                        flagShowMessage = false;
                        break;
                    // Order-plus-product cost objects with a department code.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code",
                                "List product of cost object calculation is: MO - product which declared department code");
                        flagShowMessage = false;
                        break;
                    // Missing or invalid department code.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht",
                                "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code",
                                "List code of product has no department code or not valid");
                        flagShowMessage = false;
                        break;
                    // Department-plus-product cost objects with an order number.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx",
                                "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.",
                                "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        flagShowMessage = false;
                        break;
                    // Cost types that failed validation.
                    case "loai_yt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "loai_yt:H=Mã loại cp",
                                "Danh sách loại cp không hợp lệ");
                        else
                            ShowError(dt, "loai_yt:H=Factors type",
                                "List group of factors type is not valid");
                        flagShowMessage = false;
                        break;
                    // Products without a converted quantity.
                    case "ma_sp_not_sl_qd":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_sl_qd:H=Mã sản phẩm",
                                "Danh sách mã sản phẩm không có số lượng quy đổi");
                        else
                            ShowError(dt, "ma_sp_not_sl_qd:H=Product code",
                                "List cost of product has no convertible quantity");
                        flagShowMessage = false;
                        break;
                    // Unit codes that are not in the unit list.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code",
                                "The list of unit code not in unit list");
                        flagShowMessage = false;
                        break;
                    // Rows whose year and period are not after the closing year and period. Only
                    // nam and thang are shown, under headers for year and period.
                    case "check_ks":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "nam:H=Năm;thang:H=Kỳ", "Năm và kỳ phải lớn hơn năm và kỳ khóa sổ!");
                        else
                            ShowError(dt, "nam:H=Year;thang:H=Period", "The year and period must be greater than the closing year and period!");
                        flagShowMessage = false;
                        break;
                }
            }
            // True only if no recognised table, check_ks included, had rows.
            return flagShowMessage;
        }

        /// <summary>
        /// Checks loan-contract import results by table position rather than by column name. It
        /// first takes ShowTrung's duplicate answer, then shows each non-empty table from index 2
        /// to 12 with its own spec, and finally ANDs in DmIsOverWrite. Once any step reports a
        /// problem, the result stays false.
        /// </summary>
        private static bool ShowError_CA01(DataSet ds)
        {
            // This initial true is overwritten in both language branches by ShowTrung's result, so
            // the method's starting state is whatever ShowTrung returns.
            var flagShowMessage = true;

            //Biến bằng giá trị có bị trùng không
            if (StartupBase.M_LAN.Equals("V"))
                flagShowMessage = ShowTrung(ds, "ma_ku:H=Mã Khế ước",
                    "ma_ku_imex:H=Mã Khế ước;ma_ku_long:H=Mã Khế ước lồng");                                 //1                        

            else
                flagShowMessage = ShowTrung(ds, "ma_ku:H=Loan contract code",
                   "ma_ku_imex:H=Loan contract code;ma_ku_long:H=Duplicate loan contract code");           //1                        

            
            // Index checks begin at 2; tables 0 and 1 are not read here, and the whole ds goes to
            // ShowTrung. Each guard is independent, so a shorter DataSet just skips the later
            // positions. For example, with 6 tables, indices 2 to 5 are checked and 6 to 12 are
            // never touched, so no index is out of range.
            if (ds.Tables.Count > 2)                                                      //2
            {
                // An empty table at a position means that check passed and the flag is left as it
                // was.
                if (ds.Tables[2].Rows.Count > 0)
                {
                    // Default accounts (tk) that are not in the chart of accounts; the Equals call
                    // here needs M_LAN to be non-null.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "tk:H=Tài khoản ngầm định",
                            "Danh sách tài khoản không có trong danh mục tài khoản");
                    else
                        ShowError(ds.Tables[2], "tk:H=Account default",
                            "These accounts are not included in the list of accounts");
                    // Only ever set to false after ShowTrung, so a true from ShowTrung can be lost
                    // here but a false can never be undone.
                    flagShowMessage = false;
                }
            }
            // Position 3 holds contracts whose payment-date setting failed. The contract code is
            // shown beside the tinh_tra value.
            if (ds.Tables.Count > 3)                                                  //3
            {
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "ma_ku:H=Mã Khế ước;tinh_tra:h=Tính ngày trả",
                            "Danh sách khế ước khai báo không đúng tính ngày trả");

                    else
                        ShowError(ds.Tables[3], "ma_ku:H=Loan contract code;tinh_tra:h=As of the date of payment",
                            "List contractual right not to declare the return date");

                    flagShowMessage = false;
                }
            }


            // Position 4 holds contracts with an invalid loan date (ngay_ku1).
            if (ds.Tables.Count > 4)                                                        //4
            {
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "ma_ku:H=Mã Khế ước;ngay_ku1:h=Ngày vay",
                            "Danh sách khế ước khai báo không đúng ngày vay");

                    else
                        ShowError(ds.Tables[4], "ma_ku:H=Loan contract code;ngay_ku1:h=Loan date",
                            "List contractual right not to declare the loan date");

                    flagShowMessage = false;
                }
            }

            // Position 5 holds contracts whose status value failed validation.
            if (ds.Tables.Count > 5)                                                                 //5
            {
                if (ds.Tables[5].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "ma_ku:H=Mã Khế ước;status:h=Trạng thái",
                            "Danh sách khế ước khai báo không đúng trạng thái");

                    else
                        ShowError(ds.Tables[5], "ma_ku:H=Loan contract code;status:h=Status",
                            "List contractual right not to declare state");
                    flagShowMessage = false;
                }
            }

            // Position 6 holds contracts whose usage status (status1) failed validation.
            if (ds.Tables.Count > 6)                                                          //6
            {
                if (ds.Tables[6].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6], "ma_ku:H=Mã Khế ước;status1:h=Trạng thái sử dụng",
                            "Danh sách khế ước khai báo không đúng trạng thái sử dụng");

                    else
                        ShowError(ds.Tables[6], "ma_ku:H=Loan contract code;status1:h=Status using",
                            "List contractual status report improper use");
                    flagShowMessage = false;
                }
            }

            // Position 7 holds contracts whose lender customer code (ma_kh) is wrong.
            if (ds.Tables.Count > 7)                                                            //7
            {
                if (ds.Tables[7].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7], "ma_ku:H=Mã Khế ước;ma_kh:h=Mã khách",
                            "Danh sách khế ước khai báo không đúng mã khách cho vay");

                    else
                        ShowError(ds.Tables[7], "ma_ku:H=Loan contract code;ma_kh:h=Customer ID",
                            "List Escrow guests declared incorrect code lender");
                    flagShowMessage = false;
                }
            }

            // Position 8 holds contracts with a wrong currency code (ma_nt).
            if (ds.Tables.Count > 8)                                                                //8
            {
                if (ds.Tables[8].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[8], "ma_ku:H=Mã Khế ước;ma_nt:H=Mã n.tệ",
                            "Danh sách khế ước khai báo mã n.tệ không đúng");

                    else
                        ShowError(ds.Tables[8], "ma_ku:H=Loan contract code;ma_nt:H=Currency",
                            "List Escrow have not declared or Currency code Currency code is not correct");
                    flagShowMessage = false;
                }
            }

            // Position 9 holds contracts whose purchase document number (ma_hdm) is not in the
            // purchase invoice list.
            if (ds.Tables.Count > 9)                                                                //9
            {
                if (ds.Tables[9].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[9], "ma_ku:H=Mã Khế ước;ma_hdm:H=Số đhm",
                            "Danh sách số hđ mua không có trong danh sách hóa đơn mua");

                    else
                        ShowError(ds.Tables[9], "ma_ku:H=Loan contract code;ma_hdm:H=PO No.",
                            "List purchase numbers are not included in the invoice list");
                    flagShowMessage = false;
                }
            }

            // Position 10 holds contracts whose order number (ma_hd) is not in the order list.
            if (ds.Tables.Count > 10)                                                              //10
            {
                if (ds.Tables[10].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[10], "ma_ku:H=Mã Khế ước;ma_hd:H=Số đhb",
                            "Danh sách đơn hàng không có trong danh sách đơn hàng");

                    else
                        ShowError(ds.Tables[10], "ma_ku:H=Loan contract code;ma_hd:H=PO No.",
                            "List order is not in the order list");
                    flagShowMessage = false;
                }
            }

            // Position 11 holds contracts whose project code (ma_vv) is not in the project list.
            if (ds.Tables.Count > 11)                                                              //11
            {
                if (ds.Tables[11].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "ma_ku:H=Mã Khế ước;ma_vv:H=Mã dự án",
                            "Danh sách mã dự án không có trong danh mục dự án");

                    else
                        ShowError(ds.Tables[11], "ma_ku:H=Loan contract code;ma_vv:H=Project code",
                            "List of project code is not in the list of projects");

                    flagShowMessage = false;
                }
            }

            // Position 12 holds contracts whose parent contract (ma_ku_me) is not in the contract
            // list. Tables past this index are not read by this method.
            if (ds.Tables.Count > 12)                                                            //12
            {
                if (ds.Tables[12].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[12], "ma_ku:H=Mã Khế ước;ma_ku_me:H=Mã khế ước mẹ",
                            "Danh sách khế ước mẹ không có trong danh mục khế ước");

                    else
                        ShowError(ds.Tables[12], "ma_ku:H=Loan contract code;ma_ku_me:H=Parent contract code",
                            "List of parent contracts is not in the list of contracts");
                    flagShowMessage = false;
                }
            }
            // Because & on bool does not short-circuit, DmIsOverWrite runs even when the flag is
            // already false. Its result can turn true into false but never the reverse.
            flagShowMessage &= DmIsOverWrite(ds);
            return flagShowMessage;
        }

        /// <summary>
        /// Checks tool import results purely by position, from table 0 to table 20, with no
        /// ShowTrung step, so the flag really starts at true. Each non-empty table is shown with
        /// its own spec and clears the flag, and DmIsOverWrite is ANDed in at the end. For example,
        /// a DataSet of 4 tables where only table 3 has rows shows the account list once, skips
        /// positions 4 to 20, and returns false combined with DmIsOverWrite's answer.
        /// </summary>
        private static bool ShowError_FX01(DataSet ds)
        {
            // Unlike ShowError_CA01, this value is kept as the start, so a DataSet with no tables
            // returns just DmIsOverWrite's result.
            var flagShowMessage = true;

            // Position 0 holds duplicated tool numbers (ma_cc) found in the Excel data.
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "ma_cc:H=Số thẻ", "Danh sách mã trùng từ dữ liệu Excel");

                    else
                        ShowError(ds.Tables[0], "ma_cc:H=T&S", "The same code from Excel data");

                    flagShowMessage = false;
                }
            }
            // Position 1 holds duplicated parent tool codes (ma_cc_me) from the same data.
            if (ds.Tables.Count > 1)
            {
                if (ds.Tables[1].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "ma_cc_me:H=Công cụ", "Danh sách mã trùng từ dữ liệu Excel");

                    else
                        ShowError(ds.Tables[1], "ma_cc_me:H=T&S", "The same code from Excel data");

                    flagShowMessage = false;
                }
            }
            // Position 2 holds nested code pairs; both ma_cc_imex and ma_cc_long are shown so each
            // pair can be matched.
            if (ds.Tables.Count > 2)
            {
                if (ds.Tables[2].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "ma_cc_imex:H=Công cụ;ma_cc_long:H=Công cụ lồng", "Danh sách mã lồng nhau");

                    else
                        ShowError(ds.Tables[2], "ma_cc_imex:H=T&S;ma_cc_long:H=Duplicate T&S", "Duplicate code");

                    flagShowMessage = false;
                }
            }
            // Positions 3 to 6 are account checks. In each, the Vietnamese spec reads the name
            // column ten_tk while the English spec reads ten_tk2, so the account name shown
            // depends on which of those columns the result table carries.
            if (ds.Tables.Count > 3)
            {
                // Position 3 holds tool accounts (tk_cc) that are not in the chart of accounts or
                // are summary accounts, which is the only account check here whose title also
                // rejects summary accounts.
                if (ds.Tables[3].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[3], "tk_cc:H=Tài khoản công cụ;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");

                    else
                        ShowError(ds.Tables[3], "tk_cc:H=T&S account;ten_tk2:250:H=Account name", "List of no account in the chart of accounts or consolidated accounts");

                    flagShowMessage = false;
                }
            }
            // Position 4 holds depreciation accounts (tk_kh) that are not in the chart of
            // accounts.
            if (ds.Tables.Count > 4)
            {
                if (ds.Tables[4].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[4], "tk_kh:H=Tài khoản khấu hao;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");

                    else
                        ShowError(ds.Tables[4], "tk_kh:H=Depreciation account;ten_tk2:250:H=Account name", "List of no account in the accounts list");

                    flagShowMessage = false;
                }
            }
            // Position 5 holds expense accounts (tk_cp) that are not in the chart of accounts.
            if (ds.Tables.Count > 5)
            {
                if (ds.Tables[5].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[5], "tk_cp:H=Tài khoản chi phí;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");

                    else
                        ShowError(ds.Tables[5], "tk_cp:H=Fee account;ten_tk2:250:H=Account name", "List of no account in the accounts list");

                    flagShowMessage = false;
                }
            }
            // Position 6 holds expense accounts from the tk_cp_ph column, checked separately from
            // tk_cp at position 5.
            if (ds.Tables.Count > 6)
            {
                if (ds.Tables[6].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[6], "tk_cp_ph:H=Tài khoản chi phí;ten_tk:250:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản");

                    else
                        ShowError(ds.Tables[6], "tk_cp_ph:H=Fee account;ten_tk2:250:H=Account name", "List of no account in the accounts list");

                    flagShowMessage = false;
                }
            }
            // Positions 7 to 9 are tool groups 1, 2 and 3 (nh_cc1 to nh_cc3), each checked against
            // its own group list.
            if (ds.Tables.Count > 7)
            {
                if (ds.Tables[7].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[7], "nh_cc1:H=Nhóm Công cụ 1", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 1");

                    else
                        ShowError(ds.Tables[7], "nh_cc1:H=T&S group 1", "The Tools Group is not in the list of Group 1");

                    flagShowMessage = false;
                }
            }
            if (ds.Tables.Count > 8)
            {
                if (ds.Tables[8].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[8], "nh_cc2:H=Nhóm Công cụ 2", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 2");

                    else
                        ShowError(ds.Tables[8], "nh_cc2:H==T&S group 2", "The Tools Group is not in the list of Group 2");

                    flagShowMessage = false;
                }
            }
            // Last of the three numbered tool-group checks.
            if (ds.Tables.Count > 9)
            {
                if (ds.Tables[9].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[9], "nh_cc3:H=Nhóm Công cụ 3", "Danh sách Nhóm Công cụ không có trong danh mục Nhóm Công cụ 3");

                    else
                        ShowError(ds.Tables[9], "nh_cc3:H==T&S group 3", "The Tools Group is not in the list of Group 3");

                    flagShowMessage = false;
                }
            }
            // Position 10 holds tool types (loai_cc) that are not in the tool-type list.
            if (ds.Tables.Count > 10)
            {
                if (ds.Tables[10].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[10], "loai_cc:H=Loại công cụ", "Danh sách phân loại công cụ không có trong danh mục loại Công cụ");

                    else
                        ShowError(ds.Tables[10], "loai_cc:H=tool type", "Tool type not exist in list");

                    flagShowMessage = false;
                }
            }
            // Position 11 holds tool increase/decrease codes (ma_tg_cc) that are not in their
            // list.
            if (ds.Tables.Count > 11)
            {
                if (ds.Tables[11].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "ma_tg_cc:H=Mã tăng giảm công cụ", "Danh sách phân loại công cụ không có trong danh mục");

                    else
                        ShowError(ds.Tables[11], "ma_tg_cc:H=Tool increase type", "Tool increase type not exist in list");

                    flagShowMessage = false;
                }
            }
            // Position 12 holds using departments (ma_bpcc) that are not in the department list.
            if (ds.Tables.Count > 12)
            {
                if (ds.Tables[12].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[12], "ma_bpcc:H=Bộ phân sử dụng", "Danh sách bộ phận sử dụng công cụ không có trong danh mục");

                    else
                        ShowError(ds.Tables[12], "ma_bpcc:H=Using dept. ID", "Tool increase type not exist in list");

                    flagShowMessage = false;
                }
            }
            // Position 13 holds unit codes that are not in the unit list, shown with the unit name
            // beside the code.
            if (ds.Tables.Count > 13)
            {
                if (ds.Tables[13].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[13], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");

                    else
                        ShowError(ds.Tables[13], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name", "Unit code list is not in the list of Unit code");

                    flagShowMessage = false;
                }
            }
            // Position 14 holds the single tool-group column nh_cc, checked separately from the
            // numbered groups at positions 7 to 9.
            if (ds.Tables.Count > 14)
            {
                if (ds.Tables[14].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[14], "nh_cc:H=Nhóm công cụ", "Danh sách nhóm công cụ không có trong danh mục nhóm công cụ");

                    else
                        ShowError(ds.Tables[14], "nh_cc:H=T&S Group", "List of tool group is not in the list of tools");

                    flagShowMessage = false;
                }
            }
            // Position 15 holds allocation types (kieu_kh) that are not in the allocation-type
            // list.
            if (ds.Tables.Count > 15)
            {
                if (ds.Tables[15].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[15], "kieu_kh:H=Kiểu phân bổ", "Danh sách kiểu phân bổ không có trong danh mục kiểu phân bổ");

                    else
                        ShowError(ds.Tables[15], "kieu_kh:H=Allocation type", "List of allocation type is not in the list of allocation type");

                    flagShowMessage = false;
                }
            }
            // Position 16 holds fee codes (ma_phi) that are not in the fee-code list.
            if (ds.Tables.Count > 16)
            {
                if (ds.Tables[16].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[16], "ma_phi:H=Mã phí", "Danh sách mã phí không có trong danh mục mã phí");

                    else
                        ShowError(ds.Tables[16], "ma_phi:H=Fee code", "List of fee code is not in the list of fee code");

                    flagShowMessage = false;
                }
            }
            // Positions 17 and 18 check accounting departments in two columns. ma_bpht_ph is at 17
            // and plain ma_bpht is at 18, so each table reports its own column.
            if (ds.Tables.Count > 17)
            {
                if (ds.Tables[17].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[17], "ma_bpht_ph:H=Bộ phận hạch toán", "Danh sách bộ phận hạch toán(PH) không có trong danh mục bộ phận hạch toán");

                    else
                        ShowError(ds.Tables[17], "ma_bpht_ph:H=Accounting dept", "List of accounting dept(PH) is not in the list of accounting dept");

                    flagShowMessage = false;
                }
            }
            // Position 18 holds the plain ma_bpht column.
            if (ds.Tables.Count > 18)
            {
                if (ds.Tables[18].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[18], "ma_bpht:H=Bộ phận hạch toán", "Danh sách bộ phận hạch toán không có trong danh mục bộ phận hạch toán");

                    else
                        ShowError(ds.Tables[18], "ma_bpht:H=Accounting dept", "Danh sách bộ phận hạch toán không có trong danh mục bộ phận hạch toán");

                    flagShowMessage = false;
                }
            }
            // Positions 19 and 20 repeat that split for project codes, ma_vv_ph at 19 and ma_vv at
            // 20.
            if (ds.Tables.Count > 19)
            {
                if (ds.Tables[19].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[19], "ma_vv_ph:H=Mã dự án", "Danh sách mã dự án(PH) không có trong danh mục mã dự án");

                    else
                        ShowError(ds.Tables[19], "ma_vv_ph:H=Project code", "List of project code(PH) is not in the list of project code");

                    flagShowMessage = false;
                }
            }
            // Last positional check; any table past index 20 is not read here.
            if (ds.Tables.Count > 20)
            {
                if (ds.Tables[20].Rows.Count > 0)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[20], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục mã dự án");

                    else
                        ShowError(ds.Tables[20], "ma_vv:H=Project code", "List of project code is not in the list of project code");

                    flagShowMessage = false;
                }
            }

            // As in ShowError_CA01, DmIsOverWrite always runs because & does not short-circuit,
            // and it can only lower the result to false.
            flagShowMessage &= DmIsOverWrite(ds);
            return flagShowMessage;
        }
    }
}
