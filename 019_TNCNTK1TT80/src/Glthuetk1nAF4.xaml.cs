/*
 * A WPF filter window: on load it builds a suggested XML output path from StartUp settings, the
 * button lets the user choose another path in a save dialog, and OK writes StartUp.dtTNCNTK1 to
 * the path in txtPath through HTKK. It then shows a completion message and closes. HTKK.Save_558
 * is used only when M_VERSION_HTKK is "3" and sParam is TNCN-05QTT_TT80.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using JalroTra;
using Microsoft.Win32;
using System.IO;

namespace TNCNTK1_TT80
{
    public partial class Glthuetk1nAF4 : SmReport.FormFilter
    {
        #region Hàm dựng

        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.M_VERSION_HTKK.Trim().Equals("3") && StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                // When a save returns false the method returns early, so the window stays open and
                // no message appears.
                if (!HTKK.Save_558(txtPath.Text, StartUp.dtTNCNTK1)) { return; }
            }
            else if (!HTKK.Save(txtPath.Text, StartUp.dtTNCNTK1)) { return; }

            JalroTra.ExMessageBox.Show(3100, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            string sInitDir = System.IO.Path.GetDirectoryName(txtPath.Text);
            // Changes the process-wide current directory so the dialog opens in the folder of the
            // current path.
            if (Directory.Exists(sInitDir)) { Directory.SetCurrentDirectory(sInitDir); }

            // Picking an existing file asks no overwrite question.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (dlg.ShowDialog() == true) { txtPath.Text = dlg.FileName; }
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string fileName = "";

            if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80") || StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                // Substring(5, 2) takes the two characters after "TNCN-", so TNCN-06KK_TT80 gives
                // "06_KK_TNCN_" plus M_ngay_ct2 as MMyyyy.
                fileName = string.Format("{0}_KK_TNCN_{1}.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy"));
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80")
                || StartUp.sParam.Trim().Substring(5,2).Equals("06"))
            {
                // Suffix 293 is only for version 3 with 05QTT; version 2 gives 284 for any param
                // reaching here; other versions drop TT80 and use M_ngay_ct1 directly instead of
                // GetStartDate.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3") && StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
                {
                    fileName = string.Format("05_QTT_TNCN_TT80_{0}_{1}_{2}_293.xml", StartUp.M_ngay_ct2.Year.ToString(), LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                }
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) {
                    fileName = string.Format("05_QTT_TNCN_TT80_{0}_{1}_{2}_284.xml", StartUp.M_ngay_ct2.Year.ToString(), LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                }
                else
                {
                    fileName = string.Format("05_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.M_ngay_ct2.Year.ToString(), StartUp.M_ngay_ct1.ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                }
            }
            else
            {
                // With qui 0 the letter is "A" and Ky1 fills the period; otherwise "B" and qui,
                // e.g. qui 2 gives "B_TNCN10_02" followed by Nam1 padded to four digits.
                fileName = String.Format("{0}{1}_TNCN10_{2:00}{3:0000}.xml",
                    StartUp.sParam.Substring(5, 2),
                    StartUp.qui.Equals(0) ? "A" : "B",
                    StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui,
                    StartUp.Nam1);
            }
            // nLanbosung 2 prefixes "bs2_".
            if (StartUp.nLanbosung > 0) fileName = String.Format("bs{0}_", StartUp.nLanbosung) + fileName;
            // When K_XML lacks a trailing backslash, two backslash characters are appended before
            // the file name.
            string szName = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + fileName;
            txtPath.Text = szName;
            LorlaNor.SysFunc.LoadIcon(this);
        }
    }
}
