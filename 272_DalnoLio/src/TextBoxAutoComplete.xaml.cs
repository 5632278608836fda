/*
 * A text box meant to sit in a Grid whose parent is an AutoCompleteTextBox; it forwards text
 * changes and Ctrl+V presses to that owner and records itself in a shared static as the box that
 * most recently began receiving focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalnoLio
{
    public class TextBoxAutoComplete : TextBox
    {
        public static readonly DependencyProperty ParentControlProperty;
        public static TextBoxAutoComplete LastFocusedTextBox;
        static TextBoxAutoComplete()
        {
            ParentControlProperty = DependencyProperty.Register("ParentControl", typeof(AutoCompleteTextBox), typeof(TextBoxAutoComplete), new UIPropertyMetadata(null));
            LastFocusedTextBox = null;
            Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(TextBoxAutoComplete), new FrameworkPropertyMetadata(VerticalAlignment.Center));
        }

        public TextBoxAutoComplete()
        {
        }

        public AutoCompleteTextBox ParentControl
        {
            // Computed on each read from the logical tree as the parent Grid's parent, so the
            // registered dependency property and the empty setter play no part in the result.
            get { return (AutoCompleteTextBox)((Parent as Grid).Parent); }
            set { }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+V starts no search.
            if (ParentControl != null && Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)
                ParentControl.StartSearch();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            LastFocusedTextBox = this;
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            ParentControl.OnTextChanged(this, e);
            base.OnTextChanged(e);
        }

    }

}
