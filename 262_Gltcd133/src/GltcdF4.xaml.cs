/*
 * Builds a default XML output path when the window loads, lets the user change it with a save-file
 * dialog, and on OK passes that path and the shared StartUp.dtGltcd table to HTKK.Save. The
 * default name depends on the text before the first colon of StartUp.M_TT_QD, the start and end
 * dates, StartUp.NH_DH and StartUp.M_VERSION_HTKK. Nothing is written until OK, and the window
 * closes only when HTKK.Save returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Microsoft.Win32;
using System.IO;
using LorlaNor;
using SmReport;
namespace Gltcd133
{
    /// <summary>
    /// Interaction logic for GltcdF4.xaml
    /// </summary>
    public partial class GltcdF4 : FormFilter
    {        
        public GltcdF4()
        {
            InitializeComponent();    
        }        

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // On a false result the window stays open with focus on the path box, so the user can
            // correct the path and press OK again.
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltcd))
            {
                txtPath.Focus();
                return;
            }
            JalroTra.ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveDlg = new SaveFileDialog();
            // Setting the process-wide current directory makes the dialog open in the folder of
            // the path already typed.
            String path = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(path))
                Directory.SetCurrentDirectory(path);

            // With no overwrite prompt, choosing an existing file gives no confirmation.
            saveDlg.OverwritePrompt = false;
            saveDlg.AddExtension = true;
            saveDlg.DefaultExt = "xml";
            saveDlg.Filter = "File HTKK (*.Xml)|*.xml";
            saveDlg.FileName = Path.GetFileName(txtPath.Text);

            if (saveDlg.ShowDialog() == true)
                txtPath.Text = saveDlg.FileName;
        }

        static string mau;
        public static string Mau
        {
            set { mau = value; }
            get { return mau; }
        }

        private void FrmGltcdF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps only the text before the first colon, e.g. "133 : x" gives "133"; without a
            // colon the whole trimmed value is kept.
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
        
            // When K_XML does not end in a backslash, two backslash characters are appended.
            string danghd4 = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML+"\\\\";

            // The 48/138 test runs first, so a value containing "48" takes that name even if it
            // also contains "133". Example for the 133 branch: dates 01/01/2024 to 31/12/2024,
            // NH_DH 0 and version "1" give 133_B01A_03_LCTTTT_2024_01012024_31122024.xml; version
            // "2" adds _232 before the extension.
            if (Mau.Contains("48") || Mau.Contains("138"))
                danghd4 += String.Format("48_03_LCTTTT_{0}.XML", StartUp._ngay_ct1.Year);

            else if(Mau.Contains("133"))
                danghd4 += StartUp.M_VERSION_HTKK.Trim().Equals("2") 
                         ? String.Format("133_{0}_03_LCTTTT_{1}_{2}_{3}_232.xml", StartUp.NH_DH.Equals(1) ? "B01B" : "B01A", StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"))
                         : String.Format("133_{0}_03_LCTTTT_{1}_{2}_{3}.xml", StartUp.NH_DH.Equals(1) ? "B01B" : "B01A", StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));

            else 
                danghd4 += String.Format("15_03_LCTTTT10_{0}.XML", StartUp._ngay_ct1.Year);
            txtPath.Text = danghd4;

            SysFunc.LoadIcon(this);
        }
    }
}
