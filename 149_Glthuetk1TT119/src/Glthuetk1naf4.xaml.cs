/*
 * A dialog that chooses where to export StartUp.dtGlthuetk1tt119 as an XML file and passes it to
 * HTKK.Save. On load, it proposes a file name from K_XML, the supplement number, a month or
 * quarter code and the year. The browse button lets the user change that path. OK closes the form
 * only after a successful save.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Runtime.Remoting.Messaging;
using SmReport;
using LorlaNor;
using System.IO;
using Microsoft.Win32;
using SmErrorLib;

namespace Glthuetk1TT119
{
    /// <summary>
    /// Interaction logic for Glthuetk1nAF4.xaml
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        #region Contructor

        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }
        #endregion

        #region public member

        #endregion

        #region member variable

        #endregion

        #region public function

        #endregion

        #region event


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A txtPs value of "1" becomes the ps_tk_ck flag. If Save fails or the user declines
            // to overwrite, the dialog stays open so the path can be changed.
            bool result = HTKK.Save(txtPath.Text, StartUp.dtGlthuetk1tt119, txtPs.Text.Trim() == "1");
            if (!result) return;
            
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
           
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();

            // Starting the save dialog in the current path's folder requires changing the
            // process-wide current directory, which persists after the dialog closes.
            string path = System.IO.Path.GetDirectoryName(txtPath.Text);
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.SetCurrentDirectory(path);

            // The overwrite prompt is off here because HTKK.Save asks before replacing an existing
            // file.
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
            // Defaults the flag to "1", so ps_tk_ck is true unless the user changes it.
            txtPs.Text = "1";
            txtPs.Focus();
            // Appends backslashes when K_XML does not already end in one, adds "bs{n}_" only for a
            // non-zero nLanbosung, then the period code and the four-digit year of the end
            // period's start.
            string fileName = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\")
                + (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                + string.Format("01_GTGT_{0}{1:0000}.xml", GetQui(), NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Year);
            txtPath.Text = fileName;

        }

        /// <summary>
        /// Returns a two-digit month when both periods start in the same month; otherwise, a
        /// quarter chosen only from the end month. For example, start months 1 and 3 give "Q01",
        /// and 5 and 5 give "05".
        /// </summary>
        private string GetQui()
        {
            int m1 =  NgayTC.StartOfPeriod(StartUp.Nam1,StartUp.Ky1).Month;
            int m2 =  NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;
            if (m1 == m2)
                return string.Format("{0:00}", m2);
            switch (m2)
            {
                case 3:
                    return string.Format("Q{0:00}", 1);
                case 6:
                    return string.Format("Q{0:00}", 2);
                case 9:
                    return string.Format("Q{0:00}", 3);
                                
            }
            // Any end month other than 3, 6 or 9 falls through to Q04, so 12 and also 5 (with
            // differing months) both yield "Q04".
            return string.Format("Q{0:00}", 4);
        }
        #endregion

        #region Private Function

        #endregion

    }
}
