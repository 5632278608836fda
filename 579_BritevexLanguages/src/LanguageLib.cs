/*
 * Decides which visuals translation skips: null, the input and list controls (TextEditorBase,
 * ComboBox, TextBox, ListBox) and Image. Neither scanner ever walks the subtrees of these.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.Editors;

namespace Britevex.Languages
{
    class LanguageLib
    {
        public static bool IsNotTranslateObject(Visual obj) {
            if (!(obj != null && !(obj is TextEditorBase) && !(obj is ComboBox) &&
                !(obj is TextBox) && !(obj is ListBox)) || obj is Image) {
                return true;
            }
            return false;
        }
    }
}
