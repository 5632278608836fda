/*
 * Restricts a WPF TextBox to a small set of allowed characters given as a comma-separated mask.
 * Setting InputMask rebuilds the private ValidChars array, which both key handling and text input
 * check. Unmodified Space steps to the next allowed character, digit keys 0 to 3 replace the text
 * with that digit when allowed, navigation keys pass through, and most other keys are swallowed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gltca99T
{
	public class CustomTextBox:TextBox
	{
		public static readonly DependencyProperty InputMaskProperty = DependencyProperty.Register("InputMask", typeof(string), typeof(CustomTextBox), new UIPropertyMetadata("", OnInputMaskChanged));

		public string InputMask
		{
			get { return (string)GetValue(InputMaskProperty); }
			set { SetValue(InputMaskProperty, value); }
		}

		/// <summary>
		/// Trims the ends, drops commas and uppercases, so "a,b,c" gives ['A','B','C']; spaces
		/// inside the mask stay as allowed characters.
		/// </summary>
		private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			(sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().Replace(",","").ToUpper().ToCharArray();
		}
		private char[] ValidChars { get; set; }

		public CustomTextBox()
		{
			ValidChars = new char[0];
		}


		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				switch (e.Key)
				{
					case Key.Tab:
					case Key.Enter:
					case Key.Escape:
					case Key.Left:
					case Key.Right:
					case Key.Up:
					case Key.Down:
                        break;
					case Key.Space: 
                        // Handled is set before the read-only check, so a read-only box still
                        // swallows the key, and the early return skips the caret reset below.
                        e.Handled = true;                       
                        if (this.IsReadOnly)
                        {
                            return;
                        }
                        Text = GetNextChar(Text.Trim());
						break;
					case Key.D0:
					case Key.NumPad0: e.Handled = true;
                        if (this.IsReadOnly) { return; }
						if (ValidChars.Contains('0')) this.Text = "0";
						break;
					case Key.D1:
					case Key.NumPad1: e.Handled = true;
                        if (this.IsReadOnly) { return; }
						if (ValidChars.Contains('1')) this.Text = "1";
						break;
					case Key.D2:
					case Key.NumPad2: e.Handled = true;
                        if (this.IsReadOnly) { return; }
						if (ValidChars.Contains('2')) this.Text = "2";
						break;
					case Key.D3:
					case Key.NumPad3: e.Handled = true; 
                        if (this.IsReadOnly) { return; }
						if (ValidChars.Contains('3')) this.Text = "3";
						break;
					default: e.Handled = true; break;
				}
			}
			else if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				switch (e.Key)
				{
					case Key.Tab:
					case Key.Enter:
					case Key.Escape:
					case Key.Left:
					case Key.Right:
					case Key.Up:
					case Key.Down:
						break;
					default: e.Handled = true; break;
				}
			}
			else
			{
				e.Handled = true;
			}
			// Puts the caret at the end of the trimmed text with nothing selected, so typing
			// appends.
			base.SelectionStart = base.Text.Trim().Length;
			base.SelectionLength = 0;
			base.OnPreviewKeyDown(e);
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			// Only the first character of the composition is checked, case-sensitively, against
			// the uppercased mask.
			if (!ValidChars.Contains(e.Text[0]))
				e.Handled = true;
			else
				base.OnPreviewTextInput(e);
		}

		/// <summary>
		/// Cycles through ValidChars: with mask "ABC", "B" gives "C", "C" wraps to "A" and empty
		/// text gives "A"; text whose first character is not in the mask comes back unchanged.
		/// </summary>
		private string GetNextChar(string currentChar)
		{
			if (currentChar.Trim() == "")
				return ValidChars.Length > 0 ? ValidChars[0].ToString() : currentChar;
			char x = currentChar.Trim().ToUpper().ToCharArray()[0];
			for (int i = 0; i < ValidChars.Length; i++ )
			{
				if (ValidChars[i] == x)
				{	
					if (i == ValidChars.Length - 1)
						return ValidChars[0].ToString();
					else
						return ValidChars[i + 1].ToString();
				}

			}
			return currentChar;
		}
	}

}
