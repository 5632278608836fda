/*
 * Exports StartUp.dtGltcb to an XML file through HTKK.Save. On load it builds a default path from
 * StartUp.K_XML, the year of StartUp.Ngay_ct and the form code, which it stores in the static Mau
 * so that HTKK can choose a layout. The browse button lets the user pick another file. OK saves
 * and closes on success, or puts focus back on the path box on failure.
 */
using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltcb
{
    /// <summary>
    /// Interaction logic for GltcbF4.xaml
    /// </summary>
    public partial class GltcbF4
    {
        public GltcbF4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // HTKK.Save shows its own messages, so a false result only refocuses the path box.
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltcb))
            {
                txtPath.Focus();
            }
            else
            {
                ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var oDlg = new Microsoft.Win32.SaveFileDialog();
            string dir = null;
            try
            {
                // When the text is not a valid path, dir stays null and the dialog starts in its
                // default folder.
                dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            }
            catch (ArgumentException) { }
            catch (System.IO.PathTooLongException) { }
            if (System.IO.Directory.Exists(dir))
                System.IO.Directory.SetCurrentDirectory(dir);

            // HTKK.Save asks about overwriting itself, so the dialog does not prompt.
            oDlg.OverwritePrompt = false;
            oDlg.AddExtension = true;
            oDlg.DefaultExt = "xml";
            oDlg.Filter = "File HTKK (*.Xml)|*.xml";
            try
            {
                oDlg.FileName = System.IO.Path.GetFileName(txtPath.Text);
            }
            catch (ArgumentException) { }
            var result = oDlg.ShowDialog();
            if (result != null && result.Value)
                txtPath.Text = oDlg.FileName;

        }

        /// <summary>
        /// Static so HTKK can read the form code without a reference to this window; it is set on
        /// load, so Save depends on this window having loaded first.
        /// </summary>
        static string _mau;
        public static string Mau
        {
            get { return _mau; }
            set { _mau = value; }
        }

        private void FrmGltcbF4_Loaded(object sender, RoutedEventArgs e)
        {
            // get file name
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            // A separator is appended unless K_XML already ends with a backslash.
            var dir =
                StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals(@"\") ? StartUp.K_XML : StartUp.K_XML + @"\\";

            // Codes ending in 48 or 138 get the 48_01 file name and all other codes the 15_01
            // name, each with the year of Ngay_ct.
            if(Mau.EndsWith("48")||Mau.EndsWith("138"))
                dir += string.Format("48_01_CDKT_{0}.XML", StartUp.Ngay_ct.Year);
            else
                dir += string.Format("15_01_CDKT10_{0}.XML", StartUp.Ngay_ct.Year);
            txtPath.Text = dir;

            LorlaNor.SysFunc.LoadIcon(this);
        }
    }
}
