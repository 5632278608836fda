/*
 * Password input whose template holds a PasswordBox named txtPass and a TextBox named txtText. The
 * field _pass is the single store of the value. The Password setter, OnApplyTemplate and the two
 * change handlers copy it between the boxes. isInternalChanged marks those copies so the handlers
 * don't echo them back. When focus lands on the outer control itself, a queued Tab key moves it
 * on.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra.ControlLib;
using System.Windows.Input;
using System.Windows.Threading;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for PassBox.xaml
    /// </summary>
    public partial class PassBox : Control
    {
        public PassBox()
        {
            InitializeComponent();
        }



        /// <summary>
        /// True only while this class itself writes to a box or moves focus. The change handlers
        /// and the focus override return early while it is set.
        /// </summary>
        private bool isInternalChanged = false;
        private PasswordBox pb = null;
        private TextBox tb = null;
        private string _pass = "";

        public string Password
        {
            get { return _pass; }
            set
            {
                _pass = value;

                // Before the template is applied only _pass is kept. Both boxes are set, so the
                // visible one shows the new value.
                isInternalChanged = true;
                if (pb != null) pb.Password = _pass;
                if (tb != null) tb.Text = _pass;
                isInternalChanged = false;
            }
        }


        public bool IsShow
        {
            get { return (bool)GetValue(IsShowProperty); }
            set { SetValue(IsShowProperty, value); }
        }

        public static readonly DependencyProperty IsShowProperty
            = DependencyProperty.Register("IsShow", typeof(bool), typeof(PassBox), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Queued at Background priority so it runs after the mouse-up has been handled. Focus is
        /// taken back with the flag set, and then a Tab key is sent.
        /// </summary>
        private void chk_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                isInternalChanged = true;
                Focus();
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
                isInternalChanged = false;
            }),DispatcherPriority.Background);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both parts must exist in the template with these names and types. Otherwise the as
            // casts give null and the assignment below throws.
            pb = GetTemplateChild("txtPass") as PasswordBox;
            tb = GetTemplateChild("txtText") as TextBox;

            isInternalChanged = true;

            // Pushes a value set before the template existed into both boxes.
            pb.Password = tb.Text = _pass;

            isInternalChanged = false;

        }

        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInternalChanged || pb == null) return;

            // While the PasswordBox is visible, the TextBox is the hidden copy, so changes to it
            // are not taken as input.
            if (pb.Visibility == Visibility.Visible) return;

            isInternalChanged = true;
            pb.Password = _pass = tb.Text;
            isInternalChanged = false;
        }

        private void txtPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (isInternalChanged || tb == null) return;

            // Mirror of the TextBox handler: while the TextBox is visible, the PasswordBox is the
            // hidden copy and its changes are ignored.
            if (tb.Visibility == Visibility.Visible) return;

            isInternalChanged = true;
            tb.Text = _pass = pb.Password;
            isInternalChanged = false;
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);

            // Focus going straight to an inner box needs no further handling.
            if (e.NewFocus == pb || e.NewFocus == tb) return;

            if (isInternalChanged) return;

            // Focus already inside the control is left alone. Otherwise a Tab key is queued at
            // Background priority to move focus on from the outer control.
            if (IsKeyboardFocusWithin) return;

            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }), DispatcherPriority.Background);
            
        }
    }
}
