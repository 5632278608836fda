/*
 * Lets a property editor offer the language codes from Languages.ToList as a drop-down list while
 * still accepting typed text.
 */
using System.ComponentModel;

namespace TalraLix
{
    public class LanguageConverter : StringConverter
    {



        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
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
