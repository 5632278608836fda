/*
 * Shows a report grid filled by the stored procedure named in the business-center row for the
 * given id, as of the single date FrmMain.ngayBaoCao rather than a range. The Loaded handler loads
 * once with an empty row count and clears isFirstLoad. After that, row-count changes and
 * txtMDVCS_ValueChanged reload with the trimmed unit code and the selected row count, and
 * ShowBaoCao rebuilds the grid layout on the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
 
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;
using System.Windows.Markup;

namespace CytaVel
{
    public partial class UC_BaoCaoDorsarelNoPhaiTraQuaHan : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        SqlCommand cmd;
        bool show_title = false;
        public bool isFirstLoad = true;
        public string Id = "0";

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }

        public UC_BaoCaoDorsarelNoPhaiTraQuaHan(string id, bool flag)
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
            // The first load sends the unit code untrimmed and an empty row count.
            Reload_Data(txtMDVCS.Text, "");

            isFirstLoad = false;
        }

        public void Reload_Data(string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay, @Ma_dvcs, @top, @User_id";

            // The report date is sent as yyyyMMdd text, not as a date type, read from
            // FrmMain.ngayBaoCao at each reload.
            cmd.Parameters.Add("@Ngay", System.Data.SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", FrmMain.ngayBaoCao);
            cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // @top is a two-character fixed-length value; the first load passes an empty string.
            cmd.Parameters.Add("@top", System.Data.SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;

            dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();

            string Text_Browse = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, Text_Browse, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);

            // The grid is bound directly to the first result table, so the procedure must return
            // at least one table.
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, Text_Browse);
        }

        #region TxtControl

        private void txtMDVCS_ValueChanged()
        {
            // Skipped until the first load has finished; cbbSoDongLoc.Value must be non-null,
            // since ToString is called on it.
            if (!isFirstLoad)
                Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        #endregion
         
        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A row-count change reloads the same way a unit-code change does.
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with an empty unit code moves focus to the row-count filter; the key event is
            // not marked handled.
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
