/*
 * This is the filter form for a report, with fields for a date, an account, a unit code, a debit
 * or credit side, a period count, a value option and a set of groups. On OK it first validates the
 * fields. It then builds a SQL where clause and hides itself. Finally it hands everything to
 * StartUp.CallGridReport. getKey must run before StrKey_gt is read, because getKey is what stores
 * that debit/credit-free key.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using SmErrorLib;
using SysLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace COdynamicTH1_TG
{
	/// <summary>
	/// Interaction logic for frmLoc.xaml
	/// </summary>
	public partial class FrmLoc : SmReport.FormFilter
	{
        public FrmLoc()
		{			
			this.InitializeComponent();
            
		}

		private void frmLoc_Loaded(object sender, RoutedEventArgs e)
		{
            // Grid search gets its table list here, before getKey asks it to generate SQL.
            GridSearch.tableList = StartUp.tableList; 
            // A side of "1" makes getKey filter on ps_no, and any other text makes it filter on
            // ps_co.
            txtSoKyBaoCao.Text = "4";
            txtPS.Text = "1";
            txtKieuBc.Focus();
            // The excluded-account field is prefilled from the "parameter" entry of the startup
            // command info.
            txtTkKoGiamTru.Text = StartUp.commandInfo["parameter"].ToString(); 
		}

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, moves focus to
        /// the field and returns false.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtNgay.Text))
            {
                ExMessageBox.Show(705, JalroTra.StartupBase.SysObj, "Chưa vào ngày lọc chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                txtNgay.SelectAll();
                return false;
            }

            if (!txtNgay.IsValueValid)
            {
                ExMessageBox.Show(715, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                txtNgay.SelectAll();
                return false;
            }
            // The cast relies on IsValueValid having passed. The year must fall within 1900 to
            // 2078 inclusive, so 2079 is rejected.
            if (((DateTime)txtNgay.Value).Year < 1900 || ((DateTime)txtNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(725, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                txtNgay.SelectAll();
                return false;
            }

            // The account is trimmed before checking, so a field holding only spaces fails.
            if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                ExMessageBox.Show(735, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtAccount.Focus();
                return false;
            }

            return true;
        }

        public string getKey()
        {
            // Starting from " 1=1 " lets every optional condition be appended with " and ",
            // whichever conditions are present.
            string strKey = " 1=1 ";
            // Only the first generated filter string is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strKey += " and " + GridSearch.arrStrFilter[0];
                }
            }
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                strKey += " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "'";
            // StrKey_gt stores the clause without the side condition. For example, " 1=1  and
            // ma_dvcs like 'A'" is stored, and the returned value also gets the ps_no test.
            StrKey_gt = strKey;
            // Only the exact text "1" selects ps_no, so "2" or " 1" selects ps_co.
            strKey += txtPS.Text.Equals("1") ? " and (isnull(ps_no, 0) <> 0) " : " and (isnull(ps_co, 0) <> 0) ";
            return strKey; 
        }

        public string StrKey_gt = ""; 

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            try
            {
               
                if (validateInput())
                {
                    string valData = this.getKey();
                    // Non-numeric text in the side or period-count fields throws here, before the
                    // form is hidden, and ends up in the catch.
                    int soKyBaoCao = int.Parse(txtSoKyBaoCao.Text);
                    StartUp.NoCo = int.Parse(txtPS.Text); 
                    this.Hide();
                    string strList = txtNhom.GetListIndex();
                    string[] sl = strList.Split(',');
                    string valKind = "";

                    // The loop walks the items backwards, so with values A, B, C and selected
                    // indexes "0,2" valKind becomes "C,A" once the trailing comma is removed.
                    for (int i = txtNhom.Items.Count - 1; i >= 0; i--)
                    {
                        if (sl.Contains<string>(i.ToString()))
                            valKind += (txtNhom.Items[i] as ExComboBoxDataItem).Value + ",";
                    }
                    if (!string.IsNullOrEmpty(valKind))
                        valKind = valKind.Substring(0, valKind.Length - 1);
                    // bool.Parse throws unless the template value reads as True or False. Any
                    // exception here lands in the catch and is logged.
                    StartUp.CallGridReport(isFirstLoad, txtNgay.Value, txtKieuBc.Value.ToString(), soKyBaoCao, txtAccount.Text, cbTinhGT.Value, txtTkKoGiamTru.Text, valData, StrKey_gt, valKind, txtKieu_Bc.Value.ToString(),  bool.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtTkKoGiamTru_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A null RowResult means no account row was found, so the name label is cleared.
            if (txtTkKoGiamTru.RowResult == null)
                lblTenTkGiamTru.Text = "";
            else
            {
                // Language "V" shows ten_tk, and any other language shows ten_tk2.
                if (StartupBase.M_LAN == "V")
                    lblTenTkGiamTru.Text = txtTkKoGiamTru.RowResult["ten_tk"].ToString().Trim();
                else lblTenTkGiamTru.Text = txtTkKoGiamTru.RowResult["ten_tk2"].ToString().Trim();
            }
        }

        private void txtKieuBaoCao_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty report type falls back to the item at index 3.
            if (string.IsNullOrEmpty(txtKieuBc.Text))
                txtKieuBc.SelectedIndex = 3; 
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPS.Text))
                txtPS.Text = "1"; 
        }

        /// <summary>
        /// isFirstLoad is passed to CallGridReport, and this form never changes it.
        /// </summary>
        public bool isFirstLoad = true;
        private void cbTinhGT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(cbTinhGT.Text.Trim()))
                cbTinhGT.Text = "1"; 
        }

        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The null check covers the event firing before the excluded-account field exists. The
            // field is enabled only when the text is "1".
            if (txtTkKoGiamTru != null)
            txtTkKoGiamTru.IsEnabled = cbTinhGT.Text == "1" ;
       
        }

        /// <summary>
        /// Unlike ConfirmGridView_OnOk, this loop runs forward. The first name keeps its case and
        /// later names are lowercased, so "Cash" and "Bank" give "Cash, bank" after the trailing ",
        /// " is cut.
        /// </summary>
        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            string strList = txtNhom.GetListIndex();
            string[] sl = strList.Split(',');

            string valName = "";
            string valName2 = "";

            for (int i = 0; i < txtNhom.Items.Count; i++)
            {
                if (sl.Contains<string>(i.ToString()))
                {
                    string textName = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText.ToString();
                    string textName2 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText2.ToString();
                    valName += (string.IsNullOrEmpty(valName) ? textName : textName.ToLower()) + ", ";
                    valName2 += (string.IsNullOrEmpty(valName2) ? textName2 : textName2.ToLower()) + ", ";
                }
            }

            if (!string.IsNullOrEmpty(valName))
                valName = valName.Substring(0, valName.Length - 2);
            if (!string.IsNullOrEmpty(valName2))
                valName2 = valName2.Substring(0, valName2.Length - 2);
            tblNameKind.Text = (StartupBase.M_LAN == "V" ? valName : valName2);

        }
    }
}
