using System.Windows;

namespace CheckLicense
{
	// <summary>
	// Interaction logic for App.xaml
	// </summary>
	public partial class App : Application
	{

	}
}
