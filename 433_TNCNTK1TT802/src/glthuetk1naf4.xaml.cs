/*
 * Builds a default XML output path, lets the user change it, and on confirmation writes
 * StartUp.dtTNCNTK1 to that path through HTKK. On load, the file name comes from StartUp.sParam,
 * the HTKK version, the monthly or quarterly period fields and the supplement count, and is then
 * joined to the StartUp.K_XML folder. The browse button reopens a save dialog seeded from the
 * current path. The handlers share state only through txtPath.Text and the static StartUp fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using System.Printing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using LorlaNor;
using SmReport;
using JalroTra;
using SmErrorLib;
using System.Windows.Forms;
using System.Security.Cryptography;


namespace TNCNTK1_TT80_2
{
    public partial class Glthuetk1nAF4 : SmReport.FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Save_558 is chosen under the same version "3" and TNCN-05KK_TT80 condition that gives
        /// the _293 file name on load; a failed save returns early and leaves the form open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.M_VERSION_HTKK.Trim().Equals("3") && StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                if (!HTKK.Save_558(txtPath.Text, StartUp.dtTNCNTK1))
                    return;
            }
            else
            {
                if (!HTKK.Save(txtPath.Text, StartUp.dtTNCNTK1))
                    return;
            }

            JalroTra.ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }   

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sd = new Microsoft.Win32.SaveFileDialog();
            // The current directory is changed only when the folder of the present path exists, so
            // the dialog opens near that path.
            string dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            if (System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.SetCurrentDirectory(dir);
            }
            // With no overwrite prompt, picking an existing file gives no warning here.
            sd.OverwritePrompt = false;
            sd.AddExtension = true;
            sd.DefaultExt = "xml";
            sd.Filter = "File HTKK (*.Xml)|*.xml";
            sd.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (sd.ShowDialog() == true)
            {
                txtPath.Text = sd.FileName;
            }
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string fileName = "";
             
            // Substring(5, 2) takes the two characters after "TNCN-", such as "05" for
            // TNCN-05KK_TT80; these lead the file name, and "_KK" is added only for "05".
            if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80") || StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || (StartUp.M_VERSION_HTKK.Trim().Equals("3") && StartUp.sParam.Trim().Equals("TNCN-06KK_TT80")))
                {
                    // Monthly names use M_ngay_ct2 as MMyyyy; quarterly names use "Q", then qui as
                    // two digits, then Nam1 as four digits, so qui 2 gives "Q02" followed by the
                    // year.
                    if (StartUp.isBaoCaoThang)
                        fileName = string.Format("{0}{1}_TNCN_TT80_{2}_283.xml", StartUp.sParam.Substring(5, 2), StartUp.sParam.Substring(5, 2).Equals("05") ? "_KK" : "", StartUp.M_ngay_ct2.ToString("MMyyyy"));
                    else
                        fileName = string.Format("{0}{1}_TNCN_TT80_Q{2:00}{3:0000}_283.xml", StartUp.sParam.Substring(5, 2), StartUp.sParam.Substring(5, 2).Equals("05") ? "_KK" : "", StartUp.qui, StartUp.Nam1);
                }
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("3") && StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
                {
                    if (StartUp.isBaoCaoThang)
                        fileName = string.Format("{0}{1}_TNCN_TT80_{2}_293.xml", StartUp.sParam.Substring(5, 2), StartUp.sParam.Substring(5, 2).Equals("05") ? "_KK" : "", StartUp.M_ngay_ct2.ToString("MMyyyy"));
                    else
                        fileName = string.Format("{0}{1}_TNCN_TT80_Q{2:00}{3:0000}_293.xml", StartUp.sParam.Substring(5, 2), StartUp.sParam.Substring(5, 2).Equals("05") ? "_KK" : "", StartUp.qui, StartUp.Nam1);
                }
                else
                {
                    // For every other version the suffix is _251, and only the 05 form keeps
                    // "_KK".
                    if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
                    {
                        if (StartUp.isBaoCaoThang)
                            fileName = string.Format("{0}_KK_TNCN_TT80_{1}_251.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                        else
                            fileName = string.Format("{0}_KK_TNCN_TT80_Q{1:00}{2:0000}_251.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1);
                    }
                    else 
                    {
                        if (StartUp.isBaoCaoThang)
                            fileName = string.Format("{0}_TNCN_TT80_{1}_251.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy"));
                        else
                            fileName = string.Format("{0}_TNCN_TT80_Q{1:00}{2:0000}_251.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1);
                    }


                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80") || StartUp.sParam.Trim().Substring(5, 2).Equals("06"))
            {
                // The name carries the year of M_ngay_ct2, plus the months of
                // NgayTC.GetStartDate(M_ngay_ct1) and M_ngay_ct2.
                fileName = string.Format("05_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.M_ngay_ct2.Year.ToString(), NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));

            }
            else
            {
                // When qui is 0, the name uses "A" and Ky1 as the period number; otherwise it uses
                // "B" and qui.
                fileName = string.Format("{0}{1}_TNCN10_{2:00}{3:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.qui.Equals(0) ? "A" : "B", StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1);
            }
            // A supplement count above zero adds a prefix, so 2 gives "bs2_".
            if (StartUp.nLanbosung > 0)
            {
                fileName = string.Format("bs{0}_", StartUp.nLanbosung) + fileName;
            }

            // When K_XML does not end in a backslash, the "\\\\" literal appends two backslash
            // characters before the file name.
            string path = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + fileName;
            txtPath.Text = path;

            SysFunc.LoadIcon(this);
        }

    }
}
