using System.Windows;
using System.Windows.Controls;

namespace DataAnalysis
{
	/// <summary>
	/// Interaction logic for PopupWindow.xaml
	/// </summary>
	public partial class PopupWindow
    {

        #region Constructor

        /// <summary>
        /// Only loads the XAML layout; this window has no code of its own.
        /// </summary>
        public PopupWindow()
		{
			InitializeComponent();
		}
		#endregion
	}
}
