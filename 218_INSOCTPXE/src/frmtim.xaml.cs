/*
 * Lets the user set search criteria for vouchers of the current voucher type, runs the shared
 * filter command, and loads the matched header and detail rows into StartUpTrans.DsTrans. On load
 * it restores the saved date range, the user-only flag and a status list with an added "All"
 * entry. On OK it validates the dates, saves them back, and builds a header filter and a detail
 * filter, each quoted through ConvertDataToSql and extended by the grid-search conditions. It then
 * shows the results in a browse dialog. Lost-focus handlers keep the name labels beside code
 * fields in step with the current language.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmVoucherLib;
using SmDefine;
using SmReport;
using LorlaNor;
using System.Windows.Documents;

namespace INSOCTPXE
{
	/// <summary>
	/// Interaction logic for FrmTim.xaml
	/// </summary>
	public partial class FrmTim : FormFilter
	{
		public FrmTim()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Passes the filter ID and table list to the embedded grid search, which later builds the
		/// extra conditions read from arrStrFilter.
		/// </summary>
		public FrmTim(string _filterID, string _tableList)
		{
			this.InitializeComponent();
			
			this.GridSearch.filterID = _filterID;
			this.GridSearch.tableList = _tableList;
		    
            this.Title = SysFunc.Cat_Dau(this.Title); //bỏ dấu tiếng việt
		}
		private void FrmTim_Loaded(object sender, RoutedEventArgs e)
		{
			this.txtNgay_ct1.Focus();

            // A DBNull setting becomes 0, so by default no user_id restriction is added in
            // GetPhFilterExpr.
            txtloc_nsd.Value = StartUpTrans.DmctInfo["m_loc_nsd"] == System.DBNull.Value ? (object)0 : StartUpTrans.DmctInfo["m_loc_nsd"];

            ////Load txtStatus trangthai Chứng từ
            DataView AlStatus= StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct).DefaultView;
            //Thêm 1 dòng vào postinfo
            DataRow drStatus= AlStatus.Table.NewRow();
            // The added row has no ma_post, so Field<string> returns null for it, and OrderBy puts
            // null before every other string. This places "All" at index 0.
            drStatus["ten_post"] = "Tất cả";
            drStatus["ten_post2"] = "All";
            AlStatus.Table.Rows.Add(drStatus);
            //Sort theo Field "ma_post"
            AlStatus = AlStatus.Table.AsEnumerable().OrderBy(x => x.Field<string>("ma_post")).AsDataView();
            txtStatus.ItemsSource = AlStatus;
            //Chọn giá trị mặc định
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                          (Action)(() => { if (txtStatus.SelectedIndex == -1) txtStatus.SelectedIndex = 0; }));
            // These are the values OK stores through SetSysvar, so the window reopens with the
            // last date range used.
            this.txtNgay_ct1.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct1");
            this.txtNgay_ct2.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct2");
            this.txtMaDVCS.SearchInit(); //Mã đvcs

            if (this.txtMaDVCS.RowResult != null)
                this.lblTenDVCS.Text = StartUpTrans.M_LAN.Equals("V") ? this.txtMaDVCS.RowResult["ten_dvcs"].ToString() : this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();

            if (StartUpTrans.M_LAN.Equals("V"))
                this.txtStatus.DisplayMemberPath = "ten_post";
            else
                this.txtStatus.DisplayMemberPath = "ten_post2";
		}
        private string GetPhFilterExpr()
        {
            // so_ct is compared as a string, so typed numbers are left-padded to the column
            // length. With a length of 12, "123" becomes nine spaces then "123", which sorts
            // correctly against stored values padded the same way.
            int MaxSO = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // "1=1" lets every condition be appended with " and " whether or not an earlier one
            // was added.
            string strFilter = "1=1 ";
            if (!string.IsNullOrEmpty(this.txtNgay_ct1.Text)) strFilter += " and ngay_ct >= " + this.ConvertDataToSql(this.txtNgay_ct1.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(this.txtNgay_ct2.Text)) strFilter += " and ngay_ct <= " + this.ConvertDataToSql(this.txtNgay_ct2.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(this.txtSo_ct1.Text)) strFilter += " and so_ct >= " + this.ConvertDataToSql(this.txtSo_ct1.Text.Trim().PadLeft(MaxSO, ' '), typeof(string));
            if (!string.IsNullOrEmpty(this.txtSo_ct2.Text)) strFilter += " and so_ct <= " + this.ConvertDataToSql(this.txtSo_ct2.Text.Trim().PadLeft(MaxSO, ' '), typeof(string));
            // Code fields match by prefix: "K1" becomes LIKE 'K1%'.
            if (!string.IsNullOrEmpty(this.txtMa_qs.Text)) strFilter += " and ma_qs LIKE " + this.ConvertDataToSql(this.txtMa_qs.Text.Trim() + "%", typeof(string));
            if (!string.IsNullOrEmpty(this.txtMa_khon.Text)) strFilter += " and ma_khon LIKE " + this.ConvertDataToSql(this.txtMa_khon.Text.Trim() + "%", typeof(string));
            if (!string.IsNullOrEmpty(this.txtMa_kho.Text)) strFilter += " and ma_kho LIKE " + this.ConvertDataToSql(this.txtMa_kho.Text.Trim() + "%", typeof(string));
            // A null or blank status value adds no condition.
            if (this.txtStatus.Value != null && !string.IsNullOrEmpty(this.txtStatus.Value.ToString().Trim()))
                strFilter += " and status = " + this.ConvertDataToSql(this.txtStatus.Value.ToString().Trim(), typeof(string));

            // The user-only filter applies only when the flag is exactly 1.
            if (Convert.ToInt16(txtloc_nsd.Value) == 1) strFilter += " and [user_id] = " + Sys.User.M_User_Id.ToString();

            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text)) strFilter += " and ma_dvcs LIKE " + this.ConvertDataToSql(this.txtMaDVCS.Text.Trim() + "%", typeof(string));

            // A user without Edit permission on this menu sees only rows whose user_id0 is their
            // own ID.
            if (!LorlaNor.SysFunc.CheckPermission (StartupBase.SysObj,ActionTask.Edit,StartupBase.Menu_Id))
                strFilter += " AND user_id0 = " + Sys.User.M_User_Id.ToString() + "";

            // arrStrFilter holds the grid-search conditions. It is only current after
            // _GenerateSQLString, which the OK handler calls before this method.
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0])) strFilter += " and " + this.GridSearch.arrStrFilter[0].ToString();

            return strFilter;
        }
        private string GetCtFilterExpr()
        {
            string strFilter = " 1=1 ";
            // The account box filters the detail column ma_nx_i, not a header column.
            if (!string.IsNullOrEmpty(this.txtTk_co.Text)) strFilter += " and ma_nx_i like " + this.ConvertDataToSql(this.txtTk_co.Text.Trim() + "%", typeof(string));
            if (!string.IsNullOrEmpty(this.txtMa_vt.Text)) strFilter += " and ma_vt like " + this.ConvertDataToSql(this.txtMa_vt.Text.Trim() + "%", typeof(string));
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[1])) strFilter += " and " + this.GridSearch.arrStrFilter[1].ToString();

            return strFilter;
        }
        /// <summary>
        /// Turns a value into a quoted SQL literal. Strings have each single quote doubled, so
        /// O'Brien becomes 'O''Brien'. DateTime values are written as yyyyMMdd. Any other type is
        /// quoted as its ToString text without escaping.
        /// </summary>
        public string ConvertDataToSql(Object value, Type ValueType)
        {
            string strFinal = "";

            switch (ValueType.ToString())
            {
                case "System.String":
                    strFinal = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    strFinal = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    strFinal = string.Format("'{0}'", value);
                    break;
            }
            return strFinal;
        }
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			try
			{
                // When focus is still in an autocomplete box, its pending lookup is checked first.
                // If that check fails, OK does nothing.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    AutoCompleteTextBox Clayout = ((TextBoxAutoComplete)Keyboard.FocusedElement).ParentControl;
                    if (!Clayout.CheckLostFocus()) return;
                }

				if (IsHopLe())
				{
					// The dates are saved before the query runs, even when nothing is found.
					StartupBase.SysObj.SetSysvar("M_ngay_ct1", this.txtNgay_ct1.dValue);
					StartupBase.SysObj.SetSysvar("M_ngay_ct2", this.txtNgay_ct2.dValue);
									
					bool blSelect = false;

                    // Commits any cell still being edited, so that _GenerateSQLString sees it.
                    this.GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    this.GridSearch._GenerateSQLString();

					
                    StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                    StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                    // No condition is applied to @GtFilter, and @sl_ct is given a fixed -1.
                    StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "1=1";
                    StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;

                    
                    // Table 0 of the result holds header rows and table 1 holds detail rows. They
                    // are passed to the browse dialog in that order.
                    DataSet dsPrInv = DataProvider.FillCommand(StartupBase.SysObj, StartUp.TransFilterCmd);

                    int iCount = 0;

                    iCount = dsPrInv.Tables[0].Rows.Count;
                    if (iCount > 0)
					{
						blSelect = true;
                        ExMessageBox.Show(1375, "Có [" + iCount.ToString() + "] chứng từ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
					else
                        ExMessageBox.Show (1380, "Không có chứng từ nào như vậy ! " , MessageBoxButton.OK, MessageBoxImage.Asterisk);

					if (blSelect)
					{
                        // Vbrowse2 or Ebrowse2 holds "captions|formats". Part 0 is the caption
                        // list and part 1 is the display-format list.
                        string _captionFieldList = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                        string _displayFieldTextformat = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                        FormView frmView = new FormView(dsPrInv.Tables[0].DefaultView, dsPrInv.Tables[1].DefaultView, _captionFieldList, _displayFieldTextformat, "stt_rec", 1);
						frmView.frmBrw.Title = StartUp.M_Tilte + (StartUpTrans.M_LAN.Equals("V") ? ". Ky " : ". Period ") + this.txtNgay_ct1.Text + " - " + this.txtNgay_ct2.Text;
                        frmView.ListFieldSum = "t_tien_nt;t_tien";
                        SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
						frmView.frmBrw.LanguageID = "INSOCTPXE_8";
						// When the dialog is cancelled, DsTrans is left untouched and this window
						// stays open.
						if (frmView.ShowDialog2() == false)
						{
							return;
						}
                        
						// The filters point at the header row that is kept below, so the views
						// stay on a row that still exists while rows are removed.
						StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString()  + "'";
						StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString()  + "'";

						int iItem1 = StartUpTrans.DsTrans.Tables[0].Rows.Count;
						int iItem2 = StartUpTrans.DsTrans.Tables[1].Rows.Count;

                        // Removes from the end down to index 1, leaving only header row 0. Detail
                        // rows are all removed by repeatedly deleting index 0.
                        for (int i = iItem1 - 1; i >= 1; i--)
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                        for (int i = 0; i < iItem2; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.RemoveAt(0);


						iCount = 0;
						iCount = dsPrInv.Tables[0].Rows.Count;
                        // Rows are copied by ItemArray, so DsTrans tables need the same column
                        // order as the fetched tables. With 1 kept row and 5 fetched rows, the
                        // header table ends with 6 rows.
                        for (int i = 0; i < iCount; i++)
                            StartUpTrans.DsTrans.Tables[0].Rows.Add(dsPrInv.Tables[0].Rows[i].ItemArray);

						iCount = dsPrInv.Tables[1].Rows.Count;
                        for (int i = 0; i < iCount; i++)
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(dsPrInv.Tables[1].Rows[i].ItemArray);


						if (frmView.DataGrid.ActiveRecord  != null)
						{
							// An index of -1 is treated as the first row.
							int iRow = ((Record)(frmView.DataGrid.ActiveRecord  as DataRecord)).Index;
							if (iRow == -1) iRow = 0;

							// The key is read from the dialog's own DataView at that index, so the
							// position follows the view's order.
							string iStt_Rec = ((DataView)frmView.DataGrid.DataSource )[iRow]["stt_rec"].ToString();
	                              	
							// The +1 matches the kept row 0, which sits ahead of the appended rows
							// in the header table.
							FrmINSOCTPXE.iRow = iRow + 1;
							StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + iStt_Rec + "'";
							StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + iStt_Rec + "'";
                            
						}
						//Close this Function Form
						this.Close();
					}
				}
			}
			catch (Exception ex)
			{
				SmErrorLib.ErrorLog.CatchMessage(ex);
			}
		}
		/// <summary>
		/// Checks the from-date first and then the to-date. The first one that is empty or invalid
		/// gets a message, focus and selection, and the method returns false.
		/// </summary>
		private bool IsHopLe()
		{
			if (string.IsNullOrEmpty(this.txtNgay_ct1.Value.ToString()) || (this.txtNgay_ct1.IsValueValid==false))
			{
                ExMessageBox.Show(1385, "Hãy nhập từ ngày !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct1.Focus();
				this.txtNgay_ct1.SelectAll();
				return false;
			}
			else if (string.IsNullOrEmpty(this.txtNgay_ct2.Value.ToString()) || (this.txtNgay_ct2.IsValueValid==false))
			{
                ExMessageBox.Show(1390, "Hãy nhập đến ngày !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
				this.txtNgay_ct2.SelectAll();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Uses ToUpper for the language code here. An unmatched code clears the unit name.
		/// </summary>
		private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaDVCS.RowResult != null)
            {
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    this.lblTenDVCS.Text = this.txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else
                    this.lblTenDVCS.Text = this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else
                this.lblTenDVCS.Text = "";
		}
		
		private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
		{

            // A blank flag becomes 1 when the box loses focus, turning the user-only filter on.
            if (txtloc_nsd.Text.Trim() == "") txtloc_nsd.Value = 1;
        }

        /// <summary>
        /// Clearing the code clears the name. When a non-empty code has no lookup row, the previous
        /// name is left as it was.
        /// </summary>
        private void txtMa_vt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtMa_vt.Text.Trim()))
                this.tblten_vt.Text = "";
            else if (this.txtMa_vt.RowResult  != null)
            {
                if (StartUpTrans.M_LAN.Equals("V"))
                    this.tblten_vt.Text = this.txtMa_vt.RowResult["ten_vt"].ToString();
                else
                    this.tblten_vt.Text = this.txtMa_vt.RowResult["ten_vt2"].ToString();
            }
        }

        /// <summary>
        /// Unlike the other code boxes, this one clears the account name whenever there is no
        /// lookup row, even if text remains.
        /// </summary>
        private void txtTk_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtTk_co.RowResult  == null)
            {
                this.tblten_tk.Text = "";
            }
            else
                this.tblten_tk.Text = StartUpTrans.M_LAN.Equals("V") ? this.txtTk_co.RowResult["ten_tk"].ToString() : this.txtTk_co.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// txtMa_khon fills the receiving-warehouse label, and txtMa_kho below fills the issuing
        /// one, both from the same ten_kho columns.
        /// </summary>
        private void txtMa_khon_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtMa_khon.Text.Trim()))
                this.lblTenKhoNhap.Text = "";
            else if (this.txtMa_khon.RowResult  != null)
            {
                if (StartUpTrans.M_LAN.Equals("V"))
                    this.lblTenKhoNhap.Text = this.txtMa_khon.RowResult["ten_kho"].ToString();
                else
                    this.lblTenKhoNhap.Text = this.txtMa_khon.RowResult["ten_kho2"].ToString();
            }
        }

        private void txtMa_kho_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtMa_kho.Text.Trim()))
                this.lblTenKhoXuat.Text = "";
            else if (this.txtMa_kho.RowResult  != null)
            {
                if (StartUpTrans.M_LAN.Equals("V"))
                    this.lblTenKhoXuat.Text = this.txtMa_kho.RowResult["ten_kho"].ToString();
                else
                    this.lblTenKhoXuat.Text = this.txtMa_kho.RowResult["ten_kho2"].ToString();
            }
        }

       

        /// <summary>
        /// Same pattern as the warehouse boxes: blank clears the label, and an unmatched code
        /// leaves it unchanged.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtMa_qs.Text.Trim()))
                this.lbltenqs.Text = "";
            else if (this.txtMa_qs.RowResult  != null)
            {
                if (StartUpTrans.M_LAN.Equals("V"))
                    this.lbltenqs.Text = this.txtMa_qs.RowResult["ten_qs"].ToString();
                else
                    this.lbltenqs.Text = this.txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }
	}
}
