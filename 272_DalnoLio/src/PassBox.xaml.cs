/*
 * Implements a password entry control whose template holds a PasswordBox (txtPass) and a TextBox
 * (txtText) that are kept in step, plus an IsShow flag. _pass holds the value. Whichever box is
 * being edited while the other is hidden copies its text into _pass and into the other box. The
 * isInternalChanged flag marks programmatic writes, so the change handlers and the focus override
 * ignore them instead of echoing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DalnoLio
{
    /// <summary>
    /// Interaction logic for PassBox.xaml
    /// </summary>
    public partial class PassBox : System.Windows.Controls.Control
    {
        /// <summary>
        /// Raised around every programmatic write or focus move. Without it, setting one box would
        /// trigger its change handler and loop back.
        /// </summary>
        bool isInternalChanged = false;
        System.Windows.Controls.PasswordBox pb = null;
        System.Windows.Controls.TextBox tb = null;

        public PassBox() : base()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsShowProperty = DependencyProperty.Register("IsShow", typeof(bool), typeof(PassBox), new FrameworkPropertyMetadata(false));

        private string _pass = "";
        public string Password
        {
            get
            {
                return _pass;
            }
            set
            {
                // Both template boxes are written with the flag raised, so their change events do
                // not overwrite _pass again.
                _pass = value;
                isInternalChanged = true;
                if (pb != null)
                    pb.Password = _pass;
                if (tb != null)
                    tb.Text = _pass;
                isInternalChanged = false;
            }
        }

        public bool IsShow
        {
            get { return (bool)GetValue(IsShowProperty); }
            set { SetValue(IsShowProperty, value); }
        }
        private void chk_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // Deferred to Background priority so it runs after the mouse-up has finished
            // processing. The flag stays raised across Focus() so OnPreviewGotKeyboardFocus does
            // not queue a second Tab.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                isInternalChanged = true;
                Focus();
                Win32.SendKey(ModifierKeys.None, Key.Tab);
                isInternalChanged = false;
            }), DispatcherPriority.Background);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // The template parts are fetched once per template application. Before this runs, pb
            // and tb are null, and the Password setter and handlers skip them.
            pb = GetTemplateChild("txtPass") as System.Windows.Controls.PasswordBox;
            tb = GetTemplateChild("txtText") as System.Windows.Controls.TextBox;
            isInternalChanged = true;
            pb.Password = tb.Text = _pass;
            isInternalChanged = false;
        }
        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            if (isInternalChanged || pb == null)
                return;
            // Only edits made while the PasswordBox is hidden, i.e. in the visible TextBox, are
            // copied across.
            if (pb.Visibility == Visibility.Visible)
                return;
            isInternalChanged = true;
            pb.Password = _pass = tb.Text;
            isInternalChanged = false;
        }

        private void txtPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            if (isInternalChanged || tb == null)
                return;
            // Mirrors txtText_TextChanged: only edits made while the TextBox is hidden are copied.
            if (tb.Visibility == Visibility.Visible)
                return;
            isInternalChanged = true;
            tb.Text = _pass = pb.Password;
            isInternalChanged = false;
        }
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            base.OnPreviewGotKeyboardFocus(e);
            // Focus that lands on either inner box, or that moves within the control, is left
            // alone. Only focus arriving at the control from outside queues a Tab through
            // Win32.SendKey.
            if (e.NewFocus == pb || e.NewFocus == tb)
                return;
            if (isInternalChanged)
                return;
            if (IsKeyboardFocusWithin)
                return;
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }), DispatcherPriority.Background);
        }
    }
}
