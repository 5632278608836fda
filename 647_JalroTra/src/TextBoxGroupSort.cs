/*
 * Lays out three masked text boxes side by side for a first, second and third sort option, each
 * starting at "0". When a box loses focus, a zero clears the boxes after it. A value equal to an
 * earlier box shows a warning but is still kept. The texts are copied into Option1 to Option3, and
 * the change callbacks write any new property value back into its box, so bindings and boxes stay
 * in step.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    public class TextBoxGroupSort: StackPanel
    {
        MaskedTextBox txt1 = new MaskedTextBox();
        MaskedTextBox txt2 = new MaskedTextBox();
        MaskedTextBox txt3 = new MaskedTextBox();
        
        public TextBoxGroupSort()
        {
            Orientation = Orientation.Horizontal;

            txt1.Width = txt2.Width = txt3.Width = 38;

            txt1.Format = txt2.Format = txt3.Format = "M";
            txt1.InputMask = txt2.InputMask = txt3.InputMask = "0,1,2,3";
            txt1.Text = txt2.Text = txt3.Text = "0";

            txt2.Margin = txt3.Margin = new Thickness(12, 0, 0, 0);
            txt1.LostFocus += txt1_LostFocus;
            txt2.LostFocus += txt2_LostFocus;
            txt3.LostFocus += txt3_LostFocus;

            this.Children.Add(txt1);
            this.Children.Add(txt2);
            this.Children.Add(txt3);
        }

        void txt1_LostFocus(object sender, RoutedEventArgs e)
        {
            // A zero in the first box clears both later boxes, so all three options are published,
            // not just the first.
            if (txt1.Text == "0")
            {
                txt2.Text = txt3.Text = "0";
            }

            Option1 = txt1.Text;
            Option2 = txt2.Text;
            Option3 = txt3.Text;
        }

        void txt2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txt2.Text == "0")
            {
                txt3.Text = "0";
                // Publishes the cleared second and third slots, then returns.
                Option2 = txt2.Text;
                Option3 = txt3.Text;
                return;
            }
            // The duplicate check runs only for non-zero values and only warns; the value is still
            // published below.
            if (txt1.Text == txt2.Text)
            {
                MessageBox.Show("Value is invalid.");
            }

            Option2 = txt2.Text;
            Option3 = txt3.Text;
        }

        void txt3_LostFocus(object sender, RoutedEventArgs e)
        {
            // Zero is published without a duplicate check, since several boxes may hold 0 at once.
            if (txt3.Text == "0")
            {
                Option3 = txt3.Text;
                return;
            }
            // The third box is compared with both earlier boxes; as with the second box, a match
            // only warns.
            if ((txt1.Text == txt3.Text) || (txt2.Text == txt3.Text))
            {
                MessageBox.Show("Value is invalid.");
            }

            Option3 = txt3.Text;
        }

        #region DependencyProperty
        public static readonly DependencyProperty Option1Property = DependencyProperty.Register("Option1", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption1Changed));
        public string Option1
        {
            get { return (string)GetValue(Option1Property); }
            set { SetValue(Option1Property, value); }
        }
        /// <summary>
        /// Each change callback copies the new property value into its box, so a value set through
        /// a binding shows up in the UI. When a LostFocus handler sets the property, the box simply
        /// gets its own text back.
        /// </summary>
        private static void OnOption1Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort tab = (TextBoxGroupSort)sender;
            tab.txt1.Text = e.NewValue as string;
        }

        public static readonly DependencyProperty Option2Property = DependencyProperty.Register("Option2", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption2Changed));
        public string Option2
        {
            get { return (string)GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }
        private static void OnOption2Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort tab = (TextBoxGroupSort)sender;
            tab.txt2.Text = e.NewValue as string;
        }

        public static readonly DependencyProperty Option3Property = DependencyProperty.Register("Option3", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", OnOption3Changed));
        public string Option3
        {
            get { return (string)GetValue(Option3Property); }
            set { SetValue(Option3Property, value); }
        }
        private static void OnOption3Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort tab = (TextBoxGroupSort)sender;
            tab.txt3.Text = e.NewValue as string;
        }
        #endregion
    }
}
