using System;

namespace Smktrbc
{
	/// <summary>
	/// Progress window of the checks: each panel sets Maximum to its number of checks and Set to
	/// the step about to run.
	/// </summary>
	public partial class FrmWaiting : JalroTra.Form
	{
		public FrmWaiting(double maximum)
		{
			InitializeComponent();
			ShowInTaskbar = false;
			ActiveMainForm = false;
			PBar.Maximum = maximum;
			PBar.Value = 0;
			lblMessage.Text = JalroTra.StartupBase.M_LAN == "V" ? "Đang thực hiện ..." : "Processing ...";
		}

		public double Maximum
		{
			get { return PBar.Maximum; }
			set { PBar.Maximum = value; }
		}

		public void Set(double value)
		{
			PBar.Value = value;
		}

		protected override void OnClosed(EventArgs e)
		{
		}
	}
}
