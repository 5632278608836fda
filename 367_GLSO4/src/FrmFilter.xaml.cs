/*
 * A filter dialog that collects a date range, txttk, txtma_dvcs, txtLenhSX, txtpx, txtsp, a report
 * template from cbmau_bc and GridSearch conditions. On OK it validates these, hides itself and
 * passes them to StartUp.CallReport. Lookup fields fill their name labels when they lose focus,
 * choosing the name column by StartupBase.M_LAN. The isvaluechanged flag links
 * txtngay_ct1_ValueChanged to the focus handler of txtngay_ct1, so txtngay_ms copies txtngay_ct1
 * only after an edit.
 */
#region

using System;
using SmReport;
using JalroTra;

#endregion

namespace GLSO4
{
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallReport on every OK. It is public so the caller can set
        /// it, and nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;

        #region Init
        public FrmFilter()
        {
            InitializeComponent();
            // Set in the constructor, before any handler runs, because GetStringCondition reads
            // field lengths through BindingSysObj.
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        /// <summary>
        /// Set by txtngay_ct1_ValueChanged and cleared whenever txtngay_ct1 loses keyboard focus,
        /// so it only records edits made during the current visit to that field.
        /// </summary>
        private bool isvaluechanged = false;

        #endregion

        #region Load Form

        private void FrmFilter_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // If txttk already has text when the form loads, SearchInit fills RowResult so the
            // name label matches the code. An empty txttk leaves the label as it is.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // When M_LAN is "V" the label shows ten_tk; any other language value shows
                    // ten_tk2.
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }

            // GridSearch gets its SysObj and table list here, before GetStringCondition asks it to
            // generate SQL.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            // On load, txtngay_ms starts equal to txtngay_ct1. Later it follows txtngay_ct1 only
            // through txtngay_ct1_PreviewLostKeyboardFocus.
            txtngay_ms.dValue = txtngay_ct1.dValue;
            txttk.IsFocus = true;
        }

       
        #endregion

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
                // On invalid input nothing else happens, because CheckValid has already shown a
                // message and moved focus.
                if (CheckValid())
                {
                    int mauBC = Convert.ToInt16(cbmau_bc.Value);
                    // Hide rather than Close keeps the window and its entered values, so it can be
                    // shown again.
                    Hide();
                    var stringFilter = GetStringCondition();
                    // Text values are trimmed, so a blank optional field is passed as an empty
                    // string.
                    StartUp.CallReport(isFirstLoad, txtngay_ct1.Value,txtngay_ct2.Value,
                                       txttk.Text.Trim(), txtma_dvcs.Text.Trim(),
                                       txtLenhSX.Text.Trim(),txtpx.Text.Trim(),txtsp.Text.Trim(),
                                       stringFilter, mauBC);
                }
        }

        /// <summary>
        /// The condition starts with "1=1" so every extra part can be joined with " and ". For
        /// example, a grid filter "x&gt;0" gives "1=1 and x&gt;0", and an empty grid filter gives
        /// just "1=1".
        /// </summary>
        public string GetStringCondition()
        {
            int so_ct_length = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string sqlFilter = "1=1";

            // Must run before arrStrFilter is read, so the filter reflects the grid's current
            // contents.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                sqlFilter = sqlFilter + " and " + GridSearch.arrStrFilter[0];
            }

            return sqlFilter;
        }

        #region CheckValid
        /// <summary>
        /// Each check is guarded by isValid, so only the first failure shows a message and takes
        /// focus. The order is: start date, end date, date order, txttk empty, txttk lookup, then
        /// txtngay_ms.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;

            if (isValid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }

            if (isValid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }

            if (isValid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(100, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct2.Focus();
            }

            if (isValid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(105, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct2.Focus();
            }

            // This point is reached only after both dates have passed their checks. A range whose
            // start and end are the same day is accepted.
            if (isValid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(110, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ct1.Focus();
            }

            if (txttk.Text.Trim() == "" && isValid)
            {
                ExMessageBox.Show(115, StartupBase.SysObj,"Chưa vào tài khoản!","", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }

            // Beyond being non-empty, txttk must also pass its own CheckLostFocus test.
            if (isValid && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }
          

            if (isValid && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(127, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isValid = false;
                txtngay_ms.Focus();
            }

            
            return isValid;
        }
        #endregion

        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // A missing lookup row clears the label, so it never shows a stale name.
            if (txttk.RowResult == null)
                tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtpx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtpx.RowResult == null)
                tblten_px.Text = "";
            else tblten_px.Text = StartupBase.M_LAN == "V" ? txtpx.RowResult["ten_bpht"].ToString() : txtpx.RowResult["ten_bpht2"].ToString();
        }

        private void txtsp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtsp.RowResult == null)
                tblten_sp.Text = "";
            else tblten_sp.Text = StartupBase.M_LAN == "V" ? txtsp.RowResult["ten_vt"].ToString() : txtsp.RowResult["ten_vt2"].ToString();
        }

        private void frmLoc_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window, unlike OK, which only hides it.
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
        }

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                // This copy runs only if txtngay_ct1 changed since it last lost focus, so an
                // edited txtngay_ms is not overwritten just by tabbing through txtngay_ct1.
                txtngay_ms.dValue = txtngay_ct1.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }

        private void txtLenhSX_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label is cleared first, then set to ngay_lkh as day, month and four-digit year
            // joined by hyphens, only when a row was found.
            lblTenLenhSX.Text = "";
            if (txtLenhSX.RowResult != null)
                lblTenLenhSX.Text = string.Format("{0:dd-MM-yyyy}", txtLenhSX.RowResult["ngay_lkh"]);
        }
    }
}
