using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using Microsoft.Win32;
using SmReport;
using SmErrorLib;
using SysLib;





// The filter window of FABCTSTH2, laid out as the first-commit window of this name
// (309_FXBCCCTH2 frmfilter, x:Name frmFABCTSTH2): the grouping columns are checked in txtNhom and
// the template is chosen in cbmau_bc.

namespace FABCTSTH2
{
    /// <summary>
    /// Interaction logic for frmFilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();

        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            DateTime today = new DateTime();
            today = DateTime.Now;
            txtNam.Text = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtKy.Text = StartupBase.SysObj.GetSysVar("M_THANG1").ToString();
            txtDaukyCuoiky.Text = "2";
            // Called by hand to fill lblKyDes. It parses txtNam.Text, so the year must be set
            // first.
            txtKy_LostFocus(null, null);
            txtNam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid() == true)
            {
                // The group list as 309's window builds it: item 0 (all) alone, or the checked
                // items' values joined by commas.
                var checkList = txtNhom.GetListIndex();
                if (string.IsNullOrEmpty(checkList))
                {
                    JalroTra.ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNhom.Focus();
                    txtNhom.IsDropDownOpen = true;
                    return;
                }
                string[] arr = checkList.Split(',');
                string group = "";
                if (arr.Contains("0"))
                    group = ((ExComboBoxDataItem)txtNhom.Items[0]).Value.ToString();
                else
                    group = string.Join(",", Enumerable.Range(1, txtNhom.Items.Count - 1).Where(i => arr.Contains(i.ToString())).Select(i => ((ExComboBoxDataItem)txtNhom.Items[i]).Value.ToString()).ToArray());

                int mau_bc = Convert.ToInt16(cbmau_bc.Value);

                // GetStringCondition can overwrite txtBpTS.Text from a department clause in the
                // grid filter, so it must run before CallReport reads txtBpTS.Text as an argument.
                this.Hide();
                string sWhere = GetStringCondition();
                // The period is saved to M_THANG1, which the Loaded handler reads as the default
                // period the next time the dialog opens.
                BindingSysObj.SetSysvar("M_THANG1", txtKy.Value);
                SmReport.Report.Properties["M_NAM"] = txtNam.Value;
                SmReport.Report.Properties["M_KY"] = txtKy.Value;
                StartUp.CallReport(isFirstLoad, txtNam.Value, txtKy.Value, txtDaukyCuoiky.Value, txtBpTS.Text.Trim(), group, sWhere, mau_bc);
            }
        }

        public string GetStringCondition()
        {
            string s = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // Quotes are doubled before the value goes into the SQL text. The trailing % makes
                // this a prefix match on the unit code.
                s += " and ma_dvcs Like '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            }
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {

                string sWhere = GridSearch.arrStrFilter[0];
                // The split on " AND" is case-sensitive, so a lowercase "and" does not split the
                // filter.
                string[] sKieuLocs = sWhere.Split(new string[] { " AND" }, System.StringSplitOptions.None);
                for (int i = 0; i < sKieuLocs.Length; i++)
                {
                    string s1 = sKieuLocs[i];
                    if (s1.Contains("ma_bpts "))
                    {
                        int position = s1.IndexOf("'");
                        // Takes the text after the first quote and drops the last two characters.
                        // For "ma_bpts like 'A01%'" the quote is at 13 and the length is 19, so
                        // Substring(14, 3) gives "A01".
                        string text = s1.Substring(position + 1, s1.Length - position - 3);
                        txtBpTS.Text = text;
                        // The clause is replaced with 1=1 rather than removed, so the join stays
                        // valid. The department is passed to CallReport separately.
                        sKieuLocs[i] = "1=1";
                    }

                }
                s += " and " + string.Join(" AND ", sKieuLocs);
                
            }
            return s;
        }


        # region HandleControl

        private bool CheckValid()
        {
            bool result = true;
            if (txtNam.Text.Trim() == "0" && result)
            {
                JalroTra.ExMessageBox.Show(245, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                result = false;
                txtNam.Focus();
            }
            else
                if ((Convert.ToInt16(txtNam.Value) < 1900 || Convert.ToInt16(txtNam.Value) > 2079))
                {
                    JalroTra.ExMessageBox.Show(250, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNam.Text = System.DateTime.Now.Year.ToString();
                    result = false;
                    txtNam.Focus();
                }
                else if ((Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12))
                {
                    JalroTra.ExMessageBox.Show(260, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtKy.Text = System.DateTime.Now.Month.ToString();
                    result = false;
                    txtKy.Focus();
                }
                else if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
                {
                    JalroTra.ExMessageBox.Show(265, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNam.Focus();
                    result = false;
                }
                return result;
        }


        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }

            // Only periods 1–12 refresh the date label. Other values leave the previous text in
            // place.
            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
            {
                DateTime ngay1, ngay2;
                ngay1 = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                ngay2 = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                lblKyDes.Text = string.Format("{0} -> {1}", ngay1.ToShortDateString(), ngay2.ToShortDateString());
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // DBNull is tested first so that Convert.ToInt32 never sees it. An empty, zero or
            // out-of-range year falls back to the current year.
            if (txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 || Convert.ToInt32(txtNam.Value) > 2079)
            {
                txtNam.Text = System.DateTime.Now.Year.ToString();
            }

        }
       
        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
        #endregion HandleControl

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtDaukyCuoiky_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty value falls back to "2", the same default set on load.
            if (string.IsNullOrEmpty(this.txtDaukyCuoiky.Text.Trim()))
                this.txtDaukyCuoiky.Text = "2";
        }

        private void txtDaukyCuoiky_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtDaukyCuoiky.SelectAll();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtBpTS.RowResult != null)
            {
                // Language "V" shows ten_bpts. Any other language shows ten_bpts2.
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    this.txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    this.txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();

            }
            else
                this.txtten_Bpts.Text = "";
        }

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // Item 0 (all) and the other items exclude each other, as in 309's window.
            if ((sender as Control).DataContext == txtNhom.Items[0])
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    (txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            else
            {
                (txtNhom.Items[0] as ExComboBoxDataItem).IsChecked = false;
            }
        }
    }
}
