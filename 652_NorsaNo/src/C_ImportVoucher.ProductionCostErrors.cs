/*
 * Checks the result tables of two import validations and shows a grid for each one that reports
 * problems, so the caller learns whether the imported vouchers can go ahead. Each method walks
 * every table of the given DataSet in order, skips empty tables, and uses the name of a table's
 * first column to pick a set of column headers and a title. Both then pass that table to the
 * ShowError method of this partial class. Text is Vietnamese when StartupBase.M_LAN is "V" and
 * English for any other value. A method returns false as soon as any non-empty table matched a
 * known marker, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;


using JalroTra;
using Task = System.Threading.Tasks.Task;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Takes the result set of the HSPBCP check and returns true only if no non-empty table
        /// carries a recognised marker in its first column. For example, with tables headed "trung"
        /// (2 rows), "ma_sp" (0 rows) and an unknown "abc" (5 rows), only the first grid is shown
        /// and the result is false. With zero tables, or with only empty tables, the result is true
        /// and nothing is shown.
        /// </summary>
        static bool ShowError_HSPBCP(DataSet ds)
        {
            // Starts as "no errors" and is only ever set to false, so one matching table is enough
            // to fail the whole check and later tables cannot reset it.
            bool e = true;
            // Tables are handled in the order the DataSet holds them, so that order sets the order
            // in which the error grids are shown. Nothing stops early, so every failing table is
            // reported in one pass.
            foreach (DataTable s in ds.Tables)
            {
                // An empty table means that check found nothing. It is skipped without touching
                // the result, even when its first column name is a known marker.
                if (s.Rows.Count == 0) continue;
                // The first column's name acts only as a tag for which check produced the table. A
                // name not listed below falls through the switch silently and does not fail the
                // import.
                switch (s.Columns[0].ColumnName)
                {
                    // Duplicate rows: the grid shows the identifying columns plus "lan", while the
                    // "trung" tag column itself is left out of the header list.
                    case "trung":
                        // The language test is an exact, case-sensitive comparison with "V". Any
                        // other value, including null or lowercase "v", takes the English branch.
                        if (StartupBase.M_LAN == "V")
                        {
                            // The header list uses the form "column:H=Header" with entries split
                            // by ";". Columns named here but missing from the table, and table
                            // columns not named here, are left to ShowError.
                            ShowError(s, "ma_ytcp:H=Tk thpbcp; so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;ma_bpht2:H=Mã bpht;so_lsx2:H=Số lsx;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                            e = false;
                        }
                        else
                        {
                            ShowError(s, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;ma_bpht2:H=Dept. code;so_lsx2:H=Manufacturing order no.;lan:H=Times", "List data duplicate");
                            e = false; 
                        }
                        break;
                    // Rows tagged "ma_ytcp" are shown with only that column, under the message
                    // about an invalid thpbcp code or an allocation type other than 2.
                    case "ma_ytcp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_ytcp:H=Mã thpbcp", "Mã thpbcp không hợp lệ hoặc khai báo kiểu phân bổ chi phí khác 2");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_ytcp:H=Cost factor code", "The thpbcp code is invalid or the cost allocation type is different 2");
                            e = false; 
                        }
                        break;
                    // Product codes not found in the product list. The tag column is the only one
                    // shown.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                            e = false; 
                        }
                        break;
                    // From here to the "stt3" case, the tag column is never displayed. The grid
                    // shows "loai_cp" with "so_lsx" and/or "ma_bpht" instead, matching what each
                    // message says about the collection type.
                    case "stt4":
                        if (StartupBase.M_LAN == "V")
                        {
                            // Reports rows whose collection type is 3 or 6 but whose lsx is
                            // missing or invalid, per the message. Only the type and lsx columns
                            // are shown.
                            ShowError(s, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 hoặc 6 nhưng không có lsx hoặc lsx không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "List of cost collection types is 3 or 6 but there is no invalid lsx or lsx");
                            e = false; 
                        }
                        break;
                    // Type 5 rows must not carry lsx or bpht. Both of those columns are shown next
                    // to the type so the offending value is visible.
                    case "stt1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 5 nhưng có khai báo lsx hoặc mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 5 but with lsx or bpht code declaration");
                            e = false; 
                        }
                        break;
                    // Type 3 rows that declare a bpht code. Only the type and bpht columns are
                    // listed.
                    case "stt5":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 nhưng có khai báo mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 3 but with the bpht code declaration");
                            e = false; 
                        }
                        break;
                    // Types 2, 4 or 6 with a missing or invalid bpht code. It shares its column
                    // set with "stt5" but has a different message.
                    case "stt2":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 hoặc 6 nhưng không có mã bpht hoặc mã bpht không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "List of cost collection types is 2 or 4 or 6 but there is no invalid bpht or bpht code declaration");
                            e = false; 
                        }
                        break;
                    // Types 2 or 4 that declare an lsx number. It shares its column set with
                    // "stt4" but has a different message.
                    case "stt3":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 nhưng có khai báo số lsx");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "The list of cost types is 2 or 4 but lsx is declared");
                            e = false; 
                        }
                        break;
                    // The tag column "ytcp_sp" is shown under a thpbcp header, together with
                    // "doi_tuong_gt" and the product code.
                    case "ytcp_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ytcp_sp:H=Mã thpbcp;doi_tuong_gt:H=Đối tượng tính gt;ma_sp:H=Mã sản phẩm", "Danh sách sản phẩm không hợp lệ. Đối tượng tính giá thành không đúng");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ytcp_sp:H=Cost factor code; doi_tuong_gt:H=Cost object calculation;ma_sp:H=Product code", "Product list is invalid. Cost object calculation is incorrect");
                            e = false; 
                        }
                        break;
                    // From here on, product-level cases use "so_lsx2" and "ma_bpht2" for the
                    // product's own lsx and bpht. The plain "so_lsx" and "ma_bpht" stay for the
                    // collection-side values shown under the "thcp" headers.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm có lsx không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                            e = false; 
                        }
                        break;
                    // Products whose cost object is the product itself but which still carry an
                    // lsx or bpht code. Both of those columns are shown next to the code.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                            e = false; 
                        }
                        break;
                    // Unknown bpht codes, or codes outside the current unit, per the message. Only
                    // the tag column is shown.
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                            e = false; 
                        }
                        break;
                    // The cost object is lsx with product, but a bpht code is present. The grid
                    // shows the product and "ma_bpht2".
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                            e = false; 
                        }
                        break;
                    // Same columns as the previous case. The message covers a product whose bpht
                    // code is not valid.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm có mã bpht không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht2:H=Dept. code", "List the product is have dept. code is not valid");
                            e = false; 
                        }
                        break;
                    // The cost object is bpht with product, but an lsx number is present. The grid
                    // shows the product and "so_lsx2".
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                            e = false; 
                        }
                        break;
                    // Type 2 rows that carry an indirect bpht. The tag column holds the type and
                    // is shown under the cost-type header.
                    case "loai_cp_tt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp_tt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 nhưng có khai báo bpht gián tiếp");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp_tt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 2 but with indirect bpht declaration");
                            e = false; 
                        }
                        break;
                    // Type 4 rows with a direct bpht, per the Vietnamese message. Same column
                    // layout as "loai_cp_tt".
                    case "loai_cp_dt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "loai_cp_dt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 4 nhưng có khai báo bpht trực tiếp");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "loai_cp_dt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 4 but with indirect bpht declaration");
                            e = false; 
                        }
                        break;
                    // Effective-from date problems. Unlike the IN07 version, this grid includes
                    // "ngay_hl1" so the offending date is visible.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_hl1:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht;ngay_hl1:H=Hiệu lực từ ngày", "Danh sách mã vật tư chưa vào hiệu lực từ ngày hoặc hiệu lực từ ngày không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_hl1:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code;ngay_hl1:H=Effective start date", "List item of code has no started date or not valid");
                            e = false; 
                        }
                        break;
                    // Effective-to date problems. This case lists "so_lsx"/"ma_bpht", not the "2"
                    // columns used in the "ma_sp_not_hl1" case, and adds "ngay_hl2".
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ngay_hl2:H=Hiệu lực đến ngày", "Danh sách mã vật tư chưa vào hiệu lực đến ngày hoặc hiệu lực đến ngày không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ngay_hl2:H=Effective end date", "List item of code has no ending date or not valid");
                            e = false; 
                        }
                        break;
                    // Input rows with no cost coefficient declared. This is the widest grid: it
                    // lists both the collection-side and product-side lsx and bpht columns next to
                    // the factor and the product.
                    case "hscp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_ytcp:H=Tk thpbcp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách dữ liệu đầu vào không được khai báo hệ số chi phí");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "The list of input data has not been declared cost factor");
                            e = false; 
                        }
                        break;
                }
            }
            // The result is only true when the loop met no non-empty table with a known tag. The
            // caller decides what to do with a false result.
            return e;
        }

        /// <summary>
        /// Same traversal and result rule as ShowError_HSPBCP, applied to the IN07 check. Its grids
        /// are keyed on lsx, bpht, product and item code ("ma_vt"), and there are no "_2" column
        /// variants. Zero tables or only empty tables return true. Unknown tags are ignored.
        /// </summary>
        static bool ShowError_IN07(DataSet ds)
        {
            // Set to false by any matched non-empty table and never set back, so one failing check
            // fails the whole result.
            bool e = true;
            foreach (DataTable s in ds.Tables)
            {
                // Empty tables mean the check passed and are skipped, whatever their first column
                // is called.
                if (s.Rows.Count == 0) continue;
                // A tag with no case below, including the HSPBCP-only tags such as "stt1" or
                // "hscp", is silently ignored by this method.
                switch (s.Columns[0].ColumnName)
                {
                    // Duplicate rows are identified here by lsx, bpht, product and item, with
                    // "lan" alongside. The "trung" column itself is not listed.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                            e = false;
                        }
                        else
                        {
                            ShowError(s, "so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_sp:H=Product code;ma_vt:H=Item code;lan:H=Times", "List data duplicate");
                            e = false;
                        }
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp:H=Product code", "List the product not in list product");
                            e = false; 
                        }
                        break;
                    // The item-code check exists only in this method. Codes not found in the item
                    // list are shown with the tag column alone.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code", "List the item code not in list item");
                            e = false; 
                        }
                        break;
                    // Here the product's lsx is read from "so_lsx", since this method has no
                    // "so_lsx2" column.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                            e = false; 
                        }
                        break;
                    // Products whose cost object is the product but which carry lsx or bpht. This
                    // uses the plain column names, unlike the HSPBCP version.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                            e = false; 
                        }
                        break;
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                            e = false; 
                        }
                        break;
                    // The cost object is lsx with product, but a bpht code is present. The bpht
                    // value comes from "ma_bpht".
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                            e = false; 
                        }
                        break;
                    // Unlike the HSPBCP wording, the Vietnamese message also covers a product with
                    // no bpht code at all, not just an invalid one.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                            e = false; 
                        }
                        break;
                    // The cost object is bpht with product, but an lsx number is declared.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                            e = false; 
                        }
                        break;
                    // Items with no standard quantity. "ma_vt" is listed first and the tag column
                    // is shown as the product code, so each row reads as item, product, lsx, bpht.
                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                            e = false; 
                        }
                        break;
                    // Effective-from problems per item. Unlike the HSPBCP version, no date column
                    // is listed, so the grid identifies the row but does not show the date.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                            e = false; 
                        }
                        break;
                    // Effective-to problems per item, with the same columns as the case above and
                    // no date column.
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                        {
                            ShowError(s, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ");
                            e = false; 
                        }
                        else
                        {
                            ShowError(s, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                            e = false; 
                        }
                        break;
                }
            }
            // Returns the combined verdict after every table has been examined and any matching
            // grids have been shown.
            return e;
        }
    }
}
