/*
 * Reports an exception left unhandled on the UI dispatcher by showing its message in a message
 * box.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace TestInstall
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{			
			MessageBox.Show(e.Exception.Message);
		}
	}
}
