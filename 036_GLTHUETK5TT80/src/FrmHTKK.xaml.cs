/*
 * Dialog that collects three tax-office choices and an output path, then writes
 * StartUp.dtGLTHUETK5TT80 to an XML file. On load it fills the three combos from
 * Tinh_Thanh.GetList, restores earlier choices from Sys.Setting and proposes a file name. Choosing
 * a cboxCQT_capcuc row narrows cboxCQT_xa through FilterByParent, and for parent codes 000, 825
 * and 827 it also narrows cboxCQT_noinop. Choosing a cboxCQT_noinop row renames the file. OK
 * validates the choices, writes them back to the settings, then calls BVMT.Save with the template
 * that matches the HTKK version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using DalnoLio;

namespace GLTHUETK5TT80
{
    public partial class GLTHUETK5TT80F4 : SmReport4.FormFilter
    {
        /// <summary>
        /// Rows from GetList("1") for cboxCQT_xa. SetDataSource copies them, so filtering in that
        /// combo leaves this table untouched.
        /// </summary>
        private DataTable dtcapxa;

        public GLTHUETK5TT80F4()
        {
            InitializeComponent();
            cboxCQT_xa.PreviewKeyDown += cboxCQT_xa_PreviewKeyDown;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (cboxCQT_capcuc.SelectedItem == null)
            {
                ExMessageBox.Show(3103, "Chưa chọn cục thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboxCQT_capcuc.Focus();
                return;
            }

            DataRowView capCuc = cboxCQT_capcuc.SelectedItem as DataRowView;
            string maCha = capCuc["ma_cha"].ToString();
            // The cboxCQT_noinop selection is read before the village lookup and put back after
            // it.
            object noiNopTruoc = cboxCQT_noinop.SelectedItem;

            // Text typed without a chosen item is compared, trimmed and case-insensitive, with the
            // display column of the current view. The first equal row becomes the selection.
            if (cboxCQT_xa.SelectedItem == null && !string.IsNullOrEmpty(cboxCQT_xa.Text))
            {
                DataView dvXa = cboxCQT_xa.ItemsSource as DataView;
                if (dvXa != null)
                {
                    DataRowView match = dvXa.Cast<DataRowView>().FirstOrDefault(x =>
                        string.Equals(x[cboxCQT_xa.DisplayMemberPath]?.ToString().Trim(), cboxCQT_xa.Text.Trim(), StringComparison.CurrentCultureIgnoreCase));
                    if (match != null)
                        cboxCQT_xa.SelectedItem = match;
                }
            }

            if (noiNopTruoc != null)
                cboxCQT_noinop.SelectedItem = noiNopTruoc;

            // The village may be left empty only when the parent code is 000, 825 or 827, and it
            // is then saved as an empty setting.
            if (cboxCQT_xa.SelectedItem == null && !new[] { "000", "825", "827" }.Contains(maCha))
            {
                ExMessageBox.Show(3106, "Xã/Phường không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboxCQT_xa.Focus();
                return;
            }

            if (cboxCQT_noinop.SelectedItem == null)
            {
                ExMessageBox.Show(3104, "Chưa chọn nơi nộp thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboxCQT_noinop.Focus();
                return;
            }

            string path = txtPath.Text;
            if (File.Exists(path))
            {
                // Overwriting an existing file needs confirmation, with No as the default answer.
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", path), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }

            DataRowView xa = cboxCQT_xa.SelectedItem as DataRowView;
            DataRowView noiNop = cboxCQT_noinop.SelectedItem as DataRowView;

            // Loaded reads these settings to restore the choices. They are assigned before the
            // save, whatever its result.
            DalnoLio.Sys.Setting["HTKK.CQT.CC"] = capCuc["ma"].ToString().Trim();
            DalnoLio.Sys.Setting["HTKK.CQT.XA"] = xa != null ? xa["ma"].ToString().Trim() : "";
            DalnoLio.Sys.Setting["HTKK.CQT.NN"] = noiNop["ma"].ToString().Trim();

            Dictionary<string, object> param = new Dictionary<string, object>();
            string result;
            // HTKK version 4 selects the 283 template and any other value selects 251, the same
            // suffix the file name gets.
            if (StartUp.M_VER_HTKK_NEW.Trim().Equals("4"))
                result = TorriLix.BVMT.Save(path, "01_TBVMT_TT80_283.xml", StartUp.dtGLTHUETK5TT80, param);
            else
                result = TorriLix.BVMT.Save(path, "01_TBVMT_TT80_251.xml", StartUp.dtGLTHUETK5TT80, param);

            // A failed save keeps the form open. A missing file is reported as such, otherwise
            // the returned message is shown.
            if (result == "OK")
            {
                ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (!File.Exists(path))
            {
                ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPath.Focus();
                return;
            }
            else
            {
                MessageBox.Show(result, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The dialog opens in the folder of the current path by changing the process current
            // directory, but only when that folder exists.
            string folder = string.IsNullOrEmpty(txtPath.Text) ? "" : Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(folder))
                Directory.SetCurrentDirectory(folder);
            // No prompt here, because ConfirmGridView_OnOk asks before it writes.
            dialog.OverwritePrompt = false;
            dialog.AddExtension = true;
            dialog.DefaultExt = "xml";
            dialog.Filter = "File HTKK (*.Xml)|*.xml";
            dialog.FileName = Path.GetFileName(txtPath.Text);
            if (dialog.ShowDialog() == true)
                txtPath.Text = dialog.FileName;
        }

        private void FrmGLTHUETK5TT80F4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPath.Focus();
            // The same catalogue call with arguments 2, 1 and 0 fills the top-level, village and
            // place-of-payment combos.
            DataTable dtCapCuc = TorriLix.Catalogue.Tinh_Thanh.GetList("2");
            dtcapxa = TorriLix.Catalogue.Tinh_Thanh.GetList("1");
            DataTable dtNoiNop = TorriLix.Catalogue.Tinh_Thanh.GetList("0");

            cboxCQT_capcuc.ItemsSource = dtCapCuc.DefaultView;
            cboxCQT_capcuc.DisplayMemberPath = "ten";
            cboxCQT_capcuc.SelectedIndex = -1;

            cboxCQT_xa.SetDataSource(dtcapxa, "ten");

            cboxCQT_noinop.ItemsSource = dtNoiNop.DefaultView;
            cboxCQT_noinop.DisplayMemberPath = "ten";
            cboxCQT_noinop.SelectedIndex = -1;

            string cqt_cc = DalnoLio.Sys.Setting["HTKK.CQT.CC"];
            string cqt_xa = DalnoLio.Sys.Setting["HTKK.CQT.XA"];
            string cqt_nn = DalnoLio.Sys.Setting["HTKK.CQT.NN"];

            if (!string.IsNullOrEmpty(cqt_cc))
            {
                // With no match the selection becomes null and nothing further is restored.
                DataRowView capCuc = dtCapCuc.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_cc);
                cboxCQT_capcuc.SelectedItem = capCuc;

                if (cboxCQT_capcuc.SelectedItem is DataRowView)
                {
                    string ma_ong_noi = capCuc["ma_cha"].ToString();
                    // The village list is narrowed to the parent code. The saved village is then
                    // chosen by ma, which gives null if it is not found, or the first row when no
                    // village was saved.
                    cboxCQT_xa.FilterByParent(ma_ong_noi, "ma_cha");

                    DataView dvXa = cboxCQT_xa.ItemsSource as DataView;
                    if (dvXa != null && !string.IsNullOrEmpty(cqt_xa))
                        cboxCQT_xa.SelectedItem = dvXa.Cast<DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_xa);
                    else
                        cboxCQT_xa.SelectedIndex = dvXa != null && dvXa.Count > 0 ? 0 : -1;

                    DataRowView xa = cboxCQT_xa.SelectedItem as DataRowView;
                    if (xa != null)
                    {
                        string ma_cha = xa["ma"].ToString();
                        // The saved place of payment is accepted only if its ma_cha equals the
                        // chosen village's ma or the top-level parent code.
                        cboxCQT_noinop.SelectedItem = dtNoiNop.DefaultView.Cast<DataRowView>().FirstOrDefault(x =>
                            (x["ma_cha"].ToString() == ma_cha || x["ma_cha"].ToString() == ma_ong_noi) && x["ma"].ToString() == cqt_nn);
                    }
                }
            }

            string fileName = "";
            // The name takes a bsN_ prefix when nLanbosung is not 0 and uses the saved
            // place-of-payment code. E.g. nLanbosung 2, code 101, period Q03 and version 4 give
            // bs2_01_TBVMT_TT80_CQTQL101_Q03 followed by the four-digit year and _283.xml.
            if (StartUp.nLanbosung.ToString() != "0")
                fileName = string.Format("bs{0}_", StartUp.nLanbosung);
            if (StartUp.M_VER_HTKK_NEW.Trim().Equals("4"))
                fileName += string.Format("01_TBVMT_TT80_CQTQL{0}_{1}{2:0000}_283.xml", cqt_nn, GetQui(), StartUp.Nam);
            else
                fileName += string.Format("01_TBVMT_TT80_CQTQL{0}_{1}{2:0000}_251.xml", cqt_nn, GetQui(), StartUp.Nam);
            txtPath.Text = Path.Combine(StartUp.K_XML, fileName);
        }

        private string GetQui()
        {
            // Equal start and end periods give the end as two digits, e.g. 5 and 5 give 05.
            // Otherwise the end decides the quarter: 3 gives Q01, 6 gives Q02, 9 gives Q03, and
            // any other end, such as 12, gives Q04.
            int tuKy = StartUp.Ky1;
            int denKy = StartUp.Ky2;
            if (tuKy == denKy)
                return string.Format("{0:00}", denKy);

            switch (denKy)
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

        private void cboxCQT_capcuc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            XamComboEditor combo = sender as XamComboEditor;
            DataRowView capCuc = combo.SelectedItem as DataRowView;
            // cboxCQT_xa can still be null while the window is being built, and a cleared
            // selection changes nothing.
            if (cboxCQT_xa == null || capCuc == null) return;

            string maCha = capCuc["ma_cha"].ToString();
            // FilterByParent already selects the first row or clears the box, and the lines after
            // it repeat that choice on the resulting view.
            cboxCQT_xa.FilterByParent(maCha, "ma_cha");

            DataView dvXa = cboxCQT_xa.ItemsSource as DataView;
            if (dvXa != null && dvXa.Count > 0)
            {
                cboxCQT_xa.SelectedItem = dvXa[0];
            }
            else
            {
                cboxCQT_xa.SelectedItem = null;
                cboxCQT_xa.Text = string.Empty;
            }

            // For parent codes 000, 825 and 827 the place-of-payment view keeps only rows with
            // that ma_cha and its first row is chosen. For other codes the filter is removed and
            // the current choice is kept.
            if (maCha == "000" || maCha == "825" || maCha == "827")
            {
                DataView dvNoiNop = cboxCQT_noinop.ItemsSource as DataView;
                if (dvNoiNop != null)
                {
                    dvNoiNop.RowFilter = string.Format("ma_cha = '{0}'", maCha);
                    cboxCQT_noinop.SelectedItem = dvNoiNop.Count == 0 ? null : dvNoiNop[0];
                }
            }
            else
            {
                DataView dvNoiNop = cboxCQT_noinop.ItemsSource as DataView;
                if (dvNoiNop != null)
                    dvNoiNop.RowFilter = string.Empty;
            }
        }

        private void cboxCQT_noinop_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            XamComboEditor combo = sender as XamComboEditor;
            DataRowView noiNop = combo.SelectedItem as DataRowView;
            if (noiNop == null) return;

            string maNoiNop = noiNop["ma"].ToString().Trim();
            string fileName = "";
            if (StartUp.nLanbosung.ToString() != "0")
                fileName = string.Format("bs{0}_", StartUp.nLanbosung);
            if (StartUp.M_VER_HTKK_NEW.Trim().Equals("4"))
                fileName += string.Format("01_TBVMT_TT80_CQTQL{0}_{1}{2:0000}_283.xml", maNoiNop, GetQui(), StartUp.Nam);
            else
                fileName += string.Format("01_TBVMT_TT80_CQTQL{0}_{1}{2:0000}_251.xml", maNoiNop, GetQui(), StartUp.Nam);

            string folder = StartUp.K_XML;
            // Only the file name changes. The folder of the current path is kept, and K_XML is
            // used when the path is empty.
            if (!string.IsNullOrEmpty(txtPath.Text))
                folder = Path.GetDirectoryName(txtPath.Text);
            txtPath.Text = Path.Combine(folder, fileName);
        }

        private void cboxCQT_xa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves on only when a village is chosen or the parent code allows an empty
            // village. Otherwise the key is left to the combo.
            if (e.Key != Key.Return) return;

            DataRowView capCuc = cboxCQT_capcuc.SelectedItem as DataRowView;
            string maCha = capCuc != null ? capCuc["ma_cha"].ToString() : "";
            if (cboxCQT_xa.SelectedItem != null || new[] { "000", "825", "827" }.Contains(maCha))
            {
                // Marking the key handled stops the combo acting on Enter. Focus is set at
                // Background priority and again at ApplicationIdle, so the second call runs after
                // the work already queued.
                e.Handled = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    cboxCQT_noinop.Focus();
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        cboxCQT_noinop.Focus();
                    }), DispatcherPriority.ApplicationIdle);
                }), DispatcherPriority.Background);
            }
        }
    }
}
