/*
 * Filter dialog that collects a unit code, a year and a period range, and stores them in static
 * StartUp fields along with a filter string built from them. It then hides itself and calls
 * StartUp.CallBrowse. Loading defaults the year to the current one, and period edits refresh a
 * label with the covered date span. Cancel or Escape closes the form and may shut down the
 * application.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.Editors;
using LorlaNor;
using JalroTra;
using StartupBase = JalroTra.StartupBase;

namespace GLTHUECT30
{
	public partial class StartFrm : SmReport.FormFilter
	{
        ///<summary>
        ///GLTHUECT30.StartFrm.StartFrm
        ///</summary>
		public StartFrm()
		{
			this.InitializeComponent();
		}

		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
            txtYear.Value = DateTime.Today.Year;
            txtYear.Focus();
            txtMa_dvcs.SearchInit();
            // Called with null event args only to fill the unit name label for the initial code;
            // the handler never reads its arguments.
            txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.validateInput())
            {
                StartUp.M_ma_dvcs_loc = this.txtMa_dvcs.Text.Trim();
                StartUp.Nam_loc = (int)this.txtYear.nValue;
                StartUp.Thang1_loc = (int)this.txtPeriod1.nValue;
                StartUp.Thang2_loc = (int)this.txtPeriod2.nValue;
                StartUp.preFilter = "ma_ct = '" + StartUp.Ma_ct + "'";
                // Single quotes in the unit code are doubled so the value stays inside its quoted
                // literal.
                StartUp.preFilter = StartUp.preFilter + " AND ma_dvcs = '" + this.txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";
                object preFilter = StartUp.preFilter;
                // Example: with periods 1 and 3 this appends " AND nam = <year> AND thang BETWEEN
                // 1 AND 3" after the ma_ct and ma_dvcs clauses.
                StartUp.preFilter = string.Concat(new object[] { preFilter, " AND nam = ", StartUp.Nam_loc, " AND thang BETWEEN ", StartUp.Thang1_loc, " AND ", StartUp.Thang2_loc });
                base.Hide();
                StartUp.CallBrowse();
            }
        }

		private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
			// Only when running under a process named ZalnoVel does the host stay up. Otherwise
			// closing this screen ends the whole application.
			if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
			{
				Application.Current.Shutdown();
			}
		}

		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key.Equals(Key.Escape))
			{
				this.Close();
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
				{
					Application.Current.Shutdown();
				}
			}
		}

		public bool validateInput()
		{
			bool result;
			// Only the unit code is validated; year and period values pass through as entered.
			if (!this.txtMa_dvcs.CheckLostFocus())
			{
                ExMessageBox.Show(302, JalroTra.StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
            txtTen_dvcs.Text = "";
            // Clearing first means an unmatched code leaves the name blank; M_LAN "V" picks
            // ten_dvcs, otherwise ten_dvcs2.
            if (txtMa_dvcs.RowResult == null) return;
            if (StartupBase.M_LAN.Equals("V"))
                txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
            else
                txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
		}

		private void txtGotFocus(object sender, RoutedEventArgs e)
		{
			(sender as XamMaskedEditor).SelectAll();
		}

		private void txt_LostFocus(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			this.DateChanged();
		}

		private void DateChanged()
		{
			int num = (int)this.txtPeriod1.nValue;
			int num2 = (int)this.txtPeriod2.nValue;
			int nYear = (int)this.txtYear.nValue;
            // Only the first period and the year are range-checked; any exception from the period
            // lookups is swallowed, and the label keeps its previous text.
            if (num > 0 && num <= 12 && nYear >= 1900)
			{
				try
				{
					DateTime start = NgayTC.StartOfPeriod(nYear, num);
					DateTime end = NgayTC.EndOfPeriod(nYear, num2);
                    // The first 10 characters of each culture-formatted date-time are kept, which
                    // drops the time part in formats where the date fills exactly those
                    // characters.
                    lblNgay_ct1.Text = start.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10) + " -> " + end.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
