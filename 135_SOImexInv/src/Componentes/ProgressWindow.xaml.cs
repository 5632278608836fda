/*
 * Progress window for an XML download, captioned in Vietnamese or English according to
 * StartupBase.IsVie, with a bar the caller advances through UpdateProgress.
 */
using System.Windows;
using DalnoLio;

namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
            if (StartupBase.IsVie)
            {
                Title = "Đang tải XML";
                tbl_donwload.Text = "Đang tải XML, vui lòng chờ...";
            }
            else
            {
                Title = "Downloading XML";
                tbl_donwload.Text = "Downloading XML, please wait...";
            }

        }

        public void UpdateProgress(int current, int total)
        {
            // Converts current of total to a whole percent, truncating: 3 of 8 gives 37; total
            // must be nonzero.
            pbProgress.Value = (int)((double)current / total * 100);
        }
    }
}
