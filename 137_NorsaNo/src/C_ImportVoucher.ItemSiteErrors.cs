/*
 * Validates the result sets that the import checks return for the item, site, salesperson, item
 * group and opening-balance imports, and turns each non-empty result set into an error list for
 * the user. Each ShowError_* method receives one DataSet whose tables stand for separate checks.
 * It shows every non-empty table through ShowError with a column header spec and a message chosen
 * by StartupBase.M_LAN, and returns false once any list has been shown. The IN01, IN02, AR07 and
 * IN03 methods find a check by its table position, while IN04 and IN10 find it by the name of the
 * table's first column. IN02, AR07 and IN03 also require DmIsOverWrite to pass, and IN01 can run
 * the numbered posting procedure itself when ChepDe is not "0" and the user chooses to continue.
 */
#region NameSpace

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Documents.Excel;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using DataRow = System.Data.DataRow;
using DataTable = System.Data.DataTable;
using DataSet = System.Data.DataSet;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace NorsaNo
{
    internal partial class C_ImportVoucher
    {
        #region C_IN01 - Hàm check lỗi the C_IN01 function

        /// <summary>
        /// Checks the item import result: tables 0 to 27 of ds are read by position, and each index
        /// stands for one check. No table stops the scan, so every failing list is shown in one
        /// pass, and result only records whether any was. Table 27 is handled last because it can
        /// execute SQL, and only when nothing earlier failed.
        /// </summary>
        private static bool ShowError_IN01(DataSet ds)
        {
            // Starts true and turns false as soon as any table is shown; the table 27 branch can
            // also make it false when the user declines to continue.
            bool result = true;
            // The Tables.Count guard lets a shorter DataSet through: a missing table counts the
            // same as an empty one. For example, a DataSet of 3 tables runs checks 0 to 2 and
            // skips 3 to 27 without error.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // The comparison is ordinal and case-sensitive, so only "V" picks the Vietnamese
                // header and message; any other value, including "v", falls to English.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_vt:H=Mã vật tư", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_vt:H=Item code", "The duplicate code from Excel data");
                result = false;
            }
            // Table 1 pairs an imported item code (ma_vt_imex) with the code nested in it
            // (ma_vt_long), so both columns are shown side by side.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_vt_imex:H=Mã vật tư;ma_vt_long:H=Mã vật tư lồng",
                        "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_vt_imex:H=Item code;ma_vt_long:H=Nested item code", "Nested code");
                result = false;
            }
            // Tables 2 to 10 each hold one item account column that failed the account check,
            // together with the account name; only the account column and the messages differ
            // between them.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk_vt:H=Tài khoản vật tư;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_vt:H=Item account e;ten_tk2:H=Account name",
                        "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk_gv:H=Tài khoản giá vốn;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[3], "tk_gv:H=COGS account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "tk_dt:H=Tài khoản doanh thu;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[4], "tk_dt:H=Revenue account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "tk_tl:H=Tài khoản trả lại;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[5], "tk_tl:H=Sales return account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "tk_spdd:H=Tài khoản spdd;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[6], "tk_spdd:H=WIP product account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "tk_nvl:H=Tài khoản NVL;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[7], "tk_nvl:H=Material account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "tk_ck:H=Tài khoản chiết khấu;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[8], "tk_ck:H=Discount account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "tk_km:H=Tài khoản khuyến mại;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[9], "tk_km:H=Promotion account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "tk_dtnb:H=Tài khoản doanh thu nội bộ;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[10], "tk_dtnb:H=Internal revenue account;ten_tk2:H=Account name",
                        "List of no account in the accounts list");
                result = false;
            }
            // Table 11 means different things depending on the M_2DVT_CK option, so the option has
            // to be read here to choose the matching header and message.
            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                // The option value is converted to text and trimmed before comparing, so " 1 "
                // also counts as "1"; with "1" the table lists rows whose second unit equals the
                // first, and with anything else it lists empty unit cells.
                if (StartupBase.SysObj.GetOption("M_2DVT_CK").ToString().Trim() == "1")
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "dvt:H=Đơn vị tính;dvt_hai:H=Đơn vị tính 2",
                            "Danh sách đơn vị tính 2 trùng với đơn vị tính 1");
                    else
                        ShowError(ds.Tables[11], "dvt:H=UOM;dvt_hai:H=UOM 2",
                            "List of units of 2 that match the units of 1");
                }
                else
                {
                    // Here only the dvt column is shown, since with the option off the table is
                    // read as a list of rows that left the unit blank.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[11], "dvt:H=Đơn vị tính", "Danh sách cột đvt bị bỏ trống");
                    else
                        ShowError(ds.Tables[11], "dvt:H=UOM", "Empty field list");
                }
                result = false;
            }
            // Tables 12, 13 and 14 check item groups 1, 2 and 3 in that order against their own
            // group lists, each showing a single group column.
            if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "nh_vt1:H=Nhóm vật tư 1",
                        "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 1");
                else
                    ShowError(ds.Tables[12], "nh_vt1:H=Item group 1",
                        "The group supplies not included in the list of material groups 1");
                result = false;
            }
            if (ds.Tables.Count > 13 && ds.Tables[13].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[13], "nh_vt2:H=Nhóm vật tư 2",
                        "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 2");
                else
                    ShowError(ds.Tables[13], "nh_vt2:H=Item group 2",
                        "The group supplies not included in the list of material groups 2");
                result = false;
            }
            if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[14], "nh_vt3:H=Nhóm vật tư 3",
                        "Danh sách nhóm vật tư không có trong danh mục nhóm vật tư 3");
                else
                    ShowError(ds.Tables[14], "nh_vt3:H=Item group 3",
                        "The group supplies not included in the list of material groups 3");
                result = false;
            }
            // Unlike tables 2 to 10, the English header of tables 15 and 16 reads ten_tk for the
            // account name.
            if (ds.Tables.Count > 15 && ds.Tables[15].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[15], "tk_cl_vt:H=Tài khoản chênh lệch giá vật tư;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[15], "tk_cl_vt:H=Difference cost account;ten_tk:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }
            if (ds.Tables.Count > 16 && ds.Tables[16].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[16], "tk_gg:H=Tài khoản giảm giá;ten_tk:H=Tên tài khoản",
                        "Danh sách tài khoản không có trong danh mục tài khoản");
                else
                    ShowError(ds.Tables[16], "tk_gg:H=Devaluation account;ten_tk:H=Account name",
                        "List of no account in the chart of accounts");
                result = false;
            }
            // Table 17 lists unit codes that are not in the unit list.
            if (ds.Tables.Count > 17 && ds.Tables[17].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[17], "ma_dvcs:H=Mã ĐVCS",
                        "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[17], "ma_dvcs:H=Unit code",
                        "Unit code list is not in the list of unit code");
                result = false;
            }
            // Table 18 shows the item code with its coefficient; the message describes it as
            // having more than 6 integer digits.
            if (ds.Tables.Count > 18 && ds.Tables[18].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[18], "ma_vt_he_so:H=Mã vật tư;hs_dvt_hai:H=Hệ số",
                        "Danh sách mã vật tư có hệ số lớn hơn 6 số nguyên");
                else
                    ShowError(ds.Tables[18], "ma_vt_he_so:H=Item code;hs_dvt_hai:H=Coefficient",
                        "List of supplies codes with a coefficient greater than 6 integers");
                result = false;
            }
            // Tables 19 to 21 concern item type and the stock-tracking flag; table 21 pairs the
            // flag with the costing method column to list stock items that have no costing method.
            if (ds.Tables.Count > 19 && ds.Tables[19].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[19], "loai_vt:H=Loại vật tư",
                        "Danh sách loại vật tư không có trong danh mục loại vật tư");
                else
                    ShowError(ds.Tables[19], "loai_vt:H=Item type",
                        "List of item type is not in the item type");
                result = false;
            }
            if (ds.Tables.Count > 20 && ds.Tables[20].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[20], "vt_ton_kho:H=Theo dõi tồn kho",
                        "Danh sách vật tư theo dõi tồn kho không hợp lệ");
                else
                    ShowError(ds.Tables[20], "vt_ton_kho:H=Stock item",
                        "List Stock item is invalid");
                result = false;
            }
            if (ds.Tables.Count > 21 && ds.Tables[21].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[21], "ma_vt:H=Mã vật tư;vt_ton_kho:H=Theo dõi tồn kho;ton_kho_notgiaton:H=Cách tính giá tồn kho",
                        "Danh sách vật tư theo dõi tồn kho nhưng không có phương pháp tính giá tồn kho");
                else
                    ShowError(ds.Tables[21], "ma_vt:H=Item code;vt_ton_kho:H=Stock item;ton_kho_notgiaton:H=Valuation method",
                        "List Stock item have not selected inventory costing method yet!");
                result = false;
            }
            // Table 22 shows the item code, name and inventory account of rows whose required
            // cells were left blank; as for the accounts, the English branch uses ten_vt2 for the
            // name.
            if (ds.Tables.Count > 22 && ds.Tables[22].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[22], "ma_vt_not_tk:H=Mã vật tư;ten_vt:H=Tên vật tư;tk_vt:H=Tk kho",
                        "Danh sách cột bị bỏ trống");
                else
                    ShowError(ds.Tables[22], "ma_vt_not_tk:H=Item code;ten_vt2:H=Item name;tk_vt:H=Inventory account",
                        "Empty field list");
                result = false;
            }
            // Tables 23 to 26 each check one yes/no style column of the import: lot management,
            // name editing, posting to the stock card and the NQ101 tax reduction.
            if (ds.Tables.Count > 23 && ds.Tables[23].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[23], "vt_ton_lot:H=Quản lý theo lô",
                        "Danh sách vật tư quản lý theo lô không hợp lệ");
                else
                    ShowError(ds.Tables[23], "vt_ton_lot:H=Lot manager",
                        "List lot manager is invalid");
                result = false;
            }
            if (ds.Tables.Count > 24 && ds.Tables[24].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[24], "sua_ten_vt:H=Cho phép sửa tên v.tư",
                        "Danh sách Cho phép sửa tên v.tư không hợp lệ");
                else
                    ShowError(ds.Tables[24], "sua_ten_vt:H=Allow edit item name",
                        "List allow edit item name is invalid");
                result = false;
            }
            if (ds.Tables.Count > 25 && ds.Tables[25].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[25], "luu_ps_ct70:H=Lưu ps vào sổ kho",
                        "Danh sách lưu ps vào sổ kho không hợp lệ");
                else
                    ShowError(ds.Tables[25], "luu_ps_ct70:H=Post to stock card",
                        "List post to stock card is invalid");
                result = false;
            }
            if (ds.Tables.Count > 26 && ds.Tables[26].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[26], "giam_thue:H=Giảm thuế theo NQ101",
                        "Danh sách vật tư giảm thuế theo NQ101 không hợp lệ");
                else
                    ShowError(ds.Tables[26], "giam_thue:H=Tax reduction",
                        "List of invalid Tax reduction");
                result = false;
            }
            // Table 27 lists imported items whose codes already exist in the item list; whether
            // that is an error or a choice for the user depends on ChepDe.
            if (ds.Tables.Count > 27 && ds.Tables[27].Rows.Count > 0)
            {
                // These headers use a different form from the lists above, with an extra number
                // between column and caption; the same strings go either to ShowError or to
                // frmShow.
                var strHeader = "";
                var strMessage = "";
                // ChepDe is converted to text and trimmed, so a null ChepDe becomes an empty
                // string and takes the else branch, not this one.
                if (Convert.ToString(ChepDe).Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 27 && ds.Tables[27].Rows.Count > 0)
                    {
                        // With ChepDe equal to "0" the existing codes are shown as a plain error
                        // list and the import fails like any other check.
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strHeader = "ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư";
                            strMessage = "Danh sách vật tư đã có trong danh mục vật tư";
                        }
                        else
                        {
                            strHeader = "ma_vt:100:h=Item code;ten_vt2:250:h=Item name";
                            strMessage = "List the item code exists in the list of items";
                        }

                        ShowError(ds.Tables[27], strHeader, strMessage);
                        result = false;
                    }
                }
                else
                {
                    // With any other ChepDe the list gets an extra stt column and goes to frmShow,
                    // where the user can choose to go on despite the existing codes.
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        strHeader = "stt:45:h=Stt:N;ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư";
                        strMessage = "Danh sách vật tư đã có trong danh mục vật tư";
                    }
                    else
                    {
                        strHeader = "stt:45:h=No.:N;ma_vt:100:h=Item code;ten_vt2:250:h=Item name";
                        strMessage = "List the item code exists in the list of items";
                    }
                    // The waiting window loses Topmost first, so it does not stay in front of the
                    // modal dialog opened next.
                    StartUp.waiting.Topmost = false;
                    var dfrm = new frmShow(ds.Tables[27], strMessage, strHeader);
                    // When isShowAllErr is set the dialog is not opened, and the decision below
                    // rests on whatever isContinute already holds without user input.
                    if (!isShowAllErr) dfrm.ShowDialog();
                    // Only a continue choice can lead to the posting call; declining sets result
                    // to false.
                    if (dfrm.isContinute)
                    {
                        // Errors from the earlier tables still win: if any list above was shown,
                        // the method returns false here and the procedure is not run, even though
                        // the user chose to continue.
                        if (!result)
                            return false;
                        // The connection string comes from GetConnectionString with 500000 passed
                        // in; the connection is opened here and closed only after the command
                        // finishes.
                        var cnn = new SqlConnection(GetConnectionString(500000));
                        cnn.Open();
                        var cmm = new SqlCommand();
                        // The procedure name comes from Info.PostProc, trimmed and wrapped in
                        // brackets, and ";2" calls number 2 of that SQL Server numbered procedure
                        // group.
                        cmm.CommandText = "EXEC [" + Info.PostProc.Trim() + "];2 @user_id, @chep_de, @ma_dvcs";
                        // AddWithValue with a null value leaves the parameter unsent, so a null
                        // user id or ChepDe is passed as DBNull.Value instead.
                        cmm.Parameters.AddWithValue("@user_id", (object)StartUp._User_id ?? DBNull.Value);
                        cmm.Parameters.AddWithValue("@chep_de", (object)ChepDe ?? DBNull.Value);
                        // The current unit code is trimmed before it is passed, so trailing spaces
                        // from the system object do not reach the procedure.
                        cmm.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                        cmm.Connection = cnn;
                        // SqlCommand.CommandTimeout is in seconds, so this allows the procedure a
                        // very long run before ADO.NET gives up.
                        cmm.CommandTimeout = 600000;
                        // The procedure runs in this call, before any value is returned; if it
                        // throws, the exception leaves the method and the Close call below is not
                        // reached.
                        cmm.ExecuteNonQuery();
                        cnn.Close();
                        // result can only be true at this point, because a false result already
                        // returned above; the assignment states that the posting succeeded.
                        result = true;
                    }
                    else
                        result = false;
                }
            }
            // Returns false if any list was shown or the user declined at table 27, and true
            // otherwise, including when ds has no tables at all.
            return result;
        }

        #endregion

        #region C_IN02 - Hàm check lỗi the C_IN02 function

        /// <summary>
        /// Checks the site import for codes repeated in the spreadsheet, nested codes, agent
        /// accounts and units. It then passes the whole set to DmIsOverWrite, and the method
        /// returns true only when no list was shown and that call passes.
        /// </summary>
        private static bool ShowError_IN02(DataSet ds)
        {
            // Starts true, and each non-empty table among the first four turns it false.
            bool result = true;
            // check trung ma kho
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Table 0 holds site codes repeated within the spreadsheet rows.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_kho:H=Mã kho", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_kho:H=Site code", "The duplicate code from Excel data");
                result = false;
            }
            // check kho long kho
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // Table 1 pairs an imported site code with the site code nested in it.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_kho_imex:H=Mã kho;ma_kho_long:H=Mã kho lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_kho_imex:H=Site code;ma_kho_long:H=Nested site code", "Nested code");
                result = false;
            }
            // check loi tk dai ly
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Table 2 lists consignment (agent) accounts that are missing from the chart of
                // accounts or are summary accounts.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk_dl:H=Tài khoản đại lý", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_dl:H=Consignment acct.", "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }
            // danh muc dvcs
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "ma_dvcs:H=Mã ĐVCS", "Danh sách mã ĐVCS không có trong danh mục ĐVCS");
                else
                    ShowError(ds.Tables[3], "ma_dvcs:H=Unit code", "Unit code list is not in the list of unit code");
                result = false;
            }

            // DmIsOverWrite is written first so that it always runs, even when result is already
            // false; with result first, && would short-circuit and skip it.
            result = DmIsOverWrite(ds) && result;
            return result;
        }

        #endregion

        #region C_AR07 - Hàm check lỗi the AR07 function

        /// <summary>
        /// Checks the salesperson import for codes repeated in the spreadsheet and for nested
        /// codes. As in ShowError_IN02, DmIsOverWrite must pass as well.
        /// </summary>
        private static bool ShowError_AR07(DataSet ds)
        {
            // Starts true and turns false if either of the two tables has rows.
            bool result = true;
            // check trung ma nvbh
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Table 0 lists salesperson codes (ma_bp) that appear more than once in the
                // spreadsheet.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "ma_bp:H=Mã NVBH", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "ma_bp:H=Salesman code", "The duplicate code from Excel data");
                result = false;
            }
            // check nvbh long nvbh
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // Table 1 pairs an imported salesperson code with the code nested in it.
                if (StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "ma_bp_imex:H=Mã NVBH;ma_bp_long:H=Mã NVBH lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "ma_bp_imex:H=Salesman code;ma_bp_long:H=Nested Salesman code", "Nested code");
                result = false;
            }

            // As in ShowError_IN02, DmIsOverWrite is evaluated before result so that it runs even
            // after an earlier failure.
            result = DmIsOverWrite(ds) && result;
            return result;
        }

        #endregion

        #region C_IN03 - Hàm check lỗi nhóm vật tư hàng hóa

        /// <summary>
        /// Checks the item group import: tables 0 to 2 are found by position, and each one must
        /// also carry a marker before it counts as an error.
        /// </summary>
        private static bool ShowError_IN03(DataSet ds)
        {
            // Starts true, and turns false only for tables that pass both the row count and the
            // marker test.
            bool result = true;
            // check trung nhom vat tu
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Table 0 counts only when its first column is named loai_nh; a non-empty table
                // with any other first column is skipped without being shown and without making
                // the result false.
                if (ds.Tables[0].Columns[0].ColumnName == "loai_nh")
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[0], "loai_nh:H=Loại nhóm;ma_nh:H=Mã nhóm", "Danh sách nhóm vật tư trùng số liệu trong Excel");
                    else
                        ShowError(ds.Tables[0], "loai_nh:H=Group type;ma_nh:H=Group code", "The duplicate group of materials data in Excel");
                    result = false;
                }
            }

            // Check tuyet doi loai nhom 
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // Table 1 lists group types that are not valid; like table 0, it is taken into
                // account only when its first column is loai_nh.
                if (ds.Tables[1].Columns[0].ColumnName == "loai_nh")
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[1], "loai_nh:H=Loại nhóm", "Loại nhóm vật tư không hợp lệ");
                    else
                        ShowError(ds.Tables[1], "loai_nh:H=Group type", "Type materials group invalid");
                    result = false;
                }
            }

            // Check tuyen doi ma_nh_me
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Table 2 is identified by a value, not a column: the check_fname cell of its
                // first row must read ma_nh_me, compared after trimming and ignoring case. A table
                // without a check_fname column would throw here.
                if (ds.Tables[2].Rows[0]["check_fname"].ToString().Trim().Equals("ma_nh_me", StringComparison.OrdinalIgnoreCase))
                {
                    // These headers append a number after the parent code caption, a form not used
                    // for the other columns here.
                    if (StartupBase.M_LAN.Equals("V"))
                        ShowError(ds.Tables[2], "loai_nh:H=Loại nhóm;ma_nh_me:H=Mã nhóm mẹ:140", "Mã nhóm mẹ không hợp lệ");
                    else
                        ShowError(ds.Tables[2], "loai_nh:H=Group type;ma_nh_me:H=Parent code:140", "Parent code invalid");
                    result = false;
                }
            }

            // DmIsOverWrite runs last and always runs, whatever the three checks found, because it
            // is evaluated before result.
            result = DmIsOverWrite(ds) && result;
            return result;
        }

        #endregion

        #region C_IN04 - Hàm check lỗi the C_IN04 function

        /// <summary>
        /// Checks the item opening-balance import by scanning every table in ds and choosing the
        /// list from the name of its first column, so the order of the tables does not matter.
        /// </summary>
        private static bool ShowError_IN04(DataSet ds)
        {
            // Starts true and turns false for each recognised non-empty table.
            bool result = true;
            // Tables are shown in the order the DataSet holds them, and several tables can produce
            // several lists.
            foreach (DataTable tb in ds.Tables)
            {
                // Empty tables are skipped before their columns are read.
                if (tb.Rows.Count == 0) continue;
                // A table whose first column matches none of the cases below is ignored: it is not
                // shown and does not change result.
                switch (tb.Columns[0].ColumnName)
                {
                    // The trung column only marks the table; the shown columns are year, site,
                    // item and unit, which together identify a repeated balance row.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt",
                                "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(tb, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM",
                                "The duplicate balance from Excel data");
                        result = false;
                        break;
                    // nam_ngay_ky1 lists years that differ from the year the books were opened,
                    // and nam_ngay_ky2 below lists years later than that year.
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(tb, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        result = false;
                        break;
                    case "nam_ngay_ky2":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "nam_ngay_ky2:H=Năm", "Danh sách năm lớn hơn năm mở sổ");
                        else
                            ShowError(tb, "nam_ngay_ky2:H=Year", "List of open windows is bigger");
                        result = false;
                        break;
                    // Shows the site code together with the unit code, since a site can fail
                    // either by being missing from the site list or by not belonging to the unit.
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs",
                                "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(tb, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code",
                                "List of code repositories is not in the list of repositories");
                        result = false;
                        break;
                    // Lists sites whose stock is tracked by project.
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError(tb, "ma_kho_vv:H=Site code",
                                "List of sites detailed by project");
                        result = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư",
                                "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(tb, "ma_vt:H=Item code",
                                "List of items is not in the list of items");
                        result = false;
                        break;
                    // Lists items costed first in, first out (NTXT).
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt_ntxt:H=Mã vật tư",
                                "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(tb, "ma_vt_ntxt:H=Item code",
                                "List of supplies and the code first in first out");
                        result = false;
                        break;
                    // Lists items that do not track inventory.
                    case "ma_vt_ton_kho":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt_ton_kho:H=Mã vật tư",
                                "Danh sách mã vật tư không theo dõi tồn kho");
                        else
                            ShowError(tb, "ma_vt_ton_kho:H=Item code",
                                "List of material codes does not track inventory");
                        result = false;
                        break;
                    // Here the first column is dvt_hai, but the item code is shown before it, so
                    // each unit can be read against its item.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt",
                                "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;dvt_hai:H=UOM",
                                "List of UOM is not valid");
                        result = false;
                        break;
                }
            }

            // Returns true when no recognised table had rows, including when ds has no tables.
            return result;
        }

        #endregion

        #region private static bool ShowError_IN10

        /// <summary>
        /// Checks the lot-level opening-balance import in the same way as ShowError_IN04: every
        /// table is found by its first column name and a table with an unknown name is ignored.
        /// </summary>
        private static bool ShowError_IN10(DataSet ds)
        {
            // Starts true and turns false for each recognised non-empty table.
            bool result = true;
            foreach (DataTable tb in ds.Tables)
            {
                if (tb.Rows.Count == 0) continue;
                // Unlike ShowError_IN04, there are no nam_ngay_ky2 or ma_vt_ton_kho cases here, so
                // tables starting with those columns pass without a list.
                switch (tb.Columns[0].ColumnName)
                {
                    // The repeated-balance key here includes lot_nbr besides year, site, item and
                    // unit, so two rows that differ only by lot are not repeats.
                    case "trung":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "nam:H=Năm;ma_kho:H=Mã kho;ma_vt:H=Mã vật tư;dvt_hai:H=Đvt;lot_nbr:H=Số lô",
                                "Danh sách số dư trùng từ dữ liệu Excel");
                        else
                            ShowError(tb, "nam:H=Year;ma_kho:H=Site code;ma_vt:H=Item code;dvt_hai:H=UOM;lot_nbr:H=Lot number",
                                "The duplicate balance from Excel data");
                        result = false;
                        break;
                    case "nam_ngay_ky1":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "nam_ngay_ky1:H=Năm", "Danh sách năm khác năm mở sổ");
                        else
                            ShowError(tb, "nam_ngay_ky1:H=Year", "List of open windows is different");
                        result = false;
                        break;
                    case "ma_kho_not":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_not:H=Mã kho;ma_dvcs:H=Mã đvcs",
                                "Danh sách mã kho không có trong danh mục kho hoặc không thuộc ĐVCS");
                        else
                            ShowError(tb, "ma_kho_not:H=Site code;ma_dvcs:H=Unit code",
                                "List of code repositories is not in the list of repositories");
                        result = false;
                        break;
                    case "ma_kho_vv":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_kho_vv:H=Mã kho", "Danh sách mã kho theo dõi tồn theo dự án");
                        else
                            ShowError(tb, "ma_kho_vv:H=Site code",
                                "List of sites detailed by project");
                        result = false;
                        break;
                    case "ma_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư",
                                "Danh sách mã vật tư không có trong danh mục vật tư");
                        else
                            ShowError(tb, "ma_vt:H=Item code",
                                "List of items is not in the list of items or");
                        result = false;
                        break;
                    // Lists lot numbers that are missing from the lot list.
                    case "lot_nbr":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "lot_nbr:H=Số lô",
                                "Danh sách mã lô không có trong danh mục lô");
                        else
                            ShowError(tb, "lot_nbr:H=Lot number",
                                "List of lots is not in the list of lots");
                        result = false;
                        break;
                    // Lists items that carry a lot number but are not managed by lot, showing the
                    // item with its lot.
                    case "ma_vt_not_tonlot":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt_not_tonlot:H=Mã vật tư;lot_nbr:H=Số lô",
                                "Danh sách mã vật tư không quản lý theo lô");
                        else
                            ShowError(tb, "ma_vt_not_tonlot:H=Item code;lot_nbr:H=Lot number",
                                "The list of supplies codes is not managed in batches");
                        result = false;
                        break;
                    // Lists items costed first in, first out (NTXT).
                    case "ma_vt_ntxt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt_ntxt:H=Mã vật tư",
                                "Danh sách mã vật tư tính NTXT");
                        else
                            ShowError(tb, "ma_vt_ntxt:H=Item code",
                                "List of supplies and the code first in first out");
                        result = false;
                        break;
                    // As in ShowError_IN04, the item code is shown before the unit.
                    case "dvt_hai":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "ma_vt:H=Mã vật tư;dvt_hai:H=Đvt",
                                "Danh sách mã vật tư có đvt không hợp lệ");
                        else
                            ShowError(tb, "ma_vt:H=Item code;dvt_hai:H=UOM",
                                "List of UOM is not valid");
                        result = false;
                        break;
                    // Lists lot numbers that do not belong to the item given on the same row, with
                    // the lot shown first.
                    case "lot_nbr_vt":
                        if (StartupBase.M_LAN == "V")
                            ShowError(tb, "lot_nbr_vt:H=Số lô;ma_vt:H=Mã vật tư",
                                "Danh sách mã lô không tồn tại mã vật tư");
                        else
                            ShowError(tb, "lot_nbr_vt:H=Lot number;ma_vt:H=Material code",
                                "List of lots does not contain material codes");
                        result = false;
                        break;
                }
            }

            // Returns false if any recognised table had rows, and true otherwise.
            return result;
        }

        #endregion
    }
}
