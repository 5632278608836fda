using System;
using System.IO;
using System.Windows;
using JalroTra;
using LorlaNor;
using Microsoft.Win32;
using SmReport;

namespace ZCGLTHUETK1TT80
{
    /// <summary>
    /// XML export of the declaration (F4 and the Xuất XML button): the target path, proposed from
    /// K_XML, the amendment count and the period as the family's Glthuetk1nAF4 does
    /// (510_GLTHUETK1TT80TT); OK writes the browse rows (StartUp.dtZCGLTHUETK1TT80) to that path
    /// through 510's HTKK writer, which asks before overwriting and reports its own failures.
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        /// <summary>The HTKK version option: "2" or "3" gives the file name the 268 suffix, any other 274.</summary>
        private static string Version
        {
            get
            {
                string ver = StartupBase.SysObj.GetOption("M_VER_HTKK_NEW").ToString().Trim();
                return (ver.Equals("2") || ver.Equals("3")) ? "268" : "274";
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!GLTHUETK1TT80TT.HTKK.Save(txtPath.Text, StartUp.dtZCGLTHUETK1TT80)) return;
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string folder = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(folder))
                Directory.SetCurrentDirectory(folder);
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = Path.GetFileName(txtPath.Text);
            if (dlg.ShowDialog() == true)
                txtPath.Text = dlg.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string cqt = Sys.Setting["HTKK.CQT.NN"];
            string folder = StartUp.K_XML.EndsWith("\\") ? StartUp.K_XML : StartUp.K_XML + "\\";
            string prefix = StartUp.nLanbosung == 0 ? "" : string.Format("bs{0}_", StartUp.nLanbosung);
            txtPath.Text = folder + prefix + string.Format("04_GTGT_TT80_CQTQL{0}_{1}{2:0000}_{3}.xml", cqt,
                GetQui(), NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Year, Version);
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// The period part of the file name: the month ("05") when both periods start in the same
        /// month, else the quarter of the last period ("Q01".."Q04").
        /// </summary>
        private string GetQui()
        {
            int i1 = NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1).Month;
            int i2 = NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;
            if (i1 == i2)
                return string.Format("{0:00}", i2);
            switch (i2)
            {
                case 3: return "Q01";
                case 6: return "Q02";
                case 9: return "Q03";
                default: return "Q04";
            }
        }
    }
}
