/*
 * A filter dialog collects a date range, debit and credit accounts, voucher number bounds, and
 * customer, ma_qs and unit codes, then hands them to StartUp. On OK it validates the dates and
 * builds a SQL WHERE fragment from the other fields and GridSearch. It then stores the date texts
 * in StartUp.dtInfo, hides itself and calls StartUp.QueryData. Lookup boxes fill their name labels
 * from RowResult, using the primary name column when the language option is "V" and the "2" column
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmReport4;

namespace POBKTK1
    {
    public partial class FormLoc : FormFilter
        {
        
        /// <summary>
        /// Passed straight to StartUp.QueryData; nothing in this class changes it from true.
        /// </summary>
        public bool isFirstLoad = true;
        public string ma_gd;
        public FormLoc()
            {
            InitializeComponent();
            }

        /// <summary>
        /// SearchInit runs before the labels are filled so that RowResult reflects any preset
        /// customer or ma_qs code; if it is null the label is blanked.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
            {
            txtNgay_ct1.Focus();
            // GridSearch must be bound to the system object and table list before GetFilter calls
            // its SQL generation.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "ct00";
            txtMaKhach.SearchInit();
            txtMa_qs.SearchInit();
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            lblTen_qs.Text = txtMa_qs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
            }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
            {
            Close();

            }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows a message, focuses the
        /// offending date box and stops. The start date is checked first for a valid value, then
        /// for null or DBNull, and the end date the same way. Last, a start date later than the end
        /// date is rejected, for example day 15 against day 10. Equal dates pass.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
            {
            
            // Exact type comparison, so only a TextBoxAutoComplete itself qualifies. Its parent
            // control gets a chance to validate the pending entry, and OK is abandoned if it
            // refuses.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                var txtBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                if(txtBox.ParentControl != null)
                    {
                    if (!txtBox.ParentControl.CheckLostFocus())
                    return;
                    }
                }
            if(!txtNgay_ct1.IsValueValid) 
                {
                ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
                }
            if (!txtNgay_ct2.IsValueValid)
                {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
                }
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value)
                {
                ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
                }
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value)
                {
                ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
                }

            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
                }
            // Built while the form is still visible, from the current field values.
            String strFilter = GetFilter();

            txtNgay_ct1.ValueToDisplayTextConverter = txtNgay_ct1.ValueToDisplayTextConverter;
            // Cleared first so dtInfo always holds exactly one row with the two date display
            // texts.
            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(new object[] { txtNgay_ct1.Text, txtNgay_ct2.Text });
            // Hide keeps the window and its entered values, whereas a closed WPF window cannot be
            // shown again.
            Hide();
            StartUp.QueryData(isFirstLoad, (DateTime)txtNgay_ct1.Value, (DateTime)txtNgay_ct2.Value, txtTk_no.Text.Trim(), txtTk_co.Text.Trim(), strFilter);


            }

        /// <summary>
        /// Starts from " 1=1 " so every condition can be appended uniformly with " and ".
        /// Ma_ct_list is comma-separated, and a leading "#" turns inclusion into exclusion. For
        /// example, "A,B" gives ma_ct IN ('A','B') and "#A" gives ma_ct NOT IN ('A').
        /// </summary>
        public string GetFilter()
            {
            var length_so_ct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            String strFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(StartUp.Ma_ct_list))
                {
                if (StartUp.Ma_ct_list.StartsWith("#")) strFilter += " and ma_ct NOT IN ('" + StartUp.Ma_ct_list.Substring(1).Replace(",", "','") + "')";
                else strFilter += " and ma_ct IN ('" + StartUp.Ma_ct_list.Replace(",", "','") + "')";
                }
            if(!string.IsNullOrEmpty(txtSoCtBatDau.Text))
                {
                // The trimmed number is left-padded with spaces to the so_ct field length, so the
                // string comparison works at that width. With length 6, "12" becomes four spaces
                // then "12". Single quotes are doubled to stay inside the literal. Text of only
                // spaces passes the emptiness test and becomes all spaces.
                strFilter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft( length_so_ct, ' ').Replace("'", "''") + "'";             
                }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
                {
                strFilter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(length_so_ct, ' ').Replace("'", "''") + "'";
                }
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                {
                // Trailing % makes this a prefix match on the typed code.
                strFilter += " and ma_kh LIKE '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
                }
            if(!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                {
                strFilter += " and ma_qs like '" + txtMa_qs.Text.Trim().Replace("'", "''") + "%'";
                }
           if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                {
                strFilter+=" and ma_dvcs LIKE '"+txtma_dvcs.Text.Trim().Replace("'", "''")+ "%'"; 
                }

            // GridSearch regenerates its filter array. Only element 0 is appended, and only when
            // it is non-empty.
            GridSearch._GenerateSQLString();

            if (GridSearch.arrStrFilter != null)
                {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    {
                    strFilter += " and " + GridSearch.arrStrFilter[0];
                    }
                }

            return strFilter;
            }

        /// <summary>
        /// Quotes a value as a SQL literal by type name. Strings have single quotes doubled,
        /// DateTime becomes an eight-digit year-month-day string, and anything else uses its
        /// default string form inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
            {
            string sqlvalue = "";

            switch (ValueType.ToString())
                {
                case "System.String":
                    {
                    sqlvalue = String.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                    }
                case "System.DateTime":
                    {
                    sqlvalue = String.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                    }
                default:
                    {
                    sqlvalue = String.Format("'{0}'", value);
                    break;
                    }
                }
            return sqlvalue;
            }
       
        /// <summary>
        /// Uses StartupBase.M_LAN to pick the name column; no matched row clears the label.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
            {
            if (txtMaKhach.RowResult != null)
                {
                lblTenKhach.Text = StartupBase.M_LAN == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            else
                {
                lblTenKhach.Text = "";
                }
            }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
            {
            if (e.Key.Equals(Key.Escape))
                Close();
            
            }

        /// <summary>
        /// Empty text clears the label, but non-empty text with no RowResult leaves the previous
        /// name in place.
        /// </summary>
        private void txtMa_qs_LostFocus(object sender, RoutedEventArgs e)
            {
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
                {
                if (txtMa_qs.RowResult != null)
                    {
                    if (StartupBase.M_LAN == "V") lblTen_qs.Text = txtMa_qs.RowResult["ten_qs"].ToString(); else lblTen_qs.Text = txtMa_qs.RowResult["ten_qs2"].ToString();
                    }

                }
            else
                {
                lblTen_qs.Text = string.Empty;
                }
            }

        /// <summary>
        /// Runs on preview lost focus, so the account name updates before focus moves on; no match
        /// blanks it.
        /// </summary>
        private void txtTk_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
            lblTen_tk_co.Text = txtTk_co.RowResult == null ? "" : txtTk_co.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            }

        private void txtTk_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
            {
            lblTen_tk_no.Text = txtTk_no.RowResult == null ? "" : txtTk_no.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            }
        }
    }
