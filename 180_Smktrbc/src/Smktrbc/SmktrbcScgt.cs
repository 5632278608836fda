/*
 * Report tab whose Execute runs up to four ReportChecking checks in order, each gated by its own
 * checkbox. Before each check it moves the shared waiting indicator to that step, 1 through 4.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Data.SqlClient;

using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;
using LorlaNor;



namespace Smktrbc
{
	/// <summary>
	/// Interaction logic for SmktrbcScgt.xaml
	/// </summary>
	public partial class SmktrbcScgt : GridLayout, IReport
	{
		public SmktrbcScgt()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			StartUp.waiting.Maximum = 4;
			StartUp.waiting.Set(1);
			StartUp.waiting.Show();
			// When a checked step returns false, Execute ends early and skips the rest; SmktrbcLoc
			// still closes the indicator and shows its message afterwards.
			if (ScgtChk1.IsChecked == true && !ReportChecking.Chk_Ct00_Tk_th(nam, ky1, ky2, ma_dvcs)) return;

            StartUp.waiting.Set(2);
            StartUp.waiting.Show();
            if (ScgtChk2.IsChecked == true && !ReportChecking.Chk_CT00_Vnd_le(nam, ky1, ky2, ma_dvcs)) return;
	
			StartUp.waiting.Set(3);
			StartUp.waiting.Show();
			if (ScgtChk9.IsChecked == true && !ReportChecking.Chk_Sc_GT(nam, ky1, ky2, ma_dvcs))return;
		
			StartUp.waiting.Set(4);
			StartUp.waiting.Show();
			// The result of this final check is not used.
			if (ScgtChk17.IsChecked == true) ReportChecking.CheckHDA_PT1(nam, ky1, ky2, ma_dvcs);


		}
	}
}
