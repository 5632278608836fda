/*
 * A dialog that proposes an XML output path for a personal income tax report and saves the report
 * table StartUp.dtTNCNTK1 there. When loaded, it builds a default file name from the report code,
 * tax-software version, period type and supplement count held in StartUp, then puts that name
 * after the K_XML folder in txtPath. The browse button lets the user change that path through a
 * save dialog. OK calls HTKK.Save with the current path and closes the dialog only when the save
 * reports success.
 */
using System.Windows;
using LorlaNor;
using SmReport;
using Microsoft.Win32;
using System;
using System.Windows.Controls;
using System.IO;
using System.Data.SqlClient;
using JalroTra;

namespace TNCNTK1_TT92_2
{
    /// <summary>
    /// Interaction logic for Glthuetk1naf4.xaml
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If the save returns false, the method stops here and the dialog stays open so the
            // user can change the path.
            if (!HTKK.Save(txtPath.Text, StartUp.dtTNCNTK1)) return;
            
            JalroTra.ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "",
                                                  MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used only to pick a target file name. Nothing is written here, and
            // overwrite prompting is off, so an existing file can be chosen without a warning.
            SaveFileDialog openFileDialog1 = new SaveFileDialog();
            string path = System.IO.Path.GetDirectoryName(txtPath.Text);
            // Changing the process's current directory to the folder already in txtPath, when it
            // exists, is intended to make the dialog start there.
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.SetCurrentDirectory(path);
            openFileDialog1.OverwritePrompt = false;
            openFileDialog1.AddExtension = true;
            openFileDialog1.DefaultExt = "xml";
            openFileDialog1.Filter = "File HTKK (*.Xml)|*.xml";
            // Prefills the dialog with the current file name. DefaultExt and AddExtension add
            // ".xml" when the user leaves the extension off.
            openFileDialog1.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (openFileDialog1.ShowDialog() == true)
                txtPath.Text = openFileDialog1.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            // For the 05KK and 06KK codes, characters 5 and 6 of sParam give the form number. For
            // "TNCN-05KK_TT92", Substring(5, 2) is "05".
            if ((StartUp.sParam.Trim().Equals("TNCN-05KK_TT92") || StartUp.sParam.Trim().Equals("TNCN-06KK_TT92")))
            {
                // Under version "1", both 05KK and 06KK names use the "_KK_TNCN_" pattern, taken
                // from the plain branch without the "_216" suffix.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                {
                    fileName = StartUp.M_VERSION_HTKK.Trim().Equals("2") ?  StartUp.isBaoCaoThang ? string.Format("{0}_KK_TNCN_{1}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                        : string.Format("{0}_KK_TNCN_Q{1:00}{2:0000}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1) 
                        : StartUp.isBaoCaoThang ? string.Format("{0}_KK_TNCN_{1}.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                        : string.Format("{0}_KK_TNCN_Q{1:00}{2:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1);
                }
                else
                {
                    if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92"))
                    {
                        // For 05KK outside version "1", monthly reports use the month and year of
                        // M_ngay_ct2, and quarterly ones use Q plus a two-digit quarter and
                        // four-digit year. Quarter 3 is written as "03". Version "2" adds "_216"
                        // before ".xml".
                        fileName = StartUp.M_VERSION_HTKK.Trim().Equals("2") ?  StartUp.isBaoCaoThang ? string.Format("{0}_KK_TNCN_{1}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                            : string.Format("{0}_KK_TNCN_Q{1:00}{2:0000}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1) 
                            : StartUp.isBaoCaoThang ? string.Format("{0}_KK_TNCN_{1}.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                            : string.Format("{0}_KK_TNCN_Q{1:00}{2:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1);
                    }
                    else
                    {
                        // 06KK outside version "1" uses the "_TNCN_" pattern, with no "KK", and
                        // the same period and "_216" rules.
                        fileName = StartUp.M_VERSION_HTKK.Trim().Equals("2") ?  StartUp.isBaoCaoThang ? string.Format("{0}_TNCN_{1}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                            : string.Format("{0}_TNCN_Q{1:00}{2:0000}_216.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1) 
                            : StartUp.isBaoCaoThang ? string.Format("{0}_TNCN_{1}.xml", StartUp.sParam.Substring(5, 2), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                            : string.Format("{0}_TNCN_Q{1:00}{2:0000}.xml", StartUp.sParam.Substring(5, 2), StartUp.qui, StartUp.Nam1);
                    }
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92") || StartUp.sParam.Trim().Substring(5, 2).Equals("06"))
            {
                fileName = StartUp.M_VERSION_HTKK.Trim().Equals("2") ?  string.Format("05_QTT_TNCN_{0}_{1}_{2}_216.xml", StartUp.M_ngay_ct2.Year.ToString(), NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy")) 
                    : string.Format("05_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.M_ngay_ct2.Year.ToString(), NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MMyyyy"), StartUp.M_ngay_ct2.ToString("MMyyyy"));
            }

            else
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // A supplement count of 0 gives no prefix. A count of 2 gives "bs2_".
                    string sbs = StartUp.nLanbosung.ToString() == "0" ? "" : $"bs{StartUp.nLanbosung}_";
                    // When qui is 0, the name uses "A" and period Ky1, and otherwise "B" and the
                    // quarter. For qui 4, the period part is "B_TNCN10_04" followed by the year.
                    fileName = sbs + string.Format("{0}{1}_TNCN10_{2:00}{3:0000}_216.xml", new object[] { StartUp.sParam.Substring(5, 2), StartUp.qui.Equals(0) ? "A" : "B", StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1 });
                }
                else
                {
                    string sbs = StartUp.nLanbosung.ToString() == "0" ? "" : $"bs{StartUp.nLanbosung}_";
                    fileName = sbs + string.Format("{0}{1}_TNCN10_{2:00}{3:0000}.xml", new object[] { StartUp.sParam.Substring(5, 2), StartUp.qui.Equals(0) ? "A" : "B", StartUp.qui.Equals(0) ? StartUp.Ky1 : StartUp.qui, StartUp.Nam1 });
                }


            }
            // Only this last branch adds the supplement prefix itself. This line adds it to the
            // other names, and the StartsWith check keeps it from being added twice.
            if (StartUp.nLanbosung > 0 && !fileName.StartsWith($"bs{StartUp.nLanbosung}_")) fileName = $"bs{StartUp.nLanbosung}_" + fileName;
            // Joins the K_XML folder and the file name, adding separator text only when the folder
            // does not already end in a backslash.
            string sPath = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + fileName;
            txtPath.Text = sPath;
            SysFunc.LoadIcon(this);
        }
    }
}
