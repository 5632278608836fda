using System.Data;
using System.Windows;
using JalroTra;

namespace Smktrbc
{
	/// <summary>
	/// Balance-sheet tab (Cdkt): the account checks 10, 14 and 15 of ReportChecking, the last two
	/// against the report template chosen in the filter's cboBc.
	/// </summary>
	public partial class SmktrbcCdkt : GridLayout, IReport
	{
		public SmktrbcCdkt()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			string mau_bc = "";
			SmktrbcLoc loc = Window.GetWindow(this) as SmktrbcLoc;
			if (loc != null && loc.cboBc.SelectedItem is DataRowView)
				mau_bc = (loc.cboBc.SelectedItem as DataRowView)["ma_bc"].ToString().Trim();

			StartUp.waiting.Maximum = 3;
			StartUp.waiting.Set(1);
			StartUp.waiting.Show();
			if (CdktChk10.IsChecked == true && !ReportChecking.Check_cktk(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(2);
			StartUp.waiting.Show();
			if (CdktChk14.IsChecked == true && !ReportChecking.CheckDuTkBy(nam, ky1, ky2, ma_dvcs, mau_bc)) return;

			StartUp.waiting.Set(3);
			StartUp.waiting.Show();
			if (CdktChk15.IsChecked == true) ReportChecking.CheckTkLuongTinh(nam, ky1, ky2, ma_dvcs, mau_bc);
		}
	}
}
