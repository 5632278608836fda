/*
 * Collects a year, period, unit code, item, warehouse, job code, an optional lot and a grid of
 * extra conditions, then passes them to StartUp.CallReport. On load the form sets default values,
 * connects GridSearch to the system object and table list, fills the name labels and hides the lot
 * row when lot tracking is off. Lost-focus handlers keep each name label and the period date-range
 * label in step with the codes typed. On OK, CheckValid must pass before grid edits are committed,
 * the grid's SQL is built and GetStringAdvance joins the field filters into one WHERE fragment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace Ingiacl
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        #region --
        /// <summary>
        /// Passed as is to CallReport, which receives it on every OK; nothing in this form changes
        /// it.
        /// </summary>
        public bool isFirstLoad = true;
        int NowYear;
        public FrmFilter()
        {
            InitializeComponent();
            // The report-template combo is enabled only when option M_GIA_TB_NT is "1"; otherwise
            // it keeps the state the XAML gives it.
            if (StartupBase.SysObj.GetOption("M_GIA_TB_NT").ToString().Equals("1"))
            {
                cbmau_bc.IsEnabled = true;
                cbmau_bc.IsTabStop = true;
            }
            
        }
        #endregion

        #region --
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            NowYear = System.DateTime.Now.Year;
            txtYear.Value = NowYear;
            txtPeriod.Value = StartUp.M_THANG1;
            txtNamePeriod.Text = strText(txtYear.Value, txtPeriod.Value);
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            // SearchInit runs before the lost-focus handler so that a preset code already has its
            // lookup row; the handlers ignore sender and e, so passing nulls is enough to fill the
            // labels.
            this.txtMaKho.SearchInit();
            txtMaKho_LostFocus(null, null);
            this.txtma_vt.SearchInit();
            txtma_vt_LostFocus(null, null);
            txtPeriod.Focus();
            // Without lot tracking, the lot row's height is set to 0 and the enclosing row in the
            // grandparent grid is cut by 25, so no gap remains; for example a 120 row becomes 95.
            // The casts assume the lot box sits in a Grid inside a Control inside a Grid.
            if (StartUp.M_QL_LOT_CK != "1")
            {
                this.txtma_lot.Visibility = Visibility.Collapsed;
                int row = Grid.GetRow(txtma_lot);
                Grid parent = (Grid)txtma_lot.Parent;
                double height = parent.RowDefinitions[row].Height.Value;
                parent.RowDefinitions[row].Height = new GridLength(0);
                Control controlHavingTxtMa_Lot = parent.Parent as Control;
                Grid grandparent = (Grid)controlHavingTxtMa_Lot.Parent;
                row = Grid.GetRow(controlHavingTxtMa_Lot);
                height = grandparent.RowDefinitions[row].Height.Value;
                height -= 25;
                grandparent.RowDefinitions[row].Height = new GridLength(height);
            }
        }
        #endregion
        #region --
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Commits a cell still in edit so that _GenerateSQLString sees the last typed
                // value when it builds arrStrFilter.
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GridSearch._GenerateSQLString();
                this.Hide();
                StartupBase.SysObj.SetSysvar("M_THANG1", txtPeriod.Value);
                // The fiscal year and period become the calendar start date, and that date's year
                // and month, not the typed values, go to CallReport.
                DateTime dt = NgayTC.StartOfPeriod(Convert.ToInt32(txtYear.Value), Convert.ToInt32(txtPeriod.Value));
                Report.Properties["M_NAM"] = txtYear.Value;
                Report.Properties["M_KY"] = txtPeriod.Value;
                // The trailing % makes the unit code a prefix match, so an empty unit code becomes
                // "%" and matches every unit.
                StartUp.CallReport(isFirstLoad, dt.Year, dt.Month, txtma_dvcs.Text.Trim() + '%', GetStringAdvance(), Convert.ToInt16(cbmau_bc.Value));



            }
        }
        public string GetStringAdvance()
        {
            // Starting with "1=1" lets every condition be added with a leading AND. Quotes are
            // doubled, so item A'B adds " AND ma_vt = 'A''B'".
            string ReturnGetStringAdvance = "1=1";
            if (!String.IsNullOrEmpty(txtma_vt.Text.ToString()))
                ReturnGetStringAdvance += " AND ma_vt = '" + this.txtma_vt.Text.ToString().Trim().Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(txtMaKho.Text.ToString()))
                ReturnGetStringAdvance += " and ma_kho = '" + this.txtMaKho.Text.ToString().Trim().Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(txtMa_vv.Text.ToString()))
                ReturnGetStringAdvance += " and ma_vv = '" + this.txtMa_vv.Text.ToString().Trim().Replace("'", "''") + "'";

            if (!String.IsNullOrEmpty(txtma_lot.Text.Trim()))
                ReturnGetStringAdvance += " AND lot_nbr = '" + txtma_lot.Text.Trim().Replace("'", "''") + "'";
            // The grid's condition from _GenerateSQLString is added as it stands, without quoting.
            if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                ReturnGetStringAdvance += " AND " + GridSearch.arrStrFilter[0];
            return ReturnGetStringAdvance;
        }
        #endregion

        #region --
        /// <summary>
        /// The unit code is checked first and fails at once. A zero year fails with focus only and
        /// no message, and a zero period is reported only when the year has passed.
        /// </summary>
        private bool CheckValid()
        {
            if (!this.txtma_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(206, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_dvcs.IsFocus = true;
                return false;
            }
            bool isValid = true;
            int iDocNamCT = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int iDocKyCT = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            // Convert.ToInt16 turns a null value into 0, so a cleared field counts as zero.
            int iNam = Convert.ToInt16(txtYear.Value);
            int iKy = Convert.ToInt16(txtPeriod.Value);
            if (iNam == 0)
            {
                isValid = false;
                txtYear.Focus();
            }
            if (iKy == 0 && isValid)
            {
                
                ExMessageBox.Show(1440, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtPeriod.Focus();
            }
            return isValid;
        }
        #endregion

        #region --
        private void txtma_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            // With language "V" the name comes from ten_vt, otherwise from ten_vt2; no lookup row
            // clears the label.
            if (txtma_vt.RowResult == null)
                tblten_vt.Text = "";
            else
                tblten_vt.Text = (StartupBase.M_LAN == "V") ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();
        }
        #endregion
        #region --
        /// <summary>
        /// Builds "start -&gt; end" from NgayTC's period boundaries in the short date format of the
        /// current culture.
        /// </summary>
        private String strText(object year, object month)
        {
            String strRet = "";
            DateTime dStart = NgayTC.StartOfPeriod(Convert.ToInt16(year), Convert.ToInt16(month));
            DateTime dEnd = NgayTC.EndOfPeriod(Convert.ToInt16(year), Convert.ToInt16(month));
            strRet = dStart.ToShortDateString() + " -> " + dEnd.ToShortDateString();

            return strRet;
        }
        #endregion
        #region --
        private void txtPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin keeps the label from being rebuilt while focus stays inside the
            // editor.
            if (!txtPeriod.IsFocusWithin)
            {
                // A 0 or cleared year or period leaves the date-range label blank instead of
                // building a range from it.
                if (Convert.ToInt32(txtPeriod.Value) == 0 || Convert.ToInt32(txtYear.Value) == 0)
                    txtNamePeriod.Text = "";
                else
                    txtNamePeriod.Text = strText(txtYear.Value, txtPeriod.Value);
            }
        }
        #endregion

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void txtPeriod_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtPeriod.SelectAll();
        }

        #region --
        /// <summary>
        /// Assumes that sender is a XamMaskedEditor; any other sender makes txt null.
        /// </summary>
        private void SelectAll(object sender)
        {
            XamMaskedEditor txt = sender as XamMaskedEditor;
            txt.SelectAll();
        }
        #endregion
        #region --
        private void txtYear_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtYear.IsFocusWithin)
            {
                if (Convert.ToInt32(txtPeriod.Value) == 0 || Convert.ToInt32(txtYear.Value) == 0)
                    txtNamePeriod.Text = "";
                else
                    txtNamePeriod.Text = strText(txtYear.Value, txtPeriod.Value);
            }
        }
        #endregion
        #region --
        /// <summary>
        /// A code with no lookup row leaves the old warehouse name in place; only an empty code
        /// clears it.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtMaKho.Text))
            {

                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = (StartupBase.M_LAN == "V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }
        #endregion
        #region --
        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_vv.RowResult != null)
                lbTen_vv.Text = StartupBase.M_LAN.Equals("V") ? txtMa_vv.RowResult["ten_vv"].ToString() : txtMa_vv.RowResult["ten_vv2"].ToString();

            else
                lbTen_vv.Text = string.Empty;
        }
        #endregion

        private void txtma_lot_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Before the lot lookup opens, it is limited to lots of the item entered now; an empty
            // item gives ma_vt = ''.
            txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtma_vt.Text.Trim().Replace("'", "''"));
        }

        /// <summary>
        /// Same pattern as the warehouse handler: a non-empty code with no lookup row keeps the
        /// previous lot name.
        /// </summary>
        private void txtma_lot_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_lot.Text))
            {
                if (txtma_lot.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                    else
                        lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
                }
            }
            else
                lblTen_lot.Text = string.Empty;
        }
    }
}
