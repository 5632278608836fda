/*
 * Writes account-balance rows from a DataTable to a UTF-8 XML cell file. Save133 asks before
 * overwriting, builds every line in memory and then writes them in one call. Each row whose in_ck
 * is "1" produces six cells: opening debit and credit, period debit and credit, closing debit and
 * credit. Each cell ID carries a counter that starts at 40 and advances on every row, so cell
 * positions follow row order. StartUp.M_VERSION_HTKK "2" selects templates that carry paths and
 * value ranges; any other value selects the short template. Save forwards its arguments to Save133
 * unchanged.
 */
using JalroTra;
using SmErrorLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;

namespace Glcd1133
{
    public class HTKKTT133
    {
        #region "PUBLIC FUNCTION"

        /// <summary>
        /// Returns false when the user declines to overwrite, when the write throws, or when the
        /// file is absent afterwards. It returns true only after a completed write.
        /// </summary>
        public static bool Save133(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                // Only a No answer stops here; any other result goes on and overwrites the file.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo file = new FileInfo(fileName);
            string tempFile = tempPath + "\\" + file.Name;
            if (File.Exists(tempFile))
                File.Delete(tempFile);

            // Lines are gathered first and written in a single call, so nothing touches the target
            // file until the whole list is built.
            List<string> input = new List<string>();
            input.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            input.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            input.Add("<Sections Version=\"382\">");
            input.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            input.Add("<Cells>");

            // Version "2" writes C_34 as a control-type 2 cell with Value False; other versions
            // write it with an empty value.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                input.Add("<Cell CellID=\"C_34\" CellID2=\"\" Controltype=\"2\" Path=\"D34\" Encode=\"0\" Value=\"False\" />");
            else
                input.Add("<Cell CellID=\"C_34\" CellID2=\"C_34\" Encode=\"0\" Value=\"\"/>");


            string line;
            // Both counters start at 40 and always advance together, so the n-th row counted from
            // zero uses 40+n in both cell IDs; the third row, for example, writes P_42 and R_42.
            int iLinhQuan = 40;
            int iTaiKhoan = 40;

            // {0} and {2} take column letters, {1} and {3} take the two counters, and {4} takes
            // the value.
            string mes1HTKK3 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            string mes1HTKK2 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\" Controltype=\"{5}\"/>";

            // {0} and {1} are the counters, {2} is the value and {3} is the account code placed in
            // the path as ct{3}. Opening and period cells have MinValue 0, while the closing cells
            // below also accept negatives.
            string nodk = "<Cell CellID=\"P_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string codk = "<Cell CellID=\"T_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string pslinhquan = "<Cell CellID=\"X_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string coPsLinhQuan = "<Cell CellID=\"AB_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string noLinhQuanck = "<Cell CellID=\"AF_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/No/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string coLinhQuanck = "<Cell CellID=\"AK_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";

            // These are the same six cells for the total row, each with the fixed tongDorsarel
            // path.
            string nodkTk = "<Cell CellID=\"P_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string codkTk = "<Cell CellID=\"T_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string psLinhQuanTk = "<Cell CellID=\"X_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string coPsLinhQuanTk = "<Cell CellID=\"AB_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string noLinhQuanckTk = "<Cell CellID=\"AF_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            string coLinhQuanckTk = "<Cell CellID=\"AK_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";

            // This is the index of the last row, which in version "2" is written as the grand
            // total under the tongDorsarel paths. On an empty table it is -1, the loop never runs, and
            // the file holds only the wrapper and the C_34 cell.
            int rowCount = data.Rows.Count - 1;
            string taiKhoan;
            foreach (DataRow rData in data.Rows)
            {
                taiKhoan = string.Empty;
                if (iLinhQuan == 94) taiKhoan = rData["tk"].ToString();

                // A row whose in_ck is not "1" writes nothing but still advances both counters. If
                // row 0 is skipped, row 1 writes at 41, leaving 40 unused.
                if (rData["in_ck"].ToString() != "1")
                {
                    iLinhQuan++;
                    iTaiKhoan++;
                    continue;
                }

                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // The comparison is by DataRow reference, so only the last row takes the total
                    // templates, even if another row holds the same values.
                    if (rData == data.Rows[rowCount]) //giá trị tổng
                    {
                        // The tongDorsarel templates have no {3} placeholder, so the account code
                        // passed here is ignored.
                        line = string.Format(nodkTk, iLinhQuan, iTaiKhoan, NToS(rData["no_dk"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(codkTk, iLinhQuan, iTaiKhoan, NToS(rData["co_dk"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(psLinhQuanTk, iLinhQuan, iTaiKhoan, NToS(rData["ps_no"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(coPsLinhQuanTk, iLinhQuan, iTaiKhoan, NToS(rData["ps_co"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(noLinhQuanckTk, iLinhQuan, iTaiKhoan, NToS(rData["no_ck"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(coLinhQuanckTk, iLinhQuan, iTaiKhoan, NToS(rData["co_ck"]), rData["tk"].ToString().Trim());
                        input.Add(line);
                    }
                    else
                    {
                        line = string.Format(nodk, iLinhQuan, iTaiKhoan, NToS(rData["no_dk"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(codk, iLinhQuan, iTaiKhoan, NToS(rData["co_dk"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(pslinhquan, iLinhQuan, iTaiKhoan, NToS(rData["ps_no"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(coPsLinhQuan, iLinhQuan, iTaiKhoan, NToS(rData["ps_co"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(noLinhQuanck, iLinhQuan, iTaiKhoan, NToS(rData["no_ck"]), rData["tk"].ToString().Trim());
                        input.Add(line);

                        line = string.Format(coLinhQuanck, iLinhQuan, iTaiKhoan, NToS(rData["co_ck"]), rData["tk"].ToString().Trim());
                        input.Add(line);
                    }
                }
                else
                {
                    // Cell IDs join a column letter and a counter; the first row's opening debit
                    // becomes P_40 with R_40.
                    line = string.Format(mes1HTKK3, "P", iLinhQuan, "R", iTaiKhoan, NToS(rData["no_dk"]));
                    input.Add(line);

                    line = string.Format(mes1HTKK3, "T", iLinhQuan, "V", iTaiKhoan, NToS(rData["co_dk"]));
                    input.Add(line);

                    line = string.Format(mes1HTKK3, "X", iLinhQuan, "Z", iTaiKhoan, NToS(rData["ps_no"]));
                    input.Add(line);

                    line = string.Format(mes1HTKK3, "AB", iLinhQuan, "AD", iTaiKhoan, NToS(rData["ps_co"]));
                    input.Add(line);

                    line = string.Format(mes1HTKK3, "AF", iLinhQuan, "AH", iTaiKhoan, NToS(rData["no_ck"]));
                    input.Add(line);

                    line = string.Format(mes1HTKK3, "AK", iLinhQuan, "AM", iTaiKhoan, NToS(rData["co_ck"]));
                    input.Add(line);
                }

                // The counters advance after each written row as well, matching the skip branch,
                // so every row consumes exactly one position.
                iLinhQuan++;
                iTaiKhoan++;
            }

            // These close the Cells, Section and Sections elements opened before the loop, in
            // reverse order.
            input.Add("</Cells>");
            input.Add("</Section>");
            input.Add("</Sections>");
            try
            {
                try
                {
                    // Any exception from the write, such as a missing directory, is caught here,
                    // reported as a path error, and returns false.
                    File.WriteAllLines(fileName, input.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // A file that is still absent after a write that did not throw is also treated as
                // a failure.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the inner block, including one from a message box, are logged
                // here and turn into false.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region "PRIVATE FUNCTION"
        private static decimal GetValue(DataTable tbl, string column, string tk)
        {
            return 0;
        }
        /// <summary>
        /// Null and DBNull become "0". Any other value must be a boxed decimal, and it is rounded
        /// to a whole number with its sign kept, so 1234.56 gives "1235" and -7.2 gives "-7". The
        /// loop calls this outside the try, so a failed cast reaches the caller.
        /// </summary>
        static object NToS(object value)
        {
            if (value == null || value == DBNull.Value) return "0";
            return ((decimal)value).ToString("0");
        }

        #endregion
        
        /// <summary>
        /// Gives callers a second name for Save133 with the same arguments and the same result.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            return Save133(fileName, data);
        }
    }
}
