using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;

namespace COTKTH2_COL
{
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;
        private string M_LAN;

        public string ingroup = string.Empty;
        public string outroup = string.Empty;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            txtTkKoGT.Text = StartUp.CommandInfo["parameter"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            TxtStartDateTime.Focus();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {      
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3550, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(3560, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The casts rely on the null and DBNull checks above running first.
                if ((DateTime) TxtStartDateTime.Value > (DateTime) TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                    txtAccount.Focus();
                    return;
                }
                
                var check_2c_4c = true;
                // Only template value "1" (4 columns) makes check_2c_4c false.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    check_2c_4c = false;

                var nocoint = 1;
                // If parsing fails, TryParse sets nocoint to 0, not 1.
                int.TryParse(cbNoCo.Value.ToString(), out nocoint);

                var tkok = txtAccount.Text.Trim();
                var tkokgt = txtTkKoGT.Text.Trim();


                // Every check above returns while the dialog is still shown. Exceptions after this
                // point are only logged.
                Hide();

                var nhomList = txtNhom.GetListIndex();
                string[] splittedArray = nhomList.Split(',');

                string ingroupTemp = "";

                // Walks items from last to first, so ingroup lists values in reverse item order.
                // With items A, B, C and indices "0,2" selected, the result is "C,A".
                for (int i = txtNhom.Items.Count - 1; i >= 0; i--)
                {
                    // Indices are matched as whole strings, so "1" does not match "10".
                    if (splittedArray.Contains(i.ToString()))
                    {
                        ingroupTemp = ingroupTemp + ((txtNhom.Items[i] as ExComboBoxDataItem)).Value.ToString() + ",";
                    }
                }

                // Drops the trailing comma. When no group is selected, ingroup stays empty.
                if (!string.IsNullOrEmpty(ingroupTemp)) ingroupTemp = ingroupTemp.Substring(0, ingroupTemp.Length - 1);
                
                ingroup = ingroupTemp;

                // The unit goes separately: CallGridVouchers adds its own ma_dvcs condition.
                StartUp.QueryData(isFirstLoad, tkok, cbTinhGT.Value, tkokgt, nocoint, lblNameAccount.Text,
                    txtMaDVCS.Text.Trim(), TxtStartDateTime.Value, TxtEndDateTime.Value, ingroupTemp,
                    GetAdvFilter() ?? " 1=1 ", check_2c_4c);
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown.
                ErrorLog.CatchMessage(exception);
            }
            
        }
        /// <summary>
        /// Returns the raw filter, which may be null, without the " 1=1 " fallback.
        /// </summary>
        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            var tempWhere = GridSearch.arrStrFilter[0];
            return tempWhere;
        }
        private void txtTkKoGT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkKoGT.Text.Trim()) && txtTkKoGT.RowResult != null)
            {
                // Chooses the name column by M_LAN. The label is cleared when the field is blank
                // or has no matched row.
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

        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblNameAccount.Text = txtAccount.RowResult == null ? "" : txtAccount.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank side reverts to "1".
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim())) cbNoCo.Text = "1";
        }


        private void cbTinhGT_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank value reverts to "1".
            if (string.IsNullOrEmpty(cbTinhGT.Text.Trim())) cbTinhGT.Text = "1";
        }

        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // cbTinhGT comes before txtTkKoGT in the XAML, so this can run while that field is
            // still null. The account is editable only when the value is "1".
            if (txtTkKoGT != null) txtTkKoGT.IsEnabled = (cbTinhGT.Text == "1");
        }

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            var nhomList = txtNhom.GetListIndex();
            string[] splittedArray = nhomList.Split(',');

            string nameTemp = "";
            string nameTemp2 = "";

            for (int i = 0; i < txtNhom.Items.Count; i++)
            {
                if (splittedArray.Contains(i.ToString()))
                {
                   var name = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText.ToString();
                    var name2 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText2.ToString();
                    // The first name keeps its case and later names are lowercased. "Cash", "Bank"
                    // becomes "Cash, bank".
                    nameTemp = nameTemp + (string.IsNullOrEmpty(nameTemp) ? name : name.ToLower()) + ", ";
                    nameTemp2 = nameTemp2 + (string.IsNullOrEmpty(nameTemp2) ? name2 : name2.ToLower()) + ", ";
                }
            }

            // Removes the trailing ", " (two characters).
            if (!string.IsNullOrEmpty(nameTemp)) nameTemp = nameTemp.Substring(0, nameTemp.Length - 2);
            if (!string.IsNullOrEmpty(nameTemp2)) nameTemp2 = nameTemp2.Substring(0, nameTemp2.Length - 2);

            tblNameKind.Text = StartupBase.M_LAN == "V" ? nameTemp : nameTemp2;           
        }
    }
}
