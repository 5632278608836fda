/*
 * Collects a report's date range, report type, template, optional customer, item, unit and
 * warehouse codes, and extra grid conditions, then hides itself and passes them to
 * StartUp.CallReport. On load, the lookup boxes are initialised and their names shown in the
 * chosen language, and lost-focus handlers keep those name labels current. OK first runs
 * CheckValid. It then has the grid commit edits and regenerate its SQL, because GetStringAdvance
 * reads the grid's arrStrFilter[0] when it builds the condition string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmReport;

namespace INTH2X
{
    public partial class FrmFilter
    {
        #region Contructor
        public FrmFilter()
        {
            // Controls must exist before the system object and language are bound to them.
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }
        #endregion

       
        #region Event
        #region Implement Init
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before the labels below, which read each box's RowResult.
            txtma_vt.SearchInit();
            txtma_kh.SearchInit();
            txtMaKho.SearchInit();
            // Each label is empty when no row matched; otherwise option "V" picks the primary name
            // column and any other value picks the column ending in 2.
            lblTenKho.Text = (txtMaKho.RowResult == null)
                                         ? ""
                                         : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V"
                                               ? txtMaKho.RowResult["ten_kho"].ToString()
                                               : txtMaKho.RowResult["ten_kho2"].ToString();
            tblten_kh.Text = (txtma_kh.RowResult == null)
                                         ? ""
                                         : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V"
                                               ? txtma_kh.RowResult["ten_kh"].ToString()
                                               : txtma_kh.RowResult["ten_kh2"].ToString();
            tblten_vt.Text = (txtma_vt.RowResult == null)
                                         ? ""
                                         : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V"
                                               ? txtma_vt.RowResult["ten_vt"].ToString()
                                               : txtma_vt.RowResult["ten_vt2"].ToString();
            // The search grid needs the system object and table list to build its extra
            // conditions.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Pending cell edits are committed first so the last typed value reaches
                // _GenerateSQLString, which fills arrStrFilter used in GetStringAdvance.
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                GridSearch._GenerateSQLString();
                // Hide keeps this form instance alive rather than closing it.
                Hide();
                // Report type is parsed as an int and template as a short; the date values are
                // passed as they are.
                StartUp.CallReport(true, Convert.ToInt32(cbloai_bc.Value.ToString()), txtngay_ct1.Value, txtngay_ct2.Value, GetStringAdvance(), Convert.ToInt16(cbmau_bc.Value));
            }
        }

        #region Implement Event

        /// <summary>
        /// Starts from "1=1" so every clause can be appended with AND. Example: type 2, customer
        /// A'B, rest empty gives "1=1 AND ma_gd = 2 AND ma_kh like 'A''B%'".
        /// </summary>
        public string GetStringAdvance()
        {
            string v = "1=1";
            // A transaction type of 0 adds no ma_gd condition.
            if(Convert.ToInt16(cbloai_hd.Value) != 0)
            {
                v += " AND ma_gd = " + cbloai_hd.Value;
            }
            // The ct_dc clause is added only when the value is "0"; any other value adds nothing.
            if (cbct_dc.Value.ToString() == "0")
            {
                v += " AND ct_dc = " + cbct_dc.Value;
            }
            if (!string.IsNullOrEmpty(txtma_kh.Text))
            {
                // Codes match as prefixes, and single quotes are doubled to stay inside the SQL
                // literal.
                v += " AND ma_kh like '" + txtma_kh.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_vt.Text))
            {
                v += " AND ma_vt like '" + txtma_vt.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                // The unit code filters indirectly, through warehouses in dmkho whose ma_dvcs
                // starts with the trimmed text.
                v += " and ma_kho IN (SELECT ma_kho FROM dmkho WHERE ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%')";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                v += " and ma_kho Like '" + txtMaKho.Text.Replace("'", "''") + "%'";
            }
            // An empty first grid filter adds no extra condition.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                v += " AND " + GridSearch.arrStrFilter[0];
            }
            return v;
        }

        #endregion

        

        # region Validation
        /// <summary>
        /// Checks run in order: start date empty, start invalid, end empty, end invalid, start
        /// after end. Each later check is gated by b, so only the first failure shows a message and
        /// moves focus.
        /// </summary>
        private bool CheckValid()
        {
            bool b = true;
            if ( b )
            {
                if ( txtngay_ct1.Value == null || (txtngay_ct1.Value.ToString() == "") )
                {
                    ExMessageBox.Show( 2060, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk );
                    b = false;
                    txtngay_ct1.Focus();
                }
            }
            if ( b && !txtngay_ct1.IsValueValid )
            {
                ExMessageBox.Show( 2065, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk );
                b = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if ( b )
            {
                if ( txtngay_ct2.Value == null || (txtngay_ct2.Value.ToString() == "") )
                {
                    ExMessageBox.Show( 2075, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk );
                    b = false;
                    txtngay_ct2.Focus();
                }
            }
            if ( b && !txtngay_ct2.IsValueValid )
            {
                ExMessageBox.Show( 2080, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk );
                b = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            if ( b )
            {
                // Reached only when both dates are present and valid; equal dates pass.
                if ( ( (DateTime)( txtngay_ct1.Value ) > (DateTime)( txtngay_ct2.Value ) ) )
                {
                    ExMessageBox.Show( 2085, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk );
                    b = false;
                    txtngay_ct1.Focus();
                    txtngay_ct1.SelectAll();
                }
            }
            return b;
        }

        
        #endregion

        #region txtma_kh_LostFocus
        private void txtma_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no matched row the customer name is cleared.
            if (txtma_kh.RowResult == null)
            {
                tblten_kh.Text = "";
                return;
            }

            tblten_kh.Text = StartupBase.M_LAN.Equals("V")
                                 ? txtma_kh.RowResult["ten_kh"].ToString()
                                 : txtma_kh.RowResult["ten_kh2"].ToString();

        }

        private void txtma_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_vt.RowResult == null)
            {
                tblten_vt.Text = "";
                return;
            }

            tblten_vt.Text = StartupBase.M_LAN == "V"
                                 ? txtma_vt.RowResult["ten_vt"].ToString()
                                 : txtma_vt.RowResult["ten_vt2"].ToString();

        }
        #endregion

        #region Filter

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text clears the label; text with no matched row leaves the previous name
            // shown.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else { lblTenKho.Text = string.Empty; }
        }
        #endregion // Filter
        #endregion // Event
    }
}
