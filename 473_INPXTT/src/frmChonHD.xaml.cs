/*
 * A dialog for choosing one issue voucher. The user may enter a series code and a date range. When
 * the voucher-number box gains focus, a SQL filter is built from these entries, the caller's
 * strFilter, the current unit and the status settings. On OK the dates and number are checked, the
 * chosen row goes to drRes, and the dialog closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Data;
using SmReport;
using System.Windows.Controls;

namespace INPXTT
{
    /// <summary>
    /// Interaction logic for frmChonHD.xaml
    /// </summary>
    public partial class frmChonHD : FormFilter
    {
        #region Khai báo

        /// <summary>
        /// This is set only when OK passes every check; otherwise it stays null.
        /// </summary>
        public DataRow drRes = null;
        /// <summary>
        /// This is inserted verbatim as a condition of the voucher filter, so the caller sets it
        /// before the number box takes focus.
        /// </summary>
        public string strFilter = string.Empty;
        /// <summary>
        /// When true, the status condition from GetFilter is left out of the voucher filter.
        /// </summary>
        public bool isHDTT = false;

        #endregion

        #region Constructor

        public frmChonHD(bool _isHDTT)
        {
            InitializeComponent();
            Title = StartupBase.M_LAN.Equals("V") ? "Chon phieu xuat" : "Select issue";
            isHDTT = _isHDTT;

            // Offers active series whose ma_cts list contains PXD, PXE or PXV, and which either
            // have no dmuserqs rows or have one for the current user.
            txtMa_qs.Filter = @"status=1  AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'PXD;PXE;PXV', ';') = 1
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + JalroTra.Sys.User.M_User_Id + ")))";
            txtSoTt.ListID = "hddt" + StartUp.tableNum;
        }

        #endregion

        #region Event

        private void ChonHD_Loaded(object sender, RoutedEventArgs e)
        {
            txtSoTt.SearchInit();
            txtNgayCt1.Focus();
        }

        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {
            // The order is checked only when both dates are filled, so from the 10th to the 5th is
            // rejected, but one blank date is allowed.
            if (!string.IsNullOrEmpty(txtNgayCt1.Text) && !string.IsNullOrEmpty(txtNgayCt2.Text))
                if ((DateTime)txtNgayCt1.Value > (DateTime)txtNgayCt2.Value)
                {
                    ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayCt2.Focus();
                    return;
                }

            if (string.IsNullOrEmpty(txtSoTt.Text))
            {
                ExMessageBox.Show(210, "Chưa vào số phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSoTt.IsFocus = true;
                return;
            }

            // A non-empty number is still rejected here when CheckLostFocus returns false.
            if (string.IsNullOrEmpty(txtSoTt.Text) || !txtSoTt.CheckLostFocus())
            {
                ExMessageBox.Show(115, "Số phiếu xuất không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSoTt.IsFocus = true;
                return;
            }

            drRes = txtSoTt.RowResult;
            DialogResult = true;
        }
        private void txtSoTt_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The filter is rebuilt on every focus, so changes to the series or dates take effect
            // the next time the box is entered.
            var strFilterTemp = string.Format("[status] = 2 and {0} and ma_dvcs = '{1}'", strFilter, StartupBase.SysObj.M_ma_dvcs.Trim());
            if (txtMa_qs.Text.Trim() != "")
                strFilterTemp += string.Format(" and ma_qs like '%{0}%'", txtMa_qs.Text.Trim().Replace("'", "''"));

            // Both null and DBNull mean no lower bound.
            if (txtNgayCt1.Value != null && txtNgayCt1.Value != DBNull.Value)
                strFilterTemp += string.Format(" and ngay_ct >= {0}", StartUp.ConvertDataToSql(txtNgayCt1.Value, typeof(DateTime)));

            if (txtNgayCt2.Value != null && txtNgayCt2.Value != DBNull.Value)
                strFilterTemp += string.Format(" and ngay_ct <= {0}", StartUp.ConvertDataToSql(txtNgayCt2.Value, typeof(DateTime)));

            if (!isHDTT)
                strFilterTemp += GetFilter(StartUp.MA_CT);

            // When the fifth character of the database version is "7", the built filter replaces
            // Filter; otherwise it goes through FilterAdd.
            if (StartUp.M_DATABASE_VERSION.Substring(4, 1).Equals("7"))
                txtSoTt.Filter = strFilterTemp;

            else
                txtSoTt.FilterAdd = strFilterTemp;
            txtSoTt.IsFocus = false;
        }

        private void txtma_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When the code is cleared, the label keeps its previous text.
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                    lblten_qs.Text = StartupBase.M_LAN.Equals("V") ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
                else
                    lblten_qs.Text = string.Empty;
            }
        }

        public string GetFilter(string ma_ct)
        {
            string strFilter = "";
            // The result is empty when M_TT_AD_HDDT or M_EDIT_DC_TT is 1. Otherwise it starts with
            // " AND", so it can be appended straight onto the filter.
            if (StartUp.M_TT_AD_HDDT == 1)
            {
            }
            else
            {
                if (StartUp.M_EDIT_DC_TT != 1)
                    strFilter += " AND tinh_trang_hddt NOT IN (3)";
            }
            return strFilter;
        }
        #endregion
    }
}
