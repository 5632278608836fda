/*
 * A WPF filter dialog gathers a date range, a required account, an optional customer or supplier
 * code, a unit code, a report type and a template choice, then hands them to StartUp to build the
 * report. On load it sets label text from the menu id and language, resolves names for any preset
 * account or customer code, and restores the last report type. The two lost-focus handlers keep
 * the cached name fields in step with the code lookups. On OK the input is checked in a fixed
 * order; if it passes, a one-row "tbInfo" header table is rebuilt in StartUp.DataSourceReport, the
 * form is hidden and CallGridVouchers runs.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;

namespace ARSO2MKH
{
    public partial class FrmLoc : SmReport4.FormFilter
    {
        /// <summary>
        /// Names in both languages from the last successful lookup, kept regardless of M_LAN so the
        /// header table can carry both; they are reset to empty when a lookup finds no row.
        /// </summary>
        private string ten_kh;
        private string ten_kh2;
        private string ten_tk;
        private string ten_tk2;

        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Only menu "04.03.17" labels the code as a customer; every other menu labels it as a
            // supplier.
            if (StartupBase.Menu_Id.Equals("04.03.17"))
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblCustomer.Text = "Mã khách";
                else lblCustomer.Text = "Cust. code";
            }
            else
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblCustomer.Text = "Mã ncc";
                    // The period-detail hint is rewritten only in the Vietnamese supplier branch;
                    // the other branches leave its existing text.
                    lblDetailPS.Text = "1 - Chỉ lên mã ncc có ps trong kỳ, 2 - Lên tất";
                }
                else lblCustomer.Text = "Supplier code";
            }

            // SearchInit looks up a code already present in the box so RowResult can supply its
            // names; an empty box just clears the name label.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                    ten_tk = txtAccount.RowResult["ten_tk"].ToString();
                    ten_tk2 = txtAccount.RowResult["ten_tk2"].ToString();
                }
                else ten_tk2 = ten_tk = lblNameAccount.Text = "";
            }
            else
            {
                lblNameAccount.Text = "";
            }

            // There is no else branch here, so an empty customer box leaves lblNameCustomer and
            // the ten_kh fields as they were.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                    ten_kh = txtCustomer.RowResult["ten_kh"].ToString();
                    ten_kh2 = txtCustomer.RowResult["ten_kh2"].ToString();
                }
                else ten_kh2 = ten_kh = lblNameCustomer.Text = "";
            }

            // Restores the report type that the OK handler stores in StartUp.Loai_bc, so reopening
            // the form shows the last choice.
            txtPS.Text = StartUp.Loai_bc;
            GridSearch.tableList = "v_ARSO2M";

            txtAccount.IsFocus = true;
        }

        /// <summary>
        /// Copies both name columns from the lookup row when the box holds a code that matched;
        /// text with no matching row clears the label and both cached names.
        /// </summary>
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
                ten_tk = txtAccount.RowResult["ten_tk"].ToString();
                ten_tk2 = txtAccount.RowResult["ten_tk2"].ToString();
            }
            else ten_tk2 = ten_tk = lblNameAccount.Text = "";
        }

        /// <summary>
        /// Same logic as the account handler, for the customer or supplier code and the ten_kh
        /// fields.
        /// </summary>
        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
                ten_kh = txtCustomer.RowResult["ten_kh"].ToString();
                ten_kh2 = txtCustomer.RowResult["ten_kh2"].ToString();
            }
            else ten_kh2 = ten_kh = lblNameCustomer.Text = "";
        }

        /// <summary>
        /// Each failed check shows its own message code, focuses the field at fault and returns
        /// with the form still open, so later checks never see bad input.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2200, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2205, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The DBNull and null checks must come before the comparison below, which casts
                // both values to DateTime.
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2210, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2215, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Only a start later than the end is rejected; equal dates pass, e.g. the 5th to
                // the 5th is a one-day range.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2225, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }

                // The account is required, while the customer code may stay empty and is passed
                // through as "".
                if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(2230, "Chưa vào tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }

                if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(2235, "Tài khoản công nợ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }

                if (string.IsNullOrEmpty(txtPS.Text.Trim()))
                {
                    ExMessageBox.Show(2342, "Chưa chọn loại báo cáo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPS.Focus();
                    return;
                }

                // This refreshes the customer lookup, but the ten_kh fields are not re-read here,
                // so the header row carries the names from the last load or lost-focus update.
                txtCustomer.SearchInit();
                // Clearing every table first means the report data source holds only this fresh
                // header table when the grid is built.
                StartUp.DataSourceReport.Tables.Clear();
                DataTable dt = new DataTable("tbInfo") {
                                                           Columns = {
                                                                         "StartDateTime",
                                                                         "EndDateTime",
                                                                         "tk",
                                                                         "ten_tk",
                                                                         "ten_tk2",
                                                                         "ma_kh",
                                                                         "ten_kh",
                                                                         "ten_kh2",
                                                                         "Ma_nt0",
                                                                         "ma_so_thue",
                                                                         "dia_chi_kh",
                                                                         "dia_chi",
                                                                         "dien_thoai",
                                                                     }
                                                       };
                // Eleven values fill the first eleven of the thirteen columns; dia_chi and
                // dien_thoai keep their default. The dates are stored as the boxes' display text,
                // not as DateTime values.
                dt.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text,
                            txtAccount.Text.Trim(), ten_tk, ten_tk2,
                            txtCustomer.Text.Trim(), ten_kh, ten_kh2,
                            StartupBase.SysObj.GetOption("M_MA_NT0").ToString(),
                            "", "");
                StartUp.DataSourceReport.Tables.Add(dt);

                bool isSum;
                // Value "1" selects the detail layout (isSum false); any other value selects the
                // summary layout, and a null Value throws into the catch below.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    isSum = false;
                else isSum = true;

                // The form is hidden rather than closed, so its field values and cached names
                // remain for the next time it is shown.
                Hide();

                // Stored before the grid call so the next Form_Loaded restores this report type.
                StartUp.Loai_bc = txtPS.Text.Trim();
                StartUp.CallGridVouchers(isFirstLoad, txtAccount.Text.Trim(), txtCustomer.Text.Trim(), lblNameCustomer.Text.Trim(),
                    txtma_dvcs.Text.Trim(), TxtStartDateTime.Value, TxtEndDateTime.Value, isSum);
            }
            catch (Exception ex)
            {
                // Any exception is logged here; if it came from CallGridVouchers, the form is
                // already hidden.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
