/*
 * Report tab that SmktrbcLoc runs through IReport.Execute. It shows the shared waiting indicator
 * as a single step, then runs one ReportChecking check for the year, period range and unit, but
 * only when CdntxtChk13 is checked.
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
	/// Interaction logic for SmktrbcCdntxt.xaml
	/// </summary>
	public partial class SmktrbcCdntxt : GridLayout, IReport
	{
		public SmktrbcCdntxt()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			StartUp.waiting.Maximum = 1;
			StartUp.waiting.Set(1);
			StartUp.waiting.Show();
			if (CdntxtChk13.IsChecked == true) ReportChecking.CheckTon_CDVT_CdNtxt(nam, ky1, ky2, ma_dvcs);

		

		}
	}
}
