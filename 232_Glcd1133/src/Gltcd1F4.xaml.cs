using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using SmReport;

namespace Glcd1133
{
    /// <summary>
    /// F4 of the browse: writes the balance sheet of accounts (dtHTKK) to an HTKK XML file for
    /// TT133, in the pattern of the Glcd1 family's Gltcd1F4. The file name proposed is the HTKK
    /// one, B01A or B01B after the command's template (StartUp.M_MAU_HTKK).
    /// </summary>
    public partial class Gltcd1F4 : FormFilter
    {
        public Gltcd1F4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open with focus on the path.
            if (!HTKKTT133.Save(txtPath.Text, StartUp.dtHTKK))
            {
                txtPath.Focus();
                return;
            }
            ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string m_dirName = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(m_dirName)) Directory.SetCurrentDirectory(m_dirName);
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = Path.GetFileName(txtPath.Text);
            if (dlg.ShowDialog().GetValueOrDefault()) txtPath.Text = dlg.FileName;
        }

        private void FrmGltcd1F4_Loaded(object sender, RoutedEventArgs e)
        {
            string m_path = StartUp.K_XML;
            string pattern = m_path.EndsWith("\\") ? m_path : m_path + "\\";
            string mau = StartUp.M_MAU_HTKK.Trim().Equals("B") ? "B01B" : "B01A";
            // HTKK version "2" or "3" adds the "_232" suffix.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                pattern += string.Format("133_{0}_05_CDTK_{1}_{2}_{3}_232.xml", mau, StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            else
                pattern += string.Format("133_{0}_05_CDTK_{1}_{2}_{3}.xml", mau, StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            txtPath.Text = pattern;
        }
    }
}
