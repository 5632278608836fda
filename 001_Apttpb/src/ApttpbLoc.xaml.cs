/*
 * Filter dialog that collects a date range, account, customer, unit and currency. It hands these
 * values to callers through the IPhanbo members, which read and write the FormFilter base fields.
 * On load it prepares the lookup boxes, fills their name labels and, at background priority, locks
 * the unit box when the unit table holds at most one row. Each lookup box refreshes its name label
 * when it loses focus. OK closes the dialog with a true result only after both dates pass
 * validation.
 */
using System;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using SmReport;

namespace Apttpb
{
    /// <summary>
    /// Interaction logic for Apttpbloc.xaml
    /// </summary>
    public partial class ApttpbLoc : FormFilter, IPhanbo
	{
        /// <summary>
        /// Exposes the payment-account lookup box to outside code; the setter swaps the control
        /// reference held in the generated field.
        /// </summary>
        public AutoCompleteTextBox p_txtTk_tt { get { return txtTk_tt;} set { txtTk_tt = value;}}
        public ApttpbLoc()
		{
			this.InitializeComponent();
		}
		
		void ApttpbLoc_Loaded(object sender, RoutedEventArgs e)
		{
    		// Names below are read from each box's RowResult only after its SearchInit has run.
    		txtMa_kh.SearchInit();
			txtTk.SearchInit();
            txtMa_dvcs.SearchInit();
			// When the M_LAN option is "V" the ten_* column is shown, otherwise the ten_*2 column;
			// a box with no matched row gets an empty name.
			txtTen_kh.Text = txtMa_kh.RowResult == null  ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_kh.RowResult["ten_kh"].ToString()  : txtMa_kh.RowResult["ten_kh2"].ToString();	
			txtTen_tk.Text = txtTk.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ?  txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();			
			txtTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ?  txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();			
    		// Queued at Background priority so the count query runs after this handler returns. A
    		// count of 0 or 1 makes the unit box read-only, while 2 or more sets it editable.
    		Dispatcher.BeginInvoke(new Action(() =>
			{
				var result = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand("select count(1) from dmdvcs"));
				if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
					txtMa_dvcs.IsReadOnly = (ToDec(result.Tables[0].Rows[0][0]) <= 1);
			}), System.Windows.Threading.DispatcherPriority.Background);
            txtMa_nt.Text = StartUp.M_Ma_nt0;
            txtMa_nt.IsFocus = true;
		}
        /// <summary>
        /// Maps null and DBNull to 0; any other value is unboxed directly as int, which matches the
        /// count(1) result above.
        /// </summary>
        public static int ToDec(Object value)
        {
            if (value == null || value is DBNull)
                return 0;
            return (int)value;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in order: a start date that is null, DBNull, invalid or empty; then the
            // same for the end date; then a start later than the end. Each failure shows its
            // message, focuses the box at fault and leaves DialogResult unset, so the dialog stays
            // open. For example, a start on the 10th with an end on the 5th fails the third check
            // and focuses the end box.
            if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(-1225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", (StartupBase.SysObj.GetSysVar("M_FAST_VER")).ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(-1230, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", ((Object)StartupBase.SysObj.GetSysVar("M_FAST_VER")).ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else if ((DateTime) txtNgay_ct1.Value > (DateTime) txtNgay_ct2.Value)
            {
                ExMessageBox.Show(-1240, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else DialogResult = true;
        }

        public string Ma_kh
        {
            // Returns an empty string instead of null when no customer is stored in the base
            // field.
            get { return this.M_MA_KH == null ? "" : this.M_MA_KH.ToString() ; }
            set { this.M_MA_KH = value; }
        }
        public string Ma_Dvcs
        {
            get { return this.M_MA_DVCS == null ? "" : this.M_MA_DVCS.ToString(); }
            set { this.M_MA_DVCS = value; }
        }

        public string TitleView
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        /// <summary>
        /// Explicit interface members pass straight through to the base filter fields, so values
        /// set through IPhanbo and through the form are the same.
        /// </summary>
        object IPhanbo.M_NGAY_CT1
        {
            get { return base.M_NGAY_CT1; }
            set { base.M_NGAY_CT1 = value; }
        }
        object IPhanbo.M_NGAY_CT2
        {
            get { return base.M_NGAY_CT2; }
            set { base.M_NGAY_CT2 = value; }
        }
        object IPhanbo.M_TK
        {
            get { return base.M_TK; }
            set { base.M_TK = value; }
        }

		void txtTk_LostFocus(object sender, RoutedEventArgs e)
		{
			// Reads the name from the matched row by language; a failing column read goes to debug
			// output and the label keeps its prior text.
			var acTextBox = sender as AutoCompleteTextBox;
			if (acTextBox.RowResult == null)
            {
				txtTen_tk.Text = "";
            }
			else
			{
				try
				{
					txtTen_tk.Text =  JalroTra.StartupBase.M_LAN.Equals("V") ? acTextBox.RowResult["ten_tk"].ToString() : acTextBox.RowResult["ten_tk2"].ToString();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}
		}
		void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
		{
			var acTextBox = sender as AutoCompleteTextBox;
			// Customer codes are forced to upper case before the match is checked.
			acTextBox.Text = acTextBox.Text.ToUpper();
			if (acTextBox.RowResult == null)
			{
				txtTen_kh.Text = "";
			}
			else
			{
				try
				{
					txtTen_kh.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? acTextBox.RowResult["ten_kh"].ToString() : acTextBox.RowResult["ten_kh2"].ToString();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}
		}
		void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
		{
			var acTextBox = sender as AutoCompleteTextBox;
			if (acTextBox.RowResult == null)
				txtTen_dvcs.Text = "";
			else
			{
				try
				{
					txtTen_dvcs.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? acTextBox.RowResult["ten_dvcs"].ToString() : acTextBox.RowResult["ten_dvcs2"].ToString();
                }
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}
		}
		void txtMa_nt_LostFocus(object sender, RoutedEventArgs e)
		{
			var acTextBox = sender as AutoCompleteTextBox;
    		// Currency codes are uppercased like customer codes; the label uses ten_nt or ten_nt2.
    		acTextBox.Text = acTextBox.Text.ToUpper();
    		if(acTextBox.RowResult == null)
				txtTen_nt.Text = "";
			else
			{
				try
				{
					txtTen_nt.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? acTextBox.RowResult["ten_nt"].ToString() : acTextBox.RowResult["ten_nt2"].ToString();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}
		}
        void txtTk_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Works like the account handler but fills the payment-account name label.
            var acTextBox = sender as AutoCompleteTextBox;
            if (acTextBox.RowResult == null)
                txtTen_tk_tt.Text = "";
            else
            {
                try
                {
                    txtTen_tk_tt.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? acTextBox.RowResult["ten_tk"].ToString() : acTextBox.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }
	}
}
