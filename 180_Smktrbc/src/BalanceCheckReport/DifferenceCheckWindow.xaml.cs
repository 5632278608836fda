/*
 * Report window that shows the shared progress indicator at step 1 of 2, then runs a period check
 * only when its checkbox is ticked.
 */
using System.Windows;
using DalnoLio;
using SmLib4;

namespace BalanceCheckReport
{
    public partial class DifferenceCheckWindow : GridLayout, IReport
	{
		public DifferenceCheckWindow()
		{
			this.InitializeComponent();
		}

		public void Execute(int nam, int ky1, int ky2, string ma_dvcs)
		{
			StartUp.waiting.Maximum = 2.0;
			StartUp.waiting.Set(1.0);
			StartUp.waiting.Show();
			// IsChecked is nullable, so null counts as unticked, and short-circuiting then skips
			// the check call.
			if (this.DifferenceCheckBox.IsChecked == true && !ReportChecking.Chk_Ct70_lech_dong(nam, ky1, ky2, ma_dvcs))
			{
			}
		}
	}
}
