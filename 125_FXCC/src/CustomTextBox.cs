/*
 * A text editor that swallows the Space and Escape keys before the base editor handles them. Once
 * its template is applied, it forces upper-case input on the inner WPF TextBox parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



namespace FXCC
{
    public class CustomTextBox : Infragistics.Windows.Editors.XamTextEditor
    {
        public CustomTextBox()
            : base()
        {

        }
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Marking the event handled and returning stops the base handler and the inner parts
            // from acting on these keys, so no space can be typed and Escape does nothing here.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This must run after the base template is applied, because the inner TextBox only
            // exists in the visual tree from then on.
            EnumVisual(this);
        }

        /// <summary>
        /// This is a depth-first walk of the visual tree. On each branch it stops at the first
        /// TextBox it finds, so a TextBox nested inside another TextBox is not changed.
        /// </summary>
        void EnumVisual(System.Windows.Media.Visual myVisual)
        {
            if (myVisual != null)
            {
                if (myVisual is System.Windows.Controls.TextBox)
                {
                    (myVisual as System.Windows.Controls.TextBox).CharacterCasing = System.Windows.Controls.CharacterCasing.Upper;
                }
                else
                {
                    for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(myVisual); i++)
                    {
                        System.Windows.Media.Visual childVisual = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(myVisual, i);
                        EnumVisual(childVisual);
                    }
                }
            }
        }
    }
}
