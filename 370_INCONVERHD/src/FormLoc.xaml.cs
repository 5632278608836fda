/*
 * Shows a WPF filter dialog that collects a date range, document number range, customer, code,
 * unit list, user flag and grid search conditions. It validates them and turns them into a SQL
 * WHERE clause for StartUp.LoadData. On OK, CheckValid runs first. If it passes, GetFilter builds
 * the clause and, as a side effect, sets ma_ct_filter; the chosen dates are written into the first
 * row of StartUp.dtInfo, the form hides, and LoadData receives both filters. Pressing F11 in the
 * unit box opens a checklist read from dmdvcs, and the ticked unit codes are written back as a
 * comma-separated list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmReport;

namespace INCONVERHD
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        DataTable tbl = new DataTable();
        /// <summary>
        /// Reset to empty on every GetFilter call, then set to the last code from
        /// StartUp.DS_MA_CT_SDHD found in the grid search condition; passed to LoadData next to the
        /// main filter.
        /// </summary>
        public string ma_ct_filter = "";
        /// <summary>
        /// Passed unchanged to LoadData; nothing here ever sets it to false.
        /// </summary>
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            // Child controls below are given this same shared SysObj when the form loads.
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            
            object mTabGroupBoxStyle = (object)this.FindResource("TabGroupBoxStyle");

            DateTime d1 = DateTime.Now;

            this.txtMaKhach.SysObj = this.BindingSysObj;
            this.TxtStartDateTime.Focus();

            GridSearch.SysObj = this.BindingSysObj;
            // GridSearch must be bound to SysObj and its source view before GetFilter asks it to
            // generate SQL.
            GridSearch.tableList = "v_ct70";

            LorlaNor.SysFunc.LoadIcon(this);

            DateTime d2 = DateTime.Now;

            // After SearchInit, the customer name label uses ten_kh when the language is "V" and
            // ten_kh2 otherwise.
            txtMaKhach.SearchInit();

            if (this.txtMaKhach.RowResult != null)
                lblTenKhach.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
        }

        void cboMa_ct_OnValueChanged(object sender, System.Windows.RoutedEventArgs e)
        {      
            Control obj = (Control)e.OriginalSource;

            if (obj == null) return;

            ComboBoxMultiCheckingDataItem task = (ComboBoxMultiCheckingDataItem)obj.DataContext;
            if (task == null) {}

        }

        protected override bool IsEnterToPassObject(object sender)
        {
            return base.IsEnterToPassObject(sender);
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {

            // The unit code is stored before validation runs, so it is kept even when CheckValid
            // fails.
            StartUp.M_DVCS = txtMaDVCS.Text.Trim();

            if (CheckValid())
            {
                string tmpFilter = GetFilter();


                TxtStartDateTime.ValueToDisplayTextConverter = TxtStartDateTime.ValueToDisplayTextConverter;

                // A date is written only when the box holds one, and only its date part is stored.
                if (TxtStartDateTime.dValue != DateTime.MinValue)
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;

                if (TxtEndDateTime.dValue != DateTime.MinValue)
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;

                // The form is hidden rather than closed because its Closed handler shuts the whole
                // application down. The report template combo value must parse as an integer, or
                // int.Parse throws.
                this.Hide();
                StartUp.LoadData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, tmpFilter, ma_ct_filter, int.Parse(cbMauBaoCao2.Value.ToString()));
            }
        }

        /// <summary>
        /// Each check is guarded by retVal, so only the first failing field shows a message and
        /// takes focus. Later checks can then assume the earlier ones passed.
        /// </summary>
        private bool CheckValid()
        {
            bool retVal = true;
            // Ngay lọc chứng từ

            if (retVal && (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                retVal = false;
                TxtStartDateTime.Focus();
            }

            if (retVal && !this.TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                retVal = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            // Ngay lọc chứng từ
            if (retVal && (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                retVal = false;
                TxtEndDateTime.Focus();
            }
            if (retVal && !this.TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                retVal = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // The DateTime casts rely on both values having passed the checks above. Equal start
            // and end dates are accepted.
            if (retVal && (DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                retVal = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            // The customer code is checked through the lookup box's own CheckLostFocus test.
            if (retVal && !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, JalroTra.StartupBase.SysObj, "Mã khách không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                retVal = false;
                txtMaKhach.IsFocus = true;
            }

            return retVal;
        }
        /// <summary>
        /// The clause starts with "1=1" so every later condition can simply be appended with "and".
        /// Quotes in typed text are doubled before it is embedded in the SQL.
        /// </summary>
        public string GetFilter()
        {
            int nLengthSoCt = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string strAnd = "";

            strAnd += " 1=1 ";

            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                // ConvertDataToSql renders the date as a quoted yyyyMMdd literal.
                strAnd += " and ngay_ct >= " + this.ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                strAnd += " and ngay_ct <= " + this.ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(this.txtma_qs.Text))
            {
                // The code is matched with LIKE but without an added wildcard, so it matches
                // exactly unless the user types one.
                strAnd += " and ma_qs LIKE '" + this.txtma_qs.Text.Trim().Replace("'", "''") + "'";
            }

            // Số chứng từ bắt đầu
            if (!String.IsNullOrEmpty(this.txtSoCtBatDau.Text))
            {
                // Document numbers are left-padded with spaces to the so_ct field length so string
                // comparison ranks them like the stored values. For example, with length 10, "123"
                // becomes seven spaces followed by "123".
                strAnd += " and isnull(so_ct,'') >= '" + this.txtSoCtBatDau.Text.Trim().PadLeft(nLengthSoCt, ' ').Replace("'", "''") + "'";
            }

            // Số chứng từ kết thúc
            if (!String.IsNullOrEmpty(this.txtSoCtKetThuc.Text))
            {
                strAnd    += " and isnull(so_ct,'') <= '" + this.txtSoCtKetThuc.Text.Trim().PadLeft(nLengthSoCt, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
            {
                // The customer code is a prefix match because "%" is appended.
                strAnd += " and ma_kh Like '" + this.txtMaKhach.Text.Replace("'", "''") + "%'";
            }

            // Convert.ToInt16 turns a null value into 0, so an empty box applies no user
            // restriction; a value of 1 limits rows to the current user.
            if (Convert.ToInt16(txtNguoiSD.Value) == 1)
            {
                strAnd += " and [user_id] = " + StartUp.M_USER_ID;
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                string dvcsFilter = "";
                // Each comma-separated unit becomes a prefix LIKE, and the terms are joined with
                // OR. For example, "A,B" gives " AND (ma_dvcs Like 'A%' OR ma_dvcs Like 'B%')".
                // The parentheses keep the ORs from binding with the preceding ANDs, and items are
                // not trimmed.
                foreach (string dvcs in this.txtMaDVCS.Text.Split(','))
                    dvcsFilter += (dvcsFilter == "" ? "" : " OR ") + "ma_dvcs Like '" + dvcs.Replace("'", "''") + "%'";
                strAnd += " AND (" + dvcsFilter + ")";
            }

            ma_ct_filter = "";
            // arrStrFilter is read only after _GenerateSQLString has filled it, and only its first
            // element is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            { 
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strAnd += " and " + GridSearch.arrStrFilter[0];

                    string strText = StartUp.DS_MA_CT_SDHD;
                    // Chuỗi ký tự cần tách
                    // Dãy ký tự dùng để tách trong chuỗi
                    char[] charSeparators = new char[] { ','};
                    string[] result = strText.Split(charSeparators);
                    
                    // Each code in DS_MA_CT_SDHD is looked for in the exact form "ma_ct like
                    // N'%code%'"; when several match, the last one wins.
                    foreach (string item in result)
                    {
                        if (GridSearch.arrStrFilter[0].Contains(string.Format("ma_ct like N'%{0}%'", item)))
                            ma_ct_filter = item;
                    }

                }
            }
            return strAnd;
        }

        /// <summary>
        /// Strings get their quotes doubled, DateTime values become 'yyyyMMdd', and any other type
        /// is quoted via its default string form. A null string value would throw on Replace.
        /// </summary>
        public string ConvertDataToSql(object value, System.Type ValueType)
        {
            string strValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    {
                        strValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                        break;
                    }
                case "System.DateTime":
                    {
                        strValue = string.Format("'{0}'", ((System.DateTime)value).ToString("yyyyMMdd"));
                        break;
                    }
                default:
                    strValue = string.Format("'{0}'", value);
                    break;
            }
            return strValue;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // The label is refreshed from the lookup's selected row, or cleared when no row was
            // found.
            if (this.txtMaKhach.RowResult != null)
                lblTenKhach.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            else lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing here also raises Closed, which ends the application.
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();

        }

        private void txtMaDVCS_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare F11 opens the unit list; F11 with any modifier key is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F11)
            {
                OnF11();
            }
        }

        private void OnF11()
        {
            // Every unit is loaded with a tag column that starts as false; the handler stops if
            // the query returns nothing.
            DataSet ds0 = JalroTra.StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand("SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs"));

            if (ds0 == null || ds0.Tables.Count == 0) return;

            // Units already typed in the box are pre-ticked by exact code match, unlike the prefix
            // match used in GetFilter.
            string[] arr = txtMaDVCS.Text.Split(',');
            foreach(string val in arr) {
                DataRow[] rows = ds0.Tables[0].Select(string.Format("ma_dvcs = '{0}'", val.Replace("'", "''")));
                foreach(DataRow row in rows) row["tag"] = true;
            }

            frmDvcs frm = new frmDvcs();
            frm.GrdCt.DataSource = ds0.Tables[0].DefaultView;
            // The dialog gets an English title whenever the language is not "V".
            if (StartupBase.M_LAN != "V")
                frm.Title = "Unit list";

            if (frm.ShowDialog() == true)
            {
                // Only rows ticked in the dialog are collected and joined with commas, replacing
                // the box's previous text; cancelling leaves the text unchanged.
                DataRow[] arrDataRow = ds0.Tables[0].Select("tag = 1");

                string strDvcs = "";

                foreach (DataRow dr in arrDataRow)
                {
                    strDvcs += (strDvcs == "" ? "" : ",") + dr["ma_dvcs"].ToString().Trim();

                }
                txtMaDVCS.Text = strDvcs;
            
            }
        }

        private void txtNguoiSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty user box falls back to 1, which makes GetFilter restrict rows to the
            // current user.
            if (string.IsNullOrEmpty(txtNguoiSD.Text))
                txtNguoiSD.Value = 1;
        }

        private void txtTrangThai_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            // The name label is updated only when the code box has text; when the box is empty the
            // label keeps its previous value.
            if (!string.IsNullOrEmpty(this.txtma_qs.Text))
            {
                if (this.txtma_qs.RowResult != null)
                    lblten_qs.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtma_qs.RowResult["ten_qs"].ToString() : this.txtma_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
        }

    }    
}
