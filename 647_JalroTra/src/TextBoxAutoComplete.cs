/*
 * A vertically centred TextBox that records, in a static field, the last instance to receive
 * keyboard focus. It can be linked to an AutoCompleteTextBox through the ParentControl dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalroTra
{
	public class TextBoxAutoComplete : TextBox
	{
		public TextBoxAutoComplete()
			: base()
		{
			this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
		}

		public AutoCompleteTextBox ParentControl
		{
			get
			{
				return (AutoCompleteTextBox)this.GetValue(ParentControlProperty);
			}
			set
			{
				this.SetValue(ParentControlProperty, value);
			}

		}

		public static readonly DependencyProperty ParentControlProperty = DependencyProperty.Register("ParentControl", typeof(AutoCompleteTextBox), typeof(TextBoxAutoComplete),
			 new UIPropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// This field is shared by all instances and is set in the preview phase before the base
		/// handler runs; nothing here clears it when focus leaves.
		/// </summary>
		public static TextBoxAutoComplete LastFocusedTextBox = null;

		protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			LastFocusedTextBox = this;
			base.OnPreviewGotKeyboardFocus(e);
		}
	}
}
