using System;
using System.Windows;
using SmReport;
using JalroTra;
using HTKK = Glthuebk4.HTKK;

namespace Glthuebk4TT78
{
    /// <summary>
    /// XML export of the purchase list (F4, Xuất XML), after the family's FrmGLTHUEBK4F4
    /// (069_Glthuebk4): the target path, proposed from K_XML and the period; OK writes the browse
    /// rows (StartUp.dsReport tbDetail) through HTKK.Save and closes after a successful save.
    /// </summary>
    public partial class FrmGLTHUEBK4AF4 : FormFilter
    {
        private bool isOk = false;

        public FrmGLTHUEBK4AF4()
        {
            InitializeComponent();
        }

        private void FrmGLTHUEBK4AF4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPath.Text = StartUp.K_XML + string.Format("01_2_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Focus();
        }

        /// <summary>
        /// The month ("05") when the period starts and ends in the same month, else the quarter
        /// of the end month ("Q01".."Q04"). The start date is the one the filter put in dtInfo.
        /// </summary>
        private string GetQui()
        {
            DateTime ngay_ct1 = Convert.ToDateTime(StartUp.dtInfo.Rows[0]["StartDate"]);
            if (ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            switch (StartUp.ngay_ct2.Month)
            {
                case 3: return "Q01";
                case 6: return "Q02";
                case 9: return "Q03";
                default: return "Q04";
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
            if (string.IsNullOrEmpty(filename))
                return;
            if (System.IO.File.Exists(filename)
                && ExMessageBox.Show(2710, StartupBase.SysObj, "Tập tin [" + filename + "] đã tồn tại, có ghi đè không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            isOk = HTKK.Save(filename, StartUp.dsReport.Tables["tbDetail"], "#");
            if (isOk)
                Close();
            else
            {
                txtPath.Focus();
                txtPath.SelectAll();
            }
        }

        private void _FrmGLTHUEBK4AF4_Closed(object sender, EventArgs e)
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
