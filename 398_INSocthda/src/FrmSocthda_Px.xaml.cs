/*
 * Shows a grid of rows from a DataView and lets the user tick them through the boolean chon
 * column, by Space on the active row, Ctrl+A, Ctrl+U or the header checkbox, each of which also
 * refreshes the CheckChon flag. On load, rows whose sl_hd is zero or unparsable take sl_con_lai as
 * their sl_hd. On OK, ticked rows with nonzero sl_hd go into SelectedRows, renumbered and sorted
 * by item, and the dialog closes with DialogResult true unless a row's sl_hd exceeds its
 * sl_con_lai. CheckChon is only fetched in the Loaded handler, so the selection methods need that
 * handler to have run.
 */
using System;
using static DalnoLio.DataExtensions;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using JalroTra;
using static JalroTra.Sys;

namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmSocthda_Px.xaml
    /// </summary>
    public partial class FrmINSocthda_Px : JalroTra.Form
    {
        /// <summary>
        /// Resource whose Text is the voucher's ma_nt and whose Value is true when that equals
        /// Option.M_MA_NT0; set once in the Loaded handler.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;

        /// <summary>
        /// Resource whose Value is true only when every row has chon ticked; each selection path
        /// recomputes it after changing chon.
        /// </summary>
        private CodeValueBindingObject CheckChon;

        /// <summary>
        /// Result for the caller, filled only when OK is pressed; it stays null if the dialog is
        /// closed another way.
        /// </summary>
        public DataRowView[] SelectedRows;

        public FrmINSocthda_Px()
        {
            this.InitializeComponent();

            FieldCollection fields = GrdPx.FieldLayouts[0].Fields;
            if (StartUpTrans.M_QL_LOT_CK != "1")
                fields["lot_nbr"].Visibility = Visibility.Collapsed;

            // "V" shows ten_kh and ten_vt and hides the 2-suffixed columns; any other value does
            // the reverse.
            if (StartUpTrans.M_LAN == "V")
            {
                fields["ten_kh2"].Visibility = Visibility.Collapsed;
                fields["ten_vt2"].Visibility = Visibility.Collapsed;
            }
            else
            {
                fields["ten_kh"].Visibility = Visibility.Collapsed;
                fields["ten_vt"].Visibility = Visibility.Collapsed;
            }

        }

        private void FrmINSocthda_Px_PN_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            // Reads the first row of the first table's DefaultView in DsTrans, which must hold at
            // least one row.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Option.M_MA_NT0);
            CheckChon = (CodeValueBindingObject)this.FindResource("CheckChon");

            if (GrdPx.Records.Count == 0) return;

            GrdPx.Focus();
            GrdPx.ActiveRecord = GrdPx.Records[0];

            var source = GrdPx.DataSource as DataView;
            foreach (DataRowView d in source)
            {
                decimal sl_hd = 0;
                // TryParse leaves 0 on DBNull or text it cannot read, so those rows are filled
                // too; e.g. sl_hd empty and sl_con_lai 5 gives sl_hd 5.
                decimal.TryParse(d["sl_hd"].ToString(), out sl_hd);

                if (sl_hd == 0)
                    d["sl_hd"] = d["sl_con_lai"];
            }

            // The (bool) cast throws if any chon is DBNull.
            CheckChon.Value = !source.Cast<DataRowView>().Any(x => (bool)x["chon"] == false);
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Commits a cell still being edited so the filter below sees the typed sl_hd and chon.
            GrdPx.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            var source = GrdPx.DataSource as DataView;

            SelectedRows = source.Cast<DataRowView>().Where(x => (bool)x["chon"] && x["sl_hd"].ToDec() != 0).ToArray();
            // Each item's rows take the stt of its first selected row in view order; e.g. A stt 3,
            // B stt 1, A stt 5 gives both A rows stt 3, and the sort then yields B, A, A with the
            // A rows ordered by so_ct.
            var tmp = SelectedRows.GroupBy(a => new { ma_vt = a["ma_vt"].ToString().Trim() })
                                            .Select(b => new
                                            {
                                                ma_vt = b.Key.ma_vt,
                                                stt = Convert.ToInt32(b.First()["stt"])
                                            ,
                                            }).ToArray();
            foreach (DataRowView row in SelectedRows)
            {
                var t = tmp.FirstOrDefault(x => x.ma_vt == row["ma_vt"].ToString().Trim());
                if (t == null)
                {
                    continue;
                }
                row["stt"] = t.stt;
            }
            SelectedRows = SelectedRows.OrderBy(x => Convert.ToInt32(x["stt"])).ThenBy(x => x["ma_vt"].ToString()).ThenBy(x => x["so_ct"].ToString()).ToArray();


            // Only the first offending row is reported, by trimmed ma_vt, and the dialog stays
            // open; SelectedRows and the stt values written above remain changed.
            var xx = SelectedRows.FirstOrDefault(x => x["sl_hd"].ToDec() > x["sl_con_lai"].ToDec());
            if (xx != null)
            {
                var xx_saveFalse = xx["ma_vt"].ToString().Trim();
                ExMessageBox.Show(937, $"Vật tư [{xx_saveFalse}] có sl hóa đơn lớn hơn sl còn lại của phiếu xuất, không xuất được!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else DialogResult = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        SelectOne();
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        private void SelectAll(bool tag)
        {
            if (GrdPx.Records.Count == 0) return;

            var source = GrdPx.DataSource as DataView;

            foreach (DataRowView row in source)
                row["chon"] = tag;

            // Marks every row Unchanged so the ticks are committed on the table itself.
            source.Table.AcceptChanges();
            CheckChon.Value = tag;
        }

        private void SelectOne()
        {
            if (GrdPx.ActiveRecord == null) return;
            var row = GrdPx.ActiveRecord as DataRecord;
            if (row == null || row.DataItem == null || row is FilterRecord) return;

            var rowData = row.DataItem as DataRowView;
            rowData.BeginEdit();
            bool tag = (bool)rowData["chon"];
            rowData["chon"] = !tag;

            rowData.EndEdit();

            var source = GrdPx.DataSource as DataView;
            CheckChon.Value = !source.Cast<DataRowView>().Any(x => (bool)x["chon"] == false);
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            SelectAll(chk.IsChecked == true);
        }
    }

    public class PxCheckBox : XamCheckEditor
    {
        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
        }
    }
}
