using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace COVVSD0
{
    /// <summary>
    /// Sum criteria of the job opening balances (F11), in the manner of Arsd0's SumFrm: account
    /// prefix and job. Unchecked, the rows the browse shows are summed; checked ("from the start"),
    /// all of StartUp.dt. The four totals its SumResult window shows (du_no00, du_co00 and their
    /// _nt00) are computed and shown there.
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
                string tk = txtMaTaiKhoan.Text.Trim();
                string ma_vv = txtMaVv.Text.Trim();
                decimal du_no00, du_co00, du_no_nt00, du_co_nt00;
                if (ChkLocTuDau.IsChecked != true)
                {
                    var records = StartUp.oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords()
                        .Where(r => (tk == "" || r.Cells["tk"].Value.ToString().Trim().StartsWith(tk))
                                 && (ma_vv == "" || r.Cells["ma_vv"].Value.ToString().Trim() == ma_vv)).ToArray();
                    du_no00 = records.Sum(r => ToDec(r.Cells["du_no00"].Value));
                    du_co00 = records.Sum(r => ToDec(r.Cells["du_co00"].Value));
                    du_no_nt00 = records.Sum(r => ToDec(r.Cells["du_no_nt00"].Value));
                    du_co_nt00 = records.Sum(r => ToDec(r.Cells["du_co_nt00"].Value));
                }
                else
                {
                    string filter = "1=1";
                    if (tk != "") filter += " and tk like '" + tk.Replace("'", "''") + "%'";
                    if (ma_vv != "") filter += " and ma_vv = '" + ma_vv.Replace("'", "''") + "'";
                    DataRow[] rows = StartUp.dt.Select(filter);
                    du_no00 = rows.Sum(r => ToDec(r["du_no00"]));
                    du_co00 = rows.Sum(r => ToDec(r["du_co00"]));
                    du_no_nt00 = rows.Sum(r => ToDec(r["du_no_nt00"]));
                    du_co_nt00 = rows.Sum(r => ToDec(r["du_co_nt00"]));
                }
                Hide();

                var f = new SumResult();
                f.txtdu_no00.Value = du_no00;
                f.txtdu_co00.Value = du_co00;
                f.txtdu_no_nt00.Value = du_no_nt00;
                f.txtdu_co_nt00.Value = du_co_nt00;
                f.ShowDialog();
                Close();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static decimal ToDec(object value)
        {
            return value == null || value is DBNull || value.ToString().Trim() == "" ? 0 : Convert.ToDecimal(value);
        }

        private void sumFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            Title = StartupBase.M_LAN.Equals("V") ? "Tính tổng" : "Total";
            txtMaTaiKhoan.IsFocus = true;
        }

        private void txtMaTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbten_tk.Text = txtMaTaiKhoan.RowResult == null ? "" : txtMaTaiKhoan.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtMaVv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbten_vv.Text = txtMaVv.RowResult == null ? "" : txtMaVv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }
    }
}
