/*
 * Export dialog that writes StartUp.dtHTKK to an XML file. On load it builds a default path from
 * the K_XML option, the report form taken from M_TT_QD and the date range. The browse button lets
 * the user pick another path. OK saves through HTKKTT133.Save and closes only when saving
 * succeeds.
 */
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using SmReport;
using JalroTra;
using SysLib;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Glcd199
{
    public partial class Gltcd1F4 : FormFilter
    {
        public Gltcd1F4()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open with focus on the path so it can be corrected.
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
            string m_dirName = System.IO.Path.GetDirectoryName(txtPath.Text);
            // The save dialog opens in the current path's folder when it exists, which also
            // changes the process working directory.
            if (Directory.Exists(m_dirName)) Directory.SetCurrentDirectory(m_dirName);
            // With the overwrite prompt off, picking an existing file raises no question here.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = Path.GetFileName(txtPath.Text);
            if (dlg.ShowDialog().GetValueOrDefault()) txtPath.Text = dlg.FileName;
        }
        public static string Mau { get; set; }
        private void FrmGltcd1F4_Loaded(object sender, RoutedEventArgs e)
        {
            // Mau is the text before the first colon of M_TT_QD, e.g. "133: x" gives "133".
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            string m_path = StartupBase.SysObj.GetOption("K_XML").ToString();
            // A separator is appended only when the option lacks a trailing backslash, and the
            // appended literal is two backslash characters; an empty option makes Substring throw.
            string pattern = m_path.Substring(m_path.Length - 1, 1).Equals("\\") ? m_path : m_path + "\\\\";
            if (Mau.Contains("133"))
            {
                // M_MAU_TT_QD needs at least two ';'-separated parts; part 1 equal to 1 picks
                // B01B, otherwise B01A.
                string[] a_stt = StartUp.M_MAU_TT_QD.Split(';');
                // HTKK versions 2 and 3 add the _232 suffix to the 133 file name.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    pattern += string.Format("133_{0}_05_CDTK_{1}_{2}_{3}_232.xml", a_stt[1].Trim().Equals("1") ? "B01B" : "B01A", StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
                else
                    pattern += string.Format("133_{0}_05_CDTK_{1}_{2}_{3}.xml", a_stt[1].Trim().Equals("1") ? "B01B" : "B01A", StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            }
            else
            {
                // Any form not containing 133 gets the 200 name: the start date's year, then both
                // dates as ddMMyyyy.
                pattern += string.Format("200_01_CDKT_{0}_{1}_{2}_VND_226.xml", StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp._ngay_ct2.ToString("ddMMyyyy"));
            }
            txtPath.Text = pattern;
        }
    }
}
