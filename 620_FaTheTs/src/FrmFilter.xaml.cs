using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using System.Linq;

namespace FaTheTs
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// The StartUp that opened this filter; OK hands the entered values to its CallReport.
        /// </summary>
        public StartUp Xuly { get; set; }
        public int mau_bc;
        public string condition;
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
        }
        public bool ShowDialog()
        {
            base.ShowDialog();
            return StartUp.bIsOK;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txtTemp = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txtTemp.ParentControl != null)
                {
                    if (!txtTemp.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }

            if (CheckValid())
            {
                 mau_bc = Convert.ToInt16(cbmau_bc.Value);
                 StartUp.nYear = txtNam.Text;
                condition = GetStringCondition();
                StartUp.bIsOK = true;
                this.Hide();
                Report.Properties["M_NAM"] = StartUp.nYear;
                // StartUp.Show only opens this form; the first OK builds the browse, later ones
                // (after Ctrl+L) rerun the query into it.
                Xuly.CallReport(isFirstLoad, txtNam.Text, txtBpTS.Text.Trim(), condition, mau_bc);

            }
        }
        public string GetStringCondition()
        {
            #region
            string condition = " 1=1 ";

            if (!string.IsNullOrEmpty(txtso_the_ts.Text))
            {
                condition = condition + "  AND so_the_ts LIKE '" + txtso_the_ts.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
            {
                condition = condition + "  AND ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "%'";
            }
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                string dk = GridSearch.arrStrFilter[0];
                string[] arrTemp = dk.Split(new string[] { " AND" }, StringSplitOptions.None);
                for (int i = 0; i < arrTemp.Length; i++)
                {
                    string index = arrTemp[i];
                    if (index.Contains("ma_bpts "))
                    {
                        string so = index.Substring(index.IndexOf("'") + 1, index.Length - index.IndexOf("'") - 3);
                        txtBpTS.Text = so;
                        arrTemp[i] = "1=1";
                    }
                }
                condition = condition + " and " + string.Join(" AND ", arrTemp);
            }
            return condition;
            #endregion
        }
        #region
        private bool CheckValid()
        {
            bool isOk = true;
            if (txtNam.Text.Trim() == "0" && isOk)
            {
                ExMessageBox.Show(1070, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                isOk = false;
                txtNam.Focus();
            }
            if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value)<1900 || Convert.ToInt16(txtNam.Value)>2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Text = DateTime.Now.Year.ToString();
                isOk = false;
                txtNam.Focus();
            }
            return isOk;
        }
        #endregion

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(txtNam.Value == DBNull.Value || txtNam.Value.ToString() == "0" || Convert.ToInt32(txtNam.Value) < 1900 ||
                  Convert.ToInt32(txtNam.Value) > 2078))
            {
            }
            else
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtBpTS.RowResult != null)
            {
                if (StartUp.M_LAN.ToUpper().Equals("V"))
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
                txtten_Bpts.Text = "";
        }
        private void txtso_the_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtso_the_ts.RowResult != null)
            {
                if (StartUp.M_LAN.ToUpper().Equals("V"))
                    txtten_ts.Text = txtso_the_ts.RowResult["ten_ts"].ToString();
                else
                    txtten_ts.Text = txtso_the_ts.RowResult["ten_ts2"].ToString();
            }
            else
                txtten_ts.Text = "";
        }
    }
}
