/*
 * A message window that closes itself one minute after it is created, or when Cancel is clicked.
 * Hyperlink clicks start a process for the link's absolute URI, and the title is set on load from
 * Startup.loader.GetSysVar.
 */
using System.Windows;
using System.Windows.Navigation;

namespace xStartup
{
	public partial class FrmClientMessage : Window
	{
		public FrmClientMessage()
		{
			this.InitializeComponent();

			var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
			dispatcherTimer.Tick += (o, e) => { Close(); };
			// One minute: zero hours, one minute, zero seconds.
			dispatcherTimer.Interval = new System.TimeSpan(0, 1, 0);
			dispatcherTimer.Start();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
			// Marking the event handled stops the window from navigating to the link itself.
			e.Handled = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Title = Startup.loader.GetSysVar(nameof(Startup.c2244b35f470537a082577485f02de3d4)).ToString();
		}
	}
}
