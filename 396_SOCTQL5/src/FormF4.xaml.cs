/*
 * Lets the user confirm or change an XML output path and then saves StartUp.dtSoctql5 to it
 * through HTKK.Save. On load, the window proposes a path built from StartUp.K_XML and
 * StartUp.ToDate. The browse button can replace that path with a save-dialog choice. On OK, the
 * window saves to whatever txtPath holds, then closes and shows a completion message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using JalroTra;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Win32;

namespace SOCTQL5
{
    /// <summary>
    /// Interaction logic for FormF4.xaml
    /// </summary>
    public partial class FormF4 : SmReport.FormFilter
    {
        #region Construct

        public FormF4()
        {
            InitializeComponent();
        }
        #endregion

        #region
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When HTKK.Save returns false, the window stays open and no completion message
            // appears.
            if (!HTKK.Save(txtPath.Text, StartUp.dtSoctql5))
            {
                return;
            }
            this.Close();
            ExMessageBox.Show(2155, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            string directorypath = System.IO.Path.GetDirectoryName(txtPath.Text);
            // This sets the process-wide current directory, which steers where the dialog opens.
            if (Directory.Exists(directorypath)) Directory.SetCurrentDirectory(directorypath);
            // Choosing an existing file gives no overwrite confirmation.
            dialog.OverwritePrompt = false;
            dialog.AddExtension = true;
            dialog.DefaultExt = "xml";
            dialog.Filter = "File HTKK (*.Xml)|*.xml";
            dialog.FileName = System.IO.Path.GetFileName(txtPath.Text);

            if (dialog.ShowDialog() == true)
            {
                txtPath.Text = dialog.FileName;
            }
        }
        #endregion

        private void FormF4_Loaded(object sender, RoutedEventArgs e)
        {
            string path_file = "";
            // Version "2" uses the "_Q…_208" name. The quarter is Month / 3, so a June ToDate in
            // 2024 yields "BC26_AC_Q022024_208.xml".
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                path_file = ((StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals(@"\")) ? StartUp.K_XML : StartUp.K_XML + @"\\") + string.Format("BC26_AC_Q{0:00}{1:0000}_208.xml", StartUp.ToDate.Month / 3, StartUp.ToDate.Year);
            else path_file = ((StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals(@"\")) ? StartUp.K_XML : StartUp.K_XML + @"\\") + string.Format("BC26_AC_{0:00}{1:0000}.xml", StartUp.ToDate.Month / 3, StartUp.ToDate.Year);
            txtPath.Text = path_file;
            txtPath.Text = path_file;
            txtPath.Focus();
            LorlaNor.SysFunc.LoadIcon(this);
            // The title comes from CommandInfo["bar"] when M_LAN is "V", otherwise from "bar2",
            // and passes through Cat_Dau.
            this.Title = LorlaNor.SysFunc.Cat_Dau((JalroTra.StartupBase.M_LAN.Equals("V") ? StartUp.CommandInfo["bar"].ToString() : StartUp.CommandInfo["bar2"].ToString()));
        }
    }
}
