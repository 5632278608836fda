/*
 * Lets the user choose a path and writes the tbDetail table of StartUp.dsReport to it as XML. The
 * default name comes from the period held in StartUp.ngay_ct1 and ngay_ct2. isOk records whether
 * the save worked, and the Closed handler shows a completion message only in that case.
 */
using System.Windows;
using Microsoft.Win32;
using DalnoLio;
using SmReport4;

namespace Glthuebk3TT80
{
    /// <summary>
    /// Interaction logic for XmlExportForm.xaml
    /// </summary>
    public partial class XmlExportForm : FormFilter
    {
        private bool isOk = false;
        public XmlExportForm()
        {
            InitializeComponent();
        }
        private void FrmGlthuebk3TT80F4_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, 1 Jan to 31 Mar 2024 gives K_XML followed by "01_2_GTGT_Q012024.xml".
            string sPath = StartUp.K_XML + string.Format("01_2_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Text = sPath;
            txtPath.Focus();
        }
        /// <summary>
        /// If both dates fall in the same month, that month is given as two digits. Otherwise an
        /// end month of 3, 6 or 9 gives Q01, Q02 or Q03, and any other end month gives Q04.
        /// </summary>
        private string GetQui()
        {
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            switch (StartUp.ngay_ct2.Month)
            {
                case 3:
                    return string.Format("Q{0:00}", 1);
                case 6:
                    return string.Format("Q{0:00}", 2);
                case 9:
                    return string.Format("Q{0:00}", 3);
            }
            return string.Format("Q{0:00}", 4);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog does not ask about overwriting, because OK asks itself when the file
            // already exists.
            var sav = new SaveFileDialog
            {
                OverwritePrompt = false,
                AddExtension = true,
                DefaultExt = "xml",
                Filter = "File HTKK (*.Xml)|*.xml",
                FileName = txtPath.Text
            };
            if (sav.ShowDialog().GetValueOrDefault())
                txtPath.Text = sav.FileName;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string path = txtPath.Text.Trim();
            if (!string.IsNullOrEmpty(path))
            {
                // The question defaults to No, and answering No stops the export.
                if ((System.IO.File.Exists(path) && ExMessageBox.Show(2710, "Tập tin [" + path + "] đã tồn tại, có ghi đè không?",
                                                                      MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No))
                    return;
                // When the save fails the dialog stays open with the path selected, so it can be
                // corrected.
                isOk = TaxXmlExporter.Save(txtPath.Text, StartUp.dsReport.Tables["tbDetail"],"#");
                if (isOk)
                    Close();
                else
                {
                    txtPath.Focus();
                    txtPath.SelectAll();
                }
            }
        }
        private void _FrmGlthuebk3TT80F4_Closed(object sender, System.EventArgs e)
        {
            if (!isOk)
                return;
            ExMessageBox.Show(2715,
                              "Chương trình đã thực hiện xong!",
                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

      
        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }

}
