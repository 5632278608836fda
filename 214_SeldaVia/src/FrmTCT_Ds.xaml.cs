/*
 * A selection dialog over the grid GrdCt, where each row's "chon" column marks it as chosen; OK
 * copies the chosen rows into tblSel and closes with DialogResult true. Space toggles the active
 * row, Ctrl+A checks every row that passes the grid filter, and Ctrl+U unchecks them. When
 * Imex.Ma_ct is PNF or HD5, the constructor hides "chon", the keys do nothing, and only the active
 * record counts as chosen. This same test is repeated in four places, so they must change
 * together.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static ZalsaNex.SqlHelper;

namespace SeldaVia
{
	using System.Data;

	public partial class FrmTCT_Ds : Form
	{
		private CodeValueBindingObject Voucher_Ma_nt0;
		/// <summary>
		/// Stays null until OK succeeds, then holds a new table copied from the chosen rows.
		/// </summary>
		internal DataTable tblSel = null;

		public FrmTCT_Ds()
		{
			this.InitializeComponent();
			this.Voucher_Ma_nt0 = (CodeValueBindingObject) FindResource("Voucher_Ma_nt0");
			this.Voucher_Ma_nt0.Text = StartupBase.M_MA_NT0;
			this.Voucher_Ma_nt0.Value = true;
			this.WindowState = WindowState.Maximized;
			if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5")
				this.GrdCt.FieldLayouts[0].Fields["chon"].Visibility = Visibility.Collapsed;
		}

		private void FrmTCT_Ds_Loaded(object sender, RoutedEventArgs e)
		{
			// Background priority defers focusing until higher-priority queued work such as
			// binding has run, so the first record can be made active.
			this.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					if (this.GrdCt.Records.Count > 0) this.GrdCt.ActiveRecord = this.GrdCt.Records[0];
					this.GrdCt.Focus();
				}), DispatcherPriority.Background);
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			var recs = GetSelectedRecords();
			// With nothing chosen, an error is shown and the dialog stays open.
			if (recs.Length == 0)
			{
				Ult.Msg.Show(MsgBoxEx.MsgType.Error, "Chưa chọn hóa đơn!");
			}
			else
			{
				this.tblSel = recs.CopyToDataTable();
				this.DialogResult = true;
			}
		}

		private DataRow[] GetSelectedRecords()
		{
			// Commits any pending cell edit, so a checkbox that was just clicked is already in the
			// DataView before "chon" is read.
			GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
			DataView dv = this.GrdCt.DataSource as DataView;
			if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5")
			{
				if (this.GrdCt.ActiveRecord == null) return new DataRow[0];
				var record = this.GrdCt.ActiveRecord as DataRecord;
				// The filter row is skipped.
				if (record == null || record.DataItem == null || record is FilterRecord)
					return new DataRow[0];
				var dataView = record.DataItem as DataRowView;
				return new[] { dataView.Row };
			}
			else
				return
					(from DataRowView x in dv
					 where (bool)x["chon"]
					 select x.Row).ToArray();
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (Keyboard.Modifiers == ModifierKeys.None)
				switch (e.Key)
				{
					case Key.Space:
						SelectOne();
						break;
				}
			else if (Keyboard.Modifiers == ModifierKeys.Control)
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

		private void SelectAll(bool tag)
		{
			if (this.GrdCt.Records.Count == 0) return;
			if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5") return;
			// Rows hidden by the filter keep their current "chon" value.
			var records = this.GrdCt.RecordManager.GetFilteredInDataRecords();
			foreach (var record in records)
			{
				var dataView = record.DataItem as DataRowView;
				dataView["chon"] = tag;
			}
		}

		private void SelectOne()
		{
			if (this.GrdCt.ActiveRecord == null) return;
			if (Imex.Ma_ct == "PNF" || Imex.Ma_ct == "HD5") return;
			var record = this.GrdCt.ActiveRecord as DataRecord;
			if (record == null || record.DataItem == null || record is FilterRecord)
				return;
			var dataView = record.DataItem as DataRowView;
			bool tag = (bool)dataView["chon"];
			dataView["chon"] = !tag;
		}
	}
}
