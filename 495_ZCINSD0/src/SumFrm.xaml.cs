// Written for 495_ZCINSD0 (no part holds its SumFrm), after 089_Arsd0's: OK totals the opening quantity (ton00), balance
// (du00) and foreign-currency balance (du_nt00) of the loaded rows (StartUp.dt) for the chosen warehouse and item
// prefixes and shows them in SumResult.
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;

namespace ZCINSD0
{
    public partial class SumFrm : JalroTra.Form
    {
        public static readonly DependencyProperty sysObjProperty = DependencyProperty.Register("sysObj", typeof(SysLib.SysObject), typeof(SumFrm), new UIPropertyMetadata(null));
        public SysLib.SysObject sysObj
        {
            get { return (SysLib.SysObject)GetValue(sysObjProperty); }
            set { SetValue(sysObjProperty, value); }
        }

        public SumFrm()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                string filter = "1=1";
                if (txtMaKho.Text.Trim() != "")
                    filter += " AND ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
                if (txtMaVT.Text.Trim() != "")
                    filter += " AND ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
                DataRow[] rows = StartUp.dt.Select(filter);
                this.Hide();
                SumResult f = new SumResult();
                f.txtTonDau.Value = rows.Sum(r => r["ton00"] == DBNull.Value ? 0 : Convert.ToDecimal(r["ton00"]));
                f.txtDuDau.Value = rows.Sum(r => r["du00"] == DBNull.Value ? 0 : Convert.ToDecimal(r["du00"]));
                f.txtDuDauNT.Value = rows.Sum(r => r["du_nt00"] == DBNull.Value ? 0 : Convert.ToDecimal(r["du_nt00"]));
                f.ShowDialog();
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void sumFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            this.Title = StartupBase.M_LAN.Equals("V") ? "Tính tổng" : "Total";
            txtMaKho.IsFocus = true;
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbten_kho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbten_vt.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }
    }
}
