/*
 * Shows a grid for FrmMain.ngayBaoCao from a procedure named in the configuration row, passing it
 * an account list from that row and the unit code typed by the user. Reload_Data runs the query
 * and calls ShowBaoCao, which rebuilds the layout and applies FilterData, so every reload respects
 * the checkbox. The checkbox state is kept in the static ShowZero, shared by all instances, so a
 * new control opens with the last choice made.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmLib4;
using DalnoLio;
using DalnoLio.Ctrl;
using Infragistics.Windows.DataPresenter;
using SmLib4.Context;
using System.Data.SqlClient;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoSoDuTk.xaml
    /// </summary>
    public partial class UC_BaoCaoSoDuTk : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public ReportTypes ReportType
        {
            get { return ReportTypes.Data; }
        }
        private SqlCommand cmd;
        /// <summary>
        /// Written by every FilterData call and read by the constructor.
        /// </summary>
        public static bool ShowZero; 
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoSoDuTk(string id)
        {
            Id = id;
            this.isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            cbShow.IsChecked = ShowZero;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload_Data(txtMDVCS.Text);
            this.isFirstLoad = false;
            if (StartupBase.M_LAN != "V") lblEmptyData.Text = "Show empty data";
        }

        #region Support Function

        public void Reload_Data(string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The command runs as plain text: the procedure name from drInfo is joined with
            // positional placeholders, so the procedure must accept @Ngay, @Ma_dvcs, @Tk and
            // @User_id in that order.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay, @Ma_dvcs, @Tk, @User_id";

            // The report date is sent as a yyyyMMdd string, not as a date type.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = drInfo["danh_sach_tk_no"].ToString().Trim();
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();

            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            this.GrdBrowse.FieldLayouts.Clear();
            string FieldHeader = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();

            FieldLayout FL = SysFunc.CreateFieldLayout(StartupBase.SysObj, this.GrdBrowse, FieldHeader, dsReport.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(FL);
            this.GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            // The filter is reapplied after binding, so each fresh table gets the current checkbox
            // setting.
            FilterData(cbShow.IsChecked ?? false);

            SysFunc.CreateSumFieldList(StartupBase.SysObj, this.GrdBrowse, FieldHeader);
        }

        #endregion

        #region Event Function

        private void txtMDVCS_ValueChanged()
        {
            // Reloads only after the first load has run.
            if (!isFirstLoad) Reload_Data(txtMDVCS.Text.Trim());
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked ?? false);
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked ?? false);
        }
        private void FilterData(bool check)
        {
            ShowZero = check;

            // With no data source yet, only ShowZero is stored; ShowBaoCao applies the filter
            // later.
            if (GrdBrowse.DataSource == null) return;
            DataView dv = GrdBrowse.DataSource as DataView;

            // Checked shows every row; unchecked hides rows whose so_du is zero.
            if (check)
                dv.RowFilter = "";
            else
                dv.RowFilter = "so_du <> 0";
        }
        #endregion
    }
}
