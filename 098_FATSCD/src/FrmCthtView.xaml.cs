/*
 * Dialog that lists rows in GrdCtht and lets the user tick them through the chon column, by the
 * header checkbox, Space on the active row, Ctrl+A or Ctrl+U. Rows whose cancheck is false are
 * skipped by the keyboard and select-all actions. The header checkbox state is held in the
 * CheckChon resource. The ps_no summary is rebuilt so it is calculated only from rows where chon
 * is true, and it is refreshed after each checked or unchecked event. OK closes the dialog with a
 * true DialogResult.
 */
using System.Data;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for FrmCthtView.xaml
    /// </summary>
    public partial class FrmCthtView : JalroTra.Form
    {
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject CheckChon;
        public DataRowView[] SelectedRows;

        public FrmCthtView()
        {
            this.InitializeComponent();
            // These handlers catch Checked and Unchecked routed events from any toggle button
            // inside the window, so every tick change reaches OnSelectedChanged.
            this.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new System.Windows.RoutedEventHandler(this.OnSelectedChanged));
            this.AddHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new System.Windows.RoutedEventHandler(this.OnSelectedChanged));
        }

        private void FrmCthtView_PN_Loaded(object sender, RoutedEventArgs e)
        {
            // The resources are defined in XAML and fetched here on load. CheckChon must be set
            // before SelectAll or SelectOne can update it.
            Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt0.Text = StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Value = true;
            CheckChon = (CodeValueBindingObject)this.FindResource("CheckChon");
            if (GrdCtht.Records.Count == 0) return;
            // Focusing the grid and making the first record active lets Space toggle a row
            // straight away.
            GrdCtht.Focus();
            GrdCtht.ActiveRecord = GrdCtht.Records[0];
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataView dv = GrdCtht.DataSource as DataView;
            DialogResult = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Space only acts when no modifier key is held. Ctrl+A ticks all checkable rows and
            // Ctrl+U clears them.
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
            if (GrdCtht.Records.Count == 0) return;
            DataView dv = GrdCtht.DataSource as DataView;
            foreach (DataRowView r in dv)
            {
                // Rows with cancheck false keep their current chon value.
                if ((bool)r["cancheck"])
                    r["chon"] = tag;
            }
            CheckChon.Value = tag;
        }

        private void SelectOne()
        {
            if (GrdCtht.ActiveRecord == null) return;
            DataRecord r = GrdCtht.ActiveRecord as DataRecord;
            DataRowView dr = r.DataItem as DataRowView;
            // Filter rows and records without a DataRowView are ignored.
            if ((r is FilterRecord) || dr == null) return;
            if (!(bool)dr["cancheck"]) return;
            // The toggle is wrapped in BeginEdit and EndEdit so the new chon value is committed to
            // the row.
            dr.BeginEdit();
            bool bCheck = (bool)dr["chon"];
            dr["chon"] = !bCheck;
            dr.EndEdit();
            DataView dv = GrdCtht.DataSource as DataView;
            // The header is checked only if no row in the view has chon false. With row A ticked
            // and row B unticked, it becomes false.
            CheckChon.Value = !dv.Cast<DataRowView>().Any(x => !(bool)x["chon"]);
        }
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox check = sender as System.Windows.Controls.CheckBox;
            bool tag = check.IsChecked.GetValueOrDefault() == true;
            SelectAll(tag);
        }

        private void OnSelectedChanged(object sender, RoutedEventArgs e)
        {
            // The pending grid edit is committed first so the summary reads the new chon value.
            // The refresh is queued at Background priority so it runs after this event has
            // finished.
            GrdCtht.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshSummary();
            }), DispatcherPriority.Background);
        }

        void RefreshSummary()
        {
            var field = GrdCtht.FieldLayouts[0].SummaryDefinitions.FirstOrDefault(x => x.SourceFieldName == "ps_no");
            field.Refresh();
        }

        private void GrdCtht_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            var dv = GrdCtht.DataSource as DataView;
            SummaryDefinition summaryDefinition = GrdCtht.FieldLayouts[0].SummaryDefinitions.FirstOrDefault(x => x.SourceFieldName == "ps_no");
            // The ps_no summary gets a calculator built from the condition chon = true, so only
            // selected rows feed its result.
            ConditionExpression conditionSum = new ConditionExpression(dv.Table, "chon = true");
            ConditionSummaryCalculator c = new ConditionSummaryCalculator(conditionSum);
            summaryDefinition.Calculator = c;

            // When IsVie is false, the tk_du summary shows the fixed label Total.
            if (!IsVie)
            {
                summaryDefinition = GrdCtht.FieldLayouts[0].SummaryDefinitions.FirstOrDefault(x => x.SourceFieldName == "tk_du");
                (summaryDefinition.Calculator as ValueSummaryCalculator).Value = "Total";
                summaryDefinition.Refresh();
            }
        }
    }
}
