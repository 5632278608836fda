/*
 * Drives a dialog that chooses three linked catalogue rows (the capcuc, xa and noinop combos) and
 * writes an XML file through GTGT.Save. On load, the lists come from one catalogue call with
 * different arguments and the saved codes are restored. The xa list is narrowed by the capcuc
 * row's ma_cha, and the noinop list by the xa row's ma and ma_cha; the selection handlers repeat
 * this cascade as choices change. The default file name is rebuilt from the noinop code and
 * GetQui's period text. The OK handler validates the choices, stores them in settings, then saves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using TorriLix;
using LorlaNor;
using SmReport;

namespace Glthuetk2TT80
{
    public partial class Glthuetk2nAF4 : FormFilter
    {
        /// <summary>
        /// Catalogue list handed to the xa combo, which keeps its own copy.
        /// </summary>
        private DataTable dtcapxa;
        public Glthuetk2nAF4()
        {
            InitializeComponent();
            // Attached to the combo itself, apart from the handlers EnhancedComboBox puts on its
            // inner text box.
            cboxCQT_xa.PreviewKeyDown += cboxCQT_xa_PreviewKeyDown;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // 1. Lấy các giá trị từ combobox
            if (cboxCQT_capcuc.SelectedItem == null)
            {
                ExMessageBox.Show(3103, "Chưa chọn cục thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                cboxCQT_capcuc.Focus();
                return;
            }

            // ma_cha of the chosen capcuc row decides below whether an empty xa is accepted.
            var selectedRow = cboxCQT_capcuc.SelectedItem as DataRowView;
            var ma_cha = selectedRow["ma_cha"].ToString();
            // Captured before the xa selection may change, since a new xa selection can refilter
            // noinop and select its first row; the value is reassigned at 282.
            var tempNoinopItem = cboxCQT_noinop.SelectedItem as DataRowView;

            // Tự động map tên Xã/Phường từ TextBox sang DataView
            if (cboxCQT_xa.SelectedItem == null && !string.IsNullOrEmpty(cboxCQT_xa.Text))
            {
                var view = cboxCQT_xa.ItemsSource as DataView;
                if (view != null)
                {
                    // Typed text counts as a choice when, after trimming, it equals an item's
                    // display text in the current list, ignoring case under the current culture,
                    // e.g. ' phường 1 ' picks 'Phường 1'.
                    var match = view.Cast<DataRowView>().FirstOrDefault(x =>
                    {
                        var name = x[cboxCQT_xa.DisplayMemberPath];
                        return name != null && string.Equals(name.ToString().Trim(), cboxCQT_xa.Text.Trim(), StringComparison.CurrentCultureIgnoreCase);
                    });

                    if (match != null)
                    {
                        cboxCQT_xa.SelectedItem = match;
                    }
                }
            }

            if (tempNoinopItem != null)
            {
                cboxCQT_noinop.SelectedItem = tempNoinopItem;
            }

            // Only for these three capcuc parent codes may xa stay empty.
            var allowedIds = new[] { "000", "825", "827" };

            if (cboxCQT_xa.SelectedItem == null && !allowedIds.Contains(ma_cha))
            {
                ExMessageBox.Show(3106, "Xã/Phường không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Information);
                cboxCQT_xa.Focus();
                return;
            }

            if (cboxCQT_noinop.SelectedItem == null)
            {
                ExMessageBox.Show(3104, "Chưa chọn nơi nộp thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                cboxCQT_noinop.Focus();
                return;
            }

            string filePath = txtPath.Text;

            // Nếu file đã tồn tại thì hỏi có ghi đè không
            if (File.Exists(filePath))
            {
                // Default answer is No; this is the only overwrite question, since Button_Click
                // turns off the save dialog's own.
                if (ExMessageBox.Show(3105, $"Tập tin [{filePath}] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }

            // Lưu lựa chọn cơ quan thuế
            var rowCapCuc = cboxCQT_capcuc.SelectedItem as DataRowView;
            var rowXa = cboxCQT_xa.SelectedItem as DataRowView;
            var rowNoiNop = cboxCQT_noinop.SelectedItem as DataRowView;
            // Choices are saved before the file is written, so the next load restores them even if
            // saving fails; an empty xa is stored as an empty string.
            Sys.Setting["HTKK.CQT.CC"] = rowCapCuc["ma"].ToString().Trim();
            Sys.Setting["HTKK.CQT.XA"] = rowXa != null ? rowXa["ma"].ToString().Trim() : "";
            Sys.Setting["HTKK.CQT.NN"] = rowNoiNop["ma"].ToString().Trim();

            var param = new Dictionary<string, object>();
            // Looked up by the noinop row's ma_cha; TINH_THANH is added only when a row comes
            // back, taking the first row's ten.
            var tinh = TorriLix.Catalogue.Dia_Ban_Tinh.GetList("0", rowNoiNop["ma_cha"].ToString().Trim());
            if (tinh.Rows.Count > 0)
                param.Add("TINH_THANH", tinh.Rows[0]["ten"].ToString());

            var rs = GTGT.Save(filePath, "02_GTGT_TT80_251.xml", StartUp.dtGlthuetk2tt156, param);

            switch (rs)
            {
                case "OK":
                    ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                // Any other result closes the dialog silently if the file exists, and keeps it
                // open with focus on the path if it does not.
                default:
                    if (!File.Exists(filePath))
                    {
                        ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtPath.Focus();
                        return;
                    }
                    break;
            }
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfdSave = new SaveFileDialog();
            // The dialog opens in the current path's folder, when that folder exists, by changing
            // the process's current directory.
            string dir = Path.GetDirectoryName(txtPath.Text);
            if (Directory.Exists(dir))
                Directory.SetCurrentDirectory(dir);
            sfdSave.OverwritePrompt = false;
            sfdSave.AddExtension = true;
            sfdSave.DefaultExt = "xml";
            sfdSave.Filter = "File HTKK (*.Xml)|*.xml";
            sfdSave.FileName = Path.GetFileName(txtPath.Text);
            if (sfdSave.ShowDialog() == true)
                txtPath.Text = sfdSave.FileName;
        }

        private void FrmGlthuetk2nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPs.Text = "1";
            txtPs.Focus();

            DataTable dttinh_cc = TorriLix.Catalogue.Tinh_Thanh.GetList("2");
            dtcapxa = TorriLix.Catalogue.Tinh_Thanh.GetList("1");
            DataTable dtnoinop = TorriLix.Catalogue.Tinh_Thanh.GetList("0");

            cboxCQT_capcuc.ItemsSource = dttinh_cc.DefaultView;
            cboxCQT_capcuc.DisplayMemberPath = "ten";
            cboxCQT_capcuc.SelectedIndex = -1;

            cboxCQT_xa.SetDataSource(dtcapxa, "ten");

            cboxCQT_noinop.ItemsSource = dtnoinop.DefaultView;
            cboxCQT_noinop.DisplayMemberPath = "ten";
            cboxCQT_noinop.SelectedIndex = -1;

            string cqt_cc = Sys.Setting["HTKK.CQT.CC"];
            string cqt_xa = Sys.Setting["HTKK.CQT.XA"];
            string cqt_nn = Sys.Setting["HTKK.CQT.NN"];

            if (!string.IsNullOrEmpty(cqt_cc))
            {
                // If the saved capcuc code is not in the list, nothing is selected and xa is
                // filtered to rows with an empty ma_cha.
                var row = dttinh_cc.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_cc);
                cboxCQT_capcuc.SelectedItem = row;
                string ma_ong_noi = row != null ? row["ma_cha"].ToString() : "";

                cboxCQT_xa.FilterByParent(ma_ong_noi, "ma_cha");

                var view = cboxCQT_xa.ItemsSource as DataView;
                // A saved xa code takes precedence and leaves xa unselected when not found;
                // without one, the first child is picked.
                if (view != null && !string.IsNullOrEmpty(cqt_xa))
                {
                    var rowxa = view.Cast<DataRowView>().FirstOrDefault(x => x["ma"].ToString() == cqt_xa);
                    cboxCQT_xa.SelectedItem = rowxa;
                }
                else if (view != null && view.Count > 0)
                {
                    cboxCQT_xa.SelectedIndex = 0;
                }
                else
                {
                    cboxCQT_xa.SelectedIndex = -1;
                }

                var selectedXaRow = cboxCQT_xa.SelectedItem as DataRowView;
                if (selectedXaRow != null)
                {
                    string ma_cha = selectedXaRow["ma"].ToString();
                    // noinop is restored only when its saved code sits under the selected xa's ma
                    // or under ma_ong_noi.
                    var noinopMatch = dtnoinop.DefaultView.Cast<DataRowView>()
                        .FirstOrDefault(x => (x["ma_cha"].ToString() == ma_cha || x["ma_cha"].ToString() == ma_ong_noi)
                                            && x["ma"].ToString() == cqt_nn);
                    cboxCQT_noinop.SelectedItem = noinopMatch;
                }
            }

            // Gán tên file mặc định
            string filename = "";
            // Name is an optional bs{n}_ prefix, then the saved noinop code, nMaHS without leading
            // zeros, GetQui's text and Nam2 padded to four digits; e.g. nLanbosung 2, code 123,
            // nMaHS 0045 and Q02 start it bs2_02_GTGT_TT80_CQTQL123_45_Q02.
            if (StartUp.nLanbosung.ToString() != "0")
                filename = string.Format("bs{0}_", StartUp.nLanbosung);
            filename += string.Format("02_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_251.xml", cqt_nn, StartUp.nMaHS.Trim().TrimStart('0'), GetQui(), StartUp.Nam2);
            // Assigned last, so it replaces any path the noinop handler wrote during the
            // selections above.
            txtPath.Text = Path.Combine(StartUp.K_XML, filename);
        }

        private string GetQui()
        {
            // When the start dates of the first and last periods share a month, that month is
            // returned as two digits, e.g. 5 gives 05.
            DateTime dtTu = LorlaNor.NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1);
            DateTime dtDen = LorlaNor.NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2);
            if (dtTu.Month == dtDen.Month)
                return string.Format("{0:00}", dtDen.Month);
            else
            {
                // Otherwise the last period's start month picks the quarter: 3, 6 and 9 give Q01
                // to Q03, and any other month, e.g. 12, gives Q04.
                switch (dtDen.Month)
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
        }

        private void cboxCQT_capcuc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var combo = sender as XamComboEditor;
            var selectedRow = combo.SelectedItem as DataRowView;

            // Returns while cboxCQT_xa is still null or when nothing is selected.
            if (cboxCQT_xa == null || selectedRow == null)
                return;
            string ma_cha = selectedRow["ma_cha"].ToString();

            // Lọc Xã/Phường theo ma_cha
            cboxCQT_xa.FilterByParent(ma_cha, "ma_cha");

            // FilterByParent has already picked the first child; this repeats that and clears the
            // text when no child matches.
            var view = cboxCQT_xa.ItemsSource as DataView;
            if (view != null && view.Count > 0)
                cboxCQT_xa.SelectedItem = view[0];
            else
            {
                cboxCQT_xa.SelectedItem = null;
                cboxCQT_xa.Text = string.Empty;
            }
            // Với các mã đặc biệt thì nơi nộp lọc theo ma_cha
            var allowedIds = new[] { "000", "825", "827" };
            // Only for these codes is the place-of-payment list narrowed to the department's
            // parent. Otherwise its filter is cleared.
            if (allowedIds.Contains(ma_cha))
            {
                // The filter is set on noinop's shared view, e.g. 825 keeps only rows with ma_cha
                // 825 and selects the first, or nothing.
                var noinopView = cboxCQT_noinop.ItemsSource as DataView;
                if (noinopView != null)
                {
                    noinopView.RowFilter = $"ma_cha = '{ma_cha}'";
                    if (noinopView.Count == 0)
                        cboxCQT_noinop.SelectedItem = null;
                    else
                        cboxCQT_noinop.SelectedItem = noinopView[0];
                }
            }
            else
            {
                // Clearing the filter shows every noinop row but leaves its selection unchanged.
                var noinopView = cboxCQT_noinop.ItemsSource as DataView;
                if (noinopView != null)
                    noinopView.RowFilter = string.Empty;
            }
        }

        private void cboxCQT_xa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as EnhancedComboBox;
            var row = combo.SelectedItem as DataRowView;
            if (row == null || cboxCQT_noinop == null)
                return;

            // noinop is narrowed to rows under the xa's own ma or its ma_cha, and the first
            // remaining row, or none, is selected.
            string ma = row["ma"].ToString();
            string ma_cha = row["ma_cha"].ToString();

            // Lọc nơi nộp thuế theo mã xã hoặc mã cha của xã
            var noinopView = cboxCQT_noinop.ItemsSource as DataView;
            noinopView.RowFilter = $"ma_cha = '{ma}' OR ma_cha = '{ma_cha}'";

            var match = noinopView.Cast<DataRowView>().FirstOrDefault();
            cboxCQT_noinop.SelectedItem = match;
        }

        private void cboxCQT_noinop_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var combo = sender as XamComboEditor;
            var row = combo.SelectedItem as DataRowView;
            if (row == null) return;

            // Rebuilds the default name from the new code, keeping the folder already in txtPath,
            // or StartUp.K_XML when the path is empty.
            string ma = row["ma"].ToString().Trim();
            string filename = "";
            if (StartUp.nLanbosung.ToString() != "0")
                filename = string.Format("bs{0}_", StartUp.nLanbosung);
            filename += string.Format("02_GTGT_TT80_CQTQL{0}_{1}_{2}{3:0000}_251.xml", ma, StartUp.nMaHS.Trim().TrimStart('0'), GetQui(), StartUp.Nam2);
            string dir = StartUp.K_XML;
            if (!string.IsNullOrEmpty(txtPath.Text))
                dir = Path.GetDirectoryName(txtPath.Text);
            txtPath.Text = Path.Combine(dir, filename);
        }

        private void cboxCQT_xa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves on only if xa has a selection or the capcuc parent code is one of the
            // three; with no capcuc row, ma_cha is null and fails that test.
            if (e.Key == Key.Return)
            {
                var selectedRow = cboxCQT_capcuc.SelectedItem as DataRowView;
                var ma_cha = selectedRow?["ma_cha"].ToString();
                var allowedIds = new[] { "000", "825", "827" };
                if (cboxCQT_xa.SelectedItem != null || allowedIds.Contains(ma_cha))
                {
                    e.Handled = true; // Ngăn KeyDown mặc định (thường sẽ chọn item đầu tiên)
                    // Focus moves from queued dispatcher callbacks, first at Background priority
                    // and again at ApplicationIdle, so it lands after the work already queued.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        cboxCQT_noinop.Focus();

                        // Forced focus 2 (delay thêm cho chắc)
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            cboxCQT_noinop.Focus();
                        }), DispatcherPriority.ApplicationIdle);
                    }), DispatcherPriority.Background);
                }
            }
        }
    }
}
