using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Database
{
    /// <summary>
    /// Interaction logic for Frm_MessageBox.xaml
    /// </summary>
    public partial class Frm_MessageBox : Window
    {
        public Frm_MessageBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Invoke on the calling thread's dispatcher runs synchronously. Success adds one wrapped
        /// line. Failure adds a red header line followed by the error text in italics.
        /// </summary>
        public void UpdateStr(bool flag, string report_name, string str_erorr)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                TextBlock tbString = new TextBlock();
                if (flag)
                {
                    tbString.TextWrapping = TextWrapping.Wrap;
                    tbString.Text = string.Format("{0} ~~~> Thành công ", report_name);

                    this.list.Children.Add(tbString);
                }
                else
                {
                    tbString.Inlines.Add(new TextBlock() { Text = report_name + " ~~~> Xảy ra lỗi", Foreground = Brushes.Red });
                    this.list.Children.Add(tbString);
                    TextBlock Erorr = new TextBlock();
                    Erorr.FontStyle = FontStyles.Italic;
                    Erorr.Text = str_erorr;
                    this.list.Children.Add(Erorr);
                }
            }));
        }
    }
}
