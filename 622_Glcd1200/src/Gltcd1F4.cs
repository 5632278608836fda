/*
 * Dialog that picks the XML path for the HTKK export and writes StartUp.dtHTKK there through
 * HTKKTT133.Save. On load it sets the static Mau to the text of StartUp.M_TT_QD before its first
 * colon, and Save reads that value later, so the load must run before OK. A failed save keeps the
 * dialog open with focus on the path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using JalroTra;
using SmReport;
using System.IO;

namespace Glcd1200
{
    public partial class Gltcd1F4 : FormFilter
    {
        private static string mau;
        public Gltcd1F4()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKKTT133.Save(txtPath.Text, StartUp.dtHTKK))
            {
                txtPath.Focus();
                return;
            }
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var fd = new SaveFileDialog();
            string directory = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(directory)) Directory.SetCurrentDirectory(directory);

            // Overwrite prompting is left off here because Save133 asks that question itself.
            fd.OverwritePrompt = false;
            fd.AddExtension = true;
            fd.DefaultExt = "xml";
            fd.Filter = "File HTKK (*.Xml)|*.xml";
            fd.FileName = Path.GetFileName(txtPath.Text);
            if (fd.ShowDialog() == true)
                txtPath.Text = fd.FileName;
        }
        public static string Mau { get => mau; set => mau = value; }
        private void FrmGltcd1F4_Loaded(object sender, RoutedEventArgs e)
        {
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            var d = StartupBase.SysObj.GetOption("K_XML").ToString();
            // A file name is appended only for 133 templates. It is built from the second ';'
            // field of M_MAU_TT_QD ("1" gives B01B, anything else B01A), the start year and both
            // dates in ddMMyyyy form. HTKK version "2" adds the _232 suffix, and other templates
            // leave just the folder.
            var ff = d.Substring(d.Length - 1, 1).Equals("\\") ? d : d + "\\\\";
            if (Mau.Contains("133"))
            {
                var tt = StartUp.M_MAU_TT_QD.Split(';');
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    ff = ff + string.Format("133_{0}_05_CDTK_{1}_{2}_{3}_232.xml",
                        tt[1].Trim().Equals("1") ? "B01B" : "B01A", StartUp._ngay_ct1.Year,
                        StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
                else
                    ff = ff + string.Format("133_{0}_05_CDTK_{1}_{2}_{3}.xml",
                        tt[1].Trim().Equals("1") ? "B01B" : "B01A", StartUp._ngay_ct1.Year,
                        StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            }
            txtPath.Text = ff;

        }
    }
}
