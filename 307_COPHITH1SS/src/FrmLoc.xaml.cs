// Written for 307_COPHITH1SS from the family's first-commit filter window of 122_COPHITH1LK (frmLoc.xaml.cs):
// the comparison module takes a from/to comparison period where the cumulative one takes one prior date.
// Its setup, account check and comparison defaults follow 362_COTKTH2SS's FrmCOTKTH2_SS, whose StartUp
// family this is.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using LorlaNor;
using JalroTra;
using SmErrorLib;

namespace COPHITH1_SS
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;
        private string M_LAN;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            txtTkKoGT.Text = StartUp.CommandInfo["parameter"].ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtTkKoGT.SearchInit();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            TxtStartDateTime.Focus();
            // Deferred to Background priority so it runs after the higher-priority work queued
            // during loading, and the start date is read then rather than at Loaded.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(delegate()
            {
                // The comparison period starts as the same dates shifted by one year, as 362 sets it.
                txtCTTuNgayTruoc.Value = TxtStartDateTime.dValue.AddYears(1);
                txtCTDenNgayTruoc.Value = TxtEndDateTime.dValue.AddYears(1);
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cleared comparison date falls back to the default set on load.
                if (txtCTTuNgayTruoc.Value == null)
                    txtCTTuNgayTruoc.Value = TxtStartDateTime.dValue.AddYears(1);
                if (txtCTDenNgayTruoc.Value == null)
                    txtCTDenNgayTruoc.Value = TxtEndDateTime.dValue.AddYears(1);

                // Checks run in a fixed order: format first, then emptiness, then range. The first
                // failure focuses its field and stops without querying.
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
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The DateTime casts rely on the null and DBNull checks above. Equal dates pass;
                // only a start after the end is rejected.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.Focus();
                    return;
                }

                bool isUyNhiemChi = true; // the summary layout (rút gọn)
                // Only template value "1" turns isUyNhiemChi off; any other value keeps it true.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    isUyNhiemChi = false;

                int tinh_no_co = 1;
                int.TryParse(cbNoCo.Value.ToString(), out tinh_no_co);
                
                string account = txtAccount.Text.Trim();
                string tkKoGT = txtTkKoGT.Text.Trim();


                GridSearch._GenerateSQLString();
                string strSearch = GridSearch.arrStrFilter[0];
                // With no lookup filter, " 1=1 " keeps strSearch a complete condition, so " and
                // ..." clauses can be appended.
                if (strSearch == null)
                {
                    strSearch = " 1=1 ";
                }

                if (!String.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                    strSearch += " and ma_dvcs = '" + txtMaDVCS.Text.Replace("'", "''") + "'";
                this.Hide();

                //--tách chuỗi
                string a = txtNhom.GetListIndex();
                // The selection is treated as comma-separated item indexes. Matching is by string,
                // so "0,2" selects items 0 and 2.
                var arr = a.Split(',');
                string strKind = "";
                // The loop runs from the last item down, so the values come out in reverse order.
                // For example, checked items 0 and 2 with values X and Z give "Z,X".
                for (int i = txtNhom.Items.Count - 1; i >= 0; i--)
                {
                    if (arr.Contains(i.ToString()))
                        strKind += ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                }
                // This drops the trailing comma. strKind stays empty when nothing is checked.
                if (!String.IsNullOrEmpty(strKind))
                    strKind = strKind.Substring(0, strKind.Length - 1);

                StartUp.QueryData(isFirstLoad, account, cbTinhGT.Value, tkKoGT, tinh_no_co,
                    "", txtMaBPHT.Text, TxtStartDateTime.Value, TxtEndDateTime.Value,
                    strSearch, txtCTTuNgayTruoc.Value, txtCTDenNgayTruoc.Value, strKind, isUyNhiemChi);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            string A_strFilter = "1 = 1";
            A_strFilter += GridSearch.arrStrFilter[0];
            return A_strFilter;
        }

        private void txtTkKoGT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtTkKoGT.Text.Trim()) &&
                txtTkKoGT.RowResult != null)
            {
                // "V" shows the ten_tk name and any other language shows ten_tk2. The label is
                // cleared when the code is blank or has no matched row.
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
            // A blank debit/credit mode is reset to 1, so the box never stays empty.
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim()))
                cbNoCo.Text = "1";
        }

        private void txtMaBPHT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtMaBPHT.Text.Trim()) &&
                txtMaBPHT.RowResult != null)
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
            if (string.IsNullOrEmpty(cbTinhGT.Text.Trim()))
                cbTinhGT.Text = "1";
        }

        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // ValueChanged can fire while InitializeComponent is still running, before txtTkKoGT
            // exists. The excluded-account field is enabled only when reduction is "1".
            if (txtTkKoGT != null)
                txtTkKoGT.IsEnabled = (cbTinhGT.Text == "1");
        }

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            var arr = txtNhom.GetListIndex();
            var arrs = arr.Split(',');
            string name = "";
            string name2 = "";
            for (int i = 0; i < txtNhom.Items.Count; i++)
            {
                if (arrs.Contains(i.ToString()))
                {
                    var value1 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText.ToString();
                    var value2 = (txtNhom.Items[i] as ExComboBoxDataItem).DisplayText2.ToString();

                    // The first name keeps its case and later ones are lowercased, so "Alpha" and
                    // "Beta" give "Alpha, beta".
                    name += (String.IsNullOrEmpty(name) ? value1 : value1.ToLower()) + ", ";
                    name2 += (String.IsNullOrEmpty(name2) ? value2 : value2.ToLower()) + ", ";
                }
            }

            // This removes the trailing ", " (two characters).
            if (!String.IsNullOrEmpty(name)) name = name.Substring(0, name.Length - 2);
            if (!String.IsNullOrEmpty(name2)) name2 = name2.Substring(0, name2.Length - 2);
            tblNameKind.Text = StartupBase.M_LAN == "V" ? name : name2;
        }
    }
}
