/*
 * A code-behind for a window that lists records in grdDSHD and closes on Enter or on a
 * double-click. The constructor sets the Ip_tien_hd resource text from Sys.Option.M_IP_TIEN_NT.
 * When loading, it defers selecting the first grid record and focusing the grid until
 * lower-priority dispatcher work runs.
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
    /// Interaction logic for FrmInvAr.xaml
    /// </summary>
    public partial class FrmInvAr : DalnoLio.Form
    {
        /// <summary>
        /// This XAML resource object is looked up in the constructor and its Text is assigned once.
        /// </summary>
        private DalnoLio.CodeValueBindingObject Ip_tien_hd;

        public FrmInvAr()
        {
            InitializeComponent();
            // FindResource needs the resources that InitializeComponent loads, and it throws when
            // the key is missing.
            Ip_tien_hd = (DalnoLio.CodeValueBindingObject)FindResource("Ip_tien_hd");
            Ip_tien_hd.Text = Sys.Option.M_IP_TIEN_NT;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The deferred call lets layout and binding finish first, so Records is filled when it
            // is checked.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // An empty grid keeps no active record and does not take focus.
                if (grdDSHD.Records.Count == 0) return;
                grdDSHD.ActiveRecord = grdDSHD.Records[0];
                grdDSHD.Focus();
            }), DispatcherPriority.Background, null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    switch (e.Key)
                    {
                        case Key.Enter:
                            // Handling Enter here, in the preview phase, keeps it from reaching
                            // child controls.
                            e.Handled = true;
                            Close();
                            break;
                        default:
                            base.OnPreviewKeyDown(e);
                            break;
                    }
                    break;
                // Enter pressed with Ctrl, Shift or Alt is not treated as closing.
                default:
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }

        private void grdDSHD_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Closing only happens when there is an active record to leave behind.
            if (grdDSHD.Records.Count == 0 || grdDSHD.ActiveRecord == null) return;
            Close();
        }
    }
}
