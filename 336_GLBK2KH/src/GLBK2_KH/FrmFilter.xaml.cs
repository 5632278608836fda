/*
 * Collects report filter values and passes them to StartUp.CallReport when OK is pressed. The
 * constructor reads StartUp.CommandInfo, so StartUp.Run must load it before this form is built. On
 * OK, CheckValid validates the dates and the account in order, the form hides itself, and
 * GetStringCondition turns the so_ct range, the ma_dvcs prefix, the ghi_no_co selector and the
 * GridSearch filter into a WHERE fragment. isFirstLoad decides whether CallReport opens a new
 * browse window or refreshes the open one. StartUp also calls GetStringCondition and reads these
 * controls directly when the browse asks for a refresh.
 */
namespace GLBK2_KH
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using SmReport;
    using JalroTra;
    using Infragistics.Windows.DataPresenter;

    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Starts true so the first OK builds and shows the browse window. The CTRL_L handler in
        /// StartUp sets it false, so later OKs refresh that window in place.
        /// </summary>
        public Boolean isFirstLoad = true;
        /// <summary>
        /// Sent to the stored procedure and to GetTableShow, where "3" selects the second '|'
        /// segment of the browse column definition.
        /// </summary>
        public string loai_bc = "3";

        public FrmFilter()
        {
            InitializeComponent();
            // Custom control Form need SysObj for language
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            // StartUp.CommandInfo must already be loaded here; StartUp.Run builds this form only
            // after fetching it.
            txttk.Text = StartUp.CommandInfo["parameter"].ToString();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // When the command supplies a default account, the lookup runs at once so the name
            // label matches the prefilled code.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // The name column depends on the language: ten_tk for "V", ten_tk2 otherwise.
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                }
            }


            // "*" is the default and adds no ghi_no_co clause; GetStringCondition only adds one
            // for "1" or "2".
            txtghi_no_co.Text = "*";


       
			// GridSearch needs the system object and the source table list before it can generate
			// its filter in GetStringCondition.
			GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
        
            txttk.IsFocus = true;
            
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                StartUp.No_co = txtghi_no_co.Text.Trim();
                if (StartUp.No_co == "*") StartUp.No_co = "ALL";
             
               
                Int16 mau_bc = Convert.ToInt16(cbmau_bc.Value);
                
                // The form is hidden, not closed. On the first run CallReport blocks on the browse
                // dialog and then closes this form itself, and a later CTRL_L shows it again.
                this.Hide();

                String condition = GetStringCondition();
                String ten_tk2 = "";
                if (txttk.RowResult != null) ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
                // ten_tk2 is passed separately from the label text so the report info table holds
                // both name columns.
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text, tblten_tk.Text, ten_tk2, condition, loai_bc, mau_bc);
                
			}
        }

        /// <summary>
        /// Returns a WHERE fragment that starts with "1=1", so each optional condition can be
        /// appended with " and ". The so_ct bounds are left-padded with spaces to the database
        /// field length: with a length of 5, an input of "12" becomes "   12". Single quotes are
        /// doubled inside each literal. ma_dvcs is matched as a prefix, so "A" gives "ma_dvcs LIKE
        /// 'A%'".
        /// </summary>
        public string GetStringCondition()
        {
			int intDatabaseFieldLength = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string strReturn = "1=1";

            if (!string.IsNullOrEmpty(txtso_ct1.Text))
            {
                strReturn += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(intDatabaseFieldLength, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtso_ct2.Text))
            {
                strReturn += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(intDatabaseFieldLength, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                strReturn += " and ma_dvcs LIKE '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }
            // "1" keeps rows with a non-zero ps_no and "2" keeps rows with a non-zero ps_co; any
            // other value adds nothing.
            if (txtghi_no_co.Text.Trim().Equals("1")) strReturn += " and ps_no<>0 ";
                else if (txtghi_no_co.Text.Trim().Equals("2")) strReturn += " and ps_co<>0 ";
			// This must run before arrStrFilter is read; its first entry is appended only when it
			// is non-empty.
			GridSearch._GenerateSQLString();
			if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
			{
				strReturn +=" and "+ GridSearch.arrStrFilter[0];
			}
            return strReturn;
        }

        /// <summary>
        /// The checks run in sequence, and flat skips every later check after the first failure, so
        /// only one message appears and focus goes to the control that failed.
        /// </summary>
        private bool CheckValid()
        {
            bool flat = true;
            
            if (flat && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                JalroTra.ExMessageBox.Show(45, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txtngay_ct1.Focus();
            }
            if (flat && !txtngay_ct1.IsValueValid)
            {

                JalroTra.ExMessageBox.Show(50, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (flat && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                JalroTra.ExMessageBox.Show(60, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txtngay_ct2.Focus();
            }
            if (flat && !txtngay_ct2.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(65, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // Reached only when both dates are present and valid, so both casts are on checked
            // values; a start date after the end date is rejected.
            if (flat && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                JalroTra.ExMessageBox.Show(70, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }


            if (txttk.Text.Trim() == "" && flat)
            {
                JalroTra.ExMessageBox.Show(75, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txttk.IsFocus = true;
            }
            // CheckLostFocus validates the typed code through the lookup control, so a code that
            // was entered but not found fails here.
            if (flat && !txttk.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(80, JalroTra.StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flat = false;
                txttk.IsFocus = true;
            }
        


            return flat;
        }


        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared when the lookup has no row, so an old name never stays next to a
            // changed code.
            if (txttk.RowResult == null) tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank input is reset to "*" so that OK can still map it to "ALL".
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";

        }


    
    }
}
