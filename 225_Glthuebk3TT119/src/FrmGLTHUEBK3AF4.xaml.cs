using System;
using System.Windows;
using SmReport;
using JalroTra;

namespace Glthuebk3TT119
{
    /// <summary>
    /// HTKK XML export of the register (F4), after the family's 069_Glthuebk4 FrmGLTHUEBK4F4 and
    /// 320_Glthuebk3TT80 XmlExportForm: the path defaults to K_XML plus the period's file name,
    /// OK writes tbDetail through TaxXmlExporter.
    /// </summary>
    public partial class FrmGLTHUEBK3AF4 : FormFilter
    {
        private bool isOk = false;

        public FrmGLTHUEBK3AF4()
        {
            InitializeComponent();
        }

        private void FrmGLTHUEBK3AF4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPath.Text = StartUp.K_XML + string.Format("01_2_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Focus();
        }

        /// <summary>
        /// One month gives its two-digit number; otherwise the end month picks the quarter Q01-Q04.
        /// </summary>
        private string GetQui()
        {
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            switch (StartUp.ngay_ct2.Month)
            {
                case 3: return string.Format("Q{0:00}", 1);
                case 6: return string.Format("Q{0:00}", 2);
                case 9: return string.Format("Q{0:00}", 3);
                default: return string.Format("Q{0:00}", 4);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = txtPath.Text;
            if (dlg.ShowDialog() == true)
                txtPath.Text = dlg.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string filename = txtPath.Text.Trim();
            if (string.IsNullOrEmpty(filename)) return;
            if (System.IO.File.Exists(filename))
                if (ExMessageBox.Show(2710, StartupBase.SysObj, "Tập tin [" + filename + "] đã tồn tại, có ghi đè không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            isOk = TaxXmlExporter.Save(filename, StartUp.dsReport.Tables["tbDetail"], "#");
            if (isOk) Close();
            else
            {
                txtPath.Focus();
                txtPath.SelectAll();
            }
        }

        private void _FrmGLTHUEBK3AF4_Closed(object sender, EventArgs e)
        {
            if (!isOk) return;
            ExMessageBox.Show(2715, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }
}
