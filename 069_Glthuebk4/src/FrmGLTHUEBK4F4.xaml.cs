/*
 * Dialog that asks where to write the XML declaration file and writes the report's detail table
 * there through HTKK.Save. When it loads, it proposes a name made from the K_XML folder, a period
 * code taken from StartUp.ngay_ct1 and ngay_ct2, and the year of ngay_ct2, and the browse button
 * can replace that name. OK asks before overwriting, saves with the "#" amount format and records
 * success in isOk, which the Closed handler reads to decide whether to show the completion
 * message.
 */
using System;
using System.Windows;
using SmReport;
using JalroTra;


namespace Glthuebk4
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK4F4.xaml
    /// </summary>
    public partial class FrmGLTHUEBK4F4 : FormFilter
    {
        /// <summary>
        /// Set only by a save attempt, so it stays false if the dialog is cancelled or closed in
        /// any other way.
        /// </summary>
        private bool isOk = false;
        public FrmGLTHUEBK4F4()
        {
            InitializeComponent();
        }

        private void FrmGLTHUEBK4F4_Loaded(object sender, RoutedEventArgs e)
        {
            string temp = StartUp.K_XML + string.Format("01_2_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Text = temp;
            txtPath.Focus();
        }

        /// <summary>
        /// A one-month period gives the two-digit month, e.g. 05; a longer period gives the quarter
        /// of its end month: 3 gives Q01, 6 gives Q02, 9 gives Q03 and any other month gives Q04.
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
                default:
                    return string.Format("Q{0:00}", 4);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // The dialog does not warn about overwriting because the OK handler asks about an
            // existing file itself.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = txtPath.Text;

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
                txtPath.Text = dlg.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string filename = txtPath.Text.Trim();
            if (!string.IsNullOrEmpty(filename))
            {
                // An existing file triggers a Yes/No question with No as the default, and
                // answering No leaves the dialog open.
                if (System.IO.File.Exists(filename))
                    if (ExMessageBox.Show(2710, StartupBase.SysObj, "Tập tin [" + filename + "] đã tồn tại, có ghi đè không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

                isOk = HTKK.Save(txtPath.Text, StartUp.dsReport.Tables["tbDetail"], "#");

                if (isOk) Close();
                else
                {
                    // On failure the path stays selected so it can be corrected.
                    txtPath.Focus();
                    txtPath.SelectAll();
                }
            }
        }

        private void _FrmGLTHUEBK4F4_Closed(object sender, EventArgs e)
        {
            if (!isOk) return;

            ExMessageBox.Show(2715, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);

        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }
}
