/*
 * Period filter dialog bound to a one-row DataTable with columns ky1, nam1 and so_the_ts, which
 * StartUp.Show sets as DataContext before showing it. DateChanged reads that row and previews the
 * period's start and end dates in a label. The OK handler checks period and year, rejects periods
 * that start before the lock date, stores the period as M_THANG1 and hides the form. ShowDialog
 * then tells the caller whether OK passed every check. The DataContext must be set before Loaded
 * runs, because Loaded calls DateChanged, which reads Rows[0].
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;

namespace Cosxlt.PBCPK
{
   /// <summary>
   /// Interaction logic for PBNVL_tbLoc.xaml
   /// </summary>

	public partial class PBCPK_tbLoc : FormFilter
	{
		/// <summary>
		/// Becomes true only at the end of a fully validated OK; otherwise ShowDialog returns
		/// false.
		/// </summary>
		bool bResult = false;
		private DateTime _ngay_ct1, _ngay_ct2;
		

		public PBCPK_tbLoc()
		{
			this.InitializeComponent();
		}

		public string AdvanceFilter
		{
			get
			{
				// Rebuilds the filter strings from the grid's current criteria on every read and
				// returns the first one. GridSearch is configured in the Loaded handler.
				GridSearch._GenerateSQLString();
				return GridSearch.arrStrFilter[0];
			}
		}

		public string Procedure { get; set; }


		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			// A blank or "0" period is normalised to "0", and the preview is refreshed before
			// validation.
			if (string.IsNullOrEmpty(txtPeriod1.Text.Trim()) || txtPeriod1.Text.Trim().Equals("0"))
			{
				txtPeriod1.Text = "0";
				DateChanged();
			}

			DataTable ls_Filter = DataContext as DataTable;
			int kyt1 = (int)ls_Filter.Rows[0]["ky1"];
			int namt1 = (int)ls_Filter.Rows[0]["nam1"];
			// The year from the editor replaces the bound value. If parsing fails, TryParse sets
			// namt1 to 0, which triggers the message below.
			Int32.TryParse(txtYear1.Value.ToString(), out namt1);
			// ReSharper disable once UnusedVariable
			string soThe = ls_Filter.Rows[0]["so_the_ts"].ToString().Trim() + "%";

			// Only zero is caught here. Other invalid periods are left to StartOfPeriod, whose
			// exception is reported by the catch below.
			if (kyt1 == 0 || namt1 == 0)
			{
				// ReSharper disable once RedundantAssignment
				MessageBoxResult result = ExMessageBox.Show(3395, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				if (kyt1 == 0) txtPeriod1.Focus();
				else if (namt1 == 0) txtYear1.Focus();
				return;
			}

			try
			{
				_ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(namt1, kyt1);
			}
			catch
			{
				// ReSharper disable once RedundantAssignment
				MessageBoxResult result = ExMessageBox.Show(3400, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtPeriod1.Focus();
				return;
			}

			// A period starting before the lock date M_ngay_ks keeps the dialog open, with focus
			// on the year.
			if (_ngay_ct1 < StartUp.M_ngay_ks)
			{
				// ReSharper disable once RedundantAssignment
				MessageBoxResult result = ExMessageBox.Show(3410, StartupBase.SysObj, "Không thể tính khấu hao vào kỳ khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtYear1.Focus();
				return;
			}

			StartUp.KeyFilter = "";
            
			// StartUp.Show reads M_THANG1 to prefill the period.
			BindingSysObj.SetSysvar("M_THANG1", kyt1);
			bResult = true;
			// The form is hidden, not closed, so the caller can still read the bound row; StartUp
			// closes it afterwards.
			Hide();
		}

		public bool ShowDialog()
		{
			base.ShowDialog();
			return bResult;
		}

		private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e)
		{
			// Lay Tile
			Title = (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V"
				? LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString())
				: StartUp.drCommandInfo["bar2"].ToString();

            txtYear1.Focus();

			GridSearch.SysObj = BindingSysObj;
			GridSearch.filterID = "Cosxlt_PBNVL";
			GridSearch.tableList = "dmvt";
            DateChanged();
            
		}

		protected override bool IsEnterToPassObject(object sender)
		{
			if (sender is Infragistics.Windows.Editors.XamComboEditor)
			{
				return true;
			}
			else return base.IsEnterToPassObject(sender);
		}

		private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
		{
			JalroTra.AutoCompleteTextBox edit = sender as JalroTra.AutoCompleteTextBox;
			if (edit.RowResult == null)
			{
				txtTen_vt.Text = "";
				return;
			}

			try
			{
				txtTen_vt.Text = edit.RowResult["ten_vt"].ToString();
			}
			catch
			{
				// ignored
			}
		}

		private void DateChanged()
		{
			DataTable ls_Filter = DataContext as DataTable;
			int kyt1, namt1;
            // Values are parsed from their text, so a null or blank cell quietly skips the
            // preview.
            if (Int32.TryParse(ls_Filter.Rows[0]["ky1"].ToString(), out kyt1) && Int32.TryParse(ls_Filter.Rows[0]["nam1"].ToString(), out namt1))
			{
				// ReSharper disable once UnusedVariable
				string soThe = ls_Filter.Rows[0]["so_the_ts"].ToString().Trim() + "%";
				// Periods outside 1–12 and years before 1900 leave the label unchanged.
				if (kyt1 <= 0 || kyt1 > 12 || namt1 < 1900)
				{
					return;
				}
				try
				{
					_ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(namt1, kyt1);
					_ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(namt1, kyt1);
				}
				catch
				{
					return;
				}

				// Keeps the first ten characters of each culture-formatted date. For example,
				// period 3 of 2024 under a dd/MM/yyyy culture would show "01/03/2024 ->
				// 31/03/2024" if the period matches the calendar month.
				lblNgay_ct1.Text = _ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> " + _ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
			}
		}

		private void txtGotFocus(object sender, RoutedEventArgs e)
		{
			var edit = sender as Infragistics.Windows.Editors.XamMaskedEditor;
			edit.SelectAll();
		}

		private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
		{
			var edit = sender as JalroTra.MaskedTextBox;
			// A blank masked entry is replaced with the first character of its input mask.
			if (edit.Text.Trim() == "") edit.Text = edit.InputMask.Substring(0, 1);
		}

		private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
		{
			var edit = sender as JalroTra.MaskedTextBox;
			if (edit.Text.Trim() == "") edit.Text = edit.InputMask.Substring(0, 1);
		}
        
		private void txtSo_the_ts_LostFocus(object sender, RoutedEventArgs e)
		{
			JalroTra.AutoCompleteTextBox edit = sender as JalroTra.AutoCompleteTextBox;
			// ReSharper disable once UnusedVariable
			DataRow row = edit.RowResult;
		}

		/// <summary>
		/// Fires on a value change despite its name, so the date preview tracks edits.
		/// </summary>
		private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			DateChanged();
		}
    }
}
