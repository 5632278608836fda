/*
 * Turns the result tables of a data check into on-screen error lists and a pass or fail answer,
 * with one static method for each of three kinds of product cost data. Each method walks every
 * table of a DataSet, skips the empty ones, and uses the name of the table's first column to pick
 * a column layout and a title. It passes these, with the table, to ShowError. The flag
 * StartupBase.M_LAN picks Vietnamese text when it equals "V" and English otherwise. A method
 * reports every matching table rather than stopping at the first one, and returns false once any
 * table has been shown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmErrorLib;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Returns true only when no non-empty table in ds has a first column named by one of the
        /// cases below. A table whose first column matches no case is passed over silently and does
        /// not change the result, so a table must carry its marker name in column 0 to be reported.
        /// A null ds makes the foreach throw a NullReferenceException.
        /// </summary>
        static Boolean ShowError_IN09(DataSet ds)
        {
            // Starts as true and is only ever set to false, so a single reported table decides the
            // result, however many clean or unknown tables follow it.
            Boolean va = true;
            // Example: take three tables, an empty one headed ma_sp, one of two rows headed ma_vt,
            // and one with rows headed xyz. Only the ma_vt table is shown, and the method returns
            // false. Drop the ma_vt table and it returns true.
            foreach (DataTable dt in ds.Tables)
            {
                // Empty tables are skipped before the switch, so a matching name with no rows
                // raises no list and leaves the result true.
                if (dt.Rows.Count == 0)
                    continue;

                // Only column 0 selects the case. The other columns are just data, and the layout
                // strings may name them in any order: the ma_sp_not_hl1 case, for example, lists
                // ma_vt before the column it is dispatched on.
                switch (dt.Columns[0].ColumnName)
                {
                    // Each layout string is a semicolon-separated list of entries of the form
                    // column:H=header, and some entries carry a further :D part. The Vietnamese
                    // and English branches name the same columns in the same order, so a column
                    // edit in one branch needs the same edit in the other.
                    case "trung":
                        // Anything other than "V" in M_LAN selects the English texts, so English
                        // is the fallback for every language value.
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ngay_kk:H=Ngày kiểm kê:D" +
                            ";ma_kho:H=Mã kho" +
                            ";ma_vt:H=Mã vật tư" +
                            ";ma_vv:H=Mã dự án" +
                            ";dvt_hai:H=Đvt" +
                            ";lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ngay_kk:H=Date:D" +
                            ";ma_kho:H=Site code" +
                            ";ma_vt:H=Item code" +
                            ";ma_vv:H=Project code" +
                            ";dvt_hai:H=UOM" +
                            ";lan:H=Times", "List data duplicate");
                        // The flag is cleared after the call, and the loop keeps going, so later
                        // failing tables are shown too rather than hidden behind the first one.
                        va = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else
                            ShowError(dt, "ma_sp:H=Product code", "List the product not in list product");
                        va = false;
                        break;
                    // The item check is known only to this method. A table headed ma_vt passed to
                    // ShowError_GTDD or ShowError_SPDD matches none of their cases and is ignored
                    // there.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư hoặc không thuộc ĐVCS");
                        else
                            ShowError(dt, "ma_vt:H=Item code", "List the item code not in list item");
                        va = false;
                        break;
                    // The product checks from here on (ma_sp_not_lsx, ma_sp_1_have,
                    // ma_sp_not_lsx1, ma_sp_not_bpht, ma_sp_not_bpht1), plus ma_sp above, reappear
                    // in the other two methods, each with its own copy of the texts. A wording
                    // change has to be made in every copy.
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List the product is have manufacturing order no. is not valid");
                        va = false;
                        break;
                    // This case shows three columns, the product, so_lsx and ma_bpht, with the
                    // product marker column first.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the product of cost object calculation is: product, have MO no. or dept. code");
                        va = false;
                        break;
                    // The two validity cases, hl1 and hl2, differ only in their marker name and
                    // titles. Both show ma_vt ahead of the dispatching product column and then
                    // so_lsx and ma_bpht.
                    case "ma_sp_not_hl1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;ma_sp_not_hl1:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực từ ngày hoặc Hiệu lực từ ngày không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;ma_sp_not_hl1:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no started date or not valid");
                        va = false;
                        break;
                    case "ma_sp_not_hl2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;ma_sp_not_hl2:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư chưa vào Hiệu lực đến ngày hoặc Hiệu lực đến ngày không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;ma_sp_not_hl2:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List item of code has no ending date or not valid");
                        va = false;
                        break;
                    // Dispatched on ma_bpht itself, so a table whose first column is ma_bpht
                    // always lands here, even when the other cases also list ma_bpht as a later
                    // column.
                    case "ma_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht hoặc không thuộc ĐVCS hiện thời");
                        else
                            ShowError(dt, "ma_bpht:H=Dept. code", "List the dept. code not in list dept or not in current unit");
                        va = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List the product of cost object calculation is: MO - product, have dept. code");
                        va = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List the product is have dept. code is not valid");
                        va = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List the product of cost object calculation is: Mnfg - product, have MO no.");
                        va = false;
                        break;
                    // Dispatched on ma_sp_not_sldm, with the same four-column layout as the two
                    // validity cases above.
                    case "ma_sp_not_sldm":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;ma_sp_not_sldm:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã vật tư không có sl định mức");
                        else
                            ShowError(dt, "ma_vt:H=Item code;ma_sp_not_sldm:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List the item code not have standard quantity");
                        va = false;
                        break;
                    // This list shows ma_dvcs as a second column. This method has no case for a
                    // table headed ma_dvcs, so such a table would be skipped here, unlike in the
                    // other two methods.
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(dt, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        va = false;
                        break;
                    case "ma_vv":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(dt, "ma_vv:H=Project code", "List of project code is not in the list of project");
                        va = false;
                        break;
                    // Dispatched on dvt_hai, while ma_vt is shown first. The duplicate list under
                    // "trung" also contains a dvt_hai column, but it is not column 0 there, so it
                    // does not reach this case.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        va = false;
                        break;
                    // ma_kho_0vv and ma_kho_vv show the same pair of columns, site and project,
                    // and are told apart only by the marker name in column 0.
                    case "ma_kho_0vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_0vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án");
                        else
                            ShowError(dt, "ma_kho_0vv:H=Site code;ma_vv:H=Project code", "List of sites do not detailed by project");
                        va = false;
                        break;
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_vv:H=Mã kho;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
                        else
                            ShowError(dt, "ma_kho_vv:H=Site code;ma_vv:H=Project code", "List of sites detailed by project");
                        va = false;
                        break;
                    // lot_nbr is dispatched on the lot column but shows ma_vt first, while
                    // ma_vt_lot below is dispatched on the item column. The two names must differ,
                    // because C# rejects duplicate case labels in one switch.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã lô nhưng vật tư không theo dõi lô");
                        else
                            ShowError(dt, "ma_vt:H=Item code;lot_nbr:H=Lot code", "List of lot code but item without lot tracking");
                        va = false;
                        break;
                    case "ma_vt_lot":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt_lot:H=Mã vật tư;lot_nbr:H=Mã lô", "Danh sách mã vật tư chưa nhập mã lô hoặc không hợp lệ");
                        else
                            ShowError(dt, "ma_vt_lot:H=Item code;lot_nbr:H=Lot code", "List of item code has is empty or invalid lot code");
                        va = false;
                        break;
                }
            }
            // True exactly when no non-empty table matched a case, that is, when this call showed
            // no list.
            return va;
        }
        /// <summary>
        /// Uses the same walk as ShowError_IN09 with a smaller set of names: the shared product
        /// checks plus ma_sp_not_ytcp and ma_dvcs. Tables headed ma_vt, ma_kho_not or lot_nbr are
        /// not recognised here and leave the result true.
        /// </summary>
        static Boolean ShowError_GTDD(DataSet ds)
        {
            // Set to false only inside a matched case, as in the other two methods.
            Boolean va = true;
            foreach (DataTable dt in ds.Tables)
            {
                // A table with no rows is never dispatched, whatever its first column is named.
                if (dt.Rows.Count == 0)
                    continue;

                // The case is chosen from the first column name alone. Two tables with the same
                // name are each shown on their own.
                switch (dt.Columns[0].ColumnName)
                {
                    // The duplicate list is laid out by unit, year, month, product, order,
                    // department and ma_ytcp, and ends with lan, as the duplicate lists in the
                    // other methods do.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS" +
                            ";nam:H=Năm" +
                            ";thang:H=Tháng" +
                            ";ma_sp:H=Mã sản phẩm" +
                            ";so_lsx:H=Số lsx" +
                            ";ma_bpht:H=Mã bpht" +
                            ";ma_ytcp:H=Tk thpbcp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else ShowError(dt, "ma_dvcs:H=Unit code" +
                            ";nam:H=Year" +
                            ";thang:H=Month" +
                            ";ma_sp:H=Product code" +
                            ";so_lsx:H=Manufacturing order no." +
                            ";ma_bpht:H=Dept. code" +
                            ";ma_ytcp:H=Cost factor code;lan:H=Times", "List data duplicate");
                        va = false;
                        break;
                    // The product check matches the one in ShowError_IN09, while the English title
                    // of the order check below is worded differently here.
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else ShowError(dt, "ma_sp:H=Product code", "List the product not in list product");
                        va = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        va = false;
                        break;
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        va = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        va = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        va = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Department code", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        va = false;
                        break;
                    // ma_sp_not_ytcp exists only in this method. It shows the product next to the
                    // ma_ytcp column, and a table headed this way passed to ShowError_SPDD is
                    // ignored.
                    case "ma_sp_not_ytcp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_ytcp:H=Mã sản phẩm;ma_ytcp:H=Tk thpbcp", "Danh sách mã sản phẩm chưa vào Tk thpbcp hoặc Tk thpbcp không hợp lệ");
                        else ShowError(dt, "ma_sp_not_ytcp:H=Product code;ma_ytcp:H=Cost factor code", "List code of product has no cost factor code or not valid");
                        va = false;
                        break;
                    // ma_dvcs is shown as a one-column list. Because each table is checked on its
                    // own, it is reported wherever it sits among the tables.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        va = false;
                        break;
                }
            }
            // False when at least one of the named tables had rows, true otherwise, including for
            // a DataSet with no tables at all.
            return va;
        }
        /// <summary>
        /// Uses the same walk again, this time with the shared product checks plus loai_yt,
        /// ma_sp_not_sl_qd and ma_dvcs. It has no ma_sp_not_ytcp case, so that table is skipped
        /// here even though ShowError_GTDD reports it.
        /// </summary>
        static Boolean ShowError_SPDD(DataSet ds)
        {
            Boolean va = true;
            // The tables are visited in their order in ds.Tables, so the lists are raised in that
            // order.
            foreach (DataTable dt in ds.Tables)
            {
                // Skipping empty tables here means a check that returns an empty table with the
                // right name still counts as passed.
                if (dt.Rows.Count == 0)
                    continue;

                switch (dt.Columns[0].ColumnName)
                {
                    // The duplicate list carries loai_yt where ShowError_GTDD carries ma_ytcp. The
                    // unit, year, month, product, order, department and lan columns are the same.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS" +
                            ";nam:H=Năm" +
                            ";thang:H=Tháng" +
                            ";ma_sp:H=Mã sản phẩm" +
                            ";so_lsx:H=Số lsx" +
                            ";ma_bpht:H=Mã bpht" +
                            ";loai_yt:H=Mã loại cp;lan:H=Lần", "Danh sách dữ liệu bị trùng");
                        else
                            ShowError(dt, "ma_dvcs:H=Unit code" +
                            ";nam:H=Year" +
                            ";thang:H=Month" +
                            ";ma_sp:H=Product code" +
                            ";so_lsx:H=Manufacturing order no." +
                            ";ma_bpht:H=Dept. code" +
                            ";loai_yt:H=Factors type;lan:H=Times", "List data duplicate");
                        va = false;
                        break;
                    case "ma_sp":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp:H=Mã sản phẩm", "Danh sách mã sản phẩm không có trong danh mục sản phẩm");
                        else ShowError(dt, "ma_sp:H=Product code", "List the product not in list product");
                        va = false;
                        break;
                    // In this method the ma_sp_1_have case comes before ma_sp_not_lsx. Case order
                    // has no effect, since every label in a switch is distinct.
                    case "ma_sp_1_have":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_1_have:H=Mã sản phẩm;so_lsx:H=Số lsx;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Sản phẩm, có khai báo lsx hoặc mã bpht");
                        else
                            ShowError(dt, "ma_sp_1_have:H=Product code;so_lsx:H=Manufacturing order no.;ma_bpht:H=Dept. code", "List product of cost object calculation is: product which declared manufacturing order entry or department code");
                        va = false;
                        break;
                    case "ma_sp_not_lsx":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm không có lsx hoặc lsx không hợp lệ");
                        else ShowError(dt, "ma_sp_not_lsx:H=Product code;so_lsx:H=Manufacturing order no.", "List code of product has no manufacturing order no. or not valid");
                        va = false;
                        break;
                    case "ma_sp_not_lsx1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_lsx1:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Lsx - sản phẩm, có khai báo mã bpht");
                        else
                            ShowError(dt, "ma_sp_not_lsx1:H=Product code;ma_bpht:H=Dept. code", "List product of cost object calculation is: MO - product which declared department code");
                        va = false;
                        break;
                    case "ma_sp_not_bpht":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht:H=Mã sản phẩm;ma_bpht:H=Mã bpht", "Danh sách mã sản phẩm không có mã bpht hoặc mã bpht không hợp lệ");
                        else
                            ShowError(dt, "ma_sp_not_bpht:H=Product code;ma_bpht:H=Dept. code", "List code of product has no department code or not valid");
                        va = false;
                        break;
                    case "ma_sp_not_bpht1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_bpht1:H=Mã sản phẩm;so_lsx:H=Số lsx", "Danh sách mã sản phẩm thuộc đối tượng tính giá thành là: Bpht - sản phẩm, có khai báo số lsx");
                        else
                            ShowError(dt, "ma_sp_not_bpht1:H=Product code;so_lsx:H=Manufacturing order no.", "List product of cost object calculation is: Mnfg - product which declared manufacturing order entry");
                        va = false;
                        break;
                    // Dispatched on loai_yt alone and shown as a one-column list. The duplicate
                    // list above also holds loai_yt, but not in column 0.
                    case "loai_yt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "loai_yt:H=Mã loại cp", "Danh sách loại cp không hợp lệ");
                        else ShowError(dt, "loai_yt:H=Factors type", "List group of factors type is not valid");
                        va = false;
                        break;
                    // ma_sp_not_sl_qd exists only in this method and shows only the product
                    // column.
                    case "ma_sp_not_sl_qd":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_sp_not_sl_qd:H=Mã sản phẩm", "Danh sách mã sản phẩm không có số lượng quy đổi");
                        else ShowError(dt, "ma_sp_not_sl_qd:H=Product code", "List cost of product has no convertible quantity");
                        va = false;
                        break;
                    // Same unit check and texts as in ShowError_GTDD, so a wording change belongs
                    // in both copies.
                    case "ma_dvcs":
                        if (StartupBase.M_LAN.Equals("V"))
                            ShowError(dt, "ma_dvcs:H=Mã ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                        else ShowError(dt, "ma_dvcs:H=Unit code", "The list of unit code not in unit list");
                        va = false;
                        break;
                }
            }
            // Gives the same pass or fail answer as the other two methods, based only on the names
            // this method knows.
            return va;
        }
    }
}
