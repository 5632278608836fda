using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Linq;
using JalroTra;

namespace COPHITH1_TG
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        public string StrKey_gt = "";
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtSoKyBaoCao.Text = "4";
            txtPS.Text = "1";
            cbTinhGT.Text = "1";
            txtKieuBc.Focus();

            txtTkKoGiamTru.Text = StartUp.commandInfo["parameter"].ToString();
        }

        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtNgay.Text))
            {
                ExMessageBox.Show(705, StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus(); txtNgay.SelectAll();
                return false;
            }
            if (!txtNgay.IsValueValid)
            {
                ExMessageBox.Show(715, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus(); txtNgay.SelectAll();
                return false;
            }
            // The cast is only reached after IsValueValid passed. Years outside 1900 to 2078 are
            // rejected.
            if (((DateTime)txtNgay.Value).Year < 1900 || ((DateTime)txtNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(725, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus(); txtNgay.SelectAll();
                return false;
            }

            if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                ExMessageBox.Show(735, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtAccount.Focus();
                return false;
            }
            return true;
        }

        public string getKey()
        {
            // Starts with "1=1" so every later condition can be appended with a leading " and ".
            string str = string.Format(@" 1=1 ");
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    str = str + string.Format(" and {0}", GridSearch.arrStrFilter[0]);
                }
            }
            // Quotes are doubled to keep the text inside the literal. Because LIKE is used, any %
            // or _ the user types acts as a wildcard.
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim())) str = str + " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtmabpht.Text.Trim())) str = str + " and ma_bpht like '" + txtmabpht.Text.Trim().Replace("'", "''") + "'";
            // Captured before the debit or credit condition is appended, so StrKey_gt holds the
            // shared filter without it. Moving this below the next line would change what the
            // report receives as StrKey_gt.
            StrKey_gt = str;
            // "1" keeps rows with nonzero ps_no. Any other value, including "2", keeps rows with
            // nonzero ps_co.
            str += txtPS.Text.Equals("1") ? " and (isnull(ps_no, 0) <> 0) " : " and (isnull(ps_co, 0) <> 0) ";
            return str;
        }

        public string ConvertDataToSql(object value, Type ValueType)
        {
            string result = "";

            // get string realvalue of type
            switch (ValueType.ToString())
            {
                // A null value throws here, because Replace is called on it.
                case "System.String": result = string.Format("'{0}'", (value as string).Replace("'", "''")); break;
                case "System.DateTime": result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd")); break;
                default: result = string.Format("'{0}'", value); break;
            }
            return result;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string key = getKey();
                    int soKyBaoCao = int.Parse(txtSoKyBaoCao.Text);
                    StartUp.NoCo = int.Parse(txtPS.Text);
                    Hide();
                    string strIndex = txtNhom.GetListIndex();
                    // With nothing ticked, splitting an empty string gives one empty entry. No
                    // index matches it, so strValue stays empty.
                    string[] arrIndex = strIndex.Split(',');
                    string strValue = "";
                    // Walks the items from last to first, so the values come out in reverse item
                    // order. For example, if items 0 and 2 are ticked, the result is "v2,v0" after
                    // the trailing comma is cut.
                    for (int i = (txtNhom.Items.Count - 1); i >= 0; i--)
                    {
                        if (arrIndex.Contains(i.ToString()))
                        {
                            strValue = strValue + ((txtNhom.Items[i] as JalroTra.ExComboBoxDataItem).Value).ToString() + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(strValue)) strValue = strValue.Substring(0, strValue.Length - 1);
                    // If the period count is empty or not numeric, int.Parse above throws before
                    // the dialog is hidden and the catch below handles it. The template value is
                    // the "True" or "False" text set in the XAML items.
                    StartUp.CallGridReport(isFirstLoad, txtNgay.Value, (txtKieuBc.Value).ToString(), soKyBaoCao, txtAccount.Text, cbTinhGT.Value, txtTkKoGiamTru.Text, key, StrKey_gt, strValue, Boolean.Parse((cbMau_bc.Value).ToString()) );
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtTkKoGiamTru_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTkKoGiamTru.RowResult == null) lblTenTkGiamTru.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V") lblTenTkGiamTru.Text = txtTkKoGiamTru.RowResult["ten_tk"].ToString().Trim();
                else lblTenTkGiamTru.Text = txtTkKoGiamTru.RowResult["ten_tk2"].ToString().Trim();
            }
        }

        private void txtKieuBaoCao_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKieuBc.Text)) txtKieuBc.SelectedIndex = 3;
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPS.Text)) txtPS.Text = "1";
        }

        private void txtmabpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtmabpht.RowResult == null)
            {
                tblTen_bpht.Text = "";
            }
            else tblTen_bpht.Text = (StartupBase.M_LAN == "V" ? txtmabpht.RowResult["ten_bpht"].ToString().Trim() : txtmabpht.RowResult["ten_bpht2"].ToString().Trim()); 
        }

        private void cbTinhGT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(cbTinhGT.Text.Trim())) cbTinhGT.Text = "1";
        }

        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // ValueChanged can fire while InitializeComponent is still running, before
            // txtTkKoGiamTru has been created.
            if (txtTkKoGiamTru != null)
                txtTkKoGiamTru.IsEnabled = cbTinhGT.Text == "1";
        }

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            string strIndex = txtNhom.GetListIndex();
            string[] arrIndex = strIndex.Split(',');
            string strValue = "";
            string strValue2 = "";
            for (int i = 0; i < txtNhom.Items.Count; i++)
            {
                if (arrIndex.Contains(i.ToString()))
                {
                    string text = (txtNhom.Items[i] as JalroTra.ExComboBoxDataItem).DisplayText.ToString();
                    string text2 = (txtNhom.Items[i] as JalroTra.ExComboBoxDataItem).DisplayText2.ToString();
                    // Only the first selected name keeps its case; later ones are lowercased. For
                    // example, "Nhóm A", "Nhóm B" becomes "Nhóm A, nhóm B".
                    strValue = strValue + (string.IsNullOrEmpty(strValue) ? text : text.ToLower()) + ", ";
                    strValue2 = strValue2 + (string.IsNullOrEmpty(strValue2) ? text2 : text2.ToLower()) + ", ";
                }
            }
            // Removes the trailing ", " separator, which is two characters.
            if (!string.IsNullOrEmpty(strValue)) strValue = strValue.Substring(0, strValue.Length - 2);
            if (!string.IsNullOrEmpty(strValue2)) strValue2 = strValue2.Substring(0, strValue2.Length - 2);
            tblNameKind.Text = StartupBase.M_LAN == "V" ? strValue : strValue2;
        }
    }
}
