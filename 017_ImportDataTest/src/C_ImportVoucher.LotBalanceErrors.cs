/*
 * Turns the result tables of import checks into error dialogs, one for each table that has rows,
 * and returns false when any problem was shown. Captions and titles are Vietnamese when
 * StartupBase.M_LAN is "V" and English otherwise. ShowError_IN10 and ShowError_IN08 pick the
 * message from the name of each table's first column, so table order does not matter there. The
 * other methods go by table position and skip indexes the DataSet does not reach. ShowError_IN11
 * can also ask the user to confirm overwriting existing lots and then run a stored procedure.
 * ShowError_TN01 combines ShowTrung's result with its own checks and DmIsOverWrite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using DalnoLio;
using System.Windows.Controls;
using Infragistics.Documents.Excel;
using System.Data.OleDb;
using LorlaNor;
using SmReport4;

namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Reports balance-import check results in which each table is matched by the name of its
        /// first column. Tables whose first column matches no case are ignored without a message,
        /// so a new check needs its own case here.
        /// </summary>
        static bool ShowError_IN10(DataSet ds)
        {
            // Starts true and only ever turns false. The loop never stops early, so every failing
            // table gets its own dialog, one after another.
            bool val = true;
            foreach (var tb in ds.Tables)
            {
                // Empty tables mean the check passed. Skipping them also means Columns[0] is only
                // read on tables that have rows.
                if (((DataTable)tb).Rows.Count == 0) continue;
                // Only the first column picks the message. The caption string decides which
                // columns are actually shown, and these can differ from the key column.
                switch (((DataTable)tb).Columns[0].ColumnName)
                {
                    // Duplicate rows in the Excel data. The key is year, site, item, unit and lot
                    // number, as the caption lists. Each caption entry is a column name followed
                    // by its header after H=, and entries are separated by semicolons.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt;lot_nbr:H=Số lô", "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError((DataTable)tb, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM;lot_nbr:H=Lot number", "The duplicate balance from Excel data");
                        val = false;
                        break;
                    // Rows whose year differs from the opening year. Both the key and the
                    // displayed column are nam_ngay_ky1.
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V") ShowError((DataTable)tb, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError((DataTable)tb, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        val = false;
                        break;

                    // Site codes that are missing from the site list or belong to another unit.
                    // The unit code is shown beside each site.
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError((DataTable)tb, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        val = false;
                        break;

                    // Sites that track stock by project. This file does not show the reason they
                    // are rejected for this import, so only the site code is listed.
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError((DataTable)tb, "ma_kho_vv:H=Site code", "List of sites detailed by project");
                        val = false;
                        break;


                    // Item codes that are not in the item list.
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError((DataTable)tb, "ma_vt:H=Item code", "List of items is not in the list of items or");
                        val = false;
                        break;
                    // Lot numbers that are not in the lot list.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "lot_nbr:H=Số lô", "Danh sách mã lô không có trong danh mục lô");
                        else
                            ShowError((DataTable)tb, "lot_nbr:H=Lot number", "List of lots is not in the list of lots");
                        val = false;
                        break;
                    // Items that carry a lot number but are not managed by lot. The item and the
                    // lot number are shown as a pair.
                    case "ma_vt_not_tonlot":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt_not_tonlot:H=Mã vật tư;lot_nbr:H=Số lô", "Danh sách mã vật tư không quản lý theo lô");
                        else
                            ShowError((DataTable)tb, "ma_vt_not_tonlot:H=Item code;lot_nbr:H=Lot number", "The list of supplies codes is not managed in batches");
                        val = false;
                        break;
                    // Items that the check flags as first-in-first-out items.
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError((DataTable)tb, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        val = false;
                        break;
                    // Keyed by dvt_hai, but the caption puts ma_vt first. The user therefore sees
                    // which item has the invalid unit, and not just the unit alone.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError((DataTable)tb, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        val = false;
                        break;
                }
            }
            // True only when every table in the DataSet was empty or had an unrecognised first
            // column.
            return val;
        }

        /// <summary>
        /// Reports lot-list import checks by fixed table position, from 0 to 8. A DataSet with
        /// fewer tables checks only the ones it has, because each block first tests
        /// ds.Tables.Count.
        /// </summary>
        static bool ShowError_IN11(DataSet ds)
        {
            bool val = true;
            // Table 0 lists lot and item pairs that appear more than once in the Excel data.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_lot:H=Mã lô;ma_vt:H=Mã vật tư", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_lot:H=Lot code;ma_vt:H=Item code", "The duplicate code from Excel data");
                val = false;
            }

            // Table 1 lists items that are missing from the item list or are not managed by lot.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không tồn tại trong danh mục vật tư hoặc không quản lý theo lô");
                else
                    ShowError(ds.Tables[1], "ma_vt:H=Item code", "The list of supplies codes does not exist in the inventory list or is not managed in batches");
                val = false;
            }

            // Table 2 lists lots whose name is blank.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_lot_nottl:H=Mã lô;ten_lot:H=Tên lô", "Danh sách lô có trường tên bị bỏ trống");
                else
                    ShowError(ds.Tables[2], "ma_lot_nottl:H=Lot code;ten_lot:H=Lot name", "The lot list has an empty name field");
                val = false;
            }

            // Tables 3, 4 and 5 check the three lot-group columns against groups 1, 2 and 3 of the
            // lot-group list, one group per table.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "nh_lot_not1:H=Nhóm lô 1", "Danh sách mã nhóm lô không thuộc nhóm 1 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[3], "nh_lot_not1:H=Lot group 1", "Lot group code list does not belong to group 1 of the Lot group list");
                val = false;
            }

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "nh_lot_not2:H=Nhóm lô 2", "Danh sách mã nhóm lô không thuộc nhóm 2 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[4], "nh_lot_not2:H=Lot group 2", "Lot group code list does not belong to group 2 of the Lot group list");
                val = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nh_lot_not3:H=Nhóm lô 3", "Danh sách mã nhóm lô không thuộc nhóm 3 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[5], "nh_lot_not3:H=Lot group 3", "Lot group code list does not belong to group 3 of the Lot group list");
                val = false;
            }

            // Table 6 lists unit codes that are not in the unit list.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[6], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                val = false;
            }

            // Table 7 lists rows with a blank receipt date, together with their lot and item.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "ngay_lot:H=Ngày nhập;ma_lot:H=Mã lô;ma_vt:H=Mã vật tư", "Danh sách ngày nhập bỏ trống");
                else
                    ShowError(ds.Tables[7], "ngay_lot:H=Receipt date;ma_lot:H=Lot code;ma_vt:H=Item code", "The entry date list is blank");
                val = false;
            }

            // Table 8 lists imported lots that already exist in the lot list. What happens depends
            // on ChepDe. When ChepDe is "0", they are reported as errors. Otherwise the user may
            // choose to overwrite them.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                var caption = "";
                var notify = "";
                // ChepDe is trimmed first, so " 0" also counts as the report-only case.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            // Some caption entries carry an extra segment between the column name
                            // and h=, which the plain H= entries above do not have.
                            caption = "ma_vt:100:h=Mã vật tư;ma_lot:H=Mã lô;ten_lot:H=Tên lô";
                            notify = "Danh sách nhập đã có trong danh mục lô";
                        }
                        else
                        {
                            caption = "ma_vt:100:h=Item code;ma_lot:H=Lot code;ten_lot:H=Lot name";
                            notify = "The import list is already in the inventory list";
                        }

                        ShowError(ds.Tables[8], caption, notify);

                        // In this branch val stays false. Existing lots therefore block the
                        // import, just like the other checks.
                        val = false;
                    }
                }
                else
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        // The overwrite prompt adds an stt column ahead of item, lot code and lot
                        // name.
                        caption = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ma_lot:H=Mã lô;ten_lot:H=Tên lô";
                        notify = "Danh sách nhập đã có trong danh mục lô";
                    }
                    else
                    {
                        caption = "stt:45:h=No.:N;ma_vt:100:h=Item code;ma_lot:H=Lot code;ten_lot:H=Lot name";
                        notify = "The import list is already in the inventory list";
                    }


                    // Drops Topmost on the waiting window so it does not stay in front of the
                    // frmShow dialog.
                    StartUp.waiting.Topmost = false;
                    frmShow ff = new frmShow(ds.Tables[8], notify, caption);

                    // When isShowAllErr is set, the dialog is never shown. The decision below then
                    // rests on whatever ff.isContinute already holds.
                    if (!isShowAllErr)
                        ff.ShowDialog();

                    // The user chose to continue. Even so, the overwrite runs only when tables 0
                    // to 7 had no errors. For example, with ChepDe "1", a duplicate in table 0 and
                    // existing lots in table 8, the method returns false and no procedure is run.
                    if (ff.isContinute)
                    {
                        if (val == false) return false;
                        //cho ghi de
                        SqlConnection cnn = new SqlConnection(GetConnectionString(500000));
                        cnn.Open();
                        SqlCommand cmd = new SqlCommand();
                        // Runs procedure number 2 of the ImportDataTestlot group. It receives the
                        // current user id, the ChepDe value and the trimmed current unit code as
                        // named parameters.
                        cmd.CommandText = "EXEC [ImportDataTestlot];2 @user_id, @chep_de, @ma_dvcs";
                        cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                        cmd.Parameters.AddWithValue("@chep_de", ChepDe);
                        cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                        cmd.Connection = cnn;
                        // CommandTimeout is in seconds, so the overwrite is allowed to run for a
                        // very long time before ADO.NET gives up.
                        cmd.CommandTimeout = 600000;
                        cmd.ExecuteNonQuery();
                        cnn.Close();
                        // A finished overwrite turns the result back to true, because the existing
                        // lots have been handled.
                        val = true;
                    }
                    else
                        val = false;
                }
            }
            // Whether the import may go ahead. The result is false if any earlier table had rows,
            // if ChepDe is "0" with existing lots, or if the user declined the overwrite.
            return val;
        }

        /// <summary>
        /// Reports balance-import checks by first column name, like ShowError_IN10. The
        /// differences: there are no lot cases, and three project cases are added (ma_vv,
        /// ma_kho_th1, ma_kho_th2). As there, unmatched or empty tables are skipped and every
        /// failing table gets a dialog.
        /// </summary>
        static bool ShowError_IN08(DataSet ds)
        {
            bool val = true;
            foreach (var tb in ds.Tables)
            {
                if (((DataTable)tb).Rows.Count == 0) continue;
                switch (((DataTable)tb).Columns[0].ColumnName)
                {
                    // Duplicate balances keyed by year, site, item and unit. The key has no lot
                    // number here.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError((DataTable)tb, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM", "The duplicate balance from Excel data");
                        val = false;
                        break;
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V") ShowError((DataTable)tb, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError((DataTable)tb, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        val = false;
                        break;

                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError((DataTable)tb, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        val = false;
                        break;
                    // Project codes that are not in the project list.
                    case "ma_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError((DataTable)tb, "ma_vv:H=Project code", "List of project code is not in the list of project");
                        val = false;
                        break;
                    // Sites that do not track stock by project, but whose rows carry a project
                    // code. Site, item and project are shown together.
                    case "ma_kho_th1":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_kho_th1:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án nhưng có mã dự án");
                        else
                            ShowError((DataTable)tb, "ma_kho_th1:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites is not detailed by project but having project code");
                        val = false;
                        break;
                    // The opposite case. These sites track stock by project, but their rows have
                    // no project code.
                    case "ma_kho_th2":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_kho_th2:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
                        else
                            ShowError((DataTable)tb, "ma_kho_th2:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites detailed by project but have not project code");
                        val = false;
                        break;

                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError((DataTable)tb, "ma_vt:H=Item code", "List of items is not in the list of items");
                        val = false;
                        break;

                    // Items that the check flags as first-in-first-out items, as in
                    // ShowError_IN10.
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError((DataTable)tb, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        val = false;
                        break;
                    // Invalid units. The item column is shown first so each bad unit can be traced
                    // to its item.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError((DataTable)tb, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError((DataTable)tb, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of items have UOM is not valid");
                        val = false;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Reports checks on accumulated project balances by fixed table position, from 0 to 6.
        /// Every non-empty table present adds a dialog and makes the result false.
        /// </summary>
        static bool ShowError_IN05(DataSet ds)
        {
            bool val = true;

            // Table 0 lists duplicate rows. The key is year, unit, account, ref account and
            // project, as the caption lists.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;ma_dvcs:H=Mã ĐVCS;tk:H=Tài khoản;tk_du:H=Tài khoản đối ứng;ma_vv:H=Mã dự án", "Danh sách số liệu trùng nhau trong file Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;ma_dvcs:H=Unit code;tk:H=Account;tk_du:H=Ref Account;ma_vv:H=Project code", "The duplicate data in Excel file");
                val = false;
            }
            // Table 1 lists project codes that are not in the project list.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Project code", "The project code is not in the list of projects");
                val = false;
            }
            // Table 2 lists unit codes that are not in the unit list.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                val = false;
            }

            // Table 3 lists accounts that are not among the accounts tracking cumulative project
            // figures.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản theo dõi số lũy kế của dự án");
                else
                    ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts to track cumulative number of projects");
                val = false;
            }
            // Table 4 lists years earlier than the opening year.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                val = false;
            }

            // Table 5 lists rows whose debit or credit figures do not fit the account. Its columns
            // come from the shared C_GetDataExcel.StrBrowse caption string, not from a literal
            // here.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Số liệu lũy kế nợ hoặc có không phù hợp với tài khoản");
                else
                    ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Data accumulated debt or inconsistent with the account");
                val = false;
            }

            // Table 6 lists ref accounts that are not in the chart of accounts.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "tk_du:H=Tài khoản đối ứng", "Danh sách tài khoản đối ứng không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[6], "tk_du:H=Ref Account", "List of no ref account in the chart of accounts");
                val = false;
            }

            return val;
        }


        /// <summary>
        /// Reports voucher-import checks by position. From table 1 on, a table is reported only
        /// when it sits at the expected index and its first column has the expected name. A table
        /// at that index with a different first column is ignored.
        /// </summary>
        static bool ShowError_IN06(DataSet ds)
        {
            bool val = true;

            // Table 0 lists voucher dates that are blank or not earlier than the opening period.
            // It has no column-name check.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ngay_ct:H=Ngày c.từ", "Ngày c.từ trong file excel phải nhỏ hơn kỳ mở sổ và không được bỏ trống");
                else
                    ShowError(ds.Tables[0], "ngay_ct:H=Voucher date", "On evidence from the excel file must be smaller than the window opening and not be empty");
                val = false;
            }

            // Table 1, with first column trung, lists duplicates. The key is date, site, item and
            // voucher number.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ngay_ct:H=Ngày c.từ;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;so_ct:H= Số c.từ", "Số liệu trùng trong file Excel");
                else
                    ShowError(ds.Tables[1], "ngay_ct:H=Voucher date;ma_kho:H=Site code;ma_vt:H=Item code;so_ct:H=Voucher no.", "Duplicate data in Excel file");
                val = false;
            }

            // Table 2 is keyed by its first column kho0, but the caption lists ma_kho. The user
            // sees the site code rather than the key column.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "kho0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_kho:H=Mã kho", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc đơn vị cơ sở hiện thời");
                else
                    ShowError(ds.Tables[2], "ma_kho:H=Site code", "List of code repositories is not in the list of repositories or non-current base unit");
                val = false;
            }

            // Table 3 is keyed by its first column vt0 and shows ma_vt. It lists items that are
            // not in the item list.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "vt0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                else
                    ShowError(ds.Tables[3], "ma_vt:H=Item code", "List of supplies code is not in the list of materials");
                val = false;
            }

            // Table 4, with first column ma_vt, lists items that are not first-in-first-out items.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0 && ds.Tables[4].Columns[0].ColumnName == "ma_vt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_vt:H=Mã vật tư", "Danh sách mã vật không phải vật tư NTXT");
                else
                    ShowError(ds.Tables[4], "ma_vt:H=Item code", "Code list is not material objects first in first out");
                val = false;
            }

            // Table 5, with first column ma_nt, lists currency codes that are not in the currency
            // list.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Columns[0].ColumnName == "ma_nt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "ma_nt:H=Mã ngoại tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                else
                    ShowError(ds.Tables[5], "ma_nt:H=Foreign currency code", "Currency code list is not in the list of foreign currencies");
                val = false;
            }
            return val;
        }

        /// <summary>
        /// Reports staff-list import checks. It starts from ShowTrung's result, then checks tables
        /// 2 to 8 by position, then combines everything with DmIsOverWrite.
        /// </summary>
        static bool ShowError_TN01(DataSet ds)
        {
            bool val = true;

            // ShowTrung gets two captions: one for staff IDs and one pairing an import staff ID
            // with a nested staff ID. Its result seeds val, and the checks below can only lower
            // it.
            if (StartupBase.M_LAN.Equals("V"))
                val = ShowTrung(ds, "ma_ns:H=Mã nhân viên", "ma_ns_imex:H=Mã nhân viên;ma_ns_long:H=Mã nhân viên lồng");
            else
                val = ShowTrung(ds, "ma_ns:H=Staff ID", "ma_ns_imex:H=Staff ID;ma_ns_long:H=Nested Staff ID");

            // Table 2 lists department codes that are not in the department list.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_bpns:H=Mã bộ phận", "Danh sách mã bộ phận không có trong danh mục bộ phận");
                else
                    ShowError(ds.Tables[2], "ma_bpns:H=Department ID", "The department code is not in the parts list");
                val = false;
            }
            // Table 3 lists unit codes that are not in the unit list.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                val = false;
            }
            // Tables 4 to 7 each flag one field with an invalid value. The fields are residency,
            // personal income tax, settlement authorisation and labour contract over three months.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "dt_cu_tru:H=Đối tượng cư trú", "Đối tượng cư trú không hợp lệ");
                else
                    ShowError(ds.Tables[4], "dt_cu_tru:H=Resident", "Resident is not valid");
                val = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "thue_ck:H=Tính thuế TNCN", "Tính thuế TNCN không hợp lệ");
                else
                    ShowError(ds.Tables[5], "thue_ck:H=Taxable personal income", "Personal income tax is invalid");
                val = false;
            }

            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "uq_qt_ck:H=Ủy quyền quyết toán", "Ủy quyền quyết toán không hợp lệ");
                else
                    ShowError(ds.Tables[6], "uq_qt_ck:H=Authorizing settlement", "Authorizing settlement invalid");
                val = false;
            }

            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "hdld3thang:H = Ký hdld hơn 3 tháng", "Ký hợp đồng lao động hơn 3 tháng không hợp lệ");
                else
                    ShowError(ds.Tables[7], "hdld3thang:H = Signing the contract to more than 3 months", "Signed labor contract is not valid for more than 3 months");
                val = false;
            }


            // Table 8 lists invalid status values.
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "status:H=Trạng thái", "Trạng thái không hợp lệ");
                else
                    ShowError(ds.Tables[8], "status:H=Status", "Invalid status");
                val = false;
            }

            // DmIsOverWrite is written left of &&, so it always runs, even when val is already
            // false. Written as val && DmIsOverWrite(ds), it would be skipped after any earlier
            // error.
            val = DmIsOverWrite(ds) && val;
            return val;
        }

        /// <summary>
        /// Reports deduction import checks for tables 0 to 2 by position. It shows a dialog for
        /// each non-empty table and returns false if any appeared.
        /// </summary>
        static bool ShowError_TN02(DataSet ds)
        {
            bool val = true;

            // Table 0 lists staff IDs that are not in the staff list.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_ns:H=Mã nhân viên", "Danh sách mã nhân viên không có trong danh mục nhân viên");
                else
                    ShowError(ds.Tables[0], "ma_ns:H=Staff ID", "The code does not have staff in the staff list");
                val = false;
            }
            // Table 1 lists deduction codes that are not in the deduction list.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_gt:H=Mã giảm trừ", "Danh sách mã giảm trừ không có trong danh mục giảm trừ");
                else
                    ShowError(ds.Tables[1], "ma_gt:H=Deduction code", "The losers in the portfolio but no reduction");
                val = false;
            }
            // Table 2 lists unit codes that are not in the unit list. An empty or missing table
            // leaves val true.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                val = false;
            }
            return val;
        }
    }
}
