/*
 * Filter dialog that collects the date range, a date bound to the M_NGAY_MS system variable, the
 * unit code and the report form before StartUp queries data. StartUp shows it modally through the
 * bool ShowDialog, which returns the flag that the OK handler sets once the dates pass validation.
 * OK hides the window instead of closing it, so StartUp can show the same instance again from the
 * browse grid. Later confirmations, with isFirstLoad cleared, call StartUp.Reload directly. An
 * edited start date is copied into txtNgay_ms when the start-date box loses focus.
 */
using System;
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LorlaNor;

namespace Glgsso1
{
	public partial class Glgsso1Loc : SmReport.FormFilter
	{
		/// <summary>
		/// StartUp's CTRL_L handler clears this flag, so later OK presses refresh the open browse
		/// through StartUp.Reload instead of returning to Show.
		/// </summary>
		public bool isFirstLoad = true;
		private bool isvaluechanged = false;

		bool bResult = false;
		/// <summary>
		/// Hides the base ShowDialog instead of overriding it. Callers holding a Glgsso1Loc get
		/// bResult, which stays false unless OK passed every date check.
		/// </summary>
		public bool ShowDialog()
		{
			base.ShowDialog();
			return bResult;
		}

		public Glgsso1Loc()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Each read regenerates the SQL text from GridSearch before returning its first entry.
		/// </summary>
		public string AdvanceFilter {get {GridSearch._GenerateSQLString(); return GridSearch.arrStrFilter[0];}}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			if (CheckValid())
			{
				// The system variable is written before the date checks, so it is stored even when
				// validation then rejects the dates.
				StartupBase.SysObj.SetSysvar("M_NGAY_MS", txtNgay_ms.dValue);
				if (!this.TxtStartDateTime.IsValueValid)
				{
					ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.TxtStartDateTime.Focus(); return;
				}
				else if (!this.TxtEndDateTime.IsValueValid)
				{
					ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.TxtEndDateTime.Focus(); return;
				}
				else if (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value == DBNull.Value)
				{
					ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.TxtStartDateTime.Focus(); return;
				}
				else if (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value == DBNull.Value)
				{
					ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.TxtEndDateTime.Focus(); return;
				}
				else if ((DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
				{
					// A start date after the end date, e.g. 31 March to 1 March, lands here; the
					// end box is focused and its text selected for retyping.
					ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.TxtEndDateTime.Focus();
					this.TxtEndDateTime.SelectAll();
					return;
				}
				else
				{
					bResult = true;
					// On the first display Reload is skipped because StartUp.Show runs the query
					// itself after ShowDialog returns.
					if (!isFirstLoad) StartUp.Reload();
					// Hide keeps the instance and its values alive; StartUp reads them afterwards
					// and reshows this window on CTRL_L.
					this.Hide();
				}
			}
		}

		/// <summary>
		/// Returns true on every call, so OK always goes on to the date checks.
		/// </summary>
		private bool CheckValid()
		{
			bool bIsValid = true;
			return bIsValid;
		}

		private void FrmGlgsso1Loc_Loaded(object sender, RoutedEventArgs e)
		{
			GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID  = "Glgsso1";
            GridSearch.tableList = "ct00";

			// A DateTime in year 1 is the default value, meaning StartUp found no stored
			// M_NGAY_MS, so the box is left empty.
			if (StartUp.M_NGAY_MS.Year != 1) txtNgay_ms.Value = StartUp.M_NGAY_MS;
			TxtStartDateTime.Focus();
		}
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Copies only when the start date changed since the last focus loss, so a manual edit
            // to txtNgay_ms is not overwritten on plain tabbing.
            if (isvaluechanged)
            {
                txtNgay_ms.dValue = TxtStartDateTime.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }
	}
}
