/*
 * A text editor that swallows Space and Escape keystrokes and, once its template is applied, walks
 * its visual tree so that every inner TextBox upper-cases what is typed.
 */
using System.Windows.Input;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace GLCTCLTG
{
    class CustomTextBox: XamTextEditor
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Marking the key handled keeps the base editor from processing it, so Space never
                // reaches the text.
                e.Handled = true;
            }//ky tu dat biet
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            EnumVisual(this);
        }
        /// <summary>
        /// The recursion stops at the first TextBox on a branch, so that TextBox's own children are
        /// not searched.
        /// </summary>
        private void EnumVisual(Visual myVisual)
        {
            if (myVisual == null)
                return;

            if (myVisual is TextBox)
                (myVisual as TextBox).CharacterCasing = CharacterCasing.Upper;
            else
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
                {
                    Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                    EnumVisual(childVisual);
                }
            }
        }
    }
}
