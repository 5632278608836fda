/*
 * Lets the user pick a target path and writes the report's detail rows to an XML file. On load it
 * proposes a path under StartUp.K_XML. The file name combines two settings, a period code from
 * GetQui and the end year of the report range, and the browse button can replace that path. On OK,
 * an existing file must be confirmed for overwrite. Then StartUp.dsReport's tbDetail table is
 * handed to the NQ43 saver with a fixed template name, and only an "OK" result closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JalroTra;

namespace GLTHUEBK6NQ43
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2AF4.xaml
    /// </summary>
    public partial class FrmGLTHUEBK2AF4 : SmReport.FormFilter
    {
        private bool isOk;

        public FrmGLTHUEBK2AF4()
        {
            isOk = false;
            InitializeComponent();
        }

        private void _FrmGLTHUEBK2AF4_Loaded(object sender, RoutedEventArgs e)
        {
            String mst = Sys.Setting["HTKK.CQT.CC"];
            String tct = Sys.Setting["HTKK.CQT.NN"];
            String mangheictdn = Sys.Setting["GTGT.TT80.MA_NGANH"];

            // The year is zero-padded to four digits, and GetQui supplies the period part placed
            // directly before it.
            String file = String.Format("01_8_MGT_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_251.xml",tct,mangheictdn, GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Text = System.IO.Path.Combine(StartUp.K_XML, file);
            txtPath.Focus();
        }

        /// <summary>
        /// A range that starts and ends in the same month gives the two-digit month, e.g. end month
        /// 3 gives "03". Otherwise the end month picks the quarter: 3 gives Q01, 6 gives Q02, 9
        /// gives Q03, and any other end month gives Q04.
        /// </summary>
        private String GetQui()
        {
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return String.Format("{0:00}", StartUp.ngay_ct2.Month);
            switch (StartUp.ngay_ct2.Month)
            {
                case 3 : return String.Format("Q{0:00}", 1);
                case 6 : return String.Format("Q{0:00}", 2);
                case 9 : return String.Format("Q{0:00}", 3);
                default: return String.Format("Q{0:00}", 4);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var sfdLabel = new Microsoft.Win32.SaveFileDialog();
            // Overwriting is confirmed later in the OK handler, so the dialog itself does not ask.
            sfdLabel.OverwritePrompt = false;
            sfdLabel.AddExtension = true;
            sfdLabel.DefaultExt = "xml";
            sfdLabel.Filter = "File HTKK (*.Xml)|*.xml";
            sfdLabel.FileName = txtPath.Text;

            var d = sfdLabel.ShowDialog();
            // ShowDialog returns null or false when cancelled, and the path already typed is then
            // kept.
            if (d.GetValueOrDefault())
                txtPath.Text = sfdLabel.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string path = txtPath.Text;
            if (System.IO.File.Exists(path))
            {
                var mb = ExMessageBox.Show(2615, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", path),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (mb == MessageBoxResult.No)
                    return;
            }

            // Passed empty, so the saver gets no extra arguments.
            var args = new Dictionary<string, object>();

            // Save Here
            string rs = TorriLix.GTGT.PL.NQ43.Save(path, "01_8_MGT_GTGT_TT80_251.xml", StartUp.dsReport.Tables["tbDetail"], args);
            switch (rs)
            {
                case "OK":
                    ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Close();
                    return;
            }

            // For any other result the form stays open. A missing file is reported so the user
            // can correct the path, otherwise the returned message is shown.
            if (!System.IO.File.Exists(path))
            {
                ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPath.Focus();
                txtPath.SelectAll();
                return;
            }
            MessageBox.Show(rs, "", MessageBoxButton.OK, MessageBoxImage.Error);

        }

        private void _FrmGLTHUEBK2AF4_Closed(object sender, EventArgs e)
        {
            if (isOk)
                ExMessageBox.Show(2620, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
           
            isOk = false;
            this.Close();
        }
    }
}
