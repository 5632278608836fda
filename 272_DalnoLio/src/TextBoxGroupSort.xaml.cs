/*
 * Three masked text boxes in a row hold up to three ordered choices, each exposed through a string
 * dependency property. Setting a property pushes its value into the matching box through a change
 * callback, and leaving a box writes the boxes back into the properties. A zero in an earlier box
 * clears the boxes after it. A value that repeats an earlier box shows a message but is still
 * stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class TextBoxGroupSort : StackPanel
    {
        MaskedTextBox txt1 = new MaskedTextBox();
        MaskedTextBox txt2 = new MaskedTextBox();
        MaskedTextBox txt3 = new MaskedTextBox();
        public TextBoxGroupSort()
        {
            Orientation = Orientation.Horizontal;
            // All three boxes share width, format, mask and a starting text of zero; only the
            // second and third get a left gap of 12.
            txt1.Width = txt2.Width = txt3.Width = 38;
            txt1.Format = txt2.Format = txt3.Format = "M";
            txt1.InputMask = txt2.InputMask = txt3.InputMask = "0,1,2,3";
            txt1.Text = txt2.Text = txt3.Text = "0";
            txt2.Margin = txt3.Margin = new Thickness(12, 0, 0, 0);
            txt1.LostFocus += new RoutedEventHandler(txt1_LostFocus);
            txt2.LostFocus += new RoutedEventHandler(txt2_LostFocus);
            txt3.LostFocus += new RoutedEventHandler(txt3_LostFocus);
            Children.Add(txt1);
            Children.Add(txt2);
            Children.Add(txt3);
        }


        /// <summary>
        /// A zero in the first box resets the other two, so boxes holding 0, 2, 3 become 0, 0, 0;
        /// all three properties are then refreshed from the boxes.
        /// </summary>
        void txt1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txt1.Text == "0")
                txt2.Text = txt3.Text = "0";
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

            // The duplicate check only warns; the property is still set below, so a pair such as
            // 2, 2 is kept.
            if (txt1.Text == txt2.Text)
                MessageBox.Show("Value is invalid.");
            Option2 = txt2.Text;
            Option3 = txt3.Text;

        }

        void txt3_LostFocus(object sender, RoutedEventArgs e)
        {
            // Returning early keeps a zero here from being flagged as a repeat of a zero in an
            // earlier box.
            if (txt3.Text == "0")
            {
                Option3 = txt3.Text;
                return;
            }
            if (txt1.Text == txt3.Text || txt2.Text == txt3.Text)
                MessageBox.Show("Value is invalid.");
            Option3 = txt3.Text;
        }

        public string Option1
        {
            get { return (string)this.GetValue(Option1Property); }
            set { this.SetValue(Option1Property, value); }
        }

        public static readonly DependencyProperty Option1Property = DependencyProperty.Register("Option1", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", new PropertyChangedCallback(OnOption1Changed)));

        /// <summary>
        /// The callback runs only when the value actually changes, so writing a box's own text back
        /// into its property from a LostFocus handler does not loop.
        /// </summary>
        private static void OnOption1Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort p = (TextBoxGroupSort)sender;
            p.txt1.Text = e.NewValue as string;

        }

        public string Option2
        {
            get { return (string)this.GetValue(Option2Property); }
            set { this.SetValue(Option2Property, value); }
        }
        public static readonly DependencyProperty Option2Property = DependencyProperty.Register("Option2", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", new PropertyChangedCallback(OnOption2Changed)));

        private static void OnOption2Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort p = (TextBoxGroupSort)sender;
            p.txt2.Text = e.NewValue as string;

        }

        public string Option3
        {
            get { return (string)this.GetValue(Option3Property); }
            set { this.SetValue(Option3Property, value); }
        }
        public static readonly DependencyProperty Option3Property = DependencyProperty.Register("Option3", typeof(string), typeof(TextBoxGroupSort), new UIPropertyMetadata("", new PropertyChangedCallback(OnOption3Changed)));

        private static void OnOption3Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBoxGroupSort p = (TextBoxGroupSort)sender;
            p.txt3.Text = e.NewValue as string;

        }
    }
}
