/*
 * Report tab whose Execute runs up to five ReportChecking checks in a fixed order, each only when
 * its checkbox is checked. Before each check it moves the shared waiting indicator to that step, 1
 * through 5.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Data.SqlClient;

using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;

namespace Smktrbc
{
	/// <summary>
	/// Interaction logic for SmktrbcCdps.xaml
	/// </summary>
	public partial class SmktrbcCdps : GridLayout, IReport
	{
		public SmktrbcCdps()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			StartUp.waiting.Maximum = 5;
			StartUp.waiting.Set(1);
			StartUp.waiting.Show();
			// If a checked step returns false, Execute returns at once and the later checks are
			// skipped; an unchecked box goes straight on to the next step.
			if (CdpsChk1.IsChecked == true && !ReportChecking.Chk_Ct00_Tk_th(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(2);
			StartUp.waiting.Show();
			if (CdpsChk2.IsChecked == true && !ReportChecking.Chk_CT00_Vnd_le(nam, ky1, ky2, ma_dvcs)) return;
	
			StartUp.waiting.Set(3);
			StartUp.waiting.Show();
			if (CdpsChk3.IsChecked == true && !ReportChecking.Chk_ct00_ps(nam, ky1, ky2, ma_dvcs))return;
		
			StartUp.waiting.Set(4);
			StartUp.waiting.Show();
			if (CdpsChk4.IsChecked == true && !ReportChecking.Chk_ma_kh_cn(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(5);
			StartUp.waiting.Show();
			// The result of this last check is not used, since no step follows it.
			if (CdpsChk5.IsChecked == true) ReportChecking.Chk_Sd_Kh(nam, ky1, ky2, ma_dvcs);

		}
	}
}
