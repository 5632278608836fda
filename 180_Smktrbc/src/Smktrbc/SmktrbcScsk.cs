using JalroTra;

namespace Smktrbc
{
	/// <summary>
	/// Ledger/stock tab (Scsk): the stock checks 6, 7, 8, 11 and 12 of ReportChecking, run in the
	/// way of the other tabs.
	/// </summary>
	public partial class SmktrbcScsk : GridLayout, IReport
	{
		public SmktrbcScsk()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			StartUp.waiting.Maximum = 5;
			StartUp.waiting.Set(1);
			StartUp.waiting.Show();
			if (ScskChk6.IsChecked == true && !ReportChecking.Chk_Sc_SK(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(2);
			StartUp.waiting.Show();
			if (ScskChk7.IsChecked == true && !ReportChecking.Chk_Tkvt_70(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(3);
			StartUp.waiting.Show();
			if (ScskChk8.IsChecked == true && !ReportChecking.Chk_Sd_Vt(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(4);
			StartUp.waiting.Show();
			if (ScskChk11.IsChecked == true && !ReportChecking.Chk_Post_Sc_Sk(nam, ky1, ky2, ma_dvcs)) return;

			StartUp.waiting.Set(5);
			StartUp.waiting.Show();
			if (ScskChk12.IsChecked == true) ReportChecking.Chk_HT_TK_VT(nam, ky1, ky2, ma_dvcs);
		}
	}
}
