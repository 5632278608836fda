/*
 * Shows one report grid filled by the stored procedure named in the business-center row for Id.
 * The constructor loads that row, restores the show-zero checkbox from a static and seeds the unit
 * filter from StartUp. Loading runs Reload_Data, which builds the procedure call, then ShowBaoCao
 * rebuilds the grid layout and binds the first result table. FilterData hides rows with a zero
 * so_du unless the checkbox is checked. After the first load, a selection change in cbbSoDongLoc
 * reloads the data with the current filter text.
 */
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows;
using System.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoSoDuTk.xaml
    /// </summary>
    public partial class UC_BaoCaoSoDuTk : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd;
        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Stays true until the first Loaded handler finishes. While it is true, cbbSoDongLoc
        /// changes do not trigger a reload.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoSoDuTk(string id,bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            // ShowZero is static, so the checkbox starts in the state last chosen in any instance.
            cbShow.IsChecked = ShowZero;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        public static bool ShowZero = false;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload_Data(txtMDVCS.Text);
            isFirstLoad = false;
            if (JalroTra.StartupBase.M_LAN != "V")
                lblEmptyData.Text = "Show empty data";

        }

        public void Reload_Data(string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name comes from store_proc, and arguments bind by position as Ngay,
            // Ma_dvcs, Tk, User_id. Ngay is FrmMain.ngayBaoCao formatted as yyyyMMdd text.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay, @Ma_dvcs, @Tk, @User_id";
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = drInfo["danh_sach_tk_no"].ToString().Trim();
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }
        public  void ShowBaoCao()
        {
            // Layouts are cleared first so repeated reloads do not stack up. FilterData must
            // follow the DataSource assignment, or it returns early.
            GrdBrowse.FieldLayouts.Clear();
            string cols = (StartupBase.M_LAN.Equals("V")) ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, cols, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl1);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            FilterData(cbShow.IsChecked == true);
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, cols);
        }
      
        private void txtMDVCS_ValueChanged()
        {
            if (!isFirstLoad)
                Reload_Data(txtMDVCS.Text.Trim());
        }
      
        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked == true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FilterData(cbShow.IsChecked == true);
        }
        void FilterData(bool check)
        {
            // Stored even when no data is bound yet. Unchecked hides rows whose so_du is zero, and
            // checked clears the filter.
            ShowZero = check;
            if (GrdBrowse.DataSource == null) return;
            DataView dv = GrdBrowse.DataSource as DataView;
            if(check)
                dv.RowFilter = "";
            else
                dv.RowFilter = "so_du <> 0";
        }
    }
}
