/*
 * Lays out a two-row grid whose bottom row holds an OkCancelButton panel, and passes that panel's
 * OK and Cancel clicks on through this control's own OnOk and OnCancel events. ButtonType turns
 * the panel into a single Close button. ChangeLanguage relabels the OK button later, on the
 * dispatcher. Both read ButtonType to pick the caption. When nobody subscribes to OnCancel, Cancel
 * closes the hosting Window instead.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace JalroTra
{
    public class ConfirmGridView : GridLayout
    {
        public delegate void OkHandler(object sender, RoutedEventArgs e);
        public event OkHandler OnOk;
        public delegate void CancelHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// When at least one handler is attached, Cancel only raises this event and no longer
        /// closes the parent window.
        /// </summary>
        public event CancelHandler OnCancel;

        /// <summary>
        /// 0: OK/Cancel, 1: OK only
        /// </summary>
        public int ButtonType
        {
            get { return (int)GetValue(ButtonTypeProperty); }
            set
            {
                SetValue(ButtonTypeProperty, value);
            }
        }

        /// <summary>
        /// Runs only when the stored value actually changes, so assigning ButtonType its current
        /// value does not reapply the labels.
        /// </summary>
        private static void OnButtonTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfirmGridView)d).ApplyButtonType();
        }

        private void ApplyButtonType()
        {
            // Only value 1 changes the buttons; any other value leaves the panel as it currently
            // is.
            if (ButtonType == 1)
            {
                // A null M_LAN counts as Vietnamese, and any value other than V gives the English
                // caption; the underscore marks the access-key letter in WPF content.
                if (StartupBase.M_LAN == null || StartupBase.M_LAN.Equals("V"))
                    pnlButton.btnOk.Content = "Đó_ng";
                else
                    pnlButton.btnOk.Content = "_Close";

                pnlButton.btnCancel.Visibility = Visibility.Collapsed;
                // Focus moves to the only button still visible, so keyboard input goes to it.
                pnlButton.btnOk.Focus();
            }
        }

        public OkCancelButton pnlButton = new OkCancelButton();
        public static readonly DependencyProperty ButtonTypeProperty =
            DependencyProperty.Register("ButtonType", typeof(int), typeof(ConfirmGridView), new UIPropertyMetadata(0, OnButtonTypeChanged));
        public Delegate[] ListEventOnOk()
        {
            // Returns an empty array rather than null when no handler is attached, so callers can
            // iterate the result without a null check.
            return OnOk == null ? new Delegate[0] : OnOk.GetInvocationList();
        }

        public ConfirmGridView()
        {
            // RowCount is set before RowHeights so that both rows exist when the heights string is
            // applied; the reverse order would leave the second row at RowDefinition's default
            // height.
            this.RowCount = 2;
            this.RowHeights = "*,49";

            this.pnlButton.Margin = new Thickness(12, 0, 0, 0);
            this.Children.Add(this.pnlButton);
            Grid.SetRow(this.pnlButton, 1);
            this.pnlButton.OnOk += new OkCancelButton.OkHandler(pnlButton_OnOk);
            this.pnlButton.OnCancel += new OkCancelButton.CancelHandler(pnlButton_OnCancel);
        }

        void pnlButton_OnOk(object sender, RoutedEventArgs e)
        {
            if (OnOk != null)
                OnOk(sender, e);
        }

        void pnlButton_OnCancel(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(sender, e);
                return;
            }

            // Closes only when this grid is the direct content of a Window; placed deeper, Cancel
            // with no subscribers does nothing.
            Window w = this.Parent as Window;
            if (w != null)
                w.Close();
        }

        /// <summary>
        /// Đổi ngôn ngữ
        /// </summary>
        /// <param name="language">Ngôn ngữ Vn (V) hoặc En (E)</param>
        public void ChangeLanguage(string language)
        {
            Action action = () =>
            {
                if (ButtonType == 1)
                {
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "Đó_ng";
                    else
                        pnlButton.btnOk.Content = "_Close";
                }
                else
                {
                    if (language.Equals("V"))
                        pnlButton.btnOk.Content = "_Nhận";
                    else
                        pnlButton.btnOk.Content = "_Ok";
                }
            };

            // Queued at Background priority, so the caption changes after this call returns, once
            // pending higher-priority dispatcher work has run.
            this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Background, null);
        }
    }
}
