/*
 * TextBox used inside an AutoCompleteTextBox. It finds that owner through its parents and records
 * itself in a static field whenever it is about to get keyboard focus.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace JalroTra
{
    public class TextBoxAutoComplete : TextBox
    {
        public TextBoxAutoComplete()
        {
            VerticalAlignment = VerticalAlignment.Center;
        }

        public static readonly DependencyProperty ParentControlProperty
            = DependencyProperty.Register("ParentControl", typeof(AutoCompleteTextBox), typeof(TextBoxAutoComplete), new UIPropertyMetadata(null));

        public AutoCompleteTextBox ParentControl
        {

            get
            {
                if (Parent == null) return null;

                // The direct parent must be a Grid whose own parent is the AutoCompleteTextBox;
                // any other layout makes the cast throw. The setter discards values, and the
                // registered dependency property is never read.
                return (AutoCompleteTextBox)((Parent as Grid).Parent);
            }

            set
            {
            }
        }

        public static TextBoxAutoComplete LastFocusedTextBox = null;

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The field is static, so it names the last such box to get focus across all
            // instances.
            LastFocusedTextBox = this;

            base.OnPreviewGotKeyboardFocus(e);
        }
    }
}
