/*
 * Shows a dialog of cost factors whose loai_cp is '4', and each row has a tag column the user
 * ticks. A caller can preselect codes with SetListYtcp, show the dialog, then read the ticked
 * codes back with GetListYtcp. The rows are loaded once and cached in tbl, so every member edits
 * the same DataView. Ctrl+A, Ctrl+U, Space and the row checkboxes change tags, and AllChecker is
 * recalculated so it is true only when every row is ticked.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;

namespace SMPBBPHT
{
    /// <summary>
    /// Interaction logic for ChonYTCP.xaml
    /// </summary>
    public partial class ChonYTCP : Form
    {

        /// <summary>
        /// Resource from the window's XAML; its Value tracks whether every row is tagged.
        /// </summary>
        private CodeValueBindingObject AllChecker;

        public static bool flag = false;
        /// <summary>
        /// Null until DataSource first runs; after that it holds the table, and later reads reuse
        /// it without querying again.
        /// </summary>
        DataTable tbl = null;

        public ChonYTCP()
        {
            InitializeComponent();
            AllChecker = (CodeValueBindingObject)FindResource("AllChecker");
            GrdYTCP.DataSource = DataSource;
            Title = StartupBase.M_LAN.Equals("V") ? "Chon tap hop phan bo chi phi" : "Select the cost factor";

        }

        private DataView DataSource
        {
            get
            {
                if (tbl != null) return tbl.DefaultView;
                // Every row starts with tag false; any preselection is applied later by
                // SetListYtcp.
                string sql = "select cast(0 as bit) as tag, ma_ytcp, ten_ytcp, ten_ytcp2  from [cosxlsx-dmytcp] WHERE loai_cp = '4' order by ma_ytcp";
                DataSet ds = Sql.ExcuteReader(new SqlCommand(sql));
                tbl = ds.Tables[0];
                return tbl.DefaultView;
            }
        }

        private void SelectEntry()
        {
            var record = GrdYTCP.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            var rowView = record.DataItem as DataRowView;
            var value = (bool)rowView["tag"];
            rowView["tag"] = !value;

            // With an empty list, Any finds nothing, so AllChecker becomes true.
            AllChecker.Value = !DataSource.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        private void SelectAll(bool tag)
        {
            UpdateTag(tag);
            AllChecker.Value = !DataSource.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+A does not select all.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);
                if (e.Key == Key.U) SelectAll(false);
            }
            // Space toggles the active row only when no modifier key is held.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry();
        }

        private CodeValueBindingObject Voucher_Lan0;
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            GrdYTCP.FieldSettings.AllowRecordFiltering = true;

            if (GrdYTCP.Records.Count > 0)
            {
                // Background priority runs this after the dispatcher's higher-priority pending
                // work; it then makes the first record active and focuses the grid.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    GrdYTCP.ActiveRecord = GrdYTCP.Records[0] as DataRecord;
                    GrdYTCP.Focus();
                }));
            }
        }
        internal void SetListYtcp(string str)
        {
            // Codes are trimmed on both sides before comparing. For example, "A, B" splits to "A"
            // and "B". A row whose code is not in the list is unticked, not left as it was.
            string[] arrStr = str.Split(',').Select(x => x.Trim()).ToArray();
            foreach (DataRowView r in DataSource)
            {
                r["tag"] = arrStr.Any(x => x == r["ma_ytcp"].ToString().Trim());
            }
            AllChecker.Value = !DataSource.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        internal string GetListYtcp()
        {
            string[] strA = DataSource.Cast<DataRowView>().Where(a => (bool)a["tag"]).Select(b => b["ma_ytcp"].ToString().Trim()).ToArray();
            // The ", " separator matches SetListYtcp, which splits on commas and trims, so the
            // returned string can be passed straight back in.
            return string.Join(", ", strA);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            DataRecord record = null;

            if (checkbox.DataContext != null)
            {
                record = checkbox.DataContext as DataRecord;
                if (record != null && record.RecordType == RecordType.SummaryRecord) return;
            }

            DataRowView rowView = record.DataItem as DataRowView;
            DataView view = rowView.DataView;
            // Reads the clicked row's own DataView to recompute AllChecker after the checkbox
            // changes the tag.
            AllChecker.Value = !view.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // These handlers only set the tags; AllChecker is not recalculated here.
            UpdateTag(true);
        }
        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTag(false);
        }

        private void UpdateTag(bool value)
        {
            foreach (DataRowView rowView in DataSource)
                rowView["tag"] = value;
        }
    }
}
