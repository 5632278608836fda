/*
 * Totals the ton00, du00 and du_nt00 columns for rows that match an optional item code, warehouse
 * code and account prefix, then shows the three sums in a SumResult dialog. When ChkLocTuDau is
 * unchecked, it sums in memory over the records that currently pass the browse grid's own filters.
 * When it is checked, it runs a filter expression over the whole StartUp.dt table. The sysObj
 * dependency property is set from StartupBase.SysObj in the constructor so that XAML bindings can
 * read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data;
using SmDefine;
using System.Linq;
using System.Windows.Input;




namespace INSD0
{
    /// <summary>
    /// Interaction logic for sumfrm.xaml
    /// </summary>
    public partial class SumFrm
    {
        public SumFrm()
        {
            InitializeComponent();
            sysObj = StartupBase.SysObj;
        }
	
        public SysLib.SysObject sysObj
        {
            set { this.SetValue(sysObjProperty, value); }
            get { return ((SysLib.SysObject)this.GetValue(sysObjProperty)); }
        }

        /// <summary>
        /// The default is null, and the constructor replaces it right after InitializeComponent.
        /// </summary>
        public static readonly DependencyProperty sysObjProperty =
            DependencyProperty.Register("sysObj", typeof(SysLib.SysObject), typeof(SumFrm), new UIPropertyMetadata(null));

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            lbTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // T, NT and S hold the sums of ton00, du00 and du_nt00.
            decimal T;
            decimal NT;
            decimal S;
            string r;
            try
            {
                // Builds a DataTable.Select expression, which only the checked branch uses. The
                // item code must be equal, the warehouse uses LIKE with no wildcard added, and the
                // account gets a trailing %, so 156 matches 1561.
                r = "";
                if (!txtMaVT.Text.Equals(""))
                {
                    r += "ma_vt='" + txtMaVT.Text.Replace("'", "''") + "'";
                }
                if (!txtMaKho.Text.Equals(""))
                {
                    // Any clause added earlier is longer than one character, so this test adds "
                    // and " exactly when r is not empty.
                    if (r.Length > 1) r += " and ma_kho like '" + txtMaKho.Text.Replace("'", "''") + "'"; else r += "ma_kho like '" + txtMaKho.Text.Replace("'", "''") + "'";

                }

                if (!txtTKVT.Text.Equals(""))
                {
                    if (r.Length > 1) r += " and tk_vt like '" + txtTKVT.Text.Replace("'", "''") + "%'"; else r += "tk_vt like '" + txtTKVT.Text.Replace("'", "''") + "%'";
                }

                bool ChkFilter;
                ChkFilter = ChkLocTuDau.IsChecked.Value;
                if (ChkFilter == false)
                {
                    // Takes an array snapshot of the records that pass the grid's current filters,
                    // read through the browse form's presenter.
                    var CountList = ((Infragistics.Windows.DataPresenter.DataPresenterBase)StartUp.oBrowse.frmBrw.oBrowse).RecordManager.GetFilteredInDataRecords().ToArray();
                    if (!txtMaVT.Text.Equals(""))
                    {
                        // Repeats the same three conditions in memory on trimmed text. The
                        // warehouse comparison is plain equality and the account uses StartsWith
                        // as its prefix test.
                        CountList = CountList.Where(c => ((object)c.Cells["ma_vt"].Value).ToString().Trim() == txtMaVT.Text.Trim()).ToArray();
                    }
                    if (!txtMaKho.Text.Equals(""))
                    {
                        CountList = CountList.Where(c => ((object)c.Cells["ma_kho"].Value).ToString().Trim() == txtMaKho.Text.Trim()).ToArray();
                    }
                    if (!txtTKVT.Text.Equals(""))
                    {
                        CountList = CountList.Where(c => ((object)c.Cells["tk_vt"].Value).ToString().Trim().StartsWith(txtTKVT.Text.Trim())).ToArray();
                    }
                    // An empty or null cell counts as zero. A non-numeric cell makes Parse throw;
                    // the catch below then shows the message and no totals appear.
                    T = CountList.Sum(c => ParseCell((object)c.Cells["ton00"].Value));
                    NT = CountList.Sum(c => ParseCell((object)c.Cells["du00"].Value));
                    S = CountList.Sum(c => ParseCell((object)c.Cells["du_nt00"].Value));

                }
                else
                {
                    DataRow[] selectedRows;
                    // An empty r selects every row of StartUp.dt.
                    selectedRows = StartUp.dt.Select(r);
                    // Field<decimal?> turns DBNull into null, and null counts as 0, so rows with
                    // 5, null and 3 sum to 8.
                    T = selectedRows.Sum(c => !c.Field<decimal?>("ton00").HasValue ? 0 : c.Field<decimal>("ton00"));
                    NT = selectedRows.Sum(c => !c.Field<decimal?>("du00").HasValue ? 0 : c.Field<decimal>("du00"));
                    S = selectedRows.Sum(c => !c.Field<decimal?>("du_nt00").HasValue ? 0 : c.Field<decimal>("du_nt00"));
                }
                // Hides before showing the modal result and closes once that dialog returns.
                this.Hide();
                SumResult TongSoTon = new SumResult();
                TongSoTon.txtTonDau.Value = T;
                TongSoTon.txtDuDau.Value = NT;
                TongSoTon.txtDuDauNT.Value = S;
                TongSoTon.ShowDialog();
                this.Close();
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad filter, an unparsable cell or a failed cast, only
                // shows its message. The form stays open and no result dialog appears.
                MessageBox.Show(ex.Message);
            }
        }

        private static decimal ParseCell(object value)
        {
            string s = value == null ? "" : value.ToString().Trim();
            // decimal.Parse uses the current culture, so " 12.5 " gives 12.5 only where '.' is the
            // decimal separator.
            return s.Length == 0 ? 0 : decimal.Parse(s);
        }

        private void sumFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without computing any totals.
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtMaKho.IsFocus = true;
        }

        private void txtTKVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // The account name always comes from ten_tk, with no language choice.
            if (txtTKVT.RowResult != null)
                lbTenTKVT.Text = txtTKVT.RowResult["ten_tk"].ToString();
            else
                lbTenTKVT.Text = "";
        }
    }


}
