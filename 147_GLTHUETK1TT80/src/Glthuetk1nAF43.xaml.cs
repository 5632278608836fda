/*
 * Export dialog that picks three tax-office values from cascading combos (capcuc, xa, noinop),
 * proposes an XML file path, and on OK writes StartUp.dtGLTHUETK1TT80 through TorriLix.GTGT.Save.
 * Loaded fills the combos from Tinh_Thanh.GetList levels "2", "1" and "0", restores earlier
 * choices from Sys.Setting and builds the file name. Choosing a capcuc filters xa by its ma_cha.
 * Choosing a xa filters noinop by the xa's ma or ma_cha, and choosing a noinop rebuilds the file
 * name. OK validates the choices and stores them back in Sys.Setting so the next Loaded can
 * restore them, then saves the file.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EnhancedComboBox = GLTHUETK5TT80.EnhancedComboBox;

namespace GLTHUETK1TT80
{
    public partial class Glthuetk1nAF4 : SmReport.FormFilter
    {
        /// <summary>
        /// Holds the level "1" list given to cboxCQT_xa. It is null until Loaded runs.
        /// </summary>
        private System.Data.DataTable dtcapxa = null;
        public Glthuetk1nAF4()
        {
            InitializeComponent();
            
            // Lets Return on the xa combo move focus to noinop once a valid xa is chosen.
            cboxCQT_xa.PreviewKeyDown += new KeyEventHandler(cboxCQT_xa_PreviewKeyDown);
        }

        #region Init
        #region Control Event
        /// <summary>
        /// Checks run in this order: capcuc, then xa (typed text is matched to a row first), then
        /// noinop, then the overwrite prompt, then the save. Each failure keeps the dialog open
        /// with focus on the offending control.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (cboxCQT_capcuc.SelectedItem == null)
            {
                ExMessageBox.Show(3103, "Chưa chọn cục thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboxCQT_capcuc.Focus();
                return;
            }
            
            System.Data.DataRowView rCQT_capcuc = cboxCQT_capcuc.SelectedItem as System.Data.DataRowView;
            // rCQT_capcuc cannot be null here because of the check above. Its ma_cha decides
            // whether an empty xa is accepted.
            string ma_cha_rCQT_capcuc = rCQT_capcuc["ma_cha"].ToString();
            // The noinop choice is captured before any xa row is selected, because selecting a xa
            // can refilter noinop and pick its first row through the xa selection handler. The
            // choice is put back further down.
            object objNn = cboxCQT_noinop.SelectedItem;
            // Handles text the user typed without picking from the list. The first row whose
            // DisplayMemberPath value equals the text is selected, comparing both sides trimmed
            // and case-insensitively in the current culture. If nothing matches, the selection
            // stays null.
            if (cboxCQT_xa.SelectedItem == null && !string.IsNullOrEmpty(cboxCQT_xa.Text))
            {
                System.Data.DataView dvSource = cboxCQT_xa.ItemsSource as System.Data.DataView;
                if (dvSource != null)
                {
                    System.Data.DataRowView rSelected = dvSource.Cast<System.Data.DataRowView>()
                        .FirstOrDefault(x => {
                            var ma = x[cboxCQT_xa.DisplayMemberPath];
                            if (ma == null) return false;
                            return ma.ToString().Trim().Equals(cboxCQT_xa.Text.Trim(), StringComparison.CurrentCultureIgnoreCase);
                        });
                    if (rSelected != null)
                        cboxCQT_xa.SelectedItem = rSelected;
                }
            }
            if (objNn != null) cboxCQT_noinop.SelectedItem = objNn;
            // An empty xa is accepted only when the capcuc's ma_cha is one of these three codes,
            // the same set treated specially in cboxCQT_capcuc_SelectedItemChanged and
            // cboxCQT_xa_PreviewKeyDown.
            if (cboxCQT_xa.SelectedItem == null && !(new string[] {"000", "825", "827" }).Contains(ma_cha_rCQT_capcuc))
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

            string strPath = txtPath.Text;
            if (System.IO.File.Exists(strPath))
            {
                // The prompt defaults to No, and answering No leaves the dialog open without
                // saving.
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", strPath), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
            System.Data.DataRowView rCQT_capcuc2 = cboxCQT_capcuc.SelectedItem as System.Data.DataRowView;
            System.Data.DataRowView rCQT_xa = cboxCQT_xa.SelectedItem as System.Data.DataRowView;
            System.Data.DataRowView rCQT_noinop = cboxCQT_noinop.SelectedItem as System.Data.DataRowView;

            //Luu lai du lieu them
            Sys.Setting["HTKK.CQT.CC"] = rCQT_capcuc2["ma"].ToString().Trim();
            // rCQT_xa can be null for the three special codes, so an empty string is stored
            // instead.
            Sys.Setting["HTKK.CQT.XA"] = rCQT_xa != null ? rCQT_xa["ma"].ToString().Trim() : "";
            Sys.Setting["HTKK.CQT.NN"] = rCQT_noinop["ma"].ToString().Trim();

            Dictionary<string, object> dicThem = new Dictionary<string, object>();
            // PSTK is "False" only when txtPs trims to exactly "1". Any other text, including
            // empty, gives "True".
            if (txtPs.Text.Trim() == "1")
                dicThem.Add("PSTK", "False");
            else
                dicThem.Add("PSTK", "True");
                                                           
            dicThem.Add("MA_NGANH", StartUp.ma_nganh);
            dicThem.Add("TEN_NGANH", StartUp.ten_nganh);
            string Flag = "";
            // Only version "5" selects the 268 template. Every other value, including "6" and "7",
            // uses the 251 template.
            if (StartUp.M_VER_HTKK_NEW.Equals("5"))
            {
                Flag = TorriLix.GTGT.Save(strPath, "01_GTGT_TT80_268.xml", StartUp.dtGLTHUETK1TT80, dicThem);
            }
            else
            {
                Flag = TorriLix.GTGT.Save(strPath, "01_GTGT_TT80_251.xml", StartUp.dtGLTHUETK1TT80, dicThem);
            }
            // "OK" reports success and closes. For any other result the dialog stays open only
            // when no file exists at strPath; otherwise it closes without a message.
            switch (Flag)
            {
                case "OK":
                    ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                default:
                    if (!System.IO.File.Exists(strPath))
                    {
                        ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtPath.Focus();
                        return;
                    }
                    break;
            }
            this.Close();
        }
        /// <summary>
        /// Chọn duong dan file toi noi muon xuat
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // The dialog opens in the folder of the current path when that folder exists.
            string dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            if (System.IO.Directory.Exists(dir))
                System.IO.Directory.SetCurrentDirectory(dir);

            // Overwriting is confirmed in ConfirmGridView_OnOk, so the save dialog itself does not
            // ask.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = System.IO.Path.GetFileName(txtPath.Text);

            bool? blnResult = dlg.ShowDialog();
            if (blnResult == true)
                txtPath.Text = dlg.FileName;
        }
        #endregion

        #region Private Method
        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            // set default value
            txtPs.Text = "1";
            txtPs.Focus();
            // Levels "2", "1" and "0" feed capcuc, xa and noinop. The xa list goes through
            // SetDataSource so FilterByParent can narrow it later.
            System.Data.DataTable dtCap = TorriLix.Catalogue.Tinh_Thanh.GetList("2");
            dtcapxa = TorriLix.Catalogue.Tinh_Thanh.GetList("1");
            System.Data.DataTable dtcapnn = TorriLix.Catalogue.Tinh_Thanh.GetList("0");
            cboxCQT_capcuc.ItemsSource = dtCap.DefaultView;
            cboxCQT_capcuc.DisplayMemberPath = "ten";
            // The combos start empty, and saved settings may then restore a selection.
            cboxCQT_capcuc.SelectedIndex = -1;
            cboxCQT_xa.SetDataSource(dtcapxa, "ten");
            cboxCQT_noinop.ItemsSource = dtcapnn.DefaultView;
            cboxCQT_noinop.DisplayMemberPath = "ten";
            cboxCQT_noinop.SelectedIndex = -1;

            
            string cqt_cc = Sys.Setting["HTKK.CQT.CC"];
            string cqt_xa = Sys.Setting["HTKK.CQT.XA"];
            string cqt_nn = Sys.Setting["HTKK.CQT.NN"];
            // Restoring happens only when a capcuc code was saved; otherwise all three combos stay
            // empty and cqt_nn goes into the file name as it is.
            if (!string.IsNullOrEmpty(cqt_cc))
            {
                // ComboBox CQT cap cuc, CQT cap xa
                System.Data.DataRowView rSelectedCUC = dtCap.DefaultView.Cast<System.Data.DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_cc);
                cboxCQT_capcuc.SelectedItem = rSelectedCUC;

                // ma_ong_noi is the restored capcuc's ma_cha. It is empty when the saved code is
                // no longer in the list, and is reused below as a second match for noinop.
                string ma_ong_noi = rSelectedCUC != null ? rSelectedCUC["ma_cha"].ToString() : "";
                cboxCQT_xa.FilterByParent(ma_ong_noi, "ma_cha");
                System.Data.DataView dvXa = cboxCQT_xa.ItemsSource as System.Data.DataView;
                // With a saved xa code, that row is picked from the filtered view (null if it is
                // gone). Without one, the first filtered row is picked, or nothing if the view is
                // empty.
                if (dvXa != null && !string.IsNullOrEmpty(cqt_xa))
                {
                    System.Data.DataRowView rSelectedXa = dvXa.Cast<System.Data.DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_xa);
                    cboxCQT_xa.SelectedItem = rSelectedXa;
                }
                else
                {
                    if(dvXa != null && dvXa.Count > 0)
                        cboxCQT_xa.SelectedIndex = 0;
                    else
                        cboxCQT_xa.SelectedIndex = -1;
                }

                // ComboBox CQT noi nop thue
                System.Data.DataRowView rSelectedXa2 = cboxCQT_xa.SelectedItem as System.Data.DataRowView;
                // A noinop row is restored only if its ma equals cqt_nn and its ma_cha equals the
                // xa's ma or the capcuc's ma_cha, the same rule cboxCQT_xa_SelectionChanged
                // filters by.
                if(rSelectedXa2 != null)
                {
                    System.Data.DataRowView rSelectedNN = dtcapnn.DefaultView.Cast<System.Data.DataRowView>()
                        .FirstOrDefault(x => (x["ma_cha"].ToString() == rSelectedXa2["ma"].ToString()
                        || x["ma_cha"].ToString() == ma_ong_noi) && x["ma"].ToString() == cqt_nn);
                    cboxCQT_noinop.SelectedItem = rSelectedNN;
                }
            }
            // The name is an optional "bs{nLanbosung}_" prefix plus a version-specific template.
            // Example: nLanbosung 2, version "6", Ky1 7, Ky2 9 and numeric Nam2 25 give
            // "bs2_01_GTGT_TT80_CQTQL{nn}_{ma_nganh}_Q030025_274.xml".
            string strPrefix = "";
            if (StartUp.nLanbosung.ToString() != "0") strPrefix = string.Format("bs{0}_", StartUp.nLanbosung);
            if (StartUp.M_VER_HTKK_NEW.Equals("5"))
            {
                strPrefix += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_268.xml", cqt_nn, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else if (StartUp.M_VER_HTKK_NEW.Equals("6"))
            {
                strPrefix += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_274.xml", cqt_nn, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else if (StartUp.M_VER_HTKK_NEW.Equals("7"))
            {
                strPrefix += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_283.xml", cqt_nn, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else
            {
                strPrefix += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_251.xml", cqt_nn, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            // On load the file is placed under StartUp.K_XML. Later noinop changes keep whatever
            // folder txtPath holds by then.
            txtPath.Text = System.IO.Path.Combine(StartUp.K_XML, strPrefix);
        }
        /// <summary>
        /// When Ky1 equals Ky2, this returns the single period as two digits, so 7 gives "07".
        /// Otherwise it maps the end period: 3 gives "Q01", 6 gives "Q02", 9 gives "Q03", and any
        /// other value, such as 12, gives "Q04".
        /// </summary>
        private string GetQui()
        {
            int ky1 = StartUp.Ky1;
            int ky2 = StartUp.Ky2;
            if (ky1 == ky2)
                return string.Format("{0:00}", ky2);
            switch (ky2)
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



        #endregion
        #endregion

        #region Event
        private void cboxCQT_capcuc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Infragistics.Windows.Editors.XamComboEditor combobox = sender as Infragistics.Windows.Editors.XamComboEditor;
            System.Data.DataRowView rSelected = combobox.SelectedItem as System.Data.DataRowView;
            // Nothing happens when no row is selected. The xa list is then left as it was.
            if (cboxCQT_xa == null || rSelected == null)
                return;
            string ma_cha = rSelected["ma_cha"].ToString();
            // Narrows xa to the chosen capcuc's children and selects the first one, or clears both
            // selection and text when none remain.
            cboxCQT_xa.FilterByParent(ma_cha, "ma_cha");
            System.Data.DataView dv = cboxCQT_xa.ItemsSource as System.Data.DataView;
            if (dv != null && dv.Count > 0)
                cboxCQT_xa.SelectedItem = dv[0];
            else
            {
                cboxCQT_xa.SelectedItem = null;
                cboxCQT_xa.Text = string.Empty;
            }
            //===========Trường hợp đặc biệt: 000, 825, 827==========

            if (ma_cha == "000" || ma_cha == "825" || ma_cha == "827")
            {
                System.Data.DataView dvnoinop = cboxCQT_noinop.ItemsSource as System.Data.DataView;
                if (dvnoinop != null)
                {
                    dvnoinop.RowFilter = string.Format("ma_cha = '{0}'", ma_cha);
                    if (dvnoinop.Count == 0)
                        cboxCQT_noinop.SelectedItem = null;
                    else
                        cboxCQT_noinop.SelectedItem = dvnoinop[0];
                }
            }
            else
            {
                System.Data.DataView dvnoinop = cboxCQT_noinop.ItemsSource as System.Data.DataView;
                if (dvnoinop != null)
                    dvnoinop.RowFilter = string.Empty;
            }
        }
        /// <summary>
        /// Filter lai noi nop thue khi thay doi xa phuong (ChangeCBox)
        /// </summary>
        private void cboxCQT_xa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnhancedComboBox combobox = sender as EnhancedComboBox;
            System.Data.DataRowView rSelected = combobox.SelectedItem as System.Data.DataRowView;
            if (rSelected == null || cboxCQT_noinop == null)
                return;
            string ma = rSelected["ma"].ToString();
            string ma_cha = rSelected["ma_cha"].ToString();
            System.Data.DataView DataView = cboxCQT_noinop.ItemsSource as System.Data.DataView;
            // Single quotes are doubled so codes containing one stay valid inside the RowFilter
            // string literals. The first remaining row, or null, becomes the noinop selection.
            DataView.RowFilter = string.Format("ma_cha = '{0}' OR ma_cha = '{1}'", ma.Replace("'", "''"), ma_cha.Replace("'", "''"));
            System.Data.DataRowView firstItem = DataView.Cast<System.Data.DataRowView>().FirstOrDefault();
            cboxCQT_noinop.SelectedItem = firstItem;
        }
        /// <summary>
        /// Gan lai ten file n.thue
        /// </summary>
        private void cboxCQT_noinop_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Infragistics.Windows.Editors.XamComboEditor combobox = sender as Infragistics.Windows.Editors.XamComboEditor;
            System.Data.DataRowView rSelected = combobox.SelectedItem as System.Data.DataRowView;
            if (rSelected == null)
                return;

            // Rebuilds the file name with the same pattern as Loaded, using the chosen noinop's ma
            // in place of the saved setting.
            string flName = rSelected["ma"].ToString().Trim();
            string yearOfFileName = "";
            if (StartUp.nLanbosung.ToString() != "0")
                yearOfFileName = string.Format("bs{0}_", StartUp.nLanbosung);
            if (StartUp.M_VER_HTKK_NEW.Equals("5"))
            {
                yearOfFileName += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_268.xml", flName, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else if (StartUp.M_VER_HTKK_NEW.Equals("6"))
            {
                yearOfFileName += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_274.xml", flName, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else if (StartUp.M_VER_HTKK_NEW.Equals("7"))
            {
                yearOfFileName += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_283.xml", flName, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            else
            {
                yearOfFileName += string.Format("01_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_251.xml", flName, StartUp.ma_nganh, GetQui(), StartUp.Nam2);
            }
            // Keeps the folder already in txtPath, for example one picked with Button_Click.
            // StartUp.K_XML is used only when the path is empty.
            string dir = StartUp.K_XML;
            if (!string.IsNullOrEmpty(txtPath.Text))
                dir = System.IO.Path.GetDirectoryName(txtPath.Text);
            txtPath.Text = System.IO.Path.Combine(dir, yearOfFileName);
        }
        #endregion
        private void cboxCQT_xa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                System.Data.DataRowView rCQT_capcuc2 = cboxCQT_capcuc.SelectedItem as System.Data.DataRowView;
                // capcuc may be unselected here. It then yields an empty ma_cha, which is not in
                // the special set.
                string ma_cha_rCQT_capcuc = rCQT_capcuc2 != null ? rCQT_capcuc2["ma_cha"].ToString() : "";
                // Return is consumed and focus moves on only when xa would pass the OK check.
                // Otherwise the key reaches the combo as usual.
                if (cboxCQT_xa.SelectedItem != null || (new string[] { "000", "825", "827" }).Contains(ma_cha_rCQT_capcuc))
                {
                    e.Handled = true;
                    // Focus is queued twice, at Background and then at ApplicationIdle priority,
                    // so that noinop receives focus after work already queued by the key press.
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        cboxCQT_noinop.Focus();
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            cboxCQT_noinop.Focus();
                        }), DispatcherPriority.ApplicationIdle);
                    }), DispatcherPriority.Background);
                }
            }
        }
    }
}
