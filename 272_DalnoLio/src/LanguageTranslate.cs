/*
 * Extends the provider's IsNotTranslateObject check so that it also returns true for any
 * AutoCompleteTextBox, and keeps the base result otherwise.
 */
using TalraLix;
using System.Windows.Media;

namespace DalnoLio
{
    public class LanguageTranslate : LanguageProvider
    {
        protected override bool IsNotTranslateObject(Visual obj)
        {
            if (base.IsNotTranslateObject(obj))
                return true;
            else if (obj is AutoCompleteTextBox)
                return true;
            else
                return false;
        }
    }
}
