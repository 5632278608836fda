/*
 * Filter window for a stock-by-lot report. On OK it first checks the date range. It then rebuilds
 * a one-row "tbInfo" table of header values in StartUp.DataSourceReport and builds two SQL WHERE
 * fragments from the input boxes and the extra conditions in the search grid. Finally it hides
 * itself and hands everything to StartUp.QueryData. Lookup boxes fill their name labels on focus
 * loss, reading the primary-language column when StartupBase.M_LAN is "V" and the "2" column
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using SmReport;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;

namespace Inlotcd1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// When false, OnOk removes the existing "tbInfo" table before adding a new one; the value
        /// is also passed on to StartUp.QueryData.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kho.SearchInit();
            txtMa_vt.SearchInit();
            // SearchInit runs first so a preset code already has a RowResult; with no match the
            // name box is left empty.
            txtten_kho.Text = txtMa_kho.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
            txtTen_vt.Text = txtMa_vt.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
            TxtStartDateTime.Focus();
            // Gives GridSearch the table list it needs to turn its grid rows into the SQL that
            // GetFilter later reads.
            GridSearch.tableList = StartUp.TableList;
        }
        /// <summary>
        /// Both fragments start as "1=1" so every condition can be appended uniformly as " AND
        /// ...". filter is the full condition. filterSD omits the ct_dc test and matches the unit
        /// through dmkho. Quotes are doubled, so a warehouse "K'1" becomes "AND ma_kho LIKE
        /// 'K''1'". Because LIKE is used, any % or _ the user types acts as a wildcard.
        /// </summary>
        public string GetFilter(out string filterSD)
        {
            string filter = "1=1";
            filterSD = "1=1";
            // Mã kho
            if (!string.IsNullOrEmpty(txtMa_kho.Text))
            {
                filter = filter + "  AND ma_kho LIKE '" + txtMa_kho.Text.Trim().Replace("'", "''") + "'";
                filterSD = filterSD + "  AND ma_kho LIKE '" + txtMa_kho.Text.Trim().Replace("'", "''") + "'";
            }
            //Lot tồn kho
            if (!string.IsNullOrEmpty(txtma_lot.Text.Trim()))
            {
                filter = filter + "  AND lot_nbr LIKE '" + txtma_lot.Text.Trim().Replace("'", "''") + "'";
                filterSD = filterSD + "  AND lot_nbr LIKE '" + txtma_lot.Text.Trim().Replace("'", "''") + "'";
            }
            //mã vật tư
            if (!string.IsNullOrEmpty(txtMa_vt.Text))
            {
                filter = filter + "  AND ma_vt LIKE '" + txtMa_vt.Text.Trim().Replace("'", "''") + "'";
                filterSD = filterSD + "  AND ma_vt LIKE '" + txtMa_vt.Text.Trim().Replace("'", "''") + "'";
            }
            // txtTinh_dc is set to "0" when the warehouse box is empty, so rows with ct_dc = 1 are
            // then excluded from filter only; filterSD is left unchanged.
            if (txtTinh_dc.Text.Trim() == "0")
            {
                filter = filter + "  AND ct_dc != 1";
            }
            // trạng thái vật tư tồn kho theo chứng từ
            if (txtVt_theo_doi_tk.Text.Trim() != "*")
            {
                filter = filter + " and vt_ton_kho like  '" + txtVt_theo_doi_tk.Text.Trim().Replace("'", "''") + "'";
                filterSD = filterSD + " and vt_ton_kho like  '" + txtVt_theo_doi_tk.Text.Trim().Replace("'", "''") + "'";
            }
            // Unit code is a prefix match (trailing %) and is not trimmed. filterSD has no unit
            // column of its own, so it keeps only warehouses whose dmkho unit matches.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                filter = filter + " and ma_dvcs like  '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
                filterSD = filterSD + " and ma_kho in (Select ma_kho From dmkho Where ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%') ";
            }

            // The grid SQL must be generated before arrStrFilter is read; only its first element
            // is used, and it is appended to both fragments.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                filter = filter + " and " + GridSearch.arrStrFilter[0];
                filterSD = filterSD + " and " + GridSearch.arrStrFilter[0];
            }
            return filter;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, each showing its own message code
        /// and focusing the offending date box. Both values are known to be non-null before the
        /// start &gt; end comparison casts them to DateTime.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                //kiểm tra dữ liệu lọc
                if (!this.TxtStartDateTime.IsValueValid)
                {
                    string mess = "Ngày lọc chứng từ không hợp lệ!";
                    ExMessageBox.Show(355, StartupBase.SysObj, mess, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    TxtStartDateTime.SelectAll();
                }
                else if (!this.TxtEndDateTime.IsValueValid)
                {
                    string mess = "Ngày lọc chứng từ không hợp lệ!";
                    ExMessageBox.Show(360, StartupBase.SysObj, mess, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else if (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value == System.DBNull.Value)
                {
                    string mess = "Ngày lọc chứng từ không hợp lệ!";
                    ExMessageBox.Show(365, StartupBase.SysObj, mess, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    TxtStartDateTime.SelectAll();
                }
                //ngày kết thúc bị NULL
                else if (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value == System.DBNull.Value)
                {
                    string mess = "Ngày lọc chứng từ không hợp lệ!";
                    ExMessageBox.Show(370, StartupBase.SysObj, mess, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else if ((DateTime)(this.TxtStartDateTime.Value) > (DateTime)(this.TxtEndDateTime.Value))
                {
                    string mess = "Ngày lọc chứng từ không hợp lệ!";
                    ExMessageBox.Show(380, StartupBase.SysObj, mess, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else
                {
                    //xoá bảng thông tin nếu không phải lần lọc đầu
                    if (!isFirstLoad)
                    {
                        // A DataSet rejects a second table with the same name, so the previous
                        // "tbInfo" must be removed before the new one is added.
                        StartUp.DataSourceReport.Tables.Remove("tbInfo");
                    }
                    DataTable tbInfo = new DataTable("tbInfo");
                    // Column order must match the object array added at the row below.
                    tbInfo.Columns.Add("StartDateTime");//0
                    tbInfo.Columns.Add("EndDateTime");//1
                    tbInfo.Columns.Add("Ma_nt0");//2
                    tbInfo.Columns.Add("Ma_Kho");//3
                    tbInfo.Columns.Add("Ten_Kho");//4
                    // thêm mã tài khoản báo cáo
                    tbInfo.Columns.Add("tk_vt_dmvt", typeof(string));
                    tbInfo.Columns.Add("ten_tk_vt_dmvt", typeof(string));
                    tbInfo.Columns.Add("ten_tk_vt_dmvt2", typeof(string));

                    string ma_tk_vt = "";
                    string ten_tk_vt = "";
                    string ten_tk_vt2 = "";
                    // Looks through the search grid for the row whose column_id is "tk_vt_dmvt"
                    // and takes its giatri1 as the account code; if several rows match, the last
                    // one wins.
                    foreach (Record record in GridSearch.GrdSearch.Records)
                    {
                        DataRowView dataRowView = ((DataRecord)record).DataItem as DataRowView;
                        if (dataRowView["column_id"].ToString().Trim() == "tk_vt_dmvt")
                        {
                            ma_tk_vt = dataRowView["giatri1"].ToString().Trim();
                        }
                    }
                    if (!string.IsNullOrEmpty(ma_tk_vt))
                    {
                        SqlCommand cm = new SqlCommand();
                        // Parameterized lookup against the trimmed account code. Because it uses
                        // LIKE, a code with wildcards can match several accounts.
                        cm.CommandText = "SELECT ten_tk,ten_tk2 from dmtk where rtrim(tk) like @tk";
                        cm.Parameters.AddWithValue("@tk", ma_tk_vt);
                        DataSet ds = StartupBase.SysObj.ExcuteReader(cm);

                        // Names are filled only when exactly one account matches; zero or several
                        // matches leave them empty.
                        if (ds.Tables[0].Rows.Count == 1)
                        {
                            ten_tk_vt = ds.Tables[0].Rows[0]["ten_tk"].ToString().Trim();
                            ten_tk_vt2 = ds.Tables[0].Rows[0]["ten_tk2"].ToString().Trim();
                        }
                    }

                    // Currency comes from the "M_MA_NT0" system option; codes and names are taken
                    // as currently shown in the boxes.
                    tbInfo.Rows.Add(new Object[] { TxtStartDateTime.Text, TxtEndDateTime.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString(), txtMa_kho.Text.Trim().ToString(), txtten_kho.Text.Trim().ToString(),
                    ma_tk_vt,ten_tk_vt,ten_tk_vt2});
                    StartUp.DataSourceReport.Tables.Add(tbInfo);

                    string filterSD;
                    string filter = GetFilter(out filterSD);
                    //ẩn bảng lọc
                    this.Hide();
                    //gọi hàm truy vấn
                    bool isTonCuoiKyChiTiet = true;
                    // A template value of "1" selects the non-detailed closing-stock variant; any
                    // other value keeps the detailed one.
                    if (cbmau_bc.Value.ToString().Equals("1"))
                    {
                        isTonCuoiKyChiTiet = false;
                    }
                    StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, filterSD, txtType.Text, isTonCuoiKyChiTiet, 1);
                }
            }
            catch (Exception ex)
            {
                // Any exception in validation, table building or the query is handed to the error
                // log instead of propagating.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        private void txtma_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Sets the flag GetFilter reads to decide whether ct_dc = 1 rows are excluded: "1"
            // when a warehouse is entered, "0" when blank.
            txtTinh_dc.Text = txtMa_kho.Text.Trim() == "" ? "0" : "1";
            //phần lấy tên kho
            txtten_kho.Text = "";
            if (txtMa_kho.RowResult == null) return;
            txtten_kho.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
        }

        private void txtMa_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so an unmatched item code leaves the name empty.
            txtTen_vt.Text = "";
            if (txtMa_vt.RowResult == null) return;
            txtTen_vt.Text = StartupBase.M_LAN.Equals("V") ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied stock-status box is reset to "1" when it loses focus.
            if (string.IsNullOrEmpty((sender as MaskedTextBox).Text))
                (sender as MaskedTextBox).Value = "1";
        }

        private void txtMa_vt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire before txtma_lot exists, so the refresh is skipped then.
            if (txtma_lot == null) return;
            // Reuses the focus handler to keep the lot lookup tied to the item code as it is
            // typed.
            txtma_lot_PreviewGotFocus(null, null);
        }

        private void txtma_lot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Restricts the lot lookup to the current item, for example item A'B gives "ma_vt =
            // 'A''B'".
            txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtMa_vt.Text.Trim().Replace("'", "''"));
        }

        private void txtma_lot_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label is cleared only when the lot box is empty; a typed lot with no match
            // leaves the previous label unchanged.
            if (!string.IsNullOrEmpty(txtma_lot.Text))
            {
                if (txtma_lot.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                    else lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
                }
            }
            else lblTen_lot.Text = string.Empty;
        }
    }
}
