/*
 * Filter form that validates a date range, stores the dates in StartUp.tbInfo, builds the SQL
 * filter text and passes it to StartUp.CallGridVouchers. The same instance is reused after the
 * browse opens: Ctrl+L reshows it with isFirstLoad false, so later OKs refresh the existing grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;
namespace ZCCOTDBK2
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// True until the browse's Ctrl+L; it decides between building a new grid and refreshing
        /// the current one, and whether tbInfo columns are added.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            BindingSysObj = StartupBase.SysObj;
            this.InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefills the status box with the command's parameter text.
            txtTrang_thai.Text =StartUp.Trang_thai;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "dmvv";
            txtMa_vv.IsFocus = true;

        }
        /// <summary>
        /// Builds conditions for the main query, aliased a, plus project conditions matched through
        /// EXISTS on dmvv b joined by ma_vv. For example, unit "01" alone gives " 1=1 and ma_dvcs
        /// like '01%'". Adding code "A" also appends " AND EXISTS(SELECT ma_vv FROM dmvv b WHERE
        /// 1=1 and Ma_vv  like 'A%' AND a.ma_vv = b.ma_vv)".
        /// </summary>
        public string GetFilter()
        {
            int len_so_ct=BindingSysObj.GetDatabaseFieldLength("so_ct");
            string Filter1 = " 1=1";
            string Filter_MA_VV = "1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                Filter1 += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
            {
                Filter_MA_VV += " and Ma_vv  like '" + this.txtMa_vv.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty((this.txtTrang_thai).Text.Trim()))
            {
                Filter_MA_VV += " AND status = '" + (this.txtTrang_thai).Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty((this.txtNgay_ct1).Value.ToString().Trim()))
            {
                // Both date bounds are compared as compact yyyyMMdd text against ngay_vv1.
                Filter_MA_VV += " AND ngay_vv1 >= '" + string.Format("{0:yyyyMMdd}", (this.txtNgay_ct1).Value) + "'";
            }
            if (!string.IsNullOrEmpty((this.txtNgay_ct2).Value.ToString().Trim()))
            {
                Filter_MA_VV += " AND ngay_vv1 <= '" + string.Format("{0:yyyyMMdd}", (this.txtNgay_ct2).Value) + "'";
            }

            // The grid's SQL must be generated before arrStrFilter is read; only its first entry
            // is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    Filter_MA_VV += " and " + GridSearch.arrStrFilter[0];
                }
            }
            // Still equal to the starting literal means no project condition was given, so the
            // EXISTS clause is left out.
            if (Filter_MA_VV != "1=1")
                Filter1 += " AND EXISTS(SELECT ma_vv FROM dmvv b WHERE " + Filter_MA_VV + " AND a.ma_vv = b.ma_vv)";
            return Filter1;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            try
            {
                // The checks run in order: both values valid, both present, then from not after
                // to. The first failure shows a message and focuses its box, and no query runs.
                if (!txtNgay_ct1.IsValueValid)
                {
                    ExMessageBox.Show(3700, StartupBase.SysObj, "Ngày lọc dự án không hợp lệ!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct1.Focus();
                }
                else if (!txtNgay_ct2.IsValueValid)
                {
                    ExMessageBox.Show(3705, StartupBase.SysObj, "Ngày lọc dự án không hợp lệ!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct2.Focus();
                }
                else if (txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3710, StartupBase.SysObj, "Ngày lọc dự án không hợp lệ!", "",
                               MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct1.Focus();
                }
                else if (txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3715, StartupBase.SysObj, "Ngày lọc dự án không hợp lệ!", "",
                               MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgay_ct2.Focus();
                }
                else if (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
                {
                    ExMessageBox.Show(3725, StartupBase.SysObj, "Ngày lọc dự án không hợp lệ!", "",
                               MessageBoxButton.OK, MessageBoxImage.Information);
                    this.txtNgay_ct2.Focus();
                }
                else
                {

                    // tbInfo is static and outlives the form's OKs, so its columns are added only
                    // once; a second add of the same name would throw.
                    if (this.isFirstLoad == true)
                    {
                        StartUp.tbInfo.Columns.Add("ngay_ct1");
                        StartUp.tbInfo.Columns.Add("ngay_ct2");
                    }
                    StartUp.tbInfo.Rows.Clear();
                    StartUp.tbInfo.Rows.Add(new object[] { txtNgay_ct1.Text,txtNgay_ct2.Text});
                    
                    string Filter = GetFilter();
                    // Hidden rather than closed so Ctrl+L in the browse can show it again.
                    this.Hide();

                    bool ChiTiet = true;
                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        ChiTiet = false;

                    // On first load this call blocks until the browse window closes.
                    StartUp.CallGridVouchers(this.isFirstLoad, GetFilter());
                }
            }
            catch (Exception ex)
            {

                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the looked-up project's name from ten_vv when the language is "V", otherwise from
        /// ten_vv2. The label is cleared when the code is empty or has no matching row.
        /// </summary>
        private void txtMa_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()) && txtMa_vv.RowResult != null)
            {         
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenMa_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    lblTenMa_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                }

            }
            else lblTenMa_vv.Text = "";
        }
    }
}
