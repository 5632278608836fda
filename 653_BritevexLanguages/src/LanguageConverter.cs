/*
 * Provides a string type converter whose list of suggested values comes from Languages.ToList().
 */
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace Britevex.Languages
{
    public class LanguageConverter : StringConverter
    {
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The cast needs the list to implement ICollection, otherwise it throws
            // InvalidCastException.
            return new StandardValuesCollection((ICollection)Languages.ToList());
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Enables the suggested-value list; exclusivity stays at the default, so free text is
            // still accepted.
            return true;
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
