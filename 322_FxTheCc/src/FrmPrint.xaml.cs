using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;

namespace FxTheCc
{
    /// <summary>
    /// Print window of the tool cards: StartUp.Print puts the tagged tools in DsPrint and their
    /// codes in txtSelected; the report forms are those of the command's rep_file, filled from
    /// DsPrint.
    /// </summary>
    public partial class FrmPrint : Form
    {
        public DataSet DsPrint = new DataSet();

        public FrmPrint()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_In(1);
            Close();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_Xem();
            Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
