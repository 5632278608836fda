/*
 * Shows the report procedure's result as of FrmMain.ngayBaoCao, filtered by unit code and row
 * limit. The constructor stores the report definition row in the static drInfo, and Loaded runs
 * the first query with the default unit code. Later changes to the unit code or the row-count
 * combo call Reload_Data. Reload_Data replaces the static dsReport and has ShowBaoCao rebuild the
 * grid columns and sums from the layout XML for the current language. Every instance shares these
 * static fields.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Printing;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;


namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoDorsarelNoPhaiTra.xaml
    /// </summary>
    public partial class UC_BaoCaoDorsarelNoPhaiTra : UserControl
    {
        public static DataSet dsReport = new DataSet();
        public static DataRow drInfo;
        private static bool show_title = false;
        private static SqlCommand cmd;
        public static bool isFirstLoad = true;
        public UC_BaoCaoDorsarelNoPhaiTra(string ma_bao_cao, bool flag)
        {
            // Set again because the static flag is shared and may already be false.
            isFirstLoad = true;
            InitializeComponent();
            
            drInfo = StartUp.GetBusinessCenterInfo(ma_bao_cao);
            show_title = flag;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtMDVCS.Text = StartUp.M_MA_DVCS_.Trim();
            // The first query uses an empty row limit.
            Reload_Data(txtMDVCS.Text, "");
            // From here on, combo and unit-code changes trigger reloads.
            isFirstLoad = false;
        }

        //---- Xử lý tải dữ liệu ----------
        public void Reload_Data(string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name comes from drInfo; the report date, unit code, row limit and user
            // id follow in that order.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay, @Ma_dvcs, @top, @User_id";
            // The date goes as yyyyMMdd text.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
 
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);                       
        }

        public void ShowBaoCao()
        {            
            GrdBrowse.FieldLayouts.Clear();
            // The vbrowse1 XML is used for language "V", otherwise ebrowse1; an empty result set
            // makes Tables[0] throw.
            var xml = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl = SysFunc.CreateFieldLayout(StartUp.SysObj, GrdBrowse, xml, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);            
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            SysFunc.CreateSumFieldList(StartUp.SysObj, GrdBrowse, xml);            
        }

       
        //---- Sự kiện thay đổi nguồn dữ liệu Mã đơn vị---- 
        private void txtMDVCS_ValueChanged()
        {
            // Guarded so nothing reloads before the first query in Loaded has finished.
            if (isFirstLoad == false)
                Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A new row limit is applied with the current unit code.
            txtMDVCS_ValueChanged();
        }
        //-------Bắt sự kiện Enter ---------
        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return with an empty unit code only moves focus on to the row-count combo.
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
