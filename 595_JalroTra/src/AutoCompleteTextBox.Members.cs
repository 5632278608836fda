using System.Windows;

namespace JalroTra
{
    public partial class AutoCompleteTextBox
    {
        /// <summary>
        /// How many characters must be typed before the box opens its search list; 0, the default,
        /// searches from the first character.
        /// </summary>
        public static readonly DependencyProperty MinimalCharacterProperty = DependencyProperty.Register("MinimalCharacter",
            typeof(int), typeof(AutoCompleteTextBox), new UIPropertyMetadata(0));

        public int MinimalCharacter
        {
            get { return (int)GetValue(MinimalCharacterProperty); }
            set { SetValue(MinimalCharacterProperty, value); }
        }
    }
}
