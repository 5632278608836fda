/*
 * Query dialog. On OK it checks the date range and the account, builds an SQL filter from the
 * advanced grid search and the unit code, and joins the chosen group values into a comma list. It
 * then hides itself and passes everything to StartUp.QueryData. Focus handlers fill the name
 * labels from the looked-up row, picking the column by the M_LAN option, and put back "1" in
 * emptied combos. The group handler shows the chosen group names. After load, the second date pair
 * is set to the first pair moved forward one year.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmReport;
using SmErrorLib;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace COTKTH2_SS
{
    public partial class FrmLoc : FormFilter
    {
        #region Khai báo Private

        /// <summary>
        /// Filled on load, but the handlers below read StartupBase.M_LAN instead.
        /// </summary>
        private string M_LAN;
        #endregion

        #region Khởi tạo

        /// <summary>
        /// Passed unchanged to QueryData; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Set on each OK to the comma-separated values of the chosen groups.
        /// </summary>
        public string ingroup = string.Empty;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;

            // Prefilled from the startup command's "parameter" entry before the form is shown.
            txtTkKoGT.Text = StartUp.CommandInfo["parameter"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //khởi tạo cho m_lan
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            #region Autocompletebox setup

            txtTkKoGT.SearchInit();
            #endregion

            #region Filter Setup

            // The advanced search runs over v_CT00; its first generated clause becomes the base of
            // the filter built on OK.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";

            #endregion

            TxtStartDateTime.Focus();

            // Queued at background priority, so it runs after higher-priority dispatcher work from
            // load. Example: 1 Jan 2023 to 31 Dec 2023 gives 1 Jan 2024 to 31 Dec 2024.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, 
                   new Action(() =>
                       {
                           txtCTTuNgayTruoc.Value = TxtStartDateTime.dValue.AddYears(1);
                           txtCTDenNgayTruoc.Value = TxtEndDateTime.dValue.AddYears(1);
                       }));
            
        }
        #endregion

        #region Function

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Kiểm tra ngày
                // Checks run in order and stop at the first failure, focusing that editor:
                // validity, then empty value, then start later than end.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3550, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }

                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(3560, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null )
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                // Equal dates pass; only a start later than the end is rejected.
                if((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                #endregion

                if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.Focus();
                    return;
                }

                bool isDetail = true;
                
                // Template value "1" clears isDetail; every other value leaves it true.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                   isDetail = false;

                int noCo = 1;
                // TryParse overwrites noCo even when it fails, leaving 0, so noCo stays 1 only
                // when the combo value parses as 1.
                Int32.TryParse(cbNoCo.Value.ToString(), out noCo);  

                string account = txtAccount.Text.Trim();
                string accountGT = txtTkKoGT.Text.Trim();
                
                // _GenerateSQLString must run first so arrStrFilter holds the current conditions.
                // A null first entry becomes 1=1 so the and-clause below can follow it.
                GridSearch._GenerateSQLString();
                string filter = GridSearch.arrStrFilter[0];

                if(filter == null)
                {
                    filter = " 1=1 ";
                }

                // Single quotes are doubled to keep the unit code inside its SQL literal, e.g. O'K
                // becomes 'O''K'.
                if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                    filter = filter + " and ma_dvcs = '" + txtMaDVCS.Text.Replace("'", "''") + "'" ;

                // The form is hidden, not closed, before the query runs.
                Hide();

                //--nhóm
                string indexnhom = txtNhom.GetListIndex();
                // GetListIndex gives the checked positions as a comma list. The loop walks from
                // the last item to the first, so values come out reversed: positions "0,2" over
                // items A,B,C give "C,A".
                string[] indexArr = indexnhom.Split(',');
                string index_nhom = "";
                for (int i = txtNhom.Items.Count - 1; i >= 0; i--)
                {
                    if (indexArr.Contains(i.ToString()))
                    {
                        index_nhom = index_nhom + (txtNhom.Items[i] as ExComboBoxDataItem).Value.ToString() + ",";
                    }
                }
                // Drops the trailing comma; with no group chosen the string stays empty.
                if (!string.IsNullOrEmpty(index_nhom))
                    index_nhom = index_nhom.Substring(0, index_nhom.Length - 1);
                // StartUp keeps the full filter, with the unit clause included.
                StartUp.filterMain = filter;
                ingroup = index_nhom;

                // Dates and combo values are passed as raw editor values; the sixth argument is an
                // empty string.
                StartUp.QueryData(isFirstLoad,
                    account,
                    cbTinhGT.Value,
                    accountGT,
                    noCo,
                    "",
                    txtMaBPHT.Text,
                    TxtStartDateTime.Value,
                    TxtEndDateTime.Value,
                    filter,
                    txtCTTuNgayTruoc.Value,
                    txtCTDenNgayTruoc.Value,
                    index_nhom,
                    isDetail
                    
                );
            }
            catch (Exception exc)
            {
                // Any exception is logged and the method returns. If it happens after Hide, the
                // form stays hidden.
                ErrorLog.CatchMessage(exc);
            }
        }
        
        /// <summary>
        /// Regenerates and returns the first filter clause as is, without the 1=1 substitution or
        /// unit clause that the OK handler adds.
        /// </summary>
        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            string filter = GridSearch.arrStrFilter[0];
            return filter;
        }
        #endregion
        
        #region even focus
        private void txtTkKoGT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_tk when the language is V and ten_tk2 otherwise. The label is cleared when
            // the box is empty or no row was matched.
            if (!string.IsNullOrEmpty(txtTkKoGT.Text.Trim()) && txtTkKoGT.RowResult !=null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk2"].ToString();
                }
            }
            else
                lblTenTkKoGT.Text = "";
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied cbNoCo is reset to "1" when focus leaves.
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim()))
                cbNoCo.Text = "1";
        }

        private void txtMaBPHT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same rule as the account label, using ten_bpht or ten_bpht2.
            if (!string.IsNullOrEmpty(txtMaBPHT.Text.Trim()) && txtMaBPHT.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenBPHT.Text = txtMaBPHT.RowResult["ten_bpht"].ToString();
                }
                else
                {
                    lblTenBPHT.Text = txtMaBPHT.RowResult["ten_bpht2"].ToString();
                }
            }
            else
                lblTenBPHT.Text = "";
        }

        private void cbTinhGT_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is reset to "1" on leaving.
            if (string.IsNullOrEmpty(cbTinhGT.Text.Trim()))
                cbTinhGT.Text = "1";
        }
        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The null check covers the handler firing during InitializeComponent before txtTkKoGT
            // is assigned. The box is enabled only when the choice is "1".
            if(txtTkKoGT != null) txtTkKoGT.IsEnabled = (cbTinhGT.Text == "1");
        }
        #endregion
        
        #region Nhóm

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {

            var indexnhom = txtNhom.GetListIndex();
            var indexArr = indexnhom.Split(',');
            var value1 = "";
           var value2 = "";
            
            // Walks items in order. The first chosen name keeps its case, later ones are
            // lowercased, each followed by ", ": Alpha and Beta give "Alpha, beta".
            for (int i = 0; i < txtNhom.Items.Count; i++)
            {
                if (indexArr.Contains(i.ToString()))
                {
                    var temValue1 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText.ToString();
                    var temValue2 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText2.ToString();
                    value1 += (string.IsNullOrEmpty(value1) ? temValue1 : temValue1.ToLower()) + ", ";
                    value2 += (string.IsNullOrEmpty(value2) ? temValue2 : temValue2.ToLower()) + ", ";
                }
            }
            // Removes the final ", " from each list.
            if (!string.IsNullOrEmpty(value1))
                value1 = value1.Substring(0, value1.Length - 2);
            if (!string.IsNullOrEmpty(value2))
                value2 = value2.Substring(0, value2.Length - 2);
            // Compares M_LAN to "V" exactly, without the trim and upper-casing that the focus
            // handlers use.
            tblNameKind.Text = StartupBase.M_LAN == "V" ? value1 : value2;
        }
        #endregion
    }
}
