/*
 * Decides where the translation walks stop. A null visual gives false. Any other visual gives true
 * unless it is a text editor, combo box, text box or list box.
 */
using System.Windows.Media;

namespace TalraLix
{
    internal class LanguageLib
    {

        public static bool IsNotTranslateObject(Visual obj)
        {

            if (obj != null
                && !(obj is Infragistics.Windows.Editors.TextEditorBase)
                && !(obj is System.Windows.Controls.ComboBox)
                && !(obj is System.Windows.Controls.TextBox)
                && !(obj is System.Windows.Controls.ListBox)
                || obj is System.Windows.Controls.Image
                ) return true;

            return false;

        }
    }
}
