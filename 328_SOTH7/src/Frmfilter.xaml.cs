/*
 * Filter dialog for a report. It reads two date ranges plus transaction, customer, item, warehouse
 * and unit codes, and validates them. It turns the codes and the grid filter into a SQL condition
 * string, then hides itself and hands everything to StartUp.CallGridReport. It relies on the
 * shared StartupBase.SysObj and StartUp.TableList. Leaving either start date fills the matching
 * field of the second range with a date twelve months later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using Infragistics.Windows.Editors;
namespace SOTH7
{
    /// <summary>
    /// Interaction logic for Frmfilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        #region Contructor

        public FrmFilter()
        {
            InitializeComponent();
            // Binds the base filter form to the shared system object and the current display
            // language.
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        #endregion

        #region Control Event

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The search grid gets the system object and table list here, before GetStringAdvance
            // asks it to generate its filter text.
            GridSearch.SysObj = StartupBase.SysObj;
           
            GridSearch.tableList = StartUp.TableList;

            // The lookups are initialised first, because the next lines read their RowResult to
            // show the matched names.
            txtma_kh.SearchInit();
            txtma_vt.SearchInit();
            txtMaKho.SearchInit();


            // When option M_LAN is "V" the name column is used, otherwise the column ending in 2;
            // the label is empty if the lookup matched no row.
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            tblten_kh.Text = txtma_kh.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
            tblten_vt.Text = txtma_vt.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();

	    // Calls the date handlers directly so the second range is derived from any start dates
	    // already present when the form opens; both handlers ignore their arguments, so null is
	    // passed.
	    txtHDDenNgay_LostFocus(null, null);
	    txtHDTuNgay_LostFocus(null, null);
            txtHDTuNgay.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // On invalid input nothing more happens here, because CheckValid has already shown a
            // message and moved focus.
            if (CheckValid())
            {
                // Commits any cell still being edited in the filter grid, so a condition typed
                // there is included in the generated filter.
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                string strAdvance = GetStringAdvance();
                // A date whose text box is empty stays at DateTime.MinValue when passed to the
                // report.
                DateTime dHDTuNgay = new DateTime();
                DateTime dHDDenNgay = new DateTime();
                DateTime dngay_ct4 = new DateTime();
                DateTime dngay_ct5 = new DateTime();
                if (!string.IsNullOrEmpty(txtHDTuNgay.Text)) dHDTuNgay = txtHDTuNgay.dValue;
                if (!string.IsNullOrEmpty(txtHDDenNgay.Text)) dHDDenNgay = txtHDDenNgay.dValue;
                if (!string.IsNullOrEmpty(txtngay_ct4.Text)) dngay_ct4 = txtngay_ct4.dValue;
                if (!string.IsNullOrEmpty(txtngay_ct5.Text)) dngay_ct5 = txtngay_ct5.dValue;

                GridSearch._GenerateSQLString();

                //-- Terminate Edit Filter
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                Hide();
                // bool.Parse needs the template combo's value to read "True" or "False" (any
                // case), or it throws.
                StartUp.CallGridReport(true, dHDTuNgay, dHDDenNgay, dngay_ct4, dngay_ct5, strAdvance, bool.Parse(cbmau_bc.Value.ToString()));
            }
        }

        public string GetStringAdvance()
        {
            // Starting from " 1=1 " lets every condition be appended with AND, whatever the number
            // of fields filled. Single quotes are doubled, so a transaction code A'B becomes ma_gd
            // = 'A''B'.
            string strRes = " 1=1 ";

            if (!string.IsNullOrEmpty(txtMa_gd.Text)) strRes = strRes + " AND ma_gd = '" + txtMa_gd.Text.Trim().Replace("'", "''") + "'";

	    if (!string.IsNullOrEmpty(txtma_kh.Text))
	    {
		    // An empty name label means the customer code matched no row, so the text is used as a
		    // prefix (KH gives ma_kh like 'KH%'). A resolved code is matched exactly.
		    if(string.IsNullOrEmpty(tblten_kh.Text))
			strRes = strRes + " AND ma_kh like '" + txtma_kh.Text.Trim().Replace("'", "''") + "%'";
		     else
			strRes = strRes + " AND ma_kh = '" + txtma_kh.Text.Trim().Replace("'", "''") + "'";
	    }

            // Item, warehouse and unit codes are always matched as prefixes; the unit column is
            // right-trimmed in SQL before the compare.
            if (!string.IsNullOrEmpty(txtma_vt.Text)) strRes = strRes + " AND ma_vt like '" + txtma_vt.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text)) strRes = strRes + " AND ma_kho like'" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text)) strRes = strRes + " AND rtrim(ma_dvcs) like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'"; 

            GridSearch._GenerateSQLString();

            // Only the first entry of the grid's filter array is appended, and only when it is not
            // empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strRes = strRes + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return strRes;
        }

        private bool CheckValid()
        {
            // For each range, if only one end is filled, its year must not exceed 2078. If both
            // ends are filled, start must not be after end, and the start year must be between
            // 1900 and 2078. The first failure shows a message, focuses the field and returns
            // false.
            if (txtHDTuNgay.Value == null || txtHDTuNgay.Value == DBNull.Value)
            {
                if (txtHDDenNgay.Value != null && txtHDDenNgay.Value != DBNull.Value)
                {
                    if (((DateTime)txtHDDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(350, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtHDDenNgay.Focus();
                        return false;
                    }
                }

            }
            if (txtHDDenNgay.Value == null || txtHDDenNgay.Value == DBNull.Value)
            {
                if (txtHDTuNgay.Value != null && txtHDTuNgay.Value != DBNull.Value)
                {
                    if (((DateTime)txtHDTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(365, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtHDTuNgay.Focus();
                        return false;
                    }
                }
            }

            // Same checks for the second range, made of txtngay_ct4 and txtngay_ct5.
            if (txtngay_ct4.Value == null || txtngay_ct4.Value == DBNull.Value)
            {
                if (txtngay_ct5.Value != null && txtngay_ct5.Value != DBNull.Value)
                {
                    if (((DateTime)txtngay_ct5.Value).Year > 2078)
                    {
                        ExMessageBox.Show(350, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtngay_ct5.Focus();
                        return false;
                    }
                }

            }
            if (txtngay_ct5.Value == null || txtngay_ct5.Value == DBNull.Value)
            {
                if (txtngay_ct4.Value != null && txtngay_ct4.Value != DBNull.Value)
                {
                    if (((DateTime)txtngay_ct4.Value).Year > 2078)
                    {
                        ExMessageBox.Show(365, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtngay_ct4.Focus();
                        return false;
                    }
                }
            }

            // With a start later than the end, focus goes to the start field and its text is
            // selected for retyping.
            if (txtHDTuNgay.Value != null && txtHDTuNgay.Value != DBNull.Value && txtHDDenNgay.Value != null && txtHDDenNgay.Value != DBNull.Value)
            {
                if (((DateTime)txtHDTuNgay.Value) > ((DateTime)txtHDDenNgay.Value))
                {
                    ExMessageBox.Show(375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtHDTuNgay.Focus();
                    txtHDTuNgay.SelectAll();
                    return false;
                }
                else
                {
                    if (((DateTime)txtHDTuNgay.Value).Year < 1900 || ((DateTime)txtHDTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(380, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtHDTuNgay.Focus();
                        return false;
                    }

                }
            }
            if (txtngay_ct4.Value != null && txtngay_ct4.Value != DBNull.Value && txtngay_ct5.Value != null && txtngay_ct5.Value != DBNull.Value)
            {
                if (((DateTime)txtngay_ct4.Value) > ((DateTime)txtngay_ct5.Value))
                {
                    ExMessageBox.Show(375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtngay_ct4.Focus();
                    txtngay_ct4.SelectAll();
                    return false;
                }
                else
                {
                    if (((DateTime)txtngay_ct4.Value).Year < 1900 || ((DateTime)txtngay_ct4.Value).Year > 2078)
                    {
                        ExMessageBox.Show(380, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtngay_ct4.Focus();
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Refreshes the customer name as focus leaves. The label's text also decides between exact
        /// and prefix matching in GetStringAdvance.
        /// </summary>
        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_kh.RowResult == null) tblten_kh.Text = "";
            else tblten_kh.Text = StartupBase.M_LAN.Equals("V") ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
            
        }

        /// <summary>
        /// Refreshes the item name the same way; the item code's matching does not depend on this
        /// label.
        /// </summary>
        private void txtma_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_vt.RowResult == null) tblten_vt.Text = "";
            else tblten_vt.Text = StartupBase.M_LAN.Equals("V") ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();
            
        }

        /// <summary>
        /// An empty warehouse code clears the name. A code that matches no row leaves the previous
        /// name in place.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }
        #endregion

	/// <summary>
	/// Sets txtngay_ct4 to the start date plus 12 months. AddMonths clamps the day, so 29 February
	/// becomes 28 February of the next year. A cleared start date clears txtngay_ct4. Any value
	/// typed there by hand is overwritten each time focus leaves this field.
	/// </summary>
	private void txtHDTuNgay_LostFocus(object sender, RoutedEventArgs e)
        {
          if (txtHDTuNgay.Value != null && txtHDTuNgay.Value != DBNull.Value)
            	txtngay_ct4.Value = ((DateTime)txtHDTuNgay.Value).AddMonths(12);   
         else 
	      txtngay_ct4.Text = "";
        }

	/// <summary>
	/// Does the same for the end date, filling txtngay_ct5 or clearing it.
	/// </summary>
	private void txtHDDenNgay_LostFocus(object sender, RoutedEventArgs e)
        {
          if (txtHDDenNgay.Value != null && txtHDDenNgay.Value != DBNull.Value)
            	txtngay_ct5.Value = ((DateTime)txtHDDenNgay.Value).AddMonths(12);   
         else 
	      txtngay_ct5.Text = "";
        }
    }
}
