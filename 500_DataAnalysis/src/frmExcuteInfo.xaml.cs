/*
 * A progress window whose AddText appends a message to its text box and scrolls to the end. The
 * update runs synchronously through the calling thread's dispatcher at Background priority.
 */
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DataAnalysis
{
    public partial class frmExcuteInfo : Window
    {
        public frmExcuteInfo()
        {
            InitializeComponent();

        }
        public void AddText(string s)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                 this.txtProgress.AppendText(s);
                this.txtProgress.ScrollToEnd();
            }));
         

        }
    }
}
