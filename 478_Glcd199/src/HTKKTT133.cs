/*
 * Writes a DataTable of account amounts to a file as an XML list of cells inside Sections, Section
 * and Cells elements, with six value cells for each flagged row. Save passes straight through to
 * Save133. Save133 asks before overwriting, removes a same-named file from the Temp folder, builds
 * every line in memory and then writes them in one call. The cell layout depends on the shared
 * StartUp.M_VERSION_HTKK setting. Versions "2" and "3" get cells with a Path built from the row's
 * tk, and any other value gets plain cell IDs. NToS turns each amount into a whole-number string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using JalroTra;
using SmErrorLib;

namespace Glcd199
{
    /// <summary>
    /// Holds only static members and keeps no state between calls.
    /// </summary>
    public class HTKKTT133
    {

        #region Save Method

        /// <summary>
        /// Lưu file cho Quyết toán 199 về máy (dùng chung)
        /// </summary>
        /// <param name="fileName">Tên file lưu</param>
        /// <param name="data">Data lưu file</param>
        /// <returns>True/False</returns>
        public static bool Save133(string fileName, DataTable data)
        {
            //Nếu file tồn tại yêu cầu ghi đè hay không
            if (File.Exists(fileName))
            {
                // Choosing No, which is also the default button, returns false before anything is
                // written or deleted.
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No)
                    return false;
            }

            //Xóa file cùng tên trong thư mục Temp
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            // Only the file name part of fileName is used, so a target of D:\out\a.xml removes
            // a.xml from the Temp folder, not the target itself.
            FileInfo fileInfo = new FileInfo(fileName);
            var strTempPath = tempPath + "\\" + fileInfo.Name;
            if (File.Exists(strTempPath))
                File.Delete(strTempPath);

            //Tạo nội dung file
            var lstHtmlText = new List<string>();
            lstHtmlText.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lstHtmlText.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lstHtmlText.Add("<Sections Version=\"382\">");
            lstHtmlText.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lstHtmlText.Add("<Cells>");
            // The version is compared after trimming, so " 3 " also matches. The same test at 81
            // picks the per-row templates, so both places must change together.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                lstHtmlText.Add("<Cell CellID=\"C_34\" CellID2=\"\" Controltype=\"2\" Path=\"D34\" Encode=\"0\" Value=\"False\" />");
            else
                lstHtmlText.Add("<Cell CellID=\"C_34\" CellID2=\"C_34\" Encode=\"0\" Value=\"\"/>");

            //Fill Data
            string strLine;
            // count and rc both start at 40 and always step together, so the two numbers in every
            // cell ID are equal and the first table row is written as row 40.
            int count = 40;
            int rc = 40;
            // {0} and {2} take column letters, {1} and {3} take the row number, and {4} takes the
            // value.
            const string htmlLine1 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";		
            // The six ct templates differ only in column letters and Path. {3} receives the row's
            // trimmed tk, so each account gets its own Path element. Opening and in-period
            // templates set MinValue 0, while the closing ones allow negatives.
            const string htmlLiner = "<Cell CellID=\"P_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinec = "<Cell CellID=\"T_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
           const string htmlLineps_dk = "<Cell CellID=\"X_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/No/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLineps_ck = "<Cell CellID=\"AB_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinecuoiky_dk = "<Cell CellID=\"AF_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/No/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinecuoiky_ck = "<Cell CellID=\"AK_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/Co/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";


            // The total templates have no {3}. The tk passed to them below is an extra argument
            // that string.Format ignores.
            const string htmlLinerTotal = "<Cell CellID=\"P_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinecTotal = "<Cell CellID=\"T_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuDauKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
           const string htmlLineps_dkTotal = "<Cell CellID=\"X_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLineps_ckTotal = "<Cell CellID=\"AB_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoPhatSinhTrongKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinecuoiky_dkTotal = "<Cell CellID=\"AF_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/No/tongDorsarel\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            const string htmlLinecuoiky_ckTotal = "<Cell CellID=\"AK_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_CDTK/SoDuCuoiKy/Co/tongDorsarel\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"8855111\" />";
            // For an empty table this is -1, but the loop body never runs, so data.Rows[-1] is
            // never read.
            int count_row=data.Rows.Count-1;
            foreach (DataRow dr in data.Rows)
            {
                // in_ck is compared as text, so a DBNull value gives "" and the row is skipped.
                // Skipped rows still advance both counters, which keeps each row's position: if
                // row 0 is skipped, row 1 is written as row 41.
                if (dr["in_ck"].ToString() != "1")
                {
                    count++;
                    rc++;
                    continue;
                }
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // For versions 2 and 3 the last table row is written to the tongDorsarel (total)
                    // paths instead of ct{tk}. This only happens if that row is itself flagged. If
                    // it is not, no total cells are written. The comparison is by row reference,
                    // not by content.
                    if (dr == data.Rows[count_row])
                    {
                        strLine = string.Format(htmlLinerTotal, count, rc, NToS(dr["no_dk"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                        strLine = string.Format(htmlLinecTotal, count, rc, NToS(dr["co_dk"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                        strLine = string.Format(htmlLineps_dkTotal, count, rc, NToS(dr["ps_no"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                        strLine = string.Format(htmlLineps_ckTotal, count, rc, NToS(dr["ps_co"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                        strLine = string.Format(htmlLinecuoiky_dkTotal, count, rc, NToS(dr["no_ck"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                        strLine = string.Format(htmlLinecuoiky_ckTotal, count, rc, NToS(dr["co_ck"]), dr["tk"].ToString().Trim());
                        lstHtmlText.Add(strLine);
                    }
                    else
                    {
                    // Per-account cells are written in the same order as the total branch: no_dk,
                    // co_dk, ps_no, ps_co, no_ck, co_ck.
                    strLine = string.Format(htmlLiner, count, rc, NToS(dr["no_dk"]),dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLinec, count, rc,  NToS(dr["co_dk"]), dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLineps_dk, count, rc, NToS(dr["ps_no"]), dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLineps_ck, count, rc,  NToS(dr["ps_co"]), dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLinecuoiky_dk, count, rc, NToS(dr["no_ck"]), dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLinecuoiky_ck, count, rc,  NToS(dr["co_ck"]), dr["tk"].ToString().Trim());
                    lstHtmlText.Add(strLine);
                }
                }
                else
                {
                    // Other versions write the same six amounts through htmlLine1 with the column
                    // letters passed in. These cells carry no Path, control type or limits. The
                    // third table row, for example, gives CellID "P_42" and CellID2 "R_42".
                    strLine = string.Format(htmlLine1, "P", count, "R", rc, NToS(dr["no_dk"]));
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLine1, "T", count, "V", rc, NToS(dr["co_dk"]));
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLine1, "X", count, "Z", rc, NToS(dr["ps_no"]));
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLine1, "AB", count, "AD", rc, NToS(dr["ps_co"]));
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLine1, "AF", count, "AH", rc, NToS(dr["no_ck"]));
                    lstHtmlText.Add(strLine);
                    strLine = string.Format(htmlLine1, "AK", count, "AM", rc, NToS(dr["co_ck"]));
                    lstHtmlText.Add(strLine);
                }
                // These increments run only after a written row, because the skip branch does its
                // own increment before continue.
                count++;
                rc++;
            }          


            // These closing tags must match the three elements opened before the cell list.
            lstHtmlText.Add("</Cells>");
            lstHtmlText.Add("</Section>");
            lstHtmlText.Add("</Sections>");

            //GHI
            try
            {
                // The outer try covers only the write and the checks. Exceptions raised while
                // building the lines, such as from NToS or File.Delete, reach the caller.
                try
                {
                    // Writes all lines in one call, replacing any existing file. Encoding.UTF8
                    // writes a byte order mark first.
                    File.WriteAllLines(fileName, lstHtmlText.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    // Any write failure, whatever its cause, is reported with this one message and
                    // returns false.
                    ExMessageBox.Show(3107, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // A second check after the write. A missing file is reported with a different
                // message id than a failed write.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                // Unexpected errors are logged rather than shown, and the result is false either
                // way.
                ErrorLog.CatchMessage(exception);
                return false;
            }
        }

        /// <summary>
        /// Gives the same behaviour and result as Save133.
        /// </summary>
        public static bool Save(string fileName, DataTable data){
            return Save133(fileName, data);
        }

        private static decimal GetValue(DataTable tbl, string column, string tk)
        {
                return 0;
        }

        /// <summary>
        /// Unboxing needs a boxed decimal, so a column holding another numeric type throws
        /// InvalidCastException. Format "0" drops the decimals with rounding: 1234.56 gives "1235",
        /// and null or DBNull gives "0". The result is typed object but is a string in both cases.
        /// </summary>
        private static object NToS(object value )
        {
            
            return (value == null || value == DBNull.Value) ? "0" : ((decimal)value).ToString("0");
        }

        #endregion

    }
}
