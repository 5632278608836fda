/*
 * Lets the user tick cost factors from the cosxlsx-dmytcp table in a grid and converts the ticks
 * to and from a comma-separated code list. Rows are read once into tbl and reused through
 * DataSource, with a bit column, tag, holding each tick. Space, Ctrl+A, Ctrl+U, the row checkboxes
 * and the select-all checkbox all change ticks, and each path keeps the AllChecker header value in
 * step. isInternalChecked stops header updates from rewriting every row.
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
using DalnoLio;
using SmErrorLib;

namespace COSXLSX.WELMEBEX
{
    public partial class ChonYTCP : Form
    {
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject AllChecker;
        private bool isInternalChecked = false;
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
                // The query runs only on the first read; every later read, including each loop
                // over DataSource, reuses the cached table.
                if (tbl != null) return tbl.DefaultView;

                // cast(0 as bit) starts every tag unticked and makes it read back as bool, which
                // the (bool) casts elsewhere rely on.
                string sql = "select cast(0 as bit) as tag, ma_ytcp, ten_ytcp, ten_ytcp2  from [cosxlsx-dmytcp] order by ma_ytcp";
                DataSet ds = Sql.ExcuteReader(new SqlCommand(sql));
                tbl = ds.Tables[0];
                return tbl.DefaultView;
            }
        }

        private void SelectEntry()
        {
            DataRecord shortcutRecord = GrdYTCP.ActiveRecord as DataRecord;
            // Only real data rows toggle; summary rows and a missing active record are ignored.
            if (shortcutRecord == null || shortcutRecord.RecordType != RecordType.DataRecord)
                return;

            DataRowView record = (DataRowView)shortcutRecord.DataItem;
            bool value = (bool)record["tag"];
            value = !value;
            record["tag"] = value;

            //onUpdateAllChecker
            isInternalChecked = true;
            // The header takes the new value only when every row now shares it, and false
            // otherwise; while the flag is set, UpdateTag returns at once, so a select-all event
            // cannot overwrite the rows.
            if (DataSource.Cast<DataRowView>().All(x => ((bool)x["tag"]) == value))
                AllChecker.Value = value;
            else
                AllChecker.Value = false;
            isInternalChecked = false;
        }

        private void SelectAll(bool tag)
        {
            UpdateTag(tag);
            // The header is true only when no row is unticked.
            AllChecker.Value = !DataSource.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(true);

                if (e.Key == Key.U)
                    SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                SelectEntry();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            GrdYTCP.FieldSettings.AllowRecordFiltering = true;

            if (GrdYTCP.Records.Count > 0)
            {
                // Background priority defers activating the first record until higher-priority
                // loading and layout work has run.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    GrdYTCP.ActiveRecord = GrdYTCP.Records[0] as DataRecord;
                    GrdYTCP.Focus();
                }));
            }
        }

        internal void SetListYtcp(string str)
        {
            // Codes are trimmed before matching, so "A1, B2" ticks rows A1 and B2 and unticks all
            // the others.
            var arrStr = str.Split(',').Select(x => x.Trim()).ToArray();

            foreach (DataRowView row in DataSource)
            {
                row["tag"] = arrStr.Any(x => x == row["ma_ytcp"].ToString().Trim());
            }

            AllChecker.Value = !DataSource.Cast<DataRowView>().Any(x => !(bool)x["tag"]);
        }

        internal string GetListYtcp()
        {
            // Ticked codes are trimmed, kept in view order and joined with ", ".
            var lstVt = DataSource.Cast<DataRowView>()
                    .Where(a => (bool)a["tag"])
                    .Select(b => b["ma_ytcp"].ToString().Trim()).ToArray();

            return string.Join(", ", lstVt);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            DataRecord record = null;
            if (chk.DataContext != null)
            {
                record = chk.DataContext as DataRecord;
                if (record != null && record.RecordType == RecordType.SummaryRecord)
                    return;
            }

            // This handler does not write tag; it only recomputes the header by comparing the
            // box's state against every row of the record's view.
            DataRowView recordView = record.DataItem as DataRowView;
            DataView dataView = recordView.DataView;

            //onUpdateAllChecker;
            isInternalChecked = true;
            bool bChk = ((CheckBox)sender).IsChecked.Value;
            if (dataView.Cast<DataRowView>().All(x => ((bool)x["tag"]) == bChk))
                AllChecker.Value = bChk;
            else
                AllChecker.Value = false;
            isInternalChecked = false;
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTag(true);
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTag(false);
        }

        private void UpdateTag(bool value)
        {
            // Returns without writing while a header update is in progress, so only a user-driven
            // select-all change rewrites every row.
            if (isInternalChecked)
                return;

            foreach (DataRowView record in DataSource)
            {
                record["tag"] = value;
            }
        }
    }
}
