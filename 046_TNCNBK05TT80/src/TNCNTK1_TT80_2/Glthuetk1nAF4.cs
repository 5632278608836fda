/*
 * Lets the user choose where to write an XML declaration file, then writes StartUp.tbDetail to it
 * through HTKK. On load a default path is built from StartUp.K_XML and a file name. The name
 * depends on the first five characters of StartUp.ListParameter[0], on StartUp.M_VERSION_HTKK and
 * on the dates StartUp.g_ngay1 and g_ngay2, with a bsN_ prefix when StartUp.nLanbosung is above
 * zero. The browse button can replace that path. OK saves with the writer that matches the version
 * and form type and closes the dialog after a save that returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using DalnoLio;
using Microsoft.Win32;
using System.Windows.Interop;
using System.IO;
using SmReport4;
using System.Xml;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// Glthuetk1nAF4.xaml the interaction logic
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Version 4 picks a writer by form type: TNA01, TNA02 and TNC02 each go to the matching
        /// HTKK.Save_*_558 method, and any other version uses HTKK.Save. A false result returns
        /// early, leaving the dialog open with its path so the user can try again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bool vr = false;
            if (StartUp.M_VERSION_HTKK.Trim().Equals("4"))
            {
                if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                {
                    vr = HTKK.Save_TNA01_558(txtPath.Text, StartUp.tbDetail);
                    if (vr == false) return;
                }
                else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                {
                    vr = HTKK.Save_TNA02_558(txtPath.Text, StartUp.tbDetail);
                    if (vr == false) return;
                }
                else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNC02"))
                {
                    vr = HTKK.Save_TNC02_558(txtPath.Text, StartUp.tbDetail);
                    if (vr == false) return;
                }
            }
            else if (HTKK.Save(txtPath.Text, StartUp.tbDetail) == false)
            {
                return;
            }

            ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        /// <summary>
        /// Opens the save dialog in the folder of the current path when that folder exists, by
        /// setting the process current directory, with the current file name filled in.
        /// OverwritePrompt is off, so choosing an existing file asks for no confirmation.
        /// Cancelling leaves txtPath unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            string path = System.IO.Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(path)) Directory.SetCurrentDirectory(path);
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "File HTKK (*.Xml)|*.xml";
            saveFileDialog.FileName = System.IO.Path.GetFileName(txtPath.Text);

            if (saveFileDialog.ShowDialog() == true)
                txtPath.Text = saveFileDialog.FileName;
        }

        /// <summary>
        /// Example: TNA01 with version 4, g_ngay1 in January 2024 and g_ngay2 in December 2024
        /// gives 05_1_QTT_TNCN_TT80_2024_012024_122024_293.xml. Versions 2 and 3 end in _251 and
        /// _284 instead. Any other version drops the TT80_ part and the suffix, giving
        /// 05_1_QTT_TNCN_2024_012024_122024.xml.
        /// </summary>
        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string v_ten = "";
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    v_ten = "05_1_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_251.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    v_ten = "05_1_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("4"))
                    v_ten = "05_1_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else
                    v_ten = string.Format("05_1_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
            }
            else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    v_ten = "05_2_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_251.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    v_ten = "05_2_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("4"))
                    v_ten = "05_2_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else
                    v_ten = string.Format("05_2_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
            }
            else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNC02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    v_ten = "05_3_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_251.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    v_ten = "05_3_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("4"))
                    v_ten = "05_3_QTT_TNCN_TT80_" + string.Format("{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
                else
                    v_ten = string.Format("05_3_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"));
            }

            // A supplement count of 2 turns the name into bs2_05_1_QTT_... .
            if (StartUp.nLanbosung > 0) v_ten = string.Format("bs{0}_", StartUp.nLanbosung) + v_ten;

            // K_XML is used as is when it ends in a backslash; otherwise two backslash characters
            // are appended before the file name. If the form type matched none of the three, v_ten
            // is empty and the path is just the folder.
            string path = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + v_ten;
            txtPath.Text = path;
        }
    }
}
