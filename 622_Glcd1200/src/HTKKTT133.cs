/*
 * Writes each row's six amounts (no_dk, co_dk, ps_no, ps_co, no_ck, co_ck) as XML Cell elements
 * inside a Sections/Section/Cells wrapper. Save dispatches on Gltcd1F4.Mau and handles only
 * templates whose code contains 133; for any other it returns false with no message. Save133
 * builds the document line by line in memory, choosing between two cell layouts by
 * StartUp.M_VERSION_HTKK, then writes it in one call as UTF-8. Each failure path shows a message
 * or logs and returns false, so the calling dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using JalroTra;
using SmErrorLib;

namespace Glcd1200
{
    public class HTKKTT133
    {
        public static bool Save133(String fileName, DataTable data)
        {
            //Khởi tạo gia tri cho xml
            if (File.Exists(fileName))
            {
                // The default answer is No; declining returns false before anything is written,
                // leaving the existing file untouched.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            string Temp = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            // Any file with the same name in the Temp folder is deleted; the export itself is
            // written to fileName, not there.
            var fileFullName = Temp + "\\" + fi.Name;

            if (File.Exists(fileFullName))
                File.Delete(fileFullName);

            var lines = new List<string>();

            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"382\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // The C_34 header cell differs by version: version "2" gets a cell with Controltype 2,
            // Path D34 and Value False, while older versions get a plain cell with an empty value.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                lines.Add("<Cell CellID=\"C_34\" CellID2=\"\" Controltype=\"2\" Path=\"D34\" Encode=\"0\" Value=\"False\" />");
            else
                lines.Add("<Cell CellID=\"C_34\" CellID2=\"C_34\" Encode=\"0\" Value=\"\"/>");
            String readString;
            // Cell numbers start at 40 and advance once per data row, skipped or not, so a row's
            // cells match its position: the third row (index 2) writes P_42/R_42 even when an
            // earlier row was skipped.
            int iCol = 40;
            int iRow = 40;
            // add dữ liệu vô
            var regex = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // The version 2 patterns fix the column letters and add a path ending in ct plus the
            // account code, with value bounds. Closing balances (regex6, regex7) allow negative
            // values, while the others have a minimum of 0.
            var regex2 = "<Cell CellID=\"P_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            var regex3 = "<Cell CellID=\"T_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            var regex4 = "<Cell CellID=\"X_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            var regex5 = "<Cell CellID=\"AB_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            var regex6 = "<Cell CellID=\"AF_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/No/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            var regex7 = "<Cell CellID=\"AK_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";


            foreach (DataRow dr in data.Rows)
            {
                // Rows whose in_ck is not "1" write nothing but still use up a cell number.
                if (dr["in_ck"].ToString() != "1")
                {
                    iCol++;
                    iRow++;
                    continue;
                }
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    readString = string.Format(regex2, iCol, iRow, NToS(dr["no_dk"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);

                    readString = string.Format(regex3, iCol, iRow, NToS(dr["co_dk"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);

                    readString = string.Format(regex4, iCol, iRow, NToS(dr["ps_no"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);

                    readString = string.Format(regex5, iCol, iRow, NToS(dr["ps_co"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);

                    readString = string.Format(regex6, iCol, iRow, NToS(dr["no_ck"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);

                    readString = string.Format(regex7, iCol, iRow, NToS(dr["co_ck"]), dr["tk"].ToString().Trim());
                    lines.Add(readString);
                }
                else
                {
                    // The older layout passes the column letter pair as arguments, e.g. P/R for
                    // no_dk, giving CellID P_40 and CellID2 R_40 for the first row.
                    readString = string.Format(regex, "P", iCol, "R", iRow, NToS(dr["no_dk"]));
                    lines.Add(readString);

                    readString = string.Format(regex, "T", iCol, "V", iRow, NToS(dr["co_dk"]));
                    lines.Add(readString);

                    readString = string.Format(regex, "X", iCol, "Z", iRow, NToS(dr["ps_no"]));
                    lines.Add(readString);

                    readString = string.Format(regex, "AB", iCol, "AD", iRow, NToS(dr["ps_co"]));
                    lines.Add(readString);

                    readString = string.Format(regex, "AF", iCol, "AH", iRow, NToS(dr["no_ck"]));
                    lines.Add(readString);

                    readString = string.Format(regex, "AK", iCol, "AM", iRow, NToS(dr["co_ck"]));
                    lines.Add(readString);
                }
                iCol++;
                iRow++;
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            try
            {
                try
                {
                    // write out to file
                    System.IO.File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    // Any exception from the write lands here and is reported as a missing path.
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // Confirms the file is present after writing before reporting success.
                if (!System.IO.File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // The outer handler logs anything thrown outside the write, such as from the
                // existence check.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        public static bool Save(String fileName, DataTable data)
        {
            if (Gltcd1F4.Mau.Contains("133")) return Save133(fileName, data);
            return false;
        }
        private static decimal GetValue(DataTable tbl, string column, string tk)
        {
            return 0;
        }
        private static object NToS(object value)
        {
            // Missing values become "0"; other values must be decimal for the cast and are
            // formatted without decimals, e.g. 1234.7 becomes "1235".
            if (value == null || value == DBNull.Value)
                return "0";
            else
                return ((decimal)value).ToString("0");
        }
    }
}
