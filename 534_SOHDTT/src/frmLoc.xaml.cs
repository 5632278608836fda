/*
 * Dialog that collects two date ranges, a voucher code and a unit code, then turns them into a
 * filter string and shared settings for the rest of the program. On load it fills the code lookups
 * and defaults the second date range from the first. On OK the inputs are checked in a fixed
 * order, and the first failure shows a message and moves focus to that field. When every check
 * passes, the code is saved as a system variable and in StartUp, the filter and table number are
 * set, and the window is hidden rather than closed. Cancel or closing sets isClose instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;

namespace SOHDTT
{
    public partial class frmLoc : FormFilter
    {
        /// <summary>
        /// Becomes true only through Cancel or the Closed event; a successful OK leaves it false
        /// and only hides the window, so the two outcomes can be told apart.
        /// </summary>
        public bool isClose = false;
        /// <summary>
        /// Stays empty until OK passes every check; it then holds a condition over ngay_ct0,
        /// ngay_ct1, ma_ct and ma_dvcs.
        /// </summary>
        public string filter = string.Empty;

        public frmLoc()
        {
            InitializeComponent();
            LoadIcon(this);
            // The lookups and the grid get their system object from here when the window loads, so
            // it must be set before that happens.
            BindingSysObj = StartupBase.SysObj;
        }

        #region event FrmfrmLoc_Loaded
        private void FrmfrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
            // Both lookups need SysObj set before SearchInit runs below.
            txtMa_dvcs.SysObj = txtMaCT.SysObj = BindingSysObj;
            txtMa_dvcs.SearchInit();
            txtMaCT.Text = StartUp._Para;
            // If StartUp._Para is empty the code defaults to "HDA"; it is set before SearchInit so
            // the lookup can resolve RowResult for it.
            if (string.IsNullOrEmpty(txtMaCT.Text)) txtMaCT.Text = "HDA";
            txtMaCT.SearchInit();
            // The label reads ten_ct when M_LAN is "V" and ten_ct2 otherwise; with no matching row
            // it stays as it is.
            if (txtMaCT.RowResult != null)
                lblTenCT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString();
            TxtNgay_ct1.Focus();
            // The second range starts as a copy of the first; this runs after the focus call, so
            // it copies whatever the first pickers hold at that point.
            TxtNgay_tt1.Value = TxtNgay_ct1.Value;
            TxtNgay_tt2.Value = TxtNgay_ct2.Value;
        }
        #endregion

        #region Event ConfirmGridView_OnOk

        /// <summary>
        /// Checks run top to bottom and stop at the first failure, so only one message is shown per
        /// click.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Convert.ToString(TxtNgay_ct1.Value)))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
            }
            else if (!TxtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
                TxtNgay_ct1.SelectAll();
            }
            else if (string.IsNullOrEmpty(Convert.ToString(TxtNgay_ct2.Value)))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct2.Focus();
            }
            else if (!TxtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct2.Focus();
                TxtNgay_ct2.SelectAll();
            }
            else if (string.IsNullOrEmpty(TxtNgay_tt1.Text))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_tt1.Focus();
            }
            else if (!TxtNgay_tt1.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_tt1.Focus();
            }
            else if (string.IsNullOrEmpty(TxtNgay_tt2.Text))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_tt2.Focus();
            }
            else if (!TxtNgay_tt2.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_tt2.Focus();
            }
            else if ((DateTime)TxtNgay_ct1.Value > (DateTime)TxtNgay_ct2.Value)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct1.Focus();
            }
            else if ((DateTime)TxtNgay_tt1.Value > (DateTime)TxtNgay_tt2.Value)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_tt1.Focus();
            }
            else if (string.IsNullOrEmpty(txtMaCT.Text) || !txtMaCT.CheckLostFocus())
            {
                ExMessageBox.Show(45, StartupBase.SysObj, "Mã chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCT.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Mã đơn vị cơ sở không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true;
            }
            else
            {
                // The trimmed code is kept in StartUp, while the system variable gets the text
                // untrimmed.
                StartupBase.SysObj.SetSysvar("M_MA_CT", txtMaCT.Text);
                StartUp.MA_CT = txtMaCT.Text.Trim();
                StartUp.M_DVCS = txtMa_dvcs.Text.Trim();
                // Each value goes through ConvertDataToSql with its type before it is placed into
                // the format string, so dates and strings are rendered the same way every time.
                filter = string.Format("(ngay_ct0 between {0} and {1}) AND (ngay_ct1 between {2} and {3}) and ma_ct = {4} and ma_dvcs={5}",
                                           StartUp.ConvertDataToSql(TxtNgay_ct1.Value, typeof(DateTime)),
                                           StartUp.ConvertDataToSql(TxtNgay_ct2.Value, typeof(DateTime)),
                                           StartUp.ConvertDataToSql(TxtNgay_tt1.Value, typeof(DateTime)),
                                           StartUp.ConvertDataToSql(TxtNgay_tt2.Value, typeof(DateTime)),
                                           StartUp.ConvertDataToSql(StartUp.MA_CT, typeof(string)),
                                           StartUp.ConvertDataToSql(txtMa_dvcs.Text, typeof(string)));

                // Maps the code to a table number: for example "HD3" sets tableNum to 23 and "PXF"
                // sets 86. Any other code leaves tableNum at its previous value.
                switch (StartUp.MA_CT)
                {
                    case "HDA" :
                        StartUp.tableNum = 81;
                        break;
                    case "HD1":
                        StartUp.tableNum = 21;
                        break;
                    case "HD3":
                        StartUp.tableNum = 23;
                        break;
                    case "HD4":
                        StartUp.tableNum = 24;
                        break;
                    case "HD7":
                        StartUp.tableNum = 27;
                        break;
                    case "HD8":
                        StartUp.tableNum = 28;
                        break;
                    case "PXF":
                        StartUp.tableNum = 86;
                        break;
                    case "PNF":
                        StartUp.tableNum = 76;
                        break;
                    default:
                        break;
                }
                // Hide keeps this instance alive, so filter, isClose and the field values can
                // still be read after OK.
                Hide();
            }
        }
        #endregion

        #region Event ConfirmGridView_OnCancel
        /// <summary>
        /// Marks the dialog as dismissed before closing it, so no filter is applied.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        #endregion

        #region Event txtMa_ct_LostFocus
        /// <summary>
        /// Keeps the label in step with the code: empty text or no matching row clears it, and
        /// otherwise it shows the name in the current language.
        /// </summary>
        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaCT.Text))
            {
                if (txtMaCT.RowResult != null)
                    lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString();
                else lblTenCT.Text = "";
            } 
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }
        #endregion

        #region FrmLoc_Closed
        /// <summary>
        /// Also sets isClose, so closing the window from its frame counts the same as Cancel.
        /// </summary>
        private void FrmLoc_Closed(object sender, EventArgs e)
        {
            isClose = true;
            Close();
        }
        #endregion
    }
}
