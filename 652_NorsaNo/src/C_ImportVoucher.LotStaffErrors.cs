/*
 * Excel import checks return a DataSet of error tables, one table per kind of problem. Each
 * ShowError_ method walks that set and shows every non-empty table through ShowError. Captions are
 * Vietnamese when StartupBase.M_LAN is "V" and English otherwise, and a method returns false once
 * any table has been shown. ShowError_IN04, ShowError_IN10 and ShowError_IN08 identify a table by
 * its first column's name, so table order does not matter to them. The other methods identify
 * tables by position, and ShowError_IN06 also checks the first column name. ShowError_IN11 can end
 * in a confirmation dialog and a stored-procedure save that decides its result.
 */
#region Using

using System;
using System.Data;
using JalroTra;
using System.Data.OleDb;
using System.Data.SqlClient;


using SmLibs;

#endregion

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Returns true only when no table both has rows and has a recognised first-column name. A
        /// non-empty table whose first column matches no case is skipped with no message and leaves
        /// the result unchanged. All matching tables are shown one after another before the method
        /// returns.
        /// </summary>
        static bool ShowError_IN04(DataSet ds) {
            bool e = true;
            foreach (DataTable dt in ds.Tables)
            {
                // An empty table means that check found nothing, so it is skipped before
                // Columns[0] is read.
                if (dt.Rows.Count==0)
                {
                    continue;
                }

                // The first column's name tells which check produced the table. Example: a table
                // starting with "ma_kho_not" lists warehouse codes missing from the warehouse
                // catalogue or not belonging to the unit.
                switch (dt.Columns[0].ColumnName)
                {
                    // The header spec is a semicolon list of column:H=caption pairs. Here lan
                    // holds how many sheet lines repeat one year, warehouse, item and unit
                    // combination.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(dt, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                        // A shown table marks the import as failed, but the loop goes on so the
                        // user sees every list in one pass.
                        e = false;
                        break;
                    // Years in the sheet that differ from the year the books were opened.
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(dt, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        e = false;
                        break;
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(dt, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        e = false;
                        break;
                    // Warehouses that track stock by project are reported as an error in this
                    // balance import.
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError(dt, "ma_kho_vv:H=Site code", "List of sites detailed by project");
                        e = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(dt, "ma_vt:H=Item code", "List of items is not in the list of items");
                        e = false;
                        break;
                    // Items caught by the NTXT (first in, first out) check.
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(dt, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        e = false;
                        break;
                    // The case is keyed on dvt_hai, but ma_vt is shown first so each rejected unit
                    // appears beside its item.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        e = false;
                        break;
                }
            }
            return e;
        }

        /// <summary>
        /// Same name-based dispatch as ShowError_IN04, for lot-tracked balances. The duplicate key
        /// also includes lot_nbr, and two extra cases report unknown lot numbers and items not
        /// managed by lot. A non-empty table with any other first column is ignored.
        /// </summary>
        static bool ShowError_IN10(DataSet ds)
        {
            bool e = true;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                {
                    continue;
                }

                switch (dt.Columns[0].ColumnName)
                {
                    // The duplicate key is year, warehouse, item, unit and lot, with lan as the
                    // repeat count.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt;lot_nbr:H=Số lô;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(dt, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM;lot_nbr:H=Lot number;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                        e = false;
                        break;
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(dt, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        e = false;
                        break;
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(dt, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        e = false;
                        break;
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError(dt, "ma_kho_vv:H=Site code", "List of sites detailed by project");
                        e = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(dt, "ma_vt:H=Item code", "List of items is not in the list of items or");
                        e = false;
                        break;
                    // Lot numbers from the sheet that are not in the lot catalogue.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "lot_nbr:H=Số lô", "Danh sách mã lô không có trong danh mục lô");
                        else
                            ShowError(dt, "lot_nbr:H=Lot number", "List of lots is not in the list of lots");
                        e = false;
                        break;
                    // Item and lot pairs where the item is not managed by lot, so the lot number
                    // cannot be taken in.
                    case "ma_vt_not_tonlot":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt_not_tonlot:H=Mã vật tư;lot_nbr:H=Số lô", "Danh sách mã vật tư không quản lý theo lô");
                        else
                            ShowError(dt, "ma_vt_not_tonlot:H=Item code;lot_nbr:H=Lot number", "The list of supplies codes is not managed in batches");
                        e = false;
                        break;
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(dt, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        e = false;
                        break;
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of UOM is not valid");
                        e = false;
                        break;
                }
            }
            return e;
        }

        /// <summary>
        /// Checks tables by fixed position 0 to 7. Each test on ds.Tables.Count lets a shorter
        /// DataSet through, so a missing table counts as no errors. Tables 0 to 6 only report
        /// problems; table 7 is a confirmation step whose outcome decides the final result, as
        /// traced below.
        /// </summary>
        static bool ShowError_IN11(DataSet ds)
        {
            bool e = true;
            // Table 0 holds lot and item pairs that repeat within the sheet, with lan as the
            // repeat count.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if(StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_lot:H=Mã lô;ma_vt:H=Mã vật tư;lan:H=Số dòng bị trùng", "Những mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_lot:H=Lot code;ma_vt:H=Item code;lan:H=Number of duplicate lines", "The duplicate code from Excel data");
                e = false;
            }                

            // Table 1 holds items that either do not exist or are not managed by lot; one list
            // covers both cases.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không tồn tại trong danh mục vật tư hoặc không quản lý theo lô");
                else
                    ShowError(ds.Tables[1], "ma_vt:H=Item code", "The list of supplies codes does not exist in the inventory list or is not managed in batches");
                e = false;
            }
                

            // Table 2 holds lots whose name field was left empty.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_lot_nottl:H=Mã lô;ten_lot:H=Tên lô", "Danh sách lô có trường tên bị bỏ trống");
                else
                    ShowError(ds.Tables[2], "ma_lot_nottl:H=Lot code;ten_lot:H=Lot name", "The lot list has an empty name field");
                e = false;
            }
                

            // Tables 3, 4 and 5 hold group codes rejected for lot group 1, 2 and 3. The three
            // blocks differ only in index, column name and caption.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "nh_lot_not1:H=Nhóm lô 1", "Danh sách mã nhóm lô không thuộc nhóm 1 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[3], "nh_lot_not1:H=Lot group 1", "Lot group code list does not belong to group 1 of the Lot group list");
                e = false;
            }
                

            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "nh_lot_not2:H=Nhóm lô 2", "Danh sách mã nhóm lô không thuộc nhóm 2 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[4], "nh_lot_not2:H=Lot group 2", "Lot group code list does not belong to group 2 of the Lot group list");
                e = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nh_lot_not3:H=Nhóm lô 3", "Danh sách mã nhóm lô không thuộc nhóm 3 của danh mục nhóm lô");
                else
                    ShowError(ds.Tables[5], "nh_lot_not3:H=Lot group 3", "Lot group code list does not belong to group 3 of the Lot group list");
                e = false;
            }

            // Table 6 holds unit codes missing from the unit catalogue.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[6], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                e = false;
            }
                        
            // Table 7 lists imported rows already present in the lot catalogue. It is shown in
            // frmShow rather than ShowError because the user must choose whether to continue.
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                string columns = "", title = "";
                if (StartupBase.M_LAN.Equals("V"))
                {
                    // This spec goes to frmShow and has a different form from the ShowError
                    // strings, with extra fields after some column names. How it is read is up to
                    // frmShow.
                    columns = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ma_lot:H=Mã lô;ten_lot:H=Tên lô";
                    title = "Danh sách nhập đã có trong danh mục lô";
                }
                else
                {
                    columns = "stt:45:h=No.:N;ma_vt:100:h=Item code;ma_lot:H=Lot code;ten_lot:H=Lot name";
                    title = "The import list is already in the inventory list";
                }
                // The waiting window is taken off top-most so the modal list is not covered by it.
                // It is not set back in this method.
                StartUp.waiting.Topmost = false;
                frmShow frm = new frmShow(ds.Tables[7], title, columns);                
                // ShowDialog blocks until the user closes the list; isContinute is read afterwards
                // to learn the choice.
                frm.ShowDialog();
                // Declining makes the method return false even when tables 0 to 6 were all empty.
                if (frm.isContinute)
                {
                    // Errors from the earlier tables win. Example: table 2 has a lot with an empty
                    // name and table 7 has rows; both lists are shown, the user picks continue,
                    // and the method returns false without running the procedure.
                    if (e == false) return false;
                    else 
                    {
                        // A separate connection is opened only for the save and closed right after
                        // ExecuteNonQuery.
                        SqlConnection con = new SqlConnection(GetConnectionString(500000));
                        con.Open();
                        // The save is procedure number 2 in the norsanolot group, with user id,
                        // chep_de and the current unit code as parameters.
                        SqlCommand cmd = new SqlCommand()
                        {
                            CommandText = "EXEC [norsanolot];2 @user_id, @chep_de, @ma_dvcs",
                            Connection = con,
                            CommandTimeout = 600000
                        };
                        // A null user id or ChepDe is sent as DBNull.Value, because AddWithValue
                        // given a plain null leaves the parameter with no value and the command
                        // fails.
                        cmd.Parameters.AddWithValue("@user_id", (object)StartUp._User_id ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@chep_de", (object)ChepDe ?? DBNull.Value);
                        // The current unit code is trimmed so padding in the stored value does not
                        // reach the procedure.
                        cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                        cmd.ExecuteNonQuery();
                        con.Close();
                        // A completed save turns the result to true, even though table 7 reported
                        // rows already in the catalogue.
                        e = true;
                    }
                }                        
                else e = false;                
            }
            // When table 7 is missing or empty, no dialog appears and nothing is saved here; the
            // result reflects only tables 0 to 6.
            return e;
        }

        /// <summary>
        /// Name-based dispatch like ShowError_IN04, for balances that can carry a project code.
        /// Instead of ma_kho_vv, it reports unknown project codes and warehouses whose project
        /// tracking disagrees with the presence of a project code. Non-empty tables with other
        /// first columns are ignored.
        /// </summary>
        static bool ShowError_IN08(DataSet ds)
        {
            bool e = true;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                {
                    continue;
                }

                switch (dt.Columns[0].ColumnName)
                {
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt;lan:H=Số dòng bị trùng", "Những số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(dt, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM;lan:H=Number of duplicate lines", "The duplicate balance from Excel data");
                        e = false;
                        break;
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(dt, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        e = false;
                        break;
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(dt, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code", "List of code repositories is not in the list of repositories");
                        e = false;
                        break;
                    // Project codes from the sheet that are not in the project catalogue.
                    case "ma_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                        else
                            ShowError(dt, "ma_vv:H=Project code", "List of project code is not in the list of project");
                        e = false;
                        break;
                    // ma_kho_th1 and ma_kho_th2 are the two directions of one mismatch. th1 lists
                    // rows with a project code at a warehouse that does not track by project. th2
                    // lists rows with no project code at a warehouse that does.
                    case "ma_kho_th1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_th1:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho không theo dõi tồn theo dự án nhưng có mã dự án");
                        else
                            ShowError(dt, "ma_kho_th1:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites is not detailed by project but having project code");
                        e = false;
                        break;
                    case "ma_kho_th2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_kho_th2:H=Mã kho;ma_vt:H=Mã vật tư;ma_vv:H=Mã dự án", "Danh sách mã kho theo dõi tồn theo dự án nhưng không có mã dự án");
                        else
                            ShowError(dt, "ma_kho_th2:H=Site code;ma_vt:H=Item code;ma_vv:H=Project code", "List of sites detailed by project but have not project code");
                        e = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(dt, "ma_vt:H=Item code", "List of items is not in the list of items");
                        e = false;
                        break;
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt_ntxt:H=Mã vật tư", "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(dt, "ma_vt_ntxt:H=Item code", "List of supplies and the code first in first out");
                        e = false;
                        break;
                    // Same check as in the other balance imports; only the English caption
                    // differs.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(dt, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt", "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(dt, "ma_vt:H=Item code;dvt_hai:H=UOM", "List of items have UOM is not valid");
                        e = false;
                        break;
                }
            }
            return e;
        }

        /// <summary>
        /// Positional checks on tables 0 to 6 for opening account balances by project. Every block
        /// runs, so all failing lists are shown before false is returned, and a shorter DataSet
        /// passes for the tables it lacks.
        /// </summary>
        static bool ShowError_IN05(DataSet ds)
        {
            bool e = true;
            // Table 0 holds lines sharing year, unit, account, offset account and project, with
            // lan as the repeat count.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "nam:H=Năm;ma_dvcs:H=Mã ĐVCS;tk:H=Tài khoản;tk_du:H=Tài khoản đối ứng;ma_vv:H=Mã dự án;lan:H=Số dòng bị trùng", "Những số liệu trùng nhau trong file Excel");
                else
                    ShowError(ds.Tables[0], "nam:H=Year;ma_dvcs:H=Unit code;tk:H=Account;tk_du:H=Ref Account;ma_vv:H=Project code;lan:H=Number of duplicate lines", "The duplicate data in Excel file");
                e = false;
            }

            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vv:H=Mã dự án", "Những mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[1], "ma_vv:H=Project code", "The project code is not in the list of projects");
                e = false;
            }

            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                e = false;
            }

            // Table 3 holds accounts not in the set of accounts that track cumulative project
            // figures.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk:H=Tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản theo dõi số lũy kế của dự án");
                else
                    ShowError(ds.Tables[3], "tk:H=Account", "List of no account in the chart of accounts to track cumulative number of projects");
                e = false;
            }

            // Table 4 holds years earlier than the year the books were opened.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Năm", "Danh sách năm nhỏ hơn năm mở sổ");
                else
                    ShowError(ds.Tables[4], "nam_ngay_ky1:H=Year", "List of open windows in smaller");
                e = false;
            }

            // Table 5 takes its header spec from C_GetDataExcel.StrBrowse, a static field in
            // another class. Its columns follow whatever that field holds at call time, not a list
            // fixed here.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Số liệu lũy kế nợ hoặc có không phù hợp với tài khoản");
                else
                    ShowError(ds.Tables[5], C_GetDataExcel.StrBrowse, "Data accumulated debt or inconsistent with the account");
                e = false;
            }

            // Table 6 holds offset accounts missing from the chart of accounts.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "tk_du:H=Tài khoản đối ứng", "Danh sách tài khoản đối ứng không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[6], "tk_du:H=Ref Account", "List of no ref account in the chart of accounts");
                e = false;
            }

            return e;
        }

        /// <summary>
        /// Beyond position, each table after the first must start with the expected column name to
        /// be reported. A table at the right index with another first column is ignored. The marker
        /// column can differ from what is shown: table 2 is recognised by "kho0" yet displays
        /// ma_kho.
        /// </summary>
        static bool ShowError_IN06(DataSet ds)
        {
            bool e = true;
            // Table 0 has no name check; any rows there are voucher dates that are empty or not
            // earlier than the opening period.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ngay_ct:H=Ngày c.từ", "Ngày c.từ trong file excel phải nhỏ hơn kỳ mở sổ và không được bỏ trống");
                else
                    ShowError(ds.Tables[0], "ngay_ct:H=Voucher date", "On evidence from the excel file must be smaller than the window opening and not be empty");
                e = false;
            }

            // Table 1 holds lines repeating date, warehouse, item and voucher number, with lan as
            // the repeat count.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Columns[0].ColumnName == "trung")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ngay_ct:H=Ngày c.từ;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;so_ct:H= Số c.từ;lan:H=Số dòng bị trùng", "Số liệu trùng trong file Excel");
                else
                    ShowError(ds.Tables[1], "ngay_ct:H=Voucher date;ma_kho:H=Site code;ma_vt:H=Item code;so_ct:H=Voucher no.;lan:H=Number of duplicate lines", "Duplicate data in Excel file");
                e = false;
            }

            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && ds.Tables[2].Columns[0].ColumnName == "kho0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_kho:H=Mã kho", "Danh sách mã kho không có trong danh mục kho hoặc không thuộc đơn vị cơ sở hiện thời");
                else
                    ShowError(ds.Tables[2], "ma_kho:H=Site code", "List of code repositories is not in the list of repositories or non-current base unit");
                e = false;
            }

            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0 && ds.Tables[3].Columns[0].ColumnName == "vt0")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_vt:H=Mã vật tư", "Danh sách mã vật tư không có trong danh mục vật tư");
                else
                    ShowError(ds.Tables[3], "ma_vt:H=Item code", "List of supplies code is not in the list of materials");
                e = false;
            }

            // Table 4's marker is ma_vt itself; it lists items that are not first in, first out.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0 && ds.Tables[4].Columns[0].ColumnName == "ma_vt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "ma_vt:H=Mã vật tư", "Danh sách mã vật không phải vật tư NTXT");
                else
                    ShowError(ds.Tables[4], "ma_vt:H=Item code", "Code list is not material objects first in first out");
                e = false;
            }

            // Table 5 holds currency codes missing from the currency catalogue.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0 && ds.Tables[5].Columns[0].ColumnName == "ma_nt")
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "ma_nt:H=Mã ngoại tệ", "Danh sách mã ngoại tệ không có trong danh mục ngoại tệ");
                else
                    ShowError(ds.Tables[5], "ma_nt:H=Foreign currency code", "Currency code list is not in the list of foreign currencies");
                e = false;
            }

            return e;
        }

        /// <summary>
        /// ShowTrung receives the whole DataSet and two column specs, and its result replaces the
        /// initial true. This method then reads tables 2 to 8 by position, and each of them can
        /// only turn the result false, never back to true.
        /// </summary>
        static bool ShowError_TN01(DataSet ds)
        {
            bool e = true;
            if (StartupBase.M_LAN.Equals("V"))
                e = ShowTrung(ds, "ma_ns:H=Mã nhân viên", "ma_ns_imex:H=Mã nhân viên;ma_ns_long:H=Mã nhân viên lồng");
                    else
                e = ShowTrung(ds, "ma_ns:H=Staff ID", "ma_ns_imex:H=Staff ID;ma_ns_long:H=Nested Staff ID");

            // Table 2 holds department codes missing from the department catalogue.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_bpns:H=Mã bộ phận", "Những mã bộ phận không có trong danh mục bộ phận");
                else
                    ShowError(ds.Tables[2], "ma_bpns:H=Department ID", "The department code is not in the parts list");
                e = false;
            }

            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                e = false;
            }

            // Tables 4 to 8 each hold rows whose flag field (resident, personal income tax,
            // settlement authority, contract over three months, status) has a value the check
            // rejected.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "dt_cu_tru:H=Đối tượng cư trú", "Đối tượng cư trú không hợp lệ");
                else
                    ShowError(ds.Tables[4], "dt_cu_tru:H=Resident", "Resident is not valid");
                e = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "thue_ck:H=Tính thuế TNCN", "Tính thuế TNCN không hợp lệ");
                else
                    ShowError(ds.Tables[5], "thue_ck:H=Taxable personal income", "Personal income tax is invalid");
                e = false;
            }

            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "uq_qt_ck:H=Ủy quyền quyết toán", "Ủy quyền quyết toán không hợp lệ");
                else
                    ShowError(ds.Tables[6], "uq_qt_ck:H=Authorizing settlement", "Authorizing settlement invalid");
                e = false;
            }

            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "hdld3thang:H = Ký hdld hơn 3 tháng", "Ký hợp đồng lao động hơn 3 tháng không hợp lệ");
                else
                    ShowError(ds.Tables[7], "hdld3thang:H = Signing the contract to more than 3 months", "Signed labor contract is not valid for more than 3 months");
                e = false;
            }

            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "status:H=Trạng thái", "Trạng thái không hợp lệ");
                else
                    ShowError(ds.Tables[8], "status:H=Status", "Invalid status");
                e = false;
            }
            

            return e;
        }

        /// <summary>
        /// Positional checks for staff deduction data: unknown staff IDs, deduction codes and unit
        /// codes in tables 0 to 2. Each block runs independently, and a shorter DataSet passes for
        /// the tables it lacks.
        /// </summary>
        static bool ShowError_TN02(DataSet ds)
        {
            bool e = true;

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_ns:H=Mã nhân viên", "Những mã nhân viên không có trong danh mục nhân viên");
                else
                    ShowError(ds.Tables[0], "ma_ns:H=Staff ID", "The code does not have staff in the staff list");
                e = false;
            }

            // Table 1 holds deduction codes missing from the deduction catalogue.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_gt:H=Mã giảm trừ", "Những mã giảm trừ không có trong danh mục giảm trừ");
                else
                    ShowError(ds.Tables[1], "ma_gt:H=Deduction code", "The losers in the portfolio but no reduction");
                e = false;
            }

            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[2], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                e = false;
            }

            return e;
        }
    }
}
