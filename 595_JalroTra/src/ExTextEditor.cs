/*
 * A XamTextEditor whose CharacterCasing string, when it trims to "upper" in any letter case,
 * installs uppercase converters for both the displayed and the edited text.
 */
using System;
using System.Windows;

namespace JalroTra
{
    public class ExTextEditor : Infragistics.Windows.Editors.XamTextEditor
    {
        public ExTextEditor()
            : base()
        {
            
        }

        public static readonly DependencyProperty CharacterCasingProperty =
            DependencyProperty.Register("CharacterCasing", typeof(string), typeof(ExTextEditor),
            new UIPropertyMetadata("", new PropertyChangedCallback(CharacterCasingPropertyChanged)));

        public string CharacterCasing
        {
            get { return (string)GetValue(CharacterCasingProperty); }
            set
            {
                SetValue(CharacterCasingProperty, value);
                // The change callback already calls EditCharacterCasing on a real change, so a
                // setter call can run it twice. Values set through XAML or bindings reach it only
                // through the callback.
                EditCharacterCasing();
            }
        }

        private static void CharacterCasingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ExTextEditor).EditCharacterCasing();
        }

        private void EditCharacterCasing()
        {
            // Any other value, including the empty default, leaves the current converters in
            // place. Converters installed earlier are not removed when the casing later changes.
            if (CharacterCasing.Trim().ToUpper().Equals("UPPER"))
            {
                this.ValueToDisplayTextConverter = new MyUppercaseConverter();
                this.ValueToTextConverter = new MyUppercaseConverter();
            }
        }
    }
}
