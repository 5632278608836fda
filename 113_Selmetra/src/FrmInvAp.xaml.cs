/*
 * A code-behind for a window that shows the grid grdDSHD. After loading, it makes the first record
 * active and focuses the grid. Enter with no modifier keys closes the window, and so does a
 * double-click on a grid that has an active record. The constructor fills the Ip_tien_hd resource
 * from Sys.Option.M_IP_TIEN_NT.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ServiceModel;
using DalnoLio;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Reporting;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Grids;
using Infragistics.Controls.Menus;
using SysLib;
using System.Windows.Threading;

namespace Selmetra
{
    /// <summary>
    /// Interaction logic for FrmInvAp.xaml
    /// </summary>
    public partial class FrmInvAp : DalnoLio.Form
    {
        /// <summary>
        /// This is the window's own XAML resource, fetched once in the constructor. Changing its
        /// Text changes whatever binds to that resource.
        /// </summary>
        private DalnoLio.CodeValueBindingObject Ip_tien_hd;

        public FrmInvAp()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the XAML resources exist only
            // then. FindResource throws if the key is absent.
            Ip_tien_hd = (DalnoLio.CodeValueBindingObject)FindResource("Ip_tien_hd");
            Ip_tien_hd.Text = Sys.Option.M_IP_TIEN_NT;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // At Background priority this runs after layout and render work, so the grid's records
            // are in place before the first one is selected.
            this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  // With an empty grid nothing is selected and focus is left where it was.
                  if (grdDSHD.Records.Count == 0) return;
                  grdDSHD.ActiveRecord = grdDSHD.Records[0];     
                  grdDSHD.Focus();
              }), DispatcherPriority.Background, null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // A combination such as Shift+Enter falls to the default branch and gets normal
            // handling.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    switch (e.Key)
                    {
                        case Key.Enter:
                            // Marking the event handled stops Enter from reaching the focused grid
                            // or other controls.
                            e.Handled = true;
                            Close();
                            break;
                        default:
                            base.OnPreviewKeyDown(e);
                            break;
                    }
                    break;
                default:
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }

        private void grdDSHD_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no records or no active record leaves the window open.
            if (grdDSHD.Records.Count == 0 || grdDSHD.ActiveRecord == null) return;
            Close();
        }
    }
}
