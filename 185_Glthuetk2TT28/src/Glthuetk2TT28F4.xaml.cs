/*
 * Lets the user export the tax-declaration table as an XML file for HTKK. On load, the window
 * proposes a file name built from the StartUp period settings. The user can browse for another
 * path. On OK, HTKK.Save builds the XML in the temp folder from StartUp.dtGlthuetk2tt28, copies it
 * to the chosen path, and the window closes only if that succeeds.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;


#endregion

namespace Glthuetk2TT28
{
    /// <summary>
    /// Interaction logic for Glthuetk2TT28F4.xaml
    /// </summary>
    public partial class Glthuetk2TT28F4
    {
        #region Contructor

        /// <summary>
        /// Chuông trình hàm lập 
        /// </summary>
        public Glthuetk2TT28F4()
        {
            // Loads the XAML-declared controls such as txtPath and txtPs, which the handlers below
            // read and write.
            InitializeComponent();
        }

        #endregion

        #region Get And Set Value

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var objSave = new SaveFileDialog();
            // Moves the working directory to the folder of the current path when it exists, so the
            // dialog tends to open there.
            string dir = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(dir))
                Directory.SetCurrentDirectory(dir);
            // The dialog does not ask about overwriting because HTKK.Save asks itself before
            // writing.
            objSave.OverwritePrompt = false;
            objSave.AddExtension = true;
            objSave.DefaultExt = "xml";
            objSave.Filter = "File HTKK (*.Xml)|*.xml";
            objSave.FileName = Path.GetFileName(txtPath.Text);
            if (objSave.ShowDialog() ?? false)
            {
                // The path is updated only when the user confirms the dialog, and cancelling keeps
                // the previous path.
                txtPath.Text = objSave.FileName;
            }
        }
        #endregion

        #region Function

        /// <summary>
        /// Compares the start months of the first and last periods. If both fall in the same month,
        /// it returns that month as two digits, e.g. 7 gives "07". Otherwise it maps the end month
        /// to a quarter: 3 gives "Q01", 6 gives "Q02", 9 gives "Q03", and any other month gives
        /// "Q04".
        /// </summary>
        private string GetQui()
        {
            int startMonth, endMonth;
            DateTime startPeriodOfPeriod1 = NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1);
            startMonth = startPeriodOfPeriod1.Month;
            endMonth = NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;
            if (startMonth == endMonth)
                return string.Format("{0:00}", endMonth);
            switch (endMonth)
            {
                case 3:
                    return string.Format("Q{0:00}", 1);
                case 6:
                    return string.Format("Q{0:00}", 2);
                case 9:
                    return string.Format("Q{0:00}", 3);
                default:
                    return string.Format("Q{0:00}", 4);
            }
        }

        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A txtPs value of exactly "1" after trimming becomes the ps_tk_ck flag, and anything
            // else passes false.
            if (HTKK.Save(txtPath.Text, StartUp.dtGlthuetk2tt28, txtPs.Text.Trim() == "1"))
            {
                ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The window closes only on a successful save, so after a refusal or error the
                // user can change the path and retry.
                Close();
            }
        }

        private void FrmGlthuetk2TT28F4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPs.Text = "1";
            txtPs.Focus();
            // StartUp.K_XML must be non-empty, because Substring at Length-1 throws for an empty
            // string. A nonzero nLanbosung adds a prefix, e.g. 2 gives "bs2_". The name then ends
            // as "02_GTGT_" plus GetQui(), the year padded to four digits, and ".xml".
            string fileName = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")
                                   ? StartUp.K_XML
                                   : StartUp.K_XML + "\\\\") + (StartUp.nLanbosung.ToString() == "0"
                                                                    ? ""
                                                                    : string.Format("bs{0}_", StartUp.nLanbosung)) +
                               string.Format("02_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.Nam2);
            txtPath.Text = fileName;
            SysFunc.LoadIcon(this);
        }
    }

    // ReSharper restore InconsistentNaming
    internal static class HTKK
    {
        /// <summary>
        /// Returns false when the user declines overwriting, when the copied file is missing, or
        /// when any I/O step throws. The file is built line by line as text in three sections, and
        /// only the middle one comes from data.
        /// </summary>
        public static bool Save(string fileName, DataTable data, bool ps_tk_ck)
        {
            // The overwrite question defaults to No, so only an explicit Yes lets an existing file
            // be replaced.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj,
                                                           string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?",
                                                                         fileName), "", MessageBoxButton.YesNo,
                                                           MessageBoxImage.Question, MessageBoxResult.No)
                                           == MessageBoxResult.No)
            {
                return false;
            }
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            var objFileInfo = new FileInfo(fileName);
            // The XML is first written to a same-named file in the folder from the Temp
            // environment variable, and any leftover file there is deleted first.
            string fileTemp = tempPath + "\\" + objFileInfo.Name;
            if (File.Exists(fileTemp))
            {
                File.Delete(fileTemp);
            }
            List<string> fileData = new List<string>();
            fileData.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            fileData.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            fileData.Add("<Sections Version=\"317\">");
            fileData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            fileData.Add("<Cells>");
            fileData.Add("<Cell CellID=\"AH_24\" CellID2=\"AH_33\" Encode=\"1\" Value=\"\"/>");
            fileData.Add("</Cells>");
            fileData.Add("</Section>");
            fileData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            fileData.Add("<Cells>");
            object cellData;
            // Each row can contribute up to two cell lines. Each line is a template whose "{0}"
            // placeholder takes the row's ds value (gated by type01) or its thue value (gated by
            // type02). A null, DBNull or empty template skips that cell.
            foreach (DataRow row in data.Rows)
            {
                cellData = row["cell01"];
                if (!(cellData is DBNull) && cellData != null && cellData.ToString() != "")
                {
                    string cellResult = cellData.ToString().Replace("{0}", GetValue(row["ds"], row["type01"]).ToString());
                    fileData.Add(cellResult);
                }
                cellData = row["cell02"];
                if (!(cellData is DBNull) && cellData != null && cellData.ToString() != "")
                {
                    string cellResult = cellData.ToString().Replace("{0}", GetValue(row["thue"], row["type02"]).ToString());
                    fileData.Add(cellResult);
                }
            }
            fileData.Add("</Cells>");
            fileData.Add("</Section>");
            fileData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            fileData.Add("<Cells>");
            fileData.Add("<Cell CellID=\"V_55\" CellID2=\"O_56\" Encode=\"1\" Value=\"\"/>");
            fileData.Add("<Cell CellID=\"CB_55\" CellID2=\"BM_61\" Encode=\"1\" Value=\"\"/>");
            fileData.Add("<Cell CellID=\"V_57\" CellID2=\"X_57\" Encode=\"1\" Value=\"\"/>");
            // Stamps today's date as day/month/year with slashes, using a fixed culture so the
            // format does not depend on the machine's settings.
            fileData.Add(string.Format("<Cell CellID=\"CB_57\" CellID2=\"C_53\" Encode=\"1\" Value=\"{0}\"/>",
                                       DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
            fileData.Add("<Cell CellID=\"C_59\" CellID2=\"C_59\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            fileData.Add("<Cell CellID=\"F_59\" CellID2=\"F_59\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            fileData.Add("<Cell CellID=\"I_59\" CellID2=\"I_59\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            fileData.Add("<Cell CellID=\"K_59\" CellID2=\"O_59\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            fileData.Add("</Cells>");
            fileData.Add("</Section>");
            fileData.Add("</Sections>");
            try
            {
                File.WriteAllLines(fileTemp, fileData.ToArray(), System.Text.Encoding.UTF8);
                // The target is deleted and then replaced by a copy of the temp file. The
                // existence check afterwards turns a silently missing result into a message and
                // false.
                if (File.Exists(fileName)) File.Delete(fileName);
                File.Copy(fileTemp, fileName, true);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into a false result instead of being
                // rethrown.
                ErrorLog.CatchMessage(e);
                return false;
            }
        }

        /// <summary>
        /// Yields "0" unless the type column trims to "1" and the value is non-empty. Decimals are
        /// rounded to whole numbers, e.g. 1234.56m gives "1235". Other types are returned
        /// unchanged, and the caller converts them with ToString.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "0";
            if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";
            if (value is decimal)
                return ((decimal)value).ToString("0");
            return value;
        }
    }
}
