/*
 * Builds a two-row grid whose bottom row holds an OkCancelButton panel, and re-raises that panel's
 * OK and Cancel clicks as this control's own OnOk and OnCancel events. ButtonType picks the OK
 * button's caption and whether Cancel is shown. StartupBase.M_LAN chooses between the "V" captions
 * and the English ones, and ChangeLanguage later re-applies the caption for a given language code
 * on the dispatcher. When no handler is attached to Cancel, the click closes the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

using System.Windows.Markup;
using System.Windows.Threading;

namespace JalroTra
{
    public partial class ConfirmGridView : GridLayout
    {
        /// <summary>
        /// Backing delegates for the custom event accessors; they are fields so that the click
        /// handlers and ListEventOnOk can read them directly.
        /// </summary>
        private OkHandler _OnOk;
        private CancelHandler _OnCancel;
        public delegate void OkHandler(object sender, RoutedEventArgs e);
        public event OkHandler OnOk
        {
            add { _OnOk += value; }
            remove { _OnOk -= value; }
        }

        public delegate void CancelHandler(object sender, RoutedEventArgs e);
        public event CancelHandler OnCancel
        {
            add { _OnCancel += value; }
            remove { _OnCancel -= value; }
        }

        #region ShowCancelButtonPro
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register(
                                                                "ButtonType",
                                                                typeof(int),
                                                                typeof(ConfirmGridView),
                                                                new UIPropertyMetadata(0));
        /// <summary>
        /// Only assignments through this CLR setter run the caption logic below. A value set with
        /// SetValue on ButtonTypeProperty changes the stored number but leaves the captions as they
        /// are. Value 1 shows a single closing button, and the Delete and Save constants show their
        /// captions with Cancel visible. Any other value leaves the captions untouched.
        /// </summary>
        public int ButtonType
        {
            get { return (int)GetValue(ButtonTypeProperty); }
            set
            {
                SetValue(ButtonTypeProperty, value);
                if (ButtonType == 1)
                {
                    // A null M_LAN is treated like "V".
                    if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V"))
                        pnlButton.btnOk.Content = "Đó_ng";
                    else
                        pnlButton.btnOk.Content = "_Close";
                    pnlButton.btnCancel.Visibility = Visibility.Collapsed;
                    // Cancel is collapsed here, so focus goes to the one remaining button.
                    pnlButton.btnOk.Focus();
                }
                else if (ButtonType == ConfirmButtonType.Delete)
                {
                    pnlButton.btnOk.Content = (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) ? "_Xóa" : "_Delete";
                    pnlButton.btnCancel.Visibility = Visibility.Visible;
                }
                else if (ButtonType == ConfirmButtonType.Save)
                {
                    pnlButton.btnOk.Content = (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V")) ? "_Lưu" : "_Save";
                    pnlButton.btnCancel.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        public OkCancelButton pnlButton = new OkCancelButton();
        public ConfirmGridView()
        {
            // RowCount must come before RowHeights, because heights are applied only to rows that
            // already exist; in this order the result is a star-sized content row and a 49-pixel
            // button row.
            RowCount = 2;
            RowHeights = "*,49";

            pnlButton.Margin = new Thickness(12, 0, 0, 0);

            Children.Add(pnlButton);
            Grid.SetRow(pnlButton, 1);
            // The panel's clicks are routed through private handlers, so listeners attach to this
            // control rather than to pnlButton.
            pnlButton.OnOk += new OkCancelButton.OkHandler(pnlButton_OnOk);
            pnlButton.OnCancel += new OkCancelButton.CancelHandler(pnlButton_OnCancel);
        }

        /// <summary>
        /// Empty while no OK handler is attached.
        /// </summary>
        public Delegate[] ListEventOnOk()
        {
            return _OnOk == null ? new Delegate[0] : _OnOk.GetInvocationList();
        }

        private void pnlButton_OnOk(object sender, RoutedEventArgs e)
        {
            // The sender and arguments from the panel are forwarded unchanged.
            if (_OnOk != null)
                _OnOk(sender, e);
        }

        private void pnlButton_OnCancel(object sender, RoutedEventArgs e)
        {
            // Any OnCancel subscriber replaces the default close. With none attached, the window
            // containing this control is closed, and nothing happens if the control is not hosted
            // in a window.
            if (_OnCancel != null)
                _OnCancel(sender, e);
            else
            {
                Window win = Window.GetWindow(this);
                if (win != null)
                    win.Close();
            }
        }

        public void ChangeLanguage(string language)
        {
            // Queued at Background priority, so the caption changes after pending higher-priority
            // dispatcher work. Unlike the ButtonType setter, this only sets captions and never
            // changes Cancel's visibility.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (ButtonType == 1)
                {
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "Đó_ng";
                    else
                        pnlButton.btnOk.Content = "_Close";
                }
                else if (ButtonType == ConfirmButtonType.Delete)
                    pnlButton.btnOk.Content = language.Equals("V") ? "_Xóa" : "_Delete";
                else if (ButtonType == ConfirmButtonType.Save)
                    pnlButton.btnOk.Content = language.Equals("V") ? "_Lưu" : "_Save";
                else
                {
                    // Any ButtonType other than 1, Delete or Save, including the default 0, gets
                    // the plain OK caption.
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "_Nhận";
                    else
                        pnlButton.btnOk.Content = "_Ok";
                }
            }), DispatcherPriority.Background);
        }
    }
}
