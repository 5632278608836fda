/*
 * A modal dialog whose OK and Cancel buttons set DialogResult. Its Text property converts between
 * a comma-separated string and the text box, which holds one value per line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UpdateNew
{
    /// <summary>
    /// InputBox.xaml 的交互逻辑
    /// </summary>
    public partial class InputBox : Window
    {
        public InputBox()
        {
            InitializeComponent();
        }

        private void InputBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public string Text
        {
            get
            {
                string s = txtValue.Text;
                // Carriage returns are dropped before splitting on line feeds, so Windows and Unix
                // line endings give the same result. For example, "a\r\nb" becomes "a,b".
                s = s.Replace("\r", "");
                string[] arr = s.Split('\n');
                s = string.Join(",", arr);
                return s;
            }
            set
            {
                string s = value;
                // This is the reverse of the getter, so "a,b" shows as two lines. Values that
                // contain commas cannot round-trip.
                string[] arr = s.Split(',');
                s = string.Join("\n", arr);
                txtValue.Text = s;
            }
        }
    }
}
