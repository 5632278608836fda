/*
 * Filter dialog: OK clears isClose and only hides the window so the caller can still read its
 * inputs, and Cancel sets isClose and closes it.
 */
using System.Data.SqlClient;
using System.Windows;
using DalnoLio;
using SmReport4;

namespace Innhvt
{
	/// <summary>
	/// Interaction logic for InnhvtLoc.xaml
	/// </summary>
	public partial class InnhvtLoc : FormFilter
	{
		public bool isClose = true;

		public InnhvtLoc()
		{
			InitializeComponent();
		}

		private void FrmInnhvtLoc_Loaded(object sender, RoutedEventArgs e)
		{
			txtloai.Focus();
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			isClose = false;
			Hide();
		}

		private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
		{
			isClose = true;
			Close();
		}
	}
}
