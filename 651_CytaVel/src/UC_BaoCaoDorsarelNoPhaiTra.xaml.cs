/*
 * Shows a report from a stored procedure whose name is read from the settings row that StartUp
 * returns for the given id. The procedure's first result table is bound to GrdBrowse. Loading the
 * control queries once with an empty row count and then clears isFirstLoad. From then on, changing
 * cbbSoDongLoc re-runs the query with the trimmed text box code and the chosen count. ShowBaoCao
 * clears and rebuilds the grid layout from the browse definition each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using JalroTra;
using System;
using Infragistics.Windows.Editors;
using SmErrorLib;

namespace CytaVel
{
    public partial class UC_BaoCaoDorsarelNoPhaiTra : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd;
        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        public bool isFirstLoad = true;
        public string Id = "0";
        public UC_BaoCaoDorsarelNoPhaiTra(string id, bool flag)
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
            Reload_Data(txtMDVCS.Text, "");
            isFirstLoad = false;
        }

        public void Reload_Data(string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The SQL text joins the configured procedure name with positional placeholders, so
            // the placeholder order has to follow the procedure's declared parameters.
            cmd.CommandText = @"Exec " + drInfo["store_proc"] + " @Ngay, @Ma_dvcs, @top, @User_id";
            // The date goes as a yyyyMMdd string, for example eight digits with no separators.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // Empty when called from Loaded. Only two characters fit in this Char parameter.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            // ShowBaoCao indexes Tables[0] of this result, so the procedure must return at least
            // one table.
            dsReport = (DataSet)StartUp.SysObj.ExcuteReader(cmd);

            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            // Picks vbrowse1 for language "V", otherwise ebrowse1.
            string myBrw = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout flout = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, myBrw, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(flout);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, myBrw);
        }

        private void txtMDVCS_ValueChanged()
        {
            // The isFirstLoad guard stops selection events fired during construction from querying
            // before the initial load.
            if (!isFirstLoad)
                Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state. Enter on an empty code box only shifts focus to the
            // row-count combo.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbSoDongLoc.Focus();
                }
            }
        }
    }
}
