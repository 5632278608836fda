#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using JalroTra;

#endregion

namespace glthuebk2TT28
{
    public partial class FrmGLTHUEBK2AF4
    {
        private bool isOk = false;

        public FrmGLTHUEBK2AF4()
        {
            InitializeComponent();
        }

        private void _FrmGLTHUEBK2AF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Default name is 01_1_GTGT_ + period + four-digit year of ngay_ct2. A single-month
            // period in month 3 gives 01_1_GTGT_03yyyy.xml, and a quarter ending in month 6 gives
            // 01_1_GTGT_Q02yyyy.xml.
            var fileName = StartUp.K_XML + string.Format("01_1_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Text = fileName;
            txtPath.Focus();
        }

        private string GetQui()
        {
            // A start and end in the same month counts as a monthly period. Otherwise the quarter
            // is taken from the end month only, and any end month other than 3, 6 or 9 yields Q04.
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month) return string.Format("{0:00}", StartUp.ngay_ct2.Month);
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
            var saveFileDialog = new SaveFileDialog
            {
                OverwritePrompt = false,
                AddExtension = true,
                DefaultExt = "xml",
                Filter = "File HTKK (*.Xml)|*.xml",
                FileName = txtPath.Text
            };
            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns bool?, where null or false means the user cancelled, so the typed
            // path is kept.
            if (result != null && (bool) result) txtPath.Text = saveFileDialog.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var filePath = txtPath.Text.Trim();
            if (!string.IsNullOrEmpty(filePath))
            {
                // The overwrite question is asked here because the save dialog has OverwritePrompt
                // turned off.
                if (File.Exists(filePath))
                    if (ExMessageBox.Show(2615, StartupBase.SysObj, "Tập tin [" + filePath + "] đã tồn tại, có ghi đè không?", "", System.Windows.MessageBoxButton.YesNo,
                            System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                // DefaultView.ToTable copies only the rows and order the view currently exposes.
                // "#" is the numeric format for amounts.
                isOk = glthuebk2ND119.HTKK.Save(txtPath.Text, StartUp.dsReport.Tables["tbDetail"].DefaultView.ToTable(), "#");

                if (isOk) Close();
                else {
                    txtPath.Focus();
                    txtPath.SelectAll();
                }
            }
        }

        private void _FrmGLTHUEBK2AF4_Closed(object sender, EventArgs e)
        {
            // The completion message appears only after a successful save. Cancel clears isOk
            // first.
            if (!isOk) return;
            ExMessageBox.Show(2620, StartupBase.SysObj,"Chương trình đã thực hiện xong!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }
}
