/*
 * Filter dialog for a report. It collects a date range, an opening date, an account list, a unit
 * code, a layout choice and search-panel conditions, and passes them to StartUp.CallReport.
 * GetCondition merges the unit code and the search panel into one SQL WHERE fragment. CheckValid
 * blocks the submit at the first bad input. The opening-date box copies the first date whenever
 * that date is edited and then left. StartUp clears isFirstLoad when it reopens this form from the
 * browse window, so later submits refresh the open grid instead of creating a new one.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using SmReport;
using DsTk = LorlaNor.DanhSachTk;
using LorlaNor;

using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Glso5
{
	public partial class FrmFilter : FormFilter
	{	
        /// <summary>
        /// Backing store for MaDVCS, registered under the name ReadOnlyMaDVCS with a default of
        /// true.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));       
        public FrmFilter()
		{ 
			this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;     
            // Prefills the account list with the command's whole parameter value, including every
            // comma-separated part. CommandInfo must already be loaded by StartUp.Run before this
            // form is built.
            txttk_no.Text = StartUp.CommandInfo["parameter"].ToString();
        }
        /// <summary>
        /// Passed to CallReport to choose between opening a new browse window (true) and refreshing
        /// the one already open (false).
        /// </summary>
        public bool isFirstLoad = true;
        public bool MaDVCS {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
       
		private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
		{
            // The search panel needs the shared system object and the view name before it can
            // build its filter SQL.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
			GridSearch.tableList = StartUp.TableList;
            // The opening date starts equal to the first filter date.
            txtNgayMoSo.dValue = txtngay_ct1.dValue;
            this.txtngay_ct1.Focus();
		}		
		#region Methods
		public string GetCondition()
		{
			// Starting from an always-true term lets every later part be appended with AND. For
			// example, unit code HN gives " 1=1  AND ma_dvcs LIKE 'HN%'", a prefix match, and any
			// single quote in the code is doubled.
			string condition = " 1=1 ";

            if (!string.IsNullOrEmpty(txtma_dvcs.Text)) condition += " AND ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "%'";
			
			// Get conditions in Search panel.
			this.GridSearch._GenerateSQLString();
			// _GenerateSQLString fills arrStrFilter, and only its first entry is used; an empty
			// entry adds nothing.
			if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
			{
				condition += " and " +this.GridSearch.arrStrFilter[0];
			}
			
			return condition;
		}
		#endregion Methods
		
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            if (CheckValid()) {
                // The combo value is the layout index that CallReport uses to pick one
                // '|'-separated part of the browse string. For example, a value of 1 selects the
                // second part.
                int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
				// The form is hidden, not closed, so StartUp can show this same instance again
				// from the browse window.
				Hide();
                StartUp.CallReport(isFirstLoad, 
                                   txtngay_ct1.Value, 
                                   txtngay_ct2.Value,
                                   txtNgayMoSo.Value,
                                   GetCondition(),
                                   mau_bc,                            
                                   txttk_no.Text);
            }
		}
        /// <summary>
        /// Checks run in order: unit code, opening date, first date, second date, then the range.
        /// The unit and opening-date checks return at once. The date checks are chained through
        /// flag, so only the first failing one shows a message and takes focus.
        /// </summary>
        private bool CheckValid() {
            bool flag = true;
            //Kiem tra ma dvcs
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
            {             
                // SearchInit looks up the typed code, and a null RowResult means there is no
                // match. Focus then moves to the box and the submit stops without a message here.
                txtma_dvcs.SearchInit();
                if (txtma_dvcs.RowResult == null)
                {
                    txtma_dvcs.Focus();
                    return false;
                }
            }
            
            // The opening date is optional and is checked only when its text is not blank.
            if (!string.IsNullOrEmpty(txtNgayMoSo.Text.Trim().ToString()))
            {
                if (!txtNgayMoSo.IsValueValid)
                {
                    ExMessageBox.Show(1882, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayMoSo.Focus();
                    return false;
                }
            }
            if (flag && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
            }
            if (flag && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1890, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (flag && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct2.Focus();
            }
            if (flag && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1905, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            // By this point both dates are non-empty and valid, so the DateTime casts succeed. A
            // start later than the end is rejected, while equal dates pass.
            if (flag && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            return flag;
        }

        private void frmGlso5_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void oBrowseF3_Esc(object sender, EventArgs e)
        {
            (((LorlaNor.SM.FormBrowse.FormBrowse)sender).frmBrw as Window).Close();
        }

        /// <summary>
        /// Saves an edited browse row through the stored procedure named by the command's
        /// store_proc plus "_F3_Update". The stt cell must hold a decimal because it is unboxed
        /// directly.
        /// </summary>
        private void oBrowse_RecordUpdated(object sender, Infragistics.Windows.DataPresenter.Events.RecordUpdatedEventArgs e)
        {
            decimal stt = (decimal)e.Record.Cells["stt"].Value;
            string ten = e.Record.Cells["ten"].Value.ToString();
            string ten2 = e.Record.Cells["ten2"].Value.ToString();
            string tk = e.Record.Cells["tk"].Value.ToString();
            string tk_gt = e.Record.Cells["tk_gt"].Value.ToString();
            string ghi_chu = e.Record.Cells["ghi_chu"].Value.ToString();
            
            // The procedure name itself is sent as the @store parameter and executed through "Exec
            // @store".
            string store = StartUp.CommandInfo["store_proc"].ToString();

            SqlCommand cmd = new SqlCommand(
                   "Exec @store @stt, @ten, @ten2,@tk,@tk_gt,@ghi_chu");
            
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store + "_F3_Update";

            cmd.Parameters.Add("@stt", SqlDbType.Decimal).Value = stt;
            cmd.Parameters.Add("@ten", SqlDbType.NVarChar).Value = ten;
            cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@tk_gt", SqlDbType.VarChar).Value = tk_gt;
            cmd.Parameters.Add("@ghi_chu", SqlDbType.NVarChar).Value = ghi_chu;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The opening date is overwritten only when the first date was actually edited. Moving
            // focus without an edit leaves a hand-entered opening date unchanged.
            if (isvaluechanged)
            {
                txtNgayMoSo.dValue = txtngay_ct1.dValue;
            }
            // The flag is reset on every focus loss, so each edit copies the date only once.
            isvaluechanged = false;
        }
        bool isvaluechanged = false;

        /// <summary>
        /// Sets the flag that the focus-loss handler uses to decide whether to copy the date.
        /// </summary>
        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }
        private DsTk oDsTk_no = null;
        /// <summary>
        /// Opens the account-list dialog seeded with the current text. When it closes, its
        /// strAccounts value replaces the text box content, whether or not it changed.
        /// </summary>
        private void btndstk_no_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txttk_no.Text.Trim();
            oDsTk_no.Closed += new EventHandler(oDsTk_no_Closed);
            oDsTk_no.ShowDialog();
        }

        private void oDsTk_no_Closed(object sender, EventArgs e)
        {
            txttk_no.Text = oDsTk_no.strAccounts;
        }
	}
}
