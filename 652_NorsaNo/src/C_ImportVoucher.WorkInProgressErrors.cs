/*
 * Reports validation results for several import kinds by scanning a DataSet of error tables and
 * passing each non-empty one to ShowError with column headers and a caption. Four static methods
 * share one pattern. Each walks every table, skips empty ones, and chooses what to show by the
 * name of the table's first column, which acts as a marker for the failed check. Headers and
 * captions are Vietnamese when StartupBase.M_LAN is "V" and English otherwise. Each method returns
 * true only when no table with a recognised marker had rows, so the caller can tell in one call
 * whether any error was reported.
 */
using System;
using System.Collections.Generic;
using Britevex;
using JalroTra;
using System.Data;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        //IN09
        private static bool ShowError_IN09(DataSet ds)
        {
            // Starts as true and is only ever set to false, never reset. A DataSet with no tables,
            // or with only empty or unrecognised tables, returns true.
            bool e = true;
            // Tables are visited in DataSet order with no early exit, so every failing check is
            // reported in the same call, one ShowError per non-empty recognised table. A null ds
            // fails here when Tables is read, before any table is examined.
            foreach (DataTable s in ds.Tables)
            {
                // A table with no rows means its check found nothing wrong. Skipping it leaves e
                // unchanged and calls ShowError only for real failures.
                if (s.Rows.Count == 0) continue;
                // Only the first column's name picks the case. The match is ordinal and
                // case-sensitive, so "MA_SP" does not hit "ma_sp". There is no default branch, so
                // a non-empty table whose first column matches no case is ignored and does not
                // affect the result.
                switch (s.Columns[0].ColumnName)
                {
                    #region The.
                    // Marker for repeated key rows. The column list names the key fields and lan
                    // but not the trung column itself, so the marker column is not among the
                    // listed columns.
                    case "trung":
                        // Any value other than exactly "V", including null, falls to the English
                        // branch, because == on strings compares values and accepts null.
                        if (StartupBase.M_LAN == "V")
                        {
                            // Second argument is a semicolon-separated list of column:H=header
                            // entries, and the third is the caption. Only ngay_kk carries an extra
                            // :D suffix after its header. The English branch keeps the same column
                            // names in the same order, so both languages list the same columns.
                            ShowError(s, "ngay_kk:H=Ngày kiểm kê:D;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án;dvt_hai:H=Đvt;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        }
                        else
                        {
                            ShowError(s, "ngay_kk:H=Date:D;ma_kho:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code;dvt_hai:H=UOM;lan:H=Times", "List data duplicate");
                        }
                        // Once any recognised table has rows, the method returns false, whatever
                        // later tables contain.
                        e = false;
                        // Leaves the switch only; the foreach goes on to the next table.
                        break;
                    // Single-column check. The list shows only the product code held in ma_sp.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        }
                        else
                        {
                            // Same one-column list as the Vietnamese branch; only header and
                            // caption text change with the language.
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                        }
                        e = false;
                        break;
                    // Lists item codes from the ma_vt column. The marker and the only listed
                    // column are the same.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư hoặc không thuộc ĐVCS");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code", "List the item code not in list item");
                        }
                        e = false;
                        break;
                    // Two-column check. The list names the marker column and so_lsx side by side,
                    // so each offending product appears with the so_lsx value it was given.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        }
                        e = false;
                        break;
                    // Three columns are listed: the marker plus so_lsx and ma_bpht, so both
                    // related codes show next to each product.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        }
                        e = false;
                        break;
                    // Of the four methods, only this one has a stand-alone ma_bpht marker. The
                    // others check ma_bpht only together with ma_sp.
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                        }
                        else
                        {
                            ShowError(s, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        }
                        e = false;
                        break;
                    // Pairs the marker with ma_bpht only, unlike ma_sp_not_lsx, which pairs with
                    // so_lsx.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        }
                        e = false;
                        break;
                    // Same two-column shape as ma_sp_not_lsx1 but a different marker name, so the
                    // two results stay in separate tables and get separate captions.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        }
                        e = false;
                        break;
                    // Mirrors ma_sp_not_lsx1 with the roles swapped: the marker is listed with
                    // so_lsx instead of ma_bpht.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        }
                        e = false;
                        break;

                    // The list puts ma_vt before the marker column and also names so_lsx and
                    // ma_bpht. The displayed order comes from this string, not from the table's
                    // column order, and the table must carry the extra columns named here.
                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                        }
                        e = false;
                        break;
                    // ma_sp_not_hl1 and ma_sp_not_hl2 below use the same four-column layout and
                    // differ only in marker name and caption. A table can hit both cases only if
                    // it appears twice, once under each marker.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                        }
                        e = false;
                        break;
                    // Counterpart of ma_sp_not_hl1 with identical column roles. Keep the two lists
                    // aligned if either gains a column.
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                        }
                        e = false;
                        break;
                    // Lists the warehouse code from the marker column together with ma_dvcs, so
                    // each rejected code is shown with the unit it was checked against.
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        }
                        else
                        {
                            ShowError(s, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        }
                        e = false;
                        break;
                    case "ma_vv":
                        // Equals is an instance call on M_LAN, so here M_LAN must be non-null,
                        // whereas the == tests in the other cases accept null.
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            // Single-column list, like the ma_sp and ma_vt cases.
                            ShowError(s, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        }
                        else
                        {
                            ShowError(s, "ma_vv:H=Project code", "List of project code is not in the list of project");
                        }
                        e = false;
                        break;
                    // The marker column is dvt_hai, but the list puts ma_vt first, so each unit
                    // value is shown next to the item it belongs to.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        }
                        e = false;
                        break;
                    // ma_kho_0vv and ma_kho_vv below both list a warehouse code with ma_vv. They
                    // are told apart only by marker name and caption.
                    case "ma_kho_0vv":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_kho_0vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án");
                        }
                        else
                        {
                            ShowError(s, "ma_kho_0vv:H=Site code;ma_vv:H=Project code", "List of sites do not detailed by project");
                        }
                        e = false;
                        break;
                    // Second half of the warehouse/ma_vv pair. Each marker is matched on its own,
                    // so both can be reported in one call if both tables have rows.
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_kho_vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
                        }
                        else
                        {
                            ShowError(s, "ma_kho_vv:H=Site code;ma_vv:H=Project code", "List of sites detailed by project");
                        }
                        e = false;
                        break;
                    // The list names ma_vt before the marker lot_nbr, the same ordering used for
                    // dvt_hai.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã lô nhưng vật tư không theo dõi lô");
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;lot_nbr:H=Lot code", "List of lot code but item without lot tracking");
                        }
                        e = false;
                        break;
                    // Names ma_vt_lot as the marker and lists lot_nbr beside it. Because the
                    // marker differs from lot_nbr, this table is not caught by the lot_nbr case
                    // above.
                    case "ma_vt_lot":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt_lot:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã vật tư chưa nhập mã lô hoặc không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_vt_lot:H=Item code;lot_nbr:H=Lot code", "List of item code has is empty or invalid lot code");
                        }
                        e = false;
                        break;
                    #endregion
                }
            }
            // For example, a DataSet with tables headed "ma_sp" (0 rows), "ma_vt" (2 rows) and
            // "xyz" (5 rows) skips the first, reports the second, ignores the third, and returns
            // false.
            return e;
        }
        //GTDD
        private static bool ShowError_GTDD(DataSet ds)
        {
            // Same scan as ShowError_IN09 with nine markers. The "trung" list uses a key built
            // from ma_dvcs, nam, thang, ma_sp, so_lsx, ma_bpht and ma_ytcp plus lan, in place of
            // IN09's date and warehouse key.
            bool e = true;
            // Every table is examined, so several of the nine checks can each be reported in a
            // single pass.
            foreach (DataTable s in ds.Tables)
            {
                // Empty tables are passed over, leaving e as it was.
                if (s.Rows.Count == 0) continue;
                // Matching is on the first column's name only, ordinal and case-sensitive. Names
                // not handled here, such as IN09's ma_vt or ma_kho_not, are silently ignored by
                // this method.
                switch (s.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                        {
                            // The list names eight columns and, as in IN09, leaves out the trung
                            // marker column itself.
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_ytcp:H=Tk thpbcp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_ytcp:H=Cost factor code;lan:H=Times", "List data duplicate");
                        }
                        // The outcome is false as soon as one recognised table has rows.
                        e = false;
                        break;
                    // The product-code check uses the same column list and captions as in
                    // ShowError_IN09.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        }
                        else
                        {
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                        }
                        e = false;
                        break;
                    // Two columns are listed, the marker and so_lsx. The English caption wording
                    // here differs from IN09's, while the Vietnamese text is the same.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        }
                        e = false;
                        break;
                    // Three-column list matching IN09's ma_sp_1_have, with a different English
                    // caption.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        }
                        e = false;
                        break;
                    // Pairs the marker with ma_bpht, the same as IN09.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        }
                        e = false;
                        break;
                    // Two-column list of the marker and ma_bpht.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        }
                        e = false;
                        break;
                    // Lists the marker with so_lsx.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Department code", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        }
                        e = false;
                        break;
                    // Only ShowError_GTDD has this marker. It pairs the product column with
                    // ma_ytcp, the same field that is part of this method's duplicate key.
                    case "ma_sp_not_ytcp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp", "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code", "List code of product has no cost factor code or not valid");
                        }
                        e = false;
                        break;
                    // Equals requires a non-null M_LAN here, unlike the == comparisons in the
                    // other cases.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            // Single-column list of unit codes. ShowError_IN09 has no ma_dvcs
                            // marker, so this check exists only in the other three methods.
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        }
                        e = false;
                        break;
                }
            }
            // true means none of the nine recognised tables had rows. Tables with unknown markers
            // never change this.
            return e;
        }
        //SPDD
        private static bool ShowError_SPDD(DataSet ds)
        {
            // Same scan with ten markers. The "trung" key uses loai_yt where ShowError_GTDD uses
            // ma_ytcp, and it adds loai_yt and ma_sp_not_sl_qd as markers of their own.
            bool e = true;
            // Each table is handled on its own, so the number of ShowError calls equals the number
            // of non-empty tables with a recognised marker.
            foreach (DataTable s in ds.Tables)
            {
                // Skips tables whose check returned no rows.
                if (s.Rows.Count == 0) continue;
                // Dispatch is by exact first-column name. ma_sp_not_ytcp, for example, is not
                // handled here even though ShowError_GTDD reports it.
                switch (s.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                        {
                            // Eight listed columns with loai_yt in the key. The trung marker
                            // column itself is not listed.
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;loai_yt:H=Mã loại cp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;loai_yt:H=Factors type;lan:H=Times", "List data duplicate");
                        }
                        // Any reported table makes the result false for the whole call.
                        e = false;
                        break;
                    // Uses the same product-code list and captions as the other methods.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        }
                        else
                        {
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                        }
                        e = false;
                        break;
                    // Three-column list of the marker, so_lsx and ma_bpht.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        }
                        e = false;
                        break;
                    // Two-column list of the marker and so_lsx.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        }
                        e = false;
                        break;
                    // Lists the marker with ma_bpht.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        }
                        e = false;
                        break;
                    // Lists the marker with ma_bpht under a separate caption from ma_sp_not_lsx1.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        }
                        e = false;
                        break;
                    // Lists the marker with so_lsx.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        }
                        e = false;
                        break;
                    // Single-column check on loai_yt. Here the marker is the same field that
                    // appears in this method's duplicate key.
                    case "loai_yt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_yt:H=Mã loại cp", "Danh sách loại cp không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "loai_yt:H=Factors type", "List group of factors type is not valid");
                        }
                        e = false;
                        break;
                    // Single-column list of product codes taken from the marker column itself.
                    case "ma_sp_not_sl_qd":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_sl_qd:H=Mã sản phẩm", "Danh sách mã sản phẩm không có số lượng quy đổi");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_sl_qd:H=Product code", "List cost of product has no convertible quantity");
                        }
                        e = false;
                        break;
                    // Equals is an instance call, so M_LAN must not be null when a non-empty
                    // ma_dvcs table reaches this case.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        }
                        e = false;
                        break;
                }
            }
            // true only if none of the ten recognised tables had rows.
            return e;
        }

        //CDSPDDCK
        private static bool ShowError_CDSPDDCK(DataSet ds)
        {
            // Checks the same ten markers as ShowError_SPDD, with identical column lists and
            // captions in both languages. The text is written out separately in each method, so an
            // edit to one does not reach the other.
            bool e = true;
            // As in the other methods, there is no early exit, so all failing checks in ds are
            // shown in one pass.
            foreach (DataTable s in ds.Tables)
            {
                // An empty table counts as a passed check and is skipped.
                if (s.Rows.Count == 0) continue;
                // Ordinal, case-sensitive match on the first column's name, with no default branch
                // for unknown markers.
                switch (s.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                        {
                            // Duplicate-key list identical to ShowError_SPDD's, including loai_yt
                            // and lan.
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS;nam:H=Năm;thang:H=Tháng;ma_sp:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;loai_yt:H=Mã loại cp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code;nam:H=Year;thang:H=Month;ma_sp:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;loai_yt:H=Factors type;lan:H=Times", "List data duplicate");
                        }
                        // Sets the shared result to false. Later tables are still shown.
                        e = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        }
                        else
                        {
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                        }
                        e = false;
                        break;
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        }
                        e = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        }
                        e = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        }
                        e = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        }
                        e = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        }
                        e = false;
                        break;
                    // Single-column check on loai_yt, identical to the SPDD case.
                    case "loai_yt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_yt:H=Mã loại cp", "Danh sách loại cp không hợp lệ");
                        }
                        else
                        {
                            ShowError(s, "loai_yt:H=Factors type", "List group of factors type is not valid");
                        }
                        e = false;
                        break;
                    // Product codes listed from the marker column, under the same captions as
                    // ShowError_SPDD.
                    case "ma_sp_not_sl_qd":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_sl_qd:H=Mã sản phẩm", "Danh sách mã sản phẩm không có số lượng quy đổi");
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_sl_qd:H=Product code", "List cost of product has no convertible quantity");
                        }
                        e = false;
                        break;
                    // Here too, Equals requires a non-null M_LAN, unlike the == tests elsewhere.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            ShowError(s, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        }
                        else
                        {
                            ShowError(s, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        }
                        e = false;
                        break;
                }
            }
            // Returns whether every recognised error table was empty. false means at least one
            // ShowError call was made.
            return e;
        }
    }
}
