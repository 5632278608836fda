/*
 * Builds a default export path for a report XML file when the window loads, lets the user change
 * it through a save dialog, and on confirmation writes StartUp.dtGltcb to that path with
 * HTKK.Save. The load handler needs to run before confirming, since it sets both the path box and
 * the static Mau field from StartUp settings.
 */
namespace Gltcb200
{
    using System;
    using System.Windows;
    using Microsoft.Win32;
    using JalroTra;
    using SmReport;
    using LorlaNor;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Interaction logic for GltcbF4.xaml
    /// </summary>
    public partial class GltcbF4 : FormFilter
    {
         public GltcbF4()
         {
             InitializeComponent();
         }

         /// <summary>
         /// A failed save keeps the window open and returns focus to the path box so the path can
         /// be corrected; only a successful save shows the completion message and closes the
         /// window.
         /// </summary>
         private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
         {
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
             var saveFileDialog = new SaveFileDialog();
             string curextDir = null;
             // A malformed path in the box throws here; the exception is ignored so the dialog
             // still opens, just without a starting folder.
             try
             {
                 curextDir = Path.GetDirectoryName(txtPath.Text);
             }
             catch (ArgumentException) { }
             catch (PathTooLongException) { }

             if (Directory.Exists(curextDir)) System.IO.Directory.SetCurrentDirectory(curextDir);
             // Choosing an existing file gives no overwrite confirmation.
             saveFileDialog.OverwritePrompt = false;
             saveFileDialog.AddExtension = true;
             saveFileDialog.DefaultExt = "xml";
             saveFileDialog.Filter = "File HTKK (*.Xml)|*.xml";
             try
             {
                 // If the text cannot be parsed as a path, the dialog opens with no file name
                 // filled in.
                 saveFileDialog.FileName = Path.GetFileName(txtPath.Text);
             }
             catch (ArgumentException) { }

             if (saveFileDialog.ShowDialog() == true) txtPath.Text = saveFileDialog.FileName;
         }

         /// <summary>
         /// Static, so the value is shared by every instance and is replaced on each load.
         /// </summary>
         private static string _mau;
         public static string Mau
         {
             get { return _mau; }
             set { _mau = value; }
         }

         private void FrmGltcbF4_Loaded(object sender, RoutedEventArgs e)
         {
	            // Mau is the text before the first colon of M_TT_QD, trimmed; for example "200:
	            // ..." gives "200".
	            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();

	            var year = StartUp.Ngay_ct.Year ;
	            // When the fiscal year does not start on 1 January, the year comes from the fiscal
	            // start date: Ngay_ct 31/03/2024 with a start of 01/04/2023 gives 2023.
	            if (!NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMM").Equals("0101") )
	            {
		            year = NgayTC.GetStartDate(StartUp.Ngay_ct).Year;
	            }
	            string path ;
	            path = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")?  StartUp.K_XML :  StartUp.K_XML + "\\\\";
	            // This branch names the file with Ngay_ct's own year, not the fiscal year worked
	            // out above. If Mau matches none of these checks, path stays as the folder alone.
	            if (Mau.EndsWith("48") || Mau.EndsWith("138"))
	                path = path + string.Format("48_01_CDKT_{0}.XML", StartUp.Ngay_ct.Year);
	            else
		        {

		            if (Mau.Contains("200"))
		            {
		                // A version setting of "2" adds a suffix to the file name; otherwise the
		                // name is the same without it.
		                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
		                    path = path + string.Format("200_01_CDKT_{0}_{1}_{2}_{3}_226.XML", year,
		                        NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
		                        StartUp.Ngay_ct.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
		                else
		                    path = path + string.Format("200_01_CDKT_{0}_{1}_{2}_{3}.XML", year,
		                        NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
		                        StartUp.Ngay_ct.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
		            }
		            else if (Mau.Contains("133"))
		            {
                        // Mau_bc ending in "A" selects B01B, and anything else selects B01A.
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                            path = path + string.Format("133_{0}_01_THTC_{1}_{2}_{3}_232.xml", StartUp.Mau_bc.EndsWith("A")?"B01B":"B01A", year,
                                NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
                                StartUp.Ngay_ct.ToString("ddMMyyyy"));
                        else
                            path = path + string.Format("133_{0}_01_THTC_{1}_{2}_{3}.xml", StartUp.Mau_bc.EndsWith("A") ? "B01B" : "B01A", year,
                                NgayTC.GetStartDate(StartUp.Ngay_ct).ToString("ddMMyyyy"),
                                StartUp.Ngay_ct.ToString("ddMMyyyy"));

		            }
	            }

	            txtPath.Text = path;
	}
}
}
