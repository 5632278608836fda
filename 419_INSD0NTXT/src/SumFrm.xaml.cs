using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace INSD0NTXT
{
    /// <summary>
    /// Totals (F11): the opening quantity, amount and foreign amount of the rows matching the
    /// warehouse and item given, over the rows the browse shows or, with "Lọc từ đầu", over all
    /// of StartUp.dt. Written after Arsd0's SumFrm; the totals show in this window.
    /// </summary>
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
            sysObj = StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                string kho = txtMaKho.Text.Trim();
                string vt = txtMaVT.Text.Trim();
                decimal so_luong, tien, tien_nt;
                if (ChkLocTuDau.IsChecked != true)
                {
                    var dr = StartUp.oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ToArray();
                    if (kho != "") dr = dr.Where(c => c.Cells["ma_kho"].Value.ToString().Trim().StartsWith(kho)).ToArray();
                    if (vt != "") dr = dr.Where(c => c.Cells["ma_vt"].Value.ToString().Trim().StartsWith(vt)).ToArray();
                    so_luong = dr.Sum(c => ToDec(c.Cells["so_luong"].Value));
                    tien = dr.Sum(c => ToDec(c.Cells["tien"].Value));
                    tien_nt = dr.Sum(c => ToDec(c.Cells["tien_nt"].Value));
                }
                else
                {
                    var rows = StartUp.dt.AsEnumerable()
                        .Where(r => kho == "" || r["ma_kho"].ToString().Trim().StartsWith(kho))
                        .Where(r => vt == "" || r["ma_vt"].ToString().Trim().StartsWith(vt)).ToArray();
                    so_luong = rows.Sum(r => ToDec(r["so_luong"]));
                    tien = rows.Sum(r => ToDec(r["tien"]));
                    tien_nt = rows.Sum(r => ToDec(r["tien_nt"]));
                }
                txtTonDau.Value = so_luong;
                txtDuDau.Value = tien;
                txtDuDauNT.Value = tien_nt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Null, DBNull and text that is not a number count as 0.
        /// </summary>
        private static decimal ToDec(object value)
        {
            decimal d = 0;
            if (value != null && value != DBNull.Value) decimal.TryParse(value.ToString(), out d);
            return d;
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
            lbTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }
    }
}
