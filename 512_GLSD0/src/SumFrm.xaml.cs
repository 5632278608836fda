/*
 * A dialog that totals eight balance columns over the accounts whose code starts with the typed
 * prefix and shows the totals in SumResult. When the checkbox is clear, it sums the records that
 * currently pass the browse grid's filter. When it is checked, it sums all rows of StartUp.dt
 * selected with a LIKE filter. Any exception during totalling or display is logged, and no result
 * is shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using SmDefine;
using SysLib;
using JalroTra;
using SmErrorLib;

namespace GLSD0
{
    /// <summary>
    /// Interaction logic for SumFrm.xaml
    /// </summary>
    public partial class SumFrm : Form
    {
        /// <summary>
        /// The sysObj property is registered as a dependency property with a null default. The
        /// constructor fills it from StartupBase.SysObj, and StartUp sets it again before showing
        /// the dialog.
        /// </summary>
        public static readonly DependencyProperty sysObjProperty = DependencyProperty.Register("sysObj", typeof(SysLib.SysObject), typeof(SumFrm),
            new UIPropertyMetadata(null));

        public SysObject sysObj
        {
            get { return (SysObject)GetValue(sysObjProperty); }
            set { SetValue(sysObjProperty, value); }
        }
        public SumFrm()
        {
            InitializeComponent();
            sysObj = StartupBase.SysObj;

        }

        /// <summary>
        /// The account name label follows the lookup result. It shows ten_tk2 when the language is
        /// not "V", and it is cleared when the lookup has no row.
        /// </summary>
        private void txtMaTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaTaiKhoan.RowResult != null)
            {

                lbten_tk.Text = txtMaTaiKhoan.RowResult["ten_tk"].ToString();
                if (StartupBase.M_LAN !="V") lbten_tk.Text = txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else
            {
                lbten_tk.Text = "";
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Because filtering starts empty, only the second branch ever runs, and the prefix
                // "11" gives "tk like '11%'". An empty account code leaves the filter empty, and
                // Select("") returns every row.
                string filtering = "";
                if (!txtMaTaiKhoan.Text.Equals(""))
                {
                    if (filtering.Length > 1) filtering = filtering + " and tk like '" + txtMaTaiKhoan.Text.Replace("'", "''") + "%'";
                    else filtering = filtering + "tk like '" + txtMaTaiKhoan.Text.Replace("'", "''") + "%'";
                }
                bool ChkVal = ChkLocTuDau.IsChecked.Value;
                decimal du_co_nt00;
                decimal du_no_nt00;
                decimal du_co00;
                decimal du_no00;
                decimal du_co_ntDN;
                decimal du_no_ntDN;
                decimal du_coDN;
                decimal du_noDN;
                // The grid path matches the prefix with StartsWith on the trimmed cell text and
                // the trimmed input. The table path uses the untrimmed input in LIKE.
                if (!ChkVal)
                {
                    DataRecord[] dt;
                    dt = StartUp.oBrowse.frmBrw.oBrowse.RecordManager
                        .GetFilteredInDataRecords().ToArray();
                    if (!txtMaTaiKhoan.Text.Equals(""))
                    {
                        dt = dt
                            .Where(c => c.Cells["tk"].Value.ToString().Trim().StartsWith(txtMaTaiKhoan.Text.Trim())).ToArray();
                    }
                    // A null or empty cell counts as 0. A non-numeric cell makes decimal.Parse
                    // throw; the exception is logged below and no result is shown. Parsing
                    // follows the current culture.
                    du_co_nt00 = dt.Sum(c => ParseCell(c.Cells["du_co_nt00"].Value));
                    du_no_nt00 = dt.Sum(c => ParseCell(c.Cells["du_no_nt00"].Value));
                    du_co00 = dt.Sum(c => ParseCell(c.Cells["du_co00"].Value));
                    du_no00 = dt.Sum(c => ParseCell(c.Cells["du_no00"].Value));
                    du_co_ntDN = dt.Sum(c => ParseCell(c.Cells["du_co_nt1"].Value));
                    du_no_ntDN = dt.Sum(c => ParseCell(c.Cells["du_no_nt1"].Value));
                    du_coDN = dt.Sum(c => ParseCell(c.Cells["du_co1"].Value));
                    du_noDN = dt.Sum(c => ParseCell(c.Cells["du_no1"].Value));
                }
                else
                {
                    DataRow[] dt = StartUp.dt.Select(filtering);
                    // Null balances count as 0 here, as in the parse path above.
                    du_co_nt00 = dt.Sum(c => c.Field<decimal?>("du_co_nt00") == null ? 0 : c.Field<decimal>("du_co_nt00"));
                    du_no_nt00 = dt.Sum(c => c.Field<decimal?>("du_no_nt00") == null ? 0 : c.Field<decimal>("du_no_nt00"));
                    du_co00 = dt.Sum(c => c.Field<decimal?>("du_co00") == null ? 0 : c.Field<decimal>("du_co00"));
                    du_no00 = dt.Sum(c => c.Field<decimal?>("du_no00") == null ? 0 : c.Field<decimal>("du_no00"));
                    du_co_ntDN = dt.Sum(c => c.Field<decimal?>("du_co_nt1") == null ? 0 : c.Field<decimal>("du_co_nt1"));
                    du_no_ntDN = dt.Sum(c => c.Field<decimal?>("du_no_nt1") == null ? 0 : c.Field<decimal>("du_no_nt1"));
                    du_coDN = dt.Sum(c => c.Field<decimal?>("du_co1") == null ? 0 : c.Field<decimal>("du_co1"));
                    du_noDN = dt.Sum(c => c.Field<decimal?>("du_no1") == null ? 0 : c.Field<decimal>("du_no1"));
                }
                // The dialog hides while the result window is open and closes after it. If an
                // exception occurs before this line, the dialog stays open.
                this.Hide();
                SumResult oSumResult = new SumResult();
                oSumResult.txtdu_co_nt00.Value = du_co_nt00;
                oSumResult.txtdu_no_nt00.Value = du_no_nt00;
                oSumResult.txtdu_co00.Value = du_co00;
                oSumResult.txtdu_no00.Value = du_no00;
                oSumResult.txtdu_co_ntDN.Value = du_co_ntDN;
                oSumResult.txtdu_no_ntDN.Value = du_no_ntDN;
                oSumResult.txtdu_coDN.Value = du_coDN;
                oSumResult.txtdu_noDN.Value = du_noDN;
                if (StartupBase.M_LAN != "V") oSumResult.Title = "Result";
                oSumResult.ShowDialog();
                this.Close();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Trimming means a cell holding only spaces also counts as 0, so "  " gives 0.
        /// </summary>
        private static decimal ParseCell(object value)
        {
            var s = value == null ? "" : value.ToString().Trim();
            return s == "" ? 0 : decimal.Parse(s);
        }

        private void sumFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the dialog without computing anything.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            // Focus starts on the confirm panel's OK button when the dialog loads.
            this.GridConfirm.pnlButton.btnOk.Focus();
        }
    }
    }
