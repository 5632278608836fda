/*
 * Reports problems found in an import by turning each non-empty table of a returned DataSet into
 * an error list shown through ShowError, with Vietnamese or English column headers and titles
 * picked from StartupBase.M_LAN. Each method reads tables at fixed positions, skips positions the
 * DataSet lacks, and returns false once any list has been shown, so a caller learns both that
 * errors exist and sees all of them at once. The FA01 variant writes its own header strings and
 * then also consults DmIsOverWrite. The other variants start from ShowTrung, which receives
 * message pairs from GetImexMessage, and then check tables from position 2 upward. Their last
 * table is shown only when ChepDe, trimmed, is "0".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Grids;
using Infragistics.Controls.Grids.Primitives;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;
using SmErrorLib;
using LorlaNor;
using DalnoLio;
using System.Net.Mail;


namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        #region FA01
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_FA01(DataSet ds)
        {
            // Starts as "no problems" and is only ever set to false below; there is no early
            // return, so every non-empty table among positions 0 to 17 gets its own ShowError
            // call, one after another.
            bool result = true;

            //check trung
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Only the exact value "V" selects the Vietnamese strings; any other M_LAN value
                // falls through to English. Table 0 is shown with the single column so_the_ts.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[0], "so_the_ts:H=Số thẻ tài sản", "Danh sách mã trùng từ dữ liệu Excel");
                else
                    ShowError(ds.Tables[0], "so_the_ts:H=FA card no.", "The duplicate code from Excel data");
                // One non-empty table is enough to make the method report failure, though later
                // tables are still checked and shown.
                result = false;
            }
            // The Count guard lets a shorter DataSet through without an index error: with only 2
            // tables, for example, every check from position 2 to 17 is skipped and only tables 0
            // and 1 can fail.
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // Table 1 is shown with two columns, so_the_ts_imex and so_the_ts_long, joined by
                // a semicolon in the column string.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[1], "so_the_ts_imex:H=Số thẻ tài sản;so_the_ts_long:H=Số thẻ tài sản lồng", "Danh sách mã lồng nhau");
                else
                    ShowError(ds.Tables[1], "so_the_ts_imex:H=FA card no.;so_the_ts_long:H=Duplicate FA card no.", "Duplicate code");
                result = false;
            }
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Tables 2, 3 and 4 share the same title text and differ only in their account
                // column (tk_ts, tk_kh, tk_cp). The English branch binds the name column ten_tk2
                // where the Vietnamese branch binds ten_tk.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[2], "tk_ts:H=Tài khoản tài sản;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[2], "tk_ts:H=Asset account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                // Same pattern as table 2, keyed on tk_kh; again the English column string reads
                // ten_tk2 instead of ten_tk.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[3], "tk_kh:H=Tài khoản khấu hao;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[3], "tk_kh:H=Depreciation account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                // Same pattern for tk_cp, the third account column checked.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[4], "tk_cp:H=Tài khoản chi phí;ten_tk:H=Tên tài khoản", "Danh sách tài khoản không có trong danh mục tài khoản hoặc là tài khoản tổng hợp");
                else
                    ShowError(ds.Tables[4], "tk_cp:H=Fee account;ten_tk2:H=Account name", "List of no account in the chart of accounts or consolidated accounts");
                result = false;
            }

            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                // Unlike the account checks, the column strings for the three group tables (5, 6,
                // 7) carry an extra ":150" after the header text; both language branches use it.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[5], "nh_ts1:H=Phân nhóm tài sản 1:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 1");
                else
                    ShowError(ds.Tables[5], "nh_ts1:H=Asset group 1:150", "The Group has no assets in the portfolio Group of assets 1");
                result = false;
            }

            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                // Table 6 mirrors table 5 but reads column nh_ts2.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[6], "nh_ts2:H=Phân nhóm tài sản 2:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 2");
                else
                    ShowError(ds.Tables[6], "nh_ts2:H=Asset group 2:150", "The Group has no assets in the portfolio Group of assets 2");
                result = false;
            }

            if (ds.Tables.Count > 7 && ds.Tables[7].Rows.Count > 0)
            {
                // Table 7 mirrors table 5 but reads column nh_ts3.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[7], "nh_ts3:H=Phân nhóm tài sản 3:150", "Danh sách phân nhóm tài sản không có trong danh mục phân nhóm tài sản 3");
                else
                    ShowError(ds.Tables[7], "nh_ts3:H=Asset group 3:150", "The Group has no assets in the portfolio Group of assets 3");
                result = false;
            }

            if (ds.Tables.Count > 8 && ds.Tables[8].Rows.Count > 0)
            {
                // Table 8 uses ma_dvcs and ten_dvcs in both languages; no "2" column is used here,
                // unlike the account tables.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[8], "ma_dvcs:H=Mã ĐVCS;ten_dvcs:H=Tên ĐVCS", "Danh sách mã đvcs không có trong danh mục đvcs");
                else
                    ShowError(ds.Tables[8], "ma_dvcs:H=Unit code;ten_dvcs:H=Unit name", "Unit code list is not in the list of Unit code");
                result = false;
            }

            if (ds.Tables.Count > 9 && ds.Tables[9].Rows.Count > 0)
            {
                // Tables 9 to 17 each show one code column, with no name column beside it.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[9], "loai_ts:H=Loại tài sản", "Danh sách loại tài sản không có trong danh mục phân loại tài sản");
                else
                    ShowError(ds.Tables[9], "loai_ts:H=Asset type", "List of assets not in the catalog asset");
                result = false;
            }

            if (ds.Tables.Count > 10 && ds.Tables[10].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[10], "ma_tg_ts:H=Lý do tăng", "Danh sách lý do tăng không có trong danh mục lý do tăng giảm tài sản");
                else
                    ShowError(ds.Tables[10], "ma_tg_ts:H=Increasing reason", "Increasing list of reasons not included in the list of reasons for increasing or decreasing asset");
                result = false;
            }

            if (ds.Tables.Count > 11 && ds.Tables[11].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[11], "ma_bpts:H=Bộ phận sử dụng", "Danh sách bộ phận sử dụng không có trong danh mục bộ phận sử dụng tài sản");
                else
                    ShowError(ds.Tables[11], "ma_bpts:H=Using department", "List of no use in the parts catalog uses assets");
                result = false;
            }

            if (ds.Tables.Count > 12 && ds.Tables[12].Rows.Count > 0)
            {
                // Table 12 shows column ma_nv.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[12], "ma_nv:H=Nguồn vốn", "Danh sách nguồn vốn không có trong danh mục nguồn vốn");
                else
                    ShowError(ds.Tables[12], "ma_nv:H=Capital", "List of categories which are not included in capital");
                result = false;
            }

            if (ds.Tables.Count > 13 && ds.Tables[13].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[13], "nh_ts:H=Nhóm tài sản", "Danh sách nhóm tài sản không có trong danh mục nhóm tài sản");
                else
                    ShowError(ds.Tables[13], "nh_ts:H=FA Group", "List of asset group is not in the list of group assets");
                result = false;
            }

            if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
            {
                // Table 14 shows column ma_vv.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[14], "ma_vv:H=Mã dự án", "Danh sách mã dự án không có trong danh mục dự án");
                else
                    ShowError(ds.Tables[14], "ma_vv:H=Project code", "List of project code is not in the list of project");
                result = false;
            }

            if (ds.Tables.Count > 15 && ds.Tables[15].Rows.Count > 0)
            {
                // Table 15 shows column ma_bpht.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[15], "ma_bpht:H=Mã bpht", "Danh sách mã bpht không có trong danh mục bpht");
                else
                    ShowError(ds.Tables[15], "ma_bpht:H=Dept. ID", "List code of Department doesn't exist in the list of Department");
                result = false;
            }

            if (ds.Tables.Count > 16 && ds.Tables[16].Rows.Count > 0)
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[16], "ma_phi:H=Mã phí", "Danh sách mã phí không có trong danh mục phí");
                else
                    ShowError(ds.Tables[16], "ma_phi:H=Fee code", "List of fee code is not in the list of fee");
                result = false;
            }

            if (ds.Tables.Count > 17 && ds.Tables[17].Rows.Count > 0)
            {
                // Table 17 (kieu_kh) is the last fixed position this method reads; a DataSet with
                // more tables has the rest ignored here.
                if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                    ShowError(ds.Tables[17], "kieu_kh:H=Kiểu k.hao", "Danh sách kiểu khấu hao không hợp lệ");
                else
                    ShowError(ds.Tables[17], "kieu_kh:H=Depreciation method", "List of depreciation method invalid");
                result = false;
            }

            //kiểm tra check over all
            result = DmIsOverWrite(ds) && result;

            // In the statement above, DmIsOverWrite(ds) is the left operand of &&, so it runs even
            // when result is already false. Swapping the operands would skip it whenever a table
            // error was found. Example: table 3 has rows, so result is false; DmIsOverWrite still
            // runs, and the method returns false whatever it yields.
            return result;
        }


        #endregion
        #region TNPH
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNPH(DataSet ds)
        {
            // The initial true is replaced straight away by ShowTrung's return value, so the
            // outcome begins from whatever ShowTrung reports. The checks in this method then start
            // at table 2.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNPH", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNPH", "001", 1));

            // The outer guard already ensures table 2 exists and has rows. When it is absent or
            // empty, the method returns ShowTrung's result unchanged.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Both strings are filled in by one of the two language branches before ShowError
                // runs, so the empty starting values never reach it.
                string message_title = "";
                string message = "";
                // Table 2 is reported only when ChepDe, trimmed, equals "0". A value such as " 0 "
                // passes, while "1" skips the block and leaves table 2's rows out of the result
                // entirely.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            // Each column entry here has the form name:number:h=header, with a
                            // lowercase h, unlike the name:H=header entries in FA01.
                            message_title = "ma_phan_he:100:h=Mã phân hệ;ten_phan_he:250:h=Tên phân hệ";
                            message = "Danh sách phân hệ đã có trong danh mục phân hệ";
                        }
                        else
                        {
                            // The English entry reads ten_phan_he2 where the Vietnamese entry
                            // reads ten_phan_he.
                            message_title = "ma_phan_he:100:h=Subsystem code;ten_phan_he2:250:h=Subsystem name";
                            message = "List of subsystems already in the list of subsystems";
                        }
                        ShowError(ds.Tables[2], message_title, message);
                        // This is the only place after ShowTrung where this method can turn the
                        // result false.
                        result = false;
                    }
                }
            }

            // Example: ShowTrung returns true, table 2 has 3 rows and ChepDe is "0", so the list
            // is shown and false is returned. With ChepDe "1", the same DataSet returns true.
            return result;
        }
        #endregion
        #region TNCN
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNCN(DataSet ds)
        {
            // As in the other GetImexMessage-based methods, ShowTrung's return replaces this
            // initial value, using the "TNCN"/"001" message pair.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCN", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCN", "001", 1));

            // Only table 2 is checked after ShowTrung; any further tables in the DataSet are not
            // read.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // Gated by ChepDe exactly as in ShowError_TNPH: only a trimmed "0" shows table 2
                // and makes the result false.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            message_title = "ma_chuc_nang:100:h=Mã chức năng;ten_chuc_nang:250:h=Tên chức năng";
                            message = "Danh sách chức năng đã có trong danh mục chức năng";
                        }
                        else
                        {
                            // The English entry reads ten_chuc_nang2 for the name column.
                            message_title = "ma_chuc_nang:100:h=Function code;ten_chuc_nang2:250:h=Function name";
                            message = "List of function already in the list of functions";
                        }
                        ShowError(ds.Tables[2], message_title, message);
                        result = false;
                    }
                }
            }

            // Returns ShowTrung's value, made false only if the gated table 2 was shown.
            return result;
        }
        #endregion
        #region TNBAC
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNBAC(DataSet ds)
        {
            // Same shape as ShowError_TNCN, with "TNBAC" passed as the message group to
            // GetImexMessage.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNBAC", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNBAC", "001", 1));

            // Table 2 matters only under the ChepDe gate below; otherwise its rows leave the
            // result as ShowTrung set it.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // A trimmed "0" in ChepDe is required; any other value, including an empty string,
                // skips the report.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            message_title = "ma_bac:100:h=Mã bậc;ten_bac:250:h=Tên bậc";
                            message = "Danh sách các bậc đã có trong danh mục bậc";
                        }
                        else
                        {
                            // The English entry reads ten_bac2 for the name column.
                            message_title = "ma_bac:100:h=Rank code;ten_bac2:250:h=Rank name";
                            message = "List of Rank already in the list of Ranks";
                        }
                        ShowError(ds.Tables[2], message_title, message);
                        result = false;
                    }
                }
            }

            // Example: ShowTrung returns false and table 2 is empty, so false comes back from
            // ShowTrung alone.
            return result;
        }
        #endregion
        #region TNNVU
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNNVU(DataSet ds)
        {
            // Starts from ShowTrung's result for the "TNNVU"/"001" message pair, then adds two
            // table checks.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNNVU", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNNVU", "001", 1));

            // Table 2 is reported without any ChepDe check, so its rows make the result false
            // whatever ChepDe holds.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Its column string and title both come from GetImexMessage's "002" entry, at
                // index 0 and index 1 respectively.
                ShowError(ds.Tables[2], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNNVU", "002", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNNVU", "002", 1));
                result = false;
            }

            // Table 3, the last one read here, is reported only under the ChepDe gate below.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // With ChepDe other than a trimmed "0", rows in table 3 are ignored while table
                // 2's rows still count.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            message_title = "ma_nh_nvu:100:h=Mã nhóm n.vụ;ten_nh_nvu:250:h=Tên nh n.vụ";
                            message = "Danh sách các nhóm n.vụ đã có trong danh mục nhóm n.vụ";
                        }
                        else
                        {
                            // The English entry reads ten_nh_nvu2 for the name column.
                            message_title = "ma_nh_nvu:100:h=Professional group;ten_nh_nvu2:250:h=Professional group name";
                            message = "Professional groups are already on the list of Professional Groups";
                        }
                        ShowError(ds.Tables[3], message_title, message);
                        result = false;
                    }
                }
            }
            // Example: table 2 has rows, table 3 has rows, and ChepDe is "1", so only table 2's
            // list is shown and false is returned.
            return result;
        }
        #endregion
        #region TNMNU
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNMNU(DataSet ds)
        {
            // Starts from ShowTrung for "TNMNU"/"001", then checks tables 2 to 5 in order.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "001", 1));

            // Tables 2, 3 and 4 are reported without a ChepDe check; their message entries "002",
            // "003" and "004" match their table positions.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                // Index 0 of the "002" entry is the column string and index 1 is the title.
                ShowError(ds.Tables[2], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "002", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "002", 1));
                result = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                // Table 3 uses the "003" entry.
                ShowError(ds.Tables[3], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "003", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "003", 1));
                result = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                // Table 4 uses the "004" entry.
                ShowError(ds.Tables[4], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "004", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNMNU", "004", 1));
                result = false;
            }
            // Table 5 is the only gated table here; its headers are written out below instead of
            // coming from GetImexMessage.
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // Requires a trimmed ChepDe of "0"; otherwise table 5's rows do not affect the
                // result.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            // Five columns are listed, separated by semicolons: ma_menu, ten_menu,
                            // ma_phan_he, ma_nh_nvu and ma_chuc_nang.
                            message_title = "ma_menu:100:h=Menu;ten_menu:250:h=Tên menu;ma_phan_he:100:h=Phân hệ;ma_nh_nvu:100:h=Nhóm nghiệp vụ;ma_chuc_nang:100:h=Chức năng";
                            message = "Danh sách các nhóm n.vụ đã có trong danh mục nhóm n.vụ";
                        }
                        else
                        {
                            // The English entry swaps ten_menu for ten_menu2; the other four
                            // column names are the same in both languages.
                            message_title = "ma_menu:100:h=Menu;ten_menu2:250:h=Menu name;ma_phan_he:100:h=Subsystem;ma_nh_nvu:100:h=Professional group;ma_chuc_nang:100:h=Function code";
                            message = "Professional groups are already on the list of Professional Groups";
                        }
                        ShowError(ds.Tables[5], message_title, message);
                        result = false;
                    }
                }
            }
            // Returns false if any of tables 2 to 4 had rows, or if table 5 had rows under the
            // ChepDe gate, or if ShowTrung reported false.
            return result;
        }
        #endregion
        #region TLHP
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TLHP(DataSet ds)
        {
            // Starts from ShowTrung for the "TLHP"/"001" pair; after that, only a gated table 2
            // can change the result.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLHP", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLHP", "001", 1));

            // Its rows count only under the ChepDe gate below.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // Only a trimmed ChepDe of "0" makes table 2 appear and the result false.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            message_title = "ma_hoc_phan:100:h=Mã học phần;ten_hoc_phan:250:h=Tên học phần";
                            message = "Danh sách học phần đã có trong danh mục học phần";
                        }
                        else
                        {
                            // The English entry reads ten_hoc_phan2 for the name column.
                            message_title = "ma_hoc_phan:100:h=Course code;ten_hoc_phan2:250:h=Course name";
                            message = "Courses already on the list of courses";
                        }
                        ShowError(ds.Tables[2], message_title, message);
                        result = false;
                    }
                }
            }

            // Example: ShowTrung returns true, table 2 has rows, and ChepDe is " 0", so the
            // trimmed value matches, the list is shown and false is returned.
            return result;
        }
        #endregion
        #region TLCD
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TLCD(DataSet ds)
        {
            // Starts from ShowTrung for "TLCD"/"001", then checks table 2 without a gate and table
            // 3 with one.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCD", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCD", "001", 1));

            // Table 2 is reported whatever ChepDe holds, using the "002" entry from
            // GetImexMessage.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                ShowError(ds.Tables[2], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCD", "002", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCD", "002", 1));
                result = false;
            }
            // Table 3 is read only after table 2, and only counts under the ChepDe gate.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // With ChepDe other than a trimmed "0", table 3's rows are skipped and the result
                // rests on ShowTrung and table 2.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            // These column entries have no numeric part; each one is just
                            // name:h=header.
                            message_title = "ma_hoc_phan:h=Mã học phần;ma_chu_de:h=Mã chủ đề;ten_chu_de:h=Tên chủ đề";
                            message = "Chủ đề đã có trong danh sách chủ đề";
                        }
                        else
                        {
                            // Both language branches read the same three column names; only the
                            // header text differs.
                            message_title = "ma_hoc_phan:h=Course code;ma_chu_de:h=Topic code;ten_chu_de:h=Topic name";
                            message = "The topic is already in the topic list";
                        }
                        ShowError(ds.Tables[3], message_title, message);
                        result = false;
                    }

                }
            }
            // Returns false when ShowTrung failed, when table 2 had rows, or when table 3 had rows
            // with ChepDe "0".
            return result;
        }
        #endregion
        #region TLCH
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TLCH(DataSet ds)
        {
            // Starts from ShowTrung for "TLCH"/"001", then checks tables 2 to 6.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "001", 1));

            // Tables 2 to 5 are reported without a ChepDe check, each using the GetImexMessage
            // entry whose number matches its position ("002" to "005").
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                ShowError(ds.Tables[2], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "002", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "002", 1));
                result = false;
            }
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                // Table 3 uses the "003" entry.
                ShowError(ds.Tables[3], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "003", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "003", 1));
                result = false;
            }
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                // Table 4 uses the "004" entry.
                ShowError(ds.Tables[4], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "004", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "004", 1));
                result = false;
            }
            if (ds.Tables.Count > 5 && ds.Tables[5].Rows.Count > 0)
            {
                // Table 5 uses the "005" entry.
                ShowError(ds.Tables[5], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "005", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TLCH", "005", 1));
                result = false;
            }
            // Table 6 is the last position read and the only gated one in this method.
            if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // Only a trimmed ChepDe of "0" lets table 6 be shown and counted.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            message_title = "ma_cau_hoi:h=Mã câu hỏi;ten_cau_hoi:h=Câu hỏi";
                            message = "Câu hỏi đã có trong danh sách câu hỏi";
                        }
                        else
                        {
                            // The English entry reads ten_cau_hoi2 where the Vietnamese entry
                            // reads ten_cau_hoi.
                            message_title = "ma_cau_hoi:h=Question code;ten_cau_hoi2:h=Question 2";
                            message = "The question is already in the question list";
                        }
                        ShowError(ds.Tables[6], message_title, message);
                        result = false;
                    }
                }
            }
            // Example: tables 2 and 4 have rows, so two lists are shown and false is returned even
            // if table 6 is skipped by the gate.
            return result;
        }
        #endregion
        #region TNCH
        /// <summary>
        /// Hiển thị lỗi nếu có
        /// </summary>
        private static bool ShowError_TNCH(DataSet ds)
        {
            // Starts from ShowTrung for "TNCH"/"001", then checks tables 2 and 3 unconditionally
            // and table 4 under the gate.
            bool result = true;

            //check trung
            result = ShowTrung(ds, GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "001", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "001", 1));

            // Table 2 uses the "002" entry for its column string and title.
            if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
            {
                ShowError(ds.Tables[2], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "002", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "002", 1));
                result = false;
            }
            // Table 3 uses the "003" entry.
            if (ds.Tables.Count > 3 && ds.Tables[3].Rows.Count > 0)
            {
                ShowError(ds.Tables[3], GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "003", 0), GetImexMessage(DalnoLio.StartupBase.M_LAN, "TNCH", "003", 1));
                result = false;
            }
            // Table 4 is the last position read here and counts only under the ChepDe gate.
            if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
            {
                string message_title = "";
                string message = "";
                // A ChepDe other than a trimmed "0" leaves table 4's rows out of the result.
                if (ChepDe.Trim().Equals("0"))
                {
                    if (ds.Tables.Count > 4 && ds.Tables[4].Rows.Count > 0)
                    {
                        if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        {
                            // Four columns are listed; the English branch below keeps ma_hoc_phan,
                            // ma_chu_de and ma_cau_hoi and reads ten_cau_hoi2 for the fourth.
                            message_title = "ma_hoc_phan:h=Mã học phần;ma_chu_de:h=Mã chủ đề;ma_cau_hoi:h=Mã câu hỏi;ten_cau_hoi:h=Câu hỏi";
                            message = "Câu hỏi đã có trong danh sách câu hỏi";
                        }
                        else
                        {
                            message_title = "ma_hoc_phan:h=Course code;ma_chu_de:h=Topic code;ma_cau_hoi:h=Question code;ten_cau_hoi2:h=Question 2";
                            message = "The question is already in the question list";
                        }
                        ShowError(ds.Tables[4], message_title, message);
                        result = false;
                    }
                }
            }
            // Returns false if ShowTrung failed, if table 2 or table 3 had rows, or if table 4 had
            // rows with ChepDe "0"; otherwise true.
            return result;
        }
        #endregion

    }
}
