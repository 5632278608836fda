/*
 * Totals dialog that sums eight balance columns, du_co_nt00 through du_no1, for the customer code
 * and account prefix entered, and shows them in a SumResult dialog. With ChkLocTuDau unchecked the
 * sums come from the grid records of StartUp.oBrowse; when checked, they come from StartUp.dt
 * through a DataTable.Select filter string. On success the form hides, shows SumResult modally,
 * and closes after that dialog returns. Escape closes without computing anything.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra;

namespace Arsd0
{
    /// <summary>
    /// Interaction logic for SumFrm.xaml
    /// </summary>
    public partial class SumFrm : JalroTra.Form
    {
        /// <summary>
        /// Holds the shared SysObject as a dependency property; the constructor fills it from
        /// StartupBase.SysObj.
        /// </summary>
        public static readonly DependencyProperty sysObjProperty = DependencyProperty.Register("sysObj", typeof(SysLib.SysObject), typeof(SumFrm), new UIPropertyMetadata(null));
        public SysLib.SysObject sysObj
        {
            get { return (SysLib.SysObject)GetValue(sysObjProperty); }
            set { SetValue(sysObjProperty, value); }
        }
        public SumFrm()
        {
            InitializeComponent();
            sysObj = JalroTra.StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            try
            {
                // Select expression used only by the checked branch; left empty, it selects every
                // row. Customer K1 and account 131 give "ma_kh='K1' and tk like '131%'".
                var filter = "";
                if (!txtMaKhach.Text.Equals(""))
                {
                    filter = filter + "ma_kh='" + txtMaKhach.Text.Replace("'", "''") + "'";
                }
                if (!txtMaTaiKhoan.Text.Equals(""))
                {
                    // A length above 1 means a customer clause is already present, so " and " is
                    // needed to join them.
                    if (filter.Length > 1) filter = filter + " and tk like '" + txtMaTaiKhoan.Text.Replace("'", "''") + "%'";
                    else filter = filter + "tk like '" + txtMaTaiKhoan.Text.Replace("'", "''") + "%'";
                }
                decimal du_co_nt00, du_no_nt00, du_co00, du_no00, du_co_nt1, du_no_nt1, du_co1, du_no1;
                if (ChkLocTuDau.IsChecked.Value == false)
                {
                    // Starts from the records GetFilteredInDataRecords returns, then narrows them
                    // by the typed customer and account.
                    var dr = StartUp.oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ToArray();
                    if (!txtMaKhach.Text.Equals(""))
                    {
                        // Customer match is exact after trimming both sides.
                        dr = dr.Where(c => c.Cells["ma_kh"].Value.ToString().Trim() == txtMaKhach.Text.Trim()).ToArray();
                    }
                    if (!txtMaTaiKhoan.Text.Equals(""))
                    {
                        // Account match is a prefix test, so 13 matches 131 and 1311; StartsWith
                        // compares using the current culture.
                        dr = dr.Where(c => c.Cells["tk"].Value.ToString().Trim().StartsWith(txtMaTaiKhoan.Text.Trim())).ToArray();
                    }
                    // Each cell is parsed from its text with the current culture. A null or empty
                    // cell counts as 0; a non-numeric cell throws, and the catch shows the message
                    // instead of the totals.
                    du_co_nt00 = dr.Sum(c => ParseCell(c.Cells["du_co_nt00"].Value));
                    du_no_nt00 = dr.Sum(c => ParseCell(c.Cells["du_no_nt00"].Value));
                    du_co00 = dr.Sum(c => ParseCell(c.Cells["du_co00"].Value));
                    du_no00 = dr.Sum(c => ParseCell(c.Cells["du_no00"].Value));
                    du_co_nt1 = dr.Sum(c => ParseCell(c.Cells["du_co_nt1"].Value));
                    du_no_nt1 = dr.Sum(c => ParseCell(c.Cells["du_no_nt1"].Value));
                    du_co1 = dr.Sum(c => ParseCell(c.Cells["du_co1"].Value));
                    du_no1 = dr.Sum(c => ParseCell(c.Cells["du_no1"].Value));
                }
                else
                {
                    // Field<decimal?> turns DBNull into null, which counts as 0. Select(filter)
                    // runs again for each of the eight sums, always over the same rows.
                    du_co_nt00 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_co_nt00") == null ? 0 : c.Field<decimal>("du_co_nt00"));
                    du_no_nt00 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_no_nt00") == null ? 0 : c.Field<decimal>("du_no_nt00"));
                    du_co00 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_co00") == null ? 0 : c.Field<decimal>("du_co00"));
                    du_no00 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_no00") == null ? 0 : c.Field<decimal>("du_no00"));
                    du_co_nt1 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_co_nt1") == null ? 0 : c.Field<decimal>("du_co_nt1"));
                    du_no_nt1 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_no_nt1") == null ? 0 : c.Field<decimal>("du_no_nt1"));
                    du_co1 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_co1") == null ? 0 : c.Field<decimal>("du_co1"));
                    du_no1 = StartUp.dt.Select(filter).Sum(c => c.Field<decimal?>("du_no1") == null ? 0 : c.Field<decimal>("du_no1"));
                }
                // Hidden before SumResult is shown and closed only after ShowDialog returns.
                this.Hide();

                var f = new SumResult();
                f.txtdu_co_nt00.Value = du_co_nt00;
                f.txtdu_no_nt00.Value = du_no_nt00;
                f.txtdu_co00.Value = du_co00;
                f.txtdu_no00.Value = du_no00;
                f.txtdu_co_nt1.Value = du_co_nt1;
                f.txtdu_no_nt1.Value = du_no_nt1;
                f.txtdu_co1.Value = du_co1;
                f.txtdu_no1.Value = du_no1;
                f.ShowDialog();
                this.Close();
            }
            catch (Exception ex)
            {
                // An exception raised before Hide, such as a bad filter or an unparsable cell,
                // leaves this form open with its inputs.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Null or whitespace-only text gives 0; any other text goes to decimal.Parse with the
        /// current culture, so " 1500 " gives 1500 and "abc" throws FormatException.
        /// </summary>
        private static decimal ParseCell(object value)
        {
            var s = value == null ? "" : value.ToString().Trim();
            return s == "" ? 0 : decimal.Parse(s);
        }

        private void sumFrm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            // M_LAN "V" selects the first title; any other value selects "Total".
            this.Title = JalroTra.StartupBase.M_LAN.Equals("V") ? "Tinh tong" : "Total";
            txtMaTaiKhoan.IsFocus = true;
        }

        private void txtMaTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the account name when no row matched the typed account.
            if (txtMaTaiKhoan.RowResult != null) lbten_tk.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            else lbten_tk.Text = "";
        }

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same lookup for the customer name, using ten_kh or ten_kh2.
            if (txtMaKhach.RowResult != null) lbten_kh.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lbten_kh.Text = "";
        }
    }
}
