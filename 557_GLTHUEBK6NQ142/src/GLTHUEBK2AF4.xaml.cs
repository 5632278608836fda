/*
 * Lets the user choose where to save a tax-declaration XML export, then writes it there. On load
 * it builds a default file name from settings, the period dates and the supplement count on the
 * parent form, and joins it to the export folder. The browse button may replace that path.
 * Confirming saves the report data set to the path through HTKK.Save, and the form then closes
 * unless the save fails and no file exists at the path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using SmReport;
using LorlaNor;
using Infragistics.Windows.DataPresenter;

namespace GLTHUEBK6NQ142
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2AF4.xaml
    /// </summary>
    public partial class FrmGLTHUEBK2AF4 : SmReport.FormFilter
    {
        bool isOk = false;
        public FrmGLTHUEBK2AF4()
        {
            InitializeComponent();
        }

        private void _FrmGLTHUEBK2AF4_Loaded(object sender, RoutedEventArgs e)
        {
            string cqt_cc = JalroTra.Sys.Setting["HTKK.CQT.CC"];
            string cqt_nn = JalroTra.Sys.Setting["HTKK.CQT.NN"];
            string ma_nganh = JalroTra.Sys.Setting["GTGT.TT80.MA_NGANH"];
            string FILENAME = "";
            // Only versions 6 and 7 build a default name. For any other version FILENAME stays
            // empty, so the path becomes just the export folder.
            if (StartUp.M_VER_HTKK_NEW.Equals("6"))
            {
                if (StartUp.Pp_tinh_thue == "1")
                {
                    FILENAME = string.Format("01_10_MGT_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_274.xml", cqt_nn, ma_nganh, GetQui(), StartUp.ngay_ct2.Year);
                }
                else
                    FILENAME = string.Format("04_3_MGT_GTGT_TT80_CQTQL{0}_{1}{2:0000}_274.xml", cqt_nn, GetQui(), StartUp.ngay_ct2.Year);
                // The supplement count is compared untrimmed, so any text other than exactly "0"
                // adds a "bs<count>_" prefix. For example, a count of 2 gives "bs2_01_10_...".
                if (StartUp._frmGLTHUEBK2A.txtLanBosung.Text != "0")
                    FILENAME = "bs" + StartUp._frmGLTHUEBK2A.txtLanBosung.Text.Trim() + "_" + FILENAME;
            }
            else if (StartUp.M_VER_HTKK_NEW.Equals("7"))
            {
                if (StartUp.Pp_tinh_thue == "1")
                {
                    FILENAME = string.Format("01_10_MGT_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_283.xml", cqt_nn, ma_nganh, GetQui(), StartUp.ngay_ct2.Year);
                }
                else
                    FILENAME = string.Format("04_3_MGT_GTGT_TT80_CQTQL{0}_{1}{2:0000}_274.xml", cqt_nn, GetQui(), StartUp.ngay_ct2.Year);
                if (StartUp._frmGLTHUEBK2A.txtLanBosung.Text != "0")
                    FILENAME = "bs" + StartUp._frmGLTHUEBK2A.txtLanBosung.Text.Trim() + "_" + FILENAME;
            }
            txtPath.Text = Path.Combine(StartUp.K_XML, FILENAME);
            txtPath.Focus();
        }

        private string GetQui()
        {
            // Only the months are compared. A one-month period gives its two-digit month, e.g. May
            // gives "05". Otherwise the end month picks the quarter: March gives "Q01", June
            // "Q02", September "Q03" and any other month "Q04".
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            else
            {
                switch (StartUp.ngay_ct2.Month)
                {
                    case 3: return string.Format("Q{0:00}", 1);
                    case 6: return string.Format("Q{0:00}", 2);
                    case 9: return string.Format("Q{0:00}", 3);
                    default: return string.Format("Q{0:00}", 4);
                }
            }
        }




        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Choosing an existing file raises no overwrite prompt. The path only changes when the
            // dialog returns true.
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
            string FILENAME = txtPath.Text;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            string return_val = "";
            // For any other version return_val stays empty and falls through to the default
            // branch.
            if (StartUp.M_VER_HTKK_NEW.Equals("6") || StartUp.M_VER_HTKK_NEW.Equals("7"))
                return_val = HTKK.Save(FILENAME, StartUp.dsReport);
            switch (return_val)
            {
                case "OK":
                    JalroTra.ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                // After a failed save, the form stays open only when no file exists at the path.
                // If a file exists there, the form still closes with no message.
                default:
                    if (!File.Exists(FILENAME))
                    {
                        JalroTra.ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtPath.Focus();
                        txtPath.SelectAll();
                        return;
                    }
                    break;
            }
            this.Close();
        }

        private void _FrmGLTHUEBK2AF4_Closed(object sender, EventArgs e)
        {
            // Whether the completion message shows depends on isOk, which cancelling clears before
            // closing.
            if (!isOk)
                return;
            JalroTra.ExMessageBox.Show(2620, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            this.Close();
        }
    }
}
