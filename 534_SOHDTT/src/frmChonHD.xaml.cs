/*
 * Invoice-picking dialog: the user enters a date range and a customer code, and the invoice lookup
 * txtSoTt lists only rows for that customer and range with status 2, the current unit M_ma_dvcs,
 * and the caller's extra condition strFilter. The lookup's filter is rebuilt when the customer
 * lookup loses focus and again when the invoice lookup gets focus, so later edits to dates or
 * customer are picked up. OK validates every input in a fixed order and only then hands back the
 * chosen invoice row in drRes with DialogResult true.
 */
using System.Data.SqlClient;
using JalroTra;
using LordeVik;
using SmDefine;
using SysLib;
using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Windows.Threading;
using SmReport;
using LorlaNor;

namespace SOHDTT
{
    public partial class frmChonHD : FormFilter
    {
        /// <summary>
        /// Selected invoice row; it stays null unless every check in GrdDetail_OnOk passes.
        /// </summary>
        public System.Data.DataRow drRes = null;
        /// <summary>
        /// Caller-supplied condition placed as {3} in the lookup filter and joined with "and", so
        /// it must be a complete boolean SQL expression on its own.
        /// </summary>
        public string strFilter = string.Empty;

        /// <summary>
        /// strFilter is kept for the filter builders, and BindingSysObj is handed to both lookups
        /// later in Loaded.
        /// </summary>
        public frmChonHD(string strFilter)
        {
            InitializeComponent();
            this.strFilter = strFilter;
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
          Title=  StartupBase.M_LAN.Equals("V")?"Chon hoa don":"Select invoice";
        }

        /// <summary>
        /// The name label shows ten_kh when M_LAN is "V" and ten_kh2 otherwise, and is cleared when
        /// the code matched no row; the invoice list id and filter are then rebuilt for the current
        /// customer.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
                lblTenKhach.Text = (StartupBase.M_LAN.Equals("V")) ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = string.Empty;

            txtSoTt.ListID = "hddt" + StartUp.tableNum;

            // Customer code, both dates and the unit go through ConvertDataToSql; the customer
            // text is used untrimmed here and no wildcard is added to the like.
            txtSoTt.Filter = string.Format("ma_kh like {0} and (ngay_ct between {1} and {2}) and [status] = 2 and {3} and ma_dvcs = {4}",
                 StartUp.ConvertDataToSql(txtMaKhach.Text, typeof(string)),
                 StartUp.ConvertDataToSql(txtNgayCt1.Value, typeof(DateTime)),
                    StartUp.ConvertDataToSql(txtNgayCt2.Value, typeof(DateTime)), strFilter,
                    StartUp.ConvertDataToSql(StartupBase.SysObj.M_ma_dvcs, typeof(string)));
        }

        /// <summary>
        /// Both lookups get SysObj before SearchInit, then the customer handler is called directly
        /// to fill the label and build an initial invoice filter.
        /// </summary>
        private void ChonHD_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaKhach.SysObj = BindingSysObj;
            txtSoTt.SysObj = BindingSysObj;
            txtMaKhach.SearchInit();
            txtSoTt.SearchInit();
            txtMaKhach_LostFocus(txtMaKhach, null);
            txtSoTt_PreviewLostFocus(txtSoTt, null);

            // Focus is queued at Background priority so it is applied after loading finishes,
            // leaving the cursor in the start date.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                        {
                            this.txtNgayCt1.Focus();
                        })
                        );
        }

        /// <summary>
        /// Stops invoice entry while no customer code is entered by sending focus back to the
        /// customer lookup; otherwise refreshes the filter with the trimmed code.
        /// </summary>
        private void txtSoTt_GotFocus(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(txtMaKhach.Text) == true)
            {
                ExMessageBox.Show(100, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Thông báo",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
            
            }
            else if (string.IsNullOrEmpty(txtMaKhach.Text) == true)
            {
                ExMessageBox.Show(100, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Thông báo",
                               MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
            }
            else
            {
              

                // PreviewGotFocus runs before GotFocus, so this filter replaces the one just built
                // there; here the code is trimmed and must match the customer code as entered.
                txtSoTt.Filter = string.Format("ma_kh like {0} and (ngay_ct between {1} and {2}) and [status] = 2 and {3} and ma_dvcs = {4}",
                    StartUp.ConvertDataToSql(txtMaKhach.Text.Trim(), typeof(string)),
                    StartUp.ConvertDataToSql(txtNgayCt1.Value, typeof(DateTime)),
                    StartUp.ConvertDataToSql(txtNgayCt2.Value, typeof(DateTime)), strFilter,
                    StartUp.ConvertDataToSql(StartupBase.SysObj.M_ma_dvcs, typeof(string)));
                txtSoTt.IsFocus = false;
            }

        }

        /// <summary>
        /// Checks run in order: start date present and valid, end date present and valid, start not
        /// after end, customer present and accepted by CheckLostFocus, invoice present and
        /// accepted; the first failure shows a message, moves focus and ends the handler.
        /// </summary>
        private void GrdDetail_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNgayCt1.Text) == true)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCt1.Focus();
            }
            else if (txtNgayCt1.IsValueValid == false)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCt1.Focus();
                txtNgayCt1.SelectAll();
            }
            else if (string.IsNullOrEmpty(txtNgayCt2.Text) == true)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCt2.Focus();
            }
            else if (txtNgayCt2.IsValueValid == false)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCt2.Focus();
                txtNgayCt2.SelectAll();
            }
            else if ((DateTime)txtNgayCt1.Value > (DateTime)txtNgayCt2.Value)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgayCt2.Focus();
            }
            else if (string.IsNullOrEmpty(txtMaKhach.Text) == true)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Thông báo",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
            }
            else if (txtMaKhach.CheckLostFocus() == false)
            {
                ExMessageBox.Show(151, StartupBase.SysObj, "Mã khách hàng không hợp lệ!", "Thông báo",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                // Focus is queued on the dispatcher so it is set after the message box has closed
                // and the current event handling is over.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                    new Action(() => { this.txtMaKhach.IsFocus = true; }
                        ));
            }
            else if (string.IsNullOrEmpty(txtSoTt.Text) == true)
            {
                ExMessageBox.Show(210, StartupBase.SysObj, "Chưa vào số hóa đơn!", "Thông báo",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                txtSoTt.IsFocus = true;
            }
            else if ((string.IsNullOrEmpty(txtSoTt.Text) == true) || (txtSoTt.CheckLostFocus() == false))
            {
                ExMessageBox.Show(115, StartupBase.SysObj, "Số hóa đơn không hợp lệ!", "",
                                 MessageBoxButton.OK, MessageBoxImage.Information);
                txtSoTt.IsFocus = true;
            }
           
            else
            {
                // The result comes from the invoice lookup's matched row, which CheckLostFocus
                // accepted just above.
                drRes = txtSoTt.RowResult;
                this.DialogResult = true;
            }

        }

        private void txtSoTt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Builds the filter from the current dates and customer text just before the invoice
        /// lookup takes focus, so date changes made after the customer lookup lost focus are
        /// included.
        /// </summary>
        private void txtSoTt_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtSoTt.Filter = string.Format("ma_kh like {0} and (ngay_ct between {1} and {2}) and [status] = 2 and {3} and ma_dvcs = {4}",
                StartUp.ConvertDataToSql(txtMaKhach.Text, typeof(string)),
                StartUp.ConvertDataToSql(txtNgayCt1.Value, typeof(DateTime)),
                 StartUp.ConvertDataToSql(txtNgayCt2.Value, typeof(DateTime)), strFilter,
                 StartUp.ConvertDataToSql(StartupBase.SysObj.M_ma_dvcs, typeof(string)));
        }

        private void txtSoTt_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

    }
}
