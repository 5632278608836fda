// Written for 028_Gltcc99 from its twin 626_Gltcc200/src/GltccF4.cs (the HTKK export window its StartUp opens on F4; no part of Gltcc99 holds it; it reads the same StartUp members).
// It stays a copy rather than a reference to 626's: it reads Gltcc99's StartUp (dtGltcc, K_XML, M_TT_QD, M_MAU_TT_QD,
// M_VERSION_HTKK, _ngay_ct1/2, M_ma_nt0), and 626's reads Gltcc200's.
#define DEBUG
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using System.Text;

namespace Gltcc99
{
    /// <summary>
    /// Interaction logic for GltccF4.xaml
    /// </summary>
    public partial class GltccF4
    {
        /// <summary>
        /// The window reads its figures from StartUp.dtGltcc and its settings from StartUp when OK
        /// is pressed, so those must be filled before it opens.
        /// </summary>
        public GltccF4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When Save returns false (overwrite declined or write failed), the window stays open and
        /// the path box gets focus so the user can pick another file; only a successful save shows
        /// the completion message and closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltcc))
            {
                txtPath.Focus();
                return;
            }
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog only picks a file name; writing and the overwrite question happen later
            // in HTKK.Save.
            var saveFileDialog1 = new SaveFileDialog();
            string path = null;
            try { path = Path.GetDirectoryName(txtPath.Text); }
            catch (ArgumentException) { }
            // Setting the working directory is what makes the dialog open in the folder of the
            // current path. It changes the working directory of the whole process, not only this
            // dialog. An empty path gives no directory, so the dialog then opens wherever it
            // defaults to.
            if (Directory.Exists(path))
                Directory.SetCurrentDirectory(path);

            // No prompt here, because every Save method asks before overwriting; turning this on
            // would ask twice.
            saveFileDialog1.OverwritePrompt = false;
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.DefaultExt = "xml";
            saveFileDialog1.Filter = "File HTKK (*.Xml)|*.xml";
            // Prefills only the name part of the suggested path, so the generated name is kept
            // when the user changes only the folder.
            try { saveFileDialog1.FileName = Path.GetFileName(txtPath.Text); }
            catch (ArgumentException) { }
            if (saveFileDialog1.ShowDialog() == true)
                txtPath.Text = saveFileDialog1.FileName;
        }

        #region start up
        /// <summary>
        /// Static so HTKK.Save can choose the export layout. It is set only in the Loaded handler,
        /// so Save depends on a window having loaded first, and the last window loaded wins.
        /// </summary>
        private static string am;
        public static string Mau { get { return am; } set { am = value; } }
        private void FrmGltccF4_Loaded(object sender, RoutedEventArgs e)
        {
            string Mau05 = StartUp.M_TT_QD;
            // Keeps only the text before the first colon. Text with no colon is used whole.
            Mau = Mau05.Split(':')[0].Trim();
            // K_XML must not be empty, because the last-character check takes Length - 1. The
            // check adds a trailing backslash only when one is missing, so the file name can be
            // appended directly.
            string path = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\");
            // The suffix tests come before the Contains tests, and HTKK.Save checks in the same
            // order. Both must stay in step, or the suggested name and the written layout will
            // disagree.
            if (Mau.EndsWith("48") || Mau.EndsWith("138"))
                path += String.Format("48_02_SXKD_{0}.XML", StartUp._ngay_ct1.Year);
            else if (Mau.Contains("200"))
            {
                // Version "2" only appends "_226" before the extension. Otherwise the name is
                // 200_02_SXKD_, then the start year, then start and end dates as ddMMyyyy, then
                // M_ma_nt0, each joined by an underscore.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    path += String.Format("200_02_SXKD_{0}_{1}_{2}_{3}_226.XML",
                        StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
                else
                    path += String.Format("200_02_SXKD_{0}_{1}_{2}_{3}.XML",
                            StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
            }
            else if (Mau.Contains("133"))
            {
                // M_MAU_TT_QD must contain at least one ';', because Ms[1] is read without a
                // length check. A second part of "1" selects B01B; anything else selects B01A.
                var Ms = StartUp.M_MAU_TT_QD.Split(';');
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    path += String.Format("133_{0}_02_SXKD_{1}_{2}_{3}_232.xml", Ms[1].Trim().Equals("1") ? "B01B" : "B01A",
                            StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
                else
                    path += String.Format("133_{0}_02_SXKD_{1}_{2}_{3}.xml", Ms[1].Trim().Equals("1") ? "B01B" : "B01A",
                            StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            }
            // When no regime matches, the box holds only the folder and the user must pick a name.
            txtPath.Text = path;
            LorlaNor.SysFunc.LoadIcon(FrmGltccF3);
        }
        #endregion
    }
    #region Export
    static class HTKK
    {
        #region Save
        /// <summary>
        /// Chooses the layout from Mau. Any regime not matched by the three tests falls back to the
        /// 200 layout.
        /// </summary>
        public static bool Save(String fileName, DataTable data)
        {
            if (GltccF4.Mau.EndsWith("48") || GltccF4.Mau.EndsWith("138")) return Save48(fileName, data);
            if (GltccF4.Mau.Contains("200")) return Save200(fileName, data);
            if (GltccF4.Mau.Contains("133")) return Save133(fileName, data);
            return Save200(fileName, data);
        }
        #endregion

        #region Save
        /// <summary>
        /// Returns true only when the file exists after writing. Declining to overwrite, a write
        /// exception, or a missing file all return false.
        /// </summary>
        public static bool Save133(String fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }
            string systemTempFilesPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fi = new FileInfo(fileName);
            string localTempFile = systemTempFilesPath + @"\" + fi.Name;
            // Removes a same-named file from the Temp folder. Nothing in this method writes to
            // that file afterwards.
            if (File.Exists(localTempFile)) File.Delete(localTempFile);

            List<string> lines = new List<string>();
            //Add headers
            lines.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"382\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // Version "2" uses cells that carry Controltype/Path attributes. Other versions use
            // the plain CellID form; keep the header cell and the row cells on the same version.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                var ARR_STR = StartUp.M_MAU_TT_QD.Split(';');
                // Like the file name, "1" in the second ';' part selects the B01B variant; here
                // that is shown by D_39 as CellID2.
                if (ARR_STR[1].Trim().Equals("1"))
                    lines.Add("<Cell CellID=\"D_10\" CellID2=\"D_39\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"Path_null_24\" />");
                else lines.Add("<Cell CellID=\"D_10\" CellID2=\"\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"Path_null_24\" />");
                lines.Add("<Cell CellID=\"D_12\" CellID2=\"\" Controltype=\"2\" Path=\"D12\" Encode=\"0\" Value=\"False\" />");
            }
            else
                lines.Add("<Cell CellID=\"D_10\" CellID2=\"D_39\" Encode=\"0\" Value=\"\"/>");
            String pRow;
            // Row numbers count only exported rows. A skipped row does not advance them, so the
            // cells stay contiguous: the first exported row is 22, the next 23, and so on.
            int nR1 = 22, nR2 = 22;
            String fmtXlPage1 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            String fmtXlPage3 = "<Cell CellID=\"I_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_KQHDSXKD/ThuyetMinh/ct{2}\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
            // The placeholders are value {2} then code {3}; Save200's templates use the reverse
            // order, so the argument order differs between the two methods.
            String fmtXlPage3_ky_nay = "<Cell CellID=\"J_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_KQHDSXKD/NamNay/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"885201\" />";
            String fmtXlPage3_ky_truoc = "<Cell CellID=\"K_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_KQHDSXKD/NamTruoc/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"885201\" />";
            foreach (DataRow dr in data.Rows)
            {
                // Only rows with in_ck equal to "1" are exported. An empty table gives a file with
                // only headers and footers.
                if (dr["in_ck"].ToString() != "1") continue;
                // Because of the #define DEBUG at the top, these Debug.WriteLine calls stay
                // compiled in for every build configuration.
                Debug.WriteLine(String.Format("{0}:{1}={2}", dr["ma_so"], nR1, dr["chi_tieu"]));
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    pRow = String.Format(fmtXlPage3, nR1, nR2, dr["ma_so"].ToString().Trim());
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage3_ky_nay, nR1, nR2, NToS(dr["ky_nay"]), dr["ma_so"].ToString().Trim());
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage3_ky_truoc, nR1, nR2, NToS(dr["ky_truoc"]), dr["ma_so"].ToString().Trim());
                    lines.Add(pRow);
                }
                else
                {
                    pRow = String.Format(fmtXlPage1, "I", nR1, "P", nR2, string.Empty);
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage1, "J", nR1, "Z", nR2, NToS(dr["ky_nay"]));
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage1, "K", nR1, "AE", nR2, NToS(dr["ky_truoc"]));
                    lines.Add(pRow);
                }
                nR1++;
                nR2++;
            }

            //Add footers
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            //Write to disk
            try
            {
                try
                {
                    // WriteAllLines creates or replaces the whole file. Any exception here is
                    // reported as a missing path, whatever its real cause.
                    File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // A second check after writing; it uses a different message code from the
                // exception path.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region Save
        public static bool Save200(String fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            string systemTempFilesPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fi = new FileInfo(fileName);
            string localTempFile = systemTempFilesPath + @"\" + fi.Name;
            if (File.Exists(localTempFile)) File.Delete(localTempFile);

            List<string> lines = new List<string>();
            //Add headers
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"335\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                lines.Add("<Cell CellID=\"B_17\" CellID2=\"D_18\" Encode=\"0\" Controltype=\"2\" Value=\"0\" />");
            else lines.Add("<Cell CellID=\"B_17\" CellID2=\"D_18\" Encode=\"0\" Value=\"\"/>");
            String pRow;
            int nR1 = 22, nR2 = 22;
            String fmtXlPage1 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            String fmtXlPage3 = "<Cell CellID=\"H_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_KQHDSXKD/ThuyetMinh/ct{2}\" MaxLen=\"50\" HelpContextID=\"78001\" />";
            // Here code comes before value in the arguments ({2} then {3}). Swapping them writes
            // the code into Value.
            String fmtXlPage3_ky_nay = "<Cell CellID=\"I_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Controltype=\"16\" Path=\"PL_KQHDSXKD/NamNay/ct{2}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"78301\" Value=\"{3}\" />";
            String fmtXlPage3_ky_truoc = "<Cell CellID=\"J_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Controltype=\"16\" Path=\"PL_KQHDSXKD/NamTruoc/ct{2}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"78301\" Value=\"{3}\" />";
            // The signature cells D_44, D_46, J_46 and J_44 are written only for version "2"; the
            // older layout has figures only.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                foreach (var row in data.Rows)
                {
                    DataRow dr = (DataRow)row;
                    if (dr["in_ck"].ToString() != "1") continue;
                    Debug.WriteLine(String.Format("{0}:{1}={2}", dr["ma_so"], nR1, dr["chi_tieu"]));
                    pRow = String.Format(fmtXlPage3, nR1, nR2, dr["ma_so"].ToString().Trim());
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage3_ky_nay, nR1, nR2, dr["ma_so"].ToString().Trim(), NToS(dr["ky_nay"]));
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage3_ky_truoc, nR1, nR2, dr["ma_so"].ToString().Trim(), NToS(dr["ky_truoc"]));
                    lines.Add(pRow);

                    nR1++;
                    nR2++;
                }
                lines.Add(@"<Cell CellID=""D_44"" CellID2=""D_44"" Encode=""0"" Controltype=""0"" Path=""PL_KQHDSXKD/PhanKy/nguoiLapBieu"" MaxLen=""50"" MinValue="""" MaxValue="""" HelpContextID="""" Value="""" />");
                lines.Add(@"<Cell CellID=""D_46"" CellID2=""D_46"" Encode=""0"" Controltype=""0"" Path=""PL_KQHDSXKD/PhanKy/keToanTruong"" MaxLen=""50"" MinValue="""" MaxValue="""" HelpContextID="""" Value="""" />");
                // The preparation date is today in dd/MM/yyyy, fixed by the vi-VN culture so the
                // machine's regional settings do not change it.
                pRow = String.Format(@"<Cell CellID=""J_46"" CellID2=""J_43"" Encode=""0"" Controltype=""14"" Path=""PL_KQHDSXKD/PhanKy/ngayLap"" MaxLen=""50"" MinValue="""" MaxValue="""" HelpContextID="""" Value=""{0}"" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
                lines.Add(pRow);
                lines.Add(@"<Cell CellID=""J_44"" CellID2=""J_44"" Encode=""0"" Controltype=""0"" Path=""PL_KQHDSXKD/PhanKy/giamDoc"" MaxLen=""50"" MinValue="""" MaxValue="""" HelpContextID="""" Value="""" />");
            }
            else
            {
                foreach (var row in data.Rows)
                {
                    DataRow dr = (DataRow)row;
                    if (dr["in_ck"].ToString() != "1") continue;
                    Debug.WriteLine(String.Format("{0}:{1}={2}", dr["ma_so"], nR1, dr["chi_tieu"]));
                    pRow = String.Format(fmtXlPage1, "I", nR1, "Z", nR2, NToS(dr["ky_nay"]));
                    lines.Add(pRow);
                    pRow = String.Format(fmtXlPage1, "J", nR1, "AE", nR2, NToS(dr["ky_truoc"]));
                    lines.Add(pRow);

                    nR1++;
                    nR2++;
                }
            }
            //Add footers
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            //Write to disk
            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region Save
        public static bool Save15(String fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            string systemTempFilesPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fi = new FileInfo(fileName);
            string localTempFile = systemTempFilesPath + @"\" + fi.Name;
            if (File.Exists(localTempFile)) File.Delete(localTempFile);

            List<string> lines = new List<string>();
            //Add headers
            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            String pRow;
            // Two row counters run in step, offset by 7: the first exported row is 9 on one axis
            // and 16 on the other.
            int nR1 = 9, nR2 = 16;
            String fmtXlPage1 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            foreach (DataRow dr in data.Rows)
            {
                if (dr["in_ck"].ToString() != "1") continue;
                Debug.WriteLine(String.Format("{0}:{1}={2}", dr["ma_so"], nR1, dr["chi_tieu"]));
                // This layout also writes the th_minh text of each row, which Save200 and Save133
                // leave empty.
                pRow = String.Format(fmtXlPage1, "H", nR1, "P", nR2, System.Security.SecurityElement.Escape(dr["th_minh"].ToString().Trim()));
                lines.Add(pRow);
                pRow = String.Format(fmtXlPage1, "I", nR1, "Z", nR2, NToS(dr["ky_nay"]));
                lines.Add(pRow);
                pRow = String.Format(fmtXlPage1, "J", nR1, "AE", nR2, NToS(dr["ky_truoc"]));
                lines.Add(pRow);

                nR1++;
                nR2++;
            }
            // Skips two rows past the last figure row to place an empty cell, then two more on the
            // first counter only for the date. For example, with 5 exported rows the counters end
            // at 14/21, then 16/23 for the empty cell, then 18/23 for the date.
            nR1 += 2;
            nR2 += 2;
            pRow = String.Format(fmtXlPage1, "I", nR1, "D", nR2, "");
            lines.Add(pRow);

            nR1 += 2;
            pRow = String.Format(fmtXlPage1, "I", nR1, "C", nR2, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            lines.Add(pRow);
            //Add footers
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            //Write to disk
            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region Save48
        public static bool Save48(String fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            string systemTempFilesPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fi = new FileInfo(fileName);
            string localTempFile = systemTempFilesPath + @"\" + fi.Name;
            if (File.Exists(localTempFile)) File.Delete(localTempFile);

            List<string> lines = new List<string>();
            //Add headers
            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            String pRow;
            int nR1 = 9, nR2 = 16;
            String fmtXlPage1 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            foreach (DataRow dr in data.Rows)
            {
                if (dr["in_ck"].ToString() != "1") continue;
                Debug.WriteLine(String.Format("{0}:{1}={2}", dr["ma_so"], nR1, dr["chi_tieu"]));
                pRow = String.Format(fmtXlPage1, "H", nR1, "P", nR2, System.Security.SecurityElement.Escape(dr["th_minh"].ToString().Trim()));
                lines.Add(pRow);
                pRow = String.Format(fmtXlPage1, "I", nR1, "Z", nR2, NToS(dr["ky_nay"]));
                lines.Add(pRow);
                pRow = String.Format(fmtXlPage1, "J", nR1, "AE", nR2, NToS(dr["ky_truoc"]));
                lines.Add(pRow);

                nR1++;
                nR2++;
            }
            // Same as Save15 but with a three-row gap. For example, with 5 exported rows the
            // counters go 14/21, then 17/24 for the empty cell, then 19/24 for the date.
            nR1 += 3;
            nR2 += 3;
            pRow = String.Format(fmtXlPage1, "I", nR1, "D", nR2, "");
            lines.Add(pRow);

            nR1 += 2;
            pRow = String.Format(fmtXlPage1, "I", nR1, "C", nR2, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            lines.Add(pRow);
            //Add footers
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            //Write to disk
            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    // Uses message code 3102 for a write exception, where the other Save methods
                    // use 3107.
                    ExMessageBox.Show(3102, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region NToS
        /// <summary>
        /// Null or DBNull becomes "0". Any other value must be a boxed decimal, or the cast throws.
        /// The "0" format rounds to a whole number with no group separators and keeps the minus
        /// sign, so 1234.6 gives "1235" and -5.7 gives "-6".
        /// </summary>
        private static object NToS(object value)
        {
            if (value == null || value == DBNull.Value) return "0";
            return ((decimal)value).ToString("0");
        }
        #endregion
    }
    #endregion
}
