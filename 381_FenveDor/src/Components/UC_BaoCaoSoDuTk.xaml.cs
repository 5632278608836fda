/*
 * Shows a report grid as of the report date DkLoc.Ngay_bc, for the unit code in txtMDVCS and the
 * account list stored in the report's settings row. On load the unit code is filled in and the
 * data is fetched once; editing the code fetches it again. Reload_Data runs the stored procedure,
 * ShowBaoCao binds the first returned table, and FilterData then hides rows whose so_du is zero
 * unless the checkbox is ticked. The checkbox state lives in the static ShowZero, so it is shared
 * by all instances and carried into each new one.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoSoDuTk.xaml
    /// </summary>
    public partial class UC_BaoCaoSoDuTk : UserControl, IBusinessCenter
    {
        public bool IsDashboard { get; set; }
        public DataRow drInfo;

        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public ReportTypes ReportType => ReportTypes.Data;
        public DataSet dsReport = new DataSet();
        static public bool ShowZero;
        public string Id = "0";

        SqlCommand cmd;

        public UC_BaoCaoSoDuTk(string id)
        {
            Id = id;
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            drInfo = Func.GetBusinessCenterInfo(id);
            cbShow.IsChecked = ShowZero;
            // When M_LAN is "V" the label keeps the text set in XAML.
            if (StartupBase.M_LAN != "V") lblEmptyData.Text = "Show empty data";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Ma_dvcs = DkLoc.M_Ma_dvcs;
                // The DataSource check makes this a one-time fetch; if Loaded fires again the
                // bound data is kept.
                if (GrdBrowse.DataSource == null) Reload_Data(Ma_dvcs);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay, @Ma_dvcs, @Tk, @User_id";
            // The date is sent as an eight-digit yyyyMMdd string, not as a date value.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", DkLoc.Ngay_bc); ;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // No size is given, so the whole list is sent.
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = drInfo["danh_sach_tk_no"].ToString().Trim();
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            string s_xml = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var f = SysFunc.CreateFieldLayout(GrdBrowse, s_xml, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(f);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            // Must come after the DataSource assignment, because FilterData does nothing while
            // DataSource is null.
            FilterData(cbShow.IsChecked == true);
            SysFunc.CreateSumFieldList(GrdBrowse, s_xml);
            Update(IsDashboard);
        }

        private void txtMDVCS_ValueChanged()
        {
            // Any edit of the unit code refetches at once, with no date selection involved.
            Reload_Data(txtMDVCS.Text.Trim());
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked == true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked == true);
        }

        private void FilterData(bool check)
        {
            ShowZero = check;
            // Also covers the checkbox changing before any data is bound, such as when the
            // constructor restores ShowZero; the choice is still saved above.
            if (GrdBrowse.DataSource == null) return;
            DataView view = GrdBrowse.DataSource as DataView;
            // An empty filter shows every row; "so_du <> 0" hides rows with a zero so_du, while
            // they stay in dsReport.
            if (check)
                view.RowFilter = "";
            else
                view.RowFilter = "so_du <> 0";
        }

        public void Update(bool isframe)
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            foreach (var f in GrdBrowse.FieldLayouts[0].Fields)
            {
                f.Settings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
                f.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.Scrollable;
            }
        }
    }
}
