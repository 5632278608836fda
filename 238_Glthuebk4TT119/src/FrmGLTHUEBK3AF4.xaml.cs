using System;
using System.Windows;
using JalroTra;
using SmReport;
using HTKK = Glthuebk4.HTKK;

namespace Glthuebk4TT119
{
    /// <summary>
    /// The HTKK XML export of the purchase list (F4), after 069_Glthuebk4's FrmGLTHUEBK4F4: the path
    /// starts as K_XML + 01_2_GTGT_{period}{year}.xml; OK writes tbDetail through the family's HTKK
    /// writer (069_Glthuebk4/src/HTKK.cs, compiled in by link).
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
            string folder = StartUp.K_XML;
            if (folder.Length > 0 && !folder.EndsWith("\\")) folder += "\\";
            txtPath.Text = folder + string.Format("01_2_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Focus();
        }

        /// <summary>A one-month range gives the month ("05"), else the quarter of the end month ("Q02").</summary>
        private string GetQui()
        {
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            return string.Format("Q{0:00}", (StartUp.ngay_ct2.Month + 2) / 3);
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
            if (string.IsNullOrEmpty(filename))
                return;
            if (System.IO.File.Exists(filename))
                if (ExMessageBox.Show(2710, StartupBase.SysObj, "Tập tin [" + filename + "] đã tồn tại, có ghi đè không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            isOk = HTKK.Save(filename, StartUp.dsReport.Tables["tbDetail"].DefaultView.ToTable(), "#");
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
