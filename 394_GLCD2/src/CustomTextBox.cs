using Infragistics.Windows.Editors;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace GLCD2
{
    internal class CustomTextBox : XamTextEditor
    {
        /// <summary>
        /// Space and Escape are swallowed here, so the base editor never sees them.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }
        public override void OnApplyTemplate()
        {
            // Must run first so the template's visual children exist for the walk.
            base.OnApplyTemplate();
            EnumVisual(this);
        }
        
        /// <summary>
        /// Upper-cases every TextBox in the visual tree, without descending into one.
        /// </summary>
        private void EnumVisual(Visual myVisual)
        {
            if (myVisual == null) return;
            if (myVisual is System.Windows.Controls.TextBox)
            {
                (myVisual as System.Windows.Controls.TextBox).CharacterCasing = CharacterCasing.Upper;
            }
            else
            {
                int ChildCount = VisualTreeHelper.GetChildrenCount(myVisual);
                for (int i = 0; i < ChildCount; i++)
                {
                    Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                    EnumVisual(childVisual);
                }
            }
        }
    }
}
