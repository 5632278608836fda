/*
 * Output dialog for the HTKK XML export. On load it builds a default path from the StartUp export
 * folder, the report code, the version and the period dates. The browse button lets the user pick
 * another file. OK hands the path and StartUp.tbDetail to HTKK.Save and closes the window only
 * when saving succeeds.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using LorlaNor;

namespace TNCNBK05_TT92
{
    public partial class Glthuetk1nAF4 : SmReport.FormFilter
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A false result keeps the window open, so the path can be changed and the save
            // retried.
            if (!HTKK.Save(txtPath.Text, StartUp.tbDetail))
                return;

            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // Only an existing folder becomes the current directory before the dialog opens.
            string directory = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(directory))
                Directory.SetCurrentDirectory(directory);

            // Picking an existing file raises no overwrite question.
            dialog.OverwritePrompt = false;
            dialog.AddExtension = true;
            dialog.DefaultExt = "xml";
            dialog.Filter = "File HTKK (*.Xml)|*.xml";
            dialog.FileName = Path.GetFileName(txtPath.Text);

            if (dialog.ShowDialog() == true)
                txtPath.Text = dialog.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            string formNumber = null;

            // An exact TNA01 gives form 1, any code starting with TNA02 gives 2, and an exact
            // TNC02 gives 3; any other code leaves the file name empty, so the path is the folder
            // alone.
            if (StartUp.ListParameter[0].Trim().Equals("TNA01"))
                formNumber = "1";
            else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                formNumber = "2";
            else if (StartUp.ListParameter[0].Trim().Equals("TNC02"))
                formNumber = "3";

            if (formNumber != null)
            {
                // E.g. form 2, with g_ngay1 in March and g_ngay2 in June of year Y and HTKK
                // version 2, gives 05_2_QTT_TNCN_Y_03Y_06Y_216.xml.
                string suffix = StartUp.M_VERSION_HTKK.Trim().Equals("2") ? "_216.xml" : ".xml";
                fileName = string.Format("05_{0}_QTT_TNCN_{1}_{2}_{3}{4}", formNumber,
                    StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString("MMyyyy"), StartUp.g_ngay2.ToString("MMyyyy"), suffix);
            }

            // A folder that does not end in a backslash gets two backslash characters appended.
            string folder = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")
                ? StartUp.K_XML
                : StartUp.K_XML + "\\\\";
            txtPath.Text = folder + fileName;
            SysFunc.LoadIcon(this);
        }
    }
}
