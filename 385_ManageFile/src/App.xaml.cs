/*
 * Holds application-wide state and shared helpers. On startup it makes sure the per-user registry
 * key exists with ten string values, then shows the login dialog modally. The login or browse
 * window later fills M_Connect_String. The static helpers stand alone: a file's MD5 hex digest, a
 * whole-file byte read, a report template path built from a data row, an array copy without one
 * element, and a DataTable export to an Excel workbook.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Infragistics.Excel;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// Starts empty; FrmLogin combines it with its settings file name, so while empty that file
        /// resolves against the current working directory.
        /// </summary>
        public static string M_Path = string.Empty;
        /// <summary>
        /// Built by FrmLogin or FrmBrowse from the user's entries, including the password.
        /// </summary>
        public static string M_Connect_String = string.Empty;
        public static DataTable tbFile = new DataTable();
        public static DataTable tbConnection = new DataTable();
        public static string[] CryptoDotfuscatorSpecial = new string[] { "CALBEVAN.EXE" };

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Fast\\ManageFile", true);
            if (regkey == null)
            {
                // First run: create the key and seed every expected value as an empty string.
                regkey = Registry.CurrentUser.CreateSubKey("Software\\Fast\\ManageFile", RegistryKeyPermissionCheck.ReadWriteSubTree);
                // If the key cannot be created, startup stops here and the login dialog is never
                // shown.
                if (regkey == null) return;
                regkey.SetValue("start_up", "", RegistryValueKind.String);
                regkey.SetValue("is_zip", "", RegistryValueKind.String);
                regkey.SetValue("is_obfuscator", "", RegistryValueKind.String);
                regkey.SetValue("pathFileObfuscator", "", RegistryValueKind.String);
                regkey.SetValue("workingFolder", "", RegistryValueKind.String);
                regkey.SetValue("reportFolder", "", RegistryValueKind.String);
                regkey.SetValue("server", "", RegistryValueKind.String);
                regkey.SetValue("database", "", RegistryValueKind.String);
                regkey.SetValue("username", "", RegistryValueKind.String);
                regkey.SetValue("lstDataSource", "", RegistryValueKind.String);
            }
            else
            {
                // Existing key: add only the absent names, so values already stored are kept.
                string[] values = regkey.GetValueNames();
                if (!values.Contains("start_up")) regkey.SetValue("start_up", "", RegistryValueKind.String);
                if (!values.Contains("is_zip"))  regkey.SetValue("is_zip", "", RegistryValueKind.String);
                if (!values.Contains("is_obfuscator")) regkey.SetValue("is_obfuscator", "", RegistryValueKind.String);
                if (!values.Contains("pathFileObfuscator")) regkey.SetValue("pathFileObfuscator", "", RegistryValueKind.String);
                if (!values.Contains("workingFolder")) regkey.SetValue("workingFolder", "", RegistryValueKind.String);
                if (!values.Contains("reportFolder")) regkey.SetValue("reportFolder", "", RegistryValueKind.String);
                if (!values.Contains("server")) regkey.SetValue("server", "", RegistryValueKind.String);
                if (!values.Contains("database")) regkey.SetValue("database", "", RegistryValueKind.String);
                if (!values.Contains("username")) regkey.SetValue("username", "", RegistryValueKind.String);
                if (!values.Contains("lstDataSource")) regkey.SetValue("lstDataSource", "", RegistryValueKind.String);
            }
            regkey.Close();
            // ShowDialog blocks this handler until the login window closes, and FrmLogin in turn
            // runs the main window modally.
            FrmLogin frmlogin = new FrmLogin();
            frmlogin.ShowDialog();
        }

        /// <summary>
        /// Returns the 16-byte digest as 32 lowercase hex characters, two per byte through x2 (a
        /// byte of 10 becomes 0a); errors opening the file reach the caller.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            // Stays null if opening or reading fails, so callers must check for null; the error is
            // only shown in a message box.
            byte[] aBytes = null;
            try
            {
                FileStream fsBinIn = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader binReader = new BinaryReader(fsBinIn);
                aBytes = binReader.ReadBytes((int)fsBinIn.Length);
                binReader.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return aBytes;
        }

        /// <summary>
        /// Builds a relative path from the trimmed mau, lan and report columns, or returns an empty
        /// string if any is empty. Example: mau VND, lan 1, report R01 give Report\VND\E\R01.repx.
        /// </summary>
        public static string GetPathTemplateReport(DataRow currentRecord)
        {
            string pathReport = "Report\\";
            string mau = currentRecord["mau"].ToString().Trim();
            string lan = currentRecord["lan"].ToString().Trim();
            string report = currentRecord["report"].ToString().Trim();

            if (!string.IsNullOrEmpty(lan) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(report))
            {
                // Each of mau and lan accepts a text label or a numeric code; an unrecognised
                // value adds no folder, giving a shorter path rather than an error.
                if (mau.Equals("VND") || mau.Equals("0")) pathReport += "VND\\";
                else if (mau.Equals("Ngoại tệ") || mau.Equals("1")) pathReport += "NT\\";

                if (lan.Equals("Việt - Anh") || lan.Equals("2")) pathReport += "B\\";
                else if (lan.Equals("Anh") || lan.Equals("1")) pathReport += "E\\";
                else if (lan.Equals("Việt") || lan.Equals("0")) pathReport += "V\\";

                pathReport += report.Insert(report.Length, ".repx");
                return pathReport;
            }
            return "";
        }

        /// <summary>
        /// Returns a new array one shorter and leaves source unchanged; source must be non-empty
        /// and index inside it. Example: length 5, index 2 copies elements 0-1, then elements 3-4
        /// into positions 2-3.
        /// </summary>
        public static T[] RemoveAt<T>(T[] source, int index)
        {
            T[] dest = new T[source.Length - 1];
            // These guards skip a copy when nothing lies before index (index 0) or after it (last
            // index).
            if (index > 0)
                Array.Copy(source, 0, dest, 0, index);
            if (index < source.Length - 1)
                Array.Copy(source, index + 1, dest, index, source.Length - index - 1);
            return dest;
        }

        /// <summary>
        /// fields is a semicolon-separated list of column:header:width specs; Name:Full name:50
        /// fills a column from tb's Name column under the header Full name, 2000 units wide.
        /// Returns false on failures outside the per-cell copy, such as a spec with fewer than
        /// three parts or a non-numeric width.
        /// </summary>
        public static bool ExportToExcel(DataTable tb,
            string fields, string title, string filename)
        {
            try
            {
                Workbook book = new Workbook();
                Worksheet sheet;
                int beginRow = 3;
                int beginCol = 1;
                string[] strFields = fields.Split(';');
                sheet = book.Worksheets.Add("Sheet1");
                // The title spans rows 1-2 over one column per spec, starting at column 1, so row
                // 0 and column 0 stay empty.
                WorksheetMergedCellsRegion region =
                          sheet.MergedCellsRegions.Add(1, 1, 2, strFields.Length);
                region.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                region.CellFormat.Font.Italic = ExcelDefaultableBoolean.False;
                region.CellFormat.VerticalAlignment = VerticalCellAlignment.Center;
                region.Value = title;
                region.CellFormat.Font.Height = 2000;
                int rowCount = tb.Rows.Count;
                foreach (string field in strFields)
                {
                    string[] sFields = field.Split(':');
                    sheet.Rows[beginRow].Cells[beginCol].CellFormat.Alignment =
                       HorizontalCellAlignment.Center;

                    sheet.Columns[beginCol].Width = int.Parse(sFields[2]) * 40;
                    sheet.Rows[beginRow].Cells[beginCol].Value = sFields[1];
                    // The post-increment moves beginRow to 4, so data row k lands at 4 + k, just
                    // below the header.
                    sheet.Rows[beginRow++].Cells[beginCol].CellFormat.Font.Color
                             = System.Drawing.Color.Blue;
                    for (int k = 0; k < rowCount; k++)
                    {
                        try
                        {
                            // A failure for one cell, such as a field name missing from tb, is
                            // swallowed and leaves that cell blank while the export goes on.
                            sheet.Rows[beginRow + k].Cells[beginCol].Value = string.IsNullOrEmpty(tb.Rows[k][sFields[0]].ToString()) ? "" : tb.Rows[k][sFields[0]].ToString();
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                    beginCol++;
                    beginRow = 3;
                }
                book.Save(filename);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
