/*
 * Collects one result line per report in the list panel; callers call UpdateStr once for each
 * report, passing whether it succeeded and the error text if it did not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;

namespace Database
{
    /// <summary>
    /// Interaction logic for frm_MessageBox.xaml
    /// </summary>
    public partial class Frm_MessageBox : Window
    {
        public Frm_MessageBox()
        {
            InitializeComponent();
        }

        public void UpdateStr(bool flag, string report_name, string str_erorr)
        {
            // Invoke runs the delegate synchronously at Background priority on the dispatcher of
            // the calling thread, so the line is added before UpdateStr returns.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
            {
                TextBlock txt = new TextBlock();
                // Success adds one wrapped line; failure adds a red line with the report name
                // followed by an italic line holding str_erorr.
                if (flag == true)
                {
                    txt.TextWrapping = TextWrapping.Wrap;
                    txt.Text = string.Format("{0} ~~~> Thành công ", report_name);
                    
                    this.list.Children.Add(txt);
                }
                else
                {
                    txt.Inlines.Add(new TextBlock() { Text = report_name + " ~~~> Xảy ra lỗi", Foreground = Brushes.Red });
                    this.list.Children.Add(txt);
                    TextBlock t = new TextBlock();
                    t.FontStyle = FontStyles.Italic;
                    t.Text = str_erorr;
                    this.list.Children.Add(t);
                }
            }
            ));
        }
    }
}
