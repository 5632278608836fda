/*
 * Hosts one report control in a window. The constructor keeps the report code, the id and the unit
 * code. On load, the report content is built, given the unit code, titled from the info row and
 * placed in grdFormBrowse. The export button finds the grid named GrdBrowse inside the hosted
 * control and writes it to an Excel file the user picks. The declare button opens an edit dialog
 * on the info row's table and, on confirmation, swaps in a freshly built report control.
 */
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using JalroTra;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for ShowBC.xaml
    /// </summary>
    public partial class ShowBC : Form
    {
        /// <summary>
        /// Report code. It decides which control GetReportContent builds and whether Form_Loaded
        /// moves the buttons.
        /// </summary>
        public string _ma_bao_cao;

        public string Ma_dvcs="";

        public string Id;

        public DataRow drInfo;

        public ShowBC(string ma_bao_cao, string id, string ma_dvcs)
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;

            LorlaNor.SysFunc.LoadIcon(this);
           

            _ma_bao_cao = ma_bao_cao;

            Id = id;

            Ma_dvcs = ma_dvcs;
        }

       


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            // The info row is read here, at load time. Its ten column becomes the title when M_LAN
            // is V, otherwise its ten2 column.
            drInfo = StartUp.GetBusinessCenterInfo(Id);

            UserControl control = StartUp.GetReportContent(_ma_bao_cao, Id);
            // The hosted control must implement IBusinessCenter, because the result of the as cast
            // is dereferenced straight away to pass on the unit code.
            IBusinessCenter _iBusinessCenter = control as IBusinessCenter;
            _iBusinessCenter.Ma_dvcs = Ma_dvcs;
            Title=LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drInfo["ten"].ToString().Trim() : drInfo["ten2"].ToString().Trim());

            grdFormBrowse.Children.Add(control);

            if (StartupBase.M_LAN != "V")
            {
                // The underscore marks E as the button's access key for non-V languages.
                btnExportExcel.Content = new AccessText() { Text = "_Export" };
            }
            switch(_ma_bao_cao)
            {
                case "BaoCaoSoDuTk":
                    // Only the BaoCaoSoDuTk report moves the export and declare buttons, to left
                    // margins of 249 and 361.
                    btnExportExcel.Margin = new Thickness(249, 0, 0, 0);
                    btkhaibao1.Margin = new Thickness(361, 0, 0, 0);
                    break;
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            UIElementCollection grdMainControls = grdFormBrowse.Children;
            UIElement userControlElement = null;
            UserControl userControl = null;
            BasicGridView grdBrowse = null;
            for (int i = 0; i < grdMainControls.Count; i++)
            {
                userControlElement = grdMainControls[i];
                // Only children whose runtime type name starts with CytaVel.UC count as report
                // controls. For each one, the element named GrdBrowse is exported with isShowAll
                // false.
                if (userControlElement.GetType().ToString().Trim().StartsWith("CytaVel.UC"))
                {
                    userControl = userControlElement as UserControl;
                    grdBrowse = userControl.FindName("GrdBrowse") as BasicGridView;
                    
                    ExportToExcel(grdBrowse,  false);
                }
            }
        }

        private void ExportToExcel(XamDataGrid dg, bool isShowAll)
        {
            // The assembly folder is captured before the dialog so the working directory can be
            // set back afterwards, since a file dialog may change it.
            string s = Assembly.GetExecutingAssembly().Location;
            s = Path.GetDirectoryName(s);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            sfd.Title = "Save a file";
            if (!sfd.ValidateNames)
                sfd.FileName = "";
            if (sfd.ShowDialog() == true)
            {
                // Export runs only when the dialog is confirmed and returns a non-empty file name.
                if (!string.IsNullOrEmpty(sfd.FileName))
                {
                    GridViewExporter v = new GridViewExporter();
                    v.Export(dg, sfd.FileName, isShowAll, StartupBase.SysObj);
                }
            }
            Directory.SetCurrentDirectory(s);
        }

        private void btKhaibao1_Click(object sender, RoutedEventArgs e)
        {
            // The info row is read again so the dialog edits current data. A missing row ends the
            // click.
            DataRow r = StartUp.GetBusinessCenterInfo(Id);
            if (r == null) return;
            FrmKhaibaoTk f = new FrmKhaibaoTk();
            f.DataContext = r.Table;
            if (f.ShowDialog() == true)
            {
                UserControl control = StartUp.GetReportContent(_ma_bao_cao, Id);
                // Assumes the report control is the last child of grdFormBrowse, so the rebuilt
                // control replaces it and reflects the edited settings.
                grdFormBrowse.Children.RemoveAt(grdFormBrowse.Children.Count - 1);
                grdFormBrowse.Children.Add(control);
            }
        }

    }

    
}
