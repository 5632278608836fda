/*
 * Lets the user choose an XML output path and then writes StartUp.tbDetail to it through HTKK. On
 * load, a default file name is built from three things: the first five characters of
 * ListParameter[0] (TNA01, TNA02 or TNC02), the M_VERSION_HTKK string, and the period dates
 * g_ngay1 and g_ngay2. A supplement prefix may be added, and the name is joined to the K_XML
 * folder. The browse button can replace that path. OK runs the save routine that matches the same
 * code and version, then shows a completion message and closes.
 */
#region DIRECTIVES

using System;
using System.Windows;
using System.IO;
using Microsoft.Win32;

using JalroTra;
using LorlaNor;
using SmReport;

#endregion

namespace TNCNBK05_TT80
{
    public partial class Glthuetk1nAF4 : FormFilter
    {
        #region CONSTANCTOR

        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Version "3" picks a save routine per code, and every other version uses the generic
            // HTKK.Save. Under version 3, a code other than the three listed saves nothing and
            // still reaches the message below.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
            {
                // Substring(0, 5) throws if the trimmed parameter has fewer than five characters.
                if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                {
                    // A false result returns early, so the form stays open and no message appears.
                    if (!HTKK.Save_TNA01_558(this.txtPath.Text, StartUp.tbDetail))
                        return;
                }
                else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                {
                    if (!HTKK.Save_TNA02_558(this.txtPath.Text, StartUp.tbDetail))
                        return;
                }
                else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNC02"))
                {
                    if (!HTKK.Save_TNC02_558(this.txtPath.Text, StartUp.tbDetail))
                        return;
                }
            }
            else
            {
                if (!HTKK.Save(this.txtPath.Text, StartUp.tbDetail))
                    return;
            }

            // Reached after a successful save, or when the version 3 branch matched no code.
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog contolFile = new SaveFileDialog();
            // The dialog starts from the folder of the current path only when that folder exists.
            string strDir = Path.GetDirectoryName(this.txtPath.Text);
            if (Directory.Exists(strDir))
            {
                // This changes the working directory for the whole process, not only for the
                // dialog.
                Directory.SetCurrentDirectory(strDir);
            }
            // With no overwrite prompt, picking an existing file gives no confirmation before the
            // save replaces it.
            contolFile.OverwritePrompt = false;
            contolFile.AddExtension = true;
            contolFile.DefaultExt = "xml";
            contolFile.Filter = "File HTKK (*.Xml)|*.xml";
            contolFile.FileName = Path.GetFileName(this.txtPath.Text);
            bool? ret = contolFile.ShowDialog();
            // Only a confirmed dialog replaces the path. Cancel returns false or null and keeps
            // the old text.
            if (ret == true) { this.txtPath.Text = contolFile.FileName; }
        }

        #endregion

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            // If the code matches none of the three, the name stays empty and the path ends at the
            // folder.
            string strFileName = "";
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // For example, g_ngay1 in January 2023 and g_ngay2 in December 2023 give
                    // 05_1_QTT_TNCN_TT80_2023_012023_122023_293.xml. The year comes from g_ngay2.
                    strFileName = String.Format("05_1_QTT_TNCN_TT80_{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    strFileName = String.Format("05_1_QTT_TNCN_TT80_{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else
                {
                    strFileName = String.Format("05_1_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
            }
            else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    strFileName = String.Format("05_2_QTT_TNCN_TT80_{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    strFileName = String.Format("05_2_QTT_TNCN_TT80_{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else
                {
                    strFileName = String.Format("05_2_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
            }
            else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNC02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    strFileName = String.Format("05_3_QTT_TNCN_TT80_{0}_{1}_{2}_293.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    strFileName = String.Format("05_3_QTT_TNCN_TT80_{0}_{1}_{2}_284.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
                else
                {
                    strFileName = String.Format("05_3_QTT_TNCN_{0}_{1}_{2}.xml", StartUp.g_ngay2.Year, StartUp.g_ngay1.ToString(@"MMyyyy"), StartUp.g_ngay2.ToString(@"MMyyyy"));
                }
            }

            // A positive supplement count adds a prefix, so 2 turns the name into bs2_05_1_...
            // while 0 or less leaves it unchanged.
            if (StartUp.nLanbosung > 0)
            {
                strFileName = String.Format("bs{0}_", StartUp.nLanbosung) + strFileName;
            }

            // K_XML must be non-empty for the last-character check. A folder already ending in a
            // backslash is used as is. Otherwise two backslash characters are appended, so D:\Xml
            // becomes D:\Xml\\ followed by the name.
            string strFullPath = ((StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")) ? StartUp.K_XML : StartUp.K_XML + "\\\\") + strFileName;

            this.txtPath.Text = strFullPath;
            SysFunc.LoadIcon(this);
        }
    }
}
