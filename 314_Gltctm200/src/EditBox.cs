/*
 * A plain text box with AcceptsReturn on, so Enter inserts line breaks.
 */
using System.Windows.Controls;

namespace Gltctm200
{
    public class EditBox : TextBox
    {
        public EditBox()
        {
            AcceptsReturn = true;
        }
    }
}
