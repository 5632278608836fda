/*
 * Exports StartUp.dtGltcd to an HTKK XML file. On load it builds a default path from the StartUp
 * settings, the browse button lets the user choose another file, and OK passes the path to
 * HTKK.Save. When the save fails the dialog stays open with focus on the path; when it succeeds it
 * reports completion and closes.
 */
using System.Windows;

using SmDefine;
using System.IO;
using System;
using Microsoft.Win32;
using DalnoLio;
using SmReport4;

namespace Gltcd200
{
    public partial class GltcdF4 : SmReport4.FormFilter
    {
        public GltcdF4()
        {
            InitializeComponent();
        }
               
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {           
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltcd))
            {
                this.txtPath.Focus();
                return;
            }

            ExMessageBox.Show(3100,"Chương trình đã thực hiện xong!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string p = System.IO.Path.GetDirectoryName(this.txtPath.Text);
            // Moves the process current directory to the folder of the current path, so the dialog
            // opens there when that folder exists.
            if (Directory.Exists(p)) Directory.SetCurrentDirectory(p);

            // No overwrite confirmation appears when the user picks an existing file.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";

            dlg.FileName = Path.GetFileName(this.txtPath.Text);
            if (dlg.ShowDialog() == true)
                this.txtPath.Text = dlg.FileName;
        }

        public static string Mau { get; set; }
        private void FrmGltcdF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Mau is the text before the first colon of M_TT_QD, trimmed.
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            // Makes sure K_XML ends with a backslash; an empty K_XML makes Substring throw.
            string p = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\";

            // 48 and 138 are tested before 200 and 133, so the first pattern found decides. The
            // 200 and 133 names carry both dates as ddMMyyyy and add a suffix when M_VERSION_HTKK
            // is not 1.
            if (Mau.Contains("48") || Mau.Contains("138"))
                p += $"48_03_LCTTTT_{StartUp._ngay_ct1.Year}.xml";
            else if (Mau.Contains("200"))
            {
               
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                    p += $"200_03_LCTTTT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1.ToString("ddMMyyyy")}_{StartUp._ngay_ct2.ToString("ddMMyyyy")}_{StartUp.M_MA_NT0}.xml";
                else
                    p += $"200_03_LCTTTT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1.ToString("ddMMyyyy")}_{StartUp._ngay_ct2.ToString("ddMMyyyy")}_{StartUp.M_MA_NT0}_226.xml";
            }
            else if (Mau.Contains("133"))
            {
                // When the second ';' part of M_MAU_TT_QD is 1 the name uses B01B, otherwise B01A;
                // with fewer than two parts, eS[1] throws.
                string[] eS = StartUp.M_MAU_TT_QD.Split(';');
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                    p += $"133_{(eS[1].Trim().Equals("1") ? "B01B" : "B01A")}_03_LCTTTT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1.ToString("ddMMyyyy")}_{StartUp._ngay_ct2.ToString("ddMMyyyy")}.xml";
                else
                    p += $"133_{(eS[1].Trim().Equals("1") ? "B01B" : "B01A")}_03_LCTTTT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1.ToString("ddMMyyyy")}_{StartUp._ngay_ct2.ToString("ddMMyyyy")}_232.xml";
            }
            // If Mau matches none of the patterns, the path is just the folder.
            this.txtPath.Text = p;
        }
    }
}
