/*
 * Drives a filter dialog that collects a date range, a voucher-number range, a unit-code prefix,
 * an invoice type and a status. It builds a SQL WHERE fragment from these fields and the search
 * grid and hands the result to StartUp.LoadData. On load it defaults the status to "*" and points
 * the search grid at "v_ct70". It then defers ReloadFilter so that the grid's "ma_ct" row exists
 * before its lookup is narrowed. GetFilter also sets ma_ct_filter as a side effect, so it must run
 * before ma_ct_filter is read in btnNhan_Click.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using JalroTra.ControlLib;
using SmReport;
using System.Windows.Threading;
using Infragistics.Windows.Controls;


namespace INBKDCTT
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc
    {

        #region Property
        public string ma_ct_filter = "";
        #endregion

        public FormLoc()
        {
            InitializeComponent();
        }

        public bool isFirstLoad = true;
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtTrangThai.Value = "*";
            TxtStartDateTime.Focus ();
            GridSearch.tableList = "v_ct70";
            // Background priority lets the grid finish building its records. ReloadFilter searches
            // those records and would find nothing earlier.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ReloadFilter();
                }));
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {

            // M_DVCS is saved before validation, so it is updated even when validation fails.
            StartUp.M_DVCS = txtMaDVCS.Text.Trim ();
            if (CheckValid() == false) return;
            
            var strSqlFilter = GetFilter();  
            // A default DateTime means the editor holds no date. In that case the stored StartDate
            // is kept.
            if (TxtStartDateTime.dValue != new DateTime())
            {
                StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
            }

            if (TxtEndDateTime.dValue != new DateTime())
            {
                StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
            }
            Hide();

            // int.Parse requires both the report-template and invoice-type values to be numeric.
            // The LostFocus handler below fills in a default invoice type of 1 when the field is
            // empty.
            StartUp.LoadData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, strSqlFilter, ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()), int.Parse(txtloai_hd.Value.ToString()), txtTrangThai.Text);

        }

        private bool CheckValid()
        {
            // Each date check runs only while valid is still true, so the user sees just the first
            // date problem. The status check is not gated and can add a second message.
            bool valid = true;

            if (valid && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                valid = false;
                TxtStartDateTime.Focus();
            }
            if (valid && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                valid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            if (valid && (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                valid = false;
                TxtEndDateTime.Focus();
            }
            if (valid && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                valid = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }
            if (valid && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                valid = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }
            if(string.IsNullOrEmpty(txtTrangThai.Value.ToString()))
            {
                ExMessageBox.Show(102, "Chưa vào tình trạng hóa đơn!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                valid = false;
                txtTrangThai.Focus();
            }
            return valid;
        }
        public string GetFilter()
        {
            int len_so_ct = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            #region Filter setting
            // " 1=1 " gives every later clause a base it can start with " and ".
            var strsql = " 1=1 ";

            if (!string.IsNullOrEmpty(TxtStartDateTime.Text)) strsql += " and ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof (DateTime));
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text)) strsql += " and ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof (DateTime));

            // Voucher numbers are padded on the left to the column length so they compare like the
            // stored right-aligned values. With a length of 8, "123" becomes five spaces followed
            // by "123". Quotes are doubled after padding.
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                strsql += " and isnull(so_ct,'') >= '" +
                          txtSoCtBatDau.Text.Trim().PadLeft(len_so_ct, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                strsql += " and isnull(so_ct,'') <= '" +
                          txtSoCtKetThuc.Text.Trim().PadLeft(len_so_ct, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) strsql += " AND ma_dvcs Like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            #endregion

            ma_ct_filter = "";
            // ma_ct_filter is set only when the search grid's "ma_ct" value exactly matches one of
            // the comma-separated entries in DS_MA_CT_SDHD. For example, with the list "PXD,PXV"
            // and value "PXV", ma_ct_filter becomes "PXV".
            if (GridSearch.GrdSearch != null && GridSearch.GrdSearch.DataSource != null)
            {
                var dataview = GridSearch.GrdSearch.DataSource as DataView;
                var drv2 = dataview.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "ma_ct");
                
                if (drv2 != null)
                {
                    string[] ma_ct = StartUp.DS_MA_CT_SDHD.Split(',');
                    string val_ma_ct = drv2["giatri1"].ToString().Trim();
                    if (!string.IsNullOrEmpty(val_ma_ct) && ma_ct.Any(x => x == val_ma_ct))
                        ma_ct_filter = val_ma_ct;
                }

            }

            // arrStrFilter is read right after this call, so the user-defined grid conditions must
            // be generated first.
            GridSearch._GenerateSQLString();

            #region Search user define
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strsql += " and " + GridSearch.arrStrFilter[0];
                }
            }

            #endregion
            return strsql;
        }
        /// <summary>
        /// DateTime values become quoted eight-digit text, year then month then day. Strings are
        /// quoted with embedded quotes doubled. Other values are quoted through their ToString.
        /// </summary>
        public string ConvertDataToSql(Object value, Type ValueType)
        {
            string ValueSql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    ValueSql = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    ValueSql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    ValueSql = string.Format("'{0}'", value);
                    break;
            }
            return ValueSql;
        }

        private void txtloai_hd_LostFocus(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(txtloai_hd.Text)) txtloai_hd.Value = 1;
        }
        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(txtTrangThai.Text.Trim())) txtTrangThai.Value =  "*";
        }
        /// <summary>
        /// Narrows the auto-complete list of the "ma_ct" grid cell. Invoice type "1" also allows
        /// PX7, and any other type allows only the three PX codes. Any exception is swallowed,
        /// which leaves the lookup unfiltered.
        /// </summary>
        private void ReloadFilter()
        {
            try
            {
                string loai_hd = txtloai_hd.Text.Trim();
                var drv = GridSearch.GrdSearch.Records.Cast<DataRecord>().Where(x => (x.DataItem as DataRowView)["column_id"].ToString().Trim() == "ma_ct").ToArray();
                if (drv.Length > 0)
                {
                    var cvp = CellValuePresenter.FromCell(drv[0].Cells["giatri1"]);

                    var dtauto = ControlFunction.GetAutoCompleteControl(cvp.Editor as ControlHostEditor);
                    if (dtauto != null)
                    {
                        switch (loai_hd)
                        {
                            case "1":
                                dtauto.Filter = " ma_ct in ('PXD','PXV','PXE','PX7')";
                                break;
                            default:
                                dtauto.Filter = " ma_ct in ('PXD','PXV','PXE')";
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
