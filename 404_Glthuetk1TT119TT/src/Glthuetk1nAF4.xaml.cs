using System;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Glthuetk1TT119TT
{
    /// <summary>
    /// F4 of the browse: writes the VAT return to an HTKK XML file, in the pattern of the TT119
    /// twin's Glthuetk1nAF4 (149_Glthuetk1TT119); this module's HTKK.Save takes the file and the
    /// data only. The proposed name is 01_GTGT_ + month or quarter + year, with bsN_ for a
    /// supplementary return.
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGlthuetk1tt119)) return;
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();
            string path = System.IO.Path.GetDirectoryName(txtPath.Text);
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.SetCurrentDirectory(path);
            sf.OverwritePrompt = false;
            sf.AddExtension = true;
            sf.DefaultExt = "xml";
            sf.Filter = @"File HTKK (*.Xml)|*.xml";
            sf.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (sf.ShowDialog() == true)
                txtPath.Text = sf.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string dir = StartUp.K_XML.EndsWith("\\") ? StartUp.K_XML : StartUp.K_XML + "\\";
            txtPath.Text = dir
                + (StartUp.nLanbosung == 0 ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                + string.Format("01_GTGT_{0}{1:0000}.xml", GetQui(), NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Year);
            txtPath.Focus();
        }

        /// <summary>
        /// The month (MM) when the range is one month, otherwise the quarter (Qnn) its end month
        /// closes.
        /// </summary>
        private string GetQui()
        {
            int m1 = NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1).Month;
            int m2 = NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;
            if (m1 == m2)
                return string.Format("{0:00}", m2);
            switch (m2)
            {
                case 3: return "Q01";
                case 6: return "Q02";
                case 9: return "Q03";
            }
            return "Q04";
        }
    }
}
