using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace COTDSD0
{
    /// <summary>
    /// Totals of the opening balances (F11), in the manner of the opening-balance modules' SumFrm
    /// (Arsd0, COVVSD0): account prefix and progress code; unchecked, the rows the browse shows are
    /// summed, checked ("from the start"), all of StartUp.dt. OK fills the four totals shown
    /// below the criteria; Cancel closes.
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
                string ma_td = txtMaTd.Text.Trim();
                if (ChkLocTuDau.IsChecked != true)
                {
                    var records = StartUp.oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords()
                        .Where(r => (tk == "" || r.Cells["tk"].Value.ToString().Trim().StartsWith(tk))
                                 && (ma_td == "" || r.Cells["ma_td"].Value.ToString().Trim() == ma_td)).ToArray();
                    txtdu_no00.Value = records.Sum(r => ToDec(r.Cells["du_no00"].Value));
                    txtdu_co00.Value = records.Sum(r => ToDec(r.Cells["du_co00"].Value));
                    txtdu_no_nt00.Value = records.Sum(r => ToDec(r.Cells["du_no_nt00"].Value));
                    txtdu_co_nt00.Value = records.Sum(r => ToDec(r.Cells["du_co_nt00"].Value));
                }
                else
                {
                    string filter = "1=1";
                    if (tk != "") filter += " and tk like '" + tk.Replace("'", "''") + "%'";
                    if (ma_td != "") filter += " and ma_td = '" + ma_td.Replace("'", "''") + "'";
                    DataRow[] rows = StartUp.dt.Select(filter);
                    txtdu_no00.Value = rows.Sum(r => ToDec(r["du_no00"]));
                    txtdu_co00.Value = rows.Sum(r => ToDec(r["du_co00"]));
                    txtdu_no_nt00.Value = rows.Sum(r => ToDec(r["du_no_nt00"]));
                    txtdu_co_nt00.Value = rows.Sum(r => ToDec(r["du_co_nt00"]));
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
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
            txtdu_no_nt00.Format = txtdu_co_nt00.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtdu_no00.Format = txtdu_co00.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtMaTaiKhoan.IsFocus = true;
        }

        private void txtMaTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbten_tk.Text = txtMaTaiKhoan.RowResult == null ? "" : txtMaTaiKhoan.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }
    }
}
