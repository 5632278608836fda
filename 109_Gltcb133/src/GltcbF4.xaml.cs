/*
 * Lets the user choose an XML output path and then exports StartUp.dtGltcb there through
 * HTKK.Save. On load, it builds a default file name under StartUp.K_XML from the template code,
 * the report year, the period start date and the report date. Button_Click opens a save dialog
 * seeded from the current path. OK closes the window only after a successful save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using JalroTra;
using LorlaNor;
using SmReport;
using Microsoft.Win32;
using System.IO;

namespace Gltcb133
{
    public partial class GltcbF4 : FormFilter
    {

        public GltcbF4()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When the save fails, the window stays open and focus returns to the path box so the
            // user can correct it.
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltcb)) { txtPath.Focus(); }
            else
            {
                ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog oDlg = new SaveFileDialog();
            string dir = null;
            // Invalid or over-long paths are ignored here, so dir stays null, Directory.Exists
            // returns false and the current directory is left unchanged.
            try
            {
                dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            if (Directory.Exists(dir))
                Directory.SetCurrentDirectory(dir);
            // Choosing an existing file replaces it without any confirmation prompt.
            oDlg.OverwritePrompt = false;
            oDlg.AddExtension = true;
            oDlg.DefaultExt = "xml";
            oDlg.Filter = "File HTKK (*.Xml)|*.xml";
            try
            {
                oDlg.FileName = System.IO.Path.GetFileName(txtPath.Text);
            }
            catch (ArgumentException) { }
            if (oDlg.ShowDialog() == true) { txtPath.Text = oDlg.FileName; }
        }
        public static string Mau { get; set; }
        private void FrmGltcbF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the text before the first colon, trimmed, so "133: ..." gives "133".
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            int year = StartUp.Ngay_ct.Year;
            // When the fiscal year does not start on 1 January, the year comes from the period
            // start instead. For a start of 01/04/2023 and Ngay_ct of 31/03/2024, year becomes
            // 2023.
            if (!NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMM").Equals("0101"))
            {
                year = NgayTC.GetStartDate(StartUp.Ngay_ct).Year;
            }
            string duongdan = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\";
            if (Mau.EndsWith("48") || Mau.EndsWith("138"))
                duongdan += string.Format("48_01_CDKT_{0}.XML", year);

            if (Mau.EndsWith("200"))
            {
                // HTKK versions "2" and "3" add a trailing "_226" to the name.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    duongdan += string.Format("200_01_CDKT_{0}_{1}_{2}_{3}_226.XML", year, NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
                    StartUp.Ngay_ct.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
                else
                    duongdan += string.Format("200_01_CDKT_{0}_{1}_{2}_{3}.XML", year, NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
                    StartUp.Ngay_ct.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
            }
            if (Mau.EndsWith("133"))
            {
                // A Mau_bc ending in "A" selects "B01B", and any other value selects "B01A".
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    duongdan += string.Format("133_{0}_01_THTC_{1}_{2}_{3}_232.xml",
                    StartUp.Mau_bc.EndsWith("A") ? "B01B" : "B01A", year, NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"), StartUp.Ngay_ct.ToString("ddMMyyyy"));
                else
                    duongdan += string.Format("133_{0}_01_THTC_{1}_{2}_{3}.xml",
                    StartUp.Mau_bc.EndsWith("A") ? "B01B" : "B01A", year, NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"), StartUp.Ngay_ct.ToString("ddMMyyyy"));
            }
            // If no template suffix matches, the path holds only the directory.
            txtPath.Text = duongdan;
            SysFunc.LoadIcon(this);
        }
    }
}
