/*
 * Shows an overdue receivables report in an Infragistics grid. On load, and later on each
 * row-count selection change, Reload_Data runs the stored procedure named in the drInfo row with
 * the report date, unit code, row limit and user id, and replaces dsReport with the result.
 * ShowBaoCao then rebuilds the grid layout and sum fields from its first table. drInfo must be set
 * in the constructor before any reload.
 */
using System;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using io = System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace CytaVel
{
    public partial class UC_BaoCaoDorsarelNoPhaiThuQuaHan : UserControl , IBusinessCenter
    {
        /// <summary>
        /// Reads and writes the text box directly, so the value is trimmed on every read.
        /// </summary>
        public String Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public DataRow drInfo;
        private SqlCommand cmd;
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Blocks reloads from selection change events until the Loaded handler has finished the
        /// first load.
        /// </summary>
        public bool isFirstLoad = true;
        public string Id = "0";

        public UC_BaoCaoDorsarelNoPhaiThuQuaHan(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load sends an empty row limit, since no row count has been chosen yet.
            Reload_Data(txtMDVCS.Text.Trim(), "");
            isFirstLoad = false;
        }

        public void Reload_Data(string ma_dvcs, string sodong)
        {
            //Hàm đưa dữ liệu vào DataSet
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is taken from the drInfo row loaded in the constructor.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay, @Ma_dvcs, @top, @User_id";
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // Char of length 2, so the row limit is sent as at most two characters.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            String layoutid = "";
            // A language of "V" picks the vbrowse1 layout; any other value picks ebrowse1.
            if (JalroTra.StartupBase.M_LAN.Equals("V"))
                layoutid = drInfo["vbrowse1"].ToString();
            else
                layoutid = drInfo["ebrowse1"].ToString();

            // The result must contain at least one table, or Tables[0] throws.
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, layoutid, dsReport.Tables[0]);

            GrdBrowse.FieldLayouts.Add(fl);
        
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            //Các cột sẽ đc tính tổng
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, layoutid);
        }

        /// <summary>
        /// Load lại data khi thay đổi đơn vị, số dòng
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            if (!isFirstLoad)
                Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Pressing Return while the unit box is empty moves focus to the row-count combo.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbSoDongLoc.Focus();
                }
            }
        }

    }
}
