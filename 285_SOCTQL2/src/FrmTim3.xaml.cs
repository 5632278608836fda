/*
 * Shows the search-filter dialog for vouchers and loads the matching records into the shared
 * transaction data set. On load, the date range comes from system variables and the user-filter
 * flag from DmctInfo. On OK, the dialog validates both dates and writes them back to the same
 * system variables. It then commits grid edits and builds master and detail filter strings from
 * the dates, the current user and the grid criteria, and runs StartUp.TransFilterCmd. If rows are
 * found, they are shown in a modal FormView. Afterwards the contents of DsTrans are replaced with
 * the result rows, and a deferred action filters both tables to the record that was active in the
 * view.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SysLib;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using SmVoucherLib;
using SmErrorLib;
using LordeVik;
using LorlaNor;

namespace SOCTQL2
{
	/// <summary>
	/// Interaction logic for FrmTim3.xaml
	/// </summary>
	public partial class FrmTim3 : FormFilter
	{
		#region Constructor and Init

		/// <summary>
		/// Passes the filter ID, table list and system object to the search grid; the title and
		/// icon are set here, not on load.
		/// </summary>
		public FrmTim3(SysObject _SysObj, string _filterID, string _tableList)
		{
            InitializeComponent();
            BindingSysObj = _SysObj;
            this.GridSearch.filterID = _filterID;
            this.GridSearch.tableList = _tableList;
            this.GridSearch.SysObj = _SysObj;
            Title = SysFunc.Cat_Dau(Title);
            SysFunc.LoadIcon(this);
            
		}

		private void FrmTim_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}

		private void FrmTim_Loaded(object sender, RoutedEventArgs e)
		{
            // Uses DmctInfo m_loc_nsd, or 0 when that value is DBNull.
            txtloc_nsd.Value = (StartUpTrans.DmctInfo["m_loc_nsd"] != DBNull.Value) ? StartUpTrans.DmctInfo["m_loc_nsd"] : 0;
            // The casts require the system variables to hold DateTime values; the OK handler
            // stores the dates back to these same names.
            txtNgay_ct1.Value = (DateTime)BindingSysObj.GetSysVar("M_ngay_ct1");
            txtNgay_ct2.Value = (DateTime)BindingSysObj.GetSysVar("M_ngay_ct2");
			this.txtNgay_ct1.Focus();
		}

		#endregion

		#region method

		private string GetPhFilterExpr()
		{
			// Starts with "1=1" so that every condition can be added with " and ". With both dates
			// filled and the user filter on, the result is 1=1 and ngay_lct >= 'from' and ngay_lct
			// <= 'to' and [user_id] = id.
			string strPhExpr = "1=1 ";
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
            {
                strPhExpr += " and ngay_lct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
            {
                strPhExpr += " and ngay_lct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            }
            // A value of 1 limits results to the current user; the user id is appended without
            // quotes.
            if (Convert.ToInt16(txtloc_nsd.Value) == 1)
            {
                strPhExpr += " and [user_id] = " + StartUpTrans.M_User_Id;
            }

            // Slot 0 of arrStrFilter holds the master criteria, which _GenerateSQLString must fill
            // before this is called.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                strPhExpr += " and " + GridSearch.arrStrFilter[0];
            }
			return strPhExpr;
		}

		/// <summary>
		/// Built the same way from slot 1 of arrStrFilter, the detail criteria; it gives "1=1"
		/// alone when that slot is empty.
		/// </summary>
		private string GetCtFilterExpr()
		{
            string strCtExpr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
            {
                strCtExpr += " and " + GridSearch.arrStrFilter[1];
            }
            return strCtExpr;
        }

        /// <summary>
        /// Built the same way from slot 2 of arrStrFilter.
        /// </summary>
        private string GetCtgtFilterExpr()
        {
            string strCtgtExpr = "1=1";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[2]))
            {
                strCtgtExpr += " and "+GridSearch.arrStrFilter[2];
            }
            return strCtgtExpr;
        }

        /// <summary>
        /// Chooses the format from the type's full name and always wraps the result in single
        /// quotes. Strings have each ' doubled, so a'b becomes 'a''b'. A DateTime becomes yyyyMMdd,
        /// and any other type uses its ToString. A null string throws when Replace is called.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string strResult = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strResult = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    strResult = String.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strResult = String.Format("'{0}'", value);
                    break;
            }
            return strResult;
        }
		#endregion

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            try
            {
                // When focus is inside an autocomplete box, its parent control must accept its
                // text first; otherwise the query is not run.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox txtPar = ((Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl) as AutoCompleteTextBox;
                    if (!txtPar.CheckLostFocus())
                    {
                        return;
                    }
                }

                if (IsHopLe())
                {
                    BindingSysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                    BindingSysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);
                    

                    #region Set_Parameters_Value
                    bool bExcute = false;
                    // Pending grid edits are committed first so that _GenerateSQLString sees them.
                    // That call fills arrStrFilter, which GetPhFilterExpr and GetCtFilterExpr read
                    // next, so this order matters.
                    GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges); 
                    GridSearch._GenerateSQLString();

                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = 0;

                    // Table 0 of the result is read as the master rows and table 1 as the detail
                    // rows.
                    DataSet dsResult = DataProvider.FillCommand(StartupBase.SysObj, StartUp.TransFilterCmd);
                    int iResult = 0;
                    iResult = dsResult.Tables[0].Rows.Count;
                    if (iResult > 0)
                    {
                        bExcute = true;
                        ExMessageBox.Show(1825, StartupBase.SysObj, "Có [" + iResult + "] chứng từ! ", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        ExMessageBox.Show(1830, StartupBase.SysObj, "Không có chứng từ nào như vậy! ", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    #endregion Thiet_Lap_Bang_Tam

                    #region Hien_Thi_Data

                    if (bExcute)
                    {
                        string keyFld;
                        string titleView;
                        // The browse setting has the form field|title: the part before the bar is
                        // the key field, and the part after it is the view title. A value without
                        // a bar throws IndexOutOfRangeException.
                        if (StartUpTrans.M_LAN.Equals("V"))
                        {
                            keyFld = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                            titleView = StartUpTrans.CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                        }
                        else
                        {
                            keyFld = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                            titleView = StartUpTrans.CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                        }
                        // Gives the view both result tables, linked by stt_rec.
                        FormView frmView = new FormView(BindingSysObj, dsResult.Tables[0].DefaultView,dsResult.Tables[1].DefaultView, keyFld, titleView, "stt_rec");

                        frmView.frmBrw.Title = SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() + ". Kỳ " : StartUpTrans.CommandInfo["bar2"].ToString() + ". Period ") + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text;
                        frmView.ListFieldSum = "so_luong";
                        frmView.frmBrw.LanguageID = "SOCTQL2_5";
                        // Runs modally, so the reload below starts only after the view is closed.
                        frmView.ShowDialog();

                        //load trans
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                        int n = StartUpTrans.DsTrans.Tables[0].Rows.Count;
                        int n1 = StartUpTrans.DsTrans.Tables[1].Rows.Count;

                        // Removes master rows from the end down to index 1 and keeps row 0. For
                        // example, with n = 4, indices 3, 2 and 1 are removed.
                        int i = n - 1;
                        while (i >= 1)
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i--);

                        // Removes all n1 detail rows by taking index 0 each time.
                        i = 0;
                        while (i++ < n1)
                            StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);

                        int row_count = 0;

                        row_count = dsResult.Tables[0].Rows.Count;

                        // Result rows are added by ItemArray, so the column order must match
                        // DsTrans. The master row kept at index 0 stays ahead of the copied rows.
                        for (i = 0; i < row_count; i++)
                        {                            
                            StartUpTrans.DsTrans.Tables[0].Rows.Add(dsResult.Tables[0].Rows[i].ItemArray);
                        }

                        row_count = dsResult.Tables[1].Rows.Count;
                        for (i = 0; i < row_count; i++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(dsResult.Tables[1].Rows[i].ItemArray);
                        }


                        // Queued at Background priority, so it runs after this method returns and
                        // after the dialog closes; the closure keeps frmView alive.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                        {
                            //thiết lập lại vị trí con trỏ sau khi dung formView
                            if (frmView.DataGrid.ActiveRecord != null)
                            {
                                    // DataItemIndex -1 is treated as 0; FrmArcthd1.iRow receives
                                    // the one-based position.
                                    int iRowView = (frmView.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                                    if (iRowView == -1)
                                        iRowView = 0;

                                    // Reads stt_rec from the view's DataSource at that index and
                                    // filters both DsTrans views to that record.
                                    String _stt_rec = (frmView.DataGrid.DataSource as DataView)[iRowView]["stt_rec"].ToString();
                                    FrmArcthd1.iRow = iRowView + 1;
                                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
                                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
                                    System.Diagnostics.Debug.WriteLine("Reload data 123");
                                    
                            }
                        }));

                        this.Close();

                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler is passed to ErrorLog.CatchMessage, and the dialog
                // stays open.
                ErrorLog.CatchMessage(ex);
            }
		}

		private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
		{
            this.Close();
		}

        /// <summary>
        /// Checks the From date and then the To date. At the first empty or invalid one, it shows a
        /// message, focuses and selects that box, and returns false.
        /// </summary>
        private bool IsHopLe()
        {
            if (string.IsNullOrEmpty(this.txtNgay_ct1.Value.ToString()) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1835, StartupBase.SysObj, "Hãy nhập Từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtNgay_ct1.Focus();
                this.txtNgay_ct1.SelectAll();
                return false;
            }
            if (string.IsNullOrEmpty(this.txtNgay_ct2.Value.ToString()) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1840, StartupBase.SysObj, "Hãy nhập Đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.txtNgay_ct2.Focus();
                this.txtNgay_ct2.SelectAll();
                return false;
            }
            return true;
        }

        private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box gets the same default as on load.
            if (string.IsNullOrEmpty(txtloc_nsd.Text))
                txtloc_nsd.Value = (StartUpTrans.DmctInfo["m_loc_nsd"] != DBNull.Value) ? StartUpTrans.DmctInfo["m_loc_nsd"] : 0;
        }
	}
}
