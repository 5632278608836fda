/*
 * String type converter whose standard values are the Languages codes, so a property grid offers
 * them in a drop-down while other text can still be typed in.
 */
using System.ComponentModel;

namespace Britevex.Languages
{
    public class LanguageConverter : StringConverter
    {
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Languages.ToList());
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public string Name { get; set; }
    }
}
