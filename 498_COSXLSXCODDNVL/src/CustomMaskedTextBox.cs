using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using JalroTra;

namespace COSXLSX.CODDNVL
{
    /// <summary>
    /// Blocks Backspace and Delete, blocks Space while read-only, and closes its window on Escape.
    /// </summary>
    public class CustomMaskedTextBox : MaskedTextBox
    { 
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // When the user presses any key with a modifer, just buble the event up
            // without applying this behavior.

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space:
                        // When the TextBox is read-only, swallow the space key.
                        if (IsReadOnly)
                        {
                            e.Handled = true;
                            return;
                        }
                        break;

                    // Swallowed only when no modifier is held; with Ctrl or Shift they reach the
                    // base control.
                    case Key.Back:
                    case Key.Delete:
                        e.Handled = true;
                        return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // GetParent returns only a Window or null, so the cast cannot fail. The key still
            // reaches the base handler afterwards.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            { 
                DependencyObject parent = StartUp.GetParent(this);
                if (parent != null)
                   ((System.Windows.Window)parent).Close();                   
            }
                
            base.OnPreviewKeyUp(e);
        }
    }
}
