/*
 * Reports the problems found while checking imported allocation-norm data and decides whether the
 * import may go on. Each DataTable in the DataSet holds one group of problem rows, and the name of
 * its first column says which problem it is. For every non-empty group, ShowError is given that
 * table, a spec of the form "column:H=header;…" and a title. The spec and title are Vietnamese
 * when StartupBase.M_LAN is "V" and English otherwise. ShowError_HSPBCP and ShowError_IN07 walk
 * the tables in the same way but know different sets of groups, and both finish by calling
 * DmIsOverWrite on the same DataSet.
 */
using DalnoLio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Security.Policy;

namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Returns true only when no table matched a known problem group and DmIsOverWrite also
        /// returns true. Each matched group turns the flag off, but the loop keeps going so that
        /// every group is shown in one pass.
        /// </summary>
        static bool ShowError_HSPBCP(DataSet ds)
        {
            // Starts as true, so a DataSet with no tables, or only empty ones, passes the loop
            // unchanged.
            bool b = true;
            // Tables are handled in DataSet order, and two tables sharing a first-column name are
            // each shown in turn.
            foreach (DataTable t in ds.Tables)
            {
                // An empty table means that check found nothing, so it is skipped and does not
                // touch the flag.
                if (t.Rows.Count == 0) continue;
                // The group is chosen only by the name of the first column. A non-empty table
                // whose first column matches no case is ignored and leaves the flag alone. For
                // example, given one table "ma_sp" with 2 rows and one table "abc" with 5 rows,
                // only the first is shown and the flag ends up false.
                switch (t.Columns[0].ColumnName)
                {
                    // In this group the header spec lists the key columns and "lan", but not the
                    // "trung" column itself.
                    case "trung":
                        // This choice between Vietnamese and English text repeats in every case,
                        // so any new group needs both strings.
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_ytcp:H=Tk thpbcp; so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;ma_bpht2:H=Mã bpht;so_lsx2:H=Số lsx;lan:H=Lần", "Danh sách dữ liệu bị trùng"); else ShowError(t, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;ma_bpht2:H=Dept. code;so_lsx2:H=Manufacturing order no.;lan:H=Times", "List data duplicate");
                        b = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm"); else ShowError(t, "ma_sp:H=Product code", "List the product not in list product");
                        b = false;
                        break;
                    // The English title describes "ma_ytcp" codes that are invalid or whose
                    // allocation type is not 2.
                    case "ma_ytcp":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_ytcp:H=Mã thpbcp", "Mã thpbcp không hợp lệ hoặc khai báo kiểu phân bổ chi phí khác 2"); else ShowError(t, "ma_ytcp:H=Cost factor code", "The thpbcp code is invalid or the cost allocation type is different 2");
                        b = false;
                        break;
                    // The "stt" cases each cover one clash between the cost collection type in
                    // loai_cp and the so_lsx or ma_bpht columns. This one is type 3 or 6 with no
                    // lsx or an invalid one.
                    case "stt4":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 hoặc 6 nhưng không có lsx hoặc lsx không hợp lệ"); else ShowError(t, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "List of cost collection types is 3 or 6 but there is no invalid lsx or lsx");
                        b = false;
                        break;
                    // Type 5 that still carries an lsx or a bpht code.
                    case "stt1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 5 nhưng có khai báo lsx hoặc mã bpht"); else ShowError(t, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 5 but with lsx or bpht code declaration");
                        b = false;
                        break;
                    // Type 3 that carries a bpht code.
                    case "stt5":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 nhưng có khai báo mã bpht"); else ShowError(t, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 3 but with the bpht code declaration");
                        b = false;
                        break;
                    // Type 2, 4 or 6 with no bpht code or an invalid one.
                    case "stt2":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 hoặc 6 nhưng không có mã bpht hoặc mã bpht không hợp lệ"); else ShowError(t, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "List of cost collection types is 2 or 4 or 6 but there is no invalid bpht or bpht code declaration");
                        b = false;
                        break;
                    // Type 2 or 4 that carries an lsx number.
                    case "stt3":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 nhưng có khai báo số lsx"); else ShowError(t, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "The list of cost types is 2 or 4 but lsx is declared");
                        b = false;
                        break;
                    // Shows the product together with its doi_tuong_gt value, so the user can see
                    // which cost object calculation does not fit.
                    case "ytcp_sp":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ytcp_sp:H=Mã thpbcp;doi_tuong_gt:H=Đối tượng tính gt;ma_sp:H=Mã sản phẩm", "Danh sách sản phẩm không hợp lệ. Đối tượng tính giá thành không đúng"); else ShowError(t, "ytcp_sp:H=Cost factor code; doi_tuong_gt:H=Cost object calculation;ma_sp:H=Product code", "Product list is invalid. Cost object calculation is incorrect");
                        b = false;
                        break;
                    // From here on, the product groups show the product's own lsx and bpht through
                    // so_lsx2 and ma_bpht2. These differ from the so_lsx and ma_bpht columns used
                    // for the cost-side values above.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm có lsx không hợp lệ"); else ShowError(t, "ma_sp_not_lsx:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        b = false;
                        break;
                    // Products whose cost object calculation is plain product but which still
                    // carry an lsx or a bpht code.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_1_have:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht"); else ShowError(t, "ma_sp_1_have:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        b = false;
                        break;
                    // Codes missing from the bpht list, or not belonging to the current unit.
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời"); else ShowError(t, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        b = false;
                        break;
                    // Cost object calculation is MO – product, but a bpht code is given.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht"); else ShowError(t, "ma_sp_not_lsx1:H=Product code;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        b = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm có mã bpht không hợp lệ"); else ShowError(t, "ma_sp_not_bpht:H=Product code;ma_bpht2:H=Dept. code", "List the product is have dept. code is not valid");
                        b = false;
                        break;
                    // Cost object calculation is bpht – product, but an lsx number is given.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx"); else ShowError(t, "ma_sp_not_bpht1:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        b = false;
                        break;
                    // The two "loai_cp_" groups cover type 2 and type 4 paired with a bpht of the
                    // wrong direct or indirect kind.
                    case "loai_cp_tt":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp_tt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 nhưng có khai báo bpht gián tiếp"); else ShowError(t, "loai_cp_tt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 2 but with indirect bpht declaration");
                        b = false;
                        break;
                    case "loai_cp_dt":
                        if (StartupBase.M_LAN == "V") ShowError(t, "loai_cp_dt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 4 nhưng có khai báo bpht trực tiếp"); else ShowError(t, "loai_cp_dt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 4 but with indirect bpht declaration");
                        b = false;
                        break;
                    // The "hl1" and "hl2" groups add the effective-from date or the effective-to
                    // date next to the product, lsx and bpht.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_hl1:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht;ngay_hl1:H=Hiệu lực từ ngày", "Danh sách mã vật tư chưa vào hiệu lực từ ngày hoặc hiệu lực từ ngày không hợp lệ"); else ShowError(t, "ma_sp_not_hl1:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code;ngay_hl1:H=Effective start date", "List item of code has no started date or not valid");
                        b = false;
                        break;
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_hl2:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht;ngay_hl2:H=Hiệu lực đến ngày", "Danh sách mã vật tư chưa vào hiệu lực đến ngày hoặc hiệu lực đến ngày không hợp lệ"); else ShowError(t, "ma_sp_not_hl2:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code;ngay_hl2:H=Effective end date", "List item of code has no ending date or not valid");
                        b = false;
                        break;
                    // As with "trung", the first column "hscp" only picks the group and is not
                    // part of the spec that is displayed.
                    case "hscp":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_ytcp:H=Tk thpbcp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách dữ liệu đầu vào không được khai báo hệ số chi phí"); else ShowError(t, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "The list of input data has not been declared cost factor");
                        b = false;
                        break;
                }
            }
            // This runs only after every problem table has been shown, so the user has seen all
            // groups before the overwrite step. Its result counts only if no table had a problem.
            b = DmIsOverWrite(ds) && b;
            // True only if both the table checks and DmIsOverWrite allowed it. DmIsOverWrite is
            // still called when problems were found.
            return b;
        }

        /// <summary>
        /// Works the same way as ShowError_HSPBCP but for material norms, so the groups also
        /// include item codes (ma_vt). Unlike the groups above, these use so_lsx and ma_bpht
        /// directly for the product's lsx and bpht, with no "2" suffix.
        /// </summary>
        private static bool ShowError_IN07(DataSet ds)
        {
            // Starting from true means that when all tables are empty, the result depends only on
            // DmIsOverWrite.
            bool b = true;
            foreach (DataTable t in ds.Tables)
            {
                // Groups with no rows are skipped without turning off the flag.
                if (t.Rows.Count == 0) continue;
                // Any first-column name not listed here falls through the switch and is not
                // reported.
                switch (t.Columns[0].ColumnName)
                {
                    // Duplicates are keyed by lsx, bpht, product and item, with "lan" shown next
                    // to them.
                    case "trung":
                        if (StartupBase.M_LAN == "V") ShowError(t, "so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;lan:H=Lần", "Danh sách dữ liệu bị trùng"); else ShowError(t, "so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_sp:H=Product code;ma_vt:H=Item code;lan:H=Times", "List data duplicate");
                        b = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm"); else ShowError(t, "ma_sp:H=Product code", "List the product not in list product");
                        b = false;
                        break;
                    // Items that are missing from the item list, or whose item type is 71 or 81.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư hoặc có loại v.tư 71, 81"); else ShowError(t, "ma_vt:H=Item code", "List the item code not in list item or have type of item 71.81");
                        b = false;
                        break;
                    // Unlike its counterpart in the other method, this title also covers a product
                    // that has no lsx at all.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ"); else ShowError(t, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        b = false;
                        break;
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht"); else ShowError(t, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        b = false;
                        break;
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời"); else ShowError(t, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        b = false;
                        break;

                    // Cost object calculation is MO – product, but a bpht code is given.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht"); else ShowError(t, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        b = false;
                        break;
                    // Products with no bpht code, or with an invalid one.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ"); else ShowError(t, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        b = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx"); else ShowError(t, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        b = false;
                        break;
                    // The two effective-date groups and the quantity group below start with the
                    // item code, so each row names the item as well as the product.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ"); else ShowError(t, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                        b = false;
                        break;
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ"); else ShowError(t, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                        b = false;
                        break;
                    // Items listed without a standard quantity in the norm.
                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V") ShowError(t, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức"); else ShowError(t, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                        b = false;
                        break;
                }
            }
            // Reached after all groups have been displayed. The method returns the answer from
            // DmIsOverWrite only when no problem group was found.
            b = DmIsOverWrite(ds) && b;
            // The result is false as soon as one group was shown, whatever the user answered in
            // DmIsOverWrite.
            return b;
        }
    }
}
