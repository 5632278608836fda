/*
 * Turns a report DataTable into an XML text file of nested Sections, Section, Cells and Cell
 * elements, where each Cell names a grid position as a column letter plus a row number and carries
 * one value. Save picks a layout writer from the template code in GltcbF4.Mau and the StartUp
 * version flag. Every writer follows the same steps: confirm overwrite, delete a same-named file
 * in the Temp folder, build the XML as an ordered list of lines, then write it as UTF-8. Two
 * counters, clm_cell and clm_row, walk the grid as printable rows are emitted, and reserved codes,
 * headings or fixed slots advance them without writing, leaving gaps. Amounts pass through NToS,
 * and each writer returns a bool and shows its own messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

namespace Gltcb200
{
    /// <summary>
    /// Holds no state of its own; everything comes from the arguments and from static members of
    /// StartUp and GltcbF4, which are read at the moment each Save method runs.
    /// </summary>
    static class HTKK
    {
        /// <summary>
        /// The order of the tests decides the writer. Codes ending in "48" or "138" win even if
        /// they also contain "200". Any code containing "200" goes to Save200. Codes ending in
        /// "133" split on the version flag. Anything else, for example a code ending in "15", falls
        /// back to Save200, so Save15 is not reached from this method. A null Mau throws from
        /// EndsWith before any file work.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (GltcbF4.Mau.EndsWith("48") || GltcbF4.Mau.EndsWith("138")) return Save48(fileName, data);
            else if (GltcbF4.Mau.Contains("200")) return Save200(fileName, data);
            else if (GltcbF4.Mau.EndsWith("133"))
            {
                // The flag is trimmed before comparing, so " 2 " selects the newer layout, while
                // "2.0" or an empty value selects Save133.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    return Save133_New(fileName, data);
                else
                    return Save133(fileName, data);
            }
            else return Save200(fileName, data);
        }
        
        public static bool Save200(string fileName, System.Data.DataTable data)
        {
            // No prompt appears when the file is absent. When it exists, No is the default answer,
            // and choosing it returns false before anything is deleted or written.
            if (System.IO.File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, JalroTra.StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return false;
            // Only the Temp-folder file that shares the target's name is removed here; the target
            // itself is replaced later by WriteAllLines. These calls run outside the try blocks
            // below, so an exception from FileInfo or Delete reaches the caller instead of turning
            // into a false result.
            string temp = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);

            string tempfile = temp + @"\" + file.Name;
            if (System.IO.File.Exists(tempfile))
                System.IO.File.Delete(tempfile);
            // Lines are written in the order they are added. Every Section opened below is closed
            // before the final Sections tag, so any inserted section must keep its open and close
            // pair together.
            List<string> s = new List<string>();
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            s.Add("<Sections Version=\"335\">");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // Version 2 cells carry extra Controltype, Path and limit attributes, while version 1
            // cells hold only the two ids, Encode and Value. The same split repeats for every
            // fixed cell in this method.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                s.Add("<Cell CellID=\"G_10\" CellID2=\"H_21\" Encode=\"1\" Value=\"0\" Controltype=\"26\" Path=\"null_1\" MaxLen=\"13\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\"/>");
            else
                s.Add("<Cell CellID=\"G_10\" CellID2=\"H_21\" Encode=\"1\" Value=\"\"/>");
            s.Add("</Cells>");
            s.Add("</Section>");
            // This audit section exists only in version 2, so version 2 files have five sections
            // and version 1 files have four.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // add cell
                s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                s.Add("<Cells>");
                s.Add("<Cell CellID=\"D_51\" CellID2=\"D_35\" Controltype=\"2\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/bctcDaKiemToan\" Encode=\"1\" Value=\"\" />");
                s.Add("<Cell CellID=\"T_51\" CellID2=\"Q_35\" Controltype=\"53\" SelectedValue=\"AC_51\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tenYKienKToan\" Encode=\"0\" Value=\"\" />");
                s.Add("<Cell CellID=\"AC_51\" CellID2=\"AC_16\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maYKienKToan\" Encode=\"1\" Value=\"\" />");
                s.Add("</Cells>");
                s.Add("</Section>");
            }

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // D_52 opens the section that the first data loop fills.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                s.Add("<Cell CellID=\"D_52\" CellID2=\"D_52\" Encode=\"0\" Value=\"\" Controltype=\"2\"/>");
            else
                s.Add("<Cell CellID=\"D_52\" CellID2=\"D_52\" Encode=\"0\" Value=\"\"/>");

            string str;
            string ts = "";
            string ma = "";
            // ts is seeded from the first row. An empty table leaves it as "", and both loops then
            // emit nothing, so the file holds only the fixed cells.
            if (data.Rows.Count > 0)
                ts = data.Rows[0]["ts_nv"].ToString().Trim();

            // The first block of data starts at grid row 56. Both counters always move together in
            // this method, so CellID and CellID2 of a data cell share the same number, for example
            // R_56 and R_56.
            int clm_row = 56;
            int clm_cell = 56;
            // Placeholders are {0} the column letter, {1} the CellID row, {2} the CellID2 row and
            // {3} the value; the letter is used for both ids.
            string slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            string slHeader2 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"{4}\" Value=\"{3}\" Controltype=\"{5}\"/>";//Connect data_version 2 co them Controltype ;Encode = 0
            //===
            string slcol1 = "<Cell CellID=\"P_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/ThuyetMinh/ct{2}\" MaxLen=\"50\" HelpContextID=\"78001\" />"; //Connect data_version 2
            // Version 2 templates take {0} and {1} as row numbers, {2} as the value and {3} as the
            // lowercase ma_so appended to the Path. A row with ma_so "110" therefore gets a path
            // ending in SoCuoiNam/ct110, and the range attributes allow up to fifteen digits on
            // either side of zero.
            string slcol2 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/SoCuoiNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"781100\" />"; //Connect data_version 2
            string slcol3 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/SoDauNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"781100\" />"; //Connect data_version 2
            //===
            //============================================
            //============TAI SAN HOAT DONG LIEN TUC=
            foreach (System.Data.DataRow dr in data.Rows)
            {
                // Rows not flagged with in_ck "1" are dropped without moving the counters, so they
                // leave no gap in the grid.
                if (dr["in_ck"].ToString() != "1")
                    continue;

                ma = dr["ma_so"].ToString().Trim();
                // Code "000" reserves a grid row with no cells. Trace: a row written at 56 leaves
                // the counters at 57; a following "000" moves them to 58 and skips, and the next
                // printed row lands on 58, so row 57 stays empty.
                if (ma == "000")
                {
                    clm_cell++;
                    clm_row++;
                    if (ma == "000")
                        continue;
                }

                // Debug.WriteLine is marked conditional on DEBUG, so this trace of code, slot and
                // label exists only in debug builds.
                System.Diagnostics.Debug.WriteLine(string.Format("{0}:{1}={2}", dr["ma_so"], clm_cell, dr["chi_tieu"]));
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    //Connect data_version 2
                    str = string.Format(slcol1, clm_cell, clm_row, dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    // tien goes to column R and tien0 to column W, both through NToS. A null
                    // amount writes "0". Because the whole build runs before the try block, a cast
                    // failure inside NToS propagates to the caller.
                    str = string.Format(slcol2, clm_cell, clm_row, NToS(dr["tien"]), dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    str = string.Format(slcol3, clm_cell, clm_row, NToS(dr["tien0"]), dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                }
                else
                {
                    // Version 1 writes only the two amount columns and no P cell, for example R_56
                    // and W_56 holding the rounded amounts.
                    str = string.Format(slHeader, "R", clm_cell, clm_row, NToS(dr["tien"]));
                    s.Add(str);
                    str = string.Format(slHeader, "W", clm_cell, clm_row, NToS(dr["tien0"]));
                    s.Add(str);
                }

                // The counters advance once per written row, which keeps each printed row on its
                // own grid line.
                clm_cell++;
                clm_row++;
                ts = dr["ts_nv"].ToString().Trim();
            }
            s.Add("</Cells>");
            s.Add("</Section>");
            //=========B SANG=HOAT DONG KHONG LIEN TUC=
            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // The second block restarts at 176 and walks the same rows with the same in_ck and
            // "000" rules, but writes zero instead of the amounts.
            clm_cell = clm_row = 176;

            // The templates switch to the KhongLienTuc paths; the placeholder order is the same as
            // above.
            slcol1 = "<Cell CellID=\"P_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/ThuyetMinh/ct{2}\" MaxLen=\"50\" HelpContextID=\"78001\" />"; //Connect data_version 2
            slcol2 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/SoCuoiNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"781100\" />"; //Connect data_version 2
            slcol3 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/SoDauNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"781100\" />"; //Connect data_version 2

            foreach (DataRow dr in data.Rows)
            {
                if (dr["in_ck"].ToString() != "1")
                    continue;

                // The cap is tested before each row. Once clm_cell passes 248, the remaining rows
                // are ignored, giving at most 73 slots, 176 through 248, including any "000" gaps.
                if (clm_cell > 248)
                    break;
                ma = dr["ma_so"].ToString().Trim();
                if (ma == "000")
                {
                    clm_cell++;
                    clm_row++;
                    if (ma == "000")
                        continue;
                }

                System.Diagnostics.Debug.WriteLine(string.Format("{0}:{1}={2}", dr["ma_so"], clm_cell, dr["chi_tieu"]));
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    //Connect data_version 2
                    str = string.Format(slcol1, clm_cell, clm_row, dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    // Both amounts are the literal 0, which formats as "0", so this block never
                    // reads tien or tien0.
                    str = string.Format(slcol2, clm_cell, clm_row, 0, dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    str = string.Format(slcol3, clm_cell, clm_row, 0, dr["ma_so"].ToString().Trim().ToLower());                    
                    s.Add(str);
                }
                else
                {
                    str = string.Format(slHeader, "R", clm_cell, clm_row, 0);
                    s.Add(str);
                    str = string.Format(slHeader, "W", clm_cell, clm_row, 0);
                    s.Add(str);
                }

                clm_cell++;
                clm_row++;
            }

            s.Add("</Cells>");
            s.Add("</Section>");

            // From here on, slHeader takes separate letters for the two ids: {0}{1} form CellID,
            // {2}{3} form CellID2 and {4} is the value.
            slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            slHeader2 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"{5}\" Value=\"{4}\" Controltype=\"{6}\"/>";

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");

            // Version 2 writes the signature, date and unit cells once for the LienTuc paths and
            // again for the KhongLienTuc paths, at the same CellIDs.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                //Connect data_version 2
                // clm_col1
                s.Add(string.Format("<Cell CellID=\"F_251\" CellID2=\"C_261\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/nguoiLapBieu\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col2
                s.Add(string.Format("<Cell CellID=\"V_251\" CellID2=\"S_261\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/giamDoc\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col3
                s.Add(string.Format("<Cell CellID=\"F_253\" CellID2=\"K_261\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/keToanTruong\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col4
                s.Add(string.Format("<Cell CellID=\"V_253\" CellID2=\"R_254\" Encode=\"1\" Value=\"{0}\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/ngayLap\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                // clm_col5
                s.Add(string.Format("<Cell CellID=\"I_255\" CellID2=\"I_263\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/soChungChiHanhNghe\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col6
                s.Add(string.Format("<Cell CellID=\"I_257\" CellID2=\"J_264\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/donViCCapDVuKToan\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col7
                s.Add(string.Format("<Cell CellID=\"S_45\" CellID2=\"K_21\" Encode=\"1\" Value=\"{0}\" Controltype=\"0\" Path=\"null_2\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                // clm_col8
                s.Add(string.Format("<Cell CellID=\"U_45\" CellID2=\"L_21\" Encode=\"1\" Value=\"{0}\" Controltype=\"0\" Path=\"null_3\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                // clm_col9
                s.Add("<Cell CellID=\"F_38\" CellID2=\"T_52\" Encode=\"1\" Value=\"Việt Nam Đồng\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/donViTinh_ten\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                // F_38 appears twice with different Paths for the unit name and the currency name,
                // so within this section only the Path tells these two cells apart.
                s.Add("<Cell CellID=\"F_38\" CellID2=\"T_52\" Encode=\"0\" Value=\"Việt Nam Đồng\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/tenNgoaiTe\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                // clm_col10
                s.Add("<Cell CellID=\"F_40\" CellID2=\"R_52\" Encode=\"1\" Value=\"VND\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/donViTinh_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");

                // The KhongLienTuc copies repeat the positions above with Encode set to 0, while
                // the LienTuc copies use 1.
                s.Add("<Cell CellID=\"F_251\" CellID2=\"C_261\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/nguoiLapBieu\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"V_251\" CellID2=\"S_261\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/giamDoc\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"F_253\" CellID2=\"K_261\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/keToanTruong\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                // Dates use the "dd/MM/yyyy" pattern under the vi-VN culture, giving a two-digit
                // day and month and a four-digit year joined by that culture's date separator.
                s.Add(string.Format("<Cell CellID=\"V_253\" CellID2=\"R_254\" Encode=\"0\" Value=\"{0}\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/ngayLap\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                s.Add("<Cell CellID=\"I_255\" CellID2=\"I_263\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/soChungChiHanhNghe\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"I_257\" CellID2=\"J_264\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/donViCCapDVuKToan\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"F_38\" CellID2=\"T_52\" Encode=\"0\" Value=\"Việt Nam Đồng\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/donViTinh_ten\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"F_38\" CellID2=\"T_52\" Encode=\"0\" Value=\"Việt Nam Đồng\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/tenNgoaiTe\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"F_40\" CellID2=\"R_52\" Encode=\"0\" Value=\"VND\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/donViTinh_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");

                // These three cells carry fixed values 0, 1 and 0 under placeholder paths,
                // matching the O_38, K_45 and L_45 values written in the version 1 branch.
                s.Add("<Cell CellID=\"AC_38\" CellID2=\"Q_52\" Encode=\"1\" Value=\"0\" Controltype=\"16\" Path=\"null_4\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"K_45\" CellID2=\"K_52\" Encode=\"1\" Value=\"1\" Controltype=\"0\" Path=\"null_5\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                s.Add("<Cell CellID=\"L_45\" CellID2=\"L_52\" Encode=\"1\" Value=\"0\" Controltype=\"0\" Path=\"null_6\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            }
            else
            {
                //Connect data_version 1
                str = string.Format(slHeader, "F", 251,"C",261, "");
                s.Add(str);
                str = string.Format(slHeader, "V", 251, "S", 261, "");
                s.Add(str);
                str = string.Format(slHeader, "F", 253, "K", 261, "");
                s.Add(str);
                str = string.Format(slHeader, "V", 253, "R", 254, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);
                str = string.Format(slHeader, "I", 255, "I", 263, "");
                s.Add(str);
                str = string.Format(slHeader, "I", 257, "J", 264, "");
                s.Add(str);
                str = string.Format(slHeader, "S", 45, "K", 21, StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "U", 45, "L", 21, StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "F", 38,"T",52,"VND");
                s.Add(str);
                str = string.Format(slHeader, "F", 40, "R", 52, "VND");
                s.Add(str);
                str = string.Format(slHeader, "O", 38, "Q", 52, 0);
                s.Add(str);
                str = string.Format(slHeader, "K", 45, "K", 52, 1);
                s.Add(str);
                str = string.Format(slHeader, "L", 45, "L", 52, 0);
                s.Add(str);
            }
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");

            // The inner catch turns any failure of the write into message 3107 and false. The
            // outer catch logs anything else thrown afterwards, such as from the message box or
            // the existence check, through ErrorLog, and also returns false.
            try
            {
                try
                {
                    // WriteAllLines creates or truncates the file and, with Encoding.UTF8, writes
                    // a byte-order mark followed by each line and a newline. UTF-8 keeps
                    // Vietnamese text such as the unit name intact.
                    System.IO.File.WriteAllLines(fileName, s.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3107, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }
                // True is returned only when the file can be found after writing; otherwise
                // message 3110 is shown and false is returned.
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes a one-section layout starting at row 40 that also carries the th_minh note in
        /// column P, then adds two fixed trailer cells at rows 144 and 146. It shares the prompt,
        /// Temp cleanup and write steps of Save200.
        /// </summary>
        public static bool Save15(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, JalroTra.StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return false;

            string temp = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);
            
            string tempfile = temp + @"\" + file.Name;
            if (System.IO.File.Exists(tempfile))
                System.IO.File.Delete(tempfile);

            List<string> s = new List<string>();
            // This comment line is copied verbatim into the output ahead of the DOCTYPE.
            s.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            s.Add("<Sections Version=\"130\">");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");

            string str;
            string ts = "";
            string ma="";
            if (data.Rows.Count > 0)
                ts = data.Rows[0]["ts_nv"].ToString().Trim();

            int clm_row = 40;
            int clm_cell = 40;
            //============================================
            string slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            //============TAI SAN=
            foreach (System.Data.DataRow dr in data.Rows)
            {
                // The two heading labels are matched exactly after trimming and are
                // case-sensitive. This test runs before the in_ck filter, so these rows always
                // consume one grid row even when they are not flagged for printing.
                if (dr["chi_tieu"].ToString().Trim() == "NGUỒN VỐN" || dr["chi_tieu"].ToString().Trim() == "Các chỉ tiêu ngoài bảng cân đối kế toán")
                {
                    clm_cell++;
                    clm_row++;
                    continue;
                }

                if (dr["in_ck"].ToString() != "1")
                    continue;

                // ts holds the ts_nv of the last written row, so the first "2" row after "1" rows
                // gets an extra blank line. Trace: "1" rows written up to 45 leave the counters at
                // 46, and the first "2" row moves them to 47, leaving 46 empty. Because ||
                // short-circuits, when the first test holds, ma is not reassigned, and the "000"
                // check then sees the previous row's code.
                if ((ts == "1" && dr["ts_nv"].ToString().Trim() == "2") || (ma = dr["ma_so"].ToString().Trim()) == "000")
                {
                    clm_cell++;
                    clm_row++;
                    if (ma == "000")
                        continue;
                }

                System.Diagnostics.Debug.WriteLine(string.Format("{0}:{1}={2}", dr["ma_so"], clm_cell, dr["chi_tieu"]));
                // SecurityElement.Escape replaces &, <, >, " and ' with entities, so the note text
                // can sit inside the quoted Value attribute; amounts are plain digits and are not
                // escaped.
                str = string.Format(slHeader, "P", clm_cell, clm_row, System.Security.SecurityElement.Escape(dr["th_minh"].ToString().Trim()));
                s.Add(str);
                str = string.Format(slHeader, "R", clm_cell, clm_row, NToS(dr["tien"]));
                s.Add(str);
                str = string.Format(slHeader, "W", clm_cell, clm_row, NToS(dr["tien0"]));
                s.Add(str);

                clm_cell++;
                clm_row++;
                ts = dr["ts_nv"].ToString().Trim();
            }

            slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // Both trailer cells sit at fixed rows whatever the number of data rows: R_144, paired
            // with C_153, is left empty, and R_146 holds today's date.
            str = string.Format(slHeader, "R", 144, "C", 153, "");
            s.Add(str);
            str = string.Format(slHeader, "R", 146, "R", 146, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            s.Add(str);

            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, s.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3107, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the same single-section, row-40 layout as Save15, but places cells differently
        /// and puts its two trailer cells right after the last data row instead of at fixed rows.
        /// </summary>
        public static bool Save48(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, JalroTra.StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return false;

            string temp = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);
            
            string tempfile = temp + @"\" + file.Name;
            if (System.IO.File.Exists(tempfile))
                System.IO.File.Delete(tempfile);

            List<string> s = new List<string>();
            s.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            s.Add("<Sections Version=\"130\">");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");

            string str;
            string ts = "";
            string ma = "";
            if (data.Rows.Count > 0)
                ts = data.Rows[0]["ts_nv"].ToString().Trim();

            int clm_row = 40;
            int clm_cell = 40;
            //============================================
            string slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            //============TAI SAN=
            foreach (System.Data.DataRow dr in data.Rows)
            {
                // Headings are handled as in Save15: they are matched before the in_ck filter and
                // always advance both counters by one.
                if (dr["chi_tieu"].ToString().Trim() == "NGUỒN VỐN" || dr["chi_tieu"].ToString().Trim() == "Các chỉ tiêu ngoài bảng cân đối kế toán")
                {
                    clm_cell++;
                    clm_row++;
                    continue;
                }

                if (dr["in_ck"].ToString() != "1")
                    continue;

 
                // Code "440" bumps only clm_cell, so that row's CellID skips one number while
                // CellID2 does not.
                if ((ma = dr["ma_so"].ToString().Trim()) == "440")
                    clm_cell++;


                // clm_row is incremented here and again after the row, so it gains two per written
                // row while clm_cell gains one. Trace from 40 and 40: the first three rows are
                // written as P_40/P_41, P_41/P_43 and P_42/P_45.
                clm_row++;

                str = string.Format(slHeader, "P", clm_cell, clm_row, System.Security.SecurityElement.Escape(dr["th_minh"].ToString().Trim()));
                s.Add(str);
                str = string.Format(slHeader, "R", clm_cell, clm_row, NToS(dr["tien"]));
                s.Add(str);
                str = string.Format(slHeader, "W", clm_cell, clm_row, NToS(dr["tien0"]));
                s.Add(str);

                clm_cell++;
                clm_row++;
                ts = dr["ts_nv"].ToString().Trim();
            }

            // The trailer follows the data. The counters are set equal to clm_cell + 1 for an
            // empty R cell, then two further rows down for the date. For example, a loop ending at
            // clm_cell 100 writes R_101 and R_103.
            clm_row = clm_cell = clm_cell + 1;
            str = string.Format(slHeader, "R", clm_cell, clm_row, "");
            s.Add(str);
            clm_row = clm_cell = clm_cell + 2;
            str = string.Format(slHeader, "R", clm_cell, clm_row, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            s.Add(str);

            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, s.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3102, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the older layout for templates ending in "133": three fixed opening sections, a
        /// data section from row 40 with one reserved slot, and trailer cells whose rows depend on
        /// whether StartUp.Mau_bc ends in "A".
        /// </summary>
        public static bool Save133(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, JalroTra.StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return false;

            string temp = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);
            
            string tempfile = temp + @"\" + file.Name;
            if (System.IO.File.Exists(tempfile))
                System.IO.File.Delete(tempfile);

            List<string> s = new List<string>();
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            s.Add("<Sections Version=\"382\">");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // These opening cells carry only ids and empty values; Save133_New writes the same
            // positions with paths and default values.
            s.Add("<Cell CellID=\"G_10\" CellID2=\"H_21\" Encode=\"1\" Value=\"\"/>");
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            s.Add("<Cell CellID=\"D_12\" CellID2=\"C_25\" Encode=\"1\" Value=\"\"/>");
            s.Add("<Cell CellID=\"R_12\" CellID2=\"P_25\" Encode=\"0\" Value=\"\"/>");
            s.Add("<Cell CellID=\"AC_12\" CellID2=\"AC_21\" Encode=\"1\" Value=\"\"/>");
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            s.Add("<Cell CellID=\"D_14\" CellID2=\"D_21\" Encode=\"0\" Value=\"\"/>");
            string str;
            string ts = "";
            string ma = "";
            if (data.Rows.Count > 0)
                ts = data.Rows[0]["ts_nv"].ToString().Trim();

            int clm_row = 40;
            int clm_cell = 40;
            //============================================
            string slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            //============TAI SAN... row 40=
            //Chi tieu 78 (A) ~ 67 (B) : TONG DORSAREL NGUON VON ==> Tong dorsarel 300 TSLN=
            foreach (DataRow dr in data.Rows)
            {
                // The reserved slot is 78 for forms ending in "A" and 67 otherwise. When clm_cell
                // reaches it, the counters advance and the row being iterated is not written at
                // all, whatever its in_ck. That row's data is consumed along with the slot rather
                // than shifted down.
                if (clm_cell == 78 && StartUp.Mau_bc.EndsWith("A"))
                {
                    clm_cell++;
                    clm_row++;
                }
                else if (clm_cell == 67 && !StartUp.Mau_bc.EndsWith("A"))
                {
                    clm_cell++;
                    clm_row++;
                }
                else
                {
                    if (dr["in_ck"].ToString() != "1")
                        continue;

                    // Code "000" leaves an empty grid row, as in Save200. A "000" row arriving
                    // exactly at the reserved slot is consumed by the branch above instead.
                    if ((ma = dr["ma_so"].ToString().Trim()) == "000")
                    {
                        clm_cell++;
                        clm_row++;
                        if (ma == "000")
                            continue;
                    }

                    System.Diagnostics.Debug.WriteLine(string.Format("{0}:{1}={2}", dr["ma_so"], clm_cell, dr["chi_tieu"]));
                    // Column P is written with an empty value here; no note text is taken from the
                    // row.
                    str = string.Format(slHeader, "P", clm_cell, clm_row, "");
                    s.Add(str);
                    str = string.Format(slHeader, "R", clm_cell, clm_row, NToS(dr["tien"]));
                    s.Add(str);
                    str = string.Format(slHeader, "W", clm_cell, clm_row, NToS(dr["tien0"]));
                    s.Add(str);

                    clm_cell++;
                    clm_row++;
                    ts = dr["ts_nv"].ToString().Trim();
                }
            }

            s.Add("</Cells>");
            s.Add("</Section>");

            slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");

            

            // Trailer rows are fixed per form: 107 to 115 for "A" forms and 89 to 97 otherwise.
            // The two StartUp dates go to rows 115 and 97 respectively, paired with K_21 and L_21.
            if (StartUp.Mau_bc.EndsWith("A"))
            {
                str = string.Format(slHeader, "F", 107, "C", 116, "");
                s.Add(str);
                str = string.Format(slHeader, "R", 107, "R", 116, "");
                s.Add(str);

                str = string.Format(slHeader, "F", 109, "K", 116, "");
                s.Add(str);
                str = string.Format(slHeader, "R", 109, "R", 109, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "H", 111, "I",118, "");
                s.Add(str);
                str = string.Format(slHeader, "H", 113, "J", 119, "");
                s.Add(str);


                str = string.Format(slHeader, "F", 115, "K", 21, StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "H", 115, "L", 21, StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);
            }
            else
            {
                str = string.Format(slHeader,"F",89,"C",98,"");
                s.Add(str);
                str = string.Format(slHeader, "R", 89, "R", 98, "");
                s.Add(str);

                str = string.Format(slHeader, "F", 91, "K", 98, "");
                s.Add(str);
                str = string.Format(slHeader, "R", 91, "R", 91, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "H", 93, "I", 100, "");
                s.Add(str);
                str = string.Format(slHeader, "H", 95, "J", 101,"");
                s.Add(str);


                str = string.Format(slHeader, "F", 97, "K", 21, StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);

                str = string.Format(slHeader, "H", 97, "L", 21, StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                s.Add(str);
            }

            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, s.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3107, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the version-2 form of the "133" layout. It has the same sections, slot rules and
        /// trailer rows as Save133, but every data and trailer cell carries a Controltype and a
        /// Path built from ma_so, and the file opens with an XML declaration.
        /// </summary>
        public static bool Save133_New(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, JalroTra.StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return false;

            string temp = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);

            string tempfile = temp + @"\" + file.Name;
            if (System.IO.File.Exists(tempfile))
                System.IO.File.Delete(tempfile);

            List<string> s = new List<string>();
            // The declaration names utf-8, which matches the Encoding.UTF8 used when the lines are
            // written.
            s.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\"[]>");
            s.Add("<Sections Version=\"4.0.7\">");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            s.Add("<Cell CellID=\"G_10\" CellID2=\"H_21\" Encode=\"1\" Value=\"0\"/>");
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // The audit flag and code cells default to "False" and empty, and the R_12 cell links
            // to AC_12 through SelectedValue.
            s.Add("<Cell CellID=\"D_12\" CellID2=\"C_25\" Encode=\"1\" Value=\"False\" Controltype=\"2\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/bctcDaKiemToan\" MaxLen=\"2\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            s.Add("<Cell CellID=\"R_12\" CellID2=\"P_25\" Encode=\"0\" Value=\"\" Controltype=\"53\" SelectedValue=\"AC_12\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tenYKienKToan\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            s.Add("<Cell CellID=\"AC_12\" CellID2=\"AC_21\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maYKienKToan\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            // D_20 is written with an empty CellID2, so only its CellID places it.
            s.Add("<Cell CellID=\"D_20\" CellID2=\"\" Controltype=\"2\" Path=\"D20\" Encode=\"0\" Value=\"False\" />");
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // D_14 pairs with D_21 on "A" forms and has an empty CellID2 on the others.
            if (StartUp.Mau_bc.EndsWith("A"))            
                s.Add("<Cell CellID=\"D_14\" CellID2=\"D_21\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"path_null_100\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"0\" />");            
            else
                s.Add("<Cell CellID=\"D_14\" CellID2=\"\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"path_null_100\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"0\" />");
            string str;
            string ts = "";
            string ma = "";
            if (data.Rows.Count > 0)
                ts = data.Rows[0]["ts_nv"].ToString().Trim();

            int clm_row = 40;
            int clm_cell = 40;
            //============================================
            string slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            string slcol1 = "<Cell CellID=\"P_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThuyetMinh/ct{2}\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
            string slcol2 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoCuoiNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8851100\" />";
            string slcol3 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/SoDauNam/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8851100\" />";
            //============TAI SAN... row 40=
            //Chi tieu 78 (A) ~ 67 (B) : TONG DORSAREL NGUON VON ==> Tong dorsarel 300 TSLN=
            foreach (DataRow dr in data.Rows)
            {
                // The reserved slot at 78 or 67 consumes the current row without writing it,
                // exactly as in Save133, so both writers place the same rows on the same grid
                // lines.
                if (clm_cell == 78 && StartUp.Mau_bc.EndsWith("A"))
                {
                    clm_cell++;
                    clm_row++;
                }
                else if (clm_cell == 67 && !StartUp.Mau_bc.EndsWith("A"))
                {
                    clm_cell++;
                    clm_row++;
                }
                else
                {
                    if (dr["in_ck"].ToString() != "1")
                        continue;

                    if ((ma = dr["ma_so"].ToString().Trim()) == "000")
                    {
                        clm_cell++;
                        clm_row++;
                        if (ma == "000")
                            continue;
                    }

                    System.Diagnostics.Debug.WriteLine(string.Format("{0}:{1}={2}", dr["ma_so"], clm_cell, dr["chi_tieu"]));
                    //Connect data_version 2
                    // cell 1
                    str = string.Format(slcol1, clm_cell, clm_row, dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    //cell 2
                    str = string.Format(slcol2, clm_cell, clm_row, NToS(dr["tien"]), dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);
                    //cell 3
                    str = string.Format(slcol3, clm_cell, clm_row, NToS(dr["tien0"]), dr["ma_so"].ToString().Trim().ToLower());
                    s.Add(str);

                    clm_cell++;
                    clm_row++;
                    ts = dr["ts_nv"].ToString().Trim();
                }
            }

            s.Add("</Cells>");
            s.Add("</Section>");

            slHeader = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";

            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");



            // The trailer uses the same positions as Save133 for each form, now with paths. The
            // two StartUp dates are formatted like today's date.
            if (StartUp.Mau_bc.EndsWith("A"))
            {
                // clm_col1
                s.Add(string.Format("<Cell CellID=\"F_107\" CellID2=\"C_116\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col2
                s.Add(string.Format("<Cell CellID=\"R_107\" CellID2=\"R_116\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDienTheoPhapLuat\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col3
                s.Add(string.Format("<Cell CellID=\"F_109\" CellID2=\"K_116\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/keToanTruong\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col4
                s.Add(string.Format("<Cell CellID=\"R_109\" CellID2=\"R_109\" Encode=\"1\" Value=\"{0}\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLap\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                // clm_col5
                s.Add(string.Format("<Cell CellID=\"H_111\" CellID2=\"I_118\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"H111\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col6
                s.Add(string.Format("<Cell CellID=\"H_113\" CellID2=\"J_119\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"H113\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                // clm_col7
                s.Add(string.Format("<Cell CellID=\"F_115\" CellID2=\"K_21\" Encode=\"1\" Controltype=\"0\" Path=\"F115\" Value=\"{0}\" />", StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));                
                // clm_col8
                s.Add(string.Format("<Cell CellID=\"H_115\" CellID2=\"L_21\" Encode=\"1\" Controltype=\"0\" Path=\"H115\" Value=\"{0}\" />", StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
            }
            else
            {
                s.Add(string.Format("<Cell CellID=\"F_89\" CellID2=\"C_98\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                s.Add(string.Format("<Cell CellID=\"R_89\" CellID2=\"R_98\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDienTheoPhapLuat\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                s.Add(string.Format("<Cell CellID=\"F_91\" CellID2=\"K_98\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/keToanTruong\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                s.Add(string.Format("<Cell CellID=\"R_91\" CellID2=\"R_91\" Encode=\"1\" Value=\"{0}\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLap\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                s.Add(string.Format("<Cell CellID=\"H_93\" CellID2=\"I_100\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"H93\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                s.Add(string.Format("<Cell CellID=\"H_95\" CellID2=\"J_101\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"H95\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />"));
                s.Add(string.Format("<Cell CellID=\"F_97\" CellID2=\"K_21\" Encode=\"1\" Controltype=\"0\" Path=\"F97\" Value=\"{0}\" />", StartUp.dNgay_ct1.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
                s.Add(string.Format("<Cell CellID=\"H_97\" CellID2=\"L_21\" Encode=\"1\" Controltype=\"0\" Path=\"H97\" Value=\"{0}\" />", StartUp.Ngay_ct.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))));
            }

            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, s.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3107, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, JalroTra.StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Turns an amount into whole-number text for a Value attribute. Null and DBNull both
        /// become "0".
        /// </summary>
        private static object NToS(object value)
        {
            if (value == null || value == DBNull.Value)
                return "0";

            // The cast unboxes, so value must be a boxed decimal; any other boxed type, even an
            // int, throws InvalidCastException. Format "0" rounds to an integer without
            // separators, for example 1234.4 gives "1234" and -56.7 gives "-57".
            return ((decimal)value).ToString("0");
        }
    }
}
