/*
 * Turns the result tables of three import checks into on-screen error lists and a pass/fail flag.
 * Each method walks the tables of the given DataSet, skips empty ones, and picks a message by the
 * name of each table's first column. The query that fills the DataSet therefore decides which
 * errors appear, through the column names it emits. For each match the table goes to ShowError
 * with a column layout string and a title, in Vietnamese when StartupBase.M_LAN is "V" and in
 * English otherwise. ShowError_HSPBCP and ShowError_IN07 also fold DmIsOverWrite(ds) into their
 * result; ShowError_IN09 does not call it.
 */
using Infragistics.DataPresenter;
using Infragistics.Documents.Excel;
using DalnoLio;
using SmErrorLib;
using NorsaNo;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Reports the HSPBCP check results. Returns true only when no non-empty table matched a
        /// case and DmIsOverWrite(ds) returned true. Its keys include the collection-type cases
        /// stt1 to stt5, loai_cp_tt, loai_cp_dt, ytcp_sp and hscp, which the other two methods do
        /// not handle.
        /// </summary>
        static private bool ShowError_HSPBCP(DataSet ds)
        {
            // Starts true and can only turn false, since no case sets it back, so one reported
            // table fails the whole check. With no tables, or only empty ones, it stays true until
            // the DmIsOverWrite step.
            bool retval = true;
            // Tables are visited in DataSet order, so error lists appear in the order the tables
            // were added. Every matching non-empty table is shown, even when two tables share the
            // same first column name.
            foreach (DataTable tb in ds.Tables)
            {
                // A table with no rows means that check found nothing, so it is passed over and
                // cannot turn retval false.
                if (tb.Rows.Count == 0) continue;
                // Only the first column's name selects the message; the other columns reach the
                // screen through the layout string. A table whose first column matches no case
                // falls out of the switch silently and leaves retval alone, so a new check needs
                // its own case here before it is reported.
                switch (tb.Columns[0].ColumnName)
                {
                    // The layout is a semicolon-separated list of column:H=label entries. For
                    // trung it names ma_ytcp through lan and leaves out the trung column itself,
                    // which acts only as the selector.
                    case "trung":
                        // Exact string comparison: only "V" picks the Vietnamese texts, and every
                        // other value falls to the English branch.
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_ytcp:H=Tk thpbcp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;ma_bpht2:H=Mã bpht;so_lsx2:H=Số lsx;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;ma_bpht2:H=Dept. code;so_lsx2:H=Manufacturing order no.;lan:H=Times", "List data duplicate");
                        retval = false;
                        break;

                    // Here ma_ytcp is the selector column, unlike in trung and hscp, where it is
                    // only a displayed column. Tables that start with ma_ytcp land here, not in
                    // those cases.
                    case "ma_ytcp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_ytcp:H=Mã thpbcp", "Mã thpbcp không hợp lệ hoặc khai báo kiểu phân bổ chi phí khác 2");
                        else
                            ShowError(tb, "ma_ytcp:H=Cost factor code", "The thpbcp code is invalid or the cost allocation type is different 2");
                        retval = false;
                        break;

                    // The layout names the key column itself, so the rejected product codes are
                    // the only column shown.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List the product not in list product");
                        retval = false;
                        break;

                    // The stt keys are matched by name, not by number. Going by their messages:
                    // stt4 covers types 3 or 6 without a valid so_lsx, stt1 type 5 with so_lsx or
                    // ma_bpht filled, stt5 type 3 with ma_bpht filled, stt2 types 2, 4 or 6
                    // without a valid ma_bpht, and stt3 types 2 or 4 with so_lsx filled. None of
                    // their layouts shows the stt column; loai_cp carries the type instead.
                    case "stt4":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 hoặc 6 nhưng không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(tb, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "List of cost collection types is 3 or 6 but there is no invalid lsx or lsx");
                        retval = false;
                        break;

                    // stt1 shows both so_lsx and ma_bpht because its message rejects either one
                    // being filled for type 5.
                    case "stt1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 5 nhưng có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(tb, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 5 but with lsx or bpht code declaration");
                        retval = false;
                        break;

                    // stt5 shows only ma_bpht, matching its message for type 3.
                    case "stt5":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 3 nhưng có khai báo mã bpht");
                        else
                            ShowError(tb, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "The list of cost collection types is 3 but with the bpht code declaration");
                        retval = false;
                        break;

                    // stt2 shows only ma_bpht: its message covers a missing or invalid ma_bpht for
                    // types 2, 4 or 6.
                    case "stt2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 hoặc 6 nhưng không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(tb, "loai_cp:H=Cost types;ma_bpht:H=Bpht thcp code", "List of cost collection types is 2 or 4 or 6 but there is no invalid bpht or bpht code declaration");
                        retval = false;
                        break;

                    // stt3 shows only so_lsx, pairing with stt4: one rejects so_lsx for types 2 or
                    // 4, the other requires it for types 3 or 6.
                    case "stt3":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp:H=Kiểu tập hợp cp;so_lsx:H=Số lsx thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 hoặc 4 nhưng có khai báo số lsx");
                        else
                            ShowError(tb, "loai_cp:H=Cost types;so_lsx:H=Lsx thcp no.", "The list of cost types is 2 or 4 but lsx is declared");
                        retval = false;
                        break;


                    // Shows doi_tuong_gt next to the product so the user can see which costing
                    // object made the product row invalid.
                    case "ytcp_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ytcp_sp:H=Mã thpbcp;doi_tuong_gt:H=Đối tượng tính gt;ma_sp:H=Mã sản phẩm", "Danh sách sản phẩm không hợp lệ. Đối tượng tính giá thành không đúng");
                        else
                            ShowError(tb, "ytcp_sp:H=Cost factor code; doi_tuong_gt:H=Cost object calculation;ma_sp:H=Product code", "Product list is invalid. Cost object calculation is incorrect");
                        retval = false;
                        break;

                    // From here on the product-level cases in this method show so_lsx2 and
                    // ma_bpht2. The unsuffixed so_lsx and ma_bpht belong to the collection-side
                    // cases such as trung, stt and loai_cp. ShowError_IN07 and ShowError_IN09 use
                    // the unsuffixed names for the same messages, so layouts cannot be copied
                    // between methods unchanged.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm có lsx không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_lsx:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        retval = false;
                        break;

                    // Per its message, this is for products whose costing object is the product
                    // alone but which carry so_lsx2 or ma_bpht2, so both columns are shown.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_1_have:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(tb, "ma_sp_1_have:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        retval = false;
                        break;

                    // Same key and message as in the other two methods, but in this method the
                    // layout shows the collection-side ma_bpht column.
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                        else
                            ShowError(tb, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        retval = false;
                        break;

                    // Per its message, this is for products costed by lsx and product that carry a
                    // ma_bpht2, so only that column sits beside the product.
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(tb, "ma_sp_not_lsx1:H=Product code;ma_bpht2:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        retval = false;
                        break;

                    // Shows ma_bpht2 for products whose ma_bpht2 the check rejected.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht2:H=Mã bpht", "Danh sách mã sản phẩm có mã bpht không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_bpht:H=Product code;ma_bpht2:H=Dept. code", "List the product is have dept. code is not valid");
                        retval = false;
                        break;

                    // Mirrors ma_sp_not_lsx1: products costed by bpht and product that carry a
                    // so_lsx2.
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx2:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(tb, "ma_sp_not_bpht1:H=Product code;so_lsx2:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        retval = false;
                        break;

                    // loai_cp_tt and loai_cp_dt pair up: per the Vietnamese texts, type 2 declared
                    // with an indirect ma_bpht and type 4 declared with a direct one. Both show
                    // the key column as the type label.
                    case "loai_cp_tt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp_tt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 2 nhưng có khai báo bpht gián tiếp");
                        else
                            ShowError(tb, "loai_cp_tt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 2 but with indirect bpht declaration");
                        retval = false;
                        break;

                    case "loai_cp_dt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "loai_cp_dt:H=Kiểu tập hợp cp;ma_bpht:H=Mã bpht thcp", "Danh sách khai báo kiểu tập hợp chi phí là 4 nhưng có khai báo bpht trực tiếp");
                        else
                            ShowError(tb, "loai_cp_dt:H=Type of cost;ma_bpht:H=Bpht thcp code", "List of cost collection types 4 but with indirect bpht declaration");
                        retval = false;
                        break;

                    // The hl1 and hl2 cases differ only in the date column shown: ngay_hl1 for the
                    // start of validity, ngay_hl2 for the end. Each also shows so_lsx2 and
                    // ma_bpht2 so the offending row can be located.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_hl1:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht;ngay_hl1:H=Hiệu lực từ ngày", "Danh sách mã vật tư chưa vào hiệu lực từ ngày hoặc hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_hl1:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code;ngay_hl1:H=Effective start date", "List item of code has no started date or not valid");
                        retval = false;
                        break;

                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_hl2:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht;ngay_hl2:H=Hiệu lực đến ngày", "Danh sách mã vật tư chưa vào hiệu lực đến ngày hoặc hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_hl2:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code;ngay_hl2:H=Effective end date", "List item of code has no ending date or not valid");
                        retval = false;
                        break;
                    // hscp reuses the six identifying columns of the trung layout without
                    // ma_bpht2's place change or lan. Like trung, it leaves its own key column out
                    // of the layout.
                    case "hscp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_ytcp:H=Tk thpbcp;so_lsx:H=Số lsx thcp;ma_bpht:H=Mã bpht thcp;ma_sp:H=Mã sản phẩm;so_lsx2:H=Số lsx;ma_bpht2:H=Mã bpht", "Danh sách dữ liệu đầu vào không được khai báo hệ số chi phí");
                        else
                            ShowError(tb, "ma_ytcp:H=Cost factor code;so_lsx:H=Lsx thcp no.;ma_bpht:H=Bpht thcp code;ma_sp:H=Product code;so_lsx2:H=Manufacturing order no.;ma_bpht2:H=Dept. code", "The list of input data has not been declared cost factor");
                        retval = false;
                        break;

                }

            }

            // DmIsOverWrite is the left operand, so it runs even after errors were shown, and its
            // result can still turn true into false. Example: one error table shown sets retval
            // false; DmIsOverWrite returns true; the method returns false. Swapping the operands
            // would skip the call whenever errors were found.
            retval = DmIsOverWrite(ds) && retval;
            return retval;
        }
        /// <summary>
        /// Reports the IN07 check results with the same pattern and the same DmIsOverWrite step.
        /// Adds the ma_vt and ma_sp_not_sldm keys and drops the collection-type keys of
        /// ShowError_HSPBCP. Product-level cases here show the unsuffixed so_lsx and ma_bpht
        /// columns.
        /// </summary>
        static private bool ShowError_IN07(DataSet ds)
        {
            bool retval = true;
            foreach (DataTable tb in ds.Tables)
            {
                // Empty tables are skipped, as above, so they never fail the check.
                if (tb.Rows.Count == 0) continue;
                // Unknown first-column names are ignored here too, so keys valid only in
                // ShowError_HSPBCP, such as stt1 or hscp, pass silently if they reach this method.
                switch (tb.Columns[0].ColumnName)
                {
                    // The duplicate layout here identifies rows by so_lsx, ma_bpht, ma_sp and
                    // ma_vt, with lan last.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "so_lsx:H=Số lsx;ma_bpht:H=Mã bpht;ma_sp:H=Mã sản phẩm;ma_vt:H=Mã vật tư;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, "so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code;ma_sp:H=Product code;ma_vt:H=Item code;lan:H=Times", "List data duplicate");
                        retval = false;
                        break;

                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List the product not in list product");
                        retval = false;
                        break;

                    // Item codes the check rejected. The message names two item types as not
                    // allowed, alongside codes missing from the item list.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư hoặc có loại v.tư 71, 81");
                        else
                            ShowError(tb, "ma_vt:H=Item code", "List the item code not in list item or have type of item 71.81");
                        retval = false;
                        break;

                    // Unlike the ShowError_HSPBCP text, the Vietnamese message here also covers a
                    // missing so_lsx, not only an invalid one.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        retval = false;
                        break;

                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(tb, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        retval = false;
                        break;

                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                        else
                            ShowError(tb, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        retval = false;
                        break;

                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(tb, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        retval = false;
                        break;

                    // As with ma_sp_not_lsx, this message covers a missing ma_bpht as well as an
                    // invalid one.
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        retval = false;
                        break;

                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(tb, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        retval = false;
                        break;

                    // The layout puts ma_vt before the key column, so the item shows first and its
                    // product second. This key is shared with ShowError_IN09 but absent from
                    // ShowError_HSPBCP.
                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                        retval = false;
                        break;

                    // The date cases here show no date column. Their layouts identify the row by
                    // ma_vt, product, so_lsx and ma_bpht instead.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                        retval = false;
                        break;

                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                        retval = false;
                        break;
                }

            }
            // Same ordering as in ShowError_HSPBCP: DmIsOverWrite is always called, and only both
            // being true yields true.
            retval = DmIsOverWrite(ds) && retval;
            return retval;
        }
        /// <summary>
        /// Reports the IN09 check results. It returns retval directly, without DmIsOverWrite, so
        /// only the tables shown decide the result. Its trung layout is keyed by ngay_kk, ma_kho,
        /// ma_vt, ma_vv and dvt_hai. It adds the keys ma_kho_not, ma_vv, dvt_hai, ma_kho_0vv,
        /// ma_kho_vv, lot_nbr and ma_vt_lot to the product and item cases shared with
        /// ShowError_IN07.
        /// </summary>
        static private bool ShowError_IN09(DataSet ds)
        {
            bool retval = true;
            foreach (DataTable tb in ds.Tables)
            {
                // Empty tables are skipped here as well; with no non-empty matching table the
                // method returns true.
                if (tb.Rows.Count == 0) continue;
                switch (tb.Columns[0].ColumnName)
                {
                    // The ngay_kk entry carries an extra :D part after its label, the only entry
                    // in this file with a third part; it is passed on to ShowError as written.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ngay_kk:H=Ngày kiểm kê:D;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án;dvt_hai:H=Đvt;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(tb, "ngay_kk:H=Date:D;ma_kho:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code;dvt_hai:H=UOM;lan:H=Times", "List data duplicate");
                        retval = false;
                        break;

                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(tb, "ma_sp:H=Product code", "List the product not in list product");
                        retval = false;
                        break;

                    // The message differs from ShowError_IN07's: here it covers items missing from
                    // the list or outside the current unit, with no item-type condition.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư hoặc không thuộc ĐVCS");
                        else
                            ShowError(tb, "ma_vt:H=Item code", "List the item code not in list item");
                        retval = false;
                        break;

                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        retval = false;
                        break;

                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(tb, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        retval = false;
                        break;

                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                        else
                            ShowError(tb, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        retval = false;
                        break;

                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(tb, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        retval = false;
                        break;

                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(tb, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        retval = false;
                        break;

                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(tb, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        retval = false;
                        break;

                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                        retval = false;
                        break;

                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                        retval = false;
                        break;

                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                        retval = false;
                        break;

                    // Shows ma_dvcs next to the key column so each rejected ma_kho appears with
                    // the unit it was checked against.
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(tb, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        retval = false;
                        break;

                    // Only the key column is shown, so a rejected ma_vv appears without the row it
                    // came from.
                    case "ma_vv":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(tb, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(tb, "ma_vv:H=Project code", "List of project code is not in the list of project");
                        retval = false;
                        break;

                    // Shows ma_vt beside dvt_hai so each rejected unit appears with its item.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        retval = false;
                        break;

                    // ma_kho_0vv and ma_kho_vv are opposites. The first lists rows whose ma_kho
                    // does not track stock by ma_vv; the second lists rows whose ma_kho tracks by
                    // ma_vv but whose ma_vv is empty, per its Vietnamese message.
                    case "ma_kho_0vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_0vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án");
                        else
                            ShowError(tb, "ma_kho_0vv:H=Site code;ma_vv:H=Project code", "List of sites do not detailed by project");
                        retval = false;
                        break;

                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
                        else
                            ShowError(tb, "ma_kho_vv:H=Site code;ma_vv:H=Project code", "List of sites detailed by project");
                        retval = false;
                        break;


                    // lot_nbr and ma_vt_lot are opposites. The first lists lot_nbr values given
                    // for items that do not track lots; the second lists items whose lot_nbr is
                    // empty or invalid.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã lô nhưng vật tư không theo dõi lô");
                        else
                            ShowError(tb, "ma_vt:H=Item code;lot_nbr:H=Lot code", "List of lot code but item without lot tracking");
                        retval = false;
                        break;

                    case "ma_vt_lot":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt_lot:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã vật tư chưa nhập mã lô hoặc không hợp lệ");
                        else
                            ShowError(tb, "ma_vt_lot:H=Item code;lot_nbr:H=Lot code", "List of item code has is empty or invalid lot code");
                        retval = false;
                        break;
                }

            }
            // There is no DmIsOverWrite step before this return. For example, a DataSet whose
            // tables are all empty returns true here, whereas the other two methods would still
            // depend on DmIsOverWrite.
            return retval;
        }
    }
}
