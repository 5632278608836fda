/*
 * A filter form that collects report parameters, turns the filled-in fields into a SQL WHERE
 * condition and passes them to StartUp.CallGridVouchers when the user confirms. The constructor
 * binds the form to the shared StartupBase.SysObj. Form_Loaded then points the search grid and the
 * warehouse lookup at that object. Lookup fields fill their name labels from RowResult when they
 * lose focus. The period-count box is capped at a limit chosen by the report-kind box.
 */
using System;
using JalroTra;
using SmReport;
using LorlaNor;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors; 

namespace INTH1XTG
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Public and never changed inside this form; its value goes straight to CallGridVouchers
        /// on confirm.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                SysFunc.LoadIcon(this); 
                this.BindingSysObj = StartupBase.SysObj; 
                // Numeric mask for the period count; its upper bound is enforced separately in
                // txtSokyBc_ValueChanged.
                txtSokyBc.Mask = "{double:2.0}";
            }
            catch(Exception ex)
            {
                // A construction failure is shown to the user instead of propagating, so the form
                // can open partly initialised.
                MessageBox.Show(ex.Message);
            }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT70";
            // Limits the warehouse lookup to the current unit's code; EscapeSql doubles quotes so
            // the code stays one SQL literal.
            txtMaKho.Filter = "dbo.trim(ma_dvcs) ='" + EscapeSql(StartupBase.SysObj.M_ma_dvcs.Trim()) + "'";
            txtKieuBc.Focus();

            // Fields filled in before load get their lookup run, and the handler is called
            // directly with null arguments, which it never reads, to fill the name label.
            if (!String.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                txtCustomer_PreviewLostFocus(null, null);
            }

            if (!String.IsNullOrEmpty(txtMaterial.Text.Trim()))
            {
                txtMaterial.SearchInit();
                txtMaterial_PreviewLostFocus(null, null);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Invalid input leaves the form visible with focus on the bad field; valid input hides
            // the form before the grid opens.
            if (CheckValid())
            {
                this.Hide();
                string vWhere = GetStringCondition();
                StartUp.CallGridVouchers(isFirstLoad,
                                        TxtStartDateTime.Value, txtKieuBc.Value.ToString(),
                                        txtSokyBc.Text.Trim(), vWhere, Convert.ToInt16(cbMauBaoCao2.Value));
            }
        }
       
        /// <summary>
        /// Starts from the fixed clause nxt = 2, appends one AND clause per non-empty field and
        /// then the grid's own filter. Example: customer KH01 and account 152 give nxt = 2  AND
        /// ma_kh LIKE 'KH01' and tk_vt like '152%'.
        /// </summary>
        public string GetStringCondition()
        {
            int lenSo_ct = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string vWhere = "nxt = 2";
            if (!String.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                // The typed text goes to dbo.InList as a comma-separated list alongside ma_nx, and
                // only rows where the function returns 1 are kept.
                vWhere = vWhere + " and dbo.[InList](ma_nx,'" + EscapeSql(txtDsManx.Text.Trim()) + "',',') = 1";
            }
            if (!String.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                // No wildcard is added, so LIKE matches the exact code unless the user types % or
                // _.
                vWhere = vWhere + "  AND ma_kh LIKE '" + EscapeSql(txtCustomer.Text.Trim()) +"'";
            }
            if (!String.IsNullOrEmpty(txtMaterial.Text.Trim()))
            {
                vWhere = vWhere + "  AND ma_vt LIKE '" + EscapeSql(txtMaterial.Text.Trim()) + "'";
            }
            if (!String.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {
                vWhere = vWhere + " and ma_kho like '" + EscapeSql(txtMaKho.Text.Trim()) + "'";
            }
            if (!String.IsNullOrEmpty(txtTkNo.Text.Trim()))
            {
                // Only the account gets a trailing %, so 152 also matches 1521.
                vWhere = vWhere + " and tk_vt like '" + EscapeSql(txtTkNo.Text.Trim()) + "%'";
            }
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                vWhere = vWhere + " and ma_dvcs like '" + EscapeSql(txtMaDVCS.Text.Trim()) + "'";
            }

            // The grid's SQL is regenerated just before arrStrFilter[0] is read; an empty first
            // entry adds no clause.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                vWhere = vWhere + " and " + GridSearch.arrStrFilter[0];
            }
            return vWhere;
        }
        private bool CheckValid()
        {
            bool check = true;
            // Only the start date is checked: a null, empty or editor-invalid value fails.
            if (check && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "" || !(TxtStartDateTime.IsValueValid)))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                check = false;
                TxtStartDateTime.Focus();
            }
            return check;
        }

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty report kind defaults to 1, and the period count is capped again for the new
            // kind.
            if (txtKieuBc.Text == "") txtKieuBc.Value = 1;
            txtSokyBc_ValueChanged(null, null);
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Upper bounds by kind: 31 for 1, 4 for 2 and 4, 12 for 3, 2 for 5. Kind 1 reverts to
            // OldValue instead of capping. For example, kind 3 with 15 becomes 12, while kind 1
            // with 40 returns to its previous value. Other kinds are not checked.
            if (txtKieuBc.Text.Equals("1") && txtSokyBc.nValue > 31)
                txtSokyBc.Value = txtSokyBc.OldValue;

            else if (txtKieuBc.Text.Equals("2") && txtSokyBc.nValue > 4)
                txtSokyBc.Value = "4";

            else if (txtKieuBc.Text.Equals("3") && txtSokyBc.nValue > 12)
                txtSokyBc.Value = "12";

            else if (txtKieuBc.Text.Equals("4") && txtSokyBc.nValue > 4)
                txtSokyBc.Value = "4";

            else if (txtKieuBc.Text.Equals("5") && txtSokyBc.nValue > 2)
                txtSokyBc.Value = "2";
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
            {
                lbTenMaKho.Text = txtMaKho.RowResult["ten_kho"].ToString().Trim();
                // When M_LAN is not V, the secondary-language column ten_kho2 overwrites the first
                // name; the customer and material handlers below follow the same pattern.
                if (StartupBase.M_LAN != "V") lbTenMaKho.Text = txtMaKho.RowResult["ten_kho2"].ToString().Trim();
            }
            else lbTenMaKho.Text = "";
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets typing replace the count rather than append to it.
            txtSokyBc.SelectAll();
        }

        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtCustomer.RowResult != null)
            {
                txtten_kh.Text = txtCustomer.RowResult["ten_kh"].ToString().Trim();
                if (StartupBase.M_LAN != "V") txtten_kh.Text = txtCustomer.RowResult["ten_kh2"].ToString().Trim();
            }
            else txtten_kh.Text = "";
        }

        private void txtMaterial_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaterial.RowResult != null)
            {
                txtTenVT.Text = txtMaterial.RowResult["ten_vt"].ToString().Trim();
                if (StartupBase.M_LAN != "V") txtTenVT.Text = txtMaterial.RowResult["ten_vt2"].ToString().Trim();
            }
            else txtTenVT.Text = "";
        }

        private void txtTkNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty account clears the label; an account with no matched row keeps the previous
            // label.
            if (!string.IsNullOrEmpty(txtTkNo.Text))
            {
                if (txtTkNo.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") lblTenTK.Text = txtTkNo.RowResult["ten_tk"].ToString();
                    else lblTenTK.Text = txtTkNo.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                lblTenTK.Text = string.Empty;
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value cannot end its quoted literal early: A'B becomes
            // A''B. Null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
