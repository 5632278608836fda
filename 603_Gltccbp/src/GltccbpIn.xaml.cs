using System.Data;
using System.Windows;

namespace Gltccbp
{
    /// <summary>
    /// Print window of the report, after ARCD2TG's frmPrint: the templates of the command's
    /// rep_file, printed or previewed from dsPrint (tbInfo and the tbDetail rows StartUp puts in).
    /// </summary>
    public partial class GltccbpIn : JalroTra.Form
    {
        public DataSet dsPrint = new DataSet();

        public GltccbpIn()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.DSource = dsPrint;
            btnxem.Focus();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GridSearch.V_Xem(false);
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_In(1);
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_Xem(false);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
