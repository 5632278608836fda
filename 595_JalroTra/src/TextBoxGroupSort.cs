/*
 * Builds a horizontal row of three masked text boxes that edit three ordered options, kept in step
 * with the Option1 to Option3 dependency properties. Property changes push text into the boxes
 * through the change callbacks. Each box's LostFocus handler writes the box text back to the
 * properties, so edits reach bindings only when focus leaves a box. A "0" in an earlier box resets
 * the later boxes to "0", and a non-zero value that repeats an earlier box shows a message.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    public class TextBoxGroupSort : StackPanel
    {
        private MaskedTextBox txt1 = new MaskedTextBox();
        private MaskedTextBox txt2 = new MaskedTextBox();
        private MaskedTextBox txt3 = new MaskedTextBox();

        public TextBoxGroupSort()
        {
            Orientation = Orientation.Horizontal;
            // All boxes share the same width, format and mask and start out showing "0", while the
            // properties start empty until they are set or a box loses focus.
            txt1.Width = txt2.Width = txt3.Width = 38;
            txt1.Format = txt2.Format = txt3.Format = "M";
            txt1.InputMask = txt2.InputMask = txt3.InputMask = "0,1,2,3";
            txt1.Text = txt2.Text = txt3.Text = "0";
            txt2.Margin = txt3.Margin = new Thickness(12, 0, 0, 0);

            txt1.LostFocus += txt1_LostFocus;
            txt2.LostFocus += txt2_LostFocus;
            txt3.LostFocus += txt3_LostFocus;
            Children.Add(txt1);
            Children.Add(txt2);
            Children.Add(txt3);
        }

        void txt1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Resetting txt1 to "0" clears the later choices. All three options are written even
            // if only txt1 changed.
            if (txt1.Text == "0") txt2.Text = txt3.Text = "0";
            Option1 = txt1.Text;
            Option2 = txt2.Text;
            Option3 = txt3.Text;
        }

        void txt2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txt2.Text == "0")
            {
                txt3.Text = "0";
                Option2 = txt2.Text;
                Option3 = txt3.Text;
                return;
            }
            // A repeat only warns. For example, with txt1 "2" and txt2 "2" the message appears,
            // yet Option2 still becomes "2".
            if (txt1.Text == txt2.Text) System.Windows.MessageBox.Show("Value is invalid.");

            Option2 = txt2.Text;
            Option3 = txt3.Text;
        }

        void txt3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txt3.Text == "0")
            {
                Option3 = txt3.Text;
                return;
            }
            // Checks both earlier boxes and, as above, still stores the value after warning.
            if (txt1.Text == txt3.Text || txt2.Text == txt3.Text) System.Windows.MessageBox.Show("Value is invalid.");

            Option3 = txt3.Text;
        }


        public string Option1
        {
            get { return (string)GetValue(Option1Property); }
            set { SetValue(Option1Property, value); }
        }
        public static readonly DependencyProperty Option1Property =
            DependencyProperty.Register("Option1", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption1Changed));
        private static void OnOption1Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort c = (TextBoxGroupSort)sender;
            // Writes into the box. When a LostFocus handler set the property, this rewrites the
            // same text.
            c.txt1.Text = e.NewValue as string;
        }

        public string Option2
        {
            get { return (string)GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }
        public static readonly DependencyProperty Option2Property =
            DependencyProperty.Register("Option2", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption2Changed));
        private static void OnOption2Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort c = (TextBoxGroupSort)sender;
            c.txt2.Text = e.NewValue as string;
        }

        public string Option3
        {
            get { return (string)GetValue(Option3Property); }
            set { SetValue(Option3Property, value); }
        }
        public static readonly DependencyProperty Option3Property =
            DependencyProperty.Register("Option3", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption3Changed));
        private static void OnOption3Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort c = (TextBoxGroupSort)sender;
            c.txt3.Text = e.NewValue as string;
        }
    }
}
