/*
 * A filter window picks a path and exports StartUp.dtTNCNTK1 to an XML declaration file through
 * HTKK.Save. On load it builds a default file name from the report code in StartUp.sParam, the
 * period, the year and the supplement count, and puts it under StartUp.K_XML. The browse button
 * lets the user change that path, and OK saves and closes only when the save succeeds. Save writes
 * three Section blocks: a header cell chosen by report code, one cell per data row, and fixed
 * footer cells that include today's date. It writes to the temp folder first and then copies the
 * file to the chosen path.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;

namespace TNCNTK1
{
    /// <summary>
    /// Interaction logic for Glthuetk1nAF4.xaml
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// When Save returns false (overwrite declined, write failed or target missing), the window
        /// stays open so another path can be chosen.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtTNCNTK1)) return;
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();

            // Changes the process-wide current directory to the folder of the typed path, if that
            // folder exists, so the dialog opens there.
            var directory = System.IO.Path.GetDirectoryName(txtPath.Text);

            if (System.IO.Directory.Exists(directory))
                System.IO.Directory.SetCurrentDirectory(directory);

            // The dialog does not warn about existing files because HTKK.Save asks before
            // overwriting.
            dialog.OverwritePrompt = false;
            dialog.AddExtension = true;
            dialog.DefaultExt = "xml";
            dialog.Filter = "File HTKK (*.Xml)|*.xml";
            dialog.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (dialog.ShowDialog() == true)
                txtPath.Text = dialog.FileName;
        }

        /// <summary>
        /// The report code is characters 5 and 6 of sParam. Code "05" with Nam1 2023 gives
        /// "05_TNCN_2023.xml". Other codes use the period: code "02" with a numeric quarter qui of
        /// 2 and Nam1 2023 gives "02B_TNCN10_022023.xml". A nonzero nLanbosung adds a "bs{n}_"
        /// prefix.
        /// </summary>
        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string strFileXML = "";
            if (StartUp.sParam.Trim().Substring(5, 2).Equals("05"))
                strFileXML = string.Format("{0}_TNCN_{1:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.Nam1);
            else if (StartUp.sParam.Trim().Substring(5, 2).Equals("06"))
                strFileXML = string.Format("{0}_TNCN10_{1:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.Nam1);
            else strFileXML = (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung)) + string.Format("{0}{1}_TNCN10_{2:00}{3:0000}.xml", StartUp.sParam.Substring(5, 2),
                StartUp.qui.Equals(0) ? "A" : "B", StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1);
            // A backslash is inserted only when K_XML does not already end with one.
            string strPathFileXML = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML + strFileXML : StartUp.K_XML + "\\" + strFileXML;
            txtPath.Text = strPathFileXML;
            SysFunc.LoadIcon(this);
        }
        #endregion
    }

    #region class HTKK

    internal static class HTKK
    {
        /// <summary>
        /// Returns true only after the file has been written and found at fileName. Every failure
        /// path returns false: a declined overwrite, an exception or a missing result.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            // The prompt defaults to No, and answering No returns before anything is written.
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No) return false;
            // The temp copy has the target's file name inside the folder named by the Temp
            // environment variable. Any old copy there is deleted first.
            var tempFolder = Environment.GetEnvironmentVariable("Temp");
            var info = new FileInfo(fileName);
            var tempFile = tempFolder + "\\" + info.Name;
            if (File.Exists(tempFile)) File.Delete(tempFile);

            var lines = new System.Collections.Generic.List<string>();

            lines.Add("<!-- Edited by jdoe Contoso-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // The first block's single header cell depends on the report code. Codes other than
            // 02, 03, 05 and 06 leave this block empty.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
                lines.Add("<Cell CellID=\"I_7\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
                lines.Add("<Cell CellID=\"H_7\" CellID2=\"H_20\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Substring(5, 2).Equals("05"))
                lines.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Substring(5, 2).Equals("06"))
                lines.Add("<Cell CellID=\"D_22\" CellID2=\"G_63\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // Each row with a non-empty Cell02 adds that string verbatim as one line of markup,
            // with every "{0}" replaced by GetValue of gia_tri and type02. Rows whose Cell02 is
            // null, DBNull or empty add nothing.
            foreach (DataRow row01 in data.Rows)
            {
                var cell02 = row01["Cell02"];
                if (!(cell02 is DBNull) && cell02 != null && cell02.ToString() != "")
                {
                    var cell = cell02.ToString().Replace("{0}", GetValue(row01["gia_tri"], row01["type02"]).ToString());
                    lines.Add(cell);
                }
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // Footer cells per report code. Each date cell uses today's date as dd/MM/yyyy with a
            // fixed culture, so the separators are slashes whatever the user's regional settings
            // are.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {

                lines.Add("<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {

                lines.Add("<Cell CellID=\"R_55\" CellID2=\"O_64\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_57\" CellID2=\"R_57\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"H_55\" CellID2=\"D_61\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_57\" CellID2=\"G_62\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"C_61\" CellID2=\"C_57\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_61\" CellID2=\"F_57\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_61\" CellID2=\"I_57\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("05"))
            {

                lines.Add("<Cell CellID=\"D_69\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"D_71\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"M_69\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"M_71\" CellID2=\"R_76\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"C_67\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_67\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_67\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("06"))
            {

                lines.Add("<Cell CellID=\"M_57\" CellID2=\"P_77\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"M_59\" CellID2=\"R_62\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"D_57\" CellID2=\"H_71\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"D_59\" CellID2=\"H_72\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"C_61\" CellID2=\"C_61\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"I_61\" CellID2=\"I_61\" Encode=\"1\" Value=\"\"/>");
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            // The order is: write the temp file as UTF-8, delete the existing target, then copy
            // the temp file over it.
            try
            {
                File.WriteAllLines(tempFile, lines.ToArray(), System.Text.Encoding.UTF8);

                if (File.Exists(fileName)) File.Delete(fileName);

                File.Copy(tempFile, fileName, true);


                // The existence check after copying catches a copy that did not produce the target
                // file.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, so the caller keeps its window
                // open.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }


        /// <summary>
        /// Returns "" unless type02 is "1" after trimming. With type "1", a missing or blank value
        /// becomes "0", a decimal is formatted with no decimals (1234.56 becomes "1235"), and other
        /// values are returned as they are.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine is compiled only into DEBUG builds, so release builds do no logging
            // here.
            Debug.WriteLine($"Type: {type}, Value: {value}");
            if (type is DBNull || type == null || type.ToString().Trim() != "1") return "";
            if (value is DBNull || value == null || value.ToString().Trim() == "") return "0";
            return value is decimal ? ((decimal)value).ToString("0") : value;
        }


    }
    #endregion
}
