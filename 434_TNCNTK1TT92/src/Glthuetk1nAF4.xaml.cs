/*
 * A dialog that proposes an output path for the XML export, lets the user change it, and hands it
 * to HTKK.Save. On load, the file name is built from StartUp settings: the form code in sParam,
 * the period, the version flag and the supplement count. That name is joined to the K_XML folder
 * and put in txtPath. The browse button only edits txtPath. OK passes txtPath and
 * StartUp.dtTNCNTK1 to HTKK.Save, and the window closes only if the save succeeds.
 */
using System;
using System.IO;
using System.Windows;
using JalroTra;
using SmReport;

namespace TNCNTK1_TT92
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

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Save returns false when the user declines to overwrite or writing fails. The window
            // then stays open so the path can be changed.
            if (!HTKK.Save(txtPath.Text, StartUp.dtTNCNTK1))
                return;

            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            string dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            // Changing the process working directory makes the dialog start in the current path's
            // folder. A folder that does not exist is skipped.
            if (System.IO.Directory.Exists(dir)) System.IO.Directory.SetCurrentDirectory(dir);
            // There is no overwrite prompt here because HTKK.Save asks before replacing an
            // existing file.
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            // Set filter for file extension and default file extension 
            saveFileDialog.Filter = "File HTKK (*.Xml)|*.xml";
            saveFileDialog.FileName = System.IO.Path.GetFileName(txtPath.Text);
            // Display SaveFileDialog by calling ShowDialog method 
            var result = saveFileDialog.ShowDialog();
            // Get the selected file name and display in a TextBox 
            if (result == true) txtPath.Text = saveFileDialog.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            // The characters at index 5 and 6 of sParam give the two-digit form number. For
            // example, "TNCN-05KK_TT92" yields "05_KK_TNCN_" followed by the MMyyyy of M_ngay_ct2.
            // Version "2" adds the "_216" suffix in every branch.
            if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92") || StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    fileName = string.Format("{0}_KK_TNCN_{1}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                else
                fileName = string.Format("{0}_KK_TNCN_{1}.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy"));
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92") || StartUp.sParam.Trim().Substring(5, 2).Equals("06"))
            {
                // This branch also takes any other sParam with "06" at index 5, since the 06KK
                // case was caught above. The name always starts "05_QTT_" and carries the year of
                // M_ngay_ct2, then the start and end months.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                fileName = string.Format("05_QTT_TNCN_{0}_{1}_{2}_216.xml", StartUp.M_ngay_ct2.Year.ToString(), LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"),StartUp.M_ngay_ct2.ToString("MMyyyy"));
                else
                    fileName = string.Format("05_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.M_ngay_ct2.Year.ToString(), LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));
            }
            else
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // A qui of 0 selects prefix "A" and period Ky1; otherwise the prefix is "B" and
                // the period is qui. For example, form code "02" with qui 2 gives "02B_TNCN10_02"
                // followed by Nam1 padded to four digits.
                fileName = string.Format("{0}{1}_TNCN10_{2:00}{3:0000}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.qui.Equals(0) ? "A" : "B",
                    StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1);
            }
                else
                {
                    fileName = string.Format("{0}{1}_TNCN10_{2:00}{3:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.qui.Equals(0) ? "A" : "B",
                        StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1);
                }
            }

            // A positive supplement count prefixes the name; a count of 2 gives "bs2_".
            if (StartUp.nLanbosung > 0) fileName = string.Format("bs{0}_", StartUp.nLanbosung) + fileName;
            // If K_XML ends in a backslash it is used as is. Otherwise the literal two-backslash
            // string is appended before the file name.
            string filename = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + fileName;
            txtPath.Text = filename;
            LorlaNor.SysFunc.LoadIcon(this);
        }
    }
}
